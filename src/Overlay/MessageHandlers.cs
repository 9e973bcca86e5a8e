using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Strings;
using Quavarex;

namespace Overlay {
    public partial class MessageHandlers {
        private static TaskCompletionSource<string> pendingInput;

        /// <summary>
        /// The one options window; it hides when closed and is shown again by the next level watch.
        /// </summary>
        private static Dialogs.OptionsForm levelWatch;

        /// <summary>
        /// The pattern's text is hidden in the string table like every other string; its first
        /// group is the value ExtractValue returns.
        /// </summary>
        private static readonly Regex ValuePattern = new Regex(StringTable.ExtractValuePattern());

        /// <summary>
        /// GameItem keeps its data in public fields, so the item lists of the payloads are read
        /// with fields included.
        /// </summary>
        private static readonly JsonSerializerOptions ItemJsonOptions = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// One entry per message type. Each entry reads its fields from the message and hands the
        /// work to its handler, on the UI thread where the handler touches a window.
        /// </summary>
        private static readonly Dictionary<string, Func<JsonElement, Task>> Entries = new Dictionary<string, Func<JsonElement, Task>> {
            { StringTable.PanelVisibilityType(), PanelVisibilityAsync },
            { StringTable.ColorMessageType(), ColorMessageAsync },
            { StringTable.SeasonType(), ReadSeason },
            { StringTable.JoinRequestType(), JoinRequestAsync },
            { StringTable.EventWindowType(), ApplyEvent },
            { StringTable.MapValueType(), ApplyMap },
            { StringTable.ScoreValueType(), ApplyScore },
            { StringTable.GetString498(), ApplyChat },
            { StringTable.GiftType(), ApplyGift },
            { StringTable.WorldType(), ReadWorld },
            { StringTable.RecordType(), InvokeRecordAsync },
            { StringTable.ResetAllType(), ResetAllAsync },
            { StringTable.ExitType(), ExitAsync },
            { StringTable.LobbyType(), LobbyAsync },
            { StringTable.RefreshScreenType(), RefreshScreenAsync },
            { StringTable.VisibleSectionType(), VisibleSectionAsync },
            { StringTable.UpdateAvailableType(), UpdateAvailableAsync },
            { StringTable.InputRequestType(), InputReplyAsync },
            { StringTable.EnterMapType(), EnterMapAsync },
            { StringTable.GameObjectType(), GameObjectAsync },
            { StringTable.GetString500(), MoveObjectAsync },
            { StringTable.RemoveObjectType(), RemoveObjectAsync },
            { StringTable.ServerUpdateType(), ServerUpdateAsync },
            { StringTable.CountdownType(), CountdownAsync },
            { StringTable.AuthTokenType(), AuthTokenAsync },
            { StringTable.PlayerStatusType(), PlayerStatusAsync },
            { StringTable.MatchResultType(), MatchResultAsync },
            { StringTable.RoomStatusType(), RoomStatusAsync },
            { StringTable.ConfirmExitType(), ConfirmExitAsync },
            { StringTable.MoneyType(), MoneyAsync },
            { StringTable.LogoutType(), LogoutAsync },
            { StringTable.ControlRefreshType(), ControlRefreshAsync },
            { StringTable.ConfirmShowType(), ConfirmShowAsync },
            { StringTable.NoticeType(), NoticeAsync },
            { StringTable.HintType(), HintAsync },
            { StringTable.TableWindowType(), TableWindowAsync },
            { StringTable.PlayerListsType(), PlayerListsAsync },
            { StringTable.OnlineListType(), OnlineListAsync },
            { StringTable.RefreshDateType(), RefreshDateAsync },
            { StringTable.ClearTimerType(), ClearTimerAsync },
            { StringTable.CaptureCallType(), CaptureCallAsync },
            { StringTable.GameCatalogType(), GameCatalogAsync },
            { StringTable.HideWindowType(), HideWindowAsync },
            { StringTable.PanelGssType(), PanelGssAsync },
            { StringTable.PanelGstType(), PanelGstAsync },
            { StringTable.PanelGsuType(), PanelGsuAsync },
            { StringTable.PanelGsvType(), PanelGsvAsync },
            { StringTable.PanelGswType(), PanelGswAsync },
            { StringTable.AmountNoteType(), AmountNoteAsync },
            { StringTable.PanelResultType(), PanelResultAsync },
            { StringTable.PanelErrorType(), PanelErrorAsync },
            { StringTable.PanelGsxType(), PanelGsxAsync },
            { StringTable.PanelGsyType(), PanelGsyAsync },
            { StringTable.PanelGszType(), PanelGszAsync },
            { StringTable.PanelGtaType(), PanelGtaAsync },
            { StringTable.PanelGtbType(), PanelGtbAsync },
            { StringTable.PanelGtcType(), PanelGtcAsync },
            { StringTable.PanelGtdType(), PanelGtdAsync },
            { StringTable.PanelGteType(), PanelGteAsync },
            { StringTable.PanelGtfType(), PanelGtfAsync },
            { StringTable.PanelNoticeType(), PanelNoticeAsync },
            { StringTable.PanelGtgType(), PanelGtgAsync },
            { StringTable.PanelGthType(), PanelGthAsync },
            { StringTable.DialogChoiceType(), DialogChoiceAsync },
            { StringTable.ItemPickerType(), ItemPickerAsync },
            { StringTable.GameStartType(), GameStartAsync },
            { StringTable.ToolbarFlagsType(), ToolbarFlagsAsync },
            { StringTable.InventoryTextType(), InventoryTextAsync },
            { StringTable.ReportType(), ReportAsync },
            { StringTable.ColoredMessageType(), ColoredMessageAsync },
            { StringTable.EventWindowSyncType(), EventWindowSyncAsync },
            { StringTable.DelayedSendType(), DelayedSendAsync },
            { StringTable.StatusPanelType(), StatusPanelAsync },
            { StringTable.CommandTextType(), CommandTextAsync },
            { StringTable.PhrasesType(), PhrasesAsync },
            { StringTable.RemoteSetupType(), RemoteSetupAsync },
            { StringTable.LevelType(), LevelAsync },
            { StringTable.ClearSlotType(), ClearSlotAsync },
            { StringTable.InventoryPanelType(), InventoryPanelAsync },
            { StringTable.ResultScreenType(), ResultScreenAsync },
            { StringTable.QuestItemsType(), QuestItemsAsync },
            { StringTable.ObjectIndexType(), ObjectIndexAsync },
            { StringTable.CraftMessageType(), CraftMessageAsync },
            { StringTable.InfoMessageType(), InfoMessageAsync },
            { StringTable.ObjectSoundType(), ObjectSoundAsync },
            { StringTable.WaitCountType(), WaitCountAsync },
            { StringTable.ModeSwitchType(), ModeSwitchAsync },
            { StringTable.SongValueType(), SongValueAsync },
            { StringTable.SongTitleType(), SongTitleAsync },
            { StringTable.LeftGaugeType(), LeftGaugeAsync },
            { StringTable.AwardListType(), AwardListAsync },
            { StringTable.RightGaugeType(), RightGaugeAsync },
            { StringTable.ConfigLinkType(), ConfigLinkAsync },
            { StringTable.CaptchaType(), CaptchaAsync },
            { StringTable.CaptchaResultType(), CaptchaResultAsync },
            { StringTable.ScreenResetType(), ScreenResetAsync },
            { StringTable.RecordValueType(), RecordValueAsync },
            { StringTable.HostMessageType(), HostMessageAsync },
            { StringTable.AlertType(), AlertAsync },
            { StringTable.ConfirmedSendType(), ConfirmedSendAsync },
            { StringTable.ConsentNoticeType(), ConsentNoticeAsync },
            { StringTable.SettingConsentType(), SettingConsentAsync },
            { StringTable.RoomSlotsType(), RoomSlotsAsync },
            { StringTable.JobListType(), JobListAsync },
            { StringTable.CountdownTimerType(), CountdownTimerAsync },
            { StringTable.ShowPageType(), ShowPageAsync },
            { StringTable.ChatEffectType(), ChatEffectAsync },
            { StringTable.EffectStopType(), EffectStopAsync },
            { StringTable.RatioType(), RatioAsync },
            { StringTable.SecondValueType(), SecondValueAsync },
            { StringTable.ReadyStatusType(), ReadyStatusAsync },
            { StringTable.RecordEntryType(), RecordEntryAsync },
            { StringTable.InventoryType(), InventoryAsync },
            { StringTable.TradeWindowType(), TradeWindowAsync },
            { StringTable.ArenaWindowType(), ArenaWindowAsync }
        };

