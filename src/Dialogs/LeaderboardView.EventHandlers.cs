using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Overlay;

namespace Dialogs
{
    public partial class LeaderboardView : BaseForm
    {
        /// <summary>
        /// Adds a caption label and the caller's value label side by side on one row of the panel,
        /// then advances y to the next row.
        /// </summary>
        private void AddRow(Panel panel, string text, Label valueLabel, ref int y, Color color)
        {
             // The caption sits at x 12 and the value at x 90, so captions wider than about 78
             // pixels run into their value label.
             var lbl = new Label { Text = text, Font = new Font(StringTable.GetString101(), 9), ForeColor = Color.LightGray, Location = new Point(12, y), AutoSize = true };
             panel.Controls.Add(lbl);
             // The value label's font, colour, position and size are overwritten here, so any
             // styling a caller set before passing it in is lost.
             valueLabel.Font = new Font(StringTable.GetString101(), 9);
             valueLabel.ForeColor = color;
             valueLabel.Location = new Point(90, y);
             valueLabel.AutoSize = true;
             panel.Controls.Add(valueLabel);
             // Each row takes 28 pixels of height, so the next caption and value pair starts below
             // this one; callers pass the same y to every AddRow so that rows stack without
             // overlap.
             y += 28;
        }
        
        /// <summary>
        /// Gives a value label with only size and font set; AddRow later sets its colour and
        /// position.
        /// </summary>
        private Label CreateValueLabel()
        {
            return new Label { AutoSize = true, Font = new Font(StringTable.GetString101(), 9) };
        }

        private static readonly long[] sizeSteps = { 0L, 500000L, 1500000L, 5000000L };

        private void OnCheckChanged(object? s, EventArgs a) 
        { 
            // The stored flag follows the check box before the refresh, so RefreshVisibility sees
            // the new state.
            active = enableBox.Checked; 
            RefreshVisibility();
            // Selection flags are cleared only when the feature is turned off, and only after the
            // visibility has been refreshed for the new state.
            if (!active) ClearSelectionFlags();
        }

        private void OnRefreshClick(object? s, EventArgs a) { ResetSelection(); }

        private void OnCloseClick(object? s, EventArgs a)
        {
             // With no profile loaded the window stays open and shows a warning instead of
             // closing.
             if (Profile == null)
             {
                 MessageDialog.ShowMessage(StringTable.GetProfileMissingText(), StringTable.GetProfileMissingTitle());
                 return;
             }
             
             // Game actions are reset before the window is hidden, and only when a profile exists.
             GameActions.Reset();
             // Closing only hides the form; it is not disposed, so it can be shown again with its
             // state kept.
             this.Visible = false;
        }

        /// <summary>
        /// Sends one request of this window to the server: its type, the profile's id (0 before a
        /// profile has loaded), a number (the id of the row it acts on, or a choice) and a value.
        /// The server answers with ShowResult or ShowError, and a success refreshes the window.
        /// </summary>
        private void SendRequest(string type, int id, string value)
        {
            Dictionary<string, string> request = new Dictionary<string, string>
            {
                { StringTable.GetString426(), type },
                { StringTable.GetString1520(), (Profile?.Priority ?? 0).ToString() },
                { StringTable.GetString2387(), id.ToString() },
                { StringTable.GetString428(), value }
            };
            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(request));
        }

        private bool HasProfile()
        {
            if (Profile == null)
            {
                MessageDialog.ShowMessage(StringTable.GetProfileMissingText(), StringTable.GetProfileMissingTitle());
                return false;
            }
            return true;
        }

        /// <summary>The rule selected in the rule list, or null.</summary>
        private Rating SelectedRule()
        {
            return pagesList.SelectedItems.Count > 0 ? pagesList.SelectedItems[0].Tag as Rating : null;
        }

        private void SendRuleRequest(string type)
        {
            Rating rule = SelectedRule();
            if (rule != null) SendRequest(type, rule.Code, rule.Name);
        }

