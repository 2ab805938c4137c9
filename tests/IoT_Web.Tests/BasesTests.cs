/*
 * Sets up a factory with two base vision machines and checks, through a signed-in browser, the
 * figures shown by the Bases dashboard, its partial for a period or shift, its PDF report and its
 * period limits. Each fact passes Crear to Dades.Entrar under its own factory name, so no two
 * facts share rows.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The base vision machine's dashboard, its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class BasesTests
    {
        static readonly DateTime Ahir = Dades.Ahir;

        // Two machines: Bases1 over yesterday's two shifts (900 bases, two projects, four rejects: 301 Serigrafia and
        // 5 General at 8:00, 401 Data lot at 13:00, 1001 Fatal at 20:00), Bases2 with a row nine days before its last day
        // (80 bases on its last day).
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabricaDelTipus("Bases", fabrica);
            // Only Bases1's info tables get state names, and states 1 and 2 are the only ones the
            // rows use.
            foreach (var t in new[] { "EstatsMaquina", "EstatsVisio", "EstatsRebutjador" })
                Lloc.Sql(connexio, "INSERT INTO Info_Bases1_" + t + " (Id, color, ca, es, en) VALUES (1, 'green', 'Marxa', 'Marcha', 'Running'); " +
                    "INSERT INTO Info_Bases1_" + t + " (Id, color, ca, es, en) VALUES (2, 'red', 'Error', 'Error', 'Error')");
            Lloc.Sql(connexio, "INSERT INTO Info_Bases1_Projectes (Id, Nom, Color) VALUES (1, 'Base A', 'blue'); INSERT INTO Info_Bases1_Projectes (Id, Nom, Color) VALUES (2, 'Base B', 'orange')");
            // Each row sets the vision, rejector and machine states to the same value, a cadence
            // of 12, and Final as start plus length. p1 to p3 are the reject codes in Producte_1
            // to Producte_3, with 0 for none.
            void E(string nom, double hora, double hores, int estat, int projecte, int productes, int p1 = 0, int p2 = 0, int p3 = 0) => Lloc.Sql(connexio,
                "INSERT INTO [" + nom + "] (Inici, Duracio, Final, EstatVisio, EstatRebutjador, EstatMaquina, Cadencia, ProjecteId, ProductesTotals, Producte_1, Producte_2, Producte_3) " +
                "VALUES (@i, @d, @f, @e, @e, @e, 12, @p, @t, @p1, @p2, @p3)", ("@i", Ahir.AddHours(hora)), ("@d", TimeSpan.FromHours(hores)),
                ("@f", Ahir.AddHours(hora + hores)), ("@e", estat), ("@p", projecte), ("@t", productes), ("@p1", p1), ("@p2", p2), ("@p3", p3));
            // The counter reads 100 on the first row and 1000 on the last, giving the day's 900.
            // The four non-zero codes give four rejects and 896 accepted.
            E("Bases1", 6, 2, 1, 1, 100);
            E("Bases1", 8, 0.5, 2, 1, 100, 301, 5);
            E("Bases1", 8.5, 4.5, 1, 1, 400);
            E("Bases1", 13, 2, 1, 2, 400, p3: 401);
            E("Bases1", 15, 5, 1, 2, 900);
            E("Bases1", 20, 0.25, 2, 2, 900, 1001);
            E("Bases1", 20.25, 1.75, 1, 2, 1000);
            Dades.Cadencia(connexio, "Bases1", Ahir.AddHours(6), 10);
            E("Bases2", -9 * 24 + 6, 1, 1, 1, 5);
            E("Bases2", 7, 2, 1, 1, 10);
            E("Bases2", 9, 7, 1, 1, 90);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaMaquina()
        {
            var navegador = await Dades.Entrar("F_BasesPagina", Crear);
            var pagina = await Dades.Pagina(navegador, "Bases");
            Dades.Xifres(pagina, ("productes-totals", "900"), ("productes-rebutjats", "4"), ("productes-acceptats", "896"), ("rebuig-data", "1"), ("percentatge", "95,31"));
            Dades.Xifres(pagina, ("rebuig-serigrafia", "1"), ("rebuig-sellat", "0")); // 301; 5 (General) and 1001 (Fatal) are none of the three
            // The page is cut at project 2's third via so that the first rebuig-via found belongs
            // to it: the 13:00 row's Producte_3 code, 401.
            Dades.Xifres(pagina.Substring(pagina.IndexOf("data-projecte=\"2\" data-via=\"3\"")), ("rebuig-via", "1"));
            Dades.Xifres(await Dades.Pagina(navegador, "Bases", 2), ("productes-totals", "80"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var navegador = await Dades.Entrar("F_BasesParcial", Crear);
            Task<string> Parcial(double inici, double final, int torn = 0) => Dades.Parcial(navegador, "Bases", inici, final, torn);
            Dades.Xifres(await Parcial(8, 20.5), ("productes-totals", "900"));
            // Torn 1 is Mati and torn 2 is Tarda, as CrearFabricaDelTipus makes them. Mati covers
            // the rows from 6:00 to 15:00, with the counter going 100 to 400 (300) and codes 301,
            // 5 and 401. Tarda has the counter going 900 to 1000 (100) and code 1001.
            Dades.Xifres(await Parcial(0, 23, 1), ("productes-totals", "300"), ("productes-rebutjats", "3"));
            Dades.Xifres(await Parcial(0, 23, 2), ("productes-totals", "100"), ("productes-rebutjats", "1"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode() =>
            await Dades.Pdf(await Dades.Entrar("F_BasesPdf", Crear), "Bases", "95,31", "Base B");

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            // Bases3 has no rows, and Bases2 has none from five to four days before yesterday. A
            // period from the day before yesterday to 13:30 starts at Bases1's 6:00 row, with the
            // counter going 100 to 400. Twelve days of Bases2 drop the row nine days back, leaving
            // 10 to 90.
            var (abans, llarg) = await Dades.Limits("Bases", Crear, 3, (2, -5 * 24, -4 * 24), 13.5);
            Dades.Xifres(abans, ("productes-totals", "300"));
            Dades.Xifres(llarg, ("productes-totals", "80"));
        }
    }
}
