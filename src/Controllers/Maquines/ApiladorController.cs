/*
 * Builds an Apilador object from the request's id and name, runs its loading calls and hands it to
 * a full view, a partial view or a PDF step. Each action makes a fresh object, so no state is kept
 * between requests apart from the inici and final cookies that the base view reads. The partial
 * and API actions call ObtenirIntervalDB, ComprovarInterval and then ObtenirInfoMaquina before
 * output.
 */
using IoT_Web.Models.Maquines;
using System;
using System.Web;
using System.Web.Mvc;

namespace IoT_Web.Controllers.Maquines
{
    public class ApiladorController : Controller
    {
        public ActionResult ApiladorBaseView(string nomMaquina, int idMaquina)
        {
            // The default window is the last 24 hours for both the current and the previous range,
            // as strings in the server's current culture; it stays only if neither branch below
            // replaces it.
            Apilador apiTemp = new Apilador() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = DateTime.Now.AddDays(-1).ToString(), FinalStr = DateTime.Now.ToString(), IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(), FinalAnteriorStr = DateTime.Now.ToString(), TipusMaquina = "Apilador" };
            Apilador api = apiTemp;
            HttpCookie galletaInici = Request.Cookies["inici"];
            HttpCookie galletaFinal = Request.Cookies["final"];

            // Both cookies must be present and non-empty; a single cookie is ignored and the
            // DataMaxima branch runs instead.
            if ((galletaInici != null && !string.IsNullOrEmpty(galletaInici.Value)) && (galletaFinal != null && !string.IsNullOrEmpty(galletaFinal.Value)))
            {
                api.IniciStr = galletaInici.Value;

                // The previous range is set equal to the current one, so both cover the cookie
                // window.
                api.IniciAnteriorStr = api.IniciStr;


                api.FinalStr = galletaFinal.Value;
                api.FinalAnteriorStr = api.FinalStr;

                api.ObtenirIntervalDB();

                api.ObtenirInfoMaquina(0);
            }
            else
            {
                api.ObtenirIntervalDB();
                // A DataMaxima still at DateTime.MinValue counts as no data: the default window
                // stays and ObtenirInfoMaquina is skipped.
                if (api.DataMaxima != DateTime.MinValue)
                {
                    api.FinalStr = api.DataMaxima.ToString();
                    // The start is one day before Final, read after FinalStr was set; the previous
                    // range spans DataMinima to DataMaxima.
                    api.IniciStr = api.Final.AddDays(-1).ToString();

                    api.IniciAnteriorStr = api.DataMinima.ToString();
                    api.FinalAnteriorStr = api.DataMaxima.ToString();
                    api.ObtenirInfoMaquina(0);
                }

            }

            return View("~/Views/Maquines/ApiladorBaseView.cshtml", new ApiladorModel(api));
        }

        public ActionResult ApiladorPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
        {
            Apilador api = new Apilador() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, IniciAnteriorStr = iniciAnt, FinalAnteriorStr = finalAnt, TipusMaquina = "Apilador" };
            api.ObtenirIntervalDB();
            api.ComprovarInterval();
            api.ObtenirInfoMaquina(torn);
            return PartialView("~/Views/Maquines/_ApiladorPartial.cshtml", new ApiladorModel(api));
        }

        public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina)
        {
            Apilador api = new Apilador() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "Apilador" };
            api.ObtenirIntervalDB();

            api.ObtenirInfoMaquina(torn);
            api.GenerarPDF();
            // The empty result means the response gets nothing from this return value.
            return new EmptyResult();
        }

        public byte[] GenerarPDFAPI(string nomMaquina, string inici, string final, int torn, int idMaquina, string connexio, string idioma)
        {
            Apilador api = new Apilador() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "Apilador" };
            // Connection and language are set before any loading call so every later step runs
            // with them.
            api.EstablirParametres(connexio, idioma);
            api.ObtenirIntervalDB();
            api.ComprovarInterval();
            api.ObtenirInfoMaquina(torn);
            return api.GenerarPDFAPI();
        }
    }
}
