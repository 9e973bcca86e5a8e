/*
 * A WinForms panel that is filled from JSON replies and sends its requests through GameActions.
 * Requests go out when the form becomes visible, when some tabs are selected, and after a
 * successful action. Each public Load method parses one reply into the record lists or settings
 * and then rebuilds its tab. The Display tab's selling controls work from selectedCounts, which
 * maps an item id to a quantity and is totalled against Pages by each item's Previous value. When
 * the user closes the form or presses Esc, it is hidden rather than disposed, so its lists and
 * selection carry over to the next showing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Overlay;

namespace Dialogs
{
    public partial class LeaderboardView : BaseForm
    {
        /// <summary>
        /// Switches the selling controls on the Display tab. RefreshVisibility shows or hides them
        /// from this flag, and UpdateTotals fills in totals only while it is true.
        /// </summary>
        private bool active;
        private CheckBox enableBox;
        private Label statusLabel;
        private Button applyButton;
        private Button resetButton;
        /// <summary>
        /// Holds the flag read by the last LoadProfile call, not whether the form is on screen.
        /// When it is false, the profile is dropped and the loading panel is shown.
        /// </summary>
        private bool shown;
        private ProfileData profile;
        private App.Common.EntryRecord entryItem;
        private ItemData pageItem;
        /// <summary>
        /// The tool chosen on the Tools tab, or null when none is chosen. RebuildTools finds it
        /// again by id after each reload, and UpdateTotals is not involved; only the tool buttons
        /// and labels depend on it.
        /// </summary>
        private GroupRecord zoneItem;
        private System.ComponentModel.IContainer components;
        private TabControl tabs;
        private TabPage pageGeneral;
        private TabPage pageAdvanced;
        private TabPage pageDisplay;
        private TabPage pageLogs;
        private Panel loadingPanel;
        private Panel contentPanel;
        private Label titleLabel;
        private Label nameLabel;
        private Label valueLabel;
        private Label infoLabel;
        private Label hintLabel;
        private Label noteLabel;
        private Label captionLabel;
        private Label detailLabel;
        private Label prefixLabel;
        private Label suffixLabel;
        private Label messageLabel;
        private ListView itemList;
        private TextBox searchBox;
        private ComboBox sortCombo;
        private TextBox filterBox;
        private Button addButton;
        private Button removeButton;
        private Button moveButton;
        private NumericUpDown limitInput;
        private Button setLimitButton;
        private TextBox nameBox;
        private Button browseButton;
        private TextBox pathBox;
        private Button openButton;
        private FlowLayoutPanel panelHost;
        private Panel editorPanel;
        private TextBox idLabel;
        private Button saveButton;
        private Button cancelButton;
        private Label fieldLabel;
        private Label valueHint;
        private Label unitLabel;
        private ComboBox categoryCombo;
        private Button refreshButton;
        private FlowLayoutPanel selectionRow;
        private NumericUpDown amountInput;
        private Button applyAmountButton;
        private Label totalLabel;
        private Panel summaryPanel;
        private Label summaryLabel;
        private Label countLabel;
        private ListView pagesList;
        private ListView selectedList;
        private Button moveUpButton;
        private Button moveDownButton;
        private Button sortButton;
        private Button clearButton;
        private Button exportButton;
        private Button importButton;
        private Button undoButton;
        private Button redoButton;
        private TabPage pageTools;
        private FlowLayoutPanel toolRow;
        private Panel toolPanel;
        private Label toolTitle;
        private Label toolSubtitle;
        private Label toolStatus;
        private Label toolHint;
        private Label toolDetail;
        private Label toolNote;
        private Button runButton;
        private Button stopButton;
        private TabPage pageMacros;
        private ComboBox macroCombo;
        private ComboBox targetCombo;
        private Label macroLabel;
        private Button macroRunButton;
        private Label macroStatus;
        private Button macroAddButton;
        private Button macroEditButton;
        private Button macroDeleteButton;
        private Label macroNameLabel;
        private Label macroCountLabel;
        private Button macroSaveButton;
        private Label macroTitle;
        private Label macroSubtitle;
        private Label macroHint;
        private Label macroDetail;
        private Label macroNote;
        private Label macroValue;
        private Label macroUnit;
        private TextBox macroNameBox;
        private NumericUpDown macroDelayInput;
        private Label macroDelayLabel;
        private Button macroStartButton;
        private Button macroStopButton;
        private TabPage pageHistory;
        private Label historyTitle;
        private Label historySubtitle;
        private Button historyExportButton;
        private Label historyDate;
        private Label historyTime;
        private Button historyClearButton;
        private Label historyStatus;
        private Label historyCount;
        private Button historyRefreshButton;
        private Label historyTotal;
        private Label historyNote;
        private Button historyPrevButton;
        private Button historyNextButton;
        private Button historyFirstButton;
        private Button historyLastButton;
        /// <summary>
        /// Maps an item id to the quantity chosen for it. Ids are looked up in Pages when
        /// totalling, and an id that is no longer in Pages adds nothing to the quantity or the
        /// cost.
        /// </summary>
        private Dictionary<int, int> selectedCounts = new Dictionary<int, int>();
        /// <summary>
        /// The Load methods clear and refill these lists in place, so a list obtained through its
        /// public property keeps showing the latest reply.
        /// </summary>
        private List<ItemData> pageItems = new List<ItemData>();
        private List<EventRecord> listingItems = new List<EventRecord>();
        private List<ScriptRecord> scriptItems = new List<ScriptRecord>();
        private List<GroupRecord> zoneItems = new List<GroupRecord>();
        private List<EntryRecord> filterItems = new List<EntryRecord>();
        /// <summary>
        /// LoadDefaults and LoadFlags replace these objects only after every field has been read,
        /// so a reply that fails to parse leaves the previous values in place.
        /// </summary>
        private DefaultValues defaults = new DefaultValues();
        private FlagRecord options = new FlagRecord();

        public LeaderboardView()
        {
            // BuildControls adds controls to pageDisplay and contentPanel, so those must already
            // exist when it runs, after the layout and the dark theme.
            BuildLayout();
            WindowDarkMode.ApplyDarkMode(this);
            // With KeyPreview set, the form sees key presses before the focused child control
            // does, so Esc reaches OnKeyDown wherever the focus is.
            this.KeyPreview = true;
            this.KeyDown += OnKeyDown;
            this.FormClosing += OnFormClosing;
            BuildControls();
        }

        /// <summary>
        /// The status label, apply button and reset button start hidden and appear together only
        /// while active is true. Apply leads to the sell confirmation in OnSaveClick.
        /// </summary>
        private void BuildControls()
        {
            enableBox = new CheckBox { Text = StringTable.GetString2858(), Font = new System.Drawing.Font(StringTable.GetString101(), 9F, FontStyle.Bold), ForeColor = Color.FromArgb(220, 140, 40), Location = new Point(450, 215), Size = new Size(175, 22), BackColor = Color.FromArgb(35, 35, 50) };
            enableBox.CheckedChanged += OnCheckChanged;
            pageDisplay.Controls.Add(enableBox);

            statusLabel = new Label { Text = StringTable.GetString2859(), Font = new System.Drawing.Font(StringTable.GetString101(), 9F), ForeColor = Color.White, Location = new Point(450, 240), Size = new Size(175, 18), BackColor = Color.FromArgb(35, 35, 50), Visible = false };
            pageDisplay.Controls.Add(statusLabel);

            applyButton = new Button { Text = StringTable.GetString2860(), Location = new Point(462, 263), Size = new Size(150, 32), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(180, 110, 40), ForeColor = Color.White, Font = new System.Drawing.Font(StringTable.GetString101(), 10, FontStyle.Bold), Visible = false };
            applyButton.FlatAppearance.BorderColor = Color.FromArgb(220, 140, 40);
            applyButton.Click += OnSaveClick;
            pageDisplay.Controls.Add(applyButton);

            resetButton = new Button { Text = StringTable.GetString2861(), Location = new Point(462, 300), Size = new Size(150, 26), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(60, 60, 70), ForeColor = Color.White, Font = new System.Drawing.Font(StringTable.GetString101(), 9F), Visible = false };
            resetButton.FlatAppearance.BorderColor = Color.FromArgb(90, 90, 100);
            resetButton.Click += OnRefreshClick;
            pageDisplay.Controls.Add(resetButton);

            // Anchored top-right so the button stays at the right edge when contentPanel is
            // resized. BringToFront keeps it above any sibling that overlaps it.
            Button btnClear = new Button { Text = StringTable.GetString2862(), Location = new Point(440, 15), Size = new Size(125, 28), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(60, 130, 90), ForeColor = Color.White, Font = new System.Drawing.Font(StringTable.GetString101(), 9, FontStyle.Bold), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            btnClear.FlatAppearance.BorderColor = Color.FromArgb(80, 170, 110);
            btnClear.Click += OnCloseClick;
            contentPanel.Controls.Add(btnClear);
            btnClear.BringToFront();
        }

        /// <summary>
        /// The three selling controls follow active as a group. Totals are then recomputed so the
        /// label is not stale when it appears.
        /// </summary>
        private void RefreshVisibility()
        {
            statusLabel.Visible = active;
            applyButton.Visible = active;
            resetButton.Visible = active;
            UpdateTotals();
        }

        private void UpdateTotals()
        {
            // While inactive or with nothing selected, the label goes back to its default text and
            // no totals are computed.
            if (!active || selectedCounts.Count == 0) { statusLabel.Text = StringTable.GetString2859(); return; }
            long cost = 0;
            int qty = 0;
            // For example, with {7: 3, 9: 2}, item 7 at Previous 100 and item 9 at Previous 50,
            // cost is 300 + 100 = 400 and qty is 5. The count at the start of the label is
            // selectedCounts.Count (2), which also counts ids that are missing from Pages.
            foreach (KeyValuePair<int, int> kv in selectedCounts)
            {
                var it = Pages.FirstOrDefault(x => x.Id == kv.Key);
                // Previous is a long, so the product and the running cost are computed in long
                // arithmetic.
                if (it != null) { cost += it.Previous * kv.Value; qty += kv.Value; }
            }
            statusLabel.Text = $"{selectedCounts.Count}{StringTable.GetString2863()}{qty}{StringTable.GetString2864()}{cost.ToString(StringTable.GetString758())}{StringTable.GetString1344()}";
        }

        /// <summary>
        /// Empties the selection and refreshes the status label. OnSaveClick calls it once the sell
        /// request has been sent.
        /// </summary>
        private void ResetSelection()
        {
            ClearSelectionFlags();
            UpdateTotals();
        }

        /// <summary>
        /// Every ItemCard in selectionRow goes back to unflagged with a badge count of 1. Controls
        /// of other types in the row are left alone.
        /// </summary>
        private void ClearSelectionFlags()
        {
            selectedCounts.Clear();
            foreach (Control c in selectionRow.Controls)
                if (c is ItemCard card) { card.IsFlagged = false; card.BadgeCount = 1; }
        }

        /// <summary>
        /// Computes the same totals as UpdateTotals and adds one summary line per item found. It
        /// asks for confirmation, sends a single bulk request, and then clears the selection
        /// straight away, without waiting for ShowResult.
        /// </summary>
        private void OnSaveClick(object sender, EventArgs e)
        {
            // Nothing is selected, so only a message is shown and no request is sent.
            if (selectedCounts.Count == 0) { MessageDialog.ShowMessage(StringTable.GetString2865(), StringTable.GetString529()); return; }
            long cost = 0; int qty = 0;
            var summaryLines = new StringBuilder();
            foreach (KeyValuePair<int, int> kv in selectedCounts)
            {
                ItemData it = Pages.FirstOrDefault(x => x.Id == kv.Key);
                if (it != null)
                {
                    // The line total for one item, for example 3 × 100 = 300, is added to the
                    // grand total and also printed in that item's summary line.
                    long lineTotal = it.Previous * kv.Value;
                    cost += lineTotal; qty += kv.Value;
                    summaryLines.AppendLine($"{StringTable.GetString2866()}{it.Title}{StringTable.GetString2867()}{kv.Value}{StringTable.GetString665()}{lineTotal.ToString(StringTable.GetString758())}{StringTable.GetString2868()}");
                }
            }

            // Any answer other than Yes returns here and keeps the selection as it was.
            if (MessageDialog.ShowConfirm(
                    $"{selectedCounts.Count}{StringTable.GetString2863()}{qty}{StringTable.GetString2869()}{summaryLines}{StringTable.GetString2870()}{cost.ToString(StringTable.GetString758())}{StringTable.GetString1344()}",
                    StringTable.GetString848()) != DialogResult.Yes) return;

            // The request list comes from selectedCounts in dictionary order, as pairs named
            // skillId and quantity. It is not built from the lines shown in the confirmation.
            var toSell = selectedCounts.Select(kv => (skillId: kv.Key, quantity: kv.Value)).ToList();
            // Without a loaded profile, the priority sent is 0.
            GameActions.RequestSellBulk(Profile?.Priority ?? 0, toSell);
            ResetSelection();
        }

        /// <summary>
        /// Only UserClosing is cancelled. Other reasons, such as the application exiting or Windows
        /// shutting down, still close the form normally.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // X button (or alt+F4 etc.) hides the panel rather than disposing it.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancelling keeps the form and its state alive. Hiding it raises
                // OnVisibleChanged, which requests nothing because the form is no longer visible.
                e.Cancel = true;
                this.Visible = false;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Esc hides the window instead of closing it.
            if (e.KeyCode == Keys.Escape)
            {
                // Hiding here does not set e.Handled, so the key press still goes on to the
                // focused control.
                this.Visible = false;
            }
        }

        public bool IsShown()
        {
            return shown;
        }

        private void SetShown(bool value)
        {
            shown = value;
        }

        public ProfileData Profile
        {
            get { return profile; }
            private set { profile = value; }
        }

        public List<ItemData> Pages
        {
            get { return pageItems; }
            private set { pageItems = value; }
        }

        public List<EventRecord> Listings
        {
            get { return listingItems; }
            private set { listingItems = value; }
        }

        public List<ScriptRecord> Scripts
        {
            get { return scriptItems; }
            private set { scriptItems = value; }
        }

        public List<GroupRecord> Zones
        {
            get { return zoneItems; }
            private set { zoneItems = value; }
        }

        /// <summary>
        /// Requests data once on load. Tab changes are listened to only from this point, so
        /// selecting a tab earlier sends no request.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            RequestRefresh();
            tabs.SelectedIndexChanged += OnTabChanged;
        }

        /// <summary>
        /// General, Logs and History each request a full refresh. Tools asks only for tool state
        /// and needs a profile for its priority. Macros redraws from lists already held, and
        /// Display requests nothing, so the current selection survives.
        /// </summary>
        private void OnTabChanged(object sender, EventArgs e)
        {
            if (tabs.SelectedTab == pageGeneral)
            {
                RequestRefresh();
            }
            else if (tabs.SelectedTab == pageDisplay)
            {
            }
            else if (tabs.SelectedTab == pageLogs)
            {
                RequestRefresh();
            }
            else if (tabs.SelectedTab == pageTools)
            {
                // Without a profile there is no priority to send, so the Tools tab keeps whatever
                // it last showed.
                if (Profile != null)
                    GameActions.RequestToolState(Profile.Priority);
            }
            else if (tabs.SelectedTab == pageHistory)
            {
                RequestRefresh();
            }
            else if (tabs.SelectedTab == pageMacros)
            {
                RefreshMacros();
            }
        }

        /// <summary>
        /// Each time the form becomes visible, a fresh refresh is requested. Hiding the form
        /// requests nothing.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (this.Visible)
                RequestRefresh();
        }

        /// <summary>
        /// Only sends the request. The data arrives later through the public Load methods.
        /// </summary>
        public void RequestRefresh()
        {
            GameActions.RequestRefresh();
        }

        /// <summary>
        /// Reads the shown flag first, then the data object, then the entries, rules and groups
        /// arrays. Any exception, such as a property of the wrong JSON type or an array value that
        /// is not an array, is caught and reported.
        /// </summary>
        public void LoadProfile(JsonElement root)
        {
            try
            {
                // A missing flag counts as false. GetBoolean throws if the value is not a JSON
                // true or false, and that lands in the catch below.
                SetShown(root.TryGetProperty(StringTable.GetString2871(), out JsonElement shownElement) && shownElement.GetBoolean());
                if (!IsShown())
                {
                    // The profile is dropped, but Pages and the other lists are kept, and only the
                    // loading panel shows.
                    Profile = null;
                    ShowLoading();
                    return;
                }
                // The flag is true but there is no data object. The loading panel is shown, and
                // Profile keeps the value from the previous load.
                if (!root.TryGetProperty(StringTable.GetString1520(), out JsonElement data))
                {
                    ShowLoading();
                    return;
                }

                // Every field is read with the helpers below, so a missing key yields 0 or the
                // fallback string rather than an error.
                var loaded = new ProfileData();
                loaded.Priority = ReadInt(data, StringTable.GetString2387());
                loaded.Title = ReadString(data, StringTable.GetString965());
                loaded.Label = ReadString(data, StringTable.GetString2872());
                loaded.Caption = ReadString(data, StringTable.GetString876());
                loaded.Slots = ReadInt(data, StringTable.GetString999());
                loaded.Rank = ReadInt(data, StringTable.GetString1000());
                loaded.Tier = ReadInt(data, StringTable.GetString966());
                loaded.MinBytes = ReadLong(data, StringTable.GetString2873());
                loaded.MaxBytes = ReadLong(data, StringTable.GetString2874());
                loaded.StartBytes = ReadLong(data, StringTable.GetString2875());
                loaded.EndBytes = ReadLong(data, StringTable.GetString2876());
                loaded.Description = ReadString(data, StringTable.GetString2877());
                loaded.Notes = ReadString(data, StringTable.GetString2878());
                loaded.Weight = ReadInt(data, StringTable.GetString2879());
                loaded.Cap = ReadLong(data, StringTable.GetString2880());
                loaded.Depth = ReadInt(data, StringTable.GetString2881());
                loaded.Budget = ReadLong(data, StringTable.GetString2882());
                loaded.Reserve = ReadLong(data, StringTable.GetString2883());
                loaded.Limit = ReadInt(data, StringTable.GetString2884());
                loaded.Ratio = ReadDouble(data, StringTable.GetString2885());
                loaded.Minimum = ReadInt(data, StringTable.GetString2886());
                loaded.Threshold = ReadInt(data, StringTable.GetString2887());
                loaded.Window = ReadInt(data, StringTable.GetString2888());
                loaded.Timeout = ReadInt(data, StringTable.GetString2889());
                loaded.Batch = ReadInt(data, StringTable.GetString2890());
                loaded.Retries = ReadInt(data, StringTable.GetString2891());
                loaded.Quota = ReadInt(data, StringTable.GetString2892());
                loaded.Factor = ReadInt(data, StringTable.GetString2893());
                loaded.Spacing = ReadInt(data, StringTable.GetString2894());
                loaded.Margin = ReadInt(data, StringTable.GetString2895());
                // A missing key makes Enabled false.
                loaded.Enabled = data.TryGetProperty(StringTable.GetString2896(), out JsonElement enabledElement) && enabledElement.GetBoolean();
                loaded.Path = ReadString(data, StringTable.GetString2897());
                loaded.Mode = ReadInt(data, StringTable.GetString2898());
                // The opposite default to Enabled: a missing key makes Verbose true, and only an
                // explicit false turns it off.
                loaded.Verbose = !data.TryGetProperty(StringTable.GetString2899(), out JsonElement verboseElement) || verboseElement.GetBoolean();
                loaded.Interval = ReadLong(data, StringTable.GetString2900());
                loaded.Source = ReadString(data, StringTable.GetString2901());
                loaded.Offset = ReadInt(data, StringTable.GetString2902());
                loaded.Level = ReadInt(data, StringTable.GetString2903());
                loaded.Entries = new List<App.Common.EntryRecord>();
                loaded.Rules = new List<Rating>();
                // Profile is assigned before the arrays are parsed. If a later step throws,
                // Profile keeps the records added so far and ShowContent is never reached.
                Profile = loaded;

                // EnumerateArray throws if the value is not a JSON array, and that error goes to
                // the catch below.
                if (data.TryGetProperty(StringTable.GetString2904(), out JsonElement entries))
                {
                    foreach (JsonElement entry in entries.EnumerateArray())
                    {
                        var record = new App.Common.EntryRecord();
                        record.Id = ReadInt(entry, StringTable.GetString2387());
                        record.Key = ReadString(entry, StringTable.GetString2905());
                        record.Title = ReadString(entry, StringTable.GetString860());
                        record.Previous = ReadLong(entry, StringTable.GetString2906());
                        record.Latest = ReadLong(entry, StringTable.GetString2907());
                        record.Rank = ReadInt(entry, StringTable.GetString2908());
                        record.Level = ReadInt(entry, StringTable.GetString2909());
                        record.Count = ReadInt(entry, StringTable.GetString2910());
                        record.Stage = ReadInt(entry, StringTable.GetString2911());
                        record.Score = ReadLong(entry, StringTable.GetString2912());
                        record.Ratio = ReadDouble(entry, StringTable.GetString2913());
                        record.Hours = ReadInt(entry, StringTable.GetString2914());
                        record.Category = ReadString(entry, StringTable.GetString2915());
                        record.Streak = ReadInt(entry, StringTable.GetString2916());
                        record.Note = ReadString(entry, StringTable.GetString2917());
                        Profile.Entries.Add(record);
                    }
                }

                // The rules are read under the same key that LoadListings uses for its array.
                if (data.TryGetProperty(StringTable.GetString2918(), out JsonElement rules))
                {
                    foreach (JsonElement rule in rules.EnumerateArray())
                    {
                        var rating = new Rating();
                        rating.Code = ReadInt(rule, StringTable.GetString2387());
                        rating.Name = ReadString(rule, StringTable.GetString2919());
                        rating.Grade = ReadInt(rule, StringTable.GetString2920());
                        rating.Amount = ReadLong(rule, StringTable.GetString2880());
                        rating.Step = ReadInt(rule, StringTable.GetString2921());
                        rating.Stage = ReadInt(rule, StringTable.GetString2922());
                        rating.Phase = ReadInt(rule, StringTable.GetString2923());
                        rating.Score = ReadInt(rule, StringTable.GetString2924());
                        rating.Bonus = ReadInt(rule, StringTable.GetString2925());
                        rating.Penalty = ReadInt(rule, StringTable.GetString2926());
                        rating.Cost = ReadInt(rule, StringTable.GetString2927());
                        rating.Reward = ReadInt(rule, StringTable.GetString2928());
                        rating.Kind = ReadInt(rule, StringTable.GetString2929());
                        rating.Variant = ReadInt(rule, StringTable.GetString999());
                        rating.Rounds = ReadInt(rule, StringTable.GetString1000());
                        rating.Ceiling = ReadInt(rule, StringTable.GetString1933());
                        rating.Floor = ReadInt(rule, StringTable.GetString2930());
                        rating.Summary = ReadString(rule, StringTable.GetString2931());
                        rating.Sequence = ReadInt(rule, StringTable.GetString2932());
                        rating.IsActive = rule.TryGetProperty(StringTable.GetString2933(), out JsonElement activeElement) && activeElement.GetBoolean();
                        rating.Extra = ReadInt(rule, StringTable.GetString2934());
                        Profile.Rules.Add(rating);
                    }
                }

                // Groups is replaced even when the key is missing, so from this point it is an
                // empty list rather than null.
                Profile.Groups = new List<Group>();
                if (data.TryGetProperty(StringTable.GetString2935(), out JsonElement groups))
                {
                    foreach (JsonElement groupElement in groups.EnumerateArray())
                    {
                        var group = new Group();
                        group.SetRow(ReadInt(groupElement, StringTable.GetString2387()));
                        group.SetKey(ReadString(groupElement, StringTable.GetString860()));
                        group.SetDescription(ReadString(groupElement, StringTable.GetString2905()));
                        group.SetColumn(ReadInt(groupElement, StringTable.GetString979()));
                        group.SetTag(ReadString(groupElement, StringTable.GetString2936()));
                        group.SetQuantity(ReadInt(groupElement, StringTable.GetString2937()));
                        Profile.Groups.Add(group);
                    }
                }

                // The content panel appears only after all three arrays have been parsed without
                // error.
                ShowContent();
                RefreshDisplay();
            }
            catch (Exception ex)
            {
                // The message prefix is followed by the exception text. Any state changed before
                // the failure is kept.
                MessageDialog.ShowMessage(StringTable.GetString2938() + ex.Message, StringTable.GetString773());
            }
        }

        /// <summary>
        /// A missing property or a JSON null gives the fallback string. A number or any other
        /// non-string value makes GetString throw, and the caller's catch reports it.
        /// </summary>
        private static string ReadString(JsonElement element, string name)
        {
            if (!element.TryGetProperty(name, out JsonElement value))
                return StringTable.GetString31();
            return value.GetString() ?? StringTable.GetString31();
        }

        /// <summary>
        /// A JSON number is read with GetInt32, which throws when the number has a fraction or does
        /// not fit in an int; for example, 4.5 throws. A string goes through int.TryParse, so "42"
        /// gives 42 and "4.5" gives 0. A missing key or any other kind gives 0.
        /// </summary>
        private static int ReadInt(JsonElement element, string name)
        {
            if (element.TryGetProperty(name, out JsonElement value))
            {
                if (value.ValueKind == JsonValueKind.Number)
                    return value.GetInt32();
                if (value.ValueKind == JsonValueKind.String && int.TryParse(value.GetString(), out int parsed))
                    return parsed;
            }
            return 0;
        }

        /// <summary>
        /// Follows the same rules as ReadInt but over the long range. A numeric string that does
        /// not fit gives 0, while a JSON number that does not fit throws.
        /// </summary>
        private static long ReadLong(JsonElement element, string name)
        {
            if (element.TryGetProperty(name, out JsonElement value))
            {
                if (value.ValueKind == JsonValueKind.Number)
                    return value.GetInt64();
                if (value.ValueKind == JsonValueKind.String && long.TryParse(value.GetString(), out long parsed))
                    return parsed;
            }
            return 0L;
        }

        /// <summary>
        /// String values are parsed with double.TryParse, which uses the current culture's number
        /// format, so the decimal separator it expects follows that culture.
        /// </summary>
        private static double ReadDouble(JsonElement element, string name)
        {
            if (element.TryGetProperty(name, out JsonElement value))
            {
                if (value.ValueKind == JsonValueKind.Number)
                    return value.GetDouble();
                if (value.ValueKind == JsonValueKind.String && double.TryParse(value.GetString(), out double parsed))
                    return parsed;
            }
            return 0d;
        }

        /// <summary>
        /// Fills Scripts, which the Macros tab is redrawn from. If parsing throws part way through,
        /// Scripts keeps the partial list and RefreshMacros is not called.
        /// </summary>
        public void LoadZones(JsonElement root)
        {
            try
            {
                Scripts.Clear();
                if (root.TryGetProperty(StringTable.GetString2939(), out JsonElement items))
                {
                    foreach (JsonElement item in items.EnumerateArray())
                    {
                        var record = new ScriptRecord();
                        record.SetCode(ReadInt(item, StringTable.GetString2387()));
                        record.SetName(ReadString(item, StringTable.GetString876()));
                        record.SetSize(ReadInt(item, StringTable.GetString999()));
                        record.SetOffset(ReadInt(item, StringTable.GetString1000()));
                        record.SetLabel(ReadString(item, StringTable.GetString2872()));
                        record.SetTicks(ReadLong(item, StringTable.GetString2940()));
                        Scripts.Add(record);
                    }
                }
                RefreshMacros();
            }
            catch (Exception ex)
            {
                MessageDialog.ShowMessage(StringTable.GetString2941() + ex.Message, StringTable.GetString773());
            }
        }

        public void LoadCategories(JsonElement root)
        {
            try
            {
                // The fixed first entry keeps index 0 valid, so selecting it further down cannot
                // fail even when the reply has no categories.
                categoryCombo.Items.Clear();
                categoryCombo.Items.Add(StringTable.GetString2254());
                if (root.TryGetProperty(StringTable.GetString2942(), out JsonElement items))
                {
                    foreach (JsonElement item in items.EnumerateArray())
                    {
                        // GetString throws for an element that is not a string or null. Null and
                        // empty entries are skipped, and duplicates are added as they come.
                        string category = item.GetString();
                        if (!string.IsNullOrEmpty(category))
                            categoryCombo.Items.Add(category);
                    }
                }
                categoryCombo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageDialog.ShowMessage(StringTable.GetString2943() + ex.Message, StringTable.GetString773());
            }
        }

        /// <summary>
        /// Pages is cleared and rebuilt. selectedCounts is not touched, so chosen ids stay selected
        /// and are totalled against the new Pages.
        /// </summary>
        public void LoadItems(JsonElement root)
        {
            try
            {
                Pages.Clear();
                if (root.TryGetProperty(StringTable.GetString1082(), out JsonElement items))
                {
                    foreach (JsonElement item in items.EnumerateArray())
                    {
                        var data = new ItemData();
                        data.Id = ReadInt(item, StringTable.GetString2387());
                        data.Key = ReadString(item, StringTable.GetString2905());
                        data.Title = ReadString(item, StringTable.GetString860());
                        data.Category = ReadString(item, StringTable.GetString976());
                        data.Previous = ReadLong(item, StringTable.GetString2906());
                        data.Current = ReadLong(item, StringTable.GetString2944());
                        data.Target = ReadLong(item, StringTable.GetString2945());
                        data.Priority = ReadInt(item, StringTable.GetString2946());
                        data.Order = ReadInt(item, StringTable.GetString2895());
                        data.Limit = ReadInt(item, StringTable.GetString2947());
                        data.Hours = ReadInt(item, StringTable.GetString2914());
                        Pages.Add(data);
                    }
                }
                // Pages is refilled before RebuildList runs, so the list is drawn from the
                // complete new data.
                RebuildList(true);
            }
            catch (Exception ex)
            {
                MessageDialog.ShowMessage(StringTable.GetString2948() + ex.Message, StringTable.GetString773());
            }
        }

        public void LoadListings(JsonElement root)
        {
            try
            {
                // Cleared first, so a reply without the array key leaves the Listings list empty
                // before FillEventList redraws it.
                Listings.Clear();
                if (root.TryGetProperty(StringTable.GetString2918(), out JsonElement items))
                {
                    foreach (JsonElement item in items.EnumerateArray())
                    {
                        var record = new EventRecord();
                        record.SetIndex(ReadInt(item, StringTable.GetString2387()));
                        record.SetTitle(ReadString(item, StringTable.GetString826()));
                        record.SetRank(ReadInt(item, StringTable.GetString2920()));
                        record.SetTimestamp(ReadLong(item, StringTable.GetString2880()));
                        record.SetPriority(ReadInt(item, StringTable.GetString2921()));
                        record.SetNotes(ReadString(item, StringTable.GetString2949()));
                        record.SetDuration(ReadLong(item, StringTable.GetString2950()));
                        record.SetStatus(ReadInt(item, StringTable.GetString2922()));
                        record.SetPhase(ReadInt(item, StringTable.GetString2923()));
                        record.SetStage(ReadInt(item, StringTable.GetString2924()));
                        record.SetWeight(ReadInt(item, StringTable.GetString2925()));
                        record.SetLevel(ReadInt(item, StringTable.GetString2926()));
                        record.SetCost(ReadInt(item, StringTable.GetString2927()));
                        record.SetLimit(ReadInt(item, StringTable.GetString2928()));
                        Listings.Add(record);
                    }
                }
                FillEventList();
            }
            catch (Exception ex)
            {
                MessageDialog.ShowMessage(StringTable.GetString2951() + ex.Message, StringTable.GetString773());
            }
        }

        /// <summary>
        /// The reply to GameActions.RequestToolState: the profile's tools, each with its parts,
        /// shown on the Tools tab.
        /// </summary>
        public void LoadTools(JsonElement root)
        {
            try
            {
                // The old tools are dropped here, but zoneItem still points to the old record
                // until RebuildTools finds the matching id in the new list.
                Zones.Clear();
                if (root.TryGetProperty(StringTable.LeaderboardToolsKey(), out JsonElement items))
                {
                    foreach (JsonElement item in items.EnumerateArray())
                    {
                        var record = new GroupRecord();
                        record.SetId(ReadInt(item, StringTable.GetString2387()));
                        record.SetName(ReadString(item, StringTable.LeaderboardToolNameKey()));
                        record.SetSize(ReadInt(item, StringTable.LeaderboardToolSizeKey()));
                        record.SetCode(ReadString(item, StringTable.LeaderboardToolCodeKey()));
                        record.SetMode(ReadInt(item, StringTable.LeaderboardToolModeKey()));
                        // Each tool gets its own parts list. A missing parts key leaves it empty
                        // rather than null, so UpdateToolDetails can enumerate it.
                        var parts = new List<ItemRecord>();
                        if (item.TryGetProperty(StringTable.LeaderboardToolPartsKey(), out JsonElement partElements))
                        {
                            foreach (JsonElement partElement in partElements.EnumerateArray())
                            {
                                var part = new ItemRecord();
                                part.SetId(ReadInt(partElement, StringTable.GetString2387()));
                                part.SetTitle(ReadString(partElement, StringTable.LeaderboardPartTitleKey()));
                                part.SetLabel(ReadString(partElement, StringTable.LeaderboardPartLabelKey()));
                                part.SetRank(ReadInt(partElement, StringTable.LeaderboardPartRankKey()));
                                part.SetCount(ReadInt(partElement, StringTable.LeaderboardPartCountKey()));
                                part.SetDone(partElement.TryGetProperty(StringTable.LeaderboardPartDoneKey(), out JsonElement doneElement) && doneElement.GetBoolean());
                                parts.Add(part);
                            }
                        }
                        record.SetItems(parts);
                        record.SetTotal(ReadLong(item, StringTable.LeaderboardToolTotalKey()));
                        record.SetStart(ReadInt(item, StringTable.LeaderboardToolStartKey()));
                        record.SetEnd(ReadInt(item, StringTable.LeaderboardToolEndKey()));
                        record.SetText(ReadString(item, StringTable.LeaderboardToolTextKey()));
                        record.SetFlags(ReadInt(item, StringTable.LeaderboardToolFlagsKey()));
                        // A missing key makes the tool inactive, which enables Run and disables
                        // Stop for it.
                        record.SetIsActive(item.TryGetProperty(StringTable.LeaderboardToolActiveKey(), out JsonElement activeElement) && activeElement.GetBoolean());
                        Zones.Add(record);
                    }
                }
                RebuildTools();
            }
            catch (Exception ex)
            {
                MessageDialog.ShowMessage(StringTable.LeaderboardToolsError() + ex.Message, StringTable.GetString773());
            }
        }

        /// <summary>
        /// The targets of the Macros tab: the combo box shows each record's Describe text.
        /// </summary>
        public void LoadTargets(JsonElement root)
        {
            try
            {
                // The previous targets are dropped before parsing. If the reply fails part way
                // through, the combo box is not refilled and keeps the old entries.
                filterItems.Clear();
                if (root.TryGetProperty(StringTable.LeaderboardTargetsKey(), out JsonElement items))
                {
                    foreach (JsonElement item in items.EnumerateArray())
                    {
                        var record = new EntryRecord();
                        record.SetNumber(ReadInt(item, StringTable.GetString2387()));
                        record.SetCaption(ReadString(item, StringTable.LeaderboardTargetCaptionKey()));
                        record.SetSummary(ReadString(item, StringTable.LeaderboardTargetSummaryKey()));
                        record.SetEntryLevel(ReadInt(item, StringTable.LeaderboardTargetLevelKey()));
                        record.SetPrefix(ReadString(item, StringTable.LeaderboardTargetPrefixKey()));
                        record.SetSuffix(ReadString(item, StringTable.LeaderboardTargetSuffixKey()));
                        record.SetDepth(ReadInt(item, StringTable.LeaderboardTargetDepthKey()));
                        record.SetIsLocked(item.TryGetProperty(StringTable.LeaderboardTargetLockedKey(), out JsonElement lockedElement) && lockedElement.GetBoolean());
                        record.SetOwner(ReadString(item, StringTable.LeaderboardTargetOwnerKey()));
                        record.SetIsVisible(item.TryGetProperty(StringTable.LeaderboardTargetVisibleKey(), out JsonElement visibleElement) && visibleElement.GetBoolean());
                        filterItems.Add(record);
                    }
                }
                targetCombo.Items.Clear();
                // The combo box holds the records themselves, so the selected item can be cast
                // back to EntryRecord.
                targetCombo.Items.AddRange(filterItems.ToArray());
                // Index 0 is set only when there are items, because setting SelectedIndex to 0 on
                // an empty combo box throws ArgumentOutOfRangeException.
                if (targetCombo.Items.Count > 0) targetCombo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageDialog.ShowMessage(StringTable.LeaderboardTargetsError() + ex.Message, StringTable.GetString773());
            }
        }

        public void LoadDefaults(JsonElement root)
        {
            try
            {
                // These keys are read straight from the root object, not from a nested data
                // object.
                var loaded = new DefaultValues();
                loaded.SetEnabled(root.TryGetProperty(StringTable.LeaderboardDefaultsEnabledKey(), out JsonElement enabledElement) && enabledElement.GetBoolean());
                loaded.SetTitle(ReadString(root, StringTable.LeaderboardDefaultsTitleKey()));
                loaded.SetSubtitle(ReadString(root, StringTable.LeaderboardDefaultsSubtitleKey()));
                loaded.SetOrder(ReadInt(root, StringTable.LeaderboardDefaultsOrderKey()));
                loaded.SetStamp(ReadLong(root, StringTable.LeaderboardDefaultsStampKey()));
                defaults = loaded;
            }
            catch (Exception ex)
            {
                MessageDialog.ShowMessage(StringTable.LeaderboardDefaultsError() + ex.Message, StringTable.GetString773());
            }
        }

        public void LoadFlags(JsonElement root)
        {
            try
            {
                // As with LoadDefaults, options is swapped in as a whole only after every field
                // has been read.
                var loaded = new FlagRecord();
                loaded.SetIsSelected(root.TryGetProperty(StringTable.LeaderboardFlagsSelectedKey(), out JsonElement selectedElement) && selectedElement.GetBoolean());
                loaded.SetPosition(ReadInt(root, StringTable.LeaderboardFlagsPositionKey()));
                loaded.SetIsPinned(root.TryGetProperty(StringTable.LeaderboardFlagsPinnedKey(), out JsonElement pinnedElement) && pinnedElement.GetBoolean());
                loaded.SetOffset(ReadInt(root, StringTable.LeaderboardFlagsOffsetKey()));
                options = loaded;
            }
            catch (Exception ex)
            {
                MessageDialog.ShowMessage(StringTable.LeaderboardFlagsError() + ex.Message, StringTable.GetString773());
            }
        }

        // Each of these shows the text of its message in one label that nothing else fills.
        public void LoadMacroInfo(JsonElement root) { LoadLabelText(root, macroLabel, StringTable.LeaderboardMacroInfoError()); }

        public void LoadMacroStatus(JsonElement root) { LoadLabelText(root, macroStatus, StringTable.LeaderboardMacroStatusError()); }

        public void LoadAutoDelay(JsonElement root) { LoadLabelText(root, macroDelayLabel, StringTable.LeaderboardAutoDelayError()); }

        public void LoadThresholdNote(JsonElement root) { LoadLabelText(root, historySubtitle, StringTable.LeaderboardThresholdNoteError()); }

        public void LoadBatchNote(JsonElement root) { LoadLabelText(root, historyTime, StringTable.LeaderboardBatchNoteError()); }

        public void LoadFactorNote(JsonElement root) { LoadLabelText(root, historyCount, StringTable.LeaderboardFactorNoteError()); }

        public void LoadMinimumNote(JsonElement root) { LoadLabelText(root, historyNote, StringTable.LeaderboardMinimumNoteError()); }

        /// <summary>
        /// Reads a single text key from the root. A missing key writes the fallback string. A
        /// non-string value throws, and the error is shown with the caller's prefix while the label
        /// keeps its old text.
        /// </summary>
        private void LoadLabelText(JsonElement root, Label label, string error)
        {
            try
            {
                label.Text = ReadString(root, StringTable.GetString499());
            }
            catch (Exception ex)
            {
                MessageDialog.ShowMessage(error + ex.Message, StringTable.GetString773());
            }
        }

        /// <summary>
        /// One row per tool, coloured by its mode. The selected tool is found again by its id, as
        /// RebuildList does for the items.
        /// </summary>
        private void RebuildTools()
        {
            // The id is taken before the rows are removed. With nothing selected it is 0, so a
            // tool whose id is 0 would then become selected.
            int selectedId = zoneItem?.GetId() ?? 0;
            // Removes the previous rows before new ones are added for the current Zones.
            DisposeChildren(toolRow);
            // Cleared so that if the previously selected tool is missing from the new list,
            // nothing stays selected.
            zoneItem = null;
            foreach (GroupRecord zone in Zones)
            {
                // Tag carries the record so the click handler can recover it from the row.
                var row = new Label { Text = zone.GetName(), Font = new System.Drawing.Font(StringTable.GetString101(), 9, FontStyle.Bold), ForeColor = zone.GetBadgeColor(), BackColor = Color.FromArgb(40, 50, 70), Size = new Size(390, 28), TextAlign = ContentAlignment.MiddleLeft, Margin = new Padding(3), Cursor = Cursors.Hand, Tag = zone };
                row.Click += OnToolRowClick;
                toolRow.Controls.Add(row);
                if (zone.GetId() == selectedId)
                {
                    zoneItem = zone;
                    row.BorderStyle = BorderStyle.FixedSingle;
                }
            }
            // The title shows how many tools are in the current list.
            toolTitle.Text = $"{StringTable.GetString2983()}{Zones.Count}{StringTable.GetString1346()}";
            // Called after the loop so the buttons and labels reflect the tool found again, or the
            // empty state.
            UpdateToolDetails();
        }

        private void OnToolRowClick(object sender, EventArgs e)
        {
            // The clicked row's Tag becomes the selection without any new request.
            zoneItem = (GroupRecord)((Control)sender).Tag;
            foreach (Control c in toolRow.Controls)
                ((Label)c).BorderStyle = c == sender ? BorderStyle.FixedSingle : BorderStyle.None;
            UpdateToolDetails();
        }

        /// <summary>
        /// Run is enabled while the selected tool is idle and Stop while it runs; with no tool
        /// selected both stay off.
        /// </summary>
        private void UpdateToolDetails()
        {
            runButton.Enabled = zoneItem != null && !zoneItem.GetIsActive();
            stopButton.Enabled = zoneItem != null && zoneItem.GetIsActive();
            // With no selection, the labels go back to their defaults. toolStatus keeps the colour
            // of the last tool shown.
            if (zoneItem == null)
            {
                toolSubtitle.Text = StringTable.GetString3002();
                toolStatus.Text = StringTable.GetString31();
                toolHint.Text = StringTable.GetString31();
                toolDetail.Text = StringTable.GetString31();
                toolNote.Text = StringTable.GetString31();
                return;
            }
            toolSubtitle.Text = zoneItem.GetName();
            toolStatus.Text = zoneItem.GetText();
            toolStatus.ForeColor = zoneItem.GetBadgeColor();
            // Each part becomes its title, a separator and its count, and the parts are joined
            // with another separator. For example, parts A(2) and B(5) give "A", separator, "2",
            // joiner, "B", separator, "5".
            toolHint.Text = string.Join(StringTable.GetString72(), zoneItem.GetItems().Select(x => $"{x.GetTitle()}{StringTable.GetString80()}{x.GetCount()}"));
            toolDetail.Text = $"{zoneItem.GetStart()}{StringTable.GetString80()}{zoneItem.GetEnd()}";
            // The N0 format rounds to whole units and adds group separators, for example 1234567
            // becomes "1,234,567" under an en-US culture.
            toolNote.Text = $"{zoneItem.GetTotal():N0}";
        }

        /// <summary>
        /// On failure, only a message box is shown and nothing is refreshed. On success, the text
        /// goes into messageLabel and a refresh is requested so the tabs pick up the change.
        /// </summary>
        public void ShowResult(string action, bool success, string message)
        {
            if (!success)
            {
                MessageDialog.ShowMessage(message, StringTable.GetString529());
                return;
            }
            messageLabel.Text = message;
            RequestRefresh();
        }

        public void ShowError(string message)
        {
            // The message is shown as given, with no prefix added.
            MessageDialog.ShowMessage(message, StringTable.GetString773());
        }

        /// <summary>
        /// Exactly one of the two panels is visible after each of these calls. LoadProfile uses
        /// them to choose between the loading view and the content.
        /// </summary>
        private void ShowLoading()
        {
            contentPanel.Visible = false;
            loadingPanel.Visible = true;
        }

        private void ShowContent()
        {
            loadingPanel.Visible = false;
            contentPanel.Visible = true;
        }
    }
}
