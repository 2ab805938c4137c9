/*
 * Loads one grouping machine's state history for a time window, turns it into alarms, frequency
 * statistics and two OEE results, and renders all of it as a PDF. ObtenirInfoMaquina is the entry
 * point: it queries state rows from the table named by Nom, rebases the product and reject
 * counters so they count from the first row, clips the first and last state to the window, then
 * derives everything else from the shared Estats list. The PDF builders and the 24-hour summary
 * only read the lists and OEE results that ObtenirInfoMaquina fills, so they must run after it.
 * Static helpers read the sub-machines of type 10 under a parent machine, build and load one
 * Agrupador per row through a shared ref Filtre, and compute each one's share of all products. The
 * constructor creates the four lists empty and the loaders only append to them, so loading twice
 * on one instance accumulates into the same lists.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using static Recursos.Idioma;
using IoT_Web;
using IoT_Web.Maquines;
using IoT_Web.Controllers.Settings;
using IoT_Web.InfoSessio;
using IoT_Web.OEE;
using static IoT_Web.CreadorPDF;
using System.IO;

/// <summary>
/// Clase del Agrupador.
/// </summary>
public class Agrupador : Maquina
{
    /// <summary>
    /// Obtiene la información de la máquina.
    /// </summary>
    /// <param name="torn">Núm. del torn.</param>
    public void ObtenirInfoMaquina(int torn)
    {
        string tipusMaquina = "Agrupadors";
        // Generic machine information is loaded before the state query because each row read next
        // is labelled from the Infos* dictionaries and needs ConexioStr, and neither is filled in
        // this class.
        ObtenirInformacioGenericaNew(tipusMaquina);
        ObtenirLlistaEstatsBD(CrearQuery(torn));
        // Every step below needs at least one state: CorregirEstatsTallats and Estats.Last() throw
        // on an empty list, and so do the Max/Min calls in the OEE data. With no rows the JSON
        // properties are left untouched.
        if (Estats.Count > 0)
        {
            ObtenirColorProductes();
            // Clipping runs before alarms and statistics are derived, so alarm durations,
            // frequent-state totals and OEE times all use the clipped first and last state.
            CorregirEstatsTallats();
            ObtenirAlarmes();
            ObtenirLlistaCadencia();
            ObtenirEstatsFrequents();
            ObtenirAlarmesFrequents();
            // The product figure passed is the last state's rebased cumulative total, that is, the
            // number of products counted since the first row of the window.
            CalcularDadesGenerals(Estats.ConvertAll(x => (EstatMaquina)x), EstatsFrequents.ConvertAll(x => (EstadistiquesEstat)x), Estats.Last().ProductesTotals, Cadencies.ConvertAll(x => (Cadencia)x));
            ObtenirOEE();
            // Serialisation comes last so the JSON carries product colours, clipped durations and
            // the rebased counters.
            EstatsJson = Newtonsoft.Json.JsonConvert.SerializeObject(Estats);
            AlarmesJson = Newtonsoft.Json.JsonConvert.SerializeObject(Alarmes);
            CadenciesJson = Newtonsoft.Json.JsonConvert.SerializeObject(Cadencies);
        }
    }

    /// <summary>
    /// Obtiene el oee.
    /// </summary>
    public void ObtenirOEE()
    {
        // Two separate CalculOEE objects are built from two data sets that differ only in
        // TempsDisponible. After this method the _calculOEE field holds the internal calculation.
        _calculOEE = new CalculOEE(ObtenirDadesOEE()); //calcula el OEE
        _calculOEE.CalcularOEE();
        OeeGeneral = _calculOEE.Resultats;

        _calculOEE = new CalculOEE(ObtenirDadesOEEIntern()); //calcula el OEE intern
        _calculOEE.CalcularOEEIntern();
        OeeIntern = _calculOEE.Resultats;
    }

    /// <summary>
    /// Genera el PDF de la máquina.
    /// </summary>
    /// <returns></returns>
    internal byte[] GenerarPDFAPI()
    {
        // Builds the same report as GenerarPDF but returns the bytes instead of saving them, and
        // draws an empty-space section where GenerarPDF draws the OEE chart.
        var settings = new IoT_Web.Controllers.Settings.SettingsController();
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
        var document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
        var writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, memoryStream);

        TimeSpan duradaInicialFinal = Final - Inici;
        // Formats the window length as days, hours, minutes and seconds; a window of 1 day 2 h 3
        // min 4 s gives "1d 2h 3m 4s". Days is not capped, so a 40-day window shows "40d ...".
        string tempsTotal = duradaInicialFinal.Days.ToString() + "d " + duradaInicialFinal.Hours.ToString() + "h " + duradaInicialFinal.Minutes.ToString() + "m " + duradaInicialFinal.Seconds.ToString() + "s";

        // CreadorPDF must be assigned before CrearIndex runs, because CrearIndex draws through
        // this property.
        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, null, settings.ObtenirFabrica(), tempsTotal, DadesGeneriques);

        var linechartlist = new List<Linechart>();
        // Cadence values are truncated by the int cast, so 12.9 is plotted as 12.
        linechartlist.Add(new Linechart { TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = Cadencies.Select(e => new DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList() });
        linechartlist.Add(new Linechart { TitolGrafica = Recursos.Idioma.ProductesTotals, LlistaLinechart = Estats.Select(e => new DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.ProductesTotals }).ToList() });

        // The document has to be open before anything is written through writer.DirectContent.
        document.Open();
        document.AddAuthor("Drabetec");
        iTextSharp.text.pdf.PdfContentByte cb = writer.DirectContent;

        CreadorPDF.CrearPortadaPDF(document, cb, NomTraduit, Inici.ToString(), Final.ToString(), tempsTotal, settings.ObtenirFabrica());
        // Number of days above which CrearIndex shifts the later sections one page and retitles
        // the product section.
        int periode = 9;
        CrearIndex(document, cb, writer, periode);
        CreadorPDF.AddLogoText(document, Inici, Final, tempsTotal, cb, writer);

        var horesEntreFechasDouble = duradaInicialFinal.TotalMilliseconds;

        // y is the vertical drawing position on the page. It is passed by ref to every section so
        // each one can move it for the next.
        float y = 700;
        cb.SetRGBColorFill(0, 0, 0);
        cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);
        cb.BeginText();
        cb.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
        cb.EndText();

        // One list of date pairs is computed once and shared by every time-axis chart below, so
        // all of them use the same axis.
        var listaParesFecha = GetDateTimePairs(Inici, Final, 10);

        // The count passed here is the number of state rows with id 5, not their combined
        // duration.
        CreadorPDF.AddDadesTable(document, Inici, Final, ref y, cb, tempsTotal, Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().ProductesTotals, Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.ProductesTotals, OeeGeneral, OeeIntern, false);
        // The states are copied with ColorProducte as their colour, so this bar chart is coloured
        // by product rather than by machine state.
        CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), document, Inici, Final, tempsTotal, horesEntreFechasDouble, ref y, listaParesFecha, cb, Recursos.Idioma.Producte, writer);
        foreach (var grafica in linechartlist)
        {
            CreadorPDF.AddLinechart(document, grafica.LlistaLinechart, Inici, Final, tempsTotal, true, false, false, horesEntreFechasDouble, ref y, listaParesFecha, cb, grafica.TitolGrafica, writer);
        }
        CreadorPDF.AddBarchart(document, Inici, Final, tempsTotal, horesEntreFechasDouble, ref y, listaParesFecha, cb, Recursos.Idioma.MaquinaEstats, writer);
        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), document, Inici, Final, tempsTotal, ref y, cb, Recursos.Idioma.PercentatgeEstats, writer);
        CreadorPDF.AddEmptySpaceMXP(document, Inici, Final, tempsTotal, ref y, listaParesFecha, cb, writer);
        CreadorPDF.AddAlarmeschart(document, Inici, Final, horesEntreFechasDouble, ref y, listaParesFecha, cb, tempsTotal, Recursos.Idioma.GraficaAlarmes, writer);
        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), document, Inici, Final, tempsTotal, ref y, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
        CreadorPDF.AddAlarmesTablePnP(document, Inici, Final, ref y, cb, tempsTotal, Recursos.Idioma.LlistatAlarmes, writer);

        // Closing finalises the PDF into memoryStream. ToArray is read afterwards, which
        // MemoryStream still allows once closed, so the returned bytes are the complete file.
        document.Close();
        byte[] content = memoryStream.ToArray();

        return content;
    }

    /// <summary>
    /// Obtiene los datos para calcular el oee.
    /// </summary>
    /// <returns></returns>
    public DadesCalculOEE ObtenirDadesOEE()
    {
        var dadesCalcul = new DadesCalculOEE();

        // The total is the requested window in seconds, not the span covered by the returned rows.
        dadesCalcul.DuracioTotal = (Final - Inici).TotalSeconds;
        // Available time is the summed duration, in seconds, of states with ids 3, 4, 5 and 6;
        // states with any other id count as unavailable.
        dadesCalcul.TempsDisponible = (from e in Estats
                                       where e.EstatId == 4 || e.EstatId == 5 || e.EstatId == 6 || e.EstatId == 3
                                       orderby e.Inici
                                       select e.Duracio.TotalSeconds).Sum();
        // Running time is in minutes, unlike the two seconds-based times above. For example, two
        // id-4 states of 90 s and 30 s give 2.0.
        dadesCalcul.TempsExecute = (from e in Estats
                                    where e.EstatId == 4
                                    select e.Duracio.TotalMinutes).Sum();
        dadesCalcul.NAlarmes = Alarmes.Count();
        // Uses the largest rebased cumulative product count in the window, not the sum of
        // ProductesFabricatsEstat.
        dadesCalcul.ProductesTotals = Estats.Max(e => e.ProductesTotals);
        // Rejects are the spread of the rebased cumulative reject counter; a minimum of 0 and a
        // maximum of 7 give 7.
        dadesCalcul.ProductesRebutjats = Estats.Max(e => e.RebuigTotal) - Estats.Min(e => e.RebuigTotal);
        dadesCalcul.CapaitatProductiva = CapacitatProductiva;

        return dadesCalcul;
    }

    /// <summary>
    /// Obtiene los datos para calcular el oee intern.
    /// </summary>
    /// <returns></returns>
    public DadesCalculOEE ObtenirDadesOEEIntern()
    {
        var dadesCalcul = new DadesCalculOEE();

        dadesCalcul.DuracioTotal = (Final - Inici).TotalSeconds;
        // Internal availability is the whole window minus the time spent in state 6. An 8 h window
        // with 1 h in state 6 gives 28800 − 3600 = 25200 s.
        dadesCalcul.TempsDisponible = dadesCalcul.DuracioTotal - (from e in Estats
                                                                  where e.EstatId == 6
                                                                  orderby e.Inici
                                                                  select e.Duracio.TotalSeconds).Sum();
        dadesCalcul.TempsExecute = (from e in Estats
                                    where e.EstatId == 4
                                    select e.Duracio.TotalMinutes).Sum();
        dadesCalcul.NAlarmes = Alarmes.Count();
        dadesCalcul.ProductesTotals = Estats.Max(e => e.ProductesTotals);
        dadesCalcul.ProductesRebutjats = Estats.Max(e => e.RebuigTotal) - Estats.Min(e => e.RebuigTotal);
        dadesCalcul.CapaitatProductiva = CapacitatProductiva;

        return dadesCalcul;
    }

    /// <summary>
    /// Crea la consulta para los estados.
    /// </summary>
    /// <param name="torn">Núm. del torn.</param>
    private string CrearQuery(int torn)
    {
        // A shift number of 0 means no shift filter: the whole window is queried.
        if (torn != 0)
        {
            // Gets the shift start and, through the out parameter, its end as times of day.
            TimeSpan iniciTorn = sessio.IntervalTorn(torn, out TimeSpan finalTorn);

            // The inner query keeps rows that overlap the window. Since Inici ≤ Final, the first
            // pair of conditions reduces to Final ≥ start and the second to Inici ≤ end. The outer
            // query then tests only the time of day of Inici. A shift of 06:00–14:00 uses AND, so
            // both bounds must hold. A shift that crosses midnight, such as 22:00–06:00, uses OR,
            // so rows starting at 23:00 or at 05:00 both pass. Dates are written with style 120
            // (yyyy-MM-dd HH:mm:ss).
            return
                $"WITH CTE AS (SELECT Duracio, Inici, Final, EstatId, InfoId, Cadencia, Magatzem, AlarmaId, ProductesTotals, RebuigTotal, ProducteId, EnllacVideo, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, cast(Inici as time)[temps] FROM {Nom} WHERE (Inici >= Convert(datetime, '{Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final >= Convert(datetime, '{Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120)) AND (Inici <= Convert(datetime, '{Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final <= Convert(datetime, '{Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120))) " + $"SELECT Duracio, Inici, Final, EstatId, InfoId, Cadencia, Magatzem, AlarmaId, ProductesTotals, RebuigTotal, ProducteId, EnllacVideo, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, cast(Inici as time)[temps] FROM CTE WHERE [temps] >= '{iniciTorn.ToString()}' {(iniciTorn <= finalTorn ? "AND" : "OR")} [temps] <= '{finalTorn.ToString()}' ORDER BY Inici";
        }
        // Without a shift, every overlapping row is returned. The ORDER BY Inici matters: the
        // reader rebases counters against the previous row, and later code treats First and Last
        // as the earliest and latest states.
        return $"SELECT * FROM {Nom} WHERE (Inici >= Convert(datetime, '{Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final >= Convert(datetime, '{Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120)) AND (Inici <= Convert(datetime, '{Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final <= Convert(datetime, '{Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120)) ORDER BY Inici";
    }

    /// <summary>
    /// Obtiene la lista de los estados de la base de datos.
    /// </summary>
    /// <param name="query">Consulta.</param>
    private void ObtenirLlistaEstatsBD(string query)
    {
        // These flags and baselines carry counter state from row to row. The first row seeds them
        // with its raw counters, and CalcularProductesTotals and CalcularProductesTotalsRebuig
        // read and update them by ref on every later row.
        var canviProducte = false;
        int primerProducteId = 0;
        var canviProducteRebuig = false;
        int primerProducteIdRebuig = 0;

        // Alarm labels longer than this are cut to their first 20 characters.
        int longitudInfoAlarma = 20;

        using (SqlConnection connection = new SqlConnection(ConexioStr))
        using (SqlCommand cmd = new SqlCommand(query, connection))
        {
            connection.Open();
            SqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // The casts require exact column types: EstatId byte, InfoId and AlarmaId short,
                // ProductesTotals and RebuigTotal int. A DBNull or any other type in these columns
                // throws InvalidCastException.
                EstatAgrupador estat = new EstatAgrupador
                {
                    Inici = (DateTime)reader["Inici"],
                    Duracio = (TimeSpan)reader["Duracio"],
                    Final = (DateTime)reader["Final"],
                    EstatId = Convert.ToInt32(((byte)reader["EstatId"])),
                    InfoId = (short)reader["InfoId"],
                    AlarmaId = (short)reader["AlarmaId"],
                    ProductesTotals = (int)reader["ProductesTotals"],
                    RebuigTotal = (int)reader["RebuigTotal"],
                    Visible = true,
                };
                // The video link points 30 s before the state starts; alarm links below use 10 s.
                estat.EnllacVideo = EnllacAxxonBase + estat.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss");

                // States whose id is missing from InfosEstats keep a null name and colour.
                if (InfosEstats.ContainsKey(estat.EstatId))
                {
                    estat.Estat = InfosEstats[estat.EstatId].Nom;
                    estat.Color = InfosEstats[estat.EstatId].Color;
                }
                if (InfosDescripcions.ContainsKey(estat.InfoId))
                {
                    estat.Info = InfosDescripcions[estat.InfoId].Descripcio;
                }
                // Alarm ids found in InfosAlarmes get their name (truncated) and catalogue id. Any
                // other id, including 0 when absent from the catalogue, gets the generic "Altres"
                // label and its raw number. Both branches mark the alarm red.
                if (InfosAlarmes.ContainsKey(estat.AlarmaId))
                {
                    estat.InfoAlarma = InfosAlarmes[estat.AlarmaId].Nom;
                    if (estat.InfoAlarma.Length > longitudInfoAlarma)
                    {
                        estat.InfoAlarma = estat.InfoAlarma.Substring(0, longitudInfoAlarma);
                    }
                    estat.Alarma = InfosAlarmes[estat.AlarmaId].Id.ToString();
                    estat.ColorAlarma = "red";
                }
                else
                {
                    estat.InfoAlarma = Recursos.Idioma.Altres;
                    estat.Alarma = estat.AlarmaId.ToString();
                    estat.ColorAlarma = "red";
                }

                // The product column may arrive as int, short or string. DBNull and any other type
                // leave the placeholder "-", which is then looked up like any product id.
                var producteId = "-";
                if (reader["ProducteId"] is int)
                {
                    producteId = ((int)reader["ProducteId"]).ToString();
                }
                else if (reader["ProducteId"] is short)
                {
                    producteId = ((short)reader["ProducteId"]).ToString();
                }
                else if (reader["ProducteId"] is string)
                {
                    producteId = (string)reader["ProducteId"];
                }

                estat.ProducteId = producteId;

                // An unknown product shows its id as its name and has no colour yet.
                // ObtenirColorProductes later indexes InfosProductes for every state without a
                // ContainsKey check.
                if (InfosProductes.ContainsKey(estat.ProducteId))
                {
                    estat.Producte = InfosProductes[estat.ProducteId].Nom;
                    estat.ColorProducte = InfosProductes[estat.ProducteId].Color;
                }
                else
                    estat.Producte = estat.ProducteId;

                // Counter rebasing: the first row's raw counters are stored as baselines and the
                // row itself gets 0, so totals count from the start of the window. Each later row
                // with a nonzero state id gets a cumulative total from the helper, and its
                // per-state count is the difference from the previous row; a previous total of 120
                // and a new total of 135 give ProductesFabricatsEstat = 15.
                if (Estats.Count() > 0)
                {
                    if (!estat.EstatId.Equals(0))
                    {
                        estat.ProductesTotals = CalcularProductesTotals(Estats.Last().ProductesTotals, estat.ProductesTotals, ref canviProducte, ref primerProducteId);
                        estat.ProductesFabricatsEstat = estat.ProductesTotals - Estats.Last().ProductesTotals;
                        estat.RebuigTotal = CalcularProductesTotalsRebuig(Estats.Last().RebuigTotal, estat.RebuigTotal, ref canviProducteRebuig, ref primerProducteIdRebuig);
                        estat.ProductesRebuigEstat = estat.RebuigTotal - Estats.Last().RebuigTotal;
                    }
                    else
                    {
                        // Rows with state id 0 copy the previous totals and count nothing, so
                        // their raw counters are ignored and do not change the baselines.
                        estat.ProductesFabricatsEstat = 0;
                        estat.ProductesTotals = Estats.Last().ProductesTotals;
                        estat.ProductesRebuigEstat = 0;
                        estat.RebuigTotal = Estats.Last().RebuigTotal;
                    }
                }
                else
                {
                    // A raw counter of 0 on the first row leaves canviProducte false and the
                    // baseline at 0.
                    if (estat.ProductesTotals > 0)
                    {
                        canviProducte = true;
                        primerProducteId = estat.ProductesTotals;
                    }
                    estat.ProductesFabricatsEstat = 0;
                    estat.ProductesTotals = 0;
                    if (estat.RebuigTotal > 0)
                    {
                        canviProducteRebuig = true;
                        primerProducteIdRebuig = estat.RebuigTotal;
                    }
                    estat.ProductesRebuigEstat = 0;
                    estat.RebuigTotal = 0;
                }

                Estats.Add(estat);
            }
        }
    }

    /// <summary>
    /// Assigna al color del producte.
    /// </summary>
    private void ObtenirColorProductes()
    {
        // Passes each distinct product id once.
        AssignarColorProducte(Estats.GroupBy(e => e.ProducteId).Select(g => g.Key).ToList());
        foreach (var estat in Estats)
        {
            // Every ProducteId, including "-", must be a key of InfosProductes at this point;
            // otherwise the indexer throws KeyNotFoundException.
            estat.ColorProducte = InfosProductes[estat.ProducteId].Color;
        }
    }

    /// <summary>
    /// Corrige los estados que empiezan antes del inicio y acaban después del final.
    /// </summary>
    private void CorregirEstatsTallats()
    {
        // The query returns rows that overlap the window, so the first state may start before
        // Inici and the last may end after Final. A first state of 07:50–08:20 in a window
        // starting at 08:00 becomes 08:00–08:20 with a duration of 20 min. Only First and Last are
        // checked, which relies on the rows being ordered by Inici.
        if(Estats.First().Inici < Inici)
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
    /// Obtiene los estados que más se han repetido.
    /// </summary>
    private void ObtenirEstatsFrequents()
    {
        // Percentages are taken over the span from the earliest start to the latest end of the
        // states, which after clipping lies inside the window, not over the requested window
        // itself.
        var horesEntreFechas = Estats.Max(e => e.Final) - Estats.Min(e => e.Inici);
        var agrupacioEstats = Estats.GroupBy(e => e.EstatId);

        foreach (var estatAgrupat in agrupacioEstats)
        {
            var estatFrequent = new EstadistiquesEstat
            {
                Duracio = TimeSpan.FromSeconds(estatAgrupat.Sum(e => e.Duracio.TotalSeconds)),
                EstatId = estatAgrupat.Key
            };

            if (InfosEstats.ContainsKey(estatFrequent.EstatId))
            {
                estatFrequent.Estat = InfosEstats[estatFrequent.EstatId].Nom;
                estatFrequent.Color = InfosEstats[estatFrequent.EstatId].Color;
            }
            else
            {
                // Unknown ids get an empty name and no colour.
                estatFrequent.Estat = "";
            }

            // A 2 h total over an 8 h span gives 25, rounded to two decimals.
            estatFrequent.Percentatge = estatFrequent.Duracio.TotalMilliseconds / horesEntreFechas.TotalMilliseconds * 100;
            estatFrequent.Percentatge = Math.Round(estatFrequent.Percentatge, 2);
            EstatsFrequents.Add(estatFrequent);
        }
        // Only the six largest shares are kept. The rest are dropped without an "others" entry,
        // unlike the alarm statistics.
        EstatsFrequents = EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();
    }

    /// <summary>
    /// Obtiene las alarmas.
    /// </summary>
    private void ObtenirAlarmes()
    {
        // Each state row with a nonzero alarm id becomes its own alarm, so consecutive rows
        // carrying the same alarm count as separate occurrences.
        var estatsAlarmas = Estats.Where(e => e.AlarmaId != 0);

        foreach (var estatAlarma in estatsAlarmas)
        {
            Alarma alarma = new Alarma
            {
                AlarmaId = estatAlarma.AlarmaId,
                Inici = estatAlarma.Inici,
                Duracio = estatAlarma.Duracio,
                Final = estatAlarma.Final,
                EnllacVideo = EnllacAxxonBase + estatAlarma.Inici.AddSeconds(-10).ToString("yyyy;MM;dd;HH;mm;ss"),
                ProducteId = estatAlarma.ProducteId,
                Producte = estatAlarma.Producte,
                Visible = true,
            };

            // Alarms missing from InfosAlarmes keep a null description.
            if (InfosAlarmes.ContainsKey(alarma.AlarmaId))
            {
                alarma.Descripcio = InfosAlarmes[alarma.AlarmaId].Nom;
            }

            Alarmes.Add(alarma);
        }
    }

    /// <summary>
    /// Obtiene las alarmes más frecuentes.
    /// </summary>
    private void ObtenirAlarmesFrequents()
    {
        // Alarm shares are based on the number of occurrences, not on duration.
        var agrupacioAlarmes = Alarmes.GroupBy(a => a.AlarmaId);
        foreach (var alarmesAgrupades in agrupacioAlarmes)
        {
            List<Alarma> alarmes = alarmesAgrupades.ToList();
            var alarmaFrequent = new EstadistiquesAlarma
            {
                AlarmaId = alarmesAgrupades.Key,
            };

            if (InfosAlarmes.ContainsKey(alarmaFrequent.AlarmaId))
            {
                alarmaFrequent.Descripcio = InfosAlarmes[alarmaFrequent.AlarmaId].Nom;
                alarmaFrequent.Estat = InfosAlarmes[alarmaFrequent.AlarmaId].Component;
            }

            alarmaFrequent.Quantitat = alarmes.Count();
            // Share of all alarms: 3 occurrences out of 12 give 25.
            alarmaFrequent.Percentatge = Math.Round(((double)alarmaFrequent.Quantitat / (double)Alarmes.Count()) * 100, 2);

            this.AlarmesFrequents.Add(alarmaFrequent);
        }

        if (AlarmesFrequents.Count() > 0)
        {
            // Keeps the six most frequent alarms and colours them by rank, so
            // Constants.LlistaColorsAlarmes needs at least as many entries as are kept.
            AlarmesFrequents = AlarmesFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();
            for (int i = 0; i < AlarmesFrequents.Count(); i++)
            {
                AlarmesFrequents[i].Color = Constants.LlistaColorsAlarmes[i];
            }
            // agrupacioAlarmes is a deferred query, so this Count regroups Alarmes and yields the
            // number of distinct alarm ids. With more than six, an "others" entry takes the
            // remaining occurrences and 100 minus the summed rounded shares. For example, 20
            // alarms with 17 in the top six give an "others" entry of 3 and 15.
            if (agrupacioAlarmes.Count() > 6)
            {
                EstadistiquesAlarma altres = new EstadistiquesAlarma();
                altres.AlarmaId = 0;
                altres.Descripcio = "*" + Recursos.Idioma.Altres;
                altres.Estat = "Altres";
                altres.Color = "red";
                altres.Quantitat = Alarmes.Count() - AlarmesFrequents.Sum(e => e.Quantitat);
                altres.Percentatge = Math.Round(100 - AlarmesFrequents.Sum(e => e.Percentatge), 2);

                AlarmesFrequents.Add(altres);
            }
        }
    }

    /// <summary>
    /// Generar PDF.
    /// </summary>
    public void GenerarPDF()
    {
        // Same layout as GenerarPDFAPI, except that this one draws the OEE chart and saves the
        // file instead of returning it.
        var settings = new IoT_Web.Controllers.Settings.SettingsController();
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
        var document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
        var writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, memoryStream);

        TimeSpan duradaInicialFinal = Final - Inici;
        string tempsTotal = duradaInicialFinal.Days.ToString() + "d " + duradaInicialFinal.Hours.ToString() + "h " + duradaInicialFinal.Minutes.ToString() + "m " + duradaInicialFinal.Seconds.ToString() + "s";

        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, null, settings.ObtenirFabrica(), tempsTotal, DadesGeneriques);

        var linechartlist = new List<Linechart>();
        linechartlist.Add(new Linechart { TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = Cadencies.Select(e => new DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList() });
        linechartlist.Add(new Linechart { TitolGrafica = Recursos.Idioma.ProductesTotals, LlistaLinechart = Estats.Select(e => new DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.ProductesTotals }).ToList() });

        document.Open();
        document.AddAuthor("Drabetec");
        iTextSharp.text.pdf.PdfContentByte cb = writer.DirectContent;

        CreadorPDF.CrearPortadaPDF(document, cb, NomTraduit, Inici.ToString(), Final.ToString(), tempsTotal, settings.ObtenirFabrica());
        int periode = 9;
        CrearIndex(document, cb, writer, periode);
        CreadorPDF.AddLogoText(document, Inici, Final, tempsTotal, cb, writer);

        var horesEntreFechasDouble = duradaInicialFinal.TotalMilliseconds;

        float y = 700;
        cb.SetRGBColorFill(0, 0, 0);
        cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);
        cb.BeginText();
        cb.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
        cb.EndText();

        var listaParesFecha = GetDateTimePairs(Inici, Final, 10);

        CreadorPDF.AddDadesTable(document, Inici, Final, ref y, cb, tempsTotal, Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().ProductesTotals, Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.ProductesTotals, OeeGeneral, OeeIntern, false);
        CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, EstatId = e.EstatId, Estat = e.Estat }).ToList(), document, Inici, Final, tempsTotal, horesEntreFechasDouble, ref y, listaParesFecha, cb, Recursos.Idioma.Producte, writer);
        foreach (var grafica in linechartlist)
        {
            CreadorPDF.AddLinechart(document, grafica.LlistaLinechart, Inici, Final, tempsTotal, true, false, false, horesEntreFechasDouble, ref y, listaParesFecha, cb, grafica.TitolGrafica, writer);
        }
        CreadorPDF.AddBarchart(document, Inici, Final, tempsTotal, horesEntreFechasDouble, ref y, listaParesFecha, cb, Recursos.Idioma.MaquinaEstats, writer);
        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), document, Inici, Final, tempsTotal, ref y, cb, Recursos.Idioma.PercentatgeEstats, writer);
        // Passes the maximum rebased product count, the minutes spent in state 4 (truncated to an
        // int) and the spread of the reject counter, matching the inputs of ObtenirDadesOEE.
        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, document, Inici, Final, tempsTotal, ref y, cb, writer, Estats.Max(e => e.ProductesTotals), (int)Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes), Estats.Max(e => e.RebuigTotal) - Estats.Min(x => x.RebuigTotal), false);
        CreadorPDF.AddAlarmeschart(document, Inici, Final, horesEntreFechasDouble, ref y, listaParesFecha, cb, tempsTotal, Recursos.Idioma.GraficaAlarmes, writer);
        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), document, Inici, Final, tempsTotal, ref y, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
        CreadorPDF.AddAlarmesTablePnP(document, Inici, Final, ref y, cb, tempsTotal, Recursos.Idioma.LlistatAlarmes, writer);

        document.Close();
        byte[] content = memoryStream.ToArray();

        // The saved file is identified by the translated machine name and the window bounds.
        CreadorPDF.GuardarPDF(content, NomTraduit, Inici.ToString(), Final.ToString());
    }

    /// <summary>
    /// Draws the index page and lists each section with a fixed page number, then starts a new page
    /// so the report body does not share the index page.
    /// </summary>
    private void CrearIndex(iTextSharp.text.Document doc, iTextSharp.text.pdf.PdfContentByte cb, iTextSharp.text.pdf.PdfWriter writer, int periode)
    {
        CreadorPDF.AfegirText(cb, 30, Recursos.Idioma.Index, 250, 720, 0);
        float i = 645;
        int extraGrafica = 0;
        // Eight blank lines push the document flow below the title drawn directly on the page.
        for (int e = 0; e < 8; e++)
        {
            CreadorPDF.AfegirSaltLinia(doc);

        }
        // Windows longer than periode days shift every section after the product section down one
        // page. A 12-day window with periode 9 lists Cadencia on page 5 instead of 4.
        if ((Final - Inici).TotalDays > periode)
        {
            extraGrafica = 1;
        }
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref i, 3, writer);

        if ((Final - Inici).TotalDays > periode)
        {
            // For long windows the product section is listed as product percentages instead of the
            // per-product timeline.
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeProductes, ref i, 4, writer);
        }
        else
        {
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Producte, ref i, 4, writer);
        }
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencia, ref i, 4 + extraGrafica, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ProductesTotals, ref i, 4 + extraGrafica, writer);

        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.MaquinaEstats, ref i, 5 + extraGrafica, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeEstats, ref i, 5 + extraGrafica, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref i, 6 + extraGrafica, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref i, 6 + extraGrafica, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref i, 6 + extraGrafica, writer);

        doc.NewPage();
    }

    /// <summary>
    /// Obtiene la información de la máquina en las últimas 24 horas.
    /// </summary>
    /// <param name="nomMaquina">Nombre de la máquina.</param>
    /// <param name="idMaquina">Número de la identificación de la maquina.</param>
    /// <returns></returns>
    public IoT_Web.Models.HomeModel.InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina, int idMaquina)
    {
        // Works on a new instance covering the last 24 hours up to now, so the state of the
        // instance this is called on is neither used nor changed.
        Agrupador agrupador = new Agrupador
        {
            Nom = nomMaquina,
            IniciStr = DateTime.Now.AddDays(-1).ToString(),
            FinalStr = DateTime.Now.ToString(),
            IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(),
            FinalAnteriorStr = DateTime.Now.ToString(),
            TipusMaquina = nameof(Agrupador),
            IdMaquina = idMaquina
        };

        // Default summary with every state flag false and no cadence. It is returned as is when
        // there is no data newer than 24 hours.
        var procesadoraInfo = new IoT_Web.Models.HomeModel.InformacioMaquina24Hores
        {
            Nom = agrupador.Nom,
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

        // DataMaxima is read right after this call to decide whether there is recent data.
        agrupador.ObtenirIntervalDB();

        // Only loads states when the newest stored data is more recent than 24 hours ago.
        if (agrupador.DataMaxima > DateTime.Now.AddDays(-1))
        {
            agrupador.ObtenirInfoMaquina(0);

            if (agrupador.Estats.Count() > 0)
            {
                // Each flag tests the last state's id, so at most one of them is true; an id
                // outside 0–7 leaves all of them false.
                IoT_Web.Models.HomeModel.InformacioMaquina24Hores procesadora = new IoT_Web.Models.HomeModel.InformacioMaquina24Hores()
                {
                    Nom = agrupador.Nom,

                    Cadencia = agrupador.Cadencies.Average(c => c.Valor),
                    ProductesTotals = agrupador.Estats.Max(e => e.ProductesTotals),
                    HoraActualitzacio =agrupador.Estats.Last().Final.ToString(),
                    ProducteActual = agrupador.Estats.Last().Producte,

                    Desconegut = agrupador.Estats.Last().EstatId == 0,
                    Esperant = agrupador.Estats.Last().EstatId == 1,
                    Aturat = agrupador.Estats.Last().EstatId == 2,
                    Restablint = agrupador.Estats.Last().EstatId == 3,
                    Funcionament = agrupador.Estats.Last().EstatId == 4,
                    CanviDeFormat = agrupador.Estats.Last().EstatId == 5,
                    Interromput = agrupador.Estats.Last().EstatId == 6,
                    Retingut = agrupador.Estats.Last().EstatId == 7,

                    Estat = agrupador.Estats.Last().Estat,
                    UrlAxxon = agrupador.Estats.Last().EnllacVideo,
                };
                procesadoraInfo = procesadora;
            }
            else
            {
                // Without states, the video link points at the current time.
                procesadoraInfo.UrlAxxon = agrupador.EnllacAxxonBase + DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss");
            }

            if (agrupador.Alarmes.Count() > 0)
            {
                procesadoraInfo.NumeroAlarmes = agrupador.Alarmes.Count();
            }
            else
            {
                procesadoraInfo.NumeroAlarmes = 0;
            }
        }

        return procesadoraInfo;
    }

    /// <summary>
    /// Filtro de los agrupadores.
    /// </summary>
    public struct Filtre
    {
        /// <summary>
        /// A torn of 0, the default, means the whole day with no shift filter.
        /// </summary>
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
    /// Crea un nuevo agrupador.
    /// </summary>
    private static Agrupador ObtenirAgrupador(SqlDataReader reader, string nomMaquina, ref Filtre filtre, string inici, string final, bool check = false)
    {
        // The name joins the parent machine name and the sub-machine's Nom with an underscore.
        // CrearQuery uses this same Nom as the table to read.
        Agrupador agrupador = new Agrupador
        {
            IdMaquina = (int)reader["Id"],
            Nom = nomMaquina + '_' + (string)reader["Nom"],
            IniciStr = filtre.inici,
            FinalStr = filtre.final,
            IniciAnteriorStr = filtre.iniciAnterior,
            FinalAnteriorStr = filtre.finalAnterior,
            TipusMaquina = nameof(Agrupador)
        };

        agrupador.ObtenirIntervalDB();

        // In check mode the filter's window is kept, validated by ComprovarInterval and loaded.
        // Otherwise loading happens only when DataMaxima is set, that is, when the machine has
        // data.
        if (check)
        {
            agrupador.ComprovarInterval();

            agrupador.ObtenirInfoMaquina(filtre.torn);
        }
        else
        {
            if (agrupador.DataMaxima != DateTime.MinValue)
            {
                // An explicit inici/final replaces the filter's window, and the previous window is
                // set to the full range of stored data.
                if (!string.IsNullOrEmpty(inici) && !string.IsNullOrEmpty(final))
                {
                    agrupador.FinalStr = final;
                    agrupador.IniciStr = inici;
                    agrupador.IniciAnteriorStr = agrupador.DataMinima.ToString();
                    agrupador.FinalAnteriorStr = agrupador.DataMaxima.ToString();

                    agrupador.ObtenirInfoMaquina(filtre.torn);
                }
                else
                {
                    // Without explicit dates the window is one day ending at DataMaxima; the start
                    // is computed from Final, read just after FinalStr is set.
                    agrupador.FinalStr = agrupador.DataMaxima.ToString();
                    agrupador.IniciStr = agrupador.Final.AddDays(-1).ToString();
                    agrupador.IniciAnteriorStr = agrupador.DataMinima.ToString();
                    agrupador.FinalAnteriorStr = agrupador.DataMaxima.ToString();

                    agrupador.ObtenirInfoMaquina(filtre.torn);
                }
            }
        }
        // The ref filter is rewritten with the window this grouper actually used, each string
        // passed through DateTime.Parse and ToString in the current culture. DateTime.Parse throws
        // if any of the four strings cannot be parsed.
        filtre = new Filtre(DateTime.Parse(agrupador.IniciStr).ToString(), DateTime.Parse(agrupador.FinalStr).ToString(), DateTime.Parse(agrupador.IniciAnteriorStr).ToString(), DateTime.Parse(agrupador.FinalAnteriorStr).ToString(), filtre.torn);
        return agrupador;
    }

    public Agrupador()
    {
        // The lists start empty so the loaders can append to them, and so callers can check Count
        // on a grouper that was never loaded.
        Estats = new List<EstatAgrupador>();
        Alarmes = new List<Alarma>();
        EstatsFrequents = new List<EstadistiquesEstat>();
        AlarmesFrequents = new List<EstadistiquesAlarma>();
    }

    /// <summary>
    /// Lista de los estados.
    /// </summary>
    public List<EstatAgrupador> Estats { get; set; }
    /// <summary>
    /// Lista de las alarmas.
    /// </summary>
    public List<Alarma> Alarmes { get; set; }
    /// <summary>
    /// Lista de los estados más frecuentes.
    /// </summary>
    public List<EstadistiquesEstat> EstatsFrequents { get; set; }
    /// <summary>
    /// Lista de las alarmas más frecuentes.
    /// </summary>
    public List<EstadistiquesAlarma> AlarmesFrequents { get; set; }

    public static List<Agrupador> ObtenirAgrupadors(int idMaquina, string nomMaquina, ref Filtre filtre, string inici, string final, bool check = false)
    {
        List<Agrupador> llistaAgrupadors = new List<Agrupador>();
        // Selects the sub-machines of type 10 whose parent is idMaquina.
        string query = string.Format("SELECT * FROM CFG_SubMaquines WHERE MaquinaPare = {0} AND Tipus = 10;", idMaquina);

        using (SqlConnection connection = new SqlConnection(Sessio.GetConnexio()))
        using (SqlCommand cmd = new SqlCommand(query, connection))
        {
            connection.Open();
            SqlDataReader reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                // The same filtre is passed by ref to every row, so each grouper starts from the
                // window the previous one resolved, and the caller receives the window of the last
                // grouper.
                Agrupador agrupador = ObtenirAgrupador(reader, nomMaquina, ref filtre, inici, final, check);
                if (agrupador != null) { llistaAgrupadors.Add(agrupador); }
            }
        }
        return llistaAgrupadors;
    }

    public static List<AgrupadorsTotals> ObtenirAgrupadorsTotals(List<Agrupador> Agrupadors)
    {
        List<AgrupadorsTotals> at = new List<AgrupadorsTotals>();

        // First pass: totals all groupers' last cumulative counts into TotalProductes, skipping
        // groupers without states. Negative counts are handled through Rebuig.
        double TotalProductes = 0;
        double Rebuig = 0;
        foreach (Agrupador p in Agrupadors)
        {
            if (p.Estats.Count() == 0) continue;
            if (p.Estats[p.Estats.Count() - 1].ProductesTotals < 0)
            {
                Rebuig += p.Estats[p.Estats.Count() - 1].ProductesTotals * -1;
                TotalProductes += Rebuig;
            }
            else
            {
                TotalProductes += p.Estats[p.Estats.Count() - 1].ProductesTotals;
            }
        }

        // Second pass: one entry per grouper, in the same order, with i choosing its colour from
        // LlistaColors. Groupers without states still get an entry with 0 products.
        int i = 0;
        foreach (Agrupador p in Agrupadors)
        {
            int ProducteTotal = 0;
            // A negative last count is shown as its absolute value.
            if (p.Estats.Count() > 0 && p.Estats[p.Estats.Count() - 1].ProductesTotals < 0)
            {
                ProducteTotal = p.Estats[p.Estats.Count() - 1].ProductesTotals * -1;
            }
            else if (p.Estats.Count() > 0)
            {
                ProducteTotal = p.Estats[p.Estats.Count() - 1].ProductesTotals;
            }

            AgrupadorsTotals productesTotals = new AgrupadorsTotals
            {
                Nom = p.NomTraduit,
                NumProductesTotals = ProducteTotal,

                Percentatge = Math.Round(((ProducteTotal) / TotalProductes) * 100, 2),

                Color = p.LlistaColors[i]
            };
            // When there are no products at all, 0/0 yields NaN, which is shown as 0.
            if (double.IsNaN(productesTotals.Percentatge))
                productesTotals.Percentatge = 0;

            at.Add(productesTotals);
            i++;
        }
        return at;
    }

    /// <summary>
    /// Estado del Agrupador.
    /// </summary>
    public class EstatAgrupador : EstatMaquina
    {
        /// <summary>
        /// Número total de productos.
        /// </summary>
        public int ProductesTotals { get; set; }
        /// <summary>
        /// Rebased cumulative reject count, starting at 0 on the first row of the window.
        /// </summary>
        public int RebuigTotal { get; internal set; }
    }

    /// <summary>
    /// One row per grouper for the product-share chart: display name, product count, percentage of
    /// all groupers and colour.
    /// </summary>
    public class AgrupadorsTotals
    {

        public string Nom { get; set; }
        public int NumProductesTotals { get; set; }
        public double Percentatge { get; set; }
        public string Color { get; set; }
    }
}
