/*
 * Builds one A4 PDF report in memory for this machine and its sub-machines, then passes the
 * finished bytes to CreadorPDF.GuardarPDF. A cover for the whole machine comes first, built from
 * this object's own states, alarms and period. Sections are then appended in a fixed order:
 * robots, Entrada, Girador, Apilador and Sortida. Each section replaces the shared CreadorPDF
 * property with an instance built from that machine's data, so the chart calls after it read the
 * right machine. A running page number (pagina) is threaded through CrearIndex, and a vertical
 * cursor Y is passed by ref so each chart lands below the previous one.
 */
using System;
using System.Web.Mvc;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Web;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Drawing;
using System.Data;
using IoT_Web;
using IoT_Web.Maquines;
using IoT_Web.Controllers.Settings;

public partial class Paletitzador : Maquina
{
    /// <summary>
    /// The section order is robots, entrades, giradors, apiladors, sortides, which differs from the
    /// parameter order. Null Entrada, Girador, Apilador and Sortida items are skipped, but robot
    /// items are not null-checked. A machine with no state records gets a cover and a notice
    /// instead of charts. Nothing is returned; the only output is the GuardarPDF call at the end.
    /// </summary>
    public void GenerarPDF(List<Robot> robots, List<Entrada> entrades, List<Sortida> sortides, List<Girador> giradors, List<Apilador> apiladors)
    {
        // A single SettingsController serves the whole report. ObtenirFabrica is still called
        // again for every CreadorPDF and every cover.
        SettingsController settings = new SettingsController();
        // The writer is bound to this MemoryStream, so the whole PDF stays in memory until the
        // document is closed at the end.
        MemoryStream memory = new MemoryStream();
        Document document = new Document(PageSize.A4);
        PdfWriter writer = PdfWriter.GetInstance(document, memory);
        // Abre el documento
        document.Open();
        document.AddAuthor("Drabetec");


        // DirectContent is the absolute-position canvas shared by every section. Its coordinates
        // are PDF points measured from the bottom-left corner, on an A4 page of 595 by 842 points.
        PdfContentByte contentByte = writer.DirectContent;

        // The cover duration splits the span into components. For example, 1 day, 2 hours, 5
        // minutes and 9 seconds becomes "1d 2h 5m 9s". Hours stay within 0-23 because whole days
        // go to the Days field.
        TimeSpan time = Final - Inici;
        String tempsTotal = time.Days.ToString() + "d " + time.Hours.ToString() + "h " + time.Minutes.ToString() + "m " + time.Seconds.ToString() + "s";
        // This first instance is built from this object's own states, alarms and generic data. It
        // drives the whole-machine cover and is also reused for the "no data" covers of
        // sub-machines.
        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, settings.ObtenirFabrica(), tempsTotal, DadesGeneriques);
        // The whole-machine cover uses the preformatted IniciStr and FinalStr rather than
        // formatting Inici and Final here.
        CreadorPDF.CrearPortadaPDF(document, contentByte, NomTraduit, IniciStr, FinalStr, tempsTotal, settings.ObtenirFabrica());
        // Starting a new page keeps the first section from sharing a page with the cover.
        document.NewPage();
        // Running page number handed to the first CrearIndex call. After that it is replaced by
        // CrearIndex's return value, or raised by 2 when a machine has no data.
        int pagina = 4;
        if (robots.Count() > 0)
        {

            foreach (Robot robot in robots)
            {
                // This check is required, not just a shortcut. AddDadesTable below calls
                // Estats.Last(), which throws InvalidOperationException on an empty list.
                if (robot.Estats.Count() > 0)
                {

                    TimeSpan timePacker = robot.Final - robot.Inici;

                    // Obtenir els valors en dies, hores, minuts i segons
                    String timePackerStr = timePacker.Days.ToString() + "d " + timePacker.Hours.ToString() + "h " + timePacker.Minutes.ToString() + "m " + timePacker.Seconds.ToString() + "s";


                    // Reassigning the shared property here means every CreadorPDF call until the
                    // next reassignment works with this robot's states, alarms and statistics.
                    CreadorPDF = new CreadorPDF(robot.Estats.ConvertAll(x => (EstatMaquina)x), robot.Alarmes.ConvertAll(x => (Alarma)x), robot.EstatsFrequents, robot.AlarmesFrequents, settings.ObtenirFabrica(), timePackerStr, robot.DadesGeneriques);

                    List<CreadorPDF.Linechart> llistatLinecharts = new List<CreadorPDF.Linechart>();
                    // The cast to int drops any fractional part of the cadence value. For example,
                    // 12.7 is plotted as 12.
                    llistatLinecharts.Add(new CreadorPDF.Linechart { TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = robot.Cadencies.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList() });

                    // The second line chart plots the AgafadesTotals value carried by each state
                    // record, one point per record.
                    llistatLinecharts.Add(new CreadorPDF.Linechart { TitolGrafica = Recursos.Idioma.CaixesTotals, LlistaLinechart = robot.Estats.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.AgafadesTotals }).ToList() });

                    // The section cover uses this robot's own start and end. Each is formatted
                    // with DateTime.ToString under the current culture.
                    CreadorPDF.CrearPortadaPDF(document, contentByte, robot.NomTraduit, (robot.Inici).ToString(), robot.Final.ToString(), timePackerStr, settings.ObtenirFabrica());

                    // CrearIndex receives the current page number and returns the next one, which
                    // the following section must use.
                    pagina = CrearIndex(document, contentByte, writer, pagina, false, false);
                    CreadorPDF.AddLogoText(document, robot.Inici, robot.Final, timePackerStr, contentByte, writer);
                    // totalTimeMs is the common horizontal scale for every timeline chart in this
                    // section. Y=700 is the starting top of the layout cursor, which each Add*
                    // call moves by ref.
                    double totalTimeMs = timePacker.TotalMilliseconds;
                    float Y = 700;

                    // The title is drawn at a fixed x of 290, near the centre of the 595-point
                    // page width. Its y of 730 sits above the Y=700 starting line. The
                    // parameterless BaseFont.CreateFont() gives Helvetica.
                    contentByte.SetRGBColorFill(0, 0, 0);
                    contentByte.SetFontAndSize(BaseFont.CreateFont(), 20);
                    contentByte.BeginText();
                    contentByte.ShowTextAligned(Element.ALIGN_CENTER, robot.NomTraduit, 290, 730, 0);
                    contentByte.EndText();

                    // The time-axis pairs are computed once and shared by every timeline chart
                    // below, so their axes line up.
                    List<CreadorPDF.DateTimePair> dateTimePairs = CreadorPDF.GetDateTimePairs(robot.Inici, robot.Final, 10);

                    // The total figure is taken from the last state record, which is safe only
                    // because of the Count check above. The second figure counts state records
                    // whose EstatId equals 5, by number of records rather than by duration.
                    CreadorPDF.AddDadesTable(document, robot.Inici, robot.Final, ref Y, contentByte, timePackerStr, Recursos.Idioma.LlistatAlarmes, writer, robot.Estats.Last().AgafadesTotals, robot.Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, robot.OeeGeneral, robot.OeeIntern, false);

                    // Color is filled from ColorProducte, so this bar chart colours the timeline
                    // by product rather than by machine state.
                    CreadorPDF.AddBarchart(robot.Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), document, robot.Inici, robot.Final, timePackerStr, totalTimeMs, ref Y, dateTimePairs, contentByte, Recursos.Idioma.Producte, writer);

