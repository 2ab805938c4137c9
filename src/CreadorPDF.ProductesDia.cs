/*
 * Renders a daily-production section and a state pie chart into a PDF with iTextSharp. For each
 * machine, ConstruirProductes cuts its state history into one-day windows and turns the growth of
 * a cumulative counter into one CaixaTotalPayload per window. ConstruirProductesLlista collects
 * these per machine and tags each list's last item with the list's length. AfegirTaulaProductesDia
 * puts the longest list first and merges per-day values across machines with the grouping helpers.
 * It then writes an entrades table, a sortides table and a two-cell summary, moving the shared
 * positionY down after each. AddPiechartParades and AddEmptySpaceParent also move a ref Y
 * coordinate down, so callers must pass the updated position on to the next section.
 */
using IoT_Web.Maquines;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using iTextSharp.text;
using iTextSharp.text.pdf;
using IoT_Web.Charts;
using static IoT_Web.Maquines.Maquina;

namespace IoT_Web
{
    public partial class CreadorPDF
    {
        /// <summary>
        /// Draws a title and three tables on cb, starting at positionY, and leaves positionY 260
        /// points lower (20 + 120 + 120). Both entrades and sortides must be non-empty, and each
        /// machine must yield at least one day. Otherwise First() or Last() throws
        /// InvalidOperationException on an empty sequence. Entrades are counted in boxes
        /// (CaixesTotals) and sortides in pallets (PaletsTotals).
        /// </summary>
        private void AfegirTaulaProductesDia(PdfContentByte cb, string titol, ref float positionY, List<Entrada> entrades, List<Sortida> sortides)
        {
            double margin = 40;
            double tableWidth = 500;
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetRGBColorStroke(0, 0, 0);
            // Centers the title over the table span: 40 + 500 / 2 = 290 points across, placed 5
            // points below positionY.
            AfegirTitol(cb, titol, Convert.ToInt32(margin + tableWidth / 2), positionY - 5, 0);
            List<List<CaixaTotalPayload>> LlistaP = ConstruirProductesLlista(entrades);
            List<List<CaixaTotalPayload>> llistaP = new List<List<CaixaTotalPayload>>();
            List<CaixaTotalPayload> LlistaT = new List<CaixaTotalPayload>();
            // Puts the machine with the most days first. The day count is stored in total on each
            // list's last item. A list whose count beats every earlier one goes to the front; the
            // others go to the back. Counts 3, 5, 4, 7 give the order 7, 5, 3, 4. The leader
            // matters because its dates become the header row and its length sets the column
            // count.
            int Max = 0;
            foreach (List<CaixaTotalPayload> c in LlistaP)
            {
                if (c.Last().total > Max)
                {
                    llistaP.Insert(0, c);
                    Max = c.Last().total;
                }
                else if (!llistaP.Contains(c))
                {
                    llistaP.Add(c);
                }
            }
            // ConstruirProductesOrdre first merges each machine's entries that share a date key,
            // and the results are flattened into LlistaT. ConstruirProductesTotals then sums
            // across machines per date, in the order each date key first appears, so the leading
            // machine's dates come first.
            foreach (List<CaixaTotalPayload> c in llistaP)
            {
                ChartInfo g = new ChartInfo();
                g.chartTitle = c.First().nom;
                List<CaixaTotalPayload> c5 = ConstruirProductesOrdre(c);
                foreach (CaixaTotalPayload c2 in c5) LlistaT.Add(c2);
            }
            List<CaixaTotalPayload> LlistaPF = ConstruirProductesTotals(LlistaT);
            positionY = positionY - 20;
            // One column for the machine name plus one per day of the leading machine; with 7 days
            // the table has 8 columns.
            PdfPTable Table = new PdfPTable(llistaP.First().Count() + 1);
            PdfPCell Cell = new PdfPCell(new Phrase("")) { HorizontalAlignment = 1 };
            int counter = 0;
            // Header row. The first pass also adds the name label, so the header fills exactly
            // Count + 1 cells. Dates show as day/month from each payload's dataFinal, which is the
            // start of the first state in that window.
            foreach (CaixaTotalPayload c in llistaP.First())
            {
                if (counter == 0)
                {
                    Cell = new PdfPCell(new Phrase(Recursos.Idioma.NomMaquina)) { HorizontalAlignment = 1 };
                    Cell.BackgroundColor = new BaseColor(220, 220, 220);
                    Table.AddCell(Cell);
                    Cell = new PdfPCell(new Phrase(c.dataFinal.ToString("dd/MM"))) { HorizontalAlignment = 1 };
                    Cell.BackgroundColor = new BaseColor(220, 220, 220);
                    Table.AddCell(Cell);
                }
                else
                {
                    Cell = new PdfPCell(new Phrase(c.dataFinal.ToString("dd/MM"))) { HorizontalAlignment = 1 };
                    Cell.BackgroundColor = new BaseColor(220, 220, 220);
                    Table.AddCell(Cell);
                }
                counter++;
            }
            // One row per machine: the name, then its per-day values in window order. Values are
            // placed by position, not matched to the header dates, so a machine with a skipped day
            // has its later values shifted left.
            foreach (List<CaixaTotalPayload> c in llistaP)
            {
                int counter1 = 0;
                foreach (CaixaTotalPayload c2 in c)
                {
                    if (counter1 == 0)
                    {
                        Cell = new PdfPCell(new Phrase(c2.nom.ToString())) { HorizontalAlignment = 1 };
                        Table.AddCell(Cell);
                        Cell = new PdfPCell(new Phrase(c2.caixesTotals.ToString())) { HorizontalAlignment = 1 };
                        Table.AddCell(Cell);
                    }
                    else
                    {
                        Cell = new PdfPCell(new Phrase(c2.caixesTotals.ToString())) { HorizontalAlignment = 1 };
                        Table.AddCell(Cell);
                    }
                    counter1++;
                }
                // Pads shorter machines with blank cells so each row has exactly the column count.
                // PdfPTable fills cells row by row, so an unpadded short row would pull the next
                // machine's cells into it.
                for (int k = c.Count(); k < llistaP.First().Count(); k++) Table.AddCell(new PdfPCell(new Phrase("")) { HorizontalAlignment = 1 });
            }
            // Totals row: a shaded label, then one shaded cell per date key holding the summed box
            // count and the unit word.
            int counter2 = 0;
            foreach (CaixaTotalPayload c in LlistaPF)
            {
                if (counter2 == 0)
                {
                    Cell = new PdfPCell(new Phrase(Recursos.Idioma.CaixesTotals)) { HorizontalAlignment = 1 };
                    Cell.BackgroundColor = new BaseColor(220, 220, 220);
                    Table.AddCell(Cell);
                    Cell = new PdfPCell(new Phrase(c.caixesTotals.ToString() + " " + Recursos.Idioma.Caixes)) { HorizontalAlignment = 1 };
                    Cell.BackgroundColor = new BaseColor(220, 220, 220);
                    Table.AddCell(Cell);
                }
                else
                {
                    Cell = new PdfPCell(new Phrase(c.caixesTotals.ToString() + " " + Recursos.Idioma.Caixes)) { HorizontalAlignment = 1 };
                    Cell.BackgroundColor = new BaseColor(220, 220, 220);
                    Table.AddCell(Cell);
                }
                counter2++;
            }
            // WriteSelectedRows places the table at absolute coordinates and needs TotalWidth set
            // first. Rows 0 to -1 means all rows, with the top-left corner at x = 45, y =
            // positionY.
            Table.TotalWidth = 500;
            Table.WriteSelectedRows(0, -1, 45, positionY, cb);
            // Moves down a fixed 120 points, whatever the table's actual rendered height.
            positionY = positionY - 120;

            // Repeats the same build for sortides using pallet counts: the same ordering by day
            // count and the same cross-machine per-date totals.
            List<List<CaixaTotalPayload>> LlistaP2 = ConstruirProductesLlista(sortides);
            List<List<CaixaTotalPayload>> llistaP2 = new List<List<CaixaTotalPayload>>();
            List<CaixaTotalPayload> LlistaT2 = new List<CaixaTotalPayload>();
            int Max2 = 0;
            foreach (List<CaixaTotalPayload> c in LlistaP2)
            {
                if (c.Last().total > Max2)
                {
                    llistaP2.Insert(0, c);
                    Max2 = c.Last().total;
                }
                else if (!llistaP2.Contains(c))
                {
                    llistaP2.Add(c);
                }
            }
            foreach (List<CaixaTotalPayload> c in llistaP2)
            {
                ChartInfo g = new ChartInfo();
                g.chartTitle = c.First().nom;
                List<CaixaTotalPayload> c5 = ConstruirProductesOrdre(c);
                foreach (CaixaTotalPayload c2 in c5) LlistaT2.Add(c2);
            }
            List<CaixaTotalPayload> LlistaPF2 = ConstruirProductesTotals(LlistaT2);
            PdfPTable Table2 = new PdfPTable(llistaP2.First().Count() + 1);
            PdfPCell Cell2 = new PdfPCell(new Phrase("")) { HorizontalAlignment = 1 };
            int counter3 = 0;
            foreach (CaixaTotalPayload c in llistaP2.First())
            {
                if (counter3 == 0)
                {
                    Cell2 = new PdfPCell(new Phrase(Recursos.Idioma.NomMaquina)) { HorizontalAlignment = 1 };
                    Cell2.BackgroundColor = new BaseColor(220, 220, 220);
                    Table2.AddCell(Cell2);
                    Cell2 = new PdfPCell(new Phrase(c.dataFinal.ToString("dd/MM"))) { HorizontalAlignment = 1 };
                    Cell2.BackgroundColor = new BaseColor(220, 220, 220);
                    Table2.AddCell(Cell2);
                }
                else
                {
                    Cell2 = new PdfPCell(new Phrase(c.dataFinal.ToString("dd/MM"))) { HorizontalAlignment = 1 };
                    Cell2.BackgroundColor = new BaseColor(220, 220, 220);
                    Table2.AddCell(Cell2);
                }
                counter3++;
            }
            foreach (List<CaixaTotalPayload> c in llistaP2)
            {
                int counter4 = 0;
                foreach (CaixaTotalPayload c2 in c)
                {
                    if (counter4 == 0)
                    {
                        Cell2 = new PdfPCell(new Phrase(c2.nom.ToString())) { HorizontalAlignment = 1 };
                        Table2.AddCell(Cell2);
                        Cell2 = new PdfPCell(new Phrase(c2.caixesTotals.ToString())) { HorizontalAlignment = 1 };
                        Table2.AddCell(Cell2);
                    }
                    else
                    {
                        Cell2 = new PdfPCell(new Phrase(c2.caixesTotals.ToString())) { HorizontalAlignment = 1 };
                        Table2.AddCell(Cell2);
                    }
                    counter4++;
                }
            }
            // Totals row labelled PaletsTotals; each summed value is followed by the pallet unit
            // word.
            int counter5 = 0;
            foreach (CaixaTotalPayload c in LlistaPF2)
            {
                if (counter5 == 0)
                {
                    Cell = new PdfPCell(new Phrase(Recursos.Idioma.PaletsTotals)) { HorizontalAlignment = 1 };
                    Cell.BackgroundColor = new BaseColor(220, 220, 220);
                    Table2.AddCell(Cell);
                    Cell = new PdfPCell(new Phrase(c.caixesTotals.ToString() + " " + Recursos.Idioma.Palets)) { HorizontalAlignment = 1 };
                    Cell.BackgroundColor = new BaseColor(220, 220, 220);
                    Table2.AddCell(Cell);
                }
                else
                {
                    Cell = new PdfPCell(new Phrase(c.caixesTotals.ToString() + " " + Recursos.Idioma.Palets)) { HorizontalAlignment = 1 };
                    Cell.BackgroundColor = new BaseColor(220, 220, 220);
                    Table2.AddCell(Cell);
                }
                counter5++;
            }
            Table2.TotalWidth = 500;
            Table2.WriteSelectedRows(0, -1, 45, positionY, cb);
            positionY = positionY - 120;
            // Grand totals take the final value of each machine's cumulative counter (its last
            // state), not the sum of the daily differences above. The two can differ: a counter
            // that goes from 40 to 100 adds 100 here but at most 60 to the daily rows.
            int caixesTotalsEntrada = 0;
            int caixesTotalsSortida = 0;
            foreach(Entrada e in entrades)
            {
                caixesTotalsEntrada += e.Estats.Last().CaixesTotals;
            }
            foreach (Sortida s in sortides)
            {
                caixesTotalsSortida += s.Estats.Last().PaletsTotals;
            }
            // Summary table: two shaded headers (boxes in, pallets out) above the two grand
            // totals. At width 165 and x = 205, its centre is at 287.5 points, close to the 290
            // used for the title.
            PdfPTable table3 = new PdfPTable(2);
            Cell = new PdfPCell(new Phrase(Recursos.Idioma.CaixesTotals)) { HorizontalAlignment = 1 };
            Cell.BackgroundColor = new BaseColor(220, 220, 220);
            table3.AddCell(Cell);Cell = new PdfPCell(new Phrase(Recursos.Idioma.PaletsTotals)) { HorizontalAlignment = 1 };
            Cell.BackgroundColor = new BaseColor(220, 220, 220);
            table3.AddCell(Cell);Cell = new PdfPCell(new Phrase(caixesTotalsEntrada.ToString() + " " + Recursos.Idioma.Caixes)) { HorizontalAlignment = 1 };
            table3.AddCell(Cell);Cell = new PdfPCell(new Phrase(caixesTotalsSortida.ToString() + " " + Recursos.Idioma.Palets)) { HorizontalAlignment = 1 };
            table3.AddCell(Cell);
            table3.TotalWidth = 165;
            table3.WriteSelectedRows(0, -1, 205, positionY, cb);
            cb.SetRGBColorFill(0, 0, 0);
        }
        /// <summary>
        /// Builds one per-day list for each sortida, in input order, and stores the list's length
        /// in total on its last item. The ordering step in AfegirTaulaProductesDia reads only that
        /// item's total. A sortida with no day windows yields an empty list, and Last() throws.
        /// </summary>
        private List<List<CaixaTotalPayload>> ConstruirProductesLlista(List<Sortida> ListSortida)
        {
            List<List<CaixaTotalPayload>> llista = new List<List<CaixaTotalPayload>>();
            foreach(Sortida s in ListSortida)
            {
                List<CaixaTotalPayload> LlistaP = ConstruirProductes(s);
                LlistaP.Last().total = LlistaP.Count();
                llista.Add(LlistaP);
            }
            return llista;
        }

