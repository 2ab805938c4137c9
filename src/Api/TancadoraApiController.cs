/*
 * A GET endpoint passes its report parameters to TancadoraController.GenerarPDFAPI and returns the
 * resulting bytes.
 */
using IoT_Web.Controllers.Maquines;
using System.Net.Http;
using System.Web.Http;

namespace IoT_Web.Controllers.Api
{
    public class TancadoraApiController : ApiController
    {
        private readonly TancadoraController TancadoraController = new TancadoraController();

        [HttpGet]
        public System.Web.Mvc.ActionResult ObtenirPDF(string nomMaquina, string inici, string final, int torn, int idMaquina, string connexio, string idioma)
        {
            var pdP = TancadoraController.GenerarPDFAPI(nomMaquina, inici, final, torn, idMaquina, connexio, idioma);
            // The bytes are returned as application/octet-stream, with no file name attached.
            return new System.Web.Mvc.FileContentResult(pdP, "application/octet-stream");
        }
    }
}