                    // List order fixes the vertical order: cadence is drawn first, then the totals
                    // chart. Each call moves Y down through the ref parameter.
                    foreach (CreadorPDF.Linechart linechart in llistatLinecharts)
                    {

                        CreadorPDF.AddLinechart(document, linechart.LlistaLinechart, robot.Inici, robot.Final, timePackerStr, true, false, false, totalTimeMs, ref Y, dateTimePairs, contentByte, linechart.TitolGrafica, writer);

                    }

                    // Unlike the product bar chart, no list is passed here. The call is made on
                    // the CreadorPDF instance built from this robot's data.
                    CreadorPDF.AddBarchart(document, robot.Inici, robot.Final, timePackerStr, totalTimeMs, ref Y, dateTimePairs, contentByte, Recursos.Idioma.MaquinaEstats, writer);
                    // The projection copies only the fields listed into new EstadistiquesEstat
                    // objects for the pie chart.
                    CreadorPDF.AddPiechart(robot.EstatsFrequents.Select(e => new EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), document, robot.Inici, robot.Final, timePackerStr, ref Y, contentByte, Recursos.Idioma.PercentatgeEstats, writer);
                    CreadorPDF.AddAlarmeschart(document, robot.Inici, robot.Final, totalTimeMs, ref Y, dateTimePairs, contentByte, timePackerStr, Recursos.Idioma.GraficaAlarmes, writer);
                    // The projection copies only the fields listed into new EstadistiquesAlarma
                    // objects for the donut chart.
                    CreadorPDF.AddDonutchart(robot.AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), document, robot.Inici, robot.Final, timePackerStr, ref Y, contentByte, Recursos.Idioma.PercentatgeAlarmes, writer);
                    CreadorPDF.AddAlarmesTable(document, robot.Inici, robot.Final, ref Y, contentByte, timePackerStr, Recursos.Idioma.LlistatAlarmes, writer);
                    // The new page closes this robot's section so the next machine starts on a
                    // fresh page.
                    document.NewPage();
                }
                else
                {
                    // With no state records, no index is built, so the page number is advanced by
                    // a fixed 2 instead.
                    pagina += 2;
                    double difY = 40;
                    int height = 500;
                    float Y = 700;
                    // The instance is rebuilt from this object's own data, not the robot's,
                    // because the robot has no states to feed it.
                    CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, settings.ObtenirFabrica(), tempsTotal, DadesGeneriques);
                    // The cover uses this object's start and end strings and "-" as the duration,
                    // since the robot has no period of its own.
                    CreadorPDF.CrearPortadaPDF(document, contentByte, robot.NomTraduit, IniciStr, FinalStr, "-", settings.ObtenirFabrica());

                    // The notice is placed at x = 40 + 500/2 = 290 and y = 700 - 50 = 650. The
                    // division is integer division, and Convert.ToInt32 receives 290.0.
                    CreadorPDF.AfegirNotificacio(contentByte, Convert.ToInt32(difY + (height / 2)), Y - 50, 0);
                    document.NewPage();
                }
            }
        }
        // Unlike robots, null entries in entrades are skipped without adding anything to the
        // document.
        foreach (var entrada in entrades)
        {
            if (entrada != null)
            {
                // This guard also protects the Estats.Last() call in AddDadesTable below.
                if (entrada.Estats.Count() > 0)
                {

                    TimeSpan timePacker = entrada.Final - entrada.Inici;

                    // Obtenir els valors en dies, hores, minuts i segons
                    String timePackerStr = timePacker.Days.ToString() + "d " + timePacker.Hours.ToString() + "h " + timePacker.Minutes.ToString() + "m " + timePacker.Seconds.ToString() + "s";


                    // Every CreadorPDF call until the next reassignment now reads this Entrada's
                    // data.
                    CreadorPDF = new CreadorPDF(entrada.Estats.ConvertAll(x => (EstatMaquina)x), entrada.Alarmes.ConvertAll(x => (Alarma)x), entrada.EstatsFrequents, entrada.AlarmesFrequents, settings.ObtenirFabrica(), timePackerStr, entrada.DadesGeneriques);

                    List<CreadorPDF.Linechart> llistatLinecharts = new List<CreadorPDF.Linechart>();
                    // The cadence value is truncated to int in the same way as in the robot
                    // section.
                    llistatLinecharts.Add(new CreadorPDF.Linechart { TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = entrada.Cadencies.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList() });

                    // For Entrada the totals line chart plots CaixesTotals from each state record.
                    llistatLinecharts.Add(new CreadorPDF.Linechart { TitolGrafica = Recursos.Idioma.CaixesTotals, LlistaLinechart = entrada.Estats.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.CaixesTotals }).ToList() });

                    // The Entrada cover title is NomVia and NomTraduit joined by a space. The page
                    // title drawn below uses NomTraduit alone.
                    CreadorPDF.CrearPortadaPDF(document, contentByte, entrada.NomVia + " " + entrada.NomTraduit, (entrada.Inici).ToString(), entrada.Final.ToString(), timePackerStr, settings.ObtenirFabrica());

                    // The returned page number must be kept for the next section's CrearIndex
                    // call.
                    pagina = CrearIndex(document, contentByte, writer, pagina, false, false);

                    CreadorPDF.AddLogoText(document, entrada.Inici, entrada.Final, timePackerStr, contentByte, writer);
                    double totalTimeMs = timePacker.TotalMilliseconds;
                    float Y = 700;

                    contentByte.SetRGBColorFill(0, 0, 0);
                    contentByte.SetFontAndSize(BaseFont.CreateFont(), 20);
                    contentByte.BeginText();
                    contentByte.ShowTextAligned(Element.ALIGN_CENTER, entrada.NomTraduit, 290, 730, 0);
                    contentByte.EndText();

                    List<CreadorPDF.DateTimePair> dateTimePairs = CreadorPDF.GetDateTimePairs(entrada.Inici, entrada.Final, 10);

                    // The total comes from the CaixesTotals of the last state record. Records with
                    // EstatId 5 are counted as in the robot section.
                    CreadorPDF.AddDadesTable(document, entrada.Inici, entrada.Final, ref Y, contentByte, timePackerStr, Recursos.Idioma.LlistatAlarmes, writer, entrada.Estats.Last().CaixesTotals, entrada.Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, entrada.OeeGeneral, entrada.OeeIntern, false);

                    // The product-coloured bar chart here is titled with Recursos.Idioma.Mosaic
                    // instead of Producte.
                    CreadorPDF.AddBarchart(entrada.Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), document, entrada.Inici, entrada.Final, timePackerStr, totalTimeMs, ref Y, dateTimePairs, contentByte, Recursos.Idioma.Mosaic, writer);

                    foreach (CreadorPDF.Linechart linechart in llistatLinecharts)
                    {

                        // Both line charts share totalTimeMs and dateTimePairs, so they align with
                        // the bar chart above.
                        CreadorPDF.AddLinechart(document, linechart.LlistaLinechart, entrada.Inici, entrada.Final, timePackerStr, true, false, false, totalTimeMs, ref Y, dateTimePairs, contentByte, linechart.TitolGrafica, writer);

                    }
                    // This is called on the instance built from this Entrada's data, with no list
                    // passed in.
                    CreadorPDF.AddBarchart(document, entrada.Inici, entrada.Final, timePackerStr, totalTimeMs, ref Y, dateTimePairs, contentByte, Recursos.Idioma.MaquinaEstats, writer);
                    CreadorPDF.AddPiechart(entrada.EstatsFrequents.Select(e => new EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), document, entrada.Inici, entrada.Final, timePackerStr, ref Y, contentByte, Recursos.Idioma.PercentatgeEstats, writer);
                    CreadorPDF.AddAlarmeschart(document, entrada.Inici, entrada.Final, totalTimeMs, ref Y, dateTimePairs, contentByte, timePackerStr, Recursos.Idioma.GraficaAlarmes, writer);
                    CreadorPDF.AddDonutchart(entrada.AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), document, entrada.Inici, entrada.Final, timePackerStr, ref Y, contentByte, Recursos.Idioma.PercentatgeAlarmes, writer);
                    CreadorPDF.AddAlarmesTable(document, entrada.Inici, entrada.Final, ref Y, contentByte, timePackerStr, Recursos.Idioma.LlistatAlarmes, writer);
                    // The page break ends the Entrada section before the next item is processed.
                    document.NewPage();

                }
                else
                {
                    // A cover and notice are drawn only when NomTraduit is present. The page
                    // number is then advanced by 2.
                    if (entrada.NomTraduit != null)
                    {
                        pagina += 2;
                        double difY = 40;
                        int height = 500;
                        float Y = 700;
                        // Empty sections reuse this object's own data, because the Entrada has
                        // none to supply.
                        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, settings.ObtenirFabrica(), tempsTotal, DadesGeneriques);
                        CreadorPDF.CrearPortadaPDF(document, contentByte, entrada.NomVia + " " + entrada.NomTraduit, IniciStr, FinalStr, "-", settings.ObtenirFabrica());
                        // The notice position is the same as in the robot case: x 290, y 650.
                        CreadorPDF.AfegirNotificacio(contentByte, Convert.ToInt32(difY + (height / 2)), Y - 50, 0);
                    }

                    // This NewPage runs even when NomTraduit is null and nothing was drawn, and
                    // pagina is left unchanged in that case.
                    document.NewPage();
                }
            }
        }
        // Null Girador entries are skipped.
        foreach (var girador in giradors)
        {
            if (girador != null)
            {
                if (girador.Estats.Count() > 0)
                {

                    TimeSpan timePacker = girador.Final - girador.Inici;

                    // Obtenir els valors en dies, hores, minuts i segons
                    String timePackerStr = timePacker.Days.ToString() + "d " + timePacker.Hours.ToString() + "h " + timePacker.Minutes.ToString() + "m " + timePacker.Seconds.ToString() + "s";


                    // A Girador section draws only alarm content, so it gets no line-chart list
                    // and no data table.
                    CreadorPDF = new CreadorPDF(girador.Estats.ConvertAll(x => (EstatMaquina)x), girador.Alarmes.ConvertAll(x => (Alarma)x), girador.EstatsFrequents, girador.AlarmesFrequents, settings.ObtenirFabrica(), timePackerStr, girador.DadesGeneriques);


                    // The cover title combines NomVia and NomTraduit with a space.
                    CreadorPDF.CrearPortadaPDF(document, contentByte, girador.NomVia + " " + girador.NomTraduit, (girador.Inici).ToString(), girador.Final.ToString(), timePackerStr, settings.ObtenirFabrica());

                    // The last CrearIndex flag is true here and for Apilador. Robot and Entrada
                    // pass false, and Sortida passes true in the other flag position.
                    pagina = CrearIndex(document, contentByte, writer, pagina, false, true);
                    CreadorPDF.AddLogoText(document, girador.Inici, girador.Final, timePackerStr, contentByte, writer);
                    double totalTimeMs = timePacker.TotalMilliseconds;
                    // Y starts at 700 because the alarm chart is the first element in this
                    // section.
                    float Y = 700;

                    contentByte.SetRGBColorFill(0, 0, 0);
                    contentByte.SetFontAndSize(BaseFont.CreateFont(), 20);
                    contentByte.BeginText();
                    contentByte.ShowTextAligned(Element.ALIGN_CENTER, girador.NomTraduit, 290, 730, 0);
                    contentByte.EndText();

                    // There is no Estats.Last() call in this section. Its state-count check only
                    // chooses between the chart section and the empty cover.
                    List<CreadorPDF.DateTimePair> dateTimePairs = CreadorPDF.GetDateTimePairs(girador.Inici, girador.Final, 10);
                    // Order matters: the alarm timeline, then the donut, then the table, each
                    // placed below the previous one through ref Y.
                    CreadorPDF.AddAlarmeschart(document, girador.Inici, girador.Final, totalTimeMs, ref Y, dateTimePairs, contentByte, timePackerStr, Recursos.Idioma.GraficaAlarmes, writer);
                    CreadorPDF.AddDonutchart(girador.AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), document, girador.Inici, girador.Final, timePackerStr, ref Y, contentByte, Recursos.Idioma.PercentatgeAlarmes, writer);
                    CreadorPDF.AddAlarmesTable(document, girador.Inici, girador.Final, ref Y, contentByte, timePackerStr, Recursos.Idioma.LlistatAlarmes, writer);
                    // The page break ends the Girador section.
                    document.NewPage();
                }
                else
                {
                    // Without NomTraduit, no cover is drawn, but the page break below still runs.
                    if (girador.NomTraduit != null)
                    {
                        pagina += 2;

                        double difY = 40;
                        int height = 500;
                        float Y = 700;
                        // The empty-section cover is built from this object's own data, not the
                        // Girador's.
                        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, settings.ObtenirFabrica(), tempsTotal, DadesGeneriques);

                        CreadorPDF.CrearPortadaPDF(document, contentByte, girador.NomVia + " " + girador.NomTraduit, IniciStr, FinalStr, "-", settings.ObtenirFabrica());
                        // The notice is at x 290 and y 650, as in the other empty sections.
                        CreadorPDF.AfegirNotificacio(contentByte, Convert.ToInt32(difY + (height / 2)), Y - 50, 0);
                    }
                    document.NewPage();
                }
            }
        }
        // Null Apilador entries are skipped.
        foreach (var apilador in apiladors)
        {
            if (apilador != null)
            {
                if (apilador.Estats.Count() > 0)
                {

                    TimeSpan timePacker = apilador.Final - apilador.Inici;

                    // Obtenir els valors en dies, hores, minuts i segons
                    String timePackerStr = timePacker.Days.ToString() + "d " + timePacker.Hours.ToString() + "h " + timePacker.Minutes.ToString() + "m " + timePacker.Seconds.ToString() + "s";


                    // Like Girador, an Apilador section holds only the alarm chart, the alarm
                    // donut and the alarm table.
                    CreadorPDF = new CreadorPDF(apilador.Estats.ConvertAll(x => (EstatMaquina)x), apilador.Alarmes.ConvertAll(x => (Alarma)x), apilador.EstatsFrequents, apilador.AlarmesFrequents, settings.ObtenirFabrica(), timePackerStr, apilador.DadesGeneriques);


                    CreadorPDF.CrearPortadaPDF(document, contentByte, apilador.NomVia + " " + apilador.NomTraduit, (apilador.Inici).ToString(), apilador.Final.ToString(), timePackerStr, settings.ObtenirFabrica());

                    // The page number returned here feeds the next section.
                    pagina = CrearIndex(document, contentByte, writer, pagina, false, true);
                    CreadorPDF.AddLogoText(document, apilador.Inici, apilador.Final, timePackerStr, contentByte, writer);
                    double totalTimeMs = timePacker.TotalMilliseconds;
                    float Y = 700;

                    contentByte.SetRGBColorFill(0, 0, 0);
                    contentByte.SetFontAndSize(BaseFont.CreateFont(), 20);
                    contentByte.BeginText();
                    contentByte.ShowTextAligned(Element.ALIGN_CENTER, apilador.NomTraduit, 290, 730, 0);
                    contentByte.EndText();

                    // dateTimePairs is shared with the alarm timeline so it uses the same time
                    // axis as other sections built from the same call.
                    List<CreadorPDF.DateTimePair> dateTimePairs = CreadorPDF.GetDateTimePairs(apilador.Inici, apilador.Final, 10);
                    CreadorPDF.AddAlarmeschart(document, apilador.Inici, apilador.Final, totalTimeMs, ref Y, dateTimePairs, contentByte, timePackerStr, Recursos.Idioma.GraficaAlarmes, writer);
                    CreadorPDF.AddDonutchart(apilador.AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), document, apilador.Inici, apilador.Final, timePackerStr, ref Y, contentByte, Recursos.Idioma.PercentatgeAlarmes, writer);
                    // The alarm table comes last and takes whatever vertical space is left below
                    // Y.
                    CreadorPDF.AddAlarmesTable(document, apilador.Inici, apilador.Final, ref Y, contentByte, timePackerStr, Recursos.Idioma.LlistatAlarmes, writer);
                    document.NewPage();
                }
                else
                {
                    // A cover and notice are drawn only when NomTraduit is set. The page break
                    // below runs regardless.
                    if (apilador.NomTraduit != null)
                    {
                        pagina += 2;

                        double difY = 40;
                        int height = 500;
                        float Y = 700;
                        // Empty Apilador sections fall back to this object's own states and alarms
                        // for the CreadorPDF instance.
                        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, settings.ObtenirFabrica(), tempsTotal, DadesGeneriques);

                        CreadorPDF.CrearPortadaPDF(document, contentByte, apilador.NomVia + " " + apilador.NomTraduit, IniciStr, FinalStr, "-", settings.ObtenirFabrica());
                        CreadorPDF.AfegirNotificacio(contentByte, Convert.ToInt32(difY + (height / 2)), Y - 50, 0);
                    }
                    document.NewPage();
                }
            }
        }
        // Sortida sections come last in the document even though sortides is the third parameter.
        foreach (var sortida in sortides)
        {
            if (sortida != null)
            {
                if (sortida.Estats.Count() > 0)
                {

                    TimeSpan timePacker = sortida.Final - sortida.Inici;

                    // Obtenir els valors en dies, hores, minuts i segons
                    String timePackerStr = timePacker.Days.ToString() + "d " + timePacker.Hours.ToString() + "h " + timePacker.Minutes.ToString() + "m " + timePacker.Seconds.ToString() + "s";


                    // Every CreadorPDF call until the next reassignment now reads this Sortida's
                    // data.
                    CreadorPDF = new CreadorPDF(sortida.Estats.ConvertAll(x => (EstatMaquina)x), sortida.Alarmes.ConvertAll(x => (Alarma)x), sortida.EstatsFrequents, sortida.AlarmesFrequents, settings.ObtenirFabrica(), timePackerStr, sortida.DadesGeneriques);

                    List<CreadorPDF.Linechart> llistatLinecharts = new List<CreadorPDF.Linechart>();
                    llistatLinecharts.Add(new CreadorPDF.Linechart { TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = sortida.Cadencies.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList() });

                    // For Sortida the totals line chart plots PaletsTotals from each state record,
                    // titled PaletsTotals.
                    llistatLinecharts.Add(new CreadorPDF.Linechart { TitolGrafica = Recursos.Idioma.PaletsTotals, LlistaLinechart = sortida.Estats.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.PaletsTotals }).ToList() });

                    CreadorPDF.CrearPortadaPDF(document, contentByte, sortida.NomVia + " " + sortida.NomTraduit, (sortida.Inici).ToString(), sortida.Final.ToString(), timePackerStr, settings.ObtenirFabrica());

                    // For Sortida the fourth CrearIndex argument is true and the fifth is false.
                    pagina = CrearIndex(document, contentByte, writer, pagina, true, false);
                    CreadorPDF.AddLogoText(document, sortida.Inici, sortida.Final, timePackerStr, contentByte, writer);
                    double totalTimeMs = timePacker.TotalMilliseconds;
                    float Y = 700;

                    contentByte.SetRGBColorFill(0, 0, 0);
                    contentByte.SetFontAndSize(BaseFont.CreateFont(), 20);
                    contentByte.BeginText();
                    contentByte.ShowTextAligned(Element.ALIGN_CENTER, sortida.NomTraduit, 290, 730, 0);
                    contentByte.EndText();

                    List<CreadorPDF.DateTimePair> dateTimePairs = CreadorPDF.GetDateTimePairs(sortida.Inici, sortida.Final, 10);

                    // The figure passed is PaletsTotals from the last state record, shown under
                    // the CaixesTotals label. The EstatId 5 count is taken as in the other
                    // sections.
                    CreadorPDF.AddDadesTable(document, sortida.Inici, sortida.Final, ref Y, contentByte, timePackerStr, Recursos.Idioma.LlistatAlarmes, writer, sortida.Estats.Last().PaletsTotals, sortida.Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, sortida.OeeGeneral, sortida.OeeIntern, false);

                    // The product-coloured state timeline is titled Mosaic, as in the Entrada
                    // section.
                    CreadorPDF.AddBarchart(sortida.Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), document, sortida.Inici, sortida.Final, timePackerStr, totalTimeMs, ref Y, dateTimePairs, contentByte, Recursos.Idioma.Mosaic, writer);

                    foreach (CreadorPDF.Linechart linechart in llistatLinecharts)
                    {

                        // The line charts are drawn in list order: cadence first, then
                        // PaletsTotals.
                        CreadorPDF.AddLinechart(document, linechart.LlistaLinechart, sortida.Inici, sortida.Final, timePackerStr, true, false, false, totalTimeMs, ref Y, dateTimePairs, contentByte, linechart.TitolGrafica, writer);

                    }

                    // This is called on the instance built from this Sortida's data, with no list
                    // passed in.
                    CreadorPDF.AddBarchart(document, sortida.Inici, sortida.Final, timePackerStr, totalTimeMs, ref Y, dateTimePairs, contentByte, Recursos.Idioma.MaquinaEstats, writer);
                    CreadorPDF.AddPiechart(sortida.EstatsFrequents.Select(e => new EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), document, sortida.Inici, sortida.Final, timePackerStr, ref Y, contentByte, Recursos.Idioma.PercentatgeEstats, writer);
                    CreadorPDF.AddAlarmeschart(document, sortida.Inici, sortida.Final, totalTimeMs, ref Y, dateTimePairs, contentByte, timePackerStr, Recursos.Idioma.GraficaAlarmes, writer);
                    CreadorPDF.AddDonutchart(sortida.AlarmesFrequents.Select(e => new EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), document, sortida.Inici, sortida.Final, timePackerStr, ref Y, contentByte, Recursos.Idioma.PercentatgeAlarmes, writer);
                    CreadorPDF.AddAlarmesTable(document, sortida.Inici, sortida.Final, ref Y, contentByte, timePackerStr, Recursos.Idioma.LlistatAlarmes, writer);
                    // The page break ends the last full section type processed by the method.
                    document.NewPage();
                }
                else
                {
                    // A cover and notice are drawn only when NomTraduit is present, and pagina is
                    // raised by 2 only then.
                    if (sortida.NomTraduit != null)
                    {
                        pagina += 2;
                        double difY = 40;
                        int height = 500;
                        float Y = 700;
                        // The empty Sortida cover uses this object's own data and the "-"
                        // duration.
                        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, settings.ObtenirFabrica(), tempsTotal, DadesGeneriques);

                        CreadorPDF.CrearPortadaPDF(document, contentByte, sortida.NomVia + " " + sortida.NomTraduit, IniciStr, FinalStr, "-", settings.ObtenirFabrica());

                        CreadorPDF.AfegirNotificacio(contentByte, Convert.ToInt32(difY + (height / 2)), Y - 50, 0);
                    }


                    // This page break always runs in the empty branch, whether or not a cover was
                    // drawn.
                    document.NewPage();
                }
            }
        }

        // Tanca el documento
        document.Close();

        // Converteix el Stream en un array de bytes
        byte[] bytesStream = memory.ToArray();

        // The document is closed first so the writer flushes all pages and the PDF trailer into
        // the stream. MemoryStream.ToArray still works after the stream is closed. GuardarPDF is
        // called on whichever CreadorPDF instance was assigned last, and receives this object's
        // name and its Inici and Final formatted with ToString.
        CreadorPDF.GuardarPDF(bytesStream, NomTraduit, Inici.ToString(), Final.ToString());
    }
}
