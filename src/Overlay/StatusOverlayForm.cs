using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using App.Strings;

namespace Overlay;

/// <summary>
/// The small status tip that OverlayForm shows over a visible game window (ShowItemsOnUi): a list
/// of user names. Collapsed it shows the first line only; expanded, all of them. It never takes
/// the focus and is positioned by its owner (OverlayForm.RepositionTip).
/// </summary>
public class StatusOverlayForm : Form
{
    private const int CollapsedCount = 1;
    private readonly Label listLabel;

    public StatusOverlayForm()
    {
        FormBorderStyle = FormBorderStyle.None;
        ShowInTaskbar = false;
        TopMost = true;
        StartPosition = FormStartPosition.Manual;
        BackColor = Color.FromArgb(37, 37, 37);
        Padding = new Padding(8);
        listLabel = new Label
        {
            AutoSize = true,
            ForeColor = Color.White,
            BackColor = Color.Transparent,
            Font = new Font(StringTable.GetString101(), 9f, FontStyle.Regular, GraphicsUnit.Point, (byte)129),
            Location = new Point(8, 8)
        };
        Controls.Add(listLabel);
    }

    protected override bool ShowWithoutActivation => true;

    /// <summary>
    /// Shows the user names, one per line, and sizes the tip to them.
    /// </summary>
    public void ShowItems(List<(string userId, string userName)> items, bool expanded)
    {
        StringBuilder text = new StringBuilder();
        if (items != null)
        {
            int count = expanded ? items.Count : System.Math.Min(CollapsedCount, items.Count);
            for (int i = 0; i < count; i++)
            {
                if (i > 0) text.Append(StringTable.GetString72());
                text.Append(items[i].userName);
            }
        }
        listLabel.Text = text.ToString();
        ClientSize = new Size(listLabel.PreferredWidth + 16, listLabel.PreferredHeight + 16);
    }
}
