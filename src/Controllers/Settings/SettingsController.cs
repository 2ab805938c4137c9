/*
 * Works out which factory and production line a signed-in user works with and records the choice
 * through Sessio. User, factory and membership rows come from the CONNECTION_USUARIS database.
 * Each factory row holds its own connection string, which is then used to load lines (CFG_Linies),
 * their machines (CFG_Maquines) and sub-machines (CFG_SubMaquines) into one list. The three
 * loaders must run in that order on the same list: machines attach only to lines already present,
 * and sub-machines only to machines already attached. The resulting tree is serialized to JSON and
 * stored with the chosen line before the redirect to Home/Index.
 */
using IoT_Web.InfoSessio;
using IoT_Web.Models;
using IoT_Web.Models.LiniaModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using System.Web.Mvc;

namespace IoT_Web.Controllers.Settings
{
    [Authorize]
    public class SettingsController : Controller
    {
        Sessio s = new Sessio();
        /// <summary>
        /// The line tree built by GoToMenu, ObtenirNumeroLinies and ChooseLinia. As an instance
        /// field of a controller, it lasts only for the request that builds it.
        /// </summary>
        private List<LiniaProduccio> listLiniaModel;

        /// <summary>
        /// Wraps a value as a named SQL parameter. A null value is sent as DBNull.Value, so the
        /// query receives SQL NULL.
        /// </summary>
        private static SqlParameter CrearParametre(string nom, object valor)
        {
            return new SqlParameter(nom, valor ?? DBNull.Value);
        }

        /// <summary>
        /// Looks up the user's Id by email, then lists every factory linked to that Id through
        /// UsuarisFabriques.
        /// </summary>
        public ActionResult ChooseCompany()
        {
            string emailUser = s.GetEmail();
            List<CompanyModel.Companies> llistaFabriquesUsuari = new List<CompanyModel.Companies>();
            string query;
            using (SqlConnection connection = new SqlConnection(Constants.CONNECTION_USUARIS))
            {
                connection.Open();
                query = "SELECT * FROM AspNetUsers WHERE Email = @email";
                // When no AspNetUsers row matches, the Id passed on is an empty string.
                string idUsuari = ObtenirIdUsuari(connection, query, CrearParametre("@email", emailUser));
                query = "SELECT * FROM Fabriques f where f.Id IN(SELECT FabricaId FROM UsuarisFabriques WHERE UserId LIKE @idUsuari)";
                llistaFabriquesUsuari = ObtenirLlistaFabriques(connection, query, CrearParametre("@idUsuari", idUsuari));
            }
            return View("ChooseCompany", new CompanyModel(llistaFabriquesUsuari));
        }
        /// <summary>
        /// Reads every returned row into a Companies entry and returns the list. The X and Y
        /// columns are copied only when they are not NULL, so those members keep their defaults
        /// otherwise. Continent and Nom are cast directly, so they are expected to be non-NULL.
        /// </summary>
        private List<CompanyModel.Companies> ObtenirLlistaFabriques(SqlConnection connection, string query, params SqlParameter[] parameters)
        {
            List<CompanyModel.Companies> llistaFabriquesUsuari = new List<CompanyModel.Companies>();
            CompanyModel.Companies fabriqueAct;
            using (SqlCommand command = new SqlCommand(query, connection))
            {
                command.Parameters.AddRange(parameters);
                SqlDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    fabriqueAct = new CompanyModel.Companies();
                    if (reader["X"] != DBNull.Value)
                    {
                        fabriqueAct.X = (int)reader["X"];
                    }
                    if (reader["Y"] != DBNull.Value)
                    {
                        fabriqueAct.Y = (int)reader["Y"];
                    }
                    fabriqueAct.Continent = (string)reader["Continent"];
                    fabriqueAct.Name = (string)reader["Nom"];
                    llistaFabriquesUsuari.Add(fabriqueAct);
                }
                reader.Close();
            }
            return llistaFabriquesUsuari;
        }

