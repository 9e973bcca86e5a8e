/*
 * Builds a searchable settings window from a static table of setting descriptors, making one row
 * control per entry. Each row's first state is read from an INI file through the Win32 profile
 * functions, and each change is written back before the entry's handler pushes the value into
 * OverlayForm's static properties. The constructor creates the search box, a scrolling panel and a
 * no-results label, then calls BuildItems; OnHandleCreated later re-fits them to BaseForm's
 * ContentPanel. Typing runs ApplyFilter, which hides rows that don't match, and panel resizes run
 * ResizeItems, which stretches every row so it can re-flow its labels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Overlay;

namespace App.Ui;

public sealed partial class SettingsForm : BaseForm
{
    private const string SectionName = "SECTION";
    private readonly TextBox searchBox;
    private readonly DoubleBufferedFlowPanel itemPanel;
    private readonly Label emptyLabel;
    /// <summary>
    /// Holds the same rows that are added to itemPanel, in table order; ResizeItems and ApplyFilter
    /// walk this list rather than the panel's Controls collection.
    /// </summary>
    private readonly List<SettingRow> itemControls = new();
    /// <summary>
    /// Shared by every instance of the form; a row's handler runs only after its new value has been
    /// written, so OverlayForm sees a change only once it is saved.
    /// </summary>
    private static readonly SettingItem[] Items = new SettingItem[]
    {
        new ToggleSetting(StringTable.GetString347(), StringTable.ItemTitle01(), StringTable.ItemDescription01(), false, x => OverlayForm.IsSuppressed = x),
        new ToggleSetting(StringTable.GetString348(), StringTable.ItemTitle02(), StringTable.ItemDescription02(), false, x => OverlayForm.AutoStart = x),
        new ToggleSetting(StringTable.GetString349(), StringTable.ItemTitle03(), StringTable.ItemDescription03(), false, x => OverlayForm.ShowTray = x),
        new ToggleSetting(StringTable.GetString350(), StringTable.ItemTitle04(), StringTable.ItemDescription04(), false, x => OverlayForm.ShowHints = x),
        new ToggleSetting(StringTable.GetString352(), StringTable.ItemTitle05(), StringTable.ItemDescription05(), false, x => OverlayForm.ShowAllChats = x),
        new ToggleSetting(StringTable.GetString353(), StringTable.ItemTitle06(), StringTable.ItemDescription06(), false, x => OverlayForm.HighlightTracked = x),
        new ToggleSetting(StringTable.GetString354(), StringTable.ItemTitle07(), StringTable.ItemDescription07(), false, x => OverlayForm.HighlightBots = x),
        new ToggleSetting(StringTable.GetString355(), StringTable.ItemTitle08(), StringTable.ItemDescription08(), false, x => OverlayForm.Notifications = x),
        new ToggleSetting(StringTable.GetString356(), StringTable.ItemTitle09(), StringTable.ItemDescription09(), false, x => OverlayForm.Logging = x),
        new ToggleSetting(StringTable.SettingKey10(), StringTable.ItemTitle10(), StringTable.ItemDescription10(), false, null),
        new ToggleSetting(StringTable.GetString357(), StringTable.ItemTitle11(), StringTable.ItemDescription11(), false, x =>
        {
            // Turning audio off also calls SetAudioMuted(false), so a mute state does not stay set
            // while audio is disabled.
            OverlayForm.AudioEnabled = x;
            if (!x)
                OverlayForm.SetAudioMuted(false);
        }),
        new ToggleSetting(StringTable.GetString351(), StringTable.ItemTitle12(), StringTable.ItemDescription12(), false, x =>
        {
            OverlayForm.AudioMuteOption = x;
            // Instance() is null-checked here, so the stored option is still set when no overlay
            // instance exists.
            OverlayForm.Instance()?.UpdateAudioMute();
        }),
        new NumberSetting(StringTable.GetString367(), StringTable.ItemTitle13(), StringTable.ItemDescription13(), 8, 22, 10, x =>
        {
            OverlayForm.BannerFontSize = x;
            // Instance() is called without a null check here; the empty catch absorbs any
            // exception from the call, including one on a null result.
            try { OverlayForm.Instance().RefreshBannerFont(); } catch { }
        }),
        new ToggleSetting(StringTable.GetString358(), StringTable.ItemTitle14(), StringTable.ItemDescription14(), false, x => OverlayForm.SpeakOnSelect = x),
        new ToggleSetting(StringTable.GetString359(), StringTable.ItemTitle15(), StringTable.ItemDescription15(), false, x =>
        {
            OverlayForm.ShowProgress = x;
            // Same pattern as the audio mute entry: store the flag first, then ask a live overlay,
            // if any, to refresh.
            OverlayForm.Instance()?.RefreshProgress();
        }),
        new ToggleSetting(StringTable.GetString360(), StringTable.ItemTitle16(), StringTable.ItemDescription16(), false, x => OverlayForm.EchoKeys = x),
        new ToggleSetting(StringTable.GetString361(), StringTable.ItemTitle17(), StringTable.ItemDescription17(), false, x => OverlayForm.PauseOnFocus = x),
        new ToggleSetting(StringTable.SettingKey18(), StringTable.ItemTitle18(), StringTable.ItemDescription18(), false, x => { if (!x) IniSettingsStore.ClearSavedName(); }, true),
        new ToggleSetting(StringTable.SettingKey19(), StringTable.ItemTitle19(), StringTable.ItemDescription19(), false, x => { if (!x) IniSettingsStore.ClearSavedPassword(); }, true),
        new ToggleSetting(StringTable.SettingKey20(), StringTable.ItemTitle20(), StringTable.ItemDescription20(), false, null, true)
    };

    public SettingsForm()
    {
        this.Text = StringTable.SettingsWindowTitle();
        this.BackColor = Color.FromArgb(37, 37, 37);
        base.StartPosition = FormStartPosition.CenterScreen;
        base.ClientSize = new Size(460, 540);
        try
        {
            // A failure to build the icon is swallowed, leaving the form's default icon.
            base.Icon = IconFactory.ToSizedIcon(Quavarex.Properties.Resources.Icon_settings, 32);
        }
        catch { }

        // Search Box
        Label searchLabel = new Label
        {
            Text = StringTable.SearchLabel(),
            ForeColor = Color.FromArgb(150, 150, 150),
            Font = new Font(StringTable.GetString101(), 8.5f),
            AutoSize = false,
            Bounds = new Rectangle(12, 16, 220, 22),
            Anchor = AnchorStyles.Left | AnchorStyles.Top
        };

        searchBox = new TextBox
        {
            BackColor = Color.FromArgb(50, 50, 50),
            ForeColor = Color.White,
            BorderStyle = BorderStyle.FixedSingle,
            Font = new Font(StringTable.GetString101(), 10f),
            PlaceholderText = StringTable.SearchPlaceholder(),
            Bounds = new Rectangle(228, 12, 220, 28),
            Anchor = AnchorStyles.Top | AnchorStyles.Right
        };
        // Filtering runs on every keystroke over the full row list; no debounce is applied.
        searchBox.TextChanged += (sender, args) => ApplyFilter();

        itemPanel = new DoubleBufferedFlowPanel
        {
            Bounds = new Rectangle(12, 48, 436, 480),
            Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom,
            AutoScroll = true,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            BackColor = Color.FromArgb(50, 50, 50),
            BorderStyle = BorderStyle.FixedSingle,
            Padding = new Padding(5)
        };
        // Rows do not anchor themselves, so every panel resize must push the new width to each
        // row.
        itemPanel.Resize += (sender, args) => ResizeItems();

        // No results label
        emptyLabel = new Label
        {
            Text = StringTable.NoResultsText(),
            ForeColor = Color.Gray,
            Font = new Font(StringTable.GetString101(), 9f),
            AutoSize = false,
            TextAlign = ContentAlignment.MiddleCenter,
            Bounds = new Rectangle(12, 48, 436, 40),
            Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top,
            Visible = false
        };

        base.Controls.Add(searchLabel);
        base.Controls.Add(searchBox);
        base.Controls.Add(itemPanel);
        base.Controls.Add(emptyLabel);
        // emptyLabel overlaps the top of itemPanel at the same bounds origin, so it must sit above
        // the panel in z-order to be seen when every row is hidden.
        emptyLabel.BringToFront();

        // Rows are built only after the panel is in the form, and dark mode is applied last, once
        // every row control exists.
        BuildItems();
        WindowDarkMode.ApplyDarkMode(this);
    }

    /// <summary>
    /// Win32 profile functions read and write key/value pairs under a section in the INI file named
    /// by IniFilePath.
    /// </summary>
    [DllImport("kernel32")]
    private static extern long WritePrivateProfileString(string section, string key, string value, string filePath);
    [DllImport("kernel32")]
    private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder buffer, int size, string filePath);

    private static string IniFilePath => Application.StartupPath + StringTable.GetString330();

    /// <summary>
    /// The returned string is passed as the section argument of both profile calls: entries not
    /// marked per-user get OverlayForm.ResolveConfigDirectory(), per-user entries get one fixed
    /// string-table value.
    /// </summary>
    private static string IniPathFor(SettingItem setting)
    {
        if (!setting.IsPerUser)
            return OverlayForm.ResolveConfigDirectory();
        return StringTable.GetString328();
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        // Either can be null if the handle is created before the constructor has finished, so
        // layout is skipped in that case.
        if (base.ContentPanel == null || itemPanel == null)
            return;

        // Layout adjustments after handle is created
        int width = base.ContentPanel.ClientSize.Width;
        int height = base.ContentPanel.ClientSize.Height;

        // Right-aligns the search box with a 12 px margin; for a 460 px wide content area and a
        // 220 px box it lands at x = 460 - 12 - 220 = 228.
        searchBox.Location = new Point(width - 12 - searchBox.Width, 12);
        // Fills the content area below the 48 px search strip with 12 px margins, e.g. 460 x 540
        // gives a 436 x 480 panel.
        itemPanel.Bounds = new Rectangle(12, 48, width - 24, height - 48 - 12);
        emptyLabel.Bounds = new Rectangle(12, 48, width - 24, 40);
        ResizeItems();
    }

    private void BuildItems()
    {
        itemPanel.SuspendLayout();
        foreach (SettingItem item in Items)
        {
            // In the limited edition, the entries whose keys match GetString351 and GetString357
            // (the audio mute and audio enable toggles) get no row at all.
            if (Quavarex.Program.IsLimitedEdition() && (item.Key == StringTable.GetString351() || item.Key == StringTable.GetString357()))
                continue;

            SettingRow row;
            if (item is ToggleSetting toggle)
            {
                // The callback writes the INI value first and then runs the handler inside
                // try/catch, so a throwing handler cannot undo the save or escape to the UI.
                row = new CheckBoxSettingRow(toggle, ReadFlag(toggle), x => {
                    WriteFlag(toggle, x);
                    try { toggle.ChangedHandler?.Invoke(x); } catch { }
                });
            }
            else if (item is NumberSetting number)
            {
                row = new NumberItemControl(number, ReadNumber(number), x => {
                    WriteNumber(number, x);
                    try { number.ApplyAction?.Invoke(x); } catch { }
                });
            }
            else continue;

            itemControls.Add(row);
            itemPanel.Controls.Add(row);
        }
        // Layout was suspended so adding all rows causes a single layout pass at the end.
        itemPanel.ResumeLayout();
        ResizeItems();
    }

    private void ResizeItems()
    {
        // Rows are made 12 px narrower than the panel's client area; below 50 px (e.g. before the
        // panel has a real size) widths are left alone.
        int width = itemPanel.ClientSize.Width - 12;
        if (width < 50) return;
        foreach (SettingRow row in itemControls)
            row.Width = width;
    }

    private void ApplyFilter()
    {
        // An empty or whitespace-only query shows every row.
        string query = searchBox.Text.Trim();
        int visibleCount = 0;
        itemPanel.SuspendLayout();
        foreach (SettingRow row in itemControls)
        {
            // A row matches when HangulText.ContainsInitials finds the query in its title,
            // description or key.
            bool matches = string.IsNullOrEmpty(query) || HangulText.ContainsInitials(row.Item.Title, query) || HangulText.ContainsInitials(row.Item.Description, query) || HangulText.ContainsInitials(row.Item.Key, query);
            row.Visible = matches;
            if (matches) visibleCount++;
        }
        itemPanel.ResumeLayout();
        // The no-results label appears only when zero rows matched.
        emptyLabel.Visible = visibleCount == 0;
    }

    private static bool ReadFlag(ToggleSetting setting)
    {
        // Values longer than the 16-character buffer are cut by the API, so only short markers are
        // expected here.
        StringBuilder buffer = new StringBuilder(16);
        // The default passed in is the on or off marker chosen by setting.IsEnabled, so a key
        // missing from the file reads as that default.
        GetPrivateProfileString(IniPathFor(setting), setting.Key, setting.IsEnabled ? StringTable.GetString159() : StringTable.GetString158(), buffer, 16, IniFilePath);
        // Only the exact off marker (the same string WriteFlag stores for false) reads as false;
        // any other stored text counts as true.
        return buffer.ToString() != StringTable.GetString158();
    }

    private static void WriteFlag(ToggleSetting setting, bool value) { WritePrivateProfileString(IniPathFor(setting), setting.Key, value ? StringTable.GetString159() : StringTable.GetString158(), IniFilePath); }

    private static int ReadNumber(NumberSetting setting)
    {
        StringBuilder buffer = new StringBuilder(16);
        GetPrivateProfileString(IniPathFor(setting), setting.Key, setting.DefaultValue.ToString(), buffer, 16, IniFilePath);
        // Unparsable text returns DefaultValue; a parsed value is forced into range, e.g. a stored
        // 30 for the font entry becomes 22 and a stored 5 becomes 8.
        if (!int.TryParse(buffer.ToString(), out int value)) return setting.DefaultValue;
        return Math.Clamp(value, setting.Minimum, setting.Maximum);
    }

    /// <summary>
    /// The value is written as given; range limits apply only when it is read back.
    /// </summary>
    private static void WriteNumber(NumberSetting setting, int value) { WritePrivateProfileString(IniPathFor(setting), setting.Key, value.ToString(), IniFilePath); }

    /// <summary>
    /// Base descriptor shared by both setting kinds; Key is used for INI lookup, the
    /// limited-edition check and search, while Title and Description are shown and searched.
    /// </summary>
    private abstract record SettingItem(string Key, string Title, string Description, bool IsPerUser);

    private sealed record NumberSetting(string Key, string Title, string Description, int Minimum, int Maximum, int DefaultValue, Action<int> ApplyAction = null, bool IsPerUser = false) : SettingItem(Key, Title, Description, IsPerUser);

    /// <summary>
    /// Base row panel holding the title and description labels; subclasses reserve space for their
    /// own input through ReservedWidth and lay it out in ApplyWidth.
    /// </summary>
    private abstract class SettingRow : Panel
    {
        private readonly SettingItem item;
        private readonly Label titleLabel;
        private readonly Label descriptionLabel;
        /// <summary>
        /// Hides Control.DefaultBackColor inside this class, so every DefaultBackColor reference
        /// here means the row's own grey.
        /// </summary>
        protected new static readonly Color DefaultBackColor = Color.FromArgb(45, 45, 45);

        public SettingItem Item => item;

        protected SettingRow(SettingItem item)
        {
            this.item = item;
            base.Height = 50;
            base.Margin = new Padding(2);
            BackColor = DefaultBackColor;
            Cursor = Cursors.Hand;

            titleLabel = new Label
            {
                Text = item.Title,
                Font = new Font(StringTable.GetString101(), 9f, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Color.Transparent,
                AutoSize = false,
                Location = new Point(12, 6)
            };

            descriptionLabel = new Label
            {
                Text = item.Description,
                Font = new Font(StringTable.GetString101(), 8f),
                ForeColor = Color.DarkGray,
                BackColor = Color.Transparent,
                AutoSize = false,
                Location = new Point(12, 26)
            };

            base.Controls.Add(titleLabel);
            base.Controls.Add(descriptionLabel);

            // Hover is hooked on the child labels too, so the row stays lit while the pointer is
            // over its text.
            this.HookHover(this);
            this.HookHover(titleLabel);
            this.HookHover(descriptionLabel);

            // Clicking the panel or either label calls OnActivate, which does nothing unless a
            // subclass overrides it.
            base.Click += (sender, args) => this.OnActivate();
            titleLabel.Click += (sender, args) => this.OnActivate();
            descriptionLabel.Click += (sender, args) => this.OnActivate();
        }

        protected void HookHover(Control control)
        {
            // Lightening 45,45,45 by 20 gives 65,65,65 for the hover color.
            control.MouseEnter += (sender, args) => this.BackColor = Lighten(DefaultBackColor, 20);
            control.MouseLeave += (sender, args) => this.BackColor = DefaultBackColor;
        }

        protected virtual void OnActivate() { }

        protected abstract int ReservedWidth { get; }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Setting Height in the constructor raises OnResize before the labels exist, so that
            // early call must return here.
            if (titleLabel == null) return;

            // Text width leaves ReservedWidth plus 16 px, floored at 10; e.g. a 422 px row with 60
            // reserved gives 422 - 60 - 16 = 346.
            int textWidth = Math.Max(10, base.Width - this.ReservedWidth - 16);
            titleLabel.Size = new Size(textWidth, 18);

            // Measures the description wrapped at textWidth with no height limit, so long
            // descriptions grow the row instead of being clipped.
            int textHeight = TextRenderer.MeasureText(descriptionLabel.Text, descriptionLabel.Font, new Size(textWidth, int.MaxValue), TextFormatFlags.WordBreak).Height;
            descriptionLabel.Size = new Size(textWidth, textHeight);

            // Row height is the description's bottom plus 10, never under 50; e.g. a 28 px
            // description gives 26 + 28 + 10 = 64.
            int panelHeight = Math.Max(50, descriptionLabel.Top + textHeight + 10);
            // Changing Height raises OnResize again; the second pass computes the same height, so
            // the check stops the recursion.
            if (base.Height != panelHeight) base.Height = panelHeight;

            this.ApplyWidth(base.Width);
        }

        protected static Color Lighten(Color color, int amount) =>
            Color.FromArgb(Math.Min(255, color.R + amount), Math.Min(255, color.G + amount), Math.Min(255, color.B + amount));

        protected abstract void ApplyWidth(int width);
    }
}
