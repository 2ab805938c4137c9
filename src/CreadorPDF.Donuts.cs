/*
 * Draws report blocks onto a PDF page through iTextSharp's PdfContentByte: donut charts with a
 * legend table for alarm and warning frequencies, two rows of OEE semicircle gauges with an
 * optional totals table, and a small general statistics table. The donut and OEE methods take the
 * running vertical cursor by ref. Each one first lets AfegirNovaPaginaSiNecessaria move the cursor
 * if the block does not fit, then draws, then lowers the cursor so the next block starts below it.
 * The donut methods build the legend table before drawing the ring, because its measured row
 * heights decide the frame size, the ring centre and how far the cursor drops. Colour and line
 * width are state on cb, so each shape sets them just before it is drawn.
 */
using IoT_Web.InfoSessio;
using IoT_Web.OEE;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.draw;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;

namespace IoT_Web
{
    public partial class CreadorPDF
    {

        #region gràfica de dalt

        /// <summary>
        /// Writes a one-column table, 250 points wide, at x 280 with its top edge at positionY. It
        /// has a grey title row, then the average cadence taken from DadesGenerals, then the
        /// ProdTotals count. It checks for no page break, and it moves the cursor down a fixed 50
        /// points whatever height the three rows really take.
        /// </summary>
        private void AfegirTaulaEstadisticaGeneral(PdfContentByte cb, String titol, int ProdTotals, ref float positionY)
        {
            // Resets the fill to black, so colour state left on cb by earlier drawing does not
            // carry into this block.
            cb.SetRGBColorFill(0, 0, 0);
            PdfPTable table = new PdfPTable(1);
            PdfPCell cell = new PdfPCell(new Phrase(titol))
            {
                HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
            };
            cell.BackgroundColor = new BaseColor(220, 220, 220);
            table.TotalWidth = 250f;
            table.AddCell(cell);


            cell = new PdfPCell(new Phrase(Recursos.Idioma.CadenciaMitja + ": " + DadesGenerals.CadenciaMitja))
            {
                HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
            };
            table.AddCell(cell);
            cell = new PdfPCell(new Phrase(Recursos.Idioma.CaixesTotals + ": " + ProdTotals))
            {
                HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
            };
            table.AddCell(cell);

            // Row range 0 to -1 writes every row. WriteSelectedRows needs the TotalWidth set
            // above, or the table has no width to lay out in.
            table.WriteSelectedRows(0, -1, 280f, positionY, cb);
            positionY -= (50);
        }

