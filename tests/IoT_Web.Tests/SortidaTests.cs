using System;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The outfeed's dashboard, its period and shift partial and its PDF report (machines of MaquinesVia).
    [Collection("Lloc")]
    public class SortidaTests
    {
        static readonly DateTime Ahir = MaquinesVia.Ahir;

        static (string connexio, int mati, int tarda) Crear(string fabrica) =>
            MaquinesVia.Crear(fabrica, "Sortida", "Sortides", "PaletsTotals", "MosaicId");

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaOElPeriodeDeLesGaletes()
        {
            Crear("F_SortidaPagina");
            var galetes = new CookieContainer();
            var navegador = await Dades.Entrar("sortida@F_SortidaPagina.example", "F_SortidaPagina", galetes: galetes);

            var pagina = await navegador.GetStringAsync("/Sortida/SortidaBaseView?nomMaquina=Pal1_Via1_Sortida1&idMaquina=11");
            Assert.Contains("<h1>Pal1_Via1_Sortida1</h1>", pagina);
            Assert.Contains("action=\"/Sortida/SortidaPartial\"", pagina);
            Assert.Equal("800", Dades.Valor(pagina, "palets-totals"));
            Assert.Equal("2", Dades.Valor(pagina, "numero-alarmes"));
            Assert.Contains("Porta oberta", pagina);
            Assert.Contains("<td>88,89</td>", pagina); // disponibilitat: 8 h funcionant de 9 h disponibles
            Assert.Equal("80", Dades.Valor(await navegador.GetStringAsync("/Sortida/SortidaBaseView?nomMaquina=Pal1_Via1_Sortida2&idMaquina=12"), "palets-totals"));

            galetes.Add(new Uri(Lloc.Adreca), new Cookie("inici", Dades.Data(Ahir.AddHours(14))));
            galetes.Add(new Uri(Lloc.Adreca), new Cookie("final", Dades.Data(Ahir.AddHours(18))));
            var tarda = await navegador.GetStringAsync("/Sortida/SortidaBaseView?nomMaquina=Pal1_Via1_Sortida1&idMaquina=11");
            Assert.Equal("500", Dades.Valor(tarda, "palets-totals"));
            Assert.Equal("1", Dades.Valor(tarda, "numero-alarmes"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var (_, mati, tarda) = Crear("F_SortidaParcial");
            var navegador = await Dades.Entrar("sortida@F_SortidaParcial.example", "F_SortidaParcial");
            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/Sortida/SortidaPartial?" + Dades.Periode("Pal1_Via1_Sortida1", 11, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

            Assert.Equal("500", Dades.Valor(await Parcial(14, 18, 0), "palets-totals"));
            var matins = await Parcial(0, 23, mati);
            Assert.Equal("600", Dades.Valor(matins, "palets-totals")); // 8:00 a 14:00, la fila de les 14:00 inclosa
            Assert.Contains("Encallament", matins);
            var tardes = await Parcial(0, 23, tarda);
            Assert.Equal("200", Dades.Valor(tardes, "palets-totals"));
            Assert.Equal("1", Dades.Valor(tardes, "numero-alarmes"));
            Assert.DoesNotContain("Encallament", tardes);
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode()
        {
            Crear("F_SortidaPdf");
            var navegador = await Dades.Entrar("sortida@F_SortidaPdf.example", "F_SortidaPdf");

            var resposta = await navegador.GetAsync("/Sortida/GenerarPDF?" + Dades.Periode("Pal1_Via1_Sortida1", 11, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            Assert.StartsWith("attachment;", string.Join("", resposta.Content.Headers.GetValues("Content-Disposition")));
            var text = Dades.TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            Assert.Contains("Pal1_Via1_Sortida1", text);
            Assert.Contains("Caixes totals: 800", text);
            Assert.Contains("Canvis de format : 1", text);
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var (connexio, _, _) = Crear("F_SortidaLimits");
            Dades.CrearSubMaquina(connexio, 13, "Pal1_Via1_Sortida3", "Sortida", 1);
            var navegador = await Dades.Entrar("sortida@F_SortidaLimits.example", "F_SortidaLimits");
            var ca = new CultureInfo("ca-ES");

            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync("/Sortida/SortidaBaseView?nomMaquina=Pal1_Via1_Sortida3&idMaquina=13"));
            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync(
                "/Sortida/SortidaPartial?" + Dades.Periode("Pal1_Via1_Sortida1", 11, Ahir.AddHours(20), Ahir.AddHours(22))));

            // Abans de la primera fila: el període comença a la primera fila
            var abans = await navegador.GetStringAsync("/Sortida/SortidaPartial?" + Dades.Periode("Pal1_Via1_Sortida1", 11, Ahir.AddDays(-1), Ahir.AddHours(12)));
            Assert.StartsWith(Ahir.AddHours(8).ToString(ca) + " ", Dades.Valor(abans, "periode-dades"));
            Assert.Equal("50", Dades.Valor(abans, "palets-totals"));

            // Més de set dies: els darrers set dies, sense la fila antiga
            var llarg = await navegador.GetStringAsync("/Sortida/SortidaPartial?" + Dades.Periode("Pal1_Via1_Sortida2", 12, Ahir.AddDays(-12), Ahir.AddDays(1)));
            Assert.StartsWith(DateTime.Now.AddDays(-7).ToString("d", ca) + " ", Dades.Valor(llarg, "periode-dades"));
            Assert.Equal("80", Dades.Valor(llarg, "palets-totals"));
        }
    }
}
