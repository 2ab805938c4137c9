/*
 * Writes black text onto a PDF content layer, either as a free string or as a centred label
 * followed by the alarm count from the statically imported LlistaAlarmes.
 */
using static IoT_Web.Maquines.Maquina;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Linq;
using System.Web;

namespace IoT_Web
{
    public partial class CreadorPDF
    {
        public void AfegirText(PdfContentByte cb, float midaText, string text, float x, float y, float r)
        {
            // Afegir text
            cb.SetRGBColorFill(0, 0, 0);
            // With no arguments, CreateFont gives standard Helvetica. The font must be set before
            // any text is shown.
            cb.SetFontAndSize(BaseFont.CreateFont(), midaText);

            // ShowTextAligned only works between BeginText and EndText, so each method keeps that
            // pair balanced.
            cb.BeginText();
            cb.ShowTextAligned(Element.ALIGN_LEFT, text, x, y, r);
            cb.EndText();
        }

        public void AfegirNumeroAlarmes(PdfContentByte cb, string text, float x, float y, float rotation)
        {
            //  Color text
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetRGBColorStroke(0, 0, 0);

            // Model text
            cb.SetFontAndSize(BaseFont.CreateFont(), 12);

            cb.BeginText();

            // Convert.ToInt32 rounds x to the nearest integer and sends halves to even, so 12.5
            // draws at 12 and 13.5 at 14. For example, "Alarmes" with three entries prints
            // "Alarmes: 3".
            cb.ShowTextAligned(Element.ALIGN_CENTER, text + ": " + LlistaAlarmes.Count().ToString(), Convert.ToInt32(x), y, rotation);

            cb.EndText();
        }
    }
}
