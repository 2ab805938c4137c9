/*
 * Each action fills a new Robot with the machine id, name and time windows, lets it read its
 * stored date range and data, and renders a full view or a partial, or builds a PDF. The base view
 * takes its window from the inici and final cookies or, failing that, from the latest date the
 * database holds.
 */
using System;
using System.Web;
using System.Web.Mvc;
using IoT_Web.Models.Maquines;
using IoT_Web;

public class RobotController : Controller
{
    // GET: /Robot/
    public ActionResult RobotBaseView(string nomMaquina, int idMaquina)
    {
        // The default window runs from 06:00 today to now, and the previous window covers the last
        // 24 hours. Both are kept only if neither branch below overwrites them.
        DateTime iniciCorrecte = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 6, 0, 0);

        Robot mac = new Robot();
        mac.IdMaquina = idMaquina;
        mac.Nom = nomMaquina;
        mac.IniciStr = iniciCorrecte.ToString();
        mac.FinalStr = DateTime.Now.ToString();
        mac.IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString();
        mac.FinalAnteriorStr = DateTime.Now.ToString();
        mac.TipusMaquina = "Robot";

        //Comprovem si tenim les cookies plenes.
        HttpCookie cookieIni = Request.Cookies["inici"];
        HttpCookie cookieFin = Request.Cookies["final"];
        // When both cookies are non-empty, their window is used for the current and the previous
        // period alike.
        if ((cookieIni != null && !String.IsNullOrEmpty(cookieIni.Value)) && (cookieFin != null && !String.IsNullOrEmpty(cookieFin.Value)))
        {
            mac.IniciStr = cookieIni.Value;
            mac.IniciAnteriorStr = mac.IniciStr;
            mac.FinalStr = cookieFin.Value;
            mac.FinalAnteriorStr = mac.FinalStr;
            mac.ObtenirIntervalDB();
            mac.ObtenirInfoMaquina(0);
        }
        else
        {
            mac.ObtenirIntervalDB();
            // Example: a DataMaxima of 15:30 on some day gives 04:00 to 15:30 that day, with
            // DataMinima..DataMaxima as the previous window. When DataMaxima is unset, the
            // defaults stay and ObtenirInfoMaquina is not called.
            DateTime di2 = new DateTime(mac.DataMaxima.Year, mac.DataMaxima.Month, mac.DataMaxima.Day, 4, 0, 0);
            if (mac.DataMaxima != default(DateTime))
            {
                mac.FinalStr = mac.DataMaxima.ToString();
                mac.IniciStr = di2.ToString();
                mac.IniciAnteriorStr = mac.DataMinima.ToString();
                mac.FinalAnteriorStr = mac.DataMaxima.ToString();
                mac.ObtenirInfoMaquina(0);
            }
        }
        return View("~/Views/Maquines/RobotBaseView.cshtml", new IoT_Web.Models.Maquines.RobotModel(mac));
    }

    public ActionResult RobotPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
    {
        Robot mac = new Robot();
        mac.IdMaquina = idMaquina;
        mac.Nom = nomMaquina;
        mac.IniciStr = inici;
        mac.FinalStr = final;
        mac.IniciAnteriorStr = iniciAnt;
        mac.FinalAnteriorStr = finalAnt;
        mac.TipusMaquina = "Robot";
        mac.ObtenirIntervalDB();
        // ComprovarInterval checks the caller's window after the stored range is read and before
        // the data for the torn is loaded.
        mac.ComprovarInterval();
        mac.ObtenirInfoMaquina(torn);
        return PartialView("~/Views/Maquines/_RobotPartial.cshtml", new IoT_Web.Models.Maquines.RobotModel(mac));
    }

    public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina)
    {
        Robot mac = new Robot();
        mac.IdMaquina = idMaquina;
        mac.Nom = nomMaquina;
        mac.IniciStr = inici;
        mac.FinalStr = final;
        mac.TipusMaquina = "Robot";
        // This path goes straight from the range lookup to the data load without
        // ComprovarInterval, and it leaves the previous window unset.
        mac.ObtenirIntervalDB();
        mac.ObtenirInfoMaquina(torn);
        mac.GenerarPDF();

        return new EmptyResult();
    }

    public byte[] GenerarPDFAPI(string nomMaquina, string inici, string final, int torn, int idMaquina, string connexio, string idioma)
    {
        Robot mac = new Robot();
        mac.IdMaquina = idMaquina;
        mac.Nom = nomMaquina;
        mac.IniciStr = inici;
        mac.FinalStr = final;
        mac.TipusMaquina = "Robot";
        // The connection and language reach the model before any lookup, and the PDF bytes are
        // returned to the caller.
        mac.EstablirParametres(connexio, idioma);
        mac.ObtenirIntervalDB();
        mac.ComprovarInterval();
        mac.ObtenirInfoMaquina(torn);
        return mac.GenerarPDFAPI();
    }
}