        private void SendListingRequest(string type)
        {
            if (selectedList.SelectedItems.Count > 0 && selectedList.SelectedItems[0].Tag is EventRecord record)
                SendRequest(type, record.Key, record.GetTitle());
        }

        /// <summary>The macro selected in the macro list, or null.</summary>
        private ScriptRecord SelectedMacro()
        {
            int index = macroCombo.SelectedIndex;
            return index >= 0 && index < Scripts.Count ? Scripts[index] : null;
        }

        // The loading panel creates the profile from the typed name and the chosen kind.
        private void OnAddClick(object? s, EventArgs a) { SendRequest(StringTable.LeaderboardCreateType(), sortCombo.SelectedIndex, searchBox.Text.Trim()); }

        // The move button shows the current visibility, so a click asks for the other one.
        private void OnMoveClick(object? s, EventArgs a)
        {
             if (!HasProfile()) return;
             SendRequest(StringTable.LeaderboardVisibilityType(), 0, (!Profile.Verbose).ToString().ToLower());
        }

        private void OnRemoveClick(object? s, EventArgs a)
        {
             if (!HasProfile()) return;
             if (MessageDialog.ShowConfirm(StringTable.LeaderboardRemoveConfirmText(), StringTable.nvl()) == DialogResult.Yes)
                 SendRequest(StringTable.LeaderboardRemoveType(), 0, Profile.Title);
        }

        private void OnSetLimitClick(object? s, EventArgs a)
        {
             if (!HasProfile()) return;
             string text = MessageDialog.PromptInput(StringTable.LeaderboardLimitPromptText(), StringTable.noh(), Profile.Limit.ToString());
             if (int.TryParse(text, out int limit) && limit >= 0)
                 SendRequest(StringTable.LeaderboardLimitType(), 0, limit.ToString());
        }

        // The two boxes of the name-list panel add a name to the allowed list and to the blocked
        // list.
        private void OnBrowseClick(object? s, EventArgs a)
        {
             if (nameBox.Text.Trim().Length == 0) return;
             SendRequest(StringTable.LeaderboardAllowType(), 0, nameBox.Text.Trim());
             nameBox.Clear();
        }

        private void OnOpenClick(object? s, EventArgs a)
        {
             if (pathBox.Text.Trim().Length == 0) return;
             SendRequest(StringTable.LeaderboardBlockType(), 0, pathBox.Text.Trim());
             pathBox.Clear();
        }

        // The automatic run starts with the typed name and the chosen interval; while it runs, a
        // new interval is sent at once.
        private void OnMacroStartClick(object? s, EventArgs a) { SendRequest(StringTable.LeaderboardAutoStartType(), (int)macroDelayInput.Value, macroNameBox.Text.Trim()); }

        private void OnMacroStopClick(object? s, EventArgs a) { SendRequest(StringTable.LeaderboardAutoStopType(), 0, StringTable.GetString31()); }

        private void OnMacroDelayChanged(object? s, EventArgs a)
        {
             if (Profile != null && Profile.Enabled)
                 SendRequest(StringTable.LeaderboardAutoDelayType(), (int)macroDelayInput.Value, macroNameBox.Text.Trim());
        }

        // The editor sets the selected entry's value from the box; cancel puts the entry's value
        // back into the box.
        private void OnEditorSaveClick(object? s, EventArgs a)
        {
             if (entryItem == null) return;
             if (!long.TryParse(idLabel.Text.Trim(), out long value)) { UpdateDetails(); return; }
             SendRequest(StringTable.LeaderboardEntryValueType(), entryItem.Id, value.ToString());
        }

        private void OnEditorCancelClick(object? s, EventArgs a) { UpdateDetails(); }

        private void OnUndoClick(object? s, EventArgs a)
        {
             if (entryItem != null) SendRequest(StringTable.LeaderboardEntryUndoType(), entryItem.Id, entryItem.Title);
        }

