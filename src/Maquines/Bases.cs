/*
 * Builds the shift or date-range report for one vision-inspection line whose table records
 * machine, vision and rejector states, cadence, product counters and eight per-lane reject codes.
 * ObtenirInfoMaquina drives the flow: it builds an SQL query, loads every row into Estats, trims
 * the rows at the range edges, derives Errors and counter totals, merges rows into timeline runs,
 * groups rejects per project, and serialises the results to JSON. GenerarPDF then reads those same
 * shared lists to draw the PDF report, so it expects ObtenirInfoMaquina to have run first.
 * ObtenirInformacioUltimes24Hores is a separate entry point that builds a small summary of the
 * last day.
 */
using IoT_Web;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using IoT_Web.Maquines;
using System.IO;
using IoT_Web.Controllers.Settings;
using static IoT_Web.Models.HomeModel;
using Recursos;
using IoT_Web.InfoSessio;

/// <summary>
/// Adds per-lane reject codes to the vision machine and turns them into reject statistics,
/// timelines and a PDF; Estats, Errors and ErrorsPerProjecte are appended to rather than replaced,
/// so each instance is meant to load one report.
/// </summary>
public class Bases : MaquinaVisio
{
    /// <summary>
    /// Runs the whole load pipeline for the range in Inici and Final; torn 0 means the full range
    /// and any other value restricts rows to that shift's hours.
    /// </summary>
    public void ObtenirInfoMaquina(int torn)
    {
        // Runs before the query because the reader below looks up names and colours in
        // InfosEstatsMaquina, InfosEstatsRebutjador, InfosEstatsVisio and InfosProjecte.
        ObtenirInformacions();
        ObtenirLlistaEstatsBD(CrearQuery(torn));

        // When the query returns no rows, every later step is skipped and the JSON properties keep
        // their earlier values; First, Last, Max and the merge helpers would all throw on an empty
        // list.
        if (Estats.Count > 0)
        {
            // Trimming must come before the timelines and PDF, which read Inici, Final and Duracio
            // from the first and last rows.
            CorregirEstatsTallats();
            ObtenirLlistaCadencia();
            // Also fills Errors, which ObtenirDadesErrorsProjecte reads two steps later, so these
            // two calls must stay in this order.
            ObtenirEstadistiquesComptadors();
            OmplirLlistesGraficBarres();
            ObtenirDadesErrorsProjecte();
            // EstatsVisio was just filled by OmplirLlistesGraficBarres; each merged vision run
            // becomes one entry for the frequency statistics that GenerarPDF later shows as a pie
            // chart.
            if(EstatsVisio.Count > 0)
            {
                ObtenirEstatsFrequents(EstatsVisio.Select(e => new EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Color = e.Color, Duracio = e.Duracio}).ToList());                
            }

            // Json.NET writes public fields as well as properties, so field-only types such as
            // Error.Color appear in this output.
            EstatsJson = JsonConvert.SerializeObject(Estats);
            EstatsMaquinaJson = JsonConvert.SerializeObject(EstatsMaquina);
            EstatsVisioJson = JsonConvert.SerializeObject(EstatsVisio);
            EstatsRebutjadorJson = JsonConvert.SerializeObject(EstatsRebutjador);
            CanviProducteJson = JsonConvert.SerializeObject(CanviProducte);
            ErrorsJson = JsonConvert.SerializeObject(Errors);            
        }        
    }

    /// <summary>
    /// Función que crea la query en función del torn.
    /// </summary>
    /// <param name="torn"></param>
    /// <returns></returns>
    private string CrearQuery(int torn)
    {
        // Both branches select rows that overlap the date range, meaning a row that starts before
        // Inici but ends after it is still returned, and both order by Inici, which the First/Last
        // trimming and the run merging rely on.
        if (torn != 0)
        {
            // IntervalTorn returns the shift start time and gives the end time through the out
            // parameter; both are times of day, not dates.
            TimeSpan horaInici = sessio.IntervalTorn(torn, out TimeSpan horaFinal);

            // The outer filter tests only the time of day of each row's start. When the shift
            // crosses midnight, for example 22:00 to 06:00, horaInici is greater than horaFinal
            // and OR is used, so rows starting at 23:30 or 02:15 both pass; for 06:00 to 14:00 AND
            // keeps only rows starting inside the window.
            return "WITH CTE AS (SELECT  Inici, Duracio, Final, EstatVisio, EstatRebutjador, EstatMaquina, Cadencia, "
                + "ProjecteId, ProductesTotals, Producte_1, Producte_2, Producte_3, "
                + "Producte_4, Producte_5, Producte_6, Producte_7, Producte_8, cast(Inici as time)[temps] FROM "
                + NomTaula() + " WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) AND "
                + "(Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final <= Convert(datetime, '"
                + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120))) "
                + "SELECT Inici, Duracio, Final, EstatVisio, EstatRebutjador, EstatMaquina, Cadencia, ProjecteId, ProductesTotals, Producte_1, Producte_2, Producte_3, "
                + "Producte_4, Producte_5, Producte_6, Producte_7, Producte_8, cast(Inici as time)[temps] FROM CTE "
                + "WHERE [temps] >= '" + horaInici.ToString() + "' " + (horaInici <= horaFinal ? "AND" : "OR") + " [temps] <= '" + horaFinal.ToString() + "' "
                + "ORDER BY Inici";
        }

        // Dates are written as yyyy-MM-dd HH:mm:ss and parsed by SQL Server style 120, which reads
        // that exact layout regardless of the server's language settings.
        return "SELECT * FROM " + NomTaula() + " WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) " +
                    "AND (Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) " +
                    "ORDER BY Inici";
    }

    /// <summary>
    /// Each machine has its own table named after Nom; QuoteIdentifier wraps the name in square
    /// brackets and doubles any closing bracket inside it, so Linia]1 becomes [Linia]]1].
    /// </summary>
    private string NomTaula()
    {
        using (SqlCommandBuilder builder = new SqlCommandBuilder())
        {
            return builder.QuoteIdentifier(Nom);
        }
    }

    /// <summary>
    /// Funció que omple la llista amb tots els estats del període demanat.
    /// </summary>
    /// <returns></returns>
    private void ObtenirLlistaEstatsBD(string query)
    {
        // These two values hold the counter corrector's state between rows, so they are declared
        // outside the loop and passed by reference to every CorrectorComptadors call.
        bool pasPrimer_1 = true;
        int valorAnterior_1 = 0;

        // Uses ConexioStr, whereas ObtenirProductesUltimes24Hores connects through
        // Sessio.GetConnexio().
        using (SqlConnection connection = new SqlConnection(ConexioStr))
        {
            using (SqlCommand comm = new SqlCommand(query, connection))
            {
                connection.Open();
                // The loop depends on the ORDER BY Inici from CrearQuery, because each row's
                // product counter is compared with the row added just before it.
                SqlDataReader reader = comm.ExecuteReader();
                while (reader.Read())
                {
                    // The direct casts need exact column types (datetime, time, tinyint for the
                    // three state ids, float for Cadencia, smallint for ProjecteId, int for the
                    // counters); any other type or a NULL in these columns throws
                    // InvalidCastException.
                    EstatBases estat = new EstatBases
                    {
                        Inici = (DateTime)reader["Inici"],
                        Duracio = (TimeSpan)reader["Duracio"],
                        Final = (DateTime)reader["Final"],
                        EstatMaquinaId = (byte)reader["EstatMaquina"]
                    };

                    // An id that is missing from the lookup leaves the name and colour at their
                    // defaults, but the row is still kept and still counted.
                    if (InfosEstatsMaquina.ContainsKey(estat.EstatMaquinaId))
                    {
                        estat.EstatMaquina = InfosEstatsMaquina[estat.EstatMaquinaId].Nom;
                        estat.ColorEstatMaquina = InfosEstatsMaquina[estat.EstatMaquinaId].Color;
                    }

                    estat.EstatRebutjadorId = (byte)reader["EstatRebutjador"];

                    if (InfosEstatsRebutjador.ContainsKey(estat.EstatRebutjadorId))
                    {
                        estat.EstatRebutjador = InfosEstatsRebutjador[estat.EstatRebutjadorId].Nom;
                        estat.ColorEstatRebutjador = InfosEstatsRebutjador[estat.EstatRebutjadorId].Color;
                    }

                    estat.EstatVisioId = (byte)reader["EstatVisio"];

                    if (InfosEstatsVisio.ContainsKey(estat.EstatVisioId))
                    {
                        estat.EstatVisio = InfosEstatsVisio[estat.EstatVisioId].Nom;
                        estat.ColorEstatVisio = InfosEstatsVisio[estat.EstatVisioId].Color;
                    }

                    estat.Cadencia = (double)reader["Cadencia"];

                    // When ProjecteId is NULL the row keeps the default project id, so rows
                    // without a project group together in the product timeline and the per-project
                    // error table.
                    if (reader["ProjecteId"] != DBNull.Value)
                    {
                        estat.ProjecteId = (short)reader["ProjecteId"];

                        if (InfosProjecte.ContainsKey(estat.ProjecteId))
                        {
                            estat.Projecte = InfosProjecte[estat.ProjecteId].Nom;
                            estat.ProjecteColor = InfosProjecte[estat.ProjecteId].Color;
                        }
                    }

                    estat.ProductesTotals = (int)reader["ProductesTotals"];

                    // Each lane column holds a reject code, and 0 or NULL means no reject on that
                    // lane. A non-NULL 0 still gets the text General here, but ObtenirErrors skips
                    // any lane whose code is 0.
                    if (reader["Producte_1"] != DBNull.Value)
                    {
                        estat.Producte_1 = (int)reader["Producte_1"];
                        estat.TextProducte_1 = AfegirTextErrorAlarmes(estat.Producte_1);
                    }
                    else
                    {
                        // NULL leaves the code at 0 and sets the text to 0, so the row produces no
                        // Error for this lane; the same applies to lanes 2 to 8 below.
                        estat.TextProducte_1 = "0";
                    }
                    if (reader["Producte_2"] != DBNull.Value)
                    {
                        estat.Producte_2 = (int)reader["Producte_2"];
                        estat.TextProducte_2 = AfegirTextErrorAlarmes(estat.Producte_2);
                    }
                    else
                    {
                        estat.TextProducte_2 = "0";
                    }
                    if (reader["Producte_3"] != DBNull.Value)
                    {
                        estat.Producte_3 = (int)reader["Producte_3"];
                        estat.TextProducte_3 = AfegirTextErrorAlarmes(estat.Producte_3);
                    }
                    else
                    {
                        estat.TextProducte_3 = "0";
                    }
                    if (reader["Producte_4"] != DBNull.Value)
                    {
                        estat.Producte_4 = (int)reader["Producte_4"];
                        estat.TextProducte_4 = AfegirTextErrorAlarmes(estat.Producte_4);
                    }
                    else
                    {
                        estat.TextProducte_4 = "0";
                    }
                    if (reader["Producte_5"] != DBNull.Value)
                    {
                        estat.Producte_5 = (int)reader["Producte_5"];
                        estat.TextProducte_5 = AfegirTextErrorAlarmes(estat.Producte_5);
                    }
                    else
                    {
                        estat.TextProducte_5 = "0";
                    }
                    if (reader["Producte_6"] != DBNull.Value)
                    {
                        estat.Producte_6 = (int)reader["Producte_6"];
                        estat.TextProducte_6 = AfegirTextErrorAlarmes(estat.Producte_6);
                    }
                    else
                    {
                        estat.TextProducte_6 = "0";
                    }
                    if (reader["Producte_7"] != DBNull.Value)
                    {
                        estat.Producte_7 = (int)reader["Producte_7"];
                        estat.TextProducte_7 = AfegirTextErrorAlarmes(estat.Producte_7);
                    }
                    else
                    {
                        estat.TextProducte_7 = "0";
                    }
                    if (reader["Producte_8"] != DBNull.Value)
                    {
                        estat.Producte_8 = (int)reader["Producte_8"];
                        estat.TextProducte_8 = AfegirTextErrorAlarmes(estat.Producte_8);
                    }
                    else
                    {
                        estat.TextProducte_8 = "0";
                    }

                    // From the second row onwards, the raw counter is corrected against the
                    // previous row's already corrected total; the number made in this row is the
                    // difference between the two totals.
                    if (Estats.Count() > 0)
                    {
                        // CorrectorComptadors returns the adjusted total using the state kept in
                        // pasPrimer_1 and valorAnterior_1.
                        estat.ProductesTotals = CorrectorComptadors(ref pasPrimer_1, ref valorAnterior_1, estat.ProductesTotals, Estats.Last().ProductesTotals);
                        // For example, a previous total of 1200 and a corrected total of 1215 give
                        // 15 products made during this row.
                        estat.ProductesFabricatsEstat = estat.ProductesTotals - Estats.Last().ProductesTotals;
                    }
                    else
                    {
                        // For the first row there is no earlier row in the list, so the previous
                        // value is read from the stored counter history and 0 is passed as the
                        // last total. ProductesFabricatsEstat is left unset for this row.
                        valorAnterior_1 = ObtenirComptadorAnterior("ProductesTotals");
                        estat.ProductesTotals = CorrectorComptadors(ref pasPrimer_1, ref valorAnterior_1, estat.ProductesTotals, 0);
                    }

                    Estats.Add(estat);
                }
            }
        }
    }

    /// <summary>
    /// Funció que corregeix els estats tallats.
    /// </summary>
    private void CorregirEstatsTallats()
    {
        // The query returns rows that only overlap the range, so the first row may start before
        // Inici. For example, with Inici at 08:00, a row running 07:50 to 08:05 becomes 08:00 to
        // 08:05 with a Duracio of 5 minutes.
        if (Estats.First().Inici < Inici)
        {
            Estats.First().Inici = Inici;
            Estats.First().Duracio = Estats.First().Final - Estats.First().Inici;
        }

        // In the same way, a last row that runs past Final is cut at Final and its duration is
        // recomputed, so durations add up to no more than the requested span.
        if (Estats.Last().Final > Final)
        {
            Estats.Last().Final = Final;
            Estats.Last().Duracio = Estats.Last().Final - Estats.Last().Inici;
        }
    }

    /// <summary>
    /// Funció que obté l'estadística dels productes fabricats i els estats.
    /// </summary>
    private void ObtenirEstadistiquesComptadors()
    {
        // Obtenir los errores.
        ObtenirErrors();

        // Obtenir dades dels comptadors.
        Comptadors.ProductesTotals = Estats.Max(e => e.ProductesTotals);
        // Each non-zero lane code on each row counts as one rejected product, so a row with three
        // failing lanes adds 3. ProductesAcceptats is then derived as the total minus this count:
        // for example, 1200 minus 30 gives 1170.
        Comptadors.ProductesRebutjats = Errors.Count();
        // These three counts use the same code ranges as AfegirTextErrorAlarmes: 400 to 499 for
        // data or lot, 300 to 399 for screen printing, and 500 to 599 for sealing.
        Comptadors.RebuigData = Errors.Where(e => e.NumError >= 400 && e.NumError <= 499).Count();
        Comptadors.RebuigSerigrafia = Errors.Where(e => e.NumError >= 300 && e.NumError <= 399).Count();
        Comptadors.RebuigSellat = Errors.Where(e => e.NumError >= 500 && e.NumError <= 599).Count();
    }

    /// <summary>
    /// El sistema de header de cada error corresponen a la seva famíla:
    /// 000 - 099 -> Errors General
    /// 100 - 199 -> Errors Max Vision
    /// 200 - 299 -> Errors Configuracio
    /// 300 - 399 -> Errors Serigrafia
    /// 400 - 499 -> Errors Data lot
    /// 500 - 599 -> Errors Sellat
    /// 700 - 799 -> Errors de comunicació
    /// 900 - 999 -> Errors específics de Drabetec
    /// > 1000 -> Fallades fatals, elements trencats...
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    private string AfegirTextErrorAlarmes(int id)
    {
        // Any code not covered by a branch below, such as a negative value or anything from 600 to
        // 899, keeps the text Unknown.
        string res = "Unknown";

        if (id >= 0 && id <= 99)
        {
            res = "General";
        }
        else if (id >= 100 && id <= 199)
        {
            res = "Max Vision";
        }
        else if (id >= 200 && id <= 299)
        {
            res = "Configuracio";
        }
        else if (id >= 300 && id <= 399)
        {
            res = "Serigrafia";
        }
        else if (id >= 400 && id <= 499)
        {
            res = "Data Lot";
        }
        else if (id >= 500 && id <= 599)
        {
            res = "Sellat";
        }
        else if (id >= 900 && id <= 999)
        {
            res = "Especific";
        }
        else if (id >= 1000)
        {
            res = "Fatal";
        }

        // Returns only the category text; the numeric code itself stays in Producte_N.
        return res;
    }

    private void ObtenirErrors()
    {
        // Creates one Error for every row whose lane code is not zero, with the row's start time,
        // project id and lane number. Errors is filled lane by lane, so it is ordered by lane
        // first and then by time, not by time alone.
        Errors.AddRange(Estats.Where(e => e.Producte_1 != 0).Select(e => new Error { Inici = e.Inici, Duracio = new TimeSpan(0, 0, 20), Final = e.Inici.AddSeconds(10), TextError = e.TextProducte_1, NumError = e.Producte_1, Via = 1, ProjecteId = e.ProjecteId })); // Via 1
        Errors.AddRange(Estats.Where(e => e.Producte_2 != 0).Select(e => new Error { Inici = e.Inici, Duracio = new TimeSpan(0, 0, 20), Final = e.Inici.AddSeconds(10), TextError = e.TextProducte_2, NumError = e.Producte_2, Via = 2, ProjecteId = e.ProjecteId })); // Via 2
        Errors.AddRange(Estats.Where(e => e.Producte_3 != 0).Select(e => new Error { Inici = e.Inici, Duracio = new TimeSpan(0, 0, 20), Final = e.Inici.AddSeconds(10), TextError = e.TextProducte_3, NumError = e.Producte_3, Via = 3, ProjecteId = e.ProjecteId })); // Via 3
        Errors.AddRange(Estats.Where(e => e.Producte_4 != 0).Select(e => new Error { Inici = e.Inici, Duracio = new TimeSpan(0, 0, 20), Final = e.Inici.AddSeconds(10), TextError = e.TextProducte_4, NumError = e.Producte_4, Via = 4, ProjecteId = e.ProjecteId })); // Via 4
        Errors.AddRange(Estats.Where(e => e.Producte_5 != 0).Select(e => new Error { Inici = e.Inici, Duracio = new TimeSpan(0, 0, 20), Final = e.Inici.AddSeconds(10), TextError = e.TextProducte_5, NumError = e.Producte_5, Via = 5, ProjecteId = e.ProjecteId })); // Via 5
        Errors.AddRange(Estats.Where(e => e.Producte_6 != 0).Select(e => new Error { Inici = e.Inici, Duracio = new TimeSpan(0, 0, 20), Final = e.Inici.AddSeconds(10), TextError = e.TextProducte_6, NumError = e.Producte_6, Via = 6, ProjecteId = e.ProjecteId })); // Via 6
        Errors.AddRange(Estats.Where(e => e.Producte_7 != 0).Select(e => new Error { Inici = e.Inici, Duracio = new TimeSpan(0, 0, 20), Final = e.Inici.AddSeconds(10), TextError = e.TextProducte_7, NumError = e.Producte_7, Via = 7, ProjecteId = e.ProjecteId })); // Via 7
        Errors.AddRange(Estats.Where(e => e.Producte_8 != 0).Select(e => new Error { Inici = e.Inici, Duracio = new TimeSpan(0, 0, 20), Final = e.Inici.AddSeconds(10), TextError = e.TextProducte_8, NumError = e.Producte_8, Via = 8, ProjecteId = e.ProjecteId })); // Via 8
    }

    /// <summary>
    /// Omple la llista d'estadístiques porta pel gràfic de barres.
    /// </summary>
    private void OmplirLlistesGraficBarres()
    {
        // Projects each row onto four separate timelines, one each for the vision, machine and
        // rejector states and one for the product. Each projection is then merged into runs of
        // equal id, so one Estats list feeds all four bar charts.
        EstatsVisio = AjuntarEstatsPerId(Estats.Select(e => new InfoGraficBarresEstat
        {
            Inici = e.Inici,
            Final = e.Final,
            Color = e.ColorEstatVisio,
            Estat = e.EstatVisio,
            EstatId = e.EstatVisioId
        }).ToList());

        EstatsMaquina = AjuntarEstatsPerId(Estats.Select(e => new InfoGraficBarresEstat
        {
            Inici = e.Inici,
            Final = e.Final,
            Color = e.ColorEstatMaquina,
            Estat = e.EstatMaquina,
            EstatId = e.EstatMaquinaId
        }).ToList());

        EstatsRebutjador = AjuntarEstatsPerId(Estats.Select(e => new InfoGraficBarresEstat
        {
            Inici = e.Inici,
            Final = e.Final,
            Color = e.ColorEstatRebutjador,
            Estat = e.EstatRebutjador,
            EstatId = e.EstatRebutjadorId
        }).ToList());

        // The product timeline is merged by ProjecteId instead of by state id, so a product change
        // starts a new bar.
        CanviProducte = AjuntarProjectesPerId(Estats.Select(e => new InfoGraficBarresProjecte
        {
            Inici = e.Inici,
            Final = e.Final,
            Color = e.ProjecteColor,
            Estat = e.Projecte,
            ProjecteId = e.ProjecteId
        }).ToList());
    }

    /// <summary>
    /// Funció per unir els estats que siguin iguals i esborrar els que estàn sobrers.
    /// </summary>
    /// <param name="estats"></param>
    /// <returns></returns>
    private List<InfoGraficBarresEstat> AjuntarEstatsPerId(List<InfoGraficBarresEstat> estats)
    {
        // Reads estats[0] without checking, so the list must not be empty; the caller only reaches
        // this code after finding Estats.Count above zero.
        List<InfoGraficBarresEstat> estatsDef = new List<InfoGraficBarresEstat>();
        InfoGraficBarresEstat estatAux = new InfoGraficBarresEstat
        {
            Inici = estats[0].Inici,
            Final = estats[0].Final,
            EstatId = estats[0].EstatId,
            Estat = estats[0].Estat,
            Color = estats[0].Color
        };

        // Builds one run at a time in estatAux. A row with the same id stretches the run's end,
        // and a row with a different id closes the current run and starts a new one.
        for (int i = 0; i <= estats.Count() - 1; i++)
        {
            if (i > 0)
            {
                // For example, rows A 08:00 to 08:10, A 08:10 to 08:20 and B 08:22 to 08:30 become
                // A 08:00 to 08:22 and B 08:22 to 08:30.
                if (estatAux.EstatId == estats[i].EstatId)
                {
                    estatAux.Final = estats[i].Final;
                }
                else
                {
                    // The run is closed at the next row's start rather than at its own end, so any
                    // gap between rows is given to the earlier run and the bars sit edge to edge.
                    estatAux.Final = estats[i].Inici;
                    estatsDef.Add(estatAux);

                    estatAux = new InfoGraficBarresEstat
                    {
                        Inici = estats[i].Inici,
                        Final = estats[i].Final,
                        EstatId = estats[i].EstatId,
                        Estat = estats[i].Estat,
                        Color = estats[i].Color
                    };
                }
            }

            // The last run is never closed by a change of id, so it is added here on the final
            // pass; a one-row list goes straight through this branch.
            if (i == estats.Count() - 1)
            {
                estatsDef.Add(estatAux);
            }
        }

        return estatsDef;
    }

    /// <summary>
    /// Funció per unir els estats que siguin iguals i esborrar els que estàn sobrers.
    /// </summary>
    /// <param name="estats"></param>
    /// <returns></returns>
    private List<InfoGraficBarresProjecte> AjuntarProjectesPerId(List<InfoGraficBarresProjecte> estats)
    {
        // Works the same way as AjuntarEstatsPerId but compares ProjecteId. It also needs a
        // non-empty list, and all rows without a project merge into one run.
        List<InfoGraficBarresProjecte> estatsDef = new List<InfoGraficBarresProjecte>();
        InfoGraficBarresProjecte estatAux = new InfoGraficBarresProjecte
        {
            Inici = estats[0].Inici,
            Final = estats[0].Final,
            ProjecteId = estats[0].ProjecteId,
            Estat = estats[0].Estat,
            Color = estats[0].Color
        };

        for (int i = 0; i <= estats.Count() - 1; i++)
        {
            if (i > 0)
            {
                // Rows of the same product join even when their state ids differ, so product bars
                // are usually longer than state bars.
                if (estatAux.ProjecteId == estats[i].ProjecteId)
                {
                    estatAux.Final = estats[i].Final;
                }
                else
                {
                    estatAux.Final = estats[i].Inici;
                    estatsDef.Add(estatAux);

                    estatAux = new InfoGraficBarresProjecte
                    {
                        Inici = estats[i].Inici,
                        Final = estats[i].Final,
                        ProjecteId = estats[i].ProjecteId,
                        Estat = estats[i].Estat,
                        Color = estats[i].Color
                    };
                }
            }

            if (i == estats.Count() - 1)
            {
                estatsDef.Add(estatAux);
            }
        }

        return estatsDef;
    }

    /// <summary>
    /// Funció que agrupa els errors per projecte i obté les dades de cada via.
    /// </summary>
    private void ObtenirDadesErrorsProjecte()
    {
        // Groups every Error by project, so the table gets exactly one row for each project that
        // has at least one reject; projects with no rejects do not appear.
        List<IGrouping<int, Error>> errors = Errors.GroupBy(e => e.ProjecteId).ToList();

        foreach (IGrouping<int, Error> errorsProjecte in errors)
        {
            List<Error> errorsAgrupats = errorsProjecte.ToList();
            EstadistiquesTaulaErrors error = new EstadistiquesTaulaErrors();
            error.ProjecteId = errorsProjecte.Key;

            // An unknown project id still produces a row, but its Projecte name stays unset.
            if (InfosProjecte.ContainsKey(errorsProjecte.Key))
            {
                error.Projecte = InfosProjecte[errorsProjecte.Key].Nom;
            }

            // Via 1.
            error.Via_1 = OmplirDadesVia(errorsAgrupats, 1);
            // Via 2.
            error.Via_2 = OmplirDadesVia(errorsAgrupats, 2);
            // Via 3.
            error.Via_3 = OmplirDadesVia(errorsAgrupats, 3);
            // Via 4.
            error.Via_4 = OmplirDadesVia(errorsAgrupats, 4);
            // Via 5.
            error.Via_5 = OmplirDadesVia(errorsAgrupats, 5);
            // Via 6.
            error.Via_6 = OmplirDadesVia(errorsAgrupats, 6);
            // Via 7.
            error.Via_7 = OmplirDadesVia(errorsAgrupats, 7);
            // Via 8.
            error.Via_8 = OmplirDadesVia(errorsAgrupats, 8);
            // Appends rather than replaces, so a second run of ObtenirInfoMaquina on the same
            // instance would add duplicate rows.
            ErrorsPerProjecte.Add(error);
        }
    }

    /// <summary>
    /// Counts one lane's rejects inside one project's errors, split by the same code ranges as
    /// AfegirTextErrorAlarmes.
    /// </summary>
    private Via OmplirDadesVia(List<Error> errors, int numVia)
    {
        // RebuigTotal counts every error on the lane, but codes from 600 to 899 and negative codes
        // fit no category. For example, errors with codes 120, 650 and 1005 give a total of 3 but
        // a category sum of 2.
        Via res = new Via
        {
            RebuigTotal = errors.Count(e => e.Via == numVia),
            RebuigGeneral = errors.Where(e => e.Via == numVia && e.NumError >= 0 && e.NumError <= 99).Count(),
            RebuigMaxVision = errors.Where(e => e.Via == numVia && e.NumError >= 100 && e.NumError <= 199).Count(),
            RebuigConfiguracio = errors.Where(e => e.Via == numVia && e.NumError >= 200 && e.NumError <= 299).Count(),
            RebuigSerigrafia = errors.Where(e => e.Via == numVia && e.NumError >= 300 && e.NumError <= 399).Count(),
            RebuigDataLot = errors.Where(e => e.Via == numVia && e.NumError >= 400 && e.NumError <= 499).Count(),
            RebuigSellat = errors.Where(e => e.Via == numVia && e.NumError >= 500 && e.NumError <= 599).Count(),
            RebuigEspecific = errors.Where(e => e.Via == numVia && e.NumError >= 900 && e.NumError <= 999).Count(),
            RebuigFatal = errors.Where(e => e.Via == numVia && e.NumError >= 1000).Count()
        };

        return res;
    }    

    /// <summary>
    /// Funció que genera el pdf.
    /// </summary>
    public void GenerarPDF()
    {
        // Reads the lists filled by ObtenirInfoMaquina (EstatsFrequents, CanviProducte, Estats and
        // ErrorsPerProjecte), so calling this method before loading produces a report with empty
        // or missing sections.
        SettingsController contSt = new SettingsController();
        MemoryStream ms = new System.IO.MemoryStream();
        Document doc = new Document(PageSize.A4);
        PdfWriter writer = PdfWriter.GetInstance(doc, ms);
        // For example, a span of 26.5 hours is written as 1d 2h 30m 0s; the same string is passed
        // to every section header.
        TimeSpan tempsTotal = Final - Inici;
        string tempsTotalString = tempsTotal.Days.ToString() + "d " + tempsTotal.Hours.ToString() + "h " + tempsTotal.Minutes.ToString() + "m " + tempsTotal.Seconds.ToString() + "s";

        // The creator gets the state frequencies, the factory name from the settings controller
        // and the total time; it is used for every drawing call below.
        CreadorPDF = new CreadorPDF(EstatsFrequents.Select(e => new Maquina.EstadistiquesEstat
        {
            Percentatge = e.Percentatge,
            EstatId = e.EstatId,
            Estat = e.Estat,
            Duracio = e.Duracio
        }).ToList(), contSt.ObtenirFabrica(), tempsTotalString);

        //Creem les llistes
        List<CreadorPDF.Linechart> linechart = new List<CreadorPDF.Linechart>();
        // Cadencia is cast to int for the line chart, which drops the fraction, so 12.8 is drawn
        // as 12.
        linechart.Add(new CreadorPDF.Linechart() { TitolGrafica = Idioma.Cadencia, LlistaLinechart = (Estats.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Cadencia }).ToList()) });
        linechart.Add(new CreadorPDF.Linechart() { TitolGrafica = Idioma.ProductesTotals, LlistaLinechart = (Estats.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.ProductesTotals }).ToList()) });

        //Obrim l'objecte doc que crearem per fer el PDF
        doc.Open();
        doc.AddAuthor("Drabetec");

        //PdfContentByte és on s'escriura tots els textos i imatges
        PdfContentByte cb = writer.DirectContent;

        // Creem la pàgina frontal
        CreadorPDF.CrearPortadaPDF(doc, cb, Nom, Inici.ToString(), Final.ToString(), tempsTotalString, contSt.ObtenirFabrica());

        // Creem l'índex.
        CrearIndex(doc, cb, writer);

        // Afegim el títol.
        CreadorPDF.AddLogoText(doc, Inici, Final, tempsTotalString, cb, writer);

        //Obtenim el temps total en milisegons
        double tempsTotalDouble = tempsTotal.TotalMilliseconds;

        //Creem una variable per sber en que valor estem de l'eix x
        float j = 700;

        //Creem les pàgines
        //Portada
        cb.SetRGBColorFill(0, 0, 0);
        // BaseFont.CreateFont with no arguments gives iTextSharp's default Helvetica font.
        cb.SetFontAndSize(BaseFont.CreateFont(), 20);
        cb.BeginText();
        cb.ShowTextAligned(Element.ALIGN_CENTER, Nom, 290, 730, 0);
        cb.EndText();

        // One set of time-axis points covering Inici to Final is shared by every bar and line
        // chart, so all of them use the same time scale.
        List<CreadorPDF.DateTimePair> llistaDataTempsGrafica = CreadorPDF.GetDateTimePairs(Inici, Final, 10);

        //Barchart pàgina 3 i 4
        CreadorPDF.AddBarchart(CanviProducte.Select(e => new Maquina.EstatMaquina
        {
            Inici = e.Inici,
            Duracio = e.Duracio,
            Final = e.Final,
            EstatId = e.ProjecteId,
            Color = e.Color
        }).ToList(), doc, Inici, Final, tempsTotalString, tempsTotalDouble,
        ref j, llistaDataTempsGrafica, cb, Idioma.Producte, writer);

        // The vision and rejector charts take the raw Estats rows, while the product chart above
        // uses the merged CanviProducte runs. The ref j carries the current vertical position from
        // one chart to the next, so the order of these calls sets the page layout.
        CreadorPDF.AddBarchart(Estats.Select(e => new Maquina.EstatMaquina
        {
            Inici = e.Inici,
            Duracio = e.Duracio,
            Final = e.Final,
            EstatId = e.EstatVisioId,
            Color = e.ColorEstatVisio
        }).ToList(), doc, Inici, Final, tempsTotalString, tempsTotalDouble,
        ref j, llistaDataTempsGrafica, cb, Idioma.VisioEstats, writer);

        CreadorPDF.AddBarchart(Estats.Select(e => new Maquina.EstatMaquina
        {
            Inici = e.Inici,
            Duracio = e.Duracio,
            Final = e.Final,
            EstatId = e.EstatRebutjadorId,
            Color = e.ColorEstatRebutjador
        }).ToList(), doc, Inici, Final, tempsTotalString, tempsTotalDouble,
        ref j, llistaDataTempsGrafica, cb, Idioma.RebutjadorEstats, writer);

        //Barchart pàgina 4
        CreadorPDF.AddBarchart(Estats.Select(e => new Maquina.EstatMaquina
        {
            Inici = e.Inici,
            Duracio = e.Duracio,
            Final = e.Final,
            EstatId = e.EstatMaquinaId,
            Color = e.ColorEstatMaquina
        }).ToList(), doc, Inici, Final, tempsTotalString, tempsTotalDouble,
        ref j, llistaDataTempsGrafica, cb, Idioma.MaquinaEstats, writer);

        //Piechart Pàgina 4
        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new Maquina.EstadistiquesEstat
        {
            Estat = e.Estat,
            EstatId = e.EstatId,
            Duracio = e.Duracio,
            Color = e.Color,
            Percentatge = e.Percentatge
        }).ToList(), doc, Inici, Final, tempsTotalString, ref j, cb, Idioma.PercentatgeEstats, writer);

        //LineChart Pàgina 5
        foreach (CreadorPDF.Linechart l in linechart)
        {
            // Cadence and total products are both drawn here in the order they were added to
            // linechart, after the pie chart and before the error table.
            CreadorPDF.AddLinechart(doc, l.LlistaLinechart, Inici, Final, tempsTotalString, true, false, false,
            tempsTotalDouble, ref j, llistaDataTempsGrafica, cb, l.TitolGrafica, writer);
        }

        //Taula
        CreadorPDF.AddVisioTable(ErrorsPerProjecte, doc, Inici, Final, ref j, cb, tempsTotalString, Idioma.Visio, writer);

        //Fem que es tanqui el document
        doc.Close();

        //Creem l'array de bytes que cridarem quan es demani el PDF
        byte[] bytes = ms.ToArray();

        //Guardem en local el pdf.
        CreadorPDF.GuardarPDF(bytes, Nom, Inici.ToString(), Final.ToString());
    }

    /// <summary>
    /// Funció per crear el índex del document.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="cb"></param>
    private void CrearIndex(Document doc, PdfContentByte cb, PdfWriter writer)
    {
        // Escribim el títol
        CreadorPDF.AfegirText(cb, 30, Idioma.Index, 250, 720, 0);

        // Adds eight empty lines so that the flowing page links added next land near the index
        // text, which is drawn at fixed coordinates directly on the content byte layer.
        for (int i = 0; i < 8; i++)
        {
            CreadorPDF.AfegirSaltLinia(doc);
        }

        // Escribim el text general
        CreadorPDF.AfegirText(cb, 12, Idioma.Producte, 80, 645, 0);
        // Each index line is written at a fixed y position, stepping down by 33 points (645, 612,
        // 579 and so on), followed by a link to the given page number.
        CreadorPDF.AfegirReferenciaPagina(doc, Idioma.Pagina + " 3", 3, writer);

        CreadorPDF.AfegirSaltLinia(doc);

        CreadorPDF.AfegirText(cb, 12, Idioma.VisioEstats, 80, 612, 0);
        CreadorPDF.AfegirReferenciaPagina(doc, Idioma.Pagina + " 3", 3, writer);

        CreadorPDF.AfegirSaltLinia(doc);

        CreadorPDF.AfegirText(cb, 12, Idioma.RebutjadorEstats, 80, 579, 0);
        CreadorPDF.AfegirReferenciaPagina(doc, Idioma.Pagina + " 3", 3, writer);

        CreadorPDF.AfegirSaltLinia(doc);

        CreadorPDF.AfegirText(cb, 12, Idioma.MaquinaEstats, 80, 546, 0);
        CreadorPDF.AfegirReferenciaPagina(doc, Idioma.Pagina + " 4", 4, writer);

        CreadorPDF.AfegirSaltLinia(doc);

        CreadorPDF.AfegirText(cb, 12, Idioma.PercentatgeEstats, 80, 513, 0);
        CreadorPDF.AfegirReferenciaPagina(doc, Idioma.Pagina + " 4", 4, writer);

        CreadorPDF.AfegirSaltLinia(doc);

        CreadorPDF.AfegirText(cb, 12, Recursos.Idioma.Cadencia, 80, 480, 0);
        CreadorPDF.AfegirReferenciaPagina(doc, Idioma.Pagina + " 4", 4, writer);

        CreadorPDF.AfegirSaltLinia(doc);

        CreadorPDF.AfegirText(cb, 12, Idioma.ProductesTotals, 80, 447, 0);
        CreadorPDF.AfegirReferenciaPagina(doc, Idioma.Pagina + " 5", 4, writer);

        // Starts a new page so that the title and charts added by GenerarPDF begin after the index
        // page.
        doc.NewPage();
    }

    /// <summary>
    /// Funció per obtenir informació de les últimes 24 hores.
    /// </summary>
    /// <param name="nomMaquina"></param>
    /// <returns></returns>
    public InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina)
    {
        // Setting Nom on this instance matters because NomTaula and ObtenirUltimEstat both read it
        // to find the table.
        Nom = nomMaquina;
        // A separate MaquinaVisio with the same name supplies cadence, last update time and
        // current product, which this class reuses without reloading Estats.
        MaquinaVisio maquina = new MaquinaVisio { Nom = nomMaquina };
        // Object initialisers run in the order written, so ObtenirUltimEstat fills nomEstat
        // through its out parameter before Estat reads it. NumeroAlarmes is always set to 0.
        InformacioMaquina24Hores estadistiques = new InformacioMaquina24Hores
        {
            Nom = nomMaquina,
            Cadencia = maquina.ObtenirCadenciaMitjaInterval(),
            NumeroAlarmes = 0,
            ProductesTotals = ObtenirProductesUltimes24Hores(),
            HoraActualitzacio = maquina.ObtenirDataUltimEstat(),
            ProducteActual = maquina.ObtenirNomProducteUltimEstat("ProjecteId"),
            Funcionament = ObtenirUltimEstat(out string nomEstat),
            Estat = nomEstat
        };

        return estadistiques;
    }

    private int ObtenirProductesUltimes24Hores()
    {
        // Uses local server time; rows are filtered on a rolling 24 hours ending now.
        DateTime iniciInterval = DateTime.Now.AddDays(-1);
        DateTime finalInterval = DateTime.Now;

        int productesTotal = 0;

        // Only rows that both start and end inside the window are selected. A row still running,
        // with Final after now, is left out.
        string query_codi = "SELECT ProductesTotals FROM " + NomTaula() + " WHERE Inici >= Convert(datetime, '" + iniciInterval.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) "
            + "AND Final <= Convert(datetime, '" + finalInterval.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) "
            + "ORDER BY Inici";

        using (SqlConnection connection = new SqlConnection(Sessio.GetConnexio()))
        {
            connection.Open();
            using (SqlCommand comm = new SqlCommand(query_codi, connection))
            {
                SqlDataReader reader_estats = comm.ExecuteReader();

                // Keeps overwriting the value, so the result is the raw counter of the latest
                // finished row, not the number of products made during the 24 hours; it is 0 when
                // no row matches.
                while (reader_estats.Read())
                {
                    if (reader_estats["ProductesTotals"] != DBNull.Value)
                    {
                        productesTotal = (int)reader_estats["ProductesTotals"];
                    }
                }

                reader_estats.Close();
            }
            connection.Close();
        }
        
        return productesTotal;
    }

    /// <summary>
    /// Rows in start-time order as read from the table, with corrected counters, after trimming at
    /// the range edges.
    /// </summary>
    public List<EstatBases> Estats { get; set; }
    /// <summary>
    /// One entry per non-zero lane code per row, filled by ObtenirErrors.
    /// </summary>
    public List<Error> Errors { get; set; }
    /// <summary>
    /// Set by ObtenirInfoMaquina only when rows were found.
    /// </summary>
    public string ErrorsJson { get; set; }
    /// <summary>
    /// Totals for the whole range; its fields are public fields, not properties.
    /// </summary>
    public EstadistiquesComptadors Comptadors { get; set; }
    /// <summary>
    /// One row per project that has rejects, each holding the eight lane breakdowns used by the PDF
    /// table.
    /// </summary>
    public List<EstadistiquesTaulaErrors> ErrorsPerProjecte { get; set; }

    /// <summary>
    /// Starts the lists empty so the loaders can call Add and AddRange, and so the JSON
    /// serialisation works before anything is loaded.
    /// </summary>
    public Bases()
    {
        Estats = new List<EstatBases>();
        Comptadors = new EstadistiquesComptadors();
        Errors = new List<Error>();
        ErrorsPerProjecte = new List<EstadistiquesTaulaErrors>();
        // CanviProducte is declared outside this class but is created here.
        CanviProducte = new List<InfoGraficBarresProjecte>();
    }

    /// <summary>
    /// One stored row, extending the vision state row with eight reject lanes.
    /// </summary>
    public class EstatBases : EstatMaquinaVisio
    {
        /// <summary>
        /// Reject code for lane 1, where 0 means no reject; lanes 2 to 8 follow the same rule.
        /// </summary>
        public int Producte_1 { get; set; }
        public int Producte_2 { get; set; }
        public int Producte_3 { get; set; }
        public int Producte_4 { get; set; }
        public int Producte_5 { get; set; }
        public int Producte_6 { get; set; }
        public int Producte_7 { get; set; }
        public int Producte_8 { get; set; }
        /// <summary>
        /// Category text for lane 1's code, or the literal string 0 when the column was NULL.
        /// </summary>
        public string TextProducte_1 { get; set; }
        public string TextProducte_2 { get; set; }
        public string TextProducte_3 { get; set; }
        public string TextProducte_4 { get; set; }
        public string TextProducte_5 { get; set; }
        public string TextProducte_6 { get; set; }
        public string TextProducte_7 { get; set; }
        public string TextProducte_8 { get; set; }

        public EstatBases() { }
    }

    /// <summary>
    /// Reject counters for the report; the three category fields cover sealing (500 to 599), data
    /// or lot (400 to 499) and screen printing (300 to 399).
    /// </summary>
    public class EstadistiquesComptadors
    {
        public int ProductesTotals;
        public int ProductesRebutjats;
        /// <summary>
        /// Computed each time it is read, so it always matches the two fields above and is never
        /// stored separately.
        /// </summary>
        public int ProductesAcceptats { get => (ProductesTotals - ProductesRebutjats); }
        public int RebuigSellat;
        public int RebuigData;
        public int RebuigSerigrafia;
    }

    /// <summary>
    /// One table row of per-lane reject counts for a single project.
    /// </summary>
    public class EstadistiquesTaulaErrors
    {
        /// <summary>
        /// The DataAnnotations Key attribute marks ProjecteId as this row's identifier;
        /// ObtenirDadesErrorsProjecte creates at most one row per project.
        /// </summary>
        [Key]
        public int ProjecteId { get; set; }
        public string Projecte { get; set; }
        public Via Via_1 { get; set; }
        public Via Via_2 { get; set; }
        public Via Via_3 { get; set; }
        public Via Via_4 { get; set; }
        public Via Via_5 { get; set; }
        public Via Via_6 { get; set; }
        public Via Via_7 { get; set; }
        public Via Via_8 { get; set; }
    }

    /// <summary>
    /// Reject counts for one lane, split into the code ranges used by OmplirDadesVia.
    /// </summary>
    public class Via
    {
        public int RebuigGeneral { get; set; }
        public int RebuigMaxVision { get; set; }
        public int RebuigConfiguracio { get; set; }
        public int RebuigSerigrafia { get; set; }
        public int RebuigDataLot { get; set; }
        public int RebuigSellat { get; set; }
        public int RebuigEspecific { get; set; }
        public int RebuigFatal { get; set; }
        /// <summary>
        /// Counts every error on the lane, including codes that fit no category, so it can be
        /// larger than the sum of the fields above.
        /// </summary>
        public int RebuigTotal { get; set; }
    }

    /// <summary>
    /// One rejected product on one lane, derived from a row's non-zero code, with the code's
    /// category kept in TextError.
    /// </summary>
    public class Error
    {
        public DateTime Inici { get; set; }
        public TimeSpan Duracio { get; set; }
        public DateTime Final { get; set; }
        public int ProjecteId { get; set; }
        public int Via { get; set; }
        public int NumError { get; set; }
        public string TextError { get; set; }
        /// <summary>
        /// Public field with a fixed default colour; Json.NET still writes it into ErrorsJson even
        /// though it is not a property.
        /// </summary>
        public string Color = "red";
    }
}
