/*
 * Shows the player's title, level, counters and score in labels that a Windows Forms timer
 * rewrites from Instance() and GameObjectMap(). An award panel sits below the stats panel. The
 * constructor builds the layout first, then the award section, then applies dark mode. Escape and
 * user closes hide the form instead of closing it.
 */
namespace Dialogs;

using static Overlay.OverlayForm;
using static Overlay.LevelProgress;
using Overlay;
using Quavarex.Component;

using App.Common;
using App.Strings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

public class StatusForm : BaseForm
{
    private AwardPanel awardPanel;

    private Label awardsHeaderLabel;

    private IContainer components = null;

    private Panel statusPanel;

    private Label winsCaptionLabel;

    private Label streakCaptionLabel;

    private System.Windows.Forms.Timer refreshTimer;

    private Label winsLabel;

    private Label streakLabel;

    private Label titleCaptionLabel;

    private Label titleLabel;

    private Label rankCaptionLabel;

    public Label RankValue;

    private Label moneyCaptionLabel;

    private Label moneyLabel;

    private Button refreshButton;

    private Button listButton;

    public StatusForm()
    {
        InitializeComponent();
        InitializeAwardSection();
        WindowDarkMode.ApplyDarkMode(this);
        KeyPreview = true;
        KeyDown += OnKeyDownHandler;
    }

