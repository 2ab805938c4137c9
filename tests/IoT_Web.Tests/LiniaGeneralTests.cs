using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The general line's dashboard and parent page (sums of its infeeds and strapex), its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class LiniaGeneralTests
    {
        static readonly DateTime Ahir = DateTime.Today.AddDays(-1);

        // LiniaGeneral1 (its own table, an infeed and a strapex, ×1) and LiniaGeneral2 (Conjunt, ×2): see LiniaTests.InfeedIStrapex.
        static async Task<HttpClient> Entrar(string fabrica)
        {
            var connexio = Dades.CrearFabrica("lg@" + fabrica + ".example", fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, "LiniaGeneral1", "LiniaGeneral");
            Dades.CrearMaquina(connexio, 2, "LiniaGeneral2", "LiniaGeneral", conjunt: true);
            LiniaTests.InfeedIStrapex(connexio, "LiniaGeneral1", 1, 1, 1);
            LiniaTests.InfeedIStrapex(connexio, "LiniaGeneral2", 2, 3, 2);
            Dades.Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            var galetes = new CookieContainer();
            galetes.Add(new Uri(Lloc.Adreca), new Cookie("inici", Dades.Data(Ahir)));
            galetes.Add(new Uri(Lloc.Adreca), new Cookie("final", Dades.Data(Ahir.AddHours(23))));
            return await Dades.Entrar("lg@" + fabrica + ".example", fabrica, galetes: galetes);
        }

        static Task<string> Parcial(HttpClient n, double inici, double final, int torn = 0) => n.GetStringAsync(
            "/LiniaGeneral/LiniaGeneralPartial?" + Dades.Periode("LiniaGeneral1", 1, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

        [Fact]
        public async Task LaPaginaILaDelConjuntSumenLesAlimentacionsIElsStrapex()
        {
            var n = await Entrar("F_LiniaGeneralPagina");

            var pagina = await n.GetStringAsync("/LiniaGeneral/LiniaGeneralBaseView?nomMaquina=LiniaGeneral1&idMaquina=1");
            Assert.Contains("<h1>LiniaGeneral1</h1>", pagina);
            Assert.Contains("action=\"/LiniaGeneral/LiniaGeneralPartial\"", pagina);
            Assert.Equal("270", Dades.Valor(pagina, "caixes-totals"));
            Assert.Equal("9", Dades.Valor(pagina, "rebuig-totals"));
            Assert.Contains("<tr><th>L1</th><td>90</td><th>L2</th><td>180</td></tr>", pagina);
            Assert.Contains("Plotly.newPlot", pagina);

            var conjunt = await n.GetStringAsync("/LiniaGeneral/LiniaGeneralParentBaseView?nomMaquina=LiniaGeneral2&idMaquina=2");
            Assert.Equal("540", Dades.Valor(conjunt, "caixes-totals"));
            Assert.Equal("18", Dades.Valor(conjunt, "rebuig-totals"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var n = await Entrar("F_LiniaGeneralParcial");

            var estret = await Parcial(n, 9.5, 11.5);
            Assert.Equal("30", Dades.Valor(estret, "caixes-totals"));
            Assert.Equal("1", Dades.Valor(estret, "rebuig-totals"));
            Assert.Equal("4", Dades.Valor(await Parcial(n, 0, 23, 1), "rebuig-totals"));
            Assert.Equal("0", Dades.Valor(await Parcial(n, 20, 22), "caixes-totals"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbElNomIElPeriode()
        {
            var n = await Entrar("F_LiniaGeneralPdf");

            var resposta = await n.GetAsync("/LiniaGeneral/GenerarPDF?" + Dades.Periode("LiniaGeneral1", 1, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            Assert.Contains("attachment;filename=Informe_LiniaGeneral1_", resposta.Content.Headers.ToString());
            var text = Dades.TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            Assert.Contains("LiniaGeneral1", text);
            Assert.Contains("Inici: " + Ahir.ToString(new System.Globalization.CultureInfo("ca-ES")), text);
        }
    }
}
