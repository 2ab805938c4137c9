/*
 * A GET endpoint forwards the report request to FormadoraController.GenerarPDFAPI and returns the
 * bytes it builds as a download.
 */
using IoT_Web.Controllers.Maquines;
using System.Net.Http;
using System.Web.Http;

namespace IoT_Web.Controllers.Api
{
    public class FormadoraApiController : ApiController
    {
        private readonly FormadoraController FormadoraController = new FormadoraController();

        [HttpGet]
        public System.Web.Mvc.ActionResult ObtenirPDF(string nomMaquina, string inici, string final, int torn, int idMaquina, int magatzems, string connexio, string idioma)
        {
            // magatzems is passed in position between idMaquina and connexio, which matches this
            // controller's GenerarPDFAPI argument order.
            var pdP = FormadoraController.GenerarPDFAPI(nomMaquina, inici, final, torn, idMaquina, magatzems, connexio, idioma);
            return new System.Web.Mvc.FileContentResult(pdP, "application/octet-stream");
        }
    }
}
