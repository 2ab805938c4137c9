/*
 * Loads a machine's state log for a time window or shift from SQL Server and turns it into
 * reports. Rows are read in start-time order into Estats, with a running pallet count.
 * ObtenirInfoMaquina then derives alarm, stop and product runs, frequency statistics, OEE figures
 * and per-day throughput from that list. The PDF generators and the 24-hour summary only read
 * these lists, so they depend on ObtenirInfoMaquina having run first. Most steps call
 * Estats.First(), Last() or Max(), so they run only when at least one row was read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;
using IoT_Web;
using IoT_Web.Maquines;
using Newtonsoft.Json;
using IoT_Web.Controllers.Settings;
using IoT_Web.OEE;
using static IoT_Web.Maquines.Maquina;
using static IoT_Web.CreadorPDF;
using static IoT_Web.Constants;
using static IoT_Web.Models.HomeModel;

public class Sortida : Maquina{
    /// <summary>
    /// State row for this machine type: the base state plus a running pallet count.
    /// </summary>
    public class EstatSortida : EstatMaquina
    {
        /// <summary>
        /// After loading, this is the count since the first row of the window (the first row holds
        /// 0), not the raw counter read from the database.
        /// </summary>
        public int PaletsTotals { get; set; }
    }
    /// <summary>
    /// Rows in ascending Inici order, because the query sorts on Inici. Estats.Last() is treated as
    /// the previous row while loading, and First()/Last() are the window edges.
    /// </summary>
    public List<EstatSortida> Estats { get; set; }
    /// <summary>
    /// Runs of back-to-back states with the same product id, built by ObtenirProductes.
    /// </summary>
    public List<Producte> Productes { get; set; }
    public List<Parada> Parades { get; set; }
    /// <summary>
    /// Alarm episodes: adjacent states with the same nonzero AlarmaId are merged into one entry.
    /// </summary>
    public List<Alarma> Alarmes { get; set; }
    /// <summary>
    /// At most six state ids, ordered by descending share of the sampled time.
    /// </summary>
    public List<EstadistiquesEstat> EstatsFrequents { get; set; }
    /// <summary>
    /// At most six alarm ids by count, plus one summary entry for the rest when there are more than
    /// six.
    /// </summary>
    public List<EstadistiquesAlarma> AlarmesFrequents { get; set; }
    public List<EstadistiquesParada> ParadesFrequents { get; set; }
    public List<EstadistiquesProducte> ProductesFrequents { get; set; }
    public List<EstadistiquesProducte> ProductesAlarmaFrequents { get; set; }
    /// <summary>
    /// One entry per day step, with the boxes produced and the cadence per hour, filled by
    /// ConstruirProductes.
    /// </summary>
    public List<CaixaTotalPayload> ProductesCadencia { get; set; }
    /// <summary>
    /// Every list starts empty, so a window with no rows leaves empty lists for callers rather than
    /// nulls.
    /// </summary>
    public Sortida()
    {
        Estats = new List<EstatSortida> { };
        Alarmes = new List<Alarma> { };
        Parades = new List<Parada> { };
        Productes = new List<Producte> { };
        EstatsFrequents = new List<EstadistiquesEstat> { };
        AlarmesFrequents = new List<EstadistiquesAlarma> { };
        ParadesFrequents = new List<EstadistiquesParada> { };
        ProductesFrequents = new List<EstadistiquesProducte> { };
        ProductesAlarmaFrequents = new List<EstadistiquesProducte> { };
        ProductesCadencia = new List<CaixaTotalPayload> { };
    }
    /// <summary>
    /// Runs the full load pipeline; torn 0 means the whole Inici–Final window, and any other value
    /// limits rows to that shift's time of day. The order matters: rows are clipped before any
    /// durations are summed. Alarms must exist before their statistics and before the OEE input,
    /// which counts them. Everything after the row read is skipped when no rows came back.
    /// </summary>
    public void ObtenirInfoMaquina(int torn)
    {
        string tipusMaquina = "Sortides";
        ObtenirInformacioGenericaNew(tipusMaquina);
        // Fills Estats from the query built for this window and shift.
        ObtenirLlistaEstatsBD(CrearQuery(torn));
        // Every later step calls First(), Last() or Max() on Estats, and those throw on an empty
        // list.
        if (Estats.Count > 0)
        {
            // Clipping happens first so that edge rows do not count time outside the window in any
            // later sum.
            CorregirEstatsTallats();
            // Replaces the per-row fallback colors with palette colors, so each distinct product
            // gets its own color.
            ObtenirColorProductes();
            ObtenirAlarmes();
            ObtenirParades();
            ObtenirProductes();
            ObtenirLlistaCadencia();
            ObtenirEstatsFrequents();
            ObtenirAlarmesFrequents();
            ObtenirProductesFrequents();
            ObtenirProductesAlarmaFrequents();
            ObtenirParadesFrequents();
            // The last row's PaletsTotals is the total produced in the window, because the counts
            // are cumulative from the first row. ConvertAll builds base-typed lists that still
            // point to the same state objects.
            CalcularDadesGenerals(Estats.ConvertAll<EstatMaquina>(x => x), EstatsFrequents.ConvertAll<EstadistiquesEstat>(x => x), Estats.Last().PaletsTotals, Cadencies.ConvertAll<Cadencia>(x => x));
            // Must come after ObtenirAlarmes, because both OEE inputs include Alarmes.Count().
            ObtenirOEE();
            ConstruirProductes();
            // Serialized last, so the JSON reflects the clipped, colored and count-corrected
            // states.
            EstatsJson = JsonConvert.SerializeObject(Estats);
            AlarmesJson = JsonConvert.SerializeObject(Alarmes);
            CadenciesJson = JsonConvert.SerializeObject(Cadencies);
        }
    }
    /// <summary>
    /// Computes two OEE results in turn with one shared calculator field. Each Resultats is copied
    /// out before the field is replaced by the next calculator. OeeIntern, set last, is what stays
    /// reachable through _calculOEE.
    /// </summary>
    public void ObtenirOEE()
    {
        _calculOEE = new CalculOEE(ObtenirDadesOEE());
        _calculOEE.CalcularOEE();
        OeeGeneral = _calculOEE.Resultats;
        // The internal variant differs only in its input: available time is the window minus the
        // state-6 time.
        _calculOEE = new CalculOEE(ObtenirDadesOEEIntern());
        _calculOEE.CalcularOEEIntern();
        OeeIntern = _calculOEE.Resultats;
    }
    /// <summary>
    /// Builds the same report as GenerarPDF and returns the bytes instead of saving them. The only
    /// other difference is the title of the second line chart. Each section moves yPosition by ref,
    /// so the call order sets the layout. That order matches the entries CrearIndex lists.
    /// </summary>
    public byte[] GenerarPDFAPI()
    {
        //Declaracio i assignacio de variables
        SettingsController settingsController = new SettingsController();
        MemoryStream stream = new System.IO.MemoryStream();
        Document doc = new Document(PageSize.A4);
        PdfWriter writer = PdfWriter.GetInstance(doc, stream);
        TimeSpan duracio = Final - Inici;
        // Example: a window of 1 day, 2 h, 3 min and 4 s gives "1d 2h 3m 4s".
        string duracioStr = duracio.Days.ToString() + "d " + duracio.Hours.ToString() + "h " + duracio.Minutes.ToString() + "m " + duracio.Seconds.ToString() + "s";
        CreadorPDF = new CreadorPDF(Estats.ConvertAll<EstatMaquina>(x => x), Alarmes.ConvertAll<Alarma>(x => x), EstatsFrequents, AlarmesFrequents, settingsController.ObtenirFabrica(), duracioStr, DadesGeneriques);
        // Two extra time-series charts: the cadence values cast to int, and the running pallet
        // count of each state.
        List<Linechart> datesLinechartExtra = new List<Linechart>() {
            new Linechart(){TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = Cadencies.Select(e => new DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList() },
            new Linechart(){TitolGrafica = Recursos.Idioma.PaletsTotals, LlistaLinechart = Estats.Select(e => new DadesLinechart { Inici = e.Inici, Final=e.Final , Duracio=e.Duracio , Valor = e.PaletsTotals }).ToList() }
        };

        doc.Open();
        doc.AddAuthor("Drabetec");
        PdfContentByte cb = writer.DirectContent;

        //Portada
        CreadorPDF.CrearPortadaPDF(doc, cb, NomTraduit, Inici.ToString(), Final.ToString(), duracioStr, settingsController.ObtenirFabrica());
        //Index
        CrearIndex(doc, cb, writer);
        //Capçalera
        CreadorPDF.AddLogoText(doc, Inici, Final, duracioStr, cb, writer);

        double duracio_mseg = duracio.TotalMilliseconds;
        // Vertical cursor in PDF points, measured from the bottom. Each Add* call reads it and
        // moves it forward.
        float yPosition = 700;
        //nom màquina
        cb.SetRGBColorFill(0, 0, 0);
        cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);
        cb.BeginText();
        cb.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
        cb.EndText();
        // The same time-pair list goes to every time-axis chart below, so their axes share one set
        // of divisions.
        List<CreadorPDF.DateTimePair> dates = CreadorPDF.GetDateTimePairs(Inici, Final, 10);

        //tabla resum
        CreadorPDF.AddDadesTable(doc, Inici, Final, ref yPosition, cb, duracioStr, Recursos.Idioma.LlistatAlarmes, writer, Estats[Estats.Count - 1].PaletsTotals, Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, OeeGeneral, OeeIntern, false);
        //Gràfic estats
        CreadorPDF.AddBarchart(Estats.Select(e => new Maquina.EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), doc, Inici, Final, duracioStr, duracio_mseg, ref yPosition, dates, cb, Recursos.Idioma.Producte, writer);
        // Draws the cadence chart first and the pallet chart second, in list order, which the
        // index entries follow.
        foreach (var Linechart in datesLinechartExtra)
        {
            CreadorPDF.AddLinechart(doc, Linechart.LlistaLinechart, Inici, Final, duracioStr, true, false, false, duracio_mseg, ref yPosition, dates, cb, Linechart.TitolGrafica, writer);
        }
        // Gràfica barres estats del dia
        CreadorPDF.AddBarchart(doc, Inici, Final, duracioStr, duracio_mseg, ref yPosition, dates, cb, Recursos.Idioma.MaquinaEstats, writer);
        //Gràfic circular percentatge estats
        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), doc, Inici, Final, duracioStr, ref yPosition, cb, Recursos.Idioma.PercentatgeEstats, writer);
        //Gràfic barres OEE i resultats
        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, doc, Inici, Final, duracioStr, ref yPosition, cb, writer);
        //Gràfic timeline alarmes
        CreadorPDF.AddAlarmeschart(doc, Inici, Final, duracio_mseg, ref yPosition, dates, cb, duracioStr, Recursos.Idioma.GraficaAlarmes, writer);
        //Gràfic Donut percentatge alarmes
        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), doc, Inici, Final, duracioStr, ref yPosition, cb, Recursos.Idioma.PercentatgeAlarmes, writer);

        // Document order is cover, index, summary table, product bars, line charts, state bars,
        // pie, OEE, alarm timeline, donut, alarm table.
        CreadorPDF.AddAlarmesTable(doc, Inici, Final, ref yPosition, cb, duracioStr, Recursos.Idioma.LlistatAlarmes, writer);

        //tanca el document
        doc.Close();
        // Read only after doc.Close(), which writes the end of the PDF into the stream.
        return stream.ToArray();
    }
    /// <summary>
    /// Input for the general OEE. Available time is the summed duration of states 3, 4, 5 and 6, in
    /// seconds.
    /// </summary>
    public DadesCalculOEE ObtenirDadesOEE()
    {
        DadesCalculOEE dadesCalcul = new DadesCalculOEE();
        dadesCalcul.DuracioTotal = (Final - Inici).TotalSeconds;
        dadesCalcul.TempsDisponible = Estats.Where(e => e.EstatId == 4 || e.EstatId == 5 || e.EstatId == 6 || e.EstatId == 3).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
        // Summed in minutes, while DuracioTotal and TempsDisponible are in seconds.
        dadesCalcul.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
        dadesCalcul.NAlarmes = Alarmes.Count();
        // Because PaletsTotals is cumulative, the maximum is the window total. Max throws if
        // Estats is empty.
        dadesCalcul.ProductesTotals = Estats.Max(e => e.PaletsTotals);
        dadesCalcul.ProductesRebutjats = 0;//No ens en facin cas (sempre serà 0)
        dadesCalcul.CapaitatProductiva = CapacitatProductiva;
        return dadesCalcul;
    }
    /// <summary>
    /// Input for the internal OEE. Only state-6 time is taken off the full window, so all other
    /// states count as available time.
    /// </summary>
    public DadesCalculOEE ObtenirDadesOEEIntern()
    {
        DadesCalculOEE dadesCalcul = new DadesCalculOEE();
        dadesCalcul.DuracioTotal = (Final - Inici).TotalSeconds;
        // Example: an 8 h window is 28800 s; with 1 h in state 6 the available time is 25200 s.
        dadesCalcul.TempsDisponible = dadesCalcul.DuracioTotal - Estats.Where(e => e.EstatId == 6).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
        dadesCalcul.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
        dadesCalcul.NAlarmes = Alarmes.Count();
        dadesCalcul.ProductesTotals = Estats.Max(e => e.PaletsTotals);
        dadesCalcul.ProductesRebutjats = 0;//No ens en facin cas (sempre serà 0)
        dadesCalcul.CapaitatProductiva = CapacitatProductiva;
        return dadesCalcul;
    }
    /// <summary>
    /// Gives each product seen in the window a palette color by its order of first appearance, then
    /// copies that color onto every state.
    /// </summary>
    private void ObtenirColorProductes()
    {
        // GroupBy keeps first-appearance order, so the first product seen gets palette index 0.
        AssignarColorProducte(Estats.GroupBy(e => e.ProducteId).Select(g => g.Key).ToList());
        foreach (var estat in Estats)
        {
            // This lookup cannot miss, because AssignarColorProducte has just added every id that
            // was not in InfosProductes.
            estat.ColorProducte = InfosProductes[estat.ProducteId].Color;
        }
    }
    /// <summary>
    /// Assigns LlistaColorsProducte entries by position in the list. An unknown id gets a
    /// placeholder entry, so later lookups succeed. The palette needs at least as many colors as
    /// there are ids, or indexing past its end throws.
    /// </summary>
    public void AssignarColorProducte(List<string> list)
    {
        int colorIndex = 0;
        foreach (string id in list)
        {
            if (InfosProductes.ContainsKey(id))
            {
                InfosProductes[id].Color = LlistaColorsProducte[colorIndex];
            }
            else
            {
                // The placeholder name is shown in place of a real product name for ids missing
                // from the product info.
                InfosProductes.Add(id, new InformacioProducte { Id = id, Nom = "producte no entrat", Color = LlistaColorsProducte[colorIndex] });
            }
            colorIndex++;
        }
    }
    /// <summary>
    /// Builds the row query. Rows overlap the window when they finish at or after Inici and start
    /// at or before Final. Dates use the "yyyy-MM-dd HH:mm:ss" format, which matches SQL Server
    /// style 120.
    /// </summary>
    private string CrearQuery(int torn)
    {
        // For a shift, a CTE first takes the overlapping rows, then keeps those whose start time
        // of day lies inside the shift.
        if (torn != 0)
        {
            TimeSpan inici;
            TimeSpan final;
            // IntervalTorn returns the shift start and sets the shift end through the out
            // parameter. Both are times of day.
            inici = sessio.IntervalTorn(torn, out final);
            // If the shift does not cross midnight, both bounds must hold (AND). If it does,
            // either may hold (OR). Example: 22:00–06:00 gives temps >= '22:00:00' OR temps <=
            // '06:00:00'.
            return "WITH CTE AS (" +
                "SELECT Duracio, Inici, Final, EstatId, InfoId, Cadencia, Magatzem, AlarmaId, EnllacVideo, MosaicId, PaletsTotals, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, cast(Inici as time)[temps] " +
                $"FROM { NomTaulaSql(Nom) } " +
                $"WHERE (Inici >= Convert(datetime, '{ Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final >= Convert(datetime, '{ Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120)) AND" +
                $" (Inici <= Convert(datetime, '{ Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final <= Convert(datetime, '{ Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120))) " +
            "SELECT Duracio, Inici, Final, EstatId, InfoId, Cadencia, Magatzem, AlarmaId, EnllacVideo, MosaicId, PaletsTotals, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, cast(Inici as time)[temps] " +
            $"FROM CTE WHERE [temps] >= '{inici.ToString()}' {(inici <= final ? "AND" : "OR")} [temps] <= '{final.ToString()}' ORDER BY Inici";
        }
        else
        {
            // Whole-window query. Both branches sort by Inici, which the loading and clipping code
            // relies on.
            return $"SELECT * FROM { NomTaulaSql(Nom) } WHERE (Inici >= Convert(datetime, '{ Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final >= Convert(datetime, '{ Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120)) AND" +
                $" (Inici <= Convert(datetime, '{ Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final <= Convert(datetime, '{ Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120)) ORDER BY Inici";
        }
    }
    /// <summary>
    /// Quotes the machine name as a bracketed identifier and doubles any closing bracket inside it.
    /// Example: Sortida_1 becomes [Sortida_1].
    /// </summary>
    private static string NomTaulaSql(string nomTaula)
    {
        return new SqlCommandBuilder().QuoteIdentifier(nomTaula);
    }
    /// <summary>
    /// Reads every returned row into Estats. It resolves names, colors and the product id, and
    /// turns the raw pallet counter into a count relative to the first row. Each row uses
    /// Estats.Last() as the previous row, so rows must arrive in Inici order.
    /// </summary>
    private void ObtenirLlistaEstatsBD(string query)
    {
        // primerMostreig and moatorPrimerMostreig carry the first row's raw counter, by ref, into
        // every CalcularProductesTotals call.
        bool primerMostreig = false;
        int moatorPrimerMostreig = 0;
        // Alarm names longer than this are cut to 20 characters.
        int numeroCaractersString = 20;
        using (SqlConnection conn = new SqlConnection(ConexioStr))
        {

            using (SqlCommand command = new SqlCommand(query, conn))
            {
                conn.Open();
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    EstatSortida Estat = new EstatSortida
                    {
                        Inici = (DateTime)reader["Inici"],
                        Duracio = (TimeSpan)reader["Duracio"],
                        Final = (DateTime)reader["Final"],
                        Visible = true,
                    };
                    // If any of the four casts fails, such as on a null column, all four are reset
                    // to 0, including values already read. A row with EstatId 0 then only carries
                    // the previous count forward.
                    try
                    {
                        Estat.EstatId = Convert.ToInt32((byte)reader["EstatId"]);
                        Estat.InfoId = (Int16)reader["InfoId"];
                        Estat.AlarmaId = (Int16)reader["AlarmaId"];
                        Estat.PaletsTotals = (int)reader["PaletsTotals"];
                    }
                    catch (Exception)
                    {
                        Estat.EstatId = 0;
                        Estat.InfoId = 0;
                        Estat.AlarmaId = 0;
                        Estat.PaletsTotals = 0;
                    }
                    // The video link starts 30 seconds before the state begins. The time is joined
                    // with semicolons, as the link base expects.
                    Estat.EnllacVideo = EnllacAxxonBase + Estat.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss");
                    if (InfosEstats.ContainsKey(Estat.EstatId))
                    {
                        Estat.Estat = InfosEstats[Estat.EstatId].Nom;
                        Estat.Color = InfosEstats[Estat.EstatId].Color;
                    }
                    if (InfosDescripcions.ContainsKey(Estat.InfoId))
                    {
                        Estat.Info = InfosDescripcions[Estat.InfoId].Descripcio;
                    }

                    string rebreConversio;
                    // MosaicId can arrive as int, short or string. It becomes the product id, and
                    // any other value, such as DBNull, becomes "-".
                    if (reader["MosaicId"] is int)
                    {
                        rebreConversio = ((int)reader["MosaicId"]).ToString();
                    }
                    else if (reader["MosaicId"] is short)
                    {
                        rebreConversio = ((short)reader["MosaicId"]).ToString();
                    }
                    else if (reader["MosaicId"] is string)
                    {
                        rebreConversio = ((string)reader["MosaicId"]);
                    }
                    else
                    {
                        // "-" marks a state with no product; ObtenirProductes leaves these states
                        // out.
                        rebreConversio = "-";
                    }
                    Estat.ProducteId = rebreConversio;
                    if (InfosProductes.ContainsKey(Estat.ProducteId))
                    {
                        Estat.Producte = InfosProductes[Estat.ProducteId].Nom;
                        Estat.ColorProducte = InfosProductes[Estat.ProducteId].Color;
                    }
                    else
                    {
                        Estat.Producte = Estat.ProducteId;
                        // Temporary color for unknown products. ObtenirColorProductes later
                        // overwrites every state's color.
                        Estat.ColorProducte = "orange";
                    }
                    if (InfosAlarmes.ContainsKey(Estat.AlarmaId))
                    {
                        Estat.InfoAlarma = InfosAlarmes[Estat.AlarmaId].Nom;
                        // Example: a 25-character alarm name keeps its first 20 characters.
                        if (Estat.InfoAlarma.Length > numeroCaractersString)
                        {
                            Estat.InfoAlarma = Estat.InfoAlarma.Substring(0, numeroCaractersString);
                        }
                        Estat.Alarma = InfosAlarmes[Estat.AlarmaId].Id.ToString();
                        Estat.ColorAlarma = "red";
                    }
                    else
                    {
                        Estat.InfoAlarma = Recursos.Idioma.Altres;
                        Estat.Alarma = Estat.AlarmaId.ToString();
                        Estat.ColorAlarma = "red";
                    }
                    // The first row has no previous row, so it fixes the baseline: its count is
                    // forced to 0.
                    if (Estats.Count() > 0)
                    {
                        if (!Estat.EstatId.Equals(0))
                        {
                            // CalcularProductesTotals turns the previous cumulative count and this
                            // row's raw counter into the new cumulative count. The difference is
                            // what this state produced.
                            Estat.PaletsTotals = CalcularProductesTotals(Estats.Last().PaletsTotals, Estat.PaletsTotals, ref primerMostreig, ref moatorPrimerMostreig);
                            Estat.ProductesFabricatsEstat = Estat.PaletsTotals - Estats.Last().PaletsTotals;
                        }
                        else
                        {
                            Estat.ProductesFabricatsEstat = 0;
                            // A state-0 row, which includes any row whose casts failed, neither
                            // adds nor changes the count.
                            Estat.PaletsTotals = Estats.Last().PaletsTotals;
                        }
                    }
                    else
                    {
                        // Keeps the first raw reading so later readings can be measured against
                        // it.
                        if (Estat.PaletsTotals > 0)
                        {
                            primerMostreig = true;
                            moatorPrimerMostreig = Estat.PaletsTotals;
                        }
                        Estat.ProductesFabricatsEstat = 0;
                        Estat.PaletsTotals = 0;
                    }
                    Estats.Add(Estat);
                }
            }
        }
    }
    /// <summary>
    /// Merges back-to-back states of one product into runs with a pallet count. Example with
    /// cumulative counts: A(0, 10:00–10:05), A(12, 10:05–10:10), B(20, 10:10–). The second A
    /// extends the run to 10:10 and sets 12−0=12. Reaching B resets A to 20−0=20, and the B run
    /// starts holding 20.
    /// </summary>
    private void ObtenirProductes()
    {
        // The display name is the third part of Nom split on '_'. A name with fewer than three
        // parts throws IndexOutOfRangeException.
        string[] words = Nom.Split('_');
        string numero = words[1].Trim();
        string nomDisplay = words[2].Trim();
        List<EstatSortida> EstatsEnProduccio = Estats.Where(e => e.ProducteId != "-").ToList();
        // This starts as "-", and "-" ids were filtered out. So the first pass always takes the
        // else branch and adds a run before Productes.Last() is ever read.
        String ultimProducte = "-";
        int ultimPaletsTotals = 0;
        String ultimPaletsProducte = "-";
        int ultimPaletsProductePT = 0;
        for (int i = 0; i < EstatsEnProduccio.Count(); i++)
        {
            Producte ProducteActual = new Producte
            {
                NomMaquina = nomDisplay,
                NomMaquina2 = NomTraduit,
                ProducteId = EstatsEnProduccio[i].ProducteId,
                Inici = EstatsEnProduccio[i].Inici,
                Duracio = EstatsEnProduccio[i].Duracio,
                Final = EstatsEnProduccio[i].Final,
                PaletsTotals = EstatsEnProduccio[i].PaletsTotals,
                AlarmaId = EstatsEnProduccio[i].AlarmaId,
            };
            // Merges only when the product matches the last run and this state starts exactly when
            // that run ends. A gap starts a new run, even for the same product.
            if (ProducteActual.ProducteId == ultimProducte && Productes.Last().Final == ProducteActual.Inici)
            {
                Productes.Last().Final = ProducteActual.Final;
                // Count for the run = current cumulative count − cumulative count at the first
                // state of the run.
                Productes.Last().PaletsTotals = ProducteActual.PaletsTotals - ultimPaletsTotals;
                Productes.Last().Duracio += ProducteActual.Duracio;
                ultimPaletsProducte = ProducteActual.ProducteId;
                ultimPaletsProductePT = ProducteActual.PaletsTotals;
            }
            else
            {
                // When the run just closed had grown by merging, its count is extended up to the
                // first state of the new run.
                if (ultimPaletsProducte == ultimProducte && Productes.Count() > 0)
                {
                    Productes.Last().PaletsTotals = ProducteActual.PaletsTotals - ultimPaletsTotals;
                }
                ultimProducte = ProducteActual.ProducteId;
                ultimPaletsTotals = ProducteActual.PaletsTotals;
                Productes.Add(ProducteActual);
            }
        }
    }
    /// <summary>
    /// Groups the product runs by id. Each group gets its total time, summed pallets, run count and
    /// share of all runs.
    /// </summary>
    private void ObtenirProductesFrequents()
    {
        var grups = Productes.GroupBy(producte => producte.ProducteId);

        // Iterem pels grups i fem coses amb ells
        foreach (var grup in grups)
        {
            List<Producte> grup_ = grup.ToList<Producte>();

            EstadistiquesProducte ProducteGrup = new EstadistiquesProducte() { ProducteId = grup.Key };
            if (InfosProductes.ContainsKey(ProducteGrup.ProducteId))
            {
                ProducteGrup.Descripcio = InfosProductes[ProducteGrup.ProducteId].Nom;
                ProducteGrup.Quantitat = InfosProductes[ProducteGrup.ProducteId].Quantitat;
            }
            TimeSpan TempsProducteGrup = TimeSpan.Zero;
            int PaletsTotals = 0;
            foreach (var producteEnGrup in grup_)
            {
                TempsProducteGrup += producteEnGrup.Duracio;
                PaletsTotals += producteEnGrup.PaletsTotals;
            }
            ProducteGrup.Duracio = TempsProducteGrup;
            // The run count overwrites any Quantitat copied from the product info above.
            ProducteGrup.Quantitat = grup_.Count();
            // Example: 3 of 8 runs gives 37.5.
            ProducteGrup.Percentatge = Math.Round((double)ProducteGrup.Quantitat / (double)Productes.Count() * 100, 2);
            ProducteGrup.PaletsTotals = PaletsTotals;
            ProductesFrequents.Add(ProducteGrup);
        }
    }
    /// <summary>
    /// Groups the alarm episodes by product, with the number of episodes, their total time and
    /// their share of all alarms, tagged with this machine's name.
    /// </summary>
    private void ObtenirProductesAlarmaFrequents()
    {
        var grups = Alarmes.Where(a => a.AlarmaId != 0).GroupBy(producte => producte.ProducteId);

        // Iterem pels grups i fem coses amb ells
        foreach (var grup in grups)
        {
            List<Alarma> grup_ = grup.ToList<Alarma>();

            EstadistiquesProducte ProducteGrup = new EstadistiquesProducte() { ProducteId = grup.Key };
            if (InfosProductes.ContainsKey(ProducteGrup.ProducteId))
            {
                ProducteGrup.Descripcio = InfosProductes[ProducteGrup.ProducteId].Nom;
                ProducteGrup.Quantitat = InfosProductes[ProducteGrup.ProducteId].Quantitat;
            }
            TimeSpan TempsProducteGrup = TimeSpan.Zero;
            foreach (var AlarmaEnGrup in grup_)
            {
                TempsProducteGrup += AlarmaEnGrup.Duracio;
            }
            ProducteGrup.maquina = NomTraduit;
            ProducteGrup.Duracio = TempsProducteGrup;
            ProducteGrup.Quantitat = grup_.Count();
            // The denominator is every alarm episode. Example: 4 of 16 gives 25.
            ProducteGrup.Percentatge = Math.Round((double)ProducteGrup.Quantitat / (double)Alarmes.Count() * 100, 2);
            ProductesAlarmaFrequents.Add(ProducteGrup);
        }
    }

    /// <summary>
    /// Cuts the edge rows that started before Inici or ended after Final, and recomputes their
    /// durations. Example: a row from 05:50 to 06:10 in a window starting at 06:00 becomes
    /// 06:00–06:10, 10 minutes. Only the first and last rows are checked, which relies on Inici
    /// order.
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
    /// Totals time per state id as a share of the span from the earliest start to the latest end,
    /// then keeps the six largest shares.
    /// </summary>
    private void ObtenirEstatsFrequents()
    {
        // The span is measured from the rows themselves, which after clipping lie inside
        // Inici–Final.
        TimeSpan DuracioTotalMostreig = Estats.Max(e => e.Final) - Estats.Min(e => e.Inici);
        var grups = Estats.GroupBy(estat => estat.EstatId);

        foreach (var grup in grups)
        {
            EstadistiquesEstat Estat = new EstadistiquesEstat
            {
                Duracio = TimeSpan.FromSeconds(grup.Sum(e => e.Duracio.TotalSeconds)),
                EstatId = grup.Key,
            };
            if (InfosEstats.ContainsKey(Estat.EstatId))
            {
                Estat.Estat = InfosEstats[Estat.EstatId].Nom;
                Estat.Color = InfosEstats[Estat.EstatId].Color;
            }
            else
            {
                Estat.Estat = "";
            }

            // Example: 2 h of state 4 in an 8 h span gives 25. Results are rounded to two
            // decimals.
            Estat.Percentatge = (double)Estat.Duracio.TotalMilliseconds / DuracioTotalMostreig.TotalMilliseconds * 100;
            Estat.Percentatge = Math.Round(Estat.Percentatge, 2);
            EstatsFrequents.Add(Estat);
        }

        // OrderByDescending is stable, so ids with equal shares keep their grouping order when the
        // list is cut to six.
        EstatsFrequents = EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();
    }

    /// <summary>
    /// Steps through the data one day at a time from the first state's start. For each day with
    /// states it records the boxes produced, the elapsed time and the boxes per hour.
    /// </summary>
    private void ConstruirProductes()
    {
        DateTime dataInterval = Estats[0].Inici;
        // The loop stops once the step reaches the last state's end, so a partial last day still
        // gets its own window.
        while (dataInterval < Estats[Estats.Count() - 1].Final)
        {
            int PaletsTotals = 0;
            TimeSpan Duracio = new TimeSpan();
            DateTime suma = dataInterval.AddDays(1);
            // Both ends are inclusive, so a state starting exactly at the next step's time falls
            // in two windows.
            List<EstatSortida> estats = Estats.FindAll(c => c.Inici >= dataInterval && c.Inici <= suma);
            if (estats.Count > 0)
            {
                // Example: cumulative counts of 100 at the first state and 340 at the last, with
                // starts 8 h apart, give 240 boxes and a cadence of 30 per hour.
                PaletsTotals = estats[estats.Count() - 1].PaletsTotals - estats[0].PaletsTotals;
                Duracio = estats[estats.Count() - 1].Inici - estats[0].Inici;
                CaixaTotalPayload c = new CaixaTotalPayload()
                {
                    Duracio = Duracio,
                    dataFinal = estats[0].Inici,
                    caixesTotals = PaletsTotals,
                    id = estats[0].Inici.Day,
                    nom = NomTraduit,
                };

                // A window with one state has zero duration. The double division then gives NaN or
                // infinity rather than throwing.
                c.cadencia = Math.Round(c.caixesTotals / c.Duracio.TotalHours, 2);
                ProductesCadencia.Add(c);
            }
            dataInterval = dataInterval.AddDays(1);
        }
    }
    /// <summary>
    /// Builds alarm episodes from the states with a nonzero AlarmaId, merging back-to-back pieces
    /// of the same alarm. Example: alarm 12 from 10:00 to 10:01, then 12 from 10:01 to 10:03,
    /// becomes one entry from 10:00 to 10:03 lasting 3 minutes.
    /// </summary>
    private void ObtenirAlarmes()
    {
        var llistaAlarmesNoZero = Estats.Where(e => e.AlarmaId != 0);
        // Holds the id of the last episode added. It starts at 0, which no state here has, so the
        // first alarm never tries to merge and Alarmes.Last() is not reached while the list is
        // empty.
        int Modulador = 0;
        foreach (var alarmaNoZero in llistaAlarmesNoZero)
        {
            Alarma alarma = new Alarma
            {
                AlarmaId = alarmaNoZero.AlarmaId,
                Inici = alarmaNoZero.Inici,
                Duracio = alarmaNoZero.Duracio,
                Final = alarmaNoZero.Final,
                ProducteId = alarmaNoZero.ProducteId,
                Producte = alarmaNoZero.Producte,
                EnllacVideo = EnllacAxxonBase + alarmaNoZero.Inici.AddSeconds(-10).ToString("yyyy;MM;dd;HH;mm;ss"),
                Visible = true,
            };
            // An episode continues only if the id repeats and the piece starts exactly at the
            // previous end. Merged pieces keep the first piece's description and video link.
            if (alarma.AlarmaId == Modulador && Alarmes.Last().Final == alarma.Inici)
            {
                Alarmes.Last().Final = alarma.Final;
                Alarmes.Last().Duracio = Alarmes.Last().Duracio + alarma.Duracio;
            }
            else
            {
                Modulador = alarma.AlarmaId;
                if (InfosAlarmes.ContainsKey(alarma.AlarmaId))
                {
                    alarma.Descripcio = InfosAlarmes[alarma.AlarmaId].Nom;
                }
                Alarmes.Add(alarma);
            }
        }
    }
    /// <summary>
    /// Counts episodes per alarm id and ranks them. The top six get palette colors by rank, and a
    /// "*Altres" entry holds the rest when there are more than six ids.
    /// </summary>
    private void ObtenirAlarmesFrequents()
    {
        var grup = Alarmes.GroupBy(a => a.AlarmaId);
        foreach (var g in grup)
        {
            List<Alarma> ast = g.ToList<Alarma>();
            EstadistiquesAlarma alarma = new EstadistiquesAlarma { AlarmaId = g.Key };
            if (InfosAlarmes.ContainsKey(alarma.AlarmaId))
            {
                alarma.Descripcio = InfosAlarmes[alarma.AlarmaId].Nom;
                alarma.Estat = InfosAlarmes[alarma.AlarmaId].Component;
            }
            alarma.Quantitat = ast.Count();
            // Example: 5 of 20 episodes gives 25.
            alarma.Percentatge = Math.Round((double)alarma.Quantitat / (double)Alarmes.Count() * 100, 2);
            AlarmesFrequents.Add(alarma);
        }
        if (AlarmesFrequents.Count() > 0)
        {
            AlarmesFrequents = AlarmesFrequents.OrderByDescending(a => a.Percentatge).Take(6).ToList();
            // The color follows rank, so LlistaColorsAlarmes needs one entry for each kept group,
            // up to six.
            for (int x = 0; x < AlarmesFrequents.Count(); x++)
            {
                AlarmesFrequents[x].Color = LlistaColorsAlarmes[x];
            }
            // Example: 20 episodes whose top six make up 17 episodes and 85% give a remainder
            // entry of 3 and 15%. The sums use rounded percentages, so the remainder can differ
            // slightly from an exact count share.
            if (grup.Count() > 6)
            {
                //Fem la converció del 6to i el posem com a altres
                EstadistiquesAlarma alarmaSuma = new EstadistiquesAlarma()
                {
                    AlarmaId = 0,
                    Descripcio = ("*" + Recursos.Idioma.Altres),
                    Estat = "Altres",
                    Color = "red",
                    Quantitat = (Alarmes.Count() - AlarmesFrequents.Sum(e => e.Quantitat)),
                    Percentatge = Math.Round(100 - (AlarmesFrequents.Sum(e => e.Percentatge)), 2),
                };
                AlarmesFrequents.Add(alarmaSuma);
            }
        }
    }
    /// <summary>
    /// Builds stop episodes from states with InfoId 63 or 64, merging back-to-back pieces of the
    /// same id as ObtenirAlarmes does.
    /// </summary>
    private void ObtenirParades()
    {
        var llistaParadesNoZero = Estats.Where(e => e.InfoId == 63 || e.InfoId == 64);
        int Modulador = 0;
        foreach (var parada in llistaParadesNoZero)
        {
            Parada parada_ = new Parada
            {
                ParadaId = parada.InfoId,
                Inici = parada.Inici,
                Duracio = parada.Duracio,
                Final = parada.Final,
                ProducteId = parada.ProducteId,
                Producte = parada.Producte,
                EnllacVideo = EnllacAxxonBase + parada.Inici.AddSeconds(-10).ToString("yyyy;MM;dd;HH;mm;ss"),
                Visible = true,
            };
            // The tracked id starts at 0, and only 63 or 64 pass the filter, so the first stop
            // always starts a new entry.
            if (parada_.ParadaId == Modulador && Parades.Last().Final == parada_.Inici)
            {
                Parades.Last().Final = parada_.Final;
                Parades.Last().Duracio = Parades.Last().Duracio + parada_.Duracio;
            }
            else
            {
                Modulador = parada_.ParadaId;
                if (InfosDescripcions.ContainsKey(parada_.ParadaId))
                {
                    parada_.Descripcio = InfosDescripcions[parada_.ParadaId].Descripcio;
                }
                Parades.Add(parada_);
            }
        }
    }
    /// <summary>
    /// Per stop id, adds up duration and count. Each id's share is computed twice: by count, and by
    /// duration against the total time of all stops. The list is sorted by the count share.
    /// </summary>
    private void ObtenirParadesFrequents()
    {
        var grups = Parades.GroupBy(a => a.ParadaId);
        TimeSpan DuracioTotal = new TimeSpan();
        foreach (var grup in grups)
        {
            List<Parada> grup_ = grup.ToList<Parada>();
            TimeSpan DuracioGrup = new TimeSpan();
            foreach (var p in grup_)
            {
                DuracioGrup += p.Duracio;
            }
            DuracioTotal += DuracioGrup;
            EstadistiquesParada parada_ = new EstadistiquesParada { ParadaId = grup.Key };
            if (InfosDescripcions.ContainsKey(parada_.ParadaId))
            {
                parada_.Descripcio = InfosDescripcions[parada_.ParadaId].Descripcio;
                parada_.Estat = InfosDescripcions[parada_.ParadaId].Descripcio;
            }
            parada_.Duracio = DuracioGrup;
            parada_.Quantitat = grup_.Count();
            // Example: 3 of 4 stops gives 75.
            parada_.Percentatge = Math.Round((double)parada_.Quantitat / (double)Parades.Count() * 100, 2);
            ParadesFrequents.Add(parada_);
        }
        if (ParadesFrequents.Count() > 0)
        {
            ParadesFrequents = ParadesFrequents.OrderByDescending(a => a.Percentatge).ToList();
        }
        foreach (var pf in ParadesFrequents)
        {
            // Uses the total of all groups, so it must run after the grouping loop. If that total
            // is zero, the division gives NaN.
            pf.PercentatgeDuracio = Math.Round(pf.Duracio.TotalSeconds / DuracioTotal.TotalSeconds * 100, 2);
        }
        if (ParadesFrequents.Count > 0)
        {
            ParadesFrequents = ParadesFrequents.OrderByDescending(a => a.Percentatge).ToList();
        }
    }
    /// <summary>
    /// Builds the full report in memory and saves it through CreadorPDF.GuardarPDF, named by
    /// machine and window. The sections and their order match GenerarPDFAPI.
    /// </summary>
    public void GenerarPDF()
    {
        //Declaracio i assignacio de variables
        SettingsController settingsController = new SettingsController();
        MemoryStream stream = new System.IO.MemoryStream();
        Document doc = new Document(PageSize.A4);
        PdfWriter writer = PdfWriter.GetInstance(doc, stream);
        TimeSpan duracio = Final - Inici;
        string duracioStr = duracio.Days.ToString() + "d " + duracio.Hours.ToString() + "h " + duracio.Minutes.ToString() + "m " + duracio.Seconds.ToString() + "s";
        CreadorPDF = new CreadorPDF(Estats.ConvertAll<EstatMaquina>(x => x), Alarmes.ConvertAll<Alarma>(x => x), EstatsFrequents, AlarmesFrequents, settingsController.ObtenirFabrica(), duracioStr, DadesGeneriques);
        List<Linechart> datesLinechartExtra = new List<Linechart>() {
            new Linechart(){TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = Cadencies.Select(e => new DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList() },
            new Linechart(){TitolGrafica = Recursos.Idioma.CaixesTotals, LlistaLinechart = Estats.Select(e => new DadesLinechart { Inici = e.Inici, Final=e.Final , Duracio=e.Duracio , Valor = e.PaletsTotals }).ToList() }
        };

        doc.Open();
        doc.AddAuthor("Drabetec");
        PdfContentByte cb = writer.DirectContent;

        //Portada
        CreadorPDF.CrearPortadaPDF(doc, cb, NomTraduit, Inici.ToString(), Final.ToString(), duracioStr, settingsController.ObtenirFabrica());

        //Index
        CrearIndex(doc, cb, writer);

        //Capçalera
        CreadorPDF.AddLogoText(doc, Inici, Final, duracioStr, cb, writer);

        double duracio_mseg = duracio.TotalMilliseconds;
        float yPosition = 700;
        //nom màquina
        cb.SetRGBColorFill(0, 0, 0);
        cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);
        cb.BeginText();
        cb.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
        cb.EndText();
        List<CreadorPDF.DateTimePair> dates = CreadorPDF.GetDateTimePairs(Inici, Final, 10);

        //tabla resum
        CreadorPDF.AddDadesTable(doc, Inici, Final, ref yPosition, cb, duracioStr, Recursos.Idioma.LlistatAlarmes, writer, Estats[Estats.Count - 1].PaletsTotals, Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, OeeGeneral, OeeIntern, false);
        //Gràfic estats
        CreadorPDF.AddBarchart(Estats.Select(e => new Maquina.EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), doc, Inici, Final, duracioStr, duracio_mseg, ref yPosition, dates, cb, Recursos.Idioma.Producte, writer);
        foreach (var Linechart in datesLinechartExtra)
        {
            CreadorPDF.AddLinechart(doc, Linechart.LlistaLinechart, Inici, Final, duracioStr, true, false, false, duracio_mseg, ref yPosition, dates, cb, Linechart.TitolGrafica, writer);
        }
        // Gràfica barres estats del dia
        CreadorPDF.AddBarchart(doc, Inici, Final, duracioStr, duracio_mseg, ref yPosition, dates, cb, Recursos.Idioma.MaquinaEstats, writer);
        //Gràfic circular percentatge estats
        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), doc, Inici, Final, duracioStr, ref yPosition, cb, Recursos.Idioma.PercentatgeEstats, writer);
        //Gràfic barres OEE i resultats
        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, doc, Inici, Final, duracioStr, ref yPosition, cb, writer);
        //Gràfic timeline alarmes
        CreadorPDF.AddAlarmeschart(doc, Inici, Final, duracio_mseg, ref yPosition, dates, cb, duracioStr, Recursos.Idioma.GraficaAlarmes, writer);
        //Gràfic Donut percentatge alarmes
        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), doc, Inici, Final, duracioStr, ref yPosition, cb, Recursos.Idioma.PercentatgeAlarmes, writer);

        CreadorPDF.AddAlarmesTable(doc, Inici, Final, ref yPosition, cb, duracioStr, Recursos.Idioma.LlistatAlarmes, writer);

        //tanca el document
        doc.Close();
        byte[] imgBytes = stream.ToArray();
        // The bytes are taken only after doc.Close(), so the saved file is complete.
        CreadorPDF.GuardarPDF(imgBytes, NomTraduit, Inici.ToString(), Final.ToString());
    }
    /// <summary>
    /// Writes the index page with fixed page numbers. Entries with the same number sit on the same
    /// report page, and their order follows the section order in the generators. Adding or moving a
    /// section means updating these numbers.
    /// </summary>
    private void CrearIndex(Document doc, PdfContentByte cb, PdfWriter writer)
    {
        int PaginaIndex = 3;
        CreadorPDF.AfegirText(cb, 30, Recursos.Idioma.Index, 250, 720, 0);
        float yPosition = 645;
        // Eight empty lines push the document's own text flow below the index drawn on the content
        // layer.
        for (int i = 0; i < 8; i++)
        {
            CreadorPDF.AfegirSaltLinia(doc);
        }
        // AfegirIndex moves yPosition down by ref, so the entries stack in call order.
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref yPosition, PaginaIndex, writer);
        PaginaIndex++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Producte, ref yPosition, PaginaIndex, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencia, ref yPosition, PaginaIndex, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.CaixesTotals, ref yPosition, PaginaIndex, writer);
        PaginaIndex++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.MaquinaEstats, ref yPosition, PaginaIndex, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeEstats, ref yPosition, PaginaIndex, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaOEE, ref yPosition, PaginaIndex, writer);
        PaginaIndex++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref yPosition, PaginaIndex, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref yPosition, PaginaIndex, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref yPosition, PaginaIndex, writer);
        // Ends the index page, so the logo header and the summary start on a new page.
        doc.NewPage();
    }
    /// <summary>
    /// Ignores this instance. It builds a new Sortida for the last 24 hours of the named machine
    /// and reduces it to a status summary. The summary has the latest state, product, average
    /// cadence and alarm count. The default summary, with every flag false, is returned when the
    /// newest data is more than a day old.
    /// </summary>
    public InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina, int idMaquina)
    {
        // The current and previous windows are both the last 24 hours, as local-time strings.
        Sortida maquina = new Sortida { Nom = nomMaquina, IniciStr = DateTime.Now.AddDays(-1).ToString(), FinalStr = DateTime.Now.ToString(), IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(), FinalAnteriorStr = DateTime.Now.ToString(), TipusMaquina = "Sortida", IdMaquina = idMaquina };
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
            Estat = "",
        };

        // Sets DataMaxima, the newest timestamp, which decides whether the machine has recent data
        // at all.
        maquina.ObtenirIntervalDB();

        if (maquina.DataMaxima > DateTime.Now.AddDays(-1))
        {
            // Shift 0 loads the whole 24-hour window.
            maquina.ObtenirInfoMaquina(0);
            if (maquina.Estats.Count() > 0)
            {
                InformacioMaquina24Hores informacio = new InformacioMaquina24Hores { Nom = maquina.Nom };
                // The average covers every cadence sample in the window.
                informacio.Cadencia = maquina.Cadencies.Average(c => c.Valor);
                informacio.ProductesTotals = 0;
                informacio.HoraActualitzacio = maquina.Estats.Last().Final.ToString();
                informacio.ProducteActual = maquina.Estats.Last().Producte;
                // Exactly one flag is true for state ids 0 to 7. An id outside that range leaves
                // all of them false.
                informacio.Desconegut = maquina.Estats.Last().EstatId == 0;
                informacio.Esperant = maquina.Estats.Last().EstatId == 1;
                informacio.Aturat = maquina.Estats.Last().EstatId == 2;
                informacio.Restablint = maquina.Estats.Last().EstatId == 3;
                informacio.Funcionament = maquina.Estats.Last().EstatId == 4;
                informacio.CanviDeFormat = maquina.Estats.Last().EstatId == 5;
                informacio.Interromput = maquina.Estats.Last().EstatId == 6;
                informacio.Retingut = maquina.Estats.Last().EstatId == 7;
                informacio.Estat = maquina.Estats.Last().Estat;
                informacio.UrlAxxon = maquina.Estats.Last().EnllacVideo;
                informacioMaquina = informacio;
            }
            else
            {
                // With no states, the video link points at the current time, with no 30-second
                // offset.
                informacioMaquina.UrlAxxon = maquina.EnllacAxxonBase + DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss");
            }
            // NumeroAlarmes is set only on this recent-data path. The stale path returns the
            // property's default.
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
