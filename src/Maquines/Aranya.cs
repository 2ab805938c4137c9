/*
 * Loads a machine's state records from its own SQL table for a date range or one shift. It turns
 * them into running product and reject counters, clipped states, merged alarms, top-six state and
 * alarm statistics, cadence data and two OEE results, then exposes them as JSON or a PDF report.
 * ObtenirInfoMaquina drives the pipeline: CrearQuery stores the shift bounds that
 * ObtenirLlistaEstatsBD then binds, and each later step reads or rewrites the shared Estats list,
 * so the steps must keep their order. The PDF methods expect that list to be filled already. The
 * static helpers build one loaded instance per sub-machine row and pass a Filtre by reference to
 * report the date range actually used.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using IoT_Web;
using IoT_Web.Controllers;
using IoT_Web.Controllers.Settings;
using IoT_Web.InfoSessio;
using IoT_Web.Maquines;
using IoT_Web.Models;
using IoT_Web.OEE;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Web.Mvc;
using static IoT_Web.CreadorPDF;
using static IoT_Web.Models.HomeModel;

/// <summary>
/// Machine type whose records carry cumulative product and reject counters; it adds state, alarm
/// and statistics lists to the shared Maquina data and fills them in ObtenirInfoMaquina.
/// </summary>
public class Aranya : IoT_Web.Maquines.Maquina
{
    /// <summary>
    /// Time-ordered states read from the database, with counters rebased so the first record of the
    /// range starts at zero.
    /// </summary>
    public List<EstatAranya> Estats { get; set; }
    /// <summary>
    /// Alarms built from the states, with back-to-back records of the same alarm merged into one
    /// entry.
    /// </summary>
    public List<IoT_Web.Maquines.Maquina.Alarma> Alarmes { get; set; }
    /// <summary>
    /// Up to six state groups with total duration and share of the covered interval, largest first.
    /// </summary>
    public List<EstadistiquesEstat> EstatsFrequents { get; set; }
    /// <summary>
    /// Up to six alarm groups ranked by occurrence count, plus an "Altres" entry when more than six
    /// alarm ids exist.
    /// </summary>
    public List<EstadistiquesAlarma> AlarmesFrequents { get; set; }

    private TimeSpan iniciTorn;
    /// <summary>
    /// Shift end time of day; it may be earlier than iniciTorn when the shift crosses midnight.
    /// </summary>
    private TimeSpan finalTorn;

    /// <summary>
    /// Starts all four lists empty so the loading steps can add to them and the Count checks never
    /// meet a null list.
    /// </summary>
    public Aranya()
    {
        Estats = new List<EstatAranya>();
        Alarmes = new List<Alarma>();
        EstatsFrequents = new List<IoT_Web.Maquines.Maquina.EstadistiquesEstat>();
        AlarmesFrequents = new List<EstadistiquesAlarma>();
    }

    /// <summary>
    /// Obté dades de la màquina dades principals
    /// </summary>
    /// <param name="torn">Número de torn o 0 si són dades del dia sencer</param>
    public void ObtenirInfoMaquina(int torn)
    {
        // Machine-type key passed to the generic info loader.
        var TipusMaquina = "Aranyes";

        ObtenirInformacioGenericaNew(TipusMaquina);
        // CrearQuery runs first as the argument, so iniciTorn and finalTorn are already set when
        // the reader binds them.
        ObtenirLlistaEstatsBD(CrearQuery(torn));

        // Every later step uses First, Last or Max on Estats, so with no records nothing is
        // computed and the JSON fields stay unset.
        if (Estats.Count > 0)
        {
            // Reassigns product colors, replacing the "orange" fallback set while reading for
            // unknown products.
            ObtenirColorProductes();
            // Clipping must come before the alarm and statistics steps so the first and last
            // durations count only the part inside the requested range.
            CorregirEstatsTallats();

            // ObtenirAlarmesFrequents groups this list, so alarms must be built before it runs.
            ObtenirAlarmes();
            ObtenirLlistaCadencia();
            ObtenirEstatsFrequents();
            ObtenirAlarmesFrequents();
            //Unificar estructures de dades estat i estatFrequent

            CalcularDadesGenerals(Estats.ConvertAll(x=>(EstatMaquina)x), EstatsFrequents.ConvertAll(x => (EstadistiquesEstat)x), Estats.Last().ProductesTotals, Cadencies.ConvertAll(x => (Cadencia)x));

            ObtenirOEE();

            EstatsJson = JsonConvert.SerializeObject(Estats);
            AlarmesJson = JsonConvert.SerializeObject(Alarmes);
            CadenciesJson = JsonConvert.SerializeObject(Cadencies);
        }
    }
    /// <summary>
    /// Builds two OEE results from the same states: a general one and an internal one whose
    /// available time differs. _calculOEE is reused and ends up holding the internal calculation.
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
    /// Builds the same report as GenerarPDF fully in memory and returns its bytes instead of saving
    /// it. Estats must be loaded and non-empty, since Last and Max throw on an empty list.
    /// </summary>
    internal byte[] GenerarPDFAPI()
    {
        var set = new SettingsController();
        var workStream = new MemoryStream();

        Document document = new Document(PageSize.A4);
        PdfWriter writer = PdfWriter.GetInstance(document, workStream);
        TimeSpan tempsProduccio = Final - Inici;
        // Formats the range length as days, hours, minutes and seconds; for example 1 day 2 h 3
        // min 4 s becomes "1d 2h 3m 4s".
        var tempsProduccioTotal = tempsProduccio.Days.ToString() + "d " + tempsProduccio.Hours.ToString() + "h " + tempsProduccio.Minutes.ToString() + "m " + tempsProduccio.Seconds.ToString() + "s";

        // The report writer receives the states and alarms as base-type lists plus the
        // frequent-state statistics.
        CreadorPDF = new IoT_Web.CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, null, set.ObtenirFabrica(), tempsProduccioTotal, DadesGeneriques);

        // Unlike GenerarPDF, both series here are drawn as line charts: cadence values and the
        // running product total per state.
        var llistaLinechart = new List<IoT_Web.CreadorPDF.Linechart>();
        llistaLinechart.Add(new IoT_Web.CreadorPDF.Linechart()
        {
            TitolGrafica = Recursos.Idioma.Cadencia,
            LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart() { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList()
        });
        llistaLinechart.Add(new IoT_Web.CreadorPDF.Linechart()
        {
            TitolGrafica = Recursos.Idioma.ProductesTotals,
            LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart() { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.ProductesTotals }).ToList()
        });

        document.Open();
        document.AddAuthor("Drabetec");

        PdfContentByte cb = writer.DirectContent;

        // The cover page comes first, then the index page, then the chart pages.
        CreadorPDF.CrearPortadaPDF(document, cb, NomTraduit, Inici.ToString(), Final.ToString(), tempsProduccioTotal, set.ObtenirFabrica());

        // Ranges longer than this many days shift the index page numbers in CrearIndex.
        var pagIndex = 9;
        CrearIndex(document, cb, writer, pagIndex);

        CreadorPDF.AddLogoText(document, Inici, Final, tempsProduccioTotal, cb, writer);

        TimeSpan duracioGrafics = Final - Inici;
        double temps = duracioGrafics.TotalMilliseconds;
        // Vertical position on the page; each chart call gets it by reference and may move it down
        // or start a new page.
        float altura_grafica = 700f;

        // Afegir títol
        cb.SetRGBColorFill(0, 0, 0);
        cb.SetFontAndSize(BaseFont.CreateFont(), 20);
        cb.BeginText();
        cb.ShowTextAligned(Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
        cb.EndText();

        // Ten date-time pairs splitting the range, used as time-axis marks by the timeline charts.
        var pairs = IoT_Web.CreadorPDF.GetDateTimePairs(Inici, Final, 10);

        // The summary table gets the final running product total and the number of state records
        // with EstatId 5.
        CreadorPDF.AddDadesTable(document, Inici, Final, ref altura_grafica, cb, tempsProduccioTotal, Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().ProductesTotals, Estats.Count(e => e.EstatId == 5), Recursos.Idioma.ProductesTotals, OeeGeneral, OeeIntern);
        // Product timeline: the states are drawn in their product colors rather than their state
        // colors.
        CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina() { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), document, Inici, Final, tempsProduccioTotal, temps, ref altura_grafica, pairs, cb, Recursos.Idioma.Producte, writer);

        foreach (var grafica in llistaLinechart)
        {
            CreadorPDF.AddLinechart(document, grafica.LlistaLinechart, Inici, Final, tempsProduccioTotal, true, false, false, temps, ref altura_grafica, pairs, cb, grafica.TitolGrafica, writer);
        }

        //Estat de la màquina
        CreadorPDF.AddBarchart(document, Inici, Final, tempsProduccioTotal, temps, ref altura_grafica, pairs, cb, Recursos.Idioma.MaquinaEstats, writer);

        //Pie chart
        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat() { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), document, Inici, Final, tempsProduccioTotal, ref altura_grafica, cb, Recursos.Idioma.PercentatgeEstats, writer);

        //Gràfica OEE
        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, document, Inici, Final, tempsProduccioTotal, ref altura_grafica, cb, writer, Estats.Max(e => e.ProductesTotals), (int)Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes), Estats.Max(e => e.RebuigTotal) - Estats.Min(x => x.RebuigTotal), false);

        CreadorPDF.AddAlarmeschart(document, Inici, Final, temps, ref altura_grafica, pairs, cb, tempsProduccioTotal, Recursos.Idioma.GraficaAlarmes, writer);

        // Gràfica de donut de les alarmes (amb llegenda a l'esquerra)
        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma() { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), document, Inici, Final, tempsProduccioTotal, ref altura_grafica, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
        // Creem una taula a dota de pàgina amb el detall de les alarmes trobats
        CreadorPDF.AddAlarmesTablePnP(document, Inici, Final, ref altura_grafica, cb, tempsProduccioTotal, Recursos.Idioma.LlistatAlarmes, writer);
        document.Close();

        // ToArray still returns the buffered bytes after Close has finished the document.
        return workStream.ToArray();
    }
    /// <summary>
    /// Gathers the general OEE inputs from the loaded states and alarms; DuracioTotal and
    /// TempsDisponible are in seconds, TempsExecute in minutes.
    /// </summary>
    public DadesCalculOEE ObtenirDadesOEE()
    {
        var dades = new DadesCalculOEE(); //mètode el qual obté les dades filtrades (les d'entrada i calcula les que falten)
        dades.DuracioTotal = (Final - Inici).TotalSeconds;

        //tiemp disponible = producción + tiempos activos de alarmas + mantenimiento preventivo + preparación de utillajes o cambio de herramientas 
        //- tiempo en el que el operario dispone de la máquina en exclusiva pero no esta trabajando 
        //(no tiene alarmas y no esta haciendo ninguna operación de las nombradas anteriormente)
        //TEMPS DISPONIBLE NO TÉ EN COMPTE LES PERDUDES EN EL TEMPS DE REFERENCIA
        dades.TempsDisponible = Estats
            .Where(e => e.EstatId == 4 || e.EstatId == 5 || e.EstatId == 6 || e.EstatId == 3)
            .OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
        dades.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
        // Counts merged alarms, so a run of adjacent same-id records counts once.
        dades.NAlarmes = Alarmes.Count(); //número alarmes - recompte d'alarmes (Només d'alarmes)
        dades.ProductesTotals = Estats.Max(e => e.ProductesTotals);
        // Rejects in the range are the spread of the running reject total; with totals from 0 to
        // 12 this gives 12.
        dades.ProductesRebutjats = Estats.Max(e => e.RebuigTotal) - Estats.Min(e => e.RebuigTotal);
        dades.CapaitatProductiva = CapacitatProductiva;


        return dades;
    }
    /// <summary>
    /// Internal OEE inputs: same as ObtenirDadesOEE except for how available time is derived.
    /// </summary>
    public DadesCalculOEE ObtenirDadesOEEIntern()
    {
        var dades = new DadesCalculOEE();
        dades.DuracioTotal = (Final - Inici).TotalSeconds;
        // Available time is the whole window minus state 6; an 8 h window (28800 s) with 30 min of
        // state 6 gives 27000 s.
        dades.TempsDisponible = dades.DuracioTotal - Estats.Where(e => e.EstatId == 6).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
        dades.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes); //Temps de producció efectiva
        dades.NAlarmes = Alarmes.Count();
        dades.ProductesTotals = Estats.Max(e => e.ProductesTotals);
        dades.ProductesRebutjats = Estats.Max(e => e.RebuigTotal) - Estats.Min(e => e.RebuigTotal);
        dades.CapaitatProductiva = CapacitatProductiva;

        return dades;
    }
    /// <summary>
    /// Has colors assigned for each distinct product id, then copies each product's color onto
    /// every state. Each product id in Estats is expected to be a key of InfosProductes once
    /// AssignarColorProducte returns.
    /// </summary>
    private void ObtenirColorProductes()
    {
        AssignarColorProducte(Estats.GroupBy(e => e.ProducteId).Select(g => g.Key).ToList());
        foreach (var estat in Estats)
        {
            estat.ColorProducte = InfosProductes[estat.ProducteId].Color;
        }
    }
    /// <summary>
    /// Builds the state query for the Inici–Final range; the table name is the machine's Nom. A
    /// non-zero shift adds a time-of-day filter and stores the shift bounds for the reader.
    /// </summary>
    private string CrearQuery(int torn)
    {
        // Shift 0 means the whole day and leaves iniciTorn and finalTorn unchanged.
        if (torn != 0)
        {
            TimeSpan inici, final;
            inici = sessio.IntervalTorn(torn, out final);
            iniciTorn = inici;
            finalTorn = final;
            // Rows are kept if they overlap the date range, then filtered by start time of day.
            // For a 06:00–14:00 shift it uses AND, keeping 06:00 to 14:00. For a 22:00–06:00 shift
            // inici > final, so OR keeps times from 22:00 or up to 06:00 across midnight.
            return $"WITH CTE AS" +
                $" (SELECT Inici, Duracio, Final, EstatId, InfoId, AlarmaId, ProducteId, ProductesTotals, RebuigTotal, cast(Inici as time)[temps] FROM {Nom} WHERE (Inici >= @inici OR Final >= @inici) AND (Inici <= @final OR Final <= @final))" +
            $" SELECT Inici, Duracio, Final, EstatId, InfoId, AlarmaId, ProducteId, ProductesTotals, RebuigTotal, cast(Inici as time)[temps] FROM CTE WHERE [temps] >= @iniciTorn {(inici <= final ? "AND" : "OR")} [temps] <= @finalTorn ORDER BY Inici";
        }
        // Same overlap test without a time filter; states that began before Inici or end after
        // Final are included and later clipped.
        return $"SELECT * FROM {Nom} " +
            $"WHERE (Inici >= @inici OR Final >= @inici) AND (Inici <= @final OR Final <= @final) " +
            $"ORDER BY Inici";
    }
    /// <summary>
    /// Reads the query rows in start order into Estats. The stored cumulative counters are turned
    /// into totals that start at 0 for the first row, and each state's own product and reject
    /// counts are derived from them.
    /// </summary>
    private void ObtenirLlistaEstatsBD(string query)
    {
        // The flag and count pairs carry the counter state between rows; they are seeded by the
        // first row and updated by the Calcular helpers through ref.
        var productesAnterior = false;
        int productesFabricats = 0;

        var rebutjAnterior = false;
        int rebutj = 0;

        using (SqlConnection con = new SqlConnection(ConexioStr))
        {
            using (SqlCommand cmd = new SqlCommand(query, con))
            {
                // Both shift parameters are always added; the whole-day query does not refer to
                // them.
                cmd.Parameters.AddWithValue("@inici", Inici);
                cmd.Parameters.AddWithValue("@final", Final);
                cmd.Parameters.AddWithValue("@iniciTorn", iniciTorn);
                cmd.Parameters.AddWithValue("@finalTorn", finalTorn);

                con.Open();
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    var estat = new EstatAranya()
                    {
                        Inici = (DateTime)reader["Inici"],
                        Duracio = (TimeSpan)reader["Duracio"],
                        Final = (DateTime)reader["Final"],
                        EstatId = Convert.ToInt32((byte)reader["EstatId"]),
                        InfoId = (short)reader["InfoId"],
                        AlarmaId = (short)reader["AlarmaId"],
                        ProductesTotals = (int)reader["ProductesTotals"],
                        RebuigTotal = (int)reader["RebuigTotal"],
                        Visible = true
                    };
                    // Video link set 30 seconds before the state starts; a state at 10:15:00 links
                    // to 10:14:30, written with semicolons between the fields.
                    estat.EnllacVideo = EnllacAxxonBase + estat.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss");

                    // Ids missing from the lookup leave Estat and Color unset.
                    if (InfosEstats.ContainsKey(estat.EstatId))
                    {
                        estat.Estat = InfosEstats[estat.EstatId].Nom;
                        estat.Color = InfosEstats[estat.EstatId].Color;
                    }

                    if (InfosDescripcions.ContainsKey(estat.InfoId))
                    {
                        estat.Info = InfosDescripcions[estat.InfoId].Descripcio;
                    }

                    // The product column may come back as int, short or string; any other value,
                    // such as a database null, becomes "-".
                    string producte = "-";
                    if (reader["ProducteId"] is Int32)
                    {

                        producte = ((Int32)reader["ProducteId"]).ToString();
                    }
                    else if (reader["ProducteId"] is Int16)
                    {

                        producte = ((Int16)reader["ProducteId"]).ToString();
                    }
                    else if (reader["ProducteId"] is string)
                    {
                        producte = ((string)reader["ProducteId"]);
                    }
                    estat.ProducteId = producte;

                    // Unknown products show their id as the name and get "orange", which
                    // ObtenirColorProductes later replaces.
                    if (InfosProductes.ContainsKey(estat.ProducteId))
                    {
                        estat.Producte = InfosProductes[estat.ProducteId].Nom;
                        estat.ColorProducte = InfosProductes[estat.ProducteId].Color;
                    }
                    else
                    {
                        estat.Producte = estat.ProducteId.ToString();
                        estat.ColorProducte = "orange";
                    }

                    // Si no és el primer registre ho calculem
                    if (Estats.Count() > 0)
                    {
                        //Comprovem el que compte disposem d'un estat que no sigui desconegut (que sigui d'aquells que calculen productes)
                        if (!estat.EstatId.Equals(0))
                        {
                            // State 0 is skipped here because it does not report counters. The
                            // per-state count is the rise of the running total over the previous
                            // state.
                            estat.ProductesTotals = CalcularProductesTotals(Estats.Last().ProductesTotals, estat.ProductesTotals, ref productesAnterior, ref productesFabricats);
                            estat.ProductesFabricatsEstat = estat.ProductesTotals - Estats.Last().ProductesTotals;
                            estat.RebuigTotal = CalcularProductesTotalsRebuig(Estats.Last().RebuigTotal, estat.RebuigTotal, ref rebutjAnterior, ref rebutj);
                            estat.ProductesRebuigEstat = estat.RebuigTotal - Estats.Last().RebuigTotal;
                        }
                        else
                        {
                            // State 0 repeats the previous totals and adds nothing.
                            estat.ProductesFabricatsEstat = 0;
                            estat.ProductesTotals = Estats.Last().ProductesTotals;
                            estat.ProductesRebuigEstat = 0;
                            estat.RebuigTotal = Estats.Last().RebuigTotal;
                        }

                    }
                    else
                    {
                        // The first row's raw counters are kept as the starting point and its
                        // visible totals are reset to 0, so the range reports only production from
                        // here. For example a raw counter of 1500 gives ProductesTotals 0 and
                        // productesFabricats 1500.
                        if (estat.ProductesTotals > 0)
                        {
                            productesAnterior = true;
                            productesFabricats = estat.ProductesTotals;
                        }
                        estat.ProductesFabricatsEstat = 0;
                        estat.ProductesTotals = 0;
                        if (estat.RebuigTotal > 0)
                        {
                            rebutjAnterior = true;
                            rebutj = estat.RebuigTotal;
                        }
                        estat.ProductesRebuigEstat = 0;
                        estat.RebuigTotal = 0;
                    }

                    Estats.Add(estat);
                }
            }
        }
    }   
    /// <summary>
    /// The query returns states that only overlap the range, so the first may start before Inici
    /// and the last may end after Final. Both are trimmed to the range. For example with Inici
    /// 08:00, a state from 07:50 to 08:10 becomes 08:00–08:10 with a 10-minute duration. Called
    /// only when Estats is not empty.
    /// </summary>
    private void CorregirEstatsTallats()
    {

        // COMPROVAR QUE L'INICI DEL PRIMER ESTAT SIGUI IGUAL AL DETERMINAT
        if (Estats.First().Inici < Inici)
        {
            Estats.First().Inici = Inici;
            Estats.First().Duracio = Estats.First().Final - Estats.First().Inici;
        }

        // COMPROVAR QUE EL FINAL DE L'ÚLTIM ESTAT SIGUI IGUAL AL DETERMINAT
        if (Estats.Last().Final > Final)
        {
            Estats.Last().Final = Final;
            Estats.Last().Duracio = Estats.Last().Final - Estats.Last().Inici;
        }
    }
    private void ObtenirEstatsFrequents()
    {
        // The base for the percentages is the span from the earliest start to the latest end, so
        // gaps between records count in it.
        TimeSpan interval = Estats.Max(e => e.Final) - Estats.Min(e => e.Inici);
        var grup = Estats.GroupBy(e => e.EstatId);

        foreach (var elem in grup)
        {
            var estat = new EstadistiquesEstat()
            {
                Duracio = TimeSpan.FromSeconds(elem.Sum(e => e.Duracio.TotalSeconds)),
                EstatId = elem.Key
            };

            if (InfosEstats.ContainsKey(estat.EstatId))
            {
                estat.Estat = InfosEstats[estat.EstatId].Nom;
                estat.Color = InfosEstats[estat.EstatId].Color;
            }
            else
            {
                estat.Estat = "";
            }

            // Share of the span, rounded to two decimals; 6 h of state 4 in an 8 h span gives 75.
            estat.Percentatge = (estat.Duracio.TotalMilliseconds / interval.TotalMilliseconds) * 100;
            estat.Percentatge = Math.Round(estat.Percentatge, 2);

            EstatsFrequents.Add(estat);
        }
        // Ordenem la llista perquè les d'hores es mostri descendent
        EstatsFrequents = EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();
    }
    /// <summary>
    /// Turns every state with a non-zero alarm id into an alarm entry, in start order.
    /// </summary>
    private void ObtenirAlarmes()
    {
        var alarmesFiltrades = Estats.Where(e => e.AlarmaId != 0);

        // Id of the last alarm added; it starts at 0, which no filtered state has, so the first
        // alarm always takes the add branch and Alarmes.Last() is never read on an empty list.
        var alarmaAnt = 0;
        foreach (var elem in alarmesFiltrades)
        {
            var alarma = new Alarma()
            {
                AlarmaId = elem.AlarmaId,
                Inici = elem.Inici,
                Duracio = elem.Duracio,
                Final = elem.Final,
                ProducteId = elem.ProducteId,
                Producte = elem.Producte,
                EnllacVideo = EnllacAxxonBase + elem.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss"),
                Visible = true
            };

            // Extends the last alarm only when the id repeats and the times touch exactly; id 12
            // from 08:00–08:05 and again 08:05–08:07 becomes one 7-minute alarm. Any gap or
            // different id starts a new entry.
            if (alarmaAnt == alarma.AlarmaId && Alarmes.Last().Final == alarma.Inici)
            {
                //En cas que l'última alarma del llistat sigui del mateix tipus i l'últim temps de l'alarma sigui el mateix que l'inici 
                //de l'altre alarma, s'allarga l'última alarma
                Alarmes.Last().Final = alarma.Final;
                Alarmes.Last().Duracio += alarma.Duracio;
            }
            else
            {
                alarmaAnt = alarma.AlarmaId;
                if (InfosAlarmes.ContainsKey(alarma.AlarmaId))
                {
                    alarma.Descripcio = InfosAlarmes[alarma.AlarmaId].Nom;
                }
                Alarmes.Add(alarma);
            }
        }
    }
    /// <summary>
    /// Counts merged alarms per id, ranks them, colors the top six by rank, and folds the rest into
    /// "Altres".
    /// </summary>
    private void ObtenirAlarmesFrequents()
    {
        var grup = Alarmes.GroupBy(a => a.AlarmaId);

        foreach (var elem in grup)
        {
            var llista = elem.ToList();
            var alarma = new EstadistiquesAlarma
            {
                AlarmaId = elem.Key,
            };
            if (InfosAlarmes.ContainsKey(alarma.AlarmaId))
            {
                alarma.Descripcio = InfosAlarmes[alarma.AlarmaId].Nom;
                alarma.Estat = InfosAlarmes[alarma.AlarmaId].Component;
            }

            alarma.Quantitat = llista.Count();
            // Share of all merged alarms, rounded to two decimals; 5 of 20 gives 25.
            alarma.Percentatge = Math.Round((double)alarma.Quantitat / (double)Alarmes.Count() * 100, 2);

            AlarmesFrequents.Add(alarma);
        }
        if (AlarmesFrequents.Count() > 0)
        {
            // Ordenem la llista perquè les d'hores es mostri descendent
            AlarmesFrequents = AlarmesFrequents.OrderByDescending(a => a.Percentatge).Take(6).ToList();
            for (int i = 0; i < AlarmesFrequents.Count(); i++)
            {
                AlarmesFrequents[i].Color = IoT_Web.Constants.LlistaColorsAlarmes[i];
            }
            // Si hi ha més de 6 alarmes, posarem “Altres” amb el percentatge restant després de les 6 alarmes més comunes
            if (grup.Count() > 6)
            {
                var altresAlarmes = new EstadistiquesAlarma
                {
                    AlarmaId = 0,
                    Descripcio = "*" + Recursos.Idioma.Altres,
                    Estat = "Altres",
                    Color = "red",
                    Quantitat = Alarmes.Count() - AlarmesFrequents.Sum(e => e.Quantitat),
                    Percentatge = Math.Round(100 - AlarmesFrequents.Sum(e => e.Percentatge), 2)
                };
                AlarmesFrequents.Add(altresAlarmes);
            }
        }
    }
    /// <summary>
    /// genera el pdf per descarregar des de la WEB
    /// </summary>
    public void GenerarPDF()
    {
        var set = new SettingsController();

        var workStream = new MemoryStream();

        Document document = new Document(PageSize.A4);
        PdfWriter writer = PdfWriter.GetInstance(document, workStream);
        TimeSpan tempsProduccio = Final - Inici;
        var tempsProduccioTotal = tempsProduccio.Days.ToString() + "d " + tempsProduccio.Hours.ToString() + "h " + tempsProduccio.Minutes.ToString() + "m " + tempsProduccio.Seconds.ToString() + "s";

        // The same report as GenerarPDFAPI, except here the second series is drawn as bars and the
        // result is saved at the end rather than returned.
        CreadorPDF = new IoT_Web.CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, null, set.ObtenirFabrica(), tempsProduccioTotal, DadesGeneriques);

        var llistaLinechart = new List<IoT_Web.CreadorPDF.Linechart>();
        llistaLinechart.Add(new IoT_Web.CreadorPDF.Linechart()
        {
            TitolGrafica = Recursos.Idioma.Cadencia,
            LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart() { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList()
        });
        llistaLinechart.Add(new IoT_Web.CreadorPDF.Linechart()
        {
            TitolGrafica = Recursos.Idioma.ProductesTotals,
            LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart() { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.ProductesTotals }).ToList()
        });

        document.Open();
        document.AddAuthor("Drabetec");

        PdfContentByte cb = writer.DirectContent;

        CreadorPDF.CrearPortadaPDF(document, cb, NomTraduit, Inici.ToString(), Final.ToString(), tempsProduccioTotal, set.ObtenirFabrica());

        var pagIndex = 9;
        CrearIndex(document, cb, writer, pagIndex);

        CreadorPDF.AddLogoText(document, Inici, Final, tempsProduccioTotal, cb, writer);

        TimeSpan duracioGrafics = Final - Inici;
        double temps = duracioGrafics.TotalMilliseconds;
        float altura_grafica = 700f;

        // Afegir títol
        cb.SetRGBColorFill(0, 0, 0);
        cb.SetFontAndSize(BaseFont.CreateFont(), 20);
        cb.BeginText();
        cb.ShowTextAligned(Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
        cb.EndText();

        var pairs = IoT_Web.CreadorPDF.GetDateTimePairs(Inici, Final, 10);

        CreadorPDF.AddDadesTable(document, Inici, Final, ref altura_grafica, cb, tempsProduccioTotal, Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().ProductesTotals, Estats.Count(e => e.EstatId == 5), Recursos.Idioma.ProductesTotals, OeeGeneral, OeeIntern);
        CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina() { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, EstatId = e.EstatId, Estat = e.Estat }).ToList(), document, Inici, Final, tempsProduccioTotal, temps, ref altura_grafica, pairs, cb, Recursos.Idioma.Producte, writer);

        // Only the first series, cadence, is drawn as a line; the running product total goes to
        // AddBarChart.
        bool primer = true;
        foreach (var grafica in llistaLinechart)
        {
            // De la primera gràfica la volem posar com a línia
            if (primer)
            {
                CreadorPDF.AddLinechart(document, grafica.LlistaLinechart, Inici, Final, tempsProduccioTotal, true, false, false, temps, ref altura_grafica, pairs, cb, grafica.TitolGrafica, writer);
                primer = false;
            }
            else
            {
                CreadorPDF.AddBarChart(document, grafica.LlistaLinechart, Inici, Final, tempsProduccioTotal, true, false, false, temps, ref altura_grafica, pairs, cb, grafica.TitolGrafica, writer);
            }
        }

        //Estat de la màquina
        CreadorPDF.AddBarchart(document, Inici, Final, tempsProduccioTotal, temps, ref altura_grafica, pairs, cb, Recursos.Idioma.MaquinaEstats, writer);

        //Pie chart
        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat() { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), document, Inici, Final, tempsProduccioTotal, ref altura_grafica, cb, Recursos.Idioma.PercentatgeEstats, writer);

        //Gràfica OEE
        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, document, Inici, Final, tempsProduccioTotal, ref altura_grafica, cb, writer, Estats.Max(e => e.ProductesTotals), (int)Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes), Estats.Max(e => e.RebuigTotal) - Estats.Min(x => x.RebuigTotal), false);

        CreadorPDF.AddAlarmeschart(document, Inici, Final, temps, ref altura_grafica, pairs, cb, tempsProduccioTotal, Recursos.Idioma.GraficaAlarmes, writer);

        // Gràfica de donut de les alarmes (amb llegenda a l'esquerra)
        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma() { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), document, Inici, Final, tempsProduccioTotal, ref altura_grafica, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
        // Creem una taula a dota de pàgina amb el detall de les alarmes trobats
        CreadorPDF.AddAlarmesTablePnP(document, Inici, Final, ref altura_grafica, cb, tempsProduccioTotal, Recursos.Idioma.LlistatAlarmes, writer);
        document.Close();

        // Hands the finished bytes to the report writer together with the machine name and range
        // for storage.
        CreadorPDF.GuardarPDF(workStream.ToArray(), NomTraduit, Inici.ToString(), Final.ToString());
    }
    /// <summary>
    /// Writes the index page with a fixed page number for each section, then starts a new page.
    /// Ranges longer than periode days move the later sections one page on.
    /// </summary>
    private void CrearIndex(Document doc, PdfContentByte cb, PdfWriter writer, int periode)
    {
        CreadorPDF.AfegirText(cb, 30, Recursos.Idioma.Index, 250, 720, 0);

        float altura_grafica = 645;

        var resultat = 0;
        // Eight empty lines move the document's flow below the index title drawn directly on the
        // page.
        for (int i = 0; i < 8; i++)
        {
            CreadorPDF.AfegirSaltLinia(doc);
        }


        // With periode 9, a 12-day range gives resultat 1, so Cadencia is listed at page 5 instead
        // of 4.
        if ((Final - Inici).TotalDays > periode)
        {
            resultat = 1;
        }

        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref altura_grafica, 3, writer);

        // Long ranges list the product section under the percentage title instead of the product
        // timeline title.
        if ((Final - Inici).TotalDays > periode)
        {
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeProductes, ref altura_grafica, 4, writer);
        }
        else
        {
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Producte, ref altura_grafica, 4, writer);
        }
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencia, ref altura_grafica, 4 + resultat, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ProductesTotals, ref altura_grafica, 4 + resultat, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.MaquinaEstats, ref altura_grafica, 5 + resultat, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeEstats, ref altura_grafica, 5 + resultat, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaOEE, ref altura_grafica, 5 + resultat, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref altura_grafica, 6 + resultat, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref altura_grafica, 6 + resultat, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref altura_grafica, 6 + resultat, writer);
        doc.NewPage();
    }
    /// <summary>
    /// Mètode per obtenir l'objecte amb la informació de la última màquina el qual sera emprat en la vista d'Overview.
    /// </summary>
    /// <param name="nomMaquina">Nom de la màquina</param>
    /// <param name="idMaquina">Id de la màquina</param>
    public InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina, int idMaquina)
    {
        // Works on a new instance for the day up to now, so this object's own data is neither used
        // nor changed.
        var maquina = new Aranya()
        {
            Nom = nomMaquina,
            IniciStr = DateTime.Now.AddDays(-1).ToString(),
            FinalStr = DateTime.Now.ToString(),
            IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(),
            FinalAnteriorStr = DateTime.Now.ToString(),
            TipusMaquina = "Aranya",
            IdMaquina = idMaquina
        };

        // Default result with all state flags false, returned unchanged when the table has no data
        // from the last day.
        var infoMaquina = new InformacioMaquina24Hores()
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
        // Only loads the day's states when the newest stored record is less than a day old.
        if (maquina.DataMaxima > DateTime.Now.AddDays(-1))
        {
            maquina.ObtenirInfoMaquina(0);
            if (maquina.Estats.Count() > 0)
            {
                var dadesMaquina = new InformacioMaquina24Hores()
                {
                    Nom = maquina.Nom,
                    Cadencia = maquina.Cadencies.Average(c => c.Valor), //Com que ara no utilitzem cadència posem un mitjana per poder comparar amb el objectiu
                    ProductesTotals = maquina.Estats.Max(e => e.ProductesTotals), //Perquè no han reiniciat el comptador tenim en compte només el últim valor.
                    HoraActualitzacio = maquina.Estats.Last().Final.ToString(), //La hora del final de l'últim estat.
                    ProducteActual = maquina.Estats.Last().Producte, //Nom del producte de l'últim estat
                    Desconegut = maquina.Estats.Last().EstatId == 0, //True si és desconegut
                    Esperant = maquina.Estats.Last().EstatId == 1, //True si està esperant
                    Aturat = maquina.Estats.Last().EstatId == 2, //True si està aturat
                    Restablint = maquina.Estats.Last().EstatId == 3, //True si està restablint
                    Funcionament = maquina.Estats.Last().EstatId == 4, //True si està en funcionament
                    CanviDeFormat = maquina.Estats.Last().EstatId == 5, //True si està en canvi de format
                    Interromput = maquina.Estats.Last().EstatId == 6, //True si està interromput
                    Retingut = maquina.Estats.Last().EstatId == 7, //True si està retingut
                    Estat = maquina.Estats.Last().Estat,
                    UrlAxxon = maquina.Estats.Last().EnllacVideo
                };
                infoMaquina = dadesMaquina;
            }
            else
            {
                // Without states, the video link points at the current time with no 30-second
                // offset.
                infoMaquina.UrlAxxon = maquina.EnllacAxxonBase + DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss");
            }
            //Mirem també les dades sobre alarmes
            if (maquina.Alarmes.Count() > 0)
            {
                infoMaquina.NumeroAlarmes = maquina.Alarmes.Count();
            }
            else
            {
                infoMaquina.NumeroAlarmes = 0;
            }

        }

        return infoMaquina;
    }
    /// <summary>
    /// Range passed between the sub-machine loaders: date strings for the current and the previous
    /// period plus a shift number, 0 for the whole day.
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
    /// <summary>
    /// State record with the running product and reject totals for the loaded range.
    /// </summary>
    public class EstatAranya : IoT_Web.Maquines.Maquina.EstatMaquina
    {
        public int ProductesTotals { get; set; }
        public int RebuigTotal { get; set; }
    }
    /// <summary>
    /// Builds and loads one sub-machine from a CFG_SubMaquines row, named parent name plus "_" plus
    /// the row's Nom. On return the filter is rebuilt from the dates the instance ended up using.
    /// </summary>
    private static Aranya ObtenirAranya(SqlDataReader reader, string nomMaquina, ref Filtre filtre, bool check = false)
    {
        var aranya = new Aranya()
        {
            IdMaquina = (int)reader["Id"],
            Nom = nomMaquina + "_" + (string)reader["Nom"],
            IniciStr = filtre.inici,
            FinalStr = filtre.final,
            IniciAnteriorStr = filtre.iniciAnterior,
            FinalAnteriorStr = filtre.finalAnterior,
            TipusMaquina = "Aranya"
        };

        aranya.ObtenirIntervalDB();
        // With check, the filter's dates are used after ComprovarInterval has checked them against
        // the stored data.
        if (check)
        {
            aranya.ComprovarInterval();
            aranya.ObtenirInfoMaquina(filtre.torn);
        }
        else
        {
            // Without check, the window is moved to the last day of stored data; a DataMaxima of
            // DateTime.MinValue skips loading entirely.
            if (aranya.DataMaxima != DateTime.MinValue)
            {
                aranya.FinalStr = aranya.DataMaxima.ToString();
                // The new start is one day before Final, and the previous period spans all stored
                // data.
                aranya.IniciStr = aranya.Final.AddDays(-1).ToString();
                aranya.IniciAnteriorStr = aranya.DataMinima.ToString();
                aranya.FinalAnteriorStr = aranya.DataMaxima.ToString();
                aranya.ObtenirInfoMaquina(filtre.torn);
            }
        }

        // Parsing and re-formatting puts the dates in this culture's default format, whether or
        // not data was loaded.
        filtre = new Filtre(DateTime.Parse(aranya.IniciStr).ToString(), DateTime.Parse(aranya.FinalStr).ToString(), DateTime.Parse(aranya.IniciAnteriorStr).ToString(), DateTime.Parse(aranya.FinalAnteriorStr).ToString(), filtre.torn);

        return aranya;
    }
    /// <summary>
    /// Returns one loaded instance per sub-machine of the given parent. The same Filtre is passed
    /// on from row to row, so each sub-machine starts from the range the previous one wrote back
    /// and the caller receives the last one's range.
    /// </summary>
    public static List<Aranya> ObtenirSubmaquines(int idMaquina, string nomMaquina, ref Filtre filtre, bool check = false)
    {
        List<Aranya> aranyas = new List<Aranya>();

        var comanda = "SELECT * FROM CFG_SubMaquines WHERE MaquinaPare = @idMaquina;";

        using (var con = new SqlConnection(Sessio.GetConnexio()))
        {
            using (var cmd = new SqlCommand(comanda, con))
            {
                cmd.Parameters.AddWithValue("@idMaquina", idMaquina);
                con.Open();
                // The reader stays open while each instance loads its own data over separate
                // connections.
                var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    var aranya = ObtenirAranya(reader, nomMaquina, ref filtre, check);
                    if (aranya != null)
                    {
                        aranyas.Add(aranya);
                    }

                }
            }
        }
        return aranyas;
    }
}
