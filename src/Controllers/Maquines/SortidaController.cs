/*
 * Each request gets a new Sortida that receives its id, name and windows, then reads its stored
 * range and data to feed a view or a partial, or to build a PDF. The same steps are used for every
 * action. Its default window is the last 24 hours rather than a fixed morning start.
 */
using System;
using System.Web;
using System.Web.Mvc;
using IoT_Web.Models.Maquines;

public class SortidaController : Controller
{
    // GET: /Sortida/
    public ActionResult SortidaBaseView(string nomMaquina, int idMaquina)
    {
        Sortida mac = new Sortida();
        mac.IdMaquina = idMaquina;
        mac.Nom = nomMaquina;
        // The default current and previous windows are both the last 24 hours.
        mac.IniciStr = DateTime.Now.AddDays(-1).ToString();
        mac.FinalStr = DateTime.Now.ToString();
        mac.IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString();
        mac.FinalAnteriorStr = DateTime.Now.ToString();
        mac.TipusMaquina = "Sortida";


        //Comprovem si tenim les cookies plenes.
        HttpCookie cookieIni = Request.Cookies["inici"];
        HttpCookie cookieFin = Request.Cookies["final"];
        // Both cookies must be non-empty; their window then serves as the current and the previous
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
            if (mac.DataMaxima != default(DateTime))
            {
                mac.FinalStr = mac.DataMaxima.ToString();
                // The start is one day before mac.Final, which is read just after FinalStr is set
                // to DataMaxima. The previous window spans DataMinima to DataMaxima, and
                // ObtenirInfoMaquina runs only when a maximum date was found.
                mac.IniciStr = mac.Final.AddDays(-1).ToString();
                mac.IniciAnteriorStr = mac.DataMinima.ToString();
                mac.FinalAnteriorStr = mac.DataMaxima.ToString();
                mac.ObtenirInfoMaquina(0);
            }
        }
        return View("~/Views/Maquines/SortidaBaseView.cshtml", new IoT_Web.Models.Maquines.SortidaModel(mac));
    }

    public byte[] GenerarPDFAPI(string nomMaquina, string inici, string final, int torn, int idMaquina, string connexio, string idioma)
    {
        // The previous window is not set on this path, and the connection and language are applied
        // before the range lookup.
        Sortida mac = new Sortida() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "Sortida" };
        mac.EstablirParametres(connexio, idioma);
        mac.ObtenirIntervalDB();
        mac.ComprovarInterval();
        mac.ObtenirInfoMaquina(torn);
        return mac.GenerarPDFAPI();
    }

    public ActionResult SortidaPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
    {
        Sortida mac = new Sortida();
        mac.IdMaquina = idMaquina;
        mac.Nom = nomMaquina;
        mac.IniciStr = inici;
        mac.FinalStr = final;
        mac.IniciAnteriorStr = iniciAnt;
        mac.FinalAnteriorStr = finalAnt;
        mac.TipusMaquina = "Sortida";
        // The order is the range lookup, then ComprovarInterval on the caller's window, then the
        // data load for the chosen torn.
        mac.ObtenirIntervalDB();
        mac.ComprovarInterval();
        mac.ObtenirInfoMaquina(torn);
        return PartialView("~/Views/Maquines/_SortidaPartial.cshtml", new IoT_Web.Models.Maquines.SortidaModel(mac));
    }

    public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina)
    {
        Sortida mac = new Sortida();
        mac.IdMaquina = idMaquina;
        mac.Nom = nomMaquina;
        mac.IniciStr = inici;
        mac.FinalStr = final;
        mac.TipusMaquina = "Sortida";
        // No ComprovarInterval runs here, and the action answers with an empty result.
        mac.ObtenirIntervalDB();
        mac.ObtenirInfoMaquina(torn);
        mac.GenerarPDF();

        return new EmptyResult();
    }

}
