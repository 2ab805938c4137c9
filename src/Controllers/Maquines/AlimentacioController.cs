/*
 * Each action builds a new Alimentacio from the request values and fills in its current and
 * previous time windows as strings. It then has the model read its stored date range and its data
 * before rendering a view or a partial, or producing a PDF. No state is kept between requests.
 * Every path sets the windows first and calls ObtenirIntervalDB before ObtenirInfoMaquina or the
 * PDF step.
 */
using System;
using System.Web;
using System.Web.Mvc;
using IoT_Web.Models.Maquines;
using IoT_Web.Models.Axxon;

public class AlimentacioController : Controller
{
    // GET: /Alimentacio/
    public ActionResult AlimentacioBaseView(string nomMaquina, int idMaquina)
    {
        Alimentacio mac = new Alimentacio();
        mac.IdMaquina = idMaquina;
        mac.Nom = nomMaquina;
        // The default window runs from 06:00 today to now, and the previous window covers the last
        // 24 hours. Both stay only if neither branch below replaces them.
        DateTime di = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 6, 0, 0);
        mac.IniciStr = di.ToString();
        mac.FinalStr = DateTime.Now.ToString();
        mac.IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString();
        mac.FinalAnteriorStr = DateTime.Now.ToString();
        mac.TipusMaquina = "Alimentacio";

        //Comprovem si tenim les cookies plenes.
        HttpCookie cookieIni = Request.Cookies["inici"];
        HttpCookie cookieFin = Request.Cookies["final"];
        // Both cookies must be present and non-empty, or the range stored in the database is used
        // instead. With cookies, the previous window is a copy of the current one.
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
            // This is computed before the default check; for an unset DataMaxima it yields 04:00
            // on the first day of year 1, which is then not used. Example: a DataMaxima of 15:30
            // on some day gives a window from 04:00 to 15:30 that day.
            DateTime di2 = new DateTime(mac.DataMaxima.Year, mac.DataMaxima.Month, mac.DataMaxima.Day, 4, 0, 0);
            // When no maximum date was found, the 06:00 defaults stay and ObtenirInfoMaquina is
            // not called. The view gets the object as it stands after ObtenirIntervalDB.
            if (mac.DataMaxima != default(DateTime))
            {
                mac.FinalStr = mac.DataMaxima.ToString();
                mac.IniciStr = di2.ToString();
                mac.IniciAnteriorStr = mac.DataMinima.ToString();
                mac.FinalAnteriorStr = mac.DataMaxima.ToString();
                mac.ObtenirInfoMaquina(0);
            }
        }
        
        return View("~/Views/Maquines/AlimentacioBaseView.cshtml", new IoT_Web.Models.Maquines.AlimentacioModel(mac));
    }

    public ActionResult AlimentacioPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
    {
        Alimentacio mac = new Alimentacio();
        mac.IdMaquina = idMaquina;
        mac.Nom = nomMaquina;
        mac.IniciStr = inici;
        mac.FinalStr = final;
        mac.IniciAnteriorStr = iniciAnt;
        mac.FinalAnteriorStr = finalAnt;
        mac.TipusMaquina = "Alimentacio";
        // Here the window comes from the caller, and ComprovarInterval runs between the
        // stored-range lookup and the data load for the chosen torn.
        mac.ObtenirIntervalDB();
        mac.ComprovarInterval();
        mac.ObtenirInfoMaquina(torn);
        return PartialView("~/Views/Maquines/_AlimentacioPartial.cshtml", new IoT_Web.Models.Maquines.AlimentacioModel(mac));
    }

    public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina)
    {
        Alimentacio mac = new Alimentacio();
        mac.IdMaquina = idMaquina;
        mac.Nom = nomMaquina;
        mac.IniciStr = inici;
        mac.FinalStr = final;
        mac.TipusMaquina = "Alimentacio";
        mac.ObtenirIntervalDB();
        mac.ComprovarInterval();
        mac.ObtenirInfoMaquina(torn);
        // The previous window is left unset on this path. The action answers with an empty result
        // and no content of its own.
        mac.GenerarPDF();

        return new EmptyResult();
    }

    public ActionResult DescarregarVideo(string inici, string idCamera)
    {
        AxxonModel model = new AxxonModel();
        // Convert.ToDateTime throws FormatException on text that is not a date in the current
        // culture, and turns a null string into DateTime.MinValue.
        model.ExportVideo(Convert.ToDateTime(inici), idCamera);

        return new EmptyResult();
    }

    public byte[] GenerarPDFAPI(string nomMaquina, string inici, string final, int torn, int idMaquina, int magatzems, string connexio = null, string idioma = null)
    {
        Alimentacio mac = new Alimentacio();
        mac.IdMaquina = idMaquina;
        mac.Nom = nomMaquina;
        mac.IniciStr = inici;
        mac.FinalStr = final;
        mac.TipusMaquina = "Alimentacio";
        // The connection and language reach the model before any lookup. ObtenirInfoMaquinaCorreus
        // with the magatzems count is used instead of ObtenirInfoMaquina, and the same count goes
        // to the PDF builder, whose bytes are returned.
        mac.EstablirParametres(connexio, idioma);
        mac.ObtenirIntervalDB();
        mac.ComprovarInterval();
        mac.ObtenirInfoMaquinaCorreus(torn, magatzems);
        return mac.GenerarPDFAPI(magatzems);
    }
}
