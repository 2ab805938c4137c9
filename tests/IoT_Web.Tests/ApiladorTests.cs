using System;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The stacker's dashboard, its period and shift partial and its PDF report (machines of MaquinesVia, without counters).
    [Collection("Lloc")]
    public class ApiladorTests
    {
        static readonly DateTime Ahir = MaquinesVia.Ahir;

        static (string connexio, int mati, int tarda) Crear(string fabrica) =>
            MaquinesVia.Crear(fabrica, "Apilador", "Apiladors", null, null);

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaOElPeriodeDeLesGaletes()
        {
            Crear("F_ApiladorPagina");
            var galetes = new CookieContainer();
            var navegador = await Dades.Entrar("apilador@F_ApiladorPagina.example", "F_ApiladorPagina", galetes: galetes);

            var pagina = await navegador.GetStringAsync("/Apilador/ApiladorBaseView?nomMaquina=Pal1_Via1_Apilador1&idMaquina=11");
            Assert.Contains("<h1>Pal1_Via1_Apilador1</h1>", pagina);
            Assert.Contains("action=\"/Apilador/ApiladorPartial\"", pagina);
            Assert.Equal("8h 0min 0s", Dades.Valor(pagina, "temps-funcionament"));
            Assert.Equal("2", Dades.Valor(pagina, "numero-alarmes"));
            Assert.Contains("Porta oberta", pagina);
            Assert.Contains("<td>88,89</td>", pagina); // disponibilitat: 8 h funcionant de 9 h disponibles
            Assert.Equal("8h 30min 0s", Dades.Valor(await navegador.GetStringAsync("/Apilador/ApiladorBaseView?nomMaquina=Pal1_Via1_Apilador2&idMaquina=12"), "temps-funcionament"));

            galetes.Add(new Uri(Lloc.Adreca), new Cookie("inici", Dades.Data(Ahir.AddHours(14))));
            galetes.Add(new Uri(Lloc.Adreca), new Cookie("final", Dades.Data(Ahir.AddHours(18))));
            var tarda = await navegador.GetStringAsync("/Apilador/ApiladorBaseView?nomMaquina=Pal1_Via1_Apilador1&idMaquina=11");
            Assert.Equal("3h 30min 0s", Dades.Valor(tarda, "temps-funcionament"));
            Assert.Equal("1", Dades.Valor(tarda, "numero-alarmes"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var (_, mati, tarda) = Crear("F_ApiladorParcial");
            var navegador = await Dades.Entrar("apilador@F_ApiladorParcial.example", "F_ApiladorParcial");
            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/Apilador/ApiladorPartial?" + Dades.Periode("Pal1_Via1_Apilador1", 11, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

            Assert.Equal("3h 30min 0s", Dades.Valor(await Parcial(9, 13, 0), "temps-funcionament")); // 9:00-10:00 i 10:30-13:00
            var matins = await Parcial(0, 23, mati);
            Assert.Equal("6h 30min 0s", Dades.Valor(matins, "temps-funcionament")); // 8:00 a 14:00, la fila de les 14:00 inclosa
            Assert.Contains("Encallament", matins);
            var tardes = await Parcial(0, 23, tarda);
            Assert.Equal("3h 30min 0s", Dades.Valor(tardes, "temps-funcionament"));
            Assert.Equal("1", Dades.Valor(tardes, "numero-alarmes"));
            Assert.DoesNotContain("Encallament", tardes);
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode()
        {
            Crear("F_ApiladorPdf");
            var navegador = await Dades.Entrar("apilador@F_ApiladorPdf.example", "F_ApiladorPdf");

            var resposta = await navegador.GetAsync("/Apilador/GenerarPDF?" + Dades.Periode("Pal1_Via1_Apilador1", 11, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            Assert.StartsWith("attachment;", string.Join("", resposta.Content.Headers.GetValues("Content-Disposition")));
            var text = Dades.TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            Assert.Contains("Pal1_Via1_Apilador1", text);
            Assert.Contains("Temps total de funcionament: 8h 0min 0s", text);
            Assert.Contains("Canvis de format : 1", text);
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var (connexio, _, _) = Crear("F_ApiladorLimits");
            Dades.CrearSubMaquina(connexio, 13, "Pal1_Via1_Apilador3", "Apilador", 1);
            var navegador = await Dades.Entrar("apilador@F_ApiladorLimits.example", "F_ApiladorLimits");
            var ca = new CultureInfo("ca-ES");

            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync("/Apilador/ApiladorBaseView?nomMaquina=Pal1_Via1_Apilador3&idMaquina=13"));
            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync(
                "/Apilador/ApiladorPartial?" + Dades.Periode("Pal1_Via1_Apilador1", 11, Ahir.AddHours(20), Ahir.AddHours(22))));

            // Abans de la primera fila: el període comença a la primera fila
            var abans = await navegador.GetStringAsync("/Apilador/ApiladorPartial?" + Dades.Periode("Pal1_Via1_Apilador1", 11, Ahir.AddDays(-1), Ahir.AddHours(12)));
            Assert.StartsWith(Ahir.AddHours(8).ToString(ca) + " ", Dades.Valor(abans, "periode-dades"));
            Assert.Equal("2h 0min 0s", Dades.Valor(abans, "temps-funcionament"));

            // Més de set dies: els darrers set dies, sense la fila antiga
            var llarg = await navegador.GetStringAsync("/Apilador/ApiladorPartial?" + Dades.Periode("Pal1_Via1_Apilador2", 12, Ahir.AddDays(-12), Ahir.AddDays(1)));
            Assert.StartsWith(DateTime.Now.AddDays(-7).ToString("d", ca) + " ", Dades.Valor(llarg, "periode-dades"));
            Assert.Equal("8h 30min 0s", Dades.Valor(llarg, "temps-funcionament"));
        }
    }
}
