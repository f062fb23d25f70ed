using System.Collections.Generic;
using System.Drawing.Imaging;

namespace FenriRix.Base.Constants
{
    /// <summary>
    /// This class contains strings constants representing different export file types
    /// </summary>
    public static class ExportTypes
    {
        /// <summary>
        /// PDF exporting
        /// </summary>
        public static string PDF = "pdf";
        /// <summary>
        /// PNG exporting
        /// </summary>
        public static string PNG = ImageFormat.Png.ToString().ToLower();
        /// <summary>
        /// JPEG exporting
        /// </summary>
        public static string JPEG = ImageFormat.Jpeg.ToString().ToLower();
        /// <summary>
        /// BMP exporting
        /// </summary>
        public static string BMP = ImageFormat.Bmp.ToString().ToLower();
        /// <summary>
        /// GIF exporting
        /// </summary>
        public static string GIF = ImageFormat.Gif.ToString().ToLower();
        /// <summary>
        /// Excel (*.xlsx) exporting
        /// </summary>
        public static string EXCEL = "xlsx";

        /// <summary>
        /// Static initializers run in textual order, so this list must stay below the fields it
        /// reads, or it captures nulls. EXCEL is left out of this list. ImageFormat names are
        /// lowercased, so Png gives "png".
        /// </summary>
        public static List<string> FileExtensionOptions = new List<string> { PDF, PNG, JPEG, BMP, GIF };
    }
}
