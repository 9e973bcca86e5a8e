/*
 * Each handler here takes one parsed JSON message element, copies the fields it needs into a small
 * holder object, and queues that holder's method onto the overlay form's UI thread with
 * BeginInvoke, so that no control is touched from the calling thread. InvokeRecordAsync is the one
 * handler that uses Invoke and waits for the UI work to finish. The holder classes exist to carry
 * the values across that thread hop. The chat and gift handlers also filter the sender against the
 * game object map, blocked names, keywords and a tile range before they write anything. None of
 * the async methods awaits, so each one runs to completion synchronously and returns a finished
 * task.
 */
#nullable disable

using System;
using System.Buffers;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Strings;
using Dialogs;
using Quavarex;
using Services;

namespace Overlay;

public partial class MessageHandlers
{
    /// <summary>
    /// Carries one accepted chat line to the UI thread and records where that line lands in the
    /// chat box, so the log entry can point at the exact span of text.
    /// </summary>
    private sealed class ChatLineWriter
    {
        public GameObject Player;
        public string Message;
        public long PlayerId;

        internal void AppendChatLine()
        {
            // The text length is taken before and after the write, so the range covers only the
            // new text. For example, 100 characters before and 112 after give the span 100–112.
            int start = OverlayForm.Instance().ChatBox.TextLength;
            // The colour takes chatColor entries 0, 2 and 1 as red, green and blue, so the second
            // and third entries are swapped relative to array order. chatColor needs at least
            // three entries, and alpha 255 makes the colour opaque.
            OverlayForm.Instance().WriteText(StringTable.GetString72() + Player.name + StringTable.GetString1956() + Message, Color.FromArgb(255, Player.chatColor[0], Player.chatColor[2], Player.chatColor[1]), false);
            int end = OverlayForm.Instance().ChatBox.TextLength;
            OverlayForm.Instance().AddLogEntry(start, end, PlayerId, Player.name);
        }
    }

    /// <summary>
    /// Shows a message dialog unless the message asked for suppression or carries no text.
    /// </summary>
    private sealed class FlagUpdateAltContext
    {
        public bool Suppressed;
        public string Text;

        internal void ShowNotice()
        {
            // A null or empty Text skips the dialog as well as a true Suppressed flag.
            if (!Suppressed && !string.IsNullOrEmpty(Text))
            {
                MessageDialog.ShowMessage(Text, StringTable.GetString1934());
            }
        }
    }

    /// <summary>
    /// Filled by AlertAsync, which sets Suppressed from the message's flag key and Text from its
    /// message field.
    /// </summary>
    private sealed class AlertShower
    {
        public bool Suppressed;
        public string Text;

        internal void ShowAlert()
        {
            if (!Suppressed && !string.IsNullOrEmpty(Text))
            {
                MessageDialog.ShowMessage(Text, StringTable.GetString1934());
            }
        }
    }

    /// <summary>
    /// Asks the user to confirm, and only on Yes sends an encoded request that carries Value. The
    /// isInitialized field guards against the same instance re-entering while its modal dialog is
    /// open.
    /// </summary>
    private sealed class ConfirmedRequest
    {
        public string Prompt;
        public string Value;
        private bool isInitialized;

