// Stand-in for Telerik UI for WPF (flow document model), written from the calls FenriRix makes.
// Sizes are in device-independent pixels (1/96 inch).
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using Telerik.Windows.Documents.Layout;

namespace Telerik.Windows.Documents.Layout
{
    public enum RadTextAlignment
    {
        Left,
        Center,
        Right
    }

    public class Padding
    {
        public Padding(double all) : this(all, all, all, all)
        {
        }

        public Padding(double left, double top, double right, double bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public double Left { get; private set; }

        public double Top { get; private set; }

        public double Right { get; private set; }

        public double Bottom { get; private set; }
    }
}

namespace Telerik.Windows.Documents.Model
{
    public class RadDocument
    {
        public RadDocument()
        {
            this.Sections = new SectionCollection(this);
        }

        /// <summary>Margin of sections that set none.</summary>
        public Padding SectionDefaultPageMargin { get; set; } = Section.DefaultPageMargin;

        public double ParagraphDefaultSpacingAfter { get; set; } = 10;

        public Collection<Section> Sections { get; private set; }

        private class SectionCollection : Collection<Section>
        {
            private readonly RadDocument document;

            public SectionCollection(RadDocument document)
            {
                this.document = document;
            }

            protected override void InsertItem(int index, Section item)
            {
                item.Document = this.document;
                base.InsertItem(index, item);
            }
        }
    }

    /// <summary>A run of blocks that starts on a new page.</summary>
    public class Section
    {
        internal static readonly Padding DefaultPageMargin = new Padding(96);
        private Padding pageMargin;

        public Section()
        {
            this.Blocks = new Collection<Block>();
        }

        /// <summary>A4 by default.</summary>
        public Size PageSize { get; set; } = new Size(793.7, 1122.5);

        /// <summary>The section's own margin, else the document's default.</summary>
        public Padding PageMargin
        {
            get { return this.pageMargin ?? this.Document?.SectionDefaultPageMargin ?? DefaultPageMargin; }
            set { this.pageMargin = value; }
        }

        public Collection<Block> Blocks { get; private set; }

        internal RadDocument Document { get; set; }
    }

    public abstract class Block
    {
    }

    public class Paragraph : Block
    {
        public Paragraph()
        {
            this.Inlines = new Collection<Inline>();
        }

        public RadTextAlignment TextAlignment { get; set; }

        public Collection<Inline> Inlines { get; private set; }
    }

    public abstract class Inline
    {
    }

    public class Span : Inline
    {
        public Span(string text)
        {
            this.Text = text;
        }

        public string Text { get; set; }

        public double FontSize { get; set; } = 16;

        public FontWeight FontWeight { get; set; } = FontWeights.Normal;
    }

    /// <summary>An image, read from the stream when made, shown at Size.</summary>
    public class ImageInline : Inline
    {
        public ImageInline(Stream imageSource, Size size, string extension)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                if (imageSource.CanSeek)
                {
                    imageSource.Position = 0;
                }

                imageSource.CopyTo(copy);
                this.ImageData = copy.ToArray();
            }

            this.Size = size;
        }

        public byte[] ImageData { get; private set; }

        public Size Size { get; set; }
    }
}
