using System;
using System.Drawing;
using System.Windows.Forms;
using App.Common;
using App.Strings;

namespace Overlay;

/// <summary>
/// The compact chat window that OverlayForm.ToggleOverlay opens over the main window's bounds while
/// the main window is minimised. A line entered here goes to the command callback, function and
/// Ctrl keys go to the key callback, and closing the window calls the close callback, which brings
/// the main window back. The initial text, when given, is put in the input box.
/// </summary>
public class PopupForm : BaseForm
{
    private readonly Action<string> commandHandler;
    private readonly Action closeHandler;
    private readonly Action<Keys> keyHandler;
    private readonly TextBox input;

    public PopupForm(Action<string> onCommand, Action onClose, Action<Keys> onKey, string initial)
    {
        commandHandler = onCommand;
        closeHandler = onClose;
        keyHandler = onKey;
        BackColor = Color.FromArgb(14, 42, 12);
        ShowInTaskbar = true;
        KeyPreview = true;
        input = new TextBox
        {
            Dock = DockStyle.Bottom,
            BorderStyle = BorderStyle.None,
            BackColor = Color.FromArgb(14, 42, 12),
            ForeColor = Color.White,
            Font = new Font(StringTable.GetString101(), 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte)129),
            Text = initial ?? StringTable.GetString31()
        };
        input.KeyPress += OnInputKeyPress;
        Controls.Add(input);
        KeyDown += OnPopupKeyDown;
        FormClosed += OnPopupClosed;
        WindowDarkMode.ApplyDarkMode(this);
    }

    /// <summary>
    /// The popup keeps the normal z-order: it is not kept above other windows.
    /// </summary>
    public void ApplyNormalPriority()
    {
        TopMost = false;
    }

    private void OnInputKeyPress(object sender, KeyPressEventArgs e)
    {
        if (e.KeyChar != '\r')
        {
            return;
        }
        e.Handled = true;
        string text = input.Text;
        input.Text = StringTable.GetString31();
        commandHandler?.Invoke(text);
    }

    private void OnPopupKeyDown(object sender, KeyEventArgs e)
    {
        if ((e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F8) || e.Control)
        {
            keyHandler?.Invoke(e.KeyData);
        }
    }

    private void OnPopupClosed(object sender, FormClosedEventArgs e)
    {
        closeHandler?.Invoke();
    }
}
