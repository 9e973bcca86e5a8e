// Stand-in for Vortice.DirectWrite (part of the Vortice renderer; not served for net48, and it needs
// Windows' dwrite.dll): the text formats and layouts the overlay measures and draws text with. No
// font is loaded; a layout's metrics are estimated from the text, the font size and the layout box
// (half an em per character, a full em for East Asian wide characters, 1.2 em per line, wrapping
// at the layout width unless wrapping is off), so the code that sizes boxes from them gets
// plausible numbers.
using System;

namespace Vortice.DirectWrite
{
    public enum FactoryType
    {
        Shared = 0
    }

    public enum FontWeight
    {
        Normal = 400,
        Bold = 700
    }

    public enum FontStyle
    {
        Normal = 0
    }

    public enum FontStretch
    {
        Normal = 5
    }

    public enum WordWrapping
    {
        Wrap = 0,
        NoWrap = 1
    }

    public enum TextAlignment
    {
        Center = 2
    }

    public struct TextMetrics
    {
        public float Width;
        public float Height;
    }

    public static class DWrite
    {
        public static T DWriteCreateFactory<T>(FactoryType factoryType = FactoryType.Shared) where T : IDWriteFactory, new()
        {
            return new T();
        }
    }

    public class IDWriteFactory : StandInObject
    {
        public IDWriteTextFormat CreateTextFormat(string fontFamilyName, float fontSize)
        {
            return CreateTextFormat(fontFamilyName, FontWeight.Normal, FontStyle.Normal, FontStretch.Normal, fontSize);
        }

        public IDWriteTextFormat CreateTextFormat(string fontFamilyName, FontWeight fontWeight, FontStyle fontStyle, FontStretch fontStretch, float fontSize, string localeName = "")
        {
            return new IDWriteTextFormat { FontFamilyName = fontFamilyName, FontSize = fontSize };
        }

        public IDWriteTextLayout CreateTextLayout(string text, IDWriteTextFormat textFormat, float maxWidth, float maxHeight)
        {
            return new IDWriteTextLayout(text ?? string.Empty, textFormat, maxWidth);
        }
    }

    public class IDWriteTextFormat : StandInObject
    {
        public string FontFamilyName { get; internal set; }
        public float FontSize { get; internal set; }
        public WordWrapping WordWrapping { get; set; }
        public TextAlignment TextAlignment { get; set; }
    }

    public class IDWriteTextLayout : IDWriteTextFormat
    {
        private readonly string text;

        public IDWriteTextLayout()
        {
            text = string.Empty;
        }

        internal IDWriteTextLayout(string text, IDWriteTextFormat format, float maxWidth)
        {
            this.text = text;
            FontFamilyName = format.FontFamilyName;
            FontSize = format.FontSize;
            WordWrapping = format.WordWrapping;
            TextAlignment = format.TextAlignment;
            MaxWidth = maxWidth;
        }

        internal float MaxWidth;

        public TextMetrics Metrics
        {
            get
            {
                float widest = 0f;
                uint lines = 0;
                foreach (string paragraph in text.Split('\n'))
                {
                    float width = 0f;
                    foreach (char c in paragraph)
                    {
                        width += c >= '\u1100' ? FontSize : FontSize * 0.5f;
                    }
                    uint paragraphLines = 1;
                    if (WordWrapping != WordWrapping.NoWrap && MaxWidth > 0f && width > MaxWidth)
                    {
                        paragraphLines = (uint)Math.Ceiling(width / MaxWidth);
                        width = MaxWidth;
                    }
                    lines += paragraphLines;
                    widest = Math.Max(widest, width);
                }
                return new TextMetrics { Width = widest, Height = lines * FontSize * 1.2f };
            }
        }
    }
}
