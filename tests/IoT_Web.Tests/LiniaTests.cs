/*
 * Checks the line's dashboard, partial, PDF, parent page and period limits with hourly rows of
 * yesterday at the hours in Hores, whose states and alarms come from Estat and Alarma.
 * InfeedIStrapex also serves LiniaGeneralTests, so changing its rows, names or ids changes the
 * figures both classes expect.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The line's dashboard, its period and shift partial, its PDF report and the parent page over its infeed and strapex.
    [Collection("Lloc")]
    public class LiniaTests
    {
        static readonly DateTime Ahir = Dades.Ahir;
        /// <summary>
        /// No rows at 13 and 14 h, so Mati (6 to 14 h) ends with the 12 h row and Tarda (14 to 22
        /// h) starts with the 15 h one.
        /// </summary>
        static readonly int[] Hores = { 8, 9, 10, 11, 12, 15, 16, 17 };
        /// <summary>
        /// State 2 (Aturat) with alarm 7 at 10 and 16 h, state 1 at 12 h, state 4 (Funcionament)
        /// otherwise: two hours stopped and two alarms over the day.
        /// </summary>
        static int Estat(int h) => h == 10 || h == 16 ? 2 : h == 12 ? 1 : 4;
        static int Alarma(int h) => h == 10 || h == 16 ? 7 : 0;

        // An infeed (Alimentacio <pare>_Infeed<id>: boxes 10·h·k on L1 and twice that on L2) and a strapex
        // (Strapex <pare>_Strapex<id>: h·k rejected), hourly yesterday from 8 h to 17 h. Also used by LiniaGeneralTests.
        public static void InfeedIStrapex(string connexio, string pare, int idPare, int id, int k)
        {
            string infeed = pare + "_Infeed" + id, strapex = pare + "_Strapex" + id;
            // The submachines take ids id and id + 1 under idPare; CrearSubMaquina makes tables
            // named Infeed<id> and Strapex<id>, while the rows go to the tables with the parent's
            // prefix made next.
            Dades.CrearSubMaquina(connexio, id, "Infeed" + id, "Alimentacio", idPare);
            Dades.CrearSubMaquina(connexio, id + 1, "Strapex" + id, "Strapex", idPare);
            Dades.CrearTaules(connexio, infeed, "Alimentacio");
            Dades.CrearTaules(connexio, strapex, "Strapex");
            foreach (var h in Hores)
            {
                Dades.Estat(connexio, infeed, Ahir.AddHours(h), TimeSpan.FromHours(1), Estat(h), Alarma(h), ("ScannerNoRead_1", false), ("ScannerNoRead_2", false),
                    ("ScannerNoRead_3", false), ("ScannerNoRead_4", false), ("CaixesTotals_L1", 10 * h * k), ("CaixesTotals_L2", 20 * h * k));
                // The strapex counts the same boxes as L1 and h·k rejected, so its rejects grow by
                // 9·k from 8 to 17 h.
                Dades.Estat(connexio, strapex, Ahir.AddHours(h), TimeSpan.FromHours(1), Estat(h), 0, ("RebuigId", 0), ("WarningId", 0),
                    ("CaixesTotals", 10 * h * k), ("RebuigTotal", h * k));
                Dades.Cadencia(connexio, infeed, Ahir.AddHours(h), h);
                Dades.Cadencia(connexio, strapex, Ahir.AddHours(h), h);
            }
        }

        // Linia1 (boxes counter 10·h) and Linia2 (20·h, and a row nine days before) with two belt alarms; the line Linies
        // (Conjunt) with its infeed and strapex.
        static string Crear(string fabrica)
        {
            // Linia1 and Linia2 get ids 1 and 2 and the Mati and Tarda shifts; Linies takes id 3,
            // and its infeed and strapex take submachine ids 1 and 2.
            var connexio = Dades.CrearFabricaDelTipus("Linia", fabrica);
            Dades.CrearMaquina(connexio, 3, "Linies", "Linia", conjunt: true);
            InfeedIStrapex(connexio, "Linies", 3, 1, 1);
            Lloc.Sql(connexio, "INSERT INTO Info_Linies_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (7, 'Cinta', 'Cinta', 'Belt', 'Cinta aturada', 'Cinta parada', 'Belt stopped')");
            foreach (var (nom, k) in new[] { ("Linia1", 1), ("Linia2", 2), ("Linies", 1) })
                foreach (var h in Hores)
                {
                    Dades.Estat(connexio, nom, Ahir.AddHours(h), TimeSpan.FromHours(1), Estat(h), Alarma(h), ("CaixesTotals", 10 * h * k));
                    Dades.Cadencia(connexio, nom, Ahir.AddHours(h), h);
                }
            // The early Linia2 row that the seven-day limit in Limits must leave out.
            Dades.Estat(connexio, "Linia2", Ahir.AddDays(-9), TimeSpan.FromHours(1), 4, 0, ("CaixesTotals", 5));
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaLinia()
        {
            var navegador = await Dades.Entrar("F_LiniaPagina", Crear);
            var pagina = await Dades.Pagina(navegador, "Linia");
            // 170 is Linia1's counter at its last row, 10·17, and 340 Linia2's, 20·17; the
            // partials below expect 110 (10·11) and 120 (10·12) in the same way.
            Dades.Xifres(pagina, ("productes-totals", "170"), ("numero-alarmes", "2"));
            // Stopped for the 10 and 16 h rows, one hour each.
            Assert.Contains("<tr data-estat=\"2\"><td>Aturat</td><td>02:00:00</td>", pagina);
            Assert.Contains("Cinta aturada", pagina);
            Dades.Xifres(await Dades.Pagina(navegador, "Linia", 2), ("productes-totals", "340"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var navegador = await Dades.Entrar("F_LiniaParcial", Crear);
            Task<string> Parcial(double inici, double final, int torn = 0) => Dades.Parcial(navegador, "Linia", inici, final, torn);
            Dades.Xifres(await Parcial(9.5, 11.5), ("productes-totals", "110"));
            Dades.Xifres(await Parcial(0, 23, 1), ("productes-totals", "120"), ("numero-alarmes", "1"));
            var tarda = await Parcial(0, 23, 2);
            Dades.Xifres(tarda, ("productes-totals", "170"));
            // Tarda takes the rows of 15, 16 and 17 h; 16 h is a stop, leaving two hours running.
            Assert.Contains("<tr data-estat=\"4\"><td>Funcionament</td><td>02:00:00</td>", tarda);
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode() =>
            await Dades.Pdf(await Dades.Entrar("F_LiniaPdf", Crear), "Linia", "Caixes totals: 170");

        [Fact]
        public async Task LaPaginaDelConjuntSumaLAlimentacioIElStrapex()
        {
            var navegador = await Dades.Entrar("F_LiniaConjunt", Crear, Dades.GaletesAhir());

            var pagina = await navegador.GetStringAsync("/Linia/LiniaParentBaseView?nomMaquina=Linies&idMaquina=3");
            Assert.Contains("action=\"/Linia/LiniaParentPartial\"", pagina);
            // The infeed's 90 on L1 and 180 on L2 make 270; rejected from 8 to 17 make 9.
            Assert.Equal("270", Dades.Valor(pagina, "caixes-totals"));
            Assert.Equal("90", Dades.Valor(pagina, "caixes-linia1"));
            Assert.Equal("9", Dades.Valor(pagina, "rebuig-totals"));
            Assert.Contains("/Strapex/StrapexBaseView?nomMaquina=Linies_Strapex1", pagina);

            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/Linia/LiniaParentPartial?" + Dades.Periode("Linies", 3, Ahir.AddHours(inici), Ahir.AddHours(final), torn));
            Assert.Equal("60", Dades.Valor(await Parcial(9.5, 11.5, 0), "caixes-totals"));
            Assert.Equal("4", Dades.Valor(await Parcial(0, 23, 1), "rebuig-totals"));
            Assert.Equal("0", Dades.Valor(await Parcial(20, 22, 0), "caixes-totals"));
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            // Linia4 stays empty; from the day before yesterday to 23 h the period starts at the
            // first row, 8 h, and keeps both alarms.
            var (abans, llarg) = await Dades.Limits("Linia", Crear, 4, (1, 20, 22), 23, 8);
            Dades.Xifres(abans, ("numero-alarmes", "2"));
            // The lookbehind stops the early row's date from matching inside a longer number, such
            // as a date whose day ends in the same digit.
            Assert.DoesNotMatch("(?<!\\d)" + Ahir.AddDays(-9).ToString("d", new System.Globalization.CultureInfo("ca-ES")), llarg);
            Dades.Xifres(llarg, ("numero-alarmes", "2"));
        }
    }
}
