/*
 * Shows a dialog of seven option checkboxes and keeps a key-to-flag dictionary in step with them.
 * Each checkbox carries its option key in Tag, so one shared handler can record any toggle and
 * pass it to GameActions.SaveOption. LoadOptions replaces the dictionary and sets every box with
 * that handler detached, so loading values does not save them again. Escape and a user close only
 * hide the form, so the same instance can be shown again.
 */
namespace Dialogs;

using Overlay;

using App.Common;
using App.Strings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

public class OptionsForm2 : BaseForm
{

    private Panel optionsPanel;

    private CheckBox optionCheck1, optionCheck2, optionCheck3, optionCheck4, optionCheck5, optionCheck6, optionCheck7;

    /// <summary>
    /// Starts empty until LoadOptions runs. LoadOptions stores the caller's dictionary reference
    /// rather than a copy, so later toggles also write into the caller's dictionary.
    /// </summary>
    private Dictionary<string, bool> options = new();

    public OptionsForm2()
    {
        InitializeLayout();
        WindowDarkMode.ApplyDarkMode(this);
        // With KeyPreview on, the form sees Escape before the focused checkbox does.
        KeyPreview = true;
        KeyDown += OnKeyDownHandler;
    }

    private void InitializeLayout()
    {
        Text = StringTable.OptionsFormTitle();
        ClientSize = new Size(280, 275);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(30, 30, 30);
        ForeColor = Color.White;

        optionsPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(20), AutoScroll = true };

        // Tops go 10, 45, 80, 115, 150, 185 and 220. The seventh box ends at 245, inside the
        // 275-pixel client height.
        int y = 10, step = 35;
        optionCheck1 = CreateCheckBox(StringTable.OptionLabel1(), StringTable.OptionKey1(), y); y += step;
        optionCheck2 = CreateCheckBox(StringTable.OptionLabel2(), StringTable.OptionKey2(), y); y += step;
        optionCheck3 = CreateCheckBox(StringTable.OptionLabel3(), StringTable.OptionKey3(), y); y += step;
        optionCheck4 = CreateCheckBox(StringTable.OptionLabel4(), StringTable.OptionKey4(), y); y += step;
        optionCheck5 = CreateCheckBox(StringTable.OptionLabel5(), StringTable.OptionKey5(), y); y += step;
        optionCheck6 = CreateCheckBox(StringTable.OptionLabel6(), StringTable.OptionKey6(), y); y += step;
        optionCheck7 = CreateCheckBox(StringTable.OptionLabel7(), StringTable.OptionKey7(), y); y += step;

        optionsPanel.Controls.Add(optionCheck1);
        optionsPanel.Controls.Add(optionCheck2);
        optionsPanel.Controls.Add(optionCheck3);
        optionsPanel.Controls.Add(optionCheck4);
        optionsPanel.Controls.Add(optionCheck5);
        optionsPanel.Controls.Add(optionCheck6);
        optionsPanel.Controls.Add(optionCheck7);

        Controls.Add(optionsPanel);
    }

    private CheckBox CreateCheckBox(string text, string key, int top)
    {
        // Tag holds the option key, which OnOptionCheckedChanged reads back to know which option
        // changed.
        var checkBox = new CheckBox
        {
            Text = text,
            Tag = key,
            Location = new Point(20, top),
            Size = new Size(220, 25),
            ForeColor = Color.White,
            Font = new Font(StringTable.GetString101(), 10f)
        };
        // Every box is subscribed here at creation, which is why LoadOptions must unsubscribe
        // before setting values.
        checkBox.CheckedChanged += OnOptionCheckedChanged;
        return checkBox;
    }

    private void OnOptionCheckedChanged(object? sender, EventArgs e)
    {
        // Senders that are not checkboxes, or that have no string Tag, are ignored.
        if (sender is CheckBox checkBox && checkBox.Tag is string key)
        {
            options[key] = checkBox.Checked;
            GameActions.SaveOption(key, checkBox.Checked);
        }
    }

    public void LoadOptions(Dictionary<string, bool> values)
    {
        // A null argument becomes an empty dictionary, so every box then loads unchecked.
        options = values ?? new();
        // Setting Checked to a different value raises CheckedChanged. Without detaching, each load
        // would call SaveOption for every box whose state changed.
        optionCheck1.CheckedChanged -= OnOptionCheckedChanged; optionCheck2.CheckedChanged -= OnOptionCheckedChanged; optionCheck3.CheckedChanged -= OnOptionCheckedChanged;
        optionCheck4.CheckedChanged -= OnOptionCheckedChanged; optionCheck5.CheckedChanged -= OnOptionCheckedChanged; optionCheck6.CheckedChanged -= OnOptionCheckedChanged; optionCheck7.CheckedChanged -= OnOptionCheckedChanged;

        optionCheck1.Checked = IsEnabled(StringTable.OptionKey1());
        optionCheck2.Checked = IsEnabled(StringTable.OptionKey2());
        optionCheck3.Checked = IsEnabled(StringTable.OptionKey3());
        optionCheck4.Checked = IsEnabled(StringTable.OptionKey4());
        optionCheck5.Checked = IsEnabled(StringTable.OptionKey5());
        optionCheck6.Checked = IsEnabled(StringTable.OptionKey6());
        optionCheck7.Checked = IsEnabled(StringTable.OptionKey7());

        // The handlers are reattached after the values are set. Each box ends with the same single
        // subscription it had before the load.
        optionCheck1.CheckedChanged += OnOptionCheckedChanged; optionCheck2.CheckedChanged += OnOptionCheckedChanged; optionCheck3.CheckedChanged += OnOptionCheckedChanged;
        optionCheck4.CheckedChanged += OnOptionCheckedChanged; optionCheck5.CheckedChanged += OnOptionCheckedChanged; optionCheck6.CheckedChanged += OnOptionCheckedChanged; optionCheck7.CheckedChanged += OnOptionCheckedChanged;
    }

    /// <summary>
    /// A missing key and a stored false both give false.
    /// </summary>
    private bool IsEnabled(string key) => options.TryGetValue(key, out bool enabled) && enabled;

    private void OnKeyDownHandler(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Escape)
        {
            Visible = false;
        }
    }

    /// <summary>
    /// A close by the user is cancelled and the form is only hidden. The base method runs after Cancel is
    /// set, so FormClosing subscribers see the cancelled state.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Other close reasons, such as application exit, are not cancelled and close the form
        // normally.
        if (e.CloseReason == CloseReason.UserClosing)
        {
            Visible = false;
            e.Cancel = true;
        }
        base.OnFormClosing(e);
    }

}
