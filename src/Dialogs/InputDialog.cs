/*
 * Shows a single-line text prompt whose size follows the auto-sized prompt label. The OK and
 * cancel buttons carry DialogResult values, so they close the modal form without handlers.
 * MessageDialog.PromptInput calls GetInputText only after an OK result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using C = App.Strings.StringTable;

namespace Dialogs;

public class InputDialog : App.Common.BaseForm
{
    /// <summary>
    /// The constructor fills this field from its local variable of the same name, and GetInputText
    /// reads it once the dialog has closed.
    /// </summary>
    private TextBox inputTextBox;

    public string GetInputText()
    {
        return inputTextBox.Text;
    }

    public InputDialog(string prompt, string title, string defaultValue)
    {
        Text = title;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(45, 45, 45);
        ForeColor = Color.White;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        TopMost = true;
        AutoScaleMode = AutoScaleMode.None;

        System.Windows.Forms.Label promptLabel = new System.Windows.Forms.Label
        {
            Text = prompt,
            ForeColor = Color.White,
            Font = new Font(C.GetString101(), 10f),
            Location = new Point(20, 15),
            MaximumSize = new Size(360, 0),
            AutoSize = true
        };
        Controls.Add(promptLabel);

        // The label wraps at 360 pixels, and the form is never narrower than 300. A 200-pixel
        // prompt gives a 300-wide form with a 260-wide text box.
        int formWidth = Math.Max(promptLabel.PreferredWidth + 40, 300);
        int textBoxWidth = formWidth - 40;

        // The text box sits 25 pixels below the label's wrapped height, so a long prompt pushes
        // the box and the buttons down.
        int textBoxY = promptLabel.PreferredHeight + 25;
        TextBox inputTextBox = new TextBox
        {
            Location = new Point(20, textBoxY),
            Size = new Size(textBoxWidth, 25),
            Font = new Font(C.GetString101(), 10f),
            BackColor = Color.FromArgb(60, 60, 60),
            ForeColor = Color.White,
            BorderStyle = BorderStyle.FixedSingle,
            Text = defaultValue
        };
        this.inputTextBox = inputTextBox;
        Controls.Add(inputTextBox);

        int buttonY = textBoxY + 40;
        // This centres the two 80-pixel buttons and their 10-pixel gap. A 300-wide form puts OK at
        // x 65 and cancel at x 155.
        int buttonX = (formWidth - 170) / 2;

        System.Windows.Forms.Button okButton = new System.Windows.Forms.Button
        {
            Text = C.kiq(),
            Size = new Size(80, 30),
            Location = new Point(buttonX, buttonY),
            BackColor = Color.FromArgb(70, 70, 70),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            DialogResult = DialogResult.OK
        };
        okButton.FlatAppearance.BorderSize = 0;
        Controls.Add(okButton);

        System.Windows.Forms.Button cancelButton = new System.Windows.Forms.Button
        {
            Text = C.mol(),
            Size = new Size(80, 30),
            Location = new Point(buttonX + 90, buttonY),
            BackColor = Color.FromArgb(70, 70, 70),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            DialogResult = DialogResult.Cancel
        };
        cancelButton.FlatAppearance.BorderSize = 0;
        Controls.Add(cancelButton);

        ClientSize = new Size(formWidth, buttonY + 45);
        AcceptButton = okButton;
        // Enter confirms and Escape cancels. ApplyDarkMode runs last so that it sees every
        // control.
        CancelButton = cancelButton; App.Common.WindowDarkMode.ApplyDarkMode(this);
    }
}
