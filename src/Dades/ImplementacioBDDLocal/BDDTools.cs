/*
 * Maps SQL Server rows onto objects by reflection. ObtenirTaula reads a whole dbo table, and
 * ObtenirObjPerId reads the rows whose given column equals an id. Both load the rows into a
 * DataTable and pass them to RowToObject. Table and column names are wrapped by DelimitarNom
 * before being joined into the query, while the id travels as a parameter. Each call opens and
 * disposes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web;

namespace WMS_UI.Dades.ImplementacioBDDLocal
{
    // Classe estatica per agrupar els principals tools que s'utilitzaran per facilitar l'obtencio d'objectes
    // Es crearan metodes generics per agilitzar la obtencio de dades.
    public static class BDDTools
    {
        /// <summary>
        /// Fills each public property of T from the column of the same name. A property whose
        /// column is missing or whose value fails to convert is skipped and keeps its default.
        /// </summary>
        public static T RowToObject<T>(DataRow row) where T : class, new()
        {
            try
            {
                var obj = new T();
                foreach (var prop in obj.GetType().GetProperties())
                {
                    try
                    {
                        // Unwraps Nullable types, so an int? property is converted to int, since
                        // Convert.ChangeType cannot target Nullable<T> directly.
                        Type t = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;                     
                        object safeValue = (row[prop.Name] == DBNull.Value) ? null : row[prop.Name];
                        // DBNull stays null and enums go through Enum.ToObject: a column holding 2
                        // for an enum property becomes the member with value 2.
                        object valorConvertit = safeValue == null ? null : t.IsEnum ? Enum.ToObject(t, safeValue) : Convert.ChangeType(safeValue, t);

                        prop.SetValue(obj, valorConvertit, null);
                    }
                    catch
                    {

                    }
                }
                return obj;
            }
            catch
            {
                // Reached only if creating T or reading its properties fails; ObtenirTaula still
                // adds such a null to its list.
                return null;
            }
        }

        public static List<T> ObtenirTaula<T>(string ConnectionString, string nomTaula) where T : class, new()
        {
            List<T> llistaObj = new List<T>();

            string query = "SELECT * FROM dbo." + DelimitarNom(nomTaula);

            using (var connection = new SqlConnection(ConnectionString))
            {
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    connection.Open();
                    SqlDataReader reader = command.ExecuteReader();

                    DataTable dt = new DataTable();
                    // All rows are buffered in the DataTable before mapping, so conversion runs
                    // with the rows already read.
                    dt.Load(reader);
                    foreach (DataRow row in dt.AsEnumerable())
                    {
                        try
                        {
                            llistaObj.Add(RowToObject<T>(row));
                        }
                        catch (Exception)
                        {

                        }
                    }
                    reader.Close();
                }
            }
            return llistaObj;

        }
        /// <summary>
        /// Returns the first matching row mapped to T, or null when no row matches; any further
        /// matches are ignored.
        /// </summary>
        public static T ObtenirObjPerId<T>(string id, string taula, string camp, string con) where T : class, new()
        {
            T obj = null;

            string query = "SELECT * FROM dbo." + DelimitarNom(taula) + " WHERE " + DelimitarNom(camp) + "=@Id";

            using (var connection = new SqlConnection(con))
            {
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    // The id is always sent as VarChar, whatever type the compared column has.
                    command.Parameters.Add("@Id", SqlDbType.VarChar).Value = id;
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        DataTable dt = new DataTable();
                        dt.Load(reader);
                        if (dt.Rows.Count > 0)
                        {
                            obj = RowToObject<T>(dt.Rows[0]);
                        }
                    }
                }
            }
            return obj;
        }

        // Delimita un nom de taula o camp perquè no es pugui injectar SQL.
        private static string DelimitarNom(string nom)
        {
            // A closing bracket is doubled inside the brackets, so "a]b" becomes "[a]]b]".
            return "[" + (nom ?? string.Empty).Replace("]", "]]") + "]";
        }
    }
}
