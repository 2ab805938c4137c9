/*
 * Loads one machine's state episodes for a period, optionally only those starting inside a shift's
 * hours, and derives merged alarms, product runs, frequency statistics, two OEE results and JSON
 * strings for the views from them. ObtenirInfoMaquina drives the steps in order: generic info,
 * then rows into Estats, then trimming of the edge episodes, and only then the steps that read
 * Estats. Alarms are built before the alarm statistics and OEE. GenerarPDF and GenerarPDFAPI
 * render the lists already filled, so they must follow a load that found rows.
 * ObtenirInformacioUltimes24Hores runs the same load on a fresh instance for the last day.
 */
using System.Collections.Generic;
using System.Drawing;
using System;
using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json;
using System.Linq;
using IoT_Web;
using IoT_Web.Maquines;
using static IoT_Web.Maquines.Maquina;
using static IoT_Web.Models.HomeModel;
using IoT_Web.OEE;
using IoT_Web.Controllers.Settings;
using System.Web.Mvc;
using System.IO;
using iTextSharp.text.pdf;
using iTextSharp.text;

/// <summary>
/// Every list is created empty and filled only by ObtenirInfoMaquina; several steps call Last or
/// Max on Estats, so the statistics and report methods assume at least one row was loaded.
/// </summary>
public class Apilador : Maquina
{
    /// <summary>
    /// State row extended with the running box counter read from the CaixesTotals column; the OEE
    /// data takes its maximum and the summary figures take its last value.
    /// </summary>
    public class EstatApilador : EstatMaquina
    {
        public int CaixesTotals { get; set; }
    }

    /// <summary>
    /// Kept in Inici order, as the query sorts them; CorregirEstatsTallats and the last-value
    /// figures depend on First and Last being the earliest and latest episodes.
    /// </summary>
    public List<EstatApilador> Estats { get; set; }
    /// <summary>
    /// One entry per run of contiguous states carrying the same non-zero alarm id, built by
    /// ObtenirAlarmes.
    /// </summary>
    public List<Alarma> Alarmes { get; set; }
    /// <summary>
    /// At most six entries, sorted by share of time, largest first.
    /// </summary>
    public List<EstadistiquesEstat> EstatsFrequents { get; set; }
    /// <summary>
    /// Up to six alarm ids by share of alarms, plus an optional extra entry that sums the rest.
    /// </summary>
    public List<EstadistiquesAlarma> AlarmesFrequents { get; set; }

    /// <summary>
    /// Product runs built by ObtenirProductes from contiguous states with the same product id.
    /// </summary>
    public List<Producte> Productes { get; set; }

    /// <summary>
    /// One entry per product id that had alarms, in grouping order, neither sorted nor truncated.
    /// </summary>
    public List<EstadistiquesProducte> ProductesAlarmaFrequents { get; set; }

    /// <summary>
    /// Lists start empty rather than null, so a load that finds no rows still leaves them usable
    /// for counting and serialising.
    /// </summary>
    public Apilador()
    {
        Estats = new List<EstatApilador>();
        Alarmes = new List<Alarma>();
        Productes = new List<Producte>();
        EstatsFrequents = new List<EstadistiquesEstat>();
        AlarmesFrequents = new List<EstadistiquesAlarma>();
        ProductesAlarmaFrequents = new List<EstadistiquesProducte>();
    }

