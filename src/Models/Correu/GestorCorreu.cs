/*
 * Reads every row of CI_Correus, ordered by Id, into CorreuElectronic objects. For each row,
 * LlegirEnviament splits the schedule text into a send time and weekday flags. Each call opens its
 * own connection from the session's connection string and disposes it when done.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using IoT_Web.InfoSessio;
using IoT_Web.Models;

namespace IoT_Web.Correu
{
    /// <summary>
    ///     Gestió dels correus programats de la fàbrica (CI_Correus)
    /// </summary>
    public class GestorCorreu
    {
        /// <summary>
        ///     Obté tots els correus programats de la base de dades de la fàbrica.
        ///     Cada receptor (també els CC) és una fila pròpia de CI_Correus.
        /// </summary>
        public List<CorreuElectronic> ObtenirCorreusBD()
        {
            var correus = new List<CorreuElectronic>();
            using (var connection = new SqlConnection(Sessio.GetConnexio()))
            {
                using (var command = new SqlCommand("SELECT * FROM CI_Correus ORDER BY Id", connection))
                {
                    connection.Open();
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // Id must be a non-null int. Null Nom, Enviament, CorreuReceptor or Idioma
                        // become null strings through as, and null report times become
                        // TimeSpan.Zero.
                        var correu = new CorreuElectronic
                        {
                            Id = (int) reader["Id"],
                            Nom = reader["Nom"] as string,
                            IniciInforme = reader["IniciInforme"] != DBNull.Value ? (TimeSpan) reader["IniciInforme"] : TimeSpan.Zero,
                            FinalInforme = reader["FinalInforme"] != DBNull.Value ? (TimeSpan) reader["FinalInforme"] : TimeSpan.Zero,
                            Enviament = reader["Enviament"] as string,
                            CorreuReceptor = reader["CorreuReceptor"] as string,
                            Idioma = reader["Idioma"] as string
                        };
                        // Fills the schedule fields before the row is added; a row with no usable
                        // schedule keeps their default values.
                        LlegirEnviament(correu);
                        correus.Add(correu);
                    }

                    reader.Close();
                }
            }

            return correus;
        }

        /// <summary>
        ///     Separa la programació de l'enviament ("segons minuts hora ? * dies *")
        ///     en l'hora i els dies de la setmana.
        /// </summary>
        private static void LlegirEnviament(CorreuElectronic correu)
        {
            if (string.IsNullOrEmpty(correu.Enviament)) return;

            // Fields are split on spaces with empty entries dropped. For example, "0 30 7 ? *
            // MON,FRI *" gives TimeEnviament 07:30:00, HoraEnviament "0 30 7 " and DiaSetmana
            // "MON,FRI".
            var camps = correu.Enviament.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            // Fewer than six fields leave every schedule field unset.
            if (camps.Length < 6) return;

            // If any of the first three fields isn't an integer, the time fields stay unset but
            // the weekdays are still read.
            if (int.TryParse(camps[0], out var segons) && int.TryParse(camps[1], out var minuts) &&
                int.TryParse(camps[2], out var hores))
            {
                // The text holds seconds, minutes and then hours, so the constructor takes them in
                // reverse order.
                correu.TimeEnviament = new TimeSpan(hores, minuts, segons);
                correu.HoraEnviament = camps[0] + " " + camps[1] + " " + camps[2] + " ";
            }

            correu.DiaSetmana = camps[5];
            // Day codes match exactly and case-sensitively, so "mon" or a range like "MON-FRI"
            // sets no flag.
            var dies = new List<string>(camps[5].Split(','));
            correu.Dilluns = dies.Contains("MON");
            correu.Dimarts = dies.Contains("TUE");
            correu.Dimecres = dies.Contains("WED");
            correu.Dijous = dies.Contains("THU");
            correu.Divendres = dies.Contains("FRI");
            correu.Dissabte = dies.Contains("SAT");
            correu.Diumenge = dies.Contains("SUN");
        }
    }
}
