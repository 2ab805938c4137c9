/*
 * Draws horizontal time-bar charts and summary tables for a report onto an iTextSharp PDF through
 * a shared PdfContentByte. Each chart method first lets AfegirNovaPaginaSiNecessaria pick the
 * starting y, then draws a frame, the period and a title. It maps each interval onto a
 * 500-point-wide bar by scaling milliseconds against totalTime, then adds a legend and day and
 * hour labels. positionY is passed by reference, and each chart or table lowers it by the height
 * it reserves, so calls must run in top-to-bottom order. The two summary methods instead end on a
 * new page with positionY reset to 750. Chart data comes from parameters and from shared members
 * such as LlistaEstats, LlistaAlarmes, LlistaGrupEstats and DadesGenerals.
 */
using IoT_Web.Maquines;
using IoT_Web.OEE;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Linq;
using static Recursos.Idioma;

namespace IoT_Web
{
    public partial class CreadorPDF
    {
        /// <summary>
        /// Draws the product timeline from llistaEstats, with legend entries taken from
        /// DadesGenerals.ProductesFabricats. If the list is empty, or no product has a real name
        /// and a nonzero quantity, a notification is drawn instead of bars. positionY ends 235
        /// below the value returned by the page check: 35 after the title and 200 at the end.
        /// </summary>
        public void AddBarchart(List<Maquina.EstatMaquina> llistaEstats, Document doc, DateTime DataInici, DateTime DataFinal, string durationString, double totalTime, ref float positionY, List<DateTimePair> pairs, PdfContentByte cb, string titol, PdfWriter writer)
        {
            // Bars in this chart span x 75 to 575, while the other charts start at 40.
            double xstart = 75;
            // Holds each state's left edge inside the loop; the initial value is always
            // overwritten before use.
            double xend = 40;
            double durationBar = 0;
            double maxBarWidth = 500;
            // The returned value replaces positionY, and 250 is the vertical room requested, so
            // all drawing below is relative to the position this call chooses.
            positionY = AfegirNovaPaginaSiNecessaria(doc, positionY, cb, DataInici, DataFinal, durationString, 250, writer);
            AfegirRectangleExterior(cb, positionY, 10, 197, 575, 215);
            AfegirPeriode(cb, DataInici, DataFinal, positionY, 582, 10, 0);
            // Centres the title over the bar area: 75 + 500 / 2 = 325.
            AfegirTitol(cb, titol, Convert.ToInt32(xstart + maxBarWidth / 2), positionY, 0);
            positionY -= 35;
            if (llistaEstats.Count() == 0)
            {
                AfegirNotificacio(cb, Convert.ToInt32(xstart + maxBarWidth / 2), positionY - 50, 0);
            }
            else
            {
                // Stays true unless at least one product has a non-null name other than "-" or "0"
                // and a nonzero quantity. For example, products ("-", 5) and ("A", 0) leave it
                // true, and only the notification is drawn.
                bool EstaTot0 = true;
                foreach (var producte in DadesGenerals.ProductesFabricats)
                {

                    if (producte.Value.Nom != null && !producte.Value.Nom.Equals("-") && !producte.Value.Nom.Equals("0") && producte.Value.Quantitat != 0)
                    {
                        EstaTot0 = false;
                    }


                }
                if (EstaTot0)
                {
                    AfegirNotificacio(cb, Convert.ToInt32(xstart + maxBarWidth / 2), positionY - 50, 0);
                }
                else
                {
                    // Builds a legend entry for every product, including placeholder ones, and
                    // colours it by enumeration position, so the first product gets
                    // LlistaColorsProducte[0], the second [1], and so on.
                    List<LlistaProductesIndex> llistaIndex = new List<LlistaProductesIndex>();
                    int i = 0;
                    foreach (var producte in DadesGenerals.ProductesFabricats)
                    {
                        LlistaProductesIndex productePdf = new LlistaProductesIndex();
                        productePdf.NomProducte = producte.Value.Nom;
                        productePdf.Quantitat = producte.Value.Quantitat;
                        productePdf.Color = Constants.LlistaColorsProducte[i];

                        i++;
                        llistaIndex.Add(productePdf);
                    }

                    for (int k = 0; k < llistaEstats.Count(); k++)
                    {
                        var estat = llistaEstats[k];

                        // States with a placeholder product id, or with EstatId 2, are painted
                        // white. Any other state keeps the colour it already carries, because this
                        // loop never takes colours from the legend.
                        if (estat.ProducteId.Equals("-") || estat.ProducteId.Equals("0") || estat.EstatId == 2 )
                        {
                            estat.Color = "white";
                        }

                        // Sets the drawing colour on cb from the colour name before the rectangle
                        // is drawn, so the order of these two calls matters.
                        StringToRGBColor(estat.Color, ref cb, true);

                        // Converts the offset from DataInici into x. With an 8 h totalTime
                        // (28,800,000 ms), a state starting 2 h in gives 75 + 7,200,000 × 500 /
                        // 28,800,000 = 200. totalTime is in milliseconds and must be positive for
                        // the scaling to give finite values.
                        xend = xstart + (llistaEstats[k].Inici - DataInici).TotalMilliseconds * maxBarWidth / totalTime;
                        // Width is the state's share of totalTime times 500. A 1 h state in an 8 h
                        // window gives 62.5 points.
                        durationBar = (llistaEstats[k].Duracio.TotalMilliseconds / totalTime) * maxBarWidth;
                        // Every bar shares the same band: 50 high, with its y at 30 below the
                        // current position.
                        DibuixarRectangleExterior(cb, xend, positionY - 30, durationBar, 50);
                    }



                    // Places the product legend 130 below the current position, underneath the
                    // bars; the day labels go 50 below and the hour labels 60 below.
                    AddIndexProductes(positionY - 130, llistaIndex, cb);
                    AddDateTextDies(positionY - 50, 0, pairs, cb, DataFinal);
                    AddDateTextHores(positionY - 60, 0, pairs, cb, DataFinal);
                }



            }

            // Reserves the rest of the chart's height so the next element starts below the legend.
            positionY -= 200;
        }
        /// <summary>
        /// Reserves the same vertical room as a state chart without drawing anything: after the
        /// page check, it lowers positionY by 35 + 135 = 170.
        /// </summary>
        public void AddEmptySpace(Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float positionY, List<DateTimePair> pairs, PdfContentByte cb, PdfWriter writer)
        {
            positionY = AfegirNovaPaginaSiNecessaria(doc, positionY, cb, DataInici, DataFinal, durationString, 250, writer);
            positionY -= 35;
            positionY -= 135;

        }
        /// <summary>
        /// Reserves vertical room without drawing, lowering positionY by 35 + 185 = 220 after the
        /// page check.
        /// </summary>
        public void AddEmptySpaceMXP(Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float positionY, List<DateTimePair> pairs, PdfContentByte cb, PdfWriter writer)
        {
            positionY = AfegirNovaPaginaSiNecessaria(doc, positionY, cb, DataInici, DataFinal, durationString, 250, writer);
            positionY -= 35;
            positionY -= 185;

        }
        /// <summary>
        /// State timeline drawn from the ListEstats parameter, using each state's existing Color as
        /// is. The legend comes from the shared LlistaGrupEstats rather than from the states drawn.
        /// Each call lowers positionY by 35 + 135 = 170.
        /// </summary>
        public void AddBarchartVia(Document doc, DateTime DataInici, DateTime DataFinal, string durationString, double totalTime, ref float positionY, List<DateTimePair> pairs, PdfContentByte cb, string titol, PdfWriter writer, List<Maquina.EstatMaquina> ListEstats)
        {
            double xstart = 40;
            double xend = 40;
            double durationBar = 0;
            double maxBarWidth = 500;
            positionY = AfegirNovaPaginaSiNecessaria(doc, positionY, cb, DataInici, DataFinal, durationString, 250, writer);
            AfegirRectangleExterior(cb, positionY, 10, 140, 575, 160);
            AfegirPeriode(cb, DataInici, DataFinal, positionY, 582, 10, 0);
            AfegirTitol(cb, titol, Convert.ToInt32(xstart + maxBarWidth / 2), positionY, 0);
            positionY -= 35;
            // An empty list draws only the notification, at the current position rather than lower
            // as in the product chart.
            if (ListEstats.Count() == 0)
            {
                AfegirNotificacio(cb, Convert.ToInt32(xstart + maxBarWidth / 2), positionY, 0);
            }
            else
            {

                for (int k = 0; k < ListEstats.Count(); k++)
                {
                    var estat = ListEstats[k];


                    StringToRGBColor(estat.Color, ref cb, true);

                    // With xstart 40, bars span 40 to 540. The same example, 2 h into an 8 h
                    // window, lands at x 165.
                    xend = xstart + (ListEstats[k].Inici - DataInici).TotalMilliseconds * maxBarWidth / totalTime;
                    durationBar = (ListEstats[k].Duracio.TotalMilliseconds / totalTime) * maxBarWidth;
                    // Bars sit 70 below the current position, leaving room above them for the
                    // legend drawn 5 below it.
                    DibuixarRectangleExterior(cb, xend, positionY - 70, durationBar, 50);
                }


                // The legend is drawn above the bars; the day and hour labels go below them at 90
                // and 100.
                AddIndexEstatId(positionY - 5, LlistaGrupEstats, cb);
                AddDateTextDies(positionY - 90, 0, pairs, cb, DataFinal);
                AddDateTextHores(positionY - 100, 0, pairs, cb, DataFinal);
            }

            positionY -= 135;
        }
        /// <summary>
        /// Same drawing as AddBarchartVia, but it reads the states from the shared LlistaEstats
        /// member instead of a parameter.
        /// </summary>
        public void AddBarchart(Document doc, DateTime DataInici, DateTime DataFinal, string durationString, double totalTime, ref float positionY, List<DateTimePair> pairs, PdfContentByte cb, string titol, PdfWriter writer)
        {
            double xstart = 40;
            double xend = 40;
            double durationBar = 0;
            double maxBarWidth = 500;
            positionY = AfegirNovaPaginaSiNecessaria(doc, positionY, cb, DataInici, DataFinal, durationString, 250, writer);
            AfegirRectangleExterior(cb, positionY, 10, 140, 575, 160);
            AfegirPeriode(cb, DataInici, DataFinal, positionY, 582, 10, 0);
            AfegirTitol(cb, titol, Convert.ToInt32(xstart + maxBarWidth / 2), positionY, 0);
            positionY -= 35;
            if (LlistaEstats.Count() == 0)
            {
                AfegirNotificacio(cb, Convert.ToInt32(xstart + maxBarWidth / 2), positionY, 0);
            }
            else
            {

                for (int k = 0; k < LlistaEstats.Count(); k++)
                {
                    var estat = LlistaEstats[k];


                    StringToRGBColor(estat.Color, ref cb, true);

                    xend = xstart + (LlistaEstats[k].Inici - DataInici).TotalMilliseconds * maxBarWidth / totalTime;
                    durationBar = (LlistaEstats[k].Duracio.TotalMilliseconds / totalTime) * maxBarWidth;
                    DibuixarRectangleExterior(cb, xend, positionY - 70, durationBar, 50);
                }


                AddIndexEstatId(positionY - 5, LlistaGrupEstats, cb);
                AddDateTextDies(positionY - 90, 0, pairs, cb, DataFinal);
                AddDateTextHores(positionY - 100, 0, pairs, cb, DataFinal);
            }

            positionY -= 135;
        }
        /// <summary>
        /// Draws the alarm timeline from the shared LlistaAlarmes, requesting 150 of vertical room.
        /// Alarms are grouped by AlarmaId, ranked by how often they occur, and coloured by rank.
        /// The same colour is written back onto each alarm before its interval is drawn. positionY
        /// drops by 35 + 150 = 185 overall.
        /// </summary>
        public void AddAlarmeschart(Document doc, DateTime DataInici, DateTime DataFinal, double totalTime, ref float positionY, List<DateTimePair> pairs, PdfContentByte cb, string durationString, string titolGrafica, PdfWriter writer)
        {
            double xstart = 40;
            double xend = 40;
            double xbegining = 0;
            double maxBarWidth = 500;
            positionY = AfegirNovaPaginaSiNecessaria(doc, positionY, cb, DataInici, DataFinal, durationString, 150, writer);
            AfegirRectangleExterior(cb, positionY, 10, 140, 575, 160);
            AfegirPeriode(cb, DataInici, DataFinal, positionY, 582, 10, 0);
            AfegirTitol(cb, titolGrafica, Convert.ToInt32(xstart + maxBarWidth / 2), positionY, 0);
            positionY -= 35;
            if (LlistaAlarmes.Count() == 0)
            {
                AfegirNotificacio(cb, Convert.ToInt32(xstart + maxBarWidth / 2), positionY - 80, 0);
            }
            else
            {
                // Groups keep the order in which each AlarmaId first appears in LlistaAlarmes;
                // that order breaks ties in the sort below.
                var grups = LlistaAlarmes.GroupBy(a => a.AlarmaId);

                List<LlistaAlarmesIndex> llistaIndex = new List<LlistaAlarmesIndex>();

                foreach (var grup in grups)
                {
                    List<Maquina.Alarma> llistaAlarmes = grup.ToList();

                    LlistaAlarmesIndex alarmaIndex = new LlistaAlarmesIndex { AlarmaId = grup.Key };

                    alarmaIndex.Quantitat = llistaAlarmes.Count();
                    // Share of all alarms, rounded to two decimals. For example, 3 of 8 alarms
                    // gives 37.5, so rounded shares may not add up to exactly 100.
                    alarmaIndex.Percentatge = Math.Round(((double)alarmaIndex.Quantitat / (double)LlistaAlarmes.Count()) * 100, 2);
                    llistaIndex.Add(alarmaIndex);
                }

                if (llistaIndex.Count() > 0)
                {
                    // Sorting by descending share gives the most frequent alarms the first palette
                    // colours. The LINQ sort is stable, so equal shares keep their grouping order.
                    llistaIndex = llistaIndex.OrderByDescending(a => a.Percentatge).ToList();

                    for (int i = 0; i < llistaIndex.Count(); i++)
                    {
                        // The top 16 groups get distinct palette colours, and every further group
                        // is drawn red, so those alarms cannot be told apart in the chart.
                        if (i < 16)
                        { llistaIndex[i].Color = Constants.LlistaColorsAlarmes[i]; }
                        else { llistaIndex[i].Color = "red"; }

                    }

                }

                for (int k = 0; k < LlistaAlarmes.Count(); k++)
                {

                    var alarma = LlistaAlarmes[k];

                    // Linear lookup of the alarm's group; each alarm matches exactly one entry
                    // because the groups were built from this same list.
                    for (int i = 0; i < llistaIndex.Count(); i++)
                    {
                        if (alarma.AlarmaId == llistaIndex[i].AlarmaId)
                        {
                            alarma.Color = llistaIndex[i].Color;
                        }

                    }

                    StringToRGBColor(alarma.Color, ref cb, true);

                    // xend is the x of the alarm's start time and xbegining the x of its end time.
                    // The rectangle is anchored at the end x with width start x minus end x. For
                    // example, 10:00 to 10:30 in an 8 h window starting 08:00 gives 165 and
                    // 196.25, so the width is -31.25.
                    xend = xstart + (LlistaAlarmes[k].Inici - DataInici).TotalMilliseconds * maxBarWidth / totalTime;
                    xbegining = xstart + (LlistaAlarmes[k].Final - DataInici).TotalMilliseconds * maxBarWidth / totalTime;
                    DibuixarRectangleExterior(cb, xbegining, positionY - 70, xend - xbegining, 50);
                }

                // The legend receives the sorted groups with their assigned colours, so its order
                // matches the colour ranking.
                AddIndexAlarmes(positionY - 5, llistaIndex, cb);
                AddDateTextDies(positionY - 90, 0, pairs, cb, DataFinal);
                AddDateTextHores(positionY - 100, 0, pairs, cb, DataFinal);
            }

            // Reserves the chart's remaining height after the labels.
            positionY -= 150;
        }
        /// <summary>
        /// Warning timeline that mirrors AddAlarmeschart, but reads the ListWarnings parameter,
        /// groups by WarningId, uses the warnings palette, and falls back to blue after the top 16
        /// groups.
        /// </summary>
        public void AddWarningschart(Document doc, DateTime DataInici, DateTime DataFinal, double totalTime, ref float positionY, List<DateTimePair> pairs, PdfContentByte cb, string durationString, string titolGrafica, PdfWriter writer, List<Maquina.Warning> ListWarnings)
        {
            double xstart = 40;
            double xend = 40;
            double xbegining = 0;
            double maxBarWidth = 500;
            positionY = AfegirNovaPaginaSiNecessaria(doc, positionY, cb, DataInici, DataFinal, durationString, 150, writer);
            AfegirRectangleExterior(cb, positionY, 10, 140, 575, 160);
            AfegirPeriode(cb, DataInici, DataFinal, positionY, 582, 10, 0);
            AfegirTitol(cb, titolGrafica, Convert.ToInt32(xstart + maxBarWidth / 2), positionY, 0);
            positionY -= 35;
            if (ListWarnings.Count() == 0)
            {
                AfegirNotificacio(cb, Convert.ToInt32(xstart + maxBarWidth / 2), positionY - 80, 0);
            }
            else
            {
                var grups = ListWarnings.GroupBy(a => a.WarningId);

                List<LlistaWarningsIndex> llistaIndex = new List<LlistaWarningsIndex>();

                foreach (var grup in grups)
                {
                    List<Maquina.Warning> llistaWarnings = grup.ToList();

                    //A continuaciÃ³ li assignem nomÃ©s un cop per alarma
                    LlistaWarningsIndex alarmaIndex = new LlistaWarningsIndex
                    {
                        WarningId = grup.Key
                    };

                    alarmaIndex.Quantitat = llistaWarnings.Count();
                    // Share of all warnings, rounded to two decimals. For example, 1 of 4 warnings
                    // gives 25.
                    alarmaIndex.Percentatge = Math.Round(((double)alarmaIndex.Quantitat / (double)ListWarnings.Count()) * 100, 2);
                    llistaIndex.Add(alarmaIndex);
                }

                if (llistaIndex.Count() > 0)
                {
                    llistaIndex = llistaIndex.OrderByDescending(a => a.Percentatge).ToList();

                    for (int i = 0; i < llistaIndex.Count(); i++)
                    {
                        if (i < 16)
                        {
                            // Palette colours go by rank after the descending sort, so the most
                            // frequent warning gets the first colour.
                            llistaIndex[i].Color = Constants.LlistaColorsWarnings[i];
                        }
                        else { llistaIndex[i].Color = "blue"; }
                    }
                }

                for (int k = 0; k < ListWarnings.Count(); k++)
                {

                    var warning = ListWarnings[k];

                    for (int i = 0; i < llistaIndex.Count(); i++)
                    {
                        // Writes the group's colour onto the warning itself before drawing.
                        if (warning.WarningId == llistaIndex[i].WarningId)
                        {
                            warning.Color = llistaIndex[i].Color;
                        }

                    }

                    StringToRGBColor(warning.Color, ref cb, true);

                    // Same mapping as for alarms: xend comes from Inici, xbegining from Final, and
                    // the rectangle's width is their difference.
                    xend = xstart + (ListWarnings[k].Inici - DataInici).TotalMilliseconds * maxBarWidth / totalTime;
                    xbegining = xstart + (ListWarnings[k].Final - DataInici).TotalMilliseconds * maxBarWidth / totalTime;
                    DibuixarRectangleExterior(cb, xbegining, positionY - 70, xend - xbegining, 50);
                }

                // The legend lists the ranked warning groups with their colours.
                AddIndexWarnings(positionY - 5, llistaIndex, cb);
                AddDateTextDies(positionY - 90, 0, pairs, cb, DataFinal);
                AddDateTextHores(positionY - 100, 0, pairs, cb, DataFinal);
            }

            positionY -= 150;
        }
        /// <summary>
        /// Builds the summary section for this machine variant: a title, then five stacked tables
        /// (production by warehouse, machine totals, OEE, internal OEE and product quantities).
        /// Each table call lowers positionY by its own fixed step. The method then starts a new
        /// page, draws the header there, and resets positionY to 750.
        /// </summary>
        public void AddDadesTableFormadora(Document doc, DateTime DataInici, DateTime DataFinal, ref float positionY, PdfContentByte cb, string durationString, string titolGrafica, PdfWriter writer, int ProdTotals, List<int> llistaProductesTotals, int canvisformat,ResultOEE oeeGeneral, ResultOEE oeeIntern)
        {
            PdfPTable table;
            double xstart = 40;
            double maxBarWidth = 500;
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetRGBColorStroke(0, 0, 0);
            // Resum is read through the using static import of Recursos.Idioma.
            AfegirTitol(cb, Resum, Convert.ToInt32(xstart + maxBarWidth / 2), positionY - 5, 0);
            positionY -= 20;

            cb.SetRGBColorFill(0, 0, 0);
            // A fresh one-column table is created for each helper, because each helper adds cells
            // to the table it receives and writes all of its rows; a reused table would repeat the
            // earlier rows.
            table = new PdfPTable(1);
            AfegirTaulaProduccioFormadora(table, cb, Recursos.Idioma.ResumProduccio, ProdTotals, llistaProductesTotals, ref positionY);
            table = new PdfPTable(1);
            AfegirTaulaTotalMaquina(table, cb, Recursos.Idioma.TotalMaquina, ref positionY,canvisformat);
            table = new PdfPTable(1);
            AfegirTaulaOee(table, cb, "OEE", ref positionY, oeeGeneral);
            table = new PdfPTable(1);
            AfegirTaulaOeeIntern(table, cb, Recursos.Idioma.GraficaOEEIntern, ref positionY, oeeIntern);
            table = new PdfPTable(1);
            AfegirTaulaProductes(table, cb, Recursos.Idioma.QuantitatProductes, ref positionY);
             // After the summary, content continues on a new page whose header is drawn first; the
             // next element starts at y 750.
             doc.NewPage();
            AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
            positionY = 750;
        }
        /// <summary>
        /// Summary section with a single production row labelled by TipusProducte. The OEE and
        /// internal OEE tables appear only when check is true, and the section then moves to a new
        /// page with positionY at 750.
        /// </summary>
        public void AddDadesTable(Document doc, DateTime DataInici, DateTime DataFinal, ref float positionY, PdfContentByte cb, string durationString, string titolGrafica, PdfWriter writer, int ProdTotals, int canvisFormat, string TipusProducte, ResultOEE oeeGeneral, ResultOEE oeeIntern, bool check = false)
        {
            PdfPTable table;
            double xstart = 40;
            double maxBarWidth = 500;
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetRGBColorStroke(0, 0, 0);
            AfegirTitol(cb, Recursos.Idioma.Resum, Convert.ToInt32(xstart + maxBarWidth / 2), positionY - 5, 0);
            positionY -= 20;

            cb.SetRGBColorFill(0, 0, 0);
            table = new PdfPTable(1);
            AfegirTaulaProduccio(table, cb, Recursos.Idioma.ResumProduccio, ProdTotals, ref positionY,TipusProducte);
            table = new PdfPTable(1);
            AfegirTaulaTotalMaquina(table, cb, Recursos.Idioma.TotalMaquina, ref positionY,canvisFormat);

            
            if (check)
            {
                table = new PdfPTable(1);
                AfegirTaulaOee(table, cb, "OEE", ref positionY, oeeGeneral);
                table = new PdfPTable(1);
                AfegirTaulaOeeIntern(table, cb, Recursos.Idioma.OEEIntern, ref positionY, oeeIntern);
            }
            
            table = new PdfPTable(1);
            AfegirTaulaProductes(table, cb, Recursos.Idioma.QuantitatProductes, ref positionY);
             doc.NewPage();
            AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
            positionY = 750;
        }
        /// <summary>
        /// Writes a 270-wide machine totals table at x 150. It shows the total running time and
        /// average cadence from DadesGenerals, plus the format change count. positionY drops by a
        /// fixed 90, whatever height the rows actually take.
        /// </summary>
        private void AfegirTaulaTotalMaquina(PdfPTable table, PdfContentByte cb, string titol, ref float positionY,int canvisformat)
        {
            var cellTitol = new PdfPCell(new Phrase(titol))
            {
                HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
            };
            cellTitol.BackgroundColor = new iTextSharp.text.BaseColor(220, 220, 220);
            table.TotalWidth = 270f;
            table.AddCell(cellTitol);
            PdfPCell Cell;
            Cell = new PdfPCell(new Phrase(Recursos.Idioma.TempsTotalFuncionament + ": " + DadesGenerals.TempsTotalFuncionament))
            {
                HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
            };
            table.AddCell(Cell);
            Cell = new PdfPCell(new Phrase(Recursos.Idioma.CanvisFormat + " : "+ canvisformat.ToString() + " "+Recursos.Idioma.Vegades))
            {
                HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
            };
            table.AddCell(Cell);
            Cell = new PdfPCell(new Phrase(Recursos.Idioma.CadenciaMitja + ": " + DadesGenerals.CadenciaMitja))
            {
                HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
            };
            table.AddCell(Cell);
            table.WriteSelectedRows(0, -1, 150, positionY, cb);
            positionY -= (90);
            cb.SetRGBColorFill(0, 0, 0);

        }
        /// <summary>
        /// Writes a 175-wide production table at x 200: a title row, the total boxes, then one row
        /// per warehouse. The step down depends on the number of warehouses: 80 for one, 100 for
        /// none or two to three, and 110 for more than three, so five warehouses move 110.
        /// </summary>
        private void AfegirTaulaProduccioFormadora(PdfPTable table, PdfContentByte cb, string titol, int ProdTotals, List<int>llistaProductesTotals, ref float positionY)
        {
            {
                var cellTitol = new PdfPCell(new Phrase(titol))
                {
                    HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
                };
                cellTitol.BackgroundColor = new iTextSharp.text.BaseColor(220, 220, 220);
                int rows = 100;
                table.TotalWidth = 175f;
                table.AddCell(cellTitol);
                PdfPCell cell;
                cell = new PdfPCell(new Phrase(Recursos.Idioma.CaixesTotals + ": " + ProdTotals.ToString()))
                {
                    HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
                };
                table.AddCell(cell);
                
                // Labels are numbered from 1 while the list is read at i - 1, so the first entry
                // prints as warehouse 1.
                for (int i = 1; i <= llistaProductesTotals.Count();i++)
                {
                    cell = new PdfPCell(new Phrase(Recursos.Idioma.Magatzem + string.Format(" {0} : ",i)+ llistaProductesTotals[i-1].ToString()))
                    {
                        HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
                    };
                    table.AddCell(cell);
                }

                // The table is written before the step is chosen, so it always starts at the
                // current positionY.
                table.WriteSelectedRows(0, -1, 200, positionY, cb);

                if (llistaProductesTotals.Count() == 1)
                {
                    rows = 80;
                }
                if(llistaProductesTotals.Count() > 3)
                {
                    rows = 110;
                }
                positionY -= (rows);
                cb.SetRGBColorFill(0, 0, 0);
            }

        }
        /// <summary>
        /// Writes a two-row production table, 175 wide at x 200: a title, then the total count
        /// labelled with TipusProducte. positionY drops by a fixed 50.
        /// </summary>
        private void AfegirTaulaProduccio(PdfPTable table, PdfContentByte cb, string titol, int ProdTotals, ref float positionY,string TipusProducte)
        {
            var cellTitol = new PdfPCell(new Phrase(titol))
            {
                    HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
            };
            cellTitol.BackgroundColor = new iTextSharp.text.BaseColor(220, 220, 220);
            table.TotalWidth = 175f;
            table.AddCell(cellTitol);
            PdfPCell cell;

            cell = new PdfPCell(new Phrase(TipusProducte + ": " + ProdTotals.ToString()))
            {
                HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
            };
            table.AddCell(cell);

            table.WriteSelectedRows(0, -1, 200, positionY, cb);
            positionY -= (50);
            cb.SetRGBColorFill(0, 0, 0);
        }

    }
}
