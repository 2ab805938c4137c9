/*
 * Checks the pick-and-place robot's page and partial against the rows Crear writes for RobotPiP1
 * and RobotPiP2, using Dades helpers for login, requests and reading figures.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The pick-and-place robot's dashboard and its period and shift partial (the robot has no PDF report).
    [Collection("Lloc")]
    public class RobotPiPTests
    {
        static readonly DateTime Ahir = Dades.Ahir;

        // Two robots: RobotPiP1 over yesterday's two shifts (900 products: 300 of product 1 and 600 of product 2,
        // two alarms, a format change), RobotPiP2 with a row nine days before its last day (80 products on its last day).
        static string Crear(string fabrica)
        {
            // Rows are keyed by machine name, RobotPiP1 and RobotPiP2; only alarm 12 gets a text.
            var connexio = Dades.CrearFabricaDelTipus("RobotPiP", fabrica);
            Lloc.Sql(connexio, "INSERT INTO Info_RobotPiP1_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (12, 'Pinça', 'Pinza', 'Gripper', 'Pinça oberta', 'Pinza abierta', 'Gripper open')");
            void E(string nom, double hora, double hores, int estat, int alarma, int productes, int producte) =>
                Dades.Estat(connexio, nom, Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma,
                    ("ProductesTotals", productes), ("ProducteId", producte));
            // RobotPiP1's counter goes 100 -> 1000 (900). Product 1 runs until 13:00
            // (400-100=300), product 2 after it (1000-400=600). The 13:00 row has state 5, the
            // format change.
            E("RobotPiP1", 6, 2, 4, 0, 100, 1);
            E("RobotPiP1", 8, 0.5, 2, 12, 100, 1);
            E("RobotPiP1", 8.5, 4.5, 4, 0, 400, 1);
            E("RobotPiP1", 13, 2, 5, 0, 400, 2);
            E("RobotPiP1", 15, 5, 4, 0, 900, 2);
            E("RobotPiP1", 20, 0.25, 2, 13, 900, 2);
            E("RobotPiP1", 20.25, 1.75, 4, 0, 1000, 2);
            Dades.Cadencia(connexio, "RobotPiP1", Ahir.AddHours(6), 1.5);
            // RobotPiP2's last day runs 10 -> 90 (80); the row nine days earlier is outside it.
            E("RobotPiP2", -9 * 24 + 6, 1, 4, 0, 5, 1);
            E("RobotPiP2", 7, 2, 4, 0, 10, 1);
            E("RobotPiP2", 9, 0.5, 2, 12, 50, 1);
            E("RobotPiP2", 9.5, 6.5, 4, 0, 90, 1);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaMaquina()
        {
            var navegador = await Dades.Entrar("F_RobotPiPPagina", Crear);
            var pagina = await Dades.Pagina(navegador, "RobotPiP");
            // The page carries no PDF link.
            Assert.DoesNotContain("GenerarPDF", pagina);
            Dades.Xifres(pagina, ("productes-totals", "900"), ("numero-alarmes", "2"), ("canvis-format", "1"));
            Assert.Contains("Pinça oberta", System.Net.WebUtility.HtmlDecode(pagina));
            // Cutting the page at each product's marker makes Xifres read that product's quantity.
            Dades.Xifres(pagina.Substring(pagina.IndexOf("data-producte=\"1\"")), ("quantitat", "300"));
            Dades.Xifres(pagina.Substring(pagina.IndexOf("data-producte=\"2\"")), ("quantitat", "600"));
            Dades.Xifres(await Dades.Pagina(navegador, "RobotPiP", 2), ("productes-totals", "80"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var navegador = await Dades.Entrar("F_RobotPiPParcial", Crear);
            Task<string> Parcial(double inici, double final, int torn = 0) => Dades.Parcial(navegador, "RobotPiP", inici, final, torn);
            // 8:00-20:30 takes the rows from the one ending at 8:00 on: 1000-100=900.
            Dades.Xifres(await Parcial(8, 20.5), ("productes-totals", "900"));
            Dades.Xifres(await Parcial(0, 23, 1), ("productes-totals", "300"), ("numero-alarmes", "1"));
            Dades.Xifres(await Parcial(0, 23, 2), ("productes-totals", "100"), ("canvis-format", "0"));
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var (abans, llarg) = await Dades.Limits("RobotPiP", Crear, 3, (2, -5 * 24, -4 * 24), 13.5);
            Dades.Xifres(abans, ("productes-totals", "300"));
            // The long period gives 80, RobotPiP2's last-day total.
            Dades.Xifres(llarg, ("productes-totals", "80"));
        }
    }
}
