/*
 * Builds the parent-level pages of a PDF report with iTextSharp by drawing tables and shapes
 * straight onto a PdfContentByte at absolute coordinates. AddDadesTableParent drives the sequence:
 * on each page it draws the logo, resets the vertical cursor and calls one table or chart builder,
 * starting a new page between sections. The vertical cursor is passed by ref, so every builder
 * reads the Y position left by the previous one and moves it down. AddDonutchartParadesParent
 * draws a stop statistics table beside a donut chart whose slices match the table's rows.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using IoT_Web.InfoSessio;
using static Paletitzador;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;
using static IoT_Web.Maquines.Maquina;

namespace IoT_Web
{
    public partial class CreadorPDF
    {
        /// <summary>
        /// Draws one boxed block with the period, a title, a statistics table and a donut chart,
        /// and leaves startYPieChart below the block. With d as the description height computed
        /// below, the cursor drops by 100 + d in total. With the minimum d of 150 that is 250, the
        /// same drop as the empty-list branch. The list is indexed by position, and only its first
        /// seven entries are drawn.
        /// </summary>
        public void AddDonutchartParadesParent(List<global::Paletitzador.ParadesTotals> LlistaAlarmesFreq, Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float startYPieChart, PdfContentByte cb, string titol, PdfWriter writer)
        {
            // Slice sizes are divided by this sum, so it includes every entry, even those past the
            // seventh that get no row.
            double sumPercentage = LlistaAlarmesFreq.Sum(i => i.Percentatge);
            // Uses 250 as the space the block needs. The returned Y replaces the cursor, so
            // everything after it is drawn relative to the returned value.
            startYPieChart = AfegirNovaPaginaSiNecessaria(doc, startYPieChart, cb, DataInici, DataFinal, durationString, 250, writer);

            AfegirPeriode(cb, DataInici, DataFinal, startYPieChart, 582, 10, 0);
            AfegirTitol(cb, titol, 290, startYPieChart, 0);
            // With no data the block is an empty frame with a notification inside. The two steps
            // of 100 and 150 make the same 250-point drop as a drawn chart, so the following
            // sections line up the same way.
            if (LlistaAlarmesFreq.Count() == 0)
            {
                AfegirRectangleExterior(cb, startYPieChart, 10, 210, 575, 230);
                startYPieChart -= 100;
                AfegirNotificacio(cb, 290, startYPieChart, 0);
                startYPieChart -= 150;

                return;
            }

            // The outer radius is 95, and the white inner disc drawn later has radius 75. This
            // leaves a 20-point ring. Angle 0 is the positive x axis, at the 3 o'clock position.
            double RaioPieChart = 95;
            double startAnglePieChart = 0;
            double pi = 3.14159265358979;
            double xcentrePieChart = 110;

            // Temporary offset. The rectangle below adds the 100 back to recover the block's top
            // edge.
            startYPieChart -= 100;

            // Five columns: name, count, count percentage, duration and duration percentage. The
            // fixed widths add up to the locked 350-point total width.
            PdfPTable tableStats = new PdfPTable(5);
            PdfPCell cellEstatsAlarmes = new PdfPCell(new Phrase(Recursos.Idioma.InfoParada));
            PdfPCell cellTotalsAlarmes = new PdfPCell(new Phrase(Recursos.Idioma.NumeroParades));
            PdfPCell cellPercentatgeAlarmes = new PdfPCell(new Phrase("%"));
            PdfPCell cellDuracioAlarmes = new PdfPCell(new Phrase(Recursos.Idioma.Duracio));
            PdfPCell cellPercentatgeTempsAlarmes = new PdfPCell(new Phrase("%"));
            cellEstatsAlarmes.BackgroundColor = new BaseColor(220, 220, 220);
            cellTotalsAlarmes.BackgroundColor = new BaseColor(220, 220, 220);
            cellPercentatgeAlarmes.BackgroundColor = new BaseColor(220, 220, 220);
            cellDuracioAlarmes.BackgroundColor = new BaseColor(220, 220, 220);
            cellPercentatgeTempsAlarmes.BackgroundColor = new BaseColor(220, 220, 220);
            tableStats.TotalWidth = 350f;
            tableStats.LockedWidth = true;
            float[] widths = new float[] { 100f, 50, 50f, 90f, 50f };
            tableStats.SetWidths(widths);


            tableStats.AddCell(cellEstatsAlarmes);
            tableStats.AddCell(cellTotalsAlarmes);
            tableStats.AddCell(cellPercentatgeAlarmes);
            tableStats.AddCell(cellDuracioAlarmes);
            tableStats.AddCell(cellPercentatgeTempsAlarmes);

            // Starting position of the coloured legend dots. They sit just left of the table,
            // which is written at x 220, y 730. Both use fixed page coordinates, not
            // startYPieChart.
            double xpoints = 228;
            double ypoints = 680;
            float positionyDescription = 0;
            // Caps the table and the chart at seven rows. With fewer entries the cap drops to the
            // list count.
            int maxRow = 7;
            TimeSpan sumDurada = new TimeSpan();
            int sumTotal = 0;

            if (maxRow > LlistaAlarmesFreq.Count())
            {
                maxRow = LlistaAlarmesFreq.Count();
            }

            // Each pass adds one table row and a matching legend dot. The dot moves down by the
            // height of the row just added; row 0 is the header, hence i + 1. The loop also sums
            // the counts and durations for the totals row.
            for (int i = 0; i < maxRow; i++)
            {
                tableStats.AddCell("      " + LlistaAlarmesFreq[i].Nom);
                tableStats.AddCell(LlistaAlarmesFreq[i].NumAlarmesTotals.ToString());
                tableStats.AddCell(LlistaAlarmesFreq[i].Percentatge + " %");
                // Shows the TimeSpan components separately. For example, 26 h 3 min 4 s prints as
                // "1d 2h 3m 4s", because Hours is the remainder after whole days.
                tableStats.AddCell(LlistaAlarmesFreq[i].Duracio.Days + "d " + LlistaAlarmesFreq[i].Duracio.Hours + "h " + LlistaAlarmesFreq[i].Duracio.Minutes + "m " + LlistaAlarmesFreq[i].Duracio.Seconds + "s");
                tableStats.AddCell(LlistaAlarmesFreq[i].PercentatgeDuracio + " %");
                // Sets the entry's colour on cb before the dot is filled. The fill is then reset
                // to black so that later text is not tinted.
                StringToRGBColor(LlistaAlarmesFreq[i].Color, ref cb, true);
                cb.Circle(xpoints, ypoints, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                ypoints -= tableStats.GetRowHeight(i + 1);
                positionyDescription += tableStats.GetRowHeight(i + 1);
                sumTotal += LlistaAlarmesFreq[i].NumAlarmesTotals;
                sumDurada += LlistaAlarmesFreq[i].Duracio;
            }




            // The totals row shows the summed count and duration. Both percentage cells are the
            // fixed text "100 %" rather than a sum of the shown percentages.
            PdfPCell cellFinal = new PdfPCell(new Phrase(Recursos.Idioma.Total));
            cellFinal.BackgroundColor = new BaseColor(230, 230, 230);
            tableStats.AddCell(cellFinal);
            PdfPCell cellTotalFinal = new PdfPCell(new Phrase(sumTotal.ToString()));
            cellTotalFinal.BackgroundColor = new BaseColor(230, 230, 230);
            tableStats.AddCell(cellTotalFinal);
            PdfPCell cellPercentatgeTotalFinal = new PdfPCell(new Phrase("100 %"));
            cellPercentatgeTotalFinal.BackgroundColor = new BaseColor(230, 230, 230);
            tableStats.AddCell(cellPercentatgeTotalFinal);

            PdfPCell cellDuracioFinal = new PdfPCell(new Phrase(sumDurada.Days + "d " + sumDurada.Hours + "h " + sumDurada.Minutes + "m " + sumDurada.Seconds + "s"));
            cellDuracioFinal.BackgroundColor = new BaseColor(230, 230, 230);
            tableStats.AddCell(cellDuracioFinal);
            PdfPCell cellPercentatgeTempsTotalFinal = new PdfPCell(new Phrase("100 %"));
            cellPercentatgeTempsTotalFinal.BackgroundColor = new BaseColor(230, 230, 230);
            tableStats.AddCell(cellPercentatgeTempsTotalFinal);


            // Adds 25 points of padding to the summed row heights. This value sizes the frame and
            // positions the chart.
            positionyDescription += 25;
            // Puts the "others" caption 20 points below the last legend dot.
            var positionYTitolPie = (float)ypoints - 20;

            String idioma = Sessio.getLanguageCurrentUser();
            int posicionXTitolParades = 305;
            // The caption appears only when the seven-row cap is reached. It is shifted 15 points
            // to the right for any language other than "en".
            if (maxRow >= 7)
            {
                if (idioma != "en")
                {
                    posicionXTitolParades = 320;
                }
                AfegirTextAltres(cb, posicionXTitolParades, positionYTitolPie, 0);
            }

            // Enforces a minimum height of 150 so that a short table still leaves room for the
            // 190-point-wide pie.
            positionyDescription = Math.Max(150, positionyDescription);


            tableStats.WriteSelectedRows(0, -1, 220, 730, cb);
            // Adding 100 back gives the Y the block started at. The frame's size arguments grow
            // with the description height; for example, d = 150 gives 230 and 250.
            AfegirRectangleExterior(cb, startYPieChart + 100, 10, 80 + positionyDescription, 575, 100 + positionyDescription);
            // Moves the pie centre down to the middle of the frame. For example, d = 150 lowers it
            // by 5 more points, to 105 below the block top.
            startYPieChart -= (positionyDescription / 2 - 70);

            // Each slice is a polygon. It runs from the centre to the rim, follows 100 short
            // chords, and is then closed and filled with the entry's colour.
            for (int i = 0; i < maxRow; i++)
            {
                StringToRGBColor(LlistaAlarmesFreq[i].Color, ref cb, true);

                cb.SetLineWidth(0.01f);
                cb.MoveTo(xcentrePieChart, startYPieChart);
                cb.LineTo(xcentrePieChart + RaioPieChart * Math.Cos(startAnglePieChart), startYPieChart + RaioPieChart * Math.Sin(startAnglePieChart));
                for (int segment = 0; segment < 100; segment++)
                {
                    // Each of the 100 steps turns by 2π·(p/sum)/100, so a slice spans 2π·p/sum in
                    // total. For example, p = 25 and sum = 100 gives steps of about 0.0157 rad and
                    // a quarter turn overall. Subtracting the step makes slices run clockwise.
                    startAnglePieChart -= (2 * pi * ((LlistaAlarmesFreq[i].Percentatge / sumPercentage) * 100) / 10000);
                    cb.LineTo(xcentrePieChart + RaioPieChart * Math.Cos(startAnglePieChart), startYPieChart + RaioPieChart * Math.Sin(startAnglePieChart));
                }
                cb.ClosePathFillStroke();
            }


            // Retraces the same slice angles in white at radius 75 to hollow out the pie into a
            // donut. The angle continues from where the outer loop stopped. When the drawn shares
            // add up to a full turn, that is the same as starting from zero.
            RaioPieChart = 75;
            for (int q = 0; q < maxRow; q++)
            {
                cb.SetRGBColorStroke(255, 255, 255);
                cb.SetRGBColorFill(255, 255, 255);
                cb.SetLineWidth(0.01f);
                cb.MoveTo(xcentrePieChart, startYPieChart);
                cb.LineTo(xcentrePieChart + RaioPieChart * Math.Cos(startAnglePieChart), startYPieChart + RaioPieChart * Math.Sin(startAnglePieChart));
                for (int segment = 0; segment < 100; segment++)
                {
                    startAnglePieChart -= (2 * pi * ((LlistaAlarmesFreq[q].Percentatge / sumPercentage) * 100) / 10000);
                    cb.LineTo(xcentrePieChart + RaioPieChart * Math.Cos(startAnglePieChart), startYPieChart + RaioPieChart * Math.Sin(startAnglePieChart));
                }
                cb.ClosePathFillStroke();
            }
            // Moves the cursor past the lower half of the frame. Together with the earlier steps,
            // the total drop is 100 + d.
            startYPieChart -= (positionyDescription / 2 + 70);
        }


        /// <summary>
        /// Writes the summary section as a fixed sequence of pages: the production and alarm
        /// tables, the per-machine totals, the per-day production, and a donut of total pallets per
        /// mosaic. It finishes by opening a fresh page with the logo, leaving positionY at 750 for
        /// the caller. Each page begins with AddLogoText and resets positionY, so the sections
        /// never share a page.
        /// </summary>
        public void AddDadesTableParent(Document doc, DateTime DataInici, DateTime DataFinal, ref float positionY, PdfContentByte cb, string durationString, PdfWriter writer, Robot robot, List<Entrada> entrades, List<Sortida> sortides, List<Girador> giradors, List<Apilador> apiladors,
                                        List<AlarmesTotals> productesAlarmesTotals, List<AlarmesTotals> productesTotals)
        {
            double linia = 40;
            double tamanoTabla = 500;
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetRGBColorStroke(0, 0, 0);
            AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
            positionY = 700f;
            // The title is centred at 40 + 500 / 2 = 290, the same x used for the chart titles.
            AfegirTitol(cb, Recursos.Idioma.Resum, Convert.ToInt32(linia + tamanoTabla / 2), positionY - 5, 0);
            positionY -= 20f;

            cb.SetRGBColorFill(0, 0, 0);
            // These two tables are filled by AfegirTaulaProduccioParent. The first one is replaced
            // below by a five-column table for the machine totals.
            PdfPTable table = new PdfPTable(2);
            PdfPTable table2 = new PdfPTable(2);
            AfegirTaulaProduccioParent(table, table2, cb, ref positionY, Recursos.Idioma.ProductesTotals, robot, entrades, sortides, giradors, apiladors);

            doc.NewPage();
            AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
            positionY = 700f;


            table = new PdfPTable(5);
            AfegirTaulaTotalMaquinaParent(table, cb, ref positionY, robot, entrades, sortides);


            doc.NewPage();
            AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
            positionY = 700f;
            AfegirTaulaProductesDia(cb, Recursos.Idioma.ResumProduccio, ref positionY, entrades, sortides);


            doc.NewPage();
            AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
            positionY = 750f;
            // Passes new AlarmesTotals objects that copy the listed fields. Anything the chart
            // code changes on its items does not reach the objects in productesTotals.
            AddDonutchartProductesParent(productesTotals.Select(e => new AlarmesTotals()
            {
                Nom = e.Nom,
                NumAlarmesTotals = e.NumAlarmesTotals,
                PercentatgeDuracio = e.PercentatgeDuracio,
                Color = e.Color,
                Duracio = e.Duracio,
                Percentatge = e.Percentatge,
            }).ToList(), doc, DataInici, DataFinal, durationString, ref positionY, cb, Recursos.Idioma.PaletsTotals + " / " + Recursos.Idioma.Mosaic, writer);

            doc.NewPage();
            AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
            positionY = 750f;

        }


        /// <summary>
        /// Fills two two-column tables side by side in content. The first lists the boxes counted
        /// per input and the pallets counted per output. The second lists alarm counts per machine,
        /// grouped by type, with a grand total. Both are written at x 175, and the cursor drops a
        /// fixed 200 points after each, whatever the tables' real height.
        /// </summary>
        private void AfegirTaulaProduccioParent(PdfPTable table, PdfPTable table2, iTextSharp.text.pdf.PdfContentByte cb, ref float positionY, String titol, Robot robot, List<Entrada> entrades, List<Sortida> sortides, List<Girador> giradors, List<Apilador> apiladors)
        {

            cb.SetRGBColorFill(0, 0, 0);
            PdfPCell cell = new PdfPCell(new Phrase(Recursos.Idioma.NomMaquina));
            cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
            cell.BackgroundColor = new BaseColor(220, 220, 220);

            PdfPCell cell2 = new PdfPCell(new Phrase(titol));
            cell2.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
            cell2.BackgroundColor = new BaseColor(220, 220, 220);

            PdfPCell cell3 = new PdfPCell(new Phrase(Recursos.Idioma.Alarmes));
            cell3.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
            cell3.BackgroundColor = new BaseColor(220, 220, 220);



            table.TotalWidth = 240f;
            float[] widths = new float[] { 120f, 120f };
            table.SetWidths(widths);

            // The same header cell object is added to both tables, so the machine-name heading
            // appears in each.
            table.AddCell(cell);
            table.AddCell(cell2);
            table2.TotalWidth = 240f;
            float[] widths2 = new float[] { 120f, 120f };
            table2.SetWidths(widths2);
            table2.AddCell(cell);
            table2.AddCell(cell3);


            // Running alarm sums for each machine group. Their sum becomes the final total row.
            int robotAlarmesTotal = 0;
            int entradaAlarmesTotal = 0;
            int girador_alarmes = 0;
            int apilador_alarmes = 0;
            int sortidaAlarmesTotal = 0;

            int entradaTotal = 0;
            int sortidaTotal = 0;


            // The robot gets rows only when it has alarms. Its subtotal row repeats the same count
            // because there is only one robot.
            if (robot.Alarmes.Count() > 0)
            {
                cell = new PdfPCell(new Phrase(robot.NomTraduit));
                cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                table2.AddCell(cell);
                cell = new PdfPCell(new Phrase(robot.Alarmes.Count().ToString()));
                cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                table2.AddCell(cell);

                cell = new PdfPCell(new Phrase(Recursos.Idioma.Total));
                cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                cell.BackgroundColor = new BaseColor(220, 220, 220);
                table2.AddCell(cell);
                cell = new PdfPCell(new Phrase((robot.Alarmes.Count()).ToString()));
                cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                cell.BackgroundColor = new BaseColor(220, 220, 220);
                table2.AddCell(cell);

                robotAlarmesTotal += robot.Alarmes.Count();
            }


            if (sortides.Count() > 0)
            {

                foreach (Entrada entrada in entrades)
                {

                    if (entrada.Alarmes.Count() > 0)
                    {
                        cell = new PdfPCell(new Phrase(entrada.NomTraduit));
                        cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                        table2.AddCell(cell);
                        cell = new PdfPCell(new Phrase((entrada.Alarmes.Count()).ToString()));
                        cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                        table2.AddCell(cell);

                        entradaAlarmesTotal += entrada.Alarmes.Count();
                    }

                    // Every input gets a production row, even those with no alarms, unlike the
                    // alarm table.
                    cell = new PdfPCell(new Phrase(entrada.NomTraduit));
                    cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                    table.AddCell(cell);
                    // Uses the cumulative box count of the last recorded state. If Estats has no
                    // elements, Last() throws, and the row shows 0 with nothing added to the
                    // total.
                    try
                    {
                        cell = new PdfPCell(new Phrase(entrada.Estats.Last().CaixesTotals.ToString()));
                        cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                        table.AddCell(cell);
                        entradaTotal += entrada.Estats.Last().CaixesTotals;
                    }
                    catch (Exception)
                    {
                        cell = new PdfPCell(new Phrase("0"));
                        cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                        table.AddCell(cell);
                        entradaTotal += 0;
                    }



                }
                // Adds a group subtotal row only when the group has alarms, so machines without
                // alarms leave no trace in the second table.
                if (entradaAlarmesTotal > 0)
                {
                    cell = new PdfPCell(new Phrase(Recursos.Idioma.Total));
                    cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                    cell.BackgroundColor = new BaseColor(220, 220, 220);
                    table2.AddCell(cell);
                    cell = new PdfPCell(new Phrase(entradaAlarmesTotal.ToString()));
                    cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                    cell.BackgroundColor = new BaseColor(220, 220, 220);
                    table2.AddCell(cell);
                }

                // The production subtotal row is always written here, even when every input shows
                // 0.
                cell = new PdfPCell(new Phrase(Recursos.Idioma.Total));
                cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                cell.BackgroundColor = new BaseColor(220, 220, 220);
                table.AddCell(cell);
                cell = new PdfPCell(new Phrase(entradaTotal + " " + Recursos.Idioma.Caixes));
                cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                cell.BackgroundColor = new BaseColor(220, 220, 220);
                table.AddCell(cell);
            }


            // Turners and stackers appear only in the alarm table, because they have no production
            // column.
            if (giradors.Count() > 0)
            {
                foreach (Girador girador in giradors)
                {
                    if (girador.Alarmes.Count() > 0)
                    {
                        cell = new PdfPCell(new Phrase(girador.NomTraduit));
                        cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                        table2.AddCell(cell);
                        cell = new PdfPCell(new Phrase((girador.Alarmes.Count()).ToString()));
                        cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                        table2.AddCell(cell);
                        girador_alarmes += girador.Alarmes.Count();
                    }
                }
                if (girador_alarmes > 0)
                {
                    cell = new PdfPCell(new Phrase(Recursos.Idioma.Total));
                    cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                    cell.BackgroundColor = new BaseColor(220, 220, 220);
                    table2.AddCell(cell);
                    cell = new PdfPCell(new Phrase(girador_alarmes.ToString()));
                    cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                    cell.BackgroundColor = new BaseColor(220, 220, 220);
                    table2.AddCell(cell);
                }
            }


            if (apiladors.Count() > 0)
            {
                foreach (Apilador apilador in apiladors)
                {
                    if (apilador.Alarmes.Count() > 0)
                    {
                        cell = new PdfPCell(new Phrase(apilador.NomTraduit));
                        cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                        table2.AddCell(cell);
                        cell = new PdfPCell(new Phrase((apilador.Alarmes.Count()).ToString()));
                        cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                        table2.AddCell(cell);
                        apilador_alarmes += apilador.Alarmes.Count();
                    }
                }
                if (apilador_alarmes > 0)
                {
                    cell = new PdfPCell(new Phrase(Recursos.Idioma.Total));
                    cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                    cell.BackgroundColor = new BaseColor(220, 220, 220);
                    table2.AddCell(cell);
                    cell = new PdfPCell(new Phrase(apilador_alarmes.ToString()));
                    cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                    cell.BackgroundColor = new BaseColor(220, 220, 220);
                    table2.AddCell(cell);
                }
            }
            if (sortides.Count() > 0)
            {

                foreach (Sortida sortida in sortides)
                {
                    if (sortida.Alarmes.Count() > 0)
                    {
                        cell = new PdfPCell(new Phrase(sortida.NomTraduit));
                        cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                        table2.AddCell(cell);
                        cell = new PdfPCell(new Phrase((sortida.Alarmes.Count()).ToString()));
                        cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                        table2.AddCell(cell);
                        sortidaAlarmesTotal += sortida.Alarmes.Count();
                    }

                    cell = new PdfPCell(new Phrase(sortida.NomTraduit));
                    cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                    table.AddCell(cell);
                    try
                    {
                        // Same fallback as for the inputs, using the last state's cumulative
                        // pallet count.
                        cell = new PdfPCell(new Phrase(sortida.Estats.Last().PaletsTotals.ToString()));
                        cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                        table.AddCell(cell);
                        sortidaTotal += sortida.Estats.Last().PaletsTotals;
                    }
                    catch (Exception)
                    {
                        cell = new PdfPCell(new Phrase("0"));
                        cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                        table.AddCell(cell);
                        sortidaTotal += 0;
                    }

                }
                if (sortidaAlarmesTotal > 0)
                {
                    cell = new PdfPCell(new Phrase(Recursos.Idioma.Total));
                    cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                    cell.BackgroundColor = new BaseColor(220, 220, 220);
                    table2.AddCell(cell);
                    cell = new PdfPCell(new Phrase(sortidaAlarmesTotal.ToString()));
                    cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                    cell.BackgroundColor = new BaseColor(220, 220, 220);
                    table2.AddCell(cell);
                }

                cell = new PdfPCell(new Phrase(Recursos.Idioma.Total));
                cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                cell.BackgroundColor = new BaseColor(220, 220, 220);
                table.AddCell(cell);
                cell = new PdfPCell(new Phrase(sortidaTotal + " " + Recursos.Idioma.Palets));
                cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                cell.BackgroundColor = new BaseColor(220, 220, 220);
                table.AddCell(cell);

            }


            // The grand total is the sum of the five group sums. A group whose block was skipped
            // adds 0.
            int AlarmesTotal = robotAlarmesTotal + entradaAlarmesTotal + sortidaAlarmesTotal + girador_alarmes + apilador_alarmes;
            cell = new PdfPCell(new Phrase(Recursos.Idioma.Total + " " + Recursos.Idioma.Alarmes));
            cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
            cell.BackgroundColor = new BaseColor(220, 220, 220);
            table2.AddCell(cell);
            cell = new PdfPCell(new Phrase(AlarmesTotal.ToString()));
            cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
            cell.BackgroundColor = new BaseColor(220, 220, 220);
            table2.AddCell(cell);

            // Writes the tables from the cursor position. The 200-point step after each one
            // assumes each table fits in that space.
            table.WriteSelectedRows(0, -1, 175, positionY, cb);
            positionY -= 200;

            table2.WriteSelectedRows(0, -1, 175, positionY, cb);
            positionY -= 200;


            cb.SetRGBColorFill(0, 0, 0);
        }


        /// <summary>
        /// Lists each mosaic entry with its NumAlarmesTotals in a 350-point, two-column table,
        /// followed by a total row with their sum. An empty list gives only the header and a total
        /// of 0. The table is written at x 110 from positionY, but positionY is left unchanged, so
        /// the caller has to move the cursor past it.
        /// </summary>
        private void AfegirTaulaMosaicParent(PdfPTable table, iTextSharp.text.pdf.PdfContentByte cb, ref float positionY, List<AlarmesTotals> productesAlarmesTotals)
        {

            cb.SetRGBColorFill(0, 0, 0);
            PdfPCell cell = new PdfPCell(new Phrase(Recursos.Idioma.Mosaic));
            cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
            cell.BackgroundColor = new BaseColor(220, 220, 220);

            PdfPCell cell3 = new PdfPCell(new Phrase(Recursos.Idioma.Alarmes));
            cell3.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
            cell3.BackgroundColor = new BaseColor(220, 220, 220);

            table.TotalWidth = 350f;
            float[] widths = new float[] { 230, 120f};
            table.SetWidths(widths);
            table.AddCell(cell);
            table.AddCell(cell3);

            int productesTotals = 0;

            foreach (AlarmesTotals color in productesAlarmesTotals)
            {


                cell = new PdfPCell(new Phrase(color.Nom));
                cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                table.AddCell(cell);
                cell = new PdfPCell(new Phrase(color.NumAlarmesTotals.ToString()));
                cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
                table.AddCell(cell);

                productesTotals += color.NumAlarmesTotals;

            }
            cell = new PdfPCell(new Phrase(Recursos.Idioma.Total));
            cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
            cell.BackgroundColor = new BaseColor(220, 220, 220);
            table.AddCell(cell);
            cell = new PdfPCell(new Phrase(productesTotals.ToString()));
            cell.HorizontalAlignment = (int)iTextSharp.text.Element.ALIGN_CENTER;
            cell.BackgroundColor = new BaseColor(220, 220, 220);
            table.AddCell(cell);
            table.WriteSelectedRows(0, -1, 110, positionY, cb);


            cb.SetRGBColorFill(0, 0, 0);
        }





    }
}
