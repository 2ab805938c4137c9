/*
 * Wraps one Agrupador for a view; the parameterless constructor leaves it null so it can be set
 * later.
 */
using Newtonsoft.Json;

namespace IoT_Web.Models.Maquines
{
    public class AgrupadorModel : BaseViewModel
    {
        #region Propietats
        public Agrupador Agrupador { get; set; }
        #endregion
        #region Constructor
        public AgrupadorModel()
        {
        }
        public AgrupadorModel(Agrupador Agrupador)
        {
            this.Agrupador = Agrupador;
        }
        #endregion
    }
}
