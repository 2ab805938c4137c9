/*
 * Serves Aranya objects in two ways: as a single object through the base view, partial view and
 * PDF actions, and as a parent with submachines through the two Parent actions. The single-object
 * actions create a fresh Aranya per request and call ObtenirIntervalDB, ComprovarInterval and
 * ObtenirInfoMaquina in that order. The parent actions skip the per-object calls and hand a Filtre
 * by reference to the static ObtenirSubmaquines. The view model is built from the Filtre after
 * that call returns.
 */
using IoT_Web.Models.Maquines;
using IoT_Web.Models;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace IoT_Web.Controllers.Maquines
{
    public class AranyaController : Controller
    {
        // GET: Aranya
        public ActionResult AranyaBaseView(string nomMaquina, int idMaquina)
        {
            // Default window: the last 24 hours for both the current and the previous range, in
            // the server's current culture.
            Aranya aranyTemp = new Aranya() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = DateTime.Now.AddDays(-1).ToString(), FinalStr = DateTime.Now.ToString(), IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(), FinalAnteriorStr = DateTime.Now.ToString(), TipusMaquina = "Aranya" };

            Aranya Aranya = aranyTemp;
            HttpCookie galletaInici = Request.Cookies["inici"];
            HttpCookie galletaFinal = Request.Cookies["final"];

            // Only when both cookies hold a value does the cookie window win; otherwise the window
            // comes from DataMaxima.
            if ((galletaInici != null && !string.IsNullOrEmpty(galletaInici.Value)) && (galletaFinal != null && !string.IsNullOrEmpty(galletaFinal.Value)))
            {
                Aranya.IniciStr = galletaInici.Value;

                // Current and previous ranges become the same cookie window.
                Aranya.IniciAnteriorStr = Aranya.IniciStr;


                Aranya.FinalStr = galletaFinal.Value;
                Aranya.FinalAnteriorStr = Aranya.FinalStr;

                Aranya.ObtenirIntervalDB();

                Aranya.ObtenirInfoMaquina(0);
            }
            else
            {
                Aranya.ObtenirIntervalDB();
                // DateTime.MinValue is taken as no stored data: the default window stays and no
                // info is loaded.
                if (Aranya.DataMaxima != DateTime.MinValue)
                {
                    Aranya.FinalStr = Aranya.DataMaxima.ToString();
                    // Start is one day before Final; the previous range becomes the full
                    // DataMinima to DataMaxima span.
                    Aranya.IniciStr = Aranya.Final.AddDays(-1).ToString();

                    Aranya.IniciAnteriorStr = Aranya.DataMinima.ToString();
                    Aranya.FinalAnteriorStr = Aranya.DataMaxima.ToString();
                    Aranya.ObtenirInfoMaquina(0);
                }

            }

            return View("~/Views/Maquines/AranyaBaseView.cshtml", new AranyaModel(Aranya));
        }

        /// <summary>
        /// Being internal, this is not an MVC action and can only be called from inside the
        /// assembly. Connection and language are set before loading, and the PDF bytes are returned
        /// to the caller.
        /// </summary>
        internal byte[] GenerarPDFAPI(string nomMaquina, string inici, string final, int torn, int idMaquina, string connexio, string idioma)
        {
            Aranya Aranya = new Aranya() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "Aranya" };
            Aranya.EstablirParametres(connexio, idioma);
            Aranya.ObtenirIntervalDB();
            Aranya.ComprovarInterval();
            Aranya.ObtenirInfoMaquina(torn);
            return Aranya.GenerarPDFAPI();
        }

        public ActionResult AranyaPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
        {
            Aranya Aranya = new Aranya() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, IniciAnteriorStr = iniciAnt, FinalAnteriorStr = finalAnt, TipusMaquina = "Aranya" };
            Aranya.ObtenirIntervalDB();
            Aranya.ComprovarInterval();
            Aranya.ObtenirInfoMaquina(torn);
            return PartialView("~/Views/Maquines/_AranyaPartial.cshtml", new AranyaModel(Aranya));
        }
        public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina)
        {
            Aranya Aranya = new Aranya() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "Aranya" };
            Aranya.ObtenirIntervalDB();
            Aranya.ComprovarInterval();
            Aranya.ObtenirInfoMaquina(torn);
            Aranya.GenerarPDF();
            // The action returns an empty result; the response gets nothing from this return
            // value.
            return new EmptyResult();
        }

        public ActionResult AranyaParentBaseView(string nomMaquina, int idMaquina)
        {
            // Shift is 0 and both ranges cover the last 24 hours; these are the defaults the
            // parent view starts from.
            Aranya.Filtre F= new Aranya.Filtre(DateTime.Now.AddDays(-1).ToString(), DateTime.Now.ToString(), DateTime.Now.AddDays(-1).ToString(), DateTime.Now.ToString(),0);    


            // F is passed by ref, so any change ObtenirSubmaquines makes to it reaches the model
            // built below. The base view passes false and the partial passes true.
            List<Aranya> SubMaquines = Aranya.ObtenirSubmaquines(idMaquina,nomMaquina,ref F,false);


            return View("~/Views/Maquines/AranyaParentBaseView.cshtml", new AranyaParentModel(idMaquina, nomMaquina, F.inici, F.iniciAnterior, F.final, F.finalAnterior, SubMaquines));
        }

        public ActionResult AranyaParentPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
        {
            // The Filtre takes the request's two ranges and shift as given.
            Aranya.Filtre F = new Aranya.Filtre(inici,final,iniciAnt, finalAnt, torn);

            List<Aranya> SubMaquines = Aranya.ObtenirSubmaquines(idMaquina, nomMaquina,ref F, true);



            return PartialView("~/Views/Maquines/_AranyaParentPartial.cshtml", new AranyaParentModel(idMaquina, nomMaquina,F.inici,F.iniciAnterior,F.final,F.finalAnterior, SubMaquines));
        }
    }
}
