using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The grouping machine's dashboard, its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class AgrupadorTests
    {
        static readonly DateTime Ahir = DateTime.Today.AddDays(-1);

        // Two grouping machines: Agrupador1 over yesterday's two shifts (900 products: 300 of product 1 and 600 of
        // product 2, 8 rejected, two alarms, a format change), Agrupador2 with a row nine days before its last day
        // (80 products on its last day).
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabrica("agrupador@" + fabrica + ".example", fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, "Agrupador1", "Agrupador");
            Dades.CrearMaquina(connexio, 2, "Agrupador2", "Agrupador");
            Lloc.Sql(connexio, "INSERT INTO Info_Agrupadors_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (12, 'Cinta', 'Cinta', 'Belt', 'Cinta encallada', 'Cinta atascada', 'Belt jammed')");
            Dades.Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            Dades.Torn(connexio, "Tarda", TimeSpan.FromHours(14), TimeSpan.FromHours(22));
            void E(string nom, double hora, double hores, int estat, int alarma, int productes, int rebuig, int producte) =>
                Dades.Estat(connexio, nom, Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma,
                    ("ProductesTotals", productes), ("RebuigTotal", rebuig), ("ProducteId", producte));
            E("Agrupador1", 6, 2, 4, 0, 100, 2, 1);
            E("Agrupador1", 8, 0.5, 2, 12, 100, 2, 1);
            E("Agrupador1", 8.5, 4.5, 4, 0, 400, 5, 1);
            E("Agrupador1", 13, 2, 5, 0, 400, 5, 2);
            E("Agrupador1", 15, 5, 4, 0, 900, 9, 2);
            E("Agrupador1", 20, 0.25, 2, 13, 900, 9, 2);
            E("Agrupador1", 20.25, 1.75, 4, 0, 1000, 10, 2);
            Dades.Cadencia(connexio, "Agrupador1", Ahir.AddHours(6), 1.5);
            Dades.Cadencia(connexio, "Agrupador1", Ahir.AddHours(15), 3.5);
            E("Agrupador2", -9 * 24 + 6, 1, 4, 0, 5, 0, 1);
            E("Agrupador2", 7, 2, 4, 0, 10, 0, 1);
            E("Agrupador2", 9, 0.5, 2, 12, 50, 1, 1);
            E("Agrupador2", 9.5, 6.5, 4, 0, 90, 1, 1);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaMaquina()
        {
            Crear("F_AgrupadorPagina");
            var navegador = await Dades.Entrar("agrupador@F_AgrupadorPagina.example", "F_AgrupadorPagina");

            var pagina = await navegador.GetStringAsync("/Agrupador/AgrupadorBaseView?nomMaquina=Agrupador1&idMaquina=1");
            Assert.Contains("<h1>Agrupador1</h1>", pagina);
            Assert.Contains("action=\"/Agrupador/AgrupadorPartial\"", pagina);
            Assert.Equal("900", Dades.Valor(pagina, "productes-totals"));
            Assert.Equal("8", Dades.Valor(pagina, "rebuig-totals"));
            Assert.Equal("2", Dades.Valor(pagina, "numero-alarmes"));
            Assert.Equal("1", Dades.Valor(pagina, "canvis-format"));
            Assert.Contains("Cinta encallada", pagina);
            Assert.Equal("300", Dades.Valor(pagina.Substring(pagina.IndexOf("data-producte=\"1\"")), "quantitat"));
            Assert.Equal("600", Dades.Valor(pagina.Substring(pagina.IndexOf("data-producte=\"2\"")), "quantitat"));

            var segona = await navegador.GetStringAsync("/Agrupador/AgrupadorBaseView?nomMaquina=Agrupador2&idMaquina=2");
            Assert.Equal("80", Dades.Valor(segona, "productes-totals"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            Crear("F_AgrupadorParcial");
            var navegador = await Dades.Entrar("agrupador@F_AgrupadorParcial.example", "F_AgrupadorParcial");
            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/Agrupador/AgrupadorPartial?" + Dades.Periode("Agrupador1", 1, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

            var periode = await Parcial(8, 20.5, 0);
            Assert.Equal("800", Dades.Valor(periode, "productes-totals"));
            Assert.Equal("7", Dades.Valor(periode, "rebuig-totals"));
            var mati = await Parcial(0, 23, 1);
            Assert.Equal("300", Dades.Valor(mati, "productes-totals"));
            Assert.Equal("1", Dades.Valor(mati, "numero-alarmes"));
            var tarda = await Parcial(0, 23, 2);
            Assert.Equal("100", Dades.Valor(tarda, "productes-totals"));
            Assert.Equal("1", Dades.Valor(tarda, "rebuig-totals"));
            Assert.Equal("0", Dades.Valor(tarda, "canvis-format"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode()
        {
            Crear("F_AgrupadorPdf");
            var navegador = await Dades.Entrar("agrupador@F_AgrupadorPdf.example", "F_AgrupadorPdf");

            var resposta = await navegador.GetAsync("/Agrupador/GenerarPDF?" + Dades.Periode("Agrupador1", 1, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            Assert.StartsWith("attachment", string.Join(";", resposta.Content.Headers.GetValues("Content-Disposition")));
            var text = Dades.TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            Assert.Contains("Agrupador1", text);
            Assert.Contains("Productes totals: 900", text);
            Assert.Contains("Canvis de format : 1", text);
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var connexio = Crear("F_AgrupadorLimits");
            Dades.CrearMaquina(connexio, 3, "Agrupador3", "Agrupador");
            var navegador = await Dades.Entrar("agrupador@F_AgrupadorLimits.example", "F_AgrupadorLimits");
            var ca = new CultureInfo("ca-ES");

            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync("/Agrupador/AgrupadorBaseView?nomMaquina=Agrupador3&idMaquina=3"));
            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync(
                "/Agrupador/AgrupadorPartial?" + Dades.Periode("Agrupador2", 2, Ahir.AddDays(-5), Ahir.AddDays(-4))));

            // Abans de la primera fila: el període comença a la primera fila
            var abans = await navegador.GetStringAsync("/Agrupador/AgrupadorPartial?" + Dades.Periode("Agrupador1", 1, Ahir.AddDays(-1), Ahir.AddHours(13.5)));
            Assert.StartsWith(Ahir.AddHours(6).ToString(ca) + " ", Dades.Valor(abans, "periode-dades"));
            Assert.Equal("300", Dades.Valor(abans, "productes-totals"));

            // Més de set dies: els darrers set dies, sense la fila antiga
            var llarg = await navegador.GetStringAsync("/Agrupador/AgrupadorPartial?" + Dades.Periode("Agrupador2", 2, Ahir.AddDays(-12), Ahir.AddDays(1)));
            Assert.StartsWith(DateTime.Now.AddDays(-7).ToString("d", ca) + " ", Dades.Valor(llarg, "periode-dades"));
            Assert.Equal("80", Dades.Valor(llarg, "productes-totals"));
        }
    }
}
