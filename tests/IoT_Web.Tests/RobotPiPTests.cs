using System;
using System.Globalization;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The pick-and-place robot's dashboard and its period and shift partial (the robot has no PDF report).
    [Collection("Lloc")]
    public class RobotPiPTests
    {
        static readonly DateTime Ahir = DateTime.Today.AddDays(-1);

        // Two robots: RobotPiP1 over yesterday's two shifts (900 products: 300 of product 1 and 600 of product 2,
        // two alarms, a format change), RobotPiP2 with a row nine days before its last day (80 products on its last day).
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabrica("robotpip@" + fabrica + ".example", fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, "RobotPiP1", "RobotPiP");
            Dades.CrearMaquina(connexio, 2, "RobotPiP2", "RobotPiP");
            Lloc.Sql(connexio, "INSERT INTO Info_RobotPiP1_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (12, 'Pinça', 'Pinza', 'Gripper', 'Pinça oberta', 'Pinza abierta', 'Gripper open')");
            Dades.Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            Dades.Torn(connexio, "Tarda", TimeSpan.FromHours(14), TimeSpan.FromHours(22));
            void E(string nom, double hora, double hores, int estat, int alarma, int productes, int producte) =>
                Dades.Estat(connexio, nom, Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma,
                    ("ProductesTotals", productes), ("ProducteId", producte));
            E("RobotPiP1", 6, 2, 4, 0, 100, 1);
            E("RobotPiP1", 8, 0.5, 2, 12, 100, 1);
            E("RobotPiP1", 8.5, 4.5, 4, 0, 400, 1);
            E("RobotPiP1", 13, 2, 5, 0, 400, 2);
            E("RobotPiP1", 15, 5, 4, 0, 900, 2);
            E("RobotPiP1", 20, 0.25, 2, 13, 900, 2);
            E("RobotPiP1", 20.25, 1.75, 4, 0, 1000, 2);
            Dades.Cadencia(connexio, "RobotPiP1", Ahir.AddHours(6), 1.5);
            E("RobotPiP2", -9 * 24 + 6, 1, 4, 0, 5, 1);
            E("RobotPiP2", 7, 2, 4, 0, 10, 1);
            E("RobotPiP2", 9, 0.5, 2, 12, 50, 1);
            E("RobotPiP2", 9.5, 6.5, 4, 0, 90, 1);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaMaquina()
        {
            Crear("F_RobotPiPPagina");
            var navegador = await Dades.Entrar("robotpip@F_RobotPiPPagina.example", "F_RobotPiPPagina");

            var pagina = await navegador.GetStringAsync("/RobotPiP/RobotPiPBaseView?nomMaquina=RobotPiP1&idMaquina=1");
            Assert.Contains("<h1>RobotPiP1</h1>", pagina);
            Assert.Contains("action=\"/RobotPiP/RobotPiPPartial\"", pagina);
            Assert.DoesNotContain("GenerarPDF", pagina);
            Assert.Equal("900", Dades.Valor(pagina, "productes-totals"));
            Assert.Equal("2", Dades.Valor(pagina, "numero-alarmes"));
            Assert.Equal("1", Dades.Valor(pagina, "canvis-format"));
            Assert.Contains("Pinça oberta", System.Net.WebUtility.HtmlDecode(pagina));
            Assert.Equal("300", Dades.Valor(pagina.Substring(pagina.IndexOf("data-producte=\"1\"")), "quantitat"));
            Assert.Equal("600", Dades.Valor(pagina.Substring(pagina.IndexOf("data-producte=\"2\"")), "quantitat"));

            var segona = await navegador.GetStringAsync("/RobotPiP/RobotPiPBaseView?nomMaquina=RobotPiP2&idMaquina=2");
            Assert.Equal("80", Dades.Valor(segona, "productes-totals"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            Crear("F_RobotPiPParcial");
            var navegador = await Dades.Entrar("robotpip@F_RobotPiPParcial.example", "F_RobotPiPParcial");
            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/RobotPiP/RobotPiPPartial?" + Dades.Periode("RobotPiP1", 1, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

            Assert.Equal("800", Dades.Valor(await Parcial(8, 20.5, 0), "productes-totals"));
            var mati = await Parcial(0, 23, 1);
            Assert.Equal("300", Dades.Valor(mati, "productes-totals"));
            Assert.Equal("1", Dades.Valor(mati, "numero-alarmes"));
            var tarda = await Parcial(0, 23, 2);
            Assert.Equal("100", Dades.Valor(tarda, "productes-totals"));
            Assert.Equal("0", Dades.Valor(tarda, "canvis-format"));
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var connexio = Crear("F_RobotPiPLimits");
            Dades.CrearMaquina(connexio, 3, "RobotPiP3", "RobotPiP");
            var navegador = await Dades.Entrar("robotpip@F_RobotPiPLimits.example", "F_RobotPiPLimits");
            var ca = new CultureInfo("ca-ES");

            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync("/RobotPiP/RobotPiPBaseView?nomMaquina=RobotPiP3&idMaquina=3"));
            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync(
                "/RobotPiP/RobotPiPPartial?" + Dades.Periode("RobotPiP2", 2, Ahir.AddDays(-5), Ahir.AddDays(-4))));

            // Abans de la primera fila: el període comença a la primera fila
            var abans = await navegador.GetStringAsync("/RobotPiP/RobotPiPPartial?" + Dades.Periode("RobotPiP1", 1, Ahir.AddDays(-1), Ahir.AddHours(13.5)));
            Assert.StartsWith(Ahir.AddHours(6).ToString(ca) + " ", Dades.Valor(abans, "periode-dades"));
            Assert.Equal("300", Dades.Valor(abans, "productes-totals"));

            // Més de set dies: els darrers set dies, sense la fila antiga
            var llarg = await navegador.GetStringAsync("/RobotPiP/RobotPiPPartial?" + Dades.Periode("RobotPiP2", 2, Ahir.AddDays(-12), Ahir.AddDays(1)));
            Assert.StartsWith(DateTime.Now.AddDays(-7).ToString("d", ca) + " ", Dades.Valor(llarg, "periode-dades"));
            Assert.Equal("80", Dades.Valor(llarg, "productes-totals"));
        }
    }
}