        private void OnRedoClick(object? s, EventArgs a) { SendRequest(StringTable.LeaderboardRedoType(), 0, StringTable.GetString31()); }

        private void OnCategoryChanged(object? s, EventArgs a) { RebuildList(); }

        // A double-clicked item card runs the action button's handler.
        private void OnPageActionClick(object? s, EventArgs a) { OnApplyAmountClick(s, a); }

        /// <summary>
        /// Asks the same request as the multi-select apply button, for the selected item alone and
        /// the quantity in the box.
        /// </summary>
        private void OnApplyAmountClick(object? s, EventArgs a)
        {
             if (pageItem == null) { MessageDialog.ShowMessage(StringTable.GetString2865(), StringTable.GetString529()); return; }
             int qty = (int)amountInput.Value;
             long lineTotal = pageItem.Previous * qty;
             if (MessageDialog.ShowConfirm(
                     $"{StringTable.GetString2866()}{pageItem.Title}{StringTable.GetString2867()}{qty}{StringTable.GetString665()}{lineTotal.ToString(StringTable.GetString758())}{StringTable.GetString2868()}",
                     StringTable.GetString848()) != DialogResult.Yes) return;
             GameActions.RequestSellBulk(Profile?.Priority ?? 0, new List<(int skillId, int quantity)> { (pageItem.Id, qty) });
        }

        // The rule list's buttons act on the selected rule.
        private void OnClearClick(object? s, EventArgs a) { SendRuleRequest(StringTable.LeaderboardRuleClearType()); }

        private void OnExportClick(object? s, EventArgs a) { SendRuleRequest(StringTable.LeaderboardRuleExportType()); }

        private void OnImportClick(object? s, EventArgs a) { SendRuleRequest(StringTable.LeaderboardRuleImportType()); }

        private void OnHistoryNextClick(object? s, EventArgs a) { SendRuleRequest(StringTable.LeaderboardRuleNextType()); }

        private void OnHistoryFirstClick(object? s, EventArgs a) { SendRuleRequest(StringTable.LeaderboardRuleFirstType()); }

        private void OnHistoryLastClick(object? s, EventArgs a) { SendRuleRequest(StringTable.LeaderboardRuleLastType()); }

        private void OnSortClick(object? s, EventArgs a) { SendRuleRequest(StringTable.LeaderboardRuleSortType()); }

        // The listing list's two buttons act on the selected listing.
        private void OnMoveUpClick(object? s, EventArgs a) { SendListingRequest(StringTable.LeaderboardListingUpType()); }

        private void OnMoveDownClick(object? s, EventArgs a) { SendListingRequest(StringTable.LeaderboardListingDownType()); }

        // Run and stop act on the selected tool and swap which of the two is enabled.
        private void OnRunClick(object? s, EventArgs a)
        {
             SendRequest(StringTable.LeaderboardToolRunType(), zoneItem?.GetId() ?? 0, StringTable.GetString31());
             runButton.Enabled = false;
             stopButton.Enabled = true;
        }

        private void OnStopClick(object? s, EventArgs a)
        {
             SendRequest(StringTable.LeaderboardToolStopType(), zoneItem?.GetId() ?? 0, StringTable.GetString31());
             stopButton.Enabled = false;
             runButton.Enabled = true;
        }

        // Each panel of the history tab raises its own value by one step; RefreshDisplay enables
        // a button only while its value is below its cap. The id tells the four apart.
        private void OnHistoryExportClick(object? s, EventArgs a) { SendRequest(StringTable.LeaderboardUpgradeType(), 1, StringTable.GetString31()); }

        private void OnHistoryClearClick(object? s, EventArgs a) { SendRequest(StringTable.LeaderboardUpgradeType(), 2, StringTable.GetString31()); }