    /// <summary>
    /// torn 0 loads the whole period; any other value is a shift id whose time-of-day window
    /// filters the rows.
    /// </summary>
    public void ObtenirInfoMaquina(int torn)
    {
        string taula = "Apiladors";
        // Runs first: the query, the row mapping and the later steps read Inici, Final, Nom and
        // the Infos lookups.
        ObtenirInformacioGenericaNew(taula);

        ObtenirLlistaEstatsBD(CrearQuery(torn));

        // First, Last and Max throw on an empty list, so every derived step is skipped when no
        // rows were found, and the JSON fields are left untouched.
        if (Estats.Count > 0)
        {            
            // Trims before any sums, so the edge episodes count only their part inside the period.
            CorregirEstatsTallats();

            ObtenirColorProductes();

            // Alarms must exist before ObtenirAlarmesFrequents, ObtenirProductesAlarmaFrequents
            // and ObtenirOEE, which count or group Alarmes.
            ObtenirAlarmes();
            ObtenirProductes();
            ObtenirLlistaCadencia();

            ObtenirEstatsFrequents();
            ObtenirAlarmesFrequents();
            ObtenirProductesAlarmaFrequents();
            // Passes the last state's counter as the product total, while the OEE data uses the
            // maximum over all states; the two differ when the counter drops during the period.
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
    /// Runs two calculations with different availability inputs. _calculOEE is replaced each time,
    /// so afterwards it holds the internal one, while both results stay in OeeGeneral and
    /// OeeIntern.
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

    public DadesCalculOEE ObtenirDadesOEE()
    {
        DadesCalculOEE dadesCalculOEE = new DadesCalculOEE();

        // DuracioTotal and TempsDisponible are in seconds and TempsExecute in minutes; CalculOEE
        // receives them in these units.
        dadesCalculOEE.DuracioTotal = (Final - Inici).TotalSeconds; //Segons
        // Available time is the time spent in states 3, 4, 5 and 6. Example: 4 h in state 4, 1 h
        // in state 6 and 30 min in state 2 give 18000 s.
        dadesCalculOEE.TempsDisponible = Estats.Where(e => e.EstatId == 4 || e.EstatId == 5 || e.EstatId == 6 || e.EstatId == 3).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
        dadesCalculOEE.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
        dadesCalculOEE.NAlarmes = Alarmes.Count();
        // The highest counter value stands for the products made; rejects are always 0 for this
        // machine.
        dadesCalculOEE.ProductesTotals = Estats.Max(e => e.CaixesTotals); //Max Palets
        dadesCalculOEE.ProductesRebutjats = 0;
        dadesCalculOEE.CapaitatProductiva = CapacitatProductiva;

        return dadesCalculOEE;
    }

    public DadesCalculOEE ObtenirDadesOEEIntern()
    {
        DadesCalculOEE dadesCalculOEE = new DadesCalculOEE();

        dadesCalculOEE.DuracioTotal = (Final - Inici).TotalSeconds; //Segons
        // Internal availability subtracts only state-6 time from the whole period, so time in
        // states such as 2 still counts as available. Example: an 8 h period with 1 h in state 6
        // gives 28800 − 3600 = 25200 s.
        dadesCalculOEE.TempsDisponible = dadesCalculOEE.DuracioTotal - Estats.Where(e => e.EstatId == 6).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
        dadesCalculOEE.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
        dadesCalculOEE.NAlarmes = Alarmes.Count();
        dadesCalculOEE.ProductesTotals = Estats.Max(e => e.CaixesTotals); //Max Palets
        dadesCalculOEE.ProductesRebutjats = 0;
        dadesCalculOEE.CapaitatProductiva = CapacitatProductiva;

        return dadesCalculOEE;
    }

    /// <summary>
    /// Gives each distinct product id a colour through AssignarColorProducte, then copies that
    /// colour onto every state, replacing the orange placeholder set while reading rows. The
    /// indexer throws for an id missing from InfosProductes, so every id passed, including "-",
    /// must have an entry after that call.
    /// </summary>
    private void ObtenirColorProductes()
    {
        AssignarColorProducte(Estats.GroupBy(e => e.ProducteId).Select(g => g.Key).ToList());
        foreach (EstatApilador e in Estats)
        {
            e.ColorProducte = InfosProductes[e.ProducteId].Color;
        }
    }

    /// <summary>
    /// Both branches keep episodes that overlap the period. Given Inici ≤ Final, the two OR clauses
    /// reduce to Final ≥ period start and Inici ≤ period end, so a row from 07:30 to 08:20 is kept
    /// for a period starting at 08:00. Dates are written as yyyy-MM-dd HH:mm:ss, which SQL Server
    /// style 120 parses.
    /// </summary>
    private string CrearQuery(int torn)
    {
        // The shift branch keeps only rows whose start time of day lies in the window. When the
        // shift crosses midnight (start after end), the bounds are joined with OR instead of AND:
        // for 22:00–06:00, rows starting at 23:00 or 03:00 pass and one at 12:00 does not. An
        // episode starting before the shift is dropped even if it runs into it.
        if (torn != 0)
        {
            // Shift start and end as times of day, compared with each row's cast(Inici as time).
            TimeSpan IniciTorn, FinalTorn;
            IniciTorn = sessio.IntervalTorn(torn, out FinalTorn);

            //Episodis completament dins del torn + episodis a mitges
            return "WITH CTE AS (SELECT Duracio, Inici, Final, EstatId, InfoId, Cadencia, Magatzem, AlarmaId, EnllacVideo, ProducteId, CaixesTotals, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, cast(Inici as time)[temps] FROM " + DelimitarNomTaula(Nom) + " " +
                   "WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) AND (Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120))) " +
                   "SELECT Duracio, Inici, Final, EstatId, InfoId, Cadencia, Magatzem, AlarmaId, EnllacVideo, ProducteId, CaixesTotals, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, cast(Inici as time)[temps] FROM CTE " +
                   "WHERE [temps] >= '" + IniciTorn.ToString() + "' " + (IniciTorn <= FinalTorn ? "AND" : "OR") + " [temps] <= '" + FinalTorn.ToString() + "' ORDER BY Inici";
        } else return "SELECT * FROM " + DelimitarNomTaula(Nom) + " WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) AND (Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) ORDER BY Inici";
    }

    /// <summary>
    /// Wraps the name in brackets and doubles each "]" so the whole name reads as one SQL Server
    /// identifier: "A]B" becomes "[A]]B]", and null becomes "[]".
    /// </summary>
    private static string DelimitarNomTaula(string nom)
    {
        return "[" + (nom ?? string.Empty).Replace("]", "]]") + "]";
    }

    /**
     * Function that obtains the states of the stacker from the database and stores them in a List,
     * assigning them names and colors
     */
    private void ObtenirLlistaEstatsBD(string query)
    {
        // Each row becomes one EstatApilador appended to Estats in the order the query returns
        // them, which is by Inici.
        using (SqlConnection con = new SqlConnection(ConexioStr))
        {
            using (SqlCommand cmd = new SqlCommand(query, con))
            {
                con.Open();
                SqlDataReader myReader = cmd.ExecuteReader();

                while (myReader.Read())
                {
                    // A NULL product id becomes "-", the marker ObtenirProductes uses to leave out
                    // states without a product.
                    EstatApilador estat = new EstatApilador
                    {
                        Inici = (DateTime)myReader["Inici"],
                        Duracio = (TimeSpan)myReader["Duracio"],
                        Final = (DateTime)myReader["Final"],
                        ProducteId = myReader["ProducteId"] is DBNull ? "-" : myReader["ProducteId"].ToString(),
                        Visible = true,
                    };

                    // The casts need the exact column types (tinyint, smallint, smallint, int). If
                    // any one fails, for example on a NULL, all four fall back to 0, including
                    // those already read.
                    try
                    {
                        // Intenta convertir y asignar EstatId  de tipo byte a int
                        estat.EstatId = Convert.ToInt32((byte)myReader["EstatId"]);
                        estat.InfoId = (short)myReader["InfoId"];
                        estat.AlarmaId = (short)myReader["AlarmaId"];
                        estat.CaixesTotals = (int)myReader["CaixesTotals"];
                    }
                    catch (Exception e)
                    {
                        estat.EstatId = 0;
                        estat.InfoId = 0;
                        estat.AlarmaId = 0;
                        estat.CaixesTotals = 0;
                    }

                    // Video link starting 30 s before the episode, with date parts separated by
                    // semicolons; alarms use a 10 s lead instead.
                    estat.EnllacVideo = EnllacAxxonBase + estat.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss");

                    // Ids absent from the lookups leave Estat, Color and Info null instead of
                    // failing.
                    if (InfosEstats.ContainsKey(estat.EstatId))
                    {
                        estat.Estat = InfosEstats[estat.EstatId].Nom;
                        estat.Color = InfosEstats[estat.EstatId].Color;
                    }

                    if (InfosDescripcions.ContainsKey(estat.InfoId))
                    {
                        estat.Info = InfosDescripcions[estat.InfoId].Descripcio;
                    }

                    if (InfosProductes.ContainsKey(estat.ProducteId))
                    {
                        estat.Producte = InfosProductes[estat.ProducteId].Nom;
                        estat.ColorProducte = InfosProductes[estat.ProducteId].Color;
                    } else
                    {
                        // An unknown product shows its raw id in orange until
                        // ObtenirColorProductes recolours it.
                        estat.Producte = estat.ProducteId;
                        estat.ColorProducte = "orange";
                    }

                    Estats.Add(estat);
                }
            }
        }
    }
    /// <summary>
    /// The query returns episodes that overlap the period edges, so the first may start before
    /// Inici and the last may end after Final; both are clipped and their Duracio recomputed.
    /// Example: with a period from 08:00, a first row of 07:30–08:20 becomes 08:00–08:20 lasting 20
    /// min. Only the first and last are touched, which relies on Inici order.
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
    /// Percentages are relative to the span from the earliest start to the latest end, not to the
    /// requested period, so gaps between rows count in the denominator. Example: 3 h in state 4
    /// over a 4 h span gives 75. Only the six largest shares are kept.
    /// </summary>
    private void ObtenirEstatsFrequents()
    {
        TimeSpan duracioTotal = Estats.Max(e => e.Final) - Estats.Min(e => e.Inici);
        var estatsAgrupats = Estats.GroupBy(e => e.EstatId);

        foreach (var grup in estatsAgrupats)
        {
            EstadistiquesEstat estat = new EstadistiquesEstat
            {
                Duracio = TimeSpan.FromSeconds(grup.Sum(e => e.Duracio.TotalSeconds)),
                EstatId = grup.Key
            };
            if (InfosEstats.ContainsKey(estat.EstatId))
            {
                estat.Estat = InfosEstats[estat.EstatId].Nom;
                estat.Color = InfosEstats[estat.EstatId].Color;
            }
            else //Temporal
            {
                // States missing from InfosEstats get an empty name and no colour.
                estat.Estat = "";
            }

            estat.Percentatge = (estat.Duracio.TotalMilliseconds / duracioTotal.TotalMilliseconds) * 100;
            estat.Percentatge = Math.Round(estat.Percentatge, 2);
            EstatsFrequents.Add(estat);

        }

        EstatsFrequents = EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();
    }

    /// <summary>
    /// The machine names are the second and third "_"-separated parts of Nom, so
    /// "Pal1_Via1_Apilador1" yields "Via1" and "Apilador1"; Nom needs at least three parts. In the
    /// loop, ult holds the current run's product, i the counter at the run's first state, and
    /// ultEliminat the product last merged.
    /// </summary>
    private void ObtenirProductes()
    {
        string[] info = Nom.Split('_');
        string nom = info[1].Trim();
        string nom2 = info[2].Trim();

        // States without a product ("-") are left out and never form runs.
        List<EstatApilador> grupProductes = Estats.Where(e => e.ProducteId != "-").ToList();

        string ult = "-";
        int i = 0;
        string ultEliminat = "-";

        for (int n = 0; n < grupProductes.Count(); n++)
        {
            Producte producte = new Producte
            {
                NomMaquina = nom,
                NomMaquina2 = nom2,
                ProducteId = grupProductes[n].ProducteId,
                Inici = grupProductes[n].Inici,
                Duracio = grupProductes[n].Duracio,
                Final = grupProductes[n].Final,
                PaletsTotals = grupProductes[n].CaixesTotals,
            };
            // Example: A at 08–09 with counter 100, A at 09–10 with 160, then B at 10–11 with 200.
            // The A run becomes 08–10 with 60 here, then 100 (200 − 100) once B starts; B is added
            // with its raw counter 200.
            if (producte.ProducteId == ult && Productes.Last().Final == producte.Inici) //si l'episodi anterior i l'actual són del mateix producte i són continus->ajuntem
            {
                Productes.Last().Final = producte.Final;
                Productes.Last().PaletsTotals = producte.PaletsTotals - i;
                Productes.Last().Duracio += producte.Duracio;

                ultEliminat = producte.ProducteId;

            }
            else
            {
                // When the run just closed had merged states, its count is redone as the new
                // state's counter minus the counter at the run's first state.
                if (ultEliminat == ult && Productes.Count() > 0) //comptem les caixes (sense el producte anterior passat)
                {
                    Productes.Last().PaletsTotals = producte.PaletsTotals - i;

                }

                ult = producte.ProducteId;
                i = producte.CaixesTotals;
                Productes.Add(producte);
            }
        }
    }

    /// <summary>
    /// ultimaAlarmaId starts at 0 and the filtered ids are non-zero, so the first alarm never takes
    /// the merge branch and Alarmes.Last() is only reached with a non-empty list.
    /// </summary>
    private void ObtenirAlarmes()
    {
        var estatsAmbAlarma = Estats.Where(e => e.AlarmaId != 0);
        int ultimaAlarmaId = 0;
        foreach (var estat in estatsAmbAlarma)
        {
            Alarma alarmaActual = new Alarma{
                AlarmaId = estat.AlarmaId,
                Inici = estat.Inici,
                Duracio = estat.Duracio,
                Final = estat.Final,
                ProducteId = estat.ProducteId,
                Producte = estat.Producte,
            };
            alarmaActual.EnllacVideo = EnllacAxxonBase + estat.Inici.AddSeconds(-10).ToString("yyyy;MM;dd;HH;mm;ss");

            alarmaActual.Visible = true;

            // Example: alarm 12 from 08:00 to 08:05, then alarm 12 from 08:05 to 08:07, becomes
            // one alarm from 08:00 to 08:07 lasting 7 min; it keeps the first state's product and
            // link.
            if (alarmaActual.AlarmaId == ultimaAlarmaId && Alarmes.Last().Final == alarmaActual.Inici) //si és la mateixa alarma i és contínua: ajuntem(relació alarma-estat 1:n)
            {
                Alarmes.Last().Final = alarmaActual.Final;
                Alarmes.Last().Duracio = Alarmes.Last().Duracio + alarmaActual.Duracio;
            }

            else
            {
                ultimaAlarmaId = alarmaActual.AlarmaId;
                if (InfosAlarmes.ContainsKey(alarmaActual.AlarmaId))
                {
                    alarmaActual.Descripcio = InfosAlarmes[alarmaActual.AlarmaId].Nom;
                }
                Alarmes.Add(alarmaActual);
            }
        }
    }

    /// <summary>
    /// Groups the merged alarms by product id and records, per product, the number of alarms, their
    /// summed duration and their share of all alarms. Example: 3 of 12 alarms gives 25.
    /// </summary>
    private void ObtenirProductesAlarmaFrequents()
    {
        var productesAmbAlarma = Alarmes.Where(a => a.AlarmaId != 0).GroupBy(a => a.ProducteId);
        foreach (var grup in productesAmbAlarma)
        {
            List<Alarma> llistaAlarmes = grup.ToList();
            EstadistiquesProducte productes = new EstadistiquesProducte
            {
                ProducteId = grup.Key
            };

            if (InfosProductes.ContainsKey(productes.ProducteId))
            {
                productes.Descripcio = InfosProductes[productes.ProducteId].Nom;
                productes.Quantitat = InfosProductes[productes.ProducteId].Quantitat;
            }

            TimeSpan duracioAcumulada = TimeSpan.Zero;
            foreach (var alarma in llistaAlarmes)
            {
                duracioAcumulada += alarma.Duracio;
            }

            productes.maquina = Nom;
            productes.Duracio = duracioAcumulada;
            productes.Quantitat = llistaAlarmes.Count();

            productes.Percentatge = Math.Round(((double)productes.Quantitat / Alarmes.Count()) * 100, 2);

            ProductesAlarmaFrequents.Add(productes);
        }
    }

    /// <summary>
    /// Counts merged alarms per alarm id with their share of all alarms. It then keeps the six most
    /// frequent, colours them by rank and, when more ids exist, adds one entry for the rest.
    /// </summary>
    private void ObtenirAlarmesFrequents()
    {
        var alarmesAmbAlarma = Alarmes.GroupBy(a => a.AlarmaId);
        foreach (var grup in alarmesAmbAlarma)
        {
            List<Alarma> llistaAlarmes = grup.ToList();
            EstadistiquesAlarma alarma = new EstadistiquesAlarma
            {
                AlarmaId = grup.Key
            };

            if (InfosAlarmes.ContainsKey(alarma.AlarmaId))
            {
                alarma.Descripcio = InfosAlarmes[alarma.AlarmaId].Nom;
                alarma.Estat = InfosAlarmes[alarma.AlarmaId].Component;
            }

            alarma.Quantitat = llistaAlarmes.Count();

            alarma.Percentatge = Math.Round(((double)alarma.Quantitat / Alarmes.Count()) * 100, 2);

            AlarmesFrequents.Add(alarma);
        }

        if (AlarmesFrequents.Count() > 0)
        {
            AlarmesFrequents = AlarmesFrequents.OrderByDescending(a => a.Percentatge).Take(6).ToList();
            for (int i = 0; i < AlarmesFrequents.Count(); i++)
            {
                // Colours are picked by rank index, so Constants.LlistaColorsAlarmes needs as many
                // entries as alarms kept, up to six.
                AlarmesFrequents[i].Color = Constants.LlistaColorsAlarmes[i];
            }

            // Example: 8 ids over 20 alarms, with the top six covering 17 alarms at 85 %, give an
            // extra entry of 3 alarms at 15 %. Its percentage is 100 minus the already rounded
            // ones, so rounding can make it differ slightly from its own count.
            if (alarmesAmbAlarma.Count() > 6)
            {
                EstadistiquesAlarma altres = new EstadistiquesAlarma
                {
                    AlarmaId = 0,
                    Descripcio = "*" + Recursos.Idioma.Altres,
                    Estat = "Altres",
                    Color = "red",
                    Quantitat = Alarmes.Count() - AlarmesFrequents.Sum(e => e.Quantitat),
                    Percentatge = Math.Round(100 - AlarmesFrequents.Sum(e => e.Percentatge), 2)
                };
                AlarmesFrequents.Add(altres);
            }
        }
    }

    /// <summary>
    /// Writes the report into memory in this order: cover, index, a logo page, the summary table,
    /// then the charts. The product bar chart colours states by product; after it come the cadence
    /// and counter line charts, state bars, state pie, OEE, alarm chart, alarm donut and alarm
    /// table. The bytes are then saved with GuardarPDF. y is the running vertical position each Add
    /// method moves by ref. Needs a prior load with rows, since it reads Estats.Last().
    /// </summary>
    public void GenerarPDF()
    {
        SettingsController settingsDB = new SettingsController();

        MemoryStream memoryStream = new MemoryStream();
        Document document = new Document(PageSize.A4);
        PdfWriter pdfwriter = PdfWriter.GetInstance(document, memoryStream);

        TimeSpan duracio = Final - Inici;
        // Example: 1 day 2 h 3 min 4 s gives "1d 2h 3m 4s"; Hours, Minutes and Seconds are
        // components, not totals.
        string durada = duracio.Days.ToString() + "d " + duracio.Hours.ToString() + "h " + duracio.Minutes.ToString() + "m " + duracio.Seconds.ToString() + "s";

        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, settingsDB.ObtenirFabrica(), durada, DadesGeneriques);


        // Two line charts, drawn in this order: the cadence values, then the counter of each
        // state.
        List<CreadorPDF.Linechart> linecharts = new List<CreadorPDF.Linechart>
        {
            new CreadorPDF.Linechart
            {
                TitolGrafica = Recursos.Idioma.Cadencia,
                LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart
                {
                    Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor
                }).ToList()
            },
            new CreadorPDF.Linechart
            {
                TitolGrafica = Recursos.Idioma.CaixesTotals,
                LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart
                {
                    Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.CaixesTotals
                }).ToList()
            }
        };


