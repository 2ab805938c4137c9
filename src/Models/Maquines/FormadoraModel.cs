/*
 * Wraps one Formadora for a view; the parameterless constructor leaves it null so it can be set
 * later.
 */
namespace IoT_Web.Models.Maquines
{
    public class FormadoraModel : BaseViewModel
    {
        #region Propietats
        public Formadora Formadora { get; set; }
        #endregion

        #region Constructor
        public FormadoraModel()
        {
        }

        public FormadoraModel(Formadora formadora)
        {
            this.Formadora = formadora;
        }
        #endregion
    }
}