        /// <summary>
        /// Uses the class-level LlistaAlarmesFreq, not a parameter, and colours the legend dots and
        /// slices by row index through RGBColorAlarmes. The legend holds at most 6 rows, and its
        /// last row shows how many rows were listed. The layout and ring drawing are otherwise the
        /// same as in AddDonutchart, whose comments apply here.
        /// </summary>
        public void AddDonutchartNotUsed(iTextSharp.text.Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float startYPieChart, PdfContentByte cb, String titol, PdfWriter writer)
        {
            double percentatgetotal = LlistaAlarmesFreq.Sum(i => i.Percentatge);

            // 250 is the vertical space this block asks for. The returned value replaces the
            // cursor, so everything below is placed relative to the page position that results.
            startYPieChart = AfegirNovaPaginaSiNecessaria(doc, startYPieChart, cb, DataInici, DataFinal, durationString, 250, writer);

            AfegirPeriode(cb, DataInici, DataFinal, startYPieChart, 582, 10, 0);
            AfegirTitol(cb, titol, 290, startYPieChart, 0);
            // With no alarms, only a frame and a notification are drawn. The cursor still drops
            // 100 + 150 = 250, the same space that was requested.
            if (LlistaAlarmesFreq.Count() == 0)
            {
                AfegirRectangleExterior(cb, startYPieChart, 10, 210, 575, 230);
                startYPieChart -= 100;
                AfegirNotificacio(cb, 290, startYPieChart, 0);
                startYPieChart -= 150;
            }
            else
            {
                // r is the outer ring radius. currentPos is the running angle in radians, starting
                // at 0 (pointing right) and decreasing, so the slices run clockwise. centerX is
                // the ring's horizontal centre; its vertical centre is the cursor after the shift
                // further down.
                double r = 95;
                double currentPos = 0.0;
                double pi = 3.14159265358979;
                double centerX = 100;



                startYPieChart -= 100;
                PdfPTable table = new PdfPTable(3);
                PdfPCell c1 = new PdfPCell(new Phrase("ID"));
                PdfPCell c2 = new PdfPCell(new Phrase(Recursos.Idioma.InfoAlarma));
                PdfPCell c3 = new PdfPCell(new Phrase("%"));
                c1.BackgroundColor = new BaseColor(220, 220, 220);
                c2.BackgroundColor = new BaseColor(220, 220, 220);
                c3.BackgroundColor = new BaseColor(220, 220, 220);
                table.TotalWidth = 350f;
                table.LockedWidth = true;
                float[] widths = new float[] { 50f, 250f, 50f };
                table.SetWidths(widths);
                table.AddCell(c1);
                table.AddCell(c2);
                table.AddCell(c3);
                // tell the table, how wide it is supposed to be.

                //double imatge
                double x = 218;
                //Afagim l'alçada de la taula
                float higherTable = 0;
                // Caps the legend and the ring at 6 entries. A shorter list uses its own count.
                int MaxValoresItems = 6;
                if (LlistaAlarmesFreq.Count() <= MaxValoresItems)
                {
                    MaxValoresItems = LlistaAlarmesFreq.Count();
                }
                // Start height of the first legend dot. The table top sits at startYPieChart + 10
                // * MaxValoresItems + 20, so the first dot is 25 points below it, beside the first
                // data row under the header.
                double y = startYPieChart + MaxValoresItems * 10 - 5;

                for (int i = 0; i < MaxValoresItems; i++)
                {
                    table.AddCell("     " + LlistaAlarmesFreq[i].AlarmaId);

                    if (LlistaAlarmesFreq[i].Descripcio != null)
                    {
                        table.AddCell(LlistaAlarmesFreq[i].Descripcio);
                    }
                    else
                    {
                        table.AddCell("");
                    }

                    table.AddCell(LlistaAlarmesFreq[i].Percentatge + " % (" + LlistaAlarmesFreq[i].Quantitat + ")");
                    RGBColorAlarmes(i, ref cb, true);
                    cb.Circle(x, y, 5);
                    cb.Fill();
                    cb.SetRGBColorFill(0, 0, 0);
                    // Row 0 is the header, so data row i is row i + 1. GetRowHeight can measure
                    // before the table is written because its width is locked. Each dot then moves
                    // down exactly one row, and higherTable adds up the rows' total height.
                    y -= table.GetRowHeight(i + 1);
                    higherTable += table.GetRowHeight(i + 1);
                }
                var c4 = new PdfPCell(new Phrase(Recursos.Idioma.NumeroAlarmes));
                c4.Colspan = 2;
                table.AddCell(c4);
                // The closing row shows the number of rows listed, which is at most 6, not the
                // length of the list.
                table.AddCell(MaxValoresItems + "");
                higherTable += 25;
                // 25 leaves room for the header and closing rows. The floor of 150 keeps short
                // legends from shrinking the frame below the ring's size.
                higherTable = Math.Max(150, higherTable);


                table.WriteSelectedRows(0, -1, 240, startYPieChart + 10 * MaxValoresItems + 20, cb);
                AfegirRectangleExterior(cb, startYPieChart + 100, 10, 80 + higherTable, 575, 100 + higherTable);
                // Moves the cursor to the ring centre. With higherTable = 150 it drops 5, so the
                // centre sits 75 below the table's top area; taller tables push the centre lower.
                startYPieChart -= (higherTable / 2 - 70);

                for (int i = 0; i < MaxValoresItems; i++)
                {

                    RGBColorAlarmes(i, ref cb, true);
                    cb.SetLineWidth(0.01f);
                    cb.MoveTo(centerX, startYPieChart);
                    cb.LineTo(centerX + r * Math.Cos(currentPos), startYPieChart + r * Math.Sin(currentPos));

                    // Draw the pie slice
                    for (int j = 0; j < 100; j++)
                    {
                        // Each of the 100 steps turns by 2π · (Percentatge / percentatgetotal) /
                        // 100, so one slice sweeps its share of a full turn. Example: shares 50,
                        // 30, 20 out of 100 give slices of 180°, 108° and 72°. Only the listed
                        // entries are drawn, but percentatgetotal sums the whole list.
                        currentPos -= 2 * pi * ((LlistaAlarmesFreq[i].Percentatge) / percentatgetotal * 100 / 10000);
                        cb.LineTo(centerX + r * Math.Cos(currentPos), startYPieChart + r * Math.Sin(currentPos));
                    }

                    // Closes the wedge back to the centre and fills and strokes it in the colour
                    // just set, which gives a solid pie slice.
                    cb.ClosePathFillStroke();

                }

                // Second pass: the same angular sweeps, now at radius 75 in white. It paints over
                // the middle of the pie and leaves a coloured ring 20 points wide. currentPos
                // carries on from where the coloured pass stopped.
                r = 75;

                for (int i = 0; i < MaxValoresItems; i++)
                {

                    cb.SetRGBColorStroke(255, 255, 255);
                    cb.SetRGBColorFill(255, 255, 255);
                    cb.SetLineWidth(0.01f);
                    cb.MoveTo(centerX, startYPieChart);
                    cb.LineTo(centerX + r * Math.Cos(currentPos), startYPieChart + r * Math.Sin(currentPos));

                    // Draw the pie slice
                    for (int j = 0; j < 100; j++)
                    {
                        currentPos -= 2 * pi * ((LlistaAlarmesFreq[i].Percentatge) / percentatgetotal * 100 / 10000);
                        cb.LineTo(centerX + r * Math.Cos(currentPos), startYPieChart + r * Math.Sin(currentPos));
                    }

                    cb.ClosePathFillStroke();
                }
                // Together with the earlier shift of higherTable / 2 − 70, the cursor drops
                // higherTable below the level reached after the first 100. For the minimum 150
                // that is 250 points in all.
                startYPieChart -= (higherTable / 2 + 70);
            }
        }

