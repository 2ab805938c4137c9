/*
 * A GET endpoint hands the report parameters, in the same order, to
 * EntradaController.GenerarPDFAPI and returns the generated bytes.
 */
using IoT_Web.Controllers.Maquines;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Web.Http;

namespace IoT_Web.Controllers.Api
{
    public class EntradaApiController : ApiController
    {
        private readonly EntradaController EntradaController = new EntradaController();

        [HttpGet]
        public System.Web.Mvc.ActionResult ObtenirPDF(string nomMaquina, string inici, string final, int torn, int idMaquina, string connexio, string idioma)
        {
            var pdP = EntradaController.GenerarPDFAPI(nomMaquina, inici, final, torn, idMaquina, connexio, idioma);
            // The content type is application/octet-stream, and no file name is attached.
            return new System.Web.Mvc.FileContentResult(pdP, "application/octet-stream");
        }
    }
}
