using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Strings;
using Quavarex;

namespace Overlay {
    public partial class MessageHandlers {
        private static TaskCompletionSource<string> pendingInput;

        [Conditional("DEBUG")]
        private static void LogDebug(string a) {
            Console.WriteLine(a);
        }

        public static string ExtractValue(string a) {
            var match = dec.Match(a);
            // A successful match without a capture group falls through to the default string.
            if (match.Success && match.Groups.Count > 1) {
                return match.Groups[1].Value.Trim();
            }
            return StringTable.GetString31();
        }

        private static void NotifyUpdateAvailable() {
            var port = new StringBuilder(255);
            OverlayForm.GetPrivateProfileString(OverlayForm.ResolveConfigDirectory(), StringTable.kra(), StringTable.GetString31(), port, 255, Application.StartupPath + StringTable.GetString330());
            // Any value other than the expected one, including the default read when the key is
            // absent, restores the overlay.
            if (port.ToString() != StringTable.GetString158()) {
                ((Control)OverlayForm.Instance()).BeginInvoke(new MethodInvoker(ActionCache.Instance.RestoreIfMinimized));
            }
        }

        private static void CopyChatState(long a, GameObject b) {
            if (b == null || !OverlayForm.GameObjectMap().TryGetValue(a, out var value) || value == null) {
                return;
            }
            // Chat is copied only when the stored object has some chat content, so an empty entry
            // never clears existing chat on b.
            if (value.ChatTime > 0 || !string.IsNullOrEmpty(value.ChatImage) || !string.IsNullOrEmpty(value.Chat)) {
                b.Chat = value.Chat;
                b.ChatImage = value.ChatImage;
                b.ChatTime = value.ChatTime;
                if (value.chatColor != null) {
                    b.chatColor = value.chatColor;
                }
            }
            if (value.TypingTime > 0 && !string.IsNullOrEmpty(value.TypingText)) {
                b.TypingText = value.TypingText;
                b.TypingTime = value.TypingTime;
            }
        }

        /// <summary>
        /// Returns null when the type is null or is not one of the listed types. The JsonElement
        /// getters throw if the value kind does not match the requested type.
        /// </summary>
        private static object ReadJsonValue(JsonElement a, Type b) {
            Type type = b;
            if (type != null) {
                if (type == typeof(int)) {
                    return a.GetInt32();
                }
                if (type == typeof(uint)) {
                    return a.GetUInt32();
                }
                if (type == typeof(long)) {
                    return a.GetInt64();
                }
                if (type == typeof(string)) {
                    return a.GetString();
                }
                if (type == typeof(bool)) {
                    return a.GetBoolean();
                }
                if (type == typeof(double)) {
                    return a.GetDouble();
                }
                if (type == typeof(float)) {
                    return a.GetSingle();
                }
                if (type == typeof(int[])) {
                    // Each element goes through ReadInt, so one element that is not a number makes
                    // the whole call fail rather than skip it.
                    return a.EnumerateArray().Select(ActionCache.Instance.ReadInt).ToArray();
                }
            }
            return null;
        }
    }
}
