// Stand-in for Telerik UI for WPF (PDF export of the document model), written from the calls
// FenriRix makes. Lays the document out page by page and writes it with PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.FormatProviders.Pdf
{
    public class PdfExportSettings
    {
        /// <summary>0 (fastest) to 9 (smallest) for the compressed image and content streams.</summary>
        public int ImagesDeflaterCompressionLevel { get; set; } = 6;
    }

    public class PdfFormatProvider
    {
        private const double PointsPerDip = 72.0 / 96.0;

        public PdfExportSettings ExportSettings { get; set; } = new PdfExportSettings();

        public void Export(RadDocument document, Stream output)
        {
            using (PdfDocument pdf = new PdfDocument())
            {
                int level = this.ExportSettings.ImagesDeflaterCompressionLevel;
                pdf.Options.CompressContentStreams = level > 0;
                pdf.Options.FlateEncodeMode = level <= 3 ? PdfFlateEncodeMode.BestSpeed : level >= 7 ? PdfFlateEncodeMode.BestCompression : PdfFlateEncodeMode.Default;

                foreach (Section section in document.Sections)
                {
                    new SectionWriter(pdf, section, document.ParagraphDefaultSpacingAfter).Write();
                }

                if (pdf.PageCount == 0)
                {
                    pdf.AddPage();
                }

                pdf.Save(output, false);
            }
        }

        /// <summary>Writes one section from the top of a new page, wrapping text and starting pages as they fill.</summary>
        private class SectionWriter
        {
            private readonly PdfDocument pdf;
            private readonly Section section;
            private readonly double defaultSpacingAfter;
            private XGraphics graphics;
            private double y;

            public SectionWriter(PdfDocument pdf, Section section, double defaultSpacingAfter)
            {
                this.pdf = pdf;
                this.section = section;
                this.defaultSpacingAfter = defaultSpacingAfter;
            }

            private double Left
            {
                get { return this.section.PageMargin.Left * PointsPerDip; }
            }

            private double Width
            {
                get { return (this.section.PageSize.Width - this.section.PageMargin.Left - this.section.PageMargin.Right) * PointsPerDip; }
            }

            private double Bottom
            {
                get { return (this.section.PageSize.Height - this.section.PageMargin.Bottom) * PointsPerDip; }
            }

            public void Write()
            {
                this.NewPage();
                foreach (Paragraph paragraph in this.section.Blocks.OfType<Paragraph>())
                {
                    this.WriteParagraph(paragraph);
                    this.y += this.defaultSpacingAfter * PointsPerDip;
                }

                this.graphics.Dispose();
            }

            private void NewPage()
            {
                this.graphics?.Dispose();
                PdfPage page = this.pdf.AddPage();
                page.Width = XUnit.FromPoint(this.section.PageSize.Width * PointsPerDip);
                page.Height = XUnit.FromPoint(this.section.PageSize.Height * PointsPerDip);
                this.graphics = XGraphics.FromPdfPage(page);
                this.y = this.section.PageMargin.Top * PointsPerDip;
            }

            private void WriteParagraph(Paragraph paragraph)
            {
                // Lines of (width, height, draw at x,y) pieces; a piece is a run of words or an image.
                List<List<Piece>> lines = new List<List<Piece>> { new List<Piece>() };
                double lineWidth = 0;
                foreach (Inline inline in paragraph.Inlines)
                {
                    foreach (Piece piece in this.Pieces(inline))
                    {
                        if (lineWidth + piece.Width > this.Width && lines.Last().Count > 0)
                        {
                            lines.Add(new List<Piece>());
                            lineWidth = 0;
                        }

                        lines.Last().Add(piece);
                        lineWidth += piece.Width;
                    }
                }

                foreach (List<Piece> line in lines.Where(l => l.Count > 0))
                {
                    double height = line.Max(p => p.Height);
                    if (this.y + height > this.Bottom && this.y > this.section.PageMargin.Top * PointsPerDip)
                    {
                        this.NewPage();
                    }

                    double width = line.Sum(p => p.Width);
                    double x = this.Left;
                    if (paragraph.TextAlignment == RadTextAlignment.Center)
                    {
                        x += (this.Width - width) / 2;
                    }
                    else if (paragraph.TextAlignment == RadTextAlignment.Right)
                    {
                        x += this.Width - width;
                    }

                    foreach (Piece piece in line)
                    {
                        piece.Draw(this.graphics, x, this.y + height - piece.Height);
                        x += piece.Width;
                    }

                    this.y += height;
                }
            }

            private IEnumerable<Piece> Pieces(Inline inline)
            {
                Span span = inline as Span;
                if (span != null && !string.IsNullOrEmpty(span.Text))
                {
                    XFont font = new XFont("Arial", span.FontSize * PointsPerDip, span.FontWeight.ToOpenTypeWeight() >= 600 ? XFontStyleEx.Bold : XFontStyleEx.Regular);
                    foreach (string word in span.Text.Split(' '))
                    {
                        string text = word + " ";
                        XSize size = this.graphics.MeasureString(text, font);
                        yield return new Piece(size.Width, font.GetHeight(), (g, x, top) => g.DrawString(text, font, XBrushes.Black, new XRect(x, top, size.Width, font.GetHeight()), XStringFormats.TopLeft));
                    }
                }

                ImageInline image = inline as ImageInline;
                if (image != null)
                {
                    double width = Math.Min(image.Size.Width * PointsPerDip, this.Width);
                    double height = image.Size.Width > 0 ? image.Size.Height * PointsPerDip * (width / (image.Size.Width * PointsPerDip)) : 0;
                    byte[] data = image.ImageData;
                    yield return new Piece(width, height, (g, x, top) =>
                    {
                        using (MemoryStream stream = new MemoryStream(data))
                        using (XImage picture = XImage.FromStream(stream))
                        {
                            g.DrawImage(picture, x, top, width, height);
                        }
                    });
                }
            }
        }

        private class Piece
        {
            public Piece(double width, double height, Action<XGraphics, double, double> draw)
            {
                this.Width = width;
                this.Height = height;
                this.Draw = draw;
            }

            public double Width { get; private set; }

            public double Height { get; private set; }

            public Action<XGraphics, double, double> Draw { get; private set; }
        }
    }
}
