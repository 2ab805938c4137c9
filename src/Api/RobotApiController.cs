/*
 * A GET endpoint passes its report parameters to RobotController.GenerarPDFAPI and returns the
 * produced bytes as a download.
 */
using IoT_Web.Controllers.Maquines;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace IoT_Web.Controllers.Api
{
    public class RobotApiController : ApiController
    {
        private readonly RobotController RobotController = new RobotController();

        [HttpGet]
        public System.Web.Mvc.ActionResult ObtenirPDF(string nomMaquina, string inici, string final, int torn, int idMaquina, string connexio, string idioma)
        {
            var pdP = RobotController.GenerarPDFAPI(nomMaquina, inici, final, torn, idMaquina, connexio, idioma);
            // The bytes are wrapped with the generic type application/octet-stream, and no file
            // name is set.
            return new System.Web.Mvc.FileContentResult(pdP, "application/octet-stream");
        }
    }
}