        /// <summary>
        /// Sums caixesTotals of entries with the same id (a yyyymmdd date key) into one new payload
        /// per key, in first-appearance order. dataFinal ends as the date of the group's last
        /// entry, and the new payload copies neither nom nor total. Two windows whose first states
        /// fall on the same calendar day, e.g. 30 and 15, merge into a single entry of 45.
        /// </summary>
        private List<CaixaTotalPayload> ConstruirProductesOrdre(List<CaixaTotalPayload> LlistaP)
        {
            var ProductesCodi = LlistaP.GroupBy(p => p.id);

            List<CaixaTotalPayload> llistaTotal = new List<CaixaTotalPayload>();
            foreach (var codi in ProductesCodi)
            {
                CaixaTotalPayload payload = new CaixaTotalPayload();
                payload.id = codi.Key;
                foreach (var item in codi)
                {
                    if (payload.id == item.id)
                    {
                        payload.caixesTotals = payload.caixesTotals + item.caixesTotals;
                        payload.dataFinal = item.dataFinal;
                    }
                }
                llistaTotal.Add(payload);
            }

            return llistaTotal;
        }
        /// <summary>
        /// Splits a sortida's history into consecutive 24-hour windows. They start at the first
        /// state's Inici (not at midnight) and continue while the window start is before the last
        /// state's Final. Estats must be non-empty, or indexing at 0 throws.
        /// </summary>
        private List<CaixaTotalPayload> ConstruirProductes(Sortida Sortida)
        {
            List<CaixaTotalPayload> LlistaP = new List<CaixaTotalPayload>();
            DateTime DataInterval = Sortida.Estats[0].Inici;
            while (DataInterval < Sortida.Estats[Sortida.Estats.Count() - 1].Final)
            {
                int produccio = 0;
                DateTime DataSuma = DataInterval.AddDays(1);
                // Both bounds are inclusive, so a state starting exactly on a window boundary is
                // counted in two adjacent windows.
                List<Sortida.EstatSortida> llistaDays = Sortida.Estats.FindAll(c => c.Inici >= DataInterval && c.Inici <= DataSuma);
                // A window with no starting state adds nothing. An idle day therefore makes this
                // machine's list shorter than the others.
                if (llistaDays.Count > 0)
                {
                    // Daily output is the growth of the cumulative PaletsTotals counter between
                    // the first and last matching states in list order; 120 then 185 gives 65, and
                    // a single state gives 0. The id packs the first state's date as year*10000 +
                    // month*100 + day, so each calendar day maps to one integer that also sorts in
                    // time order.
                    produccio = llistaDays[llistaDays.Count() - 1].PaletsTotals - llistaDays[0].PaletsTotals;
                    CaixaTotalPayload p = new CaixaTotalPayload() { dataFinal = llistaDays[0].Inici, caixesTotals = produccio, id = llistaDays[0].Inici.Year * 10000 + llistaDays[0].Inici.Month * 100 + llistaDays[0].Inici.Day, nom = Sortida.NomTraduit };
                    LlistaP.Add(p);
                }
                DataInterval = DataInterval.AddDays(1);
            }
            return LlistaP;
        }

