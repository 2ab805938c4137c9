/*
 * Draws report charts onto a PDF page through iTextSharp's direct content. One is a horizontal
 * timeline bar of machine states, coloured by product. Three are donut charts, each with a side
 * table of per-item counts, durations and percentages. Every method takes the running vertical
 * position by ref, lets AfegirNovaPaginaSiNecessaria adjust it first (asking for 250 points),
 * draws period, title and frame, and finally lowers it so the next chart drawn with the same
 * variable lands below. The three donut methods share one body and differ only in header labels,
 * table and dot positions, and how far the empty case moves down. All drawing goes through the
 * shared PdfContentByte, so a colour or line width set by one step stays in effect until another
 * step changes it.
 */
using IoT_Web;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace IoT_Web
{
    public partial class CreadorPDF
    {
        /// <summary>
        /// Maps each state onto a bar 500 points wide starting at x 40. A state's left edge comes
        /// from its offset from DataInici and its width from its Duracio, both as fractions of
        /// totalTime in milliseconds. Under the bar it draws date labels built from pairs and a
        /// product legend built from DadesGenerals.ProductesFabricats. With no states, or no
        /// product with a usable name, only the notice is drawn. In every case positionY ends 220
        /// points (70 + 150) below where the page check left it.
        /// </summary>
        public void AddBarchartFormer(List<Maquines.Maquina.EstatMaquina> llistaEstats, Document doc, DateTime DataInici, DateTime DataFinal, string durationString, double totalTime, ref float positionY, List<DateTimePair> pairs, PdfContentByte cb, string titol, PdfWriter writer)
        {
            // x1 is the fixed left edge of the bar area and x is recomputed per state; y holds a
            // state's width, not a vertical coordinate, and yf is the 50-point bar height passed
            // to every block.
            double x1 = 40;
            double x = 40;
            double y = 0;
            double yf = 50;
            int width = 500;

            // Runs before anything is drawn so that, if a new page is started, the frame, title
            // and bars all use the returned position.
            positionY = AfegirNovaPaginaSiNecessaria(doc, positionY, cb, DataInici, DataFinal, durationString, 250, writer);

            AfegirRectangleExterior(cb, positionY, 10, 212, 575, 230);

            //Afegim periode
            AfegirPeriode(cb, DataInici, DataFinal, positionY, 582, 10, 0);

            //Afegim títol
            int xTitol = Convert.ToInt32(x1 + (width / 2));
            // xTitol is 40 + 500/2 = 290, the horizontal middle of the bar area, the same x the
            // donut methods pass as a literal.
            AfegirTitol(cb, titol, xTitol, positionY, 0);

            //Hem de baixar positionY per a que el rectangle quadri amb el titol.
            positionY = positionY - 70;

            // An empty state list only gets the notice, 50 points below the lowered position; no
            // date labels or legend are drawn.
            if (llistaEstats.Count() == 0)
            {
                int xNotFound = Convert.ToInt32(x1 + (width / 2));
                AfegirNotificacio(cb, xNotFound, positionY - 50, 0);
            }
            else
            {

                // notFound stays true unless some manufactured product has a name that is non-null
                // and neither "-" nor "0"; the null test comes first, so Equals is never called on
                // a null name.
                bool notFound = true;
                foreach (KeyValuePair<string, Maquines.Maquina.InformacioProducte> dada in DadesGenerals.ProductesFabricats)
                {
                    if ((dada.Value.Nom != null && !dada.Value.Nom.Equals("-")) && (!dada.Value.Nom.Equals("0")))
                    {
                        notFound = false;
                    }
                }
                // Products exist but all carry placeholder names, so the same notice replaces the
                // chart.
                if (notFound)
                {
                    int xNotFound = Convert.ToInt32(x1 + (width / 2));
                    AfegirNotificacio(cb, xNotFound, positionY - 50, 0);
                }
                else
                {
                    // Legend entries pairing each product name and quantity with its colour,
                    // consumed by AddIndexProductes.
                    List<LlistaProductesIndex> lppLlistaProductesIndex = new List<LlistaProductesIndex>();

                    //Creem la nostra llista amb productes i el numero de productes, amb colors.
                    int ContColors = 0;
                    // Entries follow the dictionary's enumeration order and entry n takes colour n
                    // of Constants.LlistaColorsProducte, so that list needs at least as many
                    // colours as there are products. Placeholder names are not filtered here, so
                    // they also get an entry and a colour.
                    foreach (KeyValuePair<string, Maquines.Maquina.InformacioProducte> dada in DadesGenerals.ProductesFabricats)
                    {

                        LlistaProductesIndex llp = new LlistaProductesIndex();
                        llp.NomProducte = dada.Value.Nom;
                        llp.Quantitat = dada.Value.Quantitat;
                        llp.Color = Constants.LlistaColorsProducte[ContColors];

                        ContColors++;

                        lppLlistaProductesIndex.Add(llp);
                    }

                    for (int j = 0; j < llistaEstats.Count(); j++)
                    {
                        Maquines.Maquina.EstatMaquina ef = llistaEstats[j];

                        // States with no product ("-" or "0") or with EstatId 2 are given white
                        // before the colour is applied, so they show as blank stretches of the
                        // bar.
                        if (ef.ProducteId.Equals("-") || ef.ProducteId.Equals("0") || ef.EstatId == 2)
                        {
                            ef.Color = "white";
                        }

                        // Applies the state's colour string to cb; the block drawn next uses it.
                        StringToRGBColor(ef.Color, ref cb, true);

                        // Offset from DataInici scaled onto the 500-point width: with totalTime
                        // 86,400,000 ms (one day) and a state starting 6 h in (21,600,000 ms), x =
                        // 40 + 21,600,000 × 500 / 86,400,000 = 165.
                        x = x1 + ((llistaEstats[j].Inici - DataInici).TotalMilliseconds * width) / totalTime;
                        // Same scaling for the duration: a 3 h state in that day gives 10,800,000
                        // / 86,400,000 × 500 = 62.5 points, so the block spans 165 to 227.5.
                        y = (llistaEstats[j].Duracio.TotalMilliseconds / totalTime) * width;

                        // The block is placed at the lowered positionY with the computed start x,
                        // width y and height yf.
                        DibuixarRectangleExterior(cb, x, positionY, y, yf);

                    }

                    // Day labels go 20 points and hour labels 30 points below the bar, both from
                    // the same pairs list.
                    AddDateTextDies(positionY - 20, 0, pairs, cb, DataFinal);
                    AddDateTextHores(positionY - 30, 0, pairs, cb, DataFinal);
                    // The product legend sits 105 points below the bar.
                    AddIndexProductes(positionY - 105, lppLlistaProductesIndex, cb);
                }
            }

            //Aqui restarem 150 per a que la següent gràfica hagi d'anar 200 per avall. Així tenim espai entre aquesta i la gràfica.
            positionY = positionY - 150;
        }

        /// <summary>
        /// Draws a framed donut of LlistaAlarmesFreq beside a five-column table: name, alarm count,
        /// its percentage, duration and duration percentage, closed by a grey total row. Slice
        /// angles come from each Percentatge divided by their sum, so the slices close the full
        /// circle whatever scale the percentages use. The table and its colour dots sit at fixed
        /// page coordinates (table top at y 730), while the frame and donut follow startYPieChart.
        /// An empty list gets only a framed notice, and the position drops 300 points in total.
        /// </summary>
        public void AddDonutchartAlarmesParent(List<Paletitzador.AlarmesTotals> LlistaAlarmesFreq, Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float startYPieChart, PdfContentByte cb, string titol, PdfWriter writer)
        {

            // Every slice is sized as its Percentatge over this sum: for 30 and 10 the sum is 40
            // and the slices take 75% and 25% of the circle.
            double TotalAlarmesFreq = LlistaAlarmesFreq.Sum(i => i.Percentatge);

            startYPieChart = AfegirNovaPaginaSiNecessaria(doc, startYPieChart, cb, DataInici, DataFinal, durationString, 250, writer);

            //Afegim Periode
            AfegirPeriode(cb, DataInici, DataFinal, startYPieChart, 582, 10, 0);

            //Afegim Títol
            AfegirTitol(cb, titol, 290, startYPieChart, 0);

            // Empty list: frame, notice 100 points down, then a further 200-point drop.
            if (LlistaAlarmesFreq.Count() == 0)
            {
                //Rectangle exterior.
                AfegirRectangleExterior(cb, startYPieChart, 10, 210, 575, 230);

                startYPieChart = startYPieChart - 100;

                int xNotFound = Convert.ToInt32(290);
                AfegirNotificacio(cb, xNotFound, startYPieChart, 0);

                //Perquè el següent chart quedi 200 per avall.
                startYPieChart = startYPieChart - 200;
            }
            else
            {

                //Centre + Ample   110(centreMesPeu)+115(amplefpie)-75
                double cx = 95;
                // cx is the slice radius (95 for the coloured ring, later 75 for the white centre)
                // and cy the running angle in radians. cy is shared by every slice and both loops,
                // so each wedge starts where the previous one ended.
                double cy = 0;
                // π as a literal; each step below uses 2 × mod.
                double mod = 3.14159265358979;

                // Used as the x coordinate of the donut centre; the centre's y is startYPieChart.
                double centreYPuntPie = 110;

                // Temporary 100-point drop; the frame call below adds the 100 back.
                startYPieChart = startYPieChart - 100;

                PdfPTable table = new PdfPTable(5);

                PdfPCell maquina = new PdfPCell(new Phrase(Recursos.Idioma.NomMaquina));
                PdfPCell numeroAlarmes = new PdfPCell(new Phrase(Recursos.Idioma.NumeroAlarmes));
                PdfPCell numeroAlarmesPercent = new PdfPCell(new Phrase("%"));
                PdfPCell duracio = new PdfPCell(new Phrase(Recursos.Idioma.Duracio));
                PdfPCell duracioPercent = new PdfPCell(new Phrase("%"));

                // Header cells use grey 220; the total row uses the lighter 230.
                maquina.BackgroundColor = new BaseColor(220, 220, 220);
                numeroAlarmes.BackgroundColor = new BaseColor(220, 220, 220);
                numeroAlarmesPercent.BackgroundColor = new BaseColor(220, 220, 220);
                duracio.BackgroundColor = new BaseColor(220, 220, 220);
                duracioPercent.BackgroundColor = new BaseColor(220, 220, 220);

                table.TotalWidth = 350;
                table.LockedWidth = true;
                float[] widths = new float[] { 100, 50, 50, 90, 50 };
                // Relative widths 100:50:50:90:50 sum to 340 and are scaled to the locked
                // 350-point total, so the name column gets about 103 points.
                table.SetWidths(widths);

                table.AddCell(maquina);
                table.AddCell(numeroAlarmes);
                table.AddCell(numeroAlarmesPercent);
                table.AddCell(duracio);
                table.AddCell(duracioPercent);

                double xCoordinate = 228;
                // Dots go at x 228, 8 points inside the table's left edge at 220; the first dot is
                // 35 points below the table top at 730.
                double yCoordinate = 695; //Location of the leftmost corner of PdfPTable
                float tableHeight = 0f;

                TimeSpan timespanMax = new TimeSpan();

                int totalNumAlarmes = 0;

                for (int i = 0; i < LlistaAlarmesFreq.Count(); i++)
                {
                    // The leading spaces keep the name text clear of the colour dot drawn at the
                    // start of the row.
                    table.AddCell("      " + LlistaAlarmesFreq[i].Nom);
                    table.AddCell(LlistaAlarmesFreq[i].NumAlarmesTotals.ToString());
                    table.AddCell(LlistaAlarmesFreq[i].Percentatge.ToString() + " %");
                    // Shows only the Days, Hours, Minutes and Seconds components, so 26 h 30 min
                    // 15 s prints "1d 2h 30m 15s" and milliseconds are dropped.
                    table.AddCell(LlistaAlarmesFreq[i].Duracio.Days.ToString() + "d " + LlistaAlarmesFreq[i].Duracio.Hours.ToString() + "h " + LlistaAlarmesFreq[i].Duracio.Minutes.ToString() + "m " + LlistaAlarmesFreq[i].Duracio.Seconds.ToString() + "s");
                    table.AddCell(LlistaAlarmesFreq[i].PercentatgeDuracio.ToString() + " %");

                    //PUNTET COLOR.
                    StringToRGBColor(LlistaAlarmesFreq[i].Color, ref cb, true);
                    // A filled dot of radius 5 in the item's colour, used as the legend key
                    // linking row and slice.
                    cb.Circle(xCoordinate, yCoordinate, 5);
                    cb.Fill();
                    
                    //Tornem a color negre.
                    cb.SetRGBColorFill(0, 0, 0);

                    // Row 0 is the header, so item i is row i+1. Moving the dot down by that row's
                    // measured height keeps each dot level with its row even when a long name
                    // makes the row taller.
                    yCoordinate = yCoordinate - table.GetRowHeight(i + 1);

                    //To calculate total height of table
                    tableHeight += table.GetRowHeight(i + 1);

                    // Running totals feed the total row: alarm counts are summed, and durations
                    // are added as TimeSpans, so days carry over.
                    totalNumAlarmes += LlistaAlarmesFreq[i].NumAlarmesTotals;
                    timespanMax = timespanMax + LlistaAlarmesFreq[i].Duracio;

                }

                //Fila Total

                PdfPCell maquinaTotal = new PdfPCell(new Phrase(Recursos.Idioma.Total));
                // Total row, built after all data rows so it is the table's last row.
                maquinaTotal.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(maquinaTotal);

                PdfPCell numberAlarmesTotal = new PdfPCell(new Phrase(totalNumAlarmes.ToString()));
                numberAlarmesTotal.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(numberAlarmesTotal);

                // Both percentage totals are the fixed text "100 %", not sums of the rows.
                PdfPCell numberAlarmesPercentTotal = new PdfPCell(new Phrase("100 %"));
                numberAlarmesPercentTotal.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(numberAlarmesPercentTotal);

                // The summed duration uses the same d/h/m/s format as the rows.
                PdfPCell durationTotal = new PdfPCell(new Phrase(timespanMax.Days.ToString() + "d " + timespanMax.Hours.ToString() + "h " + timespanMax.Minutes.ToString() + "m " + timespanMax.Seconds.ToString() + "s"));
                durationTotal.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(durationTotal);

                PdfPCell durationPercentTotal = new PdfPCell(new Phrase("100 %"));
                durationPercentTotal.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(durationPercentTotal);

                //ALTURA DE LA TAULA + ALTURA DE LES DEFINICIONS : punts de dalt i a baix.
                tableHeight += 25;

                //amplada del chart.
                double mida1 = 220; //x on comença el chart.
                double mida2 = yCoordinate - 20; //y on comença el chart.

                string currentLang = InfoSessio.Sessio.getLanguageCurrentUser();
                // tableHeight now holds the data-row heights plus 25 for the header and total
                // rows, raised to at least 150; that minimum sets the smallest frame and centre
                // offset below.
                tableHeight = Math.Max(150, tableHeight);

                // Rows 0 to -1 means every row; the table's top-left corner is placed at page
                // point (220, 730) whatever startYPieChart is.
                table.WriteSelectedRows(0, -1, 220, 730, cb);

                // The +100 undoes the earlier drop, so the frame is anchored at the position after
                // the page check. With the minimum tableHeight of 150 the arguments become 230 and
                // 250, 20 more than the empty-case 210 and 230.
                AfegirRectangleExterior(cb, startYPieChart + 100, 10, 80 + tableHeight, 575, 100 + tableHeight);

                // The centre moves down by half the table height less 70: 5 points for tableHeight
                // 150, 55 for 250.
                startYPieChart = startYPieChart - ((tableHeight / 2) - 70);

                //MULTIPLICEM * 100 + LA HEM DE DIVIDIR ENTRE 100 PER A QUE CANTIDADES PETITS ENS SURTI MES GROSSET I MANTENPREM LA PROPORCIÓ.
                //100 per lluny del centre.
                for (int i = 0; i < LlistaAlarmesFreq.Count(); i++)
                {

                    // Outer ring: one wedge of radius 95 per item, filled and outlined in the
                    // item's colour.
                    StringToRGBColor(LlistaAlarmesFreq[i].Color, ref cb, true);
                    cb.SetLineWidth(0.01D);
                    cb.MoveTo(centreYPuntPie, startYPieChart);
                    //linea fina
                    //ROTATE 180 +GRAUS PER CANVIAR LA PROPORCIÓ EN SENTIT CONTRARI ALS RELLOTGE.
                    cb.LineTo(centreYPuntPie + cx * Math.Cos(cy), startYPieChart + cx * Math.Sin(cy));
                    //LA ROTACIÓ JA ESTÀ FET.

                    for (int j = 0; j < 100; j++)
                    {
                        // Each of the 100 steps subtracts 2π × (Percentatge / total) / 100, so a
                        // slice sweeps 2π × Percentatge / total clockwise. For 30 of 40 that is
                        // 270° in steps of 2.7°. After the last slice cy has fallen by a full 2π.
                        cy -= 2 * mod * ((LlistaAlarmesFreq[i].Percentatge / TotalAlarmesFreq * 100) / 10000);
                        cb.LineTo(centreYPuntPie + cx * Math.Cos(cy), startYPieChart + cx * Math.Sin(cy));
                    }
                    // Closing the path joins the last arc point back to the centre, giving a
                    // 101-point polygon approximating the wedge.
                    cb.ClosePathFillStroke();
                }

                //per centram al mig porem sino queda un rectangle.
                cx = 75;

                //110 per  més prop del centre a mitja distancia.
                for (int i = 0; i < LlistaAlarmesFreq.Count(); i++)
                {

                    // A second pass over the same angles draws white wedges of radius 75 from the
                    // centre. Starting at cy = -2π points the same way as 0, so they cover the
                    // inner part of every coloured wedge and leave a 20-point ring.
                    cb.SetRGBColorStroke(255, 255, 255);
                    cb.SetRGBColorFill(255, 255, 255);
                    cb.SetLineWidth(0.01D);
                    cb.MoveTo(centreYPuntPie, startYPieChart);
                    cb.LineTo(centreYPuntPie + cx * Math.Cos(cy), startYPieChart + cx * Math.Sin(cy));

                    for (int j = 0; j < 100; j++)
                    {
                        cy -= 2 * mod * ((LlistaAlarmesFreq[i].Percentatge / TotalAlarmesFreq * 100) / 10000);
                        cb.LineTo(centreYPuntPie + cx * Math.Cos(cy), startYPieChart + cx * Math.Sin(cy));
                    }
                    cb.ClosePathFillStroke();
                }

                //La distància de les gràfiques la dexarem enlloc fix i el pdf ja l'adaptarem.
                //Perquè el següent chart quedi 200 per avall.
                startYPieChart = startYPieChart - 200;
            }
        }

        /// <summary>
        /// Same layout and drawing as AddDonutchartAlarmesParent, with Recursos.Idioma.Mosaic as
        /// the first header. The table top sits at page y 420 with dots starting at 385, and an
        /// empty list drops the position 250 points instead of 300.
        /// </summary>
        public void AddDonutchartProductesAlarmesParent(List<Paletitzador.AlarmesTotals> LlistaAlarmesFreq, Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float startYPieChart, PdfContentByte cb, string titol, PdfWriter writer)
        {

            // Slice sizes are Percentatge over this sum, as in the other donut methods.
            double TotalAlarmesFreq = LlistaAlarmesFreq.Sum(i => i.Percentatge);

            startYPieChart = AfegirNovaPaginaSiNecessaria(doc, startYPieChart, cb, DataInici, DataFinal, durationString, 250, writer);

            //Afegim Periode
            AfegirPeriode(cb, DataInici, DataFinal, startYPieChart, 582, 10, 0);

            //Afegim Títol
            AfegirTitol(cb, titol, 290, startYPieChart, 0);

            // Empty list: frame, notice 100 points down, then 150 more.
            if (LlistaAlarmesFreq.Count() == 0)
            {
                //Rectangle exterior.
                AfegirRectangleExterior(cb, startYPieChart, 10, 210, 575, 230);

                startYPieChart = startYPieChart - 100;

                int xNotFound = Convert.ToInt32(290);
                AfegirNotificacio(cb, xNotFound, startYPieChart, 0);

                //Perquè el següent chart quedi 150 per avall.
                startYPieChart = startYPieChart - 150;
            }
            else
            {
                //Centre + Ample   110(centreMesPeu)+115(amplefpie)-75

                double cx = 95;
                // cy runs through both drawing passes; cx changes from 95 to 75 between them.
                double cy = 0;
                double mod = 3.14159265358979;

                // Used as the x of the donut centre; its y is startYPieChart.
                double centreYPuntPie = 110;

                startYPieChart = startYPieChart - 100;

                PdfPTable table = new PdfPTable(5);

                PdfPCell maquina = new PdfPCell(new Phrase(Recursos.Idioma.Mosaic));
                PdfPCell numeroAlarmes = new PdfPCell(new Phrase(Recursos.Idioma.NumeroAlarmes));
                PdfPCell numeroAlarmesPercent = new PdfPCell(new Phrase("%"));
                PdfPCell duracio = new PdfPCell(new Phrase(Recursos.Idioma.Duracio));
                PdfPCell duracioPercent = new PdfPCell(new Phrase("%"));

                maquina.BackgroundColor = new BaseColor(220, 220, 220);
                numeroAlarmes.BackgroundColor = new BaseColor(220, 220, 220);
                numeroAlarmesPercent.BackgroundColor = new BaseColor(220, 220, 220);
                duracio.BackgroundColor = new BaseColor(220, 220, 220);
                duracioPercent.BackgroundColor = new BaseColor(220, 220, 220);

                table.TotalWidth = 350;
                table.LockedWidth = true;
                float[] widths = new float[] { 100, 50, 50, 90, 50 };
                table.SetWidths(widths);

                table.AddCell(maquina);
                table.AddCell(numeroAlarmes);
                table.AddCell(numeroAlarmesPercent);
                table.AddCell(duracio);
                table.AddCell(duracioPercent);

                double xCoordinate = 228;
                // The first dot is 35 points below this table's top at 420.
                double yCoordinate = 385; //Location of the leftmost corner of PdfPTable
                float tableHeight = 0f;

                TimeSpan timespanMax = new TimeSpan();

                int totalNumAlarmes = 0;

                for (int i = 0; i < LlistaAlarmesFreq.Count(); i++)
                {
                    table.AddCell("      " + LlistaAlarmesFreq[i].Nom);
                    table.AddCell(LlistaAlarmesFreq[i].NumAlarmesTotals.ToString());
                    table.AddCell(LlistaAlarmesFreq[i].Percentatge.ToString() + " %");
                    table.AddCell(LlistaAlarmesFreq[i].Duracio.Days.ToString() + "d " + LlistaAlarmesFreq[i].Duracio.Hours.ToString() + "h " + LlistaAlarmesFreq[i].Duracio.Minutes.ToString() + "m " + LlistaAlarmesFreq[i].Duracio.Seconds.ToString() + "s");
                    table.AddCell(LlistaAlarmesFreq[i].PercentatgeDuracio.ToString() + " %");

                    //PUNTET COLOR.
                    StringToRGBColor(LlistaAlarmesFreq[i].Color, ref cb, true);
                    cb.Circle(xCoordinate, yCoordinate, 5);
                    cb.Fill();

                    //Tornem a color negre.
                    cb.SetRGBColorFill(0, 0, 0);

                    // Item i is row i+1 after the header; the dot follows that row's height.
                    yCoordinate = yCoordinate - table.GetRowHeight(i + 1);

                    //To calculate total height of table
                    tableHeight += table.GetRowHeight(i + 1);

                    totalNumAlarmes += LlistaAlarmesFreq[i].NumAlarmesTotals;
                    // Durations are summed as TimeSpans for the total row.
                    timespanMax = timespanMax + LlistaAlarmesFreq[i].Duracio;

                }

                //Fila Total

                PdfPCell maquinaTotal = new PdfPCell(new Phrase(Recursos.Idioma.Total));
                maquinaTotal.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(maquinaTotal);

                PdfPCell numberAlarmesTotal = new PdfPCell(new Phrase(totalNumAlarmes.ToString()));
                numberAlarmesTotal.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(numberAlarmesTotal);

                PdfPCell numberAlarmesPercentTotal = new PdfPCell(new Phrase("100 %"));
                numberAlarmesPercentTotal.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(numberAlarmesPercentTotal);

                PdfPCell durationTotal = new PdfPCell(new Phrase(timespanMax.Days.ToString() + "d " + timespanMax.Hours.ToString() + "h " + timespanMax.Minutes.ToString() + "m " + timespanMax.Seconds.ToString() + "s"));
                durationTotal.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(durationTotal);

                PdfPCell durationPercentTotal = new PdfPCell(new Phrase("100 %"));
                durationPercentTotal.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(durationPercentTotal);

                //ALTURA DE LA TAULA + ALTURA DE LES DEFINICIONS : punts de dalt i a baix.
                tableHeight += 25;

                //amplada del chart.
                double mida1 = 220; //x on comença el chart.
                double mida2 = yCoordinate - 20; //y on comença el chart.

                string currentLang = InfoSessio.Sessio.getLanguageCurrentUser();
                // Data-row heights plus 25 for the header and total rows, at least 150.
                tableHeight = Math.Max(150, tableHeight);

                // Every row is written with its top-left corner at page point (220, 420),
                // independent of startYPieChart.
                table.WriteSelectedRows(0, -1, 220, 420, cb);

                // The +100 restores the post-check position as the frame anchor; the height terms
                // grow with the table.
                AfegirRectangleExterior(cb, startYPieChart + 100, 10, 80 + tableHeight, 575, 100 + tableHeight);

                // The centre moves down by tableHeight/2 − 70, e.g. 5 points at the 150 minimum.
                startYPieChart = startYPieChart - ((tableHeight / 2) - 70);

                //MULTIPLICEM * 100 + LA HEM DE DIVIDIR ENTRE 100 PER A QUE CANTIDADES PETITS ENS SURTI MES GROSSET I MANTENPREM LA PROPORCIÓ.
                //100 per lluny del centre.
                for (int i = 0; i < LlistaAlarmesFreq.Count(); i++)
                {

                    StringToRGBColor(LlistaAlarmesFreq[i].Color, ref cb, true);
                    cb.SetLineWidth(0.01D);
                    cb.MoveTo(centreYPuntPie, startYPieChart);
                    //linea fina
                    //ROTATE 180 +GRAUS PER CANVIAR LA PROPORCIÓ EN SENTIT CONTRARI ALS RELLOTGE.
                    cb.LineTo(centreYPuntPie + cx * Math.Cos(cy), startYPieChart + cx * Math.Sin(cy));
                    //LA ROTACIÓ JA ESTÀ FET.

                    for (int j = 0; j < 100; j++)
                    {
                        // Each of 100 steps turns 1/100 of the slice's share of 2π clockwise.
                        cy -= 2 * mod * ((LlistaAlarmesFreq[i].Percentatge / TotalAlarmesFreq * 100) / 10000);
                        cb.LineTo(centreYPuntPie + cx * Math.Cos(cy), startYPieChart + cx * Math.Sin(cy));
                    }
                    cb.ClosePathFillStroke();
                }

                //per centram al mig porem sino queda un rectangle.
                cx = 75;

                //110 per  més prop del centre a mitja distancia.
                for (int i = 0; i < LlistaAlarmesFreq.Count(); i++)
                {

                    // White wedges of radius 75 over the same total angle turn the filled circle
                    // into a ring 20 points wide.
                    cb.SetRGBColorStroke(255, 255, 255);
                    cb.SetRGBColorFill(255, 255, 255);
                    cb.SetLineWidth(0.01D);
                    cb.MoveTo(centreYPuntPie, startYPieChart);
                    cb.LineTo(centreYPuntPie + cx * Math.Cos(cy), startYPieChart + cx * Math.Sin(cy));

                    for (int j = 0; j < 100; j++)
                    {
                        cy -= 2 * mod * ((LlistaAlarmesFreq[i].Percentatge / TotalAlarmesFreq * 100) / 10000);
                        cb.LineTo(centreYPuntPie + cx * Math.Cos(cy), startYPieChart + cx * Math.Sin(cy));
                    }
                    cb.ClosePathFillStroke();
                }

                //La distància de les gràfiques la dexarem enlloc fix i el pdf ja l'adaptarem.
                //Perquè el següent chart quedi 200 per avall.
                startYPieChart = startYPieChart - 200;
            }
        }
        /// <summary>
        /// Same layout and drawing as AddDonutchartAlarmesParent, with Recursos.Idioma.Mosaic and
        /// Recursos.Idioma.Palets as the first two headers. The table top is at page y 730, dots
        /// start at 705, and an empty list drops the position 250 points.
        /// </summary>
        public void AddDonutchartProductesParent(List<Paletitzador.AlarmesTotals> LlistaAlarmesFreq, Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float startYPieChart, PdfContentByte cb, string titol, PdfWriter writer)
        {

            // The circle is shared out in proportion to Percentatge over this sum.
            double TotalAlarmesFreq = LlistaAlarmesFreq.Sum(i => i.Percentatge);

            startYPieChart = AfegirNovaPaginaSiNecessaria(doc, startYPieChart, cb, DataInici, DataFinal, durationString, 250, writer);

            //Afegim Periode
            AfegirPeriode(cb, DataInici, DataFinal, startYPieChart, 582, 10, 0);

            //Afegim Títol
            AfegirTitol(cb, titol, 290, startYPieChart, 0);

            // Empty list: frame, notice 100 points down, then 150 more.
            if (LlistaAlarmesFreq.Count() == 0)
            {
                //Rectangle exterior.
                AfegirRectangleExterior(cb, startYPieChart, 10, 210, 575, 230);

                startYPieChart = startYPieChart - 100;

                int xNotFound = Convert.ToInt32(290);
                AfegirNotificacio(cb, xNotFound, startYPieChart, 0);

                //Perquè el següent chart quedi 150 per avall.
                startYPieChart = startYPieChart - 150;
            }
            else
            {
                //Centre + Ample   110(centreMesPeu)+115(amplefpie)-75

                double cx = 95;
                double cy = 0;
                double mod = 3.14159265358979;

                double centreYPuntPie = 110;

                startYPieChart = startYPieChart - 100;

                PdfPTable table = new PdfPTable(5);

                PdfPCell maquina = new PdfPCell(new Phrase(Recursos.Idioma.Mosaic));
                // The second column header is Palets; it still shows NumAlarmesTotals from each
                // item.
                PdfPCell numeroAlarmes = new PdfPCell(new Phrase(Recursos.Idioma.Palets));
                PdfPCell numeroAlarmesPercent = new PdfPCell(new Phrase("%"));
                PdfPCell duracio = new PdfPCell(new Phrase(Recursos.Idioma.Duracio));
                PdfPCell duracioPercent = new PdfPCell(new Phrase("%"));

                maquina.BackgroundColor = new BaseColor(220, 220, 220);
                numeroAlarmes.BackgroundColor = new BaseColor(220, 220, 220);
                numeroAlarmesPercent.BackgroundColor = new BaseColor(220, 220, 220);
                duracio.BackgroundColor = new BaseColor(220, 220, 220);
                duracioPercent.BackgroundColor = new BaseColor(220, 220, 220);

                table.TotalWidth = 350;
                table.LockedWidth = true;
                float[] widths = new float[] { 100, 50, 50, 90, 50 };
                table.SetWidths(widths);

                table.AddCell(maquina);
                table.AddCell(numeroAlarmes);
                table.AddCell(numeroAlarmesPercent);
                table.AddCell(duracio);
                table.AddCell(duracioPercent);

                double xCoordinate = 228;
                // The first dot is 25 points below the table top at 730, not 35 as in the first
                // donut method.
                double yCoordinate = 705; //Location of the leftmost corner of PdfPTable
                float tableHeight = 0f;

                TimeSpan timespanMax = new TimeSpan();

                int totalNumAlarmes = 0;

                for (int i = 0; i < LlistaAlarmesFreq.Count(); i++)
                {
                    table.AddCell("      " + LlistaAlarmesFreq[i].Nom);
                    table.AddCell(LlistaAlarmesFreq[i].NumAlarmesTotals.ToString());
                    table.AddCell(LlistaAlarmesFreq[i].Percentatge.ToString() + " %");
                    table.AddCell(LlistaAlarmesFreq[i].Duracio.Days.ToString() + "d " + LlistaAlarmesFreq[i].Duracio.Hours.ToString() + "h " + LlistaAlarmesFreq[i].Duracio.Minutes.ToString() + "m " + LlistaAlarmesFreq[i].Duracio.Seconds.ToString() + "s");
                    table.AddCell(LlistaAlarmesFreq[i].PercentatgeDuracio.ToString() + " %");

                    //PUNTET COLOR.
                    StringToRGBColor(LlistaAlarmesFreq[i].Color, ref cb, true);
                    cb.Circle(xCoordinate, yCoordinate, 5);
                    cb.Fill();
                    //Tornem a color negre.
                    cb.SetRGBColorFill(0, 0, 0);

                    // Row i+1 follows the header; its measured height moves the next dot down.
                    yCoordinate = yCoordinate - table.GetRowHeight(i + 1);

                    //To calculate total height of table
                    tableHeight += table.GetRowHeight(i + 1);

                    totalNumAlarmes += LlistaAlarmesFreq[i].NumAlarmesTotals;
                    timespanMax = timespanMax + LlistaAlarmesFreq[i].Duracio;

                }

                //Fila Total

                PdfPCell maquinaTotal = new PdfPCell(new Phrase(Recursos.Idioma.Total));
                maquinaTotal.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(maquinaTotal);

                PdfPCell numberAlarmesTotal = new PdfPCell(new Phrase(totalNumAlarmes.ToString()));
                numberAlarmesTotal.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(numberAlarmesTotal);

                PdfPCell numberAlarmesPercentTotal = new PdfPCell(new Phrase("100 %"));
                numberAlarmesPercentTotal.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(numberAlarmesPercentTotal);

                PdfPCell durationTotal = new PdfPCell(new Phrase(timespanMax.Days.ToString() + "d " + timespanMax.Hours.ToString() + "h " + timespanMax.Minutes.ToString() + "m " + timespanMax.Seconds.ToString() + "s"));
                durationTotal.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(durationTotal);

                PdfPCell durationPercentTotal = new PdfPCell(new Phrase("100 %"));
                durationPercentTotal.BackgroundColor = new BaseColor(230, 230, 230);
                table.AddCell(durationPercentTotal);

                //ALTURA DE LA TAULA + ALTURA DE LES DEFINICIONS : punts de dalt i a baix.
                tableHeight += 25;

                //amplada del chart.
                double mida1 = 220; //x on comença el chart.
                double mida2 = yCoordinate - 20; //y on comença el chart.

                string currentLang = InfoSessio.Sessio.getLanguageCurrentUser();
                tableHeight = Math.Max(150, tableHeight);

                // Every row is written with the table's top-left corner at page point (220, 730).
                table.WriteSelectedRows(0, -1, 220, 730, cb);

                AfegirRectangleExterior(cb, startYPieChart + 100, 10, 80 + tableHeight, 575, 100 + tableHeight);

                // Centre y drops by tableHeight/2 − 70; for tableHeight 200 that is 30 points.
                startYPieChart = startYPieChart - ((tableHeight / 2) - 70);

                //MULTIPLICEM * 100 + LA HEM DE DIVIDIR ENTRE 100 PER A QUE CANTIDADES PETITS ENS SURTI MES GROSSET I MANTENPREM LA PROPORCIÓ.
                //100 per lluny del centre.
                for (int i = 0; i < LlistaAlarmesFreq.Count(); i++)
                {

                    StringToRGBColor(LlistaAlarmesFreq[i].Color, ref cb, true);
                    cb.SetLineWidth(0.01D);
                    cb.MoveTo(centreYPuntPie, startYPieChart);
                    //linea fina
                    //ROTATE 180 +GRAUS PER CANVIAR LA PROPORCIÓ EN SENTIT CONTRARI ALS RELLOTGE.
                    cb.LineTo(centreYPuntPie + cx * Math.Cos(cy), startYPieChart + cx * Math.Sin(cy));
                    //LA ROTACIÓ JA ESTÀ FET.

                    for (int j = 0; j < 100; j++)
                    {
                        // A share of 10 in a total of 40 sweeps 90° in 100 steps of 0.9°.
                        cy -= 2 * mod * ((LlistaAlarmesFreq[i].Percentatge / TotalAlarmesFreq * 100) / 10000);
                        cb.LineTo(centreYPuntPie + cx * Math.Cos(cy), startYPieChart + cx * Math.Sin(cy));
                    }
                    cb.ClosePathFillStroke();
                }

                //per centram al mig porem sino queda un rectangle.
                cx = 75;

                //110 per  més prop del centre a mitja distancia.
                for (int i = 0; i < LlistaAlarmesFreq.Count(); i++)
                {

                    // The white inner wedges repeat the same angles at radius 75, leaving only the
                    // outer 20 points coloured.
                    cb.SetRGBColorStroke(255, 255, 255);
                    cb.SetRGBColorFill(255, 255, 255);
                    cb.SetLineWidth(0.01D);
                    cb.MoveTo(centreYPuntPie, startYPieChart);
                    cb.LineTo(centreYPuntPie + cx * Math.Cos(cy), startYPieChart + cx * Math.Sin(cy));

                    for (int j = 0; j < 100; j++)
                    {
                        cy -= 2 * mod * ((LlistaAlarmesFreq[i].Percentatge / TotalAlarmesFreq * 100) / 10000);
                        cb.LineTo(centreYPuntPie + cx * Math.Cos(cy), startYPieChart + cx * Math.Sin(cy));
                    }
                    // Each white wedge is closed and filled like the coloured one, so adjacent
                    // white wedges together cover the whole inner disc.
                    cb.ClosePathFillStroke();
                }

                //La distància de les gràfiques la dexarem enlloc fix i el pdf ja l'adaptarem.
                //Perquè el següent chart quedi 200 per avall.
                startYPieChart = startYPieChart - 200;
            }
        }
    }
}
