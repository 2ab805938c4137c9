/*
 * Builds one A4 PDF report in memory for the palletizer and returns its bytes. It writes a cover
 * page for the whole machine, then one section per component in a fixed order: robots, entrades,
 * giradors, apiladors, sortides. Components that have states get a cover, an index page and a run
 * of tables and charts. Components without states get a cover with a notification instead. The
 * document, writer, content byte, the running currentIndex and the CreadorPDF property are shared
 * by every section, and each section rebuilds CreadorPDF from its own data before drawing. Closing
 * the document at the end finishes the PDF before the stream is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IoT_Web.Models;
using System.Web;
using System.IO;
using IoT_Web.Controllers.Settings;
using iTextSharp.text.pdf;
using iTextSharp.text;
using static Paletitzador;
using Plotly.NET;
using Plotly.NET.LayoutObjects;
using Newtonsoft.Json;
using System.Drawing;
using System.Security.Cryptography;
using static IoT_Web.Maquines.Maquina;
using System.Web.Mvc;
using IoT_Web.Controllers;
using System.Web.UI;
using IoT_Web;
using IoT_Web.Maquines;

    public partial class Paletitzador : Maquina
    {
        #region PDF

        /// <summary>
        /// Each list is walked in order and every entry adds its own pages, so the page order of
        /// the output follows both the list order and the fixed component order below.
        /// </summary>
        public byte[] GenerarPDFAPI(List<Robot> robots, List<Entrada> entrades, List<Sortida> sortides, List<Girador> giradors, List<Apilador> apiladors)
        {
            // Only ObtenirFabrica is used from this controller; it is called again for every cover
            // and every CreadorPDF, not cached.
            SettingsController sc = new SettingsController();
            // The whole PDF is built in this in-memory stream and returned as a byte array at the
            // end, so no file is written.
            MemoryStream msOutPut = new MemoryStream();
            Document doc = new Document(PageSize.A4);
            // Binding the writer to the document and stream must happen before Open, or nothing
            // written to the document reaches the stream.
            PdfWriter writer = PdfWriter.GetInstance(doc, msOutPut);
            doc.Open();
            doc.AddAuthor("Drabetec");
            // DirectContent draws at absolute page coordinates (origin bottom-left, A4 being about
            // 595 by 842 points), and this single instance is reused by every section.
            PdfContentByte cb = writer.DirectContent;

            // Negative if Final is earlier than Inici; every component part below repeats the same
            // subtraction on its own Inici and Final.
            TimeSpan difference = Final - Inici;
            // Uses the Days, Hours, Minutes and Seconds components, not totals, so 26 hours 3
            // minutes 4 seconds gives "1d 2h 3m 4s"; fractions of a second are dropped.
            var tempsEntreIniciFinal = difference.Days + "d " + difference.Hours + "h " + difference.Minutes + "m " + difference.Seconds + "s";

            //Generic
            CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x =>(Alarma)x), EstatsFrequents, AlarmesFrequents, sc.ObtenirFabrica(), tempsEntreIniciFinal, this.DadesGeneriques);

            // The machine cover uses the preformatted IniciStr and FinalStr, while component
            // covers below call ToString on their own DateTime values.
            CreadorPDF.CrearPortadaPDF(doc, cb, NomTraduit, IniciStr, FinalStr, tempsEntreIniciFinal, sc.ObtenirFabrica());
            // Forces the first component section onto a fresh page after the machine cover.
            doc.NewPage();

            // The running value passed into CrearIndex; each call's return replaces it, and
            // sections without states add 2 instead, so the value keeps moving whether or not an
            // index is drawn.
            int currentIndex = 4;

            // An empty list would skip the loop anyway, so this test only guards the same case
            // twice.
            if (robots.Count() > 0)
            {
                foreach (var item in robots)
                {
                    // The rich branch reads item.Estats.Last(), which needs at least one state;
                    // this test is what keeps that call from throwing on an empty list.
                    if (item.Estats.Count() > 0)
                    {
                        // The section's own time span replaces the machine's span for everything
                        // drawn in this branch.
                        TimeSpan difference2 = item.Final - item.Inici;
                        var tempsEntreIniciFinal2 = difference2.Days + "d " + difference2.Hours + "h " + difference2.Minutes + "m " + difference2.Seconds + "s";

                        //Robots
                        CreadorPDF = new CreadorPDF(item.Estats.ConvertAll(x => (EstatMaquina)x), item.Alarmes.ConvertAll(x => (Alarma)x), item.EstatsFrequents, item.AlarmesFrequents, sc.ObtenirFabrica(), tempsEntreIniciFinal2, item.DadesGeneriques);
                        // Two line charts are queued here and drawn later in one loop, after the
                        // product bar chart, so their vertical order follows the list order.
                        List<CreadorPDF.Linechart> graficasParams = new List<CreadorPDF.Linechart>();
                        // The (int) cast drops any fractional part of the cadence value, so 12.7
                        // is plotted as 12.
                        graficasParams.Add(new CreadorPDF.Linechart { TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = item.Cadencies.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList() });
                        // For robots the second chart plots AgafadesTotals per state, whereas
                        // entrades plot CaixesTotals and sortides plot PaletsTotals.
                        graficasParams.Add(new CreadorPDF.Linechart { TitolGrafica = Recursos.Idioma.CaixesTotals, LlistaLinechart = item.Estats.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor =  e.AgafadesTotals}).ToList() });

                        // The section cover must come before CrearIndex so the index follows the
                        // cover.
                        CreadorPDF.CrearPortadaPDF(doc, cb, item.NomTraduit, item.Inici.ToString(), item.Final.ToString(), tempsEntreIniciFinal2, sc.ObtenirFabrica());

                        // The two booleans differ by component type: false,false here and for
                        // entrades, false,true for giradors and apiladors, true,false for
                        // sortides.
                        currentIndex = CrearIndex(doc, cb, writer, currentIndex, false, false);

                        CreadorPDF.AddLogoText(doc, item.Inici, item.Final, tempsEntreIniciFinal2, cb, writer);

                        // The span in milliseconds is handed to every time-axis chart call in this
                        // section.
                        double totalMilliseconds = difference2.TotalMilliseconds;
                        // Vertical cursor in points from the page bottom; it is passed by ref so
                        // each table or chart call can move it for the next one, which makes the
                        // call order the layout order.
                        float yTabla = 700;
                        // Fill colour and font must be set on the content byte before BeginText,
                        // otherwise the title would use whatever state the previous drawing left.
                        cb.SetRGBColorFill(0, 0, 0);
                        // BaseFont.CreateFont() with no arguments gives iTextSharp's default
                        // Helvetica.
                        cb.SetFontAndSize(BaseFont.CreateFont(), 20);

                        // Text operators are only valid between BeginText and EndText, so the
                        // title is wrapped in this pair.
                        cb.BeginText();
                        // x 290 is close to the horizontal centre of an A4 page and y 730 sits
                        // just above the yTabla start of 700.
                        cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, item.NomTraduit, 290f, 730f, 0);
                        cb.EndText();

                        // Built once with 10 as the count argument and passed to every chart below
                        // that takes it, so those charts share the same time positions.
                        List<CreadorPDF.DateTimePair> PairsPosicions = CreadorPDF.GetDateTimePairs(item.Inici, item.Final, 10);

                        // The total is the last state's AgafadesTotals, not a sum, and the second
                        // figure counts states whose EstatId equals 5; Last() is safe here only
                        // because of the Count check above.
                        CreadorPDF.AddDadesTable(doc, item.Inici, item.Final, ref yTabla, cb, tempsEntreIniciFinal2, Recursos.Idioma.LlistatAlarmes, writer, item.Estats.Last().AgafadesTotals, item.Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, item.OeeGeneral, item.OeeIntern, false);
                        // Each state is copied with ColorProducte in place of Color, so this bar
                        // chart is coloured by product rather than by state.
                        CreadorPDF.AddBarchart(item.Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), doc, item.Inici, item.Final, tempsEntreIniciFinal2, totalMilliseconds, ref yTabla, PairsPosicions, cb, Recursos.Idioma.Producte, writer);
                        // Draws the two queued line charts in order, each moving yTabla further.
                        foreach (var graf in graficasParams)
                        {
                            CreadorPDF.AddLinechart(doc, graf.LlistaLinechart, item.Inici, item.Final, tempsEntreIniciFinal2, true, false, false, totalMilliseconds, ref yTabla, PairsPosicions, cb, graf.TitolGrafica, writer);
                        }
                        // This overload takes no list and is called on the CreadorPDF built above
                        // from this robot's states.
                        CreadorPDF.AddBarchart(doc, item.Inici, item.Final, tempsEntreIniciFinal2, totalMilliseconds, ref yTabla, PairsPosicions, cb, Recursos.Idioma.MaquinaEstats, writer);
                        // Frequent states are copied into EstadistiquesEstat so the pie chart gets
                        // the type it expects.
                        CreadorPDF.AddPiechart(item.EstatsFrequents.Select(e => new EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), doc, item.Inici, item.Final, tempsEntreIniciFinal2, ref yTabla, cb, Recursos.Idioma.PercentatgeEstats, writer);
                        CreadorPDF.AddAlarmeschart(doc, item.Inici, item.Final, totalMilliseconds, ref yTabla, PairsPosicions, cb, tempsEntreIniciFinal2, Recursos.Idioma.GraficaAlarmes, writer);
                        // Frequent alarms are copied field by field into EstadistiquesAlarma
                        // before drawing the donut chart.
                        CreadorPDF.AddDonutchart(item.AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), doc, item.Inici, item.Final, tempsEntreIniciFinal2, ref yTabla, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
                        // The alarm table is the last element, so it gets whatever vertical space
                        // the charts left.
                        CreadorPDF.AddAlarmesTable(doc, item.Inici, item.Final, ref yTabla, cb, tempsEntreIniciFinal2, Recursos.Idioma.LlistatAlarmes, writer);

                        // Ends the robot section so the next section starts on its own page.
                        doc.NewPage();
                    }
                    else
                    {
                        // No index is drawn in this branch, so the counter is advanced by hand.
                        currentIndex += 2;

                        // These fixed numbers place the notification: x is 40 + 500 / 2 = 290
                        // (integer division) and y is 700 - 50 = 650.
                        int posicioLeft = 40;
                        int posicioTop = 500;
                        float posicioTabla = 700;

                        //Robots
                        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, sc.ObtenirFabrica(), tempsEntreIniciFinal, DadesGeneriques);
                        // With no robot states this cover shows the machine's own IniciStr and
                        // FinalStr and "-" as the duration, and CreadorPDF is rebuilt from the
                        // machine-level data rather than the robot's.
                        CreadorPDF.CrearPortadaPDF(doc, cb, item.NomTraduit, IniciStr, FinalStr, "-", sc.ObtenirFabrica());

                        // The final 0 is passed straight through; the 290 and 650 computed above
                        // put the notification near the title column.
                        CreadorPDF.AfegirNotificacio(cb, Convert.ToInt32(posicioLeft + (posicioTop / 2)), posicioTabla - 50, 0);

                        // Closes the notification page so the next robot starts on a new page.
                        doc.NewPage();
                    }
                }
            }

            //Entrades
            foreach (Entrada item in entrades)
            {
                // Null entries are skipped entirely: no page, no index step.
                if (item != null)
                {
                    // Same layout as robots, with CaixesTotals in place of AgafadesTotals and
                    // Mosaic as the product chart title.
                    if (item.Estats.Count() > 0)
                    {
                        // Span of this entrada, used for every chart and the cover duration below.
                        TimeSpan difference2 = item.Final - item.Inici;
                        var tempsEntreIniciFinal2 = difference2.Days + "d " + difference2.Hours + "h " + difference2.Minutes + "m " + difference2.Seconds + "s";

                        // Rebuilt from this entrada's data so all later CreadorPDF calls in this
                        // branch act on it and not on the previous section's instance.
                        CreadorPDF = new CreadorPDF(item.Estats.ConvertAll(x => (EstatMaquina)x), item.Alarmes.ConvertAll(x =>(Alarma)x), item.EstatsFrequents, item.AlarmesFrequents, sc.ObtenirFabrica(), tempsEntreIniciFinal2, item.DadesGeneriques);
                        List<CreadorPDF.Linechart> graficasParams = new List<CreadorPDF.Linechart>();
                        // Same cadence chart as for robots, with the same truncating cast.
                        graficasParams.Add(new CreadorPDF.Linechart { TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = item.Cadencies.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList() });
                        // Plots CaixesTotals per state for entrades.
                        graficasParams.Add(new CreadorPDF.Linechart { TitolGrafica = Recursos.Idioma.CaixesTotals, LlistaLinechart = item.Estats.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.CaixesTotals }).ToList() });

                        // The cover prefixes NomVia, while the page title drawn below shows
                        // NomTraduit alone.
                        CreadorPDF.CrearPortadaPDF(doc, cb, item.NomVia + " " + item.NomTraduit, item.Inici.ToString(), item.Final.ToString(), tempsEntreIniciFinal2, sc.ObtenirFabrica());

                        // The returned value carries forward to the next section.
                        currentIndex = CrearIndex(doc, cb, writer, currentIndex, false, false);

                        CreadorPDF.AddLogoText(doc, item.Inici, item.Final, tempsEntreIniciFinal2, cb, writer);

                        double totalMilliseconds = difference2.TotalMilliseconds;
                        // Starts the cursor at 700 again for this section's page.
                        float yTabla = 700;
                        cb.SetRGBColorFill(0, 0, 0);
                        cb.SetFontAndSize(BaseFont.CreateFont(), 20);

                        cb.BeginText();
                        // Title at the same fixed position as in every other section.
                        cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, item.NomTraduit, 290f, 730f, 0);
                        cb.EndText();

                        // Shared time positions for every chart in this entrada section.
                        List<CreadorPDF.DateTimePair> PairsPosicions = CreadorPDF.GetDateTimePairs(item.Inici, item.Final, 10);

                        // The total shown is the last state's CaixesTotals, and the count again
                        // covers states with EstatId equal to 5.
                        CreadorPDF.AddDadesTable(doc, item.Inici, item.Final, ref yTabla, cb, tempsEntreIniciFinal2, Recursos.Idioma.LlistatAlarmes, writer, item.Estats.Last().CaixesTotals, item.Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, item.OeeGeneral, item.OeeIntern, false);
                        // Product-coloured bars titled Mosaic instead of Producte.
                        CreadorPDF.AddBarchart(item.Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), doc, item.Inici, item.Final, tempsEntreIniciFinal2, totalMilliseconds, ref yTabla, PairsPosicions, cb, Recursos.Idioma.Mosaic, writer);
                        foreach (var graf in graficasParams)
                        {
                            // Draws the cadence chart first, then the boxes chart, each moving
                            // yTabla.
                            CreadorPDF.AddLinechart(doc, graf.LlistaLinechart, item.Inici, item.Final, tempsEntreIniciFinal2, true, false, false, totalMilliseconds, ref yTabla, PairsPosicions, cb, graf.TitolGrafica, writer);
                        }

                        // Drawn from the entrada states held by the rebuilt CreadorPDF.
                        CreadorPDF.AddBarchart(doc, item.Inici, item.Final, tempsEntreIniciFinal2, totalMilliseconds, ref yTabla, PairsPosicions, cb, Recursos.Idioma.MaquinaEstats, writer);
                        CreadorPDF.AddPiechart(item.EstatsFrequents.Select(e => new EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), doc, item.Inici, item.Final, tempsEntreIniciFinal2, ref yTabla, cb, Recursos.Idioma.PercentatgeEstats, writer);
                        CreadorPDF.AddAlarmeschart(doc, item.Inici, item.Final, totalMilliseconds, ref yTabla, PairsPosicions, cb, tempsEntreIniciFinal2, Recursos.Idioma.GraficaAlarmes, writer);
                        CreadorPDF.AddDonutchart(item.AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), doc, item.Inici, item.Final, tempsEntreIniciFinal2, ref yTabla, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
                        // The alarm list is placed after both alarm charts.
                        CreadorPDF.AddAlarmesTable(doc, item.Inici, item.Final, ref yTabla, cb, tempsEntreIniciFinal2, Recursos.Idioma.LlistatAlarmes, writer);

                        // Ends the entrada section.
                        doc.NewPage();
                    }
                    else
                    {
                        // Without a name no cover or notification is drawn and currentIndex is not
                        // advanced, but the NewPage below still runs.
                        if (item.NomTraduit != null)
                        {
                            currentIndex += 2;

                            int posicioLeft = 40;
                            int posicioTop = 500;
                            float posicioTabla = 700;

                            // Falls back to the machine-level data, as in the robot branch.
                            CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, sc.ObtenirFabrica(), tempsEntreIniciFinal, DadesGeneriques);

                            // The cover gets "-" as duration and the machine's dates.
                            CreadorPDF.CrearPortadaPDF(doc, cb, item.NomVia + " " + item.NomTraduit, IniciStr, FinalStr, "-", sc.ObtenirFabrica());

                            // Same 290 by 650 placement as in the robot branch.
                            CreadorPDF.AfegirNotificacio(cb, Convert.ToInt32(posicioLeft + (posicioTop / 2)), posicioTabla - 50, 0);
                        }
                        // Runs whether or not the notification was drawn.
                        doc.NewPage();
                    }
                }
            }

            //Giradors
            foreach (Girador item in giradors)
            {
                // Giradors reach only the alarm part of the layout: no data table, product bar
                // chart, line charts, state bar chart or pie chart.
                if (item != null)
                {
                    // The state count only chooses between the alarm section and the notification;
                    // no state value is read in the rich branch here.
                    if (item.Estats.Count() > 0)
                    {
                        TimeSpan difference2 = item.Final - item.Inici;
                        // Same duration format as above.
                        var tempsEntreIniciFinal2 = difference2.Days + "d " + difference2.Hours + "h " + difference2.Minutes + "m " + difference2.Seconds + "s";

                        CreadorPDF = new CreadorPDF(item.Estats.ConvertAll(x => (EstatMaquina)x), item.Alarmes.ConvertAll(x => (Alarma)x), item.EstatsFrequents, item.AlarmesFrequents, sc.ObtenirFabrica(), tempsEntreIniciFinal2, item.DadesGeneriques);

                        CreadorPDF.CrearPortadaPDF(doc, cb, item.NomVia + " " + item.NomTraduit, item.Inici.ToString(), item.Final.ToString(), tempsEntreIniciFinal2, sc.ObtenirFabrica());

                        // Giradors and apiladors pass false,true to CrearIndex.
                        currentIndex = CrearIndex(doc, cb, writer, currentIndex, false, true);

                        CreadorPDF.AddLogoText(doc, item.Inici, item.Final, tempsEntreIniciFinal2, cb, writer);

                        double totalMilliseconds = difference2.TotalMilliseconds;
                        // Cursor reset for the girador page.
                        float yTabla = 700;
                        cb.SetRGBColorFill(0, 0, 0);
                        cb.SetFontAndSize(BaseFont.CreateFont(), 20);

                        cb.BeginText();
                        cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, item.NomTraduit, 290f, 730f, 0);
                        cb.EndText();

                        // Computed for the alarms chart, the only chart here that takes it.
                        List<CreadorPDF.DateTimePair> PairsPosicions = CreadorPDF.GetDateTimePairs(item.Inici, item.Final, 10);
                        // The alarms chart comes directly under the title because nothing else is
                        // drawn before it.
                        CreadorPDF.AddAlarmeschart(doc, item.Inici, item.Final, totalMilliseconds, ref yTabla, PairsPosicions, cb, tempsEntreIniciFinal2, Recursos.Idioma.GraficaAlarmes, writer);

                        // Frequent alarms are copied into EstadistiquesAlarma for the donut chart.
                        CreadorPDF.AddDonutchart(item.AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), doc, item.Inici, item.Final, tempsEntreIniciFinal2, ref yTabla, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
                        // Alarm table drawn last, below the donut chart.
                        CreadorPDF.AddAlarmesTable(doc, item.Inici, item.Final, ref yTabla, cb, tempsEntreIniciFinal2, Recursos.Idioma.LlistatAlarmes, writer);

                        // Ends the girador section.
                        doc.NewPage();
                    }
                    else
                    {
                        // An unnamed girador gets no cover or counter step, only the page break
                        // below.
                        if (item.NomTraduit != null)
                        {
                            currentIndex += 2;

                            int posicioLeft = 40;
                            int posicioTop = 500;
                            float posicioTabla = 700;

                            // Machine-level data again for the notification cover.
                            CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, sc.ObtenirFabrica(), tempsEntreIniciFinal, DadesGeneriques);

                            CreadorPDF.CrearPortadaPDF(doc, cb, item.NomVia + " " + item.NomTraduit, IniciStr, FinalStr, "-", sc.ObtenirFabrica());

                            // Same fixed notification position.
                            CreadorPDF.AfegirNotificacio(cb, Convert.ToInt32(posicioLeft + (posicioTop / 2)), posicioTabla - 50, 0);
                        }
                        // Page break runs in both cases.
                        doc.NewPage();
                    }
                }
            }

            //Apiladors
            foreach (Apilador item in apiladors)
            {
                // Apiladors follow exactly the girador layout: alarms chart, donut chart and alarm
                // table.
                if (item != null)
                {
                    // A non-empty Estats list selects the alarm section.
                    if (item.Estats.Count() > 0)
                    {
                        TimeSpan difference2 = item.Final - item.Inici;
                        var tempsEntreIniciFinal2 = difference2.Days + "d " + difference2.Hours + "h " + difference2.Minutes + "m " + difference2.Seconds + "s";

                        // Rebuilt from this apilador's own data.
                        CreadorPDF = new CreadorPDF(item.Estats.ConvertAll(x => (EstatMaquina)x), item.Alarmes.ConvertAll(x => (Alarma)x), item.EstatsFrequents, item.AlarmesFrequents, sc.ObtenirFabrica(), tempsEntreIniciFinal2, item.DadesGeneriques);

                        CreadorPDF.CrearPortadaPDF(doc, cb, item.NomVia + " " + item.NomTraduit, item.Inici.ToString(), item.Final.ToString(), tempsEntreIniciFinal2, sc.ObtenirFabrica());

                        // Same flags as giradors.
                        currentIndex = CrearIndex(doc, cb, writer, currentIndex, false, true);

                        CreadorPDF.AddLogoText(doc, item.Inici, item.Final, tempsEntreIniciFinal2, cb, writer);

                        double totalMilliseconds = difference2.TotalMilliseconds;
                        // Cursor reset for the apilador page.
                        float yTabla = 700;
                        cb.SetRGBColorFill(0, 0, 0);
                        cb.SetFontAndSize(BaseFont.CreateFont(), 20);

                        cb.BeginText();
                        cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, item.NomTraduit, 290f, 730f, 0);
                        cb.EndText();

                        // Used only by the alarms chart below.
                        List<CreadorPDF.DateTimePair> PairsPosicions = CreadorPDF.GetDateTimePairs(item.Inici, item.Final, 10);
                        // Drawn first on the page under the title.
                        CreadorPDF.AddAlarmeschart(doc, item.Inici, item.Final, totalMilliseconds, ref yTabla, PairsPosicions, cb, tempsEntreIniciFinal2, Recursos.Idioma.GraficaAlarmes, writer);

                        CreadorPDF.AddDonutchart(item.AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), doc, item.Inici, item.Final, tempsEntreIniciFinal2, ref yTabla, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
                        // Alarm table closes the apilador page.
                        CreadorPDF.AddAlarmesTable(doc, item.Inici, item.Final, ref yTabla, cb, tempsEntreIniciFinal2, Recursos.Idioma.LlistatAlarmes, writer);

                        // Ends the apilador section.
                        doc.NewPage();
                    }
                    else
                    {
                        // Unnamed apiladors skip the cover and counter step.
                        if (item.NomTraduit != null)
                        {
                            currentIndex += 2;

                            int posicioLeft = 40;
                            int posicioTop = 500;
                            float posicioTabla = 700;

                            // Machine-level data for the notification cover.
                            CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, sc.ObtenirFabrica(), tempsEntreIniciFinal, DadesGeneriques);

                            CreadorPDF.CrearPortadaPDF(doc, cb, item.NomVia + " " + item.NomTraduit, IniciStr, FinalStr, "-", sc.ObtenirFabrica());

                            // Same fixed notification position.
                            CreadorPDF.AfegirNotificacio(cb, Convert.ToInt32(posicioLeft + (posicioTop / 2)), posicioTabla - 50, 0);
                        }
                        // Page break runs in both cases.
                        doc.NewPage();
                    }
                }
            }

            //Sortides
            foreach (Sortida item in sortides)
            {
                // Sortides come last and use the full layout, with PaletsTotals in place of box
                // totals.
                if (item != null)
                {
                    // Guarantees at least one state for the Last() call below.
                    if (item.Estats.Count() > 0)
                    {
                        TimeSpan difference2 = item.Final - item.Inici;
                        var tempsEntreIniciFinal2 = difference2.Days + "d " + difference2.Hours + "h " + difference2.Minutes + "m " + difference2.Seconds + "s";

                        // Rebuilt from this sortida's data for every call below.
                        CreadorPDF = new CreadorPDF(item.Estats.ConvertAll(x => (EstatMaquina)x), item.Alarmes.ConvertAll(x => (Alarma)x), item.EstatsFrequents, item.AlarmesFrequents, sc.ObtenirFabrica(), tempsEntreIniciFinal2, item.DadesGeneriques);
                        List<CreadorPDF.Linechart> graficasParams = new List<CreadorPDF.Linechart>();
                        // Same truncating cadence chart as in the other full sections.
                        graficasParams.Add(new CreadorPDF.Linechart { TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = item.Cadencies.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList() });
                        // The second line chart plots PaletsTotals per state and is titled
                        // PaletsTotals.
                        graficasParams.Add(new CreadorPDF.Linechart { TitolGrafica = Recursos.Idioma.PaletsTotals, LlistaLinechart = item.Estats.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.PaletsTotals }).ToList() });

                        CreadorPDF.CrearPortadaPDF(doc, cb, item.NomVia + " " + item.NomTraduit, item.Inici.ToString(), item.Final.ToString(), tempsEntreIniciFinal2, sc.ObtenirFabrica());

                        // Sortides are the only sections that pass true as the first flag.
                        currentIndex = CrearIndex(doc, cb, writer, currentIndex, true, false);

                        CreadorPDF.AddLogoText(doc, item.Inici, item.Final, tempsEntreIniciFinal2, cb, writer);

                        double totalMilliseconds = difference2.TotalMilliseconds;
                        // Cursor reset for the sortida page.
                        float yTabla = 700;
                        cb.SetRGBColorFill(0, 0, 0);
                        cb.SetFontAndSize(BaseFont.CreateFont(), 20);

                        cb.BeginText();
                        cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, item.NomTraduit, 290f, 730f, 0);
                        cb.EndText();

                        // Shared time positions for every chart in this sortida section.
                        List<CreadorPDF.DateTimePair> PairsPosicions = CreadorPDF.GetDateTimePairs(item.Inici, item.Final, 10);

                        // The total shown is the last state's PaletsTotals, passed with the
                        // CaixesTotals label and the count of states with EstatId equal to 5.
                        CreadorPDF.AddDadesTable(doc, item.Inici, item.Final, ref yTabla, cb, tempsEntreIniciFinal2, Recursos.Idioma.LlistatAlarmes, writer, item.Estats.Last().PaletsTotals, item.Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, item.OeeGeneral, item.OeeIntern, false);
                        // Product-coloured bars titled Mosaic, as for entrades.
                        CreadorPDF.AddBarchart(item.Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), doc, item.Inici, item.Final, tempsEntreIniciFinal2, totalMilliseconds, ref yTabla, PairsPosicions, cb, Recursos.Idioma.Mosaic, writer);
                        foreach (var graf in graficasParams)
                        {
                            // Cadence chart first, then pallets chart.
                            CreadorPDF.AddLinechart(doc, graf.LlistaLinechart, item.Inici, item.Final, tempsEntreIniciFinal2, true, false, false, totalMilliseconds, ref yTabla, PairsPosicions, cb, graf.TitolGrafica, writer);
                        }
                        // State bar chart from the sortida states held by CreadorPDF.
                        CreadorPDF.AddBarchart(doc, item.Inici, item.Final, tempsEntreIniciFinal2, totalMilliseconds, ref yTabla, PairsPosicions, cb, Recursos.Idioma.MaquinaEstats, writer);
                        CreadorPDF.AddPiechart(item.EstatsFrequents.Select(e => new EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), doc, item.Inici, item.Final, tempsEntreIniciFinal2, ref yTabla, cb, Recursos.Idioma.PercentatgeEstats, writer);
                        CreadorPDF.AddAlarmeschart(doc, item.Inici, item.Final, totalMilliseconds, ref yTabla, PairsPosicions, cb, tempsEntreIniciFinal2, Recursos.Idioma.GraficaAlarmes, writer);
                        CreadorPDF.AddDonutchart(item.AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), doc, item.Inici, item.Final, tempsEntreIniciFinal2, ref yTabla, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
                        // Alarm table is the last element of the sortida page.
                        CreadorPDF.AddAlarmesTable(doc, item.Inici, item.Final, ref yTabla, cb, tempsEntreIniciFinal2, Recursos.Idioma.LlistatAlarmes, writer);

                        // Ends the sortida section.
                        doc.NewPage();
                    }
                    else
                    {
                        // Unnamed sortides get only the page break.
                        if (item.NomTraduit != null)
                        {
                            currentIndex += 2;

                            int posicioLeft = 40;
                            int posicioTop = 500;
                            float posicioTabla = 700;

                            // Machine-level data for the notification cover.
                            CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, sc.ObtenirFabrica(), tempsEntreIniciFinal, DadesGeneriques);

                            CreadorPDF.CrearPortadaPDF(doc, cb, item.NomVia + " " + item.NomTraduit, IniciStr, FinalStr, "-", sc.ObtenirFabrica());

                            // Same 290 by 650 placement.
                            CreadorPDF.AfegirNotificacio(cb, Convert.ToInt32(posicioLeft + (posicioTop / 2)), posicioTabla - 50, 0);
                        }
                        // Page break runs in both cases.
                        doc.NewPage();
                    }
                }
            }

            // Closing writes the PDF trailer; reading the stream before this would return an
            // incomplete file.
            doc.Close();

            // ToArray still works on a MemoryStream after it has been closed, so the bytes can be
            // read once the document is closed.
            return msOutPut.ToArray();
        }
        #endregion
    }