        /// <summary>
        /// Entrada counterpart of the sortida overload: one per-day list per entrada, with each
        /// list's last item given the list length as its total.
        /// </summary>
        private List<List<CaixaTotalPayload>> ConstruirProductesLlista(List<Entrada> ListSortida)
        {
            List<List<CaixaTotalPayload>> llista = new List<List<CaixaTotalPayload>>();
            foreach (Entrada s in ListSortida)
            {
                List<CaixaTotalPayload> LlistaP = ConstruirProductes(s);
                LlistaP.Last().total = LlistaP.Count();
                llista.Add(LlistaP);
            }
            return llista;
        }

        /// <summary>
        /// Same grouping as ConstruirProductesOrdre, but over all machines' entries at once, giving
        /// one cross-machine sum per date key. The first key encountered becomes the first total
        /// cell.
        /// </summary>
        private List<CaixaTotalPayload> ConstruirProductesTotals(List<CaixaTotalPayload> LlistaP)
        {
            var ProductesCodi = LlistaP.GroupBy(p => p.id);

            List<CaixaTotalPayload> llistaTotal = new List<CaixaTotalPayload>();
            foreach (var codi in ProductesCodi)
            {
                CaixaTotalPayload payload = new CaixaTotalPayload();
                payload.id = codi.Key;
                foreach (var item in codi)
                {
                    if (payload.id == item.id)
                    {
                        payload.caixesTotals = payload.caixesTotals + item.caixesTotals;
                        payload.dataFinal = item.dataFinal;
                    }
                }
                llistaTotal.Add(payload);
            }

            return llistaTotal;
        }
        /// <summary>
        /// Entrada version of the day-window walk, measuring the growth of CaixesTotals (boxes)
        /// instead of pallets. It uses the same inclusive window bounds, the same skipping of empty
        /// windows and the same yyyymmdd id.
        /// </summary>
        private List<CaixaTotalPayload> ConstruirProductes(Entrada Entrada)
        {
            List<CaixaTotalPayload> LlistaP = new List<CaixaTotalPayload>();
            DateTime DataInterval = Entrada.Estats[0].Inici;
            while (DataInterval < Entrada.Estats[Entrada.Estats.Count() - 1].Final)
            {
                int produccio = 0;
                DateTime DataSuma = DataInterval.AddDays(1);
                List<Entrada.EstatEntrada> llistaDays = Entrada.Estats.FindAll(c => c.Inici >= DataInterval && c.Inici <= DataSuma);
                if (llistaDays.Count > 0)
                {
                    produccio = llistaDays[llistaDays.Count() - 1].CaixesTotals - llistaDays[0].CaixesTotals;
                    CaixaTotalPayload p = new CaixaTotalPayload() { dataFinal = llistaDays[0].Inici, caixesTotals = produccio, id = llistaDays[0].Inici.Year * 10000 + llistaDays[0].Inici.Month * 100 + llistaDays[0].Inici.Day, nom = Entrada.NomTraduit };
                    LlistaP.Add(p);
                }
                DataInterval = DataInterval.AddDays(1);
            }
            return LlistaP;
        }


