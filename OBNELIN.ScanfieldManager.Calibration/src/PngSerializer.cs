/*
 * Reads a PNG into its resolution, four known text entries and a list of the other chunks, and
 * writes them back out as a PNG. Deserialize checks the signature, then reads length, type, data
 * and CRC of each chunk up to IEND, and pulls pHYs and the known tEXt keywords into Metadata.
 * Serialize writes the signature, then the first kept chunk, a fresh pHYs, the non-empty text
 * entries and the remaining chunks, each with a newly computed CRC. A PngStructure from
 * Deserialize is therefore the expected input, and all integers are big-endian as PNG requires.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Reads and writes the metadata of a PNG file: the resolution (pHYs chunk) and the text entries
    /// Author, Comment, Source and Temperatures (tEXt chunks). All other chunks are kept as they are.
    /// </summary>
    public static class PngSerializer
    {
        public class PngStructure : IDisposable
        {
            public ImageMetadata Metadata { get; } = new ImageMetadata();
            /// <summary>
            /// These are the chunks not taken into Metadata, in file order, and Serialize treats
            /// the first of them as the header.
            /// </summary>
            internal List<(string Type, byte[] Data)> Chunks { get; } = new List<(string, byte[])>();

            public void Dispose() => Chunks.Clear();
        }

        private static readonly byte[] _signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private const double _metersPerInch = 0.0254;
        private static readonly string[] _textKeys = { "Author", "Comment", "Source", "Temperatures" };

        public static PngStructure Deserialize(string filename)
        {
            var png = new PngStructure();
            using (var reader = new BinaryReader(File.OpenRead(filename)))
            {
                if (!reader.ReadBytes(8).SequenceEqual(_signature))
                    throw new InvalidDataException($"'{filename}' is not a PNG file.");
                string type;
                do
                {
                    int length = ReadInt(reader);
                    type = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    var data = reader.ReadBytes(length);
                    reader.ReadBytes(4); // CRC
                    // Only a pHYs with unit byte 1 (per metre) goes into Metadata; any other pHYs
                    // goes to Chunks unchanged.
                    if (type == "pHYs" && data[8] == 1)
                    {
                        // Pixels per metre times 0.0254 gives dots per inch, so 3780 gives 96.012,
                        // which is rounded to 96.01.
                        png.Metadata.DpiX = Math.Round(ToInt(data, 0) * _metersPerInch, 2);
                        png.Metadata.DpiY = Math.Round(ToInt(data, 4) * _metersPerInch, 2);
                    }
                    else if (type == "tEXt" && _textKeys.Contains(Keyword(data)))
                    {
                        // The text starts one byte past the keyword, which skips its zero
                        // separator, and is decoded as Latin-1, the encoding of PNG text chunks.
                        var text = Encoding.GetEncoding("ISO-8859-1").GetString(data, Keyword(data).Length + 1, data.Length - Keyword(data).Length - 1);
                        switch (Keyword(data))
                        {
                            case "Author": png.Metadata.Author = text; break;
                            case "Comment": png.Metadata.Comment = text; break;
                            case "Source": png.Metadata.Source = text; break;
                            // The only key left is Temperatures. It holds semicolon-separated
                            // invariant numbers, which are added to any already read, and empty
                            // entries are dropped.
                            default: png.Metadata.Temperatures.AddRange(text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(n => double.Parse(n, CultureInfo.InvariantCulture))); break;
                        }
                    }
                    else
                        png.Chunks.Add((type, data));
                } while (type != "IEND");
            }
            return png;
        }

        public static void Serialize(string filename, PngStructure png)
        {
            var metadata = png.Metadata;
            var phys = new byte[9];
            // This is the inverse of the read: 96 dpi / 0.0254 = 3779.5, rounded to 3780 pixels
            // per metre, with unit byte 1 marking metres.
            WriteInt(phys, 0, (uint)Math.Round(metadata.DpiX / _metersPerInch));
            WriteInt(phys, 4, (uint)Math.Round(metadata.DpiY / _metersPerInch));
            phys[8] = 1;
            // Null or empty entries are left out, so an empty temperature list writes no chunk.
            // The "R" format lets Deserialize parse back the same doubles.
            var texts = new[] { ("Author", metadata.Author), ("Comment", metadata.Comment), ("Source", metadata.Source),
                ("Temperatures", string.Join(";", metadata.Temperatures.Select(n => n.ToString("R", CultureInfo.InvariantCulture)))) }
                .Where(n => !string.IsNullOrEmpty(n.Item2))
                .Select(n => ("tEXt", Encoding.GetEncoding("ISO-8859-1").GetBytes(n.Item1 + "\0" + n.Item2)));

            // The header stays first; the metadata follows it, before the image data.
            var chunks = png.Chunks.Take(1).Append(("pHYs", phys)).Concat(texts).Concat(png.Chunks.Skip(1));
            using (var writer = new BinaryWriter(File.Create(filename)))
            {
                writer.Write(_signature);
                foreach (var (type, data) in chunks)
                {
                    // The CRC covers type and data but not the length, so type and data are joined
                    // before writing.
                    var typeAndData = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                    var header = new byte[4];
                    WriteInt(header, 0, (uint)data.Length);
                    writer.Write(header);
                    writer.Write(typeAndData);
                    WriteInt(header, 0, Crc32(typeAndData));
                    writer.Write(header);
                }
            }
        }

        /// <summary>
        /// The keyword is the bytes before the first zero byte; with no zero byte it is empty.
        /// </summary>
        private static string Keyword(byte[] data) => Encoding.ASCII.GetString(data, 0, Math.Max(0, Array.IndexOf(data, (byte)0)));

        private static int ReadInt(BinaryReader reader) => (int)ToInt(reader.ReadBytes(4), 0);

        /// <summary>
        /// Big-endian: the bytes 0, 0, 14, 196 give 14 * 256 + 196 = 3780.
        /// </summary>
        private static uint ToInt(byte[] data, int offset) => (uint)(data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3]);

        private static void WriteInt(byte[] data, int offset, uint value)
        {
            for (int i = 0; i < 4; i++)
                data[offset + i] = (byte)(value >> (24 - 8 * i));
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }
}
