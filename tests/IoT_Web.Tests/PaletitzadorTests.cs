/*
 * Builds a palletiser with two vias and five sub-machines in a fresh factory database, each
 * sub-machine with ten hourly rows, then logs in and checks the figures the web app renders from
 * them. Crear seeds the data and is shared with the via tests. It returns the connection and the
 * two shift ids, which the shift tests pass back through Dades.Periode. Each test seeds its own
 * factory under a distinct name, and the user and factory given to Dades.Entrar must match the
 * name given to Crear. The expected numbers are traced from the seeded counters, states and
 * cadences.
 */
using System;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The palletizer's page over its sub-machines (CFG_SubMaquines), its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class PaletitzadorTests
    {
        /// <summary>
        /// Evaluated once, when the type is first used, so every test in both files seeds and
        /// queries the same calendar day; its rows run from 8:00 to 18:00 of that day.
        /// </summary>
        public static readonly DateTime Ahir = DateTime.Today.AddDays(-1);

        // Pal1 (id 1) with two vias: V1 (id 10) with robot R1, infeed E1 and outfeed S1, V2 (id 20) with E2 and S2.
        // Yesterday 8:00-18:00, one row an hour: a stop with alarms at 10:00 and 15:00, a format change at 12:00;
        // counters E1 100 -> 1000 (900), S1 2 -> 20 (18), R1 40 -> 400 (360), E2 50 -> 500 (450), S2 1 -> 10 (9).
        // Shifts Mati 6:00-14:00 and Tarda 14:00-22:00.
        public static (string connexio, int mati, int tarda) Crear(string fabrica)
        {
            // The login address is built from the same factory name, so a test logs in with "pal@"
            // plus that name plus ".example".
            var connexio = Dades.CrearFabrica("pal@" + fabrica + ".example", fabrica, "Linia 1");
            // Pal1 gets Id 1, which every SubMaquina row names as MaquinaPare and MaquinaMXP and
            // which the tests pass as idMaquina.
            Lloc.Sql(connexio, "INSERT INTO CFG_Maquines (Id, Nom, Linia, Tipus, Conjunt, Magatzems, ca, es, en) VALUES (1, 'Pal1', 1, 1, 1, 1, 'Paletitzador U', 'Paletizador U', 'Palletiser U')");
            Dades.CrearTaules(connexio, "Pal1", "Paletitzador");
            // The two vias have type 1010 and no via of their own; the other five sub-machines
            // hang from via 10 or 20 through MaquinaVia.
            SubMaquina(connexio, 10, "V1", 1010, null, "Pal1_V1", "Via");
            SubMaquina(connexio, 20, "V2", 1010, null, "Pal1_V2", "Via");
            SubMaquina(connexio, 11, "R1", 5, 10, "Pal1_R1", "Robot");
            SubMaquina(connexio, 12, "E1", 3, 10, "Pal1_V1_E1", "Entrada");
            SubMaquina(connexio, 13, "S1", 4, 10, "Pal1_V1_S1", "Sortida");
            SubMaquina(connexio, 22, "E2", 3, 20, "Pal1_V2_E2", "Entrada");
            SubMaquina(connexio, 23, "S2", 4, 20, "Pal1_V2_S2", "Sortida");
            Lloc.Sql(connexio, "INSERT INTO Info_Entrades_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (3, 'Cinta', 'Cinta', 'Belt', 'Cinta aturada', 'Cinta parada', 'Belt stopped')");
            var mati = Dades.Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            var tarda = Dades.Torn(connexio, "Tarda", TimeSpan.FromHours(14), TimeSpan.FromHours(22));
            // k runs 0..9, giving rows at 8:00, 9:00 ... 17:00 of Ahir, each one hour long, so the
            // last row ends at 18:00.
            for (int k = 0; k < 10; k++)
            {
                var inici = Ahir.AddHours(8 + k);
                // k = 2 and k = 7 give state 2 with alarma 1 (10:00 and 15:00), k = 4 gives state
                // 5 (12:00), and the other seven hours get state 4; e.g. k = 3 gives estat 4 and
                // alarma 0.
                int estat = k == 2 || k == 7 ? 2 : k == 4 ? 5 : 4, alarma = estat == 2 ? 1 : 0;
                // The alarm code is 7 on R1, 3 on E1 and 5 on S1, and 0 on rows without a stop;
                // the product and mosaic ids switch at k = 5, which is 13:00.
                Dades.Estat(connexio, "Pal1_R1", inici, TimeSpan.FromHours(1), estat, alarma * 7, ("AgafadesTotals", 40 * (k + 1)), ("ProducteId", k < 5 ? 1 : 2));
                Dades.Estat(connexio, "Pal1_V1_E1", inici, TimeSpan.FromHours(1), estat, alarma * 3, ("CaixesTotals", 100 * (k + 1)), ("ProducteId", 1));
                Dades.Estat(connexio, "Pal1_V1_S1", inici, TimeSpan.FromHours(1), estat, alarma * 5, ("PaletsTotals", 2 * (k + 1)), ("MosaicId", k < 5 ? 1 : 2));
                // V2's machines stay in state 4 with no alarm, so every alarm of the palletiser
                // comes from V1.
                Dades.Estat(connexio, "Pal1_V2_E2", inici, TimeSpan.FromHours(1), 4, 0, ("CaixesTotals", 50 * (k + 1)), ("ProducteId", 1));
                Dades.Estat(connexio, "Pal1_V2_S2", inici, TimeSpan.FromHours(1), 4, 0, ("PaletsTotals", k + 1), ("MosaicId", 3));
                // One cadence row per machine at the start of each hour, with value 2 + k % 3,
                // i.e. 2, 3, 4, 2, 3, 4 ... from 8:00.
                foreach (var m in new[] { "Pal1_R1", "Pal1_V1_E1", "Pal1_V1_S1", "Pal1_V2_E2", "Pal1_V2_S2" })
                    Dades.Cadencia(connexio, m, inici, 2 + k % 3);
            }
            // mati and tarda are the shift ids that the shift tests send as the torn argument.
            return (connexio, mati, tarda);
        }

        // A sub-machine of Pal1 (on the via <via>), with its own tables.
        static void SubMaquina(string connexio, int id, string nom, int tipus, int? via, string taula, string script)
        {
            // The ca, es and en columns all receive nom + " U", which is the heading a seeded
            // sub-machine's dashboard shows (e.g. "R1 U").
            Lloc.Sql(connexio, "INSERT INTO CFG_SubMaquines (Id, Nom, Tipus, MaquinaPare, MaquinaMXP, MaquinaVia, ca, es, en) VALUES (@id, @n, @t, 1, 1, @v, @c, @c, @c)",
                ("@id", id), ("@n", nom), ("@t", tipus), ("@v", via), ("@c", nom + " U"));
            // The sub-machine gets its own tables, named by taula, which the state and cadence
            // helpers later fill.
            Dades.CrearTaules(connexio, taula, script);
        }

        // A figure of one sub-machine's row or block (data-maquina="<table name>").
        public static string Xifra(string html, string maquina, string classe) =>
            Dades.Valor(html.Substring(html.IndexOf("data-maquina=\"" + maquina + "\"")), classe);

        [Fact]
        public async Task LaPaginaMostraLesSubmaquinesDelPeriodeDeLesGaletes()
        {
            var (connexio, _, _) = Crear("F_PalPagina");
            var galetes = new CookieContainer();
            // The inici (6:00) and final (20:00) cookies give the page its period without query
            // parameters; the whole seeded span, 8:00 to 18:00, falls inside it.
            galetes.Add(new Uri(Lloc.Adreca), new Cookie("inici", Dades.Data(Ahir.AddHours(6))));
            galetes.Add(new Uri(Lloc.Adreca), new Cookie("final", Dades.Data(Ahir.AddHours(20))));
            var navegador = await Dades.Entrar("pal@F_PalPagina.example", "F_PalPagina", galetes: galetes);

            Assert.Contains("/Paletitzador/PaletitzadorParentBaseView?nomMaquina=Pal1&amp;idMaquina=1", await navegador.GetStringAsync("/"));
            var pagina = await navegador.GetStringAsync("/Paletitzador/PaletitzadorParentBaseView?nomMaquina=Pal1&idMaquina=1");
            Assert.Contains("<h1>Paletitzador U</h1>", pagina);
            Assert.Contains("action=\"/Paletitzador/PaletitzadorParentPartial\"", pagina);
            Assert.Contains("/Via/ViaBaseView?nomMaquina=Pal1_V2&amp;idMaquina=20", pagina);
            // Xifra searches from the machine's first data-maquina marker onward, so that marker
            // must be in the page or Substring(-1) throws; 360 is R1's last counter, 400, less its
            // first, 40.
            Assert.Equal("360", Xifra(pagina, "Pal1_R1", "productes-totals"));
            Assert.Equal("900", Xifra(pagina, "Pal1_V1_E1", "productes-totals"));
            Assert.Equal("18", Xifra(pagina, "Pal1_V1_S1", "productes-totals"));
            Assert.Equal("450", Xifra(pagina, "Pal1_V2_E2", "productes-totals"));
            // E1 has alarm rows at 10:00 and 15:00; the 7h of running time are its seven one-hour
            // rows in state 4.
            Assert.Equal("2", Xifra(pagina, "Pal1_V1_E1", "numero-alarmes"));
            Assert.Equal("7h 0min 0s", Xifra(pagina, "Pal1_V1_E1", "temps-funcionament"));
            // R1, E1 and S1 each have two alarm rows, six in all; V2's machines add none.
            Assert.Equal("6", Dades.Valor(pagina, "alarmes-vies"));
            Assert.Contains("Plotly.newPlot", pagina);

            // The first via's infeed did not run in the period: the page shows the others.
            Lloc.Sql(connexio, "DELETE FROM [Pal1_V1_E1]");
            // Reloading after the delete checks that the page still renders the other figures when
            // one sub-machine has no rows in the period.
            pagina = await navegador.GetStringAsync("/Paletitzador/PaletitzadorParentBaseView?nomMaquina=Pal1&idMaquina=1");
            Assert.Equal("450", Xifra(pagina, "Pal1_V2_E2", "productes-totals"));
        }

        // Each sub-machine (with a stacker A1 and a turner G1 on V1, without rows: their pages show their table names) opens its
        // dashboard from a link of the palletiser's page and of its via's page.
        [Fact]
        public async Task LesSubmaquinesSObrenDesDeLaPaginaIDeLaVia()
        {
            var (connexio, _, _) = Crear("F_PalEnllacos");
            // A1 and G1 get tables but no rows, so their dashboards show the table name as
            // heading, as the titles in the list below expect.
            SubMaquina(connexio, 14, "A1", 2, 10, "Pal1_V1_A1", "Apilador");
            SubMaquina(connexio, 15, "G1", 1005, 10, "Pal1_V1_G1", "Girador");
            var navegador = await Dades.Entrar("pal@F_PalEnllacos.example", "F_PalEnllacos");
            var pagina = await navegador.GetStringAsync("/Paletitzador/PaletitzadorParentBaseView?nomMaquina=Pal1&idMaquina=1");
            var via = await navegador.GetStringAsync("/Via/ViaBaseView?nomMaquina=Pal1_V1&idMaquina=10");
            foreach (var (tipus, nom, id, titol) in new[] { ("Robot", "Pal1_R1", 11, "R1 U"), ("Entrada", "Pal1_V1_E1", 12, "E1 U"),
                ("Sortida", "Pal1_V1_S1", 13, "S1 U"), ("Apilador", "Pal1_V1_A1", 14, "Pal1_V1_A1"), ("Girador", "Pal1_V1_G1", 15, "Pal1_V1_G1") })
            {
                // Links are matched in their HTML-encoded form (&amp;) and are decoded with
                // WebUtility.HtmlDecode before being requested.
                var enllac = "/" + tipus + "/" + tipus + "BaseView?nomMaquina=" + nom + "&amp;idMaquina=" + id;
                Assert.Contains("href=\"" + enllac + "\"", pagina);
                Assert.Contains("href=\"" + enllac + "\"", via);
                // For seeded machines the heading is the ca text that SubMaquina set; for A1 and
                // G1 it is the table name.
                Assert.Contains("<h1>" + titol + "</h1>", await navegador.GetStringAsync(WebUtility.HtmlDecode(enllac)));
            }
            // V2's infeed is checked only on the palletiser's page, since the loop's via page is
            // V1's.
            Assert.Contains("href=\"/Entrada/EntradaBaseView?nomMaquina=Pal1_V2_E2&amp;idMaquina=22\"", pagina);
        }

        // The infeeds' and the outfeeds' total cadence, hour by hour: V1's machines at 8:20 ... 17:20 but 12:20, V2's
        // from 10:20 (2 + k % 3 at 8 + k h).
        [Fact]
        public async Task ElTotalDeCadenciesSumaCadaHora()
        {
            var (connexio, _, _) = Crear("F_PalCadencies");
            // Extra cadence rows at :20 of each hour: for k < 2 only V1's pair, for k = 4 only
            // V2's pair, for the rest all four machines.
            for (int k = 0; k < 10; k++)
                foreach (var m in k == 4 ? new[] { "Pal1_V2_E2", "Pal1_V2_S2" } : k < 2 ? new[] { "Pal1_V1_E1", "Pal1_V1_S1" } :
                    new[] { "Pal1_V1_E1", "Pal1_V1_S1", "Pal1_V2_E2", "Pal1_V2_S2" })
                    Dades.Cadencia(connexio, m, Ahir.AddHours(8 + k).AddMinutes(20), 2 + k % 3);
            var navegador = await Dades.Entrar("pal@F_PalCadencies.example", "F_PalCadencies");

            var parcial = await navegador.GetStringAsync("/Paletitzador/PaletitzadorParentPartial?" + Dades.Periode("Pal1", 1, Ahir, Ahir.AddHours(23)));
            // Both series, infeeds and outfeeds, match the :20 rows alone: at 8:20 only E1 gives
            // 2; at 10:20 E1 and E2 each give 2 + 2 % 3 = 4, total 8; at 12:20 only E2 gives 3.
            Assert.Equal(new[] { "2;3;8;4;3;8;4;6;8;4", "2;3;8;4;3;8;4;6;8;4" }, Dades.Series(parcial, "Total"));
        }

        // Each stop of the outfeeds, under the stops heading: its count, its share, its time and its share of the time.
        [Fact]
        public async Task LesParadesEsMostrenSotaLesParadesDeProduccio()
        {
            var (connexio, _, _) = Crear("F_PalParades");
            // Stop code 63 gets a text in each language; code 64, set below, has no text row.
            Lloc.Sql(connexio, "INSERT INTO Info_Sortides_Info (Id, ca, es, en) VALUES (63, 'Falta de palets', 'Faltan palets', 'No pallets')");
            // PaletsTotals 6 is S1's row at k = 2 (10:00) and 16 is its row at k = 7 (15:00), the
            // two stop hours.
            Lloc.Sql(connexio, "UPDATE Pal1_V1_S1 SET InfoId = 63 WHERE PaletsTotals = 6");
            Lloc.Sql(connexio, "UPDATE Pal1_V1_S1 SET InfoId = 64 WHERE PaletsTotals = 16");
            var navegador = await Dades.Entrar("pal@F_PalParades.example", "F_PalParades");

            var parcial = await navegador.GetStringAsync("/Paletitzador/PaletitzadorParentPartial?" + Dades.Periode("Pal1", 1, Ahir, Ahir.AddHours(23)));
            // Two one-hour stops carry a code, so 63 has 1 of the 2 stops and 1 h of the 2 h,
            // which gives 50 for both shares.
            Assert.Contains("<tr data-parada=\"63\"><td>Falta de palets</td><td class=\"parades\">1</td><td>50</td><td>01:00:00</td><td>50</td></tr>", parcial);
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var (_, mati, tarda) = Crear("F_PalParcial");
            var navegador = await Dades.Entrar("pal@F_PalParcial.example", "F_PalParcial");
            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/Paletitzador/PaletitzadorParentPartial?" + Dades.Periode("Pal1", 1, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

            // Torn 0 asks for the period alone; 300 is E1's counter 1000 at 17:00 less 700 at
            // 14:00, the row that covers 14:30, and the single alarm is the one at 15:00.
            var tarda4 = await Parcial(14.5, 18, 0);
            Assert.Equal("300", Xifra(tarda4, "Pal1_V1_E1", "productes-totals"));
            Assert.Equal("1", Xifra(tarda4, "Pal1_V1_E1", "numero-alarmes"));
            // Over the whole day with the 6–14 shift, 600 is E1's 700 at the 14:00 row less 100 at
            // 8:00, and 240 is R1's 280 less 40; only the 10:00 stop falls in, giving one alarm
            // each on R1, E1 and S1.
            var matins = await Parcial(0, 23, mati);
            Assert.Equal("600", Xifra(matins, "Pal1_V1_E1", "productes-totals"));
            Assert.Equal("240", Xifra(matins, "Pal1_R1", "productes-totals"));
            Assert.Equal("3", Dades.Valor(matins, "alarmes-vies"));
            // For the 14–22 shift, E1 gives 1000 − 700 = 300 and S1 gives 20 − 14 = 6.
            var tardes = await Parcial(0, 23, tarda);
            Assert.Equal("300", Xifra(tardes, "Pal1_V1_E1", "productes-totals"));
            Assert.Equal("6", Xifra(tardes, "Pal1_V1_S1", "productes-totals"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode()
        {
            Crear("F_PalPdf");
            var navegador = await Dades.Entrar("pal@F_PalPdf.example", "F_PalPdf");

            var resposta = await navegador.GetAsync("/Paletitzador/GenerarPDF?" + Dades.Periode("Pal1", 1, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            Assert.StartsWith("attachment;", string.Join("", resposta.Content.Headers.GetValues("Content-Disposition")));
            var text = Dades.TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            Assert.Contains("Paletitzador U", text);
            // 1350 caixes is E1's 900 plus E2's 450, and 27 palets is S1's 18 plus S2's 9.
            Assert.Contains("1350 caixes", text);
            Assert.Contains("27 palets", text);
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            Crear("F_PalLimits");
            var navegador = await Dades.Entrar("pal@F_PalLimits.example", "F_PalLimits");
            // periode-dades is compared with dates formatted for ca-ES.
            var ca = new CultureInfo("ca-ES");
            async Task<string> Parcial(DateTime inici, DateTime final) => await navegador.GetStringAsync(
                "/Paletitzador/PaletitzadorParentPartial?" + Dades.Periode("Pal1", 1, inici, final));

            // 20:00–22:00 lies after the last row ends at 18:00, so E1's figure is empty and the
            // alarm count is 0.
            var buit = await Parcial(Ahir.AddHours(20), Ahir.AddHours(22));
            Assert.Equal("", Xifra(buit, "Pal1_V1_E1", "productes-totals"));
            Assert.Equal("0", Dades.Valor(buit, "alarmes-vies"));

            // Abans de la primera fila: el període comença a la primera fila
            var abans = await Parcial(Ahir.AddDays(-1), Ahir.AddHours(12));
            // The shown period starts at the first row, 8:00, followed by a space; 400 is E1's 500
            // at 12:00 less 100 at 8:00.
            Assert.StartsWith(Ahir.AddHours(8).ToString(ca) + " ", Dades.Valor(abans, "periode-dades"));
            Assert.Equal("400", Xifra(abans, "Pal1_V1_E1", "productes-totals"));

            // Twelve days back to one day ahead spans more than seven days; the shown period runs
            // from the first row's start to the last row's end, 8:00 – 18:00, and E1 keeps 900.
            var llarg = await Parcial(Ahir.AddDays(-12), Ahir.AddDays(1));
            // Més de set dies: la via el retalla als darrers set dies i cada submàquina, a les seves files
            Assert.Equal(Ahir.AddHours(8).ToString(ca) + " – " + Ahir.AddHours(18).ToString(ca), Dades.Valor(llarg, "periode-dades"));
            Assert.Equal("900", Xifra(llarg, "Pal1_V1_E1", "productes-totals"));
        }
    }
}
