/*
 * Wraps one Strapex for a view; the parameterless constructor leaves it null so it can be set
 * later through the setter.
 */
using Newtonsoft.Json;
using IoT_Web.Maquines;


namespace IoT_Web.Models.Maquines
{
    public class StrapexModel : BaseViewModel
    {
        #region Propietats
        public Strapex Strapex { get; set; }

        #endregion
        #region Constructor

        public StrapexModel()
        {
        }
        public StrapexModel(Strapex strapex)
        {
            this.Strapex = strapex;
        }

        #endregion
    }
}
