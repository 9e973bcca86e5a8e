/*
 * Shows a modal three-button prompt. The buttons carry the DialogResult values Yes, No and Cancel,
 * so clicking one sets the form's DialogResult and closes it without any handler.
 * MessageDialog.ShowChoice returns that result directly from ShowDialog.
 */
using System.Drawing;
using System.Windows.Forms;
using C = App.Strings.StringTable;

namespace Dialogs;

public class ChoiceDialog : App.Common.BaseForm
{
    public ChoiceDialog(string message, string title)
    {
        Text = title;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(45, 45, 45);
        ForeColor = Color.White;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        // The layout is fixed: the message label spans 310 of the 350 pixels, and the three
        // 80-pixel buttons sit at x 35, 135 and 235, with 20 pixels between them.
        ClientSize = new Size(350, 130);

        Label messageLabel = new Label
        {
            Text = message,
            Location = new Point(20, 15),
            Size = new Size(310, 60),
            Font = new Font(C.GetString101(), 10f)
        };
        Controls.Add(messageLabel);

        Button okButton = new Button
        {
            Text = C.ocn(),
            Size = new Size(80, 30),
            Location = new Point(35, 85),
            BackColor = Color.FromArgb(70, 70, 70),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            DialogResult = DialogResult.Yes
        };
        okButton.FlatAppearance.BorderSize = 0;
        Controls.Add(okButton);

        Button noButton = new Button
        {
            Text = C.ocp(),
            Size = new Size(80, 30),
            Location = new Point(135, 85),
            BackColor = Color.FromArgb(70, 70, 70),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            DialogResult = DialogResult.No
        };
        noButton.FlatAppearance.BorderSize = 0;
        Controls.Add(noButton);

        Button cancelButton = new Button
        {
            Text = C.mol(),
            Size = new Size(80, 30),
            Location = new Point(235, 85),
            BackColor = Color.FromArgb(70, 70, 70),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            DialogResult = DialogResult.Cancel
        };
        cancelButton.FlatAppearance.BorderSize = 0;
        Controls.Add(cancelButton);

        // Escape clicks this button, and closing from the title bar also makes ShowDialog return
        // Cancel.
        CancelButton = cancelButton;
        // This runs last so that the dark styling reaches every control added above.
        App.Common.WindowDarkMode.ApplyDarkMode(this);
    }
}
