using Xunit;

namespace IoT_Web.Tests
{
    // The outfeed's dashboard, its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class SortidaTests : MaquinesVia
    {
        /// <summary>
        /// The outfeed counts pallets, so the figure checked is palets-totals.
        /// </summary>
        public SortidaTests() : base("Sortida", "Sortides", "PaletsTotals", "MosaicId", Xifres.Comptador("palets-totals")) { }
    }
}
