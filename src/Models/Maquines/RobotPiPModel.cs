/*
 * Wraps one RobotPiP for a view; the parameterless constructor leaves it null so it can be set
 * later.
 */
using Newtonsoft.Json;

namespace IoT_Web.Models.Maquines
{
    public class RobotPiPModel : BaseViewModel
    {
        #region Propietats
        public RobotPiP RobotPiP { get; set; }
        #endregion

        #region Constructor
        public RobotPiPModel()
        {
        }

        public RobotPiPModel(RobotPiP robotPiP)
        {
            this.RobotPiP = robotPiP;
        }
        #endregion
    }
}
