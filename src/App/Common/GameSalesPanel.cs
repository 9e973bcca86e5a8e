/*
 * Shows the overlay's game sale offers on pages of 24 fixed tiles laid out in a six-by-four grid.
 * The offers live in OverlayForm.GameSaleItems, and each is placed by its order field, so a page's
 * tiles show orders PageOffset through PageOffset+23. SetPage clamps the requested page, stores it
 * on the status panel and clears the selection, but it changes no tile. RefreshTiles must run
 * afterwards to give each tile its new slot index and offer and to redraw it. SelectedIndex is a
 * tile position on the current page, not an offer order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Strings;
using Quavarex;
using Overlay;

#pragma warning disable CA1416

namespace App.Common
{
	public class GameSalesPanel: UserControl
	{
		/// <summary>
		/// -1 means no tile is selected. Any value outside 0 to 23 makes RefreshTiles refresh no
		/// tile's info.
		/// </summary>
		public int SelectedIndex = -1;
		/// <summary>SelectedIndex, as the offers' tiles call it.</summary>
		public int SelectedSlot { get => SelectedIndex; set => SelectedIndex = value; }
		/// <summary>
		/// Order of the offer shown in the first tile. SetPage always sets it to a multiple of 24.
		/// </summary>
		public int PageOffset;

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Tiles 1 to 24 stand for page positions 0 to 23, filled row by row.
		/// </summary>
		private SaleItemView saleItemView1;

		private SaleItemView saleItemView2;

		private SaleItemView saleItemView3;

		private SaleItemView saleItemView4;

		private SaleItemView saleItemView5;

		private SaleItemView saleItemView6;

		private SaleItemView saleItemView7;

		private SaleItemView saleItemView8;

		private SaleItemView saleItemView9;

		private SaleItemView saleItemView10;

		private SaleItemView saleItemView11;

		private SaleItemView saleItemView12;

		private SaleItemView saleItemView13;

		private SaleItemView saleItemView14;

		private SaleItemView saleItemView15;

		private SaleItemView saleItemView16;

		private SaleItemView saleItemView17;

		private SaleItemView saleItemView18;

		private SaleItemView saleItemView19;

		private SaleItemView saleItemView20;

		private SaleItemView saleItemView21;

		private SaleItemView saleItemView22;

		private SaleItemView saleItemView23;

		private SaleItemView saleItemView24;

		public GameSalesPanel()
		{
			InitializeComponent();
		}

		public void SetPage(int page)
		{
			// The selection names a position on the page, so it is cleared on every page change;
			// kept, it would point at a different offer after the move.
			SelectedIndex = -1;
			if (page < 0)
			{
				page = 0;
			}
			// The last page that holds an offer: with 50 offers this is 2, so a request for page 5
			// becomes page 2, which is offset 48.
			int num = (OverlayForm.GameSaleItems.Count - 1) / 24;
			// With no offers, (0 - 1) / 24 truncates toward zero to 0, so this clamp still gives
			// page 0 and never -1.
			if (page > num)
			{
				page = num;
			}
			// The page is stored on the status panel here, where other code can read it back.
			OverlayForm.GetStatusPanel().CurrentSalePage = page;
			PageOffset = page * 24;
		}

		/// <summary>
		/// Scans the offers in dictionary enumeration order and returns the first whose order
		/// matches, or null if none does. Each call is linear in the number of offers, so one
		/// refresh makes 24 full scans.
		/// </summary>
		public GameSaleItem FindSaleByOrder(int order)
		{
			foreach (KeyValuePair<long, GameSaleItem> item in OverlayForm.GameSaleItems)
			{
				if (OverlayForm.GameSaleItems[item.Key].order == order)
				{
					return OverlayForm.GameSaleItems[item.Key];
				}
			}
			return null;
		}

		/// <summary>SetPage and RefreshTiles, as the panel message calls them.</summary>
		public void SetScroll(int page)
		{
			// Only changes the page. The tiles keep showing the old offers until RefreshEntries or
			// RefreshTiles is called.
			SetPage(page);
		}
		public void RefreshEntries()
		{
			RefreshTiles();
		}

		public void RefreshTiles()
		{
			// For example, page 2 gives offset 48, so tile 5 gets slot 52 and the offer whose
			// order is 52.
			int num = PageOffset;
			saleItemView1.SlotIndex = num++;
			saleItemView2.SlotIndex = num++;
			saleItemView3.SlotIndex = num++;
			saleItemView4.SlotIndex = num++;
			saleItemView5.SlotIndex = num++;
			saleItemView6.SlotIndex = num++;
			saleItemView7.SlotIndex = num++;
			saleItemView8.SlotIndex = num++;
			saleItemView9.SlotIndex = num++;
			saleItemView10.SlotIndex = num++;
			saleItemView11.SlotIndex = num++;
			saleItemView12.SlotIndex = num++;
			saleItemView13.SlotIndex = num++;
			saleItemView14.SlotIndex = num++;
			saleItemView15.SlotIndex = num++;
			saleItemView16.SlotIndex = num++;
			saleItemView17.SlotIndex = num++;
			saleItemView18.SlotIndex = num++;
			saleItemView19.SlotIndex = num++;
			saleItemView20.SlotIndex = num++;
			saleItemView21.SlotIndex = num++;
			saleItemView22.SlotIndex = num++;
			saleItemView23.SlotIndex = num++;
			saleItemView24.SlotIndex = num++;
			num = PageOffset;
			// A tile past the last offer gets null, as on a partly filled last page.
			saleItemView1.SaleItem = FindSaleByOrder(num++);
			saleItemView2.SaleItem = FindSaleByOrder(num++);
			saleItemView3.SaleItem = FindSaleByOrder(num++);
			saleItemView4.SaleItem = FindSaleByOrder(num++);
			saleItemView5.SaleItem = FindSaleByOrder(num++);
			saleItemView6.SaleItem = FindSaleByOrder(num++);
			saleItemView7.SaleItem = FindSaleByOrder(num++);
			saleItemView8.SaleItem = FindSaleByOrder(num++);
			saleItemView9.SaleItem = FindSaleByOrder(num++);
			saleItemView10.SaleItem = FindSaleByOrder(num++);
			saleItemView11.SaleItem = FindSaleByOrder(num++);
			saleItemView12.SaleItem = FindSaleByOrder(num++);
			saleItemView13.SaleItem = FindSaleByOrder(num++);
			saleItemView14.SaleItem = FindSaleByOrder(num++);
			saleItemView15.SaleItem = FindSaleByOrder(num++);
			saleItemView16.SaleItem = FindSaleByOrder(num++);
			saleItemView17.SaleItem = FindSaleByOrder(num++);
			saleItemView18.SaleItem = FindSaleByOrder(num++);
			saleItemView19.SaleItem = FindSaleByOrder(num++);
			saleItemView20.SaleItem = FindSaleByOrder(num++);
			saleItemView21.SaleItem = FindSaleByOrder(num++);
			saleItemView22.SaleItem = FindSaleByOrder(num++);
			saleItemView23.SaleItem = FindSaleByOrder(num++);
			saleItemView24.SaleItem = FindSaleByOrder(num++);
			// Images are redrawn only after every tile has been given its new offer.
			saleItemView1.RefreshSaleItemImage();
			saleItemView2.RefreshSaleItemImage();
			saleItemView3.RefreshSaleItemImage();
			saleItemView4.RefreshSaleItemImage();
			saleItemView5.RefreshSaleItemImage();
			saleItemView6.RefreshSaleItemImage();
			saleItemView7.RefreshSaleItemImage();
			saleItemView8.RefreshSaleItemImage();
			saleItemView9.RefreshSaleItemImage();
			saleItemView10.RefreshSaleItemImage();
			saleItemView11.RefreshSaleItemImage();
			saleItemView12.RefreshSaleItemImage();
			saleItemView13.RefreshSaleItemImage();
			saleItemView14.RefreshSaleItemImage();
			saleItemView15.RefreshSaleItemImage();
			saleItemView16.RefreshSaleItemImage();
			saleItemView17.RefreshSaleItemImage();
			saleItemView18.RefreshSaleItemImage();
			saleItemView19.RefreshSaleItemImage();
			saleItemView20.RefreshSaleItemImage();
			saleItemView21.RefreshSaleItemImage();
			saleItemView22.RefreshSaleItemImage();
			saleItemView23.RefreshSaleItemImage();
			saleItemView24.RefreshSaleItemImage();
			// Only the selected tile has its info refreshed. With SelectedIndex at -1, no tile
			// does.
			if (SelectedIndex == 0)
			{
				saleItemView1.RefreshSaleInfo();
			}
			if (SelectedIndex == 1)
			{
				saleItemView2.RefreshSaleInfo();
			}
			if (SelectedIndex == 2)
			{
				saleItemView3.RefreshSaleInfo();
			}
			if (SelectedIndex == 3)
			{
				saleItemView4.RefreshSaleInfo();
			}
			if (SelectedIndex == 4)
			{
				saleItemView5.RefreshSaleInfo();
			}
			if (SelectedIndex == 5)
			{
				saleItemView6.RefreshSaleInfo();
			}
			if (SelectedIndex == 6)
			{
				saleItemView7.RefreshSaleInfo();
			}
			if (SelectedIndex == 7)
			{
				saleItemView8.RefreshSaleInfo();
			}
			if (SelectedIndex == 8)
			{
				saleItemView9.RefreshSaleInfo();
			}
			if (SelectedIndex == 9)
			{
				saleItemView10.RefreshSaleInfo();
			}
			if (SelectedIndex == 10)
			{
				saleItemView11.RefreshSaleInfo();
			}
			if (SelectedIndex == 11)
			{
				saleItemView12.RefreshSaleInfo();
			}
			if (SelectedIndex == 12)
			{
				saleItemView13.RefreshSaleInfo();
			}
			if (SelectedIndex == 13)
			{
				saleItemView14.RefreshSaleInfo();
			}
			if (SelectedIndex == 14)
			{
				saleItemView15.RefreshSaleInfo();
			}
			if (SelectedIndex == 15)
			{
				saleItemView16.RefreshSaleInfo();
			}
			if (SelectedIndex == 16)
			{
				saleItemView17.RefreshSaleInfo();
			}
			if (SelectedIndex == 17)
			{
				saleItemView18.RefreshSaleInfo();
			}
			if (SelectedIndex == 18)
			{
				saleItemView19.RefreshSaleInfo();
			}
			if (SelectedIndex == 19)
			{
				saleItemView20.RefreshSaleInfo();
			}
			if (SelectedIndex == 20)
			{
				saleItemView21.RefreshSaleInfo();
			}
			if (SelectedIndex == 21)
			{
				saleItemView22.RefreshSaleInfo();
			}
			if (SelectedIndex == 22)
			{
				saleItemView23.RefreshSaleInfo();
			}
			if (SelectedIndex == 23)
			{
				saleItemView24.RefreshSaleInfo();
			}
		}

		private void GameSalesPanel_Load(object sender, EventArgs e)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Places 36-pixel square tiles on a 42-pixel pitch starting at (3,3), so the six columns
		/// end at x 249 and the four rows end at y 165, inside the 254 by 170 panel. Layout is
		/// suspended while the tiles are set up and resumed without forcing a layout pass.
		/// </summary>
		private void InitializeComponent()
		{
			saleItemView1 = new SaleItemView();
			saleItemView2 = new SaleItemView();
			saleItemView3 = new SaleItemView();
			saleItemView4 = new SaleItemView();
			saleItemView5 = new SaleItemView();
			saleItemView6 = new SaleItemView();
			saleItemView7 = new SaleItemView();
			saleItemView8 = new SaleItemView();
			saleItemView9 = new SaleItemView();
			saleItemView10 = new SaleItemView();
			saleItemView11 = new SaleItemView();
			saleItemView12 = new SaleItemView();
			saleItemView13 = new SaleItemView();
			saleItemView14 = new SaleItemView();
			saleItemView15 = new SaleItemView();
			saleItemView16 = new SaleItemView();
			saleItemView17 = new SaleItemView();
			saleItemView18 = new SaleItemView();
			saleItemView19 = new SaleItemView();
			saleItemView20 = new SaleItemView();
			saleItemView21 = new SaleItemView();
			saleItemView22 = new SaleItemView();
			saleItemView23 = new SaleItemView();
			saleItemView24 = new SaleItemView();
			SuspendLayout();
			saleItemView1.AllowDrop = true;
			saleItemView1.BackColor = Color.Black;
			saleItemView1.BorderStyle = BorderStyle.FixedSingle;
			saleItemView1.Location = new Point(3, 3);
			saleItemView1.Name = StringTable.SaleSlotName1();
			saleItemView1.Size = new Size(36, 36);
			saleItemView1.TabIndex = 0;
			saleItemView2.AllowDrop = true;
			saleItemView2.BackColor = Color.Black;
			saleItemView2.BorderStyle = BorderStyle.FixedSingle;
			saleItemView2.Location = new Point(45, 3);
			saleItemView2.Name = StringTable.SaleSlotName2();
			saleItemView2.Size = new Size(36, 36);
			saleItemView2.TabIndex = 1;
			saleItemView3.AllowDrop = true;
			saleItemView3.BackColor = Color.Black;
			saleItemView3.BorderStyle = BorderStyle.FixedSingle;
			saleItemView3.Location = new Point(87, 3);
			saleItemView3.Name = StringTable.SaleSlotName3();
			saleItemView3.Size = new Size(36, 36);
			saleItemView3.TabIndex = 2;
			saleItemView4.AllowDrop = true;
			saleItemView4.BackColor = Color.Black;
			saleItemView4.BorderStyle = BorderStyle.FixedSingle;
			saleItemView4.Location = new Point(129, 3);
			saleItemView4.Name = StringTable.SaleSlotName4();
			saleItemView4.Size = new Size(36, 36);
			saleItemView4.TabIndex = 3;
			saleItemView5.AllowDrop = true;
			saleItemView5.BackColor = Color.Black;
			saleItemView5.BorderStyle = BorderStyle.FixedSingle;
			saleItemView5.Location = new Point(171, 3);
			saleItemView5.Name = StringTable.SaleSlotName5();
			saleItemView5.Size = new Size(36, 36);
			saleItemView5.TabIndex = 4;
			saleItemView6.AllowDrop = true;
			saleItemView6.BackColor = Color.Black;
			saleItemView6.BorderStyle = BorderStyle.FixedSingle;
			saleItemView6.Location = new Point(213, 3);
			saleItemView6.Name = StringTable.SaleSlotName6();
			saleItemView6.Size = new Size(36, 36);
			saleItemView6.TabIndex = 5;
			saleItemView7.AllowDrop = true;
			saleItemView7.BackColor = Color.Black;
			saleItemView7.BorderStyle = BorderStyle.FixedSingle;
			saleItemView7.Location = new Point(3, 45);
			saleItemView7.Name = StringTable.SaleSlotName7();
			saleItemView7.Size = new Size(36, 36);
			saleItemView7.TabIndex = 6;
			saleItemView8.AllowDrop = true;
			saleItemView8.BackColor = Color.Black;
			saleItemView8.BorderStyle = BorderStyle.FixedSingle;
			saleItemView8.Location = new Point(45, 45);
			saleItemView8.Name = StringTable.SaleSlotName8();
			saleItemView8.Size = new Size(36, 36);
			saleItemView8.TabIndex = 7;
			saleItemView9.AllowDrop = true;
			saleItemView9.BackColor = Color.Black;
			saleItemView9.BorderStyle = BorderStyle.FixedSingle;
			saleItemView9.Location = new Point(87, 45);
			saleItemView9.Name = StringTable.SaleSlotName9();
			saleItemView9.Size = new Size(36, 36);
			saleItemView9.TabIndex = 8;
			saleItemView10.AllowDrop = true;
			saleItemView10.BackColor = Color.Black;
			saleItemView10.BorderStyle = BorderStyle.FixedSingle;
			saleItemView10.Location = new Point(129, 45);
			saleItemView10.Name = StringTable.SaleSlotName10();
			saleItemView10.Size = new Size(36, 36);
			saleItemView10.TabIndex = 9;
			saleItemView11.AllowDrop = true;
			saleItemView11.BackColor = Color.Black;
			saleItemView11.BorderStyle = BorderStyle.FixedSingle;
			saleItemView11.Location = new Point(171, 45);
			saleItemView11.Name = StringTable.SaleSlotName11();
			saleItemView11.Size = new Size(36, 36);
			saleItemView11.TabIndex = 10;
			saleItemView12.AllowDrop = true;
			saleItemView12.BackColor = Color.Black;
			saleItemView12.BorderStyle = BorderStyle.FixedSingle;
			saleItemView12.Location = new Point(213, 45);
			saleItemView12.Name = StringTable.SaleSlotName12();
			saleItemView12.Size = new Size(36, 36);
			saleItemView12.TabIndex = 11;
			saleItemView13.AllowDrop = true;
			saleItemView13.BackColor = Color.Black;
			saleItemView13.BorderStyle = BorderStyle.FixedSingle;
			saleItemView13.Location = new Point(3, 87);
			saleItemView13.Name = StringTable.SaleSlotName13();
			saleItemView13.Size = new Size(36, 36);
			saleItemView13.TabIndex = 12;
			saleItemView14.AllowDrop = true;
			saleItemView14.BackColor = Color.Black;
			saleItemView14.BorderStyle = BorderStyle.FixedSingle;
			saleItemView14.Location = new Point(45, 87);
			saleItemView14.Name = StringTable.SaleSlotName14();
			saleItemView14.Size = new Size(36, 36);
			saleItemView14.TabIndex = 13;
			saleItemView15.AllowDrop = true;
			saleItemView15.BackColor = Color.Black;
			saleItemView15.BorderStyle = BorderStyle.FixedSingle;
			saleItemView15.Location = new Point(87, 87);
			saleItemView15.Name = StringTable.SaleSlotName15();
			saleItemView15.Size = new Size(36, 36);
			saleItemView15.TabIndex = 14;
			saleItemView16.AllowDrop = true;
			saleItemView16.BackColor = Color.Black;
			saleItemView16.BorderStyle = BorderStyle.FixedSingle;
			saleItemView16.Location = new Point(129, 87);
			saleItemView16.Name = StringTable.SaleSlotName16();
			saleItemView16.Size = new Size(36, 36);
			saleItemView16.TabIndex = 15;
			saleItemView17.AllowDrop = true;
			saleItemView17.BackColor = Color.Black;
			saleItemView17.BorderStyle = BorderStyle.FixedSingle;
			saleItemView17.Location = new Point(171, 87);
			saleItemView17.Name = StringTable.SaleSlotName17();
			saleItemView17.Size = new Size(36, 36);
			saleItemView17.TabIndex = 16;
			saleItemView18.AllowDrop = true;
			saleItemView18.BackColor = Color.Black;
			saleItemView18.BorderStyle = BorderStyle.FixedSingle;
			saleItemView18.Location = new Point(213, 87);
			saleItemView18.Name = StringTable.SaleSlotName18();
			saleItemView18.Size = new Size(36, 36);
			saleItemView18.TabIndex = 17;
			saleItemView19.AllowDrop = true;
			saleItemView19.BackColor = Color.Black;
			saleItemView19.BorderStyle = BorderStyle.FixedSingle;
			saleItemView19.Location = new Point(3, 129);
			saleItemView19.Name = StringTable.SaleSlotName19();
			saleItemView19.Size = new Size(36, 36);
			saleItemView19.TabIndex = 18;
			saleItemView20.AllowDrop = true;
			saleItemView20.BackColor = Color.Black;
			saleItemView20.BorderStyle = BorderStyle.FixedSingle;
			saleItemView20.Location = new Point(45, 129);
			saleItemView20.Name = StringTable.SaleSlotName20();
			saleItemView20.Size = new Size(36, 36);
			saleItemView20.TabIndex = 19;
			saleItemView21.AllowDrop = true;
			saleItemView21.BackColor = Color.Black;
			saleItemView21.BorderStyle = BorderStyle.FixedSingle;
			saleItemView21.Location = new Point(87, 129);
			saleItemView21.Name = StringTable.SaleSlotName21();
			saleItemView21.Size = new Size(36, 36);
			saleItemView21.TabIndex = 20;
			saleItemView22.AllowDrop = true;
			saleItemView22.BackColor = Color.Black;
			saleItemView22.BorderStyle = BorderStyle.FixedSingle;
			saleItemView22.Location = new Point(129, 129);
			saleItemView22.Name = StringTable.SaleSlotName22();
			saleItemView22.Size = new Size(36, 36);
			saleItemView22.TabIndex = 21;
			saleItemView23.AllowDrop = true;
			saleItemView23.BackColor = Color.Black;
			saleItemView23.BorderStyle = BorderStyle.FixedSingle;
			saleItemView23.Location = new Point(171, 129);
			saleItemView23.Name = StringTable.SaleSlotName23();
			saleItemView23.Size = new Size(36, 36);
			saleItemView23.TabIndex = 22;
			saleItemView24.AllowDrop = true;
			saleItemView24.BackColor = Color.Black;
			saleItemView24.BorderStyle = BorderStyle.FixedSingle;
			saleItemView24.Location = new Point(213, 129);
			saleItemView24.Name = StringTable.SaleSlotName24();
			saleItemView24.Size = new Size(36, 36);
			saleItemView24.TabIndex = 23;
			base.AutoScaleMode = AutoScaleMode.None;
			Controls.Add(saleItemView24);
			Controls.Add(saleItemView23);
			Controls.Add(saleItemView22);
			Controls.Add(saleItemView21);
			Controls.Add(saleItemView20);
			Controls.Add(saleItemView19);
			Controls.Add(saleItemView18);
			Controls.Add(saleItemView17);
			Controls.Add(saleItemView16);
			Controls.Add(saleItemView15);
			Controls.Add(saleItemView14);
			Controls.Add(saleItemView13);
			Controls.Add(saleItemView12);
			Controls.Add(saleItemView11);
			Controls.Add(saleItemView10);
			Controls.Add(saleItemView9);
			Controls.Add(saleItemView8);
			Controls.Add(saleItemView7);
			Controls.Add(saleItemView6);
			Controls.Add(saleItemView5);
			Controls.Add(saleItemView4);
			Controls.Add(saleItemView3);
			Controls.Add(saleItemView2);
			Controls.Add(saleItemView1);
			this.Name = StringTable.SalesPanelName();
			this.Size = new Size(254, 170);
			Load += GameSalesPanel_Load;
			ResumeLayout(false);
		}
	}
}
