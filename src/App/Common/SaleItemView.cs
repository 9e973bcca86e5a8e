/*
 * Shows one sale item as a 36 by 36 tile, draws a stack count over it and turns clicks, double
 * clicks and drops into panel updates or game actions. RefreshSaleItemImage loads a sprite sheet
 * named after the item's fileName and picks one frame through an ordered chain of name and number
 * cases. RefreshSaleInfo writes the item's name, price and stats into the shared status panel from
 * OverlayForm.GetStatusPanel(), then loads or refreshes that panel's preview. Every instance
 * shares the static CurrentSpriteSheet, and each image refresh replaces it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Dialogs;
using App.Strings;
using Quavarex;
using Overlay;

namespace App.Common;

/// <summary>
/// The picture box fills the bordered control and takes clicks and painting, while the control
/// itself has AllowDrop set and takes drag events for GameItem data.
/// </summary>
public class SaleItemView : UserControl
{
    /// <summary>
    /// Serves three roles: RefreshSaleItemImage copies it into SaleItem.num, left clicks reduce it
    /// modulo 24 to choose the grid slot, and drops pass it as the target slot for
    /// PlaceItemForSale.
    /// </summary>
    public int SlotIndex;

    /// <summary>
    /// Shared by every view, so it always holds the sheet loaded by the most recent
    /// RefreshSaleItemImage call on any instance, not necessarily this view's sheet.
    /// </summary>
    public static SpriteSheet CurrentSpriteSheet;

    /// <summary>
    /// Starts as an empty GameSaleItem. RefreshSaleItemImage sets it to null when its id equals
    /// string table entry 31, and the handlers below then treat the view as holding no item.
    /// </summary>
    public GameSaleItem SaleItem = new GameSaleItem();

    private IContainer components;

    private ToolTip toolTip;

    private PictureBox pictureBox;

    public SaleItemView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// One font object shared by all views, 9 points in size, with its family taken from the string
    /// table. It is used only to draw the stack count in OnPicturePaint.
    /// </summary>
    private static readonly Font CountFont = new(StringTable.GetString100(), 9f);

    /// <summary>
    /// The picture is cleared when there is no item or no fileName. Otherwise the method stamps the
    /// slot into the item, loads the item's sheet and draws exactly one frame from row 0 into the
    /// picture box. Any exception while loading or drawing leaves the picture empty instead of
    /// escaping to the caller.
    /// </summary>
    public void RefreshSaleItemImage()
    {
        if (SaleItem == null)
        {
            pictureBox.Image = null;
            return;
        }

        // An id equal to entry 31 marks an empty slot. Nulling the field here makes the null check
        // just below, and later handlers, treat the view as empty.
        if (SaleItem.id == StringTable.GetString31())
        {
            SaleItem = null;
        }

        if (SaleItem == null)
        {
            pictureBox.Image = null;
            return;
        }

        // The item's num is overwritten with this view's slot on every refresh, so the item always
        // reports the slot it is shown in.
        SaleItem.num = SlotIndex;
        if (SaleItem.fileName != StringTable.GetString31())
        {
            _ = OverlayForm.ItemDbByName().ContainsKey(SaleItem.fileName.ToUpper() + string.Format(StringTable.GetString54(), SaleItem.fileNum));
            try
            {
                // The sheet path is a prefix, then the fileName as given, then the same suffix in
                // both branches. Only the prefix depends on happycity: entry 57 when it is set,
                // entry 55 when it is not.
                if (!SaleItem.happycity)
                {
                    CurrentSpriteSheet = ResourceLoader.GetTileSet(StringTable.GetString55() + SaleItem.fileName + StringTable.GetString56(), 0u);
                }
                else
                {
                    CurrentSpriteSheet = ResourceLoader.GetTileSet(StringTable.GetString57() + SaleItem.fileName + StringTable.GetString56(), 0u);
                }

                // The cases run in order and the first one whose lowered fileName and fileNum both
                // match decides the frame, so the order of the cases matters. Most cases map one
                // fileNum to a fixed frame, and a few apply an offset. Example for the entry 58
                // sheet: fileNum 1 gives frame 0 through fileNum - 1, but fileNum 3 gives frame 5,
                // not 2.
                if (SaleItem.fileName.ToLower() == StringTable.GetString58() && SaleItem.fileNum < 2)
                {
                    CurrentSpriteSheet.GetFrame(0u, SaleItem.fileNum - 1).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString58() && SaleItem.fileNum == 5)
                {
                    CurrentSpriteSheet.GetFrame(0u, 2).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString58() && SaleItem.fileNum == 3)
                {
                    CurrentSpriteSheet.GetFrame(0u, 5).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString58() && SaleItem.fileNum == 4)
                {
                    CurrentSpriteSheet.GetFrame(0u, 4).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString58() && SaleItem.fileNum == 6)
                {
                    CurrentSpriteSheet.GetFrame(0u, 3).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString58() && SaleItem.fileNum == 7)
                {
                    CurrentSpriteSheet.GetFrame(0u, 7).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString58() && SaleItem.fileNum == 8)
                {
                    CurrentSpriteSheet.GetFrame(0u, 9).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString59() && SaleItem.fileNum == 19)
                {
                    CurrentSpriteSheet.GetFrame(0u, 12).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString59() && SaleItem.fileNum == 20)
                {
                    CurrentSpriteSheet.GetFrame(0u, 15).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString59() && SaleItem.fileNum == 21)
                {
                    CurrentSpriteSheet.GetFrame(0u, 17).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString59() && SaleItem.fileNum == 22)
                {
                    CurrentSpriteSheet.GetFrame(0u, 13).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString59() && SaleItem.fileNum == 23)
                {
                    CurrentSpriteSheet.GetFrame(0u, 16).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString59() && SaleItem.fileNum == 24)
                {
                    CurrentSpriteSheet.GetFrame(0u, 18).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString59() && SaleItem.fileNum == 25)
                {
                    CurrentSpriteSheet.GetFrame(0u, 14).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString60() && SaleItem.fileNum == 19)
                {
                    CurrentSpriteSheet.GetFrame(0u, 14).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString60() && SaleItem.fileNum == 20)
                {
                    CurrentSpriteSheet.GetFrame(0u, 16).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString60() && SaleItem.fileNum == 21)
                {
                    CurrentSpriteSheet.GetFrame(0u, 12).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString60() && SaleItem.fileNum == 22)
                {
                    CurrentSpriteSheet.GetFrame(0u, 15).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString60() && SaleItem.fileNum == 23)
                {
                    CurrentSpriteSheet.GetFrame(0u, 17).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString60() && SaleItem.fileNum == 24)
                {
                    CurrentSpriteSheet.GetFrame(0u, 13).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString60() && SaleItem.fileNum >= 25)
                {
                    CurrentSpriteSheet.GetFrame(0u, SaleItem.fileNum - 7).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString61() && SaleItem.fileNum == 25)
                {
                    CurrentSpriteSheet.GetFrame(0u, 22).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString61() && SaleItem.fileNum == 26)
                {
                    CurrentSpriteSheet.GetFrame(0u, 23).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString61() && SaleItem.fileNum == 27)
                {
                    CurrentSpriteSheet.GetFrame(0u, 20).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString61() && SaleItem.fileNum == 28)
                {
                    CurrentSpriteSheet.GetFrame(0u, 21).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString61() && SaleItem.fileNum == 29)
                {
                    CurrentSpriteSheet.GetFrame(0u, 19).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString61() && SaleItem.fileNum == 30)
                {
                    CurrentSpriteSheet.GetFrame(0u, 18).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString61() && SaleItem.fileNum >= 19 && SaleItem.fileNum <= 24)
                {
                    CurrentSpriteSheet.GetFrame(0u, SaleItem.fileNum + 5).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString62() && SaleItem.fileNum == 4)
                {
                    CurrentSpriteSheet.GetFrame(0u, 2).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString62() && SaleItem.fileNum == 5)
                {
                    CurrentSpriteSheet.GetFrame(0u, 0).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString62() && SaleItem.fileNum == 24)
                {
                    CurrentSpriteSheet.GetFrame(0u, 8).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString62() && SaleItem.fileNum == 25)
                {
                    CurrentSpriteSheet.GetFrame(0u, 10).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString62() && SaleItem.fileNum == 26)
                {
                    CurrentSpriteSheet.GetFrame(0u, 7).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString62() && SaleItem.fileNum == 27)
                {
                    CurrentSpriteSheet.GetFrame(0u, 9).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString62() && SaleItem.fileNum == 28)
                {
                    CurrentSpriteSheet.GetFrame(0u, 6).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString62() && SaleItem.fileNum == 29)
                {
                    CurrentSpriteSheet.GetFrame(0u, 5).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString62() && SaleItem.fileNum == 30)
                {
                    CurrentSpriteSheet.GetFrame(0u, 17).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString62() && SaleItem.fileNum == 31)
                {
                    CurrentSpriteSheet.GetFrame(0u, 18).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString62() && SaleItem.fileNum == 32)
                {
                    CurrentSpriteSheet.GetFrame(0u, 19).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString63() && SaleItem.fileNum == 40)
                {
                    CurrentSpriteSheet.GetFrame(0u, 26).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString63() && SaleItem.fileNum == 41)
                {
                    CurrentSpriteSheet.GetFrame(0u, 27).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString63() && SaleItem.fileNum == 42)
                {
                    CurrentSpriteSheet.GetFrame(0u, 28).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString64() && SaleItem.fileNum == 1)
                {
                    CurrentSpriteSheet.GetFrame(0u, 1).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString64() && SaleItem.fileNum == 6)
                {
                    CurrentSpriteSheet.GetFrame(0u, 2).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString64() && SaleItem.fileNum == 7)
                {
                    CurrentSpriteSheet.GetFrame(0u, 15).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString64() && SaleItem.fileNum == 8)
                {
                    CurrentSpriteSheet.GetFrame(0u, 16).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString64() && SaleItem.fileNum == 9)
                {
                    CurrentSpriteSheet.GetFrame(0u, 17).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString64() && SaleItem.fileNum == 10)
                {
                    CurrentSpriteSheet.GetFrame(0u, 18).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString65() && SaleItem.fileNum == 3)
                {
                    CurrentSpriteSheet.GetFrame(0u, 0).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString66() && SaleItem.fileNum == 100)
                {
                    CurrentSpriteSheet.GetFrame(0u, 80).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString66() && SaleItem.fileNum == 128)
                {
                    CurrentSpriteSheet.GetFrame(0u, 125).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString66() && SaleItem.fileNum == 162)
                {
                    CurrentSpriteSheet.GetFrame(0u, 159).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString67() && SaleItem.fileNum < 3)
                {
                    CurrentSpriteSheet.GetFrame(0u, SaleItem.fileNum - 1).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString67() && SaleItem.fileNum == 3)
                {
                    CurrentSpriteSheet.GetFrame(0u, 2).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString67() && SaleItem.fileNum <= 9)
                {
                    CurrentSpriteSheet.GetFrame(0u, SaleItem.fileNum - 3).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString67() && SaleItem.fileNum >= 11)
                {
                    CurrentSpriteSheet.GetFrame(0u, SaleItem.fileNum - 5).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString68() && SaleItem.fileNum >= 52)
                {
                    CurrentSpriteSheet.GetFrame(0u, SaleItem.fileNum - 2).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString69() && SaleItem.fileNum >= 6)
                {
                    CurrentSpriteSheet.GetFrame(0u, SaleItem.fileNum - 2).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString63())
                {
                    CurrentSpriteSheet.GetFrame(0u, SaleItem.fileNum - 13).DrawTo(pictureBox);
                }
                else if (SaleItem.fileName.ToLower() == StringTable.GetString66() && SaleItem.fileNum >= 100)
                {
                    CurrentSpriteSheet.GetFrame(0u, SaleItem.fileNum - 21).DrawTo(pictureBox);
                }
                else
                {
                    CurrentSpriteSheet.GetFrame(0u, SaleItem.fileNum - 1).DrawTo(pictureBox);
                }
            }
            catch (Exception)
            {
                pictureBox.Image = null;
            }
        }
        else
        {
            pictureBox.Image = null;
        }
    }

    /// <summary>
    /// Makes this item the panel's selected sale and rebuilds the detail text by appending one
    /// segment per non-zero stat. It then either rebuilds or merely refreshes the preview. Nothing
    /// happens when the view holds no item.
    /// </summary>
    public void RefreshSaleInfo()
    {
        if (SaleItem == null)
        {
            return;
        }

        // This must be computed before the next line overwrites SelectedSaleNo. It is true only
        // when a preview already exists for this same sale number, so clicking the same item again
        // refreshes the preview instead of rebuilding it.
        bool flag = OverlayForm.GetStatusPanel().ItemPreview.PreviewSaleItem != null && OverlayForm.GetStatusPanel().SelectedSaleNo == SaleItem.saleNo;
        OverlayForm.GetStatusPanel().SelectedSaleNo = SaleItem.saleNo;
        OverlayForm.GetStatusPanel().InfoBox.NameLabel.Text = SaleItem.name;
        // A positive salePoint shows the point price with one suffix; otherwise salePrice is shown
        // with another. Both numbers use format string 71.
        if (SaleItem.salePoint > 0)
        {
            OverlayForm.GetStatusPanel().InfoBox.DetailLabel.Text = StringTable.GetString70() + SaleItem.salePoint.ToString(StringTable.GetString71()) + StringTable.GetString1366();
        }
        else
        {
            OverlayForm.GetStatusPanel().InfoBox.DetailLabel.Text = StringTable.GetString70() + SaleItem.salePrice.ToString(StringTable.GetString71()) + StringTable.GetString1367();
        }

        // The count is appended only when ShopCode's first character differs from entry 1368. This
        // needs a non-empty ShopCode, because Substring(0, 1) throws on an empty string.
        if (OverlayForm.GetStatusPanel().ShopCode.Substring(0, 1) != StringTable.GetString1368())
        {
            OverlayForm.GetStatusPanel().InfoBox.DetailLabel.Text = OverlayForm.GetStatusPanel().InfoBox.DetailLabel.Text + StringTable.GetString1369() + SaleItem.count.ToString();
        }

        // Each stat adds a labelled segment only when it is non-zero, so a zero hp, exp, bn, hit
        // or fuel leaves no trace in the text.
        if (SaleItem.hp != 0)
        {
            OverlayForm.GetStatusPanel().InfoBox.DetailLabel.Text = OverlayForm.GetStatusPanel().InfoBox.DetailLabel.Text + StringTable.GetString1370() + SaleItem.hp.ToString(StringTable.GetString71());
        }

        if (SaleItem.exp != 0)
        {
            OverlayForm.GetStatusPanel().InfoBox.DetailLabel.Text = OverlayForm.GetStatusPanel().InfoBox.DetailLabel.Text + StringTable.GetString1371() + SaleItem.exp.ToString(StringTable.GetString71());
        }

        if (SaleItem.bn != 0L)
        {
            OverlayForm.GetStatusPanel().InfoBox.DetailLabel.Text = OverlayForm.GetStatusPanel().InfoBox.DetailLabel.Text + StringTable.GetString1372() + SaleItem.bn.ToString(StringTable.GetString71()) + StringTable.GetString76();
        }

        if (SaleItem.hit != 0)
        {
            OverlayForm.GetStatusPanel().InfoBox.DetailLabel.Text = OverlayForm.GetStatusPanel().InfoBox.DetailLabel.Text + StringTable.GetString1373() + SaleItem.hit.ToString(StringTable.GetString71());
        }

        if (SaleItem.fuel != 0)
        {
            OverlayForm.GetStatusPanel().InfoBox.DetailLabel.Text = OverlayForm.GetStatusPanel().InfoBox.DetailLabel.Text + StringTable.GetString1374() + SaleItem.fuel.ToString(StringTable.GetString71());
        }

        // Quality is shown as current and maximum joined by entry 80, and only when qualityMax is
        // non-zero. For example, quality 3 with qualityMax 10 appends 3, the separator, then 10.
        if (SaleItem.qualityMax != 0)
        {
            Label detailLabel = OverlayForm.GetStatusPanel().InfoBox.DetailLabel;
            detailLabel.Text = detailLabel.Text + StringTable.GetString1375() + SaleItem.quality.ToString(StringTable.GetString71()) + StringTable.GetString80() + SaleItem.qualityMax.ToString(StringTable.GetString71());
        }

        if (!string.IsNullOrEmpty(SaleItem.description))
        {
            OverlayForm.GetStatusPanel().InfoBox.DetailLabel.Text = OverlayForm.GetStatusPanel().InfoBox.DetailLabel.Text + StringTable.GetString72() + SaleItem.description;
        }

        // The panel widens to 500 pixels when detail differs from entry 31 and otherwise narrows
        // to 270.
        if (SaleItem.detail != StringTable.GetString31())
        {
            OverlayForm.GetStatusPanel().Width = 500;
        }
        else
        {
            OverlayForm.GetStatusPanel().Width = 270;
        }

        // For a new selection, the preview gets a fresh GameObject and this sale item before
        // LoadPreview runs. For a repeated selection, RefreshPreview updates the preview already
        // loaded.
        if (!flag)
        {
            OverlayForm.GetStatusPanel().ItemPreview.PreviewObject = new GameObject();
            OverlayForm.GetStatusPanel().ItemPreview.PreviewSaleItem = SaleItem;
            OverlayForm.GetStatusPanel().ItemPreview.LoadPreview();
        }
        else
        {
            OverlayForm.GetStatusPanel().ItemPreview.RefreshPreview();
        }
    }

    /// <summary>
    /// Casts e to MouseEventArgs, which is what a mouse click on a PictureBox supplies. A left
    /// click selects the item and fills the info box; a right click shows the item's detail text in
    /// a message dialog.
    /// </summary>
    private void OnPictureClick(object sender, EventArgs e)
    {
        MouseEventArgs mouseEventArgs = (MouseEventArgs)e;
        if (mouseEventArgs.Button == MouseButtons.Left)
        {
            try
            {
                if (SaleItem != null && SaleItem.id != StringTable.GetString31())
                {
                    // The slot index wraps at 24; for example, slot 30 selects grid slot 6.
                    // Exceptions from RefreshSaleInfo are swallowed here.
                    OverlayForm.GetStatusPanel().SaleGrid.SelectedSlot = SlotIndex % 24;
                    RefreshSaleInfo();
                }
            }
            catch
            {
            }

            return;
        }

        if (mouseEventArgs.Button == MouseButtons.Right)
        {
            try
            {
                if (SaleItem == null || string.IsNullOrEmpty(SaleItem.id))
                {
                    return;
                }

                // The lookup key is the upper-cased fileName followed by fileNum and code
                // formatted through entry 1376. happycity items are looked up in ItemDbByCode and
                // other items in ItemDbByName. A key that is not present throws, and the catch
                // ends the handler without a message.
                if (SaleItem.happycity)
                {
                    MessageDialog.ShowMessage(OverlayForm.ItemDbByCode()[SaleItem.fileName.ToUpper() + string.Format(StringTable.GetString1376(), SaleItem.fileNum, SaleItem.code)].detail, SaleItem.name);
                }
                else
                {
                    MessageDialog.ShowMessage(OverlayForm.ItemDbByName()[SaleItem.fileName.ToUpper() + string.Format(StringTable.GetString1376(), SaleItem.fileNum, SaleItem.code)].detail, SaleItem.name);
                }

                return;
            }
            catch
            {
                return;
            }
        }
    }

    /// <summary>
    /// In Windows Forms a double click also raises Click first, so the item is selected before the
    /// purchase starts. saleNo and salePrice are cast to int for BuyItem, and any exception is
    /// ignored.
    /// </summary>
    private void OnPictureDoubleClick(object sender, EventArgs e)
    {
        try
        {
            if (SaleItem == null || string.IsNullOrEmpty(SaleItem.id))
            {
                return;
            }

            GameActions.BuyItem((int)SaleItem.saleNo, SaleItem.name, (int)SaleItem.salePrice, SaleItem.count);
        }
        catch
        {
        }
    }

    private void OnPictureDragDrop(object sender, DragEventArgs e)
    {
    }

    /// <summary>
    /// Only GameItem data is given the Move effect. Any other data leaves the effect as it was.
    /// </summary>
    private void OnViewDragEnter(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(typeof(GameItem)))
        {
            e.Effect = DragDropEffects.Move;
        }
    }

    /// <summary>
    /// Asks GameActions to place the dragged item, identified by its num, into this view's slot.
    /// </summary>
    private void OnViewDragDrop(object sender, DragEventArgs e)
    {
        GameItem gameItem = e.Data.GetData(typeof(GameItem)) as GameItem;
        GameActions.PlaceItemForSale(SlotIndex, gameItem.num);
    }

    /// <summary>
    /// Runs after the picture box has drawn its image, so the stack count appears in cyan at the
    /// top-left corner. It is drawn only when cnt is above 1.
    /// </summary>
    private void OnPicturePaint(object sender, PaintEventArgs e)
    {
        if (SaleItem != null && SaleItem.cnt > 1)
        {
            e.Graphics.DrawString(SaleItem.cnt.ToString() ?? StringTable.GetString31(), CountFont, Brushes.Cyan, new Point(1, 1));
        }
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
    /// The picture box is placed at (-1, -1) at the control's own 36 by 36 size, and it is wired
    /// for click, double click and paint events. The drag events are wired on the control, which is
    /// why the control has AllowDrop set.
    /// </summary>
    private void InitializeComponent()
    {
        pictureBox = new PictureBox();
        ((ISupportInitialize)pictureBox).BeginInit();
        SuspendLayout();
        pictureBox.BackColor = Color.Black;
        pictureBox.Location = new Point(-1, -1);
        pictureBox.Name = StringTable.GetString97();
        pictureBox.Size = new Size(36, 36);
        pictureBox.TabIndex = 1;
        pictureBox.TabStop = false;
        pictureBox.Click += OnPictureClick;
        pictureBox.DoubleClick += OnPictureDoubleClick;
        pictureBox.DragDrop += OnPictureDragDrop;
        pictureBox.Paint += OnPicturePaint;
        AllowDrop = true;
        AutoScaleMode = AutoScaleMode.None;
        BackColor = Color.Black;
        BorderStyle = BorderStyle.FixedSingle;
        Controls.Add(pictureBox);
        Name = StringTable.GetString1377();
        Size = new Size(36, 36);
        DragDrop += OnViewDragDrop;
        DragEnter += OnViewDragEnter;
        ((ISupportInitialize)pictureBox).EndInit();
        ResumeLayout(false);
    }
}
