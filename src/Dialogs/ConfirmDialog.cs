/*
 * Shows a confirmation box that sizes itself to its message, which appears in a read-only
 * RichTextBox with an optional bolded phrase. The OK and cancel handlers store Yes or No in a
 * private field before closing, and GetResult exposes that field after ShowDialog returns. Closing
 * from the title bar leaves the field at its default, DialogResult.None.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using C = App.Strings.StringTable;

namespace Dialogs;

public class ConfirmDialog : App.Common.BaseForm
{
    private DialogResult result;

    public DialogResult GetResult()
    {
        return result;
    }

    public ConfirmDialog(string message, string messageToBold, string okButtonText)
    {
        Text = okButtonText;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(45, 45, 45);
        ForeColor = Color.White;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        TopMost = true;
        AutoScaleMode = AutoScaleMode.None;

        var font = new Font(C.GetString101(), 10f);
        var messageTextBox = new RichTextBox
        {
            Text = message,
            ForeColor = Color.White,
            BackColor = Color.FromArgb(45, 45, 45),
            Font = font,
            Location = new Point(20, 20)
        };
        messageTextBox.BorderStyle = BorderStyle.None;
        messageTextBox.ReadOnly = true;
        messageTextBox.ScrollBars = RichTextBoxScrollBars.None;
        messageTextBox.Multiline = true;
        messageTextBox.TabStop = false;
        messageTextBox.WordWrap = true;
        messageTextBox.Size = new Size(380, 200);

        if (!String.IsNullOrEmpty(messageToBold))
        {
            // Only the first ordinal match is bolded. If the phrase does not occur, the text stays
            // plain.
            int boldIndex = message.IndexOf(messageToBold, StringComparison.Ordinal);
            if (boldIndex >= 0)
            {
                messageTextBox.Select(boldIndex, messageToBold.Length);
                messageTextBox.SelectionFont = new Font(C.GetString101(), 10f, FontStyle.Bold);
                // Collapsing the selection to the start leaves no text highlighted.
                messageTextBox.Select(0, 0);
            }
        }

        int lineCount = message.Split('\n').Length;
        // The height allows one spare line. For a two-line message and a font height of 17, this
        // gives 3 × 21 = 63 pixels.
        int textBoxHeight = (lineCount + 1) * (font.Height + 4);
        int textWidth = TextRenderer.MeasureText(message, font).Width + 24;
        // The measured width plus 24 pixels of padding is clamped to the range 220..420, so a
        // 500-pixel measurement becomes 420.
        int textBoxWidth = Math.Max(220, Math.Min(420, textWidth));
        messageTextBox.Size = new Size(textBoxWidth, textBoxHeight);
        Controls.Add(messageTextBox);

        int formWidth = textBoxWidth + 40;
        var okButton = new Button
        {
            Text = C.ocn(),
            Size = new Size(80, 30),
            BackColor = Color.FromArgb(70, 70, 70),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand,
            Font = new Font(C.GetString101(), 9f)
        };
        okButton.FlatAppearance.BorderSize = 0;

        var cancelButton = new Button
        {
            Text = C.oco(),
            Size = new Size(80, 30),
            BackColor = Color.FromArgb(70, 70, 70),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand,
            Font = new Font(C.GetString101(), 9f)
        };
        cancelButton.FlatAppearance.BorderSize = 0;

        int buttonsY = 20 + textBoxHeight + 10;
        // The 170 is two 80-pixel buttons plus their 10-pixel gap, so the pair is centred. A
        // 300-wide form puts OK at x 65 and cancel at x 155.
        int buttonsX = (formWidth - 170) / 2;
        okButton.Location = new Point(buttonsX, buttonsY);
        cancelButton.Location = new Point(buttonsX + 90, buttonsY);

        Controls.Add(okButton);
        Controls.Add(cancelButton);

        // The field is set before Close so that GetResult sees it. These buttons carry no
        // DialogResult of their own.
        okButton.Click += (s, e) =>
        {
            result = DialogResult.Yes;
            Close();
        };

        cancelButton.Click += (s, e) =>
        {
            result = DialogResult.No;
            Close();
        };

        AcceptButton = okButton;
        CancelButton = cancelButton;
        ClientSize = new Size(formWidth, buttonsY + 45);
        App.Common.WindowDarkMode.ApplyDarkMode(this);
    }
}
