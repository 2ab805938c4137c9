/*
 * Builds an Entrada object from the request's id and name, loads it and passes it to a full view,
 * a partial view or a PDF step. Every action works on a new object, so the only carried input is
 * the inici/final cookie pair read by the base view. The partial and API actions run
 * ObtenirIntervalDB, ComprovarInterval and ObtenirInfoMaquina in that order before output.
 */
using IoT_Web.Models.Maquines;
using System;
using System.Web;
using System.Web.Mvc;

namespace IoT_Web.Controllers.Maquines
{
    public class EntradaController : Controller
    {
        public ActionResult EntradaBaseView(string nomMaquina, int idMaquina)
        {
            // Until a branch below changes them, both ranges cover the last 24 hours, formatted
            // with the current culture.
            Entrada entraTemp = new Entrada() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = DateTime.Now.AddDays(-1).ToString(), FinalStr = DateTime.Now.ToString(), IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(), FinalAnteriorStr = DateTime.Now.ToString(), TipusMaquina = "Entrada" };
            Entrada Entrada = entraTemp;
            HttpCookie galletaInici = Request.Cookies["inici"];
            HttpCookie galletaFinal = Request.Cookies["final"];

            // The cookie window needs both cookies non-empty; otherwise the window is derived from
            // DataMaxima.
            if ((galletaInici != null && !string.IsNullOrEmpty(galletaInici.Value)) && (galletaFinal != null && !string.IsNullOrEmpty(galletaFinal.Value)))
            {
                Entrada.IniciStr = galletaInici.Value;

                // Copying the current range into the previous one makes both cover the same cookie
                // window.
                Entrada.IniciAnteriorStr = Entrada.IniciStr;


                Entrada.FinalStr = galletaFinal.Value;
                Entrada.FinalAnteriorStr = Entrada.FinalStr;

                Entrada.ObtenirIntervalDB();

                Entrada.ObtenirInfoMaquina(0);
            }
            else
            {
                Entrada.ObtenirIntervalDB();
                // If DataMaxima is still DateTime.MinValue, the default window is kept and
                // ObtenirInfoMaquina is not called.
                if (Entrada.DataMaxima != DateTime.MinValue)
                {
                    Entrada.FinalStr = Entrada.DataMaxima.ToString();
                    // Start is one day before Final; the previous range spans all data from
                    // DataMinima to DataMaxima.
                    Entrada.IniciStr = Entrada.Final.AddDays(-1).ToString();

                    Entrada.IniciAnteriorStr = Entrada.DataMinima.ToString();
                    Entrada.FinalAnteriorStr = Entrada.DataMaxima.ToString();
                    Entrada.ObtenirInfoMaquina(0);
                }

            }

            return View("~/Views/Maquines/EntradaBaseView.cshtml", new EntradaModel(Entrada));
        }

        public ActionResult EntradaPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
        {
            Entrada Entrada = new Entrada() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, IniciAnteriorStr = iniciAnt, FinalAnteriorStr = finalAnt, TipusMaquina = "Entrada" };
            Entrada.ObtenirIntervalDB();
            Entrada.ComprovarInterval();
            Entrada.ObtenirInfoMaquina(torn);
            return PartialView("~/Views/Maquines/_EntradaPartial.cshtml", new EntradaModel(Entrada));
        }

        public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina)
        {
            Entrada Entrada = new Entrada() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "Entrada" };
            Entrada.ObtenirIntervalDB();

            Entrada.ObtenirInfoMaquina(torn);
            Entrada.GenerarPDF();
            // The empty result means the response gets nothing from this return value.
            return new EmptyResult();
        }

        public byte[] GenerarPDFAPI(string nomMaquina, string inici, string final, int torn, int idMaquina, string connexio, string idioma)
        {
            Entrada Entrada = new Entrada() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "Entrada" };
            // Connection and language are set before the loading calls so they apply to all of
            // them.
            Entrada.EstablirParametres(connexio, idioma);
            Entrada.ObtenirIntervalDB();
            Entrada.ComprovarInterval();

            Entrada.ObtenirInfoMaquina(torn);
            return Entrada.GenerarPDFAPI();
        }
    }
}
