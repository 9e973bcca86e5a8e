/*
 * Shows an action picker with four choice buttons and a full-width cancel button. Each choice
 * handler stores its own string-table value in selectedValue and closes the form. Cancel closes
 * the form through its DialogResult and leaves the initial value in place.
 * MessageDialog.ShowShopManager shows the dialog modally and returns GetSelectedValue.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using C = App.Strings.StringTable;

namespace Dialogs;

public class ShopManagerDialog : App.Common.BaseForm
{
    public string GetSelectedValue()
    {
        return selectedValue;
    }

    /// <summary>
    /// This starting value is what the caller gets when no choice button is pressed, whether by
    /// cancel, Escape or closing from the title bar.
    /// </summary>
    private string selectedValue = C.GetString31();

    public ShopManagerDialog(string message, string title)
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
        // The client area is a fixed 300 × 200. It holds two 120-pixel columns at x 20 and 160,
        // rows at y 75 and 115, and the 260-pixel cancel button at y 155.
        ClientSize = new Size(300, 200);

        // The label wraps at 260 pixels, while the button rows keep their fixed positions whatever
        // the label's height.
        Label messageLabel = new Label
        {
            Text = message,
            Location = new Point(20, 15),
            AutoSize = true,
            MaximumSize = new Size(260, 0),
            Font = new Font(C.GetString101(), 10f)
        };
        Controls.Add(messageLabel);

        Button addButton = new Button
        {
            Text = C.ocq(),
            Size = new Size(120, 30),
            Location = new Point(20, 75),
            BackColor = Color.FromArgb(70, 70, 70),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat
        };
        addButton.FlatAppearance.BorderSize = 0;
        // The choice buttons carry no DialogResult, so their handlers do the closing.
        addButton.Click += AddButton_Click;
        Controls.Add(addButton);

        Button addFilesButton = new Button
        {
            Text = C.ocr(),
            Size = new Size(120, 30),
            Location = new Point(160, 75),
            BackColor = Color.FromArgb(70, 100, 130),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat
        };
        addFilesButton.FlatAppearance.BorderSize = 0;
        addFilesButton.Click += AddFilesButton_Click;
        Controls.Add(addFilesButton);

        Button editButton = new Button
        {
            Text = C.ocs(),
            Size = new Size(120, 30),
            Location = new Point(20, 115),
            BackColor = Color.FromArgb(70, 70, 70),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat
        };
        editButton.FlatAppearance.BorderSize = 0;
        editButton.Click += EditButton_Click;
        Controls.Add(editButton);

        Button deleteButton = new Button
        {
            Text = C.mvf(),
            Size = new Size(120, 30),
            Location = new Point(160, 115),
            BackColor = Color.FromArgb(120, 50, 50),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat
        };
        deleteButton.FlatAppearance.BorderSize = 0;
        deleteButton.Click += DeleteButton_Click;
        Controls.Add(deleteButton);

        Button cancelButton = new Button
        {
            Text = C.mol(),
            Size = new Size(260, 30),
            Location = new Point(20, 155),
            BackColor = Color.FromArgb(70, 70, 70),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            DialogResult = DialogResult.Cancel
        };
        cancelButton.FlatAppearance.BorderSize = 0;
        Controls.Add(cancelButton);

        // Escape clicks the cancel button, which closes the form with DialogResult.Cancel.
        CancelButton = cancelButton;
        App.Common.WindowDarkMode.ApplyDarkMode(this);
    }

    private void AddButton_Click(object sender, EventArgs e)
    {
        // The four handlers differ only in the string-table value they store. The value set just
        // before Close is what GetSelectedValue returns.
        selectedValue = C.kjd();
        Close();
    }

    private void AddFilesButton_Click(object sender, EventArgs e)
    {
        selectedValue = C.kjj();
        Close();
    }

    private void EditButton_Click(object sender, EventArgs e)
    {
        selectedValue = C.lxq();
        Close();
    }

    private void DeleteButton_Click(object sender, EventArgs e)
    {
        selectedValue = C.lxu();
        Close();
    }
}