        /// <summary>
        /// The list of alarm statistics is passed in and shadows the class field of the same name.
        /// Colours come from each entry's Color string, and up to 7 entries go into the legend and
        /// the ring. Row heights from the legend table decide the frame, the ring centre and the
        /// final cursor drop, as in AddDonutchartNotUsed.
        /// </summary>
        public void AddDonutchart(List<Maquines.Maquina.EstadistiquesAlarma> LlistaAlarmesFreq, iTextSharp.text.Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float startYPieChart, PdfContentByte cb, String titol, PdfWriter writer)
        {
            // The sum of every entry's Percentatge, including entries beyond the 7 drawn. Each
            // slice's angle is its share of this sum.
            double percentatgetotal = LlistaAlarmesFreq.Sum(i => i.Percentatge);

            startYPieChart = AfegirNovaPaginaSiNecessaria(doc, startYPieChart, cb, DataInici, DataFinal, durationString, 250, writer);

            AfegirPeriode(cb, DataInici, DataFinal, startYPieChart, 582, 10, 0);
            AfegirTitol(cb, titol, 290, startYPieChart, 0);
            // With an empty list, a frame and a notification take the block's 250 points and no
            // table or ring is drawn.
            if (LlistaAlarmesFreq.Count() == 0)
            {
                AfegirRectangleExterior(cb, startYPieChart, 10, 210, 575, 230);
                startYPieChart -= 100;
                AfegirNotificacio(cb, 290, startYPieChart, 0);
                startYPieChart -= 150;
            }
            else
            {

                double r = 95;
                double currentPos = 0.0;
                double pi = 3.14159265358979;
                double centerX = 110;

                startYPieChart -= 100;
                PdfPTable table = new PdfPTable(3);
                PdfPCell c1 = new PdfPCell(new Phrase("ID"));
                PdfPCell c2 = new PdfPCell(new Phrase(Recursos.Idioma.InfoAlarma));
                PdfPCell c3 = new PdfPCell(new Phrase("%"));
                c1.BackgroundColor = new BaseColor(220, 220, 220);
                c2.BackgroundColor = new BaseColor(220, 220, 220);
                c3.BackgroundColor = new BaseColor(220, 220, 220);
                table.TotalWidth = 350f;
                table.LockedWidth = true;
                float[] widths = new float[] { 50f, 250f, 50f };
                table.SetWidths(widths);
                table.AddCell(c1);
                table.AddCell(c2);
                table.AddCell(c3);
                // tell the table, how wide it is supposed to be.

                //double imatge
                double x = 228;
                //Afagim l'alçada de la taula
                float higherTable = 0;
                // Caps the legend and the ring at 7 entries. A shorter list uses its own count.
                int MaxValoresItems = 7;

                if (MaxValoresItems > LlistaAlarmesFreq.Count())
                {
                    MaxValoresItems = LlistaAlarmesFreq.Count();
                }
                double y = startYPieChart + MaxValoresItems * 10 - 5;


                for (int i = 0; i < MaxValoresItems; i++)
                {
                    table.AddCell("      " + LlistaAlarmesFreq[i].AlarmaId);


                    if (LlistaAlarmesFreq[i].Descripcio != null)
                    {
                        table.AddCell(LlistaAlarmesFreq[i].Descripcio);
                    }
                    else
                    {
                        table.AddCell("");
                    }

                    table.AddCell(LlistaAlarmesFreq[i].Percentatge + " % (" + LlistaAlarmesFreq[i].Quantitat + ")");
                    // StringToRGBColor receives the entry's Color. The dot is then filled with the
                    // colour state it leaves on cb, and the fill is reset to black so later text
                    // is not tinted.
                    StringToRGBColor(LlistaAlarmesFreq[i].Color, ref cb, true);
                    cb.Circle(x, y, 5);
                    cb.Fill();
                    cb.SetRGBColorFill(0, 0, 0);
                    y -= table.GetRowHeight(i + 1);
                    higherTable += table.GetRowHeight(i + 1);
                }
                var c = new PdfPCell(new Phrase(Recursos.Idioma.Total));
                c.BackgroundColor = new BaseColor(230, 230, 230);
                c.Colspan = 2;
                table.AddCell(c);
                // The total cell shows LlistaAlarmes.Count() from the class member, while the rows
                // above come from the list parameter.
                c = new PdfPCell(new Phrase(LlistaAlarmes.Count() + ""));
                c.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(c);

                higherTable += 25;


                #region pets de les alarmes
                // The note is placed 20 points below where the next dot would have gone, under the
                // last legend row.
                float yAltres = (float)y - 20;

                var idioma = Sessio.getLanguageCurrentUser();
                float correccio = 305;
                // The note is added only when the cap of 7 is reached, meaning the list had at
                // least 7 entries. Its x position is 305 for the "en" language and 320 for any
                // other value returned by Sessio.
                if (MaxValoresItems >= 7)
                {

                    if (idioma != "en")
                    {
                        correccio = 320;
                    }
                    AfegirTextAltres(cb, correccio, yAltres, 0);
                }
                // The floor of 150 applies only after the note's position has been worked out from
                // y. It affects the frame, the ring centre and the cursor, not the legend dots.
                higherTable = Math.Max(150, higherTable);
                // The table's left edge at x 220 lines up with the legend dots at x 228, which sit
                // inside its first column.
                table.WriteSelectedRows(0, -1, 220, startYPieChart + 10 * MaxValoresItems + 20, cb);
                AfegirRectangleExterior(cb, startYPieChart + 100, 10, 80 + higherTable, 575, 100 + higherTable);
                // Moves the cursor to the ring centre used by both drawing passes. The total drop
                // after this line and the one at the end is higherTable.
                startYPieChart -= (higherTable / 2 - 70);

                for (int i = 0; i < MaxValoresItems; i++)
                {

                    StringToRGBColor(LlistaAlarmesFreq[i].Color, ref cb, true);
                    cb.SetLineWidth(0.01f);
                    cb.MoveTo(centerX, startYPieChart);
                    cb.LineTo(centerX + r * Math.Cos(currentPos), startYPieChart + r * Math.Sin(currentPos));

                    // Draw the pie slice
                    for (int j = 0; j < 100; j++)
                    {
                        // Angle step per point. Example: Percentatge 25 out of a total of 100
                        // turns by 2π · 0.25 / 100 per step, so the slice spans a quarter turn
                        // over 100 steps.
                        currentPos -= 2 * pi * ((LlistaAlarmesFreq[i].Percentatge) / percentatgetotal * 100 / 10000);
                        cb.LineTo(centerX + r * Math.Cos(currentPos), startYPieChart + r * Math.Sin(currentPos));
                    }

                    cb.ClosePathFillStroke();

                }

                // The white inner pass uses radius 75, so each coloured slice keeps an outer band
                // 20 points wide.
                r = 75;

                // Fill and stroke are set to white again on every iteration. After this loop cb is
                // left with white fill and white stroke.
                for (int i = 0; i < MaxValoresItems; i++)
                {

                    cb.SetRGBColorStroke(255, 255, 255);
                    cb.SetRGBColorFill(255, 255, 255);
                    cb.SetLineWidth(0.01f);
                    cb.MoveTo(centerX, startYPieChart);
                    cb.LineTo(centerX + r * Math.Cos(currentPos), startYPieChart + r * Math.Sin(currentPos));

                    // Draw the pie slice
                    for (int j = 0; j < 100; j++)
                    {
                        currentPos -= 2 * pi * ((LlistaAlarmesFreq[i].Percentatge) / percentatgetotal * 100 / 10000);
                        cb.LineTo(centerX + r * Math.Cos(currentPos), startYPieChart + r * Math.Sin(currentPos));
                    }

                    cb.ClosePathFillStroke();
                }
                // Moves the cursor to the bottom of this block. For higherTable = 150 that is 250
                // points below where the cursor stood before the table was built.
                startYPieChart -= (higherTable / 2 + 70);
                #endregion
            }
        }


