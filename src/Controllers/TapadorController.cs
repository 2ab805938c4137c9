/*
 * Serves the Tapador machine pages and reports. Each action builds a Tapador with the machine id,
 * name and type "Tapador" and fills its date-range strings. It then calls ObtenirIntervalDB,
 * sometimes ComprovarInterval, and ObtenirInfoMaquina before handing the model to a view, a
 * partial view or PDF generation. The main view takes its range from the "inici" and "final"
 * cookies, or from the model's data limits when the cookies are absent; the other actions take the
 * range from their parameters.
 */
using IoT_Web.Models.Maquines;
using System;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Web;
using System.Web.Mvc;
using WMS_UI.Dades.ImplementacioBDDLocal;
using IoT_Web.Models;
using IoT_Web.Maquines;

namespace IoT_Web.Controllers
{
    public class TapadorController : Controller
    {
                // Vista principal de la màquina.
        public ActionResult TapadorBaseView(string nomMaquina, int idMaquina)
        {
            Tapador mq = new Tapador() { IdMaquina = idMaquina, Nom = nomMaquina};
            // Default range is the last 24 hours ending now, used as is when neither branch below
            // replaces it.
            mq.IniciStr = DateTime.Now.AddDays(-1).ToString();
            mq.FinalStr = DateTime.Now.ToString();
         
            // The "Anterior" pair starts with the same 24-hour default as the current range.
            mq.IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString();
            mq.FinalAnteriorStr = DateTime.Now.ToString();
            mq.TipusMaquina = "Tapador";
            Tapador mqModel = mq;

            HttpCookie isCook = Request.Cookies["inici"];
            HttpCookie fiCook = Request.Cookies["final"];
            // Both cookies must exist and hold a value; if either is missing or empty, both are
            // ignored and the else branch runs.
            if ((isCook != null && !string.IsNullOrEmpty(isCook.Value)) && (fiCook != null && !string.IsNullOrEmpty(fiCook.Value)))
            {
                mqModel.IniciStr = isCook.Value;
                // With cookies, the previous range is set equal to the current range.
                mqModel.IniciAnteriorStr = mqModel.IniciStr;
                mqModel.FinalStr = fiCook.Value;
                mqModel.FinalAnteriorStr = mqModel.FinalStr;
                mqModel.ObtenirIntervalDB();
                mqModel.ObtenirInfoMaquina(0);
            }
            else
            {
                mqModel.ObtenirIntervalDB();

                // A DataMaxima still equal to default(DateTime) skips this block, so the 24-hour
                // defaults stay and ObtenirInfoMaquina is not called.
                if (mqModel.DataMaxima != new DateTime())
                {
                    mqModel.FinalStr = mqModel.DataMaxima.ToString();
                    // The start is derived from Final, not DataMaxima: if Final is 12:00, the
                    // start is 12:00 the day before.
                    mqModel.IniciStr = mqModel.Final.AddDays(-1).ToString();
                    // Here the previous range spans all the data, from DataMinima to DataMaxima.
                    mqModel.IniciAnteriorStr = mqModel.DataMinima.ToString();
                    mqModel.FinalAnteriorStr = mqModel.DataMaxima.ToString();
                    mqModel.ObtenirInfoMaquina(0);
                }
            }            

            return View("~/Views/Maquines/TapadorBaseView.cshtml", new TapadorModel(mqModel));
        }

        public ActionResult TapadorPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
        {
            Tapador mq = new Tapador(){ IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, IniciAnteriorStr = iniciAnt, FinalAnteriorStr = finalAnt, TipusMaquina = "Tapador" };
            mq.ObtenirIntervalDB();
            // Unlike the main view, this action checks the interval between loading it and loading
            // the machine info.
            mq.ComprovarInterval();
            mq.ObtenirInfoMaquina(torn);

            return PartialView("~/Views/Maquines/_TapadorPartial.cshtml", new TapadorModel(mq));

        }

        public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina)
        {
            Tapador mq = new Tapador() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "Tapador" };
            mq.ObtenirIntervalDB();
            mq.ComprovarInterval();
            mq.ObtenirInfoMaquina(torn);
            mq.GenerarPDF();

            // The action returns no content of its own; any PDF output comes from mq.GenerarPDF.
            return new EmptyResult();
        }
        /// <summary>
        /// NonAction keeps MVC from routing a request here, so only code can call it; it returns
        /// the PDF as bytes.
        /// </summary>
        [NonAction]
        public byte[] GenerarPDFAPI(string nomMaquina, string inici, string final, int torn, int idMaquina,string connexio = null, string idioma= null)
        {
            Tapador mq = new Tapador() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "Tapador" };
            // Connection and language settings are applied before any interval or info call; both
            // default to null.
            mq.EstablirParametres(connexio, idioma);

            mq.ObtenirIntervalDB();
            mq.ComprovarInterval();
            mq.ObtenirInfoMaquina(torn);
            return mq.GenerarPDFAPI();
        }
      



    }
}
