/*
 * Serves Linia objects alone, through the base, partial and PDF actions, and as a parent with
 * submachines, through the two Parent actions. Each request builds a fresh Linia. The parent
 * actions also build a Linia.Filtre and pass both the Filtre, by reference, and the Linia to the
 * static ObtenirSubmaquines. The view model then reads its ranges from the Filtre rather than from
 * the Linia. The parent base view starts its default window at 06:00 today.
 */
using IoT_Web.Models;
using IoT_Web.Models.Maquines;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace IoT_Web.Controllers.Maquines
{
    public class LiniaController : Controller
    {
        public ActionResult LiniaBaseView(string nomMaquina, int idMaquina)
        {
            // Until a branch replaces them, both ranges cover the last 24 hours as current-culture
            // strings.
            Linia linTemp = new Linia() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = DateTime.Now.AddDays(-1).ToString(), FinalStr = DateTime.Now.ToString(), IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(), FinalAnteriorStr = DateTime.Now.ToString(), TipusMaquina = "Linia" };
            Linia Linia = linTemp;
            HttpCookie galletaInici = Request.Cookies["inici"];
            HttpCookie galletaFinal = Request.Cookies["final"];

            // In this branch ObtenirInfoMaquina runs straight on the cookie window, with no
            // ObtenirIntervalDB call before it.
            if ((galletaInici != null && !string.IsNullOrEmpty(galletaInici.Value)) && (galletaFinal != null && !string.IsNullOrEmpty(galletaFinal.Value)))
            {
                Linia.IniciStr = galletaInici.Value;

                Linia.IniciAnteriorStr = Linia.IniciStr;


                Linia.FinalStr = galletaFinal.Value;
                Linia.FinalAnteriorStr = Linia.FinalStr;

                Linia.ObtenirInfoMaquina(0);
            }
            else
            {
                Linia.ObtenirIntervalDB();
                // A DataMaxima at DateTime.MinValue counts as no data; the defaults stay and
                // nothing is loaded.
                if (Linia.DataMaxima != DateTime.MinValue)
                {
                    Linia.FinalStr = Linia.DataMaxima.ToString();
                    // Start is one day before Final, and the previous range spans DataMinima to
                    // DataMaxima.
                    Linia.IniciStr = Linia.Final.AddDays(-1).ToString();

                    Linia.IniciAnteriorStr = Linia.DataMinima.ToString();
                    Linia.FinalAnteriorStr = Linia.DataMaxima.ToString();

                    Linia.ObtenirInfoMaquina(0);
                }

            }

            return View("~/Views/Maquines/LiniaBaseView.cshtml", new LiniaModel(Linia));
        }
        public ActionResult LiniaPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
        {
            Linia Linia = new Linia() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, IniciAnteriorStr = iniciAnt, FinalAnteriorStr = finalAnt, TipusMaquina = "Linia" };
            Linia.ObtenirIntervalDB();
            Linia.ComprovarInterval();
            Linia.ObtenirInfoMaquina(torn);
            return PartialView("~/Views/Maquines/_LiniaPartial.cshtml", new LiniaModel(Linia));
        }

        public ActionResult LiniaParentBaseView(string nomMaquina, int idMaquina)
        {
            
            // Today at 06:00 on the server clock; this is the default start of the current range.
            DateTime inici = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 06, 00, 00);


            // The previous range defaults to the last 24 hours, so it differs from the current
            // range, which runs from 06:00 today to now.
            Linia lin = new Linia() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici.ToString(), FinalStr = DateTime.Now.ToString(), IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(), FinalAnteriorStr = DateTime.Now.ToString(), TipusMaquina = "Linia" };
            Linia Linia = lin;

            HttpCookie galletaInici = Request.Cookies["inici"];
            HttpCookie galletaFinal = Request.Cookies["final"];

            if ((galletaInici != null && !string.IsNullOrEmpty(galletaInici.Value)) && (galletaFinal != null && !string.IsNullOrEmpty(galletaFinal.Value)))
            {
                string ini = galletaInici.Value;
               
                string fin = galletaFinal.Value; ;

              
                // These two values feed only the Filtre: the submachine previous range is the last
                // 24 hours, while the Linia's own previous range is the cookie window.
                string iniant = DateTime.Now.AddDays(-1).ToString();
                
                string finant = DateTime.Now.ToString();


                Linia.IniciStr = ini;

				Linia.IniciAnteriorStr = Linia.IniciStr;


				Linia.FinalStr = fin;
				Linia.FinalAnteriorStr = Linia.FinalStr;

                

                Linia.ObtenirInfoMaquina(0);




				// The Filtre carries the cookie window as its current range and shift 0.
				Linia.Filtre F = new Linia.Filtre(ini, fin, iniant, finant, 0);

                // F is passed by ref and the model reads F after the call, so any change
                // ObtenirSubmaquines makes to F is what the view shows.
                List<Linia> SubMaquines = Linia.ObtenirSubmaquines(idMaquina, nomMaquina, ref F,Linia, false);


				return View("~/Views/Maquines/LiniaParentBaseView.cshtml", new LiniaParentModel(idMaquina, nomMaquina, F.inici, F.iniciAnterior, F.final, F.finalAnterior, SubMaquines));

			}
            else
            {
                // The Filtre keeps today 06:00 to now even when the Linia window below moves to
                // the DataMaxima day.
                Linia.Filtre F = new Linia.Filtre(inici.ToString(), DateTime.Now.ToString(), DateTime.Now.AddDays(-1).ToString(), DateTime.Now.ToString(), 0);


                Linia.ObtenirIntervalDB();
                if (Linia.DataMaxima != DateTime.MinValue)
                {
					// Example: DataMaxima 15:30 on some day gives a Linia window from 04:00 to
					// 15:30 that same day, with the previous range from DataMinima to DataMaxima.
					DateTime iniciDataMaxima = new DateTime(Linia.DataMaxima.Year, Linia.DataMaxima.Month, Linia.DataMaxima.Day, 04, 00, 00);
					Linia.FinalStr = Linia.DataMaxima.ToString();
                    Linia.IniciStr = iniciDataMaxima.ToString();

					Linia.IniciAnteriorStr = Linia.DataMinima.ToString();
					Linia.FinalAnteriorStr = Linia.DataMaxima.ToString();

					Linia.ObtenirInfoMaquina(0);


                }

				// ObtenirSubmaquines runs whether or not DataMaxima was found; the base view
				// passes false here.
				List<Linia> SubMaquines = Linia.ObtenirSubmaquines(idMaquina, nomMaquina, ref F, Linia, false);


				return View("~/Views/Maquines/LiniaParentBaseView.cshtml", new LiniaParentModel(idMaquina, nomMaquina, F.inici, F.iniciAnterior, F.final, F.finalAnterior, SubMaquines));
			}

        }
		

		public ActionResult LiniaParentPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
        {
            


			// The Filtre and the Linia get the same request ranges; the shift goes only into the
			// Filtre, and the partial passes true.
			Linia.Filtre F = new Linia.Filtre(inici,final,iniciAnt, finalAnt, torn);
			Linia Linia = new Linia() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, IniciAnteriorStr = iniciAnt, FinalAnteriorStr = finalAnt, TipusMaquina = "Linia" };
			List<Linia> SubMaquines = Linia.ObtenirSubmaquines(idMaquina, nomMaquina,ref F, Linia, true);

			return PartialView("~/Views/Maquines/_LiniaParentPartial.cshtml", new LiniaParentModel(idMaquina, nomMaquina,F.inici,F.iniciAnterior,F.final,F.finalAnterior, SubMaquines));
        }

		/// <summary>
		/// connexio and idioma default to null and go to EstablirParametres before any loading
		/// call.
		/// </summary>
		public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina, string connexio = null, string idioma = null)
        {
			Linia Linia = new Linia() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "Linia" };
			Linia.EstablirParametres(connexio, idioma);
			Linia.ObtenirIntervalDB();
			Linia.ComprovarInterval();
			Linia.ObtenirInfoMaquina(torn);
			Linia.GenerarPDF();
            // The empty result means the response gets nothing from this return value.
            return new EmptyResult();
        }

        public byte[] GenerarPDFAPI(string nomMaquina, string inici, string final, int torn, int idMaquina, string connexio = null, string idioma = null)
        {
            Linia Linia = new Linia() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "Linia" };
            Linia.EstablirParametres(connexio, idioma);
            Linia.ObtenirIntervalDB();
            Linia.ComprovarInterval();
            Linia.ObtenirInfoMaquina(torn);
            return Linia.GenerarPDFAPI();
        }
    }
}
