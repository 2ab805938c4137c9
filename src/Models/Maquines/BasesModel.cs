/*
 * Wraps one Bases value for a view; the parameterless constructor leaves it null.
 */
namespace IoT_Web.Models.Maquines
{
    public class BasesModel : BaseViewModel
    {
        #region Propietats
        public Bases VBases { get; set; }
        #endregion

        #region Constructor
        public BasesModel()
        {
        }

        public BasesModel(Bases vBases)
        {
            VBases = vBases;
        }
        #endregion
    }
}
