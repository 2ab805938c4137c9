using System;
using System.Globalization;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The spider's dashboard, its period and shift partial, its PDF report and the parent page over the spiders of a machine.
    [Collection("Lloc")]
    public class AranyaTests
    {
        static readonly DateTime Ahir = DateTime.Today.AddDays(-1);

        // Hourly rows yesterday from 8 h to 17 h (counters ×k): product 1 in the morning shift, product 2 in the afternoon,
        // two suction alarms. Aranya1 (×1), Aranya2 (×2, and a row nine days before), and the machine Aranyes (Conjunt)
        // with the spiders S1 (×1) and S3 (×3).
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabrica("aranya@" + fabrica + ".example", fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, "Aranya1", "Aranya");
            Dades.CrearMaquina(connexio, 2, "Aranya2", "Aranya");
            Dades.CrearMaquina(connexio, 3, "Aranyes", "Aranya", conjunt: true);
            Dades.CrearSubMaquina(connexio, 1, "S1", "Aranya", 3);
            Dades.CrearSubMaquina(connexio, 2, "S3", "Aranya", 3);
            Dades.CrearTaules(connexio, "Aranyes_S1", "Aranya");
            Dades.CrearTaules(connexio, "Aranyes_S3", "Aranya");
            Lloc.Sql(connexio, "INSERT INTO Info_Aranyes_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (7, 'Buit', 'Vacio', 'Vacuum', 'Ventosa sense buit', 'Ventosa sin vacio', 'No vacuum')");
            Dades.Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            Dades.Torn(connexio, "Tarda", TimeSpan.FromHours(14), TimeSpan.FromHours(22));
            void Fila(string nom, double hora, int estat, int alarma, int n) => Dades.Estat(connexio, nom, Ahir.AddHours(hora), TimeSpan.FromHours(1), estat, alarma,
                ("ProducteId", hora < 14 ? 1 : 2), ("ProductesTotals", n), ("RebuigTotal", n / 10));
            foreach (var (nom, k) in new[] { ("Aranya1", 1), ("Aranya2", 2), ("Aranyes_S1", 1), ("Aranyes_S3", 3) })
                foreach (var h in new[] { 8, 9, 10, 11, 12, 15, 16, 17 })
                {
                    Fila(nom, h, h == 10 || h == 16 ? 2 : h == 12 ? 1 : 4, h == 10 || h == 16 ? 7 : 0, 10 * h * k);
                    Dades.Cadencia(connexio, nom, Ahir.AddHours(h), h);
                }
            Fila("Aranya2", -9 * 24 + 8, 4, 0, 5);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaAranya()
        {
            Crear("F_AranyaPagina");
            var navegador = await Dades.Entrar("aranya@F_AranyaPagina.example", "F_AranyaPagina");

            var pagina = await navegador.GetStringAsync("/Aranya/AranyaBaseView?nomMaquina=Aranya1&idMaquina=1");
            Assert.Contains("<h1>Aranya1</h1>", pagina);
            Assert.Contains("action=\"/Aranya/AranyaPartial\"", pagina);
            Assert.Equal("90", Dades.Valor(pagina, "productes-totals"));
            Assert.Equal("9", Dades.Valor(pagina, "rebuig-total"));
            Assert.Equal("2", Dades.Valor(pagina, "numero-alarmes"));
            Assert.Contains("<tr data-producte=\"2\"><td>2</td><td>50</td></tr>", pagina);
            Assert.Contains("Ventosa sense buit", pagina);
            Assert.Contains("Plotly.newPlot", pagina);

            Assert.Equal("180", Dades.Valor(await navegador.GetStringAsync("/Aranya/AranyaBaseView?nomMaquina=Aranya2&idMaquina=2"), "productes-totals"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            Crear("F_AranyaParcial");
            var navegador = await Dades.Entrar("aranya@F_AranyaParcial.example", "F_AranyaParcial");
            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/Aranya/AranyaPartial?" + Dades.Periode("Aranya1", 1, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

            Assert.Equal("20", Dades.Valor(await Parcial(9.5, 11.5, 0), "productes-totals"));
            var mati = await Parcial(0, 23, 1);
            Assert.Equal("40", Dades.Valor(mati, "productes-totals"));
            Assert.Equal("1", Dades.Valor(mati, "numero-alarmes"));
            var tarda = await Parcial(0, 23, 2);
            Assert.Equal("20", Dades.Valor(tarda, "productes-totals"));
            Assert.Equal("2", Dades.Valor(tarda, "rebuig-total"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode()
        {
            Crear("F_AranyaPdf");
            var navegador = await Dades.Entrar("aranya@F_AranyaPdf.example", "F_AranyaPdf");

            var resposta = await navegador.GetAsync("/Aranya/GenerarPDF?" + Dades.Periode("Aranya1", 1, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            Assert.Contains("attachment;filename=Informe_Aranya1_", resposta.Content.Headers.ToString());
            var text = Dades.TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            Assert.Contains("Aranya1", text);
            Assert.Contains("Productes totals: 90", text);
        }

        [Fact]
        public async Task LaPaginaDelConjuntMostraCadaAranyaIElTorn()
        {
            Crear("F_AranyaConjunt");
            var navegador = await Dades.Entrar("aranya@F_AranyaConjunt.example", "F_AranyaConjunt");

            var pagina = await navegador.GetStringAsync("/Aranya/AranyaParentBaseView?nomMaquina=Aranyes&idMaquina=3");
            Assert.Contains("action=\"/Aranya/AranyaParentPartial\"", pagina);
            Assert.Contains("<td class=\"productes-totals\">90</td>", pagina);
            Assert.Contains("<td class=\"productes-totals\">270</td>", pagina);
            Assert.Contains("Plotly.newPlot", pagina);

            var tarda = await navegador.GetStringAsync("/Aranya/AranyaParentPartial?" + Dades.Periode("Aranyes", 3, Ahir, Ahir.AddHours(23), 2));
            Assert.Contains("<td class=\"productes-totals\">20</td>", tarda);
            Assert.Contains("<td class=\"productes-totals\">60</td>", tarda);

            var buit = await navegador.GetStringAsync("/Aranya/AranyaParentPartial?" + Dades.Periode("Aranyes", 3, Ahir.AddHours(20), Ahir.AddHours(22)));
            Assert.Contains("<td class=\"numero-alarmes\">0</td>", buit);
            Assert.DoesNotContain("<td class=\"productes-totals\">90</td>", buit);
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var connexio = Crear("F_AranyaLimits");
            Dades.CrearMaquina(connexio, 4, "Aranya3", "Aranya");
            var navegador = await Dades.Entrar("aranya@F_AranyaLimits.example", "F_AranyaLimits");
            var ca = new CultureInfo("ca-ES");

            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync("/Aranya/AranyaBaseView?nomMaquina=Aranya3&idMaquina=4"));
            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync(
                "/Aranya/AranyaPartial?" + Dades.Periode("Aranya1", 1, Ahir.AddHours(20), Ahir.AddHours(22))));

            var abans = await navegador.GetStringAsync("/Aranya/AranyaPartial?" + Dades.Periode("Aranya1", 1, Ahir.AddDays(-1), Ahir.AddHours(23)));
            Assert.StartsWith(Ahir.AddHours(8).ToString(ca) + " ", Dades.Valor(abans, "periode-dades"));
            Assert.Equal("90", Dades.Valor(abans, "productes-totals"));

            var llarg = await navegador.GetStringAsync("/Aranya/AranyaPartial?" + Dades.Periode("Aranya2", 2, Ahir.AddDays(-12), Ahir.AddDays(1)));
            Assert.StartsWith(DateTime.Now.AddDays(-7).ToString("d", ca) + " ", Dades.Valor(llarg, "periode-dades"));
            Assert.Equal("180", Dades.Valor(llarg, "productes-totals"));
        }
    }
}
