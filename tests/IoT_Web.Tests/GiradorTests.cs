using Xunit;

namespace IoT_Web.Tests
{
    // The turner's dashboard, its period and shift partial and its PDF report (its boxes counter as read, 900).
    [Collection("Lloc")]
    public class GiradorTests : MaquinesVia
    {
        // Abans de la primera fila: la fila de 10:30 a 13:00 tallada a les 12:00
        public GiradorTests() : base("Girador", "Giradors", "CaixesTotals", "ProducteId", Xifres.TempsFuncionament(abans: "3h 30min 0s", pdf: "Caixes totals: 900")) { }
    }
}
