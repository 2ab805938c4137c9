/*
 * Loads one transfer machine's state history from a database table named after the machine. It
 * turns that history into per-state counters, alarms, frequency statistics and OEE figures, and
 * exposes them as JSON, a PDF report or a 24-hour summary. ObtenirInfoMaquina drives the sequence:
 * it fills Estats from a single SQL query, trims the edge states to the requested interval, and
 * then derives Alarmes, EstatsFrequents and AlarmesFrequents from Estats, so every later step
 * needs the states loaded first. GenerarPDF and the OEE methods read the lists and the Inici/Final
 * interval already set on the instance. ObtenirInformacioUltimes24Hores builds and loads its own
 * instance covering the last day.
 */
using IoT_Web.Maquines;
using IoT_Web.Models;
using IoT_Web.OEE;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace IoT_Web.Maquines
{
    /// <summary>
    /// Transfer-specific machine model; members used here but not declared here, such as Inici,
    /// Final, the Infos lookup tables, ConexioStr and CalcularDadesGenerals, come from Maquina.
    /// </summary>
    public class Transfer : Maquina
    {
        #region Constructores
        /// <summary>
        /// All four lists start empty and are only ever appended to by the loading methods, so one
        /// instance is meant to be loaded once; a second ObtenirInfoMaquina call would add the rows
        /// again.
        /// </summary>
        public Transfer() { 
            Estats = new List<EstatTransfer>();
            Alarmes = new List<Alarma>();
            EstatsFrequents = new List<EstadistiquesEstat>();
            AlarmesFrequents = new List<EstadistiquesAlarma>();
        }
        #endregion

        #region Propiedades
        /// <summary>
        /// Evaluated through the session on every read, not cached, so each row loaded in
        /// ObtenirLlistaEstatsBD triggers its own call.
        /// </summary>
        public int Tipus => sessio.GetMagatzemsMaquina(Nom);
        public List<EstatTransfer> Estats { get; set; }
        public List<Alarma> Alarmes { get; set; }
        public List<EstadistiquesEstat> EstatsFrequents { get; set; }
        public List<EstadistiquesAlarma> AlarmesFrequents { get; set; }
        #endregion

        #region Metodos
        /// <summary>
        /// Main entry point; torn 0 means no shift filter, any other value restricts rows to that
        /// shift's time-of-day window (see CrearQuery).
        /// </summary>
        public void ObtenirInfoMaquina(int torn)
        {
            string nomColumna = "Transfers";

            ObtenirInformacioGenericaNew(nomColumna);
            ObtenirLlistaEstatsBD(CrearQuery(torn));
            // Every step below reads Estats.First() or Estats.Last() or aggregates over the
            // states, so an empty result stops here and leaves the JSON properties and OEE results
            // untouched.
            if (Estats.Count > 0)
            {
                // Must run before the statistics so the durations of the first and last states
                // only count time inside the requested interval.
                CorregirEstatsTallats();
                ObtenirColorProductes();
                // Alarms are built from the already loaded states, so this must come after the
                // state load and before ObtenirAlarmesFrequents.
                ObtenirAlarmes();
                ObtenirBuitPle();
                ObtenirLlistaCadencia();
                ObtenirEstatsFrequents();
                ObtenirAlarmesFrequents();
                // ConvertAll yields new lists of the same objects, typed as the base element types
                // the shared calculation expects; the last state's Tipus is used as the machine
                // type.
                CalcularDadesGenerals(Estats.ConvertAll<EstatMaquina>(x => x), EstatsFrequents.ConvertAll(x => x), Estats.Last().Tipus, Cadencies.ConvertAll(x => x));
                ObtenirOEE();
                //Serialitzar objectes
                EstatsJson = Newtonsoft.Json.JsonConvert.SerializeObject(Estats);
                AlarmesJson = Newtonsoft.Json.JsonConvert.SerializeObject(Alarmes);
                CadenciesJson = Newtonsoft.Json.JsonConvert.SerializeObject(Cadencies);
            }
        }
     
        /// <summary>
        /// Runs two independent calculations over the same states; _calculOEE is overwritten, so
        /// after this call it holds the internal calculation, while OeeGeneral keeps the first
        /// result.
        /// </summary>
        public void ObtenirOEE()
        {
            //Calcul OEE general
            _calculOEE = new CalculOEE(ObtenirDadesOEE());
            _calculOEE.CalcularOEE();
            OeeGeneral = _calculOEE.Resultats;

            //Calcul OEE Intern
            _calculOEE = new CalculOEE(ObtenirDadesOEEIntern());
            _calculOEE.CalcularOEEIntern();
            OeeIntern = _calculOEE.Resultats;
        }
        /// <summary>
        /// Inputs for the general OEE: the total is the full interval in seconds and available time
        /// is the sum of states with ids 3, 4, 5 and 6; ordering the rows before the sum does not
        /// change the total.
        /// </summary>
        public DadesCalculOEE ObtenirDadesOEE()
        {
            DadesCalculOEE dades = new DadesCalculOEE();
            dades.DuracioTotal = (Final - Inici).TotalSeconds;
            dades.TempsDisponible = Estats.Where(e => e.EstatId == 4 || e.EstatId == 5 || e.EstatId == 6 || 
                                                        e.EstatId == 3).OrderBy(e=> e.Inici).Sum(e => e.Duracio.TotalSeconds);
            // Unlike the other time fields, this one is in minutes. For example, two id-4 states
            // of 30 and 60 minutes give 90, while a 2-hour interval gives DuracioTotal 7200.
            dades.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
            dades.NAlarmes = Alarmes.Count();
            dades.ProductesTotals = 0;
            // Product counts are fixed at zero, so only time and alarm figures drive this
            // calculation.
            dades.ProductesRebutjats = 0; //Cap maquina els té
            dades.CapaitatProductiva = CapacitatProductiva;
            return dades;
        }
        /// <summary>
        /// Internal OEE inputs: available time is the whole interval minus the time spent in id 6
        /// states, so the other ids count as available. Example: 7200 s total with 1800 s in id 6
        /// gives 5400 s.
        /// </summary>
        public DadesCalculOEE ObtenirDadesOEEIntern()
        {
            DadesCalculOEE dades = new DadesCalculOEE();
            dades.DuracioTotal = (Final - Inici).TotalSeconds;
            dades.TempsDisponible = dades.DuracioTotal - Estats.Where(e=> e.EstatId == 6).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
            dades.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
            dades.NAlarmes = Alarmes.Count();
            dades.ProductesTotals = 0;
            dades.ProductesRebutjats = 0; //Cap maquina els té
            dades.CapaitatProductiva = CapacitatProductiva;
            return dades;
        }
        /// <summary>
        /// Passes each distinct product id once to AssignarColorProducte, then copies the assigned
        /// colour onto every state; the lookup indexes InfosProductes directly, without the
        /// ContainsKey check used for the other tables.
        /// </summary>
        private void ObtenirColorProductes()
        {
            AssignarColorProducte(Estats.GroupBy(e => e.ProducteId).Select(g => g.Key).ToList());
            foreach (var estat in Estats) estat.ColorProducte = InfosProductes[estat.ProducteId].Color;
        }
        /// <summary>
        /// Builds the report in memory: a title page, a header, a summary table, then one chart
        /// after another, each placed at the running vertical position yPosition.
        /// </summary>
        public void GenerarPDF()
        {
            IoT_Web.Controllers.Settings.SettingsController settings = new IoT_Web.Controllers.Settings.SettingsController();
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            iTextSharp.text.Document doc = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
            iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(doc, stream);
            TimeSpan duracio = Final - Inici;
            // Human-readable length of the interval; for example, 1 day 2 h 3 min 4 s becomes "1d
            // 2h 3m 4s".
            string duracioStr = duracio.Days.ToString() + "d " + duracio.Hours.ToString() + "h " + duracio.Minutes.ToString() + "m " + duracio.Seconds.ToString() + "s";
            CreadorPDF = new CreadorPDF(Estats.ConvertAll<EstatMaquina>(x => x), Alarmes, EstatsFrequents, AlarmesFrequents, settings.ObtenirFabrica(), duracioStr, DadesGeneriques);
            // Local helper that turns one integer counter of every state into a line chart series
            // with the state's start, end and duration, so each counter chart below needs only its
            // title and selector.
            CreadorPDF.Linechart Comptador(string titol, Func<EstatTransfer, int> valor) => new CreadorPDF.Linechart() { TitolGrafica = titol, LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = valor(e) }).ToList() };
            // The cadence series casts each value to int, dropping any fractional part, while the
            // other six series plot the cumulative counters of each state.
            List<CreadorPDF.Linechart> grafiques = new List<CreadorPDF.Linechart>() {
                new CreadorPDF.Linechart(){TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList() },
                Comptador(Recursos.Idioma.PaletsTotals, e => e.PaletsTotals),
                Comptador(Recursos.Idioma.AgafadesSimples, e => e.Agafades_Simples),
                Comptador(Recursos.Idioma.DeixadesSimples, e => e.Deixades_Simples),
                Comptador(Recursos.Idioma.AgafadesDobles, e => e.Agafades_Dobles),
                Comptador(Recursos.Idioma.DeixadesDobles, e => e.Deixades_Dobles),
                Comptador(Recursos.Idioma.Maniobres, e => e.Maniobres)
            };

            // The document must be opened before DirectContent is written to and before any
            // section is added.
            doc.Open();
            doc.AddAuthor("Drabetec");
            iTextSharp.text.pdf.PdfContentByte cb = writer.DirectContent;

            //Portada
            CreadorPDF.CrearPortadaPDF(doc, cb, NomTraduit, Inici.ToString(), Final.ToString(), duracioStr, settings.ObtenirFabrica());
            //Capçalera
            CreadorPDF.AddLogoText(doc, Inici, Final, duracioStr, cb, writer);

            double duracio_mseg = duracio.TotalMilliseconds;
            // Starting vertical cursor in PDF points, below the machine name drawn at height 730;
            // each Add call below receives it by ref and moves it on, so their order sets the page
            // layout.
            float yPosition = 700;
            //nom màquina
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);
            cb.BeginText();
            cb.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
            cb.EndText();
            // Time-axis split computed once and shared by the line, bar and alarm charts so they
            // line up.
            List<CreadorPDF.DateTimePair> dates = CreadorPDF.GetDateTimePairs(Inici, Final, 10);

            //tabla resum
            CreadorPDF.AddDadesTable(doc, Inici, Final, ref yPosition, cb, duracioStr, Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().PaletsTotals, Estats.Count(e => e.EstatId == 5), Recursos.Idioma.PaletsTotals, OeeGeneral, OeeIntern, false);
            foreach (var grafica in grafiques)
            {
                CreadorPDF.AddLinechart(doc, grafica.LlistaLinechart, Inici, Final, duracioStr, true, false, false, duracio_mseg, ref yPosition, dates, cb, grafica.TitolGrafica, writer);
            }
            CreadorPDF.AddBarchart(doc, Inici, Final, duracioStr, duracio_mseg, ref yPosition, dates, cb, Recursos.Idioma.MaquinaEstats, writer);
            CreadorPDF.AddPiechart(EstatsFrequents, doc, Inici, Final, duracioStr, ref yPosition, cb, Recursos.Idioma.PercentatgeEstats, writer);
            CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, doc, Inici, Final, duracioStr, ref yPosition, cb, writer);
            CreadorPDF.AddAlarmeschart(doc, Inici, Final, duracio_mseg, ref yPosition, dates, cb, duracioStr, Recursos.Idioma.GraficaAlarmes, writer);
            CreadorPDF.AddDonutchart(AlarmesFrequents, doc, Inici, Final, duracioStr, ref yPosition, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
            CreadorPDF.AddAlarmesTable(doc, Inici, Final, ref yPosition, cb, duracioStr, Recursos.Idioma.LlistatAlarmes, writer);

            // Closing finishes the PDF into the memory stream; MemoryStream.ToArray still returns
            // the bytes after the stream is closed, so the save after it works.
            doc.Close();
            CreadorPDF.GuardarPDF(stream.ToArray(), NomTraduit, Inici.ToString(), Final.ToString());
        }
        #region Obtenir informacio
        /// <summary>
        /// Builds the SQL for the states table named after the machine; QuoteIdentifier wraps the
        /// name in brackets so it can stand as a table name.
        /// </summary>
        private string CrearQuery(int torn)
        {
            string taula = new SqlCommandBuilder().QuoteIdentifier(Nom);
            // With a shift selected, a CTE first takes the rows overlapping the interval and then
            // filters them by the time of day of Inici, held in the computed [temps] column.
            if (torn != 0)
            {
                TimeSpan sincronitzacioInici = sessio.IntervalTorn(torn, out TimeSpan sincronitzacioFinal);
                // If the shift start is not after its end, both bounds must hold (AND); otherwise
                // the shift crosses midnight and either bound is enough (OR). For example,
                // 22:00–06:00 matches rows starting at 23:00 or 02:00.
                return $"WITH CTE AS (" +
                    $"SELECT Duracio, Inici, Final, EstatId, InfoId, Cadencia, Magatzem, AlarmaId, EnllacVideo, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, AgafadesSimples, DeixadesSimples, AgafadesDobles, DeixadesDobles, Maniobres, PaletsTotals, cast(Inici as time)[temps] " +
                    $"FROM {taula} " +
                    $"WHERE (Inici >= Convert(datetime, '{Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final >= Convert(datetime, '{Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120)) " +
                    $"AND (Inici <= Convert(datetime, '{Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final <= Convert(datetime, '{Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120))) " +
                    $"SELECT Duracio, Inici, Final, EstatId, InfoId, Cadencia, Magatzem, AlarmaId, EnllacVideo, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, AgafadesSimples, DeixadesSimples, AgafadesDobles, DeixadesDobles, Maniobres, PaletsTotals, cast(Inici as time)[temps] FROM CTE " +
                    $"WHERE [temps] >= '{sincronitzacioInici.ToString()}' {(sincronitzacioInici <= sincronitzacioFinal ? "AND" : "OR")} [temps] <= '{sincronitzacioFinal.ToString()}' ORDER BY Inici";
            }

            // Without a shift, the rows kept are those whose start or end reaches past Inici and
            // whose start or end falls before Final, so states that straddle the edges are
            // included and later trimmed; style 120 is the yyyy-mm-dd hh:mi:ss format.
            return $"SELECT * FROM {taula} WHERE (Inici >= Convert(datetime, '{Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final >= Convert(datetime, '{Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120)) " +
                    $"AND (Inici <= Convert(datetime, '{Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final <= Convert(datetime, '{Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120)) ORDER BY Inici";
        }
        /// <summary>
        /// Reads each row into an EstatTransfer and turns the raw machine counters into running
        /// totals and per-state increments, using the previous state in Estats as the reference, so
        /// rows must arrive in Inici order as the queries request.
        /// </summary>
        private void ObtenirLlistaEstatsBD(string query)
        {
            // One flag and one baseline per counter; they are set from the first row when its raw
            // value is positive and then passed by ref to CalcularProductesTotals for every later
            // row.
            bool calcularAgafadesSimples = false;
            bool calcularDeixadesSimples = false;
            bool calcularAgafadesDobles = false;
            bool calcularDeixadesDobles = false;
            bool calcularManiobres = false;
            bool calcularPaletsTotals = false;

            int agafadesSimplesVell = 0;
            int deixadesSimplesVell = 0;
            int agafadesDoblesVell = 0;
            int deixadesDoblesVell = 0;
            int maniobresVell = 0;
            int paletsTotalsVell = 0;

            using (SqlConnection conexio = new SqlConnection(ConexioStr))
            {
                using (SqlCommand comanda = new SqlCommand(query,conexio))
                {
                     conexio.Open();
                    using (SqlDataReader reader = comanda.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            EstatTransfer estat = new EstatTransfer()
                            {
                                Inici = (DateTime)reader["Inici"],
                                Duracio = (TimeSpan)reader["Duracio"],
                                Final = (DateTime)reader["Final"],
                                Visible = true,
                            };
                            // Video link positioned 30 seconds before the state starts, in the
                            // semicolon-separated date format the link base expects.
                            estat.EnllacVideo = $"{EnllacAxxonBase}{(estat.Inici.AddSeconds(-30)).ToString("yyyy;MM;dd;HH;mm;ss")}";

                            // Obtenim totes les dades amb una sola query
                            try
                            {
                                // The casts require exact column types: smallint for the ids and
                                // int for the counters.
                                estat.EstatId = (short)reader["EstatId"];
                                estat.InfoId = (short)reader["InfoId"];
                                estat.AlarmaId = (short)reader["AlarmaId"];
                                estat.Agafades_Simples = (int)reader["AgafadesSimples"];
                                estat.Deixades_Simples = (int)reader["DeixadesSimples"];
                                estat.Agafades_Dobles = (int)reader["AgafadesDobles"];
                                estat.Deixades_Dobles = (int)reader["DeixadesDobles"];
                                estat.Maniobres = (int)reader["Maniobres"];
                                estat.PaletsTotals = (int)reader["PaletsTotals"];
                            }
                            catch (Exception)
                            {
                                estat.EstatId = 0;
                                estat.InfoId = 0;
                                estat.AlarmaId = 0;
                                estat.Agafades_Simples = 0;
                                estat.Deixades_Simples = 0;
                                estat.Agafades_Dobles = 0;
                                estat.Deixades_Dobles = 0;
                                estat.Maniobres = 0;
                                estat.PaletsTotals = 0;
                            }

                            #region Filtrat productes repetits
                            // The six blocks below follow the same pattern for each counter: the
                            // first row only records its baseline, rows with id 0 repeat the
                            // previous total, and other rows get a new total from
                            // CalcularProductesTotals.
                            if (Estats.Count()>0)
                            {
                                if (!estat.EstatId.Equals(0)) 
                                {
                                    estat.Agafades_Simples = CalcularProductesTotals(Estats.Last().Agafades_Simples, estat.Agafades_Simples, ref calcularAgafadesSimples, ref agafadesSimplesVell);
                                    // The per-state increment is the new total minus the previous
                                    // state's total; for example, a previous total of 5 and a new
                                    // one of 8 give 3.
                                    estat.Agafades_Simples_Estat = (estat.Agafades_Simples - Estats.Last().Agafades_Simples);
                                }
                                else 
                                {
                                    estat.Agafades_Simples_Estat = 0;
                                    // Id 0 rows, including rows whose read failed, carry the
                                    // previous total forward with a zero increment, so gaps in
                                    // data don't show as drops.
                                    estat.Agafades_Simples = Estats.Last().Agafades_Simples;
                                }
                            }
                            else
                            {
                                // On the first row, a positive raw value becomes the baseline and
                                // the stored total starts at 0, so totals count only from the
                                // start of the interval. For example, a raw value of 120 stores 0
                                // and sets the baseline to 120.
                                if (estat.Agafades_Simples > 0)
                                {
                                    calcularAgafadesSimples = true;
                                    agafadesSimplesVell = estat.Agafades_Simples;
                                }
                                estat.Agafades_Simples_Estat = 0;
                                estat.Agafades_Simples = 0;
                            }

                            if (Estats.Count() > 0)
                            {
                                if (!estat.EstatId.Equals(0))
                                {
                                    estat.Deixades_Simples = CalcularProductesTotals(Estats.Last().Deixades_Simples, estat.Deixades_Simples, ref calcularDeixadesSimples, ref deixadesSimplesVell);
                                    estat.Deixades_Simples_Estat = (estat.Deixades_Simples - Estats.Last().Deixades_Simples);
                                }
                                else
                                {
                                    estat.Deixades_Simples_Estat = 0;
                                    estat.Deixades_Simples = Estats.Last().Deixades_Simples;
                                }
                            }
                            else
                            {
                                if (estat.Deixades_Simples > 0)
                                {
                                    calcularDeixadesSimples = true;
                                    deixadesSimplesVell = estat.Deixades_Simples;
                                }
                                estat.Deixades_Simples_Estat = 0;
                                estat.Deixades_Simples = 0;
                            }

                            if (Estats.Count() > 0)
                            {
                                if (!estat.EstatId.Equals(0))
                                {
                                    estat.Agafades_Dobles = CalcularProductesTotals(Estats.Last().Agafades_Dobles, estat.Agafades_Dobles, ref calcularAgafadesDobles, ref agafadesDoblesVell);
                                    estat.Agafades_Dobles_Estat = (estat.Agafades_Dobles - Estats.Last().Agafades_Dobles);
                                }
                                else
                                {
                                    estat.Agafades_Dobles_Estat = 0;
                                    estat.Agafades_Dobles = Estats.Last().Agafades_Dobles;
                                }
                            }
                            else
                            {
                                if (estat.Agafades_Dobles > 0)
                                {
                                    calcularAgafadesDobles = true;
                                    agafadesDoblesVell = estat.Agafades_Dobles;
                                }
                                estat.Agafades_Dobles_Estat = 0;
                                estat.Agafades_Dobles = 0;
                            }

                            if (Estats.Count() > 0)
                            {
                                if (!estat.EstatId.Equals(0))
                                {
                                    estat.Deixades_Dobles = CalcularProductesTotals(Estats.Last().Deixades_Dobles, estat.Deixades_Dobles, ref calcularDeixadesDobles, ref deixadesDoblesVell);
                                    estat.Deixades_Dobles_Estat = (estat.Deixades_Dobles - Estats.Last().Deixades_Dobles);
                                }
                                else
                                {
                                    estat.Deixades_Dobles_Estat = 0;
                                    estat.Deixades_Dobles = Estats.Last().Deixades_Dobles;
                                }
                            }
                            else
                            {
                                if (estat.Deixades_Dobles > 0)
                                {
                                    calcularDeixadesDobles = true;
                                    deixadesDoblesVell = estat.Deixades_Dobles;
                                }
                                estat.Deixades_Dobles_Estat = 0;
                                estat.Deixades_Dobles = 0;
                            }

                            if (Estats.Count() > 0)
                            {
                                if (!estat.EstatId.Equals(0))
                                {
                                    estat.Maniobres = CalcularProductesTotals(Estats.Last().Maniobres, estat.Maniobres, ref calcularManiobres, ref maniobresVell);
                                    estat.Maniobres_Estat = (estat.Maniobres - Estats.Last().Maniobres);
                                }
                                else
                                {
                                    estat.Maniobres_Estat = 0;
                                    estat.Maniobres = Estats.Last().Maniobres;
                                }
                            }
                            else
                            {
                                if (estat.Maniobres > 0)
                                {
                                    calcularManiobres = true;
                                    maniobresVell = estat.Maniobres;
                                }
                                estat.Maniobres_Estat = 0;
                                estat.Maniobres = 0;
                            }

                            if (Estats.Count() > 0)
                            {
                                if (!estat.EstatId.Equals(0))
                                {
                                    estat.PaletsTotals = CalcularProductesTotals(Estats.Last().PaletsTotals, estat.PaletsTotals, ref calcularPaletsTotals, ref paletsTotalsVell);
                                    estat.PaletsTotals_Estat = (estat.PaletsTotals - Estats.Last().PaletsTotals);
                                }
                                else
                                {
                                    estat.PaletsTotals_Estat = 0;
                                    estat.PaletsTotals = Estats.Last().PaletsTotals;
                                }
                            }
                            else
                            {
                                if (estat.PaletsTotals > 0)
                                {
                                    calcularPaletsTotals = true;
                                    paletsTotalsVell = estat.PaletsTotals;
                                }
                                estat.PaletsTotals_Estat = 0;
                                estat.PaletsTotals = 0;
                            }
                            #endregion
                            // Ids missing from InfosEstats leave the name and colour unset rather
                            // than failing.
                            if(InfosEstats.ContainsKey(estat.EstatId))
                            {
                                estat.Estat = InfosEstats[estat.EstatId].Nom;
                                estat.Color = InfosEstats[estat.EstatId].Color;
                            }
                            if (InfosDescripcions.ContainsKey(estat.InfoId)) estat.Info = InfosDescripcions[estat.InfoId].Descripcio;
                            estat.Tipus = Tipus;
                            Estats.Add(estat);
                           
                        }
                    }
                }
            }
        }
        private void ObtenirBuitPle()
        {
            string query = $"SELECT Magatzems from dbo.CFG_Maquines WHERE Nom LIKE '{Nom}'";
        }
        /// <summary>
        /// Because the query also returns states that overlap the edges, the first may start before
        /// Inici and the last may end after Final. Only these two are clamped, and their durations
        /// are recomputed; for example, 07:50–08:10 with Inici 08:00 becomes 08:00–08:10, 10
        /// minutes.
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
        /// Percentages are taken against the span from the earliest start to the latest end. For
        /// example, 6 h of id 4 in a 10 h span gives 60; a zero span yields NaN or infinity, not an
        /// exception.
        /// </summary>
        private void ObtenirEstatsFrequents()
        {
            TimeSpan duracioTotal = Estats.Max(e => e.Final) - Estats.Min(e => e.Inici);
            IEnumerable<IGrouping<int, EstatTransfer>> grups = Estats.GroupBy(e => e.EstatId);

            foreach (var grup in grups)
            {
                EstadistiquesEstat estadistiques = new EstadistiquesEstat()
                {
                    Duracio = TimeSpan.FromSeconds(grup.Sum(e => e.Duracio.TotalSeconds)),
                    EstatId = grup.Key,
                };

                if (InfosEstats.ContainsKey(estadistiques.EstatId))
                {
                    estadistiques.Estat = InfosEstats[estadistiques.EstatId].Nom;
                    estadistiques.Color = InfosEstats[estadistiques.EstatId].Color;
                }
                else estadistiques.Estat = "";

                estadistiques.Percentatge = (estadistiques.Duracio.TotalMilliseconds / duracioTotal.TotalMilliseconds) * 100;
                estadistiques.Percentatge = Math.Round(estadistiques.Percentatge, 2);
                EstatsFrequents.Add(estadistiques);
            }
            // Only the six largest shares are kept, and, unlike the alarms, no "others" entry is
            // added, so the kept percentages may sum to less than 100.
            EstatsFrequents = EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();
        }
        /// <summary>
        /// Each state with a non-zero AlarmaId becomes one alarm covering the same time span, so
        /// one long state counts as a single alarm; its video link starts 10 seconds before the
        /// state.
        /// </summary>
        private void ObtenirAlarmes()
        {
            var estats = Estats.Where(e => e.AlarmaId != 0);
            foreach (var estat in estats)
            {
                Alarma alarma = new Alarma()
                {
                    AlarmaId = estat.AlarmaId,
                    Inici = estat.Inici,
                    Duracio = estat.Duracio,
                    Final = estat.Final,
                    ProducteId = estat.ProducteId,
                    Producte = estat.Producte,
                    EnllacVideo = $"{EnllacAxxonBase}{(estat.Inici.AddSeconds(-10)).ToString("yyyy;MM;dd;HH;mm;ss")}",
                    Visible = true,
                    Color = "red"
                };
                if(InfosAlarmes.ContainsKey(alarma.AlarmaId)) alarma.Descripcio = InfosAlarmes[alarma.AlarmaId].Nom;
                Alarmes.Add(alarma);
            }
        }
        /// <summary>
        /// Counts alarms per AlarmaId and expresses each count as a share of all alarms, rounded to
        /// two decimals.
        /// </summary>
        private void ObtenirAlarmesFrequents()
        {
            IEnumerable<IGrouping<int, Alarma>> grups = Alarmes.GroupBy(a => a.AlarmaId);
            foreach (var grup in grups)
            {
                var llistaAlarmes = grup.ToList();
                EstadistiquesAlarma estadistiques = new EstadistiquesAlarma()
                {
                    AlarmaId = grup.Key ,
                };
                if (InfosAlarmes.ContainsKey(estadistiques.AlarmaId))
                {
                    estadistiques.Descripcio = InfosAlarmes[estadistiques.AlarmaId].Nom;
                    estadistiques.Estat = InfosAlarmes[estadistiques.AlarmaId].Component;
                }
                estadistiques.Quantitat = llistaAlarmes.Count();
                estadistiques.Percentatge = Math.Round(((double)estadistiques.Quantitat / (double)Alarmes.Count()) * 100, 2);
                AlarmesFrequents.Add(estadistiques);
            }

            if (AlarmesFrequents.Count() > 0)
            {
                // After ranking, colours are given by position from Constants.LlistaColorsAlarmes,
                // using indexes 0 to 5 at most.
                AlarmesFrequents = AlarmesFrequents.OrderByDescending(a => a.Percentatge).Take(6).ToList();
                for (int i = 0; i < AlarmesFrequents.Count(); i++)
                {
                    AlarmesFrequents[i].Color = Constants.LlistaColorsAlarmes[i];
                }
                // With more than six distinct ids, the rest are merged into one entry with id 0.
                // For example, 50 alarms with 45 in the top six give it 5; its percentage is 100
                // minus the rounded shares, so the total stays 100.
                if (grups.Count() > 6)
                {
                    EstadistiquesAlarma altres = new EstadistiquesAlarma()
                    {
                        AlarmaId = 0,
                        Descripcio = $"*{Recursos.Idioma.Altres}",
                        Estat = "Altres",
                        Color = "red",
                        Quantitat = Alarmes.Count() - AlarmesFrequents.Sum(e => e.Quantitat),
                        Percentatge = Math.Round(100 - AlarmesFrequents.Sum(e => e.Percentatge), 2),
                    };
                    AlarmesFrequents.Add(altres);
                }
            }
        }
        #endregion
        #endregion

        #region Agafades/Deixades

        /// <summary>
        /// Each counter exists in two forms: the running total since the start of the interval, and
        /// the _Estat increment gained during this single state.
        /// </summary>
        public class EstatTransfer : EstatMaquina
        {
            /// <summary>
            /// Holds the value of the owning machine's Tipus property at load time.
            /// </summary>
            public int Tipus { get; set; }
            public int Agafades_Simples { get; set; }
            public int Deixades_Simples { get; set; }
            public int Agafades_Dobles { get; set; }
            public int Deixades_Dobles { get; set; }
            public int Maniobres { get; set; }
            public int PaletsTotals { get; set; }

            public int Agafades_Simples_Estat { get; set; }
            public int Deixades_Simples_Estat { get; set; }
            public int Agafades_Dobles_Estat { get; set; }
            public int Deixades_Dobles_Estat { get; set; }
            public int Maniobres_Estat { get; set; }
            public int PaletsTotals_Estat { get; set; }
        }
        #endregion

        #region HomeModel
        /// <summary>
        /// Builds and loads a separate instance covering the last 24 hours; the instance this is
        /// called on is not read, and the arguments give the new one its name and id.
        /// </summary>
        public HomeModel.InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina, int idMaquina)
        {
            Transfer _maquina = new Transfer()
            {
                Nom = nomMaquina,
                IniciStr = DateTime.Now.AddDays(-1).ToString(),
                FinalStr = DateTime.Now.ToString(),
                IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(),
                FinalAnteriorStr = DateTime.Now.ToString(),
                TipusMaquina = "Transfer",
                IdMaquina = idMaquina,
            };

            // Defaults returned when the database has no data from the last day: every flag false,
            // zeros and empty strings.
            HomeModel.InformacioMaquina24Hores informacio = new HomeModel.InformacioMaquina24Hores()
            {
                Nom = _maquina.Nom,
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

            // The state load only runs if the newest database timestamp falls within the last day;
            // otherwise the defaults are returned without querying states.
            _maquina.ObtenirIntervalDB();
            if (_maquina.DataMaxima > DateTime.Now.AddDays(-1))
            {
                // Passing 0 skips the shift filter, so the whole 24-hour window is read.
                _maquina.ObtenirInfoMaquina(0);
                if (_maquina.Estats.Count() > 0)
                {
                    // Only the last state sets the status: its id selects exactly one flag, from 0
                    // for Desconegut to 7 for Retingut, and any other id leaves all flags false.
                    informacio = new HomeModel.InformacioMaquina24Hores
                    {
                        Nom = _maquina.Nom,
                        Cadencia = _maquina.Cadencies.Average(c => c.Valor),
                        ProductesTotals = 0,
                        HoraActualitzacio = _maquina.Estats.Last().Final.ToString(),
                        ProducteActual = _maquina.Estats.Last().Producte,
                        Desconegut = _maquina.Estats.Last().EstatId == 0,
                        Esperant = _maquina.Estats.Last().EstatId == 1,
                        Aturat = _maquina.Estats.Last().EstatId == 2,
                        Restablint = _maquina.Estats.Last().EstatId == 3,
                        Funcionament = _maquina.Estats.Last().EstatId == 4,
                        CanviDeFormat = _maquina.Estats.Last().EstatId == 5,
                        Interromput = _maquina.Estats.Last().EstatId == 6,
                        Retingut = _maquina.Estats.Last().EstatId == 7,
                        Estat = _maquina.Estats.Last().Estat,
                        UrlAxxon = _maquina.Estats.Last().EnllacVideo,
                    };
                }
                else informacio.UrlAxxon = $"{_maquina.EnllacAxxonBase}{DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss")}";

                if (_maquina.Alarmes.Count() > 0) informacio.NumeroAlarmes = _maquina.Alarmes.Count();
                else informacio.NumeroAlarmes = 0;
            }
            return informacio;
        }
        #endregion
    }
}
