using System;
using System.Globalization;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The base vision machine's dashboard, its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class BasesTests
    {
        static readonly DateTime Ahir = DateTime.Today.AddDays(-1);

        // Two machines: Bases1 over yesterday's two shifts (900 bases, two projects, four rejects: 301 Serigrafia and
        // 5 General at 8:00, 401 Data lot at 13:00, 1001 Fatal at 20:00), Bases2 with a row nine days before its last day
        // (80 bases on its last day).
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabrica("bases@" + fabrica + ".example", fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, "Bases1", "Bases");
            Dades.CrearMaquina(connexio, 2, "Bases2", "Bases");
            foreach (var t in new[] { "EstatsMaquina", "EstatsVisio", "EstatsRebutjador" })
                Lloc.Sql(connexio, "INSERT INTO Info_Bases1_" + t + " (Id, color, ca, es, en) VALUES (1, 'green', 'Marxa', 'Marcha', 'Running'); " +
                    "INSERT INTO Info_Bases1_" + t + " (Id, color, ca, es, en) VALUES (2, 'red', 'Error', 'Error', 'Error')");
            Lloc.Sql(connexio, "INSERT INTO Info_Bases1_Projectes (Id, Nom, Color) VALUES (1, 'Base A', 'blue'); INSERT INTO Info_Bases1_Projectes (Id, Nom, Color) VALUES (2, 'Base B', 'orange')");
            Dades.Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            Dades.Torn(connexio, "Tarda", TimeSpan.FromHours(14), TimeSpan.FromHours(22));
            void E(string nom, double hora, double hores, int estat, int projecte, int productes, int p1 = 0, int p2 = 0, int p3 = 0) => Lloc.Sql(connexio,
                "INSERT INTO [" + nom + "] (Inici, Duracio, Final, EstatVisio, EstatRebutjador, EstatMaquina, Cadencia, ProjecteId, ProductesTotals, Producte_1, Producte_2, Producte_3) " +
                "VALUES (@i, @d, @f, @e, @e, @e, 12, @p, @t, @p1, @p2, @p3)", ("@i", Ahir.AddHours(hora)), ("@d", TimeSpan.FromHours(hores)),
                ("@f", Ahir.AddHours(hora + hores)), ("@e", estat), ("@p", projecte), ("@t", productes), ("@p1", p1), ("@p2", p2), ("@p3", p3));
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
            Crear("F_BasesPagina");
            var navegador = await Dades.Entrar("bases@F_BasesPagina.example", "F_BasesPagina");

            var pagina = await navegador.GetStringAsync("/Bases/BasesBaseView?nomMaquina=Bases1&idMaquina=1");
            Assert.Contains("<h1>Bases1</h1>", pagina);
            Assert.Contains("action=\"/Bases/BasesPartial\"", pagina);
            Assert.Equal("900", Dades.Valor(pagina, "productes-totals"));
            Assert.Equal("4", Dades.Valor(pagina, "productes-rebutjats"));
            Assert.Equal("896", Dades.Valor(pagina, "productes-acceptats"));
            Assert.Equal("1", Dades.Valor(pagina, "rebuig-data"));
            Assert.Equal("95,31", Dades.Valor(pagina, "percentatge"));
            Assert.Equal("1", Dades.Valor(pagina.Substring(pagina.IndexOf("data-projecte=\"2\" data-via=\"3\"")), "rebuig-via"));

            var segona = await navegador.GetStringAsync("/Bases/BasesBaseView?nomMaquina=Bases2&idMaquina=2");
            Assert.Equal("80", Dades.Valor(segona, "productes-totals"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            Crear("F_BasesParcial");
            var navegador = await Dades.Entrar("bases@F_BasesParcial.example", "F_BasesParcial");
            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/Bases/BasesPartial?" + Dades.Periode("Bases1", 1, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

            Assert.Equal("800", Dades.Valor(await Parcial(8, 20.5, 0), "productes-totals"));
            var mati = await Parcial(0, 23, 1);
            Assert.Equal("300", Dades.Valor(mati, "productes-totals"));
            Assert.Equal("3", Dades.Valor(mati, "productes-rebutjats"));
            var tarda = await Parcial(0, 23, 2);
            Assert.Equal("100", Dades.Valor(tarda, "productes-totals"));
            Assert.Equal("1", Dades.Valor(tarda, "productes-rebutjats"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode()
        {
            Crear("F_BasesPdf");
            var navegador = await Dades.Entrar("bases@F_BasesPdf.example", "F_BasesPdf");

            var resposta = await navegador.GetAsync("/Bases/GenerarPDF?" + Dades.Periode("Bases1", 1, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            Assert.StartsWith("attachment", string.Join(";", resposta.Content.Headers.GetValues("Content-Disposition")));
            var text = Dades.TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            Assert.Contains("Bases1", text);
            Assert.Contains("95,31", text);
            Assert.Contains("Base B", text);
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var connexio = Crear("F_BasesLimits");
            Dades.CrearMaquina(connexio, 3, "Bases3", "Bases");
            var navegador = await Dades.Entrar("bases@F_BasesLimits.example", "F_BasesLimits");
            var ca = new CultureInfo("ca-ES");

            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync("/Bases/BasesBaseView?nomMaquina=Bases3&idMaquina=3"));
            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync(
                "/Bases/BasesPartial?" + Dades.Periode("Bases2", 2, Ahir.AddDays(-5), Ahir.AddDays(-4))));

            // Abans de la primera fila: el període comença a la primera fila
            var abans = await navegador.GetStringAsync("/Bases/BasesPartial?" + Dades.Periode("Bases1", 1, Ahir.AddDays(-1), Ahir.AddHours(13.5)));
            Assert.StartsWith(Ahir.AddHours(6).ToString(ca) + " ", Dades.Valor(abans, "periode-dades"));
            Assert.Equal("300", Dades.Valor(abans, "productes-totals"));

            // Més de set dies: els darrers set dies, sense la fila antiga
            var llarg = await navegador.GetStringAsync("/Bases/BasesPartial?" + Dades.Periode("Bases2", 2, Ahir.AddDays(-12), Ahir.AddDays(1)));
            Assert.StartsWith(DateTime.Now.AddDays(-7).ToString("d", ca) + " ", Dades.Valor(llarg, "periode-dades"));
            Assert.Equal("80", Dades.Valor(llarg, "productes-totals"));
        }
    }
}
