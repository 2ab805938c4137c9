using Xunit;

namespace IoT_Web.Tests
{
    // The robot's dashboard, its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class RobotTests : MaquinesVia
    {
        /// <summary>
        /// Tables Info_Robots_*, counter AgafadesTotals, figures under agafades-totals.
        /// </summary>
        public RobotTests() : base("Robot", "Robots", "AgafadesTotals", "ProducteId", Xifres.Comptador("agafades-totals")) { }
    }
}