        // Content can only be written once the document is open.
        document.Open();
        //Definir autor
        document.AddAuthor("Drabetec");

        PdfContentByte cb = pdfwriter.DirectContent;

        //PORTADA
        CreadorPDF.CrearPortadaPDF(document, cb, NomTraduit, Inici.ToString(), Final.ToString(), durada, settingsDB.ObtenirFabrica());
        //INDEX
        CrearIndex(document, cb, pdfwriter);

        //Logo
        CreadorPDF.AddLogoText(document, Inici, Final, durada, cb, pdfwriter);

        //CONTINGUT

        double duradaTotal = (duracio).TotalMilliseconds; //Duració en milisegons
        // PDF coordinates run upwards from the page bottom: the title sits at 730 and content
        // starts at 700. An x of 290 is near the middle of an A4 page, which is 595 points wide.
        float y = 700f;
        cb.SetRGBColorFill(0, 0, 0); //Definir Color
        cb.SetFontAndSize(BaseFont.CreateFont(), 20);

        cb.BeginText();
        cb.ShowTextAligned(Element.ALIGN_CENTER, NomTraduit, 290f, 730, 0);
        cb.EndText();

        // The same time pairs go to every time-based chart, so their axes line up.
        List<CreadorPDF.DateTimePair> dateTimePairs = CreadorPDF.GetDateTimePairs(Inici, Final, 10);