        /// <summary>
        /// Does the same as AddDonutchart for warning statistics. The header uses InfoWarning, the
        /// ID column takes WarningId, and the total row counts the list passed in.
        /// </summary>
        public void AddDonutchartWarnings(List<Maquines.Maquina.EstadistiquesWarning> LlistaAlarmesFreq, iTextSharp.text.Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float startYPieChart, PdfContentByte cb, String titol, PdfWriter writer)
        {

            //percentatgetotal conté el resultat de la suma
            double percentatgetotal = LlistaAlarmesFreq.Sum(i => i.Percentatge);

            startYPieChart = AfegirNovaPaginaSiNecessaria(doc, startYPieChart, cb, DataInici, DataFinal, durationString, 250, writer);

            AfegirPeriode(cb, DataInici, DataFinal, startYPieChart, 582, 10, 0);
            AfegirTitol(cb, titol, 290, startYPieChart, 0);
            if (LlistaAlarmesFreq.Count() == 0)
            {
                AfegirRectangleExterior(cb, startYPieChart, 10, 210, 575, 230);
                startYPieChart -= 100;
                AfegirNotificacio(cb, 290, startYPieChart, 0);
                startYPieChart -= 150;
            }
            else
            {
                double r = 95;
                double currentPos = 0.0;
                double pi = 3.14159265358979;
                double centerX = 110;
                startYPieChart -= 100;
                PdfPTable table = new PdfPTable(3);
                PdfPCell c1 = new PdfPCell(new Phrase("ID"));
                PdfPCell c2 = new PdfPCell(new Phrase(Recursos.Idioma.InfoWarning));
                PdfPCell c3 = new PdfPCell(new Phrase("%"));
                c1.BackgroundColor = new BaseColor(220, 220, 220);
                c2.BackgroundColor = new BaseColor(220, 220, 220);
                c3.BackgroundColor = new BaseColor(220, 220, 220);
                table.TotalWidth = 350f;
                table.LockedWidth = true;
                float[] widths = new float[] { 50f, 250f, 50f};
                table.SetWidths(widths);
                table.AddCell(c1);
                table.AddCell(c2);
                table.AddCell(c3);
                // tell the table, how wide it is supposed to be.

                //double imatge
                double x = 228;
                //Afagim l'alçada de la taula
                float higherTable = 0;
                int MaxValoresItems = 7;

                if (MaxValoresItems > LlistaAlarmesFreq.Count())
                {
                    MaxValoresItems = LlistaAlarmesFreq.Count();
                }
                double y = startYPieChart + MaxValoresItems * 10 - 5;

                for (int i = 0; i < MaxValoresItems; i++)
                {
                    // The leading spaces push the ID towards the centre of the 50-point column,
                    // above the coloured dot drawn at x 228.
                    table.AddCell("      " + LlistaAlarmesFreq[i].WarningId);
                    
                   
                    if (LlistaAlarmesFreq[i].Descripcio != null)
                    {
                        table.AddCell(LlistaAlarmesFreq[i].Descripcio);
                    }
                    else
                    {
                        table.AddCell("");
                    }

                    table.AddCell(LlistaAlarmesFreq[i].Percentatge + " % (" + LlistaAlarmesFreq[i].Quantitat + ")");

                    StringToRGBColor(LlistaAlarmesFreq[i].Color, ref cb, true);
                    cb.Circle(x, y, 5);
                    cb.Fill();
                    cb.SetRGBColorFill(0, 0, 0);
                    y -= table.GetRowHeight(i + 1);
                    higherTable += table.GetRowHeight(i + 1);
                }
                var c = new PdfPCell(new Phrase(Recursos.Idioma.Total));
                c.BackgroundColor = new BaseColor(230, 230, 230);
                c.Colspan = 2;
                table.AddCell(c);
                // Counts the whole list, including entries beyond the 7 shown.
                c = new PdfPCell(new Phrase(LlistaAlarmesFreq.Count() + ""));
                c.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(c);

                higherTable += 25;


                #region pets de les alarmes sense descripció
                // Same rule as in AddDonutchart: 20 points below the last dot, shown only when 7
                // entries are listed.
                float yAltres = (float)y - 20;

                var idioma=Sessio.getLanguageCurrentUser();
                float correccio = 305;
                if (MaxValoresItems>=7)
                {
                    
                    if(idioma != "en")
                    {
                        correccio = 320;
                    }
                    AfegirTextAltres(cb, correccio, yAltres, 0);
                }
                higherTable = Math.Max(150, higherTable);

                table.WriteSelectedRows(0, -1, 220, startYPieChart + 10 * MaxValoresItems + 20, cb);
                AfegirRectangleExterior(cb, startYPieChart + 100, 10, 80 + higherTable, 575, 100 + higherTable);
                startYPieChart -= (higherTable / 2 - 70);

                for (int i = 0; i < MaxValoresItems; i++)
                {
                    StringToRGBColor(LlistaAlarmesFreq[i].Color, ref cb, true);

                    cb.SetLineWidth(0.01f);
                    cb.MoveTo(centerX, startYPieChart);
                    cb.LineTo(centerX + r * Math.Cos(currentPos), startYPieChart + r * Math.Sin(currentPos));

                    // Draw the pie slice
                    for (int j = 0; j < 100; j++)
                    {
                        currentPos -= 2 * pi * ((LlistaAlarmesFreq[i].Percentatge) / percentatgetotal * 100 / 10000);
                        cb.LineTo(centerX + r * Math.Cos(currentPos), startYPieChart + r * Math.Sin(currentPos));
                    }

                    cb.ClosePathFillStroke();

                }

                r = 75;

                for (int i = 0; i < MaxValoresItems; i++)
                {

                    cb.SetRGBColorStroke(255, 255, 255);
                    cb.SetRGBColorFill(255, 255, 255);
                    cb.SetLineWidth(0.01f);
                    cb.MoveTo(centerX, startYPieChart);
                    cb.LineTo(centerX + r * Math.Cos(currentPos), startYPieChart + r * Math.Sin(currentPos));

                    // Draw the pie slice
                    for (int j = 0; j < 100; j++)
                    {
                        currentPos -= 2 * pi * ((LlistaAlarmesFreq[i].Percentatge) / percentatgetotal * 100 / 10000);
                        cb.LineTo(centerX + r * Math.Cos(currentPos), startYPieChart + r * Math.Sin(currentPos));
                    }

                    cb.ClosePathFillStroke();
                }
                startYPieChart -= (higherTable / 2 + 70);
                #endregion
            }
        }
        #endregion
        /// <summary>
        /// Draws two rows of four semicircle gauges, performance, availability, quality and overall
        /// OEE, at x 100, 220, 340 and 460. The upper row shows oeeGeneral and the lower row
        /// oeeIntern, inside one frame under the title. It asks for 300 points of space and moves
        /// the cursor down 100 + 120 + 60 = 280 in all.
        /// </summary>
        public void AddOEEchart(ResultOEE oeeGeneral, ResultOEE oeeIntern, iTextSharp.text.Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float startYPieChart, PdfContentByte cb, PdfWriter writer)
        {
            startYPieChart = AfegirNovaPaginaSiNecessaria(doc, startYPieChart, cb, DataInici, DataFinal, durationString, 300, writer);
            AfegirRectangleExterior(cb, startYPieChart, 10, 240, 575, 260);
            AfegirPeriode(cb, DataInici, DataFinal, startYPieChart, 582, 10, 0);
            AfegirTitol(cb, Recursos.Idioma.GraficaOEE, 290, startYPieChart, 0);
        

            // Puts the first gauge row 100 points under the title line.
            startYPieChart -= 100;
            // Stroke colour is state on cb, so it is set before each AddSemiPiechart call. Red,
            // green, steel blue and gold mark the same measure in both rows.
            cb.SetRGBColorStroke(255, 0, 0);
            AddSemiPiechart(oeeGeneral.Rendiment, 100,startYPieChart, cb, Recursos.Idioma.Rendiment);
            cb.SetRGBColorStroke(0, 128, 0);
            AddSemiPiechart(oeeGeneral.Disponibilitat, 220, startYPieChart, cb, Recursos.Idioma.Disponibilitat);
            cb.SetRGBColorStroke(70, 130, 180);
            AddSemiPiechart(oeeGeneral.Qualitat, 340, startYPieChart, cb, Recursos.Idioma.Qualitat);
            cb.SetRGBColorStroke(255, 215, 0);
            AddSemiPiechart(oeeGeneral.General, 460, startYPieChart, cb, "OEE");

            // The second row sits 120 points below the first.
            startYPieChart -= 120;
            cb.SetRGBColorStroke(255, 0, 0);
            AddSemiPiechart(oeeIntern.Rendiment, 100, startYPieChart, cb, Recursos.Idioma.Rendiment);
            cb.SetRGBColorStroke(0, 128, 0);
            AddSemiPiechart(oeeIntern.Disponibilitat,220, startYPieChart, cb, Recursos.Idioma.Disponibilitat);
            cb.SetRGBColorStroke(70, 130, 180);
            AddSemiPiechart(oeeIntern.Qualitat, 340, startYPieChart, cb, Recursos.Idioma.Qualitat);
            cb.SetRGBColorStroke(255, 215, 0);
            AddSemiPiechart(oeeIntern.General, 460, startYPieChart, cb, "OEE");

            // The last drop of 60 leaves the cursor under the second row of gauges, ready for the
            // next block.
            startYPieChart -= 60;
        }

