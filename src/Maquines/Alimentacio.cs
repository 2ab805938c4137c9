/*
 * Builds report data for a machine with two lines (L1, L2) and four scanners over a time window.
 * It reads state rows from a SQL table named after the machine and turns their raw counters into
 * running totals. From those rows it derives merged alarms, cadences, no-read statistics and OEE
 * inputs. ObtenirInfoMaquina, or its mail variant ObtenirInfoMaquinaCorreus, runs the steps in a
 * fixed order; every step reads or rewrites the shared Estats list and the inherited Inici/Final
 * window, so later steps depend on earlier ones. The results are serialized to JSON strings, and
 * GenerarPDF or GenerarPDFAPI lay the same data out as an A4 report.
 */
using IoT_Web;
using IoT_Web.Controllers.Settings;
using IoT_Web.Maquines;
using IoT_Web.OEE;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;

/// <summary>
/// Inherits from Maquina, which supplies the members used here but not declared here: Inici, Final,
/// Nom, ConexioStr, the Infos dictionaries, Cadencies, DadesGeneriques and the JSON string
/// properties.
/// </summary>
public class Alimentacio : IoT_Web.Maquines.Maquina
{
    /// <summary>
    /// Fixed at 4 because reflection builds the names TotalsNoRead_{i} and TotalsGoodRead_{i}, and
    /// EstatAlimentacio has only those four numbered properties. A larger value would make
    /// GetProperty return null and the following GetValue call would throw.
    /// </summary>
    public int NumScanners { get => 4; }
    /// <summary>
    /// Rows for the window in ascending Inici order, filled by ObtenirLlistaEstatsBD. The first
    /// row's counters are zeroed; every later non-zero state passes through
    /// CalcularProductesTotals, so the counters are not the raw column values.
    /// </summary>
    public List<EstatAlimentacio> Estats { get; set; }

    /// <summary>
    /// One entry per alarm run. Consecutive rows with the same AlarmaId, where each row starts
    /// exactly when the previous one ends, are merged into one entry.
    /// </summary>
    public List<AlarmaAlimentacio> Alarmes { get; set; }

    /// <summary>
    /// After ObtenirEstatsFrequents runs, holds at most six states, ranked by their share of the
    /// window duration.
    /// </summary>
    public List<EstadistiquesEstat> EstatsFrequents { get; set; }
    /// <summary>
    /// Holds at most six alarm ids ranked by count, plus an "others" entry when more than six
    /// distinct ids occurred.
    /// </summary>
    public List<EstadistiquesAlarma> AlarmesFrequents { get; set; }

    /// <summary>
    /// On the screen path, holds two entries per scanner (not read and read). On the mail path,
    /// holds one entry per numbered no-read counter.
    /// </summary>
    public List<EstadistiquesNoRead> EstadistiquesNoReads { get; set; }

    /// <summary>
    /// Holds exactly two entries: boxes read OK and boxes not read, each as a share of the last
    /// row's CaixesTotals.
    /// </summary>
    public List<EstadistiquesNoRead> PercentatgesNoReads { get; set; }

    /// <summary>
    /// Green "running" segments and red "error" segments in time order, built by ObtenirNoReads,
    /// covering Inici to Final without gaps.
    /// </summary>
    public List<EstatMaquina> LlistaNoReads { get; set; }

    /// <summary>
    /// Scanner names keyed by ID, read from Info_{Nom}_Escaners. Every lookup checks ContainsKey
    /// first and falls back to the scanner number.
    /// </summary>
    public Dictionary<int, Escaner> Escaners { get; set; }

    /// <summary>
    /// One bucket per hour, or per minute when the window is shorter than an hour, holding the
    /// products made on that line in the bucket.
    /// </summary>
    public List<Cadencia> CadenciesPerHoraL1 { get; set; }
    public List<Cadencia> CadenciesPerHoraL2 { get; set; }

    public string LlistaNoReadsJson { get; set; }

    public string PercentatgeNoReadsJson { get; set; }

    /// <summary>
    /// Creates every collection up front. Later Add calls, Count checks and JSON serialization then
    /// work on an empty list instead of null, even when the query returns no rows.
    /// </summary>
    public Alimentacio()
    {
      
        Estats = new List<EstatAlimentacio>();
        Alarmes = new List<AlarmaAlimentacio>();
        EstatsFrequents = new List<EstadistiquesEstat>();
        AlarmesFrequents = new List<EstadistiquesAlarma>();
        EstadistiquesNoReads = new List<EstadistiquesNoRead>();
        PercentatgesNoReads = new List<EstadistiquesNoRead>();
        LlistaNoReads = new List<EstatMaquina>();
        Escaners = new Dictionary<int, Escaner>();
        CadenciesPerHoraL1 = new List<Cadencia>();
        CadenciesPerHoraL2 = new List<Cadencia>();

    }

    /// <summary>
    /// torn 0 loads the whole window; any other value restricts rows to that shift's time of day
    /// (see CrearQuery). Scanner names and machine properties load before the rows. Every derived
    /// step runs only when at least one row came back, because most of them call First(), Last() or
    /// Max() on Estats, which throw on an empty list. With no rows, the JSON properties are left
    /// unassigned and the lists stay empty.
    /// </summary>
    public void ObtenirInfoMaquina(int torn)
    {
        ObtenirInformacioGenerica();
        ObtenirInfoEscaners();
        ObtenirPropietatsMaquina();

        ObtenirLlistaEstatsBD(CrearQuery(torn));

        if (Estats.Count > 0)
        {

            // Clipping comes first so that durations used for state shares, cadences and OEE cover
            // only the requested window.
            CorregirEstatsTallats();
            ObtenirColorProductes();
            ObtenirAlarmes();
            // ObtenirLlistaCadencia fills Cadencies, which CalcularDadesGenerals reads further
            // down, so this call must stay ahead of it.
            ObtenirLlistaCadencia();
            ObtenirCadenciaPerHora();

            // Shorter windows are bucketed by minute so the chart gets more than one point. For
            // example, a 40-minute window gives up to 40 buckets instead of a single hourly one.
            if ((Final - Inici).TotalHours < 1)
            {
                ObtenirCadenciaPerMinutPerLinia();
            }
            else
            {
                ObtenirCadenciaPerHoraPerLinia();
            }

            ObtenirEstatsFrequents();
            ObtenirAlarmesFrequents();

            // Per-scanner statistics and overall percentages both compare the last row's counters
            // against the first row's, so both depend on the loading and clipping done above.
            ObtenirEstadistiquesNoReads();
            ObtenirPercentatgesNoReads();
            CalcularDadesGenerals();
            // OEE reads Alarmes and the state durations, so it runs after ObtenirAlarmes and
            // CorregirEstatsTallats.
            ObtenirOEE();
            ObtenirNoReads();

            EstatsJson = JsonConvert.SerializeObject(Estats);
            AlarmesJson = JsonConvert.SerializeObject(Alarmes);
            CadenciesJson = JsonConvert.SerializeObject(Cadencies);
            CadenciesPerHoraJson = JsonConvert.SerializeObject(CadenciesPerHora);
        }
    }

    private void ObtenirCadenciaPerHoraPerLinia()
    {
        // Grouping by date and hour keeps the same hour on different days apart. ToLookup keeps
        // groups in first-seen order, and Estats is ordered by Inici, so buckets come out in time
        // order. For example, rows starting at 08:10, 08:50 and 09:05 give a bucket 08:00–09:00
        // holding the first two rows' sum and a bucket 09:00–10:00 holding the third.
        var agrupatPerHora = Estats.ToLookup(x => new { x.Inici.Date, x.Inici.Hour });

        foreach (var g in agrupatPerHora)
        {
            // Lookup groups are never empty, so FirstOrDefault always returns a row here.
            var inici = g.FirstOrDefault().Inici;
            // Truncates the first row's start to the whole hour. For example, 08:10:37 becomes
            // 08:00:00, and the bucket ends one hour later.
            var iniciHora = new DateTime(inici.Year, inici.Month, inici.Day, inici.Hour, 0, 0);

            var cad = new Cadencia()
            {
                Inici = iniciHora,
                Valor = Convert.ToDouble(g.Sum(e => e.ProductesFabricatsEstatL1)),
                Final = iniciHora.AddHours(1)
            };
            CadenciesPerHoraL1.Add(cad);

            cad = new Cadencia()
            {
                Inici = iniciHora,
                Valor = Convert.ToDouble(g.Sum(e => e.ProductesFabricatsEstatL2)),
                Final = iniciHora.AddHours(1)

            };
            CadenciesPerHoraL2.Add(cad);
        }

        // Adds a single zero point at the current time when no bucket was produced, so consumers
        // of the list always find at least one element.
        if(CadenciesPerHoraL1.Count() <1)

        {
            CadenciesPerHoraL1.Add(new Cadencia()
            {
                Inici = DateTime.Now,
                Final = DateTime.Now,
                Valor = 0
            });
        }

        if (CadenciesPerHoraL2.Count() < 1)

        {
            CadenciesPerHoraL2.Add(new Cadencia()
            {
                Inici = DateTime.Now,
                Final = DateTime.Now,
                Valor = 0
            });
        }

    }

