/*
 * Answers a GET request with a JSON object that describes the plant configuration: machine and
 * sub-machine names with their Tipus values, each sub-machine's MaquinaPare value, a catalog name,
 * a connection string and a language. The nested InfoBD class does all the database work.
 * ObtenirInfoBD calls InfoBD's query methods, stores their results in that same instance's
 * properties, and then serialises it. Before running its own SELECT, each list query calls
 * ObtenirConnexioBD to fetch the connection string from the users database. The catalog name,
 * connection string and language come from the users database only, through helpers that need a
 * connection that is already open.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace IoT_Web.Controllers.Api
{
    public class MaquinesApiController : ApiController
    {
        /// <summary>
        /// The eight lookups run one after another, and each of the five list lookups opens two
        /// connections (one to fetch the connection string, one for its own query), so a single
        /// request opens thirteen connections in total.
        /// </summary>
        [HttpGet]
        public JObject ObtenirInfoBD()
        {
            InfoBD Projecte = new InfoBD();

            List<string> llistatMaquines = Projecte.ObtenirLlistatMaquinesBD();
            List<int> llistatIdMaquines = Projecte.ObtenirLlistatIdMaquinesBD();
            List<string> llistatSubMaquines = Projecte.ObtenirLlistatSubMaquinesBD();
            List<int> llistatIdSubMaquines = Projecte.ObtenirLlistatIdSubMaquinesBD();
            List<int> llistatIdMaquinesPare = Projecte.ObtenirLlistatIdMaquinesPareBD();
            string nomBDD = Projecte.ObtenirNomBDDConnexioBD();
            string connexio = Projecte.ObtenirConnexioBD();
            string idioma = Projecte.ObtenirIdiomaConnexioBD();

            // The results go into the instance that produced them, so the JSON keys are the
            // property names exactly as declared (maquines, idMaquines and so on); no renaming
            // attributes are present.
            Projecte.maquines = llistatMaquines;
            Projecte.idMaquines = llistatIdMaquines;
            Projecte.submaquines = llistatSubMaquines;
            Projecte.idSubMaquines = llistatIdSubMaquines;
            Projecte.idMaquinaPare = llistatIdMaquinesPare;
            Projecte.nomBDD = nomBDD;
            Projecte.connexio = connexio;
            Projecte.idioma = idioma;

            // Serialising to a string and parsing it back produces a JObject whose keys are
            // InfoBD's public properties; the query methods themselves are not serialised.
            string jsonProjecte = JsonConvert.SerializeObject(Projecte).ToString();

            JObject jsonProjectToObject = JObject.Parse(jsonProjecte);

            return jsonProjectToObject;
        }

        /// <summary>
        /// Serves both as the JSON shape and as the data-access helper: its eight public properties
        /// are what gets serialised, and its methods return values without setting those properties
        /// themselves.
        /// </summary>
        public class InfoBD
        {
            /// <summary>
            /// maquines and idMaquines come from two separate SELECTs on CFG_Maquines, each without
            /// ORDER BY; the same holds for the three sub-machine lists on CFG_SubMaquines. Index i
            /// refers to the same row in each list only if every query returns the rows in the same
            /// order.
            /// </summary>
            public List<string> maquines { get; set; }
            public List<int> idMaquines { get; set; }
            public List<string> submaquines { get; set; }
            public List<int> idSubMaquines { get; set; }
            public List<int> idMaquinaPare { get; set; }
            public string nomBDD { get; set; }
            public string connexio { get; set; }
            public string idioma { get; set; }

            /// <summary>
            /// Returns each Nom in CFG_Maquines in the order the reader yields them. An empty table
            /// gives an empty list, and a NULL Nom makes the (string) cast throw
            /// InvalidCastException.
            /// </summary>
            public List<string> ObtenirLlistatMaquinesBD()
            {
                string maquina = "";

                List<string> llistatMaquines = new List<string>();

                string query = "SELECT Nom from dbo.CFG_Maquines";

                // The connection string is fetched from the users database again on every call. If
                // ObtenirConnexioBD returns an empty string, connection.Open fails.
                string connectionString = ObtenirConnexioBD();

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            maquina = (string)reader["Nom"];
                            llistatMaquines.Add(maquina);
                        }
                        reader.Close();
                    }
                }

                return llistatMaquines;
            }


            /// <summary>
            /// Follows the same pattern as the name query but reads Tipus and casts it to int, so a
            /// NULL value or a non-int column throws at the cast.
            /// </summary>
            public List<int> ObtenirLlistatIdMaquinesBD()
            {
                int id;

                List<int> llistatIds = new List<int>();

                string query = "SELECT Tipus from dbo.CFG_Maquines";

                string connectionString = ObtenirConnexioBD();

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            id = (int)reader["Tipus"];
                            llistatIds.Add(id);
                        }
                        reader.Close();
                    }
                }
                return llistatIds;

            }

            /// <summary>
            /// Reads Nom from CFG_SubMaquines, with the same per-call connection-string lookup; a
            /// NULL name throws at the cast, as in the machine query.
            /// </summary>
            public List<string> ObtenirLlistatSubMaquinesBD()
            {
                string maquina = "";

                List<string> llistatMaquines = new List<string>();

                string query = "SELECT Nom from dbo.CFG_SubMaquines";

                string connectionString = ObtenirConnexioBD();

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            maquina = (string)reader["Nom"];
                            llistatMaquines.Add(maquina);
                        }
                        reader.Close();
                    }
                }

                return llistatMaquines;
            }

            /// <summary>
            /// Reads Tipus from CFG_SubMaquines as int; an empty table gives an empty list.
            /// </summary>
            public List<int> ObtenirLlistatIdSubMaquinesBD()
            {
                int id;

                List<int> llistatIds = new List<int>();

                string query = "SELECT Tipus from dbo.CFG_SubMaquines";

                string connectionString = ObtenirConnexioBD();

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            id = (int)reader["Tipus"];
                            llistatIds.Add(id);
                        }
                        reader.Close();
                    }
                }

                return llistatIds;
            }


            /// <summary>
            /// Reads MaquinaPare as int for each CFG_SubMaquines row; this list lines up with
            /// submaquines only under the row-order condition noted on the properties.
            /// </summary>
            public List<int> ObtenirLlistatIdMaquinesPareBD()
            {
                int id;

                List<int> llistatIds = new List<int>();

                string query = "SELECT MaquinaPare from dbo.CFG_SubMaquines";

                string connectionString = ObtenirConnexioBD();

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        connection.Open();
                        SqlDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            id = (int)reader["MaquinaPare"];
                            llistatIds.Add(id);
                        }
                        reader.Close();
                    }
                }

                return llistatIds;
            }

            /// <summary>
            /// Opens the users database with Constants.CONNECTION_USUARIS and passes the open
            /// connection to ObtenirNomBD, which runs ExecuteReader and so requires the connection
            /// to be open already.
            /// </summary>
            public string ObtenirNomBDDConnexioBD()
            {
                string nomBDD = "";

                string nomBD = "";

                using (SqlConnection connection = new SqlConnection(Constants.CONNECTION_USUARIS))
                {
                    connection.Open();

                    nomBDD = "SELECT ConnexioBd FROM Fabriques";

                    nomBD = ObtenirNomBD(connection, nomBDD);
                }

                return nomBD;

            }

            /// <summary>
            /// Reads ConnexioBd from every row of Fabriques and keeps only the last value read
            /// before parsing it.
            /// </summary>
            public string ObtenirNomBD(SqlConnection connection, string query)
            {
                string nomBD = "";

                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    SqlDataReader reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        nomBD = (string)reader["ConnexioBd"];
                    }

                    reader.Close();
                }

                // Example: "Data Source=srv;Initial Catalog=Prod;User ID=u" splits into three
                // parts; substrings[1] is "Initial Catalog=Prod", and splitting that on '=' gives
                // "Prod". The position decides the result, not the key name: whatever setting
                // comes second is returned.
                string[] substrings = nomBD.Split(';');

                string nomBaseDades = string.Empty;
                string catalog = string.Empty;

                if (substrings != null && substrings.Count() > 1)
                {

                    nomBaseDades = substrings[1].Trim();
                    string aux = nomBaseDades;
                    string[] substringsAux = aux.Split('=');
                    // No rows, no ';' in the string, or no '=' in the second segment all leave
                    // catalog empty. A value that itself contains '=' is cut at that sign.
                    if (substringsAux.Length > 1)
                        catalog = substringsAux[1].Trim();
                }

                return catalog;
            }


            /// <summary>
            /// Returns the raw ConnexioBd string from the same Fabriques query, without parsing it.
            /// Every list query uses this string, and it is also placed in the JSON as connexio.
            /// </summary>
            public string ObtenirConnexioBD()
            {
                string connexioBD = "";

                string nomBD = "";

                using (SqlConnection connection = new SqlConnection(Constants.CONNECTION_USUARIS))
                {
                    connection.Open();

                    connexioBD = "SELECT ConnexioBd FROM Fabriques";

                    nomBD = ObtenirNomConnexioBD(connection, connexioBD);
                }

                return nomBD;

            }

            /// <summary>
            /// If Fabriques has several rows, the last one read wins; if it has none, the result is
            /// the empty string. A NULL value throws at the cast.
            /// </summary>
            public string ObtenirNomConnexioBD(SqlConnection connection, string query)
            {
                string nomBD = "";

                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    SqlDataReader reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        nomBD = (string)reader["ConnexioBd"];
                    }

                    reader.Close();
                }
                return nomBD;
            }

            /// <summary>
            /// The query reads Language from every row of AspNetUsers; ObtenirIdiomaBD keeps the
            /// last value read.
            /// </summary>
            public string ObtenirIdiomaConnexioBD()
            {
                string idiomaBD = "";

                string idioma = "";

                using (SqlConnection connection = new SqlConnection(Constants.CONNECTION_USUARIS))
                {
                    connection.Open();

                    idiomaBD = "SELECT Language FROM AspNetUsers";

                    idioma = ObtenirIdiomaBD(connection, idiomaBD);
                }

                return idioma;
            }


            /// <summary>
            /// An empty table gives an empty string, and a NULL Language throws at the (string)
            /// cast.
            /// </summary>
            public string ObtenirIdiomaBD(SqlConnection connection, string query)
            {
                string idioma = "";

                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    SqlDataReader reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        idioma = (string)reader["Language"];
                    }

                    reader.Close();
                }

                return idioma;
            }
        }
    }
}
