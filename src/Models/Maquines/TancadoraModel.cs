/*
 * Wraps one Tancadora for a view; the parameterless constructor leaves it null so it can be set
 * later.
 */
namespace IoT_Web.Models.Maquines
{
    public class TancadoraModel : BaseViewModel
    {
        #region Propietats
        public Tancadora Tancadora { get; set; }
        #endregion

        #region Constructor
        public TancadoraModel()
        {
        }

        public TancadoraModel(Tancadora tancadora)
        {
            this.Tancadora = tancadora;
        }
        #endregion
    }
}
