/*
 * Checks the lidder's dashboard, partial view and PDF against rows that Crear writes at hours
 * after yesterday's midnight, together with an alarm text and two product names. Each test opens
 * its own factory through Dades.Entrar and compares figures in the returned HTML or PDF with what
 * those rows give. State 4 rows make up the running time and the state 5 row is the format change.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The lidder's dashboard, its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class TapadorTests
    {
        static readonly DateTime Ahir = Dades.Ahir;

        // Two lidders: Tapador1 over yesterday's two shifts (two products, one alarm, a format change),
        // Tapador2 with a row nine days before its last day. The box counter counts from its second non-zero value.
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabricaDelTipus("Tapador", fabrica);
            Lloc.Sql(connexio, "INSERT INTO Info_Tapadors_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (5, 'Tapes', 'Tapas', 'Lids', 'Falten tapes', 'Faltan tapas', 'Lids missing')");
            Lloc.Sql(connexio, "INSERT INTO Info_Tapador1_Productes (Id, nom) VALUES (1, 'Tapa blava')");
            Lloc.Sql(connexio, "INSERT INTO Info_Tapador1_Productes (Id, nom) VALUES (2, 'Tapa verda')");
            void Estat(string nom, double hora, double hores, int estat, int alarma, int caixes, int producte) => Dades.Estat(connexio, nom,
                Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma, ("CaixesTotals", caixes), ("CaixaId", producte), ("ProducteId_1", producte));
            // Because the counter starts from the 300 row, the page's 500 is 800 − 300 and not 800
            // − 100.
            Estat("Tapador1", 6, 4, 4, 0, 100, 1);
            Estat("Tapador1", 10, 1, 2, 5, 300, 1);
            Estat("Tapador1", 11, 4, 4, 0, 500, 2);
            Estat("Tapador1", 15, 0.5, 5, 0, 500, 2);
            Estat("Tapador1", 15.5, 1.5, 4, 0, 800, 2);
            Dades.Cadencia(connexio, "Tapador1", Ahir.AddHours(6), 2.5);
            // The same rule applies to Tapador2: its last day reads 10, 50, 90, so the count is 90
            // − 50 = 40, and this nine-days-back row stays outside the page.
            Estat("Tapador2", -9 * 24 + 6, 1, 4, 0, 5, 7);
            Estat("Tapador2", 7, 2, 4, 0, 10, 7);
            Estat("Tapador2", 9, 0.5, 2, 5, 50, 7);
            Estat("Tapador2", 9.5, 6.5, 4, 0, 90, 7);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaMaquina()
        {
            var navegador = await Dades.Entrar("F_TapadorPagina", Crear);
            var pagina = await Dades.Pagina(navegador, "Tapador");
            Dades.Xifres(pagina, ("caixes-totals", "500"), ("canvis-format", "1"), ("numero-alarmes", "1"));
            Assert.Contains("<td>Tapa verda</td><td class=\"quantitat\">500</td>", pagina);
            Assert.Contains("Falten tapes", pagina);
            Dades.Xifres(await Dades.Pagina(navegador, "Tapador", 2), ("caixes-totals", "40"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var navegador = await Dades.Entrar("F_TapadorParcial", Crear);
            Task<string> Parcial(double inici, double final, int torn = 0) => Dades.Parcial(navegador, "Tapador", inici, final, torn);
            // From 9 h to 12 h the state 4 rows cover 9–10 h and 11–12 h, around the 10 h alarm
            // hour, which gives 2 h of running. Boxes come to 500 − 300 = 200.
            Dades.Xifres(await Parcial(9, 12), ("caixes-totals", "200"), ("temps-funcionament", "2h 0min 0s"));
            // Shift 1 runs 6–10 h and 11–15 h, for 8 h in total. Shift 2 runs only the 15.5 h
            // row's 1.5 h and holds the 15 h format change but no alarm.
            Dades.Xifres(await Parcial(0, 23, 1), ("caixes-totals", "200"), ("temps-funcionament", "8h 0min 0s"));
            Dades.Xifres(await Parcial(0, 23, 2), ("numero-alarmes", "0"), ("canvis-format", "1"), ("temps-funcionament", "1h 30min 0s"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode() =>
            await Dades.Pdf(await Dades.Entrar("F_TapadorPdf", Crear), "Tapador", "Caixes totals: 500", "Tapa verda : 500");

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var (abans, llarg) = await Dades.Limits("Tapador", Crear, 3, (1, 20, 22), 12);
            Dades.Xifres(abans, ("temps-funcionament", "5h 0min 0s"));
            // 40 matches Tapador2's last-day page, so the long period keeps only that day's rows.
            Dades.Xifres(llarg, ("caixes-totals", "40"));
        }
    }
}
