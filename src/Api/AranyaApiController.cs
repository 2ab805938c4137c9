/*
 * Exposes a GET endpoint that passes its report parameters unchanged to the Aranya machine
 * controller's GenerarPDFAPI and sends back the bytes that call produces.
 */
using IoT_Web.Controllers.Maquines;
using System.Net.Http;
using System.Web.Http;
using AranyaController = IoT_Web.Controllers.Maquines.AranyaController;

namespace IoT_Web.Controllers.Api
{
    public class AranyaApiController : ApiController
    {
        private readonly AranyaController AranyaController = new AranyaController();

        [HttpGet]
        public System.Web.Mvc.ActionResult ObtenirPDF(string nomMaquina, string inici, string final, int torn, int idMaquina, string connexio, string idioma)
        {
            var pdP = AranyaController.GenerarPDFAPI(nomMaquina, inici, final, torn, idMaquina, connexio, idioma);
            // The bytes are wrapped with the generic binary type application/octet-stream, and no
            // download file name is set.
            return new System.Web.Mvc.FileContentResult(pdP, "application/octet-stream");
        }
    }
}
