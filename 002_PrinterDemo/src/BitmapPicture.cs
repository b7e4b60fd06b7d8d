/*
 * Loads an uncompressed BMP file and reduces it to a one-bit-per-pixel bitmap held in PictureData,
 * where each output byte packs eight horizontal pixels, most significant bit first. OpenBmpFile
 * reads the whole file into memory and fills BmpFile and BmpInfo from fixed little-endian offsets.
 * It then checks the signature and walks the pixel rows according to BiBitCount, skipping each
 * row's padding to a four-byte boundary. BmpFile, BmpInfo and PictureData are public fields
 * overwritten on each call, so read them only after OpenBmpFile returns. memcpy is a standalone
 * bounded byte copy.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace PrinterDemo
{
    public class BitmapPicture
    {
        /// <summary>
        /// Byte sizes of the two headers: the info header parsed below starts at offset 14 and ends
        /// at offset 53, which is 14 plus 40.
        /// </summary>
        public enum NativeConstants
        {
            /// <summary>
            /// FILEHEADSIZE
            /// </summary>
            FILEHEADSIZE = 14,
            /// <summary>
            /// INFOHEADSIZE
            /// </summary>
            INFOHEADSIZE = 40
        }

        /// <summary>
        /// Pairs an info header with image data carried as marshaled ANSI strings; nothing in this
        /// class fills it.
        /// </summary>
        public struct BMP
        {
            public BMPINFOHEAD info;	//Bitmap标识
            [MarshalAs(UnmanagedType.LPStr)]
            public string rgba;			//图像红绿蓝三基色数据
            [MarshalAs(UnmanagedType.LPStr)]
            public string yuy2;		//YUY2数据
            [MarshalAs(UnmanagedType.LPStr)]
            public string yv12;		//YV12数据
        }

        /// <summary>
        /// Fields of the 14-byte file header; bfReserved1 and bfReserved2 stay zero because
        /// OpenBmpFile does not read them.
        /// </summary>
        public struct BMPFILEHEAD
        {
            /// <summary>
            /// bfType
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] bfType;
            /// <summary>
            /// bfSize
            /// </summary>
            public uint bfSize;  //文件大小
            /// <summary>
            /// bfReserved1
            /// </summary>
            public ushort bfReserved1; //保留字(必须等于0)
            /// <summary>
            /// bfReserved2
            /// </summary>
            public ushort bfReserved2; //保留字(必须等于0)
            /// <summary>
            /// bfOffBits
            /// </summary>
            public uint bfOffBits;
        }

        /// <summary>
        /// Fields of the 40-byte info header, filled from file offsets 14 to 53 in declaration
        /// order. Width and height are unsigned, so they are used directly as loop bounds.
        /// </summary>
        public struct BMPINFOHEAD
        {
            /// <summary>
            /// biSize
            /// </summary>
            public uint BiSize;
            /// <summary>
            /// biWidth
            /// </summary>
            public uint BiWidth;
            /// <summary>
            /// biHeight
            /// </summary>
            public uint BiHeight;
            /// <summary>
            /// biPlanes
            /// </summary>
            public ushort BiPlanes;
            /// <summary>
            /// biBitCount
            /// </summary>
            public ushort BiBitCount;
            /// <summary>
            /// biCompression
            /// </summary>
            public uint BiCompression;
            /// <summary>
            /// biSizeImage
            /// </summary>
            public uint BiSizeImage;
            /// <summary>
            /// biXpelsPerMeter
            /// </summary>
            public uint BiXpelsPerMeter;
            /// <summary>
            /// biYpelsPerMeter
            /// </summary>
            public uint BiYpelsPerMeter; //输出设备的垂直分辨率；
            /// <summary>
            /// biClrUsed
            /// </summary>
            public uint BiClrUsed;
            /// <summary>
            /// biClrImportant
            /// </summary>
            public uint BiClrImportant;
        }

        public BMPINFOHEAD BmpInfo = new BMPINFOHEAD();

        public BMPFILEHEAD BmpFile = new BMPFILEHEAD();

        /// <summary>
        /// Rows of packed one-bit pixels in the order they appear in the file, with no vertical
        /// flip; null until OpenBmpFile gets past the signature check.
        /// </summary>
        public byte[,] PictureData = null;

        /// <summary>
        /// Copies Len bytes one at a time and returns true. It returns false without copying when
        /// either array is null or the copy would run past the end of Dest; for example Dest of
        /// length 8, DestOffset 6 and Len 3 give 9 &gt; 8 and fail.
        /// </summary>
        public bool memcpy(byte[] Dest, int DestOffset, byte[] Src, int SrcOffset, int Len)
        {
            if (Dest == null || Src == null) return false;//error, （Dest == NULL || Src == NULL）return error
            else if ((DestOffset + Len) > Dest.Length) return false;
            else
            {
                for (int i = 0; i < Len; i++)
                {
                    Dest[i + DestOffset] = Src[i + SrcOffset];
                }
                return true;
            }
        }

        public bool OpenBmpFile(String Path)
        {
            // FileMode.Open makes the constructor throw if the file does not exist, so a missing
            // path surfaces as an exception rather than a false return.
            FileStream aFile = new FileStream(Path, FileMode.Open);
            BinaryReader Reader = null;
            byte[] BitmapData = null;

            Reader = new BinaryReader(aFile);
            // The whole file is read at once and all later parsing indexes this array, so a file
            // shorter than 54 bytes fails with an index exception before the signature check runs.
            BitmapData = Reader.ReadBytes((Int32)(aFile.Length));

            //清理
            aFile.Close();
            Reader.Close();

            //读取14位文件头
            BmpFile.bfType = new byte[2];
            BmpFile.bfType[0] = BitmapData[0];
            BmpFile.bfType[1] = BitmapData[1];
            // Multi-byte fields are little-endian: the byte at the higher offset is shifted into
            // the higher position before the result is cast to uint.
            BmpFile.bfSize = (uint)((BitmapData[5] << 24) | (BitmapData[4] << 16) | (BitmapData[3] << 8) | BitmapData[2]);
            BmpFile.bfOffBits = (uint)((BitmapData[13] << 24) | (BitmapData[12] << 16) | (BitmapData[11] << 8) | BitmapData[10]);

            //读取40位信息头
            BmpInfo.BiSize = (uint)((BitmapData[17] << 24) | (BitmapData[16] << 16) | (BitmapData[15] << 8) | BitmapData[14]);
            BmpInfo.BiWidth = (uint)((BitmapData[21] << 24) | (BitmapData[20] << 16) | (BitmapData[19] << 8) | BitmapData[18]);
            BmpInfo.BiHeight = (uint)((BitmapData[25] << 24) | (BitmapData[24] << 16) | (BitmapData[23] << 8) | BitmapData[22]);
            BmpInfo.BiPlanes = (ushort)((BitmapData[27] << 8) | BitmapData[26]);
            BmpInfo.BiBitCount = (ushort)((BitmapData[29] << 8) | BitmapData[28]);
            BmpInfo.BiCompression = (uint)((BitmapData[33] << 24) | (BitmapData[32] << 16) | (BitmapData[31] << 8) | BitmapData[30]);
            BmpInfo.BiSizeImage = (uint)((BitmapData[37] << 24) | (BitmapData[36] << 16) | (BitmapData[35] << 8) | BitmapData[34]);
            BmpInfo.BiXpelsPerMeter = (uint)((BitmapData[41] << 24) | (BitmapData[40] << 16) | (BitmapData[39] << 8) | BitmapData[38]);
            BmpInfo.BiYpelsPerMeter = (uint)((BitmapData[45] << 24) | (BitmapData[44] << 16) | (BitmapData[43] << 8) | BitmapData[42]);
            BmpInfo.BiClrUsed = (uint)((BitmapData[49] << 24) | (BitmapData[48] << 16) | (BitmapData[47] << 8) | BitmapData[46]);
            BmpInfo.BiClrImportant = (uint)((BitmapData[53] << 24) | (BitmapData[52] << 16) | (BitmapData[51] << 8) | BitmapData[50]);

            //模拟分配数据空间
            if ((BmpFile.bfType[0] != 0x42) || (BmpFile.bfType[1] != 0x4D))
            {
                // The signature must be the ASCII bytes B and M; the header fields are already
                // filled when this throws, but PictureData has not been touched.
                throw new Exception("Not *.bmp file");
            }
            uint Offset = BmpFile.bfOffBits;
            // One output byte holds eight pixels, rounded up: a width of 10 gives 2 bytes, the
            // second using only its top 2 bits.
            uint ColumnWidth = (BmpInfo.BiWidth + 7) / 8;
            uint RowCount = BmpInfo.BiHeight;
            PictureData = new byte[RowCount, ColumnWidth];

            // Each file row is padded to a multiple of four bytes. Width 10 at 24 bits gives
            // (240+7)/8 = 30 row bytes and 30 % 4 = 2, so 2 padding bytes; an exact multiple
            // yields 4, which is reset to 0 below.
            uint BmpMantissaBitNum = (4 - (((BmpInfo.BiWidth * BmpInfo.BiBitCount + 7) / 8) % 4));
            if (BmpMantissaBitNum == 4) BmpMantissaBitNum = 0;
            // Any bit count other than 1, 8, 16 or 24 matches no case, leaving PictureData all
            // zero while still returning true.
            switch (BmpInfo.BiBitCount)
            {
                case 1:
                    // One-bit rows already have the output layout, so bytes are copied as they
                    // are, ColumnWidth per row, before the padding is skipped.
                    for (int i = 0; i < RowCount; i++)
                    {
                        for (int j = 0; j < ColumnWidth; j++)
                        {

                            PictureData[i, j] = BitmapData[Offset];
                            Offset++;
                        }
                        Offset += BmpMantissaBitNum;
                    }
                    break;
                case 8:
                    for (int i = 0; i < RowCount; i++)
                    {
                        for (int j = 0; j < ColumnWidth; j++)
                        {
                            // The k bound stops at the last real pixel in the final partial byte,
                            // so each pixel consumes exactly one source byte.
                            for (int k = 0; k < 8 && j * 8 + k < BmpInfo.BiWidth; k++)
                            {
                                // Only value 255 sets the bit; every other value leaves it clear.
                                if (BitmapData[Offset] == 0xff)
                                {
                                    PictureData[i, j] |= (byte)(1 << (7 - k));
                                }
                                else
                                {
                                    PictureData[i, j] |= (byte)(0);
                                }
                                Offset++;
                            }
                        }
                        Offset += BmpMantissaBitNum;
                    }
                    break;
                case 16:
                    for (int i = 0; i < RowCount; i++)
                    {
                        for (int j = 0; j < ColumnWidth; j++)
                        {
                            for (int k = 0; ; k++)
                            {
                                // A full output byte takes eight pixels; the next test limits a
                                // partial last byte to BiWidth - j*8 pixels, e.g. width 10 at j =
                                // 1 gives 8 - (16 - 10) = 2.
                                if ((((j + 1) * 8) <= BmpInfo.BiWidth) && (k > 7)) break;
                                if ((((j + 1) * 8) > BmpInfo.BiWidth) && (k >= ((8 - (((j + 1) * 8) - (BmpInfo.BiWidth))))))
                                {
                                    break;
                                }
                                // A 16-bit pixel sets its bit only when both of its bytes are
                                // zero; each pixel advances Offset by two.
                                if ((BitmapData[Offset] == 0) && (BitmapData[Offset + 1] == 0))
                                {
                                    PictureData[i, j] |= (byte)(1 << (7 - k));
                                }
                                else
                                {
                                    PictureData[i, j] |= (byte)(0);
                                }
                                Offset += 2;
                            }
                        }
                        Offset += BmpMantissaBitNum;
                    }
                    break;
                case 24:
                    for (int i = 0; i < RowCount; i++)
                    {
                        for (int j = 0; j < ColumnWidth; j++)
                        {
                            for (int k = 0; ; k++)
                            {
                                if ((((j + 1) * 8) <= BmpInfo.BiWidth) && (k > 7)) break;
                                // In the partial last byte, pixels stop at BiWidth % 8, and the
                                // row padding is skipped here because this branch ends the row.
                                if (!(((j + 1) * 8) <= BmpInfo.BiWidth) && (k >= (BmpInfo.BiWidth % 8)))
                                {
                                    // When the width is a multiple of 8 this branch is never
                                    // reached, but then the row takes 3 * width bytes, a multiple
                                    // of 24 and so of 4, leaving no padding to skip.
                                    Offset += BmpMantissaBitNum;
                                    break;
                                }

                                // Only a pixel whose three colour bytes are all zero sets its bit,
                                // so black maps to 1 and any other colour to 0.
                                if ((BitmapData[Offset] == 0) && (BitmapData[Offset + 1] == 0) && (BitmapData[Offset + 2] == 0))
                                {
                                    PictureData[i, j] |= (byte)(1 << (7 - k));
                                }
                                else
                                {
                                    PictureData[i, j] |= (byte)(0);
                                }
                                Offset += 3;
                            }
                        }
                    }
                    break;
            }

            // Returns true on every path that does not throw.
            return true;
        }
    }
}