        /// <summary>
        /// Records the chosen factory name and resolves that factory's connection string for the
        /// current user. It then returns the number of lines in that factory's database. When the
        /// count is 1, ObtenirNumeroLinies has already stored that line and the serialized tree.
        /// </summary>
        public int GoToMachine(string company)
        {
            s.SetFabrica(company);
            EstablirConnexioBD(s.GetEmail(), company);
            return ObtenirNumeroLinies();
        }
        /// <summary>
        /// Loads only the requested line and its machines. Sub-machines are read for all rows but
        /// attached only where their parent machine belongs to this line.
        /// </summary>
        public ActionResult GoToMenu(int linia)
        {
            listLiniaModel = new List<LiniaProduccio>();
            string connexio = Sessio.GetConnexio();
            string query;
            using (SqlConnection connection = new SqlConnection(connexio))
            {
                connection.Open();
                query = string.Format("SELECT * FROM CFG_Linies WHERE Id={0}", linia);
                listLiniaModel = ObtenirLinies(listLiniaModel, connection, query);

                query = string.Format("SELECT * FROM CFG_Maquines WHERE Linia={0}", linia);
                listLiniaModel = ObtenirMaquines(listLiniaModel, connection, query);

                query = "SELECT * FROM CFG_SubMaquines";
                // ObtenirSubMaquines runs after ObtenirMaquines because it looks up parents in
                // each line's machine list.
                listLiniaModel = ObtenirSubMaquines(listLiniaModel, connection, query);
            }
            // Element 0 is the line whose Id equals linia, because CFG_Linies was filtered on that
            // Id.
            s.SetLinia(linia, listLiniaModel[0].IpAxxon, listLiniaModel[0].NomServidorAxxon);
            s.SetJsonLinia(JsonConvert.SerializeObject(listLiniaModel));
            return RedirectToAction("Index", "Home");
        }

