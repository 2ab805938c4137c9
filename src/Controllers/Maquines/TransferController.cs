using IoT_Web.Models.Maquines;
using System;
using System.Drawing.Text;
using System.Web.Http;
using System.Web.Mvc;
using IoT_Web.Maquines;

/// <summary>
/// Controller for transfer machines. Unlike the tancadora, the current interval is anchored at
/// 06:00 today rather than at the latest record.
/// </summary>
public class TransferController : Controller
    {
        /// <summary>
        /// Obté la vista principal de la màquina transfer junt amb la data del dia anterior
        /// </summary>
        /// <param name="nomMaquina">Conté el nom de la màquina seleccionada</param>
        /// <param name="idMaquina">Conte l'id de la màquina seleccionada</param>
        public ActionResult TransferBaseView(string nomMaquina, int idMaquina)
        {
            //Creem un DateTime amb l'hora inicial de patró per dades transfer: 6:00 del matí
            DateTime dh = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 6, 0, 0);

            Transfer transfer = new Transfer()
            {
                IdMaquina = idMaquina,
                Nom = nomMaquina,
                IniciStr = dh.ToString()          
            };

            //Assignem a l'objecte Transfer la data de avui
            transfer.FinalStr = DateTime.Now.ToString();
            // The previous interval defaults to the 24 hours ending now, independent of the 06:00
            // start.
            transfer.IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString();
            transfer.FinalAnteriorStr = DateTime.Now.ToString();

            transfer.TipusMaquina = "Transfer";

            Transfer t = transfer;


            //Obtenim si hi han cookies d'inici o d'final
            var cInici = Request.Cookies["inici"];
            var cFinal = Request.Cookies["final"];

            //Si no es troben les cookies, s'asumeix que no s'ha invocat cap botó principal que estableixi aquests valors, aquest control evita un error al no tenir un
            //valor assignat a les cookies
            if ((cInici != null && !string.IsNullOrEmpty(cInici.Value)) && (cFinal != null && !string.IsNullOrEmpty(cFinal.Value)))
            {
                // Cookie values replace both the current and previous intervals, so they are the
                // same.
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

                // A non-default DataMaxima means records exist. Even then, the current interval
                // stays 06:00 today to now; DataMinima and DataMaxima only fill the previous
                // interval.
                if (t.DataMaxima != new DateTime())
                {
                    //Obtenim l'estat i informació de la màquina
                    t.FinalStr = DateTime.Now.ToString();
                    // Reuses dh from the start of the method. For a request at 14:30 the interval
                    // is 06:00 to 14:30 today.
                    t.IniciStr = dh.ToString();

                    t.IniciAnteriorStr = t.DataMinima.ToString();
                    t.FinalAnteriorStr = t.DataMaxima.ToString();

                    t.ObtenirInfoMaquina(0);
                }
            }
            return View("~/Views/Maquines/TransferBaseView.cshtml", new TransferModel(t));
        }

        /// <summary>
        /// Obté la vista principal de la màquina transfer segons els filtres de data introduïts i el torn seleccionat
        /// </summary>
        /// <param name="inici">Conté la data introduida de l'inici de l'interval desitjat</param>
        /// <param name="final">Conté la data introduida del final de l'interval desitjat</param>
        /// <param name="torn">Conté el torn seleccionat, 0 si es l'interval sencer</param>
        public ActionResult TransferPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
        {
            Transfer transfer = new Transfer()
            {
                IdMaquina = idMaquina,
                Nom = nomMaquina,
                IniciStr = inici,
                FinalStr = final,
                IniciAnteriorStr = iniciAnt,
                FinalAnteriorStr = finalAnt,
                TipusMaquina = "Transfer"
            };


            //Obtenim l'interval real, en el que s'han trobat registres
            transfer.ObtenirIntervalDB();
            // Order matters: database interval first, then ComprovarInterval, then info for the
            // chosen torn.
            transfer.ComprovarInterval();
            //Obtenim l'estat i informació de la màquina
            transfer.ObtenirInfoMaquina(torn);

            return PartialView("~/Views/Maquines/_TransferPartial.cshtml", new TransferModel(transfer));
        }

        /// <summary>
        /// Genera el PDF de la màquina transfer segons els filtres que ha aplicat l'usuari
        /// </summary>
        /// <param name="nomMaquina">Nom de la màquina que es mostra</param>
        /// <param name="inici">Data d'inici del filtre aplicat</param>
        /// <param name="final">Data final del filtre aplicat</param>
        /// <param name="torn">Torn en que es troba la màquina</param>
        public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina)
        {
            //Declarem un objecte transfer amb tots aquells camps importants per generar el pdf
            Transfer t = new Transfer()
            {
                IdMaquina = idMaquina,
                Nom = nomMaquina,
                IniciStr = inici,
                FinalStr = final,
                TipusMaquina = "Transfer"
            };
            
            //Obtenim l'interval de la màquina
            t.ObtenirIntervalDB();
            //Obtenim l'interval real, en el que s'han trobat registres
            t.ComprovarInterval();
            //Obtenim l'estat i informació de la màquina
            t.ObtenirInfoMaquina(torn);
            // Runs only after the interval is checked and the info is loaded, so the PDF reflects
            // the filtered data.
            t.GenerarPDF();

            // The PDF is handled by t.GenerarPDF; nothing is written to the response body here.
            return new EmptyResult();
        }
    }
