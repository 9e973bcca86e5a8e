using System.Collections.Generic;
using System.Text.Json;
using App.Strings;

namespace Overlay
{
    /// <summary>
    /// Builds the JSON lines sent to the server (one flat object of strings) and reads single
    /// properties of received JSON.
    /// </summary>
    public static class DictionaryEncoder
    {
        public static string Encode(Dictionary<string, string> a)
        {
            return JsonSerializer.Serialize(a);
        }

        /// <summary>The walk request: target cell, current cell and the half-column flag.</summary>
        public static string Encode(int toX, int toY, int fromX, int fromY, int half)
        {
            return Encode(new Dictionary<string, string>
            {
                { StringTable.GetString426(), StringTable.WalkMessageType() },
                { StringTable.WalkToXKey(), toX.ToString() },
                { StringTable.WalkToYKey(), toY.ToString() },
                { StringTable.WalkFromXKey(), fromX.ToString() },
                { StringTable.WalkFromYKey(), fromY.ToString() },
                { StringTable.WalkHalfKey(), half.ToString() }
            });
        }

        /// <summary>
        /// The fields of <paramref name="a"/> sent as a message of type <paramref name="c"/>;
        /// without <paramref name="b"/> no type is added.
        /// </summary>
        public static string EncodeWithType(Dictionary<string, string> a, bool b, string c)
        {
            var message = new Dictionary<string, string>(a);
            if (b)
            {
                message[StringTable.GetString426()] = c;
            }
            return Encode(message);
        }

        /// <summary>Whether <paramref name="a"/> has the property <paramref name="b"/>.</summary>
        public static bool HasProperty(JsonElement a, string b)
        {
            return a.TryGetProperty(b, out _);
        }

        /// <summary>The property as text: a JSON string as it is, any other value as its JSON.</summary>
        public static string GetPropertyString(JsonElement a, string b)
        {
            JsonElement value = a.GetProperty(b);
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }
    }

    /// <summary>
    /// The names the item drop and its hover preview (OverlayForm.ItemDrop.cs) call DictionaryEncoder's
    /// members by.
    /// </summary>
    public static class ActionMenuBuilder
    {
        public static string Serialize(Dictionary<string, string> a) => DictionaryEncoder.Encode(a);

        public static bool HasProperty(JsonElement a, string b) => DictionaryEncoder.HasProperty(a, b);

        public static string GetPropertyString(JsonElement a, string b) => DictionaryEncoder.GetPropertyString(a, b);
    }
}
