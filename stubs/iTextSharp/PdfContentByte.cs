// Bridges the iTextSharp 5 API the site was written for to the served iTextSharp.LGPLv2.Core:
// the iTextSharp 5 spellings of PdfContentByte's colour methods and its double overloads,
// handed on to the served package.
using iTextSharp.text.pdf;

public static class PdfContentByteExtensions
{
    public static void SetRGBColorFill(this PdfContentByte cb, int red, int green, int blue)
    {
        cb.SetRgbColorFill(red, green, blue);
    }

    public static void SetRGBColorStroke(this PdfContentByte cb, int red, int green, int blue)
    {
        cb.SetRgbColorStroke(red, green, blue);
    }

    public static void Circle(this PdfContentByte cb, double x, double y, double r)
    {
        cb.Circle((float)x, (float)y, (float)r);
    }

    public static void Rectangle(this PdfContentByte cb, double x, double y, double w, double h)
    {
        cb.Rectangle((float)x, (float)y, (float)w, (float)h);
    }

    public static void SetLineWidth(this PdfContentByte cb, double value)
    {
        cb.SetLineWidth((float)value);
    }
}