        /// <summary>
        /// Draws a framed block with the period and title, a pie chart of LlistaGrupEstats and a
        /// legend table of durations and percentages. It then moves startYPieChart down 280 points
        /// from the position returned by the page check.
        /// </summary>
        public void AddPiechartParades(List<Maquina.EstadistiquesEstat> LlistaGrupEstats, Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float startYPieChart, PdfContentByte cb, string titol, PdfWriter writer)
        {
            // Slices are scaled by this sum, so they fill the whole circle even when the
            // percentages do not add up to 100. A NaN sum, which any NaN percentage causes, is
            // handled like an empty list.
            double somaPercentatge = LlistaGrupEstats.Sum(i => i.Percentatge);
            startYPieChart = AfegirNovaPaginaSiNecessaria(doc, startYPieChart, cb, DataInici, DataFinal, durationString, 250, writer);
            //Rectangle
            AfegirRectangleExterior(cb, startYPieChart, 10, 700f, 575, 720);
            AfegirPeriode(cb, DataInici, DataFinal, startYPieChart, 582, 10, 0);
            AfegirTitol(cb, titol, 290, startYPieChart, 0);
            // The pie's centre is (270, startYPieChart - 140) with radius 120. currPercent is the
            // running angle in radians; it starts at 0 (pointing right) and is shared across
            // slices, so each slice begins where the previous one ended.
            double radius = 120;
            double currPercent = 0;
            double pi = Math.PI;
            double startX = 270.0;
            startYPieChart = startYPieChart - 140;
            if (LlistaGrupEstats.Count() == 0 || double.IsNaN(somaPercentatge))
            {
                AfegirNotificacio(cb, 290, startYPieChart, 0);
            }
            else
            {
                PdfPTable Table;
                PdfPCell Cell;
                PdfPCell Cell2;
                PdfPCell Cell3;
                // Each slice is a polygon: the centre, the current rim point, then 100 rim points
                // each one hundredth of the slice's sweep further clockwise. The path closes back
                // to the centre and is filled.
                for (int j = 0; j < LlistaGrupEstats.Count(); ++j)
                {
                    StringToRGBColor(LlistaGrupEstats[j].Color, ref cb, true);
                    cb.SetLineWidth(0.01f);
                    cb.MoveTo(startX, startYPieChart);
                    cb.LineTo(startX + radius * Math.Cos(currPercent), startYPieChart + radius * Math.Sin(currPercent));
                    for (int i = 0; i < 100; ++i)
                    {
                        // Step = 2π·(p/sum·100)/10000 = 2π·(p/sum)/100, so 100 steps sweep
                        // 2π·p/sum. For p = 25 and sum = 100, each step is about 0.0157 rad and
                        // the slice covers π/2, a quarter of the circle.
                        currPercent -= (2 * pi * ((LlistaGrupEstats[j].Percentatge / somaPercentatge * 100) / 10000));
                        cb.LineTo(startX + radius * Math.Cos(currPercent), startYPieChart + radius * Math.Sin(currPercent));
                    }
                    cb.ClosePathFillStroke();
                }

                // Legend table with 3 columns of 150, 100 and 50 points. LockedWidth fixes the
                // table at 300 points so these widths apply as given.
                Table = new PdfPTable(3);
                Cell = new PdfPCell(new Phrase(Recursos.Idioma.Estat));
                Cell2 = new PdfPCell(new Phrase(Recursos.Idioma.Temps));
                Cell3 = new PdfPCell(new Phrase("%"));
                Cell.BackgroundColor = new BaseColor(220, 220, 220);
                Cell2.BackgroundColor = new BaseColor(220, 220, 220);
                Cell3.BackgroundColor = new BaseColor(220, 220, 220);
                Table.TotalWidth = 300f;
                Table.LockedWidth = true;
                float[] widths = new float[] { 150f, 100f, 50f };
                Table.SetWidths(widths);
                Table.AddCell(Cell);
                Table.AddCell(Cell2);
                Table.AddCell(Cell3);
                // Legend dots are drawn at absolute page coordinates, starting at (157, 451) just
                // inside the first column; the leading spaces in each state name leave room for
                // them. Neither the dots nor the table follow startYPieChart.
                double startXX = 157;
                double startYY = 451;
                TimeSpan TotalTime = new TimeSpan();
                for (int i = 0; i < LlistaGrupEstats.Count(); ++i)
                {
                    Table.AddCell("      " + LlistaGrupEstats[i].Estat);
                    Table.AddCell(LlistaGrupEstats[i].Duracio.Days.ToString() + "d " +
                                  LlistaGrupEstats[i].Duracio.Hours.ToString() + "h " +
                                  LlistaGrupEstats[i].Duracio.Minutes.ToString() + "m " +
                                  LlistaGrupEstats[i].Duracio.Seconds.ToString() + "s");
                    Table.AddCell(LlistaGrupEstats[i].Percentatge.ToString());

                    StringToRGBColor(LlistaGrupEstats[i].Color, ref cb, true);
                    cb.Circle(startXX, startYY, 5);
                    cb.Fill();
                    cb.SetRGBColorFill(0, 0, 0);
                    // Row i + 1 is the row just added (row 0 is the header), so the next dot moves
                    // down by that row's rendered height.
                    startYY = startYY - Table.GetRowHeight(i + 1);
                    TotalTime += LlistaGrupEstats[i].Duracio;
                    // After the last state, adds a shaded totals row with the summed durations and
                    // a fixed 100, whatever the listed percentages add up to.
                    if (i + 1 == LlistaGrupEstats.Count())
                    {
                        PdfPCell Cell4 = new PdfPCell(new Phrase(Recursos.Idioma.Total));
                        Cell4.BackgroundColor = new BaseColor(220, 220, 220);
                        Table.AddCell(Cell4);
                        PdfPCell Cell5 = new PdfPCell(new Phrase(TotalTime.Days.ToString() + "d " +
                                                                 TotalTime.Hours.ToString() + "h " +
                                                                 TotalTime.Minutes.ToString() + "m " +
                                                                 TotalTime.Seconds.ToString() + "s"));
                        Cell5.BackgroundColor = new BaseColor(220, 220, 220);
                        Table.AddCell(Cell5);
                        PdfPCell Cell6 = new PdfPCell(new Phrase("100"));
                        Cell6.BackgroundColor = new BaseColor(220, 220, 220);
                        Table.AddCell(Cell6);
                        startYY = startYY - Table.GetRowHeight(i + 1);
                    }
                }
                // Written with its top edge at the fixed point (150, 475), independent of
                // startYPieChart.
                Table.WriteSelectedRows(0, -1, 150, 475f, cb);
            }
            startYPieChart = startYPieChart - 140;
        }
        /// <summary>
        /// Reserves vertical space. After the page check with 250 points, it moves positionY down
        /// 110 points (35 + 75) without drawing anything.
        /// </summary>
        public void AddEmptySpaceParent(Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float positionY, List<DateTimePair> pairs, PdfContentByte cb, PdfWriter writer)
        {
            positionY = AfegirNovaPaginaSiNecessaria(doc, positionY, cb, DataInici, DataFinal, durationString, 250, writer);
            positionY = positionY - 35;
            positionY = positionY - 75;
        }
    }
}
