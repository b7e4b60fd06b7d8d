/*
 * Writes small BMP files to temporary files, opens them with BitmapPicture, and compares
 * PictureData, flattened row by row, against expected one-bit-per-pixel bytes. The rows keep file
 * order, so the bottom row comes first. Pixels builds the padded pixel rows, and Open puts a
 * 54-byte header in front of them. At 16 and 24 bits a zero pixel sets its bit, while at 8 bits
 * only 0xFF does. Other tests check that a wrong signature is refused and that memcpy keeps to its
 * destination's bounds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PrinterDemo;
using Xunit;

namespace Tests
{
    public class BitmapPictureTests
    {
        /// <summary>A BMP file of the given header and pixel rows, bottom row first as in the file.</summary>
        static BitmapPicture Open(string magic, int bits, int width, byte[] pixels, int height)
        {
            // The header is laid out as follows: signature at 0, file size at 2, pixel offset 54
            // at 10, info-header size 40 at 14, width at 18, height at 22, one plane at 26 and
            // bits per pixel at 28. Every other header byte stays zero.
            byte[] file = new byte[54 + pixels.Length];
            Encoding.ASCII.GetBytes(magic).CopyTo(file, 0);
            BitConverter.GetBytes(file.Length).CopyTo(file, 2);
            BitConverter.GetBytes(54).CopyTo(file, 10);
            BitConverter.GetBytes(40).CopyTo(file, 14);
            BitConverter.GetBytes(width).CopyTo(file, 18);
            BitConverter.GetBytes(height).CopyTo(file, 22);
            BitConverter.GetBytes((short)1).CopyTo(file, 26);
            BitConverter.GetBytes((short)bits).CopyTo(file, 28);
            pixels.CopyTo(file, 54);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, file);
            BitmapPicture picture = new BitmapPicture();
            picture.OpenBmpFile(path);
            return picture;
        }

        /// <summary>Pixel rows of '#' black and '.' white, each padded to four bytes as in a BMP file.</summary>
        static byte[] Pixels(int bytesPerPixel, params string[] rows)
        {
            List<byte> data = new List<byte>();
            foreach (string row in rows)
            {
                foreach (char pixel in row)
                    data.AddRange(Enumerable.Repeat(pixel == '#' ? (byte)0 : (byte)0xFF, bytesPerPixel));
                // Rounding the running total works only because each row starts at a multiple of
                // four. For example, 10 pixels at 3 bytes each give 30 bytes, so two zeros are
                // added to reach 32.
                while (data.Count % 4 != 0)
                    data.Add(0);
            }
            return data.ToArray();
        }

        [Fact]
        public void A24BitPictureWithPaddedRowsGivesItsBlackPixels()
        {
            // Row "#.#.#.#.##" gives 10101010 = 0xAA, then 11 followed by six zero bits = 0xC0.
            // Row ".........#" gives 0x00, 0x40. Row "#........." gives 0x80, 0x00.
            BitmapPicture picture = Open("BM", 24, 10, Pixels(3, "#.#.#.#.##", ".........#", "#........."), 3);
            Assert.Equal(new byte[] { 0xAA, 0xC0, 0x00, 0x40, 0x80, 0x00 }, picture.PictureData.Cast<byte>());
        }

        [Fact]
        public void A16BitRowEndsAtThePictureWidth()
        {
            // Twelve pixels at 2 bytes make 24 bytes, which needs no padding. Pixels 0 and 11 of
            // the first row set 0x80 in byte 0 and 0x10 in byte 1.
            BitmapPicture picture = Open("BM", 16, 12, Pixels(2, "#..........#", ".#........#.", "..#......#.."), 3);
            Assert.Equal(new byte[] { 0x80, 0x10, 0x40, 0x20, 0x20, 0x40 }, picture.PictureData.Cast<byte>());
        }

        [Fact]
        public void A1BitPictureIsCopiedAsItIs()
        {
            // At 32 pixels wide a 1-bit row is 4 bytes, already a multiple of four, so all eight
            // bytes are copied unchanged as two rows.
            byte[] rows = { 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0xDE, 0xF0 };
            Assert.Equal(rows, Open("BM", 1, 32, rows, 2).PictureData.Cast<byte>());
        }

        [Fact]
        public void An8BitPixelIsSetOnlyWhenItIsFF()
        {
            byte[] rows = { 0xFF, 0x00, 0xFF, 0xFE, 0x00, 0x00, 0x00, 0xFF };
            // The 0xFF bytes are pixels 0, 2 and 7, which gives 10100001 = 0xA1. The 0xFE byte
            // does not set a bit.
            Assert.Equal(new byte[] { 0xA1 }, Open("BM", 8, 8, rows, 1).PictureData.Cast<byte>());
        }

        [Fact]
        public void RowPaddingIsSkippedAt1And8And16Bits()
        {
            // The 1-bit case keeps 2 bytes of each 4-byte row. The 8-bit case turns 10 bytes,
            // padded to 12, into 2 bytes; its '.' pixels are 0xFF, so those are the set bits. The
            // 16-bit case turns 6 bytes, padded to 8, into 1 byte.
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, Open("BM", 1, 10, new byte[] { 0x12, 0x34, 0, 0, 0x56, 0x78, 0, 0 }, 2).PictureData.Cast<byte>());
            Assert.Equal(new byte[] { 0x7F, 0x80, 0xBF, 0x40 }, Open("BM", 8, 10, Pixels(1, "#........#", ".#......#."), 2).PictureData.Cast<byte>());
            Assert.Equal(new byte[] { 0xA0, 0x40 }, Open("BM", 16, 3, Pixels(2, "#.#", ".#."), 2).PictureData.Cast<byte>());
        }

        [Fact]
        public void AFileThatDoesNotStartWithBMIsRefused()
        {
            // Assert.Throws requires the exact type Exception, not a subclass.
            Exception error = Assert.Throws<Exception>(() => Open("BA", 24, 8, Pixels(3, "########"), 1));
            Assert.Equal("Not *.bmp file", error.Message);
        }

        [Fact]
        public void MemcpyCopiesWithinTheDestinationOnly()
        {
            BitmapPicture picture = new BitmapPicture();
            byte[] dest = new byte[4];
            // memcpy returns false for a null destination, and also when the destination offset
            // plus the count passes the end (3 + 2 > 4). On success it copies src[1..2] into
            // dest[1..2].
            Assert.False(picture.memcpy(null, 0, new byte[1], 0, 1));
            Assert.False(picture.memcpy(dest, 3, new byte[2], 0, 2));
            Assert.True(picture.memcpy(dest, 1, new byte[] { 1, 2, 3 }, 1, 2));
            Assert.Equal(new byte[] { 0, 2, 3, 0 }, dest);
        }
    }
}
