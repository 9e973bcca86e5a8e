using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Vortice.Direct2D1;
using Vortice.DCommon;
using Vortice.DXGI;
using App.Strings;

namespace Overlay
{
    internal class ResourceLoader
    {
        public static string DataFolder = StringTable.GetString45();

        public static string SoundFolder = StringTable.GetString46();

        public static string MapFolder = StringTable.GetString47();

        public static string TileFolder = StringTable.GetString48();

        public static string ImageFolder = StringTable.GetString49();

        public static string BackgroundFolder = StringTable.GetString50();

        public static string ObjectFolder = StringTable.GetString51();

        public static Catalog MapLoader = new Catalog();

        public static AudioBank ObjectImages = new AudioBank();

        public static AudioBank EffectImages = new AudioBank();

#if LOST_PARTS // Lookup is lost: no file defines it (README, "Parts left out").
        public static Lookup LookupA = new Lookup();

        public static Lookup LookupB = new Lookup();
#endif

        public static CachedBitmap EntryIndexA = new CachedBitmap();

        public static CachedBitmap EntryIndexB = new CachedBitmap();

        public static Dictionary<uint, SpriteSheet2> StreetMapsById = new Dictionary<uint, SpriteSheet2>();

        public static Dictionary<uint, SpriteSheet2> StreetMapsByName = new Dictionary<uint, SpriteSheet2>();

        public const int HeaderSize = 28;

        public const int SignatureSize = 14;

        public const string StreetFolder = "Street\\";

        public const string PrefixA = "A";

        public const string PrefixC = "C";

        public const string PrefixE = "E";

        public const string PrefixI = "I";

        public const string PrefixJ = "J";

        public const string PrefixM = "M";

        public const string PrefixP = "P";

        public const string PrefixS = "S";

        public const string PrefixT = "T";

        public const string PrefixU = "U";

        public const string PrefixW = "W";

        public const string PrefixUnderscore = "_";

        /// <summary>
        /// Maps 0..maxValue onto 0..255 with integer scaling, e.g. for maxValue 31, 16 gives 131
        /// and 31 gives 255.
        /// </summary>
        private static byte[] BuildLevels(int maxValue)
        {
            byte[] levels = new byte[maxValue + 1];
            for (int i = 0; i <= maxValue; i++)
            {
                levels[i] = (byte)(i * 255 / maxValue);
            }
            return levels;
        }

        public static string[] ListStreetFiles()
        {
            return System.IO.Directory.GetFiles(ImageFolder);
        }

        /// <summary>
        /// The pixels must be BGRA with 4 bytes per pixel and premultiplied alpha, and hold at
        /// least width*height*4 bytes.
        /// </summary>
        public static ID2D1Bitmap CreateBitmapFromPixels(ID2D1RenderTarget renderTarget, byte[] pixels, int width, int height)
        {
            if (pixels == null || width <= 0 || height <= 0)
            {
                throw new System.ArgumentException(StringTable.GetString32());
            }
            int stride = width * 4;
            OverlayForm.Instance().AppendLine(StringTable.GetString33() + width.ToString() + StringTable.GetString34() + height.ToString() + StringTable.GetString35() + stride.ToString());
            ID2D1Bitmap result;
            unsafe
            {
                // The array is pinned only while CreateBitmap copies from the pointer.
                fixed (byte* ptr = pixels)
                {
                    nint data = new System.IntPtr(ptr);
                    BitmapProperties bitmapProperties = new BitmapProperties(new PixelFormat(Format.B8G8R8A8_UNorm, Vortice.DCommon.AlphaMode.Premultiplied));
                    result = renderTarget.CreateBitmap(new Vortice.Mathematics.SizeI(width, height), data, (uint)stride, bitmapProperties);
                }
            }
            return result;
        }