    private void ObtenirCadenciaPerMinutPerLinia()
    {
        // The key is the minute value alone. Each bucket takes its date and hour from its first
        // row, and its start time is truncated to the whole minute.
        var agrupatPerHora = Estats.ToLookup(x => new { x.Inici.Minute });

        foreach (var g in agrupatPerHora)
        {
            var inici = g.FirstOrDefault().Inici;
            var iniciHora = new DateTime(inici.Year, inici.Month, inici.Day, inici.Hour, inici.Minute, 0);

            var cad = new Cadencia()
            {
                Inici = iniciHora,
                Valor = Convert.ToDouble(g.Sum(e => e.ProductesFabricatsEstatL1)),
                Final = iniciHora.AddHours(1)
            };
            CadenciesPerHoraL1.Add(cad);

            cad = new Cadencia()
            {
                Inici = iniciHora,
                Valor = Convert.ToDouble(g.Sum(e => e.ProductesFabricatsEstatL2)),
                Final = iniciHora.AddHours(1)

            };
            CadenciesPerHoraL2.Add(cad);
        }

        if (CadenciesPerHoraL1.Count() < 1)

        {
            CadenciesPerHoraL1.Add(new Cadencia()
            {
                Inici = DateTime.Now,
                Final = DateTime.Now,
                Valor = 0
            });
        }

        if (CadenciesPerHoraL2.Count() < 1)

        {
            CadenciesPerHoraL2.Add(new Cadencia()
            {
                Inici = DateTime.Now,
                Final = DateTime.Now,
                Valor = 0
            });
        }

    }

    /// <summary>
    /// Builds a timeline with no gaps. Every row with any scanner flag set becomes a red segment,
    /// and the time between those rows becomes green. For example, in a window 08:00–09:00 with
    /// no-read rows 08:10–08:12 and 08:30–08:31, the result is: green 08:00–08:10, red 08:10–08:12,
    /// green 08:12–08:30, red 08:30–08:31, green 08:31–09:00.
    /// </summary>
    private void ObtenirNoReads()
    {
        var noRead = Estats.Where(x => x.ScannerNoRead_1 || x.ScannerNoRead_2 || x.ScannerNoRead_3 || x.ScannerNoRead_4).ToList();

        if(noRead.Count == 0)
        {
            // With no flagged rows the whole window is one green segment. Its video link starts 30
            // seconds before the first row, like the links built at load time.
            LlistaNoReads.Add(AfegirEstatFuncionant(Inici, Final, Final - Inici, EnllacAxxonBase + Estats.FirstOrDefault().Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss")));
        }
        else
        {
            foreach (var e in noRead)
            {

                if (LlistaNoReads.Count == 0)
                {
                    // Adds a leading green segment only when the first no-read starts after the
                    // window start. A row clipped to Inici gets no zero-length lead.
                    if (Inici < e.Inici)
                    {
                        LlistaNoReads.Add(AfegirEstatFuncionant(Inici, e.Inici, e.Inici - Inici, EnllacAxxonBase + Inici.ToString("yyyy;MM;dd;HH;mm;ss")));

                    }
                    LlistaNoReads.Add(AfegirEstatError(e.Inici, e.Final, e.Final - e.Inici, EnllacAxxonBase + e.Inici.ToString("yyyy;MM;dd;HH;mm;ss"), RetornNomScannerNoRead(e)));
                }
                else
                {
                    // Every later flagged row is preceded by a green segment from the previous
                    // segment's end. When two flagged rows touch, that green segment has zero
                    // duration.
                    var element = LlistaNoReads.LastOrDefault();

                    LlistaNoReads.Add(AfegirEstatFuncionant(element.Final, e.Inici, e.Inici - element.Final, EnllacAxxonBase + element.Final.ToString("yyyy;MM;dd;HH;mm;ss")));
                    LlistaNoReads.Add(AfegirEstatError(e.Inici, e.Final, e.Final - e.Inici, EnllacAxxonBase + e.Inici.ToString("yyyy;MM;dd;HH;mm;ss"), RetornNomScannerNoRead(e)));

                }

            }
            // Closes the timeline with a green segment up to Final when the last red segment ends
            // before it.
            var el = LlistaNoReads.LastOrDefault();

            if (Final > el.Final)
            {
                LlistaNoReads.Add(AfegirEstatFuncionant(el.Final, Final, Final - el.Final, EnllacAxxonBase + el.Final.ToString("yyyy;MM;dd;HH;mm;ss")));

            }

        }
        LlistaNoReadsJson = JsonConvert.SerializeObject(LlistaNoReads);


    }

    /// <summary>
    /// Checks the flags in order 1 to 4 and reports only the first one set. For example, a row with
    /// scanners 2 and 3 both flagged is labelled with scanner 2. The configured name is used when
    /// Escaners has the key; otherwise the number is returned as text.
    /// </summary>
    private string RetornNomScannerNoRead(EstatAlimentacio estat)
    {
        if (estat.ScannerNoRead_1 == true)
        {
            if (Escaners.ContainsKey(1))
            {
                return Escaners[1].Nom;
            }
            return "1";
        }
        else if (estat.ScannerNoRead_2 == true)
        {
            if (Escaners.ContainsKey(2))
            {
                return Escaners[2].Nom;
            }
            return "2";

        }
        else if (estat.ScannerNoRead_3 == true)
        {
            if (Escaners.ContainsKey(3))
            {
                return Escaners[3].Nom;
            }
            return "3";

        }
        else if (estat.ScannerNoRead_4 == true)
        {

            if (Escaners.ContainsKey(4))
            {
                return Escaners[4].Nom;
            }
            return "4";

        }
        // Reached only when no flag is set. ObtenirNoReads calls this method only for rows that
        // have at least one flag.
        return "Unknown scanner";
    }

    /// <summary>
    /// Creates the green "running" segment with ids 0 but does not add it anywhere; the caller
    /// appends it to LlistaNoReads.
    /// </summary>
    private EstatMaquina AfegirEstatFuncionant(DateTime inici, DateTime final, TimeSpan duracio, string enllacVideo)
    {
        var estat = new EstatMaquina()
        {
            Info = "En funcionament",
            Estat = "Funcionant",
            EstatId = 0,
            InfoId = 0,
            Color = "green",
            Inici = inici,
            Final = final,
            Duracio = duracio,
            EnllacVideo = enllacVideo,
            Visible = true
        };

        return estat;
    }


    /// <summary>
    /// Creates the red segment with EstatId and InfoId 1. Its Info text names the scanner returned
    /// by RetornNomScannerNoRead.
    /// </summary>
    private EstatMaquina AfegirEstatError(DateTime inici, DateTime final, TimeSpan duracio, string enllacVideo, string escanner)
    {var estat = new EstatMaquina()
        {
            Info = "No read in " + escanner,
            Estat = "Error",
            EstatId = 1,
            InfoId =1,
            Color = "red",
            Inici = inici,
            Final = final,
            Duracio = duracio,
            EnllacVideo = enllacVideo,
            Visible = true
        };

        return estat;
    }

    /// <summary>
    /// Averages only cadence entries with Valor above zero, so idle intervals do not pull the mean
    /// down. The hourly figure is the rounded per-minute mean times 60. For example, values 10, 0
    /// and 20 give 15/min and 900/hour.
    /// </summary>
    private void CalcularDadesGenerals()
    {

        var cadencies = Cadencies.Where(x => x.Valor > 0).ToList();


        if (cadencies.Count() > 0)
        {
            DadesGeneriques.CadenciaMitjaDouble = Math.Round(cadencies.Average(x => x.Valor), 2);
            DadesGeneriques.CadenciaMitja = DadesGeneriques.CadenciaMitjaDouble.ToString();
        }
        else
        {
            DadesGeneriques.CadenciaMitja = "0";
            DadesGeneriques.CadenciaMitjaDouble = 0;
        }
        // The unit suffix is appended after both branches, so the zero case reads "0/min".
        DadesGeneriques.CadenciaMitja += "/min";

        DadesGeneriques.CadenciaMitjaPerHoraDouble = DadesGeneriques.CadenciaMitjaDouble * 60;
        // The hourly text is built from the double without formatting, so a mean such as 12.35/min
        // shows as 741/hour.
        DadesGeneriques.CadenciaMitjaPerHora = DadesGeneriques.CadenciaMitjaPerHoraDouble + "/hour";
    }


    /// <summary>
    /// Runs a shorter sequence than ObtenirInfoMaquina: it loads no scanner names, no hourly
    /// cadence and no no-read timeline. magatzem is the number of numbered no-read counters to
    /// include (1 to 4). General figures come from the four-argument CalcularDadesGenerals overload
    /// rather than the local one.
    /// </summary>
    public void ObtenirInfoMaquinaCorreus(int torn, int magatzem)
    {
        ObtenirInformacioGenerica();
        ObtenirLlistaEstatsBD(CrearQuery(torn));

        if (Estats.Count > 0)
        {

            CorregirEstatsTallats();
            ObtenirColorProductes();
            ObtenirAlarmes();
            ObtenirLlistaCadencia();
            ObtenirEstatsFrequents();
            ObtenirAlarmesFrequents();
            ObtenirEstadistiquesMagatzemCorreu(magatzem);
            // Converts to new lists of the same objects, viewed as base types, for the overload.
            // The box total passed is the last row's CaixesTotals.
            CalcularDadesGenerals(Estats.ConvertAll(x => (EstatMaquina)x),
                            EstatsFrequents.ConvertAll(x => (EstadistiquesEstat)x),
                        Estats.Last().CaixesTotals, Cadencies.ConvertAll(x => (Cadencia)x));
            ObtenirOEE();

            EstatsJson = JsonConvert.SerializeObject(Estats);
            AlarmesJson = JsonConvert.SerializeObject(Alarmes);
            CadenciesJson = JsonConvert.SerializeObject(Cadencies);

        }
    }

    /// <summary>
    /// Runs two separate calculations on the same rows. _calculOEE is replaced in between, so after
    /// this call it holds the internal calculation, and each result is kept in its own property.
    /// </summary>
    public void ObtenirOEE()
    {
        _calculOEE = new CalculOEE(ObtenirDadesOEE());
        _calculOEE.CalcularOEE();
        OeeGeneral = _calculOEE.Resultats;

        _calculOEE = new CalculOEE(ObtenirDadesOEEIntern());
        _calculOEE.CalcularOEEIntern();
        OeeIntern = _calculOEE.Resultats;
    }

    /// <summary>
    /// Available time is the seconds spent in states 3, 4, 5 and 6. Execute time is state 4 only,
    /// in minutes. Rejected products are fixed at 0, and the total is the highest CaixesTotals. For
    /// example, a 3600 s window with state 4 for 2400 s, state 1 for 900 s and state 6 for 300 s
    /// gives TempsDisponible 2700 and TempsExecute 40.
    /// </summary>
    public DadesCalculOEE ObtenirDadesOEE()
    {
        var dades = new DadesCalculOEE();

        dades.DuracioTotal = (Final - Inici).TotalSeconds;
        dades.TempsDisponible = Estats.Where(e => e.EstatId == 4 || e.EstatId == 5 || e.EstatId == 6 || e.EstatId == 3).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
        dades.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
        dades.NAlarmes = Alarmes.Count();
        dades.ProductesTotals = Estats.Max(e => e.CaixesTotals);
        dades.ProductesRebutjats = 0;
        dades.CapaitatProductiva = CapacitatProductiva;

        return dades;
    }

    /// <summary>
    /// Here available time is the whole window minus the time in state 6. With the same example
    /// (3600 s, of which 300 s in state 6), TempsDisponible is 3300, while the general calculation
    /// gives 2700.
    /// </summary>
    public DadesCalculOEE ObtenirDadesOEEIntern()
    {
        var dades = new DadesCalculOEE();

        dades.DuracioTotal = (Final - Inici).TotalSeconds;
        dades.TempsDisponible = dades.DuracioTotal - Estats.Where(e => e.EstatId == 6).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
        dades.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
        dades.NAlarmes = Alarmes.Count();
        dades.ProductesTotals = Estats.Max(e => e.CaixesTotals);
        dades.ProductesRebutjats = 0;
        dades.CapaitatProductiva = CapacitatProductiva;

        return dades;
    }

    /// <summary>
    /// Passes the distinct product ids to AssignarColorProducte, then copies each row's colour from
    /// InfosProductes. The dictionary indexer throws KeyNotFoundException for any id that has no
    /// entry there.
    /// </summary>
    private void ObtenirColorProductes()
    {
        AssignarColorProducte(Estats.GroupBy(e => e.ProducteId)
                   .Select(g => g.Key)
                   .ToList());

        foreach (var e in Estats)
        {
            e.ColorProducte = InfosProductes[e.ProducteId].Color;
        }
    }

    /// <summary>
    /// Whole-window query: selects rows that start or end after Inici and also start or end before
    /// Final, ordered by Inici. Rows straddling a boundary are included and clipped later by
    /// CorregirEstatsTallats. With a shift, the CTE adds the time-of-day part of Inici and filters
    /// on it.
    /// </summary>
    private string CrearQuery(int torn)
    {
        if (torn != 0)
        {
            TimeSpan iniciTorn, finalTorn;

            // IntervalTorn returns the shift start as a time of day and supplies the shift end
            // through the out parameter.
            iniciTorn = sessio.IntervalTorn(torn, out finalTorn);

            DateTime temp = Final;

            // An end earlier than the start means the shift crosses midnight, so the upper date
            // bound moves one day later to include the morning part.
            if (finalTorn < iniciTorn)
            {
                temp = temp.AddDays(1);
            }

            return "WITH CTE AS " +
           "(SELECT *, cast(Inici as time)[temps] FROM " + Nom +
           " WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") +
           "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) AND " +
           "(Inici <= Convert(datetime, '" + temp.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR " +
           "Final <= Convert(datetime, '" + temp.ToString("yyyy-MM-dd HH:mm:ss") +
           "', 120))) " + "SELECT *, cast(Inici as time)[temps] FROM CTE WHERE [temps] >= '"
           + iniciTorn.ToString() + "' " + (iniciTorn <= finalTorn ? "AND" : "OR") + " [temps] <= '" + finalTorn.ToString() + "' ORDER BY Inici";
        }
        else
        {
            return "SELECT * FROM " + Nom +
           " WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") +
           "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) AND " +
           "(Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR " +
           "Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) ORDER BY Inici";

        }

    }

