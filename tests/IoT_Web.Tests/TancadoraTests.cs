using System;
using System.Globalization;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The case sealer's dashboard, its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class TancadoraTests
    {
        static readonly DateTime Ahir = DateTime.Today.AddDays(-1);

        // Two sealers: Tancadora1 over yesterday's two shifts (700 boxes, one tape alarm, a format change),
        // Tancadora2 with a row nine days before its last day (80 boxes on its last day).
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabrica("tancadora@" + fabrica + ".example", fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, "Tancadora1", "Tancadora");
            Dades.CrearMaquina(connexio, 2, "Tancadora2", "Tancadora");
            Lloc.Sql(connexio, "INSERT INTO Info_Tancadores_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (12, 'Cinta', 'Cinta', 'Tape', 'Falta cinta', 'Falta cinta', 'Tape missing')");
            Dades.Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            Dades.Torn(connexio, "Tarda", TimeSpan.FromHours(14), TimeSpan.FromHours(22));
            void T1(double hora, double hores, int estat, int alarma, int caixes, int caixa) => Dades.Estat(connexio, "Tancadora1",
                Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma, ("CaixesTotals", caixes), ("CaixaId", caixa));
            T1(6, 4, 4, 0, 100, 1);
            T1(10, 1, 2, 12, 300, 1);
            T1(11, 4, 4, 0, 500, 2);
            T1(15, 0.5, 5, 0, 500, 2);
            T1(15.5, 1.5, 4, 0, 800, 2);
            Dades.Cadencia(connexio, "Tancadora1", Ahir.AddHours(6), 1.5);
            Dades.Cadencia(connexio, "Tancadora1", Ahir.AddHours(15.5), 3.5);
            void T2(double hora, double hores, int estat, int alarma, int caixes) => Dades.Estat(connexio, "Tancadora2",
                Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma, ("CaixesTotals", caixes), ("CaixaId", 7));
            T2(-9 * 24 + 6, 1, 4, 0, 5);
            T2(7, 2, 4, 0, 10);
            T2(9, 0.5, 2, 12, 50);
            T2(9.5, 6.5, 4, 0, 90);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaMaquina()
        {
            Crear("F_TancadoraPagina");
            var navegador = await Dades.Entrar("tancadora@F_TancadoraPagina.example", "F_TancadoraPagina");

            var pagina = await navegador.GetStringAsync("/Tancadora/TancadoraBaseView?nomMaquina=Tancadora1&idMaquina=1");
            Assert.Contains("<h1>Tancadora1</h1>", pagina);
            Assert.Contains("action=\"/Tancadora/TancadoraPartial\"", pagina);
            Assert.Equal("700", Dades.Valor(pagina, "caixes-totals"));
            Assert.Equal("1", Dades.Valor(pagina, "canvis-format"));
            Assert.Equal("1", Dades.Valor(pagina, "numero-alarmes"));
            Assert.Contains("Falta cinta", pagina);
            Assert.Contains("<td>95</td>", pagina); // disponibilitat: 9 h 30 min funcionant de 10 h disponibles

            var segona = await navegador.GetStringAsync("/Tancadora/TancadoraBaseView?nomMaquina=Tancadora2&idMaquina=2");
            Assert.Equal("80", Dades.Valor(segona, "caixes-totals"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            Crear("F_TancadoraParcial");
            var navegador = await Dades.Entrar("tancadora@F_TancadoraParcial.example", "F_TancadoraParcial");
            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/Tancadora/TancadoraPartial?" + Dades.Periode("Tancadora1", 1, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

            Assert.Equal("200", Dades.Valor(await Parcial(9, 12, 0), "caixes-totals"));
            var mati = await Parcial(0, 23, 1);
            Assert.Equal("400", Dades.Valor(mati, "caixes-totals"));
            Assert.Equal("1", Dades.Valor(mati, "numero-alarmes"));
            var tarda = await Parcial(0, 23, 2);
            Assert.Equal("300", Dades.Valor(tarda, "caixes-totals"));
            Assert.Equal("0", Dades.Valor(tarda, "numero-alarmes"));
            Assert.Equal("1", Dades.Valor(tarda, "canvis-format"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode()
        {
            Crear("F_TancadoraPdf");
            var navegador = await Dades.Entrar("tancadora@F_TancadoraPdf.example", "F_TancadoraPdf");

            var resposta = await navegador.GetAsync("/Tancadora/GenerarPDF?" + Dades.Periode("Tancadora1", 1, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            Assert.Contains("attachment;filename=Informe_Tancadora1_", resposta.Content.Headers.ToString());
            var text = Dades.TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            Assert.Contains("Tancadora1", text);
            Assert.Contains("Caixes totals: 700", text);
            Assert.Contains("Canvis de format : 1", text);
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var connexio = Crear("F_TancadoraLimits");
            Dades.CrearMaquina(connexio, 3, "Tancadora3", "Tancadora");
            var navegador = await Dades.Entrar("tancadora@F_TancadoraLimits.example", "F_TancadoraLimits");
            var ca = new CultureInfo("ca-ES");

            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync("/Tancadora/TancadoraBaseView?nomMaquina=Tancadora3&idMaquina=3"));
            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync(
                "/Tancadora/TancadoraPartial?" + Dades.Periode("Tancadora1", 1, Ahir.AddHours(20), Ahir.AddHours(22))));

            // Abans de la primera fila: el període comença a la primera fila
            var abans = await navegador.GetStringAsync("/Tancadora/TancadoraPartial?" + Dades.Periode("Tancadora1", 1, Ahir.AddDays(-1), Ahir.AddHours(12)));
            Assert.StartsWith(Ahir.AddHours(6).ToString(ca) + " ", Dades.Valor(abans, "periode-dades"));
            Assert.Equal("200", Dades.Valor(abans, "caixes-totals"));

            // Més de set dies: els darrers set dies, sense la fila antiga
            var llarg = await navegador.GetStringAsync("/Tancadora/TancadoraPartial?" + Dades.Periode("Tancadora2", 2, Ahir.AddDays(-12), Ahir.AddDays(1)));
            Assert.StartsWith(DateTime.Now.AddDays(-7).ToString("d", ca) + " ", Dades.Valor(llarg, "periode-dades"));
            Assert.Equal("80", Dades.Valor(llarg, "caixes-totals"));
        }
    }
}
