using IoT_Web.Models.Axxon;
using IoT_Web.Models.Maquines;
using System;
using System.Drawing.Text;
using System.Web.Http;
using System.Web.Mvc;

/// <summary>
/// Controller for tancadora machines. It uses the same steps as the other machine controllers:
/// interval from the database, then machine info for a shift.
/// </summary>
public class TancadoraController : Controller
    {
        /// <summary>
        /// Obté la vista principal de la màquina tancadora junt amb la data del dia anterior
        /// </summary>
        /// <param name="nomMaquina">Conté el nom de la màquina seleccionada</param>
        /// <param name="idMaquina">Conte l'id de la màquina seleccionada</param>
        public ActionResult TancadoraBaseView(string nomMaquina, int idMaquina)
        {
            Tancadora tancadora = new Tancadora()
            {
                IdMaquina = idMaquina,
                Nom = nomMaquina
            };
            
            //Assignem a l'objecte Tancadora la data de avui
            tancadora.IniciStr = DateTime.Now.AddDays(-1).ToString();
            // Default interval is the 24 hours ending now, not a fixed hour of the day. At 14:30
            // it runs from yesterday 14:30 to today 14:30.
            tancadora.FinalStr = DateTime.Now.ToString();
            tancadora.IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString();
            tancadora.FinalAnteriorStr = DateTime.Now.ToString();

            tancadora.TipusMaquina = "Tancadora";

            Tancadora t = tancadora;


            //Obtenim si hi han cookies d'inici o d'final
            var cInici = Request.Cookies["inici"];
            var cFinal = Request.Cookies["final"];

            //Si no es troben les cookies, s'asumeix que no s'ha invocat cap botó principal que estableixi aquests valors, aquest control evita un error al no tenir un
            //valor assignat a les cookies
            if ((cInici != null && !string.IsNullOrEmpty(cInici.Value)) && (cFinal != null && !string.IsNullOrEmpty(cFinal.Value)))
            {
                // Both values come straight from the cookies. The previous interval mirrors the
                // current one.
                t.IniciStr = cInici.Value;
                t.IniciAnteriorStr = t.IniciStr;

                t.FinalStr = cFinal.Value;
                t.FinalAnteriorStr = t.FinalStr;

                t.ObtenirIntervalDB();
                t.ObtenirInfoMaquina(0);
            }
            else
            {
                t.ObtenirIntervalDB();

                // new DateTime() equals DateTime.MinValue, which is taken to mean no records were
                // found. In that case the 24-hour defaults stay and no machine info is loaded.
                if (t.DataMaxima != new DateTime())
                {
                    //Obtenim l'estat i informació de la màquina
                    t.FinalStr = t.DataMaxima.ToString();
                        
                    // t.Final is read only after FinalStr has been set to DataMaxima; keep this
                    // order. DataMaxima on the 3rd at 17:00 gives a start on the 2nd at 17:00.
                    t.IniciStr = t.Final.AddDays(-1).ToString();

                    // The previous interval spans all stored data, from DataMinima to DataMaxima.
                    t.IniciAnteriorStr = t.DataMinima.ToString();
                    t.FinalAnteriorStr = t.DataMaxima.ToString();

                    t.ObtenirInfoMaquina(0);
                }
            }
            return View("~/Views/Maquines/TancadoraBaseView.cshtml", new TancadoraModel(t));
        }

        /// <summary>
        /// Obté la vista principal de la màquina tancadora segons els filtres de data introduïts i el torn seleccionat
        /// </summary>
        /// <param name="inici">Conté la data introduida de l'inici de l'interval desitjat</param>
        /// <param name="final">Conté la data introduida del final de l'interval desitjat</param>
        /// <param name="torn">Conté el torn seleccionat, 0 si es l'interval sencer</param>
        public ActionResult TancadoraPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
        {
            Tancadora tancadora = new Tancadora()
            {
                IdMaquina = idMaquina,
                Nom = nomMaquina,
                IniciStr = inici,
                FinalStr = final,
                IniciAnteriorStr = iniciAnt,
                FinalAnteriorStr = finalAnt,
                TipusMaquina = "Tancadora"
            };


            //Obtenim l'interval real, en el que s'han trobat registres
            tancadora.ObtenirIntervalDB();
            // ComprovarInterval comes after ObtenirIntervalDB and before ObtenirInfoMaquina, so
            // the info is read for the checked interval.
            tancadora.ComprovarInterval();
            //Obtenim l'estat i informació de la màquina
            tancadora.ObtenirInfoMaquina(torn);

            return PartialView("~/Views/Maquines/_TancadoraPartial.cshtml", new TancadoraModel(tancadora));
        }

        /// <summary>
        /// Genera el PDF de la màquina tancadora segons els filtres que ha aplicat l'usuari
        /// </summary>
        /// <param name="nomMaquina">Nom de la màquina que es mostra</param>
        /// <param name="inici">Data d'inici del filtre aplicat</param>
        /// <param name="final">Data final del filtre aplicat</param>
        /// <param name="torn">Torn en que es troba la màquina</param>
        public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina)
        {
            //Declarem un objecte tancadora amb tots aquells camps importants per generar el pdf
            Tancadora t = new Tancadora()
            {
                IdMaquina = idMaquina,
                Nom = nomMaquina,
                IniciStr = inici,
                FinalStr = final,
                TipusMaquina = "Tancadora"
            };
            
            //Obtenim l'interval de la màquina
            t.ObtenirIntervalDB();

            //Obtenim l'estat i informació de la màquina
            t.ObtenirInfoMaquina(torn);

            //Generem el PDF amb tota la informació de la màquina tancadora
            t.GenerarPDF();
            
            // The PDF is produced by t.GenerarPDF; the response body is left empty.
            return new EmptyResult();
        }

        /// <summary>
        /// NonAction keeps this public method out of MVC routing. It is called from code and
        /// returns the PDF bytes. connexio and idioma default to null.
        /// </summary>
        [System.Web.Mvc.NonAction]
        public byte[] GenerarPDFAPI(string nomMaquina, string inici, string final, int torn, int idMaquina, string connexio = null, string idioma = null)
        {
            //Declarem un objecte tancadora amb tots aquells camps importants per generar el pdf
            Tancadora t = new Tancadora()
            {
                IdMaquina = idMaquina,
                Nom = nomMaquina,
                IniciStr = inici,
                FinalStr = final,
                TipusMaquina = "Tancadora"
            };

            // Must come before ObtenirIntervalDB, so every later step runs with the given
            // connection and language.
            t.EstablirParametres(connexio, idioma);

            //Obtenim l'interval de la màquina
            t.ObtenirIntervalDB();

            //Obtenim l'interval real, en el que s'han trobat registres
            t.ComprovarInterval();

            //Obtenim l'estat i informació de la màquina
            t.ObtenirInfoMaquina(torn);

            //Generem el PDF amb tota la informació de la màquina tancadora
            return t.GenerarPDFAPI();
        }
    }