        /// <summary>
        /// Called by the connection for every message line: the entry registered for the message's
        /// type gets the whole message. A message of an unknown type, or with none, is logged and
        /// dropped.
        /// </summary>
        public static Task DispatchAsync(JsonElement message) {
            string type = JsonPropertyReader.GetStringOrNull(message, StringTable.GetString426());
            if (type == null || !Entries.TryGetValue(type, out Func<JsonElement, Task> entry)) {
                LogDebug(StringTable.UnknownMessageLog() + type);
                return Task.CompletedTask;
            }
            return entry(message);
        }

        /// <summary>
        /// StatusForm's refresh: asks the server for the status again. The answer comes back as
        /// messages through DispatchAsync.
        /// </summary>
        public static Task InitializeAsync() {
            Dictionary<string, string> request = new Dictionary<string, string> {
                { StringTable.GetString426(), StringTable.StatusRequestType() }
            };
            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(request));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Asks the server for the input UploadForm posts with; the task completes with the value
        /// of the server's reply of the same type (InputReplyAsync).
        /// </summary>
        public static Task<string> RequestInputAsync() {
            pendingInput = new TaskCompletionSource<string>();
            Dictionary<string, string> request = new Dictionary<string, string> {
                { StringTable.GetString426(), StringTable.InputRequestType() }
            };
            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(request));
            return pendingInput.Task;
        }

