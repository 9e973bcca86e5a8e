/*
 * Shows one entry's name, rank, date and source in read-only text boxes, with two rows of action
 * buttons and an award list panel below them. Callers set AwardId and the public text boxes, then
 * fill the award panel through LoadAwardsAsync. The action handlers read AwardId or
 * nameTextBox.Text, so those values must be set before a button is used. Most actions hide the
 * form instead of closing it, so one instance is reused across shows.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Quavarex.Component;
using App.Strings;
using Overlay;
using App.Common;

namespace Dialogs;

public class AwardDetailForm : BaseForm
{
    /// <summary>
    /// Passed to every GameActions call and to the note and comment forms. Nothing in this class
    /// assigns it.
    /// </summary>
    public int AwardId;
    private AwardPanel awardPanel;
    private Label awardsLabel;
    private System.ComponentModel.IContainer components;
    private Panel infoPanel;
    private Panel buttonPanel;
    private Button friendButton;
    private Button inviteButton;
    private Label nameLabel;
    private Label rankLabel;
    private Label dateLabel;
    public TextBox nameTextBox;
    public TextBox rankTextBox;
    public TextBox dateTextBox;
    private Button mentionButton;
    private Button chatButton;
    private Label sourceLabel;
    public TextBox sourceTextBox;
    private Button profileButton;
    private Button helpButton;
    private Button filterButton;
    private Button commentButton;

    public AwardDetailForm()
    {
        InitializeComponent();
        WindowDarkMode.ApplyDarkMode(this);
        // Runs after InitializeComponent, so the award label and panel sit below the button panel
        // built there. The button panel starts at y 165 and is 76 high, so it ends at y 241; the
        // label starts at 251.
        CreateAwardSection();
        // With KeyPreview, the form sees Escape before the focused text box or button does, so
        // Escape hides the form from any child control.
        KeyPreview = true;
        KeyDown += OnFormKeyDown;
    }

    private void OnFormKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode != Keys.Escape) return;
        Visible = false;
    }

    private void CreateAwardSection()
    {
        this.awardsLabel = new Label
        {
            Text = StringTable.GetString2744(),
            ForeColor = Color.Gold,
            Font = new Font(StringTable.GetString101(), 11, FontStyle.Bold),
            Location = new Point(12, 251),
            AutoSize = true
        };
        this.awardPanel = new AwardPanel
        {
            Location = new Point(12, 276),
            Size = new Size(296, 190)
        };
        // Falls back to the form itself when the base ContentPanel is null.
        Control host = base.ContentPanel ?? (Control)this;
        host.Controls.Add(this.awardsLabel);
        host.Controls.Add(this.awardPanel);
    }

    public async Task LoadAwardsAsync(System.Collections.Generic.List<AwardData> awards)
    {
        await this.awardPanel.ShowAwardsAsync(awards);
    }

    public void RefreshList()
    {
        // Only clears the panel. New awards need another LoadAwardsAsync call.
        this.awardPanel.ClearPanels();
    }

    private void OnMentionClick(object? sender, EventArgs e)
    {
        // The name is wrapped in a prefix and suffix, and this form is hidden before the overlay
        // input is focused. The caret is then moved to the end of the inserted text.
        OverlayForm.Instance().inputBox.Text = StringTable.GetString2787() + this.nameTextBox.Text + StringTable.GetString265();
        this.Visible = false;
        OverlayForm.Instance().inputBox.Focus();
        OverlayForm.Instance().inputBox.SelectionStart = OverlayForm.Instance().inputBox.Text.Length;
    }

    private void OnFriendClick(object? sender, EventArgs e)
    {
        GameActions.AddFriend(AwardId);
        this.Visible = false;
    }

    /// <summary>
    /// A user's close only hides the form, so the one instance stays alive and can be shown again
    /// with new data. Dispose therefore runs only when the owner disposes it or the application ends.
    /// </summary>
    private void OnFormClosing(object? sender, FormClosingEventArgs e)
    {
        this.Visible = false;
        // The form is hidden even when the close goes ahead, for example when CloseReason is
        // ApplicationExitCall.
        e.Cancel = e.CloseReason == CloseReason.UserClosing;
    }

    private void OnChatClick(object? sender, EventArgs e)
    {
        GameActions.OpenPrivateChat(AwardId);
        this.Visible = false;
    }

    private void OnInviteClick(object? sender, EventArgs e)
    {
        GameActions.InviteToGame(AwardId);
        this.Visible = false;
    }

    private void OnProfileClick(object? sender, EventArgs e)
    {
        GameActions.ShowProfile(AwardId);
    }

    public void ShowDetailDialog(string text)
    {
        // Opens modally with this form as owner, passing the current name and the caller's text.
        new NoteEditorForm(AwardId, this.nameTextBox.Text, text).ShowDialog(this);
    }

    private void OnHelpClick(object? sender, EventArgs e)
    {
        string name = this.nameTextBox.Text;
        // The help form is restored first, then asked to open a thread for the captured name.
        OverlayForm.RestoreWindow(OverlayForm.GetHelpForm());
        OverlayForm.GetHelpForm().OpenThread(name);
        this.Visible = false;
    }

    private void OnFilterClick(object? sender, EventArgs e)
    {
        string name = this.nameTextBox.Text;
        // Any answer but Yes returns before the file is read.
        if (MessageDialog.ShowConfirm(name + StringTable.GetString2788(), StringTable.GetString2789()) != DialogResult.Yes) return;
        try
        {
            var listPath = StringTable.GetString259();
            var content = StringTable.GetString31();
            if (System.IO.File.Exists(listPath))
            {
                // Trimming drops a trailing newline, so the appended separator doesn't follow an
                // empty line.
                content = System.IO.File.ReadAllText(listPath).Trim();
            }

            // Splitting on both \r and \n with RemoveEmptyEntries handles CRLF and LF alike:
            // "a\r\nb" yields "a" and "b".
            string[] lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            bool exists = false;
            foreach (string line in lines)
            {
                // The match is trimmed and case-insensitive, so " Bob " in the file matches the
                // name "bob".
                if (!line.Trim().Equals(name, StringComparison.OrdinalIgnoreCase)) continue;
                exists = true;
                break;
            }
            
            if (exists)
            {
                MessageDialog.ShowMessage(StringTable.GetString2790(), StringTable.GetString529());
                return;
            }
                
            // Empty content becomes just the name; otherwise content "a" and name "b" give "a",
            // the separator, then "b". WriteAllText replaces the whole file.
            string newContent = string.IsNullOrEmpty(content) ? name : content + StringTable.GetString2423() + name;
            System.IO.File.WriteAllText(listPath, newContent);
            
            // The overlay reloads its lists only after the write has succeeded.
            OverlayForm.Instance().LoadWordLists();
            MessageDialog.ShowMessage(name + StringTable.GetString2791(), StringTable.GetString2792());
            this.Visible = false;
        }
        catch (Exception)
        {
            // Any failure in reading, writing or reloading shows one generic error and leaves the
            // form visible.
            MessageDialog.ShowMessage(StringTable.GetString2793(), StringTable.GetString773());
        }
    }

    private void OnCommentClick(object? sender, EventArgs e)
    {
        var commentForm = new CommentForm(AwardId, this.nameTextBox.Text);
        // The form is hidden and the confirmation shown only when the comment dialog returns OK.
        if (commentForm.ShowDialog(this) == DialogResult.OK)
        {
            this.Visible = false;
            MessageDialog.ShowMessage(StringTable.GetString2794(), StringTable.GetString529());
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.infoPanel = new Panel();
        this.nameTextBox = new TextBox();
        this.rankTextBox = new TextBox();
        this.dateTextBox = new TextBox();
        this.sourceTextBox = new TextBox();
        this.nameLabel = new Label();
        this.rankLabel = new Label();
        this.dateLabel = new Label();
        this.sourceLabel = new Label();
        this.buttonPanel = new Panel();
        this.mentionButton = new Button();
        this.helpButton = new Button();
        this.friendButton = new Button();
        this.inviteButton = new Button();
        this.chatButton = new Button();
        this.profileButton = new Button();
        this.filterButton = new Button();
        this.commentButton = new Button();
        this.infoPanel.SuspendLayout();
        this.buttonPanel.SuspendLayout();
        this.SuspendLayout();
        this.infoPanel.BackColor = Color.FromArgb(37, 37, 37);
        this.infoPanel.Controls.Add(this.nameLabel);
        this.infoPanel.Controls.Add(this.nameTextBox);
        this.infoPanel.Controls.Add(this.rankLabel);
        this.infoPanel.Controls.Add(this.rankTextBox);
        this.infoPanel.Controls.Add(this.dateLabel);
        this.infoPanel.Controls.Add(this.dateTextBox);
        this.infoPanel.Controls.Add(this.sourceLabel);
        this.infoPanel.Controls.Add(this.sourceTextBox);
        this.infoPanel.Location = new Point(12, 12);
        this.infoPanel.Name = StringTable.GetString2795();
        this.infoPanel.Size = new Size(296, 145);
        this.infoPanel.TabIndex = 1;
        this.nameLabel.Font = new Font(StringTable.GetString101(), 9F, FontStyle.Bold);
        this.nameLabel.ForeColor = Color.FromArgb(180, 180, 180);
        this.nameLabel.Location = new Point(15, 12);
        this.nameLabel.Name = StringTable.GetString2038();
        this.nameLabel.Size = new Size(70, 20);
        this.nameLabel.TabIndex = 6;
        this.nameLabel.Text = StringTable.GetString2320();
        this.nameLabel.TextAlign = ContentAlignment.MiddleLeft;
        this.nameTextBox.BackColor = Color.FromArgb(37, 37, 37);
        this.nameTextBox.BorderStyle = BorderStyle.None;
        this.nameTextBox.Font = new Font(StringTable.GetString101(), 10F);
        this.nameTextBox.ForeColor = Color.White;
        this.nameTextBox.Location = new Point(95, 12);
        this.nameTextBox.Name = StringTable.GetString2796();
        this.nameTextBox.ReadOnly = true;
        this.nameTextBox.Size = new Size(180, 18);
        this.nameTextBox.TabIndex = 0;
        this.rankLabel.Font = new Font(StringTable.GetString101(), 9F, FontStyle.Bold);
        this.rankLabel.ForeColor = Color.FromArgb(180, 180, 180);
        this.rankLabel.Location = new Point(15, 42);
        this.rankLabel.Name = StringTable.GetString1661();
        this.rankLabel.Size = new Size(70, 20);
        this.rankLabel.TabIndex = 7;
        this.rankLabel.Text = StringTable.GetString2747();
        this.rankLabel.TextAlign = ContentAlignment.MiddleLeft;
        this.rankTextBox.BackColor = Color.FromArgb(37, 37, 37);
        this.rankTextBox.BorderStyle = BorderStyle.None;
        this.rankTextBox.Font = new Font(StringTable.GetString101(), 10F);
        this.rankTextBox.ForeColor = Color.FromArgb(129, 199, 132);
        this.rankTextBox.Location = new Point(95, 42);
        this.rankTextBox.Name = StringTable.GetString2797();
        this.rankTextBox.ReadOnly = true;
        this.rankTextBox.Size = new Size(180, 18);
        this.rankTextBox.TabIndex = 1;
        this.dateLabel.Font = new Font(StringTable.GetString101(), 9F, FontStyle.Bold);
        this.dateLabel.ForeColor = Color.FromArgb(180, 180, 180);
        this.dateLabel.Location = new Point(15, 72);
        this.dateLabel.Name = StringTable.GetString2798();
        this.dateLabel.Size = new Size(70, 20);
        this.dateLabel.TabIndex = 8;
        this.dateLabel.Text = StringTable.GetString573();
        this.dateLabel.TextAlign = ContentAlignment.MiddleLeft;
        this.dateTextBox.BackColor = Color.FromArgb(37, 37, 37);
        this.dateTextBox.BorderStyle = BorderStyle.None;
        this.dateTextBox.Font = new Font(StringTable.GetString101(), 10F);
        this.dateTextBox.ForeColor = Color.FromArgb(255, 183, 77);
        this.dateTextBox.Location = new Point(95, 72);
        this.dateTextBox.Name = StringTable.GetString2799();
        this.dateTextBox.ReadOnly = true;
        this.dateTextBox.Size = new Size(180, 18);
        this.dateTextBox.TabIndex = 2;
        this.sourceLabel.Font = new Font(StringTable.GetString101(), 9F, FontStyle.Bold);
        this.sourceLabel.ForeColor = Color.FromArgb(180, 180, 180);
        this.sourceLabel.Location = new Point(15, 102);
        this.sourceLabel.Name = StringTable.GetString2800();
        this.sourceLabel.Size = new Size(70, 20);
        this.sourceLabel.TabIndex = 12;
        this.sourceLabel.Text = StringTable.GetString2801();
        this.sourceLabel.TextAlign = ContentAlignment.MiddleLeft;
        this.sourceTextBox.BackColor = Color.FromArgb(37, 37, 37);
        this.sourceTextBox.BorderStyle = BorderStyle.None;
        this.sourceTextBox.Font = new Font(StringTable.GetString101(), 10F);
        this.sourceTextBox.ForeColor = Color.FromArgb(244, 143, 177);
        this.sourceTextBox.Location = new Point(95, 102);
        this.sourceTextBox.Name = StringTable.GetString2802();
        this.sourceTextBox.ReadOnly = true;
        this.sourceTextBox.Size = new Size(180, 18);
        this.sourceTextBox.TabIndex = 11;
        this.buttonPanel.BackColor = Color.FromArgb(37, 37, 37);
        this.buttonPanel.Controls.Add(this.mentionButton);
        this.buttonPanel.Controls.Add(this.helpButton);
        this.buttonPanel.Controls.Add(this.friendButton);
        this.buttonPanel.Controls.Add(this.inviteButton);
        this.buttonPanel.Controls.Add(this.chatButton);
        this.buttonPanel.Controls.Add(this.profileButton);
        this.buttonPanel.Controls.Add(this.filterButton);
        this.buttonPanel.Controls.Add(this.commentButton);
        this.buttonPanel.Location = new Point(12, 165);
        this.buttonPanel.Name = StringTable.GetString2803();
        this.buttonPanel.Size = new Size(296, 76);
        this.buttonPanel.TabIndex = 2;
        this.mentionButton.BackColor = Color.FromArgb(66, 66, 66);
        this.mentionButton.FlatAppearance.BorderSize = 0;
        this.mentionButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(80, 80, 80);
        this.mentionButton.FlatStyle = FlatStyle.Flat;
        this.mentionButton.Font = new Font(StringTable.GetString101(), 9F);
        this.mentionButton.ForeColor = Color.White;
        this.mentionButton.Location = new Point(8, 6);
        this.mentionButton.Name = StringTable.GetString124();
        this.mentionButton.Size = new Size(66, 28);
        this.mentionButton.TabIndex = 9;
        this.mentionButton.Text = StringTable.GetString2804();
        this.mentionButton.UseVisualStyleBackColor = false;
        this.mentionButton.Cursor = Cursors.Hand;
        this.mentionButton.Click += OnMentionClick;
        this.helpButton.BackColor = Color.FromArgb(103, 58, 183);
        this.helpButton.FlatAppearance.BorderSize = 0;
        this.helpButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(126, 87, 194);
        this.helpButton.FlatStyle = FlatStyle.Flat;
        this.helpButton.Font = new Font(StringTable.GetString101(), 9F);
        this.helpButton.ForeColor = Color.White;
        this.helpButton.Location = new Point(80, 6);
        this.helpButton.Name = StringTable.GetString2805();
        this.helpButton.Size = new Size(66, 28);
        this.helpButton.TabIndex = 13;
        this.helpButton.Text = StringTable.GetString2806();
        this.helpButton.UseVisualStyleBackColor = false;
        this.helpButton.Cursor = Cursors.Hand;
        this.helpButton.Click += OnHelpClick;
        this.friendButton.BackColor = Color.FromArgb(56, 142, 60);
        this.friendButton.FlatAppearance.BorderSize = 0;
        this.friendButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(76, 175, 80);
        this.friendButton.FlatStyle = FlatStyle.Flat;
        this.friendButton.Font = new Font(StringTable.GetString101(), 9F);
        this.friendButton.ForeColor = Color.White;
        this.friendButton.Location = new Point(152, 6);
        this.friendButton.Name = StringTable.GetString130();
        this.friendButton.Size = new Size(66, 28);
        this.friendButton.TabIndex = 3;
        this.friendButton.Text = StringTable.GetString2807();
        this.friendButton.UseVisualStyleBackColor = false;
        this.friendButton.Cursor = Cursors.Hand;
        this.friendButton.Click += OnFriendClick;
        this.inviteButton.BackColor = Color.FromArgb(255, 152, 0);
        this.inviteButton.FlatAppearance.BorderSize = 0;
        this.inviteButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(255, 183, 77);
        this.inviteButton.FlatStyle = FlatStyle.Flat;
        this.inviteButton.Font = new Font(StringTable.GetString101(), 9F);
        this.inviteButton.ForeColor = Color.White;
        this.inviteButton.Location = new Point(224, 6);
        this.inviteButton.Name = StringTable.GetString126();
        this.inviteButton.Size = new Size(64, 28);
        this.inviteButton.TabIndex = 5;
        this.inviteButton.Text = StringTable.GetString2808();
        this.inviteButton.UseVisualStyleBackColor = false;
        this.inviteButton.Cursor = Cursors.Hand;
        this.inviteButton.Click += OnInviteClick;
        this.chatButton.BackColor = Color.FromArgb(33, 150, 243);
        this.chatButton.FlatAppearance.BorderSize = 0;
        this.chatButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(100, 181, 246);
        this.chatButton.FlatStyle = FlatStyle.Flat;
        this.chatButton.Font = new Font(StringTable.GetString101(), 9F);
        this.chatButton.ForeColor = Color.White;
        this.chatButton.Location = new Point(8, 40);
        this.chatButton.Name = StringTable.GetString128();
        this.chatButton.Size = new Size(66, 28);
        this.chatButton.TabIndex = 10;
        this.chatButton.Text = StringTable.GetString2809();
        this.chatButton.UseVisualStyleBackColor = false;
        this.chatButton.Cursor = Cursors.Hand;
        this.chatButton.Click += OnChatClick;
        this.profileButton.BackColor = Color.FromArgb(97, 97, 97);
        this.profileButton.FlatAppearance.BorderSize = 0;
        this.profileButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(117, 117, 117);
        this.profileButton.FlatStyle = FlatStyle.Flat;
        this.profileButton.Font = new Font(StringTable.GetString101(), 9F);
        this.profileButton.ForeColor = Color.White;
        this.profileButton.Location = new Point(80, 40);
        this.profileButton.Name = StringTable.GetString2810();
        this.profileButton.Size = new Size(66, 28);
        this.profileButton.TabIndex = 11;
        this.profileButton.Text = StringTable.GetString2811();
        this.profileButton.UseVisualStyleBackColor = false;
        this.profileButton.Cursor = Cursors.Hand;
        this.profileButton.Click += OnProfileClick;
        this.filterButton.BackColor = Color.FromArgb(158, 158, 158);
        this.filterButton.FlatAppearance.BorderSize = 0;
        this.filterButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(189, 189, 189);
        this.filterButton.FlatStyle = FlatStyle.Flat;
        this.filterButton.Font = new Font(StringTable.GetString101(), 9F);
        this.filterButton.ForeColor = Color.White;
        this.filterButton.Location = new Point(152, 40);
        this.filterButton.Name = StringTable.GetString2812();
        this.filterButton.Size = new Size(66, 28);
        this.filterButton.TabIndex = 14;
        this.filterButton.Text = StringTable.GetString2813();
        this.filterButton.UseVisualStyleBackColor = false;
        this.filterButton.Cursor = Cursors.Hand;
        this.filterButton.Click += OnFilterClick;
        this.commentButton.BackColor = Color.FromArgb(198, 40, 40);
        this.commentButton.FlatAppearance.BorderSize = 0;
        this.commentButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(229, 57, 53);
        this.commentButton.FlatStyle = FlatStyle.Flat;
        this.commentButton.Font = new Font(StringTable.GetString101(), 9F);
        this.commentButton.ForeColor = Color.White;
        this.commentButton.Location = new Point(224, 40);
        this.commentButton.Name = StringTable.GetString2814();
        this.commentButton.Size = new Size(64, 28);
        this.commentButton.TabIndex = 12;
        this.commentButton.Text = StringTable.GetString2815();
        this.commentButton.UseVisualStyleBackColor = false;
        this.commentButton.Cursor = Cursors.Hand;
        this.commentButton.Click += OnCommentClick;
        this.AutoScaleMode = AutoScaleMode.None;
        this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.BackColor = Color.FromArgb(37, 37, 37);
        this.ClientSize = new Size(320, 476);
        this.Controls.Add(this.buttonPanel);
        this.Controls.Add(this.infoPanel);
        this.FormBorderStyle = FormBorderStyle.FixedSingle;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = StringTable.GetString2816();
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = StringTable.GetString1531();
        this.FormClosing += OnFormClosing;
        this.infoPanel.ResumeLayout(false);
        this.infoPanel.PerformLayout();
        this.buttonPanel.ResumeLayout(false);
        this.ResumeLayout(false);
    }
}