        //TABLE RESUM
        CreadorPDF.AddDadesTable(document, Inici, Final, ref y, cb, durada, Recursos.Idioma.LlistatAlarmes, pdfwriter, Estats.Last().CaixesTotals, Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, OeeGeneral, OeeIntern, false);

        /*GRAFICAS*/
        CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), document, Inici, Final, durada, duradaTotal, ref y, dateTimePairs, cb, Recursos.Idioma.Producte, pdfwriter);

        foreach(CreadorPDF.Linechart linechart in linecharts)
        {
            CreadorPDF.AddLinechart(document, linechart.LlistaLinechart, Inici, Final, durada, true, false, false, duradaTotal, ref y, dateTimePairs, cb, linechart.TitolGrafica, pdfwriter);
        }
        CreadorPDF.AddBarchart(document, Inici, Final, durada, duradaTotal, ref y, dateTimePairs, cb, Recursos.Idioma.MaquinaEstats, pdfwriter);
        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), document, Inici, Final, durada, ref y, cb, Recursos.Idioma.PercentatgeEstats, pdfwriter);
        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, document, Inici, Final, durada, ref y, cb, pdfwriter);
        CreadorPDF.AddAlarmeschart(document, Inici, Final, duradaTotal, ref y, dateTimePairs, cb, durada, Recursos.Idioma.GraficaAlarmes, pdfwriter);
        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), document, Inici, Final, durada, ref y, cb, Recursos.Idioma.PercentatgeAlarmes, pdfwriter);

        CreadorPDF.AddAlarmesTablePnP(document, Inici, Final, ref y, cb, durada, Recursos.Idioma.LlistatAlarmes, pdfwriter);
        // Cerrar el documento PDF
        document.Close();

        // Read after Close, which completes the PDF; ToArray still works on a MemoryStream that
        // has been closed.
        byte[] PDFBytes = memoryStream.ToArray();
        CreadorPDF.GuardarPDF(PDFBytes, NomTraduit, Inici.ToString(), Final.ToString());
    }

    /// <summary>
    /// Same layout as GenerarPDF, but the bytes are returned to the caller instead of saved.
    /// </summary>
    public byte[] GenerarPDFAPI()
    {
        SettingsController settingsDB = new SettingsController();

        MemoryStream memoryStream = new MemoryStream();
        Document document = new Document(PageSize.A4);
        PdfWriter pdfwriter = PdfWriter.GetInstance(document, memoryStream);

        TimeSpan duracio = Final - Inici;
        string durada = duracio.Days.ToString() + "d " + duracio.Hours.ToString() + "h " + duracio.Minutes.ToString() + "m " + duracio.Seconds.ToString() + "s";

        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, settingsDB.ObtenirFabrica(), durada, DadesGeneriques);

        List<CreadorPDF.Linechart> linecharts = new List<CreadorPDF.Linechart>
        {
            new CreadorPDF.Linechart
            {
                TitolGrafica = Recursos.Idioma.Cadencia,
                LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart
                {
                    Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor
                }).ToList()
            },
            new CreadorPDF.Linechart
            {
                TitolGrafica = Recursos.Idioma.CaixesTotals,
                LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart
                {
                    Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.CaixesTotals
                }).ToList()
            }
        };

        document.Open();
        //Definir autor
        document.AddAuthor("Drabetec");

        PdfContentByte cb = pdfwriter.DirectContent;

        //PORTADA
        CreadorPDF.CrearPortadaPDF(document, cb, NomTraduit, Inici.ToString(), Final.ToString(), durada, settingsDB.ObtenirFabrica());
        CrearIndex(document, cb, pdfwriter);

        //Logo
        CreadorPDF.AddLogoText(document, Inici, Final, durada, cb, pdfwriter);

        double duradaTotal = (duracio).TotalMilliseconds; //Duració en milisegons
        float y = 700f;
        cb.SetRGBColorFill(0, 0, 0); //Definir Color
        cb.SetFontAndSize(BaseFont.CreateFont(), 20);

        cb.BeginText();
        cb.ShowTextAligned(Element.ALIGN_CENTER, NomTraduit, 290f, 730, 0);
        cb.EndText();

        List<CreadorPDF.DateTimePair> dateTimePairs = CreadorPDF.GetDateTimePairs(Inici, Final, 10);

        //RESUM

        CreadorPDF.AddDadesTable(document, Inici, Final, ref y, cb, durada, Recursos.Idioma.LlistatAlarmes, pdfwriter, Estats.Last().CaixesTotals, Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, OeeGeneral, OeeIntern, false);

        //GRAFICAS
        CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), document, Inici, Final, durada, duradaTotal, ref y, dateTimePairs, cb, Recursos.Idioma.Producte, pdfwriter);
        foreach (CreadorPDF.Linechart linechart in linecharts)
        {
            CreadorPDF.AddLinechart(document, linechart.LlistaLinechart, Inici, Final, durada, true, false, false, duradaTotal, ref y, dateTimePairs, cb, linechart.TitolGrafica, pdfwriter);
        }
        CreadorPDF.AddBarchart(document, Inici, Final, durada, duradaTotal, ref y, dateTimePairs, cb, Recursos.Idioma.MaquinaEstats, pdfwriter);
        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), document, Inici, Final, durada, ref y, cb, Recursos.Idioma.PercentatgeEstats, pdfwriter);
        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, document, Inici, Final, durada, ref y, cb, pdfwriter);
        CreadorPDF.AddAlarmeschart(document, Inici, Final, duradaTotal, ref y, dateTimePairs, cb, durada, Recursos.Idioma.GraficaAlarmes, pdfwriter);
        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), document, Inici, Final, durada, ref y, cb, Recursos.Idioma.PercentatgeAlarmes, pdfwriter);

        CreadorPDF.AddAlarmesTablePnP(document, Inici, Final, ref y, cb, durada, Recursos.Idioma.LlistatAlarmes, pdfwriter);
        // Cerrar el documento PDF
        document.Close();

        return memoryStream.ToArray();
    }

    /// <summary>
    /// Numbers the index by hand. Page 1 is the cover and page 2 this index, so entries start at 3,
    /// and numPagina steps once per content page: summary 3; product, cadence and counter 4;
    /// states, state share and OEE 5; alarm sections 6. Reordering the charts in the PDF methods
    /// needs the same change here.
    /// </summary>
    private void CrearIndex(Document doc, PdfContentByte cb, PdfWriter writer)
    {
        int numPagina = 3;

        CreadorPDF.AfegirText(cb, 30f, Recursos.Idioma.Index, 250f, 720f, 0f);

        float yTmpIndex = 645f;
        for (int i = 0; i < 8; i++) { CreadorPDF.AfegirSaltLinia(doc); }
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref yTmpIndex, numPagina, writer);
        numPagina++;

        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Producte, ref yTmpIndex, numPagina, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencia, ref yTmpIndex, numPagina, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.CaixesTotals, ref yTmpIndex, numPagina, writer);
        numPagina++;

        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.MaquinaEstats, ref yTmpIndex, numPagina, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeEstats, ref yTmpIndex, numPagina, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaOEE, ref yTmpIndex, numPagina, writer);
        numPagina++;

        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref yTmpIndex, numPagina, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref yTmpIndex, numPagina, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref yTmpIndex, numPagina, writer);

        // Ends the index page before the PDF methods go on to the rest of the report.
        doc.NewPage();
    }


    /// <summary>
    /// Builds a fresh instance for the last 24 hours, loads it only when its latest data is newer
    /// than a day, and condenses the last state into flags. Without recent data it returns the
    /// defaults below, with no video link or alarm count set.
    /// </summary>
    public InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina, int idMaquina)
    {
        Apilador apilador = new Apilador()
        {
            Nom = nomMaquina,
            IniciStr = DateTime.Now.AddDays(-1).ToString(),
            FinalStr = DateTime.Now.ToString(),
            IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(),
            FinalAnteriorStr = DateTime.Now.ToString(),
            TipusMaquina = "Apilador",
            IdMaquina = idMaquina
        };

        // Defaults returned when nothing newer than a day exists.
        InformacioMaquina24Hores info = new InformacioMaquina24Hores
        {
            Nom = apilador.Nom,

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

        // DataMaxima is read after this call and compared with now minus one day.
        apilador.ObtenirIntervalDB();
        //Només si té alguna dada de les últimes 24h
        if (apilador.DataMaxima > DateTime.Now.AddDays(-1))
        {
            // 0 loads the whole day with no shift filtering.
            apilador.ObtenirInfoMaquina(0);

            // Without rows the status stays at its defaults but still gets a video link at the
            // current time.
            if (apilador.Estats.Count() > 0)
            {
                // Exactly one flag is true for an EstatId from 0 to 7; any other id leaves all of
                // them false.
                info = new InformacioMaquina24Hores
                {
                    Nom = apilador.Nom,
                    Cadencia = apilador.Cadencies.Average(c => c.Valor),
                    ProductesTotals = apilador.Estats.Max(e => e.CaixesTotals), //Max Palets
                    HoraActualitzacio = apilador.Estats.Last().Final.ToString(),
                    ProducteActual = apilador.Estats.Last().Producte,
                    Desconegut = apilador.Estats.Last().EstatId == 0,
                    Esperant = apilador.Estats.Last().EstatId == 1,
                    Aturat = apilador.Estats.Last().EstatId == 2,
                    Restablint = apilador.Estats.Last().EstatId == 3,
                    Funcionament = apilador.Estats.Last().EstatId == 4,
                    CanviDeFormat = apilador.Estats.Last().EstatId == 5,
                    Interromput = apilador.Estats.Last().EstatId == 6,
                    Retingut = apilador.Estats.Last().EstatId == 7,
                    Estat = apilador.Estats.Last().Estat,
                    UrlAxxon = apilador.Estats.Last().EnllacVideo
                };

            } else info.UrlAxxon = apilador.EnllacAxxonBase + DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss");

            if (apilador.Alarmes.Count() > 0)
            {
                info.NumeroAlarmes = apilador.Alarmes.Count();
            } else info.NumeroAlarmes = 0;
                
        }
        return info;
    }
}
