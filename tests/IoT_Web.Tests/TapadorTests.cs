using System;
using System.Globalization;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The lidder's dashboard, its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class TapadorTests
    {
        static readonly DateTime Ahir = DateTime.Today.AddDays(-1);

        // Two lidders: Tapador1 over yesterday's two shifts (two products, one alarm, a format change),
        // Tapador2 with a row nine days before its last day. The box counter counts from its second non-zero value.
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabrica("tapador@" + fabrica + ".example", fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, "Tapador1", "Tapador");
            Dades.CrearMaquina(connexio, 2, "Tapador2", "Tapador");
            Lloc.Sql(connexio, "INSERT INTO Info_Tapadors_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (5, 'Tapes', 'Tapas', 'Lids', 'Falten tapes', 'Faltan tapas', 'Lids missing')");
            Lloc.Sql(connexio, "INSERT INTO Info_Tapador1_Productes (Id, nom) VALUES (1, 'Tapa blava')");
            Lloc.Sql(connexio, "INSERT INTO Info_Tapador1_Productes (Id, nom) VALUES (2, 'Tapa verda')");
            Dades.Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            Dades.Torn(connexio, "Tarda", TimeSpan.FromHours(14), TimeSpan.FromHours(22));
            void Estat(string nom, double hora, double hores, int estat, int alarma, int caixes, int producte) => Dades.Estat(connexio, nom,
                Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma, ("CaixesTotals", caixes), ("CaixaId", producte), ("ProducteId_1", producte));
            Estat("Tapador1", 6, 4, 4, 0, 100, 1);
            Estat("Tapador1", 10, 1, 2, 5, 300, 1);
            Estat("Tapador1", 11, 4, 4, 0, 500, 2);
            Estat("Tapador1", 15, 0.5, 5, 0, 500, 2);
            Estat("Tapador1", 15.5, 1.5, 4, 0, 800, 2);
            Dades.Cadencia(connexio, "Tapador1", Ahir.AddHours(6), 2.5);
            Estat("Tapador2", -9 * 24 + 6, 1, 4, 0, 5, 7);
            Estat("Tapador2", 7, 2, 4, 0, 10, 7);
            Estat("Tapador2", 9, 0.5, 2, 5, 50, 7);
            Estat("Tapador2", 9.5, 6.5, 4, 0, 90, 7);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaMaquina()
        {
            Crear("F_TapadorPagina");
            var navegador = await Dades.Entrar("tapador@F_TapadorPagina.example", "F_TapadorPagina");

            var pagina = await navegador.GetStringAsync("/Tapador/TapadorBaseView?nomMaquina=Tapador1&idMaquina=1");
            Assert.Contains("<h1>Tapador1</h1>", pagina);
            Assert.Contains("action=\"/Tapador/TapadorPartial\"", pagina);
            Assert.Equal("500", Dades.Valor(pagina, "caixes-totals"));
            Assert.Equal("1", Dades.Valor(pagina, "canvis-format"));
            Assert.Equal("1", Dades.Valor(pagina, "numero-alarmes"));
            Assert.Contains("<td>Tapa verda</td><td class=\"quantitat\">500</td>", pagina);
            Assert.Contains("Falten tapes", pagina);

            var segona = await navegador.GetStringAsync("/Tapador/TapadorBaseView?nomMaquina=Tapador2&idMaquina=2");
            Assert.Equal("40", Dades.Valor(segona, "caixes-totals"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            Crear("F_TapadorParcial");
            var navegador = await Dades.Entrar("tapador@F_TapadorParcial.example", "F_TapadorParcial");
            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/Tapador/TapadorPartial?" + Dades.Periode("Tapador1", 1, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

            var curt = await Parcial(9, 12, 0);
            Assert.Equal("200", Dades.Valor(curt, "caixes-totals"));
            Assert.Equal("2h 0min 0s", Dades.Valor(curt, "temps-funcionament"));
            var mati = await Parcial(0, 23, 1);
            Assert.Equal("200", Dades.Valor(mati, "caixes-totals"));
            Assert.Equal("8h 0min 0s", Dades.Valor(mati, "temps-funcionament"));
            var tarda = await Parcial(0, 23, 2);
            Assert.Equal("0", Dades.Valor(tarda, "numero-alarmes"));
            Assert.Equal("1", Dades.Valor(tarda, "canvis-format"));
            Assert.Equal("1h 30min 0s", Dades.Valor(tarda, "temps-funcionament"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode()
        {
            Crear("F_TapadorPdf");
            var navegador = await Dades.Entrar("tapador@F_TapadorPdf.example", "F_TapadorPdf");

            var resposta = await navegador.GetAsync("/Tapador/GenerarPDF?" + Dades.Periode("Tapador1", 1, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            Assert.Contains("attachment;filename=Informe_Tapador1_", resposta.Content.Headers.ToString());
            var text = Dades.TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            Assert.Contains("Tapador1", text);
            Assert.Contains("Caixes totals: 500", text);
            Assert.Contains("Tapa verda : 500", text);
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var connexio = Crear("F_TapadorLimits");
            Dades.CrearMaquina(connexio, 3, "Tapador3", "Tapador");
            var navegador = await Dades.Entrar("tapador@F_TapadorLimits.example", "F_TapadorLimits");
            var ca = new CultureInfo("ca-ES");

            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync("/Tapador/TapadorBaseView?nomMaquina=Tapador3&idMaquina=3"));
            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync(
                "/Tapador/TapadorPartial?" + Dades.Periode("Tapador1", 1, Ahir.AddHours(20), Ahir.AddHours(22))));

            var abans = await navegador.GetStringAsync("/Tapador/TapadorPartial?" + Dades.Periode("Tapador1", 1, Ahir.AddDays(-1), Ahir.AddHours(12)));
            Assert.StartsWith(Ahir.AddHours(6).ToString(ca) + " ", Dades.Valor(abans, "periode-dades"));
            Assert.Equal("5h 0min 0s", Dades.Valor(abans, "temps-funcionament"));

            var llarg = await navegador.GetStringAsync("/Tapador/TapadorPartial?" + Dades.Periode("Tapador2", 2, Ahir.AddDays(-12), Ahir.AddDays(1)));
            Assert.StartsWith(DateTime.Now.AddDays(-7).ToString("d", ca) + " ", Dades.Valor(llarg, "periode-dades"));
            Assert.Equal("40", Dades.Valor(llarg, "caixes-totals"));
        }
    }
}
