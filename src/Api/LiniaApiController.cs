/*
 * A GET endpoint passes its report parameters straight to LiniaController.GenerarPDFAPI and
 * returns the bytes it produces.
 */
using IoT_Web.Controllers.Maquines;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Web.Http;

namespace IoT_Web.Controllers.Api
{
    public class LiniaApiController : ApiController
    {
        private readonly LiniaController LiniaController = new LiniaController();

        [HttpGet]
        public System.Web.Mvc.ActionResult ObtenirPDF(string nomMaquina, string inici, string final, int torn, int idMaquina, string connexio, string idioma)
        {
            var pdP = LiniaController.GenerarPDFAPI(nomMaquina, inici, final, torn, idMaquina, connexio, idioma);
            // The bytes are returned as application/octet-stream, with no download file name.
            return new System.Web.Mvc.FileContentResult(pdP, "application/octet-stream");
        }
    }
}
