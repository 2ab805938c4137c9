using iTextSharp.text;
using iTextSharp.text.pdf;
using IoT_Web.OEE;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IoT_Web
{
	public partial class CreadorPDF
	{
		#region Insert CHART-OEE
		public void AddOEEchart(ResultOEE oee, Document doc, DateTime DataInici, DateTime DataFinal, string durationString, ref float startYPieChart, PdfContentByte cb, PdfWriter writer)
		{
			startYPieChart = AfegirNovaPaginaSiNecessaria(doc, startYPieChart, cb, DataInici, DataFinal, durationString, 200, writer);
			AfegirRectangleExterior(cb, startYPieChart, 10f, 120f, 575f, 140f);
			AfegirPeriode(cb, DataInici, DataFinal, startYPieChart, 582f, 10f, 0);
			AfegirTitol(cb, Recursos.Idioma.GraficaOEE, 290, startYPieChart, 0f);
			// The centres of the gauges go 100 points below the frame top. Titles are placed 60
			// above each centre.
			startYPieChart = startYPieChart - 100;




			#region ADD. Rendiment
			// The stroke colour is set again before each gauge because the previous gauge leaves
			// it grey.
			cb.SetRGBColorStroke(240, 128, 128);
			AddSemiPiechart(oee.Rendiment, 100, startYPieChart, cb, Recursos.Idioma.Rendiment);

			#endregion

			#region ADD. Disponibilitat
			cb.SetRGBColorStroke(240, 248, 128);
			AddSemiPiechart(oee.Disponibilitat, 220f, startYPieChart, cb, Recursos.Idioma.Disponibilitat);

			#endregion

			#region ADD. Qualitat
			cb.SetRGBColorStroke(240, 128, 248);
			AddSemiPiechart(oee.Qualitat, 340, startYPieChart, cb, Recursos.Idioma.Qualitat);
			#endregion

			#region ADD. General
			cb.SetRGBColorStroke(180, 248, 128);
			AddSemiPiechart(oee.General, 460, startYPieChart, cb, "OEE");

			#endregion
			startYPieChart = startYPieChart - 50;
		}

		public void AddSemiPiechart(double percentatge, float startXPieChart, float startYPieChart, PdfContentByte cb, string nomGrafica)
		{
			double radiGran = 50;
			double radiPetit = 25;

			double angle = 0;
			double pi = 3.14159265358979;

			AfegirTitol(cb, nomGrafica, startXPieChart, startYPieChart + 60, 0);

			#region 100 Percentatge
			cb.SetFontAndSize(BaseFont.CreateFont(), 14f);
			cb.BeginText();
			cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, Math.Round(percentatge, 2) + "%", startXPieChart, startYPieChart, 0f);
			cb.EndText();
			cb.SetFontAndSize(BaseFont.CreateFont(), 8f);

			cb.BeginText();
			// radiGran*3/4 is 37.5, and Convert.ToInt32 rounds it to 38. The "0" and "100" labels
			// sit 38 points either side of the centre, 10 points below it.
			cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, "0", Convert.ToInt32(startXPieChart - radiGran * 3 / 4), startYPieChart - 10, 0f);
			cb.EndText();

			cb.BeginText();
			cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, "100", Convert.ToInt32(startXPieChart + radiGran * 3 / 4), startYPieChart - 10, 0f);
			cb.EndText();

			cb.SetLineWidth(3f);
			cb.MoveTo(startXPieChart - radiPetit * Math.Cos(angle), startYPieChart + radiPetit * Math.Sin(angle));
			cb.LineTo(startXPieChart - radiGran * Math.Cos(angle), startYPieChart + radiGran * Math.Sin(angle));

			// Each step advances the angle by pi/100, so 100 steps sweep a half circle from the
			// left end over the top to the right end. The loop runs ceil(percentatge) times: 33.2
			// gives 34 steps. A negative value draws no steps.
			for (double a = 0; a < percentatge; a++)
			{
				angle += pi * 0.01;
				cb.LineTo(startXPieChart - radiPetit * Math.Cos(angle), startYPieChart + radiPetit * Math.Sin(angle));
				cb.LineTo(startXPieChart - radiGran * Math.Cos(angle), startYPieChart + radiGran * Math.Sin(angle));
			}

			cb.Stroke();
			#endregion


			#region Espai Buit Grafica 100%
			// The grey arc continues from the angle where the coloured arc stopped, so the two
			// arcs together fill the half circle. Nothing grey is drawn at 100 or above. A value
			// over 100 carries the coloured arc past the right end.
			if (100 - percentatge > 0)
			{
				// This sets the stroke colour to grey and leaves it set, so each caller has to
				// choose its own stroke colour before the next gauge.
				cb.SetRGBColorStroke(228, 228, 228);
				cb.SetLineWidth(3f);
				cb.MoveTo(startXPieChart - radiPetit * Math.Cos(angle), startYPieChart + radiPetit * Math.Sin(angle));
				cb.LineTo(startXPieChart - radiGran * Math.Cos(angle), startYPieChart + radiGran * Math.Sin(angle));

				for (double a = 0; a < (100 - percentatge); a++)
				{
					angle += pi * 0.01;
					cb.LineTo(startXPieChart - radiPetit * Math.Cos(angle), startYPieChart + radiPetit * Math.Sin(angle));
					cb.LineTo(startXPieChart - radiGran * Math.Cos(angle), startYPieChart + radiGran * Math.Sin(angle));
				}
				cb.Stroke();
			}

			#endregion
		}
		#endregion

		#region Insert LINECHART
		public void AddLinechart(Document doc, List<DadesLinechart> dades,
			   DateTime DataInici, DateTime DataFinal, string durationString,
			   bool picks, bool tendency, bool average, double totalTime, ref float positionY,
			   List<DateTimePair> pairs, PdfContentByte cb, string titol, PdfWriter writer)
		{
			positionY = AfegirNovaPaginaSiNecessaria(doc, positionY, cb, DataInici, DataFinal, durationString, 250, writer);

			double tamUnitatX = 60;


			int len = 480;
			#region ficar marc
			AfegirRectangleExterior(cb, positionY, 10f, 210, 575f, 230);
			AfegirPeriode(cb, DataInici, DataFinal, positionY, 582f, 10f, 0);
			AfegirTitol(cb, titol, Convert.ToInt32(tamUnitatX + len / 2), positionY, 0f);
			#endregion

			positionY = positionY - 150;
			double Y = 0;

			double average_height = 0;

			double maxValue = 0;
			if (dades.Count() > 0)
			{
				maxValue = dades.Max(d => d.Valor);
			}
			// With no data, or with every value at 0, the scale falls back to 0..10. This avoids
			// dividing by zero.
			if (maxValue == 0)
			{
				maxValue = 10;
			}

			float lineHeight = 130;



			#region PICKS
			if (picks && dades.Count() > 0)
			{
				cb.SetRGBColorStroke(240, 128, 128);
				cb.SetLineWidth(1f);
				// The x position is the share of the period that has passed, times 480 points.
				// With totalTime 86,400,000 ms, a sample 12 hours in maps to 240, which is x 300.
				// totalTime must be in milliseconds and not zero.
				var inici = (dades[0].Inici - DataInici).TotalMilliseconds * len / totalTime;
				cb.MoveTo(60 + inici, positionY);
				for (int i = 0; i <= dades.Count() - 1; i++)
				{
					double temp = dades[i].Valor;
					inici = ((dades[i].Inici - DataInici).TotalMilliseconds * len / totalTime);
					cb.LineTo(60 + inici, positionY + lineHeight * temp / maxValue);
					average_height += lineHeight * temp / maxValue / dades.Count();
				}
				cb.Stroke();
			}
			#endregion

			#region FICAR QUADRICULA
			cb.SetRGBColorStroke(160, 160, 160);
			cb.SetLineWidth(0.6f);
			cb.SetFontAndSize(BaseFont.CreateFont(), 6f);
			tamUnitatX = 60;
			// Six gridlines, 26 points apart, for 0/5 to 5/5 of maxValue.
			for (int i = 5; i >= 0; i--)
			{
				cb.MoveTo(tamUnitatX + len, lineHeight * i / 5 + positionY);
				cb.LineTo(tamUnitatX, lineHeight * i / 5 + positionY);
				cb.Stroke();
				cb.BeginText();
				// The label is truncated to two decimals. With maxValue 37.456 and i=3, 2247.36
				// becomes 2247, shown as 22.47.
				cb.ShowTextAligned(PdfContentByte.ALIGN_RIGHT, ((int)(maxValue * 100 * i / 5.0)/100.0).ToString(), Convert.ToInt32(tamUnitatX - 3), lineHeight * i / 5 + positionY - 2, 0f);
				cb.EndText();
				cb.Stroke();
			}
			#endregion

			#region TENDENCY

			if (tendency && dades.Count() > 0)
			{
				cb.SetRGBColorStroke(240, 240, 128);
				cb.SetLineWidth(1f);
				var inici = (dades[0].Inici - DataInici).TotalMilliseconds * len / totalTime;
				cb.MoveTo(60 + inici, positionY);

				double peracum = 0;
				Y = 0;
				int count = 0;

				// // Represento media minuts
				for (int i = 0; i < dades.Count() - 1; i++)
				{
					double temp = dades[i].Valor;
					inici = (dades[i].Inici - DataInici).TotalMilliseconds * len / totalTime;
					peracum += (dades[i].Final - dades[i].Inici).TotalMilliseconds;
					// Y sums page coordinates, not values, so Y/count is already the mean height
					// on the page.
					Y = Y + (temp / maxValue) * lineHeight + positionY;
					// Incrementar el contador
					count++;

					if (peracum >= 600000) 
					{
						cb.LineTo(60 + inici, Y / count);
						peracum = 0; Y = 0; count = 0;
					}
				}
				cb.Stroke();
			}
			#endregion

			#region AVERAGE
			if (average)
			{
				tamUnitatX = 60;
				// The line is the mean value on the chart's scale. It is computed here no matter
				// what the picks section accumulated.
				average_height = dades.Count() > 0 ? lineHeight * dades.Average(d => d.Valor) / maxValue : 0;
				cb.SetRGBColorStroke(0, 0, 255);
				cb.SetLineWidth(1f);
				cb.MoveTo(tamUnitatX, positionY + average_height);
				cb.LineTo(tamUnitatX + len, positionY + average_height);
				cb.Stroke();
			}

			#endregion
			


			#region ADD Pair of Dates in X //
			// The day labels go 30 points below the baseline and the hour labels 40 points below
			// it.
			AddDateTextDiesLineChart(positionY - 30, 0, pairs, cb, DataFinal);
			AddDateTextHoresLineChart(positionY - 40, 0, pairs, cb, DataFinal);
			#endregion

			positionY = positionY - 100; // Continue on the next chart

		}

		public void AddDateText(float positionY, float textRotation, List<DateTimePair> pairs, PdfContentByte cb)
		{
			cb.SetRGBColorFill(0, 0, 0);
			cb.SetFontAndSize(BaseFont.CreateFont(), 8f);
			for (int i = 0; i < pairs.Count(); i++)
			{
				cb.BeginText();
				cb.ShowTextAligned(Element.ALIGN_TOP, pairs[i].FromDateTime + "", 40 + i * 49, positionY, textRotation);
				cb.EndText();
				cb.Stroke();
			}

		}
		#endregion

		#region Insert BARCHART
		public void AddBarChart(Document doc, List<DadesLinechart> dades,
			   DateTime DataInici, DateTime DataFinal, string durationString,
			   bool picks, bool tendency, bool average, double totalTime, ref float positionY,
			   List<DateTimePair> pairs, PdfContentByte cb, string titol, PdfWriter writer)
		{
			positionY = AfegirNovaPaginaSiNecessaria(doc, positionY, cb, DataInici, DataFinal, durationString, 250, writer);

			double tamUnitatX = 60;
			double final = 540;

			// 540 - 60 gives a plot width of 480, the same width as the line chart.
			int len = (int)final - (int)tamUnitatX;

			#region ficar marc
			AfegirRectangleExterior(cb, positionY, 10f, 210, 575f, 230);
			AfegirPeriode(cb, DataInici, DataFinal, positionY, 582f, 10f, 0);
			AfegirTitol(cb, titol, Convert.ToInt32(tamUnitatX + len / 2), positionY, 0f);
			#endregion


			positionY = positionY - 150;

			float lineHeight = 130;

			// Agrupar per dies amb el valor maxim de cada dia i materialitzar la llista temporal
			List<DadesLinechart> deltaDades = dades
				.GroupBy(d => d.Inici.Date)
				.Select(g => new DadesLinechart
				{
					// agrupem per dies
					Inici = g.Key,
					Final = g.Key.AddDays(1).AddTicks(-1),
					Valor = g.Max(d => d.Valor) 
				})
				.ToList();


			// Crear una lista para almacenar las diferencias
			List<DadesLinechart> diferencias = new List<DadesLinechart>();

			// Verificar que deltaDades contiene datos antes de proceder.
			if (deltaDades.Any())
			{
				// Añadir el primer valor sin diferencia
				diferencias.Add(new DadesLinechart
				{
					Inici = deltaDades[0].Inici,
					Final = deltaDades[0].Final,
					Valor = deltaDades[0].Valor
				});

				// Calcular la diferencia entre cada par de valores consecutivos


				for (int i = 1; i < deltaDades.Count; i++)
				{
					// Each day after the first shows its daily maximum minus the previous day's
					// maximum. Daily maxima of 100, 130 and 125 become 100, 30 and -5.
					diferencias.Add(new DadesLinechart
					{
						Inici = deltaDades[i].Inici,
						Final = deltaDades[i].Final,
						Valor = deltaDades[i].Valor - deltaDades[i - 1].Valor
					});
				}
			}

			// Verifico que he processat idones les dades
			if (!diferencias.Any()) 
			{ 
				// With no data the frame is already drawn and positionY is already 150 lower. The
				// further 100 at the end is not applied.
				return; 
			} 


			// The scale uses absolute values because negative differences are also drawn as upward
			// bars.
			double maxValue = diferencias.Max(d => Math.Abs(d.Valor));
			if (maxValue == 0)
			{
				maxValue = 10;
			}

			double averageValue = diferencias.Average(d => d.Valor);


			#region FICAR BARES

			// Determinar donde se empieza y donde se termina el grafico
			// El espacio del grafico
			int numeroBarras = diferencias.Count;
			// Primero calculo la anchura optima de los rectangulos, con un poco de espacio entre ellos
			double barraWidth = len / (double)(numeroBarras * 1.2);
			// Reducir la anchura de la barra para que se adapte mejor al eje X y hacerlos un poco mas bonitos
			if(numeroBarras == 1)
			{
				// 480/(n*1.2) is capped at 80. Five bars give width 80 and gaps of 80/6, about
				// 13.3. One bar is 192 wide with 144 on each side.
				barraWidth = len * 0.4;
			} else
			{
				// Angostar las barras en caso que no haya suficientes puntos
				barraWidth = Math.Min(barraWidth, 80);
			}
			// Espacio que ocuparan todas las barras una vez calculadas
			double espaiBarresTotal = numeroBarras * barraWidth;
			// Espai que queda en blanco, donde se espaciaran las barras
			double espaiEntreBarres = (len - espaiBarresTotal) / (numeroBarras + 1);
			// Definir el punto de partida de la primera barra
			double xActual = tamUnitatX + espaiEntreBarres;

			// Función para generar el color RGB basado en la posición de la barra
			Func<int, (int r, int g, int b)> generateCMYKColor = (int i) =>
			{
				// Cuanto mas avanzado este el indice i, mas oscuro sera el azul del rectangulo
				double factor = (double) i / Math.Max(1, numeroBarras - 1);

				// Interpolación lineal del azul (255 -> 128)
				int r = (int)((1 - factor) * 0 + factor * 0);
				int g = (int)((1 - factor) * 0 + factor * 0);
				// Only blue varies, from 255 on the first bar to 128 on the last. Math.Max(1, n-1)
				// keeps a single bar from dividing by zero.
				int b = (int)((1 - factor) * 255 + factor * 128);

				return (r, g, b);
			};

			// Pintar cada barra
			for (int d = 0; d < diferencias.Count; d++)
			{
				var dada = diferencias[d];
				// alçada de la barra respecte l'alçada total de la grafica
				double alcadaBarra = lineHeight * Math.Abs(dada.Valor) / maxValue;

				var (r, g, b) = generateCMYKColor(d); // Método que define el color por posición
				// The fill colour has to be set again for every bar because the labels below
				// switch it to black.
				cb.SetRGBColorFill(r, g, b);

				cb.Rectangle((float)xActual, positionY, (float)barraWidth, (float)alcadaBarra);
				cb.FillStroke();

				// Añadir etiqueta superior con el valor
				string valueLabel = dada.Valor.ToString("F0");
				cb.BeginText();
				cb.SetFontAndSize(BaseFont.CreateFont(), 8);
				cb.SetRGBColorFill(0, 0, 0); // Black text

				// Alinear el texto en el centro de la barra, por encima del límite superior de la barra
				cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, valueLabel, (float)(xActual + barraWidth / 2), (float)(positionY + alcadaBarra + 10), 0);
				cb.EndText();

				// Add index bottom column
				string dateLabel = dada.Inici.ToString("dd/MM/yyyy");
				cb.BeginText();
				cb.SetFontAndSize(BaseFont.CreateFont(), 8);
				cb.SetRGBColorFill(0, 0, 0); // Black text

				// Alinear el texto en el centro de la barra, por debajo del límite inferior de la barra
				cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, dateLabel, (float)(xActual + barraWidth / 2), positionY - 10, 0);
				cb.EndText();

				// Mover a la siguiente barra
				xActual += barraWidth + espaiEntreBarres;
			}


			#endregion

			#region TENDENCY

			if (tendency)
			{
				cb.SetRGBColorStroke(240, 240, 128);
				cb.SetLineWidth(1f);
				xActual = tamUnitatX;

				cb.MoveTo(xActual, positionY);
				double sumaTotal = 0;
				// The running sum of the differences gives back each day's maximum (100, 130, 125
				// in the example above). The scale therefore has to cover the daily maxima as
				// well.
				double maxTendencia = Math.Max(maxValue, deltaDades.Max(d => Math.Abs(d.Valor)));

				// Represento evolucion valor general en cada timestamp

				foreach (var dada in diferencias)
				{
					sumaTotal += dada.Valor;

					double y = positionY + (sumaTotal / maxTendencia) * lineHeight; 

					cb.LineTo((float)(xActual + barraWidth / 2), (float)y);
					xActual += barraWidth + espaiEntreBarres;
				}

				cb.Stroke();
			}
			#endregion

			#region AVERAGE
			if (average)
			{
				cb.SetRGBColorStroke(0, 0, 255);
				cb.SetLineWidth(1f);
				// averageValue is the signed mean of the differences. A negative mean puts the
				// line below the baseline.
				cb.MoveTo(tamUnitatX, positionY + (float)(averageValue / maxValue) * lineHeight);
				cb.LineTo(final, positionY + (float)(averageValue / maxValue) * lineHeight);
				cb.Stroke();
			}
			#endregion



			positionY = positionY - 100; // Continue on the next chart

		}
		#endregion

		public void AddDateTextHores(float positionY, float textRotation, List<DateTimePair> pairs, PdfContentByte cb, DateTime DataFinal)
		{
			cb.SetRGBColorFill(0, 0, 0);
			cb.SetFontAndSize(BaseFont.CreateFont(), 8f);

			for (int i = 0; i < pairs.Count(); i++)
			// Each pair, display starting hour
			{
				var pair = pairs[i];

				var fechaHoraString = pair.FromDateTime.ToString();

				// Split la cadena en partes usando el espacio como delimitador
				var partes = fechaHoraString.Split(' ');
				// Tomar la parte que contiene la hora (la segunda parte)
				var hora = partes[1].Trim();

				cb.BeginText();
				cb.ShowTextAligned(Element.ALIGN_TOP, "  " + hora, 20 + i * 50, positionY, textRotation); // ficar la data en el eje X
				cb.EndText();
				cb.Stroke();
			}

			// Ultima entrada se imprime con el parametro de TO
			for (int i = pairs.Count() - 1; i < pairs.Count(); i++)
			{


				var pair = DataFinal;

				var fechaHoraString = pair.ToString();

				// Split la cadena en partes usando el espacio como delimitador
				var partes = fechaHoraString.Split(' ');
				// Tomar la parte que contiene la hora (la segunda parte)
				var hora = partes[1].Trim();

				// Muestra display de la hora final en el grafico
				cb.BeginText(); 
				cb.ShowTextAligned(Element.ALIGN_TOP, "  " + hora, 20 + (1 + i) * 50, positionY, textRotation); // ficar la data en el eje X
				cb.EndText();
				cb.Stroke();
			}



		}
		public void AddDateTextHoresLineChart(float positionY, float textRotation, List<DateTimePair> pairs, PdfContentByte cb, DateTime DataFinal)
		{
			cb.SetRGBColorFill(0, 0, 0);
			cb.SetFontAndSize(BaseFont.CreateFont(), 8f);

			// The last pair is skipped here. Its slot is labelled with DataFinal's time in the
			// loop below.
			for (int i = 0; i < pairs.Count()-1; i++)
			// Each pair that's not last one, display starting hour
			{
				var pair = pairs[i];

				var fechaHoraString = pair.FromDateTime.ToString();

				// Split la cadena en partes usando el espacio como delimitador
				var partes = fechaHoraString.Split(' ');
				// Tomar la parte que contiene la hora (la segunda parte)
				var hora = partes[1].Trim();

				cb.BeginText();
				cb.ShowTextAligned(Element.ALIGN_TOP, "  " + hora, 40 + i * 54, positionY, textRotation); // ficar la data en el eje X
				cb.EndText();
				cb.Stroke();
			}

			// Ultima entrada se imprime con el parametro de TO
			for (int i = pairs.Count() - 1; i < pairs.Count(); i++)
			{


				var pair = DataFinal;

				var fechaHoraString = pair.ToString();

				// Split la cadena en partes usando el espacio como delimitador
				var partes = fechaHoraString.Split(' ');
				// Tomar la parte que contiene la hora (la segunda parte)
				var hora = partes[1].Trim();

				// Muestra display de la hora final en el grafico
				cb.BeginText();
				// The final label uses a 50-point step, while the earlier ones use 54 from an
				// offset of 40.
				cb.ShowTextAligned(Element.ALIGN_TOP, "  " + hora, 72 + i * 50, positionY, textRotation); // ficar la data en el eje X
				cb.EndText();
				cb.Stroke();
			}



		}
		public void AddDateTextDies(float positionY, float textRotation, List<DateTimePair> pairs, PdfContentByte cb, DateTime DataFinal)
		{
			cb.SetRGBColorFill(0, 0, 0);
			cb.SetFontAndSize(BaseFont.CreateFont(), 8f);
			for (int i = 0; i < pairs.Count(); i++)
			{
				var pair = pairs[i];
				var fechaHoraString = pair.FromDateTime.ToShortDateString();

				cb.BeginText();
				// The "|" tick sits 12 points above its date and 20 points to the right of where
				// the date starts.
				cb.ShowTextAligned(Element.ALIGN_TOP, "|", 40 + i * 50, positionY + 12, textRotation);
				cb.ShowTextAligned(Element.ALIGN_TOP, fechaHoraString, 20 + i * 50, positionY, textRotation);
				cb.EndText();
				cb.Stroke();
			}
			// Ultima entrada se imprime con el parametro de TO
			for (int i = pairs.Count() - 1; i < pairs.Count(); i++)
			{

				var pair = DataFinal;
				var fechaHoraString = pair.ToShortDateString();

				cb.BeginText();
				cb.ShowTextAligned(Element.ALIGN_TOP, "|", 42 + i * 55, positionY + 12, textRotation);
				cb.ShowTextAligned(Element.ALIGN_TOP, fechaHoraString, 20 + (1 + i) * 50, positionY, textRotation); // ficar la data en el eje X
				cb.EndText();
				cb.Stroke();
			}



		}
		public void AddDateTextDiesLineChart(float positionY, float textRotation, List<DateTimePair> pairs, PdfContentByte cb, DateTime DataFinal)
		{
			cb.SetRGBColorFill(0, 0, 0);
			cb.SetFontAndSize(BaseFont.CreateFont(), 8f);
			for (int i = 0; i < pairs.Count()-1; i++)
			{
				var pair = pairs[i];
				var fechaHoraString = pair.FromDateTime.ToShortDateString();

				cb.BeginText();
				cb.ShowTextAligned(Element.ALIGN_TOP, "|", 60 + i * 54, positionY + 12, textRotation);
				cb.ShowTextAligned(Element.ALIGN_TOP, fechaHoraString, 40 + i * 54, positionY, textRotation);
				cb.EndText();
				cb.Stroke();
			}
			// Ultima entrada se imprime con el parametro de TO
			for (int i = pairs.Count() - 1; i < pairs.Count(); i++)
			{

				var pair = DataFinal;
				var fechaHoraString = pair.ToShortDateString();

				cb.BeginText();
				cb.ShowTextAligned(Element.ALIGN_TOP, "|", 72 + i * 52, positionY + 12, textRotation);
				cb.ShowTextAligned(Element.ALIGN_TOP, fechaHoraString, 72 + i * 50, positionY, textRotation); // ficar la data en el eje X
				cb.EndText();
				cb.Stroke();
			}



		}

		

		public void AddIndexProductes(float positionY, List<LlistaProductesIndex> LlistaProductes, PdfContentByte cb)
		{
			// The list is checked before filtering, so a list holding only filtered-out entries
			// passes and draws nothing.
			if (LlistaProductes == null || !LlistaProductes.Any())
			{
				throw new ArgumentNullException(nameof(LlistaProductes), "La lista de productos no puede ser null o estar vacía.");
			}

			if (cb == null)
			{
				throw new ArgumentNullException(nameof(cb), "PdfContentByte no puede ser null.");
			}

			cb.SetRGBColorFill(0, 0, 0);
			cb.SetFontAndSize(BaseFont.CreateFont(), 8f);
			var maxLengthNom = 17;

			string titulacioIndex = Recursos.Idioma.Index;
			AfegirTitolSmall(cb, titulacioIndex, 75 , positionY + 45, 0f);
			// The filter builds a new list but keeps the same objects. The truncation below
			// therefore changes NomProducte on the caller's items.
			LlistaProductes = LlistaProductes.Where(p => p != null && p.NomProducte != null && p.NomProducte != "-" && p.NomProducte != "0" && p.Quantitat > 0).ToList();
			foreach (var LlistaProducte in LlistaProductes)
			{
				if (LlistaProducte.NomProducte.Length > maxLengthNom)
				{
					LlistaProducte.NomProducte = LlistaProducte.NomProducte.Substring(0, maxLengthNom);
				}
			}
			var numberOfPainted = LlistaProductes.Count();
			const double startX = 20;
			double startY = positionY + 35;
			const float verticalDistance = 15;
			const float horizontalDistance = 110;


			// At most 20 entries, in columns of 4. Index 6 goes to column 1 (x 130), row 2 (30
			// points below startY).
			for (int i = 0; i < numberOfPainted && i < 20; i++)
			{
				StringToRGBColor(LlistaProductes[i].Color, ref cb, true);
				var col = startX + (i / 4) * horizontalDistance;
				var row = startY - (i % 4) * verticalDistance;

				cb.Circle(col, row, 4);
				cb.Fill();

				// The fill colour goes back to black after the circle so the name is drawn in
				// black.
				cb.SetRGBColorFill(0, 0, 0);

				AfegirNomsIndex(cb, LlistaProductes[i].NomProducte, col + 6, row - 3, 0f);
			}
		}

	}
}
