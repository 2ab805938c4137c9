/*
 * Renders report sections straight onto a PdfContentByte using absolute coordinates. Alarm lists
 * become PdfPTable pieces that are split across pages by hand, and pie charts are traced as filled
 * paths beside legend or count tables. Each public method takes the page cursor by ref, draws
 * relative to it and lowers it, so callers chain sections by passing the same float along. The
 * chart methods first let AfegirNovaPaginaSiNecessaria replace the cursor, while the table methods
 * open a new page themselves below 150 points and add its header through AddLogoText. Data comes
 * from partial-class fields (LlistaAlarmes, LlistaGrupEstats, DadesGenerals) or from the lists
 * passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using IoT_Web.Maquines;
using System.Data;
using Plotly.NET;
using Plotly.NET.LayoutObjects;
using System.Drawing;
using static Formadora;
using System.Web.Hosting;

namespace IoT_Web
{
    public partial class CreadorPDF
    {
        /// <summary>
        /// Writes one row per entry of LlistaAlarmes in five columns, split into several PdfPTable
        /// pieces. Each piece is written onto cb with WriteSelectedRows at a fixed position rather
        /// than added to the document flow, so page breaks are made by hand here. positionY is
        /// lowered only by the 20 points taken by the title, not by the rows.
        /// </summary>
        public void AddAlarmesTableFormadora(Document doc, DateTime DataInici, DateTime DataFinal, ref float positionY, PdfContentByte cb, string durationString, string titolGrafica, PdfWriter writer)
        {
            double PosicioXTaula = 40;
            double maxWidth = 500;

            int controlNovaPagina = 0;
            // With 20 points per row and an 80 point bottom margin, positionY = 500 gives (500 -
            // 80) / 20 = 21, so the first break comes at index 21, after 22 data rows;
            // Convert.ToInt16 rounds the float to the nearest integer rather than truncating it.
            int ControlRegistres = Convert.ToInt16((positionY - 80) / 20); // divideix l espai que tens a la pagina i calcula quants registres encabiren en el que queda de pagina
            if (positionY < 150) //comprova que l espai siguin de mínim 150
            {
                //si es taca del limit de la pagina fa un salt de pagina
                doc.NewPage();
                // After the forced break the page header is redrawn, the cursor moves near the
                // top, and controlNovaPagina = 1 makes every later write use the fixed top
                // position 750, where 35 rows fill the page.
                AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
                positionY = 760;
                controlNovaPagina = 1;
                ControlRegistres = 35;
            }


            cb.SetRGBColorFill(0, 0, 0);
            cb.SetRGBColorStroke(0, 0, 0);
            // The title is centred at x = 40 + 500 / 2 = 290, the same centre the chart sections
            // use, and drawn 5 points under the cursor.
            AfegirTitol(cb, titolGrafica, Convert.ToInt32(PosicioXTaula + maxWidth / 2), positionY - 5, 0);
            positionY = positionY - 20;

            cb.SetRGBColorFill(0, 0, 0);

            PdfPTable table = new PdfPTable(5);

            PdfPCell ID = new PdfPCell(new Phrase("ID"));
            PdfPCell Inici = new PdfPCell(new Phrase(Recursos.Idioma.Inici));
            PdfPCell Fi = new PdfPCell(new Phrase(Recursos.Idioma.Fi));
            PdfPCell Producte = new PdfPCell(new Phrase(Recursos.Idioma.Producte));
            PdfPCell Magatzem = new PdfPCell(new Phrase(Recursos.Idioma.Magatzem));

            ID.BackgroundColor = new BaseColor(220, 220, 220);
            Inici.BackgroundColor = new BaseColor(220, 220, 220);
            Fi.BackgroundColor = new BaseColor(220, 220, 220);
            Producte.BackgroundColor = new BaseColor(220, 220, 220);
            Magatzem.BackgroundColor = new BaseColor(220, 220, 220);
            // The widths 50 + 125 + 125 + 150 + 70 add up to 520, so with LockedWidth the table
            // stays exactly 520 points wide.
            table.TotalWidth = 520f;
            table.LockedWidth = true;

            float[] widths = new float[] { 50, 125, 125, 150, 70 };
            table.SetWidths(widths);

            // The header is row 0; the same header cells are added again to every continuation
            // table so each page repeats it.
            table.AddCell(ID);
            table.AddCell(Inici);
            table.AddCell(Fi);
            table.AddCell(Producte);
            table.AddCell(Magatzem);

            string ProducteString;
            int controlNom = 17; // número màxim de caracters del nom del producte

            for (int i = 0; i < LlistaAlarmes.Count(); i++)
            {
                table.AddCell(LlistaAlarmes[i].AlarmaId.ToString());
                table.AddCell(LlistaAlarmes[i].Inici.ToString());
                table.AddCell(LlistaAlarmes[i].Final.ToString());
                // Longer product names are cut to their first 17 characters so the row stays on
                // one line, matching the 20 point row height assumed in ControlRegistres.
                if (LlistaAlarmes[i].Producte.Length > controlNom)
                {
                    ProducteString = LlistaAlarmes[i].Producte.Substring(0, controlNom);
                    table.AddCell(ProducteString);
                }
                else
                {
                    table.AddCell(LlistaAlarmes[i].Producte);
                }
                table.AddCell(LlistaAlarmes[i].MagatzemFRM.ToString());

                // When the index reaches the break count, the rows collected so far are written:
                // at the cursor if still on the first page, or at 750 once a page break has
                // happened.
                if (i == ControlRegistres)
                {
                    //Esta al limit de la pagina
                    if (controlNovaPagina == 0)
                        table.WriteSelectedRows(0, -1, 30, positionY, cb);
                    else
                        table.WriteSelectedRows(0, -1, 30, 750, cb);


                    // No new page is started when the break row is also the last record, so no
                    // page with only a header follows.
                    if (i != LlistaAlarmes.Count() - 1)
                    {
                        controlNovaPagina += 1;

                        table = new PdfPTable(5);

                        table.SetWidths(widths);
                        table.TotalWidth = 520f;

                        table.AddCell(ID);
                        table.AddCell(Inici);
                        table.AddCell(Fi);
                        table.AddCell(Producte);
                        table.AddCell(Magatzem);
                        // Each later page takes 35 more rows, so with a first break at 21 the next
                        // ones come at 56, 91 and so on.
                        ControlRegistres += 35;

                        doc.NewPage();
                        AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
                    }
                }
            }

            // Writes the rows left after the last break, or the whole table when no break
            // occurred.
            if (controlNovaPagina == 0)
                table.WriteSelectedRows(0, -1, 30, positionY, cb);
            else
                table.WriteSelectedRows(0, -1, 30, 750, cb); // a la pagina nova sempre escrivim des del mateix lloc
        }

        /// <summary>
        /// Uses the same paging scheme as the Formadora version, but with four columns: ID,
        /// duration, start and end, and no name truncation. The header variables Inici, Fi and
        /// Producte hold the duration, start and end labels, in that order. Without SetWidths the
        /// four columns share the 520 point width equally.
        /// </summary>
        public void AddAlarmesTable(Document doc, DateTime DataInici, DateTime DataFinal, ref float positionY, PdfContentByte cb, string durationString, string titolGrafica, PdfWriter writer)
        {
            double PosicioXTaula = 40;
            double maxWidth = 500;

            int controlNovaPagina = 0;
            int ControlRegistres = Convert.ToInt16((positionY - 80) / 20); // divideix l espai que tens a la pagina i calcula quants registres encabiren en el que queda de pagina
            if (positionY < 150) //comprova que l espai siguin de mínim 150
            {
                //si es taca del limit de la pagina fa un salt de pagina
                doc.NewPage();
                AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
                positionY = 760;
                controlNovaPagina = 1;
                ControlRegistres = 35;
            }


            cb.SetRGBColorFill(0, 0, 0);
            cb.SetRGBColorStroke(0, 0, 0);
            AfegirTitol(cb, titolGrafica, Convert.ToInt32(PosicioXTaula + maxWidth / 2), positionY - 5, 0);
            positionY = positionY - 20;

            cb.SetRGBColorFill(0, 0, 0);

            PdfPTable table = new PdfPTable(4);

            PdfPCell ID = new PdfPCell(new Phrase("ID"));
            PdfPCell Inici = new PdfPCell(new Phrase(Recursos.Idioma.Duracio));
            PdfPCell Fi = new PdfPCell(new Phrase(Recursos.Idioma.Inici));
            PdfPCell Producte = new PdfPCell(new Phrase(Recursos.Idioma.Fi));

            ID.BackgroundColor = new BaseColor(220, 220, 220);
            Inici.BackgroundColor = new BaseColor(220, 220, 220);
            Fi.BackgroundColor = new BaseColor(220, 220, 220);
            Producte.BackgroundColor = new BaseColor(220, 220, 220);
            table.TotalWidth = 520f;

            table.AddCell(ID);
            table.AddCell(Inici);
            table.AddCell(Fi);
            table.AddCell(Producte);

            for (int i = 0; i < LlistaAlarmes.Count(); i++)
            {
                table.AddCell(LlistaAlarmes[i].AlarmaId.ToString());
                // The duration is spelled out from the TimeSpan components, so 1 day 2:03:04
                // becomes "1d 2h 3m 4s"; Hours, Minutes and Seconds are parts of the span, not
                // totals.
                table.AddCell(LlistaAlarmes[i].Duracio.Days.ToString() + "d " + LlistaAlarmes[i].Duracio.Hours.ToString() + "h " + LlistaAlarmes[i].Duracio.Minutes.ToString() + "m " + LlistaAlarmes[i].Duracio.Seconds.ToString() + "s");
                table.AddCell(LlistaAlarmes[i].Inici.ToString());
                table.AddCell(LlistaAlarmes[i].Final.ToString());

                if (i == ControlRegistres)
                {
                    //Esta al limit de la pagina
                    if (controlNovaPagina == 0)
                        table.WriteSelectedRows(0, -1, 30, positionY, cb);
                    else
                        table.WriteSelectedRows(0, -1, 30, 750, cb);


                    if (i != LlistaAlarmes.Count() - 1)
                    {
                        controlNovaPagina += 1;

                        table = new PdfPTable(4);

                        table.TotalWidth = 520f;

                        table.AddCell(ID);
                        table.AddCell(Inici);
                        table.AddCell(Fi);
                        table.AddCell(Producte);
                        ControlRegistres += 35;

                        doc.NewPage();
                        AddLogoText(doc, DataInici, DataFinal, durationString, cb, writer);
                    }
                }
            }

            if (controlNovaPagina == 0)
                table.WriteSelectedRows(0, -1, 30, positionY, cb);
            else
                table.WriteSelectedRows(0, -1, 30, 750, cb);
        }

        /// <summary>
        /// Draws a pie of the class field LlistaGrupEstats, coloured by EstatId, with a legend
        /// table to its right giving state, duration and percentage. Slices are scaled by the sum
        /// of the percentages, so the values need not add to 100. The pie centre sits 100 points
        /// below the cursor returned by the page check, and the cursor ends 250 points below that
        /// value.
        /// </summary>
        public void AddPiechart(Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float startYPieChart, PdfContentByte cb, string titol, PdfWriter writer)
        {
            // Sum is 0 for an empty list and NaN if any entry is NaN; both cases lead to the no
            // data message below.
            double Total = LlistaGrupEstats.Sum(i => i.Percentatge);

            startYPieChart = AfegirNovaPaginaSiNecessaria(doc, startYPieChart, cb, DataInici, DataFinal, durationString, 250, writer);

            AfegirRectangleExterior(cb, startYPieChart, 10, 210, 575, 230);
            AfegirPeriode(cb, DataInici, DataFinal, startYPieChart, 582, 5, 0);
            AfegirTitol(cb, titol, 290, startYPieChart, 0);

            double PieRadius = 95;
            double AngleRadTotal = 0;
            double PI = 3.141592653589793238462;
            double X = 130;

            // From here startYPieChart is the pie centre, and the legend and the no data message
            // are placed relative to it.
            startYPieChart = startYPieChart - 100;

            if (LlistaGrupEstats.Count() == 0 || double.IsNaN(Total))
            {
                // no hi ha dades
                AfegirNotificacio(cb, 290, startYPieChart, 0);
            }
            else
            {
                for (int i = 0; i < LlistaGrupEstats.Count(); i++)
                {
                    // Each slice is one closed path: a line from the centre to the rim at the
                    // current angle, then 100 short chords along the arc; ClosePathFillStroke
                    // returns to the centre and fills the slice in the state colour.
                    RGBColorStateId(LlistaGrupEstats[i].EstatId, ref cb, true);
                    cb.SetLineWidth(0.01f);
                    cb.MoveTo(X, startYPieChart);
                    cb.LineTo(X + PieRadius * Math.Cos(AngleRadTotal), startYPieChart + PieRadius * Math.Sin(AngleRadTotal));
                    for (int j = 0; j < 100; j++)
                    {
                        // Each of the 100 steps turns by 2π × (share / Total) / 100, so a slice
                        // sweeps 2π × share / Total clockwise from where the previous one ended.
                        // For share 25 and Total 100 each step is π/200 and the slice covers a
                        // quarter turn. The first slice starts at angle 0, the 3 o'clock position.
                        AngleRadTotal = AngleRadTotal - ((2 * PI) * (((LlistaGrupEstats[i].Percentatge) / Total * 100) / 10000));
                        cb.LineTo(X + PieRadius * Math.Cos(AngleRadTotal), startYPieChart + PieRadius * Math.Sin(AngleRadTotal));
                    }
                    cb.ClosePathFillStroke();
                }

                PdfPTable table = new PdfPTable(3);

                PdfPCell Estat = new PdfPCell(new Phrase(Recursos.Idioma.Estat));
                PdfPCell Temps = new PdfPCell(new Phrase(Recursos.Idioma.Temps));
                PdfPCell Percentatge = new PdfPCell(new Phrase("%"));


                Estat.BackgroundColor = new BaseColor(220, 220, 220);
                Temps.BackgroundColor = new BaseColor(220, 220, 220);
                Percentatge.BackgroundColor = new BaseColor(220, 220, 220);


                table.TotalWidth = 300f;
                table.LockedWidth = true;

                float[] widths = new float[] { 150f, 100f, 50f };
                table.SetWidths(widths);

                table.AddCell(Estat);
                table.AddCell(Temps);
                table.AddCell(Percentatge);

                double RectX = 248;
                // The table top is at startYPieChart + 10 × count, and the first dot starts 25
                // points below it, beside the first data row under the header; the table is raised
                // 10 points per state so a longer legend still stays roughly level with the pie.
                double RectY = startYPieChart + LlistaGrupEstats.Count() * 10 - 25;
                for (int x = 0; x < LlistaGrupEstats.Count(); x++)
                {
                    // The leading spaces leave room for the coloured dot drawn at x = 248, just
                    // inside the table that starts at x = 240.
                    table.AddCell("      " + LlistaGrupEstats[x].Estat);
                    string asdf = LlistaGrupEstats[x].Duracio.Days.ToString() + "d " + LlistaGrupEstats[x].Duracio.Hours.ToString() + "h " + LlistaGrupEstats[x].Duracio.Minutes.ToString() + "m " + LlistaGrupEstats[x].Duracio.Seconds.ToString() + "s";
                    table.AddCell(asdf);
                    table.AddCell(LlistaGrupEstats[x].Percentatge.ToString());

                    RGBColorStateId(LlistaGrupEstats[x].EstatId, ref cb, true);
                    cb.Circle(RectX, RectY, 5);
                    cb.Fill();
                    cb.SetRGBColorFill(0, 0, 0);
                    // Row x + 1 is used because row 0 is the header; stepping by the real row
                    // height keeps each dot beside its row even when a name wraps.
                    RectY = RectY - table.GetRowHeight(x + 1);
                }
                table.WriteSelectedRows(0, -1, 240, startYPieChart + 10 * LlistaGrupEstats.Count(), cb);
            }
            startYPieChart = startYPieChart - 150;
        }

        /// <summary>
        /// Builds a pie of manufactured quantities from DadesGenerals.ProductesFabricats, with a
        /// legend table under it sorted by share and capped at 25 rows. The pie is drawn in list
        /// order before the sort. Each item carries its own colour, so the legend dots still match
        /// their slices.
        /// </summary>
        public void AddPiechartProduct(Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float startYPieChart, PdfContentByte cb, string titol, PdfWriter writer)
        {
            List<LlistaProductesIndex> ProductesFabricatsFormat = new List<LlistaProductesIndex>();
            int MaximNom = 17;
            int Total = 0;
            foreach (var PF in DadesGenerals.ProductesFabricats)
            {
                LlistaProductesIndex Product = new LlistaProductesIndex();
                // The 17 character cut is written back to the entry in
                // DadesGenerals.ProductesFabricats, so any later use of that entry sees the
                // shortened name.
                if (PF.Value.Nom.Length > MaximNom)
                {
                    PF.Value.Nom = PF.Value.Nom.Substring(0, MaximNom);
                }
                Product.NomProducte = PF.Value.Nom;
                // This colour is always replaced in the next loop.
                Product.Color = "orange";
                Product.Quantitat = PF.Value.Quantitat;
                Total += PF.Value.Quantitat;
                ProductesFabricatsFormat.Add(Product);
            }


            for (int i = 0; i < ProductesFabricatsFormat.Count(); i++)
            {
                // A product named "0" gets white so its slice blends into the page; every other
                // product takes the colour at its position in Constants.LlistaColorsProducte.
                if (ProductesFabricatsFormat[i].NomProducte.Equals("0"))
                {
                    ProductesFabricatsFormat[i].Color = "white"; // aixi si hi ha algun 0 es pinta de blanc i no sapareix
                }
                else
                {
                    ProductesFabricatsFormat[i].Color = Constants.LlistaColorsProducte[i];
                }

                // This is the share in percent, rounded to two decimals, so 3 of 8 units gives
                // 37.5. With Total 0 the division is 0.0 / 0.0 = NaN, which makes the sum below
                // NaN and sends the method to the no data branch.
                ProductesFabricatsFormat[i].Percentatge = Math.Round(((double)ProductesFabricatsFormat[i].Quantitat / (double)Total * 100), 2);
            }

            double Percentatge = ProductesFabricatsFormat.Sum(i => i.Percentatge);

            startYPieChart = AfegirNovaPaginaSiNecessaria(doc, startYPieChart, cb, DataInici, DataFinal, durationString, 250, writer);

            AfegirRectangleExterior(cb, startYPieChart, 10, 710, 575, 730);
            AfegirPeriode(cb, DataInici, DataFinal, startYPieChart, 582, 10, 0);
            AfegirTitol(cb, titol, 290, startYPieChart, 0);

            double PieRadius = 120;
            double AngleRadTotal = 0;
            double PI = 3.141592653589793238462;
            double X = 295;

            // startYPieChart becomes the pie centre; the pie reaches 120 points below it and the
            // legend table starts 130 below, leaving a 10 point gap.
            startYPieChart = startYPieChart - 140;

            if (ProductesFabricatsFormat.Count() == 0 || double.IsNaN(Percentatge))
            {
                // no hi ha dades
                AfegirNotificacio(cb, 290, startYPieChart, 0);
            }
            else
            {
                for (int i = 0; i < ProductesFabricatsFormat.Count(); i++)
                {
                    StringToRGBColor(ProductesFabricatsFormat[i].Color, ref cb, true);
                    cb.SetLineWidth(0.01f);
                    cb.MoveTo(X, startYPieChart);
                    cb.LineTo(X + PieRadius * Math.Cos(AngleRadTotal), startYPieChart + PieRadius * Math.Sin(AngleRadTotal));
                    for (int j = 0; j < 100; j++)
                    {
                        // Dividing by the sum of the rounded percentages rather than by 100 still
                        // closes the full circle when rounding leaves that sum at, say, 99.99.
                        AngleRadTotal = AngleRadTotal - ((2 * PI) * (((ProductesFabricatsFormat[i].Percentatge) / Percentatge * 100) / 10000));
                        cb.LineTo(X + PieRadius * Math.Cos(AngleRadTotal), startYPieChart + PieRadius * Math.Sin(AngleRadTotal));
                    }
                    cb.ClosePathFillStroke();
                }

                PdfPTable table = new PdfPTable(3);

                PdfPCell Estat = new PdfPCell(new Phrase(Recursos.Idioma.IndexProductes)) { HorizontalAlignment = 1 };
                PdfPCell Temps = new PdfPCell(new Phrase(Recursos.Idioma.QuantitatProductes)) { HorizontalAlignment = 1 };
                PdfPCell CellPercentatge = new PdfPCell(new Phrase("%")) { HorizontalAlignment = 1 };

                Estat.BackgroundColor = new BaseColor(220, 220, 220);
                Temps.BackgroundColor = new BaseColor(220, 220, 220);
                CellPercentatge.BackgroundColor = new BaseColor(220, 220, 220);

                table.TotalWidth = 350f;
                table.LockedWidth = true;

                float[] widths = new float[] { 150f, 150f, 50f };
                table.SetWidths(widths);

                table.AddCell(Estat);
                table.AddCell(Temps);
                table.AddCell(CellPercentatge);

                double RectX = 128;
                double RectY = startYPieChart + 100;
                // The legend lists the largest shares first, while the pie above keeps the
                // original order.
                ProductesFabricatsFormat = ProductesFabricatsFormat.OrderByDescending(i => i.Percentatge).ToList();
                int MAXPRODUCTES = 25;
                // MAXPRODUCTES ends as the smaller of the count and 25, so only the top 25
                // products appear in the legend while every product still has a slice.
                if (ProductesFabricatsFormat.Count() <= MAXPRODUCTES)
                {
                    MAXPRODUCTES = ProductesFabricatsFormat.Count();
                }
                for (int x = 0; x < MAXPRODUCTES; x++)
                {
                    table.AddCell("      " + ProductesFabricatsFormat[x].NomProducte);
                    table.AddCell(ProductesFabricatsFormat[x].Quantitat.ToString());
                    table.AddCell("   " + ProductesFabricatsFormat[x].Percentatge.ToString());

                    StringToRGBColor(ProductesFabricatsFormat[x].Color, ref cb, true);
                    // RectY starts at centre + 100, so the first dot lands at centre - 155, which
                    // is 25 points below the table top at centre - 130 and beside the first data
                    // row; x = 128 puts the dots inside the table, which starts at x = 118.
                    cb.Circle(RectX, RectY - 255, 5);
                    cb.Fill();
                    cb.SetRGBColorFill(0, 0, 0);
                    RectY = RectY - table.GetRowHeight(x + 1);
                }

                table.WriteSelectedRows(0, -1, 118, startYPieChart - 130, cb);
            }
            // Together with the earlier 140, the cursor ends 280 points below its value after the
            // page check.
            startYPieChart = startYPieChart - 140;
        }

        /// <summary>
        /// Draws the same pie and legend as the field-based AddPiechart, but for a passed list of
        /// Maquina.EstadistiquesEstat whose parameter hides the class field. Colours come from each
        /// entry's Color string, the period label is offset by 10 instead of 5, and the final drop
        /// is 140 instead of 150, so the cursor ends 240 points below its value after the page
        /// check.
        /// </summary>
        public void AddPiechart(List<Maquina.EstadistiquesEstat> LlistaGrupEstats, Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float startYPieChart, PdfContentByte cb, string titol, PdfWriter writer)
        {
            double Total = LlistaGrupEstats.Sum(i => i.Percentatge);

            startYPieChart = AfegirNovaPaginaSiNecessaria(doc, startYPieChart, cb, DataInici, DataFinal, durationString, 250, writer);

            AfegirRectangleExterior(cb, startYPieChart, 10, 210, 575, 230);
            AfegirPeriode(cb, DataInici, DataFinal, startYPieChart, 582, 10, 0);
            AfegirTitol(cb, titol, 290, startYPieChart, 0);


            double PieRadius = 95;
            double AngleRadTotal = 0;
            double PI = 3.141592653589793238462;
            double X = 130;

            startYPieChart = startYPieChart - 100;

            if (LlistaGrupEstats.Count() == 0 || double.IsNaN(Total))
            {
                // no hi ha dades
                AfegirNotificacio(cb, 290, startYPieChart, 0);
            }
            else
            {
                for (int i = 0; i < LlistaGrupEstats.Count(); i++)
                {
                    StringToRGBColor(LlistaGrupEstats[i].Color, ref cb, true);
                    cb.SetLineWidth(0.01f);
                    cb.MoveTo(X, startYPieChart);
                    cb.LineTo(X + PieRadius * Math.Cos(AngleRadTotal), startYPieChart + PieRadius * Math.Sin(AngleRadTotal));
                    for (int j = 0; j < 100; j++)
                    {
                        AngleRadTotal = AngleRadTotal - ((2 * PI) * (((LlistaGrupEstats[i].Percentatge) / Total * 100) / 10000));
                        cb.LineTo(X + PieRadius * Math.Cos(AngleRadTotal), startYPieChart + PieRadius * Math.Sin(AngleRadTotal));
                    }
                    cb.ClosePathFillStroke();
                }

                PdfPTable table = new PdfPTable(3);

                PdfPCell Estat = new PdfPCell(new Phrase(Recursos.Idioma.Estat));
                PdfPCell Temps = new PdfPCell(new Phrase(Recursos.Idioma.Temps));
                PdfPCell Percentatge = new PdfPCell(new Phrase("%"));


                Estat.BackgroundColor = new BaseColor(220, 220, 220);
                Temps.BackgroundColor = new BaseColor(220, 220, 220);
                Percentatge.BackgroundColor = new BaseColor(220, 220, 220);


                table.TotalWidth = 300f;
                table.LockedWidth = true;

                float[] widths = new float[] { 150f, 100f, 50f };
                table.SetWidths(widths);

                table.AddCell(Estat);
                table.AddCell(Temps);
                table.AddCell(Percentatge);

                double RectX = 248;
                double RectY = startYPieChart + LlistaGrupEstats.Count() * 10 - 25;
                for (int x = 0; x < LlistaGrupEstats.Count(); x++)
                {
                    table.AddCell("      " + LlistaGrupEstats[x].Estat);
                    string asdf = LlistaGrupEstats[x].Duracio.Days.ToString() + "d " + LlistaGrupEstats[x].Duracio.Hours.ToString() + "h " + LlistaGrupEstats[x].Duracio.Minutes.ToString() + "m " + LlistaGrupEstats[x].Duracio.Seconds.ToString() + "s";
                    table.AddCell(asdf);
                    table.AddCell(LlistaGrupEstats[x].Percentatge.ToString());

                    StringToRGBColor(LlistaGrupEstats[x].Color, ref cb, true);
                    cb.Circle(RectX, RectY, 5);
                    cb.Fill();
                    cb.SetRGBColorFill(0, 0, 0);
                    RectY = RectY - table.GetRowHeight(x + 1);
                }
                table.WriteSelectedRows(0, -1, 240, startYPieChart + 10 * LlistaGrupEstats.Count(), cb);
            }
            startYPieChart = startYPieChart - 140;
        }

        /// <summary>
        /// Draws a pie of EstadistiquesMagatzem shares and, in place of a legend, a table of box
        /// counts per magatzem beside it, followed by AfegirTaulaEstadisticaGeneral. When there is
        /// data, llistaCaixes needs at least one element: element 0 goes to the general statistics
        /// and the elements from index 1 become the per-magatzem rows. The title sits 30 points
        /// lower than in the other charts and the pie centre 130 below the cursor.
        /// </summary>
        public void AddPiechart(List<EstadistiquesMagatzem> LlistaGrupEstats, Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float startYPieChart, List<int> llistaCaixes, PdfContentByte cb, string titol, PdfWriter writer)
        {
            double Total = LlistaGrupEstats.Sum(i => i.Percentatge);

            startYPieChart = AfegirNovaPaginaSiNecessaria(doc, startYPieChart, cb, DataInici, DataFinal, durationString, 250, writer);

            AfegirRectangleExterior(cb, startYPieChart, 10, 240, 575, 230);
            AfegirPeriode(cb, DataInici, DataFinal, startYPieChart, 582, -20, 0);
            AfegirTitol(cb, titol, 290, startYPieChart - 30, 0);


            double PieRadius = 95;
            double AngleRadTotal = 0;
            double PI = 3.141592653589793238462;
            double X = 130;

            startYPieChart = startYPieChart - 130;

            if (LlistaGrupEstats.Count() == 0 || double.IsNaN(Total))
            {
                // no hi ha dades
                AfegirNotificacio(cb, 290, startYPieChart - 30, 0);
            }
            else
            {
                for (int i = 0; i < LlistaGrupEstats.Count(); i++)
                {
                    StringToRGBColor(LlistaGrupEstats[i].Color, ref cb, true);
                    cb.SetLineWidth(0.01f);
                    cb.MoveTo(X, startYPieChart);
                    cb.LineTo(X + PieRadius * Math.Cos(AngleRadTotal), startYPieChart + PieRadius * Math.Sin(AngleRadTotal));
                    for (int j = 0; j < 100; j++)
                    {
                        AngleRadTotal = AngleRadTotal - ((2 * PI) * (((LlistaGrupEstats[i].Percentatge) / Total * 100) / 10000));
                        cb.LineTo(X + PieRadius * Math.Cos(AngleRadTotal), startYPieChart + PieRadius * Math.Sin(AngleRadTotal));
                    }
                    cb.ClosePathFillStroke();
                }
                // AfegirTaulaCaixesTotals raises the cursor 70 points to draw beside the pie and
                // lowers it again, so AfegirTaulaEstadisticaGeneral still receives the pie centre
                // as its position.
                AfegirTaulaCaixesTotals(LlistaGrupEstats, cb, Recursos.Idioma.CaixesTotalsPerMagatzem, llistaCaixes, ref startYPieChart);
                AfegirTaulaEstadisticaGeneral(cb, Recursos.Idioma.EstadistiquesGenerals, llistaCaixes[0], ref startYPieChart);
            }
            // The final drop of 100 comes on top of any change AfegirTaulaEstadisticaGeneral made
            // to the cursor.
            startYPieChart = startYPieChart - 100;
        }


        /// <summary>
        /// Writes a one-column table at x = 280, starting 70 points above the given cursor. It
        /// holds a title row, then one row per llistaCaixes entry from index 1, labelled with the
        /// magatzem number and its count. positionY is restored before returning, so the caller's
        /// cursor is unchanged.
        /// </summary>
        private void AfegirTaulaCaixesTotals(List<EstadistiquesMagatzem> LlistaGrupEstats, PdfContentByte cb, string titol, List<int> llistaCaixes, ref float positionY)
        {
            positionY = positionY + 70;

            cb.SetRGBColorFill(0, 0, 0);

            PdfPTable table = new PdfPTable(1);

            PdfPCell Titol = new PdfPCell(new Phrase(titol)) { HorizontalAlignment = 1 };
            Titol.BackgroundColor = new BaseColor(220, 220, 220);


            table.TotalWidth = 250f;

            table.AddCell(Titol);


            double RectY = positionY;
            double RectX = 340;
            // Index 0 is skipped here; with only one element the table holds just the title and no
            // dots are drawn.
            for (int c = 1; c < llistaCaixes.Count; c++)
            {
                Titol = new PdfPCell(new Phrase(Recursos.Idioma.Magatzem + " " + c + " : " + llistaCaixes[c])) { HorizontalAlignment = 1 };
                table.AddCell(Titol);

                // The dots are drawn once, after the last row is added, so GetRowHeight can read
                // every row. Dot i steps by row i + 1, which pairs the colour order of
                // LlistaGrupEstats with the llistaCaixes entries from index 1.
                if (c == llistaCaixes.Count - 1)
                {
                    for (int i = 0; i < LlistaGrupEstats.Count(); i++)
                    {
                        StringToRGBColor(LlistaGrupEstats[i].Color, ref cb, true);
                        // The first dot sits 25 points under the table top, next to the first
                        // magatzem row below the title.
                        cb.Circle(RectX, RectY - 25, 5);
                        cb.Fill();
                        cb.SetRGBColorFill(0, 0, 0);
                        RectY = RectY - table.GetRowHeight(i + 1);
                    }
                }
            }

            table.WriteSelectedRows(0, -1, 280, positionY, cb);
            positionY = positionY - 70;
        }
    }
}