        private static async Task InputReplyAsync(JsonElement element) {
            pendingInput?.TrySetResult(JsonPropertyReader.GetStringOrNull(element, StringTable.GetString428()));
        }

        /// <summary>
        /// The player's inventory, by slot number (an empty slot comes as an item with no id); the
        /// inventory grid shows it again.
        /// </summary>
        private static async Task InventoryAsync(JsonElement element) {
            JsonElement list = element.GetProperty(StringTable.ListKey());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(() => {
                HandleItemSync(list);
                OverlayForm.GetSettingsForm().Candidates.Refresh();
            }));
        }

        private static async Task UpdateAvailableAsync(JsonElement _) {
            NotifyUpdateAvailable();
        }

        /// <summary>
        /// Enters a map: the map name, the local player's number and the objects now on it. Objects
        /// not in the list are taken off the map.
        /// </summary>
        private static async Task EnterMapAsync(JsonElement element) {
            string name = JsonPropertyReader.GetStringOrNull(element, StringTable.GetNameKey()) ?? StringTable.GetString31();
            long player = JsonPropertyReader.GetLongOrZero(element, StringTable.GetString428());
            List<GameObject> objects = new List<GameObject>();
            if (element.TryGetProperty(StringTable.ListKey(), out JsonElement list)) {
                foreach (JsonElement entry in list.EnumerateArray()) {
                    objects.Add(ReadGameObject(entry));
                }
            }
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(() => {
                // A player number other than the one held (0 after a disconnect) is a new login.
                bool login = player != OverlayForm.Instance().playerId;
                OverlayForm.Instance().MapName = name;
                OverlayForm.Instance().playerId = player;
                ExcludedIdFilter filter = new ExcludedIdFilter { ExcludedIds = new HashSet<long>() };
                foreach (GameObject gameObject in objects) {
                    StoreGameObject(gameObject);
                    filter.ExcludedIds.Add(gameObject.no);
                }
                foreach (long id in OverlayForm.GameObjectMap().Keys.Where(filter.IsNotExcluded).ToList()) {
                    _ = new DelayedRemoveItemHandler { Id = id }.RemoveItemAfterDelay();
                }
                // Once a login has given the player's number, the options window watches the
                // player's level and shows itself to a new player (level 1).
                if (login) {
                    (levelWatch ??= new Dialogs.OptionsForm()).StartLevelWatch();
                }
            }));
        }

        /// <summary>
        /// Adds an object to the map, or replaces the one under the same number.
        /// </summary>
        private static async Task GameObjectAsync(JsonElement element) {
            GameObject gameObject = ReadGameObject(element);
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(() => StoreGameObject(gameObject)));
        }

        /// <summary>
        /// Moves an object to a cell, in the form the client sends a move in (OverlayForm.EventHandlers's
        /// board drop): number, column, row.
        /// </summary>
        private static async Task MoveObjectAsync(JsonElement element) {
            long id = JsonPropertyReader.GetLongOrZero(element, StringTable.GetString428());
            int column = JsonPropertyReader.GetIntOrZero(element, StringTable.GetString435());
            int row = JsonPropertyReader.GetIntOrZero(element, StringTable.GetString436());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(() => {
                if (!OverlayForm.GameObjectMap().TryGetValue(id, out GameObject gameObject)) {
                    return;
                }
                gameObject.OX = column;
                gameObject.OY = row;
                OverlayForm.Instance().UpdateObjectOffset(id);
            }));
        }

        /// <summary>
        /// Reads an object whose property names are GameObject field names. Other properties (the
        /// message type, ...) and field types ReadJsonValue does not list are skipped.
        /// </summary>
        private static GameObject ReadGameObject(JsonElement a) {
            GameObject gameObject = new GameObject();
            foreach (JsonProperty property in a.EnumerateObject()) {
                FieldInfo field = typeof(GameObject).GetField(property.Name);
                object value = field != null ? ReadJsonValue(property.Value, field.FieldType) : null;
                if (value != null) {
                    field.SetValue(gameObject, value);
                }
            }
            return gameObject;
        }

        /// <summary>
        /// Puts the object on the map in place of the one stored under its number, keeping that
        /// one's chat bubble and typing text.
        /// </summary>
        private static void StoreGameObject(GameObject a) {
            CopyChatState(a.no, a);
            OverlayForm.GameObjectMap()[a.no] = a;
        }

        /// <summary>
        /// Item list of a payload, by slot number; empty when the message has none.
        /// </summary>
        private static Dictionary<int, GameItem> ReadItems(JsonElement a) {
            if (!a.TryGetProperty(StringTable.ListKey(), out JsonElement items)) {
                return new Dictionary<int, GameItem>();
            }
            return items.Deserialize<Dictionary<int, GameItem>>(ItemJsonOptions);
        }

        private static List<SearchRecord> ReadSearchRecords(JsonElement a, string b) {
            List<SearchRecord> records = new List<SearchRecord>();
            if (!a.TryGetProperty(b, out JsonElement list)) {
                return records;
            }
            foreach (JsonElement entry in list.EnumerateArray()) {
                SearchRecord record = new SearchRecord();
                record.SetPosition(JsonPropertyReader.GetIntOrZero(entry, StringTable.GetIndexKey()));
                record.SetTitle(JsonPropertyReader.GetStringOrNull(entry, StringTable.GetNameKey()) ?? StringTable.GetString31());
                record.SetDescription(JsonPropertyReader.GetStringOrNull(entry, StringTable.GetDetailKey()) ?? StringTable.GetString31());
                record.SetNotes(JsonPropertyReader.GetStringOrNull(entry, StringTable.GetNoteKey()) ?? StringTable.GetString31());
                records.Add(record);
            }
            return records;
        }

        private static DateTime? ReadDate(JsonElement a) {
            return a.TryGetProperty(StringTable.DateKey(), out JsonElement date) ? date.GetDateTime() : (DateTime?)null;
        }

        /// <summary>
        /// Takes the items of the list into OverlayForm.GameItems by their slot number.
        /// </summary>
        private static void HandleItemSync(JsonElement a) {
            foreach (JsonElement entry in a.EnumerateArray()) {
                GameItem item = entry.Deserialize<GameItem>(ItemJsonOptions);
                OverlayForm.GameItems[item.num] = item;
            }
        }

        [Conditional("DEBUG")]
        private static void LogDebug(string a) {
            Console.WriteLine(a);
        }

        public static string ExtractValue(string a) {
            var match = ValuePattern.Match(a);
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
                OverlayForm.Instance().BeginInvoke(new MethodInvoker(ActionCache.Instance.RestoreIfMinimized));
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
