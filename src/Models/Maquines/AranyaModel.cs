/*
 * Wraps one Aranya for a view and, when built from one, also its product chart set.
 */
using IoT_Web.Charts;
using Newtonsoft.Json;


namespace IoT_Web.Models.Maquines
{
    public class AranyaModel : BaseViewModel
    {
        #region Propietats
        public Aranya Aranya { get; set; }

        public ConjuntProductesAranyaCharts ChartProductesTotals { get; }
        #endregion

        #region Constructor
        public AranyaModel()
        {
        }
        /// <summary>
        /// Only this overload builds the chart set; the get-only property stays null after the
        /// parameterless constructor.
        /// </summary>
        public AranyaModel(Aranya aranya)
        {
            Aranya = aranya;
            this.ChartProductesTotals = new ConjuntProductesAranyaCharts(aranya);
        }
        #endregion
    }
}