    /// <summary>
    /// The bool/int pairs hold one piece of state per counter: n1/n2 for the line totals, v1–v4 for
    /// no-reads and v5–v8 for good reads. The first row seeds them, and each later row passes them
    /// by ref to CalcularProductesTotals, so their values carry over from row to row.
    /// </summary>
    private void ObtenirLlistaEstatsBD(string query)
    {
        bool v1_bool = false, v2_bool = false, v3_bool = false, v4_bool = false, v5_bool = false, v6_bool = false, v7_bool = false, v8_bool = false;
        bool n1_bool = false, n2_bool = false;
        int v1_int = 0, v2_int = 0, v3_int = 0, v4_int = 0, v5_int = 0, v6_int = 0, v7_int = 0, v8_int = 0;
        int n1_int = 0, n2_int = 0;

        // The using blocks close the connection and dispose the adapter even when Fill or a cast
        // throws.
        using (SqlConnection conn = new SqlConnection(ConexioStr))
        {
            conn.Open();
            using (SqlDataAdapter sda = new SqlDataAdapter(query, conn))
            {
                DataTable dt = new DataTable();

                sda.Fill(dt);

                foreach (DataRow dr in dt.Rows)
                {
                    // Field<T> throws on DBNull or on a type mismatch. These columns must
                    // therefore be non-null and match the CLR types exactly: tinyint to byte,
                    // smallint to short, bit to bool, time to TimeSpan.
                    var estat = new EstatAlimentacio()
                    {
                        Inici = dr.Field<DateTime>("Inici"),
                        Duracio = dr.Field<TimeSpan>("Duracio"),
                        Final = dr.Field<DateTime>("Final"),
                        EstatId = dr.Field<byte>("EstatId"),
                        InfoId = dr.Field<short>("InfoId"),
                        AlarmaId = dr.Field<short>("AlarmaId"),
                        ScannerNoRead_1 = dr.Field<bool>("ScannerNoRead_1"),
                        ScannerNoRead_2 = dr.Field<bool>("ScannerNoRead_2"),
                        ScannerNoRead_3 = dr.Field<bool>("ScannerNoRead_3"),
                        ScannerNoRead_4 = dr.Field<bool>("ScannerNoRead_4"),
                        Visible = true,

                    };

                    // The video link points 30 seconds before the state starts, formatted as
                    // semicolon-separated date and time parts.
                    estat.EnllacVideo = EnllacAxxonBase + estat.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss");
                    // State ids with no entry in InfosEstats keep a null name and colour instead
                    // of throwing.
                    if (InfosEstats.ContainsKey(estat.EstatId))
                    {
                        estat.Estat = InfosEstats[estat.EstatId].Nom;
                        estat.Color = InfosEstats[estat.EstatId].Color;
                    }

                    if (InfosDescripcions.ContainsKey(estat.InfoId))
                    {
                        estat.Info = InfosDescripcions[estat.InfoId].Descripcio;
                    }

                    // Counter columns may be null. A null leaves the property at 0; otherwise the
                    // unboxing cast requires an SQL int column.
                    if (dr["CaixesTotals_L1"] != DBNull.Value)
                    {
                        estat.CaixesTotals_L1 = (int)dr["CaixesTotals_L1"];
                    }

                    if (dr["CaixesTotals_L2"] != DBNull.Value)
                    {
                        estat.CaixesTotals_L2 = (int)dr["CaixesTotals_L2"];
                    }

                    if (dr["TotalNoReads_E1"] != DBNull.Value)
                    {
                        estat.TotalsNoRead_1 = (int)dr["TotalNoReads_E1"];
                    }

                    if (dr["TotalNoReads_E2"] != DBNull.Value)
                    {
                        estat.TotalsNoRead_2 = (int)dr["TotalNoReads_E2"];
                    }

                    if (dr["TotalNoReads_E3"] != DBNull.Value)
                    {
                        estat.TotalsNoRead_3 = (int)dr["TotalNoReads_E3"];
                    }

                    if (dr["TotalNoReads_E4"] != DBNull.Value)
                    {
                        estat.TotalsNoRead_4 = (int)dr["TotalNoReads_E4"];
                    }

                    if (dr["TotalGoodReads_1"] != DBNull.Value)
                    {
                        estat.TotalsGoodRead_1 = (int)dr["TotalGoodReads_1"];
                    }

                    if (dr["TotalGoodReads_2"] != DBNull.Value)
                    {
                        estat.TotalsGoodRead_2 = (int)dr["TotalGoodReads_2"];
                    }


                    if (dr["TotalGoodReads_3"] != DBNull.Value)
                    {
                        estat.TotalsGoodRead_3 = (int)dr["TotalGoodReads_3"];
                    }

                    if (dr["TotalGoodReads_4"] != DBNull.Value)
                    {
                        estat.TotalsGoodRead_4 = (int)dr["TotalGoodReads_4"];
                    }

                    // Flag columns may be null; a null leaves the flag false.
                    if (dr["NoBox_L1"] != DBNull.Value)
                    {
                        estat.NoBox_L1 = (bool)dr["NoBox_L1"];
                    }

                    if (dr["NoBox_L2"] != DBNull.Value)
                    {
                        estat.NoBox_L2 = (bool)dr["NoBox_L2"];
                    }


                    if (dr["StockSignal_L1"] != DBNull.Value)
                    {
                        estat.StockSignal_L1 = (bool)dr["StockSignal_L1"];
                    }

                    if (dr["StockSignal_L2"] != DBNull.Value)
                    {
                        estat.StockSignal_L2 = (bool)dr["StockSignal_L2"];
                    }

                    if (Estats.Count() > 0)//Si hi ha un estat previ
                    {
                        // Rows with state 0 copy every counter from the previous row and record
                        // zero production. Their raw counters are never passed to
                        // CalcularProductesTotals, so the carried-over state is left unchanged.
                        if (!estat.EstatId.Equals(0))//Els valors del zero estan malament
                        {
                            // Each call receives the previous row's value, this row's raw value
                            // and that counter's own state pair. The pairs must not be swapped
                            // between counters.
                            estat.CaixesTotals_L1 = CalcularProductesTotals(Estats.Last().CaixesTotals_L1, estat.CaixesTotals_L1, ref n1_bool, ref n1_int);
                            estat.CaixesTotals_L2 = CalcularProductesTotals(Estats.Last().CaixesTotals_L2, estat.CaixesTotals_L2, ref n2_bool, ref n2_int);
                            estat.TotalsNoRead_1 = CalcularProductesTotals(Estats.Last().TotalsNoRead_1, estat.TotalsNoRead_1, ref v1_bool, ref v1_int);
                            estat.TotalsNoRead_2 = CalcularProductesTotals(Estats.Last().TotalsNoRead_2, estat.TotalsNoRead_2, ref v2_bool, ref v2_int);
                            estat.TotalsNoRead_3 = CalcularProductesTotals(Estats.Last().TotalsNoRead_3, estat.TotalsNoRead_3, ref v3_bool, ref v3_int);
                            estat.TotalsNoRead_4 = CalcularProductesTotals(Estats.Last().TotalsNoRead_4, estat.TotalsNoRead_4, ref v4_bool, ref v4_int);
                            estat.TotalsGoodRead_1 = CalcularProductesTotals(Estats.Last().TotalsGoodRead_1, estat.TotalsGoodRead_1, ref v5_bool, ref v5_int);
                            estat.TotalsGoodRead_2 = CalcularProductesTotals(Estats.Last().TotalsGoodRead_2, estat.TotalsGoodRead_2, ref v6_bool, ref v6_int);
                            estat.TotalsGoodRead_3 = CalcularProductesTotals(Estats.Last().TotalsGoodRead_3, estat.TotalsGoodRead_3, ref v7_bool, ref v7_int);
                            estat.TotalsGoodRead_4 = CalcularProductesTotals(Estats.Last().TotalsGoodRead_4, estat.TotalsGoodRead_4, ref v8_bool, ref v8_int);


                            // The box total is always the sum of the two line totals after
                            // adjustment.
                            estat.CaixesTotals = estat.CaixesTotals_L1 + estat.CaixesTotals_L2;

                            // Production for this row is the increase over the previous row. For
                            // example, previous L1=100, L2=50 and current L1=104, L2=53 give L1 4,
                            // L2 3 and a combined 7.
                            estat.ProductesFabricatsEstat = estat.CaixesTotals_L1 - Estats.Last().CaixesTotals_L1 + (estat.CaixesTotals_L2 - Estats.Last().CaixesTotals_L2);
                            estat.ProductesFabricatsEstatL1 = estat.CaixesTotals_L1 - Estats.Last().CaixesTotals_L1;
                            estat.ProductesFabricatsEstatL2 = estat.CaixesTotals_L2 - Estats.Last().CaixesTotals_L2;
                        }
                        else
                        {
                            estat.ProductesFabricatsEstat = 0;
                            estat.ProductesFabricatsEstatL1 = 0;
                            estat.ProductesFabricatsEstatL2 = 0;

                            estat.CaixesTotals = Estats.Last().CaixesTotals;
                            estat.CaixesTotals_L1 = Estats.Last().CaixesTotals_L1;
                            estat.CaixesTotals_L2 = Estats.Last().CaixesTotals_L2;

                            estat.TotalsNoRead_1 = Estats.Last().TotalsNoRead_1;
                            estat.TotalsNoRead_2 = Estats.Last().TotalsNoRead_2;
                            estat.TotalsNoRead_3 = Estats.Last().TotalsNoRead_3;
                            estat.TotalsNoRead_4 = Estats.Last().TotalsNoRead_4;

                            estat.TotalsGoodRead_1 = Estats.Last().TotalsGoodRead_1;
                            estat.TotalsGoodRead_2 = Estats.Last().TotalsGoodRead_2;
                            estat.TotalsGoodRead_3 = Estats.Last().TotalsGoodRead_3;
                            estat.TotalsGoodRead_4 = Estats.Last().TotalsGoodRead_4;
                        }

                    }
                    else
                    {
                        // On the first row, every positive raw counter is stored as that counter's
                        // starting value with its flag set. Then all counters and production are
                        // set to zero, so the window's totals start at 0.
                        if (estat.CaixesTotals_L1 > 0)
                        {
                            n1_bool = true;
                            n1_int = estat.CaixesTotals_L1;
                        }
                        if (estat.CaixesTotals_L2 > 0)
                        {
                            n2_bool = true;
                            n2_int = estat.CaixesTotals_L2;
                        }
                        if (estat.TotalsNoRead_1 > 0)
                        {
                            v1_bool = true;
                            v1_int = estat.TotalsNoRead_1;
                        }
                        if (estat.TotalsNoRead_2 > 0)
                        {
                            v2_bool = true;
                            v2_int = estat.TotalsNoRead_2;
                        }
                        if (estat.TotalsNoRead_3 > 0)
                        {
                            v3_bool = true;
                            v3_int = estat.TotalsNoRead_3;
                        }
                        if (estat.TotalsNoRead_4 > 0)
                        {
                            v4_bool = true;
                            v4_int = estat.TotalsNoRead_4;
                        }
                        if (estat.TotalsGoodRead_1 > 0)
                        {
                            v5_bool = true;
                            v5_int = estat.TotalsGoodRead_1;
                        }
                        if (estat.TotalsGoodRead_2 > 0)
                        {
                            v6_bool = true;
                            v6_int = estat.TotalsGoodRead_2;
                        }
                        if (estat.TotalsGoodRead_3 > 0)
                        {
                            v7_bool = true;
                            v7_int = estat.TotalsGoodRead_3;
                        }
                        if (estat.TotalsGoodRead_4 > 0)
                        {
                            v8_bool = true;
                            v8_int = estat.TotalsGoodRead_4;
                        }

                        estat.ProductesFabricatsEstat = 0;
                        estat.ProductesFabricatsEstatL1 = 0;
                        estat.ProductesFabricatsEstatL2 = 0;

                        estat.CaixesTotals = 0;
                        estat.CaixesTotals_L1 = 0;
                        estat.CaixesTotals_L2 = 0;

                        estat.TotalsNoRead_1 = 0;
                        estat.TotalsNoRead_2 = 0;
                        estat.TotalsNoRead_3 = 0;
                        estat.TotalsNoRead_4 = 0;

                        estat.TotalsGoodRead_1 = 0;
                        estat.TotalsGoodRead_2 = 0;
                        estat.TotalsGoodRead_3 = 0;
                        estat.TotalsGoodRead_4 = 0;
                    }


                    // Rows are appended in query order (ascending Inici). Estats.Last() above is
                    // therefore always the previous row.
                    Estats.Add(estat);
                }
            }
        }

    }

