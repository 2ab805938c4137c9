using IoT_Web.Models.Axxon;
using IoT_Web.Models.Maquines;
using System;
using System.Data.SqlClient;
using System.Drawing.Text;
using System.Net.Http;
using System.Web.Http;
using System.Web.Mvc;

   /// <summary>
   /// Controller for the formadora machine views and PDFs. It also exports the camera video linked
   /// to a production moment.
   /// </summary>
   public class FormadoraController : Controller
    {
        /// <summary>
        /// Obté la vista principal de la màquina formadora junt amb la data del dia anterior
        /// </summary>
        /// <param name="nomMaquina">Conté el nom de la màquina seleccionada</param>
        /// <param name="idMaquina">Conte l'id de la màquina seleccionada</param>
        public ActionResult FormadoraBaseView(string nomMaquina, int idMaquina)
        {
            Formadora formadora = new Formadora()
            {
                IdMaquina = idMaquina,
                Nom = nomMaquina
            };            

            //Assignem a l'objecte Formadora la data de avui
            formadora.IniciStr =  DateTime.Now.AddDays(-1).ToString();
            // The current interval defaults to the last 24 hours, e.g. from 10:00 yesterday to
            // 10:00 now.
            formadora.FinalStr = DateTime.Now.ToString();
            // The previous interval starts out identical to the current one.
            formadora.IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString();
            formadora.FinalAnteriorStr = DateTime.Now.ToString();

            formadora.TipusMaquina = "Formadora";

            Formadora f = formadora;


            //Obtenim si hi han cookies d'inici o d'final
            var cInici = Request.Cookies["inici"];
            var cFinal = Request.Cookies["final"];

            //Si no es troben les cookies, s'asumeix que no s'ha invocat cap botó principal que estableixi aquests valors, aquest control evita un error al no tenir un
            //valor assignat a les cookies
            if ((cInici != null && !string.IsNullOrEmpty(cInici.Value)) && (cFinal != null && !string.IsNullOrEmpty(cFinal.Value)))
            {
                // With a cookie range, each previous bound is copied from the matching current
                // bound.
                f.IniciStr = cInici.Value;
                f.IniciAnteriorStr = f.IniciStr;

                f.FinalStr = cFinal.Value;
                f.FinalAnteriorStr = f.FinalStr;

                f.ObtenirIntervalDB();
                f.ObtenirInfoMaquina(0);
            }
            else
            {
                f.ObtenirIntervalDB();

                // new DateTime() is the same value as DateTime.MinValue, so this is the same
                // no-records check the other controllers use. With no data, the defaults stay and
                // ObtenirInfoMaquina is not called.
                if (f.DataMaxima != new DateTime())
                {
                    //Obtenim l'estat i informació de la màquina
                    f.FinalStr = f.DataMaxima.ToString();

                    // Final is read after FinalStr was set, giving a start one day before the last
                    // record.
                    f.IniciStr = f.Final.AddDays(-1).ToString();

                    // The previous interval is the whole recorded span, from DataMinima to
                    // DataMaxima.
                    f.IniciAnteriorStr = f.DataMinima.ToString();

                    f.FinalAnteriorStr = f.DataMaxima.ToString();

                    f.ObtenirInfoMaquina(0);
            }
            }
            return View("~/Views/Maquines/FormadoraBaseView.cshtml", new FormadoraModel(f));
        }

        /// <summary>
        /// Obté la vista principal de la màquina formadora segons els filtres de data introduïts i el torn seleccionat
        /// </summary>
        /// <param name="inici">Conté la data introduida de l'inici de l'interval desitjat</param>
        /// <param name="final">Conté la data introduida del final de l'interval desitjat</param>
        /// <param name="torn">Conté el torn seleccionat, 0 si es l'interval sencer</param>
        public ActionResult FormadoraPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
        {
            Formadora formadora = new Formadora()
            {
                IdMaquina = idMaquina,
                Nom = nomMaquina,
                IniciStr = inici,
                FinalStr = final,
                IniciAnteriorStr = iniciAnt,
                FinalAnteriorStr = finalAnt,
                TipusMaquina = "Formadora"
            };

            //Obtenim l'interval real, en el que s'han trobat registres
            formadora.ObtenirIntervalDB();
            // This call sits between loading the database interval and reading the machine data.
            // The API path below keeps the same order.
            formadora.ComprovarInterval();
            //Obtenim l'estat i informació de la màquina
            formadora.ObtenirInfoMaquina(torn);

            return PartialView("~/Views/Maquines/_FormadoraPartial.cshtml", new FormadoraModel(formadora));
        }

        /// <summary>
        /// Genera el PDF de la màquina formadora segons els filtres que ha aplicat l'usuari
        /// </summary>
        /// <param name="nomMaquina">Nom de la màquina que es mostra</param>
        /// <param name="inici">Data d'inici del filtre aplicat</param>
        /// <param name="final">Data final del filtre aplicat</param>
        /// <param name="torn">Torn en que es troba la màquina</param>
        public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina)
        {
            //Declarem un objecte fromador amb tots aquells camps importants per generar el pdf
            Formadora f = new Formadora()
            {
                IdMaquina = idMaquina,
                Nom = nomMaquina,
                IniciStr = inici,
                FinalStr = final,
                TipusMaquina = "Formadora"
            };

            //Obtenim l'interval de la màquina
            f.ObtenirIntervalDB();

            //Obtenim l'interval real, en el que s'han trobat registres
            f.ComprovarInterval();

            //Obtenim l'estat i informació de la màquina
            f.ObtenirInfoMaquina(torn);

            //Generem el PDF amb tota la informació de la màquina formadora
            f.GenerarPDF();




            return new EmptyResult();
        }

        /// <summary>
        /// Descarrega el vídeo de la càmera de seguretat associada a la màquina
        /// </summary>
        /// <param name="inici">Moment de la producció seleccionada en la gràfica</param>
        /// <param name="idCamera">Id de la càmera a exportar</param>
        public ActionResult DescarregarVideo(string inici, string idCamera)
        {

            // inici is parsed by Convert.ToDateTime with the current culture. A null string
            // becomes DateTime.MinValue, and an unparsable string throws FormatException.
            AxxonModel model = new AxxonModel();

            //Descarreguem el vídeo
            model.ExportVideo(Convert.ToDateTime(inici), idCamera);

            return new EmptyResult();
        }

        /// <summary>
        /// NonAction stops MVC from exposing this public method as an action. magatzems goes both
        /// to ObtenirInfoMaquinaCorreus and to GenerarPDFAPI. connexio and idioma default to null.
        /// </summary>
        [System.Web.Mvc.NonAction]
        public byte[] GenerarPDFAPI(string nomMaquina, string inici, string final, int torn, int idMaquina, int magatzems, string connexio = null, string idioma = null)
        {
        //Declarem un objecte fromador amb tots aquells camps importants per generar el pdf
        Formadora f = new Formadora()
            {
                IdMaquina = idMaquina,
                Nom = nomMaquina,
                IniciStr = inici,
                FinalStr = final,
                TipusMaquina = "Formadora"
            };

            // This is called before the first database access, with the given or null connexio and
            // idioma.
            f.EstablirParametres(connexio, idioma);

            //Obtenim l'interval de la màquina
            f.ObtenirIntervalDB();

            //Obtenim l'interval real, en el que s'han trobat registres
            f.ComprovarInterval();

            //Obtenim l'estat i informació de la màquina
            f.ObtenirInfoMaquinaCorreus(torn, magatzems);

            //Generem el PDF amb tota la informació de la màquina formadora
           return f.GenerarPDFAPI(magatzems);
        } 
    }
