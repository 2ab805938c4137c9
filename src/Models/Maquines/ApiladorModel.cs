/*
 * Wraps one Apilador for a view; the parameterless constructor leaves it null so it can be set
 * later.
 */
using Newtonsoft.Json;

namespace IoT_Web.Models.Maquines
{
    public class ApiladorModel : BaseViewModel
    {
        #region Propietats
        public Apilador Apilador { get; set; }
        #endregion

        #region Constructor
        public ApiladorModel()
        {
        }

        public ApiladorModel(Apilador apilador)
        {
            this.Apilador = apilador;
        }
        #endregion
    }
}
