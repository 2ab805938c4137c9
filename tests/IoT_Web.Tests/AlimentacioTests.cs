using System;
using System.Globalization;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The infeed's dashboard (two lanes, four scanners), its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class AlimentacioTests
    {
        static readonly DateTime Ahir = DateTime.Today.AddDays(-1);

        // Two infeeds: Alimentacio1 over yesterday's two shifts (500 + 250 boxes, 15 unread by scanner 1, one jam alarm),
        // Alimentacio2 with a row nine days before its last day (80 boxes on its last day).
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabrica("alimentacio@" + fabrica + ".example", fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, "Alimentacio1", "Alimentacio");
            Dades.CrearMaquina(connexio, 2, "Alimentacio2", "Alimentacio");
            Lloc.Sql(connexio, "INSERT INTO Info_Alimentacio1_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (9, 'Cinta', 'Cinta', 'Belt', 'Caixa encallada', 'Caja atascada', 'Box jammed')");
            Lloc.Sql(connexio, "INSERT INTO Info_Alimentacio1_Escaners (ID, Nom) VALUES (1, 'Escaner A')");
            Dades.Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            Dades.Torn(connexio, "Tarda", TimeSpan.FromHours(14), TimeSpan.FromHours(22));
            void Estat(string nom, double hora, double hores, int estat, int alarma, bool noLlegit, int l1, int l2, int noLlegits, int llegits) =>
                Dades.Estat(connexio, nom, Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma, ("ScannerNoRead_1", noLlegit),
                    ("ScannerNoRead_2", false), ("ScannerNoRead_3", false), ("ScannerNoRead_4", false), ("CaixesTotals_L1", l1), ("CaixesTotals_L2", l2),
                    ("TotalNoReads_E1", noLlegits), ("TotalGoodReads_1", llegits));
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
            Crear("F_AlimentacioPagina");
            var navegador = await Dades.Entrar("alimentacio@F_AlimentacioPagina.example", "F_AlimentacioPagina");

            var pagina = await navegador.GetStringAsync("/Alimentacio/AlimentacioBaseView?nomMaquina=Alimentacio1&idMaquina=1");
            Assert.Contains("<h1>Alimentacio1</h1>", pagina);
            Assert.Contains("action=\"/Alimentacio/AlimentacioPartial\"", pagina);
            Assert.Equal("750", Dades.Valor(pagina, "caixes-totals"));
            Assert.Equal("500", Dades.Valor(pagina, "caixes-l1"));
            Assert.Equal("250", Dades.Valor(pagina, "caixes-l2"));
            Assert.Equal("1", Dades.Valor(pagina, "numero-alarmes"));
            Assert.Equal("15/min", Dades.Valor(pagina, "cadencia-mitja"));
            Assert.Contains("<tr data-escaner=\"1\"><td>No llegits Escaner A</td><td class=\"caixes\">15</td>", pagina);
            Assert.Contains("Caixa encallada", pagina);

            var segona = await navegador.GetStringAsync("/Alimentacio/AlimentacioBaseView?nomMaquina=Alimentacio2&idMaquina=2");
            Assert.Equal("80", Dades.Valor(segona, "caixes-totals"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            Crear("F_AlimentacioParcial");
            var navegador = await Dades.Entrar("alimentacio@F_AlimentacioParcial.example", "F_AlimentacioParcial");
            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/Alimentacio/AlimentacioPartial?" + Dades.Periode("Alimentacio1", 1, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

            Assert.Equal("150", Dades.Valor(await Parcial(9, 12, 0), "caixes-totals"));
            var mati = await Parcial(0, 23, 1);
            Assert.Equal("450", Dades.Valor(mati, "caixes-totals"));
            Assert.Equal("1", Dades.Valor(mati, "numero-alarmes"));
            var tarda = await Parcial(0, 23, 2);
            Assert.Equal("300", Dades.Valor(tarda, "caixes-totals"));
            Assert.Equal("0", Dades.Valor(tarda, "numero-alarmes"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode()
        {
            Crear("F_AlimentacioPdf");
            var navegador = await Dades.Entrar("alimentacio@F_AlimentacioPdf.example", "F_AlimentacioPdf");

            var resposta = await navegador.GetAsync("/Alimentacio/GenerarPDF?" + Dades.Periode("Alimentacio1", 1, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            Assert.Contains("attachment;filename=Informe_Alimentacio1_", resposta.Content.Headers.ToString());
            var text = Dades.TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            Assert.Contains("Alimentacio1", text);
            Assert.Contains("Caixes totals: 750", text);
            Assert.Contains("Magatzem 1 : 15", text);
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var connexio = Crear("F_AlimentacioLimits");
            Dades.CrearMaquina(connexio, 3, "Alimentacio3", "Alimentacio");
            var navegador = await Dades.Entrar("alimentacio@F_AlimentacioLimits.example", "F_AlimentacioLimits");
            var ca = new CultureInfo("ca-ES");

            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync("/Alimentacio/AlimentacioBaseView?nomMaquina=Alimentacio3&idMaquina=3"));
            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync(
                "/Alimentacio/AlimentacioPartial?" + Dades.Periode("Alimentacio1", 1, Ahir.AddHours(20), Ahir.AddHours(22))));

            var abans = await navegador.GetStringAsync("/Alimentacio/AlimentacioPartial?" + Dades.Periode("Alimentacio1", 1, Ahir.AddDays(-1), Ahir.AddHours(12)));
            Assert.StartsWith(Ahir.AddHours(6).ToString(ca) + " ", Dades.Valor(abans, "periode-dades"));
            Assert.Equal("150", Dades.Valor(abans, "caixes-totals"));

            var llarg = await navegador.GetStringAsync("/Alimentacio/AlimentacioPartial?" + Dades.Periode("Alimentacio2", 2, Ahir.AddDays(-12), Ahir.AddDays(1)));
            Assert.StartsWith(DateTime.Now.AddDays(-7).ToString("d", ca) + " ", Dades.Valor(llarg, "periode-dades"));
            Assert.Equal("80", Dades.Valor(llarg, "caixes-totals"));
        }
    }
}
