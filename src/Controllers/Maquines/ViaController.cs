using IoT_Web;
using IoT_Web.Models.Axxon;
using IoT_Web.Models.Maquines;
using System;
using System.Data.SqlClient;
using System.Drawing.Text;
using System.Web.Http;
using System.Web.Mvc;

  /// <summary>
  /// Each view action loads the same five groups (robots, entries, exits, stackers, turners)
  /// through Via, passing the filter by ref. The PDF actions load all of them except robots.
  /// </summary>
  public class ViaController : Controller
    {
        /// <summary>
        /// Obté la vista principal de la màquina via junt amb la data del dia anterior
        /// </summary>
        /// <param name="nomMaquina">Conté el nom de la màquina seleccionada</param>
        public ActionResult ViaBaseView(string nomMaquina, int idMaquina)
        {
            //Recollim les cookies que s'han adjuntat
            var cInici = Request.Cookies["inici"];
            // Both cookies must be present and non-empty to use the side-menu interval. If either
            // one is missing or empty, the default interval from 06:00 today is used instead.
            var cFinal = Request.Cookies["final"];

            //Si no es troben les cookies, s'asumeix que no s'ha invocat cap botó principal que estableixi aquests valors, aquest control evita un error al no tenir un
            //valor assignat a les cookies
            if ((cInici != null && !string.IsNullOrEmpty(cInici.Value)) && (cFinal != null && !string.IsNullOrEmpty(cFinal.Value)))
            {


                //Obtenim l'interval que s'ha seleccionat al menú lateral
                string inici = cInici.Value;
                // The cookie strings are passed to Via.Filtre exactly as stored, with no parsing
                // here.
                string final = cFinal.Value;

                //Establim els paràmetres de l'interval per defecte, que són els del dia d'ahir
                Via.Filtre filtreDefecte = new Via.Filtre(inici,
                    final,
                    DateTime.Now.AddDays(-1).ToString(),
                    DateTime.Now.ToString(),
                    0);


                //Obtenim els robots d'aquesta màquina seleccionada
                Robot robots = Via.ObtenirRobots(idMaquina, nomMaquina, ref filtreDefecte, filtreDefecte.inici, filtreDefecte.final, false);

                //Obtenim les entrades de paquets d'aquesta màquina seleccionada
                Entrada entrades = Via.ObtenirEntrades(idMaquina, nomMaquina, ref filtreDefecte, filtreDefecte.inici, filtreDefecte.final, false);

                //Obtenim les sortides de paquets d'aquesta màquina seleccionada
                Sortida sortides = Via.ObtenirSortides(idMaquina, nomMaquina, ref filtreDefecte, filtreDefecte.inici, filtreDefecte.final, false);

                //Obtenim els apiladors d'aquesta màquina seleccionada
                Apilador apilador = Via.ObtenirApiladors(idMaquina, nomMaquina, ref filtreDefecte, filtreDefecte.inici, filtreDefecte.final, false);

                //Obtenim els giradors d'aquesta màquina seleccionada
                Girador girador = Via.ObtenirGiradors(idMaquina, nomMaquina, ref filtreDefecte, filtreDefecte.inici, filtreDefecte.final, false);


                // The filter goes by ref into every Via call, so its inici and final are read
                // again for each call and once more for the model. Any change one call makes to it
                // is seen by the calls after it and by the view.
                return View("~/Views/Maquines/ViaBaseView.cshtml", new ViaModel(idMaquina, 
                    nomMaquina, 
                    filtreDefecte.inici,
                    filtreDefecte.iniciAnterior,
                    filtreDefecte.final,
                    filtreDefecte.finalAnterior,
                    robots,
                    entrades,
                    sortides,
                    apilador,
                    girador));
            }
            else
            {

                //Obtenim l'interval per defecte, des de les 6:00 d'avui fins ara
                DateTime dh = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 6, 0, 0);
                // Before 06:00 this start is later than the end. For example, at 05:30 the
                // interval runs from 06:00 today to 05:30 today.
                string inici;
                inici = dh.ToString();
                // In both branches the previous interval is always the last 24 hours ending now,
                // and torn is 0.
                string final = DateTime.Now.ToString();

                //Establim els paràmetres de l'interval per defecte, que són els del dia d'ahir
                Via.Filtre filtreDefecte = new Via.Filtre(inici,
                    final,
                    DateTime.Now.AddDays(-1).ToString(),
                    DateTime.Now.ToString(),
                    0);


                //Obtenim els robots d'aquesta màquina seleccionada
                Robot robots = Via.ObtenirRobots(idMaquina, nomMaquina, ref filtreDefecte, filtreDefecte.inici, filtreDefecte.final, false);

                //Obtenim les entrades de paquets d'aquesta màquina seleccionada
                Entrada entrades = Via.ObtenirEntrades(idMaquina, nomMaquina, ref filtreDefecte, filtreDefecte.inici, filtreDefecte.final, false);

                //Obtenim les sortides de paquets d'aquesta màquina seleccionada
                Sortida sortides = Via.ObtenirSortides(idMaquina, nomMaquina, ref filtreDefecte, filtreDefecte.inici, filtreDefecte.final, false);

                //Obtenim els apiladors d'aquesta màquina seleccionada
                Apilador apilador = Via.ObtenirApiladors(idMaquina, nomMaquina, ref filtreDefecte, filtreDefecte.inici, filtreDefecte.final, false);

                //Obtenim els giradors d'aquesta màquina seleccionada
                Girador girador = Via.ObtenirGiradors(idMaquina, nomMaquina, ref filtreDefecte, filtreDefecte.inici, filtreDefecte.final, false);


                // This is the same model and view as the cookie branch; only the source of inici
                // and final differs.
                return View("~/Views/Maquines/ViaBaseView.cshtml", new ViaModel(idMaquina,
                    nomMaquina,
                    filtreDefecte.inici,
                    filtreDefecte.iniciAnterior,
                    filtreDefecte.final,
                    filtreDefecte.finalAnterior,
                    robots,
                    entrades,
                    sortides,
                    apilador,
                    girador));

            }
        }

        /// <summary>
        /// Obté la vista principal de la màquina via segons els filtres de data introduïts i el torn seleccionat
        /// </summary>
        /// <param name="inici">Conté la data introduida de l'inici de l'interval desitjat</param>
        /// <param name="final">Conté la data introduida del final de l'interval desitjat</param>
        /// <param name="torn">Conté el torn seleccionat, 0 si es l'interval sencer</param>
        public ActionResult ViaPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
        {
            // A null inici means the request carried no filter. The id is then replaced by the
            // submachine's MaquinaVia, and the name and both intervals are rebuilt.
            if (inici == null)
            {
                idMaquina = ObtenirVia(idMaquina);
                // nomMaquina must contain at least one '_', otherwise nom[1] throws
                // IndexOutOfRangeException.
                string[] nom = nomMaquina.Split('_');
                // Only the first two parts are kept and trimmed. For example, "A _ B _ C" becomes
                // "A_B".
                nomMaquina = nom[0].Trim() + "_" + nom[1].Trim();

                // The current and previous intervals both become the last 24 hours ending now,
                // written in the current culture's date format.
                inici = DateTime.Now.AddDays(-1).ToString();
                final = DateTime.Now.ToString();
                iniciAnt = DateTime.Now.AddDays(-1).ToString();
                finalAnt = DateTime.Now.ToString();

            }
            //Establim els paràmetres del filtre que ha introduït l'usuari
            Via.Filtre filtre = new Via.Filtre(inici,
                final,
                iniciAnt,
                finalAnt,
                torn);

            //Obtenim els robots d'aquesta màquina seleccionada
            Robot robots = Via.ObtenirRobots(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);

            //Obtenim les entrades de paquets d'aquesta màquina seleccionada
            Entrada entrades = Via.ObtenirEntrades(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);

            //Obtenim les sortides de paquets d'aquesta màquina seleccionada
            Sortida sortides = Via.ObtenirSortides(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);

            //Obtenim els apiladors d'aquesta màquina seleccionada
            Apilador apilador = Via.ObtenirApiladors(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);

            //Obtenim els giradors d'aquesta màquina seleccionada
            Girador girador = Via.ObtenirGiradors(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);

            // The last argument is true here, while ViaBaseView passes false.
            return PartialView("~/Views/Maquines/_ViaPartial.cshtml", new ViaModel(idMaquina, 
                nomMaquina,
                filtre.inici,
                filtre.iniciAnterior,
                filtre.final,
                filtre.finalAnterior,
                robots,
                entrades,
                sortides,
                apilador, 
                girador));
        }

        /// <summary>
        /// Genera el PDF de la màquina via segons els filtres que ha aplicat l'usuari
        /// </summary>
        /// <param name="nomMaquina">Nom de la màquina que es mostra</param>
        /// <param name="inici">Data d'inici del filtre aplicat</param>
        /// <param name="final">Data final del filtre aplicat</param>
        /// <param name="torn">Torn en que es troba la màquina</param>
        public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina)
        {
            //Declarem un objecte via amb tots aquells camps importants per generar el pdf
            Via v = new Via()
            {
                IdMaquina = idMaquina,
                Nom = nomMaquina,
                IniciStr = inici,
                FinalStr = final,
                TipusMaquina = "Via"
            };

            ///////*********************************///////
            ///
            //Ací van les noves crides a les partials, per omplir els valors que falten a l'objecte

            //Obtenim el nom traduït de la màquina mitjançant el seu codi
            string[] nom = nomMaquina.Split('_');
            // The code is the second '_'-separated part. A name without '_' throws here.
            string codi = nom[1].Trim();
            // The number 1010 is sent as the tipus and compared as the text "1010".
            v.NomTraduit = ObtenirNomTraduitMaquina(1010, codi, IoT_Web.InfoSessio.Sessio.getLanguageCurrentUser());
            //Definim un nou filtre amb la nova data
            Via.Filtre filtre = new Via.Filtre(inici, final, inici, final, torn);
            ///Tot amb la finalitat de recuperar el nou interval

            //Obtenim l'interval de la màquina
            v.ObtenirIntervalDB();

            //Obtenim les entrades de paquets d'aquesta màquina seleccionada
            Entrada entrades = Via.ObtenirEntrades(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);

            //Obtenim les sortides de paquets d'aquesta màquina seleccionada
            Sortida sortides = Via.ObtenirSortides(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);

            //Obtenim els apiladors d'aquesta màquina seleccionada
            Apilador apilador = Via.ObtenirApiladors(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);

            //Obtenim els giradors d'aquesta màquina seleccionada
            Girador girador = Via.ObtenirGiradors(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);

            ///////*********************************///////

            //Generem el PDF amb tota la informació de la màquina via
            v.GenerarPDF(v, entrades, sortides, girador, apilador);

            // The PDF is produced inside v.GenerarPDF; the action itself returns no content.
            return new EmptyResult();
        }

        /// <summary>
        /// This matches GenerarPDF but returns the PDF bytes. The current and previous intervals
        /// are both the requested one. Being public on a controller, MVC also exposes it as an
        /// action.
        /// </summary>
        public byte[] GenerarPDFAPI(string nomMaquina, string inici, string final, int torn, int idMaquina)
        {
            //Declarem un objecte via amb tots aquells camps importants per generar el pdf
            Via v = new Via()
            {
                IdMaquina = idMaquina,
                Nom = nomMaquina,
                IniciStr = inici,
                FinalStr = final,
                TipusMaquina = "Via"
            };

            ///////*********************************///////
            ///
            //Ací van les noves crides a les partials, per omplir els valors que falten a l'objecte

            //Obtenim el nom traduït de la màquina mitjançant el seu codi
            string[] nom = nomMaquina.Split('_');
            string codi = nom[1].Trim();
            v.NomTraduit = ObtenirNomTraduitMaquina(1010, codi, IoT_Web.InfoSessio.Sessio.getLanguageCurrentUser());

            //Definim un nou filtre amb la nova data
            Via.Filtre filtre = new Via.Filtre(inici, final, inici, final, torn);

            ///Tot amb la finalitat de recuperar el nou interval
            //Obtenim l'interval de la màquina
            v.ObtenirIntervalDB();

            //Obtenim les entrades de paquets d'aquesta màquina seleccionada
            Entrada entrades = Via.ObtenirEntrades(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);

            //Obtenim les sortides de paquets d'aquesta màquina seleccionada
            Sortida sortides = Via.ObtenirSortides(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);

            //Obtenim els apiladors d'aquesta màquina seleccionada
            Apilador apilador = Via.ObtenirApiladors(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);

            //Obtenim els giradors d'aquesta màquina seleccionada
            Girador girador = Via.ObtenirGiradors(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);

            ///////*********************************///////

            //Generem el PDF amb tota la informació de la màquina via
            return v.GenerarPDFAPI(v, entrades, sortides, girador, apilador);
        }

        /// <summary>
        /// Both values are matched with LIKE, so '%' or '_' inside nom act as wildcards.
        /// </summary>
        private string ObtenirNomTraduitMaquina(int tipus, string nom, string Language)
        {
            string ret = "";

            string language = Language;

            string connexio = IoT_Web.InfoSessio.Sessio.GetConnexio();

            // A column name cannot be sent as a SQL parameter, so the user's language is inserted
            // as a bracket-quoted identifier. The name of the column read from the reader must be
            // the same unquoted value.
            string sql = $"SELECT {new SqlCommandBuilder().QuoteIdentifier(language)} FROM CFG_SubMaquines WHERE Nom LIKE @nom AND Tipus LIKE @tipus";

            using (SqlConnection myConnection = new SqlConnection(connexio))
            {
                myConnection.Open();
                using (SqlCommand myCommand = new SqlCommand(sql, myConnection))
                {
                    // A null name becomes an empty string, which LIKE matches only against empty
                    // Nom values.
                    myCommand.Parameters.AddWithValue("@nom", nom ?? string.Empty);
                    myCommand.Parameters.AddWithValue("@tipus", tipus.ToString());

                    SqlDataReader reader = myCommand.ExecuteReader();
                    // If several rows match, the last one read wins. If none match, the empty
                    // string is returned.
                    while (reader.Read())
                    {
                        // A NULL in the language column makes this cast throw
                        // InvalidCastException.
                        ret = (String)reader[language];
                    }
                    reader.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// This is public, so MVC also exposes it as an action. It returns 0 when no row has this
        /// Id.
        /// </summary>
        public int ObtenirVia(int idMaquina)
        {

            int viaId = 0;

            string connexio = IoT_Web.InfoSessio.Sessio.GetConnexio();

            string sql = $"SELECT MaquinaVia FROM CFG_SubMaquines WHERE Id = {idMaquina}";


            using (SqlConnection myConnection = new SqlConnection(connexio))
            {
                using (SqlCommand myCommand = new SqlCommand(sql, myConnection))
                {
                    myConnection.Open();
                    SqlDataReader reader = myCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        // If several rows match, the last one wins. A NULL MaquinaVia makes the
                        // cast throw.
                        viaId = (int)reader["MaquinaVia"];
                    }
                }
            }

            return viaId;
        }
    }
