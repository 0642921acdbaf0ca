// A stand-in for osu!framework: an image's bytes and its size, read from the file header (nothing is decoded).
using System;
using System.Buffers.Binary;

namespace osu.Framework.Graphics.Textures
{
    public class TextureUpload
    {
        public int Width { get; }

        public int Height { get; }

        public byte[] Data { get; }

        private TextureUpload(int width, int height, byte[] data)
        {
            Width = width;
            Height = height;
            Data = data;
        }

        /// <summary>The image in those bytes (PNG, JPEG, GIF or BMP), or null when they are none of these.</summary>
        public static TextureUpload FromBytes(byte[] data)
        {
            if (data == null)
                return null;

            ReadOnlySpan<byte> d = data;

            if (tryReadPng(d, out int width, out int height)
                || tryReadGif(d, out width, out height)
                || tryReadBmp(d, out width, out height)
                || tryReadJpeg(d, out width, out height))
                return new TextureUpload(width, height, data);

            return null;
        }

        private static bool tryReadPng(ReadOnlySpan<byte> d, out int width, out int height)
        {
            width = height = 0;

            // signature, then the IHDR chunk: length, "IHDR", width, height (big-endian)
            ReadOnlySpan<byte> signature = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];
            if (d.Length < 24 || !d.StartsWith(signature) || d[12] != 'I' || d[13] != 'H' || d[14] != 'D' || d[15] != 'R')
                return false;

            width = (int)BinaryPrimitives.ReadUInt32BigEndian(d.Slice(16));
            height = (int)BinaryPrimitives.ReadUInt32BigEndian(d.Slice(20));
            return true;
        }

        private static bool tryReadGif(ReadOnlySpan<byte> d, out int width, out int height)
        {
            width = height = 0;

            // "GIF87a" or "GIF89a", then the logical screen width and height (little-endian)
            if (d.Length < 10 || d[0] != 'G' || d[1] != 'I' || d[2] != 'F' || d[3] != '8' || (d[4] != '7' && d[4] != '9') || d[5] != 'a')
                return false;

            width = BinaryPrimitives.ReadUInt16LittleEndian(d.Slice(6));
            height = BinaryPrimitives.ReadUInt16LittleEndian(d.Slice(8));
            return true;
        }

        private static bool tryReadBmp(ReadOnlySpan<byte> d, out int width, out int height)
        {
            width = height = 0;

            // "BM", a 14-byte file header, then the DIB header whose first field is its own size
            if (d.Length < 26 || d[0] != 'B' || d[1] != 'M')
                return false;

            uint headerSize = BinaryPrimitives.ReadUInt32LittleEndian(d.Slice(14));

            if (headerSize == 12)
            {
                // the old OS/2 header holds 16-bit sizes
                width = BinaryPrimitives.ReadUInt16LittleEndian(d.Slice(18));
                height = BinaryPrimitives.ReadUInt16LittleEndian(d.Slice(20));
            }
            else
            {
                // a negative height means rows are stored top-down
                width = BinaryPrimitives.ReadInt32LittleEndian(d.Slice(18));
                height = Math.Abs(BinaryPrimitives.ReadInt32LittleEndian(d.Slice(22)));
            }

            return true;
        }

        private static bool tryReadJpeg(ReadOnlySpan<byte> d, out int width, out int height)
        {
            width = height = 0;

            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
                return false;

            int pos = 2;

            while (pos + 3 < d.Length)
            {
                if (d[pos] != 0xFF)
                    return false;

                byte marker = d[pos + 1];

                // fill bytes before a marker
                if (marker == 0xFF)
                {
                    pos++;
                    continue;
                }

                // markers that carry no length
                if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    pos += 2;
                    continue;
                }

                // the image data or its end came before any frame header
                if (marker == 0xD9 || marker == 0xDA)
                    return false;

                int length = BinaryPrimitives.ReadUInt16BigEndian(d.Slice(pos + 2));

                // a start-of-frame segment (C0..CF but C4, C8 and CC): precision, height, width
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    if (pos + 9 > d.Length)
                        return false;

                    height = BinaryPrimitives.ReadUInt16BigEndian(d.Slice(pos + 5));
                    width = BinaryPrimitives.ReadUInt16BigEndian(d.Slice(pos + 7));
                    return true;
                }

                pos += 2 + length;
            }

            return false;
        }
    }
}
