/*
 * Serves the RobotPiP machine pages. The full view opens on the last day of stored data, and the
 * partial view re-renders for a requested interval and shift. Each action builds a fresh RobotPiP,
 * reads the stored date range, loads machine info and wraps the result in a RobotPiPModel.
 */
using System;
using System.Web;
using System.Web.Mvc;
using IoT_Web.Models;
using IoT_Web.Models.Maquines;

namespace IoT_Web.Controllers.Maquines

{
    public class RobotPiPController : Controller
    {
        public ActionResult RobotPiPBaseView(string nomMaquina, int idMaquina)
        {
            RobotPiP robotPiP = new RobotPiP { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = DateTime.Now.AddDays(-1).ToString(), FinalStr = DateTime.Now.ToString(), IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(), FinalAnteriorStr = DateTime.Now.ToString(),  TipusMaquina = "RobotPiP" };
            robotPiP.ObtenirIntervalDB();
            // A DataMaxima still equal to default(DateTime) means no stored range was found. In
            // that case the one-day window ending now is kept and no machine info is loaded.
            if (robotPiP.DataMaxima != new DateTime())
            {
                robotPiP.FinalStr = robotPiP.DataMaxima.ToString();
                robotPiP.IniciStr = robotPiP.Final.AddDays(-1).ToString();
                robotPiP.IniciAnteriorStr = robotPiP.DataMinima.ToString();
                robotPiP.FinalAnteriorStr = robotPiP.DataMaxima.ToString();
                robotPiP.ObtenirInfoMaquina(0);
            }
            return View("~/Views/Maquines/RobotPiPBaseView.cshtml", new Models.Maquines.RobotPiPModel(robotPiP));
        }

        public ActionResult RobotPiPPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
        {
            RobotPiP robotPiP = new RobotPiP { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, IniciAnteriorStr = iniciAnt, FinalAnteriorStr = finalAnt, TipusMaquina = "RobotPiP"};
            robotPiP.ObtenirIntervalDB();
            robotPiP.ComprovarInterval();
            // The requested shift is passed through here, while the base view always loads with 0.
            robotPiP.ObtenirInfoMaquina(torn);
            return PartialView("~/Views/Maquines/_RobotPiPPartial.cshtml", new Models.Maquines.RobotPiPModel(robotPiP));
        }
    }
}
