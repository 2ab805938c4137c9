using Xunit;

namespace IoT_Web.Tests
{
    // The stacker's dashboard, its period and shift partial and its PDF report (without counters).
    [Collection("Lloc")]
    public class ApiladorTests : MaquinesVia
    {
        /// <summary>
        /// The stacker has no counters, so both counter arguments are null.
        /// </summary>
        public ApiladorTests() : base("Apilador", "Apiladors", null, null, Xifres.TempsFuncionament(abans: "3h 30min 0s")) { }
    }
}
