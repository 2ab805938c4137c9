/*
 * Serves the Bases machine page as a full view, as a partial refresh, and as a PDF export. Each
 * action builds a Bases object from a machine name and date strings, then calls ObtenirIntervalDB
 * before ObtenirInfoMaquina, which loads the data for one shift.
 */
using System;
using System.Web;
using System.Web.Mvc;
using IoT_Web.Models.Maquines;

namespace IoT_Web.Controllers.Maquines
{
    public class BasesController : Controller
    {
        public ActionResult BasesBaseView(string nomMaquina)
        {
            // The defaults make both the current and the previous range the 24 hours ending now,
            // and they are used when no cookies or stored data change them.
            Bases bases = new Bases { Nom = nomMaquina, IniciStr = DateTime.Now.AddDays(-1).ToString(), FinalStr = DateTime.Now.ToString(), IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(), FinalAnteriorStr = DateTime.Now.ToString(), TipusMaquina = "Bases" };
            HttpCookie cInici = Request.Cookies["inici"];
            HttpCookie cFinal = Request.Cookies["final"];
            // Both cookies must be present and non-empty; a single one is ignored and the stored
            // interval is used instead.
            if ((cInici != null && !String.IsNullOrEmpty(cInici.Value)) && (cFinal != null && !String.IsNullOrEmpty(cFinal.Value)))
            {
                bases.IniciStr = cInici.Value;
                bases.IniciAnteriorStr = bases.IniciStr;
                bases.FinalStr = cFinal.Value;
                bases.FinalAnteriorStr = bases.FinalStr;
                bases.ObtenirIntervalDB();
                bases.ObtenirInfoMaquina(0);
            }
            else
            {
                bases.ObtenirIntervalDB();
                // While DataMaxima is still default(DateTime), no data is loaded and the view
                // keeps the defaults based on now.
                if (bases.DataMaxima != new DateTime())
                {
                    bases.FinalStr = bases.DataMaxima.ToString();
                    // The start is one day before Final, and the previous range becomes the whole
                    // stored span from DataMinima to DataMaxima.
                    bases.IniciStr = bases.Final.AddDays(-1).ToString();
                    bases.IniciAnteriorStr = bases.DataMinima.ToString();
                    bases.FinalAnteriorStr = bases.DataMaxima.ToString();
                    bases.ObtenirInfoMaquina(0);
                }
            }
            return View("~/Views/Maquines/BasesBaseView.cshtml", new BasesModel(bases));
        }

        public ActionResult BasesPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina)
        {
            Bases bases = new Bases { Nom = nomMaquina, IniciStr = inici, FinalStr = final, IniciAnteriorStr = iniciAnt, FinalAnteriorStr = finalAnt, TipusMaquina = "Bases" };
            bases.ObtenirIntervalDB();
            // Only the partial action calls ComprovarInterval, after reading the stored interval
            // and before loading data.
            bases.ComprovarInterval();
            bases.ObtenirInfoMaquina(torn);
            return PartialView("~/Views/Maquines/_BasesPartial.cshtml", new BasesModel(bases));
        }

        public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn)
        {
            Bases bases = new Bases { Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "Bases" };
            bases.ObtenirIntervalDB();
            bases.ObtenirInfoMaquina(torn);
            // GenerarPDF runs on the data ObtenirInfoMaquina loaded just before; the HTTP response
            // itself is empty.
            bases.GenerarPDF();
            return new EmptyResult();
        }
    }
}
