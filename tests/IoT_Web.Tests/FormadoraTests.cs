using System;
using System.Globalization;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The case erector's dashboard (with its stores), its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class FormadoraTests
    {
        static readonly DateTime Ahir = DateTime.Today.AddDays(-1);

        // Two erectors: Formadora1 with two stores over yesterday's two shifts (700 boxes: 360 from store 1, 340 from store 2),
        // Formadora2 with one store and a row nine days before its last day (80 boxes on its last day).
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabrica("formadora@" + fabrica + ".example", fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, "Formadora1", "Formadora", magatzems: 2);
            Dades.CrearMaquina(connexio, 2, "Formadora2", "Formadora", magatzems: 1);
            Lloc.Sql(connexio, "INSERT INTO Info_Formadores_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (3, 'Cartro', 'Carton', 'Board', 'Falta cartro', 'Falta carton', 'Board missing')");
            Lloc.Sql(connexio, "INSERT INTO Info_Formadora1_Productes (Id, nom) VALUES (1, 'Caixa A')");
            Lloc.Sql(connexio, "INSERT INTO Info_Formadora1_Productes (Id, nom) VALUES (2, 'Caixa B')");
            Dades.Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            Dades.Torn(connexio, "Tarda", TimeSpan.FromHours(14), TimeSpan.FromHours(22));
            void Estat(string nom, double hora, double hores, int estat, int alarma, int magatzem, int caixa, int caixes, int caixes1, int caixes2) =>
                Dades.Estat(connexio, nom, Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma, ("Magatzem", magatzem), ("CaixaId", caixa),
                    ("ProducteId_1", caixa), ("CaixesTotals", caixes), ("CaixesTotals_1", caixes1), ("CaixesTotals_2", caixes2));
            Estat("Formadora1", 6, 4, 4, 0, 1, 1, 100, 60, 40);
            Estat("Formadora1", 10, 1, 2, 3, 1, 1, 300, 180, 120);
            Estat("Formadora1", 11, 4, 4, 0, 2, 2, 500, 300, 200);
            Estat("Formadora1", 15, 0.5, 5, 0, 2, 2, 500, 300, 200);
            Estat("Formadora1", 15.5, 1.5, 4, 0, 2, 2, 800, 420, 380);
            Dades.Cadencia(connexio, "Formadora1", Ahir.AddHours(6), 2.5);
            Estat("Formadora2", -9 * 24 + 6, 1, 4, 0, 1, 7, 5, 5, 0);
            Estat("Formadora2", 7, 2, 4, 0, 1, 7, 10, 10, 0);
            Estat("Formadora2", 9, 0.5, 2, 3, 1, 7, 50, 50, 0);
            Estat("Formadora2", 9.5, 6.5, 4, 0, 1, 7, 90, 90, 0);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaMaquinaIelsSeusMagatzems()
        {
            Crear("F_FormadoraPagina");
            var navegador = await Dades.Entrar("formadora@F_FormadoraPagina.example", "F_FormadoraPagina");

            var pagina = await navegador.GetStringAsync("/Formadora/FormadoraBaseView?nomMaquina=Formadora1&idMaquina=1");
            Assert.Contains("<h1>Formadora1</h1>", pagina);
            Assert.Contains("action=\"/Formadora/FormadoraPartial\"", pagina);
            Assert.Equal("700", Dades.Valor(pagina, "caixes-totals"));
            Assert.Equal("1", Dades.Valor(pagina, "canvis-format"));
            Assert.Equal("1", Dades.Valor(pagina, "numero-alarmes"));
            Assert.Contains("<tr data-magatzem=\"1\"><td>Magatzem1</td><td class=\"caixes-magatzem\">360</td>", pagina);
            Assert.Contains("<tr data-magatzem=\"2\"><td>Magatzem2</td><td class=\"caixes-magatzem\">340</td>", pagina);
            Assert.Contains("<td>Caixa B</td><td class=\"quantitat\">500</td>", pagina);
            Assert.Contains("Falta cartro", pagina);

            var segona = await navegador.GetStringAsync("/Formadora/FormadoraBaseView?nomMaquina=Formadora2&idMaquina=2");
            Assert.Equal("80", Dades.Valor(segona, "caixes-totals"));
            Assert.DoesNotContain("data-magatzem=\"2\"", segona);
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            Crear("F_FormadoraParcial");
            var navegador = await Dades.Entrar("formadora@F_FormadoraParcial.example", "F_FormadoraParcial");
            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/Formadora/FormadoraPartial?" + Dades.Periode("Formadora1", 1, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

            Assert.Equal("200", Dades.Valor(await Parcial(9, 12, 0), "caixes-totals"));
            var mati = await Parcial(0, 23, 1);
            Assert.Equal("400", Dades.Valor(mati, "caixes-totals"));
            Assert.Equal("240", Dades.Valor(mati, "caixes-magatzem"));
            var tarda = await Parcial(0, 23, 2);
            Assert.Equal("300", Dades.Valor(tarda, "caixes-totals"));
            Assert.Equal("0", Dades.Valor(tarda, "numero-alarmes"));
            Assert.Equal("1", Dades.Valor(tarda, "canvis-format"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode()
        {
            Crear("F_FormadoraPdf");
            var navegador = await Dades.Entrar("formadora@F_FormadoraPdf.example", "F_FormadoraPdf");

            var resposta = await navegador.GetAsync("/Formadora/GenerarPDF?" + Dades.Periode("Formadora1", 1, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            Assert.Contains("attachment;filename=Informe_Formadora1_", resposta.Content.Headers.ToString());
            var text = Dades.TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            Assert.Contains("Formadora1", text);
            Assert.Contains("Caixes totals: 700", text);
            Assert.Contains("Magatzem 2 : 340", text);
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var connexio = Crear("F_FormadoraLimits");
            Dades.CrearMaquina(connexio, 3, "Formadora3", "Formadora", magatzems: 1);
            var navegador = await Dades.Entrar("formadora@F_FormadoraLimits.example", "F_FormadoraLimits");
            var ca = new CultureInfo("ca-ES");

            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync("/Formadora/FormadoraBaseView?nomMaquina=Formadora3&idMaquina=3"));
            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync(
                "/Formadora/FormadoraPartial?" + Dades.Periode("Formadora1", 1, Ahir.AddHours(20), Ahir.AddHours(22))));

            var abans = await navegador.GetStringAsync("/Formadora/FormadoraPartial?" + Dades.Periode("Formadora1", 1, Ahir.AddDays(-1), Ahir.AddHours(12)));
            Assert.StartsWith(Ahir.AddHours(6).ToString(ca) + " ", Dades.Valor(abans, "periode-dades"));
            Assert.Equal("200", Dades.Valor(abans, "caixes-totals"));

            var llarg = await navegador.GetStringAsync("/Formadora/FormadoraPartial?" + Dades.Periode("Formadora2", 2, Ahir.AddDays(-12), Ahir.AddDays(1)));
            Assert.StartsWith(DateTime.Now.AddDays(-7).ToString("d", ca) + " ", Dades.Valor(llarg, "periode-dades"));
            Assert.Equal("80", Dades.Valor(llarg, "caixes-totals"));
        }
    }
}
