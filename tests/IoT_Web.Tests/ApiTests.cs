/*
 * xUnit tests that seed a factory database through the Dades helpers, call the report API through
 * Lloc.Navegador(), and check either the returned JSON or the text extracted from the PDF. Crear
 * seeds a machine with two state rows, Url builds the query string, and Pdf fetches the file,
 * checks it and extracts its text.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IoT_Web.Tests
{
    // The Web API the report service calls, with no sign-in: a machine's PDF report for a period, in a language,
    // on the factory database given by its connection string; and the machines of the last factory.
    [Collection("Lloc")]
    public class ApiTests
    {
        // Whole seconds: the period the code cuts to the rows (Maquina.ComprovarInterval) is written without milliseconds.
        static readonly DateTime Ara = DateTime.Today.AddSeconds((int)DateTime.Now.TimeOfDay.TotalSeconds);

        // The machine (id 1, its tables named as the code builds them) running 3 h ago, then stopped with alarm 12;
        // each column given holds 1.
        static string Crear(string fabrica, string tipus, string nom, params string[] columnes)
        {
            // A distinct user and factory per call keep each theory case on its own data.
            var connexio = Dades.CrearFabrica("api@" + fabrica + ".example", fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, nom, tipus, magatzems: 1);
            // Each column name becomes a (name, 1) pair for the state rows.
            var altres = columnes.Select(c => (c, (object)1)).ToArray();
            Dades.Estat(connexio, nom, Ara.AddHours(-3), TimeSpan.FromHours(1), 4, 0, altres);
            Dades.Estat(connexio, nom, Ara.AddHours(-2), TimeSpan.FromHours(1), 2, 12, altres);
            return connexio;
        }

        /// <summary>
        /// Dates and the connection string are escaped because they contain spaces, colons, "=" or
        /// ";"; only Formadora gets the magatzems parameter.
        /// </summary>
        static string Url(string tipus, string nom, string connexio, string idioma, DateTime inici, DateTime final, int torn = 0) =>
            "/api/" + tipus + "Api/ObtenirPDF?nomMaquina=" + nom + "&inici=" + Uri.EscapeDataString(Dades.Data(inici)) + "&final=" + Uri.EscapeDataString(Dades.Data(final)) +
            "&torn=" + torn + "&idMaquina=1" + (tipus == "Formadora" ? "&magatzems=1" : "") + "&connexio=" + Uri.EscapeDataString(connexio) + "&idioma=" + idioma;

        static async Task<string> Pdf(string tipus, string nom, string connexio, string idioma, DateTime inici, DateTime final, int torn = 0)
        {
            var json = JObject.Parse(await Lloc.Navegador().GetStringAsync(Url(tipus, nom, connexio, idioma, inici, final, torn)));
            // The body is JSON whose FileContents field carries the PDF as base64.
            var pdf = Convert.FromBase64String((string)json["FileContents"]);
            // Every PDF file begins with the bytes %PDF.
            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
            return Dades.TextPdf(pdf);
        }

        /// <summary>
        /// Each case gives a machine type, a name, a language and the extra columns its table is
        /// seeded with.
        /// </summary>
        [Theory]
        [InlineData("Aranya", "Aranya1", "ca", "ProductesTotals,RebuigTotal")]
        [InlineData("Entrada", "Pal1_Via1_Entrada1", "en", "CaixesTotals,ProducteId")]
        [InlineData("Formadora", "Formadora1", "ca", "Magatzem,CaixaId,ProducteId_1,CaixesTotals,CaixesTotals_1")]
        [InlineData("Girador", "Pal1_Via1_Girador1", "en", "CaixesTotals,ProducteId")]
        [InlineData("Linia", "Linia1", "en", "CaixesTotals")]
        [InlineData("Robot", "Pal1_Via1_Robot1", "ca", "AgafadesTotals,ProducteId,Magatzem")]
        [InlineData("Sortida", "Pal1_Via1_Sortida1", "en", "PaletsTotals,MosaicId")]
        [InlineData("Tancadora", "Tancadora1", "ca", "CaixesTotals,CaixaId")]
        [InlineData("Tapador", "Tapador1", "en", "CaixaId,CaixesTotals,ProducteId_1,ProducteId_2")]
        public async Task ElPdfEsDeLaMaquinaEnLIdiomaDemanat(string tipus, string nom, string idioma, string columnes)
        {
            var connexio = Crear("F_Api" + tipus, tipus, nom, columnes.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            var text = await Pdf(tipus, nom, connexio, idioma, Ara.AddDays(-1), Ara);
            Assert.Contains(nom, text);
            // The factory name passed to Crear must appear in the report as well.
            Assert.Contains("F_Api" + tipus, text);
            Assert.Contains(idioma == "ca" ? "Informe de la màquina" : "Machine report", text);
            // The heading must appear only in the requested language.
            Assert.DoesNotContain(idioma == "ca" ? "Machine report" : "Informe de la màquina", text);
        }

        // Yesterday 8-10 h and 15-18 h, the counter going 100 -> 160 and 400 -> 500. The shift is the report's own,
        // read with the connection given; before the first row or after the last one there is no state for the
        // report's last figures (Estats.Last()) and the call fails.
        [Fact]
        public async Task ElTornIUnPeriodeSenseFiles()
        {
            var ahir = DateTime.Today.AddDays(-1);
            var connexio = Dades.CrearFabrica("api@F_ApiTorn.example", "F_ApiTorn", "Linia 1");
            Dades.CrearMaquina(connexio, 1, "Tancadora1", "Tancadora");
            // Four rows with counter values; the 15:00 row lasts 2 h and the others 1 h.
            foreach (var (hora, estat, caixes) in new[] { (8, 4, 100), (9, 2, 160), (15, 4, 400), (17, 2, 500) })
                Dades.Estat(connexio, "Tancadora1", ahir.AddHours(hora), TimeSpan.FromHours(hora == 15 ? 2 : 1), estat, 0, ("CaixesTotals", caixes));
            // The afternoon shift, 14:00 to 22:00, contains only the 15:00 and 17:00 rows.
            var tarda = Dades.Torn(connexio, "Tarda", TimeSpan.FromHours(14), TimeSpan.FromHours(22));

            var text = await Pdf("Tancadora", "Tancadora1", connexio, "ca", ahir, ahir.AddDays(1), tarda);
            // Expects a count of 500 − 400 = 100 and 2 h of running from the 15:00 row alone, so
            // the morning rows must fall outside the shift.
            Assert.Contains("Caixes totals: 100", text);
            Assert.Contains("Temps total de funcionament: 2h 0min 0s", text);
            // One period, ten days back, lies before every row; the other, 20:00 to 22:00, lies
            // after the last row ends at 18:00. Both expect status 500.
            foreach (var (inici, final) in new[] { (ahir.AddDays(-10), ahir.AddDays(-9)), (ahir.AddHours(20), ahir.AddHours(22)) })
                Assert.Equal(500, (int)(await Lloc.Navegador().GetAsync(Url("Tancadora", "Tancadora1", connexio, "ca", inici, final))).StatusCode);
        }

        [Fact]
        public async Task LaInformacioSonLesMaquinesDeLaDarreraFabrica()
        {
            Dades.CrearUsuari("api@F_ApiInfo.example", "en");
            var connexio = Dades.CrearFabrica("api@F_ApiInfo.example", "F_ApiInfo", "Linia 1");
            Dades.CrearMaquina(connexio, 1, "Pal1", "Paletitzador");
            Dades.CrearMaquina(connexio, 2, "Tancadora1", "Tancadora");
            Dades.CrearSubMaquina(connexio, 11, "Pal1_Via1_Entrada1", "Entrada", 1);
            Dades.CrearSubMaquina(connexio, 12, "Pal1_Robot1", "Robot", 1);

            // No connection is passed; the answer comes from the factory created last for the
            // user.
            var info = JObject.Parse(await Lloc.Navegador().GetStringAsync("/api/MaquinesApi/ObtenirInfoBD"));
            Assert.Equal(new[] { "Pal1", "Tancadora1" }, info["maquines"].ToObject<string[]>());
            // Machines and submachines come back in creation order, and each submachine carries
            // its parent id 1.
            Assert.Equal(new[] { 1, 7 }, info["idMaquines"].ToObject<int[]>());
            Assert.Equal(new[] { "Pal1_Via1_Entrada1", "Pal1_Robot1" }, info["submaquines"].ToObject<string[]>());
            Assert.Equal(new[] { 3, 5 }, info["idSubMaquines"].ToObject<int[]>());
            Assert.Equal(new[] { 1, 1 }, info["idMaquinaPare"].ToObject<int[]>());
            Assert.Equal("F_ApiInfo", (string)info["nomBDD"]);
            Assert.Equal(connexio, (string)info["connexio"]);
            Assert.Equal("en", (string)info["idioma"]);
        }
    }
}
