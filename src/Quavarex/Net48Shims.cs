// What net48 lacks and no served package (Polyfill, System.Memory, ...) gives: the smallest shims.
using System.Threading;

namespace System
{
    internal static class Net48Shims
    {
        extension(Environment)
        {
            public static long TickCount64 => Diagnostics.Stopwatch.GetTimestamp() * 1000 / Diagnostics.Stopwatch.Frequency;
        }

        extension(IntPtr)
        {
            public static IntPtr Zero => IntPtr.Zero;
        }

        extension(int)
        {
            public static int Parse(ReadOnlySpan<char> s, Globalization.NumberStyles style, IFormatProvider provider) => int.Parse(s.ToString(), style, provider);
        }

        // The cue text is kept per box; net48's TextBox has no cue banner of its own to show it.
        private static readonly Runtime.CompilerServices.ConditionalWeakTable<Windows.Forms.TextBox, string> placeholderTexts = new Runtime.CompilerServices.ConditionalWeakTable<Windows.Forms.TextBox, string>();

        extension(Windows.Forms.TextBox textBox)
        {
            public string PlaceholderText
            {
                get => placeholderTexts.TryGetValue(textBox, out string text) ? text : string.Empty;
                set { placeholderTexts.Remove(textBox); placeholderTexts.Add(textBox, value ?? string.Empty); }
            }
        }
    }
}

namespace System.Buffers
{
    internal static class SearchValues
    {
        public static SearchValues<string> Create(ReadOnlySpan<string> values, StringComparison comparison) => new SearchValues<string>(values.ToArray(), comparison);
    }

    public sealed class SearchValues<T>
    {
        internal readonly string[] Values;
        internal readonly StringComparison Comparison;

        internal SearchValues(string[] values, StringComparison comparison) { Values = values; Comparison = comparison; }
    }

    internal static class SearchValuesExtensions
    {
        public static bool ContainsAny(this ReadOnlySpan<char> span, SearchValues<string> values)
        {
            string text = span.ToString();
            foreach (string value in values.Values)
                if (text.IndexOf(value, values.Comparison) >= 0) return true;
            return false;
        }
    }
}
