/*
 * Loads a palletizer's lanes (Via) from the database, rolls their alarm and product figures up
 * into chart-ready totals, and writes those totals into a PDF report; it also builds a status
 * summary for the last 24 hours. ObtenirVies reads the lane rows and hands each one to ObtenirVia,
 * which fixes that lane's reporting interval and rewrites the caller's filter through a ref
 * parameter. The lanes, robot and outputs then feed ObtenirAlarmesTotalsVies and
 * ObtenirProductesTotals. Their AlarmesTotals lists go into GenerarPDFParent, which assigns the
 * shared CreadorPDF member before any cover, index or chart is drawn.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using IoT_Web;
using IoT_Web.Controllers.Settings;
using IoT_Web.Maquines;
using static IoT_Web.Models.HomeModel;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

public partial class Paletitzador : Maquina
{

    /// <summary>
    /// Dades especifiques de l'estat
    /// </summary>
    public List<EstatPaletitzador> Estats { get; set; }
    /// <summary>
    /// Dades especifiques de les alarmes
    /// </summary>
    public List<Alarma> Alarmes { get; set; }
    /// <summary>
    /// Dades especifiques de l'estat
    /// </summary>
    public List<EstadistiquesEstat> EstatsFrequents { get; set; }
    /// <summary>
    /// Dades especifiques de les alarmes
    /// </summary>
    public List<EstadistiquesAlarma> AlarmesFrequents { get; set; }
    /// <summary>
    /// Crea una nova instancia de la maquina paletitzador
    /// </summary>
    public Paletitzador()
    {
        // Every list starts empty rather than null, so GenerarPDFParent can call ConvertAll and
        // ObtenirInformacioUltimes24Hores can call Count on a fresh instance without null checks.
        Estats = new List<EstatPaletitzador>();
        Alarmes = new List<Alarma>();
        this.EstatsFrequents = new List<EstadistiquesEstat>();
        this.AlarmesFrequents = new List<EstadistiquesAlarma>();
    }
    /// <summary>
    /// Consulta a la BBDD totes les vies que hi ha
    /// </summary>
    public static List<Via> ObtenirVies(Int32 idMaquina, String nomMaquina, ref Paletitzador.Filtre filtre, String inici, String final, bool check = false)
    {
        List<Via> vies = new List<Via>();
        // Selects the submachine rows whose MaquinaMXP equals the machine id and whose Tipus
        // equals the fixed code 1010. Each row becomes one lane, and string.Format places both
        // values directly into the SQL text.
        string query = string.Format(@"SELECT * FROM CFG_SubMaquines WHERE MaquinaMXP = {0} AND Tipus = {1};", idMaquina, 1010);
        using (SqlConnection conn = new SqlConnection(IoT_Web.InfoSessio.Sessio.GetConnexio()))
        {
            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                conn.Open();
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    // filtre is passed by ref, so each lane overwrites it. After the loop the
                    // caller holds the interval of the last lane read, or its original filter if
                    // no rows matched.
                    var via = ObtenirVia(dr, nomMaquina, ref filtre, inici, final, check);
                    if (via != null)
                    {
                        vies.Add(via);
                    }
                }
            }
        }
        return vies;
    }
    /// <summary>
    /// Obte una via a partir de la consulta
    /// </summary>
    private static Via ObtenirVia(SqlDataReader reader, String nomMaquina, ref Paletitzador.Filtre filtre, String inici, String final, bool check)
    {
        // The lane starts with the caller's filter strings, and its name joins the machine name
        // and the row's Nom with an underscore: machine "P1" and row "V2" give "P1_V2".
        Via Via = new Via() {
            IdMaquina = (Int32)reader[@"Id"],
            Nom = nomMaquina + "_" + (string)reader["Nom"],
            IniciStr = filtre.inici,
            FinalStr = filtre.final,
            IniciAnteriorStr = filtre.iniciAnterior,
            FinalAnteriorStr = filtre.finalAnterior,
            TipusMaquina = "Via"
        };
        // With check set, the lane validates its own interval through ComprovarInterval.
        // Otherwise, the interval is rebuilt only when DataMaxima holds a real date, and the
        // strings copied from the filter are kept when it does not.
        if (check)
        {
            Via.ComprovarInterval();
        }
        else
        {
            if (Via.DataMaxima != default(DateTime))
            {
                // When the caller gives both inici and final they become the current interval, and
                // the previous interval spans the whole DataMinima to DataMaxima range.
                if (!String.IsNullOrEmpty(inici) && !String.IsNullOrEmpty(final))
                {
                    Via.FinalStr = final;
                    Via.IniciStr = inici;
                    Via.IniciAnteriorStr = Via.DataMinima.ToString();
                    Via.FinalAnteriorStr = Via.DataMaxima.ToString();
                }
                else
                {
                    Via.FinalStr = Via.DataMaxima.ToString();
                    // Without explicit bounds, the current interval ends at DataMaxima and begins
                    // one day before Via.Final.
                    Via.IniciStr = Via.Final.AddDays(-1).ToString();
                    Via.IniciAnteriorStr = Via.DataMinima.ToString();
                    Via.FinalAnteriorStr = Via.DataMaxima.ToString();
                }
            }
        }
        // Each string is round-tripped through DateTime.Parse and ToString, so both filters carry
        // one normalized format; a string that cannot be parsed throws FormatException here. The
        // caller's filter is replaced, but its torn value is kept.
        filtre = new Paletitzador.Filtre(DateTime.Parse(Via.IniciStr).ToString(), DateTime.Parse(Via.FinalStr).ToString(), DateTime.Parse(Via.IniciAnteriorStr).ToString(), DateTime.Parse(Via.FinalAnteriorStr).ToString(), filtre.torn);

        // The lane gets its own Via.Filtre with the same four bounds, passed by ref to
        // ObtenirLlistaElements together with check.
        Via.Filtre filtreVia = new Via.Filtre(DateTime.Parse(Via.IniciStr).ToString(), DateTime.Parse(Via.FinalStr).ToString(), DateTime.Parse(Via.IniciAnteriorStr).ToString(), DateTime.Parse(Via.FinalAnteriorStr).ToString(), filtre.torn);
        Via.ObtenirLlistaElements(Via, ref filtreVia, check);
        return Via;
    }
    /// <summary>
    /// Obte els alarmesTotals de les vies i els agrupa en general
    /// </summary>
    public static List<AlarmesTotals> ObtenirAlarmesTotalsVies(List<Via> Vies)
    {
        // First computes a grand total of alarms, then builds one entry per lane and a single
        // robot entry as shares of that total. Example: robot 4 alarms, lane A components 3+1,
        // lane B 2; the total is 10, giving A 40%, B 20% and robot 40%.
        List<AlarmesTotals> alarmesTotals = new List<AlarmesTotals>();
        double numeroAlarmesTotals = 0;
        Int32 numeroAlarmes = 0;
        Int32 numeroAlarmesR = 0;
        Int32 Te1EstatRobot = 0;
        foreach (Via via in Vies)
        {
            // Only the first lane whose robot has any states adds robot alarms, so the robot count
            // enters the total once however many lanes there are.
            if (Te1EstatRobot == 0)
            {
                if (via.Robot.Estats.Count() > 0)
                {
                    numeroAlarmesTotals = numeroAlarmesTotals + via.Robot.Alarmes.Count();
                    Te1EstatRobot++;
                }
            }
            // A component's alarms count only when that component also has states in the interval;
            // the same rule is repeated in the per-lane pass so the shares match the total.
            if ((via.Entrada.Estats.Count()) > 0)
            {
                numeroAlarmesTotals = numeroAlarmesTotals + via.Entrada.Alarmes.Count();
            }
            if ((via.Sortida.Estats.Count()) > 0)
            {
                numeroAlarmesTotals = numeroAlarmesTotals + via.Sortida.Alarmes.Count();
            }
            if ((via.Apilador.Estats.Count()) > 0)
            {
                numeroAlarmesTotals = numeroAlarmesTotals + via.Apilador.Alarmes.Count();
            }
            if ((via.Girador.Estats.Count()) > 0)
            {
                numeroAlarmesTotals = numeroAlarmesTotals + via.Girador.Alarmes.Count();
            }
        }
        Int32 index = 0;
        if (numeroAlarmesTotals > 0)
        {
            // This pass runs only when the total is positive, so every division below has a
            // non-zero divisor.
            foreach (Via via in Vies)
            {
                numeroAlarmes = 0;
                if (via.Entrada.Estats.Count() > 0)
                {
                    numeroAlarmes = numeroAlarmes + via.Entrada.Alarmes.Count();
                }
                if (via.Sortida.Estats.Count() > 0)
                {
                    numeroAlarmes = numeroAlarmes + via.Sortida.Alarmes.Count();
                }
                if (via.Apilador.Estats.Count() > 0)
                {
                    numeroAlarmes = numeroAlarmes + via.Apilador.Alarmes.Count();
                }
                if (via.Girador.Estats.Count() > 0)
                {
                    numeroAlarmes = numeroAlarmes + via.Girador.Alarmes.Count();
                }
                // numeroAlarmes is an Int32 but the total is a double, so the division is floating
                // point and is not truncated to zero.
                AlarmesTotals alarma = new AlarmesTotals()
                {
                    Nom = via.NomTraduit,
                    NumAlarmesTotals = numeroAlarmes,
                    Percentatge = Math.Round(numeroAlarmes / numeroAlarmesTotals * 100, 2),
                    Color = via.LlistaColorsAlarmes[index]
                };
                if (Double.IsNaN(alarma.Percentatge))
                {
                    alarma.Percentatge = 0;
                }
                // Lanes with no alarms are left out and do not use up a colour, so the colours
                // taken from LlistaColorsAlarmes stay consecutive among the entries shown.
                if (numeroAlarmes > 0)
                {
                    alarmesTotals.Add(alarma);
                    index++;
                }
            }
            // index2 stays 0 until a robot entry is added. The robot entry therefore comes from
            // the first lane whose robot has states and at least one alarm, uses the next free
            // colour index, and is appended after the lane entries.
            var index2 = 0;
            foreach (Via via in Vies)
            {
                if(index2 == 0)
                {
                    if (via.Robot.Estats.Count() > 0)
                    {
                        numeroAlarmesR = numeroAlarmesR + via.Robot.Alarmes.Count();
                    }
                    if (numeroAlarmesR > 0)
                    {
                        AlarmesTotals alarma = new AlarmesTotals()
                        {
                            Nom = via.Robot.NomTraduit,
                            NumAlarmesTotals = numeroAlarmesR,
                            Percentatge = Math.Round(numeroAlarmesR / numeroAlarmesTotals * 100, 2),
                            Color = via.LlistaColorsAlarmes[index]
                        };
                        if (Double.IsNaN(alarma.Percentatge))
                        {
                            alarma.Percentatge = 0;
                        }
                        alarmesTotals.Add(alarma);
                        index++;
                        index2++;
                    }
                }
            }
        }
        return alarmesTotals;
    }
    /// <summary>
    /// Obte els productes totals de totes les vies i els agrupa en general
    /// </summary>
    public static List<AlarmesTotals> ObtenirProductesTotals(Robot robot, List<Sortida> sortides)
    {
        // Merges the outputs' per-product statistics by ProducteId, adds robot durations, then
        // turns them into pallet and duration shares. Example: merged pallets A=30 and B=10 give
        // Percentatge 75 and 25. NumAlarmesTotals carries pallets here, not alarms.
        List<EstadistiquesProducte> estadistiquesViaGlobal = new List<EstadistiquesProducte>();
        List<AlarmesTotals> alarmesTotals = new List<AlarmesTotals>();
        Int32 index = 0;
        if (sortides.Count() > 0)
        {
            foreach (var sortida in sortides)
            {
                if (sortida.ProductesFrequents.Count() > 0)
                {
                    foreach (var producte in sortida.ProductesFrequents)
                    {
                        if (estadistiquesViaGlobal.Count() > 0)
                        {
                            if (estadistiquesViaGlobal.Any(x => x.ProducteId == producte.ProducteId))
                            {
                                estadistiquesViaGlobal.Find(x => x.ProducteId == producte.ProducteId).PaletsTotals = estadistiquesViaGlobal.Find(x => x.ProducteId == producte.ProducteId).PaletsTotals + producte.PaletsTotals;
                                // When a later output repeats a product, its pallets are summed
                                // and its duration is reset to zero. From then on its duration
                                // comes only from the robot pass below.
                                estadistiquesViaGlobal.Find(x => x.ProducteId == producte.ProducteId).Duracio = new TimeSpan(0);
                            }
                            else
                            {
                                estadistiquesViaGlobal.Add(CopiarProducte(producte));
                            }
                        }
                        else
                        {
                            // While the merged list is still empty, the whole ProductesFrequents
                            // list of this output is copied at once and the inner loop stops.
                            // Repeated ids within that first list are therefore not merged with
                            // each other.
                            estadistiquesViaGlobal = sortida.ProductesFrequents.Select(CopiarProducte).ToList();
                            break;
                        }
                    }
                }
            }
        }
        // Robot entries only add duration to products already found in the outputs; robot products
        // with no matching id are ignored.
        if (robot.ProductesFrequents.Count() > 0)
        {
            foreach (var producte in robot.ProductesFrequents)
            {
                if (estadistiquesViaGlobal.Count() > 0)
                {
                    if (estadistiquesViaGlobal.Any(x => x.ProducteId == producte.ProducteId))
                    {
                        estadistiquesViaGlobal.Find(x => x.ProducteId == producte.ProducteId).Duracio = estadistiquesViaGlobal.Find(x => x.ProducteId == producte.ProducteId).Duracio + producte.Duracio;
                    }
                }
            }
        }
        TimeSpan Duracio = new TimeSpan(0);
        Int32 PaletsTotals = 0;
        // Both sums are taken over the merged list first, so each product's pallet and duration
        // shares are relative to the same totals.
        if (estadistiquesViaGlobal.Count() > 0)
        {
            foreach (var producte in estadistiquesViaGlobal)
            {
                Duracio = Duracio + producte.Duracio;
                PaletsTotals = PaletsTotals + producte.PaletsTotals;
            }
            foreach (var producte in estadistiquesViaGlobal)
            {
                // Colours from Constants.LlistaColorsProducte are assigned in merge order, before
                // the list is sorted. Each product keeps its colour whatever its rank.
                AlarmesTotals prod = new AlarmesTotals()
                {
                    Nom = producte.ProducteId,
                    NumAlarmesTotals = producte.PaletsTotals,
                    Percentatge = Math.Round((producte.PaletsTotals / (double)PaletsTotals) * 100, 2),
                    PercentatgeDuracio = Math.Round((producte.Duracio.TotalMilliseconds / Duracio.TotalMilliseconds) * 100, 2),
                    Duracio = producte.Duracio,
                    Color = Constants.LlistaColorsProducte[index]
                };
                index++;
                alarmesTotals.Add(prod);
            }
            // Sorted by pallet share, largest first, for the chart and legend order.
            alarmesTotals = alarmesTotals.OrderByDescending(a => a.Percentatge).ToList();
        }
        return alarmesTotals;
    }
    private static EstadistiquesProducte CopiarProducte(EstadistiquesProducte p)
    {
        // Copying into a new object means the summing and duration reset above change only the
        // merged list, never the outputs' own statistics.
        return new EstadistiquesProducte { ProducteId = p.ProducteId, Quantitat = p.Quantitat, PaletsTotals = p.PaletsTotals, Duracio = p.Duracio };
    }
    /// <summary>
    /// Genera tota la estructura del pdf del paletitzador
    /// </summary>
    public void GenerarPDFParent(List<Robot> robots, List<Entrada> entrades, List<Sortida> sortides, List<Girador> giradors, List<Apilador> apiladors, List<AlarmesTotals> alarmesTotals, List<ParadesTotals> paradesTotals, List<AlarmesTotals> productesAlarmesTotals, List<AlarmesTotals> productesTotals)
    {

        // Builds the report in memory in a fixed order: cover, index, general data table, two
        // alarm donuts and a stops donut. It then hands the bytes to CreadorPDF.GuardarPDF.
        SettingsController s = new SettingsController();
        // Create a stream that we can write to, in this case a MemoryStream
        using (var ms = new System.IO.MemoryStream())
        {
            // Create an iTextSharp Document which is an abstraction of a PDF but **NOT** a PDF
            using (var document = new Document(PageSize.A4))
            {
                // Bind a PdfWriter to the document and to the stream
                var writer = PdfWriter.GetInstance(document, ms);
                // Open the document for writing
                document.Open();
                document.AddAuthor("Drabetec");
                PdfContentByte cb = writer.DirectContent;
                TimeSpan ts = Final - Inici;
                // Example: an interval of 1 day, 2 hours, 3 minutes and 4 seconds gives "1d 2h 3m
                // 4s". Longer spans stay in the day count, because Days is not capped.
                var durada = ts.Days + "d " + ts.Hours + "h " + ts.Minutes + "m " + ts.Seconds + "s";
                // CreadorPDF is created here from this machine's states, alarms and frequency
                // lists. Every later drawing call, including CrearIndexParent, depends on this
                // assignment happening first.
                CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (Maquina.EstatMaquina)x), Alarmes.ConvertAll(x => (Maquina.Alarma)x), this.EstatsFrequents, this.AlarmesFrequents, s.ObtenirFabrica(), durada, DadesGeneriques);
                CreadorPDF.CrearPortadaPDF(document, cb, NomTraduit, IniciStr, FinalStr, durada, s.ObtenirFabrica());
                document.NewPage();
                CrearIndexParent(document, cb, writer);
                // posy is the shared vertical cursor, passed by ref so each section starts where
                // the previous one ended.
                var posy = 700f;
                // robots must hold at least one entry, because First throws on an empty list; only
                // the first robot is passed.
                CreadorPDF.AddDadesTableParent(document, Inici, Final, ref posy, cb, durada, writer, robots.First(), entrades, sortides, giradors, apiladors, productesAlarmesTotals, productesTotals);
                // Each chart receives freshly built AlarmesTotals or ParadesTotals copies, so
                // anything a chart method changes does not reach the caller's lists.
                CreadorPDF.AddDonutchartAlarmesParent(alarmesTotals.Select(e => new AlarmesTotals
                {
                    Nom = e.Nom,
                    NumAlarmesTotals = e.NumAlarmesTotals,
                    PercentatgeDuracio = e.PercentatgeDuracio,
                    Color = e.Color,
                    Duracio = e.Duracio,
                    Percentatge = e.Percentatge
                }).ToList(), document, Inici, Final, durada, ref posy, cb, Recursos.Idioma.PercentatgeAlarmes + " / "+ Recursos.Idioma.NomMaquina, writer);
                CreadorPDF.AddDonutchartProductesAlarmesParent(productesAlarmesTotals.Select(e => new AlarmesTotals
                {
                    Nom = e.Nom,
                    NumAlarmesTotals = e.NumAlarmesTotals,
                    PercentatgeDuracio = e.PercentatgeDuracio,
                    Color = e.Color,
                    Duracio = e.Duracio,
                    Percentatge = e.Percentatge
                }).ToList(), document, Inici, Final, durada, ref posy, cb, Recursos.Idioma.PercentatgeAlarmes + " / "+ Recursos.Idioma.Mosaic, writer);
                CreadorPDF.AddDonutchartParadesParent(paradesTotals.Select(e => new ParadesTotals
                {
                    Nom = e.Nom,
                    NumAlarmesTotals = e.NumAlarmesTotals,
                    PercentatgeDuracio = e.PercentatgeDuracio,
                    Color = e.Color,
                    Duracio = e.Duracio,
                    Percentatge = e.Percentatge
                }).ToList(), document, Inici, Final, durada, ref posy, cb, Recursos.Idioma.PercentatgeParades, writer);
                // The document must be closed before ToArray, so the PdfWriter has flushed the
                // complete file into the stream.
                document.Close();
                byte[] bytes = ms.ToArray();
                CreadorPDF.GuardarPDF(bytes, NomTraduit, Inici.ToString(), Final.ToString());
            }
        }
    }
    /// <summary>
    /// Crea la estructura de l'index del pdf de la máquina paletitzador
    /// </summary>
    private Int32 CrearIndex(Document doc, PdfContentByte cb, PdfWriter writer, Int32 nPagina, bool check = false, bool alarmes = false)
    {
        // Returns the page number that follows the index entries. Example: nPagina 3 with alarmes
        // false puts the production summary on 3, product and cadence on 4, totals and states on
        // 5, alarms on 6, and returns 9.
        CreadorPDF.AfegirText(cb, 30f, Recursos.Idioma.Index, 250f, 720f, 0f);
        var posy = 645f;
        // The eight AfegirSaltLinia calls run before any entry is added, with posy starting at 645
        // below the heading drawn at 720.
        for (int i = 0; i < 8; i++)
        {
            CreadorPDF.AfegirSaltLinia(doc);
        }
        // With alarmes set, only the three alarm entries are written, on the incoming page;
        // nPagina 3 then returns 6.
        if (!alarmes)
        {
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref posy, nPagina, writer);
            nPagina++;
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Producte, ref posy, nPagina, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencia, ref posy, nPagina, writer);
            nPagina++;
            // check only changes the totals entry's label, palets instead of caixes, not the page
            // numbering.
            if (!check)
            {
                CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.CaixesTotals, ref posy, nPagina, writer);
            }
            else
            {
                CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PaletsTotals, ref posy, nPagina, writer);
            }
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.MaquinaEstats, ref posy, nPagina, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeEstats, ref posy, nPagina, writer);
            nPagina++;
        }
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref posy, nPagina, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref posy, nPagina, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref posy, nPagina, writer);
        doc.NewPage();
        // Three pages are added after the alarm entries' page, so the caller's numbering continues
        // past the alarm section.
        nPagina = nPagina + 3;
        return nPagina;
    }
    /// <summary>
    /// Crea la estructura de l'index del pdf del paletitzador
    /// </summary>
    private void CrearIndexParent(Document doc, PdfContentByte cb, PdfWriter writer)
    {
        // Unlike CrearIndex, the page numbers here are fixed literals. They must be changed by
        // hand if the section order in GenerarPDFParent changes.
        CreadorPDF.AfegirText(cb, 30f, Recursos.Idioma.Index, 250f, 720f, 0f);
        var posy = 645f;
        for (int i = 0; i < 8; i++)
        {
            CreadorPDF.AfegirSaltLinia(doc);
        }
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Resum, ref posy, 3, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencies, ref posy, 4, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref posy, 5, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PaletsTotals + " / " + Recursos.Idioma.Mosaic, ref posy, 6, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes + " / " + Recursos.Idioma.NomMaquina, ref posy, 7, writer);
        // Both alarm-share entries point to page 7.
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes + " / " + Recursos.Idioma.Mosaic, ref posy, 7, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeParades, ref posy, 8, writer);
        doc.NewPage();
    }
    /// <summary>
    /// Obte el resum de l'estat de las últimas 24 hores de la máquina paletitzador
    /// </summary>
    public InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(String nomMaquina, Int32 idMaquina)
    {
        // Works on a new instance rather than on this, so the current object's data is not
        // changed. Both the current and previous intervals cover the last day.
        Paletitzador maquina = new Paletitzador
        {
            Nom = nomMaquina
        };
        maquina.IniciStr = DateTime.Now.AddDays(-1).ToString();
        maquina.FinalStr = DateTime.Now.ToString();
        maquina.IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString();
        maquina.FinalAnteriorStr = DateTime.Now.ToString();
        maquina.TipusMaquina = "PaletitzadorParent";
        maquina.IdMaquina = idMaquina;
        // Default summary returned when there is no recent data: zero figures, empty strings and
        // every state flag false.
        var valors = new InformacioMaquina24Hores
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
        // ObtenirIntervalDB must run first so DataMaxima is known before deciding whether to load
        // anything.
        maquina.ObtenirIntervalDB();

        var maxmin = maquina.DataMaxima;
        // Data is loaded only when the latest record is less than a day old. Otherwise the
        // defaults are returned with NumeroAlarmes left unset.
        if (maxmin > DateTime.Now.AddDays(-1))
        {
            maquina.ObtenirInfoMaquina(0);
            if (maquina.Estats.Count() > 0)
            {
                var maquinaEscullida = new InformacioMaquina24Hores { Nom = maquina.Nom };
                // Cadence is the average over the interval, and the product total is the highest
                // PaletsTotals among the states. Everything else comes from the last state.
                maquinaEscullida.Cadencia = maquina.Cadencies.Average(c => c.Valor);
                maquinaEscullida.ProductesTotals = maquina.Estats.Max(e => e.PaletsTotals);
                var hora = maquina.Estats.Last().Final;
                maquinaEscullida.HoraActualitzacio = hora.ToString();
                maquinaEscullida.ProducteActual = maquina.Estats.Last().Producte;
                // Each EstatId from 0 to 7 sets exactly one flag; any other value leaves them all
                // false while Estat still holds the text.
                maquinaEscullida.Desconegut = maquina.Estats.Last().EstatId == 0;
                maquinaEscullida.Esperant = maquina.Estats.Last().EstatId == 1;
                maquinaEscullida.Aturat = maquina.Estats.Last().EstatId == 2;
                maquinaEscullida.Restablint = maquina.Estats.Last().EstatId == 3;
                maquinaEscullida.Funcionament = maquina.Estats.Last().EstatId == 4;
                maquinaEscullida.CanviDeFormat = maquina.Estats.Last().EstatId == 5;
                maquinaEscullida.Interromput = maquina.Estats.Last().EstatId == 6;
                maquinaEscullida.Retingut = maquina.Estats.Last().EstatId == 7;
                maquinaEscullida.Estat = maquina.Estats.Last().Estat;
                maquinaEscullida.UrlAxxon = maquina.Estats.Last().EnllacVideo;
                valors = maquinaEscullida;
            }
            else
            {
                // With no states, the video link is EnllacAxxonBase followed by the current time
                // in the "yyyy;MM;dd;HH;mm;ss" form.
                valors.UrlAxxon = maquina.EnllacAxxonBase + DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss");
            }
            // The alarm count is filled in whether or not states were found, but only inside the
            // recent-data branch.
            if (maquina.Alarmes.Count() > 0)
            {
                valors.NumeroAlarmes = maquina.Alarmes.Count();
            }
            else
            {
                valors.NumeroAlarmes = 0;
            }
        }

        return valors;
    }
}
