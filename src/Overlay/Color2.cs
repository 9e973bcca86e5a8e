/*
 * Holds a color as four byte channels, set either directly from red, green and blue or decoded
 * from a packed integer in one of two layouts. Rgb888 takes red from the lowest byte, then green,
 * then blue. Rgb565 scales its 5-, 6- and 5-bit fields up to 0–255. The decoding constructor that
 * takes a mode can also turn dark Rgb565 colors partly transparent.
 */
namespace Overlay {
    //RGB系色定義
    class Color2 {
        public byte Red;//R
        public byte Green;//G
        public byte Blue;//B
        public byte Alpha;//A

        /// <summary>
        /// Alpha is never assigned here, so it stays 0.
        /// </summary>
        public Color2(byte red, byte green, byte blue) {
            Red = red;
            Green = green;
            Blue = blue;
        }


        //value : カラーコード
        //format : カラーコードの種類
        public Color2(uint value, ColorFormat format) {
            if (format == ColorFormat.Rgb888) {
                // For example, 0x00FF8040 gives Red 0x40, Green 0x80 and Blue 0xFF; the top byte
                // is ignored.
                Red = (byte)(value & 0xff);
                Green = (byte)((value >> 8) & 0xff);
                Blue = (byte)((value >> 16) & 0xff);
                Alpha = 255;
            }
            else if (format == ColorFormat.Rgb565) {
                byte r, g, b;
                r = (byte)((value >> 11) & 31);
                g = (byte)((value >> 5) & 63);
                b = (byte)(value & 31);
                // Truncation, not rounding: a red field of 16 gives 16/31*255 = 131.6, stored as
                // 131.
                Red = (byte)((r / 31.0) * 255.0);
                Green = (byte)((g / 63.0) * 255.0);
                Blue = (byte)((b / 31.0) * 255.0);
                Alpha = 255;
            }
        }

        //Alpha値のModeを選択できるver.
        public Color2(uint value, ColorFormat format, uint alphaMode) {
            if (format == ColorFormat.Rgb888) {
                Red = (byte)(value & 0xff);
                Green = (byte)((value >> 8) & 0xff);
                Blue = (byte)((value >> 16) & 0xff);
                Alpha = 255;
            }
            else if (format == ColorFormat.Rgb565) {
                byte r, g, b;
                byte a2;
                a2 = 255;
                r = (byte)((value >> 11) & 31);
                g = (byte)((value >> 5) & 63);
                b = (byte)(value & 31);
                Red = (byte)((r / 31.0) * 255.0);
                Green = (byte)((g / 63.0) * 255.0);
                Blue = (byte)((b / 31.0) * 255.0);
                Alpha = a2;

                //Alphaの描くモードの指定
                if (alphaMode == 4 || alphaMode == 5) {
                    //黒色の数値を、alpha値にしてしまう。
                    if (Red <= 128 && Green <= 128 && Blue <= 128) {
                        // With each channel at most 128 the sum is at most 384, so half always
                        // fits a byte; 100, 50 and 20 give alpha 85.
                        Alpha = (byte)((Red + Green + Blue) / 2);
                    }
                }
            }
        }
        //カラーコードの種類
        public enum ColorFormat { Rgb888, Rgb565 };
    }
}
