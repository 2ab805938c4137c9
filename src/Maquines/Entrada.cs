/*
 * Loads the state records of one entry machine for a time window from its SQL table and turns
 * cumulative box and pallet counters into counts relative to the window's start. From those
 * records it builds merged alarm runs, merged product runs, frequency statistics, OEE values,
 * daily cadence and JSON strings. ObtenirInfoMaquina drives everything: it builds the query, reads
 * the rows, then runs the derived steps in a fixed order, because the alarm, product and
 * statistics steps read Estats and the frequency steps read the merged Alarmes and Productes.
 * GenerarPDF and GenerarPDFAPI render the same loaded data into an A4 report; one saves it and the
 * other returns the bytes. ObtenirInformacioUltimes24Hores builds a separate instance for the last
 * day and summarises its latest state.
 */
using IoT_Web;
using IoT_Web.Maquines;
using IoT_Web.OEE;
using static IoT_Web.Models.HomeModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using IoT_Web.Controllers.Settings;

/// <summary>
/// Results for one window are kept in the list properties below. Each list starts empty and is only
/// appended to or replaced by the ObtenirInfoMaquina steps, and nothing in this class clears them,
/// so loading twice on one instance adds to the earlier results.
/// </summary>
public class Entrada : Maquina
{
    /// <summary>
    /// Raw records in ascending Inici order, taken from the query's ORDER BY. After loading, their
    /// CaixesTotals and PaletsTotals are counts measured from the first record of the window.
    /// </summary>
    public List<EstatEntrada> Estats { get; set; }
    public List<Maquina.Alarma> Alarmes { get; set; }
    public List<Maquina.Producte> Productes { get; set; }
    public List<Maquina.EstadistiquesEstat> EstatsFrequents { get; set; }
    public List<Maquina.EstadistiquesAlarma> AlarmesFrequents { get; set; }
    public List<Maquina.EstadistiquesProducte> ProductesFrequents { get; set; }
    public List<Maquina.EstadistiquesProducte> ProductesAlarmaFrequents { get; set; }
    /// <summary>
    /// Filled by ConstruirProductes, with one entry per day that has at least one record.
    /// </summary>
    public List<Maquina.CaixaTotalPayload> ProductesCadencia { get; set; }

    public Entrada()
    {
        Estats = new List<EstatEntrada>();
        Alarmes = new List<Maquina.Alarma>();
        Productes = new List<Maquina.Producte>();
        EstatsFrequents = new List<Maquina.EstadistiquesEstat>();
        AlarmesFrequents = new List<Maquina.EstadistiquesAlarma>();
        ProductesFrequents = new List<Maquina.EstadistiquesProducte>();
        ProductesAlarmaFrequents = new List<Maquina.EstadistiquesProducte>();
        ProductesCadencia = new List<Maquina.CaixaTotalPayload>();
    }

    #region EstatsMaquines

    /// <summary>
    /// Adds the cumulative box and pallet counters to the generic state record;
    /// ObtenirLlistaEstatsBD rebases both counters to the window start.
    /// </summary>
    public class EstatEntrada : Maquina.EstatMaquina
    {
        public int CaixesTotals { get; set; }
        public int PaletsTotals { get; set; }
    }

    #endregion EstatsMaquines

    /// <summary>
    /// A torn of 0 loads the whole Inici–Final window; any other value also keeps only records
    /// whose start time of day falls inside that shift. When no rows are found, none of the derived
    /// steps run, so the derived lists stay empty and the JSON properties are not assigned here.
    /// </summary>
    public void ObtenirInfoMaquina(int torn)
    {
        string taulaMaquina = "Entrades";

        ObtenirInformacioGenericaNew(taulaMaquina);

        string query = CrearQuery(torn);
        ObtenirLlistaEstatsBD(query);
        // Every later step uses First, Last or Max on Estats, and these throw on an empty
        // sequence, so they run only when at least one record was read.
        if (Estats.Count > 0)
        {
            // Clipping runs before any statistic, so the durations of the first and last records
            // only count time inside the window.
            CorregirEstatsTallats();
            ObtenirColorProductes();
            ObtenirAlarmes();
            ObtenirProductes();
            ObtenirLlistaCadencia();
            ObtenirEstatsFrequents();
            ObtenirAlarmesFrequents();
            ObtenirProductesFrequents();
            ObtenirProductesAlarmaFrequents();
            // The last record's CaixesTotals is the number of boxes counted since the window
            // start, because the counters were rebased while reading.
            CalcularDadesGenerals(Estats.ConvertAll(x => x as EstatMaquina),
                EstatsFrequents.ConvertAll(x => x as EstadistiquesEstat),
                Estats.Last().CaixesTotals,
                Cadencies.ConvertAll(x => x as Cadencia));

            ObtenirOEE();
            ConstruirProductes();

            EstatsJson = JsonConvert.SerializeObject(Estats);
            AlarmesJson = JsonConvert.SerializeObject(Alarmes);
            CadenciesJson = JsonConvert.SerializeObject(Cadencies);
        }
    }

