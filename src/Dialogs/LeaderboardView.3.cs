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
             private int gap;
             private int cost;
             private int limit2;
        }
    }
}