        private void OnHistoryRefreshClick(object? s, EventArgs a) { SendRequest(StringTable.LeaderboardUpgradeType(), 3, StringTable.GetString31()); }

        private void OnHistoryPrevClick(object? s, EventArgs a) { SendRequest(StringTable.LeaderboardUpgradeType(), 4, StringTable.GetString31()); }

        /// <summary>
        /// Fills the macro list from the loaded scripts. Save waits for an edit.
        /// </summary>
        private void RefreshMacros()
        {
             macroCombo.Items.Clear();
             foreach (ScriptRecord script in Scripts)
                 macroCombo.Items.Add(script.GetName());
             if (macroCombo.Items.Count > 0) macroCombo.SelectedIndex = 0;
             macroCountLabel.Text = $"{StringTable.GetString2983()}{Scripts.Count}{StringTable.GetString1346()}";
             macroSaveButton.Enabled = false;
        }

        // The selected macro runs on the chosen target.
        private void OnMacroRunClick(object? s, EventArgs a)
        {
             ScriptRecord macro = SelectedMacro();
             if (macro != null) SendRequest(StringTable.LeaderboardMacroRunType(), macro.GetCode(), ((targetCombo.SelectedItem as EntryRecord)?.GetNumber() ?? 0).ToString());
        }

        private void OnMacroAddClick(object? s, EventArgs a)
        {
             string name = MessageDialog.PromptInput(StringTable.LeaderboardMacroNamePromptText(), StringTable.nyv(), StringTable.GetString31());
             if (!string.IsNullOrWhiteSpace(name)) SendRequest(StringTable.LeaderboardMacroAddType(), 0, name.Trim());
        }

        // Edit takes the new name of the selected macro; Save sends it.
        private void OnMacroEditClick(object? s, EventArgs a)
        {
             ScriptRecord macro = SelectedMacro();
             if (macro == null) return;
             string name = MessageDialog.PromptInput(StringTable.LeaderboardMacroNamePromptText(), StringTable.nyw(), macro.GetName());
             if (string.IsNullOrWhiteSpace(name)) return;
             macroNameLabel.Text = name.Trim();
             macroSaveButton.Enabled = true;
        }

        private void OnMacroSaveClick(object? s, EventArgs a)
        {
             ScriptRecord macro = SelectedMacro();
             if (macro == null) return;
             SendRequest(StringTable.LeaderboardMacroSaveType(), macro.GetCode(), macroNameLabel.Text);
             macroSaveButton.Enabled = false;
        }

        private void OnMacroDeleteClick(object? s, EventArgs a)
        {
             ScriptRecord macro = SelectedMacro();
             if (macro == null) return;
             if (MessageDialog.ShowConfirm(StringTable.LeaderboardMacroDeleteConfirmText(), StringTable.nyx()) == DialogResult.Yes)
                 SendRequest(StringTable.LeaderboardMacroDeleteType(), macro.GetCode(), macro.GetName());
        }

        /// <summary>
        /// Holds one profile's settings, with every field readable and writable through a plain
        /// property and no checks on the values set.
        /// </summary>
        public class ProfileData
        {
            private int priority = 0;
            private string title = StringTable.GetString31();
            private string label = StringTable.GetString31();
            private string caption = StringTable.GetString31();
            private int slots = 0;
            private int rank = 0;
            private int tier = 0;
            
            private long minBytes = 0;
            private long maxBytes = 0;
            private long startBytes = 0;
            private long endBytes = 0;

            private string description = StringTable.GetString31();
            private string notes = StringTable.GetString31();

            private int weight = 0;
            private long cap = 0;
            private int depth = 0;

            private long budget = 0;
            private long reserve = 0;
            private int limit = 0;

            public int Priority { get => priority; set => priority = value; }
            public string Title { get => title; set => title = value; }
            public string Label { get => label; set => label = value; }
            public string Caption { get => caption; set => caption = value; }
            
