using Xunit;

namespace IoT_Web.Tests
{
    // The infeed's dashboard, its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class EntradaTests : MaquinesVia
    {
        public EntradaTests() : base("Entrada", "Entrades", "CaixesTotals", "ProducteId", Xifres.Comptador("caixes-totals")) { }
    }
}