        /// <summary>
        /// Any parse failure, including a wrong signature or truncated data, ends in null rather
        /// than an exception.
        /// </summary>
        public static TileGrid LoadTileMap(string path)
        {
            try
            {
                TileGrid result = null;
                using System.IO.FileStream fileStream = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                byte[] data = new byte[fileStream.Length];
                fileStream.ReadExactly(data);
                fileStream.Close();
                uint offset = 0u;
                // The signature is length-prefixed by one byte.
                uint signatureLength = ByteReader.ReadByteValue(data, offset);
                offset++;
                string signature = ByteReader.ReadLatin1String(data, offset, signatureLength);
                offset += signatureLength;
                if (signature != StringTable.GetString36())
                {
                    System.Console.WriteLine(StringTable.GetString37());
                    throw new System.Exception();
                }
                uint width = ByteReader.ReadUInt32(data, offset);
                offset += 4u;
                uint height = ByteReader.ReadUInt32(data, offset);
                offset += 4u;
                uint nameLength = ByteReader.ReadByteValue(data, offset);
                offset++;
                // The name and the next 32-bit field are read only to move the offset forward.
                _ = ByteReader.ReadCp949String(data, offset, nameLength);
                offset += nameLength;
                _ = ByteReader.ReadUInt32(data, offset);
                offset += 4u;
                uint rowCount = ByteReader.ReadUInt32(data, offset);
                offset += 4u;
                List<uint[]> rows = new List<uint[]>();
                // The form's PixelRows list is cleared and refilled in step with the local rows,
                // so it always reflects the last map read.
                OverlayForm.Instance().PixelRows.Clear();
                for (int i = 0; i < rowCount; i++)
                {
                    // Each row is 18 bytes: a 16-bit id and four 32-bit values.
                    uint entryId = ByteReader.ReadUInt16(data, offset);
                    offset += 2u;
                    uint valueA = ByteReader.ReadUInt32(data, offset);
                    offset += 4u;
                    uint valueB = ByteReader.ReadUInt32(data, offset);
                    offset += 4u;
                    uint valueC = ByteReader.ReadUInt32(data, offset);
                    offset += 4u;
                    uint valueD = ByteReader.ReadUInt32(data, offset);
                    offset += 4u;
                    rows.Add(new uint[5]
                    {
                        entryId,
                        valueA,
                        valueB,
                        valueC,
                        valueD
                    });
                    OverlayForm.Instance().PixelRows.Add(new uint[5]
                    {
                        entryId,
                        valueA,
                        valueB,
                        valueC,
                        valueD
                    });
                }
                result = new TileGrid((int)width, (int)height);
                // Cells are stored row by row, 8 bytes each, with no padding.
                for (uint y = 0u; y < height; y++)
                {
                    for (uint x = 0u; x < width; x++)
                    {
                        if (offset >= data.Length)
                        {
                            throw new System.IndexOutOfRangeException(StringTable.GetString38());
                        }
                        byte[] cell = new byte[8];
                        cell[0] = (byte)ByteReader.ReadByteValue(data, offset);
                        offset++;
                        cell[1] = (byte)ByteReader.ReadByteValue(data, offset);
                        offset++;
                        cell[2] = (byte)ByteReader.ReadByteValue(data, offset);
                        offset++;
                        cell[3] = (byte)ByteReader.ReadByteValue(data, offset);
                        offset++;
                        cell[4] = (byte)ByteReader.ReadByteValue(data, offset);
                        offset++;
                        cell[5] = (byte)ByteReader.ReadByteValue(data, offset);
                        offset++;
                        cell[6] = (byte)ByteReader.ReadByteValue(data, offset);
                        offset++;
                        cell[7] = (byte)ByteReader.ReadByteValue(data, offset);
                        offset++;
                        // The tile index is 11 bits: the low 7 bits of byte 1 above the high
                        // nibble of byte 0. For bytes 0x50 and 0x03 it is (3<<4)+5 = 53.
                        uint tileIndex = ((uint)(cell[1] & 0x7F) << 4) + (uint)((cell[0] & 0xF0) >> 4);
                        uint extraFlags = (uint)(cell[7] >> 1);
                        // The object index is 10 bits: byte 3 above the top two bits of byte 2.
                        uint objectIndex = ((uint)(cell[3] & 0xFF) << 2) + (uint)((cell[2] & 0xC0) >> 6);
                        // The variant is 7 bits: the low 6 bits of byte 2 above the top bit of
                        // byte 1.
                        uint tileVariant = ((uint)(cell[2] & 0x3F) << 1) + (uint)((cell[1] & 0x80) >> 7);
                        uint attribute = cell[6];
                        // Byte 4 divided by 8 keeps its top 5 bits, 0..31.
                        uint layerValue = (uint)(cell[4] / 8);
                        Tile tile = new Tile(tileIndex, extraFlags, objectIndex, tileVariant, attribute, layerValue);
                        result.SetCell((int)x, (int)y, tile);
                    }
                }
                return result;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public uint[] ListIndices(string path)
        {
            List<uint> indices = new List<uint>();
            return indices.ToArray();
        }

        /// <summary>
        /// Entries are keyed by start index. Returns null on any parse error, and the rented buffer
        /// is always returned in finally.
        /// </summary>
        public static CachedBitmap LoadEntryIndex(string path)
        {
            byte[] data = null;
            try
            {
                CachedBitmap result = new CachedBitmap();
                using (System.IO.FileStream fileStream = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    int length = (int)fileStream.Length;
                    // A rented array may be longer than the file, so the bytes past length are
                    // stale and reads past the real end are not caught.
                    data = System.Buffers.ArrayPool<byte>.Shared.Rent(length);
                    int totalRead = 0;
                    // The loop reads until the file is full or the stream stops; a short file
                    // leaves the rest unread.
                    while (totalRead < length)
                    {
                        int read = fileStream.Read(data, totalRead, length - totalRead);
                        if (read <= 0)
                        {
                            break;
                        }
                        totalRead += read;
                    }
                    uint offset = 0u;
                    uint signatureLength = ByteReader.ReadByteValue(data, offset);
                    offset++;
                    string signature = ByteReader.ReadLatin1String(data, offset, signatureLength);
                    offset += signatureLength;
                    if (signature != StringTable.GetString39())
                    {
                        throw new System.Exception();
                    }
                    uint nameLength = ByteReader.ReadByteValue(data, offset);
                    offset++;
                    _ = ByteReader.ReadLatin1String(data, offset, nameLength);
                    offset += nameLength;
                    _ = ByteReader.ReadUInt32(data, offset);
                    offset += 4u;
                    uint entryCount = ByteReader.ReadUInt32(data, offset);
                    offset += 4u;
                    for (int i = 0; i < entryCount; i++)
                    {
                        uint entryNameLength = ByteReader.ReadByteValue(data, offset);
                        offset++;
                        string entryName = ByteReader.ReadUtf8String(data, offset, entryNameLength);
                        offset += entryNameLength;
                        uint startIndex = ByteReader.ReadUInt32(data, offset);
                        offset += 4u;
                        uint endIndex = ByteReader.ReadUInt32(data, offset);
                        offset += 4u;
                        uint extraValue;
                        // The extra 32-bit field is present only when the start and end indices
                        // differ; equal indices mean no field, and extraValue is 0.
                        if (startIndex != endIndex)
                        {
                            extraValue = ByteReader.ReadUInt32(data, offset);
                            offset += 4u;
                        }
                        else
                        {
                            extraValue = 0u;
                        }
                        result.SetSource(startIndex, new SpriteSource(entryName, startIndex, endIndex, extraValue));
                    }
                    return result;
                }
            }
            catch
            {
                return null;
            }
            finally
            {
                if (data != null)
                {
                    System.Buffers.ArrayPool<byte>.Shared.Return(data);
                }
            }
        }

        /// <summary>
        /// Each set holds a tag, an id, a name, title and kind, groups of frame records, then
        /// sequences of 16-bit frame indices.
        /// </summary>
        public static AudioBank LoadImageSet(string path)
        {
            byte[] data = null;
            try
            {
                AudioBank result = new AudioBank();
                using (System.IO.FileStream fileStream = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    int length = (int)fileStream.Length;
                    data = System.Buffers.ArrayPool<byte>.Shared.Rent(length);
                    int totalRead = 0;
                    while (totalRead < length)
                    {
                        int read = fileStream.Read(data, totalRead, length - totalRead);
                        if (read <= 0)
                        {
                            break;
                        }
                        totalRead += read;
                    }
                    uint offset = 0u;
                    uint setCount = ByteReader.ReadUInt32(data, offset);
                    offset += 4u;
                    for (int i = 0; i < setCount; i++)
                    {
                        uint tagLength = ByteReader.ReadByteValue(data, offset);
                        offset++;
                        string tag = ByteReader.ReadLatin1String(data, offset, tagLength);
                        offset += tagLength;
                        // Every set must start with the same tag, or the whole file is rejected
                        // and null is returned.
                        if (tag != StringTable.GetString40())
                        {
                            throw new System.Exception();
                        }
                        uint setId = ByteReader.ReadUInt32(data, offset);
                        offset += 4u;
                        _ = ByteReader.ReadUInt32(data, offset);
                        offset += 4u;
                        _ = ByteReader.ReadUInt32(data, offset);
                        offset += 4u;
                        uint nameLength = ByteReader.ReadByteValue(data, offset);
                        offset++;
                        string name = ByteReader.ReadLatin1String(data, offset, nameLength);
                        offset += nameLength;
                        _ = ByteReader.ReadUInt32(data, offset);
                        offset += 4u;
                        _ = ByteReader.ReadUInt32(data, offset);
                        offset += 4u;
                        uint titleLength = ByteReader.ReadByteValue(data, offset);
                        offset++;
                        string title = ByteReader.ReadUtf8String(data, offset, titleLength);
                        offset += titleLength;
                        uint kindLength = ByteReader.ReadByteValue(data, offset);
                        offset++;
                        string kind = ByteReader.ReadLatin1String(data, offset, kindLength);
                        offset += kindLength;
                        uint groupCount = ByteReader.ReadUInt32(data, offset);
                        offset += 4u;
                        for (int j = 0; j < groupCount; j++)
                        {
                            uint frameCount = ByteReader.ReadUInt32(data, offset);
                            offset += 4u;
                            for (int k = 0; k < frameCount; k++)
                            {
                                // Each frame record is ten 32-bit fields plus a counted list of
                                // 32-bit values.
                                uint paramA = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                uint paramB = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                uint paramC = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                uint paramD = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                uint paramE = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                uint paramF = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                uint paramG = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                uint paramH = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                int signedParam = ByteReader.ReadInt32(data, offset);
                                offset += 4u;
                                uint paramI = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                uint valueCount = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                List<uint> values = new List<uint>();
                                for (int l = 0; l < valueCount; l++)
                                {
                                    values.Add(ByteReader.ReadUInt32(data, offset));
                                    offset += 4u;
                                }
                                // The order of the arguments here differs from LoadImageSetVerbose
                                // because the two layouts place the fields differently.
                                result.AddPart(setId, new SpriteData((uint)j, (uint)k, name, title, kind, paramA, paramB, paramC, paramD, paramE, paramF, (int)paramG, (int)paramH, signedParam, paramI, setId, values));
                            }
                        }
                        uint sequenceCount = ByteReader.ReadUInt32(data, offset);
                        offset += 4u;
                        for (int m = 0; m < sequenceCount; m++)
                        {
                            uint frameIndexCount = ByteReader.ReadUInt32(data, offset);
                            Frame frame = new Frame();
                            offset += 4u;
                            for (int n = 0; n < frameIndexCount; n++)
                            {
                                uint frameIndex = ByteReader.ReadUInt16(data, offset);
                                offset += 2u;
                                frame.AddId(frameIndex);
                            }
                            result.AddFrame(setId, frame);
                        }
                        // A 4-byte field after the sequences is skipped without being read.
                        offset += 4u;
                    }
                    return result;
                }
            }
            catch
            {
                return null;
            }
            finally
            {
                if (data != null)
                {
                    System.Buffers.ArrayPool<byte>.Shared.Return(data);
                }
            }
        }

        /// <summary>
        /// Same layout as LoadImageSet, but the signed field comes sixth, the title length can be
        /// 16-bit, and empty sequences are padded.
        /// </summary>
        public static AudioBank LoadImageSetVerbose(string path)
        {
            byte[] data = null;
            try
            {
                AudioBank result = new AudioBank();
                using (System.IO.FileStream fileStream = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    int length = (int)fileStream.Length;
                    data = System.Buffers.ArrayPool<byte>.Shared.Rent(length);
                    int totalRead = 0;
                    while (totalRead < length)
                    {
                        int read = fileStream.Read(data, totalRead, length - totalRead);
                        if (read <= 0)
                        {
                            break;
                        }
                        totalRead += read;
                    }
                    uint offset = 0u;
                    uint setCount = ByteReader.ReadUInt32(data, offset);
                    offset += 4u;
                    for (int i = 0; i < setCount; i++)
                    {
                        uint tagLength = ByteReader.ReadByteValue(data, offset);
                        offset++;
                        string tag = ByteReader.ReadLatin1String(data, offset, tagLength);
                        offset += tagLength;
                        if (tag != StringTable.GetString40())
                        {
                            System.Console.WriteLine(StringTable.GetString37());
                            throw new System.Exception();
                        }
                        uint setId = ByteReader.ReadUInt32(data, offset);
                        offset += 4u;
                        _ = ByteReader.ReadUInt32(data, offset);
                        offset += 4u;
                        _ = ByteReader.ReadUInt32(data, offset);
                        offset += 4u;

                        uint nameLength = ByteReader.ReadByteValue(data, offset);
                        offset += 1;
                        string name = ByteReader.ReadLatin1String(data, offset, nameLength);
                        offset += nameLength;

                        // A set with an empty name takes the file name so it can still be
                        // identified.
                        if (name == StringTable.GetString31())
                        {
                            name = System.IO.Path.GetFileName(path);
                        }

                        _ = ByteReader.ReadUInt32(data, offset);
                        offset += 4u;
                        _ = ByteReader.ReadUInt32(data, offset);
                        offset += 4u;
                        byte shortLength = ByteReader.ReadUInt8(data, offset);
                        offset++;
                        uint titleLength;
                        // A short length of 255 is an escape: the real length follows as 16 bits,
                        // so titles can exceed 254 bytes.
                        if (shortLength == 255)
                        {
                            titleLength = ByteReader.ReadUInt16(data, offset);
                            offset += 2u;
                        }
                        else
                        {
                            titleLength = shortLength;
                        }
                        string title = ByteReader.ReadLatin1String(data, offset, titleLength);
                        offset += titleLength;
                        uint kindLength = ByteReader.ReadByteValue(data, offset);
                        offset++;
                        string kind = ByteReader.ReadUtf8String(data, offset, kindLength);
                        offset += kindLength;
                        uint groupCount = ByteReader.ReadUInt32(data, offset);
                        offset += 4u;
                        Frame mergedFrame = new Frame();
                        for (int j = 0; j < groupCount; j++)
                        {
                            uint frameCount = ByteReader.ReadUInt32(data, offset);
                            offset += 4u;
                            for (int k = 0; k < frameCount; k++)
                            {
                                uint paramA = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                uint paramB = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                uint paramC = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                uint paramD = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                uint paramE = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                int signedParam = ByteReader.ReadInt32(data, offset);
                                offset += 4u;
                                uint paramF = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                uint paramG = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                uint paramH = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                uint paramI = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                uint valueCount = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                List<uint> values = new List<uint>();
                                for (int l = 0; l < valueCount; l++)
                                {
                                    values.Add(ByteReader.ReadUInt32(data, offset));
                                    // For the two named sets, each value is also collected into
                                    // one merged frame under its frame number k.
                                    if (name == StringTable.GetString41() || name == StringTable.GetString42())
                                    {
                                        mergedFrame.AddFrameId(k, ByteReader.ReadUInt32(data, offset));
                                    }
                                    offset += 4u;
                                }
                                result.AddPart(setId, new SpriteData((uint)j, (uint)k, name, title, kind, paramA, paramB, paramC, paramD, paramE, paramI, (int)paramF, (int)paramG, signedParam, paramH, setId, values));
                            }
                        }
                        // The merged frame is added only when it received values at position 0.
                        if (mergedFrame != null && mergedFrame.GetFrameCount(0) > 0)
                        {
                            result.AddFrame(setId, mergedFrame);
                        }
                        uint sequenceCount = ByteReader.ReadUInt32(data, offset);
                        offset += 4u;
                        for (int m = 0; m < sequenceCount; m++)
                        {
                            Frame frame = new Frame();
                            uint frameIndexCount = ByteReader.ReadUInt32(data, offset);
                            offset += 4u;
                            for (int n = 0; n < frameIndexCount; n++)
                            {
                                uint frameIndex = ByteReader.ReadUInt16(data, offset);
                                offset += 2u;
                                frame.AddId(frameIndex);
                            }
                            // An empty sequence still gets one index 0, so no stored frame is
                            // empty.
                            if (frameIndexCount == 0)
                            {
                                frame.AddId(0u);
                            }
                            result.AddFrame(setId, frame);
                        }
                        offset += 4u;
                    }
                    return result;
                }
            }
            catch
            {
                return null;
            }
            finally
            {
                if (data != null)
                {
                    System.Buffers.ArrayPool<byte>.Shared.Return(data);
                }
            }
        }

        /// <summary>
        /// The fixed 14-byte signature is followed by an unused 32-bit field, a frame count and one
        /// absolute file offset per frame.
        /// </summary>
        public static SpriteSheet2 LoadStreetMap(string path, uint index = 0u)
        {
            try
            {
                using System.IO.FileStream fileStream = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                byte[] data = new byte[fileStream.Length];
                fileStream.ReadExactly(data);
                uint offset = 0u;
                string signature = ByteReader.ReadLatin1String(data, offset, SignatureSize);
                offset += SignatureSize;
                if (signature != StringTable.GetString43())
                {
                    throw new System.Exception();
                }
                _ = ByteReader.ReadUInt32(data, offset);
                offset += 4u;
                uint frameCount = ByteReader.ReadUInt32(data, offset);
                offset += 4u;
                uint[] frameOffsets = new uint[frameCount];
                for (int i = 0; i < frameCount; i++)
                {
                    frameOffsets[i] = ByteReader.ReadUInt32(data, offset);
                    offset += 4u;
                }
                SpriteSheet2 sheet = new SpriteSheet2();
                sheet.SetData(data, frameOffsets, index, System.IO.Path.GetFileNameWithoutExtension(path));
                return sheet;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes one frame into a BGRA buffer of (left+width) by (top+height), so the margins
        /// stay transparent. Any failure gives an empty image.
        /// </summary>
        public static PixelImage DecodeFrame(byte[] data, uint[] frameOffsets, int frameIndex, uint kind, string name)
        {
            try
            {
                // An offset of 0 marks a frame with no data.
                if (frameOffsets[frameIndex] == 0)
                {
                    return new PixelImage();
                }
                uint offset = frameOffsets[frameIndex];
                uint dataSize = ByteReader.ReadUInt32(data, offset);
                offset += 4u;
                uint consumed = 0u;
                uint left = ByteReader.ReadUInt32(data, offset);
                offset += 4u;
                consumed += 4u;
                uint top = ByteReader.ReadUInt32(data, offset);
                offset += 4u;
                consumed += 4u;
                uint width = ByteReader.ReadUInt32(data, offset);
                offset += 4u;
                consumed += 4u;
                uint height = ByteReader.ReadUInt32(data, offset);
                offset += 4u;
                consumed += 4u;
                _ = ByteReader.ReadUInt32(data, offset);
                offset += 4u;
                consumed += 4u;
                _ = ByteReader.ReadUInt32(data, offset);
                offset += 4u;
                consumed += 4u;
                _ = ByteReader.ReadUInt32(data, offset);
                offset += 4u;
                consumed += 4u;
                _ = ByteReader.ReadUInt32(data, offset);
                offset += 4u;
                consumed += 4u;
                // Computed in long to avoid overflow. For example left 2, width 10, top 1, height
                // 5 gives 12*6*4 = 288 bytes.
                long size = ((long)left + (long)width) * ((long)top + (long)height) * 4L;
                // Sizes of zero or 256 MB and above give an empty, unnamed image rather than an
                // allocation.
                if (size <= 0 || size >= 256000000)
                {
                    PixelImage emptyImage = new PixelImage();
                    emptyImage.SetName(StringTable.GetString31());
                    return emptyImage;
                }
                byte[] pixels = new byte[size];
                uint stride = left + width;
                long column = 0L;
                long row = 0L;
                // The drawing origin is pixel (left, top) in the full-size buffer.
                long baseOffset = (long)stride * (long)top * 4 + left * 4;
                // Kinds 4 and 5 turn dark pixels partly transparent.
                bool fixAlpha = kind == 4 || kind == 5;
                // consumed counts the bytes after the size field, starting with the 32 header
                // bytes, and decoding stops once it passes dataSize.
                while (consumed <= dataSize && offset < data.Length)
                {
                    bool done = false;
                    byte opcode = ByteReader.ReadUInt8(data, offset);
                    offset++;
                    consumed += 1;
                    switch (opcode)
                    {
                        // Opcodes: 0 ends, 1 is a run of RGB565 pixels, 2 skips, 3 moves to the
                        // next row. Other bytes are ignored.
                        case 0:
                            done = true;
                            break;
                        case 1:
                            {
                                uint pixelCount = ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                consumed += 4;
                                for (int i = 0; i < pixelCount; i++)
                                {
                                    uint color = ByteReader.ReadUInt16(data, offset);
                                    // The 5- and 6-bit channels are scaled to 8 bits through the
                                    // level tables, so full values reach 255.
                                    byte red = FiveBitLevels[(color >> 11) & 0x1F];
                                    byte green = SixBitLevels[(color >> 5) & 0x3F];
                                    byte blue = FiveBitLevels[color & 0x1F];
                                    byte alpha = byte.MaxValue;
                                    if (fixAlpha && red <= 128 && green <= 128 && blue <= 128)
                                    {
                                        // For pixels with all channels at most 128, alpha is half
                                        // the channel sum, e.g. 100+60+40 gives 100.
                                        alpha = (byte)((red + green + blue) / 2);
                                    }
                                    offset += 2u;
                                    consumed += 2;
                                    long rowStart = baseOffset + (row * stride) * 4;
                                    long target = rowStart + column * 4;
                                    pixels[target] = blue;
                                    pixels[target + 1] = green;
                                    pixels[target + 2] = red;
                                    pixels[target + 3] = alpha;
                                    column++;
                                }
                                break;
                            }
                        case 2:
                            {
                                int skip = (int)ByteReader.ReadUInt32(data, offset);
                                offset += 4u;
                                consumed += 4;
                                // The skip is in bytes of 16-bit pixels, so half of it is pixels:
                                // a skip of 8 moves 4 columns.
                                column += skip / 2;
                                break;
                            }
                        case 3:
                            // Each row's pixels are placed from its own start.
                            row++;
                            column = 0L;
                            break;
                    }
                    if (done || consumed > dataSize)
                    {
                        break;
                    }
                }
                // Fringe cleanup is best effort; a failure keeps the decoded pixels.
                try
                {
                    FixMagentaFringe(pixels, (int)stride, (int)(top + height));
                }
                catch
                {
                }
                PixelImage image = new PixelImage(left, top, width, height, pixels);
                image.SetName(name);
                return image;
            }
            catch
            {
                return new PixelImage();
            }
        }

        /// <summary>
        /// Opaque magenta-tinted pixels next to transparent or already fixed pixels are recoloured
        /// with the average of their non-tinted opaque neighbours.
        /// </summary>
        private static void FixMagentaFringe(byte[] pixels, int width, int height)
        {
            if (pixels == null || width <= 2 || height <= 2 || (long)width * (long)height * 4L > pixels.Length)
            {
                return;
            }
            long opaqueCount = 0L;
            long tintedCount = 0L;
            for (int i = 0; i < width * height; i++)
            {
                int offset = i * 4;
                if (pixels[offset + 3] == 255)
                {
                    opaqueCount++;
                    if (IsMagentaTinted(offset))
                    {
                        tintedCount++;
                    }
                }
            }
            // Nothing changes when there are no opaque pixels or tinted ones are a fifth or more
            // of them, as such an image is taken to be magenta by design.
            if (opaqueCount == 0L || tintedCount * 5 >= opaqueCount)
            {
                return;
            }
            bool[] filled = new bool[width * height];
            List<(int pixelIndex, byte B, byte G, byte R, bool isEdge)> updates = new List<(int, byte, byte, byte, bool)>();
            // At most three passes. Each pass reaches one pixel further inward from the
            // transparent edge, because fixed pixels count as edges after the first pass.
            for (int pass = 0; pass < 3; pass++)
            {
                updates.Clear();
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int pixelIndex = y * width + x;
                        int offset = pixelIndex * 4;
                        // Pixels that are already fixed, not fully opaque, not tinted, or not
                        // touching a transparent or fixed neighbour are skipped.
                        if (filled[pixelIndex] || pixels[offset + 3] != 255 || !IsMagentaTinted(offset) || ((x <= 0 || (pixels[offset - 4 + 3] != 0 && (pass <= 0 || !filled[pixelIndex - 1]))) && (x >= width - 1 || (pixels[offset + 4 + 3] != 0 && (pass <= 0 || !filled[pixelIndex + 1]))) && (y <= 0 || (pixels[offset - width * 4 + 3] != 0 && (pass <= 0 || !filled[pixelIndex - width]))) && (y >= height - 1 || (pixels[offset + width * 4 + 3] != 0 && (pass <= 0 || !filled[pixelIndex + width])))))
                        {
                            continue;
                        }
                        int blueSum = 0;
                        int greenSum = 0;
                        int redSum = 0;
                        int neighbourCount = 0;
                        for (int dy = -1; dy <= 1; dy++)
                        {
                            for (int dx = -1; dx <= 1; dx++)
                            {
                                if (dx == 0 && dy == 0)
                                {
                                    continue;
                                }
                                int neighbourX = x + dx;
                                int neighbourY = y + dy;
                                if (neighbourX >= 0 && neighbourY >= 0 && neighbourX < width && neighbourY < height)
                                {
                                    int neighbourOffset = (neighbourY * width + neighbourX) * 4;
                                    if (pixels[neighbourOffset + 3] == 255 && !IsMagentaTinted(neighbourOffset))
                                    {
                                        blueSum += pixels[neighbourOffset];
                                        greenSum += pixels[neighbourOffset + 1];
                                        redSum += pixels[neighbourOffset + 2];
                                        neighbourCount++;
                                    }
                                }
                            }
                        }
                        if (neighbourCount > 0)
                        {
                            // Updates are collected and applied after the scan, so each pass reads
                            // only the colours from the pass before.
                            updates.Add((pixelIndex, (byte)(blueSum / neighbourCount), (byte)(greenSum / neighbourCount), (byte)(redSum / neighbourCount), isEdge: false));
                        }
                    }
                }
                if (updates.Count == 0)
                {
                    break;
                }
                foreach (var item in updates)
                {
                    int target = item.pixelIndex * 4;
                    pixels[target] = item.B;
                    pixels[target + 1] = item.G;
                    pixels[target + 2] = item.R;
                    filled[item.pixelIndex] = true;
                }
            }

            bool IsMagentaTinted(int position)
            {
                // Tinted means red and blue each exceed green by more than 48, e.g. R200 G100
                // B200.
                return pixels[position + 2] > pixels[position + 1] + 48 && pixels[position] > pixels[position + 1] + 48;
            }
        }

        /// <summary>
        /// Each path and index pair is loaded once and cached. If the load throws, nothing is
        /// cached and the exception reaches the caller.
        /// </summary>
        public static SpriteSheet GetTileSet(string path, uint index)
        {
            return TileSetCache.GetOrAdd((path, index), ((string path, uint index) key) => LoadTileSet(key.path, key.index));
        }

        private static readonly byte[] FiveBitLevels = BuildLevels(31);

        private static readonly byte[] SixBitLevels = BuildLevels(63);

        private static readonly ConcurrentDictionary<(string, uint), SpriteSheet> TileSetCache = new ConcurrentDictionary<(string, uint), SpriteSheet>();

        /// <summary>
        /// A fixed 28-byte signature is followed by a 16-bit tile count, a 16-bit size for each
        /// tile, and then the tiles.
        /// </summary>
        private static SpriteSheet LoadTileSet(string path, uint index)
        {
            SpriteSheet sheet = new SpriteSheet();
            FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] data = new byte[fileStream.Length];
            fileStream.ReadExactly(data);
            fileStream.Close();
            uint offset = 0u;
            string signature = ByteReader.ReadLatin1String(data, offset, 28u);
            offset += 28;
            if (signature != StringTable.GetString44())
            {
                throw new Exception();
            }
            uint tileCount = ByteReader.ReadUInt16(data, offset);
            offset += 2u;
            uint[] tileSizes = new uint[tileCount];
            for (int i = 0; i < tileCount; i++)
            {
                tileSizes[i] = ByteReader.ReadUInt16(data, offset);
                offset += 2u;
            }

            // The palette carries over between tiles, so a tile with no palette of its own uses
            // the last one loaded.
            Color2[] palette = new Color2[0];
            uint paletteSize = 0u;

            for (int i = 0; i < tileCount; i++)
            {
                uint consumed = 0u;
                uint tileWidth = ByteReader.ReadUInt16(data, offset);
                offset += 2u;
                consumed += 2u;
                uint tileHeight = ByteReader.ReadUInt16(data, offset);
                offset += 2u;
                consumed += 2u;
                uint encoding = ByteReader.ReadByteValue(data, offset);
                offset++;
                consumed++;
                if (encoding == 1)
                {
                    paletteSize = ByteReader.ReadByteValue(data, offset);
                    offset++;
                    consumed++;
                    palette = new Color2[(long)paletteSize];
                    for (int j = 0; j < paletteSize; j++)
                    {
                        palette[j] = new Color2(ByteReader.ReadUInt24(data, offset), default(Color2.ColorFormat));
                        offset += 3u;
                        consumed += 3u;
                    }
                }
                else if (encoding == 0)
                {
                    palette = new Color2[256];
                    for (int k = 0; k < 256; k++)
                    {
                        palette[k] = new Color2((byte)k, (byte)k, (byte)k);
                    }

                    // In the greyscale palette, index 0 is magenta.
                    palette[0] = new Color2(byte.MaxValue, 0, byte.MaxValue);
                }
                else if (encoding == 93)
                {
                    ByteReader.ReadUInt16(data, offset);
                    offset += 864u;
                    consumed += 864u;
                    sheet.AddFrame(index, new RgbBitmap(35u, 35u, null));
                    continue;
                }
                else if (encoding == 57)
                {
                    ByteReader.ReadUInt16(data, offset);
                    // This sets the offset to a fixed position in the file, not a relative skip.
                    offset = 3927u;
                    consumed = 3927u;
                    sheet.AddFrame(index, new RgbBitmap(35u, 35u, null));
                    continue;
                }
                else if (encoding == 197)
                {
                    sheet.AddFrame(index, new RgbBitmap(35u, 35u, null));
                    // This code stops reading all remaining tiles.
                    break;
                }

                // A zero-width tile gives no bitmap, and its bytes are not skipped.
                if (tileWidth != 0)
                {
                    uint pixelCount = tileWidth * tileHeight;
                    byte[] pixels = new byte[(long)pixelCount * 3L];
                    uint written = 0u;
                    while (consumed <= tileSizes[i] || written < pixelCount)
                    {
                        int colorIndex = -1;
                        uint runLength = 1u;
                        // The bytes 0xFF 0xFE start a run: a palette index and a 16-bit count
                        // follow, 5 bytes in total. Any other byte is a single pixel.
                        if (consumed + 4 <= tileSizes[i] && ByteReader.ReadUInt8(data, offset) == byte.MaxValue && ByteReader.ReadUInt8(data, offset + 1) == 254)
                        {
                            colorIndex = ByteReader.ReadUInt8(data, offset + 2);
                            runLength = ByteReader.ReadUInt16(data, offset + 3);
                            offset += 5u;
                            consumed += 5u;
                        }
                        else
                        {
                            colorIndex = ByteReader.ReadUInt8(data, offset);
                            offset++;
                            consumed++;
                        }
                        for (int l = 0; l < runLength; l++)
                        {
                            // Output is limited to the tile's pixel buffer, so a long run cannot
                            // overflow it.
                            if (written * 3 + 2 >= pixels.Length)
                            {
                                break;
                            }
                            // Indexes outside the palette are written as black.
                            if (colorIndex >= 0 && colorIndex < palette.Length)
                            {
                                pixels[written * 3] = palette[colorIndex].Blue;
                                pixels[written * 3 + 1] = palette[colorIndex].Green;
                                pixels[written * 3 + 2] = palette[colorIndex].Red;
                            }
                            else
                            {
                                pixels[written * 3] = 0;
                                pixels[written * 3 + 1] = 0;
                                pixels[written * 3 + 2] = 0;
                            }
                            written++;
                        }
                        if (written >= pixelCount || consumed > tileSizes[i])
                        {
                            break;
                        }
                    }
                    sheet.AddFrame(index, new RgbBitmap(tileWidth, tileHeight, pixels));
                }
            }
            return sheet;
        }
    }
}
