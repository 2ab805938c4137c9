/*
 * Checks the spider pages against one seeded factory per test. Crear writes the rows, each test
 * logs in under its own factory name through Dades.Entrar, and the test reads HTML or a PDF. The
 * counters grow through the day, so each expected total is the last reading of a period minus its
 * first. Spiders scaled ×2 or ×3 give totals two or three times larger.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The spider's dashboard, its period and shift partial, its PDF report and the parent page over the spiders of a machine.
    [Collection("Lloc")]
    public class AranyaTests
    {
        static readonly DateTime Ahir = Dades.Ahir;

        // Hourly rows yesterday from 8 h to 17 h (counters ×k): product 1 in the morning shift, product 2 in the afternoon,
        // two suction alarms. Aranya1 (×1), Aranya2 (×2, and a row nine days before), and the machine Aranyes (Conjunt)
        // with the spiders S1 (×1) and S3 (×3).
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabricaDelTipus("Aranya", fabrica);
            Dades.CrearMaquina(connexio, 3, "Aranyes", "Aranya", conjunt: true);
            Dades.CrearSubMaquina(connexio, 1, "S1", "Aranya", 3);
            Dades.CrearSubMaquina(connexio, 2, "S3", "Aranya", 3);
            Dades.CrearTaules(connexio, "Aranyes_S1", "Aranya");
            Dades.CrearTaules(connexio, "Aranyes_S3", "Aranya");
            Lloc.Sql(connexio, "INSERT INTO Info_Aranyes_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (7, 'Buit', 'Vacio', 'Vacuum', 'Ventosa sense buit', 'Ventosa sin vacio', 'No vacuum')");
            // Each call writes one hour-long row starting at the given hour. Rows before 14 h
            // carry product 1 and later ones product 2, and the reject counter is a tenth of the
            // product counter, so 170 products at 17 h give 17 rejects.
            void Fila(string nom, double hora, int estat, int alarma, int n) => Dades.Estat(connexio, nom, Ahir.AddHours(hora), TimeSpan.FromHours(1), estat, alarma,
                ("ProducteId", hora < 14 ? 1 : 2), ("ProductesTotals", n), ("RebuigTotal", n / 10));
            foreach (var (nom, k) in new[] { ("Aranya1", 1), ("Aranya2", 2), ("Aranyes_S1", 1), ("Aranyes_S3", 3) })
                foreach (var h in new[] { 8, 9, 10, 11, 12, 15, 16, 17 })
                {
                    // Hours 10 and 16 get state 2 with alarm 7, the suction alarm inserted above;
                    // hour 12 gets state 1 and the rest state 4. The counter is 10·h·k, so S3 at
                    // 17 h reads 510.
                    Fila(nom, h, h == 10 || h == 16 ? 2 : h == 12 ? 1 : 4, h == 10 || h == 16 ? 7 : 0, 10 * h * k);
                    Dades.Cadencia(connexio, nom, Ahir.AddHours(h), h);
                }
            // A lone row nine days earlier, with a counter of only 5, so any total that took in
            // this day would differ from the last-day figures.
            Fila("Aranya2", -9 * 24 + 8, 4, 0, 5);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaAranya()
        {
            var navegador = await Dades.Entrar("F_AranyaPagina", Crear);
            var pagina = await Dades.Pagina(navegador, "Aranya");
            // 90 is the 170 read at 17 h minus the 80 read at 8 h, and 9 rejects is 17 minus 8;
            // the two alarms are the rows at 10 h and 16 h.
            Dades.Xifres(pagina, ("productes-totals", "90"), ("rebuig-total", "9"), ("numero-alarmes", "2"));
            // 50 matches 170 at 17 h minus 120, the last reading under product 1 at 12 h.
            Assert.Contains("<tr data-producte=\"2\"><td>2</td><td>50</td></tr>", pagina);
            Assert.Contains("Ventosa sense buit", pagina);
            Assert.Contains("Plotly.newPlot", pagina);
            // Aranya2 doubles every counter, so its last day gives 340 minus 160.
            Dades.Xifres(await Dades.Pagina(navegador, "Aranya", 2), ("productes-totals", "180"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var navegador = await Dades.Entrar("F_AranyaParcial", Crear);
            Task<string> Parcial(double inici, double final, int torn = 0) => Dades.Parcial(navegador, "Aranya", inici, final, torn);
            // The rows from 9 h to 11 h read 90, 100 and 110, which gives 20.
            Dades.Xifres(await Parcial(9.5, 11.5), ("productes-totals", "20"));
            // The first shift's readings run from 80 to 120, and only the 10 h alarm falls in it.
            Dades.Xifres(await Parcial(0, 23, 1), ("productes-totals", "40"), ("numero-alarmes", "1"));
            // The second shift's rows from 15 h to 17 h read 150 to 170 products and 15 to 17
            // rejects.
            Dades.Xifres(await Parcial(0, 23, 2), ("productes-totals", "20"), ("rebuig-total", "2"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode() =>
            await Dades.Pdf(await Dades.Entrar("F_AranyaPdf", Crear), "Aranya", "Productes totals: 90");

        [Fact]
        public async Task LaPaginaDelConjuntMostraCadaAranyaIElTorn()
        {
            var navegador = await Dades.Entrar("F_AranyaConjunt", Crear);

            var pagina = await navegador.GetStringAsync("/Aranya/AranyaParentBaseView?nomMaquina=Aranyes&idMaquina=3");
            Assert.Contains("action=\"/Aranya/AranyaParentPartial\"", pagina);
            Assert.Contains("<td class=\"productes-totals\">90</td>", pagina);
            Assert.Contains("<td class=\"productes-totals\">270</td>", pagina);
            Assert.Contains("Plotly.newPlot", pagina);

            // S1 gives 20 and S3, at three times the counters, gives 60 for the second shift.
            var tarda = await navegador.GetStringAsync("/Aranya/AranyaParentPartial?" + Dades.Periode("Aranyes", 3, Ahir, Ahir.AddHours(23), 2));
            Assert.Contains("<td class=\"productes-totals\">20</td>", tarda);
            Assert.Contains("<td class=\"productes-totals\">60</td>", tarda);

            // No row falls between 20 h and 22 h, so the alarm count is 0 and the full-day total
            // must not appear.
            var buit = await navegador.GetStringAsync("/Aranya/AranyaParentPartial?" + Dades.Periode("Aranyes", 3, Ahir.AddHours(20), Ahir.AddHours(22)));
            Assert.Contains("<td class=\"numero-alarmes\">0</td>", buit);
            Assert.DoesNotContain("<td class=\"productes-totals\">90</td>", buit);
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            // The expected figures equal the last-day totals asserted on the page, 90 and 180, so
            // neither the empty stretch nor the row nine days back changes them.
            var (abans, llarg) = await Dades.Limits("Aranya", Crear, 4, (1, 20, 22), 23, 8);
            Dades.Xifres(abans, ("productes-totals", "90"));
            Dades.Xifres(llarg, ("productes-totals", "180"));
        }
    }
}
