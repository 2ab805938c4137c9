/*
 * Wraps one Sortida for a view; the parameterless constructor leaves it null so it can be set
 * later.
 */
using Newtonsoft.Json;

namespace IoT_Web.Models.Maquines
{
    public class SortidaModel : BaseViewModel
    {
        #region Propietats
        public Sortida Sortida { get; set; }
        #endregion

        #region Constructor
        public SortidaModel()
        {
        }

        public SortidaModel(Sortida sortida)
        {
            this.Sortida = sortida;
        }

        #endregion
    }
}