        /// <summary>
        /// Draws the same two gauge rows as the shorter overload, with a taller frame, then adds
        /// the totals table beneath them. The cursor drops 100 + 120 + 200 = 420. That is more than
        /// the 300 points passed to the page-break check.
        /// </summary>
        public void AddOEEchart(ResultOEE oeeGeneral, ResultOEE oeeIntern, iTextSharp.text.Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float startYPieChart, PdfContentByte cb, PdfWriter writer, int CaixesTotals, int TempsTotal, int rebutjats, bool SiCaixaNoProducte)
        {
            startYPieChart = AfegirNovaPaginaSiNecessaria(doc, startYPieChart, cb, DataInici, DataFinal, durationString, 300, writer);
            // The height arguments 300 and 320 (against 240 and 260 in the other overload) leave
            // room for the totals table.
            AfegirRectangleExterior(cb, startYPieChart, 10, 300, 575, 320);
            AfegirPeriode(cb, DataInici, DataFinal, startYPieChart, 582, 10, 0);
            AfegirTitol(cb, Recursos.Idioma.GraficaOEE, 290, startYPieChart, 0);
            startYPieChart -= 100;
            cb.SetRGBColorStroke(255, 0, 0);
            AddSemiPiechart(oeeGeneral.Rendiment, 100, startYPieChart, cb, Recursos.Idioma.Rendiment);
            cb.SetRGBColorStroke(0, 128, 0);
            AddSemiPiechart(oeeGeneral.Disponibilitat, 220, startYPieChart, cb, Recursos.Idioma.Disponibilitat);
            cb.SetRGBColorStroke(70, 130, 180);
            AddSemiPiechart(oeeGeneral.Qualitat, 340, startYPieChart, cb, Recursos.Idioma.Qualitat);
            cb.SetRGBColorStroke(255, 215, 0);
            AddSemiPiechart(oeeGeneral.General, 460,  startYPieChart, cb, "OEE");

            startYPieChart -= 120;
            cb.SetRGBColorStroke(255, 0, 0);
            AddSemiPiechart(oeeIntern.Rendiment,100, startYPieChart, cb, Recursos.Idioma.Rendiment);
            cb.SetRGBColorStroke(0, 128, 0);
            AddSemiPiechart(oeeIntern.Disponibilitat, 220, startYPieChart, cb, Recursos.Idioma.Disponibilitat);
            cb.SetRGBColorStroke(70, 130, 180);
            AddSemiPiechart(oeeIntern.Qualitat, 340, startYPieChart, cb, Recursos.Idioma.Qualitat);
            cb.SetRGBColorStroke(255, 215, 0);
            AddSemiPiechart(oeeIntern.General, 460, startYPieChart, cb, "OEE");

            // The table is placed relative to the second gauge row. It reads the cursor but does
            // not move it.
            AddOEEchartTable(ref startYPieChart, cb, SiCaixaNoProducte, CaixesTotals, TempsTotal, rebutjats);

            // Covers the lower gauges and the table under them, because AddOEEchartTable leaves
            // the cursor where it was.
            startYPieChart -= 200;
        }

