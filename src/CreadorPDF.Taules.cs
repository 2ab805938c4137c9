/*
 * Draws the report's tables onto a PDF content byte with iTextSharp. Each table is placed at
 * absolute coordinates through WriteSelectedRows instead of being added to the document flow.
 * Callers pass a running vertical cursor, positionY, by ref. Some methods lower it by the height
 * they used, AfegirTaulaOee leaves it unchanged, and the alarm and warning tables lower it only
 * for their title. When space runs out, the vision, alarm and warning tables call doc.NewPage and
 * AddLogoText and continue near the top of the new page; header cells share a (220,220,220)
 * background.
 */
using System;
using System.Collections.Generic;
using System.Web;

using iTextSharp.text;
using iTextSharp.text.pdf;

using IoT_Web.Maquines;
using static IoT_Web.Maquines.Maquina;
using IoT_Web.OEE;
using static Bases;
using System.Linq;

namespace IoT_Web
{
    public partial class CreadorPDF
    {
        /// <summary>
        /// Draws the products from DadesGenerals.ProductesFabricats. When fewer than maximProductes
        /// products are listed it uses one centred column; otherwise it uses two 250-point columns
        /// under a shared 500-point title. Only the first column's height, reducciox, is subtracted
        /// from positionY.
        /// </summary>
        private void AfegirTaulaProductes(PdfPTable table, PdfContentByte cb, string titol, ref float positionY)
        {
            // low is the x coordinate of the left table: 165 for a single column, and it is
            // changed to 50 in the two-column branch.
            float low = 165;
            // restaY is the first row index written. It becomes 1 in two-column mode, so row 0 of
            // each column table is skipped and the title comes from table3 instead.
            int restaY = 0;
            int midaString = 17;
            int maximProductes = 21;
            bool afegirSegonaTaula = false;
            // altresRestaY bounds the product index. The first column takes indices below it, and
            // the second column takes indices up to and including it.
            int altresRestaY = 42;
            bool general = true;

            // general stays true only when every product name is null, "0" or "-". In that case,
            // or when the collection is empty, nothing is drawn and positionY is unchanged.
            foreach (var data in DadesGenerals.ProductesFabricats)
            {
                
                if (data.Value.Nom != null && data.Value.Nom != "0" && data.Value.Nom != "-")
                {
                    general = false;
                }
            }

            if (!general)
            {
                double contador = 0;
                List<LlistaProductesIndex> llistaProductesIndex = new List<LlistaProductesIndex>();
                // Only products with a positive Quantitat are listed, and contador counts them.
                foreach (var data in DadesGenerals.ProductesFabricats)
                {
                    if (data.Value.Quantitat > 0)
                    {
                        LlistaProductesIndex llistaProductesTemporal = new LlistaProductesIndex();
                        llistaProductesTemporal.NomProducte = data.Value.Nom;
                        llistaProductesTemporal.Quantitat = data.Value.Quantitat;
                        llistaProductesIndex.Add(llistaProductesTemporal);
                        contador++;
                    }
                }
                // Math.Round uses round-half-to-even by default. So 21 products split at 10, 25
                // products split at 12 (12.5 rounds down), and 23 products split at 12 (11.5
                // rounds up).
                double valorPerSeparar = Math.Round(contador / 2);


                int necessitaDual = 0;
                // At 21 or more listed products the two-column layout is chosen, and restaY drops
                // the row 0 of each column.
                if (contador >= maximProductes)
                {
                    restaY = 1;
                    afegirSegonaTaula = true;
                }

                // reducciox starts at 30 for the title row and grows by 20 per row added to the
                // first table. It is how far positionY is lowered at the end: five products give
                // 30 + 5*20 = 130.
                int reducciox = 30;
                PdfPCell cell = new PdfPCell(new Phrase(titol));
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                cell.BackgroundColor = new BaseColor(220, 220, 220);

                table.TotalWidth = 250f;
                table.AddCell(cell);

                foreach (var data in llistaProductesIndex)
                {
                    // Names are cut to 17 characters in place on the list items, so the second
                    // column also shows the shortened names.
                    if (data.NomProducte.Length > midaString)
                    {
                        data.NomProducte = data.NomProducte.Substring(0, midaString);
                    }

                    // With a single column every listed product takes this branch, because
                    // contador is then below 21 and necessitaDual never reaches maximProductes.
                    if (!afegirSegonaTaula && necessitaDual < maximProductes)
                    {
                        cell = new PdfPCell(new Phrase(data.NomProducte + " : " + data.Quantitat.ToString()));
                        cell.HorizontalAlignment = Element.ALIGN_CENTER;
                        table.AddCell(cell);
                        reducciox += 20;
                    }

                    else if (necessitaDual < valorPerSeparar && necessitaDual < altresRestaY)
                    {
                        cell = new PdfPCell(new Phrase(data.NomProducte + " : " + data.Quantitat.ToString()));
                        cell.HorizontalAlignment = Element.ALIGN_CENTER;
                        table.AddCell(cell);
                        reducciox += 20;
                    }

                    // necessitaDual advances for every listed product, whether or not a row was
                    // added, so it serves as the index into llistaProductesIndex.
                    necessitaDual++;
                }


                if (contador >= maximProductes)
                {
                    // Reset so the second pass counts list indices from zero again.
                    necessitaDual = 0;
                    PdfPTable table2 = new PdfPTable(1);
                    table2.TotalWidth = 250f;

                    int reduccio2 = reducciox;
                    // The last cell placed in the first column becomes row 0 of table2. That row
                    // is skipped by WriteSelectedRows with restaY = 1, so the second column begins
                    // with its own first product.
                    PdfPCell totalCell = cell;
                    table2.AddCell(totalCell);


                    // table3 carries only the title, at twice the column width, so it spans both
                    // columns.
                    PdfPTable table3 = new PdfPTable(1);
                    table3.TotalWidth = 500f;
                    PdfPCell general2 = new PdfPCell(new Phrase(titol));
                    general2.HorizontalAlignment = Element.ALIGN_CENTER;
                    general2.BackgroundColor = new BaseColor(220, 220, 220);
                    table3.AddCell(general2);

                    foreach (var data in llistaProductesIndex)
                    {
                        // The second column takes indices from valorPerSeparar through
                        // altresRestaY. With 25 products that is indices 12 to 24, which is 13
                        // rows.
                        if (necessitaDual >= valorPerSeparar && necessitaDual <= altresRestaY)
                        {
                            totalCell = new PdfPCell(new Phrase(data.NomProducte + " : " + data.Quantitat.ToString()));
                            totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
                            table2.AddCell(totalCell);
                            reduccio2 += 20;
                        }

                        necessitaDual++;
                    }

                    // table2 goes at x=300, right after the first column, which starts at x=50 and
                    // is 250 points wide.
                    low = 300;
                    table2.WriteSelectedRows(restaY, -1, low, positionY, cb);

                    low = 50;
                    // Only row 0, the title, is written, 16 points above positionY, so it sits
                    // just above both columns whose first written rows start at positionY.
                    table3.WriteSelectedRows(0, 1, low, positionY + 16, cb);
                }
                
                // low is 165 in the single-column case and 50 after the two-column branch. With
                // restaY 0 the single-column table keeps its own title row.
                table.WriteSelectedRows(restaY, -1, low, positionY, cb);
                positionY = positionY - reducciox;
                // The fill colour is set back to black for whatever the caller draws next.
                cb.SetRGBColorFill(0, 0, 0);

            }

        }

