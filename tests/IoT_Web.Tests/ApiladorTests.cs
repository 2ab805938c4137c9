using Xunit;

namespace IoT_Web.Tests
{
    // The stacker's dashboard, its period and shift partial and its PDF report (its boxes counter as read, 900).
    [Collection("Lloc")]
    public class ApiladorTests : MaquinesVia
    {
        public ApiladorTests() : base("Apilador", "Apiladors", "CaixesTotals", "ProducteId", Xifres.TempsFuncionament(abans: "3h 30min 0s", pdf: "Caixes totals: 900")) { }
    }
}
