/*
 * Provides static helpers that show the app's modal dialogs and return their outcome, plus a
 * simple message box and yes/no box. Each helper builds its dialog in a using block, calls
 * ShowDialog and reads the result before the dialog is disposed. The private constructor lays out
 * one label with either an OK button or Yes and No buttons. The click handlers write dialogResult
 * and close the form, and ShowMessage and ShowConfirm return that field.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using C = App.Strings.StringTable;

namespace Dialogs;

public class MessageDialog : App.Common.BaseForm
{
    private MessageDialog(string message, string title, bool isConfirm)
    {
        SetupDialog(message, title, isConfirm);
        App.Common.WindowDarkMode.ApplyDarkMode(this);
    }

    private void SetupDialog(string message, string title, bool isConfirm)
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

        messageLabel = new Label
        {
            Text = message,
            ForeColor = Color.White,
            Font = new Font(C.GetString101(), 10f),
            Location = new Point(20, 20),
            MaximumSize = new Size(360, 0), AutoSize = true
        };
        Controls.Add(messageLabel);

        int formWidth = Math.Max(messageLabel.PreferredWidth + 40, 200);
        // The label starts at y 20, so buttons at PreferredHeight + 40 sit 20 pixels below it. The
        // 30-pixel button then leaves 30 pixels before the bottom edge.
        int formHeight = messageLabel.PreferredHeight + 100;

        if (isConfirm)
        {
            yesButton = CreateButton(C.ocn(), DialogResult.Yes);
            noButton = CreateButton(C.oco(), DialogResult.No);

            // Two buttons need at least 220 pixels. At that width, buttonX is (220 − 170) / 2 =
            // 25.
            formWidth = Math.Max(formWidth, 220);
            int buttonY = messageLabel.PreferredHeight + 40;
            int buttonX = (formWidth - 170) / 2;
            yesButton.Location = new Point(buttonX, buttonY);
            noButton.Location = new Point(buttonX + 90, buttonY);

            Controls.Add(yesButton);
            Controls.Add(noButton);

            yesButton.Click += YesButton_Click;
            noButton.Click += NoButton_Click;
            AcceptButton = yesButton;
            // Escape clicks No, so it also records DialogResult.No.
            CancelButton = noButton;
        }
        else
        {
            okButton = CreateButton(C.kiq(), DialogResult.OK);
            int buttonY = messageLabel.PreferredHeight + 40;
            // A single 80-pixel button is centred, so a 200-wide form places it at x 60. The plain
            // message box sets no CancelButton.
            int buttonX = (formWidth - 80) / 2;
            okButton.Location = new Point(buttonX, buttonY);
            Controls.Add(okButton);
            okButton.Click += OkButton_Click;
            AcceptButton = okButton;
        }

        ClientSize = new Size(formWidth, formHeight);
    }

    private Button CreateButton(string text, DialogResult result)
    {
        return new Button
        {
            Text = text,
            Size = new Size(80, 30),
            BackColor = Color.FromArgb(70, 70, 70),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            FlatAppearance = { BorderSize = 0 },
            Cursor = Cursors.Hand,
            Font = new Font(C.GetString101(), 9f)
        };
    }

    public static DialogResult ShowMessage(string message, string title = "알림")
    {
        using (var dialog = new MessageDialog(message, title, false))
        {
            dialog.ShowDialog();
            // Closing from the title bar runs no handler, so this returns DialogResult.None, the
            // field's default.
            return dialog.dialogResult;
        }
    }

    public static DialogResult ShowConfirm(string message, string title = "확인")
    {
        using (var dialog = new MessageDialog(message, title, true))
        {
            dialog.ShowDialog();
            return dialog.dialogResult;
        }
    }

    public static DialogResult ShowCustomConfirm(string message, string title, string okButtonText = "확인")
    {
        using (var dialog = new ConfirmDialog(message, title, okButtonText))
        {
            dialog.ShowDialog();
            return dialog.GetResult();
        }
    }

    public static DialogResult ShowChoice(string message, string title = "확인")
    {
        using (var dialog = new ChoiceDialog(message, title))
        {
            // ChoiceDialog's buttons set the form's DialogResult themselves, so ShowDialog's
            // return value is the answer.
            return dialog.ShowDialog();
        }
    }

    public static string ShowShopManager(string message, string title = "상점 관리")
    {
        using (var dialog = new ShopManagerDialog(message, title))
        {
            dialog.ShowDialog();
            // Returns the value stored by the pressed choice button, or the initial value when the
            // dialog was cancelled or closed.
            return dialog.GetSelectedValue();
        }
    }

    public static string PromptInput(string prompt, string title = "입력", string defaultValue = "")
    {
        using (var dialog = new InputDialog(prompt, title, defaultValue))
        {
            // Any result other than OK, including closing the window, gives null, so callers can
            // tell a cancellation from an empty string.
            if (dialog.ShowDialog() == DialogResult.OK)
                return dialog.GetInputText();
            return null;
        }
    }

    private void YesButton_Click(object sender, EventArgs e)
    {
        dialogResult = DialogResult.Yes;
        Close();
    }

    private void NoButton_Click(object sender, EventArgs e)
    {
        dialogResult = DialogResult.No;
        Close();
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
        dialogResult = DialogResult.OK;
        Close();
    }

    private Label messageLabel;
    private Button okButton;
    private Button yesButton;
    private Button noButton;
    private DialogResult dialogResult;
}
