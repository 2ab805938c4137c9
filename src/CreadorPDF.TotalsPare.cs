/*
 * Builds two five-column iTextSharp tables for a PDF report and draws each at an absolute position
 * on the page content. One table summarises cadence for a robot and for lists of input and output
 * machines. The other lists every product of the output machines with its times and total pallets.
 * Both methods take the vertical cursor `positionY` by reference, draw at it, then lower it so the
 * caller knows where the next block may start. The caller supplies an empty `PdfPTable` with five
 * columns, since each method adds its own header row and sets the column widths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IoT_Web.Maquines;

namespace IoT_Web
{   
    public partial class CreadorPDF
    {   
        /// <summary>
        /// Draws a centred title, then one header row and at most one data row per machine: the
        /// robot first, then each `Entrada`, then each `Sortida`. A machine gets a row only if its
        /// `Cadencies` list is not empty. Each row holds the name, total running time, and maximum,
        /// average and minimum cadence, with a unit label for that kind of machine. `positionY`
        /// ends 230 points lower whatever the row count, so a long table can run into whatever is
        /// drawn next.
        /// </summary>
        private void AfegirTaulaTotalMaquinaParent(iTextSharp.text.pdf.PdfPTable table, iTextSharp.text.pdf.PdfContentByte cb, ref float positionY, Robot robot, List<Entrada> entrades, List<Sortida> sortides)
        {   
            // `l` and `n` only set the horizontal centre of the title. With these values it is 40
            // + 500 / 2 = 290, which is passed as an int.
            double l = 40;
            double n = 500;
            // Fill and stroke are set to black before the title is drawn, so colours left by
            // earlier drawing do not carry over.
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetRGBColorStroke(0, 0, 0);

            AfegirTitol(cb, Recursos.Idioma.Cadencies, Convert.ToInt32(l + n / 2), positionY - 5, 0);
            // The cursor drops by one point after the title. The table is then placed 20 points
            // below this, at `positionY - 20`, so it clears the title text.
            positionY -= 1;
            // The header cells share a light grey background (220, 220, 220) so the header row
            // stands apart from the data rows. Their order sets the column order that every data
            // row below must follow.
            iTextSharp.text.pdf.PdfPCell cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(Recursos.Idioma.NomMaquina))
            {
                HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
            };
            cell.BackgroundColor = new iTextSharp.text.BaseColor(220, 220, 220);

            iTextSharp.text.pdf.PdfPCell cell2 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(Recursos.Idioma.TempsTotalFuncionament))
            {
                HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
            };
            cell2.BackgroundColor = new iTextSharp.text.BaseColor(220, 220, 220);

            iTextSharp.text.pdf.PdfPCell cell3 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(Recursos.Idioma.Cadencia + " Max"))
            {
                HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
            };
            cell3.BackgroundColor = new iTextSharp.text.BaseColor(220, 220, 220);

            iTextSharp.text.pdf.PdfPCell cell4 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(Recursos.Idioma.CadenciaMitja))
            {
                HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
            };
            cell4.BackgroundColor = new iTextSharp.text.BaseColor(220, 220, 220);

            iTextSharp.text.pdf.PdfPCell cell5 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(Recursos.Idioma.Cadencia + " Min"))
            {
                HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
            };
            cell5.BackgroundColor = new iTextSharp.text.BaseColor(220, 220, 220);

            // A `PdfPTable` must have `TotalWidth` set before `WriteSelectedRows` can place it at
            // absolute coordinates. Five columns of 110 add up to the same 550 points.
            table.TotalWidth = 550;

            float[] ample = new float[5] { 110, 110, 110, 110, 110 };
            // The array length must match the table's column count, or iTextSharp rejects the
            // widths. The equal values give each column a fifth of the 550-point width.
            table.SetWidths(ample);

            // `PdfPTable` fills cells left to right and starts a new row after every fifth cell.
            // Every branch below therefore adds exactly five cells per machine, or later cells
            // would shift into the wrong columns.
            table.AddCell(cell);
            table.AddCell(cell2);
            table.AddCell(cell3);
            table.AddCell(cell4);
            table.AddCell(cell5);

            // The robot row is skipped entirely when it has no cadence samples. This also keeps
            // `Max` below from running on an empty sequence.
            if (robot.Cadencies.Count() > 0)
            {
                cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(robot.NomTraduit))
                {
                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
                };
                table.AddCell(cell);

                cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(robot.DadesGeneriques.TempsTotalFuncionament))
                {
                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
                };
                table.AddCell(cell);

                // The maximum is taken over all samples, zeros included. The `Replace` call swaps
                // every occurrence of the `Cadencia` resource text in the unit label for a space,
                // so the number is followed by the rest of that label.
                cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(robot.Cadencies.Max(c => c.Valor).ToString() + Recursos.Idioma.CadenciaCiclosMinut.Replace(Recursos.Idioma.Cadencia, " ")))
                {
                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
                };
                table.AddCell(cell);

                // Average and minimum ignore zero samples, which would otherwise pull both values
                // down. For samples {0, 4, 6}, max is 6, average is 5 and minimum is 4.
                if (robot.Cadencies.Where(c => c.Valor != 0).Count() > 0)
                {
                    // `Math.Round(…, 2)` keeps two decimals, so an average of 16/3 prints as 5.33.
                    // `ToString` uses the current culture, so the decimal separator follows the
                    // server's culture.
                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(Math.Round(robot.Cadencies.Where(c => c.Valor != 0).Average(c => c.Valor), 2).ToString() + Recursos.Idioma.CadenciaCiclosMinut.Replace(Recursos.Idioma.Cadencia, " ")))
                    {
                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
                    };
                    table.AddCell(cell);

                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(robot.Cadencies.Where(c => c.Valor != 0).Min(c => c.Valor).ToString() + Recursos.Idioma.CadenciaCiclosMinut.Replace(Recursos.Idioma.Cadencia, " ")))
                    {
                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
                    };
                    table.AddCell(cell);
                }
                else
                {
                    // When every sample is zero, `Average` and `Min` over the filtered sequence
                    // would throw. Both cells therefore show a literal 0 with the unit, which
                    // keeps the row at five cells.
                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("0" + Recursos.Idioma.CadenciaCiclosMinut.Replace(Recursos.Idioma.Cadencia, " ")))
                    {
                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
                    };
                    table.AddCell(cell);

                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("0" + Recursos.Idioma.CadenciaCiclosMinut.Replace(Recursos.Idioma.Cadencia, " ")))
                    {
                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
                    };
                    table.AddCell(cell);
                }
            }

            // Each input machine follows the same five-cell layout as the robot, but its cadences
            // use the `CadenciaCajasMinut` unit label.
            foreach (Entrada entrada in entrades)
            { 
                if (entrada.Cadencies.Count() > 0)
                {
                	cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(entrada.NomTraduit))
	                {
	                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
	                };
	                table.AddCell(cell);

	                cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(entrada.DadesGeneriques.TempsTotalFuncionament))
	                {
	                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
	                };
	                table.AddCell(cell);

	                // Over a span longer than one day, the per-product `ProductesCadencia` figures
	                // are used instead of the raw `Cadencies` samples. For example, 06:00 one day
	                // to 07:00 the next is about 1.04 days and takes this branch, while exactly 24
	                // hours is not greater than 1 and uses `Cadencies`.
	                if ((entrada.Final - entrada.Inici).TotalDays > 1)
		            {
		               	// This maximum is read from `ProductesCadencia`, not from the `Cadencies`
		               	// list that the row check above tested.
		               	cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(entrada.ProductesCadencia.Max(c => c.cadencia).ToString() + Recursos.Idioma.CadenciaCajasMinut.Replace(Recursos.Idioma.Cadencia, " ")))
		                {
		                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
		                };
		                table.AddCell(cell);
		            
		                // When every product cadence is zero, `Average` over the filtered sequence
		                // throws `InvalidOperationException`. The catch then averages all values,
		                // zeros included, so the column still gets its cell.
		                try
		                {
		                	cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(Math.Round(entrada.ProductesCadencia.Where(c => c.cadencia != 0).Average(c => c.cadencia), 2).ToString() + Recursos.Idioma.CadenciaCajasMinut.Replace(Recursos.Idioma.Cadencia, " ")))
			                {
			                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
			                };
			                table.AddCell(cell);
		                }
		                catch(Exception e) 
		                { 	
		                	cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(Math.Round(entrada.ProductesCadencia.Average(c => c.cadencia), 2).ToString() + Recursos.Idioma.CadenciaCajasMinut.Replace(Recursos.Idioma.Cadencia, " ")))
			                {
			                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
			                };
			                table.AddCell(cell);
		                }
		                
		                // This follows the same pattern for the minimum: zero values are excluded
		                // first, and if that leaves nothing, the minimum over all values is shown
		                // instead.
		                try
		                {
		                	cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(entrada.ProductesCadencia.Where(c => c.cadencia != 0).Min(c => c.cadencia).ToString() + Recursos.Idioma.CadenciaCajasMinut.Replace(Recursos.Idioma.Cadencia, " ")))
			                {
			                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
			                };
			                table.AddCell(cell);
		                }
		                catch(Exception e) 
		                { 	
		                	cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(entrada.ProductesCadencia.Min(c => c.cadencia).ToString() + Recursos.Idioma.CadenciaCajasMinut.Replace(Recursos.Idioma.Cadencia, " ")))
			                {
			                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
			                };
			                table.AddCell(cell);
		                }
		            }
		            else
		            {
		                // For spans of one day or less, the raw samples are used with the same
		                // zero filtering and literal-zero fallback as the robot row.
		                cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(entrada.Cadencies.Max(c => c.Valor).ToString() + Recursos.Idioma.CadenciaCajasMinut.Replace(Recursos.Idioma.Cadencia, " ")))
		                {
		                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
		                };
		                table.AddCell(cell);
		                
		                if (entrada.Cadencies.Where(c => c.Valor != 0).Count() > 0)
		                {
		                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(Math.Round(entrada.Cadencies.Where(c => c.Valor != 0).Average(c => c.Valor), 2).ToString() + Recursos.Idioma.CadenciaCajasMinut.Replace(Recursos.Idioma.Cadencia, " ")))
		                    {
		                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
		                    };
		                    table.AddCell(cell);
		
		                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(entrada.Cadencies.Where(c => c.Valor != 0).Min(c => c.Valor).ToString() + Recursos.Idioma.CadenciaCajasMinut.Replace(Recursos.Idioma.Cadencia, " ")))
		                    {
		                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
		                    };
		                    table.AddCell(cell);
		                }
		                else
		                {
		                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("0" + Recursos.Idioma.CadenciaCajasMinut.Replace(Recursos.Idioma.Cadencia, " ")))
		                    {
		                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
		                    };
		                    table.AddCell(cell);
		
		                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("0" + Recursos.Idioma.CadenciaCajasMinut.Replace(Recursos.Idioma.Cadencia, " ")))
		                    {
		                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
		                    };
		                    table.AddCell(cell);
		                }
		            }
                }
            }

            // Output machines mirror the input-machine logic exactly, including the one-day switch
            // and the catch fallbacks. Only the unit label differs: `CadenciaPaletsHora`.
            foreach (Sortida sortida in sortides)
            { 
                if (sortida.Cadencies.Count() > 0)
                {
                	cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(sortida.NomTraduit))
	                {
	                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
	                };
	                table.AddCell(cell);

	                cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(sortida.DadesGeneriques.TempsTotalFuncionament))
	                {
	                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
	                };
	                table.AddCell(cell);

	                // The same day threshold as for inputs decides between `ProductesCadencia` and
	                // `Cadencies`.
	                if ((sortida.Final - sortida.Inici).TotalDays > 1)
		            {
		               	cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(sortida.ProductesCadencia.Max(c => c.cadencia).ToString() + Recursos.Idioma.CadenciaPaletsHora.Replace(Recursos.Idioma.Cadencia, " ")))
		                {
		                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
		                };
		                table.AddCell(cell);
		                
		                try
		                {
		                	cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(Math.Round(sortida.ProductesCadencia.Where(c => c.cadencia != 0).Average(c => c.cadencia), 2).ToString() + Recursos.Idioma.CadenciaPaletsHora.Replace(Recursos.Idioma.Cadencia, " ")))
			                {
			                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
			                };
			                table.AddCell(cell);
		                }
		                catch(Exception e) 
		                { 	
		                	cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(Math.Round(sortida.ProductesCadencia.Average(c => c.cadencia), 2).ToString() + Recursos.Idioma.CadenciaPaletsHora.Replace(Recursos.Idioma.Cadencia, " ")))
			                {
			                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
			                };
			                table.AddCell(cell);
		                }
		                
		               	try
		                {
		                	cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(sortida.ProductesCadencia.Where(c => c.cadencia != 0).Min(c => c.cadencia).ToString() + Recursos.Idioma.CadenciaPaletsHora.Replace(Recursos.Idioma.Cadencia, " ")))
			                {
			                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
			                };
			                table.AddCell(cell);
		                }
		                catch(Exception e) 
		                { 	
		                	cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(sortida.ProductesCadencia.Min(c => c.cadencia).ToString() + Recursos.Idioma.CadenciaPaletsHora.Replace(Recursos.Idioma.Cadencia, " ")))
			                {
			                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
			                };
			                table.AddCell(cell);
		                }
		            }
		            else
		            {
		                cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(sortida.Cadencies.Max(c => c.Valor).ToString() + Recursos.Idioma.CadenciaPaletsHora.Replace(Recursos.Idioma.Cadencia, " ")))
		                {
		                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
		                };
		                table.AddCell(cell);
		                
		                if (sortida.Cadencies.Where(c => c.Valor != 0).Count() > 0)
		                {
		                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(Math.Round(sortida.Cadencies.Where(c => c.Valor != 0).Average(c => c.Valor), 2).ToString() + Recursos.Idioma.CadenciaPaletsHora.Replace(Recursos.Idioma.Cadencia, " ")))
		                    {
		                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
		                    };
		                    table.AddCell(cell);
		
		                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(sortida.Cadencies.Where(c => c.Valor != 0).Min(c => c.Valor).ToString() + Recursos.Idioma.CadenciaPaletsHora.Replace(Recursos.Idioma.Cadencia, " ")))
		                    {
		                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
		                    };
		                    table.AddCell(cell);
		                }
		                else
		                {
		                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("0" + Recursos.Idioma.CadenciaPaletsHora.Replace(Recursos.Idioma.Cadencia, " ")))
		                    {
		                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
		                    };
		                    table.AddCell(cell);
		
		                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("0" + Recursos.Idioma.CadenciaPaletsHora.Replace(Recursos.Idioma.Cadencia, " ")))
		                    {
		                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
		                    };
		                    table.AddCell(cell);
		                }
		            }
                }
            }
            
            // Rows 0 to -1 means all rows. The table's top-left corner is placed at x = 20 and y =
            // `positionY - 20` in page coordinates, where y grows upward, so the table extends
            // downward from there.
            table.WriteSelectedRows(0, -1, 20, positionY - 20, cb);

            // This is a fixed drop that does not use the table's measured height, unlike the
            // product table below.
            positionY -= 230;

            // Fill is reset to black so the caller's next drawing starts from a known colour.
            cb.SetRGBColorFill(0, 0, 0);
        }

        /// <summary>
        /// Lists every product of every output machine, one row each: machine name, product id,
        /// start, end and total pallets. The table is placed at the current cursor, and the cursor
        /// is then moved below it. The `titol` argument is not read here.
        /// </summary>
        private void AfegirTaulaProductesParent(iTextSharp.text.pdf.PdfPTable table, iTextSharp.text.pdf.PdfContentByte cb, string titol, ref float positionY, List<Sortida> sortides)
        {
            iTextSharp.text.pdf.PdfPCell cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(Recursos.Idioma.NomMaquina))
            {
                HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
            };
            cell.BackgroundColor = new iTextSharp.text.BaseColor(220, 220, 220);

            iTextSharp.text.pdf.PdfPCell cell2 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("SKU"))
            {
                HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
            };
            cell2.BackgroundColor = new iTextSharp.text.BaseColor(220, 220, 220);

            iTextSharp.text.pdf.PdfPCell cell3 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(Recursos.Idioma.IniciDurada))
            {
                HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
            };
            cell3.BackgroundColor = new iTextSharp.text.BaseColor(220, 220, 220);

            iTextSharp.text.pdf.PdfPCell cell4 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(Recursos.Idioma.Fi))
            {
                HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
            };
            cell4.BackgroundColor = new iTextSharp.text.BaseColor(220, 220, 220);

            iTextSharp.text.pdf.PdfPCell cell5 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(Recursos.Idioma.PaletsTotals))
            {
                HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
            };
            cell5.BackgroundColor = new iTextSharp.text.BaseColor(220, 220, 220);

            // The width is set here too so that `WriteSelectedRows` can place the table
            // absolutely. Five columns of 112 add up to 560.
            table.TotalWidth = 560;

            float[] ample = new float[5] { 112, 112, 112, 112, 112 };
            table.SetWidths(ample);

            table.AddCell(cell);
            table.AddCell(cell2);
            table.AddCell(cell3);
            table.AddCell(cell4);

            // The fifth header cell completes the header row. Every product below then adds
            // exactly five cells, so each product fills one row.
            table.AddCell(cell5);


            // Products are listed in the order of `sortides` and then of each machine's
            // `Productes`. Nothing is sorted or merged here, so a product that appears on two
            // machines shows up twice.
            foreach (Sortida sortida in sortides)
            { 
                foreach(Maquina.Producte producte in sortida.Productes)
                {
                    // The machine column uses the product's own `NomMaquina2` value rather than
                    // the `Sortida` name.
                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(producte.NomMaquina2))
                    {
                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
                    };
                    table.AddCell(cell);
                    
                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(producte.ProducteId))
                    {
                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
                    };
                    table.AddCell(cell);


                    // Times are shown as day/month and 24-hour time without the year. For example,
                    // 14:05:09 on 3 March prints as "03/03 14:05:09".
                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(producte.Inici.ToString("dd/MM HH:mm:ss")))
                    {
                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
                    };
                    table.AddCell(cell);

                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(producte.Final.ToString("dd/MM HH:mm:ss")))
                    {
                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
                    };
                    table.AddCell(cell);

                    cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(producte.PaletsTotals.ToString()))
                    {
                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER
                    };
                    table.AddCell(cell);

                }
            }

            // The table's top edge sits at the cursor itself, with no 20-point gap like the
            // cadence table.
            table.WriteSelectedRows(0, -1, 20, positionY, cb);

            // The cursor drops by the table's real height but by at least 150 points. A 90-point
            // table moves it 150, and a 320-point table moves it 320, so long product lists push
            // later content down.
            positionY -= Math.Max(150, table.TotalHeight);

            // Fill is reset to black after drawing, as at the end of the cadence table.
            cb.SetRGBColorFill(0, 0, 0);
        }
    }
}
