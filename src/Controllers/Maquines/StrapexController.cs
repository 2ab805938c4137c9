/*
 * Serves the Strapex machine pages and PDF reports. The base view takes its window from the
 * "inici" and "final" cookies when both hold values, and otherwise from the last day of stored
 * data. The partial view reloads for a requested interval and shift. Both PDF actions fill a
 * Strapex object the same way and hand output to its own PDF method.
 */
using System;
using System.Web;
using System.Web.Mvc;
using IoT_Web.Models;
using IoT_Web.Models.Maquines;
using IoT_Web.Maquines;

namespace IoT_Web.Controllers.Maquines
{
    public class StrapexController : Controller
    {
        public ActionResult StrapexBaseView(string nomMaquina, int idMaquina)
        {
            // The default window runs from 06:00 today until now. It survives only when there are
            // no usable cookies and no stored range.
            DateTime inici = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 6, 0, 0);
            Strapex strapex = new Strapex { IdMaquina  = idMaquina, Nom = nomMaquina, IniciStr = inici.ToString(), FinalStr = DateTime.Now.ToString(), IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(), FinalAnteriorStr = DateTime.Now.ToString(), TipusMaquina = "Strapex" };
            HttpCookie cInici = Request.Cookies["inici"];
            HttpCookie cFinal = Request.Cookies["final"];
            // Both cookies must be present and non-empty, or both are ignored. When they are used,
            // the previous-interval fields copy the current window.
            if ((cInici != null && !String.IsNullOrEmpty(cInici.Value)) && (cFinal != null && !String.IsNullOrEmpty(cFinal.Value)))
            {
                strapex.IniciStr = cInici.Value;
                strapex.IniciAnteriorStr = strapex.IniciStr;
                strapex.FinalStr = cFinal.Value;
                strapex.FinalAnteriorStr = strapex.FinalStr;
                strapex.ObtenirIntervalDB();
                strapex.ObtenirInfoMaquina(0);
            }
            else
            {
                strapex.ObtenirIntervalDB();
                if (strapex.DataMaxima != new DateTime())
                {
                    // The window starts at 04:00 on the date of the latest record, e.g. a last
                    // record at 15:30 gives 04:00 to 15:30 that day. The previous-interval fields
                    // span the whole stored range.
                    inici = new DateTime(strapex.DataMaxima.Year, strapex.DataMaxima.Month, strapex.DataMaxima.Day, 4, 0, 0);
                    strapex.FinalStr = strapex.DataMaxima.ToString();
                    strapex.IniciStr = inici.ToString();
                    strapex.IniciAnteriorStr = strapex.DataMinima.ToString();
                    strapex.FinalAnteriorStr = strapex.DataMaxima.ToString();
                    strapex.ObtenirInfoMaquina(0);
                }
            }
            
            return View("~/Views/Maquines/StrapexBaseView.cshtml", new Models.Maquines.StrapexModel(strapex));
        }


        public ActionResult StrapexPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
        {
            Strapex strapex = new Strapex { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, IniciAnteriorStr = iniciAnt, FinalAnteriorStr = finalAnt, TipusMaquina = "Strapex" };

            strapex.ObtenirIntervalDB();
            strapex.ComprovarInterval();
            strapex.ObtenirInfoMaquina(torn);
            return PartialView("~/Views/Maquines/_StrapexPartial.cshtml", new Models.Maquines.StrapexModel(strapex));
        }

        public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina)
        {
            Strapex strapex = new Strapex { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "Strapex" };

            // Unlike the partial view, this sets no previous-interval fields and skips
            // ComprovarInterval. The HTTP response is empty.
            strapex.ObtenirIntervalDB();

            strapex.ObtenirInfoMaquina(torn);
            strapex.GenerarPDF();

            return new EmptyResult();
        }

        /// <summary>
        /// NonAction keeps MVC from routing requests here. EstablirParametres runs before the
        /// database calls, and the PDF comes back as bytes.
        /// </summary>
        [NonAction]
        public byte[] GenerarPDFAPI(string nomMaquina, string inici, string final, int torn, int idMaquina, string connexio, string idioma)
        {
            Strapex strapex = new Strapex { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "Strapex" };

            strapex.EstablirParametres(connexio, idioma);
            strapex.ObtenirIntervalDB();
            strapex.ComprovarInterval();

            strapex.ObtenirInfoMaquina(torn);
            return strapex.GenerarPDFAPI();
        }

    }
}