        internal void ConfirmAndSend()
        {
            if (isInitialized)
            {
                return;
            }
            // The guard is set before the modal dialog, because the dialog pumps messages and a
            // repeated call on this instance could otherwise stack a second dialog.
            isInitialized = true;
            try
            {
                if (MessageDialog.ShowConfirm(Prompt, StringTable.GetString1957()) == DialogResult.Yes)
                {
                    // Builds a two-entry map of a fixed type entry plus the supplied Value, then
                    // encodes it with DictionaryEncoder for ValidateAsync.
                    Dictionary<string, string> value = new Dictionary<string, string>
                    {
                        [StringTable.GetString426()] = StringTable.GetString1958(),
                        [StringTable.GetString428()] = Value
                    };
                    OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(value));
                }
            }
            finally
            {
                // The reset sits in finally so that a throwing dialog or send does not leave the
                // instance permanently blocked.
                isInitialized = false;
            }
        }
    }

    /// <summary>
    /// Has the same shape as ConfirmedRequest but uses a different caption and type entry and has
    /// no re-entry guard, so repeated calls each open their own dialog.
    /// </summary>
    private sealed class ConfirmedSend
    {
        public string Prompt;
        public string Value;

        internal void ConfirmAndSend()
        {
            if (MessageDialog.ShowConfirm(Prompt, StringTable.GetString1959()) == DialogResult.Yes)
            {
                Dictionary<string, string> value = new Dictionary<string, string>
                {
                    [StringTable.GetString426()] = StringTable.GetString1960(),
                    [StringTable.GetString428()] = Value
                };
                OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(value));
            }
        }
    }

    /// <summary>
    /// Works in two stages. Execute() asks EventHub for consent and passes Execute(bool) as the
    /// callback, and the callback then sends the answer whether it is yes or no.
    /// </summary>
    private sealed class NoticeData
    {
        public string Target;
        public string Value;

        internal void Execute()
        {
            // The Action<bool> wrapper selects the bool overload, so the consent result flows into
            // the request below.
            EventHub.AskConsent(Target, StringTable.GetString1961(), new Action<bool>(Execute));
        }

        internal void Execute(bool a)
        {
            Dictionary<string, string> value = new Dictionary<string, string>
            {
                [StringTable.GetString426()] = StringTable.GetString1174(),
                [StringTable.GetString1962()] = a.ToString().ToLower(),
                [StringTable.GetString428()] = Value
            };
            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(value));
        }
    }

    /// <summary>
    /// Unlike NoticeData, this sends a request only when consent is granted. A refusal sends
    /// nothing at all.
    /// </summary>
    private sealed class SettingConsent
    {
        public string Target;
        public string Value;

        internal void Execute()
        {
            EventHub.AskConsent(Target, StringTable.GetString1963(), new Action<bool>(Execute));
        }

        internal void Execute(bool a)
        {
            if (a)
            {
                Dictionary<string, string> value = new Dictionary<string, string>
                {
                    [StringTable.GetString426()] = StringTable.GetString1964(),
                    [StringTable.GetString428()] = Value
                };
                OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(value));
            }
        }
    }

    /// <summary>
    /// Resets the five item slots under keys 0–4 and reopens the filter form, with the room name on
    /// the right and the local player's name on the left.
    /// </summary>
    private sealed class MessageData
    {
        public string RoomName;

        internal void Initialize()
        {
            // A key that exists has its item's id reset, and a missing key gets a new GameItem, so
            // all five keys exist before LoadSlots runs.
            for (int i = 0; i < 5; i++)
            {
                if (OverlayForm.GameItemIndex.TryGetValue((long)i, out var value))
                {
                    value.id = StringTable.GetString31();
                }
                else
                {
                    OverlayForm.GameItemIndex.TryAdd((long)i, new GameItem());
                }
            }
            // ClearSlots runs before LoadSlots, so the slot controls are rebuilt from the entries
            // that were just reset.
            OverlayForm.GetFilterForm().ClearSlots();
            OverlayForm.GetFilterForm().leftAmountBox.Text = StringTable.GetString158();
            OverlayForm.GetFilterForm().rightAmountBox.Text = StringTable.GetString158();
            OverlayForm.GetFilterForm().LoadSlots();
            OverlayForm.GetFilterForm().Visible = true;
            OverlayForm.GetFilterForm().rightCaptionBox.Text = RoomName;
            // The local player's entry must exist in GameObjectMap under playerId, because it is
            // read through the indexer without a check.
            OverlayForm.GetFilterForm().leftCaptionBox.Text = OverlayForm.GameObjectMap()[OverlayForm.Instance().playerId].name;
        }
    }

    /// <summary>
    /// Replaces the cached job list with the JSON array and, unless Silent is set, rebuilds and
    /// shows the achievement form.
    /// </summary>
    private sealed class FlagUpdate
    {
        public JsonElement Element;
        public bool Silent;

        internal void ApplyJobList()
        {
            // If the property is missing or is not an array, UserJobLists keeps its old contents,
            // and the form may still be shown with them.
            if (Element.TryGetProperty(StringTable.GetString1965(), out var value) && value.ValueKind == JsonValueKind.Array)
            {
                // The list is cleared before it is refilled, so it mirrors the array exactly, and
                // an empty array leaves the list empty.
                OverlayForm.UserJobLists.Clear();
                foreach (JsonElement item in value.EnumerateArray())
                {
                    int workId = JsonPropertyReader.GetIntOrZero(item, StringTable.GetString1966());
                    int exp = JsonPropertyReader.GetIntOrZero(item, StringTable.GetString1967());
                    int expMax = JsonPropertyReader.GetIntOrZero(item, StringTable.GetString1968());
                    int level = JsonPropertyReader.GetIntOrZero(item, StringTable.GetString1969());
                    OverlayForm.UserJobLists.Add(new UserJobList
                    {
                        WorkId = workId,
                        Exp = exp,
                        ExpMax = expMax,
                        Level = level
                    });
                }
            }
            // Silent comes from the flag key. When it is true the data is updated but the form is
            // neither rebuilt nor shown.
            if (!Silent)
            {
                OverlayForm.GetAchievementForm().RebuildJobList();
                OverlayForm.GetAchievementForm().Visible = true;
            }
        }
    }

    /// <summary>
    /// A nonzero Start begins a live countdown. A zero Start only writes a static time label and an
    /// empty progress bar.
    /// </summary>
    private sealed class CountdownUpdater
    {
        public int Start;
        public int End;

        internal void UpdateCountdown()
        {
            if (Start != 0)
            {
                // The overlay is paused and the reveal button is hidden and disabled before the
                // countdown from 0 to End starts and the UI timer begins ticking.
                OverlayForm.Instance().isPaused = true;
                OverlayForm.GetStatsForm().RevealButton.Enabled = false;
                OverlayForm.GetStatsForm().RevealButton.Visible = false;
                OverlayForm.GetStatsForm().StartCountdown(0, End);
                OverlayForm.GetStatsForm().Visible = true;
                OverlayForm.GetStatsForm().UiTimer.Start();
                return;
            }
            // Start is 0 here, so the span equals End seconds. For example, End 125 shows 2
            // minutes and 5 seconds. TimeSpan.Minutes is only the 0–59 component, so 3725 seconds
            // also shows 2 and 5, because the hour is dropped.
            TimeSpan timeSpan = TimeSpan.FromSeconds(End - Start);
            OverlayForm.GetStatsForm().TimeLabel.Text = string.Format(StringTable.GetString1970(), timeSpan.Minutes, timeSpan.Seconds);
            // A Maximum of 1 with a Value of 0 leaves the bar drawn empty.
            OverlayForm.GetStatsForm().ProgressBar.Maximum = 1;
            OverlayForm.GetStatsForm().ProgressBar.Value = 0;
        }
    }

    /// <summary>
    /// Kind chooses the form that receives Id: 4 goes to ranking, 5 to party power, 6 to guild and
    /// 8 to pet. Any other Kind does nothing, because there is no default case.
    /// </summary>
    private sealed class DispatchRouter
    {
        public int Kind;
        public int Id;

        internal void Dispatch()
        {
            switch (Kind)
            {
                case 4:
                    OverlayForm.GetRankingForm().SetInitialProgress(Id);
                    break;
                case 5:
                    OverlayForm.GetPartyForm().SetPower(Id);
                    break;
                case 6:
                    OverlayForm.GetGuildForm().SetInitialProgress(Id);
                    break;
                case 8:
                    OverlayForm.GetPetForm().SetBaseScore(Id);
                    break;
            }
        }
    }

    /// <summary>
    /// Holds six integers that are forwarded to StartEffect unchanged and in this order.
    /// </summary>
    private sealed class ChatEffectNotifier
    {
        public int Start;
        public int Count;
        public int Offset;
        public int Width;
        public int Height;
        public int Mode;

        internal void Notify()
        {
            OverlayForm.Instance().StartEffect(Start, Count, Offset, Width, Height, Mode);
        }
    }

    /// <summary>
    /// Writes the sender's name and a fixed suffix in light blue, then registers that span as a
    /// link that carries the full Text.
    /// </summary>
    private sealed class SystemNoteWriter
    {
        public string Name;
        public string Text;

        internal void AppendSystemNote()
        {
            int start = OverlayForm.Instance().ChatBox.TextLength;
            // The chat box shows only the name and suffix, and Text is reachable only through the
            // link entry added below.
            OverlayForm.Instance().WriteText(StringTable.GetString72() + Name + StringTable.GetString1971(), Color.FromArgb(255, 120, 200, 255), false);
            int end = OverlayForm.Instance().ChatBox.TextLength;
            OverlayForm.Instance().AddLinkEntry(start, end, Name, Text);
        }
    }

    /// <summary>
    /// Passes the flag, the two integers and a fixed StringTable value to StopEffect.
    /// </summary>
    private sealed class ModeNotifier
    {
        public bool Flag;
        public int First;
        public int Second;

        internal void Notify()
        {
            OverlayForm.Instance().StopEffect(Flag, First, Second, StringTable.GetString31());
        }
    }

    private sealed class DataArgs
    {
        public double Ratio;

        internal void UpdateRatioLabel()
        {
            // The ratio is formatted with a format string taken from StringTable and placed
            // between a fixed prefix and suffix.
            OverlayForm.GetTradeForm().messageLabel.Text = StringTable.GetString1972() + Ratio.ToString(StringTable.GetString71()) + StringTable.GetString76();
        }
    }

    private sealed class FlagData
    {
        public double Value;

        internal void UpdateValueLabel()
        {
            // Uses the same format string as the ratio label.
            OverlayForm.GetFilterForm().rightAmountBox.Text = Value.ToString(StringTable.GetString71());
        }
    }

    /// <summary>
    /// When Status matches the expected value, the right button turns green with its own label and
    /// the left button is left as it was. Any other value, null included, greys the right button
    /// and sets the left button to steel blue.
    /// </summary>
    private sealed class StatusButtonUpdater
    {
        public string Status;

        internal void UpdateStatusButtons()
        {
            if (Status == StringTable.GetString890())
            {
                // RGB 76, 175, 80 is the green for the matching status.
                OverlayForm.GetFilterForm().rightButton.BackColor = Color.FromArgb(76, 175, 80);
                OverlayForm.GetFilterForm().rightButton.Text = StringTable.GetString847();
                OverlayForm.GetFilterForm().rightButton.ForeColor = Color.White;
                return;
            }
            OverlayForm.GetFilterForm().rightButton.BackColor = Color.FromArgb(100, 100, 100);
            OverlayForm.GetFilterForm().rightButton.Text = StringTable.GetString849();
            OverlayForm.GetFilterForm().rightButton.ForeColor = Color.White;
            OverlayForm.GetFilterForm().leftButton.BackColor = Color.FromArgb(70, 130, 180);
            OverlayForm.GetFilterForm().leftButton.Text = StringTable.GetString848();
            OverlayForm.GetFilterForm().leftButton.ForeColor = Color.White;
        }
    }

    private sealed class PanelVisibilityUpdater
    {
        public long Code;

        internal void ShowPanels()
        {
            // A Code of 1 shows the channel form, 2 shows the monster form and loads the current
            // profile, and any other code shows nothing.
            if (Code == 1L)
            {
                OverlayForm.GetChannelForm().Visible = true;
            }
            if (Code == 2L)
            {
                OverlayForm.GetMonsterForm().Visible = true;
                OverlayForm.GetMonsterForm().LoadContent(AppPaths.GetProfilePath(OverlayForm.Instance().CurrentProfile));
            }
        }
    }

    /// <summary>
    /// Reads one incoming message record, adds it to the help form, bumps badge 0 and raises a
    /// notification with the same two strings.
    /// </summary>
    private sealed class RecordApplier
    {
        public JsonElement Element;

        internal void ApplyRecord()
        {
            long clientNumber = JsonPropertyReader.GetLongOrZero(Element, StringTable.GetString909());
            string humidity = JsonPropertyReader.GetStringOrNull(Element, StringTable.GetString1874());
            string momoName = JsonPropertyReader.GetStringOrNull(Element, StringTable.GetString255());
            string className = JsonPropertyReader.GetStringOrNull(Element, StringTable.GetString1875());
            // The long value is narrowed to int with a cast.
            int classNum = (int)JsonPropertyReader.GetLongOrZero(Element, StringTable.GetString902());
            // JsonElement.GetString returns null for a JSON null and throws
            // InvalidOperationException for a number, object or other non-string kind.
            string text = Element.TryGetProperty(StringTable.GetString878(), out var value) ? value.GetString() : null;
            OverlayForm.GetHelpForm().AddIncomingMessage(humidity, momoName, clientNumber, className, classNum, text);
            OverlayForm.Instance().IncrementBadge(0);
            OverlayForm.Instance().ShowNotification(humidity, momoName);
        }
    }

    private sealed class PartialRecordApplier
    {
        public JsonElement Element;

        internal void ApplyPartial()
        {
            // Without the list property nothing is loaded. Otherwise the raw element and a count
            // field go to LoadThreadList.
            if (!Element.TryGetProperty(StringTable.GetString1973(), out var value))
            {
                return;
            }
            int num = JsonPropertyReader.GetIntOrZero(Element, StringTable.GetString1974());
            OverlayForm.GetHelpForm().LoadThreadList(value, num);
        }
    }

    /// <summary>
    /// Exposes the numeric code to the UI thread, which decides the panel.
    /// </summary>
    public static async Task PanelVisibilityAsync(JsonElement element)
    {
        PanelVisibilityUpdater updater = new PanelVisibilityUpdater();
        updater.Code = JsonPropertyReader.GetLongOrZero(element, StringTable.GetString428());
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(updater.ShowPanels));
    }

    public static async Task ColorMessageAsync(JsonElement element)
    {
        StatusColorSetter setter = new StatusColorSetter();
        // Converts a leading '#' hex colour. For example, "#4CAF50" becomes length 6 and gives R
        // 76, G 175 and B 80. Any other length leaves the default Color, and non-hex characters
        // make int.Parse throw FormatException.
        string text = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString88())?.TrimStart('#') ?? string.Empty;
        setter.StatusColor = default(Color);
        if (text.Length == 6)
        {
            setter.StatusColor = Color.FromArgb(255, int.Parse(text.AsSpan(0, 2), NumberStyles.HexNumber, null), int.Parse(text.AsSpan(2, 2), NumberStyles.HexNumber, null), int.Parse(text.AsSpan(4, 2), NumberStyles.HexNumber, null));
        }
        setter.StatusText = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
        // The message is dropped if its extracted value is already in Lines, or if it contains any
        // string from Messages as a substring. Only a message that passes both checks is posted.
        if (OverlayForm.Instance().Lines.Contains(ExtractValue(setter.StatusText)))
        {
            return;
        }
        foreach (string message in OverlayForm.Instance().Messages)
        {
            if (setter.StatusText.Contains(message))
            {
                return;
            }
        }
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(setter.ApplyStatus));
    }

    /// <summary>
    /// Ignores the element and only shows the record panel on the UI thread.
    /// </summary>
    public static async Task ReadSeason(JsonElement _)
    {
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(ActionCache.Instance.ShowRecordPanel));
    }

    /// <summary>
    /// The prompt and value travel to the UI thread, where the user confirms before anything is
    /// sent.
    /// </summary>
    public static async Task JoinRequestAsync(JsonElement element)
    {
        ConfirmedRequest request = new ConfirmedRequest();
        request.Prompt = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
        request.Value = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString428());
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(request.ConfirmAndSend));
    }

    public static async Task ApplyEvent(JsonElement _)
    {
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(ActionCache.Instance.ShowHelpWindow));
    }

    /// <summary>
    /// The previous MapValue becomes the range start, and the new value is stored before posting so
    /// the next message starts from it. For example, MapValue 40 and a message of 55 run the range
    /// 40–55 and leave MapValue at 55.
    /// </summary>
    public static async Task ApplyMap(JsonElement element)
    {
        RangeProgressRunner runner = new RangeProgressRunner();
        runner.RangeStart = OverlayForm.Instance().MapValue;
        runner.RangeEnd = JsonPropertyReader.GetLongOrZero(element, StringTable.GetString1146());
        OverlayForm.Instance().MapValue = runner.RangeEnd;
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(runner.RunRange));
    }

    /// <summary>
    /// ScoreValue is stored even when no options panel exists. The UI call is posted only if the
    /// panel exists and has not been disposed.
    /// </summary>
    public static async Task ApplyScore(JsonElement element)
    {
        TimeEventInvoker invoker = new TimeEventInvoker();
        invoker.Value = JsonPropertyReader.GetLongOrZero(element, StringTable.GetString1147());
        OverlayForm.Instance().ScoreValue = invoker.Value;
        invoker.Target = OverlayForm.PeekOptionsPanel();
        if (invoker.Target != null && !invoker.Target.IsDisposed)
        {
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(invoker.InvokeSafely));
        }
    }

    /// <summary>
    /// The filters return early in this order: an unknown player id, a bot sender when
    /// HighlightBots is set (the local player excepted), a blocked name, and a message containing
    /// any value in KeywordSearch.
    /// </summary>
    public static async Task ApplyChat(JsonElement element)
    {
        ChatLineWriter writer = new ChatLineWriter();
        writer.PlayerId = JsonPropertyReader.GetLongOrZero(element, StringTable.GetString428());
        if (!OverlayForm.GameObjectMap().ContainsKey(writer.PlayerId))
        {
            return;
        }
        writer.Message = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
        writer.Player = OverlayForm.GameObjectMap()[writer.PlayerId];
        if (OverlayForm.HighlightBots && writer.Player.isBot && writer.PlayerId != OverlayForm.Instance().playerId)
        {
            return;
        }
        if (OverlayForm.Instance().Names.Contains(writer.Player.name))
        {
            return;
        }
        if (writer.Message.AsSpan().ContainsAny(OverlayForm.Instance().KeywordSearch))
        {
            return;
        }
        // With StackChat on and a bubble still showing, the new message is appended and only the
        // last three segments split on '\n' are kept. For example, four segments keep the last
        // three.
        if (OverlayForm.StackChat && writer.Player.ChatTime > 0 && !string.IsNullOrEmpty(writer.Player.Chat))
        {
            string[] array = (writer.Player.Chat + StringTable.GetString72() + writer.Message).Split('\n');
            writer.Player.Chat = ((array.Length > 3) ? string.Join(StringTable.GetString72(), array, array.Length - 3, 3) : string.Join(StringTable.GetString72(), array));
        }
        else
        {
            writer.Player.Chat = writer.Message;
        }
        // Any pending message for this player is removed and typing state is cleared, so the new
        // bubble replaces both.
        OverlayForm.Instance().RemoveMessage(writer.PlayerId);
        writer.Player.TypingText = null;
        writer.Player.TypingTime = 0;
        int length = writer.Message.Length;
        // Display time depends on length: up to 5 characters gives 10, 6–10 gives 15, 11–20 gives
        // 20, 21–40 gives 25 and over 40 gives 30. A 12-character message therefore gets 20.
        writer.Player.ChatTime = ((length <= 20) ? ((length <= 5) ? 10 : ((length <= 10) ? 15 : 20)) : ((length <= 40) ? 25 : 30));
        bool flag = true;
        // The range is the larger of the two axis distances from the cursor tile. A player at
        // (10,4) with the cursor at (3,6) is 7 away, so with a cell count of 5 the line is not
        // logged. The bubble state above is already updated either way.
        if (OverlayForm.Instance().LimitChatRange && writer.PlayerId != OverlayForm.Instance().playerId && Math.Max(Math.Abs(writer.Player.OX - (int)OverlayForm.Instance().CursorTileX), Math.Abs(writer.Player.OY - (int)OverlayForm.Instance().CursorTileY)) > OverlayForm.Instance().GetCellCount())
        {
            flag = false;
        }
        if (flag)
        {
            OverlayForm.Instance().BeginInvoke(new MethodInvoker(writer.AppendChatLine));
        }
    }

    /// <summary>
    /// A gift needs a known, unblocked sender and non-empty text. The link text falls back to that
    /// text when its own field is empty.
    /// </summary>
    public static async Task ApplyGift(JsonElement element)
    {
        SystemNoteWriter writer = new SystemNoteWriter();
        long num = JsonPropertyReader.GetLongOrZero(element, StringTable.GetString428());
        if (!OverlayForm.GameObjectMap().ContainsKey(num))
        {
            return;
        }
        GameObject player = OverlayForm.GameObjectMap()[num];
        if (OverlayForm.Instance().Names.Contains(player.name))
        {
            return;
        }
        string text = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString878());
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        writer.Text = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString879());
        if (string.IsNullOrEmpty(writer.Text))
        {
            writer.Text = text;
        }
        bool flag = true;
        if (OverlayForm.Instance().LimitChatRange && num != OverlayForm.Instance().playerId && Math.Max(Math.Abs(player.OX - (int)OverlayForm.Instance().CursorTileX), Math.Abs(player.OY - (int)OverlayForm.Instance().CursorTileY)) > OverlayForm.Instance().GetCellCount())
        {
            flag = false;
        }
        // Unlike ApplyChat, an out-of-range gift is dropped completely, so no message is added and
        // the bubble is not cleared.
        if (!flag)
        {
            return;
        }
        OverlayForm.Instance().AddMessage(num, text);
        // The sender's chat bubble is replaced by a fixed value and its timer set to zero, so the
        // added message takes its place.
        player.Chat = StringTable.GetString31();
        player.ChatTime = 0;
        writer.Name = player.name;
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(writer.AppendSystemNote));
    }

    public static async Task ReadWorld(JsonElement _)
    {
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(ActionCache.Instance.ShowSecondaryPanel));
    }

    public static async Task InvokeRecordAsync(JsonElement element)
    {
        PartialRecordApplier applier = new PartialRecordApplier();
        applier.Element = element;
        // Invoke blocks this thread until ApplyPartial finishes on the UI thread, and an exception
        // thrown there is rethrown to the caller.
        OverlayForm.Instance().Invoke(new MethodInvoker(applier.ApplyPartial));
    }

    private static async Task AlertAsync(JsonElement element)
    {
        AlertShower shower = new AlertShower();
        // The flag key lets the sender suppress the dialog.
        shower.Suppressed = JsonPropertyReader.GetBoolOrFalse(element, StringTable.FlagKey());
        shower.Text = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(shower.ShowAlert));
    }

    private static async Task ConfirmedSendAsync(JsonElement element)
    {
        ConfirmedSend send = new ConfirmedSend();
        send.Prompt = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
        send.Value = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString428());
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(send.ConfirmAndSend));
    }

    private static async Task ConsentNoticeAsync(JsonElement element)
    {
        NoticeData notice = new NoticeData();
        notice.Target = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
        notice.Value = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString428());
        // MethodInvoker binds the parameterless Execute, which starts the consent prompt.
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(notice.Execute));
    }

    private static async Task SettingConsentAsync(JsonElement element)
    {
        SettingConsent consent = new SettingConsent();
        consent.Target = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
        consent.Value = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString428());
        // Same flow as ConsentNoticeAsync, but the request is sent only on approval.
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(consent.Execute));
    }

    private static async Task RoomSlotsAsync(JsonElement element)
    {
        MessageData data = new MessageData();
        // The room name fills the right caption once the slots are reset.
        data.RoomName = JsonPropertyReader.GetStringOrNull(element, StringTable.GetNameKey());
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(data.Initialize));
    }

    private static async Task JobListAsync(JsonElement element)
    {
        FlagUpdate update = new FlagUpdate();
        update.Element = element;
        // The same flag key that suppresses alerts here keeps the achievement form hidden.
        update.Silent = JsonPropertyReader.GetBoolOrFalse(element, StringTable.FlagKey());
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(update.ApplyJobList));
    }

    private static async Task CountdownTimerAsync(JsonElement element)
    {
        CountdownUpdater updater = new CountdownUpdater();
        // Start and End choose between a live countdown and a static label in UpdateCountdown.
        updater.Start = JsonPropertyReader.GetIntOrZero(element, StringTable.StartKey());
        updater.End = JsonPropertyReader.GetIntOrZero(element, StringTable.EndKey());
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(updater.UpdateCountdown));
    }

    private static async Task ShowPageAsync(JsonElement element)
    {
        DispatchRouter router = new DispatchRouter();
        // Kind is read from the mode key and Id from the generic value key.
        router.Kind = JsonPropertyReader.GetIntOrZero(element, StringTable.ModeKey());
        router.Id = JsonPropertyReader.GetIntOrZero(element, StringTable.GetString428());
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(router.Dispatch));
    }

    private static async Task ChatEffectAsync(JsonElement element)
    {
        ChatEffectNotifier notifier = new ChatEffectNotifier();
        notifier.Start = JsonPropertyReader.GetIntOrZero(element, StringTable.StartKey());
        notifier.Count = JsonPropertyReader.GetIntOrZero(element, StringTable.kje());
        notifier.Offset = JsonPropertyReader.GetIntOrZero(element, StringTable.OffsetKey());
        notifier.Width = JsonPropertyReader.GetIntOrZero(element, StringTable.WidthKey());
        notifier.Height = JsonPropertyReader.GetIntOrZero(element, StringTable.HeightKey());
        notifier.Mode = JsonPropertyReader.GetIntOrZero(element, StringTable.ModeKey());
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(notifier.Notify));
    }

    private static async Task EffectStopAsync(JsonElement element)
    {
        ModeNotifier notifier = new ModeNotifier();
        notifier.Flag = JsonPropertyReader.GetBoolOrFalse(element, StringTable.FlagKey());
        notifier.First = JsonPropertyReader.GetIntOrZero(element, StringTable.StartKey());
        notifier.Second = JsonPropertyReader.GetIntOrZero(element, StringTable.EndKey());
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(notifier.Notify));
    }

    private static async Task RatioAsync(JsonElement element)
    {
        DataArgs args = new DataArgs();
        // A missing property gives 0.0, and GetDouble throws if the value is not a JSON number.
        args.Ratio = element.TryGetProperty(StringTable.GetValueKey(), out var value) ? value.GetDouble() : 0.0;
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(args.UpdateRatioLabel));
    }

    private static async Task SecondValueAsync(JsonElement element)
    {
        FlagData data = new FlagData();
        // Same rule as RatioAsync: a missing property gives 0.0 and a non-number throws.
        data.Value = element.TryGetProperty(StringTable.GetValueKey(), out var value) ? value.GetDouble() : 0.0;
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(data.UpdateValueLabel));
    }

    private static async Task ReadyStatusAsync(JsonElement element)
    {
        StatusButtonUpdater updater = new StatusButtonUpdater();
        // A missing status reaches the updater as null and takes the grey branch.
        updater.Status = JsonPropertyReader.GetStringOrNull(element, StringTable.StatusKey());
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(updater.UpdateStatusButtons));
    }

    private static async Task RecordEntryAsync(JsonElement element)
    {
        RecordApplier applier = new RecordApplier();
        applier.Element = element;
        // The whole element is handed over, and the fields are read only when ApplyRecord runs on
        // the UI thread.
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(applier.ApplyRecord));
    }
}
