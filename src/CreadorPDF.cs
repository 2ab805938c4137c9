/*
 * Draws parts of a PDF report with iTextSharp onto a shared PdfContentByte and sends the finished
 * bytes to the browser as a download. Most drawing methods change the canvas's font, fill or
 * stroke settings and leave them changed, so a caller must set the color it needs before the next
 * step; AfegirNotificacio, for instance, leaves the fill red. The color helpers map an id or a
 * color string to RGB and either apply it to the canvas as stroke and fill, returning null, or
 * return it as a BaseColor, with light gray for unmapped ids. AddIndexWarnings uses
 * StringToRGBColor to draw a colored legend of warning ids, AfegirNovaPaginaSiNecessaria moves
 * drawing to a fresh page when the vertical cursor drops below a limit, and GuardarPDF writes the
 * final byte array to the HTTP response.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Web;
using static Recursos.Idioma;

namespace IoT_Web
{
    public partial class CreadorPDF
    {
        public List<Maquines.Maquina.EstatMaquina> LlistaEstats { get; set; }
        public List<Maquines.Maquina.EstatMaquina> LlistaEstatsVisio { get; set; }
        public List<Maquines.Maquina.EstatMaquina> LlistaEstatsRebutjador { get; set; }
        public List<Maquines.Maquina.EstatMaquina> LlistaEstatsProducte { get; set; }
        public List<Maquines.Maquina.Alarma> LlistaAlarmes { get; set; }
        public List<Maquines.Maquina.Warning> LlistaWarnings { get; set; }
        public List<Maquines.Maquina.EstadistiquesEstat> LlistaGrupEstats { get; set; }
        public List<Maquines.Maquina.EstadistiquesAlarma> LlistaAlarmesFreq { get; set; }
        public List<Maquines.Maquina.EstadistiquesWarning> LlistaWarningsFreq { get; set; }
        /// <summary>
        /// The data-annotations Key attribute marks Client as the identifying property for
        /// frameworks that read these annotations.
        /// </summary>
        [Key]
        public string Client { get; set; }
        public string DurationString { get; set; }
        public Maquines.Maquina.DadesGenerals DadesGenerals { get; set; }
        public List<Bases.EstadistiquesTaulaErrors> LlistaErrorPerProjecte { get; set; }

        /// <summary>
        /// Draws a legend of up to 18 warning ids in nine narrow columns of two entries each, with
        /// a filled circle in each entry's own color to the left of its id. Circles go straight
        /// onto cb as the loops run, and the nine tables holding the id text are written at the
        /// end, all with their tops at positionY + 35.
        /// </summary>
        public void AddIndexWarnings (float positionY, List<LlistaWarningsIndex> LlistaIndexAlarmes, PdfContentByte cb)
        {
            cb.SetRGBColorFill(0, 0, 0);
            // BaseFont.CreateFont() with no arguments gives iText's default Helvetica, which is
            // created again on every call here and in the other text helpers.
            cb.SetFontAndSize(BaseFont.CreateFont(), 8);
            // Width shared by all nine tables, whose left edges are placed 50 apart, from 35 to
            // 435, by the WriteSelectedRows calls at the end.
            float W = 120;
            float[] w = { W };

            PdfPTable table1 = new PdfPTable(1);
            // This empty cell becomes row 0 of every table, so the row for an entry is one past
            // its position within the column; that is why the loops read GetRowHeight(i + 1), (i -
            // 1), (i - 3) and so on.
            PdfPCell cell1 = new PdfPCell(new Phrase());
            cell1.BackgroundColor = new BaseColor(255, 255, 255);
            cell1.Border = 0;
            table1.DefaultCell.Border = 0;
            table1.TotalWidth = W;
            table1.LockedWidth = true;
            table1.SetWidths(w);
            table1.AddCell(cell1);

            PdfPTable table2 = new PdfPTable(1);
            PdfPCell cell2 = new PdfPCell(new Phrase());
            cell2.BackgroundColor = new BaseColor(255, 255, 255);
            cell2.Border = 0;
            table2.DefaultCell.Border = 0;
            table2.TotalWidth = W;
            table2.LockedWidth = true;
            table2.SetWidths(w);
            table2.AddCell(cell2);

            PdfPTable table3 = new PdfPTable(1);
            PdfPCell cell3 = new PdfPCell(new Phrase());
            cell3.BackgroundColor = new BaseColor(255, 255, 255);
            cell3.Border = 0;
            table3.DefaultCell.Border = 0;
            table3.TotalWidth = W;
            table3.LockedWidth = true;
            table3.SetWidths(w);
            table3.AddCell(cell3);

            PdfPTable table4 = new PdfPTable(1);
            PdfPCell cell4 = new PdfPCell(new Phrase());
            cell4.BackgroundColor = new BaseColor(255, 255, 255);
            cell4.Border = 0;
            table4.DefaultCell.Border = 0;
            table4.TotalWidth = W;
            table4.LockedWidth = true;
            table4.SetWidths(w);
            table4.AddCell(cell4);

            PdfPTable table5 = new PdfPTable(1);
            PdfPCell cell5 = new PdfPCell(new Phrase());
            cell5.BackgroundColor = new BaseColor(255, 255, 255);
            cell5.Border = 0;
            table5.DefaultCell.Border = 0;
            table5.TotalWidth = W;
            table5.LockedWidth = true;
            table5.SetWidths(w);
            table5.AddCell(cell5);

            PdfPTable table6 = new PdfPTable(1);
            PdfPCell cell6 = new PdfPCell(new Phrase());
            cell6.BackgroundColor = new BaseColor(255, 255, 255);
            cell6.Border = 0;
            table6.DefaultCell.Border = 0;
            table6.TotalWidth = W;
            table6.LockedWidth = true;
            table6.SetWidths(w);
            table6.AddCell(cell6);

            PdfPTable table7 = new PdfPTable(1);
            PdfPCell cell7 = new PdfPCell(new Phrase());
            cell7.BackgroundColor = new BaseColor(255, 255, 255);
            cell7.Border = 0;
            table7.DefaultCell.Border = 0;
            table7.TotalWidth = W;
            table7.LockedWidth = true;
            table7.SetWidths(w);
            table7.AddCell(cell7);

            PdfPTable table8 = new PdfPTable(1);
            PdfPCell cell8 = new PdfPCell(new Phrase());
            cell8.BackgroundColor = new BaseColor(255, 255, 255);
            cell8.Border = 0;
            table8.DefaultCell.Border = 0;
            table8.TotalWidth = W;
            table8.LockedWidth = true;
            table8.SetWidths(w);
            table8.AddCell(cell8);

            PdfPTable table9 = new PdfPTable(1);
            PdfPCell cell9 = new PdfPCell(new Phrase());
            cell9.BackgroundColor = new BaseColor(255, 255, 255);
            cell9.Border = 0;
            table9.DefaultCell.Border = 0;
            table9.TotalWidth = W;
            table9.LockedWidth = true;
            table9.SetWidths(w);
            table9.AddCell(cell9);

            // Circle centres sit 10 units right of their table's left edge (45 against 35, 95
            // against 85, and so on), inside the leading spaces of each label.
            int PosiXA = 45;
            int PosiXB = 95;
            int PosiXC = 145;
            int PosiXD = 195;
            int PosiXE = 245;
            int PosiXF = 295;
            int PosiXG = 345;
            int PosiXH = 395;
            int PosiXI = 445;

            // PosiY is the common top of all tables, while posicioY is a single running cursor
            // that keeps falling through every column and is never reset between them.
            float PosiY = positionY + 35;
            double posicioY = PosiY;
            // numIndex is the exclusive end index for the current column: column k takes entries
            // 2k and 2k + 1 when they exist, and entries past index 17 are never drawn. With 3
            // entries, column one gets 0 and 1, column two gets 2, and every later loop starts at
            // or above 3 and draws nothing.
            int numAlarmes = LlistaIndexAlarmes.Count();
            int numIndex = numAlarmes;
            if (numAlarmes >= 2)
            {
                numIndex = 2;
            }
            for (int i = 0; i < numIndex; i++)
            {
                // The six leading spaces keep the id text clear of the circle drawn at the left of
                // the entry.
                table1.AddCell("      " + LlistaIndexAlarmes[i].WarningId.ToString());
                // With color set to true the helper sets stroke and fill and returns null; a
                // string it cannot parse is swallowed and leaves the fill black from the previous
                // reset, and an unknown color name also yields black.
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                cb.Circle(PosiXA, posicioY - 10, 5);
                cb.Fill();
                // Fill goes back to black so the next circle's fallback and any text drawn
                // afterwards on cb are not tinted by this entry's color.
                cb.SetRGBColorFill(0, 0, 0);
                // Subtracts the height of the row just added, skipping the spacer row 0.
                posicioY = posicioY - table1.GetRowHeight(i + 1);
            }
            if (numAlarmes >= 4)
            {
                numIndex = 4;
            }
            else
            {
                numIndex = numAlarmes;
            }

            for (int i = 2; i < numIndex; i++)
            {
                table2.AddCell("      " + LlistaIndexAlarmes[i].WarningId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                // Because posicioY has already dropped by two row heights for the first column,
                // each column adds 32 more to its offset (-10, +22, +54 through +246). With
                // 16-unit rows the first circle here lands at PosiY - 32 + 22 = PosiY - 10, level
                // with column one.
                cb.Circle(PosiXB, posicioY + 22, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                posicioY = posicioY - table2.GetRowHeight(i - 1);
            }

            if (numAlarmes >= 6)
            {
                numIndex = 6;
            }
            else
            {
                numIndex = numAlarmes;
            }
            for (int i = 4; i < numIndex; i++)
            {
                table3.AddCell("      " + LlistaIndexAlarmes[i].WarningId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                cb.Circle(PosiXC, posicioY + 54, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                posicioY = posicioY - table3.GetRowHeight(i - 3);
            }

            if (numAlarmes >= 8)
            {
                numIndex = 8;
            }
            else
            {
                numIndex = numAlarmes;
            }
            for (int i = 6; i < numIndex; i++)
            {
                table4.AddCell("      " + LlistaIndexAlarmes[i].WarningId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                cb.Circle(PosiXD, posicioY + 86, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                posicioY = posicioY - table4.GetRowHeight(i - 5);
            }

            if (numAlarmes >= 10)
            {
                numIndex = 10;
            }
            else
            {
                numIndex = numAlarmes;
            }
            for (int i = 8; i < numIndex; i++)
            {
                table5.AddCell("      " + LlistaIndexAlarmes[i].WarningId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                cb.Circle(PosiXE, posicioY + 118, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                posicioY = posicioY - table5.GetRowHeight(i - 7);
            }

            if (numAlarmes >= 12)
            {
                numIndex = 12;
            }
            else
            {
                numIndex = numAlarmes;
            }
            for (int i = 10; i < numIndex; i++)
            {
                table6.AddCell("      " + LlistaIndexAlarmes[i].WarningId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                cb.Circle(PosiXF, posicioY + 150, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                posicioY = posicioY - table6.GetRowHeight(i - 9);
            }

            if (numAlarmes >= 14)
            {
                numIndex = 14;
            }
            else
            {
                numIndex = numAlarmes;
            }
            for (int i = 12; i < numIndex; i++)
            {
                table7.AddCell("      " + LlistaIndexAlarmes[i].WarningId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                cb.Circle(PosiXG, posicioY + 182, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                posicioY = posicioY - table7.GetRowHeight(i - 11);
            }

            if (numAlarmes >= 16)
            {
                numIndex = 16;
            }
            else
            {
                numIndex = numAlarmes;
            }
            for (int i = 14; i < numIndex; i++)
            {
                table8.AddCell("      " + LlistaIndexAlarmes[i].WarningId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                cb.Circle(PosiXH, posicioY + 214, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                posicioY = posicioY - table8.GetRowHeight(i - 13);
            }

            if (numAlarmes >= 18)
            {
                numIndex = 18;
            }
            else
            {
                numIndex = numAlarmes;
            }
            for (int i = 16; i < numIndex; i++)
            {
                table9.AddCell("      " + LlistaIndexAlarmes[i].WarningId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                cb.Circle(PosiXI, posicioY + 246, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                posicioY = posicioY - table9.GetRowHeight(i - 15);
            }

            // Row range 0 to -1 writes every row of each table, with the table's top-left corner
            // at the given x and PosiY.
            table1.WriteSelectedRows(0, -1, 35, PosiY, cb);
            table2.WriteSelectedRows(0, -1, 85, PosiY, cb);
            table3.WriteSelectedRows(0, -1, 135, PosiY, cb);
            table4.WriteSelectedRows(0, -1, 185, PosiY, cb);
            table5.WriteSelectedRows(0, -1, 235, PosiY, cb);
            table6.WriteSelectedRows(0, -1, 285, PosiY, cb);
            table7.WriteSelectedRows(0, -1, 335, PosiY, cb);
            table8.WriteSelectedRows(0, -1, 385, PosiY, cb);
            table9.WriteSelectedRows(0, -1, 435, PosiY, cb);
        }

        /// <summary>
        /// Splits the span from fromDate to toDate into consecutive slices of equal length and
        /// returns each slice as a from/to pair.
        /// </summary>
        public static List<DateTimePair> GetDateTimePairs(DateTime fromDate, DateTime toDate, int parts)
        {
            TimeSpan monthCovered = toDate - fromDate;
            // Slice length is the total ticks divided by parts with integer division, so it is
            // truncated; parts of zero throws DivideByZeroException.
            TimeSpan dayForMonth = new TimeSpan(monthCovered.Ticks / parts);
            var dateTimePairs = new List<DateTimePair>();

            // Slices are added while their start is before toDate. If the span divides exactly
            // there are exactly parts pairs and the last ends on toDate; with a 10-tick span and 3
            // parts the slice is 3 ticks, giving 0–3, 3–6, 6–9 and 9–12, four pairs with the last
            // ending past toDate. A fromDate at or after toDate returns an empty list.
            for (DateTime dt = fromDate; dt < toDate;)
            {
                DateTime curFromDate = dt;
                DateTime curToDate = dt + dayForMonth;

                dt = dt + dayForMonth;
                dateTimePairs.Add(new DateTimePair { FromDateTime = curFromDate, ToDateTime = curToDate });
            }
            return dateTimePairs;
        }

        /// <summary>
        /// Sends doc as a PDF file download in the current HTTP response and then ends the
        /// response.
        /// </summary>
        public void GuardarPDF(byte[] doc, string Nom, string Inici, string Fi)
        {
            // Despite the names, FiFormatat holds the start text and IniciFormatat the end text,
            // so the file name lists start then end; slashes and colons from the date strings
            // become hyphens so they cannot break the file name.
            string FiFormatat = Inici.Replace("/", "-").Replace(":", "-");
            string IniciFormatat = Fi.Replace("/", "-").Replace(":", "-");
            // Clearing first discards anything already buffered so the body holds only the PDF
            // bytes.
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/pdf";
            // Informe is a localized string brought in by the static import of Recursos.Idioma and
            // starts the file name.
            HttpContext.Current.Response.AddHeader("content-disposition", "attachment;filename=" + Informe + "_" + Nom + "_" + FiFormatat + "_" + IniciFormatat + ".pdf");
            HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            HttpContext.Current.Response.BinaryWrite(doc);
            // Response.End stops further processing of the request, so code in the caller after
            // GuardarPDF does not run.
            HttpContext.Current.Response.End();
        }

        /// <summary>
        /// Maps alarm ids 0 to 5 to fixed colors. With color true it sets both stroke and fill on
        /// cb and returns null; with color false it returns the color and leaves cb alone. Any
        /// other id returns light gray (220, 220, 220) whatever color is, and cb is not touched.
        /// </summary>
        public BaseColor RGBColorAlarmes(int Id, ref PdfContentByte cb, bool color)
        {

            if (Id.Equals(0)) { if (color) { cb.SetRGBColorStroke(248, 177, 149); cb.SetRGBColorFill(248, 177, 149); return null; } else return new BaseColor(248, 177, 149); }
            else if (Id.Equals(1)) { if (color) { cb.SetRGBColorStroke(246, 114, 128); cb.SetRGBColorFill(246, 114, 128); return null; } else return new BaseColor(246, 114, 128); }
            else if (Id.Equals(2)) { if (color) { cb.SetRGBColorStroke(192, 108, 132); cb.SetRGBColorFill(192, 108, 132); return null; } else return new BaseColor(192, 108, 132); }
            else if (Id.Equals(3)) { if (color) { cb.SetRGBColorStroke(108, 91, 123); cb.SetRGBColorFill(108, 91, 123); return null; } else return new BaseColor(108, 91, 123); }
            else if (Id.Equals(4)) { if (color) { cb.SetRGBColorStroke(53, 92, 125); cb.SetRGBColorFill(53, 92, 125); return null; } else return new BaseColor(53, 92, 125); }
            else if (Id.Equals(5)) { if (color) { cb.SetRGBColorStroke(220, 236, 210); cb.SetRGBColorFill(220, 236, 210); return null; } else return new BaseColor(220, 236, 210); }
            else return new BaseColor(220, 220, 220);
        }

        public BaseColor StringToRGBColor(string ColorName, ref PdfContentByte cb, bool color)
        {
            try
            {
                // A leading # means hex form: the next six characters are read as red, green and
                // blue pairs, so "#FF8000" gives 255, 128, 0, and any characters after the sixth
                // are ignored.
                if (ColorName.Substring(0, 1) == "#")
                {
                    int diameterFIB = Int32.Parse(ColorName.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
                    int diameterCable = Int32.Parse(ColorName.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
                    int diameterMangueta = Int32.Parse(ColorName.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);

                    if (color) { cb.SetRGBColorStroke(diameterFIB, diameterCable, diameterMangueta); cb.SetRGBColorFill(diameterFIB, diameterCable, diameterMangueta); return null; }
                    else return new BaseColor(diameterFIB, diameterCable, diameterMangueta);

                }
                else
                { 
                // Any string without a leading # is looked up as a known color name such as "Red";
                // an unknown name gives a Color whose components are all zero, so black, and alpha
                // is never used.
                Color col = Color.FromName(ColorName);
                if (color) { cb.SetRGBColorStroke(col.R, col.G, col.B); cb.SetRGBColorFill(col.R, col.G, col.B); return null; }
                else return new BaseColor(col.R, col.G, col.B);
                   
                }
            }
            catch (Exception)
            {
                // Null, empty or too-short strings and bad hex digits all end here. With color
                // true null is returned both on success and on failure, so only with color false
                // does null signal a bad string.
                return null;
            }
        }
        /// <summary>
        /// Same contract as RGBColorAlarmes, with its own color table for state ids 0 to 17 and
        /// light gray for any other id.
        /// </summary>
        public BaseColor RGBColorStateId(int Id, ref PdfContentByte cb, bool color)
        {

            if (Id.Equals(0)) { if (color) { cb.SetRGBColorStroke(128, 0, 128); cb.SetRGBColorFill(128, 0, 128); return null; } else return new BaseColor(128, 0, 128); }
            else if (Id.Equals(1)) { if (color) { cb.SetRGBColorStroke(255, 165, 0); cb.SetRGBColorFill(255, 165, 0); return null; } else return new BaseColor(255, 165, 0); }
            else if (Id.Equals(2)) { if (color) { cb.SetRGBColorStroke(0, 0, 255); cb.SetRGBColorFill(0, 0, 255); return null; } else return new BaseColor(0, 0, 255); }
            else if (Id.Equals(3)) { if (color) { cb.SetRGBColorStroke(98, 100, 68); cb.SetRGBColorFill(98, 100, 68); return null; } else return new BaseColor(98, 100, 68); }
            else if (Id.Equals(4)) { if (color) { cb.SetRGBColorStroke(166, 254, 142); cb.SetRGBColorFill(166, 254, 142); return null; } else return new BaseColor(166, 254, 142); }
            else if (Id.Equals(5)) { if (color) { cb.SetRGBColorStroke(191, 205, 3); cb.SetRGBColorFill(191, 205, 3); return null; } else return new BaseColor(191, 205, 3); }
            else if (Id.Equals(6)) { if (color) { cb.SetRGBColorStroke(0, 128, 0); cb.SetRGBColorFill(0, 128, 0); return null; } else return new BaseColor(0, 128, 0); }
            else if (Id.Equals(7)) { if (color) { cb.SetRGBColorStroke(100, 75, 87); cb.SetRGBColorFill(100, 75, 87); return null; } else return new BaseColor(100, 75, 87); }
            else if (Id.Equals(8)) { if (color) { cb.SetRGBColorStroke(76, 99, 99); cb.SetRGBColorFill(76, 99, 99); return null; } else return new BaseColor(76, 99, 99); }
            else if (Id.Equals(9)) { if (color) { cb.SetRGBColorStroke(255, 0, 0); cb.SetRGBColorFill(255, 0, 0); return null; } else return new BaseColor(255, 0, 0); }
            else if (Id.Equals(10)) { if (color) { cb.SetRGBColorStroke(188, 252, 214); cb.SetRGBColorFill(188, 252, 214); return null; } else return new BaseColor(188, 252, 214); }
            else if (Id.Equals(11)) { if (color) { cb.SetRGBColorStroke(59, 79, 100); cb.SetRGBColorFill(59, 79, 100); return null; } else return new BaseColor(59, 79, 100); }
            else if (Id.Equals(12)) { if (color) { cb.SetRGBColorStroke(98, 100, 9); cb.SetRGBColorFill(98, 100, 9); return null; } else return new BaseColor(98, 100, 9); }
            else if (Id.Equals(13)) { if (color) { cb.SetRGBColorStroke(253, 168, 137); cb.SetRGBColorFill(253, 168, 137); return null; } else return new BaseColor(253, 168, 137); }
            else if (Id.Equals(14)) { if (color) { cb.SetRGBColorStroke(19, 252, 187); cb.SetRGBColorFill(219, 252, 187); return null; } else return new BaseColor(19, 252, 187); }
            else if (Id.Equals(15)) { if (color) { cb.SetRGBColorStroke(247, 254, 247); cb.SetRGBColorFill(247, 254, 247); return null; } else return new BaseColor(247, 254, 247); }
            else if (Id.Equals(16)) { if (color) { cb.SetRGBColorStroke(235, 166, 255); cb.SetRGBColorFill(235, 166, 255); return null; } else return new BaseColor(235, 166, 255); }
            else if (Id.Equals(17)) { if (color) { cb.SetRGBColorStroke(255, 255, 0); cb.SetRGBColorFill(255, 255, 0); return null; } else return new BaseColor(255, 255, 0); }
            else return new BaseColor(220, 220, 220);
        }

        /// <summary>
        /// Same contract for ids 0 to 3, where ids 1 and 3 share pure red; any other id returns
        /// light gray.
        /// </summary>
        public BaseColor RGBColorVisio(int Id, ref PdfContentByte cb, bool color)
        {

            if (Id.Equals(0)) { if (color) { cb.SetRGBColorStroke(128, 0, 128); cb.SetRGBColorFill(128, 0, 128); return null; } else return new BaseColor(128, 0, 128); }
            else if (Id.Equals(1)) { if (color) { cb.SetRGBColorStroke(255, 0, 0); cb.SetRGBColorFill(255, 0, 0); return null; } else return new BaseColor(255, 0, 0); }
            else if (Id.Equals(2)) { if (color) { cb.SetRGBColorStroke(38, 139, 34); cb.SetRGBColorFill(38, 139, 34); return null; } else return new BaseColor(38, 139, 34); }
            else if (Id.Equals(3)) { if (color) { cb.SetRGBColorStroke(255, 0, 0); cb.SetRGBColorFill(255, 0, 0); return null; } else return new BaseColor(255, 0, 0); }
            else return new BaseColor(220, 220, 220);
        }

        /// <summary>
        /// PDF coordinates grow upward, so a positionY below valorMin means drawing has reached the
        /// bottom. In that case it starts a new page, calls AddLogoText with the report period and
        /// duration, and returns 750 as the new cursor. For example, with valorMin 100 a positionY
        /// of 90 returns 750, while 120 comes back unchanged; callers must use the returned value.
        /// </summary>
        public float AfegirNovaPaginaSiNecessaria(Document doc, float positionY, PdfContentByte cb, DateTime DataInici, DateTime DataFinal, string durationString, int valorMin, PdfWriter writer)
        {
            if (positionY < valorMin)
            {
                doc.NewPage();
                AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
                positionY = 750;
            }
            return positionY;
        }

        /// <summary>
        /// Strokes a black outline one unit wide with its lower-left corner at (x, positionY - y),
        /// leaving black stroke and that line width set on cb.
        /// </summary>
        public void AfegirRectangleExterior(PdfContentByte cb, float positionY, float x, float y, float w, float h)
        {
            cb.SetRGBColorStroke(0, 0, 0);
            cb.SetLineWidth(1);
            cb.Rectangle(x, positionY - y, w, h);
            cb.Stroke();
        }

        /// <summary>
        /// Writes one table-of-contents line through AfegirText at x 80 and size 12, then calls
        /// AfegirReferenciaPagina with the localized page label plus numPagina and AfegirSaltLinia.
        /// </summary>
        public void AfegirIndex(PdfContentByte cb, Document doc, string text, ref float positionY, int numPagina, PdfWriter writer)
        {
            AfegirText(cb, 12, text, 80, positionY, 0);
            AfegirReferenciaPagina(doc, Recursos.Idioma.Pagina + " " + numPagina, numPagina, writer);
            AfegirSaltLinia(doc);
            // positionY is passed by ref so each call moves the caller's cursor 33 units down,
            // ready for the next entry.
            positionY = positionY - 33;
        }

        public void AfegirPeriode(PdfContentByte cb, DateTime DataInici, DateTime DataFinal, float positionY, float x, float y, float rotation)
        {
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetFontAndSize(BaseFont.CreateFont(), 8);
            cb.BeginText();
            // Alignment 2 right-aligns the text so it ends at x; both dates use DateTime's default
            // format for the current culture.
            cb.ShowTextAligned(2, "[" + DataInici + " - " + DataFinal + "]", x, positionY + y, rotation);
            cb.EndText();
        }

        public void AfegirTitol(PdfContentByte cb, string text, float x, float y, float rotation)
        {
            cb.SetFontAndSize(BaseFont.CreateFont(), 16);
            cb.BeginText();
            // Alignment 1 centres the text on x. Convert.ToInt32 rounds x to the nearest integer,
            // with halves going to the even one, and the current fill color is used because none
            // is set here.
            cb.ShowTextAligned(1, text, Convert.ToInt32(x), y, rotation);
            cb.EndText();
        }

        /// <summary>
        /// Centres the localized AltresGrup text after an asterisk, at size 10 and in the current
        /// fill color.
        /// </summary>
        public void AfegirTextAltres(PdfContentByte cb, float x, float y, float rotation)
        {
            cb.SetFontAndSize(BaseFont.CreateFont(), 10);
            cb.BeginText();
            string text = "*" + Recursos.Idioma.AltresGrup;
            cb.ShowTextAligned(1, text, Convert.ToInt32(x), y, rotation);
            cb.EndText();
        }

        /// <summary>
        /// Same as AfegirTitol but at size 14.
        /// </summary>
        public void AfegirTitolSmall(PdfContentByte cb, string text, float x, float y, float rotation)
        {
            cb.SetFontAndSize(BaseFont.CreateFont(), 14);
            cb.BeginText();
            cb.ShowTextAligned(1, text, Convert.ToInt32(x), y, rotation);
            cb.EndText();
        }

        public void AfegirNomsIndex(PdfContentByte cb, string text, double x, double y, float rotation)
        {
            cb.SetFontAndSize(BaseFont.CreateFont(), 9);
            cb.BeginText();
            // The names are swapped on both sides, so the effect is still x across and y up; x is
            // rounded to an integer, y is narrowed to float, and the text is left-aligned at size
            // 9.
            float aX = (float)y;
            float aY = (float)x;
            cb.ShowTextAligned(0, text, Convert.ToInt32(aY), aX, rotation);
            cb.EndText();
        }

        /// <summary>
        /// Centres the localized SenseDadesInterval message in red at size 16 and leaves both fill
        /// and stroke red on cb afterwards.
        /// </summary>
        public void AfegirNotificacio(PdfContentByte cb, float x, float y, float rotation)
        {
            cb.SetRGBColorFill(255, 0, 0);
            cb.SetRGBColorStroke(255, 0, 0);
            cb.SetFontAndSize(BaseFont.CreateFont(), 16);
            cb.BeginText();
            cb.ShowTextAligned(1, Recursos.Idioma.SenseDadesInterval, Convert.ToInt32(x), y, rotation);
            cb.EndText();
        }

        /// <summary>
        /// Fills the rectangle with whatever fill color is current on cb and draws no outline,
        /// unlike AfegirRectangleExterior, which only strokes.
        /// </summary>
        public void DibuixarRectangleExterior(PdfContentByte cb, double x, double y, double w, double h)
        {
            cb.Rectangle(x, y, w, h);
            cb.Fill();
        }
    }
}