        /// <summary>
        /// Counts the UsuarisFabriques rows for the user's Id. The aggregate returns a single row,
        /// so the loop reads the count once. 0 stays as the result if nothing is read.
        /// </summary>
        public int ObtenirNumeroFabriques(string emailUser)
        {
            string query = "";
            int numFabrica = 0;
            using (SqlConnection connection = new SqlConnection(Constants.CONNECTION_USUARIS))
            {
                connection.Open();
                query = "SELECT * FROM AspNetUsers WHERE Email = @email";
                string idUsuari = ObtenirIdUsuari(connection, query, CrearParametre("@email", emailUser));
                query = "SELECT Count(*) as numeroFabriques from UsuarisFabriques WHERE UserId LIKE @idUsuari";

                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.Add(CrearParametre("@idUsuari", idUsuari));
                    SqlDataReader readerfabrica = command.ExecuteReader();
                    while (readerfabrica.Read())
                    {
                        numFabrica = (int)readerfabrica["numeroFabriques"];
                    }
                    readerfabrica.Close();
                    return numFabrica;
                }
            }
        }

        /// <summary>
        /// Loads all lines, with their machines and sub-machines, using the connection string
        /// returned by Sessio.GetConnexio, and returns the line count. An empty connection string
        /// skips the database and returns 0.
        /// </summary>
        private int ObtenirNumeroLinies()
        {
            string connection = Sessio.GetConnexio();
            string query = "";
            List<LiniaProduccio> listLiniaModel = new List<LiniaProduccio>();
            if (!connection.Equals(""))
            {
                using (SqlConnection connectionDefinitiva = new SqlConnection(connection))
                {
                    connectionDefinitiva.Open();
                    query = "SELECT * FROM CFG_Linies";
                    listLiniaModel = ObtenirLinies(listLiniaModel, connectionDefinitiva, query);
                    query = "SELECT * FROM CFG_Maquines";
                    // The field and the local list end up as the same object, because each loader
                    // adds to and returns the list it was given. The field therefore holds the
                    // full tree.
                    this.listLiniaModel = ObtenirMaquines(listLiniaModel, connectionDefinitiva, query);
                    query = "SELECT * FROM CFG_SubMaquines";
                    this.listLiniaModel = ObtenirSubMaquines(listLiniaModel, connectionDefinitiva, query);
                }
            }
            // With exactly one line, that line is stored as the current one together with the
            // serialized tree.
            if (listLiniaModel.Count() == 1)
            {
                // Tipus holds the line's Id here, because ObtenirLinies copies the Id column into
                // it. This is the same number that GoToMenu receives as linia.
                s.SetLinia(listLiniaModel[0].Tipus, listLiniaModel[0].IpAxxon, listLiniaModel[0].NomServidorAxxon);
                s.SetJsonLinia(JsonConvert.SerializeObject(this.listLiniaModel));
            }
            return listLiniaModel.Count();
        }

        /// <summary>
        /// Returns the Id column of the last row read, or an empty string when the query returns no
        /// rows.
        /// </summary>
        private string ObtenirIdUsuari(SqlConnection connection, string query, params SqlParameter[] parameters)
        {
            string id = "";
            using (SqlCommand command = new SqlCommand(query, connection))
            {
                command.Parameters.AddRange(parameters);
                SqlDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    id = (string)reader["Id"];
                }
                reader.Close();
            }
            return id;
        }
        /// <summary>
        /// Returns the FabricaId of the last row read, or 0 when there are no rows. A user linked
        /// to several factories gets whichever row the server returns last.
        /// </summary>
        private int ObtenirIdFabrica(SqlConnection connection, string query, params SqlParameter[] parameters)
        {
            int id = 0;

            using (SqlCommand command = new SqlCommand(query, connection))
            {
                command.Parameters.AddRange(parameters);
                SqlDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    id = (int)reader["FabricaId"];
                }
                reader.Close();
            }
            return id;
        }
        /// <summary>
        /// For each factory row read, copies ConnexioBd, Multilinia and Nom and passes the
        /// connection string and name to SetConnexio and SetFabrica on a new Sessio. The last row's
        /// connection string and Multilinia value are returned. With no match, the result is an
        /// empty string and false.
        /// </summary>
        private string ObtenirConnexioBD(out bool multilinia, SqlConnection connection, string query, params SqlParameter[] parameters)
        {
            string connexio = "";
            bool multilinies = false;
            string fabrica = "";

            using (SqlCommand command = new SqlCommand(query, connection))
            {
                command.Parameters.AddRange(parameters);
                SqlDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    // ConnexioBd, Multilinia and Nom are cast directly, so a NULL in any of them
                    // stops the read.
                    connexio = (string)reader["ConnexioBd"];
                    multilinies = (bool)reader["Multilinia"];
                    fabrica = (string)reader["Nom"];

                    Sessio s = new Sessio();
                    s.SetConnexio(connexio);
                    s.SetFabrica(fabrica);
                }
                reader.Close();
            }
            multilinia = multilinies;
            return connexio;
        }
        /// <summary>
        /// Finds the factory whose ConnexioBd equals the current connection string. Returns the Nom
        /// of the first match, or null when none matches.
        /// </summary>
        public string ObtenirFabrica()
        {
            using (SqlConnection connection = new SqlConnection(Constants.CONNECTION_USUARIS))
            {
                connection.Open();
                string Nom = "";
                string query = "SELECT * FROM Fabriques WHERE ConnexioBd = @connexio";

                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.Add(CrearParametre("@connexio", Sessio.GetConnexio()));
                    SqlDataReader reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        Nom = (string)reader["Nom"];
                        connection.Close();
                        return Nom;
                    }
                    reader.Close();
                }
                connection.Close();
                return null;
            }
        }
        /// <summary>
        /// Appends one LiniaProduccio per row to the given list and returns that same list. The
        /// row's Id goes into Tipus, which the machine loader later uses as the line key. IpAxxon
        /// and NomServidorAxxon stay unset when they are NULL.
        /// </summary>
        private List<LiniaProduccio> ObtenirLinies(List<LiniaProduccio> listLinia, SqlConnection connection, string query)
        {
            using (SqlCommand command = new SqlCommand(query, connection))
            {
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    LiniaProduccio linia = new LiniaProduccio();
                    linia.Nom_linia = (string)reader["Nom"];
                    linia.Tipus = (int)reader["Id"];
                    if (reader["IpAxxon"] != DBNull.Value)
                    {
                        linia.IpAxxon = (string)reader["IpAxxon"];
                    }
                    if (reader["NomServidorAxxon"] != DBNull.Value)
                    {
                        linia.NomServidorAxxon = (string)reader["NomServidorAxxon"];
                    }
                    listLinia.Add(linia);
                }
                reader.Close();
            }
            return listLinia;
        }

        /// <summary>
        /// Holds one Tipus_Maquines row: the type Id, its Nom, and the name translated into the
        /// user's language.
        /// </summary>
        class TipusMaquina
        {
            public int Id { get; set; }
            public string NomMaquina { get; set; }
            public string NomTraduit { get; set; }
        }

        /// <summary>
        /// Reads every machine type. The translated name comes from the column named after the
        /// current user's language code, falls back to the "en" column, and stays null when both
        /// are NULL. The language code is used directly as a column name, so each language in use
        /// needs a matching column.
        /// </summary>
        private List<TipusMaquina> ObtenirNomTipusMaquina()
        {
            List<TipusMaquina> llistatTipusMaquina = new List<TipusMaquina>();
            TipusMaquina tipusMaquinaAct;
            string queryTipusMaquina = "SELECT * FROM Tipus_Maquines";
            string languageCurrentUser = Sessio.getLanguageCurrentUser();
            using (SqlConnection connectionTipusMaquina = new SqlConnection(Constants.CONNECTION_USUARIS))
            {
                connectionTipusMaquina.Open();
                using (SqlCommand commandTipusMaquina = new SqlCommand(queryTipusMaquina, connectionTipusMaquina))
                {
                    SqlDataReader readerTipusMaquina = commandTipusMaquina.ExecuteReader();
                    while (readerTipusMaquina.Read())
                    {
                        tipusMaquinaAct = new TipusMaquina();
                        tipusMaquinaAct.Id = (int)readerTipusMaquina["Id"];
                        tipusMaquinaAct.NomMaquina = (string)readerTipusMaquina["Nom"];
                        if (readerTipusMaquina[languageCurrentUser] != DBNull.Value)
                        {
                            tipusMaquinaAct.NomTraduit = (string)readerTipusMaquina[languageCurrentUser];
                        }
                        else if (readerTipusMaquina["en"] != DBNull.Value)
                        {
                            tipusMaquinaAct.NomTraduit = (string)readerTipusMaquina["en"];
                        }

                        llistatTipusMaquina.Add(tipusMaquinaAct);
                    }

                    readerTipusMaquina.Close();
                }
            }
            return llistatTipusMaquina;
        }

        /// <summary>
        /// Attaches each machine row to the line whose Tipus equals the row's Linia column. Rows
        /// whose line is not in the list are skipped, which is how GoToMenu's one-line list ends up
        /// with only that line's machines.
        /// </summary>
        private List<LiniaProduccio> ObtenirMaquines(List<LiniaProduccio> listLinia, SqlConnection connection, string query)
        {
            string nomMaquinaAct = "";
            string camereMaquinaAct = "";
            string nomTraduitMaquinaAct = "";
            int numLiniaAct = 0;
            int tipusMaquinaAct;
            int numMagatzems = 0;
            bool conjuntMaquinaAct;
            int idMaquinaAct;
            string languageCurrentUser = Sessio.getLanguageCurrentUser();
            List<TipusMaquina> llistatTipusMaquina = ObtenirNomTipusMaquina();
            using (SqlCommand command = new SqlCommand(query, connection))
            {
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // These values are reset for each row, so a NULL Cameres, Magatzems or
                    // translation does not carry over the previous row's value.
                    camereMaquinaAct = "";
                    numMagatzems = 0;
                    nomTraduitMaquinaAct = "";
                    nomMaquinaAct = (string)reader["Nom"];
                    if (reader["Cameres"] != DBNull.Value)
                    {
                        camereMaquinaAct = (string)reader["Cameres"];
                    }
                    numLiniaAct = (int)reader["Linia"];
                    tipusMaquinaAct = (int)reader["Tipus"];
                    conjuntMaquinaAct = (bool)reader["Conjunt"];
                    idMaquinaAct = (int)reader["Id"];

                    if (reader["Magatzems"] != DBNull.Value)
                    {
                        numMagatzems = (int)reader["Magatzems"];
                    }
                    // Translation lookup: the user's language column first, then "en", otherwise
                    // an empty string.
                    if (reader[languageCurrentUser] != DBNull.Value)
                    {
                        nomTraduitMaquinaAct = (string)reader[languageCurrentUser];
                    }
                    else if (reader["en"] != DBNull.Value)
                    {
                        nomTraduitMaquinaAct = (string)reader["en"];
                    }

                    if (listLinia.Find(e => e.Tipus == numLiniaAct) != null)
                    {
                        Maquina maquinaActal = new Maquina
                        {
                            Tipus = tipusMaquinaAct,
                            Nom = nomMaquinaAct,
                            NomTraduit = nomTraduitMaquinaAct,
                            Linia = numLiniaAct,
                            Conjunt = conjuntMaquinaAct,
                            IdMaquina = idMaquinaAct,
                            Cameres = camereMaquinaAct,
                            NumMagatzems = numMagatzems

                        };

                        // When the type Id is not in Tipus_Maquines, both the type name and the
                        // translated name are cleared. An unknown type therefore shows no
                        // translated name even if the row had one.
                        if (llistatTipusMaquina.Any(e => e.Id == maquinaActal.Tipus))
                        {
                            maquinaActal.NomTipusMaquina = (llistatTipusMaquina.Find(e => e.Id == maquinaActal.Tipus)).NomMaquina;
                        }
                        else
                        {
                            maquinaActal.NomTipusMaquina = "";
                            maquinaActal.NomTraduit = "";
                        }

                        // The line's machine list is created the first time a machine is added to
                        // it.
                        if (listLinia.Find(e => e.Tipus == numLiniaAct).listMaquines == null)
                        {
                            List<Maquina> newListMaquines = new List<Maquina> { };
                            listLinia.Find(e => e.Tipus == numLiniaAct).listMaquines = newListMaquines;
                        }
                        listLinia.Find(e => e.Tipus == numLiniaAct).listMaquines.Add(maquinaActal);
                    }
                }
                reader.Close();
            }
            return listLinia;
        }

        /// <summary>
        /// Attaches each sub-machine to the machine whose IdMaquina equals the row's MaquinaPare.
        /// Sub-machines whose parent has not been loaded are dropped. Unlike machines, the
        /// translated name falls back to Nom when both language columns are NULL, and an unknown
        /// type clears only the type name.
        /// </summary>
        private List<LiniaProduccio> ObtenirSubMaquines(List<LiniaProduccio> listLinia, SqlConnection connection, string query)
        {
            List<TipusMaquina> llistatTipusMaquina = ObtenirNomTipusMaquina();
            string languageCurrentUser = Sessio.getLanguageCurrentUser();

            using (SqlCommand command = new SqlCommand(query, connection))
            {
                SqlDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    SubMaquina temp = new SubMaquina();
                    temp.IdSubMaquina = (int)reader["Id"];
                    temp.Nom = (string)reader["Nom"];
                    temp.Tipus = (int)reader["Tipus"];
                    temp.MaquinaPare = (int)reader["MaquinaPare"];
                    if (reader[languageCurrentUser] != DBNull.Value)
                    {
                        temp.NomTraduit = (string)reader[languageCurrentUser];
                    }
                    else if (reader["en"] != DBNull.Value)
                    {
                        temp.NomTraduit = (string)reader["en"];
                    }
                    else
                    {
                        temp.NomTraduit = temp.Nom;
                    }
                    if (reader["Cameres"] != DBNull.Value)
                    {
                        temp.Cameres = (string)reader["Cameres"];
                    }
                    else
                    {
                        temp.Cameres = "";
                    }
                    if (llistatTipusMaquina.Any(e => e.Id == temp.Tipus))
                    {
                        temp.NomTipusMaquina = (llistatTipusMaquina.Find(e => e.Id == temp.Tipus)).NomMaquina;
                    }
                    else
                    {
                        //Tipus desconegut
                        temp.NomTipusMaquina = "";
                    }

                    // Every line is checked. If the parent Id appears in more than one line, the
                    // same SubMaquina object is added to each of them.
                    foreach (LiniaProduccio linia in listLinia)
                    {
                        if (linia.listMaquines != null && linia.listMaquines.Find(m => m.IdMaquina == temp.MaquinaPare) != null)
                        {
                            if (linia.listMaquines.Find(m => m.IdMaquina == temp.MaquinaPare).listSubMaquines == null)
                            {
                                linia.listMaquines.Find(m => m.IdMaquina == temp.MaquinaPare).listSubMaquines = new List<SubMaquina>();
                            }
                            linia.listMaquines.Find(m => m.IdMaquina == temp.MaquinaPare).listSubMaquines.Add(temp);
                        }
                    }
                }
            }
            return listLinia;

        }
        /// <summary>
        /// Returns the ConnexioBd of the factory with the given Id, taking the last row if there
        /// are several. Returns an empty string when none matches.
        /// </summary>
        public string ObtenirConnexioBD(int id)
        {
            string connexio = "";
            string query = string.Format("SELECT ConnexioBd FROM Fabriques WHERE Id={0}",id);

            using (SqlConnection connection = new SqlConnection(Constants.CONNECTION_USUARIS)){
                connection.Open();
                using (SqlCommand command = new SqlCommand(query, connection)){
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        connexio = (string)reader["ConnexioBd"];
                    }
                    return connexio;
                }
            }
        }
        /// <summary>
        /// Resolves the user's Id, then finds the factory with the given name among those the user
        /// is linked to, and stores its connection string. Because the name is matched with LIKE,
        /// any % or _ in it acts as a wildcard.
        /// </summary>
        private void EstablirConnexioBD(string emailUser, string fabrica)
        {
            string query;
            using (SqlConnection connection = new SqlConnection(Constants.CONNECTION_USUARIS))
            {
                connection.Open();
                query = "SELECT * FROM AspNetUsers WHERE Email = @email";
                string idUsuari = ObtenirIdUsuari(connection, query, CrearParametre("@email", emailUser));
                query = "SELECT * FROM Fabriques f where f.Nom LIKE @fabrica AND f.Id IN(SELECT FabricaId FROM UsuarisFabriques WHERE UserId LIKE @idUsuari)";
                string connexio = ObtenirConnexioBD(out bool multilinia, connection, query, CrearParametre("@fabrica", fabrica), CrearParametre("@idUsuari", idUsuari));
                s.SetConnexio(connexio);
            }

        }

        /// <summary>
        /// Reads every CFG_Botons row from the current factory database into PosicioBotons entries
        /// and stores the list as JSON through SetPosicioBotons. X and Y are copied only when not
        /// NULL, and Maquina is cast directly. The connection string comes from Sessio.GetConnexio,
        /// so it must already have been set.
        /// </summary>
        private void EstablirBotonsMaquina()
        {
            string query = "SELECT * FROM CFG_Botons";
            List<HomeModel.PosicioBotons> bots = new List<HomeModel.PosicioBotons>();
            using (SqlConnection connectionDefinitiva = new SqlConnection(Sessio.GetConnexio()))
            {
                connectionDefinitiva.Open();

                using (SqlCommand command = new SqlCommand(query, connectionDefinitiva))
                {
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        HomeModel.PosicioBotons pos = new HomeModel.PosicioBotons();
                        if (reader["X"] != DBNull.Value)
                        {
                            pos.X = (int)reader["X"];
                        }
                        if (reader["Y"] != DBNull.Value)
                        {
                            pos.Y = (int)reader["Y"];
                        }
                        pos.NomMaquina = (string)reader["Maquina"];
                        bots.Add(pos);
                    }
                    reader.Close();
                }
                s.SetPosicioBotons(JsonConvert.SerializeObject(bots));
            }
        }

        /// <summary>
        /// Chooses the factory in one of two ways. If a name is already stored through
        /// Sessio.GetFabrica, it looks up that name among the factories the user is linked to.
        /// Otherwise it uses the FabricaId from the user's link rows. The matching factory row
        /// supplies the connection string and the Multilinia flag, and the line tree is then loaded
        /// from that database.
        /// </summary>
        public ActionResult ChooseLinia()
        {
            string idUsuari = "";
            int idFabrica = 0;
            string connexio = "";
            string query = "";
            bool multiple = false;
            string emailUser = s.GetEmail();
            using (SqlConnection connection = new SqlConnection(Constants.CONNECTION_USUARIS))
            {
                connection.Open();
                query = "SELECT * FROM AspNetUsers WHERE Email = @email";
                idUsuari = ObtenirIdUsuari(connection, query, CrearParametre("@email", emailUser));
                SqlParameter[] parametres;
                if (Sessio.GetFabrica() != null)
                {
                    string Nomfabrica = Sessio.GetFabrica();
                    query = "SELECT * FROM Fabriques f where f.Nom LIKE @fabrica AND f.Id IN(SELECT FabricaId FROM UsuarisFabriques WHERE UserId LIKE @idUsuari)";
                    parametres = new SqlParameter[] { CrearParametre("@fabrica", Nomfabrica), CrearParametre("@idUsuari", idUsuari) };
                }
                else
                {
                    query = "SELECT FabricaId from UsuarisFabriques WHERE UserId LIKE @idUsuari";
                    idFabrica = ObtenirIdFabrica(connection, query, CrearParametre("@idUsuari", idUsuari));
                    // idFabrica is 0 when the user has no link row. That query then finds a
                    // factory only if one has Id 0.
                    query = string.Format("SELECT * from Fabriques WHERE Id={0}",idFabrica);
                    parametres = new SqlParameter[0];
                }
                connexio = ObtenirConnexioBD(out multiple, connection, query, parametres);
            }
            listLiniaModel = new List<LiniaProduccio> { };
            // An empty connection string skips loading and leaves the tree empty.
            if (!connexio.Equals(""))
            {
                using (SqlConnection connectionDefinitiva = new SqlConnection(connexio))
                {
                    connectionDefinitiva.Open();
                    query = "SELECT * FROM CFG_Linies";
                    listLiniaModel = ObtenirLinies(listLiniaModel, connectionDefinitiva, query);

                    query = "SELECT * FROM CFG_Maquines";
                    listLiniaModel = ObtenirMaquines(listLiniaModel, connectionDefinitiva, query);

                    query = "SELECT * FROM CFG_SubMaquines";
                    listLiniaModel = ObtenirSubMaquines(listLiniaModel, connectionDefinitiva, query);
                }
            }

            // This runs after ObtenirConnexioBD has passed the connection string to SetConnexio,
            // which EstablirBotonsMaquina then reads back.
            EstablirBotonsMaquina();
            // A multi-line factory gets the line picker view. Otherwise the first line is stored
            // as current. With no lines, nothing is stored before the redirect to Home/Index.
            if (multiple)
            {
                return View("EscollirLinia", new LiniaModel(listLiniaModel));
            }
            else if (listLiniaModel.Count() > 0)
            {
                s.SetLinia(listLiniaModel[0].Tipus, listLiniaModel[0].IpAxxon, listLiniaModel[0].NomServidorAxxon);
                s.SetJsonLinia(JsonConvert.SerializeObject(listLiniaModel));
            }
            return RedirectToAction("Index", "Home");
        }
    }
}