    /// <summary>
    /// Runs two OEE calculations with different input data and methods. The shared _calculOEE field
    /// is replaced by the second one, so each Resultats value is copied out before the field is
    /// reassigned; after the call the field holds the internal calculation.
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
    /// Available time is the summed duration, in seconds, of records in states 3, 4, 5 and 6.
    /// Execution time is the duration of state 4 in minutes. Total products is the largest rebased
    /// box counter, and rejected products are always 0.
    /// </summary>
    public DadesCalculOEE ObtenirDadesOEE()
    {
        DadesCalculOEE dades = new DadesCalculOEE
        {
            DuracioTotal = (Final - Inici).TotalSeconds,
            TempsDisponible = Estats.Where(e => e.EstatId == 4 || e.EstatId == 5 || e.EstatId == 6 || e.EstatId == 3).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds),
            TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes),
            NAlarmes = Alarmes.Count(),
            ProductesTotals = Estats.Max(e => e.CaixesTotals),
            ProductesRebutjats = 0,
            CapaitatProductiva = CapacitatProductiva
        };
        return dades;
    }

    /// <summary>
    /// Unlike ObtenirDadesOEE, available time here is the whole window minus the time spent in
    /// state 6. For example, an 8 h window (28800 s) with 1800 s in state 6 gives 27000 s.
    /// </summary>
    public DadesCalculOEE ObtenirDadesOEEIntern()
    {
        DadesCalculOEE dades = new DadesCalculOEE
        {
            DuracioTotal = (Final - Inici).TotalSeconds
        };
        dades.TempsDisponible = dades.DuracioTotal - Estats.Where(e => e.EstatId == 6).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
        dades.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
        dades.NAlarmes = Alarmes.Count();
        dades.ProductesTotals = Estats.Max(e => e.CaixesTotals);
        dades.ProductesRebutjats = 0;
        dades.CapaitatProductiva = CapacitatProductiva;

        return dades;
    }

    /// <summary>
    /// Assigns a colour to each distinct product id, then overwrites each record's ColorProducte,
    /// which replaces the "orange" fallback set while reading. The InfosProductes indexer throws
    /// KeyNotFoundException for any ProducteId that still has no entry after AssignarColorProducte.
    /// </summary>
    private void ObtenirColorProductes()
    {
        AssignarColorProducte(Estats.GroupBy(e => e.ProducteId).Select(g => g.Key).ToList());

        foreach (EstatEntrada estat in Estats)
        {
            estat.ColorProducte = InfosProductes[estat.ProducteId].Color;
        }
    }

    /// <summary>
    /// Both queries keep rows where Inici or Final is at or after the window start, and Inici or
    /// Final is at or before the window end. Capitalised Inici and Final are the window bounds,
    /// formatted for SQL Server style 120; lowercase inici and final are the shift's time-of-day
    /// bounds.
    /// </summary>
    private string CrearQuery(int torn)
    {
        // For a shift that crosses midnight, inici is greater than final, so the filter uses OR
        // instead of AND. For example, 22:00–06:00 keeps start times at or after 22:00 or at or
        // before 06:00.
        if (torn != 0)
        {
            TimeSpan inici, final;
            inici = sessio.IntervalTorn(torn, out final);
            return "WITH CTE AS (" +
                "SELECT Duracio, Inici, Final, EstatId, InfoId, Cadencia, Magatzem, AlarmaId, EnllacVideo, ProducteId, CaixesTotals, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, cast(Inici as time)[temps] " +
                "FROM " + NomTaulaSql() +
                " WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120))" +
                " AND (Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120))" +
                ") " +
                "SELECT Duracio, Inici, Final, EstatId, InfoId, Cadencia, Magatzem, AlarmaId, EnllacVideo, ProducteId, CaixesTotals, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, cast(Inici as time)[temps] FROM CTE " +
                "WHERE [temps] >= '" + inici.ToString() + "'" +
                (inici <= final ? " AND" : " OR") + " [temps] <= '" + final.ToString() + "'" +
                " ORDER BY Inici";
        }
        return "SELECT * FROM " + NomTaulaSql() + " WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) AND (Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) ORDER BY Inici";
    }

    /// <summary>
    /// Wraps the machine name in brackets and doubles any closing bracket, so a name such as A]B
    /// becomes [A]]B].
    /// </summary>
    private string NomTaulaSql()
    {
        return "[" + Nom.Replace("]", "]]") + "]";
    }

    /// <summary>
    /// Reads every row into an EstatEntrada, resolves names and colours from the Infos dictionaries
    /// and appends the result to Estats. The two flags and the two starting values persist across
    /// rows and are passed by ref to CalcularProductesTotals, so the row order matters.
    /// </summary>
    private void ObtenirLlistaEstatsBD(string query)
    {
        bool fabricatsInici = false;
        bool paletsIniciFlag = false;
        int caixesInici = 0;
        int paletsInici = 0;
        
        // Alarm names longer than 20 characters are cut to 20 for display.
        int maximImageAlarmaLength = 20;

        using (SqlConnection conn = new SqlConnection(ConexioStr))
        using (SqlCommand cmd = new SqlCommand(query, conn))
        {
            conn.Open();

            SqlDataReader sqlReader = cmd.ExecuteReader();

            while (sqlReader.Read())
            {
                // A null ProducteId, or one of an unexpected type, becomes "-". ObtenirProductes
                // later skips records with that value.
                string producteIdString = "-";

                if (sqlReader["ProducteId"] is int)
                {
                    producteIdString = ((int)sqlReader["ProducteId"]).ToString();
                }
                else if (sqlReader["ProducteId"] is short)
                {
                    producteIdString = ((short)sqlReader["ProducteId"]).ToString();
                }
                else if (sqlReader["ProducteId"] is string)
                {
                    producteIdString = (string)sqlReader["ProducteId"];
                }


                EstatEntrada estatLectura = new EstatEntrada
                {
                    Inici = (DateTime)sqlReader["Inici"],
                    Duracio = (TimeSpan)sqlReader["Duracio"],
                    Final = (DateTime)sqlReader["Final"],
                    ProducteId = producteIdString,
                    Visible = true
                };

                // If any of the four casts fails, for example on DBNull or a different column
                // type, all four values are reset to 0. That includes an EstatId that had already
                // been read, so the record is then treated as state 0.
                try
                {
                    estatLectura.EstatId = Convert.ToInt32((byte)sqlReader["EstatId"]);
                    estatLectura.InfoId = (short)sqlReader["InfoId"];
                    estatLectura.AlarmaId = (short)sqlReader["AlarmaId"];
                    estatLectura.CaixesTotals = (int)sqlReader["CaixesTotals"];
                }
                catch (Exception)
                {
                    estatLectura.EstatId = 0;
                    estatLectura.InfoId = 0;
                    estatLectura.AlarmaId = 0;
                    estatLectura.CaixesTotals = 0;
                }

                // The video link points 30 seconds before the record starts and uses a
                // semicolon-separated timestamp.
                estatLectura.EnllacVideo = EnllacAxxonBase + estatLectura.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss");

                //Afegeixo nom estat i color
                if (InfosEstats.ContainsKey(estatLectura.EstatId))
                {
                    estatLectura.Estat = InfosEstats[estatLectura.EstatId].Nom;
                    estatLectura.Color = InfosEstats[estatLectura.EstatId].Color;
                }

                if (InfosDescripcions.ContainsKey(estatLectura.InfoId))
                {
                    estatLectura.Info = InfosDescripcions[estatLectura.InfoId].Descripcio;
                }

                // An unknown product shows its raw id as its name and the colour orange, until
                // ObtenirColorProductes recolours it.
                if (InfosProductes.ContainsKey(estatLectura.ProducteId))
                {
                    estatLectura.Producte = InfosProductes[estatLectura.ProducteId].Nom;
                    estatLectura.ColorProducte = InfosProductes[estatLectura.ProducteId].Color;
                }
                else
                {
                    estatLectura.Producte = estatLectura.ProducteId;
                    estatLectura.ColorProducte = "orange";
                }

                // An alarm id not found in InfosAlarmes, including 0, is labelled with the
                // localised "others" text, and its raw id is kept in Alarma.
                if (InfosAlarmes.ContainsKey(estatLectura.AlarmaId))
                {
                    estatLectura.InfoAlarma = InfosAlarmes[estatLectura.AlarmaId].Nom;
                    if (estatLectura.InfoAlarma.Length > maximImageAlarmaLength)
                    {
                        estatLectura.InfoAlarma = estatLectura.InfoAlarma.Substring(0, maximImageAlarmaLength);
                    }

                    estatLectura.Alarma = "" + InfosAlarmes[estatLectura.AlarmaId].Id;
                    estatLectura.ColorAlarma = "red";
                }
                else
                {
                    estatLectura.InfoAlarma = Recursos.Idioma.Altres;
                    estatLectura.Alarma = "" + estatLectura.AlarmaId;
                    estatLectura.ColorAlarma = "red";
                }

                //CaixesTotals i PaletsTotals
                if (Estats.Count() > 0)
                {
                    if (!estatLectura.EstatId.Equals(0))
                    {
                        estatLectura.CaixesTotals = CalcularProductesTotals(Estats.Last().CaixesTotals,
                            estatLectura.CaixesTotals, ref fabricatsInici, ref caixesInici);
                        estatLectura.ProductesFabricatsEstat = estatLectura.CaixesTotals - Estats.Last().CaixesTotals;
                    }
                    else
                    {
                        estatLectura.ProductesFabricatsEstat = 0;
                        estatLectura.CaixesTotals = Estats.Last().CaixesTotals;
                    }
                }
                else
                {
                    if (estatLectura.CaixesTotals > 0)
                    {
                        fabricatsInici = true;
                        caixesInici = estatLectura.CaixesTotals;
                    }
                    estatLectura.ProductesFabricatsEstat = 0;
                    estatLectura.CaixesTotals = 0;
                }

                // Pallets follow the same scheme as boxes, using their own flag and starting
                // value.
                if (Estats.Count() > 0)
                {
                    if (!estatLectura.EstatId.Equals(0))
                    {
                        estatLectura.PaletsTotals = CalcularProductesTotals(Estats.Last().PaletsTotals,
                            estatLectura.PaletsTotals, ref paletsIniciFlag, ref paletsInici);
                        estatLectura.PaletsFabricatsEstat = estatLectura.PaletsTotals - Estats.Last().PaletsTotals;
                    }
                    else
                    {
                        estatLectura.PaletsFabricatsEstat = 0;
                        estatLectura.PaletsTotals = Estats.Last().PaletsTotals;
                    }
                }
                else
                {
                    if (estatLectura.PaletsTotals > 0)
                    {
                        paletsIniciFlag = true;
                        paletsInici = estatLectura.PaletsTotals;
                    }
                    estatLectura.PaletsFabricatsEstat = 0;
                    estatLectura.PaletsTotals = 0;
                }
                //Afegim estat a la llista
                Estats.Add(estatLectura);
            }
        }
    }

    /// <summary>
    /// Trims a first record that starts before the window, or a last record that ends after it, and
    /// recomputes its duration. For example, with a 06:00 start, a record from 05:50 to 06:10
    /// becomes 06:00–06:10 and lasts 10 min. Estats must not be empty.
    /// </summary>
    void CorregirEstatsTallats()
    {
        if (Estats.First().Inici < Inici)
        {
            Estats.First().Inici = (DateTime)Inici;
            Estats.First().Duracio = Estats.First().Final - Estats.First().Inici;
        }

        if (Estats.Last().Final > Final)
        {
            Estats.Last().Final = (DateTime)Final;
            Estats.Last().Duracio = Estats.Last().Final - Estats.Last().Inici;
        }
    }

    /// <summary>
    /// Groups the records by state and computes each state's share of the span from the earliest
    /// start to the latest end, rounded to 2 decimals. For example, 3 h of state 4 over an 8 h span
    /// gives 37.5. Only the six largest shares are kept.
    /// </summary>
    private void ObtenirEstatsFrequents()
    {
        TimeSpan total = Estats.Max(e => e.Final) - Estats.Min(e => e.Inici);

        var groupedBy = Estats.GroupBy(e => e.EstatId);
        foreach (var group in groupedBy)
        {
            EstadistiquesEstat estat = new EstadistiquesEstat
            {
                Duracio = TimeSpan.FromSeconds(group.Sum(e => e.Duracio.TotalSeconds)),
                EstatId = group.Key
            };
            if (InfosEstats.ContainsKey(estat.EstatId))
            {
                estat.Estat = InfosEstats[estat.EstatId].Nom;
                estat.Color = InfosEstats[estat.EstatId].Color;
            }
            else
            {
                // A state id missing from InfosEstats gets an empty name and no colour.
                estat.Estat = "";
            }


            estat.Percentatge = estat.Duracio.TotalMilliseconds / total.TotalMilliseconds * 100;

            estat.Percentatge = Math.Round(estat.Percentatge, 2);

            EstatsFrequents.Add(estat);
        }
        EstatsFrequents = EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();
    }

    /// <summary>
    /// Walks forward in 1-day steps from the first record's start. Each step takes the records
    /// whose Inici lies between the step and one day later, inclusive at both ends, so a record
    /// starting exactly on a boundary is counted in two days. The day's boxes are the last record's
    /// cumulative count minus the first, and its duration runs from the first start to the last
    /// start.
    /// </summary>
    private void ConstruirProductes()
    {
        DateTime dataInici = Estats[0].Inici;

        while (dataInici < Estats[Estats.Count() - 1].Final)
        {
            int caixesTotals = 0;
            TimeSpan duracio = new TimeSpan();

            DateTime dataInterval = dataInici;
            DateTime dataFinalInterval = dataInterval.AddDays(1);
            List<EstatEntrada> estatsDia = Estats.FindAll(c => c.Inici >= dataInterval && c.Inici <= dataFinalInterval);

            // id is the day of the month and dataFinal is the day's first start.
            if (estatsDia.Count > 0)
            {
                caixesTotals = estatsDia[estatsDia.Count() - 1].CaixesTotals - estatsDia[0].CaixesTotals;

                duracio = estatsDia[estatsDia.Count() - 1].Inici - estatsDia[0].Inici;

                CaixaTotalPayload cadenciaDia = new CaixaTotalPayload
                {
                    Duracio = duracio,
                    dataFinal = estatsDia[0].Inici,
                    caixesTotals = caixesTotals,
                    id = estatsDia[0].Inici.Day,
                    nom = NomTraduit

                };
                // Boxes per minute, rounded to 2 decimals; for example, 600 boxes over 300 minutes
                // gives 2.0. A day with a single record has a duration of zero, so the double
                // division gives NaN or Infinity.
                cadenciaDia.cadencia = Math.Round(cadenciaDia.caixesTotals / cadenciaDia.Duracio.TotalMinutes, 2);

                ProductesCadencia.Add(cadenciaDia);
            }

            dataInici = dataInici.AddDays(1);
        }
    }

    /// <summary>
    /// Builds alarm runs from the records with a nonzero AlarmaId. ultimAlarmaId starts at 0, which
    /// the filter excludes, so the first alarm record always starts a new run. Each alarm's video
    /// link points 10 seconds before its start.
    /// </summary>
    private void ObtenirAlarmes()
    {
        var estatsAlarmes = Estats.Where(e => e.AlarmaId != 0);

        int ultimAlarmaId = 0;

        foreach (EstatEntrada estat in estatsAlarmes)
        {
            Alarma alarma = new Alarma
            {
                AlarmaId = estat.AlarmaId,
                Inici = estat.Inici,
                Duracio = estat.Duracio,
                Final = estat.Final,
                EnllacVideo = EnllacAxxonBase + estat.Inici.AddSeconds(-10).ToString("yyyy;MM;dd;HH;mm;ss"),
                ProducteId = estat.ProducteId,
                Producte = estat.Producte,
                Visible = true
            };

            // Consecutive records with the same alarm id are merged only when the new one starts
            // exactly where the last run ended. For example, alarm 12 from 10:00–10:05 followed by
            // 10:05–10:07 becomes one 10:00–10:07 run lasting 7 min. The description is looked up
            // only when a run starts.
            if (alarma.AlarmaId == ultimAlarmaId && Alarmes.Last().Final == alarma.Inici)
            {
                Alarmes.Last().Final = alarma.Final;
                Alarmes.Last().Duracio = Alarmes.Last().Duracio + alarma.Duracio;
            }
            else
            {
                ultimAlarmaId = alarma.AlarmaId;
                if (InfosAlarmes.ContainsKey(alarma.AlarmaId))
                {
                    alarma.Descripcio = InfosAlarmes[alarma.AlarmaId].Nom;
                }
                Alarmes.Add(alarma);
            }
        }
    }

    /// <summary>
    /// Splits Nom on underscores and uses the second and third parts as machine names, so a name
    /// with fewer than three parts throws IndexOutOfRangeException. Records without a product are
    /// skipped, and consecutive touching records with the same product are merged into one run.
    /// </summary>
    private void ObtenirProductes()
    {
        string[] nomArray = Nom.Split('_');
        string nomMaquina = nomArray[1].Trim();
        string nomMaquina2 = nomArray[2].Trim();

        List<EstatEntrada> estatsProductes = Estats.Where(e => e.ProducteId != "-").ToList();

        string ultimProductId = "-";
        int caixesInici = 0;

        string productePrevi = "-";
        int caixaPrevia = 0;

        for (int i = 0; i < estatsProductes.Count(); i++)
        {
            Producte producte = new Producte
            {
                NomMaquina = nomMaquina,
                NomMaquina2 = nomMaquina2,
                ProducteId = estatsProductes[i].ProducteId,
                Inici = estatsProductes[i].Inici,
                Duracio = estatsProductes[i].Duracio,
                Final = estatsProductes[i].Final,
                CaixesTotals = estatsProductes[i].CaixesTotals
            };

            // When a record is merged, the run's CaixesTotals becomes this record's cumulative
            // count minus the count at the run's first record. For example, a run starting at 100
            // reaching 140 gives 40.
            if (producte.ProducteId == ultimProductId && Productes.Last().Final == producte.Inici)
            {
                Productes.Last().Final = producte.Final;
                Productes.Last().CaixesTotals = producte.CaixesTotals - caixesInici;
                Productes.Last().Duracio += producte.Duracio;

                productePrevi = producte.ProducteId;
                caixaPrevia = producte.CaixesTotals;
            }
            else
            {

                // productePrevi holds the product of the last merged record. When it equals the
                // run being closed, that run's total is extended to the new record's cumulative
                // count; for example, with a run start of 100 and a new product at 150, the closed
                // run gets 50.
                if (productePrevi == ultimProductId && Productes.Count() > 0)
                {
                    Productes.Last().CaixesTotals = producte.CaixesTotals - caixesInici;
                }

                ultimProductId = producte.ProducteId;
                caixaPrevia = producte.CaixesTotals;
                caixesInici = producte.CaixesTotals;

                Productes.Add(producte);

            }
        }
    }

    /// <summary>
    /// Counts the merged alarms per id and computes each id's share of all alarms, rounded to 2
    /// decimals. The six largest are kept and coloured by position from
    /// Constants.LlistaColorsAlarmes.
    /// </summary>
    private void ObtenirAlarmesFrequents()
    {
        var groupedBy = Alarmes.GroupBy(a => a.AlarmaId);

        foreach (var group in groupedBy)
        {
            List<Alarma> agrupats = group.ToList();

            EstadistiquesAlarma alarmaFrequent = new EstadistiquesAlarma
            {
                AlarmaId = group.Key
            };

            if (InfosAlarmes.ContainsKey(alarmaFrequent.AlarmaId))
            {
                alarmaFrequent.Descripcio = InfosAlarmes[alarmaFrequent.AlarmaId].Nom;
                alarmaFrequent.Estat = InfosAlarmes[alarmaFrequent.AlarmaId].Component;
            }

            alarmaFrequent.Quantitat = agrupats.Count();
            alarmaFrequent.Percentatge = Math.Round(alarmaFrequent.Quantitat / (double)Alarmes.Count() * 100, 2);

            AlarmesFrequents.Add(alarmaFrequent);
        }

        //Nomes deixem 6
        if (AlarmesFrequents.Count() > 0)
        {
            AlarmesFrequents = AlarmesFrequents.OrderByDescending(a => a.Percentatge).Take(6).ToList();

            for (int i = 0; i < AlarmesFrequents.Count(); i++)
            {
                AlarmesFrequents[i].Color = Constants.LlistaColorsAlarmes[i];
            }

            // Adds an "others" entry only when there are more than six distinct alarm ids. Its
            // count is the remainder, for example 20 − 15 = 5, and its percentage is 100 minus the
            // rounded shares kept.
            if (groupedBy.Count() > 6)
            {
                EstadistiquesAlarma ultimaAlarma = new EstadistiquesAlarma
                {
                    AlarmaId = 0,
                    Descripcio = "*" + Recursos.Idioma.Altres,
                    Estat = "Altres",
                    Color = "red",
                    Quantitat = Alarmes.Count() - AlarmesFrequents.Sum(e => e.Quantitat),
                    Percentatge = Math.Round(100 - AlarmesFrequents.Sum(e => e.Percentatge), 2)
                };
                AlarmesFrequents.Add(ultimaAlarma);
            }
        }
    }

    /// <summary>
    /// Groups the merged alarms by product, sums their durations and counts them. The Quantitat
    /// read from InfosProductes is overwritten by that count, and the percentage is relative to all
    /// alarms. Unlike the alarm statistics, the list is not trimmed to six.
    /// </summary>
    private void ObtenirProductesAlarmaFrequents()
    {
        var groupedByAlarma = Alarmes.GroupBy(a => a.ProducteId);

        foreach (var group in groupedByAlarma)
        {
            List<Alarma> agrupats = group.ToList();

            EstadistiquesProducte alarmaFrequent = new EstadistiquesProducte()
            {
                ProducteId = group.Key
            };

            if (InfosProductes.ContainsKey(alarmaFrequent.ProducteId))
            {
                alarmaFrequent.Descripcio = InfosProductes[alarmaFrequent.ProducteId].Nom;
                alarmaFrequent.Quantitat = InfosProductes[alarmaFrequent.ProducteId].Quantitat;
            }

            TimeSpan total = new TimeSpan();
            foreach (Alarma alarma in agrupats)
            {
                total = total + alarma.Duracio;
            }

            alarmaFrequent.Duracio = total;

            alarmaFrequent.Quantitat = agrupats.Count();
            alarmaFrequent.Percentatge = Math.Round(alarmaFrequent.Quantitat / (double)Alarmes.Count() * 100, 2);

            ProductesAlarmaFrequents.Add(alarmaFrequent);
        }
    }

    /// <summary>
    /// Groups the product runs by product id and sums their box counts. Quantitat becomes the
    /// number of runs, overwriting the InfosProductes value, and the percentage is that count over
    /// all runs.
    /// </summary>
    private void ObtenirProductesFrequents()
    {
        var groupedByProducte = Productes.GroupBy(a => a.ProducteId);

        foreach (var group in groupedByProducte)
        {
            List<Producte> agrupats = group.ToList();

            EstadistiquesProducte producteFrequent = new EstadistiquesProducte()
            {
                ProducteId = group.Key
            };

            if (InfosProductes.ContainsKey(producteFrequent.ProducteId))
            {
                producteFrequent.Descripcio = InfosProductes[producteFrequent.ProducteId].Nom;
                producteFrequent.Quantitat = InfosProductes[producteFrequent.ProducteId].Quantitat;
            }

            int total = 0;
            foreach (Producte producte in agrupats)
            {
                total = total + producte.CaixesTotals;
            }

            producteFrequent.CaixesTotals = total;
            producteFrequent.maquina = Nom;
            producteFrequent.Quantitat = agrupats.Count();
            producteFrequent.Percentatge = Math.Round(producteFrequent.Quantitat / (double)Productes.Count() * 100, 2);

            ProductesFrequents.Add(producteFrequent);
        }
    }

    /// <summary>
    /// Renders the report into memory and passes the bytes to GuardarPDF. The Add calls share
    /// pageactual by ref as the current vertical position, so their order sets the page layout.
    /// Data must already be loaded, because Estats.Last() throws on an empty list.
    /// </summary>
    public void GenerarPDF()
    {
        SettingsController settingsController = new SettingsController();
        MemoryStream output = new MemoryStream();
        iTextSharp.text.Document document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);

        iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, output);

        TimeSpan tempsPasat = Final - Inici;
        // Formats the window as, for example, "1d 2h 3m 4s"; the days part keeps windows longer
        // than 24 h readable.
        string tempsTotalPasat = tempsPasat.Days.ToString() + "d " + tempsPasat.Hours.ToString() + "h " + tempsPasat.Minutes.ToString() + "m " + tempsPasat.Seconds.ToString() + "s";
        
        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => x as Maquina.EstatMaquina),
            Alarmes.ConvertAll(x => x as Maquina.Alarma),
            EstatsFrequents,
            AlarmesFrequents,
            settingsController.ObtenirFabrica(),
            tempsTotalPasat, DadesGeneriques);

        // Two line charts: cadence values truncated to int, and the rebased cumulative box count
        // of every record.
        List<CreadorPDF.Linechart> pdfLinechart = new List<CreadorPDF.Linechart>();

        pdfLinechart.Add(new CreadorPDF.Linechart
        {
            TitolGrafica = Recursos.Idioma.Cadencia,
            LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart
                {
                    Inici = e.Inici,
                    Final = e.Final,
                    Duracio = e.Duracio,
                    Valor = (int)e.Valor
                }).ToList()
        });

        pdfLinechart.Add(new CreadorPDF.Linechart
        {
            TitolGrafica = Recursos.Idioma.CaixesTotals,
            LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart
                {
                    Inici = e.Inici,
                    Final = e.Final,
                    Duracio = e.Duracio,
                    Valor = e.CaixesTotals
                }).ToList()
        });


        document.Open();
        document.AddAuthor("Drabetec");
        var cb = writer.DirectContent;

        CreadorPDF.CrearPortadaPDF(document, cb, NomTraduit, Inici.ToString(), Final.ToString(), tempsTotalPasat, settingsController.ObtenirFabrica());

        CrearIndex(document, cb, writer);

        CreadorPDF.AddLogoText(document, Inici, Final, tempsTotalPasat, cb, writer);

        // The window length in milliseconds, which each time-axis chart receives.
        double previousLength = tempsPasat.TotalMilliseconds;

        // The starting y position for content, below the title drawn at y 730, centred at x 290.
        float pageactual = 700;

        cb.SetRGBColorFill(0, 0, 0);
        cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);

        cb.BeginText();
        cb.ShowTextAligned(iTextSharp.text.pdf.PdfContentByte.ALIGN_CENTER, NomTraduit, 290, 730, 0);
        cb.EndText();

        List<CreadorPDF.DateTimePair> intervalsTemps = CreadorPDF.GetDateTimePairs(Inici, Final, 10);
        // Receives the final box count and the number of records in state 5; that is a count of
        // records, not of time.
        CreadorPDF.AddDadesTable(document, Inici, Final, ref pageactual, cb, tempsTotalPasat, Recursos.Idioma.LlistatAlarmes, writer,
            Estats.Last().CaixesTotals, Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, OeeGeneral, OeeIntern, false);

        // In the product bar chart, each bar is coloured with the record's product colour.
        CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), document, (DateTime)Inici, (DateTime)Final, tempsTotalPasat, previousLength, ref pageactual, intervalsTemps, cb, Recursos.Idioma.Producte, writer);

        foreach (var linechart in pdfLinechart)
        {
            CreadorPDF.AddLinechart(document, linechart.LlistaLinechart, (DateTime)Inici, (DateTime)Final, tempsTotalPasat, true, false, false, previousLength, ref pageactual, intervalsTemps, cb, linechart.TitolGrafica, writer);
        }

        CreadorPDF.AddBarchart(document, Inici, Final, tempsTotalPasat, previousLength, ref pageactual, intervalsTemps, cb, Recursos.Idioma.MaquinaEstats, writer);
        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), document, Inici, Final, tempsTotalPasat, ref pageactual, cb, Recursos.Idioma.PercentatgeEstats, writer);

        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, document, Inici, Final, tempsTotalPasat, ref pageactual, cb, writer);

        CreadorPDF.AddAlarmeschart(document, Inici, Final, previousLength, ref pageactual, intervalsTemps, cb, tempsTotalPasat, Recursos.Idioma.GraficaAlarmes, writer);
        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), document, Inici, Final, tempsTotalPasat, ref pageactual, cb, Recursos.Idioma.PercentatgeAlarmes, writer);

        CreadorPDF.AddAlarmesTable(document, Inici, Final, ref pageactual, cb, tempsTotalPasat, Recursos.Idioma.LlistatAlarmes, writer);

        // The document is closed before reading the stream, so the written PDF content is
        // complete.
        document.Close();
        byte[] pdfBytes = output.ToArray();

        CreadorPDF.GuardarPDF(pdfBytes, NomTraduit, Inici.ToString(), Final.ToString());//Guardem/Enviem PDF
    }

    /// <summary>
    /// Runs the same rendering sequence as GenerarPDF but returns the bytes instead of saving them.
    /// Any change to the layout must be made in both methods.
    /// </summary>
    public byte[] GenerarPDFAPI()
    {
        SettingsController settingsController = new SettingsController();
        MemoryStream output = new MemoryStream();
        iTextSharp.text.Document document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);

        iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, output);

        TimeSpan tempsPasat = Final - Inici;
        string tempsTotalPasat = tempsPasat.Days.ToString() + "d " + tempsPasat.Hours.ToString() + "h " + tempsPasat.Minutes.ToString() + "m " + tempsPasat.Seconds.ToString() + "s";
        
        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => x as Maquina.EstatMaquina),
            Alarmes.ConvertAll(x => x as Maquina.Alarma),
            EstatsFrequents,
            AlarmesFrequents,
            settingsController.ObtenirFabrica(),
            tempsTotalPasat, DadesGeneriques);

        List<CreadorPDF.Linechart> pdfLinechart = new List<CreadorPDF.Linechart>();

        pdfLinechart.Add(new CreadorPDF.Linechart
        {
            TitolGrafica = Recursos.Idioma.Cadencia,
            LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart
                {
                    Inici = e.Inici,
                    Final = e.Final,
                    Duracio = e.Duracio,
                    Valor = (int)e.Valor
                }).ToList()
        });

        pdfLinechart.Add(new CreadorPDF.Linechart
        {
            TitolGrafica = Recursos.Idioma.CaixesTotals,
            LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart
                {
                    Inici = e.Inici,
                    Final = e.Final,
                    Duracio = e.Duracio,
                    Valor = e.CaixesTotals
                }).ToList()
        });


        document.Open();
        document.AddAuthor("Drabetec");
        var cb = writer.DirectContent;

        CreadorPDF.CrearPortadaPDF(document, cb, NomTraduit, Inici.ToString(), Final.ToString(), tempsTotalPasat, settingsController.ObtenirFabrica());

        CrearIndex(document, cb, writer);

        CreadorPDF.AddLogoText(document, Inici, Final, tempsTotalPasat, cb, writer);

        double previousLength = tempsPasat.TotalMilliseconds;

        float pageactual = 700;

        cb.SetRGBColorFill(0, 0, 0);
        cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);

        cb.BeginText();
        cb.ShowTextAligned(iTextSharp.text.pdf.PdfContentByte.ALIGN_CENTER, NomTraduit, 290, 730, 0);
        cb.EndText();

        List<CreadorPDF.DateTimePair> intervalsTemps = CreadorPDF.GetDateTimePairs(Inici, Final, 10);
        CreadorPDF.AddDadesTable(document, Inici, Final, ref pageactual, cb, tempsTotalPasat, Recursos.Idioma.LlistatAlarmes, writer,
            Estats.Last().CaixesTotals, Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, OeeGeneral, OeeIntern, false);

        CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), document, (DateTime)Inici, (DateTime)Final, tempsTotalPasat, previousLength, ref pageactual, intervalsTemps, cb, Recursos.Idioma.Producte, writer);

        foreach (var linechart in pdfLinechart)
        {
            CreadorPDF.AddLinechart(document, linechart.LlistaLinechart, (DateTime)Inici, (DateTime)Final, tempsTotalPasat, true, false, false, previousLength, ref pageactual, intervalsTemps, cb, linechart.TitolGrafica, writer);
        }

        CreadorPDF.AddBarchart(document, Inici, Final, tempsTotalPasat, previousLength, ref pageactual, intervalsTemps, cb, Recursos.Idioma.MaquinaEstats, writer);
        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), document, Inici, Final, tempsTotalPasat, ref pageactual, cb, Recursos.Idioma.PercentatgeEstats, writer);

        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, document, Inici, Final, tempsTotalPasat, ref pageactual, cb, writer);

        CreadorPDF.AddAlarmeschart(document, Inici, Final, previousLength, ref pageactual, intervalsTemps, cb, tempsTotalPasat, Recursos.Idioma.GraficaAlarmes, writer);
        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), document, Inici, Final, tempsTotalPasat, ref pageactual, cb, Recursos.Idioma.PercentatgeAlarmes, writer);

        CreadorPDF.AddAlarmesTable(document, Inici, Final, ref pageactual, cb, tempsTotalPasat, Recursos.Idioma.LlistatAlarmes, writer);

        document.Close();
        return output.ToArray();
    }

    /// <summary>
    /// Writes the index page. Page numbers start at 3 and increase after each group: summary 3,
    /// product/cadence/boxes 4, states/percentages/OEE 5, alarms 6. This follows the order in which
    /// GenerarPDF adds the sections.
    /// </summary>
    private void CrearIndex(iTextSharp.text.Document doc, iTextSharp.text.pdf.PdfContentByte cb, iTextSharp.text.pdf.PdfWriter writer)
    {
        int numeroIndex = 3;

        CreadorPDF.AfegirText(cb, 30, Recursos.Idioma.Index, 250, 720, 0);
        float pageactual = 645;

        // Eight line breaks move the document cursor below the index title before the entries are
        // written.
        for (int i = 0; i < 8; i++)
        {
            CreadorPDF.AfegirSaltLinia(doc); //Fem els salts de linia per a afegir el titol
        }

        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref pageactual, numeroIndex, writer);
        numeroIndex++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Producte, ref pageactual, numeroIndex, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencia, ref pageactual, numeroIndex, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.CaixesTotals, ref pageactual, numeroIndex, writer);
        numeroIndex++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.MaquinaEstats, ref pageactual, numeroIndex, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeEstats, ref pageactual, numeroIndex, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaOEE, ref pageactual, numeroIndex, writer);
        numeroIndex++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref pageactual, numeroIndex, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref pageactual, numeroIndex, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref pageactual, numeroIndex, writer);

        doc.NewPage();
    }

    /// <summary>
    /// Ignores this instance's data and builds a new Entrada for the last 24 hours, with the
    /// current and previous windows set to the same range. The default summary, with zeros and all
    /// flags false, is returned when the latest stored data is older than one day.
    /// </summary>
    public InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina, int idMaquina)//Parametres que identifiquen la maquina com parametres
    {
        Entrada maquina = new Entrada { Nom = nomMaquina };
        maquina.IniciStr = DateTime.Now.AddDays(-1).ToString();
        maquina.FinalStr = DateTime.Now.ToString();
        maquina.IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString();
        maquina.FinalAnteriorStr = DateTime.Now.ToString();
        maquina.TipusMaquina = "Entrada";
        maquina.IdMaquina = idMaquina;
        InformacioMaquina24Hores informacioMaquina = new InformacioMaquina24Hores
        {
            Nom = maquina.Nom,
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

        maquina.ObtenirIntervalDB();

        DateTime dataMaquina = maquina.DataMaxima;
        if (dataMaquina > DateTime.Now.AddDays(-1))
        {
            maquina.ObtenirInfoMaquina(0);

            if (maquina.Estats.Count() > 0)
            {
                // Each flag compares the last record's EstatId with one value from 0 to 7, so at
                // most one flag is true.
                informacioMaquina = new InformacioMaquina24Hores
                {
                    Nom = maquina.Nom,
                    Cadencia = maquina.Cadencies.Average(c => c.Valor),
                    ProductesTotals = maquina.Estats.Max(e => e.CaixesTotals),
                    HoraActualitzacio = maquina.Estats.Last().Final.ToString(),
                    ProducteActual = maquina.Estats.Last().Producte,
                    Desconegut = maquina.Estats.Last().EstatId == 0,
                    Esperant = maquina.Estats.Last().EstatId == 1,
                    Aturat = maquina.Estats.Last().EstatId == 2,
                    Restablint = maquina.Estats.Last().EstatId == 3,
                    Funcionament = maquina.Estats.Last().EstatId == 4,
                    CanviDeFormat = maquina.Estats.Last().EstatId == 5,
                    Interromput = maquina.Estats.Last().EstatId == 6,
                    Retingut = maquina.Estats.Last().EstatId == 7,
                    Estat = maquina.Estats.Last().Estat,
                    UrlAxxon = maquina.Estats.Last().EnllacVideo
                };
            }
            else
            {
                // With no records, the video link points at the current time.
                informacioMaquina.UrlAxxon = maquina.EnllacAxxonBase + DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss");
            }

            if (maquina.Alarmes.Count() > 0)
            {
                informacioMaquina.NumeroAlarmes = maquina.Alarmes.Count();
            }
            else
            {
                informacioMaquina.NumeroAlarmes = 0;
            }
        }

        return informacioMaquina;
    }
}
