/*
 * Builds Telerik RadDocument content in memory and exports it as a PDF file, replacing any
 * existing file of that name. SaveTableToPdf writes rows of text. SaveImagesToPdf writes a title
 * and then one section per image, scaling each image to fit the page. Both set a page margin of 50
 * on every side.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.FormatProviders.Pdf;
using System.Windows;
using System.Drawing;
using System.Drawing.Imaging;

namespace FenriRix.Utilities
{
    public static class PdfManager
    {
        /// <summary>
        /// Writes a title and one line per row, the first row in bold, cells set apart by " | ".
        /// </summary>
        public static void SaveTableToPdf(string title, string fileName, IList<string[]> rows)
        {
            Section section = new Section();
            RadDocument document = new RadDocument()
            {
                SectionDefaultPageMargin = new Padding(50.0),
                ParagraphDefaultSpacingAfter = 4.0
            };

            Paragraph titleParagraph = new Paragraph() { TextAlignment = RadTextAlignment.Center };
            titleParagraph.Inlines.Add(new Span(title) { FontSize = 20, FontWeight = FontWeights.Bold });
            section.Blocks.Add(titleParagraph);

            for (int i = 0; i < rows.Count; i++)
            {
                Paragraph rowParagraph = new Paragraph() { TextAlignment = RadTextAlignment.Left };
                // Each row becomes one line of text; the header row stands apart only by its bold
                // weight.
                rowParagraph.Inlines.Add(new Span(string.Join(" | ", rows[i])) { FontSize = 9, FontWeight = i == 0 ? FontWeights.Bold : FontWeights.Normal });
                section.Blocks.Add(rowParagraph);
            }
            document.Sections.Add(section);

            // FileMode.Create overwrites an existing file of the same name.
            using (Stream s = new FileStream(fileName, FileMode.Create))
            {
                new PdfFormatProvider().Export(document, s);
            }
        }

        public static void SaveImagesToPdf(string projectName, string fileName, Dictionary<string, Image> images)
        {
            // The first section carries the title and the first image; each later image gets its
            // own section.
            Section section = new Section();

            // Create a default document, which will serve as a container for the created sections
            RadDocument document = new RadDocument()
            {
                SectionDefaultPageMargin = new Padding(50.0),
                ParagraphDefaultSpacingAfter = 30.0
            };

            // Create a cover letter
            Paragraph p = new Paragraph()
            {
                TextAlignment = Telerik.Windows.Documents.Layout.RadTextAlignment.Center
            };
            Span projectNameSpan = new Span(projectName)
            {
                FontSize = 28,
                FontWeight = FontWeights.Bold
            };
            p.Inlines.Add(projectNameSpan);
            section.Blocks.Add(p);

            foreach(var image in images)
            {
                // section is null for every image after the first, because it is cleared once
                // added below.
                if (section == null)
                {
                    section = new Section();
                }

                using (Stream stream = new MemoryStream())
                {
                    Paragraph imageTitleParagraph = new Paragraph()
                    {
                        TextAlignment = Telerik.Windows.Documents.Layout.RadTextAlignment.Left
                    };

                    var imageTitle = new Span(image.Key)
                    {
                        FontSize = 18,
                        FontWeight = FontWeights.Bold,
                    };

                    imageTitleParagraph.Inlines.Add(imageTitle);

                    Paragraph imageParagraph = new Paragraph()
                    {
                        TextAlignment = Telerik.Windows.Documents.Layout.RadTextAlignment.Center
                    };
                    section.Blocks.Add(imageTitleParagraph);

                    Bitmap bitmap = new Bitmap(image.Value);
                    #region ResizeImage
                    // Correct image size so it fits into a page
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);

                    // The usable area inside the margins; the height keeps a further 75 spare.
                    double maxWidth = section.PageSize.Width - (section.PageMargin.Left + section.PageMargin.Right);
                    double maxHeight = section.PageSize.Height - (section.PageMargin.Top + section.PageMargin.Bottom) - 75;
                    System.Windows.Size size = new System.Windows.Size();

                    // This equals Height * maxWidth / Width, the height after shrinking to
                    // maxWidth: a 1000 x 500 bitmap with maxWidth 500 gives 250.
                    double scaledHeight = (1 - (bitmap.Width - maxWidth) / bitmap.Width) * bitmap.Height;

                    // Too wide but fits once shrunk to maxWidth; otherwise, if too tall, shrunk to
                    // maxHeight; otherwise kept at its own size. When a too-wide image reaches the
                    // second branch, scaledHeight >= maxHeight means the new width, Width *
                    // maxHeight / Height, is at most maxWidth.
                    if (bitmap.Width > maxWidth && scaledHeight < maxHeight)
                    {
                        size.Width = maxWidth;
                        size.Height = scaledHeight;
                    }
                    else if (bitmap.Height > maxHeight)
                    {
                        size.Width = ((1 - (bitmap.Height - maxHeight) / bitmap.Height) * bitmap.Width);
                        size.Height = maxHeight;
                    }
                    else
                    {
                        size.Width = bitmap.Width;
                        size.Height = bitmap.Height;
                    }
                    #endregion
                    // The bitmap was needed only for its size and its PNG bytes, which are already
                    // written to stream.
                    bitmap.Dispose();

                    // ImageFormat.Png.ToString() supplies "Png" as the format name for the PNG
                    // bytes in stream.
                    ImageInline imageInline = new ImageInline(stream, size, ImageFormat.Png.ToString());

                    // Draw a formatted image in the pdf document
                    imageParagraph.Inlines.Add(imageInline);
                    section.Blocks.Add(imageParagraph);

                    document.Sections.Add(section);
                    // Clearing section makes the next image start a new one and tells the check
                    // after the loop that nothing is pending.
                    section = null;
                }
            }
            // With no images the cover section is still to be added.
            if (section != null)
            {
                document.Sections.Add(section);
            }
            PdfFormatProvider provider = new PdfFormatProvider();
            using (Stream s = new FileStream(fileName, FileMode.Create))
            {
                // Deflate level 1 is applied to images during export.
                provider.ExportSettings.ImagesDeflaterCompressionLevel = 1;
                provider.Export(document, s);
            }
        }
    }
}
