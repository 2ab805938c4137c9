/*
 * Wraps one Paletitzador for a view; the parameterless constructor leaves it null so it can be set
 * later.
 */
using IoT_Web.InfoSessio;
using Newtonsoft.Json;

namespace IoT_Web.Models.Maquines
{
    public class PaletitzadorModel : BaseViewModel
    {
        #region Propietats
        public Paletitzador Paletitzador { get; set; }
        #endregion

        #region Constructor
        public PaletitzadorModel()
        {
        }

        public PaletitzadorModel(Paletitzador paletitzador)
        {
            this.Paletitzador = paletitzador;
        }
        #endregion
    }
}