        /// <summary>
        /// Writes a 500-point-wide, three-column table at x 40, 20 points below the cursor. It has
        /// a grey header spanning all columns and one row with produced count, total running time
        /// in minutes and rejected count. The cursor is passed by ref but left unchanged, so the
        /// caller has to move it.
        /// </summary>
        public void AddOEEchartTable(ref float startYPieChart, PdfContentByte cb, bool SiCaixaNoProducte, int CaixesTotals, int TempsTotal, int rebutjats)
        {
            PdfPTable table = new PdfPTable(3);
            PdfPCell c1 = new PdfPCell(new Phrase(Recursos.Idioma.TotalMaquina))
            {
                HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
            };
            c1.BackgroundColor = new BaseColor(220, 220, 220);
            c1.Colspan = 3;
            table.TotalWidth = 500f;

            table.LockedWidth = true;
            float[] widths = new float[] { 200f, 200f, 100f };
            table.SetWidths(widths);
            table.AddCell(c1);

            PdfPCell c2 = new PdfPCell();
            // SiCaixaNoProducte only picks the label, boxes produced or products produced. The
            // same CaixesTotals value is shown either way.
            if (SiCaixaNoProducte)
            {
                c2 = new PdfPCell(new Phrase(Recursos.Idioma.TotalCaixesProduides + " : " + CaixesTotals))
                {
                    HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
                };
            }
            else
            {
                c2 = new PdfPCell(new Phrase(Recursos.Idioma.TotalProductesProduits + " : " + CaixesTotals))
                {
                    HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
                };
            }
            table.AddCell(c2);
            // TempsTotal is printed as given, with "min" appended and no unit conversion.
            c2 = new PdfPCell(new Phrase(Recursos.Idioma.TempsTotalFuncionament + " : " + TempsTotal + "min"))
            {
                HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
            };
            table.AddCell(c2);
            c2 = new PdfPCell(new Phrase(Recursos.Idioma.Rebutjats + " : " + rebutjats))
            {
                HorizontalAlignment = 1 //0=Left, 1=Centre, 2=Right
            };
            table.AddCell(c2);

            // With widths 200, 200 and 100, the rejected count gets the narrowest column.
            table.WriteSelectedRows(0, -1, 40, startYPieChart - 20, cb);
        }
    }
}
