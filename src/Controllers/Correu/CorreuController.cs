/*
 * Manages scheduled report e-mail rows in the CI_Correus table through MVC actions that list,
 * create, edit and delete them. The posted form's weekday checkboxes and TimeEnviament time are
 * packed into one space-separated schedule string in the Enviament column: seconds, minutes,
 * hours, "?", "*", a day list, "*". The edit path unpacks that string back into the time and the
 * checkboxes. Creation turns one form into one row per selected language and machine name, plus
 * one more row per CC address. After a successful update, delete or create, the Actualitzar flag
 * in ActualitzarServei is set. Machine and language lookups read a column named after the current
 * user's language from the session.
 */
using IoT_Web.Correu;
using IoT_Web.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;

namespace IoT_Web.Controllers.Correu
{
    /// <summary>
    /// MVC controller for the e-mail schedule screens. Most helpers open their own SqlConnection
    /// from the session connection string, so a connection is not shared between helper calls.
    /// </summary>
    public class CorreuController : Controller
    {
        InfoSessio.Sessio sessio = new InfoSessio.Sessio();
        // GET: Correu
        public ActionResult Index()
        {
            GestorCorreu gestor = new GestorCorreu();
            // The view model is built from the stored e-mails together with the machine and
            // language lookup lists.
            List<Models.CorreuElectronic> correus = gestor.ObtenirCorreusBD();
            
            return View(new Models.CorreuModel(correus, ObtenirLlistaSubMaquines(), ObtenirLlistaIdiomes()));
        }

        /// <summary>
        /// Loads one row, fills in its translated machine and language names, and ticks the weekday
        /// checkboxes. ViewBag.List and List2 carry the dropdown sources for the form.
        /// FormulariDiesSetmana must run after CorreuActual, because CorreuActual derives
        /// DiaSetmana from Enviament.
        /// </summary>
        public ActionResult EditarCorreu(int id)
        {
            ViewBag.List = ObtenirLlistaSubMaquines();
            ViewBag.List2 = ObtenirLlistaIdiomes();
            Models.CorreuElectronic model = CorreuActual(id);
            model.NomTraduit = ObtenirNomTraduit(model.Nom);
            model.IdiomaTraduit = ObtenirIdiomaTraduit(model.Idioma);
            FormulariDiesSetmana(model);
            return View(model);
        }