            public int Slots { get => slots; set => slots = value; }
            public int Rank { get => rank; set => rank = value; }
            public int Tier { get => tier; set => tier = value; }

            public long MinBytes { get => minBytes; set => minBytes = value; }
            public long MaxBytes { get => maxBytes; set => maxBytes = value; }
            public long StartBytes { get => startBytes; set => startBytes = value; }
            public long EndBytes { get => endBytes; set => endBytes = value; }
            
            public string Description { get => description; set => description = value; }
            public string Notes { get => notes; set => notes = value; }
            public int Weight { get => weight; set => weight = value; }

            public long Cap { get => cap; set => cap = value; }
            public int Depth { get => depth; set => depth = value; }
            public long Budget { get => budget; set => budget = value; }
            public long Reserve { get => reserve; set => reserve = value; }
            public int Limit { get => limit; set => limit = value; }
            
            private List<App.Common.EntryRecord> entries = new List<App.Common.EntryRecord>();
            /// <summary>
            /// The setter replaces the list outright and allows null, so code that reads Entries,
            /// Rules or Groups cannot assume a non-null list after it has been assigned.
            /// </summary>
            public List<App.Common.EntryRecord> Entries { get => entries; set => entries = value; }
            private List<Rating> rules = new List<Rating>();
            public List<Rating> Rules { get => rules; set => rules = value; }
            private List<Group> groups = new List<Group>();
            public List<Group> Groups { get => groups; set => groups = value; }

            private double ratio = 3.0;
            public double Ratio { get => ratio; set => ratio = value; }
            private int minimum = 1;
            public int Minimum { get => minimum; set => minimum = value; }
            private int threshold = 500;
            public int Threshold { get => threshold; set => threshold = value; }

            private int window = 0;
            public int Window { get => window; set => window = value; }
            private int timeout = 2000;
            public int Timeout { get => timeout; set => timeout = value; }
            private int batch = 200;
            public int Batch { get => batch; set => batch = value; }
            private int retries = 0;
            public int Retries { get => retries; set => retries = value; }
            private int quota = 1000;
            public int Quota { get => quota; set => quota = value; }
            private int factor = 3;
            public int Factor { get => factor; set => factor = value; }
            private int spacing = 10;
            public int Spacing { get => spacing; set => spacing = value; }
            private int margin = 50;
            public int Margin { get => margin; set => margin = value; }
            private bool enabled = false;
            public bool Enabled { get => enabled; set => enabled = value; }
            private string path = StringTable.GetString31();
            public string Path { get => path; set => path = value; }

            private int mode = 0;
            public int Mode { get => mode; set => mode = value; }
            
            private bool verbose = true;
            public bool Verbose { get => verbose; set => verbose = value; }
            private long interval = 0;
            public long Interval { get => interval; set => interval = value; }
            private string source = StringTable.GetDefaultSourceName();
            public string Source { get => source; set => source = value; }

            private int offset = 0;
            public int Offset { get => offset; set => offset = value; }
            private int level = 0;
            public int Level { get => level; set => level = value; }

            /// <summary>
            /// Tiers 1, 2 and 3 each have their own label; any other value, including 0, falls back
            /// to the no-tier label.
            /// </summary>
            public string TierLabel
            {
                get
                {
                     switch(Tier)
                     {
                         case 1: return StringTable.GetTierOneName();
                         case 2: return StringTable.GetTierTwoName();
                         case 3: return StringTable.LoadString3471();
                         default: return StringTable.GetNoTierName();
                     }
                }
            }
            
            /// <summary>
            /// Only tiers 1 and 2 count as limited, so tier 3 has a label but no limit.
            /// </summary>
            public bool HasTierLimit => Tier == 1 || Tier == 2;

            // The shop tab (LeaderboardView.Tabs.cs) reads the title and the margin by these names.
            public string Name() => Title;
            public int Points() => Margin;
        }
        
