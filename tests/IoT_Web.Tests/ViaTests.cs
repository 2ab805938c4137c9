/*
 * Checks a via's dashboard, its period and shift partial, and its PDF against the palletiser data
 * seeded by PaletitzadorTests.Crear, reading figures through PaletitzadorTests.Xifra. Via 10
 * (Pal1_V1) holds R1, E1 and S1, and via 20 holds E2 and S2. Each test seeds its own factory and
 * logs in with the matching user.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // A via of the palletizer (PaletitzadorTests.Crear): its page, its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class ViaTests
    {
        /// <summary>
        /// The same day as the seeding, so the hours given here line up with Crear's rows.
        /// </summary>
        static readonly DateTime Ahir = PaletitzadorTests.Ahir;

        [Fact]
        public async Task LaPaginaMostraLesMaquinesDeLaVia()
        {
            PaletitzadorTests.Crear("F_ViaPagina");
            var galetes = new CookieContainer();
            galetes.Add(new Uri(Lloc.Adreca), new Cookie("inici", Dades.Data(Ahir.AddHours(6))));
            galetes.Add(new Uri(Lloc.Adreca), new Cookie("final", Dades.Data(Ahir.AddHours(20))));
            var navegador = await Dades.Entrar("pal@F_ViaPagina.example", "F_ViaPagina", galetes: galetes);

            var pagina = await navegador.GetStringAsync("/Via/ViaBaseView?nomMaquina=Pal1_V1&idMaquina=10");
            // The via's heading is its table name, Pal1_V1, while the PDF below prints "V1 U".
            Assert.Contains("<h1>Pal1_V1</h1>", pagina);
            Assert.Contains("action=\"/Via/ViaPartial\"", pagina);
            Assert.Equal("360", PaletitzadorTests.Xifra(pagina, "Pal1_R1", "productes-totals"));
            Assert.Equal("900", PaletitzadorTests.Xifra(pagina, "Pal1_V1_E1", "productes-totals"));
            // quantitat 2 counts E1's alarm rows at 10:00 and 15:00; their code 3 is the
            // Info_Entrades_Alarmes row whose ca text, "Cinta aturada", the page shows.
            Assert.Equal("2", PaletitzadorTests.Xifra(pagina, "Pal1_V1_E1", "quantitat"));
            Assert.Contains("Cinta aturada", pagina);
            Assert.Contains("Plotly.newPlot", pagina);
            // The infeed's and the outfeed's totals charts (first and last value), and their rejects, none counted.
            Assert.Equal(new[] { "0;900", "0;18" }, Dades.Series(pagina, "Palets totals"));
            Assert.Equal(new[] { "0;0", "0;0" }, Dades.Series(pagina, "Rebutjats"));
            var segona = await navegador.GetStringAsync("/Via/ViaBaseView?nomMaquina=Pal1_V2&idMaquina=20");
            Assert.Equal("450", PaletitzadorTests.Xifra(segona, "Pal1_V2_E2", "productes-totals"));
            // R1 hangs from via 10, so via 20's page does not name it.
            Assert.DoesNotContain("Pal1_R1", segona);
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var (_, mati, tarda) = PaletitzadorTests.Crear("F_ViaParcial");
            var navegador = await Dades.Entrar("pal@F_ViaParcial.example", "F_ViaParcial");
            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/Via/ViaPartial?" + Dades.Periode("Pal1_V1", 10, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

            // 300 is E1's 1000 at 17:00 less 700 at 14:00, the same as in the palletiser's
            // partial.
            Assert.Equal("300", PaletitzadorTests.Xifra(await Parcial(14.5, 18, 0), "Pal1_V1_E1", "productes-totals"));
            var matins = await Parcial(0, 23, mati);
            Assert.Equal("600", PaletitzadorTests.Xifra(matins, "Pal1_V1_E1", "productes-totals"));
            // Only the 10:00 stop falls in the morning shift, so S1 has one alarm row.
            Assert.Equal("1", PaletitzadorTests.Xifra(matins, "Pal1_V1_S1", "quantitat"));
            // In the afternoon shift S1 gives 20 − 14 = 6.
            Assert.Equal("6", PaletitzadorTests.Xifra(await Parcial(0, 23, tarda), "Pal1_V1_S1", "productes-totals"));
            // 20:00–22:00 has no rows, so the figure is empty.
            Assert.Equal("", PaletitzadorTests.Xifra(await Parcial(20, 22, 0), "Pal1_V1_E1", "productes-totals"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode()
        {
            PaletitzadorTests.Crear("F_ViaPdf");
            var navegador = await Dades.Entrar("pal@F_ViaPdf.example", "F_ViaPdf");

            var resposta = await navegador.GetAsync("/Via/GenerarPDF?" + Dades.Periode("Pal1_V1", 10, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            Assert.StartsWith("attachment;", string.Join("", resposta.Content.Headers.GetValues("Content-Disposition")));
            var text = Dades.TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            Assert.Contains("V1 U", text);
            // E1's total is its last counter, 1000, less its first, 100.
            Assert.Contains("Caixes totals: 900", text);
        }
    }
}
