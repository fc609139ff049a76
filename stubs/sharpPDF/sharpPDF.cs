// Stand-in for sharpPDF (a small PDF writer): pdfDocument, addPage, pdfPage.addImage and
// createPDF, handed on to PDFsharp. Sizes and positions are in PDF points; an image's (x, y) is
// its top-left corner from the page's top-left corner.
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace sharpPDF
{
    public class pdfDocument
    {
        private readonly PdfDocument document = new PdfDocument();

        public pdfDocument(string title, string author)
        {
            document.Info.Title = title;
            document.Info.Author = author;
        }

        public pdfPage addPage(int width, int height)
        {
            PdfPage page = document.AddPage();
            page.Width = XUnit.FromPoint(width);
            page.Height = XUnit.FromPoint(height);
            return new pdfPage(page);
        }

        public void createPDF(string path)
        {
            document.Save(path);
        }
    }

    public class pdfPage
    {
        private readonly PdfPage page;

        internal pdfPage(PdfPage page)
        {
            this.page = page;
        }

        public int width { get { return (int)page.Width.Point; } }

        public int height { get { return (int)page.Height.Point; } }

        /// <summary>Draws a JPEG image; note the height comes before the width.</summary>
        public void addImage(byte[] jpeg, int x, int y, int height, int width)
        {
            using (XGraphics graphics = XGraphics.FromPdfPage(page))
            using (XImage image = XImage.FromStream(new MemoryStream(jpeg)))
                graphics.DrawImage(image, x, y, width, height);
        }
    }
}