        /// <summary>
        /// Holds one rating entry; Ceiling and Floor both start at 100, and all other numbers start
        /// at zero.
        /// </summary>
        public class Rating
        {
             private int code;
             public int Code { get => code; set => code = value; }
             private string name = StringTable.GetString31();
             public string Name { get => name; set => name = value; }
             private int grade;
             public int Grade { get => grade; set => grade = value; }
             private long amount;
             public long Amount { get => amount; set => amount = value; }

             private int step;
             public int Step { get => step; set => step = value; }
             private int stage;
             public int Stage { get => stage; set => stage = value; }
             private int phase;
             public int Phase { get => phase; set => phase = value; }
             private int score;
             public int Score { get => score; set => score = value; }
             
             private int bonus;
             public int Bonus { get => bonus; set => bonus = value; }
             private int penalty;
             public int Penalty { get => penalty; set => penalty = value; }
             private int cost;
             public int Cost { get => cost; set => cost = value; }
             private int reward;
             public int Reward { get => reward; set => reward = value; }
             private int kind;
             public int Kind { get => kind; set => kind = value; }
             private int variant;
             public int Variant { get => variant; set => variant = value; }
             private int rounds;
             public int Rounds { get => rounds; set => rounds = value; }
             private int ceiling = 100;
             public int Ceiling { get => ceiling; set => ceiling = value; }
             private int floor = 100;
             public int Floor { get => floor; set => floor = value; }
             private string summary = StringTable.GetString31();
             public string Summary { get => summary; set => summary = value; }

             private int sequence;
             public int Sequence { get => sequence; set => sequence = value; }
             private bool isActive;
             public bool IsActive { get => isActive; set => isActive = value; }
             private int extra;
             public int Extra { get => extra; set => extra = value; }

             public string ScoreLabel
             {
                 get
                 {
                     int v = Ceiling;
                     // Ceiling is split into four bands: 80 or more, 50 to 79, 20 to 49, and below
                     // 20. For example, 100 gives the top band and 35 gives the third.
                     return v >= 80 ? StringTable.LoadString3472() : v >= 50 ? StringTable.GetMediumLabel() : v >= 20 ? StringTable.LoadString3473() : StringTable.LoadString3474();
                 }
             }
             public string KindName
             {
                 get
                 {
                     // Kinds 1 to 6 map to fixed labels, and any other value, including 0, maps to
                     // the fallback label.
                     switch(Kind) {
                         case 1: return StringTable.GetKindLabel1();
                         case 2: return StringTable.GetKindLabel2();
                         case 3: return StringTable.GetKindLabel3();
                         case 4: return StringTable.GetKindLabel4();
                         case 5: return StringTable.GetKindLabel5();
                         case 6: return StringTable.LoadString3475();
                         default: return StringTable.LoadString3476();
                     }
                 }
             }
             public string StageName
             {
                 get
                 {
                     switch(Stage) {
                         // Stage 1 reuses the label for kind 1; stages 2 to 6 have their own
                         // labels, and any other stage gets the fallback.
                         case 1: return StringTable.GetKindLabel1();
                         case 2: return StringTable.LoadString3477();
                         case 3: return StringTable.LoadString3478();
                         case 4: return StringTable.LoadString3479();
                         case 5: return StringTable.LoadString3480();
                         case 6: return StringTable.LoadString3481();
                         default: return StringTable.LoadString3482();
                     }
                 }
             }
        }
        
        public partial class EventRecord
        {
             private int index;
             /// <summary>
             /// Key exposes index read-only; nothing shown ever assigns index, so it stays at 0
             /// unless another part of this partial class sets it.
             /// </summary>
             public int Key => index;
             private int kind;
             private long timestamp;
             private int ordinal;
             private long duration;
             private int limit;
             private int phase;
             private int shift;
             private int ratio;
             private int level;
             private int cost;
             private int limit2;
        }
    }
}
