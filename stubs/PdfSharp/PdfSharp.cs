// Stand-in for PDFsharp's GDI+ build, written from the client's calls (PrintPreviewWindow saves its page images as a
// PDF). The served PDFsharp 6.2.4 does the work; only taking a System.Drawing image is added, as a PNG stream.
extern alias Real;
using System.IO;
using RealDrawing = Real::PdfSharp.Drawing;

namespace PdfSharp.Pdf
{
    public class PdfPage
    {
        internal readonly Real::PdfSharp.Pdf.PdfPage Page = new Real::PdfSharp.Pdf.PdfPage();

        /// <summary>Width and height in points.</summary>
        public double Width { get => Page.Width.Point; set => Page.Width = RealDrawing.XUnit.FromPoint(value); }
        public double Height { get => Page.Height.Point; set => Page.Height = RealDrawing.XUnit.FromPoint(value); }
    }

    public class PdfDocument
    {
        readonly Real::PdfSharp.Pdf.PdfDocument m_doc = new Real::PdfSharp.Pdf.PdfDocument();

        public PdfPage AddPage(PdfPage page)
        {
            m_doc.AddPage(page.Page);
            return page;
        }

        public void Save(string path) => m_doc.Save(path);

        public void Close() => m_doc.Close();
    }
}

namespace PdfSharp.Drawing
{
    public class XImage
    {
        internal RealDrawing.XImage Image;

        public static XImage FromGdiPlusImage(System.Drawing.Image image)
        {
            var png = new MemoryStream();
            image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            png.Position = 0;
            return new XImage { Image = RealDrawing.XImage.FromStream(png) };
        }
    }

    public class XGraphics
    {
        RealDrawing.XGraphics m_gfx;

        public static XGraphics FromPdfPage(PdfSharp.Pdf.PdfPage page) => new XGraphics { m_gfx = RealDrawing.XGraphics.FromPdfPage(page.Page) };

        public void DrawImage(XImage image, double x, double y) => m_gfx.DrawImage(image.Image, x, y);
    }
}