    /// <summary>
    /// Fills Escaners from the ID and Nom columns. Dictionary.Add throws on a repeated ID, so the
    /// table must hold unique IDs and this method must run only once per instance.
    /// </summary>
    private void ObtenirInfoEscaners()
    {
        string query = "SELECT * FROM Info_" + Nom + "_Escaners";
        using (SqlConnection conn = new SqlConnection(ConexioStr))
        {
            using (SqlCommand cmd = new SqlCommand(query, conn))
            {

                conn.Open();

                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    var escaner = new Escaner()
                    {
                        Id = (int)reader["ID"],
                        Nom = (string)reader["Nom"]
                    };
                    Escaners.Add(escaner.Id, escaner);

                }
            }
        }
    }

    /// <summary>
    /// Needs a non-empty Estats, since First() throws otherwise. Only the first start and the last
    /// end are moved to the window bounds, and their durations are recomputed. For example, with
    /// Inici 08:00, a first row 07:50–08:05 becomes 08:00–08:05 lasting 5 minutes.
    /// </summary>
    private void CorregirEstatsTallats()
    {
        if (Estats.First().Inici < Inici)
        {
            Estats.First().Inici = Inici;

            Estats.First().Duracio = Estats.First().Final - Estats.First().Inici;

        }

        if (Estats.Last().Final > Final)
        {
            Estats.Last().Final = Final;

            Estats.Last().Duracio = Estats.Last().Final - Estats.Last().Inici;
        }
    }

    /// <summary>
    /// Sums time per EstatId and expresses it as a percentage of the window, rounded to 2 decimals.
    /// For example, 900 s in a 3600 s window gives 25. Ids missing from InfosEstats get an empty
    /// name and no colour.
    /// </summary>
    private void ObtenirEstatsFrequents()
    {

        TimeSpan totalDuracio = Final - Inici;

        var agrupatEstats = Estats.GroupBy(e => e.EstatId);

        foreach (var g in agrupatEstats)
        {
            var estatFrequent = new EstadistiquesEstat()
            {
                Duracio = TimeSpan.FromSeconds(g.Sum(e => e.Duracio.TotalSeconds)),
                EstatId = g.Key,
            };

            if (InfosEstats.ContainsKey(estatFrequent.EstatId))
            {
                estatFrequent.Estat = InfosEstats[estatFrequent.EstatId].Nom;
                estatFrequent.Color = InfosEstats[estatFrequent.EstatId].Color;
            }
            else
            {
                estatFrequent.Estat = "";
            }

            estatFrequent.Percentatge = (estatFrequent.Duracio.TotalMilliseconds / totalDuracio.TotalMilliseconds) * 100;
            estatFrequent.Percentatge = Math.Round(estatFrequent.Percentatge, 2);

            EstatsFrequents.Add(estatFrequent);

        }
        // Replaces the list with the six largest shares; any other states are dropped rather than
        // grouped.
        EstatsFrequents = EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();

    }

    /// <summary>
    /// Sums, over the four scanners, the last row's no-read counter minus the first row's, read by
    /// property name. Because loading zeroes the first row, this equals the last row's values. For
    /// example, 3, 0, 5 and 2 give 10.
    /// </summary>
    private double ObtenirProductesTotalsMagatzem()
    {
        double productesTotals = 0;
        for (int i = 1; i <= NumScanners; i++)
        {
            string magatzemActual = string.Format("TotalsNoRead_{0}", i);

            var totalCaixesFinals = (int)Estats.Last().GetType().GetProperty(magatzemActual).GetValue(Estats.Last(), null);
            var totalCaixesIni = (int)Estats.First().GetType().GetProperty(magatzemActual).GetValue(Estats.First(), null);

            productesTotals += totalCaixesFinals - totalCaixesIni;
        }

        return productesTotals;

    }

    /// <summary>
    /// Same sum as above, but over the first almacen counters. almacen must be 1 to 4, because
    /// higher numbers name properties that do not exist.
    /// </summary>
    private double ObtenirProductesTotalsMagatzemCorreu(int almacen)
    {
        double productesTotals = 0;
        for (int i = 1; i <= almacen; i++)
        {
            string magatzemActual = string.Format("TotalsNoRead_{0}", i);

            var totalCaixesFinals = (int)Estats.Last().GetType().GetProperty(magatzemActual).GetValue(Estats.Last(), null);
            var totalCaixesIni = (int)Estats.First().GetType().GetProperty(magatzemActual).GetValue(Estats.First(), null);

            productesTotals += totalCaixesFinals - totalCaixesIni;
        }

        return productesTotals;

    }

    /// <summary>
    /// Builds, for each scanner, one red no-read entry and one green read entry, with shares of
    /// that scanner's own total. For example, 5 no-reads and 95 good reads give 5 and 95.
    /// </summary>
    private void ObtenirEstadistiquesNoReads()
    {
        var productesTotals = ObtenirProductesTotalsMagatzem();

        for (int i = 1; i <= NumScanners; i++)
        {


            var NoreadCaixes = (int)Estats.Last().GetType().GetProperty(string.Format("TotalsNoRead_{0}", i)).GetValue(Estats.Last(), null)
                - (int)Estats.First().GetType().GetProperty(string.Format("TotalsNoRead_{0}", i)).GetValue(Estats.First(), null);

            var GoodReadCaixes = (int)Estats.Last().GetType().GetProperty(string.Format("TotalsGoodRead_{0}", i)).GetValue(Estats.Last(), null)
                - (int)Estats.First().GetType().GetProperty(string.Format("TotalsGoodRead_{0}", i)).GetValue(Estats.First(), null);

            var total = NoreadCaixes + GoodReadCaixes;

            var estadistica = new EstadistiquesNoRead()
            {
                QuantitatCaixes = NoreadCaixes,
                Id = i,
                Nom = Escaners.ContainsKey(i) ? Recursos.Idioma.NoLlegits + " " + Escaners[i].Nom : Recursos.Idioma.NoLlegits + "_" + string.Format("{0}", i),
                Percentatge = Math.Round((NoreadCaixes / (double)total) * 100, 2),
                Color = "#FF0000",
                Total = total,
                TotalCaixes = total,
            };
            EstadistiquesNoReads.Add(estadistica);

            estadistica = new EstadistiquesNoRead()
            {
                QuantitatCaixes = GoodReadCaixes,
                Id = i,
                Nom = Escaners.ContainsKey(i) ? Recursos.Idioma.BenLlegits + " " + Escaners[i].Nom : Recursos.Idioma.BenLlegits + "_" + string.Format("{0}", i),
                Percentatge = Math.Round((GoodReadCaixes / (double)total) * 100, 2),
                Color = "#00FF00",
                Total = total,
                TotalCaixes = total,

            };

            EstadistiquesNoReads.Add(estadistica);

        }
        // A scanner with no reads at all in the window gives 0/0.0, which is NaN. Those entries
        // are removed here, so the list can hold fewer than eight entries.
        EstadistiquesNoReads = EstadistiquesNoReads.Where(x => !Double.IsNaN(x.Percentatge)).ToList();
    }

    /// <summary>
    /// Boxes read OK are the last row's CaixesTotals minus all no-reads. totalProductes is a
    /// double, so the divisions are floating point. For example, 200 boxes and 10 no-reads give 190
    /// (95%) and 10 (5%). With a total of 0, the percentages come out as NaN or infinity.
    /// </summary>
    private void ObtenirPercentatgesNoReads()
    {
        var caixesTotals = Estats.LastOrDefault().CaixesTotals;
        var totalProductes = ObtenirProductesTotalsMagatzem();
        var productesLlegits = caixesTotals - totalProductes;


        var estadistica = new EstadistiquesNoRead()
        {
            Id = 0,
            Nom = Recursos.Idioma.CaixesTotals + " OK",
            Color = "#FFC300",
            Percentatge = Math.Round((productesLlegits) / caixesTotals * 100, 2),
            QuantitatCaixes = (int)productesLlegits
        };

        PercentatgesNoReads.Add(estadistica);


        var estadistica2 = new EstadistiquesNoRead()
        {
            Id = 1,
            Nom = Recursos.Idioma.NoLlegits,
            Color = "#C70039",
            Percentatge = Math.Round((totalProductes / caixesTotals) * 100, 2),
            QuantitatCaixes = (int)totalProductes
        };

        PercentatgesNoReads.Add(estadistica2);

        PercentatgeNoReadsJson = JsonConvert.SerializeObject(PercentatgesNoReads);

    }

    /// <summary>
    /// Each entry is that counter's no-reads as a share of all counted no-reads, not rounded. For
    /// example, 6 and 4 give 60 and 40. The colour is taken from LlistaColors by position, so that
    /// list needs at least magatzem entries.
    /// </summary>
    private void ObtenirEstadistiquesMagatzemCorreu(int magatzem)
    {
        var productesTotals = ObtenirProductesTotalsMagatzemCorreu(magatzem);

        for (int i = 1; i <= magatzem; i++)
        {


            var NoreadCaixes = (int)Estats.Last().GetType().GetProperty(string.Format("TotalsNoRead_{0}", i)).GetValue(Estats.Last(), null)
                - (int)Estats.First().GetType().GetProperty(string.Format("TotalsNoRead_{0}", i)).GetValue(Estats.First(), null);


            var estadistica = new EstadistiquesNoRead()
            {
                QuantitatCaixes = NoreadCaixes,
                Id = i,
                Nom = Recursos.Idioma.Magatzem + string.Format("{0}", i),
                Percentatge = NoreadCaixes / productesTotals * 100,

            };
            estadistica.Color = Constants.LlistaColors[i - 1];

            EstadistiquesNoReads.Add(estadistica);
        }
    }

    /// <summary>
    /// Merges touching rows that share an alarm. For example, alarm 12 over 10:00–10:01 and again
    /// over 10:01–10:03 becomes one entry 10:00–10:03 lasting 3 minutes. ultimaAlarma starts at 0
    /// and rows with AlarmaId 0 are filtered out, so the merge branch never runs before Alarmes has
    /// an element.
    /// </summary>
    private void ObtenirAlarmes()
    {

        var dadesFiltrades = Estats.Where(e => e.AlarmaId != 0);
        int ultimaAlarma = 0;
        foreach (var e in dadesFiltrades)
        {
            var a = new AlarmaAlimentacio()
            {
                AlarmaId = e.AlarmaId,
                Inici = e.Inici,
                Duracio = e.Duracio,
                Final = e.Final,
                ProducteId = e.ProducteId,
                Producte = e.Producte ?? e.ProducteId,
                EnllacVideo = EnllacAxxonBase + e.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss"),
                Visible = true,

            };

            // Both conditions are needed: the same id separated by a gap, or a different id in
            // between, starts a new entry.
            if (a.AlarmaId == ultimaAlarma && Alarmes.Last().Final == a.Inici)
            {
                Alarmes.Last().Final = a.Final;
                Alarmes.Last().Duracio += a.Duracio;
            }
            else
            {
                ultimaAlarma = a.AlarmaId;
                // The description and component are looked up only when a new entry starts. A
                // merged run keeps the values from its first row.
                if (InfosAlarmes.ContainsKey(a.AlarmaId))
                {
                    a.Descripcio = InfosAlarmes[a.AlarmaId].Nom;
                    a.Component = InfosAlarmes[a.AlarmaId].Component;
                }
                Alarmes.Add(a);
            }

        }
    }

    /// <summary>
    /// Counts the merged alarm entries per id and gives each id's share of all entries. The top six
    /// get colours by rank. If there are more than six ids, an "others" entry takes the rest. For
    /// example, 20 alarms across 8 ids, with 16 in the top six, leave 4 in "others", about 20%.
    /// </summary>
    private void ObtenirAlarmesFrequents()
    {
        var agruparAlarmes = Alarmes.GroupBy(a => a.AlarmaId);

        foreach (var g in agruparAlarmes)
        {
            var agruparAlarmesGrop = g.ToList();

            var alarmaFrequent = new EstadistiquesAlarma()
            {
                AlarmaId = g.Key
            };

            if (InfosAlarmes.ContainsKey(alarmaFrequent.AlarmaId))
            {
                alarmaFrequent.Descripcio = InfosAlarmes[alarmaFrequent.AlarmaId].Nom;
                alarmaFrequent.Estat = InfosAlarmes[alarmaFrequent.AlarmaId].Component;
            }

            alarmaFrequent.Quantitat = agruparAlarmesGrop.Count();

            // The cast to double keeps the division from truncating; for example, 3 of 8 gives
            // 37.5 rather than 0.
            alarmaFrequent.Percentatge = Math.Round(alarmaFrequent.Quantitat / (double)Alarmes.Count() * 100, 2);


            AlarmesFrequents.Add(alarmaFrequent);
        }
       
        if(AlarmesFrequents.Count()>0)
        {
            // The list is truncated before colouring, so LlistaColorsAlarmes needs at least six
            // entries.
            AlarmesFrequents = AlarmesFrequents.OrderByDescending(a => a.Percentatge).Take(6).ToList();

            for (int i = 0; i < AlarmesFrequents.Count(); i++)
            {
                AlarmesFrequents[i].Color = Constants.LlistaColorsAlarmes[i];
            }

            // agruparAlarmes is re-enumerated here, so this counts every distinct id, not only the
            // six kept.
            if (agruparAlarmes.Count() > 6)
            {

                var alarmaFrequent = new EstadistiquesAlarma()
                {
                    AlarmaId = 0,
                    Descripcio = "*" + Recursos.Idioma.Altres,
                    Estat = "Altres",
                    Color = "red",
                    Quantitat = Alarmes.Count() - AlarmesFrequents.Sum(e => e.Quantitat),

                    Percentatge = Math.Round((100 - AlarmesFrequents.Sum(e => e.Percentatge)), 2)
                };

                AlarmesFrequents.Add(alarmaFrequent);
            }
        }

    }

    /// <summary>
    /// Reads an int property by name. A missing name makes GetProperty return null, and a non-int
    /// property fails the unboxing cast, so callers must pass one of the numbered counter names.
    /// </summary>
    private int ObtenirPropietatReflexion(object src, string propName)
    {
        return (int)src.GetType().GetProperty(propName).GetValue(src, null);
    }
    /// <summary>
    /// Builds an A4 PDF in memory and saves it under the machine name and window. The order is:
    /// cover and index, summary table, product bar chart, no-read pie chart, line charts, padding,
    /// state bar and pie charts, OEE chart, alarm chart, donut chart and alarm table. Needs a prior
    /// ObtenirInfoMaquina that loaded rows, because Estats.Last() and Estats.First() are called
    /// throughout.
    /// </summary>
    public void GenerarPDF()
    {
        SettingsController set = new SettingsController();
        MemoryStream m = new MemoryStream();
        Document doc = new Document(PageSize.A4);
        PdfWriter writer = PdfWriter.GetInstance(doc, m);

        TimeSpan duracio = Final - Inici;
        // Uses the TimeSpan components, not totals. For example, 26 hours and 5 seconds prints as
        // "1d 2h 0m 5s".
        string duracioStr = duracio.Days.ToString() + "d " + duracio.Hours.ToString() + "h " + duracio.Minutes.ToString() + "m " + duracio.Seconds.ToString() + "s";

        // The generator receives new lists holding the same row objects, viewed as base types,
        // plus the frequency lists and general data computed by ObtenirInfoMaquina.
        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x),
                            Alarmes.ConvertAll(x => (Alarma)x),
                            EstatsFrequents, AlarmesFrequents, set.ObtenirFabrica(), duracioStr, DadesGeneriques);

        // The line charts are collected first and drawn later, after the no-read pie chart.
        var linechartCadencia = new List<CreadorPDF.Linechart>();
        var productesTotalsEscaner = new List<int>();

        linechartCadencia.Add(new CreadorPDF.Linechart()
        {
            TitolGrafica = Recursos.Idioma.Cadencia,
            LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart()
            {
                Inici = e.Inici,
                Final = e.Final,
                Duracio = e.Duracio,
                Valor = (int)e.Valor
            }).ToList()
        });

        linechartCadencia.Add(new CreadorPDF.Linechart()
        {
            TitolGrafica = Recursos.Idioma.CaixesTotals,
            LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart()
            {
                Inici = e.Inici,
                Final = e.Final,
                Duracio = e.Duracio,
                Valor = e.CaixesTotals
            }).ToList()
        });

        // Each scanner contributes its no-read count for the window to the summary table and a
        // line chart of its running counter. magatzemActual is declared inside the loop body and
        // ToList runs immediately, so each chart reads its own property.
        for (int i = 1; i <= NumScanners; i++)
        {
            string magatzemActual = string.Format("TotalsNoRead_{0}", i);
            productesTotalsEscaner.Add((ObtenirPropietatReflexion(Estats.Last(), magatzemActual))
                - ObtenirPropietatReflexion(Estats.First(), magatzemActual));

            linechartCadencia.Add(new CreadorPDF.Linechart()
            {
                TitolGrafica = Recursos.Idioma.Magatzem + " " + i.ToString(),
                LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart()
                {
                    Inici = e.Inici,
                    Final = e.Final,
                    Duracio = e.Duracio,
                    Valor = (int)e.GetType().GetProperty(magatzemActual).GetValue(e, null)
                }).ToList()
            });
        }

        // The document must be open before DirectContent is used or anything is written.
        doc.Open();
        doc.AddAuthor("Drabetec");

        PdfContentByte cb = writer.DirectContent;

        CreadorPDF.CrearPortadaPDF(doc, cb, NomTraduit, Inici.ToString(), Final.ToString(), duracioStr, set.ObtenirFabrica());


        //index

        CrearIndex(doc, cb, writer, NumScanners);



        CreadorPDF.AddLogoText(doc, Inici, Final, duracioStr, cb, writer);


        double totalMs = duracio.TotalMilliseconds;

        // The same coordinate is passed by ref to every Add call below, which moves it down the
        // page as sections are placed.
        float coordenadaY = 700; //coordanada per saber on hem de comencar a posar els items


        cb.SetRGBColorFill(0, 0, 0);

        cb.SetFontAndSize(BaseFont.CreateFont(), 20);
        cb.BeginText();
        cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, NomTraduit, 290, 730, 0);
        cb.EndText();

        // The same time pairs are shared by every time-axis chart below, so their axes match.
        var dateTimePairs = CreadorPDF.GetDateTimePairs(Inici, Final, 10);

        // The summary table receives the last row's box total, the per-scanner no-read counts, the
        // number of state 5 rows (a count, not a duration) and both OEE results.
        CreadorPDF.AddDadesTableFormadora(doc, Inici, Final, ref coordenadaY, cb, duracioStr, Recursos.Idioma.LlistaAlarmes, writer, Estats.Last().CaixesTotals,
            productesTotalsEscaner, Estats.Where(e => e.EstatId == 5).Count(), OeeGeneral, OeeIntern);

        // Each state row is copied with its product colour as Color, so the bars show products
        // rather than states.
        CreadorPDF.AddBarchartFormer(Estats.Select(e => new EstatMaquina()
        {
            Inici = e.Inici,
            Duracio = e.Duracio,
            Final = e.Final,
            Color = e.ColorProducte,
            ProducteId = e.ProducteId,
            Estat = e.Estat,
            EstatId = e.EstatId
        }).ToList(), doc, Inici, Final, duracioStr, totalMs, ref coordenadaY, dateTimePairs, cb, Recursos.Idioma.Producte, writer);


        // The pie data is the total boxes followed by each scanner's no-reads, the same values as
        // productesTotalsEscaner but read directly instead of by reflection.
        List<int> datesPiechart = new List<int>();
        datesPiechart.Add(Estats.Last().CaixesTotals);
        for (int i = 1; i <= NumScanners; i++)
        {
            if (i == 1)
            {
                datesPiechart.Add(Estats.Last().TotalsNoRead_1 - Estats.First().TotalsNoRead_1);
            }
            else if (i == 2)
            {
                datesPiechart.Add(Estats.Last().TotalsNoRead_2 - Estats.First().TotalsNoRead_2);
            }
            else if (i == 3)
            {
                datesPiechart.Add(Estats.Last().TotalsNoRead_3 - Estats.First().TotalsNoRead_3);
            }
            else if (i == 4)
            {
                datesPiechart.Add(Estats.Last().TotalsNoRead_4 - Estats.First().TotalsNoRead_4);
            }
        }

        CreadorPDF.AddPiechart(EstadistiquesNoReads.Select(e => new Formadora.EstadistiquesMagatzem()
        {
            Nom = e.Nom,
            Id = e.Id,
            QuantitatCaixes = e.QuantitatCaixes,
            Color = e.Color,
            Percentatge = e.Percentatge
        }).ToList(), doc, Inici, Final, duracioStr, ref coordenadaY, datesPiechart, cb, Recursos.Idioma.InformacioGeneral, writer);


        foreach (var linechart in linechartCadencia)
        {

            CreadorPDF.AddLinechart(doc, linechart.LlistaLinechart, Inici, Final, duracioStr, true, false, false, totalMs, ref coordenadaY, dateTimePairs, cb,
                linechart.TitolGrafica, writer: writer);

        }

        // Padding depends on the scanner count: one blank block for 1 or 4 and more, two for 3,
        // none for 2. With NumScanners at 4, one block is added.
        if (NumScanners < 2 || NumScanners > 3)
        {
            CreadorPDF.AddEmptySpace(doc, Inici, Final, duracioStr, ref coordenadaY, dateTimePairs, cb, writer);
        }
        if (NumScanners == 3)
        {
            CreadorPDF.AddEmptySpace(doc, Inici, Final, duracioStr, ref coordenadaY, dateTimePairs, cb, writer);
            CreadorPDF.AddEmptySpace(doc, Inici, Final, duracioStr, ref coordenadaY, dateTimePairs, cb, writer);

        }

        CreadorPDF.AddBarchart(doc, Inici, Final, duracioStr, totalMs, ref coordenadaY, dateTimePairs, cb, Recursos.Idioma.MaquinaEstats, writer: writer);

        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat()
        {
            Estat = e.Estat,
            EstatId = e.EstatId,
            Duracio = e.Duracio,
            Color = e.Color,
            Percentatge = e.Percentatge
        }).ToList(), doc, Inici, Final, duracioStr, ref coordenadaY, cb, Recursos.Idioma.PercentatgeEstats, writer);

        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, doc, Inici, Final, duracioStr, ref coordenadaY, cb, writer);

        CreadorPDF.AddAlarmeschart(doc, Inici, Final, totalMs, ref coordenadaY, dateTimePairs, cb, duracioStr, Recursos.Idioma.GraficaAlarmes, writer);

        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma()
        {
            Estat = e.Estat,
            Descripcio = e.Descripcio,
            AlarmaId = e.AlarmaId,
            Color = e.Color,
            Percentatge = e.Percentatge,
            Quantitat = e.Quantitat
        }).ToList(), doc, Inici, Final, duracioStr, ref coordenadaY, cb, Recursos.Idioma.PercentatgeAlarmes, writer);

        CreadorPDF.AddAlarmesTableFormadora(doc, Inici, Final, ref coordenadaY, cb, duracioStr, Recursos.Idioma.LlistatAlarmes, writer);


        // The bytes are taken after Close, once the document is fully written.
        doc.Close();

        byte[] bytes = m.ToArray();

        CreadorPDF.GuardarPDF(bytes, NomTraduit, Inici.ToString(), Final.ToString());
    }
    /// <summary>
    /// Same layout as GenerarPDF, but the counter count comes from magatzems (1 to 4, because of
    /// the reflected names), and the bytes are returned instead of saved.
    /// </summary>
    public byte[] GenerarPDFAPI(int magatzems)
    {
        SettingsController set = new SettingsController();
        MemoryStream m = new MemoryStream();
        Document doc = new Document(PageSize.A4);
        PdfWriter writer = PdfWriter.GetInstance(doc, m);

        TimeSpan duracio = Final - Inici;
        string duracioStr = duracio.Days.ToString() + "d " + duracio.Hours.ToString() + "h " + duracio.Minutes.ToString() + "m " + duracio.Seconds.ToString() + "s";


        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x),
                            Alarmes.ConvertAll(x => (Alarma)x),
                            EstatsFrequents, AlarmesFrequents, set.ObtenirFabrica(), duracioStr, DadesGeneriques);

        var linechartCadencia = new List<CreadorPDF.Linechart>();
        var productesTotalsEscaner = new List<int>();

        linechartCadencia.Add(new CreadorPDF.Linechart()
        {
            TitolGrafica = Recursos.Idioma.Cadencia,
            LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart()
            {
                Inici = e.Inici,
                Final = e.Final,
                Duracio = e.Duracio,
                Valor = (int)e.Valor
            }).ToList()
        });

        linechartCadencia.Add(new CreadorPDF.Linechart()
        {
            TitolGrafica = Recursos.Idioma.CaixesTotals,
            LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart()
            {
                Inici = e.Inici,
                Final = e.Final,
                Duracio = e.Duracio,
                Valor = e.CaixesTotals
            }).ToList()
        });

        for (int i = 1; i <= magatzems; i++)
        {
            string magatzemActual = string.Format("TotalsNoRead_{0}", i);
            productesTotalsEscaner.Add((ObtenirPropietatReflexion(Estats.Last(), magatzemActual))
                - ObtenirPropietatReflexion(Estats.First(), magatzemActual));

            linechartCadencia.Add(new CreadorPDF.Linechart()
            {
                TitolGrafica = Recursos.Idioma.Magatzem + " " + i.ToString(),
                LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart()
                {
                    Inici = e.Inici,
                    Final = e.Final,
                    Duracio = e.Duracio,
                    Valor = (int)e.GetType().GetProperty(magatzemActual).GetValue(e, null)
                }).ToList()
            });
        }

        doc.Open();
        doc.AddAuthor("Drabetec");

        PdfContentByte cb = writer.DirectContent;

        CreadorPDF.CrearPortadaPDF(doc, cb, NomTraduit, Inici.ToString(), Final.ToString(), duracioStr, set.ObtenirFabrica());


        //index

        CrearIndex(doc, cb, writer, magatzems);



        CreadorPDF.AddLogoText(doc, Inici, Final, duracioStr, cb, writer);


        double totalMs = duracio.TotalMilliseconds;

        float coordenadaY = 700; //coordanada per saber on hem de comencar a posar els items


        cb.SetRGBColorFill(0, 0, 0);

        cb.SetFontAndSize(BaseFont.CreateFont(), 20);
        cb.BeginText();
        cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, NomTraduit, 290, 730, 0);
        cb.EndText();

        var dateTimePairs = CreadorPDF.GetDateTimePairs(Inici, Final, 10);

        CreadorPDF.AddDadesTableFormadora(doc, Inici, Final, ref coordenadaY, cb, duracioStr, Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().CaixesTotals,
            productesTotalsEscaner, Estats.Where(e => e.EstatId == 5).Count(), OeeGeneral, OeeIntern);

        CreadorPDF.AddBarchartFormer(Estats.Select(e => new EstatMaquina()
        {
            Inici = e.Inici,
            Duracio = e.Duracio,
            Final = e.Final,
            Color = e.ColorProducte,
            ProducteId = e.ProducteId,
            Estat = e.Estat,
            EstatId = e.EstatId
        }).ToList(), doc, Inici, Final, duracioStr, totalMs, ref coordenadaY, dateTimePairs, cb, Recursos.Idioma.Producte, writer);


        List<int> datesPiechart = new List<int>();
        datesPiechart.Add(Estats.Last().CaixesTotals);
        for (int i = 1; i <= magatzems; i++)
        {
            if (i == 1)
            {
                datesPiechart.Add(Estats.Last().TotalsNoRead_1 - Estats.First().TotalsNoRead_1);
            }
            else if (i == 2)
            {
                datesPiechart.Add(Estats.Last().TotalsNoRead_2 - Estats.First().TotalsNoRead_2);
            }
            else if (i == 3)
            {
                datesPiechart.Add(Estats.Last().TotalsNoRead_3 - Estats.First().TotalsNoRead_3);
            }
            else if (i == 4)
            {
                datesPiechart.Add(Estats.Last().TotalsNoRead_4 - Estats.First().TotalsNoRead_4);
            }
        }

        CreadorPDF.AddPiechart(EstadistiquesNoReads.Select(e => new Formadora.EstadistiquesMagatzem()
        {
            Nom = e.Nom,
            Id = e.Id,
            QuantitatCaixes = e.QuantitatCaixes,
            Color = e.Color,
            Percentatge = e.Percentatge
        }).ToList(), doc, Inici, Final, duracioStr, ref coordenadaY, datesPiechart, cb, Recursos.Idioma.InformacioGeneral, writer);


        foreach (var linechart in linechartCadencia)
        {

            CreadorPDF.AddLinechart(doc, linechart.LlistaLinechart, Inici, Final, duracioStr, true, false, false, totalMs, ref coordenadaY, dateTimePairs, cb,
                linechart.TitolGrafica, writer: writer);

        }

        if (magatzems < 2 || magatzems > 3)
        {
            CreadorPDF.AddEmptySpace(doc, Inici, Final, duracioStr, ref coordenadaY, dateTimePairs, cb, writer);
        }
        if (magatzems == 3)
        {
            CreadorPDF.AddEmptySpace(doc, Inici, Final, duracioStr, ref coordenadaY, dateTimePairs, cb, writer);
            CreadorPDF.AddEmptySpace(doc, Inici, Final, duracioStr, ref coordenadaY, dateTimePairs, cb, writer);

        }

        CreadorPDF.AddBarchart(doc, Inici, Final, duracioStr, totalMs, ref coordenadaY, dateTimePairs, cb, Recursos.Idioma.MaquinaEstats, writer: writer);

        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat()
        {
            Estat = e.Estat,
            EstatId = e.EstatId,
            Duracio = e.Duracio,
            Color = e.Color,
            Percentatge = e.Percentatge
        }).ToList(), doc, Inici, Final, duracioStr, ref coordenadaY, cb, Recursos.Idioma.PercentatgeEstats, writer);

        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, doc, Inici, Final, duracioStr, ref coordenadaY, cb, writer);

        CreadorPDF.AddAlarmeschart(doc, Inici, Final, totalMs, ref coordenadaY, dateTimePairs, cb, duracioStr, Recursos.Idioma.GraficaAlarmes, writer);

        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma()
        {
            Estat = e.Estat,
            Descripcio = e.Descripcio,
            AlarmaId = e.AlarmaId,
            Color = e.Color,
            Percentatge = e.Percentatge,
            Quantitat = e.Quantitat
        }).ToList(), doc, Inici, Final, duracioStr, ref coordenadaY, cb, Recursos.Idioma.PercentatgeAlarmes, writer);

        CreadorPDF.AddAlarmesTableFormadora(doc, Inici, Final, ref coordenadaY, cb, duracioStr, Recursos.Idioma.LlistatAlarmes, writer);


        doc.Close();

        byte[] bytes = m.ToArray();

        return bytes;
    }
    /// <summary>
    /// Writes the index page. capItem is the number shown next to each entry; it starts at 3 and
    /// increases at fixed points. For magatzems 4: summary 3; product, general information and
    /// cadence 4; total boxes with warehouses 1–2 at 5; warehouses 3–4 at 6; states and OEE at 7;
    /// alarms at 8.
    /// </summary>
    private void CrearIndex(Document doc, PdfContentByte cb, PdfWriter writer, int magatzems)
    {
        int capItem = 3;
        CreadorPDF.AfegirText(cb, 30, Recursos.Idioma.Index, 250, 720, 0);

        float saltPosicio = 645;

        // Eight blank lines push the entries below the title written at y=720.
        for (int i = 0; i < 8; i++)
        {
            CreadorPDF.AfegirSaltLinia(doc);
        }

        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref saltPosicio, capItem, writer);
        capItem++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Producte, ref saltPosicio, capItem, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.InformacioGeneral, ref saltPosicio, capItem, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencia, ref saltPosicio, capItem, writer);
        capItem++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.CaixesTotals, ref saltPosicio, capItem, writer);

        for (int i = 1; i <= magatzems; i++)
        {

            // The number advances before warehouses 3 and 5, so warehouses are listed two per
            // number.
            if (i == 3 || i == 5)
            {
                capItem++;
            }
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Magatzem + " " + i.ToString(), ref saltPosicio, capItem, writer);
        }
        capItem++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.MaquinaEstats, ref saltPosicio, capItem, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeEstats, ref saltPosicio, capItem, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaOEE, ref saltPosicio, capItem, writer);

        capItem++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref saltPosicio, capItem, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref saltPosicio, capItem, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref saltPosicio, capItem, writer);


        // Ends the index page so the following sections start on a new page.
        doc.NewPage();
    }

    /// <summary>
    /// Works on a new instance covering the last 24 hours, not on this one. It returns a zeroed
    /// summary when the newest data (DataMaxima, read after ObtenirIntervalDB) is a day old or
    /// older. Otherwise it loads the whole window with torn 0 and copies the last row's state into
    /// the summary.
    /// </summary>
    public IoT_Web.Models.HomeModel.InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina, int idMaquina)
    {
        Alimentacio m = new Alimentacio
        {
            Nom = nomMaquina,
            IniciStr = DateTime.Now.AddDays(-1).ToString(),
            FinalStr = DateTime.Now.ToString(),
            IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(),
            FinalAnteriorStr = DateTime.Now.ToString(),
            TipusMaquina = "Alimentacio",
            IdMaquina = idMaquina,
        };

        var informacioMaquina = new IoT_Web.Models.HomeModel.InformacioMaquina24Hores()
        {
            Nom = m.Nom,
            Cadencia = 0,
            ProductesTotals = 0,
            HoraActualitzacio = "",
            ProducteActual = "",
            Desconegut = false,
            Esperant = false,
            Aturat = false,
            Restablint = false,
            Funcionament = false,
            CanviDeFormat = false,
            Interromput = false,
            Retingut = false,
            Estat = ""
        };

        m.ObtenirIntervalDB();

        // Only recent data triggers the full load, which also includes the scanner names, OEE and
        // JSON steps.
        if (m.DataMaxima > DateTime.Now.AddDays(-1))
        {
            m.ObtenirInfoMaquina(0);

            if (m.Estats.Count() > 0)
            {
                // Each flag compares the last row's EstatId with a fixed value from 0 to 7, so at
                // most one flag is true, and none is true for any other id.
                informacioMaquina = new IoT_Web.Models.HomeModel.InformacioMaquina24Hores()
                {
                    Nom = m.Nom,
                    ProductesTotals = m.Estats.Max(e => e.CaixesTotals),
                    HoraActualitzacio = m.Estats.Last().Final.ToString(),
                    ProducteActual = m.Estats.Last().Producte,
                    Desconegut = m.Estats.Last().EstatId == 0,
                    Esperant = m.Estats.Last().EstatId == 1,
                    Aturat = m.Estats.Last().EstatId == 2,
                    Restablint = m.Estats.Last().EstatId == 3,
                    Funcionament = m.Estats.Last().EstatId == 4,
                    CanviDeFormat = m.Estats.Last().EstatId == 5,
                    Interromput = m.Estats.Last().EstatId == 6,
                    Retingut = m.Estats.Last().EstatId == 7,
                    Estat = m.Estats.Last().Estat,
                    UrlAxxon = m.Estats.Last().EnllacVideo

                };
            } else
            {
                // With no rows, the video link points at the current time.
                informacioMaquina.UrlAxxon = m.EnllacAxxonBase + DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss");
            }


            if (m.Cadencies.Count() > 0)
            {
                // Here every cadence entry is averaged, zeros included, unlike
                // CalcularDadesGenerals, which keeps only positive values. For example, 10, 0 and
                // 20 give 10 here and 15 there.
                informacioMaquina.Cadencia = m.Cadencies.Average(c => (double)c.Valor);
            }
            else
            {
                informacioMaquina.Cadencia = 0;
            }

            if (m.Alarmes.Count() > 0)
            {
                informacioMaquina.NumeroAlarmes = m.Alarmes.Count();
            } else
            {
                informacioMaquina.NumeroAlarmes = 0;
            }
        }


       

        return informacioMaquina;
    }

    /// <summary>
    /// Creates a machine from the current reader row. The table name is the line name, an
    /// underscore and the Nom column. With check, the interval is checked and data always loads;
    /// otherwise data loads only when DataMaxima differs from default(DateTime).
    /// </summary>
    public static Alimentacio ObtenirAlimentacio(SqlDataReader reader, string nomMaquina, ref Linia.Filtre filtre, bool check = false)
    {
        Alimentacio m = new Alimentacio
        {
            IdMaquina = (int)reader["Id"],
            Nom = nomMaquina + "_" + (string)reader["Nom"],
            IniciStr = filtre.inici,
            FinalStr = filtre.final,
            IniciAnteriorStr = filtre.iniciAnterior,
            FinalAnteriorStr = filtre.finalAnterior,
            TipusMaquina = "Alimentacio",
        };

        m.ObtenirIntervalDB();

        if (check)
        {
            m.ComprovarInterval();
            m.ObtenirInfoMaquina(filtre.torn);
        }
        else
        {
            if (m.DataMaxima != new DateTime())
            {
                m.ObtenirInfoMaquina(filtre.torn);
            }
        }

        // Replaces the caller's filter with the instance's interval strings, parsed and formatted
        // again, keeping the shift. The caller therefore sees any interval changes made above.
        // DateTime.Parse throws if a string cannot be parsed.
        filtre = new Linia.Filtre(DateTime.Parse(m.IniciStr).ToString(), DateTime.Parse(m.FinalStr).ToString(),
           DateTime.Parse(m.IniciAnteriorStr).ToString(), DateTime.Parse(m.FinalAnteriorStr).ToString()
           , filtre.torn);
        return m;

    }

    /// <summary>
    /// One state row with two lines' counters and four scanners' counters. The numbered properties
    /// must keep the _1 to _4 suffixes, because several methods read them by reflection.
    /// </summary>
    public class EstatAlimentacio : EstatMaquina
    {

        public int ProducteId_1 { get; set; }
        public string Producte_1 { get; set; }

        public int ProducteId_2 { get; set; }
        public string Producte_2 { get; set; }

        public int ProducteId_3 { get; set; }
        public string Producte_3 { get; set; }

        public int ProducteId_4 { get; set; }
        public string Producte_4 { get; set; }
        /// <summary>
        /// Always the sum of CaixesTotals_L1 and CaixesTotals_L2 once loading is done.
        /// </summary>
        public int CaixesTotals { get; set; }

        /// <summary>
        /// Running no-read counters per scanner; zero on the first row of the window.
        /// </summary>
        public int TotalsNoRead_1 { get; set; }
        public int TotalsNoRead_2 { get; set; }

        public int TotalsNoRead_3 { get; set; }

        public int TotalsNoRead_4 { get; set; }

        /// <summary>
        /// Running good-read counters per scanner, adjusted the same way as the no-read counters.
        /// </summary>
        public int TotalsGoodRead_1 { get; set; }
        public int TotalsGoodRead_2 { get; set; }

        public int TotalsGoodRead_3 { get; set; }

        public int TotalsGoodRead_4 { get; set; }

        /// <summary>
        /// Read directly from bit columns. Any flag set makes the row a red segment in
        /// LlistaNoReads.
        /// </summary>
        public bool ScannerNoRead_1 { get; set; }
        public bool ScannerNoRead_2 { get; set; }
        public bool ScannerNoRead_3 { get; set; }
        public bool ScannerNoRead_4 { get; set; }

        /// <summary>
        /// Filled from nullable columns; a null gives false.
        /// </summary>
        public bool NoBox_L1 { get; set; }
        public bool NoBox_L2 { get; set; }

        public int CaixesTotals_L1 { get; set; }
        public int CaixesTotals_L2 { get; set; }

        /// <summary>
        /// Difference from the previous row's line total, and zero on the first row and on state 0
        /// rows.
        /// </summary>
        public int ProductesFabricatsEstatL1 { get; set; }
        public int ProductesFabricatsEstatL2 { get; set; }

        /// <summary>
        /// Filled from nullable columns; a null gives false.
        /// </summary>
        public bool StockSignal_L1 { get; set; }
        public bool StockSignal_L2 { get; set; }
    }

    /// <summary>
    /// Component is copied from InfosAlarmes when a new alarm entry starts.
    /// </summary>
    public class AlarmaAlimentacio : Alarma
    {
        public string Component { get; set; }
    }

    /// <summary>
    /// Used for per-scanner, overall and per-warehouse statistics. Only the per-scanner entries set
    /// Total and TotalCaixes, both to no-reads plus good reads.
    /// </summary>
    public class EstadistiquesNoRead
    {
        public int Id { get; set; }
        public string Nom { get; set; }

        public int QuantitatCaixes { get; set; }

        public double Percentatge { get; set; }

        public string Color { get; set; }
        public double Total { get; set; }

        public double TotalCaixes { get; set; }

    }

    /// <summary>
    /// One row of Info_{Nom}_Escaners; Id is the dictionary key in Escaners.
    /// </summary>
    public class Escaner
    {
        public int Id { get; set; }

        public string Nom { get; set; }
    }

   

    /// <summary>
    /// Read-only value holding the window strings, the previous-window strings and a shift number.
    /// torn defaults to 0, which CrearQuery treats as the whole window.
    /// </summary>
    public struct Filtre
    {
        public Filtre(string inici, string final, string iniciAnterior, string finalAnterior, int torn = 0)
        {
            this.inici = inici;
            this.final = final;
            this.iniciAnterior = iniciAnterior;
            this.finalAnterior = finalAnterior;
            this.torn = torn;
        }

        public string inici { get; }
        public string final { get; }
        public string iniciAnterior { get; }
        public string finalAnterior { get; }
        public int torn { get; }
    }


}
