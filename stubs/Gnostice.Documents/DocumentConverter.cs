// Stand-in for Gnostice.Documents.DocumentConverter and its settings (Gnostice.Documents): converting a document
// to another format needs the vendor licence, which the stand-in never grants (see Framework), so ConvertToStream
// throws InvalidOperationException.
using System;
using System.Collections.Generic;
using System.IO;

namespace Gnostice.Documents
{
    public enum ConversionMode { Speed, Quality }

    public enum PageRange { All, CustomRange }

    public class EncoderSettings { }

    public class ConverterSettings
    {
        public PageRange PageRange { get; set; } = PageRange.All;
        public string CustomPageRange { get; set; }
    }

    public class DocumentConverter
    {
        public List<Stream> ConvertToStream(Stream input, string outputFormat, ConversionMode mode, EncoderSettings encoderSettings,
            ConverterSettings converterSettings, string password)
        {
            if (!Framework.IsLicensed) throw new InvalidOperationException(Framework.LicenseError);
            throw new NotSupportedException("Conversion to " + outputFormat + " is not available.");
        }
    }
}
