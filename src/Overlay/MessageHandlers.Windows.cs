using App.Strings;
using Dialogs;
using Quavarex;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Overlay {
    public partial class MessageHandlers {
        private sealed partial class ActionCache {
            internal static readonly ActionCache Instance = new ActionCache();
            internal static Action<bool> OnSetBusy;
            internal static Action<long> OnCountUpdated;
            internal static Action<long> OnTimerTick;
            internal static MethodInvoker OnHideStatus;

            /// <summary>
            /// Puts the overlay back to its idle state. Every item whose state differs from the
            /// GetString53 value is set to GetString31, so items in that one state keep it.
            /// </summary>
            internal void ResetAll() {
                foreach (KeyValuePair<long, GameItem> entry in OverlayForm.GameItems) {
                    if (entry.Value.state != StringTable.GetString53()) {
                        entry.Value.state = StringTable.GetString31();
                    }
                }
                OverlayForm.Instance().isPaused = false;
                // Each panel reset is wrapped separately, so one failing panel does not stop the
                // resets of the others or the hiding steps below.
                try {
                    OverlayForm.GetPartyForm().ResetSlots();
                }
                catch { }
                try {
                    OverlayForm.GetGuildForm().ClearSlots();
                }
                catch { }
                try {
                    OverlayForm.GetPetForm().ClearSlots();
                }
                catch { }
                try {
                    OverlayForm.GetRankingForm().ClearSlots();
                }
                catch { }
                // Hiding runs outside the try blocks, so the panels are hidden even when their
                // reset threw.
                OverlayForm.GetPartyForm().Visible = false;
                OverlayForm.GetGuildForm().Visible = false;
                OverlayForm.GetPetForm().Visible = false;
                OverlayForm.GetRankingForm().Visible = false;
                OverlayForm.GetSettingsForm().Candidates.Refresh();
            }
            /// <summary>
            /// Hides the window first so it disappears before the process ends. Environment.Exit(0)
            /// ends the process even if other foreground threads are still running.
            /// </summary>
            internal void ExitApplication2() {
                OverlayForm.Instance().Visible = false;
                Application.ExitThread();
                Environment.Exit(0);
            }
            internal void ShowLobbyPanel() {
                OverlayForm.GetProfilePanel().Visible = true;
            }
            internal void ShowTradePanel() {
                OverlayForm.GetTradeForm().Visible = true;
            }
            internal void ShowArenaPanel() {
                OverlayForm.GetArenaForm().Visible = true;
            }
            /// <summary>
            /// Sends the flag as lowercase "true" or "false", because bool.ToString gives "True" or
            /// "False".
            /// </summary>
            internal void SendFlagUpdate(bool a) {
                var responseData = new Dictionary<string, string>
                    {
                        { StringTable.GetString426(), StringTable.lvu() },
                        { StringTable.lvv(), a.ToString().ToLower() }
                    };
                OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(responseData));
            }
            internal void RefreshScreen() => OverlayForm.ShowOverlayPanel();
            internal void UpdateVisibleSection() {
                if (OverlayForm.GetOverlayPanel() != null && OverlayForm.GetOverlayPanel().Visible) {
                    OverlayForm.GetOverlayPanel().RequestRefresh();
                }
            }
            internal void RestoreIfMinimized() => OverlayForm.RestoreWindow(OverlayForm.Instance());
            internal int ReadInt(JsonElement a) => a.GetInt32();
            internal void ShowRecordPanel() {
                OverlayForm.GetListPanel().Visible = true;
            }
            internal void ShowHelpWindow() => OverlayForm.RestoreWindow(OverlayForm.GetHelpForm());
            internal void ShowSecondaryPanel() {
                OverlayForm.GetOptionsPanel().Visible = true;
            }
            /// <summary>
            /// Each step of the map-value tween (ApplyMap) goes to the toolbar counter.
            /// </summary>
            internal void UpdateTimerDisplay(long a) => OverlayForm.Instance().SetCounter(a);
            /// <summary>
            /// Each step of the record-value tween (SaveRecord) goes to the options panel's amount.
            /// </summary>
            internal void UpdateTimerDisplay2(long a) => OverlayForm.GetOptionsPanel().SetTimeText(a);
            /// <summary>
            /// Ends the wait shown by BackgroundTaskContext.ShowCount.
            /// </summary>
            internal void SetLoadingText() {
                OverlayForm.GetNoticeModel().WaitPanel.Visible = false;
            }
        }

        private sealed class ServerUpdateHandler {
            public JsonElement Payload;

            internal void HandleServerUpdate() {
                string r = JsonPropertyReader.GetStringOrNull(Payload, StringTable.kkv());
                int s = JsonPropertyReader.GetIntOrZero(Payload, StringTable.kkw());
                // The small-line flag is false when the property is missing. GetBoolean throws if
                // the property is present but is not a JSON boolean.
                bool isSmallLine = Payload.TryGetProperty(StringTable.lvw(), out var smallEl) && smallEl.GetBoolean();

                // Without this element there is nothing to show, so the message is dropped after
                // the other fields were read.
                if (!Payload.TryGetProperty(StringTable.lvx(), out var mkpype)) return;

                OverlayForm.GetHelpForm().LoadThreadMessages(r, mkpype, s, isSmallLine);
            }
        }

        private sealed class CountdownHandler {
            public JsonElement Payload;

            internal void HandleCountdown() {
                int itemDexToSet = JsonPropertyReader.GetIntOrZero(Payload, StringTable.kje());

                // Zero, the value returned when the property is missing, and negative values leave
                // the badge unchanged.
                if (itemDexToSet > 0) OverlayForm.Instance().IncrementBadge(itemDexToSet);
            }
        }

        private sealed class AuthTokenHandler {
            public JsonElement Payload;

            internal void HandleAuthToken() {
                if (Payload.TryGetProperty(StringTable.lvy(), out var varEl)) OverlayForm.GetHelpForm()?.LoadNotes(varEl);
            }
        }

        private sealed class PlayerStatusHandler {
            public JsonElement Payload;

            internal void HandlePlayerStatus() {
                int tDex = JsonPropertyReader.GetIntOrZero(Payload, StringTable.kqa());
                string tName = JsonPropertyReader.GetStringOrNull(Payload, StringTable.lvz()) ?? StringTable.GetString31();
                string tExp = JsonPropertyReader.GetStringOrNull(Payload, StringTable.lwa()) ?? StringTable.GetString31();
                if (!Payload.TryGetProperty(StringTable.lwb(), out var payloadEl)) return;

                OverlayForm.GetHelpForm()?.ShowNoteSearchResults(tDex, tName, tExp, payloadEl);
            }
        }

        private sealed class ApplyPayloadContext {
            public JsonElement Payload;

            internal void HandleMatchResult() {
                int dex = JsonPropertyReader.GetIntOrZero(Payload, StringTable.kqa());
                long hash = JsonPropertyReader.GetLongOrZero(Payload, StringTable.kkz());
                string name = JsonPropertyReader.GetStringOrNull(Payload, StringTable.lwc()) ?? StringTable.GetString31();
                string expStr = JsonPropertyReader.GetStringOrNull(Payload, StringTable.GetString255()) ?? StringTable.GetString31();
                int raceDex = JsonPropertyReader.GetIntOrZero(Payload, StringTable.kks());
                string polyId = JsonPropertyReader.GetStringOrNull(Payload, StringTable.lwd()) ?? StringTable.GetString31();
                // Keeps the URL null when the property is missing, unlike the other strings here,
                // which fall back to GetString31. GetString throws if the value is present but is
                // not a string or null.
                string fetchUrl = Payload.TryGetProperty(StringTable.kju(), out var r) ? r.GetString() : null;

                OverlayForm.GetHelpForm()?.AddNoteMessage(dex, hash, name, expStr, raceDex, polyId, fetchUrl);
                // Passing 0 here bypasses the positive-only check in HandleCountdown.
                OverlayForm.Instance().IncrementBadge(0);
            }
        }

        private sealed class ApplyConfigContext {
            public JsonElement Payload;

            internal void HandleRoomStatus() {
                int dex = JsonPropertyReader.GetIntOrZero(Payload, StringTable.kqa());
                int discIndex = JsonPropertyReader.GetIntOrZero(Payload, StringTable.kkw());
                bool isSmallLine = Payload.TryGetProperty(StringTable.lvw(), out var smallEl) && smallEl.GetBoolean();

                // Same layout as HandleServerUpdate, but the first value is read as an int instead
                // of a string.
                if (!Payload.TryGetProperty(StringTable.lvx(), out var mkpype)) return;

                OverlayForm.GetHelpForm()?.LoadNoteMessages(dex, mkpype, discIndex, isSmallLine);
            }
        }

        private sealed class ConfirmExitHandler {
            public string Title;
            public string Message;
            public int ExitCode;

            internal void ConfirmExit() {
                // Title and message are joined with separator strings into one confirm text. The
                // exit action runs only on Yes.
                if (MessageDialog.ShowConfirm(Title + StringTable.lwe() + Message + StringTable.lwf(), StringTable.lwg()) == DialogResult.Yes) {
                    GameActions.ConfirmExit(ExitCode);
                }
            }
        }

        private sealed class ActionArgs {
            public int Amount;

            internal void HandleMoney() {
                OverlayForm.GetHelpForm()?.RemoveNote(Amount);
            }
        }

        private sealed class LogoutHandler {
            public int Reason;

            internal void HandleLogout() {
                MessageDialog.ShowMessage(StringTable.lwh(), StringTable.jwj());
                OverlayForm.GetHelpForm()?.RemoveNote(Reason);
            }
        }

        private sealed class ControlRefreshHandler {
            public JsonElement Payload;

            internal void RefreshControl() {
                // The disposed check keeps payloads from reaching a list panel that was already
                // closed.
                if (OverlayForm.GetListPanel() != null && !OverlayForm.GetListPanel().IsDisposed) {
                    OverlayForm.GetListPanel().LoadRecords(Payload);
                }
            }
        }

        private sealed class ConfirmShowHandler {
            public string Title;
            public string Message;
            public string Caption;
            public int Id;
            public int Code;

            internal void ConfirmShow() {
                // The server action is sent whichever button is pressed, with the answer carried
                // in the flag.
                bool confirmed = MessageDialog.ShowConfirm(Title, Message) == DialogResult.Yes;
                GameActions.AnswerConfirm(Caption, Id, Code, confirmed);
            }
        }

        private sealed class NoticeArgs {
            public string Text;

            internal void ShowDialog3() {
                // The callback delegate is cached in OnSetBusy by ??=, so every notice after the
                // first reuses the same SendFlagUpdate delegate instead of creating a new one.
                Services.EventHub.AskConsent(Text + StringTable.lwi(),
                    StringTable.lwj(),
                    ActionCache.OnSetBusy ??= ActionCache.Instance.SendFlagUpdate);
            }
        }

        private sealed class HintArgs {
            public string Text;
            public string RoomId;

            internal void NotifySystem() {
                // The overload taking a bool is the answer callback. It sends the user's choice
                // back to the server together with this hint's RoomId.
                Services.EventHub.AskConsent(Text + StringTable.lwk(), StringTable.lwl(), new Action<bool>(NotifySystem));
            }
            /// <summary>
            /// Receives the dialog's result. The value is lowercased so the server gets "true" or
            /// "false".
            /// </summary>
            internal void NotifySystem(bool r) {
                var ai = new Dictionary<string, string> {
                            { StringTable.GetString426(), StringTable.lwm() },
                            { StringTable.jsr(), RoomId },
                            { StringTable.lvv(), r.ToString().ToLower() }
                        };
                OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(ai));
            }
        }

        private sealed class OpenTableWindowHandler {
            public int Id;
            public string Name;
            public List<App.Ui.ReminderForm.ReminderItem> Players;
            public bool IsPrivate;
            public bool IsRanked;
            public bool AllowSpectators;
            public DateTime? StartTime;

            /// <summary>
            /// Any failure while loading or showing the window is only written to the console, so a
            /// bad payload does not break message handling.
            /// </summary>
            internal void OpenTableWindow() {
                try {
                    OverlayForm.GetChatModel().Load(Id, Name, Players, IsPrivate, IsRanked, AllowSpectators, StartTime);
                    // Show is called only when the window is hidden. Visible is then set either
                    // way.
                    if (!OverlayForm.GetChatModel().Visible) {
                        OverlayForm.GetChatModel().Show();
                    }
                    OverlayForm.GetChatModel().Visible = true;
                }
                catch (Exception ex) {
                    Console.WriteLine(StringTable.lwn() + ex.Message);
                }
            }
        }

        private sealed class PlayerListsPayload {
            public List<SearchRecord> FirstList;
            public List<SearchRecord> SecondList;

            internal void ShowLists() {
                OverlayForm.GetSkillForm().ShowLists(FirstList, SecondList);
            }
        }

        private sealed class OnlineListPayload {
            public List<SearchRecord> Items;

            internal void ShowList() {
                OverlayForm.GetSkillForm().ShowLists(Items);
            }
        }

        private sealed class RefreshDateHandler {
            public int Version;
            public DateTime? Date;

            /// <summary>
            /// The update applies only while the chat model shows the same parent id, so an update
            /// for an older table is ignored.
            /// </summary>
            internal void RefreshDate() {
                if (OverlayForm.GetChatModel().ParentId == Version)
                    OverlayForm.GetChatModel().SetDeadline(Date.Value);
            }
        }

        private sealed class ClearTimerHandler {
            public int Version;

            /// <summary>
            /// Same id guard as RefreshDate, so only the current table's deadline is cleared.
            /// </summary>
            internal void ClearTimer() {
                if (OverlayForm.GetChatModel().ParentId == Version)
                    OverlayForm.GetChatModel().ClearDeadline();
            }
        }

        private sealed class CaptureCallHandler {
            public string Name;
            public string Caption;
            public Dictionary<int, GameItem> Items;
            public int Count;
            public string Tag;

            internal void CaptureCall() {
                OverlayForm.OpenGameItemWindow(Name, Caption, Items, Count, Tag);
            }
        }

        private sealed class GameCatalogPayload {
            public string RoomKey;
            public Dictionary<int, GameItem> Items;

            internal void UpdateRoom() {
                // Does nothing when no panel is registered under the key, or when the registered
                // one is null or disposed.
                if (OverlayForm.GameItemWindows.TryGetValue(RoomKey, out DeckPanel form) && form != null && !form.IsDisposed) form.ShowItems(Items);
            }
        }

        private sealed class HideWindowHandler {
            public string Key;

            internal void HideWindow() {
                // Hides the status panel and shows the notice only when that panel is visible and
                // bound to this key. Otherwise the message is ignored.
                if (OverlayForm.GetStatusPanel() != null && OverlayForm.GetStatusPanel().Visible && OverlayForm.GetStatusPanel().CurrentTitle == Key) {
                    OverlayForm.GetStatusPanel().Hide();
                    MessageDialog.ShowMessage(StringTable.lwo(), StringTable.lwp());
                }
            }
        }

        private sealed class ForwardToPanelGss {
            public JsonElement Payload;

            internal void ForwardGss() {
                // These forwarders do nothing when no overlay panel exists, so payloads that
                // arrive before it is created are dropped.
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().LoadProfile(Payload);
            }
        }

        private sealed class ForwardToPanelGst {
            public JsonElement Payload;

            internal void ForwardGst() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().LoadZones(Payload);
            }
        }

        private sealed class ForwardToPanelGsu {
            public JsonElement Payload;

            internal void ForwardGsu() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().LoadCategories(Payload);
            }
        }

        private sealed class ForwardToPanelGsv {
            public JsonElement Payload;

            internal void ForwardGsv() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().LoadItems(Payload);
            }
        }

        private sealed class ForwardToPanelGsw {
            public JsonElement Payload;

            internal void ForwardGsw() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().LoadListings(Payload);
            }
        }

        private sealed class HeartbeatPayload {
            public long Id;

            /// <summary>
            /// Removal goes through the network session using the current player id together with
            /// the item id.
            /// </summary>
            internal void RemoveGameItem() => NetworkSession.GetInstance().AddWithAmount(OverlayForm.Instance().playerId, Id);
        }

        private sealed class ForwardToPanelGssWithFlag {
            public string Text;
            public bool Flag;
            public string Extra;

            internal void ForwardGssWithFlag() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().ShowResult(Text, Flag, Extra);
            }
        }

        private sealed class AlertPayload {
            public string Text;

            internal void ForwardGssText() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().ShowError(Text);
            }
        }

        private sealed class ForwardToPanelGsx {
            public JsonElement Payload;

            internal void ForwardGsx() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().LoadTools(Payload);
            }
        }

        private sealed class ForwardToPanelGsy {
            public JsonElement Payload;

            internal void ForwardGsy() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().LoadTargets(Payload);
            }
        }

        private sealed class BoardPayload {
            public JsonElement Payload;

            internal void ForwardGsz() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().LoadDefaults(Payload);
            }
        }

        private sealed class CardPayload {
            public JsonElement Payload;

            internal void ForwardGta() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().LoadFlags(Payload);
            }
        }

        private sealed class DeckPayload {
            public JsonElement Payload;

            internal void ForwardGtb() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().LoadMacroInfo(Payload);
            }
        }

        private sealed class ForwardToPanelGtc {
            public JsonElement Payload;

            internal void ForwardGtc() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().LoadMacroStatus(Payload);
            }
        }

        private sealed class ForwardToPanelGtd {
            public JsonElement Payload;

            internal void ForwardGtd() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().LoadAutoDelay(Payload);
            }
        }

        private sealed class DialogArgs {
            public JsonElement Payload;

            internal void ForwardGte() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().LoadThresholdNote(Payload);
            }
        }

        private sealed class ForwardToPanelGtf {
            public JsonElement Payload;

            internal void ForwardGtf() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().LoadBatchNote(Payload);
            }
        }

        private sealed class PanelArgs {
            public JsonElement Payload;

            internal void ShowNotice() {
                // Falls back to the lwq text when the payload has no message string.
                MessageDialog.ShowMessage(JsonPropertyReader.GetStringOrNull(Payload, StringTable.GetString255()) ?? StringTable.lwq(), StringTable.lwr());
            }
        }

        private sealed class ForwardToPanelGtg {
            public JsonElement Payload;

            internal void ForwardGtg() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().LoadFactorNote(Payload);
            }
        }

        private sealed class ForwardToPanelGth {
            public JsonElement Payload;

            internal void ForwardGth() {
                if (OverlayForm.GetOverlayPanel() != null) OverlayForm.GetOverlayPanel().LoadMinimumNote(Payload);
            }
        }

        private sealed class DialogChoiceHandler {
            public JsonElement Payload;
            public string Choice;

            internal void HandleDialogChoice() {
                // Each choice is matched against a fixed string. An unknown choice does nothing.
                if (Choice == StringTable.lws()) {
                    if (MessageDialog.ShowConfirm(StringTable.lwt(), StringTable.lwu()) == DialogResult.Yes) {
                        var response = new Dictionary<string, string>
                            {
                                { StringTable.GetString426(), StringTable.lwv() }
                            };
                        OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(response));
                    }
                }
                else if (Choice == StringTable.lww()) {
                    string _i = MessageDialog.PromptInput(StringTable.lwx(), StringTable.lwy(), StringTable.GetString31());
                    // An empty or cancelled prompt sends nothing.
                    if (!string.IsNullOrEmpty(_i)) {
                        var response = new Dictionary<string, string>
                            {
                                { StringTable.GetString426(), StringTable.lwz() },
                                { StringTable.lxa(), _i }
                            };
                        OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(response));
                    }
                }
                else if (Choice == StringTable.lxb()) {
                    string __d = JsonPropertyReader.GetStringOrNull(Payload, StringTable.GetString255()) ?? StringTable.GetString31();
                    string __n = JsonPropertyReader.GetStringOrNull(Payload, StringTable.lxc()) ?? StringTable.GetString31();
                    // Both answers send a reply with the same id, differing only in the action
                    // key, so the server always learns the outcome.
                    if (MessageDialog.ShowConfirm(__d, StringTable.lwy()) == DialogResult.Yes) {
                        var response = new Dictionary<string, string>
                            {
                                { StringTable.GetString426(), StringTable.lxd() },
                                { StringTable.lxc(), __n }
                            };
                        OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(response));
                    }
                    else {
                        var response = new Dictionary<string, string>
                            {
                                { StringTable.GetString426(), StringTable.lxe() },
                                { StringTable.lxc(), __n }
                            };
                        OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(response));
                    }
                }
            }
        }

        private sealed class ShowInfoDialogHandler {
            public JsonElement Payload;

            internal void ShowInfoDialog() => new ItemPickerForm(Payload).ShowDialog();
        }

        private sealed class GameStartArgs {
            public string Name;
            public int Index;
            public int SubIndex;
            public int Level;
            public int Slot;

            internal void ShowInputDialog() {
                // Index and SubIndex are formatted with the kfe format string. The SubIndex part
                // is added only when it is positive.
                string msg = StringTable.GetString267() + Name + StringTable.lxf() + Index.ToString(StringTable.kfe()) + StringTable.lxg();
                if (SubIndex > 0) msg += StringTable.lxh() + SubIndex.ToString(StringTable.kfe()) + StringTable.lxi();
                msg += StringTable.lxj() + Level + StringTable.lbu();

                var dialog = MessageDialog.ShowShopManager(msg, StringTable.lxk());
                // The picker returns a string identifying the chosen action. Any other result,
                // including closing the picker, does nothing.
                if (dialog == StringTable.kjd()) {
                    string val = MessageDialog.PromptInput(StringTable.GetString267() + Name + StringTable.lxf() + Index.ToString(StringTable.kfe()) + StringTable.lxl(), StringTable.lxm(), StringTable.GetString31());
                    // Values that are empty, not an integer, or negative are rejected silently,
                    // and no action is sent.
                    if (!string.IsNullOrEmpty(val) && int.TryParse(val, out int p) && p >= 0) {
                        GameActions.SetSlotIndex(Slot, p);
                    }
                }
                else if (dialog == StringTable.kjj()) {
                    string val = MessageDialog.PromptInput(StringTable.GetString267() + Name + StringTable.lxn() + SubIndex.ToString(StringTable.kfe()) + StringTable.lxo(), StringTable.lxp(), StringTable.GetString31());
                    if (!string.IsNullOrEmpty(val) && int.TryParse(val, out int p) && p >= 0) {
                        GameActions.SetSlotSubIndex(Slot, p);
                    }
                }
                else if (dialog == StringTable.lxq()) {
                    string val = MessageDialog.PromptInput(StringTable.GetString267() + Name + StringTable.lxr() + Level + StringTable.lxs(), StringTable.lxt(), StringTable.GetString31());
                    if (!string.IsNullOrEmpty(val) && int.TryParse(val, out int p) && p >= 0) {
                        GameActions.SetSlotLevel(Slot, p);
                    }
                }
                else if (dialog == StringTable.lxu()) {
                    if (MessageDialog.ShowConfirm(StringTable.GetString267() + Name + StringTable.lxv(), StringTable.lxw()) == DialogResult.Yes) {
                        // The reset takes no value and is sent only after the user confirms.
                        GameActions.ResetSlotLevel(Slot);
                    }
                }
            }
        }

        private sealed class FlagsState {
            public Dictionary<string, bool> Flags;

            internal void ShowRoomList() {
                // The flags are applied before the toolbar is shown, so it never appears with
                // stale state.
                OverlayForm.GetToolbarPanel().LoadOptions(Flags);
                OverlayForm.GetToolbarPanel().Visible = true;
            }
        }

        private sealed class ShowChatHandler {
            public string Text;

            internal void ShowChat() {
                // Text is passed on only while the inventory form is open. Otherwise it is
                // dropped.
                if (OverlayForm.GetInventoryForm() != null && OverlayForm.GetInventoryForm().Visible) {
                    OverlayForm.GetInventoryForm().ShowDetailDialog(Text);
                }
            }
        }

        private sealed class ReportState {
            public StringBuilder Builder;

            internal void ShowLog() => MessageDialog.ShowMessage(Builder.ToString(), StringTable.lxx());
        }

        private sealed class ColorArgs {
            public string Title;
            public string Body;
            public string Footer;
            public Color Color;
            public string Subtitle;

            internal void ShowColoredMessage() {
                // The recent-message entry uses the trimmed join of all three parts and is kept
                // for 15000 ms, which is 15 seconds.
                OverlayForm.Instance().AddRecentMessage((Title + Body + Footer).Trim(), Color, 15000);
                OverlayForm.Instance().AppendMessage(StringTable.GetString72() + Title, Body, Subtitle, Color);
                // The footer is written as a separate line only when it is not empty.
                if (!string.IsNullOrEmpty(Footer)) {
                    OverlayForm.Instance().WriteText(Footer, Color, false);
                }
            }
        }

        private sealed class EnabledArgs {
            public JsonElement Payload;
            public bool Pending;

            /// <summary>
            /// Clears the one-shot flag WorkStarted on both branches, so the event window is shown at most
            /// once per setting of the flag. The window opens only when this message is pending and
            /// the flag was still set.
            /// </summary>
            internal void RunShutdownSequence() {
                if (Pending && OverlayForm.WorkStarted) {
                    OverlayForm.WorkStarted = false;
                    // The item sync runs before the event window is shown, so the window opens on
                    // synced data. A payload without this property still opens the window.
                    if (Payload.TryGetProperty(StringTable.lxy(), out var rel)) {
                        HandleItemSync(rel);
                    }
                    OverlayForm.GetEventForm().Show();
                    OverlayForm.GetEventForm().RefreshSlots();
                }
                else {
                    OverlayForm.WorkStarted = false;
                }
            }
        }

        private sealed class DelayedRemoveItemHandler {
            public int DelayMs;
            public long Id;

            /// <summary>
            /// Waits before removing, then checks the map again, because the entry may already have
            /// been removed while the delay ran. If the id is gone by then, nothing is released or
            /// removed.
            /// </summary>
            internal async Task RemoveItemAfterDelay() {
                await Task.Delay(DelayMs);
                // Only ids still in the map are released. Removal runs even when ReleaseEntry
                // throws, so a failed release cannot leave a stale entry behind.
                if (OverlayForm.GameObjectMap().ContainsKey(Id)) {
                    try {
                        OverlayForm.Instance().ReleaseEntry(Id);
                    }
                    catch { }
                    // The discard overload of Remove returns false, without throwing, if another
                    // path removed the id after the ContainsKey check.
                    OverlayForm.GameObjectMap().Remove(Id, out _);
                }
            }
        }

        private sealed partial class BackgroundTask {
            public int Seconds;
            public string Label;

            /// <summary>
            /// Sends an empty message flagged true with this label once the wait ends. Any send
            /// error is swallowed.
            /// </summary>
            internal async Task RunDelayedTimer() {
                var sw = Stopwatch.StartNew();
                await Task.Delay(Seconds);
                try {
                    OverlayForm.Instance().ValidateAsync(DictionaryEncoder.EncodeWithType([], true, Label));
                }
                catch { }
            }
        }

        private static async Task ResetAllAsync(JsonElement _) {
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(ActionCache.Instance.ResetAll));
        }

        private static async Task ExitAsync(JsonElement _) {
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(ActionCache.Instance.ExitApplication2));
        }

        private static async Task LobbyAsync(JsonElement _) {
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(ActionCache.Instance.ShowLobbyPanel));
        }

        private static async Task TradeWindowAsync(JsonElement _) {
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(ActionCache.Instance.ShowTradePanel));
        }

        private static async Task ArenaWindowAsync(JsonElement _) {
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(ActionCache.Instance.ShowArenaPanel));
        }

        private static async Task RefreshScreenAsync(JsonElement _) {
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(ActionCache.Instance.RefreshScreen));
        }

        private static async Task VisibleSectionAsync(JsonElement _) {
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(ActionCache.Instance.UpdateVisibleSection));
        }

        private static async Task ServerUpdateAsync(JsonElement element) {
            ServerUpdateHandler handler = new ServerUpdateHandler();
            handler.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(handler.HandleServerUpdate));
        }

        private static async Task CountdownAsync(JsonElement element) {
            CountdownHandler handler = new CountdownHandler();
            handler.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(handler.HandleCountdown));
        }

        private static async Task AuthTokenAsync(JsonElement element) {
            AuthTokenHandler handler = new AuthTokenHandler();
            handler.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(handler.HandleAuthToken));
        }

        private static async Task PlayerStatusAsync(JsonElement element) {
            PlayerStatusHandler handler = new PlayerStatusHandler();
            handler.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(handler.HandlePlayerStatus));
        }

        private static async Task MatchResultAsync(JsonElement element) {
            ApplyPayloadContext context = new ApplyPayloadContext();
            context.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(context.HandleMatchResult));
        }

        private static async Task RoomStatusAsync(JsonElement element) {
            ApplyConfigContext context = new ApplyConfigContext();
            context.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(context.HandleRoomStatus));
        }

        private static async Task ConfirmExitAsync(JsonElement element) {
            ConfirmExitHandler handler = new ConfirmExitHandler();
            handler.Title = JsonPropertyReader.GetStringOrNull(element, StringTable.TitleKey());
            handler.Message = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
            handler.ExitCode = JsonPropertyReader.GetIntOrZero(element, StringTable.CodeKey());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(handler.ConfirmExit));
        }

        private static async Task MoneyAsync(JsonElement element) {
            ActionArgs args = new ActionArgs();
            args.Amount = JsonPropertyReader.GetIntOrZero(element, StringTable.kqa());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(args.HandleMoney));
        }

        private static async Task LogoutAsync(JsonElement element) {
            LogoutHandler handler = new LogoutHandler();
            handler.Reason = JsonPropertyReader.GetIntOrZero(element, StringTable.kqa());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(handler.HandleLogout));
        }

        private static async Task ControlRefreshAsync(JsonElement element) {
            ControlRefreshHandler handler = new ControlRefreshHandler();
            handler.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(handler.RefreshControl));
        }

        private static async Task ConfirmShowAsync(JsonElement element) {
            ConfirmShowHandler handler = new ConfirmShowHandler();
            handler.Title = JsonPropertyReader.GetStringOrNull(element, StringTable.TitleKey());
            handler.Message = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
            handler.Caption = JsonPropertyReader.GetStringOrNull(element, StringTable.CaptionKey());
            handler.Id = JsonPropertyReader.GetIntOrZero(element, StringTable.GetString428());
            handler.Code = JsonPropertyReader.GetIntOrZero(element, StringTable.CodeKey());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(handler.ConfirmShow));
        }

        private static async Task NoticeAsync(JsonElement element) {
            NoticeArgs args = new NoticeArgs();
            args.Text = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(args.ShowDialog3));
        }

        private static async Task HintAsync(JsonElement element) {
            HintArgs args = new HintArgs();
            args.Text = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
            args.RoomId = JsonPropertyReader.GetStringOrNull(element, StringTable.jsr());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(args.NotifySystem));
        }

        private static async Task TableWindowAsync(JsonElement element) {
            OpenTableWindowHandler handler = new OpenTableWindowHandler();
            handler.Id = JsonPropertyReader.GetIntOrZero(element, StringTable.GetString428());
            handler.Name = JsonPropertyReader.GetStringOrNull(element, StringTable.GetNameKey());
            handler.Players = element.TryGetProperty(StringTable.ListKey(), out JsonElement players) ? players.Deserialize<List<App.Ui.ReminderForm.ReminderItem>>(ItemJsonOptions) : new List<App.Ui.ReminderForm.ReminderItem>();
            handler.IsPrivate = JsonPropertyReader.GetBoolOrFalse(element, StringTable.PrivateKey());
            handler.IsRanked = JsonPropertyReader.GetBoolOrFalse(element, StringTable.RankedKey());
            handler.AllowSpectators = JsonPropertyReader.GetBoolOrFalse(element, StringTable.SpectatorsKey());
            handler.StartTime = ReadDate(element);
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(handler.OpenTableWindow));
        }

        private static async Task PlayerListsAsync(JsonElement element) {
            PlayerListsPayload payload = new PlayerListsPayload();
            payload.FirstList = ReadSearchRecords(element, StringTable.ListKey());
            payload.SecondList = ReadSearchRecords(element, StringTable.DataKey());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(payload.ShowLists));
        }

        private static async Task OnlineListAsync(JsonElement element) {
            OnlineListPayload payload = new OnlineListPayload();
            payload.Items = ReadSearchRecords(element, StringTable.ListKey());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(payload.ShowList));
        }

        private static async Task RefreshDateAsync(JsonElement element) {
            RefreshDateHandler handler = new RefreshDateHandler();
            handler.Version = JsonPropertyReader.GetIntOrZero(element, StringTable.GetString428());
            handler.Date = ReadDate(element);
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(handler.RefreshDate));
        }

        private static async Task ClearTimerAsync(JsonElement element) {
            ClearTimerHandler handler = new ClearTimerHandler();
            handler.Version = JsonPropertyReader.GetIntOrZero(element, StringTable.GetString428());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(handler.ClearTimer));
        }

        private static async Task CaptureCallAsync(JsonElement element) {
            CaptureCallHandler handler = new CaptureCallHandler();
            handler.Name = JsonPropertyReader.GetStringOrNull(element, StringTable.GetNameKey());
            handler.Caption = JsonPropertyReader.GetStringOrNull(element, StringTable.CaptionKey());
            handler.Items = ReadItems(element);
            handler.Count = JsonPropertyReader.GetIntOrZero(element, StringTable.kje());
            handler.Tag = JsonPropertyReader.GetStringOrNull(element, StringTable.TagKey());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(handler.CaptureCall));
        }

        private static async Task GameCatalogAsync(JsonElement element) {
            GameCatalogPayload payload = new GameCatalogPayload();
            payload.RoomKey = JsonPropertyReader.GetStringOrNull(element, StringTable.jsr());
            payload.Items = ReadItems(element);
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(payload.UpdateRoom));
        }

        private static async Task HideWindowAsync(JsonElement element) {
            HideWindowHandler handler = new HideWindowHandler();
            handler.Key = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString428());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(handler.HideWindow));
        }

        private static async Task PanelGssAsync(JsonElement element) {
            ForwardToPanelGss forward = new ForwardToPanelGss();
            forward.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(forward.ForwardGss));
        }

        private static async Task PanelGstAsync(JsonElement element) {
            ForwardToPanelGst forward = new ForwardToPanelGst();
            forward.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(forward.ForwardGst));
        }

        private static async Task PanelGsuAsync(JsonElement element) {
            ForwardToPanelGsu forward = new ForwardToPanelGsu();
            forward.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(forward.ForwardGsu));
        }

        private static async Task PanelGsvAsync(JsonElement element) {
            ForwardToPanelGsv forward = new ForwardToPanelGsv();
            forward.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(forward.ForwardGsv));
        }

        private static async Task PanelGswAsync(JsonElement element) {
            ForwardToPanelGsw forward = new ForwardToPanelGsw();
            forward.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(forward.ForwardGsw));
        }

        private static async Task AmountNoteAsync(JsonElement element) {
            HeartbeatPayload payload = new HeartbeatPayload();
            payload.Id = JsonPropertyReader.GetLongOrZero(element, StringTable.GetString428());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(payload.RemoveGameItem));
        }

        private static async Task PanelResultAsync(JsonElement element) {
            ForwardToPanelGssWithFlag forward = new ForwardToPanelGssWithFlag();
            forward.Text = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
            forward.Flag = JsonPropertyReader.GetBoolOrFalse(element, StringTable.FlagKey());
            forward.Extra = JsonPropertyReader.GetStringOrNull(element, StringTable.CaptionKey());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(forward.ForwardGssWithFlag));
        }

        private static async Task PanelErrorAsync(JsonElement element) {
            AlertPayload payload = new AlertPayload();
            payload.Text = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(payload.ForwardGssText));
        }

        private static async Task PanelGsxAsync(JsonElement element) {
            ForwardToPanelGsx forward = new ForwardToPanelGsx();
            forward.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(forward.ForwardGsx));
        }

        private static async Task PanelGsyAsync(JsonElement element) {
            ForwardToPanelGsy forward = new ForwardToPanelGsy();
            forward.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(forward.ForwardGsy));
        }

        private static async Task PanelGszAsync(JsonElement element) {
            BoardPayload payload = new BoardPayload();
            payload.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(payload.ForwardGsz));
        }

        private static async Task PanelGtaAsync(JsonElement element) {
            CardPayload payload = new CardPayload();
            payload.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(payload.ForwardGta));
        }

        private static async Task PanelGtbAsync(JsonElement element) {
            DeckPayload payload = new DeckPayload();
            payload.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(payload.ForwardGtb));
        }

        private static async Task PanelGtcAsync(JsonElement element) {
            ForwardToPanelGtc forward = new ForwardToPanelGtc();
            forward.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(forward.ForwardGtc));
        }

        private static async Task PanelGtdAsync(JsonElement element) {
            ForwardToPanelGtd forward = new ForwardToPanelGtd();
            forward.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(forward.ForwardGtd));
        }

        private static async Task PanelGteAsync(JsonElement element) {
            DialogArgs args = new DialogArgs();
            args.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(args.ForwardGte));
        }

        private static async Task PanelGtfAsync(JsonElement element) {
            ForwardToPanelGtf forward = new ForwardToPanelGtf();
            forward.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(forward.ForwardGtf));
        }

        private static async Task PanelNoticeAsync(JsonElement element) {
            PanelArgs args = new PanelArgs();
            args.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(args.ShowNotice));
        }

        private static async Task PanelGtgAsync(JsonElement element) {
            ForwardToPanelGtg forward = new ForwardToPanelGtg();
            forward.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(forward.ForwardGtg));
        }

        private static async Task PanelGthAsync(JsonElement element) {
            ForwardToPanelGth forward = new ForwardToPanelGth();
            forward.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(forward.ForwardGth));
        }

        private static async Task DialogChoiceAsync(JsonElement element) {
            DialogChoiceHandler handler = new DialogChoiceHandler();
            handler.Payload = element;
            handler.Choice = JsonPropertyReader.GetStringOrNull(element, StringTable.GetActionKey());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(handler.HandleDialogChoice));
        }

        private static async Task ItemPickerAsync(JsonElement element) {
            ShowInfoDialogHandler handler = new ShowInfoDialogHandler();
            handler.Payload = element;
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(handler.ShowInfoDialog));
        }

        private static async Task GameStartAsync(JsonElement element) {
            GameStartArgs args = new GameStartArgs();
            args.Name = JsonPropertyReader.GetStringOrNull(element, StringTable.GetNameKey());
            args.Index = JsonPropertyReader.GetIntOrZero(element, StringTable.GetIndexKey());
            args.SubIndex = JsonPropertyReader.GetIntOrZero(element, StringTable.GetSubIndexKey());
            args.Level = JsonPropertyReader.GetIntOrZero(element, StringTable.GetLevelKey());
            args.Slot = JsonPropertyReader.GetIntOrZero(element, StringTable.GetString428());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(args.ShowInputDialog));
        }

        private static async Task ToolbarFlagsAsync(JsonElement element) {
            FlagsState state = new FlagsState();
            state.Flags = element.TryGetProperty(StringTable.FlagsKey(), out JsonElement flags) ? flags.Deserialize<Dictionary<string, bool>>() : new Dictionary<string, bool>();
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(state.ShowRoomList));
        }

        private static async Task InventoryTextAsync(JsonElement element) {
            ShowChatHandler handler = new ShowChatHandler();
            handler.Text = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(handler.ShowChat));
        }

        private static async Task ReportAsync(JsonElement element) {
            ReportState state = new ReportState();
            state.Builder = new StringBuilder(JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499()));
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(state.ShowLog));
        }

        private static async Task ColoredMessageAsync(JsonElement element) {
            ColorArgs args = new ColorArgs();
            args.Title = JsonPropertyReader.GetStringOrNull(element, StringTable.TitleKey());
            args.Body = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
            args.Footer = JsonPropertyReader.GetStringOrNull(element, StringTable.GetFooterKey());
            args.Color = ColorTranslator.FromHtml(JsonPropertyReader.GetStringOrNull(element, StringTable.GetString88()));
            args.Subtitle = JsonPropertyReader.GetStringOrNull(element, StringTable.CaptionKey());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(args.ShowColoredMessage));
        }

        private static async Task EventWindowSyncAsync(JsonElement element) {
            EnabledArgs args = new EnabledArgs();
            args.Payload = element;
            args.Pending = JsonPropertyReader.GetBoolOrFalse(element, StringTable.FlagKey());
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(args.RunShutdownSequence));
        }

        private static async Task RemoveObjectAsync(JsonElement element) {
            DelayedRemoveItemHandler handler = new DelayedRemoveItemHandler();
            handler.DelayMs = JsonPropertyReader.GetIntOrZero(element, StringTable.DelayKey());
            handler.Id = JsonPropertyReader.GetLongOrZero(element, StringTable.GetString428());
            // Not awaited, so the wait does not hold up the messages behind this one.
            _ = handler.RemoveItemAfterDelay();
        }

        private static async Task DelayedSendAsync(JsonElement element) {
            BackgroundTask task = new BackgroundTask();
            task.Seconds = JsonPropertyReader.GetIntOrZero(element, StringTable.DelayKey());
            task.Label = JsonPropertyReader.GetStringOrNull(element, StringTable.GetNameKey());
            _ = task.RunDelayedTimer();
        }
    }
}
