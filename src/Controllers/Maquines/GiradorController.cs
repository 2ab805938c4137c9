/*
 * Loads a Girador object for the requested id and name, then renders it as a full view, a partial
 * view or PDF output. Objects are created per request, and only the inici and final cookies carry
 * a choice across requests. Before rendering, the partial and API actions call ObtenirIntervalDB,
 * ComprovarInterval and ObtenirInfoMaquina in that order.
 */
using IoT_Web.Models.Maquines;
using System;
using System.Web;
using System.Web.Mvc;

namespace IoT_Web.Controllers.Maquines
{
    public class GiradorController : Controller
    {
        public ActionResult GiradorBaseView(string nomMaquina, int idMaquina)
        {
            // Both the current and the previous range default to the last 24 hours, as
            // current-culture strings.
            Girador girTemp = new Girador() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = DateTime.Now.AddDays(-1).ToString(), FinalStr = DateTime.Now.ToString(), IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(), FinalAnteriorStr = DateTime.Now.ToString(), TipusMaquina = "Girador" };
            Girador Girador = girTemp;
            HttpCookie galletaInici = Request.Cookies["inici"];
            HttpCookie galletaFinal = Request.Cookies["final"];

            // Both cookies must hold a value; otherwise the else branch picks a window from
            // DataMaxima.
            if ((galletaInici != null && !string.IsNullOrEmpty(galletaInici.Value)) && (galletaFinal != null && !string.IsNullOrEmpty(galletaFinal.Value)))
            {
                Girador.IniciStr = galletaInici.Value;

                // The previous range is made identical to the current cookie range.
                Girador.IniciAnteriorStr = Girador.IniciStr;


                Girador.FinalStr = galletaFinal.Value;
                Girador.FinalAnteriorStr = Girador.FinalStr;

                Girador.ObtenirIntervalDB();

                Girador.ObtenirInfoMaquina(0);
            }
            else
            {
                Girador.ObtenirIntervalDB();
                // DataMaxima equal to DateTime.MinValue is handled as an empty result: the
                // defaults remain and no info is loaded.
                if (Girador.DataMaxima != DateTime.MinValue)
                {
                    Girador.FinalStr = Girador.DataMaxima.ToString();
                    // The window ends at DataMaxima and starts one day before Final; the previous
                    // range covers DataMinima to DataMaxima.
                    Girador.IniciStr = Girador.Final.AddDays(-1).ToString();

                    Girador.IniciAnteriorStr = Girador.DataMinima.ToString();
                    Girador.FinalAnteriorStr = Girador.DataMaxima.ToString();
                    Girador.ObtenirInfoMaquina(0);
                }

            }

            return View("~/Views/Maquines/GiradorBaseView.cshtml", new GiradorModel(Girador));
        }

        public ActionResult GiradorPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
        {
            Girador Girador = new Girador() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, IniciAnteriorStr = iniciAnt, FinalAnteriorStr = finalAnt, TipusMaquina = "Girador" };
            Girador.ObtenirIntervalDB();
            Girador.ComprovarInterval();
            Girador.ObtenirInfoMaquina(torn);
            return PartialView("~/Views/Maquines/_GiradorPartial.cshtml", new GiradorModel(Girador));
        }

        public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina)
        {
            Girador Girador = new Girador() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "Girador" };
            Girador.ObtenirIntervalDB();

            Girador.ObtenirInfoMaquina(torn);
            Girador.GenerarPDF();
            // Nothing from this return value reaches the response, which is empty.
            return new EmptyResult();
        }

        public byte[] GenerarPDFAPI(string nomMaquina, string inici, string final, int torn, int idMaquina, string connexio, string idioma)
        {
            Girador Girador = new Girador() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "Girador" };
            // Connection and language are set first so the later loading calls run with them.
            Girador.EstablirParametres(connexio, idioma);
            Girador.ObtenirIntervalDB();
            Girador.ComprovarInterval();
            

            Girador.ObtenirInfoMaquina(torn);
            return Girador.GenerarPDFAPI();
        }
    }
}
