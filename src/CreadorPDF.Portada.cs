/*
 * Draws the shared cover page and the page header of the PDF reports with iTextSharp's direct
 * content. CrearPortadaPDF paints a framed cover with the logo text, the report title, the machine
 * name, the factory and a boxed period, then starts a new page. AddLogoText paints the blue logo,
 * the period, the duration and a separator line at the top of the current page, then resets the
 * colours to black.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;

namespace IoT_Web
{
    public partial class CreadorPDF
    {
        public void CrearPortadaPDF(Document doc, PdfContentByte cb, string nom, string inici, string final, string duracio, string fabrica)
        {
            // Positions are absolute PDF points measured from the bottom-left corner. On A4 (595 x
            // 842) the centre is 297.5, and the blue rule under the logo runs from x 120 to 475.
            float ample = doc.PageSize.Width;
            float alt = doc.PageSize.Height;
            float centre = ample / 2;

            // Marc de la portada
            AfegirRectangleExterior(cb, alt, 20, alt - 20, ample - 40, alt - 40);

            // Logotip
            cb.SetRGBColorFill(53, 92, 125);
            cb.SetRGBColorStroke(53, 92, 125);
            cb.SetFontAndSize(BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.CP1252, BaseFont.NOT_EMBEDDED), 40);
            cb.BeginText();
            cb.ShowTextAligned(Element.ALIGN_CENTER, "IoT_Web", centre, 700, 0);
            cb.EndText();
            cb.SetLineWidth(2);
            cb.MoveTo(120, 680);
            cb.LineTo(ample - 120, 680);
            cb.Stroke();

            // Títol: informe, màquina i fàbrica
            cb.SetRGBColorFill(0, 0, 0);
            AfegirTitol(cb, Recursos.Idioma.InformeMaquina, centre, 560, 0);
            cb.SetFontAndSize(BaseFont.CreateFont(), 30);
            cb.BeginText();
            cb.ShowTextAligned(Element.ALIGN_CENTER, nom, centre, 515, 0);
            cb.EndText();
            AfegirTitolSmall(cb, fabrica, centre, 475, 0);

            // Període de l'informe
            AfegirRectangleExterior(cb, 420, 120, 120, ample - 240, 130);
            AfegirTitolSmall(cb, Recursos.Idioma.Periode, centre, 395, 0);
            // The three period lines are left-aligned at x 140, 25 points apart, inside the box
            // drawn just above.
            AfegirText(cb, 12, Recursos.Idioma.Inici + ": " + inici, 140, 365, 0);
            AfegirText(cb, 12, Recursos.Idioma.Fi + ": " + final, 140, 340, 0);
            AfegirText(cb, 12, Recursos.Idioma.Duracio + ": " + duracio, 140, 315, 0);

            // Ends the cover, so whatever the caller draws next lands on a fresh page.
            doc.NewPage();
        }

        public void AddLogoText(Document doc, DateTime DataInici, DateTime DataFinal, string durationString, PdfContentByte cb, PdfWriter writer)
        {
            // The right edge sits 10 points in from the page border. The period and duration are
            // right-aligned 3 points inside it, and the separator line stops at it.
            float dreta = doc.PageSize.Width - 10;

            // Logotip
            cb.SetRGBColorFill(53, 92, 125);
            cb.SetFontAndSize(BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.CP1252, BaseFont.NOT_EMBEDDED), 18);
            cb.BeginText();
            cb.ShowTextAligned(Element.ALIGN_LEFT, "IoT_Web", 12, 795, 0);
            cb.EndText();

            // Període i durada
            AfegirPeriode(cb, DataInici, DataFinal, 800, dreta - 3, 0, 0);
            // The duration goes in a smaller 8-point font, 12 points below the period line.
            cb.SetFontAndSize(BaseFont.CreateFont(), 8);
            cb.BeginText();
            cb.ShowTextAligned(Element.ALIGN_RIGHT, Recursos.Idioma.Duracio + ": " + durationString, dreta - 3, 788, 0);
            cb.EndText();

            // Línia de separació
            cb.SetRGBColorStroke(53, 92, 125);
            cb.SetLineWidth(1);
            cb.MoveTo(10, 780);
            cb.LineTo(dreta, 780);
            cb.Stroke();

            // Resets fill and stroke to black so that text and lines drawn after the header do not
            // inherit the blue.
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetRGBColorStroke(0, 0, 0);
        }
    }
}
