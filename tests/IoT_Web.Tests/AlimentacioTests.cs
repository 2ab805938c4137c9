/*
 * Seeds an infeed factory through Crear and checks, through the site, its dashboard, its partial
 * view for a period or shift, the camera clips offered for an alarm, its PDF and periods with no
 * rows. The box and read counters rise from row to row, so every figure tested is a difference
 * between a period's rows.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The infeed's dashboard (two lanes, four scanners), its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class AlimentacioTests
    {
        static readonly DateTime Ahir = Dades.Ahir;

        // Two infeeds: Alimentacio1 over yesterday's two shifts (500 + 250 boxes, 15 unread by scanner 1, one jam alarm),
        // Alimentacio2 with a row nine days before its last day (80 boxes on its last day).
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabricaDelTipus("Alimentacio", fabrica);
            Lloc.Sql(connexio, "INSERT INTO Info_Alimentacio1_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (9, 'Cinta', 'Cinta', 'Belt', 'Caixa encallada', 'Caja atascada', 'Box jammed')");
            Lloc.Sql(connexio, "INSERT INTO Info_Alimentacio1_Escaners (ID, Nom) VALUES (1, 'Escaner A')");
            // Estat writes one row with scanner 1's no-read flag, the other three flags false,
            // both lanes' box counters and scanner 1's no-read and good-read counters.
            void Estat(string nom, double hora, double hores, int estat, int alarma, bool noLlegit, int l1, int l2, int noLlegits, int llegits) =>
                Dades.Estat(connexio, nom, Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma, ("ScannerNoRead_1", noLlegit),
                    ("ScannerNoRead_2", false), ("ScannerNoRead_3", false), ("ScannerNoRead_4", false), ("CaixesTotals_L1", l1), ("CaixesTotals_L2", l2),
                    ("TotalNoReads_E1", noLlegits), ("TotalGoodReads_1", llegits));
            // Day figures for Alimentacio1: lane 1 gives 600 - 100 = 500 and lane 2 gives 300 - 50
            // = 250, together 750. Scanner 1's unread count is 20 - 5 = 15. The two cadences, 10
            // and 20, average to the 15/min checked on the page.
            Estat("Alimentacio1", 6, 4, 4, 0, false, 100, 50, 5, 95);
            Estat("Alimentacio1", 10, 1, 2, 9, true, 200, 100, 10, 190);
            Estat("Alimentacio1", 11, 4, 4, 0, false, 400, 200, 12, 388);
            Estat("Alimentacio1", 15, 0.5, 5, 0, false, 400, 200, 12, 388);
            Estat("Alimentacio1", 15.5, 1.5, 4, 0, false, 600, 300, 20, 580);
            Dades.Cadencia(connexio, "Alimentacio1", Ahir.AddHours(6), 10);
            Dades.Cadencia(connexio, "Alimentacio1", Ahir.AddHours(15.5), 20);
            Estat("Alimentacio2", -9 * 24 + 6, 1, 4, 0, false, 5, 0, 0, 5);
            Estat("Alimentacio2", 7, 2, 4, 0, false, 10, 0, 1, 9);
            Estat("Alimentacio2", 9, 0.5, 2, 9, true, 50, 0, 3, 47);
            Estat("Alimentacio2", 9.5, 6.5, 4, 0, false, 90, 0, 4, 86);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaMaquina()
        {
            var navegador = await Dades.Entrar("F_AlimentacioPagina", Crear);
            var pagina = await Dades.Pagina(navegador, "Alimentacio");
            Dades.Xifres(pagina, ("caixes-totals", "750"), ("caixes-l1", "500"), ("caixes-l2", "250"), ("numero-alarmes", "1"), ("cadencia-mitja", "15/min"));
            // The scanner's row takes its label from the name inserted in
            // Info_Alimentacio1_Escaners and its count from scanner 1's unread counter.
            Assert.Contains("<tr data-escaner=\"1\"><td>No llegits Escaner A</td><td class=\"caixes\">15</td>", pagina);
            Assert.Contains("Caixa encallada", pagina);
            Dades.Xifres(await Dades.Pagina(navegador, "Alimentacio", 2), ("caixes-totals", "80"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var navegador = await Dades.Entrar("F_AlimentacioParcial", Crear);
            Task<string> Parcial(double inici, double final, int torn = 0) => Dades.Parcial(navegador, "Alimentacio", inici, final, torn);
            // 450 matches (400 + 200) - (100 + 50). The row that started at 6 h is still running
            // at 9 h, so its counters open the period, and the row at 11 h closes it.
            Dades.Xifres(await Parcial(9, 12), ("caixes-totals", "450"));
            Dades.Xifres(await Parcial(0, 23, 1), ("caixes-totals", "450"), ("numero-alarmes", "1"));
            // Shift 2's 300 matches the rows from 15 h, 900 - 600 boxes, and the jam at 10 h lies
            // outside them.
            Dades.Xifres(await Parcial(0, 23, 2), ("caixes-totals", "300"), ("numero-alarmes", "0"));
        }

        // Alimentacio1 with cameras 2 and 3: its jam alarm offers the clip of each camera, and its state shows the alarm.
        [Fact]
        public async Task LAlarmaOfereixElVideoDeCadaCamera()
        {
            var navegador = await Dades.Entrar("F_AlimentacioVideos", f =>
            {
                var connexio = Crear(f);
                // Gives machine 1, Alimentacio1, cameras 2 and 3. The Axxon stub builds each clip
                // from its camera and time window, so the two clips differ.
                Lloc.Sql(connexio, "UPDATE CFG_Maquines SET Cameres = '2;3' WHERE Id = 1");
                return connexio;
            });
            var parcial = await Dades.Parcial(navegador, "Alimentacio", 0, 23);
            Assert.Contains("<td class=\"alarma\">9</td>", parcial);
            // The clips are asked for at 10 h, when the row with alarm 9 starts.
            await Dades.Videos(navegador, "Alimentacio", parcial, new[] { "2", "3" }, Ahir.AddHours(10));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode() =>
            await Dades.Pdf(await Dades.Entrar("F_AlimentacioPdf", Crear), "Alimentacio", "Caixes totals: 750", "Magatzem 1 : 15");

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var (abans, llarg) = await Dades.Limits("Alimentacio", Crear, 3, (1, 20, 22), 12);
            Dades.Xifres(abans, ("caixes-totals", "450"));
            Dades.Xifres(llarg, ("caixes-totals", "80"));
        }
    }
}
