/*
 * Builds an Agrupador model for one machine and passes it to the Agrupador views or to PDF
 * generation. The full-page action takes its time window from the "inici" and "final" cookies when
 * both are non-empty, and otherwise from the interval the model loads from the database. The
 * partial action takes the window, the previous window and the shift from the request. The PDF
 * action takes a window and a shift. Each action sets TipusMaquina to "Agrupador" and calls
 * ObtenirIntervalDB before ObtenirInfoMaquina.
 */
using IoT_Web.Models.Maquines;
using System;
using System.Web;
using System.Web.Mvc;

namespace IoT_Web.Controllers.Maquines
{
    public class AgrupadorController : Controller
    {
        // GET: Agrupador
        public ActionResult AgrupadorBaseView(string nomMaquina, int idMaquina)
        {
            Agrupador agrupadorAct = new Agrupador()
            {
                IdMaquina = idMaquina,
                Nom = nomMaquina

            };
            // The defaults are the last 24 hours ending now, and the previous window is set to the
            // same span. They stay in place when neither the cookie branch nor the database branch
            // replaces them.
            agrupadorAct.IniciStr = DateTime.Now.AddDays(-1).ToString();
            agrupadorAct.FinalStr = DateTime.Now.ToString();
            agrupadorAct.IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString();
            agrupadorAct.FinalAnteriorStr = DateTime.Now.ToString();
            agrupadorAct.TipusMaquina = "Agrupador";
            // agrupadorModel is a second reference to the same object, not a copy.
            Agrupador agrupadorModel = agrupadorAct;

            HttpCookie cookieInici = Request.Cookies["inici"];
            HttpCookie cookieFinal = Request.Cookies["final"];
            // Both cookies must exist and be non-empty. If only one is set, both are ignored and
            // the database interval is used.
            if ((cookieInici != null && !string.IsNullOrEmpty(cookieInici.Value)) && (cookieFinal != null && !string.IsNullOrEmpty(cookieFinal.Value)))
            {
                agrupadorModel.IniciStr = cookieInici.Value;
                agrupadorModel.IniciAnteriorStr = agrupadorModel.IniciStr;
                agrupadorModel.FinalStr = cookieFinal.Value;
                agrupadorModel.FinalAnteriorStr = agrupadorModel.FinalStr;
                agrupadorModel.ObtenirIntervalDB();
                agrupadorModel.ObtenirInfoMaquina(0);
            }
            else
            {
                agrupadorModel.ObtenirIntervalDB();
                // A default DataMaxima means no upper bound came back. In that case the 24-hour
                // defaults stay and ObtenirInfoMaquina is never called.
                if (agrupadorModel.DataMaxima != default(DateTime))
                {
                    agrupadorModel.FinalStr = agrupadorModel.DataMaxima.ToString();
                    // Inici is one day before Final. For example, if Final is 14:00, Inici is
                    // 14:00 the previous day. The previous window spans the whole range from
                    // DataMinima to DataMaxima.
                    agrupadorModel.IniciStr = agrupadorModel.Final.AddDays(-1).ToString();
                    agrupadorModel.IniciAnteriorStr = agrupadorModel.DataMinima.ToString();
                    agrupadorModel.FinalAnteriorStr = agrupadorModel.DataMaxima.ToString();
                    agrupadorModel.ObtenirInfoMaquina(0);

                }
            }
            return View("~/Views/Maquines/AgrupadorBaseView.cshtml", new AgrupadorModel(agrupadorModel));
        }

        public ActionResult AgrupadorPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
        {
            Agrupador agrupadorAct = new Agrupador()
            {
                IdMaquina = idMaquina,
                Nom = nomMaquina,
                IniciStr = inici,
                FinalStr = final,
                IniciAnteriorStr = iniciAnt,
                FinalAnteriorStr = finalAnt,
                TipusMaquina = "Agrupador"

            };

            Agrupador agrupadorModel = agrupadorAct;
            agrupadorAct.ObtenirIntervalDB();
            agrupadorAct.ComprovarInterval();
            agrupadorAct.ObtenirInfoMaquina(torn);
            return PartialView("~/Views/Maquines/_AgrupadorPartial.cshtml", new AgrupadorModel(agrupadorModel));
        }


        /// <summary>
        /// The previous-window strings are left unset, and the action's own response is empty.
        /// </summary>
        public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina){
            Agrupador agrupadorAct = new Agrupador()
            {
                IdMaquina = idMaquina,
                Nom = nomMaquina,
                IniciStr = inici,
                FinalStr = final,
                TipusMaquina = "Agrupador"
            };

            agrupadorAct.ObtenirIntervalDB();
            agrupadorAct.ObtenirInfoMaquina(torn);
            agrupadorAct.GenerarPDF();
            return new EmptyResult();
        }
    }
}
