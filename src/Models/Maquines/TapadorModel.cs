/*
 * Wraps one Tapador for a view; the parameterless constructor leaves it null so it can be set
 * later through the setter.
 */
using Newtonsoft.Json;
using IoT_Web.Maquines;

namespace IoT_Web.Models.Maquines
{
    public class TapadorModel : BaseViewModel
    {

        #region Propietats
        public Tapador Tapador { get; set; }
        #endregion

        #region Constructors
        public TapadorModel()
        {
        }

        public TapadorModel(Tapador tapador)
        {
            this.Tapador = tapador;
        }
        #endregion

    }
}