        /// <summary>
        /// Draws a five-row table: the title, the general OEE, then Rendiment, Disponibilitat and
        /// Qualitat with labels from Recursos.Idioma. It is 175 points wide at x=110. positionY is
        /// not changed, so an AfegirTaulaOeeIntern call afterwards lands on the same line to the
        /// right.
        /// </summary>
        private void AfegirTaulaOee(PdfPTable table, PdfContentByte cb, string titol, ref float positionY, ResultOEE oee)
        {
            PdfPCell cell = new PdfPCell(new Phrase(titol));
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.BackgroundColor = new BaseColor(220, 220, 220);
            table.TotalWidth = 175f;
            table.AddCell(cell);
            cell = new PdfPCell(new Phrase("OEE: " + oee.General.ToString()));
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell = new PdfPCell(new Phrase(Recursos.Idioma.Rendiment + ": " + oee.Rendiment.ToString()));
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell = new PdfPCell(new Phrase(Recursos.Idioma.Disponibilitat + ": " + oee.Disponibilitat.ToString()));
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell = new PdfPCell(new Phrase(Recursos.Idioma.Qualitat + ": " + oee.Qualitat.ToString()));
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);

            // At width 175 this table spans x=110 to 285, which keeps it clear of the table
            // AfegirTaulaOeeIntern draws at x=290.
            float low = 110;

