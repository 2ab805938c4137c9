using System;
using System.Globalization;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The strapping machine's dashboard, its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class StrapexTests
    {
        static readonly DateTime Ahir = DateTime.Today.AddDays(-1);

        // Two strapping machines: Strapex1 over yesterday's two shifts (900 boxes, 8 rejected, two alarms, 45 min of
        // strapper error, a format change), Strapex2 with a row nine days before its last day (80 boxes on its last day).
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabrica("strapex@" + fabrica + ".example", fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, "Strapex1", "Strapex");
            Dades.CrearMaquina(connexio, 2, "Strapex2", "Strapex");
            Lloc.Sql(connexio, "INSERT INTO Info_Strapex1_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (12, 'Fleix', 'Fleje', 'Strap', 'Falta fleix', 'Falta fleje', 'Strap missing')");
            Dades.Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            Dades.Torn(connexio, "Tarda", TimeSpan.FromHours(14), TimeSpan.FromHours(22));
            void E(string nom, double hora, double hores, int estat, int alarma, int caixes, int rebuig, bool error = false) =>
                Dades.Estat(connexio, nom, Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma, ("RebuigId", 0), ("WarningId", 0),
                    ("CaixesTotals", caixes), ("RebuigTotal", rebuig), ("Strappex_Error", error));
            E("Strapex1", 6, 2, 4, 0, 100, 2);
            E("Strapex1", 8, 0.5, 2, 12, 100, 2, true);
            E("Strapex1", 8.5, 4.5, 4, 0, 400, 5);
            E("Strapex1", 13, 2, 5, 0, 400, 5);
            E("Strapex1", 15, 5, 4, 0, 900, 9);
            E("Strapex1", 20, 0.25, 2, 13, 900, 9, true);
            E("Strapex1", 20.25, 1.75, 4, 0, 1000, 10);
            Dades.Cadencia(connexio, "Strapex1", Ahir.AddHours(6), 1.5);
            Dades.Cadencia(connexio, "Strapex1", Ahir.AddHours(15), 3.5);
            E("Strapex2", -9 * 24 + 6, 1, 4, 0, 5, 0);
            E("Strapex2", 7, 2, 4, 0, 10, 0);
            E("Strapex2", 9, 0.5, 2, 12, 50, 1);
            E("Strapex2", 9.5, 6.5, 4, 0, 90, 1);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaMaquina()
        {
            Crear("F_StrapexPagina");
            var navegador = await Dades.Entrar("strapex@F_StrapexPagina.example", "F_StrapexPagina");

            var pagina = await navegador.GetStringAsync("/Strapex/StrapexBaseView?nomMaquina=Strapex1&idMaquina=1");
            Assert.Contains("<h1>Strapex1</h1>", pagina);
            Assert.Contains("action=\"/Strapex/StrapexPartial\"", pagina);
            Assert.Equal("900", Dades.Valor(pagina, "caixes-totals"));
            Assert.Equal("8", Dades.Valor(pagina, "rebuig-totals"));
            Assert.Equal("2", Dades.Valor(pagina, "numero-alarmes"));
            Assert.Equal("1", Dades.Valor(pagina, "canvis-format"));
            Assert.Equal("00:45:00", Dades.Valor(pagina, "strappex-error"));
            Assert.Contains("Falta fleix", pagina);
            Assert.Contains("Plotly.newPlot", pagina);

            var segona = await navegador.GetStringAsync("/Strapex/StrapexBaseView?nomMaquina=Strapex2&idMaquina=2");
            Assert.Equal("80", Dades.Valor(segona, "caixes-totals"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            Crear("F_StrapexParcial");
            var navegador = await Dades.Entrar("strapex@F_StrapexParcial.example", "F_StrapexParcial");
            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/Strapex/StrapexPartial?" + Dades.Periode("Strapex1", 1, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

            var periode = await Parcial(8, 20.5, 0);
            Assert.Equal("800", Dades.Valor(periode, "caixes-totals"));
            Assert.Equal("7", Dades.Valor(periode, "rebuig-totals"));
            var mati = await Parcial(0, 23, 1);
            Assert.Equal("300", Dades.Valor(mati, "caixes-totals"));
            Assert.Equal("1", Dades.Valor(mati, "numero-alarmes"));
            var tarda = await Parcial(0, 23, 2);
            Assert.Equal("100", Dades.Valor(tarda, "caixes-totals"));
            Assert.Equal("1", Dades.Valor(tarda, "rebuig-totals"));
            Assert.Equal("00:15:00", Dades.Valor(tarda, "strappex-error"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode()
        {
            Crear("F_StrapexPdf");
            var navegador = await Dades.Entrar("strapex@F_StrapexPdf.example", "F_StrapexPdf");

            var resposta = await navegador.GetAsync("/Strapex/GenerarPDF?" + Dades.Periode("Strapex1", 1, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            Assert.StartsWith("attachment", string.Join(";", resposta.Content.Headers.GetValues("Content-Disposition")));
            var text = Dades.TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            Assert.Contains("Strapex1", text);
            Assert.Contains("Caixes totals: 900", text);
            Assert.Contains("Canvis de format : 1", text);
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var connexio = Crear("F_StrapexLimits");
            Dades.CrearMaquina(connexio, 3, "Strapex3", "Strapex");
            var navegador = await Dades.Entrar("strapex@F_StrapexLimits.example", "F_StrapexLimits");
            var ca = new CultureInfo("ca-ES");

            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync("/Strapex/StrapexBaseView?nomMaquina=Strapex3&idMaquina=3"));
            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync(
                "/Strapex/StrapexPartial?" + Dades.Periode("Strapex2", 2, Ahir.AddDays(-5), Ahir.AddDays(-4))));

            // Abans de la primera fila: el període comença a la primera fila
            var abans = await navegador.GetStringAsync("/Strapex/StrapexPartial?" + Dades.Periode("Strapex1", 1, Ahir.AddDays(-1), Ahir.AddHours(13.5)));
            Assert.StartsWith(Ahir.AddHours(6).ToString(ca) + " ", Dades.Valor(abans, "periode-dades"));
            Assert.Equal("300", Dades.Valor(abans, "caixes-totals"));

            // Més de set dies: els darrers set dies, sense la fila antiga
            var llarg = await navegador.GetStringAsync("/Strapex/StrapexPartial?" + Dades.Periode("Strapex2", 2, Ahir.AddDays(-12), Ahir.AddDays(1)));
            Assert.StartsWith(DateTime.Now.AddDays(-7).ToString("d", ca) + " ", Dades.Valor(llarg, "periode-dades"));
            Assert.Equal("80", Dades.Valor(llarg, "caixes-totals"));
        }
    }
}