    private void OnKeyDownHandler(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Escape)
        {
            Visible = false;
        }
    }

    private void InitializeAwardSection()
    {
        // The header and panel go into ContentPanel when it exists, otherwise into the form
        // itself. The header at y 212 sits just below the stats panel, which ends at 202.
        awardsHeaderLabel = new Label
        {
            Text = StringTable.AwardsHeaderText(),
            ForeColor = Color.Gold,
            Font = new Font(StringTable.GetString101(), 11f, FontStyle.Bold),
            Location = new Point(12, 212),
            AutoSize = true
        };
        ((Control?)ContentPanel ?? this).Controls.Add(awardsHeaderLabel);
        // The panel spans y 237 to 432, inside the 445-pixel client height.
        awardPanel = new AwardPanel
        {
            Location = new Point(12, 237),
            Size = new Size(316, 195),
            EditMode = true
        };
        ((Control?)ContentPanel ?? this).Controls.Add(awardPanel);
    }

    public async Task AssignAwardsAsync(List<Quavarex.Component.AwardData> awards)
    {
        await awardPanel.ShowAwardsAsync(awards);
    }

    public void RefreshAwards()
    {
        awardPanel.ClearPanels();
    }

    /// <summary>
    /// The timer's Interval is never set, so the Windows Forms default applies. Each tick runs on
    /// the UI thread.
    /// </summary>
    private void OnRefreshTimerTick(object? sender, EventArgs e)
    {
        // 称号表示を更新
        int title_row = 1;
        // The level from the map is used only when the player has an entry with a level of at
        // least 1. For example, a missing entry gives row 1 and level 4 gives row 4.
        if (GameObjectMap().TryGetValue(Instance().playerId, out var value) && value.level >= 1)
        {
            title_row = value.level;
        }
        titleLabel.Text = $"{LevelNameOf(title_row)}{StringTable.GetString265()}{Instance().playerLevel}{StringTable.LevelSuffixText()}";
        winsLabel.Text = $"{Instance().comboCount}{StringTable.GetString80()}{Instance().matchCount}";
        streakLabel.Text = $"{Instance().winStreak}{StringTable.GetString80()}{Instance().maxWinStreak}";
        moneyLabel.Text = Instance().ScoreValue.ToString(StringTable.GetString71());
    }

    public void SetTimeText(long amount)
    {
        // Skips the update once the label has been disposed.
        if (!moneyLabel.IsDisposed)
        {
            moneyLabel.Text = amount.ToString(StringTable.GetString71());
        }
    }

    private async void OnRefreshButtonClick(object? sender, EventArgs e)
    {
        try
        {
            // A null task from InitializeAsync is replaced with a completed one, so the await
            // never receives null.
            await (MessageHandlers.InitializeAsync() ?? Task.CompletedTask);
        }
        catch
        {
        }
    }

    private void OnStatusFormClosing(object? sender, FormClosingEventArgs e)
    {
        // Only user closes are cancelled into a hide. Other close reasons proceed normally.
        if (e.CloseReason != CloseReason.UserClosing)
        {
            return;
        }
        Visible = false;
        e.Cancel = true;
    }

    private void OnStatusFormLoad(object? sender, EventArgs e)
    {
    }

    private void OnListButtonClick(object? sender, EventArgs e)
    {
        GetListPanel().Visible = true;
    }

    protected override void Dispose(bool disposing)
    {
        // refreshTimer was created with the components container, so disposing the container also
        // disposes the timer.
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        statusPanel = new System.Windows.Forms.Panel();
        titleCaptionLabel = new System.Windows.Forms.Label();
        titleLabel = new System.Windows.Forms.Label();
        winsCaptionLabel = new System.Windows.Forms.Label();
        winsLabel = new System.Windows.Forms.Label();
        streakCaptionLabel = new System.Windows.Forms.Label();
        streakLabel = new System.Windows.Forms.Label();
        rankCaptionLabel = new System.Windows.Forms.Label();
        RankValue = new System.Windows.Forms.Label();
        moneyCaptionLabel = new System.Windows.Forms.Label();
        moneyLabel = new System.Windows.Forms.Label();
        refreshButton = new System.Windows.Forms.Button();
        listButton = new System.Windows.Forms.Button();
        refreshTimer = new System.Windows.Forms.Timer(components);
        statusPanel.SuspendLayout();
        SuspendLayout();
        statusPanel.BackColor = System.Drawing.Color.FromArgb(37, 37, 37);
        // 称号ラベル追加
        titleCaptionLabel.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Bold);
        titleCaptionLabel.ForeColor = Color.FromArgb(180, 180, 180);
        titleCaptionLabel.Location = new Point(15, 12);
        titleCaptionLabel.Name = StringTable.TitleCaptionName();
        titleCaptionLabel.Size = new Size(70, 20);
        titleCaptionLabel.TabIndex = 8;
        titleCaptionLabel.Text = StringTable.TitleCaptionText();
        titleCaptionLabel.TextAlign = ContentAlignment.MiddleLeft;
        titleLabel.Font = new Font(StringTable.GetString101(), 10f, FontStyle.Bold);
        titleLabel.ForeColor = Color.FromArgb(129, 199, 132);
        titleLabel.Location = new Point(95, 12);
        titleLabel.Name = StringTable.TitleValueName();
        titleLabel.Size = new Size(200, 20);
        titleLabel.TabIndex = 9;
        titleLabel.TextAlign = ContentAlignment.MiddleLeft;
        statusPanel.Controls.Add(titleCaptionLabel);
        statusPanel.Controls.Add(titleLabel);
        statusPanel.Controls.Add(winsCaptionLabel);
        statusPanel.Controls.Add(winsLabel);
        statusPanel.Controls.Add(streakCaptionLabel);
        statusPanel.Controls.Add(streakLabel);
        statusPanel.Controls.Add(rankCaptionLabel);
        statusPanel.Controls.Add(RankValue);
        statusPanel.Controls.Add(moneyCaptionLabel);
        statusPanel.Controls.Add(moneyLabel);
        statusPanel.Controls.Add(refreshButton);
        statusPanel.Controls.Add(listButton);
        statusPanel.Location = new System.Drawing.Point(12, 12);
        statusPanel.Name = StringTable.StatusPanelName();
        statusPanel.Size = new System.Drawing.Size(316, 190);
        statusPanel.TabIndex = 1;

        winsCaptionLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 9f, System.Drawing.FontStyle.Bold);
        winsCaptionLabel.ForeColor = System.Drawing.Color.FromArgb(180, 180, 180);
        winsCaptionLabel.Location = new System.Drawing.Point(15, 40);
        winsCaptionLabel.Name = StringTable.WinsCaptionName();
        winsCaptionLabel.Size = new System.Drawing.Size(70, 20);
        winsCaptionLabel.TabIndex = 2;
        winsCaptionLabel.Text = StringTable.WinsCaptionText();
        winsCaptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        winsLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 9f);
        winsLabel.ForeColor = System.Drawing.Color.FromArgb(100, 181, 246);
        winsLabel.Location = new System.Drawing.Point(95, 40);
        winsLabel.Name = StringTable.WinsValueName();
        winsLabel.Size = new System.Drawing.Size(205, 20);
        winsLabel.TabIndex = 6;
        winsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        streakCaptionLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 9f, System.Drawing.FontStyle.Bold);
        streakCaptionLabel.ForeColor = System.Drawing.Color.FromArgb(180, 180, 180);
        streakCaptionLabel.Location = new System.Drawing.Point(15, 68);
        streakCaptionLabel.Name = StringTable.StreakCaptionName();
        streakCaptionLabel.Size = new System.Drawing.Size(70, 20);
        streakCaptionLabel.TabIndex = 3;
        streakCaptionLabel.Text = StringTable.StreakCaptionText();
        streakCaptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        streakLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 9f);
        streakLabel.ForeColor = System.Drawing.Color.FromArgb(239, 83, 80);
        streakLabel.Location = new System.Drawing.Point(95, 68);
        streakLabel.Name = StringTable.StreakValueName();
        streakLabel.Size = new System.Drawing.Size(205, 20);
        streakLabel.TabIndex = 7;
        streakLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        rankCaptionLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 9f, System.Drawing.FontStyle.Bold);
        rankCaptionLabel.ForeColor = System.Drawing.Color.FromArgb(180, 180, 180);
        rankCaptionLabel.Location = new System.Drawing.Point(15, 96);
        rankCaptionLabel.Name = StringTable.RankCaptionName();
        rankCaptionLabel.Size = new System.Drawing.Size(70, 20);
        rankCaptionLabel.TabIndex = 10;
        rankCaptionLabel.Text = StringTable.RankCaptionText();
        rankCaptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        RankValue.Font = new System.Drawing.Font(StringTable.GetString101(), 9f);
        RankValue.ForeColor = System.Drawing.Color.FromArgb(255, 183, 77);
        RankValue.Location = new System.Drawing.Point(95, 96);
        RankValue.Name = StringTable.RankValueName();
        RankValue.Size = new System.Drawing.Size(205, 20);
        RankValue.TabIndex = 11;
        RankValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        moneyCaptionLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 9f, System.Drawing.FontStyle.Bold);
        moneyCaptionLabel.ForeColor = System.Drawing.Color.FromArgb(180, 180, 180);
        moneyCaptionLabel.Location = new System.Drawing.Point(15, 124);
        moneyCaptionLabel.Name = StringTable.MoneyCaptionName();
        moneyCaptionLabel.Size = new System.Drawing.Size(70, 20);
        moneyCaptionLabel.TabIndex = 13;
        moneyCaptionLabel.Text = StringTable.MoneyCaptionText();
        moneyCaptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        moneyLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 10f, System.Drawing.FontStyle.Bold);
        moneyLabel.ForeColor = System.Drawing.Color.FromArgb(0, 220, 200);
        moneyLabel.Location = new System.Drawing.Point(95, 124);
        moneyLabel.Name = StringTable.MoneyValueName();
        moneyLabel.Size = new System.Drawing.Size(120, 20);
        moneyLabel.TabIndex = 14;
        moneyLabel.Text = StringTable.GetString158();
        moneyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        refreshButton.BackColor = Color.FromArgb(0, 188, 170);
        refreshButton.FlatAppearance.BorderSize = 0;
        refreshButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(0, 220, 200);
        refreshButton.FlatStyle = FlatStyle.Flat;
        refreshButton.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Bold);
        refreshButton.ForeColor = Color.White;
        refreshButton.Location = new Point(224, 120);
        refreshButton.Name = StringTable.RefreshButtonName();
        refreshButton.Size = new Size(76, 26);
        refreshButton.TabIndex = 15;
        refreshButton.Text = StringTable.RefreshButtonText();
        refreshButton.Cursor = Cursors.Hand;
        refreshButton.Click += OnRefreshButtonClick;
        listButton.BackColor = System.Drawing.Color.FromArgb(33, 150, 243);
        listButton.FlatAppearance.BorderSize = 0;
        listButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(100, 181, 246);
        listButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        listButton.Font = new System.Drawing.Font(StringTable.GetString101(), 9f);
        listButton.ForeColor = System.Drawing.Color.White;
        listButton.Location = new System.Drawing.Point(224, 156);
        listButton.Name = StringTable.GetString130();
        listButton.Size = new System.Drawing.Size(76, 26);
        listButton.TabIndex = 12;
        listButton.Text = StringTable.ListButtonText();
        listButton.Cursor = System.Windows.Forms.Cursors.Hand;
        listButton.Click += OnListButtonClick;
        // 
        // refreshTimer (Timer)
        // 
        refreshTimer.Enabled = true;
        refreshTimer.Tick += OnRefreshTimerTick;
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
        AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        BackColor = System.Drawing.Color.FromArgb(37, 37, 37);
        ClientSize = new System.Drawing.Size(340, 445);
        Controls.Add(statusPanel);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = StringTable.StatusFormName();
        StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        Text = StringTable.StatusFormTitle();
        FormClosing += OnStatusFormClosing;
        Load += OnStatusFormLoad;
        statusPanel.ResumeLayout(false);
        ResumeLayout(false);
    }

}