            table.WriteSelectedRows(0, -1, low, positionY, cb);
            cb.SetRGBColorFill(0, 0, 0);
        }
        
        /// <summary>
        /// Builds the same five rows as AfegirTaulaOee but draws them at x=290. It then lowers
        /// positionY by a fixed 100 points rather than by the measured table height.
        /// </summary>
        private void AfegirTaulaOeeIntern(PdfPTable table, PdfContentByte cb, string titol, ref float positionY, ResultOEE oee)
        {
            PdfPCell cell = new PdfPCell(new Phrase(titol));
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.BackgroundColor = new BaseColor(220, 220, 220);
            table.TotalWidth = 175f;
            table.AddCell(cell);
            cell = new PdfPCell(new Phrase("OEE: " + oee.General.ToString()));
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell = new PdfPCell(new Phrase(Recursos.Idioma.Rendiment + ": " + oee.Rendiment.ToString()));
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell = new PdfPCell(new Phrase(Recursos.Idioma.Disponibilitat + ": " + oee.Disponibilitat.ToString()));
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell = new PdfPCell(new Phrase(Recursos.Idioma.Qualitat + ": " + oee.Qualitat.ToString()));
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);

            float low = 290;

            table.WriteSelectedRows(0, -1, low, positionY, cb);
            cb.SetRGBColorFill(0, 0, 0);
            positionY = positionY - 100;
        }

        /// <summary>
        /// Draws one table per entry of LlistaErrorPerProjecte. Each table has a header row of the
        /// project name and Via 1 to Via 8, then nine rows of per-via counts from General through
        /// Total. The cursor moves down a fixed 150 points per table.
        /// </summary>
        public void AddVisioTable(List<EstadistiquesTaulaErrors> LlistaErrorPerProjecte, Document doc, DateTime DataInici, DateTime DataFinal, ref float positionY, PdfContentByte cb, string durationString, string titolGrafica, PdfWriter writer)
        {
            double graphXIni = 40;
            double graphLLarghada = 500;

            cb.SetRGBColorFill(0, 0, 0);
            cb.SetRGBColorStroke(0, 0, 0);
            // The title is centred at x = 40 + 500/2 = 290, 5 points below the current cursor. The
            // cursor then moves 20 points down before the first table.
            AfegirTitol(cb, titolGrafica, Convert.ToInt32(graphXIni + graphLLarghada / 2), positionY - 5, 0);

            positionY = positionY - 20;
            cb.SetRGBColorFill(0, 0, 0);

            PdfPTable tableMaquina = new PdfPTable(9);

            // The eight via header cells are built once and added again to every project's table.
            PdfPCell cellprod2 = new PdfPCell(new Phrase("Via 1"));
            PdfPCell cellprod22 = new PdfPCell(new Phrase("Via 2"));
            PdfPCell cellprod23 = new PdfPCell(new Phrase("Via 3"));
            PdfPCell cellprod24 = new PdfPCell(new Phrase("Via 4"));
            PdfPCell cellprod25 = new PdfPCell(new Phrase("Via 5"));
            PdfPCell cellprod26 = new PdfPCell(new Phrase("Via 6"));
            PdfPCell cellprod27 = new PdfPCell(new Phrase("Via 7"));
            PdfPCell cellprod28 = new PdfPCell(new Phrase("Via 8"));
            cellprod2.BackgroundColor = new BaseColor(220, 220, 220);
            cellprod22.BackgroundColor = new BaseColor(220, 220, 220);
            cellprod23.BackgroundColor = new BaseColor(220, 220, 220);
            cellprod24.BackgroundColor = new BaseColor(220, 220, 220);
            cellprod25.BackgroundColor = new BaseColor(220, 220, 220);
            cellprod26.BackgroundColor = new BaseColor(220, 220, 220);
            cellprod27.BackgroundColor = new BaseColor(220, 220, 220);
            cellprod28.BackgroundColor = new BaseColor(220, 220, 220);

            tableMaquina.TotalWidth = 520;

            for (int k = 0; k < LlistaErrorPerProjecte.Count(); k++)
            {
                // A fresh 9-column table is built for each project, so each project is written as
                // its own block at its own y.
                tableMaquina = new PdfPTable(9);
                PdfPCell cellprod = new PdfPCell(new Phrase(LlistaErrorPerProjecte[k].Projecte));
                cellprod.BackgroundColor = new BaseColor(220, 220, 220);
                tableMaquina.TotalWidth = 520;
                tableMaquina.LockedWidth = true;

                // The fixed widths 120 + 8*50 add up exactly to the locked 520-point total.
                float[] widths = new float[] { 120f, 50f, 50f, 50f, 50f, 50f, 50f, 50f, 50f };
                tableMaquina.SetWidths(widths);
                tableMaquina.AddCell(cellprod);
                tableMaquina.AddCell(cellprod2);
                tableMaquina.AddCell(cellprod22);
                tableMaquina.AddCell(cellprod23);
                tableMaquina.AddCell(cellprod24);
                tableMaquina.AddCell(cellprod25);
                tableMaquina.AddCell(cellprod26);
                tableMaquina.AddCell(cellprod27);
                tableMaquina.AddCell(cellprod28);

                // Each row from here is a label followed by the eight via values of one rejection
                // field, formatted by string interpolation.
                tableMaquina.AddCell("General");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_1.RebuigGeneral}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_2.RebuigGeneral}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_3.RebuigGeneral}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_4.RebuigGeneral}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_5.RebuigGeneral}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_6.RebuigGeneral}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_7.RebuigGeneral}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_8.RebuigGeneral}");

                tableMaquina.AddCell("MaxVision");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_1.RebuigMaxVision}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_2.RebuigMaxVision}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_3.RebuigMaxVision}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_4.RebuigMaxVision}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_5.RebuigMaxVision}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_6.RebuigMaxVision}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_7.RebuigMaxVision}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_8.RebuigMaxVision}");

                tableMaquina.AddCell("Configuracio");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_1.RebuigConfiguracio}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_2.RebuigConfiguracio}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_3.RebuigConfiguracio}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_4.RebuigConfiguracio}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_5.RebuigConfiguracio}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_6.RebuigConfiguracio}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_7.RebuigConfiguracio}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_8.RebuigConfiguracio}");

                tableMaquina.AddCell("Serigrafia");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_1.RebuigSerigrafia}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_2.RebuigSerigrafia}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_3.RebuigSerigrafia}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_4.RebuigSerigrafia}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_5.RebuigSerigrafia}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_6.RebuigSerigrafia}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_7.RebuigSerigrafia}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_8.RebuigSerigrafia}");

                tableMaquina.AddCell("Data i Lot");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_1.RebuigDataLot}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_2.RebuigDataLot}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_3.RebuigDataLot}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_4.RebuigDataLot}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_5.RebuigDataLot}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_6.RebuigDataLot}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_7.RebuigDataLot}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_8.RebuigDataLot}");

                tableMaquina.AddCell("Sellat");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_1.RebuigSellat}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_2.RebuigSellat}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_3.RebuigSellat}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_4.RebuigSellat}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_5.RebuigSellat}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_6.RebuigSellat}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_7.RebuigSellat}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_8.RebuigSellat}");

                tableMaquina.AddCell("Especific");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_1.RebuigEspecific}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_2.RebuigEspecific}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_3.RebuigEspecific}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_4.RebuigEspecific}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_5.RebuigEspecific}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_6.RebuigEspecific}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_7.RebuigEspecific}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_8.RebuigEspecific}");

                tableMaquina.AddCell("Fatal");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_1.RebuigFatal}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_2.RebuigFatal}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_3.RebuigFatal}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_4.RebuigFatal}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_5.RebuigFatal}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_6.RebuigFatal}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_7.RebuigFatal}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_8.RebuigFatal}");

                tableMaquina.AddCell("Total");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_1.RebuigTotal}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_2.RebuigTotal}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_3.RebuigTotal}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_4.RebuigTotal}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_5.RebuigTotal}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_6.RebuigTotal}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_7.RebuigTotal}");
                tableMaquina.AddCell($"{LlistaErrorPerProjecte[k].Via_8.RebuigTotal}");

                // The space check runs before drawing. When the cursor is below 100, a new page is
                // started, AddLogoText is called, and the table is placed at y=760.
                if (positionY < 100)
                {
                    doc.NewPage();

                    AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
                    positionY = 760;
                    tableMaquina.WriteSelectedRows(0, -1, 30, positionY, cb);
                    // The 150-point step is fixed per table and does not depend on the table's
                    // real height.
                    positionY = positionY - 150;
                }
                else
                {
                    tableMaquina.WriteSelectedRows(0, -1, 30, positionY, cb);
                    positionY = positionY - 150;
                }
            }
        }

        /// <summary>
        /// Lists LlistaAlarmes as rows of ID, start, end and product, split across pages. The first
        /// batch ends at row saltIncrement, and each later batch holds 35 more rows at y=750 on a
        /// new page. positionY is lowered only by the 20 points for the title, not by the table.
        /// </summary>
        public void AddAlarmesTablePnP(Document doc, DateTime DataInici, DateTime DataFinal, ref float positionY, PdfContentByte cb, string durationString, string titolGrafica, PdfWriter writer)
        {
            double graphXIni = 40;
            double graphLLarghada = 500;
            int necessitaDual = 0;
            // saltIncrement estimates how many 20-point rows fit between the cursor and y=80, with
            // Convert.ToInt16 rounding to the nearest value. At positionY=500 it is (500-80)/20 =
            // 21, so rows 0 to 21 stay on the current page.
            int saltIncrement = Convert.ToInt16((positionY - 80) / 20);

            // Below 150 points the whole table starts on a new page. necessitaDual = 1 makes every
            // write use y=750, and the first batch holds rows 0 to 35.
            if (positionY < 150)
            {
                doc.NewPage();
                AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
                positionY = 760;
                necessitaDual = 1;
                saltIncrement = 35;
            }

            cb.SetRGBColorFill(0, 0, 0);
            cb.SetRGBColorStroke(0, 0, 0);
            AfegirTitol(cb, titolGrafica, Convert.ToInt32(graphXIni + graphLLarghada / 2), positionY - 5, 0);

            positionY = positionY - 20;
            cb.SetRGBColorFill(0, 0, 0);

            PdfPTable tableMaquina = new PdfPTable(4);
            PdfPCell cellStop = new PdfPCell(new Phrase("ID"));
            PdfPCell cellStop2 = new PdfPCell(new Phrase(Recursos.Idioma.IniciPeriode));
            PdfPCell cellStop3 = new PdfPCell(new Phrase(Recursos.Idioma.Fi));
            PdfPCell cellStop4 = new PdfPCell(new Phrase(Recursos.Idioma.Producte));
            cellStop.BackgroundColor = new BaseColor(220, 220, 220);
            cellStop2.BackgroundColor = new BaseColor(220, 220, 220);
            cellStop3.BackgroundColor = new BaseColor(220, 220, 220);
            cellStop4.BackgroundColor = new BaseColor(220, 220, 220);

            tableMaquina.TotalWidth = 520;
            tableMaquina.LockedWidth = true;
            // SetWidths takes relative widths (50:125:125:185), which iText scales to the locked
            // 520-point total.
            float[] widths = new float[] { 50f, 125f, 125f, 185f };
            tableMaquina.SetWidths(widths);
            tableMaquina.AddCell(cellStop);
            tableMaquina.AddCell(cellStop2);
            tableMaquina.AddCell(cellStop3);
            tableMaquina.AddCell(cellStop4);

            // Product names longer than 25 characters are cut to their first 25.
            int valorTallar = 25;

            for (int k = 0; k < LlistaAlarmes.Count(); k++)
            {

                tableMaquina.AddCell($"{LlistaAlarmes[k].AlarmaId}");
                tableMaquina.AddCell($"{LlistaAlarmes[k].Inici}");
                tableMaquina.AddCell($"{LlistaAlarmes[k].Final}");
                if (LlistaAlarmes[k].Producte.Length > valorTallar)
                {
                    string TextLimitat = LlistaAlarmes[k].Producte.Substring(0, valorTallar);
                    tableMaquina.AddCell($"{TextLimitat}");
                }
                else
                {
                    tableMaquina.AddCell($"{LlistaAlarmes[k].Producte}");
                }

                // When k reaches saltIncrement the rows gathered so far are written. While
                // necessitaDual is 0 this is the first page, under the title at positionY; after a
                // page break it is at y=750.
                if (k == saltIncrement)
                {
                    if (necessitaDual == 0)
                    {
                        tableMaquina.WriteSelectedRows(0, -1, 30, positionY, cb);
                    }
                    else
                    {
                        tableMaquina.WriteSelectedRows(0, -1, 30, 750, cb);
                    }

                    // A new page and a new table with the same header cells are started only if
                    // more alarms follow. saltIncrement moves 35 rows ahead, so starting from
                    // positionY=500 the second page holds rows 22 to 56.
                    if (k != LlistaAlarmes.Count() - 1)
                    {
                        necessitaDual++;

                        tableMaquina = new PdfPTable(4);
                        tableMaquina.SetWidths(widths);
                        tableMaquina.TotalWidth = 520;
                        tableMaquina.AddCell(cellStop);
                        tableMaquina.AddCell(cellStop2);
                        tableMaquina.AddCell(cellStop3);
                        tableMaquina.AddCell(cellStop4);
                        saltIncrement += 35;

                        doc.NewPage();
                        AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
                    }
                }
            }

            // Writes the rows left after the last break, or the whole table when no break
            // happened. With an empty list only the header row is drawn.
            if (necessitaDual == 0)
            {
                tableMaquina.WriteSelectedRows(0, -1, 30, positionY, cb);
            }
            else
            {
                tableMaquina.WriteSelectedRows(0, -1, 30, 750, cb);
            }
        }

        /// <summary>
        /// Uses the same paging layout as AddAlarmesTablePnP, applied to the ListWarnings argument
        /// with WarningId in the first column.
        /// </summary>
        public void AddWarningsTablePnP(Document doc, DateTime DataInici, DateTime DataFinal, ref float positionY, PdfContentByte cb, string durationString, string titolGrafica, PdfWriter writer, List<Warning> ListWarnings)
        {
            double graphXIni = 40;
            double graphLLarghada = 500;
            int necessitaDual = 0;
            // Rows that fit above y=80 at 20 points each. For example, positionY=300 gives
            // (300-80)/20 = 11, so rows 0 to 11 go on this page.
            int saltIncrement = Convert.ToInt16((positionY - 80) / 20);

            // A cursor below 150 moves the whole table to a new page, starting with a 36-row batch
            // at y=750.
            if (positionY < 150)
            {
                doc.NewPage();
                AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
                positionY = 760;
                necessitaDual = 1;
                saltIncrement = 35;
            }

            cb.SetRGBColorFill(0, 0, 0);
            cb.SetRGBColorStroke(0, 0, 0);
            AfegirTitol(cb, titolGrafica, Convert.ToInt32(graphXIni + graphLLarghada / 2), positionY - 5, 0);

            positionY = positionY - 20;
            cb.SetRGBColorFill(0, 0, 0);

            PdfPTable tableMaquina = new PdfPTable(4);
            PdfPCell cellStop = new PdfPCell(new Phrase("ID"));
            PdfPCell cellStop2 = new PdfPCell(new Phrase(Recursos.Idioma.IniciPeriode));
            PdfPCell cellStop3 = new PdfPCell(new Phrase(Recursos.Idioma.Fi));
            PdfPCell cellStop4 = new PdfPCell(new Phrase(Recursos.Idioma.Producte));
            cellStop.BackgroundColor = new BaseColor(220, 220, 220);
            cellStop2.BackgroundColor = new BaseColor(220, 220, 220);
            cellStop3.BackgroundColor = new BaseColor(220, 220, 220);
            cellStop4.BackgroundColor = new BaseColor(220, 220, 220);

            tableMaquina.TotalWidth = 520;
            tableMaquina.LockedWidth = true;
            float[] widths = new float[] { 50f, 125f, 125f, 185f };
            tableMaquina.SetWidths(widths);
            tableMaquina.AddCell(cellStop);
            tableMaquina.AddCell(cellStop2);
            tableMaquina.AddCell(cellStop3);
            tableMaquina.AddCell(cellStop4);

            int valorTallar = 25;

            for (int k = 0; k < ListWarnings.Count(); k++)
            {

                tableMaquina.AddCell($"{ListWarnings[k].WarningId}");
                tableMaquina.AddCell($"{ListWarnings[k].Inici}");
                tableMaquina.AddCell($"{ListWarnings[k].Final}");
                // Product names longer than 25 characters are cut to their first 25.
                if (ListWarnings[k].Producte.Length > valorTallar)
                {
                    string TextLimitat = ListWarnings[k].Producte.Substring(0, valorTallar);
                    tableMaquina.AddCell($"{TextLimitat}");
                }
                else
                {
                    tableMaquina.AddCell($"{ListWarnings[k].Producte}");
                }

                // The batch is written at positionY on the first page and at y=750 after any page
                // break.
                if (k == saltIncrement)
                {
                    if (necessitaDual == 0)
                    {
                        tableMaquina.WriteSelectedRows(0, -1, 30, positionY, cb);
                    }
                    else
                    {
                        tableMaquina.WriteSelectedRows(0, -1, 30, 750, cb);
                    }

                    // The next 35 warnings go to a fresh page, and only if more warnings follow.
                    if (k != ListWarnings.Count() - 1)
                    {
                        necessitaDual++;

                        tableMaquina = new PdfPTable(4);
                        tableMaquina.SetWidths(widths);
                        tableMaquina.TotalWidth = 520;
                        tableMaquina.AddCell(cellStop);
                        tableMaquina.AddCell(cellStop2);
                        tableMaquina.AddCell(cellStop3);
                        tableMaquina.AddCell(cellStop4);
                        saltIncrement += 35;

                        doc.NewPage();
                        AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
                    }
                }
            }

            // Writes the rows left after the last break. An empty list leaves just the header row.
            if (necessitaDual == 0)
            {
                tableMaquina.WriteSelectedRows(0, -1, 30, positionY, cb);
            }
            else
            {
                tableMaquina.WriteSelectedRows(0, -1, 30, 750, cb);
            }
        }
    }
}
