using System.Text.Json;

namespace Overlay
{
    /// <summary>
    /// Reads one property of a received message. A missing property, JSON null or a value of
    /// another kind gives the default (0, null or false); numbers and booleans may also come as
    /// strings.
    /// </summary>
    public static class JsonPropertyReader
    {
        public static int GetIntOrZero(JsonElement a, string b)
        {
            if (a.TryGetProperty(b, out JsonElement value))
            {
                if (value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out int number))
                    return number;
                if (value.ValueKind == JsonValueKind.String && int.TryParse(value.GetString(), out int parsed))
                    return parsed;
            }
            return 0;
        }

        public static long GetLongOrZero(JsonElement a, string b)
        {
            if (a.TryGetProperty(b, out JsonElement value))
            {
                if (value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out long number))
                    return number;
                if (value.ValueKind == JsonValueKind.String && long.TryParse(value.GetString(), out long parsed))
                    return parsed;
            }
            return 0L;
        }

        public static string GetStringOrNull(JsonElement a, string b)
        {
            if (a.TryGetProperty(b, out JsonElement value) && value.ValueKind == JsonValueKind.String)
                return value.GetString();
            return null;
        }

        public static bool GetBoolOrFalse(JsonElement a, string b)
        {
            if (a.TryGetProperty(b, out JsonElement value))
            {
                if (value.ValueKind == JsonValueKind.True)
                    return true;
                if (value.ValueKind == JsonValueKind.String && bool.TryParse(value.GetString(), out bool parsed))
                    return parsed;
            }
            return false;
        }
    }
}
