using PdfSharpCore.Fonts;
using System.Collections.Generic;
using System.IO;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Font files for the PDF reports. The reports name "Arial", which is not installed on every
    /// machine, so every family the reports name is drawn with DejaVu Sans (apt fonts-dejavu-core),
    /// in the weight and slant asked for.
    /// </summary>
    public class PDFFontResolver : IFontResolver
    {
        /// <summary>
        /// Folder of the DejaVu font files.
        /// </summary>
        private const string FontFolder = "/usr/share/fonts/truetype/dejavu";

        /// <summary>
        /// Font files already read, by face name.
        /// </summary>
        private readonly IDictionary<string, byte[]> _fonts = new Dictionary<string, byte[]>();

        public string DefaultFontName
        {
            get { return "Arial"; }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            // The face name is the file name, e.g. bold italic gives DejaVuSans-BoldOblique.
            if (isBold && isItalic)
            {
                return new FontResolverInfo("DejaVuSans-BoldOblique");
            }
            if (isBold)
            {
                return new FontResolverInfo("DejaVuSans-Bold");
            }
            if (isItalic)
            {
                return new FontResolverInfo("DejaVuSans-Oblique");
            }
            return new FontResolverInfo("DejaVuSans");
        }

        public byte[] GetFont(string faceName)
        {
            lock (_fonts)
            {
                if (!_fonts.ContainsKey(faceName))
                {
                    _fonts[faceName] = File.ReadAllBytes(Path.Combine(FontFolder, faceName + ".ttf"));
                }
                return _fonts[faceName];
            }
        }
    }
}
