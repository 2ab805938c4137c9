/*
 * Wraps one Alimentacio for a view; the parameterless constructor leaves it null so it can be set
 * later.
 */
using Newtonsoft.Json;

namespace IoT_Web.Models.Maquines
{
    public class AlimentacioModel : BaseViewModel
    {
        #region Propietats
        public Alimentacio Alimentacio { get; set; }
        #endregion

        #region Constructor
        public AlimentacioModel()
        {
        }

        public AlimentacioModel(Alimentacio alimentacio)
        {
            this.Alimentacio = alimentacio;
        }
        #endregion
    }


}
