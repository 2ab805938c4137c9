/*
 * Draws colour-keyed legends onto a PDF canvas with iTextSharp: a filled dot beside each entry's
 * label, laid out in columns side by side below a given vertical position. Each method builds one
 * single-column PdfPTable per column, seeds it with a blank first row, and adds one cell per
 * entry. After each cell it reads back that row's height and lowers a shared y cursor by it, so
 * each dot is drawn level with its row. The cursor is never reset between columns, so every column
 * after the first adds a fixed upward offset to undo the earlier columns' descent. The tables are
 * written to the canvas only at the end, with all their tops at positionY + 35.
 */
using IoT_Web.Maquines;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IoT_Web
{
    public partial class CreadorPDF
    {
        /// <summary>
        /// Draws a product legend under a small title: up to 20 products, four per column in five
        /// columns. The list passed in is filtered and its names truncated in place, so the caller
        /// sees those changes afterwards. Labels are drawn straight onto the canvas by
        /// AfegirNomsIndex. The table cells hold only blanks, and their row heights set the
        /// vertical step.
        /// </summary>
        public void AddIndexSKU(float positionY, List<LlistaSKUIndex> LlistaProductes, PdfContentByte cb)
        {
            // Black fill and the default base font at 8 points are the canvas state the drawing
            // below starts from.
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetFontAndSize(BaseFont.CreateFont(), 8);
            // Longer names are cut to their first 17 characters; a 25-character name keeps
            // characters 0 to 16.
            int MaxNameChars = 17;
            string titulo = Recursos.Idioma.Index;
            float[] wGrafEstaticsPie = { 50 };
            // The title sits 10 points above the column tops, which are at positionY + 35.
            AfegirTitolSmall(cb, titulo, 75, positionY + 45, 0);
            ////COLUMNA 1
            PdfPTable GrafEstadistiquesPieDef1 = new PdfPTable(1);
            // This empty, borderless cell becomes row 0 of the table. WriteSelectedRows below
            // starts at row 1, so this row is never written, and the row indexes used for the
            // heights are offset by one.
            PdfPCell c111 = new PdfPCell(new Phrase());
            c111.BackgroundColor = new BaseColor(255, 255, 255);
            c111.Border = 0;
            GrafEstadistiquesPieDef1.DefaultCell.Border = 0;
            // iTextSharp reports every row height as 0 while a table has no total width. Setting
            // and locking the width here is what makes GetRowHeight return real heights; without
            // it all dots of a column would land on one spot.
            GrafEstadistiquesPieDef1.TotalWidth = 180f;
            GrafEstadistiquesPieDef1.LockedWidth = true;
            // One relative width for the single column; with LockedWidth the column takes the full
            // 180 points.
            GrafEstadistiquesPieDef1.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef1.AddCell(c111);
            ///////COLUMNA 2
            PdfPTable GrafEstadistiquesPieDef2 = new PdfPTable(1);
            PdfPCell c222 = new PdfPCell(new Phrase());
            c222.BackgroundColor = new BaseColor(255, 255, 255);
            c222.Border = 0;
            GrafEstadistiquesPieDef2.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef2.TotalWidth = 180f;
            GrafEstadistiquesPieDef2.LockedWidth = true;
            GrafEstadistiquesPieDef2.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef2.AddCell(c222);
            ///COLUMNA 3
            PdfPTable GrafEstadistiquesPieDef3 = new PdfPTable(1);
            PdfPCell c333 = new PdfPCell(new Phrase());
            c333.BackgroundColor = new BaseColor(255, 255, 255);
            c333.Border = 0;
            GrafEstadistiquesPieDef3.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef3.TotalWidth = 180f;
            GrafEstadistiquesPieDef3.LockedWidth = true;
            GrafEstadistiquesPieDef3.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef3.AddCell(c333);
            ////COLUMNA 4
            PdfPTable GrafEstadistiquesPieDef4 = new PdfPTable(1);
            PdfPCell c444 = new PdfPCell(new Phrase());
            c444.BackgroundColor = new BaseColor(255, 255, 255);
            c444.Border = 0;
            GrafEstadistiquesPieDef4.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef4.TotalWidth = 180f;
            GrafEstadistiquesPieDef4.LockedWidth = true;
            GrafEstadistiquesPieDef4.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef4.AddCell(c444);
            //////COLUMNA 5
            PdfPTable GrafEstadistiquesPieDef5 = new PdfPTable(1);
            PdfPCell c555 = new PdfPCell(new Phrase());
            c555.BackgroundColor = new BaseColor(255, 255, 255);
            c555.Border = 0;
            GrafEstadistiquesPieDef5.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef5.TotalWidth = 180f;
            GrafEstadistiquesPieDef5.LockedWidth = true;
            GrafEstadistiquesPieDef5.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef5.AddCell(c555);

            // X of each column's dots, 110 points apart; each table is written 10 points left of
            // its dots.
            double x1Grup = 20; double x2Grup = 130; double x3Grup = 240; double x4Grup = 350; double x5Grup = 460;
            // Shared vertical cursor, starting at the same top as the tables. It is lowered by
            // every row added and carries over from one column to the next.
            double y1Grup = positionY + 35;
            // Entries named "-" or "0", or with a quantity of zero or below, are removed from the
            // list itself. After a removal i steps back so the element that slid into slot i is
            // checked too. Every NomProducte must be non-null, since Equals is called on it.
            for (int i = 0; i < LlistaProductes.Count(); i++)
            {
                if (LlistaProductes[i].NomProducte.Equals("-") || LlistaProductes[i].NomProducte.Equals("0") || LlistaProductes[i].Quantitat <= 0) { LlistaProductes.Remove(LlistaProductes[i]); i--; }
                else if (LlistaProductes[i].NomProducte.Length > MaxNameChars) { LlistaProductes[i].NomProducte = LlistaProductes[i].NomProducte.Substring(0, MaxNameChars); }
            }
            // Counted after filtering, so removed entries leave no gap in the columns.
            int nprod = LlistaProductes.Count();
            // forLimit is the exclusive end index for each column: min(nprod, 4), then min(nprod,
            // 8), 12, 16 and 20. With 6 products, column 1 takes indices 0 to 3 and column 2 takes
            // 4 and 5. Columns 3 to 5 run no iterations because their start index is past
            // forLimit. Products from index 20 onward are not drawn.
            int forLimit = 1;
            if (nprod >= 4) { forLimit = 4; }
            else { forLimit = nprod; }
            for (int i = 0; i < forLimit; i++)
            {
                // Adding the blank cell first creates row i + 1, so its height can be read at the
                // end of this iteration.
                GrafEstadistiquesPieDef1.AddCell("      ");
                // StringToRGBColor receives the entry's Color and the canvas before the dot is
                // filled. The fill is then set back to black so the name drawn next is black.
                StringToRGBColor(LlistaProductes[i].Color, ref cb, true);
                // Dot of radius 4, 7 points below the cursor; the name starts 6 points to the
                // right and 3 points lower.
                cb.Circle(x1Grup, y1Grup - 7, 4);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                AfegirNomsIndex(cb, LlistaProductes[i].NomProducte, x1Grup + 6, y1Grup - 10, 0f);
                // Row i + 1 is the row just added (row 0 is the blank seed), so the cursor drops
                // by exactly this entry's height.
                y1Grup -= GrafEstadistiquesPieDef1.GetRowHeight(i + 1);
            }

            if (nprod >= 8) { forLimit = 8; }
            else { forLimit = nprod; }
            for (int i = 4; i < forLimit; i++)
            {
                GrafEstadistiquesPieDef2.AddCell("      ");
                StringToRGBColor(LlistaProductes[i].Color, ref cb, true);
                // The cursor is now below column 1's four rows. Using +58 here instead of −7 lifts
                // the dot back up by 65 points. It lines up with column 1's first dot only when
                // those four rows total 65 points.
                cb.Circle(x2Grup, y1Grup + 58, 4);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                AfegirNomsIndex(cb, LlistaProductes[i].NomProducte, x2Grup + 6, y1Grup + 55, 0f);
                // i − 3 maps index 4 to row 1, the row just added to this table.
                y1Grup -= GrafEstadistiquesPieDef2.GetRowHeight(i - 3);
            }

            if (nprod >= 12) { forLimit = 12; }
            else { forLimit = nprod; }
            for (int i = 8; i < forLimit; i++)
            {
                GrafEstadistiquesPieDef3.AddCell("      ");
                StringToRGBColor(LlistaProductes[i].Color, ref cb, true);
                // Offset +123 is 65 above column 2's +58, undoing that column's four rows.
                cb.Circle(x3Grup, y1Grup + 123, 4);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                AfegirNomsIndex(cb, LlistaProductes[i].NomProducte, x3Grup + 6, y1Grup + 120, 0f);
                y1Grup -= GrafEstadistiquesPieDef3.GetRowHeight(i - 7);
            }

            if (nprod >= 16) { forLimit = 16; }
            else { forLimit = nprod; }
            for (int i = 12; i < forLimit; i++)
            {
                GrafEstadistiquesPieDef4.AddCell("      ");
                StringToRGBColor(LlistaProductes[i].Color, ref cb, true);
                cb.Circle(x4Grup, y1Grup + 188, 4);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                AfegirNomsIndex(cb, LlistaProductes[i].NomProducte, x4Grup + 6, y1Grup + 185, 0f);
                y1Grup -= GrafEstadistiquesPieDef4.GetRowHeight(i - 11);
            }

            if (nprod >= 20) { forLimit = 20; }
            else { forLimit = nprod; }
            for (int i = 16; i < forLimit; i++)
            {
                GrafEstadistiquesPieDef5.AddCell("      ");
                StringToRGBColor(LlistaProductes[i].Color, ref cb, true);
                // +253 = −7 + 4 × 65: four earlier columns of four rows each, at 65 points a
                // column.
                cb.Circle(x5Grup, y1Grup + 253, 4);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                AfegirNomsIndex(cb, LlistaProductes[i].NomProducte, x5Grup + 6, y1Grup + 250, 0f);
                y1Grup -= GrafEstadistiquesPieDef5.GetRowHeight(i - 15);
            }


            // Rows 1 to the last (−1) are written with their tops at positionY + 35, skipping the
            // seed row. This runs after all the dots and names are drawn, so the table content is
            // painted over them on the canvas.
            GrafEstadistiquesPieDef1.WriteSelectedRows(1, -1, 10, positionY + 35, cb);
            GrafEstadistiquesPieDef2.WriteSelectedRows(1, -1, 120, positionY + 35, cb);
            GrafEstadistiquesPieDef3.WriteSelectedRows(1, -1, 230, positionY + 35, cb);
            GrafEstadistiquesPieDef4.WriteSelectedRows(1, -1, 340, positionY + 35, cb);
            GrafEstadistiquesPieDef5.WriteSelectedRows(1, -1, 450, positionY + 35, cb);
        }

        /// <summary>
        /// Draws a state legend with no title. The first three columns take two states each, and
        /// the fourth takes every state from index 6 onward with no upper cap. The label text goes
        /// into the table cells, preceded by six spaces, and the dot is drawn 10 points in from
        /// each table's left edge. The list is only read: no entry is removed or shortened.
        /// </summary>
        public void AddIndexEstatId(float positionY, List<Maquina.EstadistiquesEstat> LlistaGrupEstats, PdfContentByte cb)
        {
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetFontAndSize(BaseFont.CreateFont(), 8);
            // Each column is 130 points wide, and the tables are written 125 points apart.
            float[] wGrafEstaticsPie = { 130 };
            //COLUMNA 1
            PdfPTable GrafEstadistiquesPieDef1 = new PdfPTable(1);
            // Seed row 0 for this table. Unlike in AddIndexSKU it is written too, since
            // WriteSelectedRows starts at 0 here.
            PdfPCell c111 = new PdfPCell(new Phrase());
            c111.BackgroundColor = new BaseColor(255, 255, 255);
            c111.Border = 0;
            GrafEstadistiquesPieDef1.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef1.TotalWidth = 130f;
            GrafEstadistiquesPieDef1.LockedWidth = true;
            GrafEstadistiquesPieDef1.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef1.AddCell(c111);
            ////COLUMNA 2
            PdfPTable GrafEstadistiquesPieDef2 = new PdfPTable(1);
            PdfPCell c222 = new PdfPCell(new Phrase());
            c222.BackgroundColor = new BaseColor(255, 255, 255);
            c222.Border = 0;
            GrafEstadistiquesPieDef2.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef2.TotalWidth = 130f;
            GrafEstadistiquesPieDef2.LockedWidth = true;
            GrafEstadistiquesPieDef2.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef2.AddCell(c222);
            ////COLUMNA 3
            PdfPTable GrafEstadistiquesPieDef3 = new PdfPTable(1);
            PdfPCell c333 = new PdfPCell(new Phrase());
            c333.BackgroundColor = new BaseColor(255, 255, 255);
            c333.Border = 0;
            GrafEstadistiquesPieDef3.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef3.TotalWidth = 130f;
            GrafEstadistiquesPieDef3.LockedWidth = true;
            GrafEstadistiquesPieDef3.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef3.AddCell(c333);
            ////COLUMNA 4
            PdfPTable GrafEstadistiquesPieDef4 = new PdfPTable(1);
            PdfPCell c444 = new PdfPCell(new Phrase());
            c444.BackgroundColor = new BaseColor(255, 255, 255);
            c444.Border = 0;
            GrafEstadistiquesPieDef4.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef4.TotalWidth = 130f;
            GrafEstadistiquesPieDef4.LockedWidth = true;
            GrafEstadistiquesPieDef4.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef4.AddCell(c444);

            // X of each column's dots, 125 points apart.
            double x1Grup = 45; double x2Grup = 170; double x3Grup = 295; double x4Grup = 420;
            double y1Grup = positionY + 35;
            int nEstats = LlistaGrupEstats.Count();
            int forLimit = 1;
            // Same min(count, limit) pattern in steps of 2. With 5 states, column 1 gets indices 0
            // and 1, column 2 gets 2 and 3, and column 3 gets 4. An empty list adds no rows, so
            // only the four seed rows are written.
            if (nEstats >= 2) { forLimit = 2; }
            else { forLimit = nEstats; }
            for (int i = 0; i < forLimit; i++)
            {
                // The table cell carries the state text itself, so its row height depends on that
                // text and the cell width.
                GrafEstadistiquesPieDef1.AddCell("      " + LlistaGrupEstats[i].Estat);
                StringToRGBColor(LlistaGrupEstats[i].Color, ref cb, true);
                // Dot of radius 5, 10 points below the cursor.
                cb.Circle(x1Grup, y1Grup - 10, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                // Row i + 1 is the row just added, so the cursor drops by this entry's row height.
                y1Grup -= GrafEstadistiquesPieDef1.GetRowHeight(i + 1);
            }

            if (nEstats >= 4) { forLimit = 4; }
            else { forLimit = nEstats; }
            for (int i = 2; i < forLimit; i++)
            {
                GrafEstadistiquesPieDef2.AddCell("      " + LlistaGrupEstats[i].Estat);
                StringToRGBColor(LlistaGrupEstats[i].Color, ref cb, true);
                // +22 instead of −10 lifts the dot 32 points. This matches column 1's descent only
                // when its two rows total 32 points. The offset grows by 32 per column: +54, then
                // +86.
                cb.Circle(x2Grup, y1Grup + 22, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                y1Grup -= GrafEstadistiquesPieDef2.GetRowHeight(i - 1);
            }

            if (nEstats >= 6) { forLimit = 6; }
            else { forLimit = nEstats; }
            for (int i = 4; i < forLimit; i++)
            {
                GrafEstadistiquesPieDef3.AddCell("      " + LlistaGrupEstats[i].Estat);
                StringToRGBColor(LlistaGrupEstats[i].Color, ref cb, true);
                cb.Circle(x3Grup, y1Grup + 54, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                y1Grup -= GrafEstadistiquesPieDef3.GetRowHeight(i - 3);
            }

            // Column 4 runs to the end of the list. With 12 states it takes indices 6 to 11 and
            // grows downward past the other columns.
            forLimit = nEstats;
            for (int i = 6; i < forLimit; i++)
            {
                GrafEstadistiquesPieDef4.AddCell("      " + LlistaGrupEstats[i].Estat);
                StringToRGBColor(LlistaGrupEstats[i].Color, ref cb, true);
                cb.Circle(x4Grup, y1Grup + 86, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                // i − 5 maps index 6 to row 1 of this table.
                y1Grup -= GrafEstadistiquesPieDef4.GetRowHeight(i - 5);
            }

            // All rows from the seed row on are written, with tops at positionY + 35 and each
            // table 10 points left of its dots.
            GrafEstadistiquesPieDef1.WriteSelectedRows(0, -1, 35, positionY + 35, cb);
            GrafEstadistiquesPieDef2.WriteSelectedRows(0, -1, 160, positionY + 35, cb);
            GrafEstadistiquesPieDef3.WriteSelectedRows(0, -1, 285, positionY + 35, cb);
            GrafEstadistiquesPieDef4.WriteSelectedRows(0, -1, 410, positionY + 35, cb);
        }

        /// <summary>
        /// Draws an alarm legend of up to 18 entries, two per column in nine columns, each labelled
        /// with the entry's AlarmaId. Column dots are 50 points apart and each table is 120 points
        /// wide. Entries from index 18 onward are not drawn.
        /// </summary>
        public void AddIndexAlarmes(float positionY, List<LlistaAlarmesIndex> LlistaIndexAlarmes, PdfContentByte cb)
        {
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetFontAndSize(BaseFont.CreateFont(), 8);
            // A single column of 120 points for every table.
            float[] wGrafEstaticsPie = { 120 };
            ////COLUMNA 1
            PdfPTable GrafEstadistiquesPieDef1 = new PdfPTable(1);
            // Seed row 0, written along with the entries below.
            PdfPCell c111 = new PdfPCell(new Phrase());
            c111.BackgroundColor = new BaseColor(255, 255, 255);
            c111.Border = 0;
            GrafEstadistiquesPieDef1.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef1.TotalWidth = 120f;
            GrafEstadistiquesPieDef1.LockedWidth = true;
            GrafEstadistiquesPieDef1.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef1.AddCell(c111);
            ////COLUMNA 2
            PdfPTable GrafEstadistiquesPieDef2 = new PdfPTable(1);
            PdfPCell c222 = new PdfPCell(new Phrase());
            c222.BackgroundColor = new BaseColor(255, 255, 255);
            c222.Border = 0;
            GrafEstadistiquesPieDef2.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef2.TotalWidth = 120f;
            GrafEstadistiquesPieDef2.LockedWidth = true;
            GrafEstadistiquesPieDef2.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef2.AddCell(c222);
            ////COLUMNA 3
            PdfPTable GrafEstadistiquesPieDef3 = new PdfPTable(1);
            PdfPCell c333 = new PdfPCell(new Phrase());
            c333.BackgroundColor = new BaseColor(255, 255, 255);
            c333.Border = 0;
            GrafEstadistiquesPieDef3.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef3.TotalWidth = 120f;
            GrafEstadistiquesPieDef3.LockedWidth = true;
            GrafEstadistiquesPieDef3.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef3.AddCell(c333);
            ////COLUMNA 4
            PdfPTable GrafEstadistiquesPieDef4 = new PdfPTable(1);
            PdfPCell c444 = new PdfPCell(new Phrase());
            c444.BackgroundColor = new BaseColor(255, 255, 255);
            c444.Border = 0;
            GrafEstadistiquesPieDef4.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef4.TotalWidth = 120f;
            GrafEstadistiquesPieDef4.LockedWidth = true;
            GrafEstadistiquesPieDef4.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef4.AddCell(c444);
            ////COLUMNA 5
            PdfPTable GrafEstadistiquesPieDef5 = new PdfPTable(1);
            PdfPCell c555 = new PdfPCell(new Phrase());
            c555.BackgroundColor = new BaseColor(255, 255, 255);
            c555.Border = 0;
            GrafEstadistiquesPieDef5.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef5.TotalWidth = 120f;
            GrafEstadistiquesPieDef5.LockedWidth = true;
            GrafEstadistiquesPieDef5.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef5.AddCell(c555);
            ////COLUMNA 6
            PdfPTable GrafEstadistiquesPieDef6 = new PdfPTable(1);
            PdfPCell c666 = new PdfPCell(new Phrase());
            c666.BackgroundColor = new BaseColor(255, 255, 255);
            c666.Border = 0;
            GrafEstadistiquesPieDef6.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef6.TotalWidth = 120f;
            GrafEstadistiquesPieDef6.LockedWidth = true;
            GrafEstadistiquesPieDef6.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef6.AddCell(c666);
            //////COLUMNA 7
            PdfPTable GrafEstadistiquesPieDef7 = new PdfPTable(1);
            PdfPCell c777 = new PdfPCell(new Phrase());
            c777.BackgroundColor = new BaseColor(255, 255, 255);
            c777.Border = 0;
            GrafEstadistiquesPieDef7.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef7.TotalWidth = 120f;
            GrafEstadistiquesPieDef7.LockedWidth = true;
            GrafEstadistiquesPieDef7.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef7.AddCell(c777);
            //////COLUMNA 8
            PdfPTable GrafEstadistiquesPieDef8 = new PdfPTable(1);
            PdfPCell c888 = new PdfPCell(new Phrase());
            c888.BackgroundColor = new BaseColor(255, 255, 255);
            c888.Border = 0;
            GrafEstadistiquesPieDef8.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef8.TotalWidth = 120f;
            GrafEstadistiquesPieDef8.LockedWidth = true;
            GrafEstadistiquesPieDef8.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef8.AddCell(c888);
            //////COLUMNA 9
            PdfPTable GrafEstadistiquesPieDef9 = new PdfPTable(1);
            PdfPCell c999 = new PdfPCell(new Phrase());
            c999.BackgroundColor = new BaseColor(255, 255, 255);
            c999.Border = 0;
            GrafEstadistiquesPieDef9.DefaultCell.Border = 0;
            GrafEstadistiquesPieDef9.TotalWidth = 120f;
            GrafEstadistiquesPieDef9.LockedWidth = true;
            GrafEstadistiquesPieDef9.SetWidths(wGrafEstaticsPie);
            GrafEstadistiquesPieDef9.AddCell(c999);

            // X of each column's dots, 50 points apart; each table is written 10 points left of
            // its dots.
            double x1Grup = 45; double x2Grup = 95; double x3Grup = 145; double x4Grup = 195; double x5Grup = 245;
            double x6Grup = 295; double x7Grup = 345; double x8Grup = 395; double x9Grup = 445;
            double y1Grup = positionY + 35;
            // Limits step by 2 up to 18. With 7 alarms, columns 1 to 3 take two each and index 6
            // sits alone in column 4. Columns 5 to 9 then hold only their seed rows.
            int nEstats = LlistaIndexAlarmes.Count();
            int forLimit = 1;
            if (nEstats >= 2) { forLimit = 2; }
            else { forLimit = nEstats; }
            for (int i = 0; i < forLimit; i++)
            {
                // The cell text is the AlarmaId turned to a string, after six spaces.
                GrafEstadistiquesPieDef1.AddCell("      " + LlistaIndexAlarmes[i].AlarmaId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                cb.Circle(x1Grup, y1Grup - 10, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                y1Grup -= GrafEstadistiquesPieDef1.GetRowHeight(i + 1);
            }

            if (nEstats >= 4) { forLimit = 4; }
            else { forLimit = nEstats; }
            for (int i = 2; i < forLimit; i++)
            {
                GrafEstadistiquesPieDef2.AddCell("      " + LlistaIndexAlarmes[i].AlarmaId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                // +22 against −10 in column 1 undoes a 32-point descent for two rows. Each later
                // column adds another 32.
                cb.Circle(x2Grup, y1Grup + 22, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                // i − 1 maps index 2 to row 1, the row just added to this table.
                y1Grup -= GrafEstadistiquesPieDef2.GetRowHeight(i - 1);
            }

            if (nEstats >= 6) { forLimit = 6; }
            else { forLimit = nEstats; }
            for (int i = 4; i < forLimit; i++)
            {
                GrafEstadistiquesPieDef3.AddCell("      " + LlistaIndexAlarmes[i].AlarmaId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                cb.Circle(x3Grup, y1Grup + 54, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                y1Grup -= GrafEstadistiquesPieDef3.GetRowHeight(i - 3);
            }

            if (nEstats >= 8) { forLimit = 8; }
            else { forLimit = nEstats; }
            for (int i = 6; i < forLimit; i++)
            {
                GrafEstadistiquesPieDef4.AddCell("      " + LlistaIndexAlarmes[i].AlarmaId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                cb.Circle(x4Grup, y1Grup + 86, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                y1Grup -= GrafEstadistiquesPieDef4.GetRowHeight(i - 5);
            }

            if (nEstats >= 10) { forLimit = 10; }
            else { forLimit = nEstats; }
            for (int i = 8; i < forLimit; i++)
            {
                GrafEstadistiquesPieDef5.AddCell("      " + LlistaIndexAlarmes[i].AlarmaId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                // +118 = −10 + 4 × 32, undoing four earlier columns of two rows each.
                cb.Circle(x5Grup, y1Grup + 118, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                y1Grup -= GrafEstadistiquesPieDef5.GetRowHeight(i - 7);
            }

            if (nEstats >= 12) { forLimit = 12; }
            else { forLimit = nEstats; }
            for (int i = 10; i < forLimit; i++)
            {
                GrafEstadistiquesPieDef6.AddCell("      " + LlistaIndexAlarmes[i].AlarmaId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                cb.Circle(x6Grup, y1Grup + 150, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                y1Grup -= GrafEstadistiquesPieDef6.GetRowHeight(i - 9);
            }

            if (nEstats >= 14) { forLimit = 14; }
            else { forLimit = nEstats; }
            for (int i = 12; i < forLimit; i++)
            {
                GrafEstadistiquesPieDef7.AddCell("      " + LlistaIndexAlarmes[i].AlarmaId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                cb.Circle(x7Grup, y1Grup + 182, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                y1Grup -= GrafEstadistiquesPieDef7.GetRowHeight(i - 11);
            }

            if (nEstats >= 16) { forLimit = 16; }
            else { forLimit = nEstats; }
            for (int i = 14; i < forLimit; i++)
            {
                GrafEstadistiquesPieDef8.AddCell("      " + LlistaIndexAlarmes[i].AlarmaId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                cb.Circle(x8Grup, y1Grup + 214, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                y1Grup -= GrafEstadistiquesPieDef8.GetRowHeight(i - 13);
            }

            if (nEstats >= 18) { forLimit = 18; }
            else { forLimit = nEstats; }
            for (int i = 16; i < forLimit; i++)
            {
                GrafEstadistiquesPieDef9.AddCell("      " + LlistaIndexAlarmes[i].AlarmaId.ToString());
                StringToRGBColor(LlistaIndexAlarmes[i].Color, ref cb, true);
                // +246 = −10 + 8 × 32, undoing eight earlier columns at 32 points a pair of rows.
                cb.Circle(x9Grup, y1Grup + 246, 5);
                cb.Fill();
                cb.SetRGBColorFill(0, 0, 0);
                // i − 15 maps index 16 to row 1 of this table.
                y1Grup -= GrafEstadistiquesPieDef9.GetRowHeight(i - 15);
            }

            // All nine tables are written from row 0 with tops at positionY + 35, after every dot
            // has already been drawn.
            GrafEstadistiquesPieDef1.WriteSelectedRows(0, -1, 35, positionY + 35, cb);
            GrafEstadistiquesPieDef2.WriteSelectedRows(0, -1, 85, positionY + 35, cb);
            GrafEstadistiquesPieDef3.WriteSelectedRows(0, -1, 135, positionY + 35, cb);
            GrafEstadistiquesPieDef4.WriteSelectedRows(0, -1, 185, positionY + 35, cb);
            GrafEstadistiquesPieDef5.WriteSelectedRows(0, -1, 235, positionY + 35, cb);
            GrafEstadistiquesPieDef6.WriteSelectedRows(0, -1, 285, positionY + 35, cb);
            GrafEstadistiquesPieDef7.WriteSelectedRows(0, -1, 335, positionY + 35, cb);
            GrafEstadistiquesPieDef8.WriteSelectedRows(0, -1, 385, positionY + 35, cb);
            GrafEstadistiquesPieDef9.WriteSelectedRows(0, -1, 435, positionY + 35, cb);
        }
    }
}
