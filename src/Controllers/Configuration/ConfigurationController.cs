/*
 * Provides the MVC actions and SQL Server helpers behind the configuration screens: rows in
 * CFG_Torns, CFG_HorariProduccio and CFG_Festius can be listed, created, edited and deleted, and
 * the Cameres column of CFG_Maquines can be edited. Index gathers the four lists into one Shifts
 * view model. Each write action opens its own SqlConnection from Sessio.GetConnexio, runs one
 * parameterised statement and redirects to Index. The public static helpers ObtenirDiesFesta and
 * ObtenirHorariLaboral answer date-range questions for other callers, and ObtenirHorariLaboral
 * falls back to a built-in 06:00–18:00 Monday–Friday schedule when no row matches. No state is
 * shared between calls except what the database holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;
using IoT_Web.Models;
using IoT_Web.InfoSessio;


namespace IoT_Web.Controllers.Configuration
{

    /// <summary>
    /// Applies MVC authorization to every action in the controller, so an unauthenticated request
    /// never reaches the database code below.
    /// </summary>
    [AuthorizeAttribute]
    public class ConfigurationController : Controller
    {

        /// <summary>
        /// Filled only by Index, from ActualShifts. MVC creates a new controller per request, so
        /// the list lives for one request and other actions never see it.
        /// </summary>
        List<Create_Shift> LlistaTorns;
        // GET: Configuration
        public ActionResult Index()
        {
            
            // Each of the four list helpers used here opens and closes its own connection, so
            // building the page costs four separate round trips.
            LlistaTorns = ActualShifts();

            // Llista d'horaris laborals
            List<HorariLaboral> horariLaboralLlista = LlistaHorariLaboral();

            // The Shifts constructor receives the four lists in this fixed order: torns, working
            // schedules, CFG_Festius dates ordered by Data, and machine camera settings. A change
            // to the Shifts signature must keep this order.
            return View(new Shifts(LlistaTorns, horariLaboralLlista, LlistaDiesFestius(),LlistaCameres()));
            
        }



        // GET: Configuration/Details/5
        public ActionResult Details(int id)
        {
            return View();
        }

        // GET: Configuration/CrearHorariLaboral
        public ActionResult CrearHorariLaboral()
        {
            return View();
        }

        // GET: Configuration/CrearDiesFestius
        public ActionResult CrearDiesFestius()
        {
            return View();
        }
       


        // POST: Configuration/CrearDiesFestius
        [HttpPost]
        public ActionResult CrearDiesFestius(DiaVacances model)
        {
            // Any exception, such as a failed connection, a bad parameter or a constraint
            // violation, lands in the catch and re-renders the form without a model, so the posted
            // values are not passed back.
            try
            {
                // Gets the connection string from the session helper. The same call starts every
                // database method in this controller.
                string connectionString = Sessio.GetConnexio();
                // Create & Open our Connection
                using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
                {
                    string cmdText = "";


                    // Inserts only the Data column. Id is not supplied, so it must be generated by
                    // the database for the later lookups by Id to work.
                    cmdText = "INSERT INTO dbo.CFG_Festius (Data) VALUES (@diaVacances)";


                    using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                    {
                        // Open Connection
                        sqlConnection1.Open();

                        // Set the Parameter with user-input
                        cmd.Parameters.AddWithValue("@diaVacances", model.diaVacances);

                        // ExecuteNonQuery returns the number of affected rows. For an INSERT that
                        // succeeds this is 1, which is not below 0, so the user is redirected to
                        // Index.
                        int rowsAdded = cmd.ExecuteNonQuery();
                        // Only a negative count re-renders the form. A count of 0 still counts as
                        // success and redirects.
                        if (rowsAdded < 0)
                        {
                            return View();
                        }
                        else
                            return RedirectToAction("Index");
                    }
                }
            }
            catch (Exception)
            {
                // The exception is swallowed, and the user sees the same create form again with no
                // message coming from this method.
                return View();
            }
        }


        // POST: Configuration/CrearHorariLaboral
        [HttpPost]
        public ActionResult CrearHorariLaboral(HorariLaboral model)
        {
            // Follows the same connect, parameterise, execute and redirect pattern as
            // CrearDiesFestius, but for a full CFG_HorariProduccio row.
            try
            {
                string connectionString = Sessio.GetConnexio();
                // Create & Open our Connection
                using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
                {
                    string cmdText = "";

                    // Writes the daily start and end times, the validity interval
                    // (IntervalInici/IntervalFinal) and one flag per weekday.
                    // LlistaHorariLaboral(DateTime, DateTime) later filters on the interval
                    // columns.
                    cmdText = "INSERT INTO dbo.CFG_HorariProduccio (Nom, Inici, Final,IntervalInici,IntervalFinal,Dilluns,Dimarts,Dimecres,Dijous,Divendres,Dissabte,Diumenge) VALUES (@Nom, @Inici, @Final,@IntervalInici,@IntervalFinal,@Dilluns,@Dimarts,@Dimecres,@Dijous,@Divendres,@Dissabte,@Diumenge)";

                    
                    using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                    {
                        // Open Connection
                        sqlConnection1.Open();

                        // Set the Parameter with user-input
                        cmd.Parameters.AddWithValue("@Nom", model.Nom);
                        // Inici and Final are the daily times, read back later as TimeSpan.
                        // IntervalInici and IntervalFinal are read back as DateTime and may be
                        // NULL in stored rows.
                        cmd.Parameters.AddWithValue("@Inici", model.Inici);
                        cmd.Parameters.AddWithValue("@Final", model.Final);
                        cmd.Parameters.AddWithValue("@IntervalInici", model.IntervalInici);
                        cmd.Parameters.AddWithValue("@IntervalFinal", model.IntervalFinal);

                        // Seven weekday flags, Dilluns through Diumenge, are stored one per
                        // column. The readers below cast each one to bool.
                        cmd.Parameters.AddWithValue("@Dilluns", model.Dilluns);
                        cmd.Parameters.AddWithValue("@Dimarts", model.Dimarts);
                        cmd.Parameters.AddWithValue("@Dimecres", model.Dimecres);
                        cmd.Parameters.AddWithValue("@Dijous", model.Dijous);
                        cmd.Parameters.AddWithValue("@Divendres", model.Divendres);
                        cmd.Parameters.AddWithValue("@Dissabte", model.Dissabte);
                        cmd.Parameters.AddWithValue("@Diumenge", model.Diumenge);

                        // A successful insert affects 1 row and redirects to Index. Only a
                        // negative count keeps the user on the form.
                        int rowsAdded = cmd.ExecuteNonQuery();
                        if (rowsAdded < 0)
                        {
                            return View();
                        }
                        else
                            return RedirectToAction("Index");
                    }
                }
            }
            catch (Exception)
            {
                // Any database or conversion error re-renders the create view without the posted
                // model.
                return View();
            }

        }

        // GET: Configuration/Create
        public ActionResult Create()
        {
            return View();
        }

        // POST: Configuration/Create
        [HttpPost]
        public ActionResult Create(Create_Shift model)
        {
            // Inserts a new CFG_Torns row from the posted Create_Shift. The catch has no exception
            // filter, so every exception type re-renders the form.
            try
            {
                string connectionString = Sessio.GetConnexio();
                // Create & Open our Connection
                using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
                {
                    string cmdText = "";

                    // The Id column is not listed, so the database assigns it. EditTorns and
                    // EliminarTorn later address rows by that Id.
                    cmdText = "INSERT INTO dbo.CFG_Torns (Nom, Inici, Final, Dilluns, Dimarts, Dimecres, Dijous, Divendres, Dissabte, Diumenge) VALUES (@Nom, @Inici, @Final, @Dilluns, @Dimarts, @Dimecres, @Dijous, @Divendres, @Dissabte, @Diumenge)";
                    


                    using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                    {
                        // Open Connection
                        sqlConnection1.Open();

                        // Set the Parameter with user-input
                        cmd.Parameters.AddWithValue("@Nom", model.Name);
                        // The model's English property names map onto Catalan columns:
                        // BeginTime→Inici, EndTime→Final, and Monday through Sunday→Dilluns
                        // through Diumenge. ActualShifts reads them back with the same mapping.
                        cmd.Parameters.AddWithValue("@Inici", model.BeginTime);
                        cmd.Parameters.AddWithValue("@Final", model.EndTime);
                        cmd.Parameters.AddWithValue("@Dilluns", model.Monday);
                        cmd.Parameters.AddWithValue("@Dimarts", model.Tuesday);
                        cmd.Parameters.AddWithValue("@Dimecres", model.Wednesday);
                        cmd.Parameters.AddWithValue("@Dijous", model.Thursday);
                        cmd.Parameters.AddWithValue("@Divendres", model.Friday);
                        cmd.Parameters.AddWithValue("@Dissabte", model.Saturday);
                        cmd.Parameters.AddWithValue("@Diumenge", model.Sunday);


                        // One inserted row gives 1, so the user is redirected to Index where the
                        // new torn appears through ActualShifts.
                        int rowsAdded = cmd.ExecuteNonQuery();
                        if (rowsAdded < 0)
                        {
                            return View();
                        }
                        else
                            return RedirectToAction("Index");
                    }
                }
            }
            catch
            {
                // Bare catch: even non-SQL exceptions end here and return the empty Create view.
                return View();
            }
        }

        // GET: Configuration/Edit/5
        public ActionResult Edit(int id)
        {

            var torn = ActualShifts().Where(s => s.ID == id).FirstOrDefault<Create_Shift>();
            return View();
        }

        // GET: Configuration/Edit/5
        public ActionResult EditTorns(int id)
        {

            // ActualShift returns null when no CFG_Torns row has this Id, and in that case the
            // user is sent back to Index instead of getting an empty edit form.
            var torn = ActualShift(id);

            if(torn != null)
                return View(torn);
            else
                return RedirectToAction("Index");
        }


        // GET: Configuration/EditDiesFestius/5
        public ActionResult EditDiesFestius(int id)
        {

            // Same null-check pattern as EditTorns: a missing CFG_Festius row redirects to Index.
            var diaFestiu = DiaFestiu(id);

            if(diaFestiu != null)
                return View(diaFestiu);
            else
                return RedirectToAction("Index");
        }

        public ActionResult EditCameresMaquina(int id)
        {
            // ObtenirCameresMaquina gives null for an unknown machine Id. Exceptions from it are
            // not caught here, so they propagate to MVC's error handling.
            var cameresMaquina = ObtenirCameresMaquina(id);

            if(cameresMaquina != null)
                return View(cameresMaquina);
            else
                return RedirectToAction("Index");
        }
        

  
        /// <summary>
        /// Loads one CFG_Maquines row by Id into a ConfiguracioCameresMaquines and returns null
        /// when the row does not exist. The displayed name is chosen by language fallback, and the
        /// camera list is copied as a raw string.
        /// </summary>
        private ConfiguracioCameresMaquines ObtenirCameresMaquina(int id)
        {
            ConfiguracioCameresMaquines model = new ConfiguracioCameresMaquines();
            string connectionString = Sessio.GetConnexio();
            // The current user's language value is used directly as a column name of CFG_Maquines,
            // so it must name an existing column for the reader lookup below to succeed.
            string idioma = Sessio.getLanguageCurrentUser();
            // Create & Open our Connection
            using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
            {
                // SELECT * is needed because the column read for the name depends on idioma at run
                // time.
                string cmdText = "SELECT * from CFG_Maquines WHERE Id=@id";
                using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                {
                    sqlConnection1.Open();

                    cmd.Parameters.AddWithValue("@id", id);

                    // Only the first row is read. If several rows matched the Id, the rest would
                    // be ignored.
                    SqlDataReader reader = cmd.ExecuteReader();

                    // When Read returns false there was no row, and the model built above is
                    // replaced by null so that callers can test for absence.
                    if (reader.Read())
                    {
                        model.Id = (int)reader["Id"];
                        // Name fallback order: the user's language column, then the "en" column,
                        // then Nom. For example, with idioma "ca", a NULL ca value and "Line A" in
                        // en, Nom becomes "Line A". Nom itself is cast without a DBNull check.
                        if(reader[idioma] != DBNull.Value)
                        {
                           model.Nom = (string)reader[idioma];
                        }
                        else if(reader["en"] != DBNull.Value)
                        {
                            model.Nom = (string)reader["en"];
                        }
                        else
                        {
                            model.Nom = (string)reader["Nom"];
                        }

                        // A NULL Cameres leaves the property at its default instead of failing the
                        // string cast.
                        if (reader["Cameres"] != DBNull.Value)
                        {
                            model.Cameres = (string)reader["Cameres"];
                        }

                    }
                    else
                        model = null;
                }
            }

            // Returns either the filled model or null. The connection and command have already
            // been disposed by the using blocks.
            return model;
        }


        // POST: Configuration/Edit/5
        [HttpPost]
        public ActionResult ActualitzarTorn(Create_Shift model)
        {
            // Overwrites every column of the CFG_Torns row whose id equals model.ID with the
            // posted values, so the edit form must post all fields, including the hidden ID.
            try
            {
                string connectionString = Sessio.GetConnexio();
                // Create & Open our Connection
                using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
                {
                    string cmdText = "";
                    // The WHERE clause uses model.ID. With an ID of 0, or one matching no row,
                    // nothing changes, ExecuteNonQuery returns 0 and the user is still redirected
                    // to Index.
                    cmdText = "UPDATE CFG_Torns SET Nom=@Nom, Inici=@Inici, Final=@Final, Dilluns=@Dilluns, Dimarts=@Dimarts, Dimecres=@Dimecres, Dijous=@Dijous, Divendres=@Divendres, Dissabte=@Dissabte, Diumenge=@Diumenge WHERE id=@id";

                    using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                    {
                        // Open Connection
                        sqlConnection1.Open();

                        // Set the Parameter with user-input
                        cmd.Parameters.AddWithValue("@Nom", model.Name);
                        cmd.Parameters.AddWithValue("@Inici", model.BeginTime);
                        cmd.Parameters.AddWithValue("@Final", model.EndTime);
                        cmd.Parameters.AddWithValue("@Dilluns", model.Monday);
                        cmd.Parameters.AddWithValue("@Dimarts", model.Tuesday);
                        cmd.Parameters.AddWithValue("@Dimecres", model.Wednesday);
                        cmd.Parameters.AddWithValue("@Dijous", model.Thursday);
                        cmd.Parameters.AddWithValue("@Divendres", model.Friday);
                        cmd.Parameters.AddWithValue("@Dissabte", model.Saturday);
                        cmd.Parameters.AddWithValue("@Diumenge", model.Sunday);
                        // The key comes from the posted model, not from a route value, so the edit
                        // view must round-trip ID.
                        cmd.Parameters.AddWithValue("@id", model.ID);


                        // Rows updated: 1 for a normal edit, 0 when the id is unknown. Both are
                        // not negative and redirect.
                        int rowsAdded = cmd.ExecuteNonQuery();
                        if (rowsAdded < 0)
                        {
                            return View();
                        }
                        else
                            return RedirectToAction("Index");
                    }
                }
            }
            catch
            {
                // Any failure returns the default view for this action name without the posted
                // model.
                return View();
            }
        }



        // POST: Configuration/Edit/5
        [HttpPost]
        public ActionResult ActualitzarDiesFestius(DiaVacances model)
        {
            // Changes only the Data of one CFG_Festius row, identified by model.Id.
            try
            {
                string connectionString = Sessio.GetConnexio();
                // Create & Open our Connection
                using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
                {
                    string cmdText = "";
                    // Only Data is set. Id is used solely in the WHERE clause and is never
                    // changed.
                    cmdText = "UPDATE CFG_Festius SET Data=@Data WHERE id=@id";

                    using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                    {
                        // Open Connection
                        sqlConnection1.Open();

                        // Set the Parameter with user-input
                        cmd.Parameters.AddWithValue("@Data", model.diaVacances);
                        // model.Id must be posted back by the EditDiesFestius view. An Id that
                        // matches no row updates 0 rows and still redirects.
                        cmd.Parameters.AddWithValue("@id", model.Id);


                        int rowsAdded = cmd.ExecuteNonQuery();
                        if (rowsAdded < 0)
                        {
                            return View();
                        }
                        else
                            return RedirectToAction("Index");
                    }
                }
            }
            catch
            {
                // Errors re-render the action's default view without the model.
                return View();
            }
        }

        // POST: Configuration/Edit/5
        [HttpPost]
        public ActionResult ActualitzarCameresMaquina(ConfiguracioCameresMaquines model)
        {
            // Updates only the Cameres string of one CFG_Maquines row. The name and language
            // columns shown on the edit page are never written here.
            try
            {
                string connectionString = Sessio.GetConnexio();
                // Create & Open our Connection
                using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
                {
                    string cmdText = "";
                    // Cameres is stored exactly as posted, with no parsing or validation in this
                    // method.
                    cmdText = "UPDATE CFG_Maquines SET Cameres=@Cameres WHERE id=@id";

                    using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                    {
                        // Open Connection
                        sqlConnection1.Open();

                        // Set the Parameter with user-input
                        cmd.Parameters.AddWithValue("@Cameres", model.Cameres);
                        // The row is chosen by model.Id, which ObtenirCameresMaquina filled when
                        // the edit form was built.
                        cmd.Parameters.AddWithValue("@id", model.Id);


                        int rowsAdded = cmd.ExecuteNonQuery();
                        // 1 or 0 updated rows both redirect to Index. Only a negative count keeps
                        // the form.
                        if (rowsAdded < 0)
                        {
                            return View();
                        }
                        else
                            return RedirectToAction("Index");
                    }
                }
            }
            catch
            {
                // Exceptions are swallowed and the default view is returned.
                return View();
            }
        }

        // GET: Configuration/EliminarDiaFestiu/5
        public ActionResult EliminarDiaFestiu(int id)
        {
            // A GET request that deletes: following the link removes the CFG_Festius row with this
            // Id, then returns to Index.
            try
            {
                string connectionString = Sessio.GetConnexio();
                // Create & Open our Connection
                using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
                {


                    string cmdText = "";
                    // Deletes at most the rows whose Id equals the route id. An unknown id deletes
                    // nothing.
                    cmdText = "DELETE FROM CFG_Festius WHERE Id=@id";
                    using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                    {
                        // Open Connection
                        sqlConnection1.Open();
                        // Set the Parameter with user-input
                        cmd.Parameters.AddWithValue("@id", id);


                        // The affected-row count is not inspected. The user is redirected whether
                        // 0 or 1 rows were removed.
                        int rowsAdded = cmd.ExecuteNonQuery();
                        return RedirectToAction("Index");
                    }
                }
            }
            catch
            {
                // Failures also redirect to Index, so a failed delete looks the same to the user
                // as a successful one.
                return RedirectToAction("Index");
            }
        }


        // POST: Configuration/Edit/5
        [HttpPost]
        public ActionResult ActualitzarHorariLaboral(HorariLaboral model)
        {
            // Rewrites every column of the CFG_HorariProduccio row selected by model.Id, including
            // the interval and the seven weekday flags.
            try
            {
                string connectionString = Sessio.GetConnexio();
                // Create & Open our Connection
                using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
                {


                    string cmdText = "";
                    // Same column set as the INSERT in CrearHorariLaboral plus the id filter, so
                    // the edit form must post every field.
                    cmdText = "UPDATE CFG_HorariProduccio SET Nom=@Nom, Inici=@Inici, Final=@Final, IntervalInici=@IntervalInici, IntervalFinal=@IntervalFinal, Dilluns=@Dilluns, Dimarts=@Dimarts, Dimecres=@Dimecres, Dijous=@Dijous, Divendres=@Divendres, Dissabte=@Dissabte, Diumenge=@Diumenge WHERE id=@id";



                    using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                    {
                        // Open Connection
                        sqlConnection1.Open();

                        // Set the Parameter with user-input
                        cmd.Parameters.AddWithValue("@Nom", model.Nom);
                        cmd.Parameters.AddWithValue("@Inici", model.Inici);
                        cmd.Parameters.AddWithValue("@Final", model.Final);
                        cmd.Parameters.AddWithValue("@IntervalInici", model.IntervalInici);
                        cmd.Parameters.AddWithValue("@IntervalFinal", model.IntervalFinal);

                        cmd.Parameters.AddWithValue("@Dilluns", model.Dilluns);
                        cmd.Parameters.AddWithValue("@Dimarts", model.Dimarts);
                        cmd.Parameters.AddWithValue("@Dimecres", model.Dimecres);
                        cmd.Parameters.AddWithValue("@Dijous", model.Dijous);
                        cmd.Parameters.AddWithValue("@Divendres", model.Divendres);
                        cmd.Parameters.AddWithValue("@Dissabte", model.Dissabte);
                        cmd.Parameters.AddWithValue("@Diumenge", model.Diumenge);
                        // The key comes from the posted model, which EditHorariLaboral filled from
                        // the stored row.
                        cmd.Parameters.AddWithValue("@id", model.Id);

                        // 1 updated row, or 0 for an unknown id, both redirect. A negative count
                        // re-renders.
                        int rowsAdded = cmd.ExecuteNonQuery();
                        if (rowsAdded < 0)
                        {
                            return View();
                        }
                        else
                            return RedirectToAction("Index");
                    }
                }
            }
            catch
            {
                // Any error returns the default view for this action without the model.
                return View();
            }
        }


        // GET: Configuration/Edit/5
        public ActionResult EditHorariLaboral(int id)
        {

            // The private HorariLaboral(id) helper returns null for a missing row, which sends the
            // user back to Index.
            var horariLaboral = HorariLaboral(id);

            if(horariLaboral != null)
                return View(horariLaboral);
            else
                return RedirectToAction("Index");
        }

        // POST: Configuration/Edit/5
        [HttpPost]
        public ActionResult Edit(int id, FormCollection collection)
        {
            try
            {
                return RedirectToAction("Index");
            }
            catch
            {
                return View();
            }
        }

        // GET: Configuration/Delete/5
        public ActionResult EliminarTorn(int id)
        {
            // A GET request that deletes a CFG_Torns row by id and always ends at Index.
            try
            {
                string connectionString = Sessio.GetConnexio();
                // Create & Open our Connection
                using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
                {


                    string cmdText = "";
                    // Rows whose id equals the route id are removed. With no match the statement
                    // still succeeds and affects 0 rows.
                    cmdText = "DELETE FROM CFG_Torns WHERE id=@id";
                    using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                    {
                        // Open Connection
                        sqlConnection1.Open();

                        // Set the Parameter with user-input
                        cmd.Parameters.AddWithValue("@id", id);


                        // The count is discarded, so success and no-match behave identically.
                        int rowsAdded = cmd.ExecuteNonQuery();
                        return RedirectToAction("Index");
                    }
                }
            }
            catch
            {
                // Exceptions redirect to Index as well, hiding the failure from the user.
                return RedirectToAction("Index");
            }
        }

        // GET: Configuration/Delete/5
        public ActionResult EliminarHorariLaboral(int id)
        {
            try
            {
                // Deletes one CFG_HorariProduccio row by Id. Success, no match and errors all end
                // at Index.
                string connectionString = Sessio.GetConnexio();
                // Create & Open our Connection
                using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
                {


                    string cmdText = "";
                    // Removes the row outright. ObtenirHorariLaboral falls back to the default
                    // schedule once no row matches.
                    cmdText = "DELETE FROM CFG_HorariProduccio WHERE Id=@id";
                    using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                    {
                        // Open Connection
                        sqlConnection1.Open();

                        // Set the Parameter with user-input
                        cmd.Parameters.AddWithValue("@id", id);


                        // The deleted-row count is not checked.
                        int rowsAdded = cmd.ExecuteNonQuery();
                        return RedirectToAction("Index");
                    }
                }
            }
            catch
            {
                // Every exception is caught and turned into a redirect.
                return RedirectToAction("Index");
            }
        }

        // POST: Configuration/Delete/5
        [HttpPost]
        public ActionResult Delete(int id, FormCollection collection)
        {
            try
            {
                return RedirectToAction("Index");
            }
            catch
            {
                return View();
            }
        }

        /// <summary>
        /// Reads every CFG_Torns row into Create_Shift objects, in whatever order the database
        /// returns them since there is no ORDER BY. Being static, it needs no controller state.
        /// </summary>
        public static List<Models.Create_Shift> ActualShifts()
        {
            List<Models.Create_Shift> list = new List<Create_Shift>();
            string connectionString = Sessio.GetConnexio();
            // Create & Open our Connection
            using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
            {
                // SELECT * with named lookups below: column order does not matter, but each column
                // named here must exist.
                string cmdText = "select * from CFG_Torns";
                using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                {
                    sqlConnection1.Open();

                    // The reader is consumed row by row. An empty table leaves the list empty, and
                    // Index then shows no torns.
                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        Create_Shift create = new Create_Shift();
                        // Every column here is cast directly without a DBNull check, so these
                        // columns are expected to be non-NULL. A NULL would make the cast throw.
                        create.ID = (int)reader["Id"];
                        create.Name = (string)reader["Nom"];
                        create.BeginTime = (TimeSpan)reader["Inici"];
                        create.EndTime = (TimeSpan)reader["Final"];
                        // TimeSpan.ToString gives the "hh:mm:ss" form, so 6 hours becomes
                        // "06:00:00". These strings are derived copies and are not written back by
                        // the update.
                        create.BeginTimeString = create.BeginTime.ToString();
                        create.EndTimeString = create.EndTime.ToString();
                        // Weekday columns map back onto the English properties, Dilluns→Monday
                        // through Diumenge→Sunday, mirroring Create and ActualitzarTorn.
                        create.Monday = (bool)reader["Dilluns"];
                        create.Tuesday = (bool)reader["Dimarts"];
                        create.Wednesday = (bool)reader["Dimecres"];
                        create.Thursday = (bool)reader["Dijous"];
                        create.Friday = (bool)reader["Divendres"];
                        create.Saturday = (bool)reader["Dissabte"];
                        create.Sunday = (bool)reader["Diumenge"];
                        list.Add(create);
                    }
                }
            }
            // Returns a possibly empty list. It is never null.
            return list;
        }

        /// <summary>
        /// Loads one CFG_Torns row by Id using the same column mapping as ActualShifts, returning
        /// null when no row matches.
        /// </summary>
        public Create_Shift ActualShift(int id)
        {
            List<Models.Create_Shift> list = new List<Create_Shift>();
            string connectionString = Sessio.GetConnexio();
            // Create & Open our Connection
            using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
            {
                // The id is passed as a parameter, not concatenated into the SQL text.
                string cmdText = "select * from CFG_Torns WHERE Id=@id";
                using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                {
                    sqlConnection1.Open();

                    cmd.Parameters.AddWithValue("@id", id);

                    SqlDataReader reader = cmd.ExecuteReader();

                    // Only the first matching row is read, so the list below holds at most one
                    // element.
                    if (reader.Read())
                    {
                        Create_Shift create = new Create_Shift();
                        create.ID = (int)reader["Id"];
                        create.Name = (string)reader["Nom"];
                        create.BeginTime = (TimeSpan)reader["Inici"];
                        create.EndTime = (TimeSpan)reader["Final"];
                        create.BeginTimeString = create.BeginTime.ToString();
                        create.EndTimeString = create.EndTime.ToString();
                        create.Monday = (bool)reader["Dilluns"];
                        create.Tuesday = (bool)reader["Dimarts"];
                        create.Wednesday = (bool)reader["Dimecres"];
                        create.Thursday = (bool)reader["Dijous"];
                        create.Friday = (bool)reader["Divendres"];
                        create.Saturday = (bool)reader["Dissabte"];
                        create.Sunday = (bool)reader["Diumenge"];
                        list.Add(create);
                    }
                }
            }

            // The list is a holder for zero or one result: one gives that shift, zero gives null,
            // which EditTorns checks for.
            if (list.Count() > 0)
            {
                return list[0];
            }
            else
                return null;

        }

        /// <summary>
        /// Loads one CFG_Festius row by Id as a DiaVacances, or returns null when it does not
        /// exist.
        /// </summary>
        private DiaVacances  DiaFestiu(int id)
        {
            List<Models.DiaVacances> list = new List<DiaVacances>();
            
            string connectionString = Sessio.GetConnexio();
            // Create & Open our Connection
            using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
            {
                string cmdText = "SELECT * from CFG_Festius WHERE Id=@id";
                using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                {
                    sqlConnection1.Open();

                    cmd.Parameters.AddWithValue("@id", id);

                    SqlDataReader reader = cmd.ExecuteReader();

                    if (reader.Read())
                    {
                        // Data is cast to DateTime without a DBNull check, so stored rows must
                        // have a date.
                        DiaVacances diaFestiu = new DiaVacances();
                        //Data
                        diaFestiu.diaVacances = (DateTime)reader["Data"];
                        // Id is copied so that ActualitzarDiesFestius can find the row again when
                        // the edit form posts back.
                        diaFestiu.Id = (int)reader["Id"];
                        list.Add(diaFestiu);
                    }
                }
            }

            // At most one element can be present. An empty list means the Id is unknown and null
            // is returned.
            if (list.Count() > 0)
            {
                return list[0];
            }
            else
                return null;
        }


        /// <summary>
        /// Returns all CFG_Festius rows as DiaVacances, ordered by Data so Index lists them
        /// chronologically.
        /// </summary>
        private List<DiaVacances> LlistaDiesFestius()
        {
            List<Models.DiaVacances> list = new List<DiaVacances>();
            string connectionString = Sessio.GetConnexio();
            // Create & Open our Connection
            using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
            {
                // ORDER BY Data is the only sorting applied. Rows with equal dates come back in an
                // unspecified order.
                string cmdText = "SELECT * from CFG_Festius ORDER BY Data";
                using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                {
                    sqlConnection1.Open();

                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        DiaVacances diaFestiu = new DiaVacances();
                        //Data
                        diaFestiu.diaVacances = (DateTime)reader["Data"];
                        diaFestiu.Id = (int)reader["Id"];
                        list.Add(diaFestiu);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Loads one CFG_HorariProduccio row by Id. The method has the same name as its return
        /// type, so inside this class HorariLaboral(id) calls this method, while new
        /// HorariLaboral() still builds the model.
        /// </summary>
        private HorariLaboral HorariLaboral(int id)
        {
            List<Models.HorariLaboral> list = new List<HorariLaboral>();

            string connectionString = Sessio.GetConnexio();
            // Create & Open our Connection
            using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
            {
                string cmdText = "SELECT * from CFG_HorariProduccio WHERE Id=@id";
                using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                {
                    sqlConnection1.Open();

                    cmd.Parameters.AddWithValue("@id", id);

                    SqlDataReader reader = cmd.ExecuteReader();

                    if (reader.Read())
                    {
                        HorariLaboral horariLaboral = new HorariLaboral();
                        horariLaboral.Id = (int)reader["Id"];
                        horariLaboral.Nom = (string)reader["Nom"];
                        horariLaboral.Inici = (TimeSpan)reader["Inici"];
                        horariLaboral.Final = (TimeSpan)reader["Final"];
                        // The interval columns may be NULL. In that case the model's interval
                        // properties keep whatever default the model type gives them.
                        if (reader["IntervalInici"] != DBNull.Value)
                        {
                            horariLaboral.IntervalInici = (DateTime)reader["IntervalInici"];
                        }
                        if (reader["IntervalFinal"] != DBNull.Value)
                        {
                            horariLaboral.IntervalFinal = (DateTime)reader["IntervalFinal"];
                        }
                        horariLaboral.Dilluns = (bool)reader["Dilluns"];
                        horariLaboral.Dimarts = (bool)reader["Dimarts"];
                        horariLaboral.Dimecres = (bool)reader["Dimecres"];
                        horariLaboral.Dijous = (bool)reader["Dijous"];
                        horariLaboral.Divendres = (bool)reader["Divendres"];
                        horariLaboral.Dissabte = (bool)reader["Dissabte"];
                        horariLaboral.Diumenge = (bool)reader["Diumenge"];
                        list.Add(horariLaboral);
                    }
                }
            }

            // Zero or one results: null tells EditHorariLaboral to redirect to Index.
            if (list.Count() > 0)
            {
                return list[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Returns every CFG_HorariProduccio row with no filter or ordering. Index shows them, and
        /// the parameterless ObtenirHorariLaboral takes the first.
        /// </summary>
        private static List<HorariLaboral> LlistaHorariLaboral()
        {
            List<Models.HorariLaboral> list = new List<HorariLaboral>();
            string connectionString = Sessio.GetConnexio();
            // Create & Open our Connection
            using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
            {
                // No ORDER BY, so which row comes first, and is used by ObtenirHorariLaboral(),
                // depends on the database.
                string cmdText = "SELECT * from CFG_HorariProduccio";
                using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                {
                    sqlConnection1.Open();

                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        HorariLaboral horariLaboral = new HorariLaboral();
                        horariLaboral.Id = (int)reader["Id"];
                        horariLaboral.Nom = (string)reader["Nom"];
                        horariLaboral.Inici = (TimeSpan)reader["Inici"];
                        horariLaboral.Final = (TimeSpan)reader["Final"];
                        // Same NULL handling for the interval columns as in the single-row reader
                        // above.
                        if (reader["IntervalInici"] != DBNull.Value)
                        {
                            horariLaboral.IntervalInici = (DateTime)reader["IntervalInici"];
                        }
                        if (reader["IntervalFinal"] != DBNull.Value)
                        {
                            horariLaboral.IntervalFinal = (DateTime)reader["IntervalFinal"];
                        }
                        horariLaboral.Dilluns = (bool)reader["Dilluns"];
                        horariLaboral.Dimarts = (bool)reader["Dimarts"];
                        horariLaboral.Dimecres = (bool)reader["Dimecres"];
                        horariLaboral.Dijous = (bool)reader["Dijous"];
                        horariLaboral.Divendres = (bool)reader["Divendres"];
                        horariLaboral.Dissabte = (bool)reader["Dissabte"];
                        horariLaboral.Diumenge = (bool)reader["Diumenge"];
                        list.Add(horariLaboral);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Lists every CFG_Maquines row with its camera string and a display name chosen by the
        /// user's language, then "en", then Nom.
        /// </summary>
        private static List<ConfiguracioCameresMaquines> LlistaCameres()
        {
            List<Models.ConfiguracioCameresMaquines> list = new List<ConfiguracioCameresMaquines>();
            string connectionString = Sessio.GetConnexio();
            // Read once before the loop. The value is used as a column name for every row.
            string idioma = Sessio.getLanguageCurrentUser();

            // Create & Open our Connection
            using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
            {
                string cmdText = "SELECT * from CFG_Maquines";
                using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                {
                    sqlConnection1.Open();

                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        ConfiguracioCameresMaquines configuracioCameres = new ConfiguracioCameresMaquines();
                        configuracioCameres.Id = (int)reader["Id"];
                        // Example: idioma "es" with a non-NULL es value uses it. If es is NULL and
                        // en is NULL too, the name falls back to the Nom column.
                        if (reader[idioma] != DBNull.Value)
                        {
                            configuracioCameres.Nom = (string)reader[idioma];
                        }
                        else if (reader["en"] != DBNull.Value)
                        {
                            configuracioCameres.Nom = (string)reader["en"];
                        }
                        else
                        {
                            configuracioCameres.Nom = (string)reader["Nom"];
                        }

                        // Machines without a Cameres value are still listed, with Cameres left
                        // unset.
                        if(reader["Cameres"] != DBNull.Value)
                        {
                            configuracioCameres.Cameres = (string)reader["Cameres"];
                        }
                        list.Add(configuracioCameres);
                    }
                }
            }
            return list;
        }



        // Comprovar si el dia està entre els horaris laborals
        private static List<HorariLaboral> LlistaHorariLaboral(DateTime DataInici, DateTime DataFinal)
        {
            // Returns schedules whose validity interval covers the whole given range. The caller
            // ObtenirHorariLaboral uses the first one.
            List<Models.HorariLaboral> list = new List<HorariLaboral>();
            string connectionString = Sessio.GetConnexio();
            // Create & Open our Connection
            using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
            {
                // Containment test: a row with interval 1 Jan–31 Dec matches a range of 3 Mar–4
                // Mar, but not a range of 30 Dec–2 Jan, because its end falls short. Rows with a
                // NULL interval never match, since SQL comparisons with NULL are not true.
                string cmdText = "SELECT * from CFG_HorariProduccio WHERE (IntervalInici <= @DataInici and IntervalFinal >= @DataFinal)";
                using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                {
                    sqlConnection1.Open();

                    cmd.Parameters.AddWithValue("@DataInici", DataInici);
                    cmd.Parameters.AddWithValue("@DataFinal", DataFinal);

                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        HorariLaboral horariLaboral = new HorariLaboral();
                        horariLaboral.Id = (int)reader["Id"];
                        horariLaboral.Nom = (string)reader["Nom"];
                        horariLaboral.Inici = (TimeSpan)reader["Inici"];
                        horariLaboral.Final = (TimeSpan)reader["Final"];
                        // No DBNull check is needed here because the WHERE clause has already
                        // excluded rows with NULL interval columns.
                        horariLaboral.IntervalInici = (DateTime)reader["IntervalInici"];
                        horariLaboral.IntervalFinal = (DateTime)reader["IntervalFinal"];
                        horariLaboral.Dilluns = (bool)reader["Dilluns"];
                        horariLaboral.Dimarts = (bool)reader["Dimarts"];
                        horariLaboral.Dimecres = (bool)reader["Dimecres"];
                        horariLaboral.Dijous = (bool)reader["Dijous"];
                        horariLaboral.Divendres = (bool)reader["Divendres"];
                        horariLaboral.Dissabte = (bool)reader["Dissabte"];
                        horariLaboral.Diumenge = (bool)reader["Diumenge"];
                        list.Add(horariLaboral);
                    }
                }
            }

            return list;
        }

        //Obtenim el llistat de festius en un interval de temps
        public static List<DateTime> ObtenirDiesFesta(string dataInici, string dataFinal)
        {

            // Returns the Data values of CFG_Festius that fall between two dates given as strings,
            // inclusive at both ends.
            List<DateTime> llistaFestiu = new List<DateTime>();

            // Both bounds default to now, and they are replaced only when both strings are
            // non-empty. If only one is supplied, both are ignored.
            DateTime inici_data_inici = DateTime.Now;
            DateTime inici_data_fi = DateTime.Now;
            if (!string.IsNullOrEmpty(dataInici) && !string.IsNullOrEmpty(dataFinal))
            {
                 // DateTime.Parse uses the current culture and throws FormatException on text it
                 // cannot read. Nothing in this method catches it.
                 inici_data_inici = DateTime.Parse(dataInici);
                 inici_data_fi = DateTime.Parse(dataFinal);

            }
            string connectionString = Sessio.GetConnexio();
            // Create & Open our Connection
            using (SqlConnection sqlConnection1 = new SqlConnection(connectionString))
            {
                // Inclusive range on both ends, with the bounds reduced to midnight below.
                string cmdText = "SELECT * from CFG_Festius WHERE (Data >= @DataInici and Data <= @DataFinal)";
                using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection1))
                {
                    sqlConnection1.Open();

                    // Only the date part is sent. For inputs "2024-03-01 14:00" and "2024-03-05
                    // 09:30" the bounds become 03-01 00:00 and 03-05 00:00, so a Data stored as
                    // 03-05 00:00 is included. With both strings empty, both bounds are today at
                    // midnight.
                    cmd.Parameters.AddWithValue("@DataInici", inici_data_inici.Date);
                    cmd.Parameters.AddWithValue("@DataFinal", inici_data_fi.Date);

                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        DateTime diaFesta = new DateTime();
                        // Data is cast without a DBNull check, so each stored row must carry a
                        // date.
                        diaFesta = (DateTime)reader["Data"];
                        llistaFestiu.Add(diaFesta);
                    }
                }
            }

            // Returns the raw dates in the database's order, because the query has no ORDER BY.
            // The list is empty when nothing matches.
            return llistaFestiu;
        }

        
        // Retornem l'horari laboral que toca
        public static HorariLaboral ObtenirHorariLaboral(string dataInici, string dataFinal)
        {
            // Here the defaults are DateTime.Now including the time of day, not truncated as in
            // ObtenirDiesFesta. With empty input the search therefore asks for a schedule whose
            // interval covers this exact moment.
            DateTime inici_data_inici = DateTime.Now;
            DateTime inici_data_fi = DateTime.Now;

            if (!string.IsNullOrEmpty(dataInici) && !string.IsNullOrEmpty(dataFinal))
            {
                inici_data_inici = DateTime.Parse(dataInici);
                inici_data_fi = DateTime.Parse(dataFinal);

            }

            // Passes the full timestamps. Containment is checked by the query in
            // LlistaHorariLaboral(DateTime, DateTime), not in this method.
            List<HorariLaboral> horarisLaboralsTornTreball = LlistaHorariLaboral(inici_data_inici, inici_data_fi);

            // Si no hi ha horari laboral (Null) retornem horari laboral de defecte
            if (horarisLaboralsTornTreball.Count() == 0)
            {
                // No stored schedule covers the range, so the caller always gets a non-null
                // schedule, the built-in default.
                return RetornHorariLaboralDefecte();
            }
            else
                return horarisLaboralsTornTreball[0];


        }


        /// <summary>
        /// Ignores validity intervals entirely: returns the first CFG_HorariProduccio row, or the
        /// default schedule when the table is empty.
        /// </summary>
        public static HorariLaboral ObtenirHorariLaboral()
        {
            // Uses the unfiltered overload, so rows with NULL intervals can be chosen here.
            List<HorariLaboral> horarisLaboralsTornTreball = LlistaHorariLaboral();

            // Si no hi ha horari laboral (Null) retornem horari laboral de defecte
            if (horarisLaboralsTornTreball.Count() == 0)
            {
                return RetornHorariLaboralDefecte();
            }
            else
                return horarisLaboralsTornTreball[0];


        }

        /// <summary>
        /// Builds the fallback schedule in memory. It is never stored, so its Id, Nom and interval
        /// keep their defaults.
        /// </summary>
        public static HorariLaboral RetornHorariLaboralDefecte()
        {
            HorariLaboral laboralDefecte = new HorariLaboral();
            // Daily window 06:00 to 18:00, built as TimeSpan(hours, minutes, seconds).
            laboralDefecte.Inici = new TimeSpan(6, 0, 0);
            laboralDefecte.Final = new TimeSpan(18, 0, 0);
            // Monday through Friday are enabled. Dissabte and Diumenge are not assigned and stay
            // at the property's default value.
            laboralDefecte.Dilluns = true;
            laboralDefecte.Dimarts = true;
            laboralDefecte.Dimecres = true;
            laboralDefecte.Dijous = true;
            laboralDefecte.Divendres = true;
            return laboralDefecte;
        }

        private static Sessio sessio = new Sessio();

    }
}
