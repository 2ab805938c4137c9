/*
 * Wraps one Robot for a view; the parameterless constructor leaves it null so it can be set later.
 */
using Newtonsoft.Json;

namespace IoT_Web.Models.Maquines
{
    public class RobotModel : BaseViewModel
    {
        #region Propietats
        public Robot Robot { get; set; }
        #endregion

        #region Constructor
        public RobotModel()
        {
        }

        public RobotModel(Robot robot)
        {
            this.Robot = robot;
        }
        #endregion
    }
}