        /// <summary>
        /// Looks up a machine name in the column named after the current user's language. If
        /// several rows match, the last one read is returned. With no match, or with a null name
        /// bound as DBNull (LIKE against NULL matches nothing), the result is the empty string.
        /// Because the match uses LIKE, a % or _ in the name acts as a wildcard.
        /// </summary>
        private string ObtenirNomTraduit(string nom)
        {
            string nomTraduit = "";
            string language = InfoSessio.Sessio.getLanguageCurrentUser();
            string connectionString = InfoSessio.Sessio.GetConnexio();
            string query = "SELECT " + language + " FROM CFG_Maquines WHERE Nom LIKE @nom";
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlCommand command = new SqlCommand(query, conn))
                {
                    command.Parameters.AddWithValue("@nom", (object)nom ?? DBNull.Value);
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        nomTraduit = (string)reader[language];
                    }
                    reader.Close();
                }
            }
            return nomTraduit;
        }

        /// <summary>
        /// Same lookup as ObtenirNomTraduit, but against CI_Idioma, so a stored language code
        /// becomes its name in the user's language. The empty-string and last-row rules are the
        /// same.
        /// </summary>
        private string ObtenirIdiomaTraduit(string nom)
        {
            string nomTraduit = "";
            string language = InfoSessio.Sessio.getLanguageCurrentUser();
            string connectionString = InfoSessio.Sessio.GetConnexio();
            string query = "SELECT " + language + " FROM CI_Idioma WHERE Nom LIKE @nom";
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlCommand command = new SqlCommand(query, conn))
                {
                    command.Parameters.AddWithValue("@nom", (object)nom ?? DBNull.Value);
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        nomTraduit = (string)reader[language];
                    }
                    reader.Close();
                }
            }
            return nomTraduit;
        }

        /// <summary>
        /// Turns TimeEnviament into the first three schedule fields in reverse order, followed by a
        /// trailing space. Example: 08:30:00 prints as "08:30:00", splits into 08, 30 and 00, and
        /// yields "00 30 08 ", which is seconds, minutes, hours. Despite their names, the local
        /// segons holds the hours and hores holds the seconds. The trailing space separates this
        /// part from the day fields that callers append. The result is also stored on
        /// model.HoraEnviament.
        /// </summary>
        private string TraduirHoraEnviament(CorreuElectronic model)
        {
            string timeEnviament = model.TimeEnviament.ToString();
            string[] hora = timeEnviament.Split(':');
            string segons = hora[0].Trim();
            string minuts = hora[1].Trim();
            string hores = hora[2].Trim();
            model.HoraEnviament = hores + " " + minuts + " " + segons + " ";
            return model.HoraEnviament;
        }

        /// <summary>
        /// Reads the first three space-separated fields of a stored Enviament as seconds, minutes
        /// and hours, which reverses TraduirHoraEnviament. Example: "00 30 08 ? * MON,WED *" gives
        /// 08:30:00. int.Parse throws if any of these fields is not numeric.
        /// </summary>
        private TimeSpan ObtenirTimeEnviament(string HoraEnviament)
        {
            string[] hora = HoraEnviament.Split(' ');
            int segons = int.Parse(hora[0].Trim());
            int minuts = int.Parse(hora[1].Trim());
            int hores = int.Parse(hora[2].Trim());

            TimeSpan time = new TimeSpan(hores,minuts,segons);
            return time;
        }

        /// <summary>
        /// Returns the sixth field, which is the comma-separated day list, e.g. "MON,WED". With no
        /// days ticked, the stored string has two adjacent spaces, so this field is an empty string
        /// rather than missing.
        /// </summary>
        private string ObtenirDiaSetmana(string Enviament)
        {
            string[] hora = Enviament.Split(' ');
            string data = hora[5].Trim();
            return data;
        }
        /// <summary>
        /// Joins the first three fields with no separators, so "00 30 08 ..." gives "003008".
        /// ActualitzarCorreu recomputes HoraEnviament from TimeEnviament, so this value is not
        /// written back.
        /// </summary>
        private string ObtenirHoraEnviament(string Enviament)
        {
            string[] hora = Enviament.Split(' ');
            string segons = hora[0].Trim();
            string minuts = hora[1].Trim();
            string hores = hora[2].Trim();
            string tempsFormatejat = segons + minuts + hores;
            return tempsFormatejat;
        }

        /// <summary>
        /// Builds a comma list of the ticked language codes in the fixed order ca, es, en; for
        /// example, Catala and Angles ticked gives "ca,en". With none ticked, it falls back to the
        /// current user's language, so splitting the result always yields at least one entry.
        /// </summary>
        private string IdiomaSeleccionats(CorreuElectronic model)
        {
            string catala = "ca";
            string castella = "es";
            string angles = "en";

            List<string> idiomes = new List<string>();
            if (model.Catala)
            {
                idiomes.Add(catala);
            }
            if (model.Espanyol)
            {
                idiomes.Add(castella);
            }
            if (model.Angles)
            {
                idiomes.Add(angles);
            }
            if (idiomes.Count == 0)
            {
                string idiomaCorreu = InfoSessio.Sessio.getLanguageCurrentUser();
                return idiomaCorreu;
            }
            string idiomaSeleccionats = string.Join(",", idiomes);
            return idiomaSeleccionats;
        }

        /// <summary>
        /// Loads every CI_Idioma row with its Id, its code name and its name in the user's language
        /// column. The result feeds ViewBag.List2 and the index model.
        /// </summary>
        private List<Idiomes> ObtenirLlistaIdiomes()
        {
            List<Idiomes> idiomas = new List<Idiomes>();
            string connexio = InfoSessio. Sessio.GetConnexio();
            string language = InfoSessio.Sessio.getLanguageCurrentUser();
            string query = "SELECT Id, Nom, " + language + " FROM CI_Idioma";
            using (SqlConnection connection = new SqlConnection(connexio))
            {
                using (SqlCommand command = new SqlCommand(query, connection))
                { 
                    connection.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        Idiomes idioma = new Idiomes();
                        idioma.Id = (int)reader["Id"];
                        idioma.Idioma = (string)reader["Nom"];
                        idioma.IdiomaTraduit = (string)reader[language];
                        idiomas.Add(idioma);
                    }
                    reader.Close();
                }
            }

            return idiomas;
        }

        /// <summary>
        /// Saves an edited row. Enviament is rebuilt from the posted weekday flags and
        /// TimeEnviament before the UPDATE. Both helpers write into the model, and Enviament is the
        /// concatenation of their results. Idioma is written as posted, without passing through
        /// IdiomaSeleccionats.
        /// </summary>
        [HttpPost]
        public ActionResult ActualitzarCorreu(Models.CorreuElectronic model)
        {
            // The dropdown lists are filled before the try, so the view shown again on failure
            // still has them.
            ViewBag.List = ObtenirLlistaSubMaquines();
            ViewBag.List2 = ObtenirLlistaIdiomes();
            try
            {
                model.DiaSetmana = InserirDiesSetmana(model);
                model.HoraEnviament = TraduirHoraEnviament(model);
                // Example: 08:30 with Monday and Wednesday ticked gives "00 30 08 " + "? * MON,WED
                // *" = "00 30 08 ? * MON,WED *".
                model.Enviament = model.HoraEnviament + model.DiaSetmana;
                string connexio = InfoSessio.Sessio.GetConnexio();
                using (SqlConnection connection = new SqlConnection(connexio))
                {
                    
                    string query = "";
                    query = "UPDATE CI_Correus SET Nom=@Nom, IniciInforme=@IniciInforme, FinalInforme=@FinalInforme, Enviament=@Enviament, CorreuReceptor=@CorreuReceptor, Idioma=@Idioma WHERE id=@id";
                    using (SqlCommand command = new SqlCommand(query,connection))
                    {
                        connection.Open();
                        command.Parameters.AddWithValue("@Nom",model.Nom);
                        command.Parameters.AddWithValue("@IniciInforme", model.IniciInforme);
                        command.Parameters.AddWithValue("@FinalInforme", model.FinalInforme);
                        command.Parameters.AddWithValue("@Enviament",    model.Enviament);
                        command.Parameters.AddWithValue("@CorreuReceptor", model.CorreuReceptor);
                        command.Parameters.AddWithValue("@Idioma",model.Idioma);
                        command.Parameters.AddWithValue("@id",model.Id);
                        int rowsAffectats = command.ExecuteNonQuery();
                        // ExecuteNonQuery returns the number of rows changed, so an id that
                        // matches no row gives 0 and still takes the success path.
                        if (rowsAffectats < 0)
                        {
                            return View();
                        }
                        else
                        {
                            ActualitzarServeiCorreus(connexio);
                            return RedirectToAction("Index");
                        }

                    }
                }
            }
            catch
            {
                // Any exception shows the view again without the posted model.
                return View();
            }
        }

        /// <summary>
        /// Deletes by id, then sets the service flag. Any exception, including one from the flag
        /// update, ends in the same redirect as success, so the list is the only sign of whether
        /// the row was removed.
        /// </summary>
        public ActionResult EliminarCorreu(int id)
        {
            try
            {
                string connexio = InfoSessio.Sessio.GetConnexio();
                using (SqlConnection connection = new SqlConnection(connexio))
                {
                    connection.Open();
                    EliminarCorreu(id, connection);
                }
                ActualitzarServeiCorreus(connexio);
                return RedirectToAction("Index");
            }
            catch
            {
                return RedirectToAction("Index");
            }
        }

        private void EliminarCorreu(int idCorreu, SqlConnection connection)
        {
            // The id is an int, so the formatted SQL holds only a number. An id with no matching
            // row deletes nothing and raises no error.
            string query = string.Format("DELETE FROM CI_Correus WHERE Id={0}", idCorreu);
            using (var command = new SqlCommand(query, connection))
            {
                int rowsAffected = command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads one CI_Correus row by id and unpacks Enviament into DiaSetmana, HoraEnviament and
        /// TimeEnviament. These three helpers need the seven-field layout written by the update and
        /// create actions. If no row has the id, the model comes back with its defaults.
        /// </summary>
        private CorreuElectronic CorreuActual(int id)
        {
            CorreuElectronic model = new CorreuElectronic();
            string connexio = InfoSessio.Sessio.GetConnexio();
            using (SqlConnection connection = new SqlConnection(connexio))
            {
                string query  = string.Format("SELECT * FROM CI_Correus WHERE Id={0}", id);
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    connection.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    if (reader.Read())
                    {
                        model.Id = (int)reader["Id"];
                        model.Nom = (string)reader["Nom"];
                        model.IniciInforme = (TimeSpan)reader["IniciInforme"];
                        model.FinalInforme = (TimeSpan)reader["FinalInforme"];
                        model.Enviament = (string)reader["Enviament"];
                        model.DiaSetmana = ObtenirDiaSetmana(model.Enviament);
                        model.HoraEnviament = ObtenirHoraEnviament(model.Enviament);
                        model.TimeEnviament = ObtenirTimeEnviament(model.Enviament);
                        model.CorreuReceptor = (string)reader["CorreuReceptor"];
                        model.Idioma = (string)reader["Idioma"];
                    }
                }
            }
            return model;
        }
        /// <summary>
        /// Shows the empty creation form with the machine list. Unlike EditarCorreu, it does not
        /// set ViewBag.List2.
        /// </summary>
        public ActionResult CrearNouCorreu()
        {
            ViewBag.List = ObtenirLlistaSubMaquines();
            return View();
        }


        /// <summary>
        /// Creates rows from one form, taking each language from IdiomaSeleccionats times each
        /// chosen machine name, one INSERT per pair on its own connection. InserirReceptorsCorreu
        /// then adds one more row per CC address. Example: languages "ca,es", machines A, B and C,
        /// and two CC addresses give 2 × 3 × (1 + 2) = 18 rows. The inserts run one by one with no
        /// transaction, so a failure midway leaves the earlier rows in place and shows the form
        /// again.
        /// </summary>
        [HttpPost]
        public ActionResult CrearNouCorreu(CorreuElectronic model)
        {
            ViewBag.List = ObtenirLlistaSubMaquines();
            try
            {
                string connexio = InfoSessio.Sessio.GetConnexio();
                string query = "";
                query = "INSERT INTO dbo.CI_Correus (Nom, IniciInforme, FinalInforme, Enviament, CorreuReceptor, Idioma) VALUES (@Nom, @IniciInforme, @FinalInforme, @Enviament,  @CorreuReceptor, @Idioma)";
                int idCorreu = 0;
                string idiomaSeleccionats = IdiomaSeleccionats(model);
                // Splitting on ',' gives one entry per language code, so "ca,en" becomes
                // ["ca","en"].
                string[] idioma = idiomaSeleccionats.Split(',');
                // When TotesSubmaquines is set, the else branch replaces the posted list with
                // every name in CFG_Maquines; apart from that, the two branches run the same
                // loops.
                if (model.TotesSubmaquines == false)
                {
                    for (int j = 0; j < idioma.Count(); j++)
                    {
                        model.Idioma = idioma[j];
                        // A null LlistaNomSubmaquina throws and lands in the catch, while an empty
                        // list inserts nothing for that language.
                        for (int i = 0; i < model.LlistaNomSubmaquina.Count; i++)
                        {
                            string nomSubMaquina = model.LlistaNomSubmaquina[i];
                            model.Nom = nomSubMaquina;
                            // The schedule is rebuilt on each pass from unchanged inputs, so every
                            // row gets the same Enviament.
                            model.DiaSetmana = InserirDiesSetmana(model);
                            model.HoraEnviament = TraduirHoraEnviament(model);
                            model.Enviament = model.HoraEnviament + model.DiaSetmana;
                            using (SqlConnection connection = new SqlConnection(connexio))
                            {
                                using (SqlCommand command = new SqlCommand(query, connection))
                                {
                                    connection.Open();
                                    command.Parameters.AddWithValue("@Nom", model.Nom);
                                    command.Parameters.AddWithValue("@IniciInforme", model.IniciInforme);
                                    command.Parameters.AddWithValue("@FinalInforme", model.FinalInforme);
                                    command.Parameters.AddWithValue("@Enviament", model.Enviament);
                                    command.Parameters.AddWithValue("@CorreuReceptor", model.CorreuReceptor);
                                    command.Parameters.AddWithValue("@Idioma", model.Idioma);

                                    idCorreu = Convert.ToInt32(command.ExecuteScalar());
                                    // The connection is closed before the CC inserts, which open
                                    // their own connections and reuse the same query text.
                                    if (connection.State == ConnectionState.Open)
                                    {
                                        connection.Close();
                                    }
                                    // At this point model.Nom and model.Idioma hold the current
                                    // machine and language, so the CC rows copy them.
                                    if (model.ReceptorsCC != null)
                                    {
                                        //desprės de comprovar la id de l'email anterior fem el nostre insert en la taula CI_Correus
                                        InserirReceptorsCorreu(model, connexio, query);
                                    }
                                    
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The posted machine selection is discarded and replaced by all machine names.
                    model.LlistaNomSubmaquina = ObtenirNomsLlistaSubMaquines();
                    for (int j = 0; j < idioma.Count(); j++)
                    {
                        model.Idioma = idioma[j];
                        for (int i = 0; i < model.LlistaNomSubmaquina.Count; i++)
                        {
                            string nomSubMaquina = model.LlistaNomSubmaquina[i];
                            model.Nom = nomSubMaquina;
                            model.DiaSetmana = InserirDiesSetmana(model);
                            model.HoraEnviament = TraduirHoraEnviament(model);
                            model.Enviament = model.HoraEnviament + model.DiaSetmana;
                            using (SqlConnection connection = new SqlConnection(connexio))
                            {
                                using (SqlCommand command = new SqlCommand(query, connection))
                                {
                                    connection.Open();
                                    command.Parameters.AddWithValue("@Nom", model.Nom);
                                    command.Parameters.AddWithValue("@IniciInforme", model.IniciInforme);
                                    command.Parameters.AddWithValue("@FinalInforme", model.FinalInforme);
                                    command.Parameters.AddWithValue("@Enviament", model.Enviament);
                                    command.Parameters.AddWithValue("@CorreuReceptor", model.CorreuReceptor);
                                    command.Parameters.AddWithValue("@Idioma", model.Idioma);

                                    idCorreu = Convert.ToInt32(command.ExecuteScalar());
                                    if (connection.State == ConnectionState.Open)
                                    {
                                        connection.Close();
                                    }
                                    if (model.ReceptorsCC != null)
                                    {
                                        //desprės de comprovar la id de l'email anterior fem el nostre insert en la taula CI_Correus
                                        InserirReceptorsCorreu(model, connexio, query);
                                    }
                                    
                                }
                            }
                        }
                    }
                }
                // Runs only once every insert has succeeded.
                ActualitzarServeiCorreus(connexio);

                return RedirectToAction("Index", "Correu");
            }
            catch (Exception)
            {
                return View();
            }
        }

        /// <summary>
        /// Sets Actualitzar to 1 in the row with id 1 of ActualitzarServei. Nothing in this
        /// controller sets it back to 0.
        /// </summary>
        private void ActualitzarServeiCorreus(string connexio)
        {
            using (SqlConnection connection = new SqlConnection(connexio))
            {

                string query = "";
                query = "UPDATE ActualitzarServei SET Actualitzar=@Actualitzar WHERE id=@id";
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    connection.Open();
                    command.Parameters.AddWithValue("@Actualitzar", 1);
                    command.Parameters.AddWithValue("@id", 1);
                    int rowsAffectats = command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Loads every CFG_Maquines row with its Id, its Nom and its name in the user's language
        /// column. The result becomes ViewBag.List on the create and edit forms.
        /// </summary>
        private List<SubMaquines> ObtenirLlistaSubMaquines()
        {
            List<SubMaquines> subMaquines = new List<SubMaquines>();
            string connexio = InfoSessio.Sessio.GetConnexio();
            string language = InfoSessio.Sessio.getLanguageCurrentUser();
            string query = "SELECT Id, Nom, "+language+" FROM CFG_Maquines";
            using (SqlConnection connection = new SqlConnection(connexio))
            {
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    connection.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        SubMaquines maquines = new SubMaquines();
                        maquines.Id = (int)reader["Id"];
                        maquines.Nom = (string)reader["Nom"];
                        maquines.NomTraduit = (string)reader[language];
                        subMaquines.Add(maquines);
                    } 
                    reader.Close();
                }
            }
            return subMaquines;
        }

        /// <summary>
        /// Lists only Nom for every CFG_Maquines row; this is the source when TotesSubmaquines asks
        /// for all machines.
        /// </summary>
        private List<string> ObtenirNomsLlistaSubMaquines()
        {
            List<string> subMaquines = new List<string>();
            string connexio = InfoSessio.Sessio.GetConnexio();
            string language = InfoSessio.Sessio.getLanguageCurrentUser();
            string query = "SELECT Nom FROM CFG_Maquines";
            using (SqlConnection connection = new SqlConnection(connexio))
            {
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    connection.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        subMaquines.Add((string)reader["Nom"]);
                    }
                    reader.Close();
                }
            }
            return subMaquines;
        }

        /// <summary>
        /// Inserts one more CI_Correus row per CC address, reusing the caller's INSERT text.
        /// CorreuReceptor is replaced by that address, and every other column is taken from the
        /// model as it stands. Each row gets its own connection. model.CorreuReceptorCC is left
        /// holding the last address.
        /// </summary>
        public void InserirReceptorsCorreu(CorreuElectronic model, string connexio, string query)
        {
            int idCorreuCC = 0;
            for (int i = 0; i < model.ReceptorsCC.Count; i++)
            {
                string dest = model.ReceptorsCC[i];
                model.CorreuReceptorCC = dest;
                using (SqlConnection connection = new SqlConnection(connexio))
                {
                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        connection.Open();
                        command.Parameters.AddWithValue("@Nom", model.Nom);
                        command.Parameters.AddWithValue("@IniciInforme", model.IniciInforme);
                        command.Parameters.AddWithValue("@FinalInforme", model.FinalInforme);
                        command.Parameters.AddWithValue("@Enviament", model.Enviament);
                        command.Parameters.AddWithValue("@CorreuReceptor", model.CorreuReceptorCC);
                        command.Parameters.AddWithValue("@Idioma", model.Idioma);

                        idCorreuCC = Convert.ToInt32(command.ExecuteScalar());
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the last four schedule fields from the weekday flags, always in Sunday-first
        /// order. Monday and Wednesday ticked give "? * MON,WED *", and none ticked gives "? *  *"
        /// with an empty day field. The result is also stored on model.DiaSetmana.
        /// </summary>
        public string InserirDiesSetmana(CorreuElectronic model)
        {
            string diumenge = "SUN";
            string dilluns = "MON";
            string dimarts = "TUE";
            string dimecres = "WED";
            string dijous = "THU";
            string divendres = "FRI";
            string dissabte = "SAT";

            List<string> dies = new List<string>();
            if (model.Diumenge)
            {
                dies.Add(diumenge);
            }
            if (model.Dilluns)
            {
                dies.Add(dilluns);
            }
            if (model.Dimarts)
            {
                dies.Add(dimarts);
            }
            if (model.Dimecres)
            {
                dies.Add(dimecres);
            }
            if (model.Dijous)
            {
                dies.Add(dijous);
            }
            if (model.Divendres)
            {
                dies.Add(divendres);
            }
            if (model.Dissabte)
            {
                dies.Add(dissabte);
            }

            string diesSeleccionats = string.Join(",", dies);
            model.DiaSetmana = "? * "+diesSeleccionats+" *";
            return model.DiaSetmana;
        }

        /// <summary>
        /// Ticks each weekday flag whose three-letter code appears in DiaSetmana. Flags are only
        /// set to true here and never cleared, so any flag already true stays true. DiaSetmana must
        /// be non-null before this call.
        /// </summary>
        public void FormulariDiesSetmana(CorreuElectronic model)
        {
            string diumenge = "SUN";
            string dilluns = "MON";
            string dimarts = "TUE";
            string dimecres = "WED";
            string dijous = "THU";
            string divendres = "FRI";
            string dissabte = "SAT";
            if (model.DiaSetmana.Contains(diumenge))
            {
                model.Diumenge = true;
            }
            if (model.DiaSetmana.Contains(dilluns))
            {
                model.Dilluns = true;
            }
            if (model.DiaSetmana.Contains(dimarts))
            {
                model.Dimarts = true;
            }
            if (model.DiaSetmana.Contains(dimecres))
            {
                model.Dimecres = true;
            }
            if (model.DiaSetmana.Contains(dijous))
            {
                model.Dijous = true;
            }
            if (model.DiaSetmana.Contains(divendres))
            {
                model.Divendres = true;
            }
            if (model.DiaSetmana.Contains(dissabte))
            {
                model.Dissabte = true;
            }
        }
    }

}
