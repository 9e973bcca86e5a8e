/*
 * Turns incoming JSON messages into overlay UI updates. Each static handler reads fields from its
 * JsonElement through JsonPropertyReader, using keys from StringTable, and stores them in a small
 * private context object. It then queues one of that object's methods on the overlay's UI thread
 * with OverlayForm.Instance().BeginInvoke. The queued method changes forms, the shared game-object
 * and sale maps, song state and dialogs. Most handlers return as soon as the work is queued and
 * await nothing. ObjectSoundAsync and WaitCountAsync also start background tasks whose results
 * they discard.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Dialogs;
using Quavarex;
using Quavarex.Component;

namespace Overlay
{
  public partial class MessageHandlers
  {
    /// <summary>
    /// Predicate over ids: IsNotExcluded returns true for an id that is absent from ExcludedIds.
    /// The set must be assigned before the first call, because a null set throws there.
    /// </summary>
    private sealed class ExcludedIdFilter
    {
      public HashSet<long> ExcludedIds;

      internal bool IsNotExcluded(long id)
      {
        return !this.ExcludedIds.Contains(id);
      }
    }

    /// <summary>
    /// Holds the title and mode that StatusPanelAsync read from the message, then applies them to
    /// the status panel on the UI thread.
    /// </summary>
    private sealed class PanelUpdater
    {
      public string Title;

      public int Mode;

      internal void UpdatePanel()
      {
        // The warning icon is shown when the title is non-empty and does not start with an
        // upper-case 'U'. For example, "Shop" shows it, while "Upgrade", "" or null hide it; the
        // comparison is case-sensitive.
        if (!string.IsNullOrEmpty(this.Title) && this.Title[0] != 'U')
          OverlayForm.GetStatusPanel().HeaderBar.WarningIcon.Visible = true;
        else
          OverlayForm.GetStatusPanel().HeaderBar.WarningIcon.Visible = false;
        // A different title counts as opening a new panel. Selection is cleared to -1, both scroll
        // values go back to 0, and the new title is stored so the next message with the same title
        // keeps its place. The flag is also used further down to decide on reopening.
        bool flag = OverlayForm.GetStatusPanel().CurrentTitle != this.Title;
        if (flag)
        {
          OverlayForm.GetStatusPanel().EntryList.SelectedIndex = -1;
          OverlayForm.GetStatusPanel().SelectedId = -1L;
          OverlayForm.GetStatusPanel().ScrollOffset = 0;
          OverlayForm.GetStatusPanel().EntryList.SetScroll(0);
          OverlayForm.GetStatusPanel().CurrentTitle = this.Title;
        }
        // Modes 1 and 4 give the narrow 270-pixel panel. Any other mode, including the 0 that a
        // missing key yields, gives 500.
        int width = this.Mode != 1 && this.Mode != 4 ? 500 : 270;
        if (OverlayForm.GetStatusPanel().Width != width)
        {
          // The width change is wrapped in Suspend/ResumeLayout and only made when the width
          // actually differs, so one layout pass follows instead of one per child control.
          OverlayForm.GetStatusPanel().SuspendLayout();
          OverlayForm.GetStatusPanel().Width = width;
          OverlayForm.GetStatusPanel().ResumeLayout(true);
        }
        OverlayForm.GetStatusPanel().HeaderBar.Visible = true;
        OverlayForm.GetStatusPanel().FooterBar.Visible = true;
        // Both bars are brought to the front after being made visible, so the entry list cannot
        // cover them.
        OverlayForm.GetStatusPanel().HeaderBar.BringToFront();
        OverlayForm.GetStatusPanel().FooterBar.BringToFront();
        OverlayForm.GetStatusPanel().Refresh();
        // Both info labels are reset to the same StringTable text before the entries are
        // refreshed.
        OverlayForm.GetStatusPanel().InfoBar.TitleLabel.Text = StringTable.GetString31();
        OverlayForm.GetStatusPanel().InfoBar.SubtitleLabel.Text = StringTable.GetString31();
        OverlayForm.GetStatusPanel().EntryList.RefreshEntries();
        // Reopening the last entry needs three things: the title is unchanged, a close time is
        // recorded (zero means none), and that close was less than 5000 ms ago by TickCount64. For
        // example, a close at 10000 and a message at 13000 gives 3000, so the entry reopens; at
        // 16000 it does not.
        if (!flag && OverlayForm.GetStatusPanel().LastCloseTicks != 0L && (Environment.TickCount64 - OverlayForm.GetStatusPanel().LastCloseTicks < 5000L))
        {
          // The close time is cleared before reopening, so one close can cause at most one reopen.
          OverlayForm.GetStatusPanel().LastCloseTicks = 0L;
          OverlayForm.GetStatusPanel().ReopenLastEntry();
        }
        // The panel is made visible only after its size, bars, labels and entries are set.
        OverlayForm.GetStatusPanel().Visible = true;
      }
    }

    /// <summary>
    /// Carries one name string from CommandTextAsync to SendCommandText on the UI thread; a missing
    /// key passes null.
    /// </summary>
    private sealed class LinkData
    {
      public string Name;

      internal void ApplyTitle()
      {
        OverlayForm.Instance().SendCommandText(this.Name);
      }
    }

    private sealed class ItemListParser
    {
      public JsonElement ItemsJson;

      internal void ParseItems()
      {
        JsonElement jsonElement;
        // When the phrases key is absent, the method returns before SetPhrases, so the item log
        // keeps its current phrases. When the key is present, it must hold an array, because
        // EnumerateArray throws otherwise.
        if (!this.ItemsJson.TryGetProperty(StringTable.GetPhrasesKey(), out jsonElement))
          return;
        List<Phrase> phraseList = new List<Phrase>();
        foreach (JsonElement jsonElement1 in jsonElement.EnumerateArray())
        {
          // The name and the flag are required: GetProperty throws when either is absent, and
          // GetBoolean throws unless the value is true or false. A JSON null name falls back to
          // the StringTable string. The mark property is optional and counts as false when absent.
          string str1 = jsonElement1.GetProperty(StringTable.GetNameKey()).GetString() ?? StringTable.GetString31();
          bool boolean = jsonElement1.GetProperty(StringTable.GetPhraseFlagKey()).GetBoolean();
          JsonElement jsonElement2;
          bool flag = jsonElement1.TryGetProperty(StringTable.GetPhraseMarkKey(), out jsonElement2) && jsonElement2.GetBoolean();
          // Entries whose name is empty or whitespace are dropped, so the list can be shorter than
          // the array.
          if (!string.IsNullOrWhiteSpace(str1))
            phraseList.Add(new Phrase(str1, boolean, flag));
        }
        // The item log's phrases are replaced even when the list ends up empty.
        OverlayForm.GetItemLogForm().SetPhrases(phraseList);
      }
    }

    /// <summary>
    /// Stores the list element and three integers that RemoteSetupAsync read, for the chat log load
    /// that runs on the UI thread.
    /// </summary>
    private sealed class RemoteSetupRunner
    {
      public JsonElement SetupJson;

      public int FirstId;

      public int SecondId;

      public int Count;

      /// <summary>
      /// async void: exceptions from LoadItemsAsync are not observed by the caller, and the window
      /// is restored only after loading completes.
      /// </summary>
      internal async void RunSetupAsync()
      {
        await OverlayForm.GetChatLogForm().LoadItemsAsync(this.SetupJson, this.FirstId, this.SecondId, this.Count);
        OverlayForm.RestoreWindow(OverlayForm.GetChatLogForm());
      }
    }

    private sealed class ForwardArgs
    {
      public JsonElement StatsJson;

      internal void ReadLevel()
      {
        JsonElement jsonElement;
        if (this.StatsJson.TryGetProperty(StringTable.GetLevelKey(), out jsonElement))
          jsonElement.GetInt32();
      }
    }

    /// <summary>
    /// Index picks which of the five event slots has its item id reset: 0 is the first slot and 4
    /// is the fifth. An index outside 0 to 4 resets none, and an empty slot is skipped.
    /// </summary>
    private sealed class PlayerIdClearer
    {
      public int Index;

      internal void ClearIds()
      {
        if (OverlayForm.GetEventForm().FirstSlot.Item != null && this.Index == 0)
          OverlayForm.GetEventForm().FirstSlot.Item.id = StringTable.GetString31();
        if (OverlayForm.GetEventForm().SecondSlot.Item != null && this.Index == 1)
          OverlayForm.GetEventForm().SecondSlot.Item.id = StringTable.GetString31();
        if (OverlayForm.GetEventForm().ThirdSlot.Item != null && this.Index == 2)
          OverlayForm.GetEventForm().ThirdSlot.Item.id = StringTable.GetString31();
        if (OverlayForm.GetEventForm().FourthSlot.Item != null && this.Index == 3)
          OverlayForm.GetEventForm().FourthSlot.Item.id = StringTable.GetString31();
        if (OverlayForm.GetEventForm().FifthSlot.Item != null && this.Index == 4)
          OverlayForm.GetEventForm().FifthSlot.Item.id = StringTable.GetString31();
        // The slots are refreshed every time, even when no id was changed.
        OverlayForm.GetEventForm().RefreshSlots();
      }
    }

    /// <summary>
    /// Fills the inventory form from one message; AwardsJson holds the award list as a JSON string,
    /// not as an element.
    /// </summary>
    private sealed class PanelLoader
    {
      public JsonElement PanelJson;

      public string AwardsJson;

      internal async void LoadPanelAsync()
      {
        // A missing id becomes 0. Missing name, detail and rarity values are written as null,
        // while a missing note falls back to the StringTable string.
        OverlayForm.GetInventoryForm().AwardId = JsonPropertyReader.GetIntOrZero(this.PanelJson, StringTable.GetIdKey());
        OverlayForm.GetInventoryForm().nameTextBox.Text = JsonPropertyReader.GetStringOrNull(this.PanelJson, StringTable.GetNameKey());
        OverlayForm.GetInventoryForm().rankTextBox.Text = JsonPropertyReader.GetStringOrNull(this.PanelJson, StringTable.GetDetailKey());
        OverlayForm.GetInventoryForm().dateTextBox.Text = JsonPropertyReader.GetStringOrNull(this.PanelJson, StringTable.GetRarityKey());
        string text = JsonPropertyReader.GetStringOrNull(this.PanelJson, StringTable.GetNoteKey());
        OverlayForm.GetInventoryForm().sourceTextBox.Text = text ?? StringTable.GetString31();
        // With no award list, the form only refreshes its current list and nothing is
        // deserialized.
        if (string.IsNullOrEmpty(this.AwardsJson))
        {
          OverlayForm.GetInventoryForm().RefreshList();
        }
        else
        {
          try
          {
            // Awards loaded here get ShowProgress false; AwardListLoader sets it true for the
            // options panel.
            List<AwardData> awardInfo = JsonSerializer.Deserialize<List<AwardData>>(this.AwardsJson);
            if (awardInfo != null)
            {
              foreach (AwardData awardData in awardInfo)
                awardData.ShowProgress = false;
              await OverlayForm.GetInventoryForm().LoadAwardsAsync(awardInfo);
            }
          }
          catch (Exception ex)
          {
            // A failure in deserializing or loading is written to the console and goes no further.
            // The form is still made visible afterwards.
            Console.WriteLine(StringTable.GetAwardErrorPrefix() + ex.Message);
          }
        }
        // Because this line follows the awaited load, the form appears only once the awards are in
        // place or the load has failed.
        OverlayForm.GetInventoryForm().Visible = true;
      }
    }

    /// <summary>
    /// Reads a result screen, twenty values in all. Missing numbers become 0, missing flags false,
    /// and a missing name or text falls back to a StringTable string.
    /// </summary>
    private sealed class ItemsUpdateContext
    {
      public JsonElement ScreenJson;

      internal void ApplyScreenData()
      {
        string recordHumanName = JsonPropertyReader.GetStringOrNull(this.ScreenJson, StringTable.GetNameKey()) ?? StringTable.GetDefaultTitle();
        int recordAccuracy = JsonPropertyReader.GetIntOrZero(this.ScreenJson, StringTable.GetScoreKey());
        int perfect = JsonPropertyReader.GetIntOrZero(this.ScreenJson, StringTable.GetResultField1());
        int great = JsonPropertyReader.GetIntOrZero(this.ScreenJson, StringTable.GetResultField2());
        int good = JsonPropertyReader.GetIntOrZero(this.ScreenJson, StringTable.GetResultField3());
        int poor = JsonPropertyReader.GetIntOrZero(this.ScreenJson, StringTable.GetResultField4());
        int miss = JsonPropertyReader.GetIntOrZero(this.ScreenJson, StringTable.GetResultField5());
        int blindPoor = JsonPropertyReader.GetIntOrZero(this.ScreenJson, StringTable.GetResultField6());
        bool noAbility = JsonPropertyReader.GetBoolOrFalse(this.ScreenJson, StringTable.GetResultFlag1());
        bool autoMode = JsonPropertyReader.GetBoolOrFalse(this.ScreenJson, StringTable.GetResultFlag2());
        bool autoSpeed = JsonPropertyReader.GetBoolOrFalse(this.ScreenJson, StringTable.GetResultFlag3());
        long useTime = JsonPropertyReader.GetLongOrZero(this.ScreenJson, StringTable.GetResultTimeKey());
        int fioritureEarly = JsonPropertyReader.GetIntOrZero(this.ScreenJson, StringTable.GetResultField7());
        int fioritureImmediate = JsonPropertyReader.GetIntOrZero(this.ScreenJson, StringTable.GetResultField8());
        int fioritureMiss = JsonPropertyReader.GetIntOrZero(this.ScreenJson, StringTable.GetResultField9());
        int totalNotes = JsonPropertyReader.GetIntOrZero(this.ScreenJson, StringTable.GetResultField10());
        int comboCount = JsonPropertyReader.GetIntOrZero(this.ScreenJson, StringTable.GetResultField11());
        int blindMiss = JsonPropertyReader.GetIntOrZero(this.ScreenJson, StringTable.GetResultField12());
        bool songComplete = JsonPropertyReader.GetBoolOrFalse(this.ScreenJson, StringTable.GetResultFlag4());
        string songName = JsonPropertyReader.GetStringOrNull(this.ScreenJson, StringTable.GetResultTextKey()) ?? StringTable.GetString31();
        // The result values are passed positionally, so their order must match the ShowStatus
        // parameter list.
        OverlayForm.GetQuestForm().ShowStatus(recordHumanName, recordAccuracy, perfect, great, good, poor, miss, blindPoor, noAbility, autoMode, autoSpeed, useTime, fioritureEarly, fioritureImmediate, fioritureMiss, totalNotes, comboCount, blindMiss, songComplete, songName);
        // The quest form is shown after ShowStatus has received every value.
        OverlayForm.GetQuestForm().Visible = true;
      }
    }

    /// <summary>
    /// Gives the item dictionary built by ReadItems to the quest form; if GetQuestForm returns
    /// null, nothing happens.
    /// </summary>
    private sealed class GameItemsContext
    {
      public Dictionary<int, GameItem> Items;

      internal void ApplyItems()
      {
        if (OverlayForm.GetQuestForm() == null)
          return;
        OverlayForm.GetQuestForm().SetItems(this.Items);
      }
    }

    /// <summary>
    /// Updates the two index values of an object already in the shared game-object map. An id that
    /// is not in the map is ignored.
    /// </summary>
    private sealed class ErrorContext
    {
      public JsonElement ObjectJson;

      public long ObjectId;

      internal void UpdateObjectIndices()
      {
        GameObject gameObject;
        if (!OverlayForm.GameObjectMap().TryGetValue(this.ObjectId, out gameObject))
          return;
        JsonElement jsonElement1;
        // Each index key is optional, and an absent key leaves that index as it was. A present
        // value must be an integer that fits in an int, or GetInt32 throws.
        if (this.ObjectJson.TryGetProperty(StringTable.GetIndexKey(), out jsonElement1))
          gameObject.idx = jsonElement1.GetInt32();
        JsonElement jsonElement2;
        if (this.ObjectJson.TryGetProperty(StringTable.GetSubIndexKey(), out jsonElement2))
          gameObject.idxs = jsonElement2.GetInt32();
        // The overlay is invalidated so it repaints with the new indices.
        OverlayForm.Instance().Invalidate();
      }
    }

    private sealed class FlagUpdateContext
    {
      public bool IsModal;

      public string Message;

      internal void ShowMessage()
      {
        // The craft form is hidden before the message dialog is shown.
        OverlayForm.GetCraftForm().Visible = false;
        if (this.IsModal)
        {
          MessageDialog.ShowMessage(this.Message, StringTable.GetCraftCaption());
          return;
        }
        MessageDialog.ShowMessage(this.Message, StringTable.GetCraftCaption());
      }
    }

    /// <summary>
    /// Shows the message text in a dialog whose caption is the default title.
    /// </summary>
    private sealed class InfoMessageShower
    {
      public string Message;

      internal void ShowInfo()
      {
        MessageDialog.ShowMessage(this.Message, StringTable.GetDefaultTitle());
      }
    }

    private sealed partial class BackgroundTask
    {
      internal partial struct DelayedTimerState : IAsyncStateMachine
      {
        /// <summary>
        /// State -1 means running or not yet started, 0 means suspended in the 30 ms delay, and -2
        /// means finished.
        /// </summary>
        public int State;

        public AsyncTaskMethodBuilder Builder;

        public BackgroundTask Owner;

        public TaskAwaiter DelayAwaiter;

        /// <summary>
        /// The stopwatch is started on the first entry only and is kept across resumptions, so the
        /// 300 ms limit covers the whole wait, not a single poll.
        /// </summary>
        public Stopwatch ElapsedTimer;

        void IAsyncStateMachine.MoveNext()
        {
          BackgroundTask owner = this.Owner;
          try
          {
            TaskAwaiter awaiter;
            // Resuming after a delay: the stored awaiter is taken out and cleared, State goes back
            // to -1, and GetResult rethrows any fault from the delay.
            if (this.State == 0)
            {
              awaiter = this.DelayAwaiter;
              this.DelayAwaiter = default(TaskAwaiter);
              this.State = -1;
              awaiter.GetResult();
            }
            else
            {
              this.ElapsedTimer = Stopwatch.StartNew();
            }
            bool timedOut = false;
            // Polls the game-object map every 30 ms for the object id kept in Seconds. The limit
            // is checked before each delay, so the wait ends once more than 300 ms have passed,
            // after about ten polls.
            while (!OverlayForm.GameObjectMap().ContainsKey(owner.Seconds))
            {
              if (this.ElapsedTimer.ElapsedMilliseconds > 300L)
              {
                timedOut = true;
                break;
              }
              awaiter = Task.Delay(30).GetAwaiter();
              if (!awaiter.IsCompleted)
              {
                this.State = 0;
                this.DelayAwaiter = awaiter;
                // The builder keeps this struct and calls MoveNext again when the delay completes;
                // that call takes the State 0 branch above.
                this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, DelayedTimerState>(ref awaiter, ref this);
                return;
              }
              // If the delay has already completed, the loop goes on at once without suspending.
              awaiter.GetResult();
            }
            // On a timeout nothing is played and the task still completes normally.
            if (!timedOut)
            {
              this.ElapsedTimer.Stop();
              GameObject gameObject;
              if (OverlayForm.GameObjectMap().TryGetValue(owner.Seconds, out gameObject))
              {
                // Screen position is derived from the object's origin minus the hover offset, so
                // OX 400 with HoverX 50 gives DX 350.
                gameObject.DX = gameObject.OX - (int)OverlayForm.Instance().HoverX;
                gameObject.DY = gameObject.OY - (int)OverlayForm.Instance().HoverY;
                // The sound plays only when the derived point lies inside the view, with zero
                // included on both axes, and the overlay is not locked.
                if (gameObject.DX > -1 && gameObject.DX < OverlayForm.Instance().ViewWidth && gameObject.DY > -1 && gameObject.DY < OverlayForm.Instance().ViewHeight && !OverlayForm.Instance().IsLocked)
                {
                  OverlayForm.Instance().PlayEffectAsync(owner.Label);
                }
              }
            }
          }
          catch (Exception ex)
          {
            // Any exception, including one from the map or the sound call, completes the task as
            // faulted. ObjectSoundAsync discards that task, so no caller sees the fault.
            this.State = -2;
            this.ElapsedTimer = null;
            this.Builder.SetException(ex);
            return;
          }
          // State -2 and a null stopwatch mark the machine as finished.
          this.State = -2;
          this.ElapsedTimer = null;
          this.Builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
          // Passes the boxed copy of the machine on to the builder.
          this.Builder.SetStateMachine(stateMachine);
        }
      }

      /// <summary>
      /// Starts DelayedTimerState: Seconds holds the object id and Label the sound name here.
      /// </summary>
      internal Task PlayWhenVisible()
      {
        // The builder is created before Start, and State -1 makes the first MoveNext take the
        // branch that starts the stopwatch. The returned task completes when the object has been
        // handled or the wait gave up.
        DelayedTimerState stateMachine = new DelayedTimerState();
        stateMachine.Builder = AsyncTaskMethodBuilder.Create();
        stateMachine.Owner = this;
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
        return stateMachine.Builder.Task;
      }
    }

    /// <summary>
    /// Holds a count to show and a delay after which the loading text is hidden and a pending
    /// command may run.
    /// </summary>
    private sealed class BackgroundTaskContext
    {
      public int Count;

      public int DelayMilliseconds;

      internal void ShowCount()
      {
        Label label = OverlayForm.GetNoticeModel().CountLabel;
        // The 14 and 1 are only capacity hints for one literal block and one value. The label
        // becomes prefix, count and suffix joined.
        DefaultInterpolatedStringHandler handler = new DefaultInterpolatedStringHandler(14, 1);
        handler.AppendLiteral(StringTable.GetCountPrefix());
        handler.AppendFormatted<int>(this.Count);
        handler.AppendLiteral(StringTable.GetCountSuffix());
        label.Text = handler.ToStringAndClear();
      }

      /// <summary>
      /// Runs off the UI queue: the caller starts it directly and does not await it.
      /// </summary>
      internal async Task RunRefreshAsync()
      {
        // A missing delay key gives 0, which completes at once. A value of -1 waits forever, and
        // any other negative value throws, which faults a task nobody observes.
        await Task.Delay(this.DelayMilliseconds);
        // The SetLoadingText delegate is created on first use and kept in
        // ActionCache.OnHideStatus, so later calls reuse the same instance.
        OverlayForm.Instance().BeginInvoke(ActionCache.OnHideStatus ?? (ActionCache.OnHideStatus = new MethodInvoker(ActionCache.Instance.SetLoadingText)));
        // The pending command is run directly here, not through BeginInvoke, and only when a
        // non-empty one is set.
        if (!string.IsNullOrEmpty(AppState.PendingCommand))
        {
          AppState.ExecuteCommand(AppState.PendingCommand, AppState.PendingArgument, AppState.PendingOption);
        }
      }
    }

    private sealed class StatusColorSetter
    {
      public string StatusText;

      public Color StatusColor;

      internal void ApplyStatus()
      {
        OverlayForm.Instance().ShowMessage(this.StatusText, this.StatusColor);
      }
    }

    /// <summary>
    /// Turns the notice on or off and may show a hint message.
    /// </summary>
    private sealed class ModeSwitchContext
    {
      public bool IsEnabled;

      public string ModeText;

      public string HintText;

      internal void ApplyMode()
      {
        OverlayForm.Instance().NoticeVisible = this.IsEnabled;
        // When the notice is turned off, its text is replaced by the StringTable string instead of
        // the message's text.
        OverlayForm.Instance().NoticeText = this.IsEnabled ? this.ModeText : StringTable.GetString31();
        OverlayForm.Instance().RefreshModeIndicator();
        if (!string.IsNullOrEmpty(this.HintText))
        {
          // The hint appears in grey (RGB 170, 170, 170), and only when the message carried
          // non-empty hint text.
          OverlayForm.Instance().ShowMessage(this.HintText, Color.FromArgb(255, 170, 170, 170));
        }
      }
    }

    /// <summary>
    /// Updates song playback state, but only while SettingBuffer8's text equals the StringTable
    /// value it is compared with; otherwise the message has no effect.
    /// </summary>
    private sealed class TimedValueSetter
    {
      public string ValueText;

      public double ValueNumber;

      internal void ApplyValue()
      {
        if (OverlayForm.Instance().SettingBuffer8.ToString() == StringTable.GetString159())
        {
          // Path, playing flag, progress and the local update time are all written even when the
          // overlay is locked. Only the audio call is skipped while IsLocked is true.
          OverlayForm.Instance().SongPath = this.ValueText;
          OverlayForm.Instance().IsPlaying = true;
          OverlayForm.Instance().Progress = this.ValueNumber;
          OverlayForm.Instance().LastUpdateTime = DateTime.Now;
          if (!OverlayForm.Instance().IsLocked)
          {
            OverlayForm.Instance().PlayAudio(this.ValueNumber);
          }
        }
      }
    }

    /// <summary>
    /// Uses the same SettingBuffer8 check as TimedValueSetter before storing the title and showing
    /// it as status text.
    /// </summary>
    private sealed class TextSetter
    {
      public string TextValue;

      internal void ApplyText()
      {
        if (OverlayForm.Instance().SettingBuffer8.ToString() == StringTable.GetString159())
        {
          OverlayForm.Instance().SongTitle = this.TextValue;
          OverlayForm.Instance().SetStatusText(OverlayForm.Instance().SongTitle);
        }
      }
    }

    /// <summary>
    /// Animates a displayed number from RangeStart to RangeEnd by passing both, a 500 ms duration
    /// and an ease-out cubic curve to ControlAnimator.StartLongTween.
    /// </summary>
    private sealed class RangeProgressRunner
    {
      public long RangeStart;

      public long RangeEnd;

      internal void RunRange()
      {
        long from = this.RangeStart;
        long to = this.RangeEnd;
        int duration = 500;
        // The update callback and the easing function are created on first use and kept in static
        // fields, so every message reuses the same delegates.
        Action<long> onUpdate = ActionCache.OnCountUpdated;
        if (onUpdate == null)
        {
          onUpdate = new Action<long>(ActionCache.Instance.UpdateTimerDisplay);
          ActionCache.OnCountUpdated = onUpdate;
        }
        Func<double, double> easing = Curves.Easing;
        if (easing == null)
        {
          easing = new Func<double, double>(ControlAnimator.EaseOutCubic);
          Curves.Easing = easing;
        }
        ControlAnimator.StartLongTween(from, to, duration, onUpdate, easing, null, OverlayForm.Instance().AnimationOwner);
      }
    }

    /// <summary>
    /// Sets a time value on a given status form; any exception from SetTimeText is discarded, so
    /// the caller carries on.
    /// </summary>
    private sealed class TimeEventInvoker
    {
      public StatusForm Target;

      public long Value;

      internal void InvokeSafely()
      {
        try
        {
          this.Target.SetTimeText(this.Value);
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Hands the two integers from LeftGaugeAsync to SetProgress; missing keys give 0.
    /// </summary>
    private sealed class CatalogRefreshContext
    {
      public int PosX;

      public int PosY;

      internal void ApplyPosition()
      {
        OverlayForm.Instance().SetProgress(this.PosX, this.PosY);
      }
    }

    /// <summary>
    /// Fills the options panel's rank label and, when a list is given, its awards.
    /// </summary>
    private sealed class AwardListLoader
    {
      public string CaptionText;

      public string AwardsJson;

      internal async void LoadAwardsAsync()
      {
        // The caption is set before the empty check, so it is updated even when no awards come
        // with it.
        OverlayForm.GetOptionsPanel().RankValue.Text = this.CaptionText;
        if (string.IsNullOrEmpty(this.AwardsJson))
          return;
        try
        {
          List<AwardData> awards = JsonSerializer.Deserialize<List<AwardData>>(this.AwardsJson);
          if (awards != null)
          {
            // Awards here get ShowProgress true, unlike those loaded by PanelLoader.
            foreach (AwardData award in awards)
              award.ShowProgress = true;
            await OverlayForm.GetOptionsPanel().AssignAwardsAsync(awards);
          }
        }
        catch
        {
        }
      }
    }

    private sealed class ScoreSaver
    {
      public int NewScore;

      public int OldScore;

      public int Level;

      internal void SaveScoreChange()
      {
        // For example, OldScore 120 and NewScore 150 give a gain of 30, which is sent when a
        // player id is set. A gain of zero or less sends nothing.
        int gain = this.NewScore - this.OldScore;
        if (gain > 0 && OverlayForm.Instance().playerId > 0L)
        {
          NetworkSession.Current().SendScore(OverlayForm.Instance().playerId, gain);
        }

        // The new score and level are applied whether or not anything was sent.
        OverlayForm.Instance().SetBounds(this.NewScore, this.Level);
      }
    }

    private sealed class ConfigApplier
    {
      public JsonElement ConfigJson;

      /// <summary>
      /// Shows the URL string from the message in a dialog. Once that call returns, the notice
      /// model's buttons are enabled again, its wait panel hidden, both page menu items disabled
      /// and its page reset to 0.
      /// </summary>
      internal void ApplyConfig()
      {
        MessageDialog.ShowMessage(JsonPropertyReader.GetStringOrNull(this.ConfigJson, StringTable.GetUrlKey()), StringTable.GetLinkCaption());
        OverlayForm.GetNoticeModel().OkButton.Enabled = true;
        OverlayForm.GetNoticeModel().RetryButton.Enabled = true;
        OverlayForm.GetNoticeModel().WaitPanel.Visible = false;
        OverlayForm.GetNoticeModel().PrevMenuItem.Enabled = false;
        OverlayForm.GetNoticeModel().NextMenuItem.Enabled = false;
        OverlayForm.GetNoticeModel().PageIndex = 0;
      }
    }

    /// <summary>
    /// Passes a name and a count to CaptchaPromptForm.ShowPrompt on the UI thread.
    /// </summary>
    private sealed class ItemForwarder
    {
      public string ItemName;

      public int ItemCount;

      internal void Forward()
      {
        CaptchaPromptForm.ShowPrompt(this.ItemName, this.ItemCount);
      }
    }

    private sealed class FlagContext
    {
      public bool Enabled;

      internal void ApplyFlag()
      {
        // With no current prompt form, the result is not passed on, but the hotkey check below
        // still runs.
        CaptchaPromptForm.Current()?.HandleAttemptResult(this.Enabled);
        // Hotkeys are restarted only for a positive result while the overlay is paused.
        if (this.Enabled && OverlayForm.Instance().isPaused)
        {
          OverlayForm.Instance().StartHotkeys();
        }
      }
    }

    /// <summary>
    /// Resets the overlay for a new screen: it ends any drag, clears the notice, closes open
    /// windows and reloads settings from the message.
    /// </summary>
    private sealed class ScreenResetLoader
    {
      public JsonElement StateJson;

      internal void ResetAndLoad()
      {
        OverlayForm.Instance().EndDrag();
        OverlayForm.Instance().NoticeVisible = false;
        OverlayForm.Instance().NoticeText = StringTable.GetString31();
        OverlayForm.Instance().RefreshModeIndicator();
        if (OverlayForm.GetFilterForm().Visible)
        {
          OverlayForm.GetFilterForm().Close();
        }

        if (OverlayForm.GetStatusPanel().Visible)
        {
          OverlayForm.GetStatusPanel().Close();
        }

        if (OverlayForm.GetTradeForm().Visible)
        {
          OverlayForm.GetTradeForm().Close();
        }

        if (OverlayForm.GetShopForm().Visible)
        {
          OverlayForm.GetShopForm().Close();
        }

        // The second group of windows is closed only when not in fullscreen mode; in fullscreen
        // mode they stay open. The flag is then cleared either way.
        if (!OverlayForm.IsFullscreen)
        {
          if (OverlayForm.GetStatsForm().Visible)
          {
            OverlayForm.GetStatsForm().Close();
          }

          if (OverlayForm.GetPartyForm().Visible)
          {
            OverlayForm.GetPartyForm().Close();
          }

          if (OverlayForm.GetRankingForm().Visible)
          {
            OverlayForm.GetRankingForm().Close();
          }

          if (OverlayForm.GetGuildForm().Visible)
          {
            OverlayForm.GetGuildForm().Close();
          }

          if (OverlayForm.GetInventoryForm().Visible)
          {
            OverlayForm.GetInventoryForm().Close();
          }

          if (OverlayForm.GetAchievementForm().Visible)
          {
            OverlayForm.GetAchievementForm().Close();
          }

          if (OverlayForm.GetMapForm().Visible)
          {
            OverlayForm.GetMapForm().Close();
          }

          if (OverlayForm.GetSkillForm().Visible)
          {
            OverlayForm.GetSkillForm().Close();
          }

          if (OverlayForm.GetPetForm().Visible)
          {
            OverlayForm.GetPetForm().Close();
          }

          if (OverlayForm.GetMonsterForm().Visible)
          {
            OverlayForm.GetMonsterForm().Close();
          }

          if (OverlayForm.GetArenaForm().Visible)
          {
            OverlayForm.GetArenaForm().Close();
          }

          if (OverlayForm.GetChatModel().Visible)
          {
            OverlayForm.GetChatModel().Hide();
          }

          OverlayForm.CloseGameItemWindows();
        }

        OverlayForm.IsFullscreen = false;
        OverlayForm.Instance().CurrentProfile = JsonPropertyReader.GetStringOrNull(this.StateJson, StringTable.GetProfileKey());
        OverlayForm.Instance().FooterText = JsonPropertyReader.GetStringOrNull(this.StateJson, StringTable.GetFooterKey());
        OverlayForm.Instance().SongPath = JsonPropertyReader.GetStringOrNull(this.StateJson, StringTable.GetSongKey());
        // The status text starts as the song path, and playback is marked stopped.
        OverlayForm.Instance().StatusText = OverlayForm.Instance().SongPath;
        OverlayForm.Instance().IsPlaying = false;
        JsonElement hintsElement;
        // Hints and AltMode are on only when the value equals the StringTable string. Each value
        // must be a JSON string, because GetString throws on numbers or booleans.
        OverlayForm.Instance().showHints = this.StateJson.TryGetProperty(StringTable.GetHintsKey(), out hintsElement) && hintsElement.GetString() == StringTable.GetString159();
        JsonElement modeElement;
        int mode;
        // EffectMode, intensity and speed come as strings parsed with int.TryParse. A missing or
        // unparsable value gives 0 for EffectMode and 100 for the other two; for example, "abc"
        // for the speed leads to SetIntensity(100, true).
        if (this.StateJson.TryGetProperty(StringTable.GetEffectModeKey(), out modeElement) && int.TryParse(modeElement.GetString(), out mode))
        {
          OverlayForm.Instance().EffectMode = mode;
        }
        else
        {
          OverlayForm.Instance().EffectMode = 0;
        }

        JsonElement intensityElement;
        int intensity;
        OverlayForm.Instance().Intensity = this.StateJson.TryGetProperty(StringTable.GetIntensityKey(), out intensityElement) && int.TryParse(intensityElement.GetString(), out intensity) ? intensity : 100;
        JsonElement altModeElement;
        OverlayForm.Instance().AltMode = this.StateJson.TryGetProperty(StringTable.GetAltModeKey(), out altModeElement) && altModeElement.GetString() == StringTable.GetString159();
        JsonElement speedElement;
        int speed;
        OverlayForm.Instance().SetIntensity(this.StateJson.TryGetProperty(StringTable.GetSpeedKey(), out speedElement) && int.TryParse(speedElement.GetString(), out speed) ? speed : 100, true);
        // The page is reloaded last, so it sees every setting applied above.
        OverlayForm.Instance().ReloadPage();
      }
    }

    /// <summary>
    /// Same tween as RangeProgressRunner, but with UpdateTimerDisplay2 cached in
    /// ActionCache.OnTimerTick; both share the cached Curves.Easing.
    /// </summary>
    private sealed class SaveRecord
    {
      public long RangeEnd;

      public long RangeStart;

      internal void RunValueRange()
      {
        long from = this.RangeStart;
        long to = this.RangeEnd;
        int duration = 500;
        Action<long> onUpdate = ActionCache.OnTimerTick;
        if (onUpdate == null)
        {
          onUpdate = new Action<long>(ActionCache.Instance.UpdateTimerDisplay2);
          ActionCache.OnTimerTick = onUpdate;
        }
        Func<double, double> easing = Curves.Easing;
        if (easing == null)
        {
          easing = new Func<double, double>(ControlAnimator.EaseOutCubic);
          Curves.Easing = easing;
        }
        ControlAnimator.StartLongTween(from, to, duration, onUpdate, easing, null, OverlayForm.Instance().AnimationOwner);
      }
    }

    /// <summary>
    /// Holds one message and the two windows it can go to; each method passes the message to one of
    /// them.
    /// </summary>
    private sealed class DualTargetCaller
    {
      public GameHostForm PopupTarget;

      public string Message;

      public MinigameWindow TextTarget;

      internal void ShowPopup()
      {
        this.PopupTarget.HandleHostMessage(this.Message);
      }

      internal void ShowText()
      {
        this.TextTarget.HandleJsonMessage(this.Message);
      }
    }

    /// <summary>
    /// Values are read on the calling thread; only the sale map update and the panel update run on
    /// the UI thread.
    /// </summary>
    private static async Task StatusPanelAsync(JsonElement element)
    {
      PanelUpdater updater = new PanelUpdater();
      updater.Title = JsonPropertyReader.GetStringOrNull(element, StringTable.TitleKey());
      updater.Mode = JsonPropertyReader.GetIntOrZero(element, StringTable.ModeKey());
      // The shop's offers come with the message that opens its window: they take the place of the
      // last shop's offers, by saleNo, before the grid is refreshed.
      List<GameSaleItem> sales = element.TryGetProperty(StringTable.ListKey(), out JsonElement list) ? list.Deserialize<List<GameSaleItem>>(ItemJsonOptions) : null;
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(() =>
      {
        if (sales != null)
        {
          // The map is cleared and refilled in the same UI call, before UpdatePanel, so the panel
          // never sees it half filled.
          OverlayForm.GameSaleItems.Clear();
          foreach (GameSaleItem sale in sales)
            OverlayForm.GameSaleItems[sale.saleNo] = sale;
        }
        updater.UpdatePanel();
      }));
    }

    private static async Task CommandTextAsync(JsonElement element)
    {
      LinkData data = new LinkData();
      // A missing name is passed on as null.
      data.Name = JsonPropertyReader.GetStringOrNull(element, StringTable.GetNameKey());
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(data.ApplyTitle));
    }

    private static async Task PhrasesAsync(JsonElement element)
    {
      ItemListParser parser = new ItemListParser();
      parser.ItemsJson = element;
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(parser.ParseItems));
    }

    private static async Task RemoteSetupAsync(JsonElement element)
    {
      RemoteSetupRunner runner = new RemoteSetupRunner();
      // The list key is required. Without it, GetProperty throws on the calling thread and nothing
      // is queued.
      runner.SetupJson = element.GetProperty(StringTable.ListKey());
      runner.FirstId = JsonPropertyReader.GetIntOrZero(element, StringTable.StartKey());
      runner.SecondId = JsonPropertyReader.GetIntOrZero(element, StringTable.EndKey());
      // A missing start, end or count key gives 0.
      runner.Count = JsonPropertyReader.GetIntOrZero(element, StringTable.kje());
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(runner.RunSetupAsync));
    }

    private static async Task LevelAsync(JsonElement element)
    {
      ForwardArgs args = new ForwardArgs();
      args.StatsJson = element;
      args.ReadLevel();
    }

    private static async Task ClearSlotAsync(JsonElement element)
    {
      PlayerIdClearer clearer = new PlayerIdClearer();
      // A missing index gives 0, so the first slot's id is the one reset.
      clearer.Index = JsonPropertyReader.GetIntOrZero(element, StringTable.GetIndexKey());
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(clearer.ClearIds));
    }

    private static async Task InventoryPanelAsync(JsonElement element)
    {
      PanelLoader loader = new PanelLoader();
      loader.PanelJson = element;
      // The list is read as a string, which PanelLoader deserializes later on the UI thread.
      loader.AwardsJson = JsonPropertyReader.GetStringOrNull(element, StringTable.ListKey());
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(loader.LoadPanelAsync));
    }

    private static async Task ResultScreenAsync(JsonElement element)
    {
      ItemsUpdateContext context = new ItemsUpdateContext();
      context.ScreenJson = element;
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(context.ApplyScreenData));
    }

    private static async Task QuestItemsAsync(JsonElement element)
    {
      GameItemsContext context = new GameItemsContext();
      // The items are built on the calling thread, before the UI call is queued.
      context.Items = ReadItems(element);
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(context.ApplyItems));
    }

    private static async Task ObjectIndexAsync(JsonElement element)
    {
      ErrorContext context = new ErrorContext();
      context.ObjectJson = element;
      // A missing id gives 0, and UpdateObjectIndices then does nothing unless the map has an
      // entry for 0.
      context.ObjectId = JsonPropertyReader.GetLongOrZero(element, StringTable.GetString428());
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(context.UpdateObjectIndices));
    }

    private static async Task CraftMessageAsync(JsonElement element)
    {
      FlagUpdateContext context = new FlagUpdateContext();
      // A missing flag counts as false, and a missing message is passed on as null.
      context.IsModal = JsonPropertyReader.GetBoolOrFalse(element, StringTable.FlagKey());
      context.Message = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(context.ShowMessage));
    }

    private static async Task InfoMessageAsync(JsonElement element)
    {
      InfoMessageShower shower = new InfoMessageShower();
      shower.Message = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(shower.ShowInfo));
    }

    private static async Task ObjectSoundAsync(JsonElement element)
    {
      BackgroundTask task = new BackgroundTask();
      // The object id is read as an int into Seconds, and the sound name into Label.
      task.Seconds = JsonPropertyReader.GetIntOrZero(element, StringTable.GetString428());
      task.Label = JsonPropertyReader.GetStringOrNull(element, StringTable.GetNameKey());
      // Not awaited: the object may still be on its way in, and the wait must not hold up the
      // messages behind this one.
      _ = task.PlayWhenVisible();
    }

    private static async Task WaitCountAsync(JsonElement element)
    {
      BackgroundTaskContext context = new BackgroundTaskContext();
      context.Count = JsonPropertyReader.GetIntOrZero(element, StringTable.kje());
      context.DelayMilliseconds = JsonPropertyReader.GetIntOrZero(element, StringTable.DelayKey());
      // Showing the count is queued first; the delayed refresh then starts at once on the calling
      // thread.
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(context.ShowCount));
      // The refresh task is discarded, so this handler returns before the delay ends.
      _ = context.RunRefreshAsync();
    }

    private static async Task ModeSwitchAsync(JsonElement element)
    {
      ModeSwitchContext context = new ModeSwitchContext();
      context.IsEnabled = JsonPropertyReader.GetBoolOrFalse(element, StringTable.FlagKey());
      context.ModeText = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
      // The hint comes from the caption key; a missing hint shows nothing extra.
      context.HintText = JsonPropertyReader.GetStringOrNull(element, StringTable.CaptionKey());
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(context.ApplyMode));
    }

    private static async Task SongValueAsync(JsonElement element)
    {
      TimedValueSetter setter = new TimedValueSetter();
      setter.ValueText = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
      // The value is optional and defaults to 0.0. A value that is present but not a number makes
      // GetDouble throw before anything is queued.
      setter.ValueNumber = element.TryGetProperty(StringTable.GetValueKey(), out JsonElement value) ? value.GetDouble() : 0.0;
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(setter.ApplyValue));
    }

    private static async Task SongTitleAsync(JsonElement element)
    {
      TextSetter setter = new TextSetter();
      setter.TextValue = JsonPropertyReader.GetStringOrNull(element, StringTable.GetString499());
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(setter.ApplyText));
    }

    private static async Task LeftGaugeAsync(JsonElement element)
    {
      CatalogRefreshContext context = new CatalogRefreshContext();
      // The two values are read from their own keys; a missing key gives 0.
      context.PosX = JsonPropertyReader.GetIntOrZero(element, StringTable.GetString435());
      context.PosY = JsonPropertyReader.GetIntOrZero(element, StringTable.GetString436());
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(context.ApplyPosition));
    }

    private static async Task AwardListAsync(JsonElement element)
    {
      AwardListLoader loader = new AwardListLoader();
      loader.CaptionText = JsonPropertyReader.GetStringOrNull(element, StringTable.CaptionKey());
      loader.AwardsJson = JsonPropertyReader.GetStringOrNull(element, StringTable.ListKey());
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(loader.LoadAwardsAsync));
    }

    private static async Task RightGaugeAsync(JsonElement element)
    {
      ScoreSaver saver = new ScoreSaver();
      // The start key supplies the old score and the end key the new score, so their difference is
      // the gain that ScoreSaver sends.
      saver.OldScore = JsonPropertyReader.GetIntOrZero(element, StringTable.StartKey());
      saver.NewScore = JsonPropertyReader.GetIntOrZero(element, StringTable.EndKey());
      saver.Level = JsonPropertyReader.GetIntOrZero(element, StringTable.GetLevelKey());
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(saver.SaveScoreChange));
    }

    private static async Task ConfigLinkAsync(JsonElement element)
    {
      ConfigApplier applier = new ConfigApplier();
      // The whole element is kept, and the URL is read from it later on the UI thread.
      applier.ConfigJson = element;
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(applier.ApplyConfig));
    }

    private static async Task CaptchaAsync(JsonElement element)
    {
      ItemForwarder forwarder = new ItemForwarder();
      forwarder.ItemName = JsonPropertyReader.GetStringOrNull(element, StringTable.GetNameKey());
      // The count is read from the same key that RemoteSetupAsync and WaitCountAsync use for their
      // counts.
      forwarder.ItemCount = JsonPropertyReader.GetIntOrZero(element, StringTable.kje());
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(forwarder.Forward));
    }

    private static async Task CaptchaResultAsync(JsonElement element)
    {
      FlagContext context = new FlagContext();
      // A missing flag counts as a failed attempt.
      context.Enabled = JsonPropertyReader.GetBoolOrFalse(element, StringTable.FlagKey());
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(context.ApplyFlag));
    }

    private static async Task ScreenResetAsync(JsonElement element)
    {
      ScreenResetLoader loader = new ScreenResetLoader();
      // The whole element is kept; ResetAndLoad reads its keys on the UI thread after closing the
      // windows.
      loader.StateJson = element;
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(loader.ResetAndLoad));
    }

    private static async Task RecordValueAsync(JsonElement element)
    {
      SaveRecord record = new SaveRecord();
      // Missing start or end keys give 0, so the tween runs from 0 or to 0.
      record.RangeStart = JsonPropertyReader.GetLongOrZero(element, StringTable.StartKey());
      record.RangeEnd = JsonPropertyReader.GetLongOrZero(element, StringTable.EndKey());
      OverlayForm.Instance().BeginInvoke(new MethodInvoker(record.RunValueRange));
    }

    private static async Task HostMessageAsync(JsonElement element)
    {
      DualTargetCaller caller = new DualTargetCaller();
      // The whole message goes on as text; the host window and the minigame window read their
      // own command from it. Each gets it only while it is open.
      caller.Message = element.GetRawText();
      // Both window references are read once, here; a window that is not open is skipped and
      // receives nothing.
      caller.PopupTarget = GameHostForm.Instance;
      caller.TextTarget = MinigameWindow.Instance;
      if (caller.PopupTarget != null)
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(caller.ShowPopup));
      if (caller.TextTarget != null)
        OverlayForm.Instance().BeginInvoke(new MethodInvoker(caller.ShowText));
    }
  }
}
