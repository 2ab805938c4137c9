/*
 * Drives the video download through three controllers against the local Axxon server. It then
 * reads the server's request log to check that the export was fetched under its expected file name
 * and deleted afterwards. Descarregar sets up a factory and a logged-in client before its single
 * request.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IoT_Web.Tests
{
    // The clip around a moment, exported from the line's Axxon server (the stand-in of stubs/Axxon, cameras 1 to 4).
    [Collection("Lloc")]
    public class AxxonTests
    {
        const string Axxon = "http://127.0.0.1:8081";

        static async Task<HttpResponseMessage> Descarregar(string controlador, string fabrica, DateTime moment, int camera)
        {
            Dades.CrearFabrica("videos@" + fabrica + ".example", fabrica, "Linia A");
            var navegador = await Dades.Entrar("videos@" + fabrica + ".example", fabrica);
            return await navegador.GetAsync($"/{controlador}/DescarregarVideo?inici={Uri.EscapeDataString(Dades.Data(moment))}&idCamera={camera}");
        }

        [Theory]
        [InlineData("Axxon", 1)]
        [InlineData("Formadora", 2)]
        [InlineData("Alimentacio", 3)]
        public async Task DescarregaElVideoDelMomentIEsborraLExportacio(string controlador, int camera)
        {
            // Each camera gets a different moment, so the file names in the shared log stay
            // distinct; for example, camera 2 asks for yesterday at 22:17:05 local time.
            var moment = DateTime.Now.Date.AddHours(-camera).AddMinutes(17).AddSeconds(5);
            var resposta = await Descarregar(controlador, "F_Video" + controlador, moment, camera);

            var utc = moment.ToUniversalTime();
            // The clip spans ten seconds either side of the moment in UTC, and its name is built
            // from those two ends.
            var nom = $"Camera{camera}_{utc.AddSeconds(-10):yyyyMMdd'T'HHmmss}_{utc.AddSeconds(10):yyyyMMdd'T'HHmmss}.mp4";
            Assert.Equal(200, (int)resposta.StatusCode);
            Assert.Equal("video/mp4", resposta.Content.Headers.ContentType.MediaType);
            Assert.Equal(nom, resposta.Content.Headers.ContentDisposition.FileName);
            // An MP4 file carries the box type "ftyp" at bytes 4 to 7.
            Assert.Equal("ftyp", System.Text.Encoding.ASCII.GetString(await resposta.Content.ReadAsByteArrayAsync(), 4, 4));

            var registre = JArray.Parse(await new HttpClient().GetStringAsync(Axxon + "/stub/log"));
            var fitxer = (string)registre.Single(r => ((string)r["path"]).EndsWith("/file?name=" + nom))["path"];
            // The export's path is the file path cut before "/file?", and the server must have
            // received a DELETE on it that answered 204.
            var exportacio = fitxer.Substring(0, fitxer.IndexOf("/file?"));
            Assert.Contains(registre, r => (string)r["method"] == "DELETE" && (string)r["path"] == exportacio && (int)r["status"] == 204);
        }

        [Fact]
        public async Task UnaCameraQueElServidorNoConeixNoDonaCapVideo()
        {
            // Camera 9 is outside the four the server knows. The download still answers 200, with
            // an empty body, after the server has returned 404.
            var resposta = await Descarregar("Axxon", "F_VideoSenseCamera", DateTime.Now.AddHours(-5), 9);

            Assert.Equal(200, (int)resposta.StatusCode);
            Assert.Empty(await resposta.Content.ReadAsByteArrayAsync());
            var registre = JArray.Parse(await new HttpClient().GetStringAsync(Axxon + "/stub/log"));
            Assert.Contains(registre, r => ((string)r["path"]).Contains("/DeviceIpint.9/") && (int)r["status"] == 404);
        }
    }
}
