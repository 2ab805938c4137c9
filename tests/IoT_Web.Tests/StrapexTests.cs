/*
 * Checks the strapping machine's dashboard, partial view and PDF against a factory that Crear
 * builds, with rows placed at hours after yesterday's midnight. Each test opens its own factory
 * through Dades.Entrar with Crear, reads the served HTML or PDF and compares named figures with
 * counts worked out from those rows. Changing one row in Crear therefore shifts the expected
 * numbers in all four tests.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The strapping machine's dashboard, its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class StrapexTests
    {
        static readonly DateTime Ahir = Dades.Ahir;

        // Two strapping machines: Strapex1 over yesterday's two shifts (900 boxes, 8 rejected, two alarms, 45 min of
        // strapper error, a format change), Strapex2 with a row nine days before its last day (80 boxes on its last day).
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabricaDelTipus("Strapex", fabrica);
            Lloc.Sql(connexio, "INSERT INTO Info_Strapex1_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (12, 'Fleix', 'Fleje', 'Strap', 'Falta fleix', 'Falta fleje', 'Strap missing')");
            void E(string nom, double hora, double hores, int estat, int alarma, int caixes, int rebuig, bool error = false) =>
                Dades.Estat(connexio, nom, Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma, ("RebuigId", 0), ("WarningId", 0),
                    ("CaixesTotals", caixes), ("RebuigTotal", rebuig), ("Strappex_Error", error));
            // Counters are cumulative per row, so the page's 900 boxes and 8 rejects are 1000 −
            // 100 and 10 − 2, from the 6 h row to the 20.25 h row.
            E("Strapex1", 6, 2, 4, 0, 100, 2);
            // The two rows flagged with strapper error last 0.5 h and 0.25 h, which is the
            // expected 00:45:00, and their alarms 12 and 13 are the two alarms counted.
            E("Strapex1", 8, 0.5, 2, 12, 100, 2, true);
            E("Strapex1", 8.5, 4.5, 4, 0, 400, 5);
            // This state 5 row is the single format change that the page and the PDF count.
            E("Strapex1", 13, 2, 5, 0, 400, 5);
            E("Strapex1", 15, 5, 4, 0, 900, 9);
            E("Strapex1", 20, 0.25, 2, 13, 900, 9, true);
            E("Strapex1", 20.25, 1.75, 4, 0, 1000, 10);
            Dades.Cadencia(connexio, "Strapex1", Ahir.AddHours(6), 1.5);
            Dades.Cadencia(connexio, "Strapex1", Ahir.AddHours(15), 3.5);
            // This row lies nine days before the others, so Strapex2's last-day page starts at 7 h
            // and shows 80, its counter going from 10 to 90.
            E("Strapex2", -9 * 24 + 6, 1, 4, 0, 5, 0);
            E("Strapex2", 7, 2, 4, 0, 10, 0);
            E("Strapex2", 9, 0.5, 2, 12, 50, 1);
            E("Strapex2", 9.5, 6.5, 4, 0, 90, 1);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaMaquina()
        {
            var navegador = await Dades.Entrar("F_StrapexPagina", Crear);
            var pagina = await Dades.Pagina(navegador, "Strapex");
            Dades.Xifres(pagina, ("caixes-totals", "900"), ("rebuig-totals", "8"), ("numero-alarmes", "2"), ("canvis-format", "1"), ("strappex-error", "00:45:00"));
            Assert.Contains("Falta fleix", pagina);
            Assert.Contains("Plotly.newPlot", pagina);
            Dades.Xifres(await Dades.Pagina(navegador, "Strapex", 2), ("caixes-totals", "80"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var navegador = await Dades.Entrar("F_StrapexParcial", Crear);
            Task<string> Parcial(double inici, double final, int torn = 0) => Dades.Parcial(navegador, "Strapex", inici, final, torn);
            Dades.Xifres(await Parcial(8, 20.5), ("caixes-totals", "900"), ("rebuig-totals", "8"));
            // Shift 1 gets 300 boxes (400 − 100) and one alarm. Shift 2 gets 100 boxes, 1 reject
            // and 15 min of error, all from the rows from 15 h to 20.25 h.
            Dades.Xifres(await Parcial(0, 23, 1), ("caixes-totals", "300"), ("numero-alarmes", "1"));
            Dades.Xifres(await Parcial(0, 23, 2), ("caixes-totals", "100"), ("rebuig-totals", "1"), ("strappex-error", "00:15:00"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode() =>
            await Dades.Pdf(await Dades.Entrar("F_StrapexPdf", Crear), "Strapex", "Caixes totals: 900", "Canvis de format : 1");

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            // The long period's 80 equals Strapex2's last-day total, so the row nine days back
            // stays out of it.
            var (abans, llarg) = await Dades.Limits("Strapex", Crear, 3, (2, -5 * 24, -4 * 24), 13.5);
            Dades.Xifres(abans, ("caixes-totals", "300"));
            Dades.Xifres(llarg, ("caixes-totals", "80"));
        }
    }
}
