using System.Collections.Generic;
using System.Globalization;

namespace FenriRix.Base.Constants
{
    /// <summary>
    /// Collection of available languages
    /// </summary>
    public static class Languages
    {
        /// <summary>
        /// The English name.
        /// </summary>
        public const string ENGLISH_NAME = "en-US";

        /// <summary>
        /// The Japanese name.
        /// </summary>
        public const string JAPANESE_NAME = "ja-JP";

        /// <summary>
        /// The Chinese name.
        /// </summary>
        public const string CHINESE_NAME = "zh-CN";

        /// <summary>
        /// Dictionary of language and culture info.
        /// </summary>
        public static Dictionary<string, CultureInfo> ApplicationLanguages =
            new Dictionary<string, CultureInfo>
            {
                {"English", new CultureInfo(ENGLISH_NAME) },
                {"日本語",  new CultureInfo(JAPANESE_NAME)},
                {"中文", new CultureInfo(CHINESE_NAME)},
            };
    }
}
