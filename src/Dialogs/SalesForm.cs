using System;
using System.Drawing;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Overlay;
using Quavarex;

namespace Dialogs
{
    /// <summary>
    /// The sales window (OverlayForm.GetStatusPanel()): one page of the offers in
    /// OverlayForm.GameSaleItems as a grid, the picked offer's name and price in the info panel, and
    /// its costume on the preview to the right. The server's panel message binds it to a shop code
    /// and opens it 270 pixels wide; an offer with detail widens it to 500 so the preview shows.
    /// </summary>
    public class SalesForm : BaseForm
    {
        /// <summary>
        /// The shop code the window is bound to (the panel message's title). Its first character
        /// tells the kind of shop; a hide message for another code leaves the window open.
        /// </summary>
        public string CurrentTitle = StringTable.GetString31();
        /// <summary>Page the grid shows; kept by GameSalesPanel.SetPage.</summary>
        public int CurrentSalePage;
        /// <summary>saleNo of the offer whose details are shown; -1 when none.</summary>
        public long SelectedSaleNo = -1L;
        /// <summary>Environment.TickCount64 when the user last closed the window; 0 once used.</summary>
        public long LastCloseTicks;

        public SalesHeaderBar HeaderBar;
        public Panel FooterBar;
        public GameSalesPanel SaleGrid;
        public InfoPanel InfoBar;
        /// <summary>
        /// The info panel and the shop code under the names the offers' tiles (InfoBox, ShopCode)
        /// use.
        /// </summary>
        public InfoPanel InfoBox => InfoBar;
        public string ShopCode => CurrentTitle;
        /// <summary>The grid, the selected offer and the page under the names the panel message uses.</summary>
        public GameSalesPanel EntryList => SaleGrid;
        public long SelectedId { get => SelectedSaleNo; set => SelectedSaleNo = value; }
        public int ScrollOffset { get => CurrentSalePage; set => CurrentSalePage = value; }
        public GamePreviewControl ItemPreview;
        private Button prevPageButton;
        private Button nextPageButton;

        public SalesForm()
        {
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
        }

        /// <summary>
        /// Selects the offer that was shown when the window was closed again, on the page where it
        /// now stands, and shows its details. Nothing changes when that offer is gone.
        /// </summary>
        public void ReopenLastEntry()
        {
            foreach (GameSaleItem sale in OverlayForm.GameSaleItems.Values)
            {
                if (sale.saleNo == SelectedSaleNo)
                {
                    SaleGrid.SetPage(sale.order / 24);
                    SaleGrid.SelectedIndex = sale.order % 24;
                    SaleGrid.RefreshTiles();
                    return;
                }
            }
        }

        private void OnPrevPageClick(object sender, EventArgs e)
        {
            SaleGrid.SetPage(CurrentSalePage - 1);
            SaleGrid.RefreshTiles();
        }

        private void OnNextPageClick(object sender, EventArgs e)
        {
            SaleGrid.SetPage(CurrentSalePage + 1);
            SaleGrid.RefreshTiles();
        }

        /// <summary>
        /// Hidden, not closed, when the user closes it, so the binding and the selection are still there for the next panel
        /// message; the time is kept so that one coming within 5 s reopens the last entry.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            LastCloseTicks = Environment.TickCount64;
            Visible = false;
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
        }

        private void InitializeComponent()
        {
            HeaderBar = new SalesHeaderBar();
            FooterBar = new Panel();
            prevPageButton = new Button();
            nextPageButton = new Button();
            SaleGrid = new GameSalesPanel();
            InfoBar = new InfoPanel();
            ItemPreview = new GamePreviewControl();
            FooterBar.SuspendLayout();
            SuspendLayout();
            HeaderBar.Dock = DockStyle.Top;
            HeaderBar.Size = new Size(254, 24);
            HeaderBar.TabIndex = 0;
            SaleGrid.Location = new Point(0, 24);
            SaleGrid.Size = new Size(254, 170);
            SaleGrid.TabIndex = 1;
            InfoBar.BackColor = Color.FromArgb(45, 45, 45);
            InfoBar.BorderStyle = BorderStyle.FixedSingle;
            InfoBar.Location = new Point(4, 198);
            InfoBar.Size = new Size(246, 130);
            InfoBar.TabIndex = 2;
            ItemPreview.Location = new Point(258, 24);
            ItemPreview.Size = new Size(212, 312);
            ItemPreview.TabIndex = 3;
            prevPageButton.BackColor = Color.FromArgb(70, 70, 70);
            prevPageButton.FlatAppearance.BorderSize = 0;
            prevPageButton.FlatStyle = FlatStyle.Flat;
            prevPageButton.ForeColor = Color.White;
            prevPageButton.Location = new Point(4, 4);
            prevPageButton.Size = new Size(70, 24);
            prevPageButton.TabIndex = 0;
            prevPageButton.Text = StringTable.SalesPrevPageText();
            prevPageButton.UseVisualStyleBackColor = false;
            prevPageButton.Click += OnPrevPageClick;
            nextPageButton.BackColor = Color.FromArgb(70, 70, 70);
            nextPageButton.FlatAppearance.BorderSize = 0;
            nextPageButton.FlatStyle = FlatStyle.Flat;
            nextPageButton.ForeColor = Color.White;
            nextPageButton.Location = new Point(180, 4);
            nextPageButton.Size = new Size(70, 24);
            nextPageButton.TabIndex = 1;
            nextPageButton.Text = StringTable.SalesNextPageText();
            nextPageButton.UseVisualStyleBackColor = false;
            nextPageButton.Click += OnNextPageClick;
            FooterBar.BackColor = Color.FromArgb(30, 30, 30);
            FooterBar.Controls.Add(prevPageButton);
            FooterBar.Controls.Add(nextPageButton);
            FooterBar.Dock = DockStyle.Bottom;
            FooterBar.Size = new Size(254, 32);
            FooterBar.TabIndex = 4;
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.FromArgb(37, 37, 37);
            ClientSize = new Size(254, 372);
            Controls.Add(ItemPreview);
            Controls.Add(InfoBar);
            Controls.Add(SaleGrid);
            Controls.Add(FooterBar);
            Controls.Add(HeaderBar);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.SalesFormTitle();
            TopMost = true;
            FormClosing += OnFormClosing;
            FooterBar.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
