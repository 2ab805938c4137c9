using System;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The line's dashboard, its period and shift partial, its PDF report and the parent page over its infeed and strapex.
    [Collection("Lloc")]
    public class LiniaTests
    {
        static readonly DateTime Ahir = DateTime.Today.AddDays(-1);
        static readonly int[] Hores = { 8, 9, 10, 11, 12, 15, 16, 17 };
        static int Estat(int h) => h == 10 || h == 16 ? 2 : h == 12 ? 1 : 4;
        static int Alarma(int h) => h == 10 || h == 16 ? 7 : 0;

        // An infeed (Alimentacio <pare>_Infeed<id>: boxes 10·h·k on L1 and twice that on L2) and a strapex
        // (Strapex <pare>_Strapex<id>: h·k rejected), hourly yesterday from 8 h to 17 h. Also used by LiniaGeneralTests.
        public static void InfeedIStrapex(string connexio, string pare, int idPare, int id, int k)
        {
            string infeed = pare + "_Infeed" + id, strapex = pare + "_Strapex" + id;
            Dades.CrearSubMaquina(connexio, id, "Infeed" + id, "Alimentacio", idPare);
            Dades.CrearSubMaquina(connexio, id + 1, "Strapex" + id, "Strapex", idPare);
            Dades.CrearTaules(connexio, infeed, "Alimentacio");
            Dades.CrearTaules(connexio, strapex, "Strapex");
            foreach (var h in Hores)
            {
                Dades.Estat(connexio, infeed, Ahir.AddHours(h), TimeSpan.FromHours(1), Estat(h), Alarma(h), ("ScannerNoRead_1", false), ("ScannerNoRead_2", false),
                    ("ScannerNoRead_3", false), ("ScannerNoRead_4", false), ("CaixesTotals_L1", 10 * h * k), ("CaixesTotals_L2", 20 * h * k));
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
            var connexio = Dades.CrearFabrica("linia@" + fabrica + ".example", fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, "Linia1", "Linia");
            Dades.CrearMaquina(connexio, 2, "Linia2", "Linia");
            Dades.CrearMaquina(connexio, 3, "Linies", "Linia", conjunt: true);
            InfeedIStrapex(connexio, "Linies", 3, 1, 1);
            Lloc.Sql(connexio, "INSERT INTO Info_Linies_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (7, 'Cinta', 'Cinta', 'Belt', 'Cinta aturada', 'Cinta parada', 'Belt stopped')");
            Dades.Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            Dades.Torn(connexio, "Tarda", TimeSpan.FromHours(14), TimeSpan.FromHours(22));
            foreach (var (nom, k) in new[] { ("Linia1", 1), ("Linia2", 2), ("Linies", 1) })
                foreach (var h in Hores)
                {
                    Dades.Estat(connexio, nom, Ahir.AddHours(h), TimeSpan.FromHours(1), Estat(h), Alarma(h), ("CaixesTotals", 10 * h * k));
                    Dades.Cadencia(connexio, nom, Ahir.AddHours(h), h);
                }
            Dades.Estat(connexio, "Linia2", Ahir.AddDays(-9), TimeSpan.FromHours(1), 4, 0, ("CaixesTotals", 5));
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaLinia()
        {
            Crear("F_LiniaPagina");
            var navegador = await Dades.Entrar("linia@F_LiniaPagina.example", "F_LiniaPagina");

            var pagina = await navegador.GetStringAsync("/Linia/LiniaBaseView?nomMaquina=Linia1&idMaquina=1");
            Assert.Contains("<h1>Linia1</h1>", pagina);
            Assert.Contains("action=\"/Linia/LiniaPartial\"", pagina);
            Assert.Equal("170", Dades.Valor(pagina, "productes-totals"));
            Assert.Equal("2", Dades.Valor(pagina, "numero-alarmes"));
            Assert.Contains("<tr data-estat=\"2\"><td>Aturat</td><td>02:00:00</td>", pagina);
            Assert.Contains("Cinta aturada", pagina);

            Assert.Equal("340", Dades.Valor(await navegador.GetStringAsync("/Linia/LiniaBaseView?nomMaquina=Linia2&idMaquina=2"), "productes-totals"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            Crear("F_LiniaParcial");
            var navegador = await Dades.Entrar("linia@F_LiniaParcial.example", "F_LiniaParcial");
            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/Linia/LiniaPartial?" + Dades.Periode("Linia1", 1, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

            Assert.Equal("100", Dades.Valor(await Parcial(9.5, 11.5, 0), "productes-totals"));
            var mati = await Parcial(0, 23, 1);
            Assert.Equal("120", Dades.Valor(mati, "productes-totals"));
            Assert.Equal("1", Dades.Valor(mati, "numero-alarmes"));
            var tarda = await Parcial(0, 23, 2);
            Assert.Equal("170", Dades.Valor(tarda, "productes-totals"));
            Assert.Contains("<tr data-estat=\"4\"><td>Funcionament</td><td>02:00:00</td>", tarda);
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode()
        {
            Crear("F_LiniaPdf");
            var navegador = await Dades.Entrar("linia@F_LiniaPdf.example", "F_LiniaPdf");

            var resposta = await navegador.GetAsync("/Linia/GenerarPDF?" + Dades.Periode("Linia1", 1, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            Assert.Contains("attachment;filename=Informe_Linia1_", resposta.Content.Headers.ToString());
            var text = Dades.TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            Assert.Contains("Linia1", text);
            Assert.Contains("Caixes totals: 170", text);
        }

        [Fact]
        public async Task LaPaginaDelConjuntSumaLAlimentacioIElStrapex()
        {
            Crear("F_LiniaConjunt");
            var galetes = new CookieContainer();
            galetes.Add(new Uri(Lloc.Adreca), new Cookie("inici", Dades.Data(Ahir)));
            galetes.Add(new Uri(Lloc.Adreca), new Cookie("final", Dades.Data(Ahir.AddHours(23))));
            var navegador = await Dades.Entrar("linia@F_LiniaConjunt.example", "F_LiniaConjunt", galetes: galetes);

            var pagina = await navegador.GetStringAsync("/Linia/LiniaParentBaseView?nomMaquina=Linies&idMaquina=3");
            Assert.Contains("action=\"/Linia/LiniaParentPartial\"", pagina);
            Assert.Equal("270", Dades.Valor(pagina, "caixes-totals"));
            Assert.Equal("90", Dades.Valor(pagina, "caixes-linia1"));
            Assert.Equal("9", Dades.Valor(pagina, "rebuig-totals"));
            Assert.Contains("/Strapex/StrapexBaseView?nomMaquina=Linies_Strapex1", pagina);

            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/Linia/LiniaParentPartial?" + Dades.Periode("Linies", 3, Ahir.AddHours(inici), Ahir.AddHours(final), torn));
            Assert.Equal("30", Dades.Valor(await Parcial(9.5, 11.5, 0), "caixes-totals"));
            Assert.Equal("4", Dades.Valor(await Parcial(0, 23, 1), "rebuig-totals"));
            Assert.Equal("0", Dades.Valor(await Parcial(20, 22, 0), "caixes-totals"));
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var connexio = Crear("F_LiniaLimits");
            Dades.CrearMaquina(connexio, 4, "Linia3", "Linia");
            var navegador = await Dades.Entrar("linia@F_LiniaLimits.example", "F_LiniaLimits");
            var ca = new CultureInfo("ca-ES");

            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync("/Linia/LiniaBaseView?nomMaquina=Linia3&idMaquina=4"));
            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync(
                "/Linia/LiniaPartial?" + Dades.Periode("Linia1", 1, Ahir.AddHours(20), Ahir.AddHours(22))));

            var abans = await navegador.GetStringAsync("/Linia/LiniaPartial?" + Dades.Periode("Linia1", 1, Ahir.AddDays(-1), Ahir.AddHours(23)));
            Assert.StartsWith(Ahir.AddHours(8).ToString(ca) + " ", Dades.Valor(abans, "periode-dades"));
            Assert.Equal("2", Dades.Valor(abans, "numero-alarmes"));

            var llarg = await navegador.GetStringAsync("/Linia/LiniaPartial?" + Dades.Periode("Linia2", 2, Ahir.AddDays(-12), Ahir.AddDays(1)));
            Assert.StartsWith(DateTime.Now.AddDays(-7).ToString("d", ca) + " ", Dades.Valor(llarg, "periode-dades"));
            Assert.DoesNotContain(Ahir.AddDays(-9).ToString("d", ca), llarg);
            Assert.Equal("2", Dades.Valor(llarg, "numero-alarmes"));
        }
    }
}
