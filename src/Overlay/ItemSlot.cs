/*
 * Shows one game item as a 38×38 WinForms control and moves items between inventory, deck and
 * panel slots by drag-and-drop, right click and double click. The icon box draws the sprite frame
 * and stack count, and a transparent box on top of it receives every mouse and drag event.
 * Dragging or picking a slot stores the source's SourceId in OverlayForm.scrollOffset and the drag
 * image in a static field. The target slot's ReceiveItem reads these values, then branches on its
 * Mode and the item's state. It updates the shared OverlayForm.GameItems entries, calls
 * GameActions and refreshes the affected forms.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Dialogs;
using Quavarex;

namespace Overlay
{
    public class ItemSlot : UserControl
    {
        /// <summary>
        /// Background painted by SetHighlight on a slot that holds an item.
        /// </summary>
        private static readonly Color HighlightColor = Color.FromArgb(80, 80, 80);
        /// <summary>
        /// Background that marks the slot stored in OverlayForm.PickedSlot until ClearSelection
        /// repaints it.
        /// </summary>
        private static readonly Color SelectedColor = Color.FromArgb(70, 130, 180);
        /// <summary>
        /// Bold font for the stack count, created once and shared by every slot.
        /// </summary>
        private static readonly Font CountFont = new Font(StringTable.GetString100(), 9f, FontStyle.Bold);

        /// <summary>
        /// Set by a left MouseDown and cleared by MouseUp or when a drag starts; null means no drag
        /// is pending.
        /// </summary>
        private Point? dragStartPoint;
        /// <summary>
        /// Pixels the pointer must move on either axis before a drag starts: from a press at
        /// (10,10), a move to (13,12) gives dx 3 and dy 2 and does nothing, while (14,10) gives dx
        /// 4 and starts it.
        /// </summary>
        private const int DragThreshold = 4;
        /// <summary>
        /// Static so that target slots, which are other instances, can read the dragged icon; it is
        /// set just before DoDragDrop and reset to null once that call returns.
        /// </summary>
        private static Image? dragImage;
        /// <summary>
        /// Icon image replaced by the drop highlight, kept so HideDropHighlight can put it back
        /// without reloading the sprite.
        /// </summary>
        private Image? previousImage;
        /// <summary>
        /// Makes ShowDropHighlight compose its bitmap once per hover and HideDropHighlight act only
        /// when a highlight is shown.
        /// </summary>
        private bool isDropHighlighted;

        private IContainer? components;
        /// <summary>
        /// Transparent box that carries the click, double-click, mouse and drag handlers;
        /// ItemSlot_Load places it inside iconPictureBox.
        /// </summary>
        private PictureBox dragPictureBox;
        /// <summary>
        /// Shows the sprite frame and the state colour; its Paint handler draws the stack count on
        /// top.
        /// </summary>
        private PictureBox iconPictureBox;

        /// <summary>
        /// Tile set loaded by the most recent RefreshSlot of any slot; each refresh overwrites it.
        /// </summary>
        public static SpriteSheet? CurrentSprite;

        /// <summary>
        /// Stays -1 until assigned; ReceiveItem compares it with item.num and passes it to
        /// GameActions as the target position.
        /// </summary>
        public int SlotNumber = -1;
        public GameItem? Item;

        /// <summary>
        /// Copied into OverlayForm.scrollOffset when this slot is a drag or pick source, and passed
        /// to the GameActions Set*Slot calls when an item is placed here.
        /// </summary>
        public int SourceId;
        /// <summary>
        /// Chooses the placement branch in ReceiveItem; Mode 0 together with a Container makes an
        /// inventory slot, and SubMode is read only under Mode 3.
        /// </summary>
        public int Mode;
        public int SubMode;
        /// <summary>
        /// DragDisabled stops drags from starting, refuses the drop highlight and ends ReceiveItem
        /// after the same-deck reorder check; AllowPlace selects placement instead of the
        /// return-and-merge branch.
        /// </summary>
        public bool DragDisabled;
        public bool AllowPlace;

        /// <summary>
        /// When false the slot gets a grey background, ignores every ReceiveItem call and is
        /// skipped by the array overload of FindEmptySlot.
        /// </summary>
        public bool IsInteractive = true;

        /// <summary>
        /// Labels filled by UpdateInfoText; when null, no text is written.
        /// </summary>
        public InfoPanel? InfoPanel;

        /// <summary>
        /// Hides Control.Container with a grid reference; it is null for slots outside a grid,
        /// which IsReturnableState depends on.
        /// </summary>
        public new InventoryGrid? Container;

        /// <summary>
        /// Value written into the event form's amount box by UpdateInfoText in Mode 4.
        /// </summary>
        public double DisplayValue;

        private bool isHighlighted;

        public ItemSlot()
        {
            // The designer code must run before the handler is attached, because every event
            // wiring for the child boxes happens there.
            InitializeComponent();
            // Attached to the control itself, whose DoDragDrop call raises QueryContinueDrag
            // repeatedly while the drag lasts.
            QueryContinueDrag += ItemSlot_QueryContinueDrag;
        }

        /// <summary>
        /// Keeps the overlay's hover position in step with the cursor, using screen coordinates
        /// from MousePosition, while a drag from this slot is running; any exception is swallowed
        /// so that it cannot end the drag loop.
        /// </summary>
        private void ItemSlot_QueryContinueDrag(object? sender, QueryContinueDragEventArgs e)
        {
            try
            {
                OverlayForm.Instance()?.UpdateHover(MousePosition);
            }
            catch
            {
            }
        }

        /// <summary>
        /// With highlighted true and an item whose id is not null or empty, only the background
        /// changes; any other case runs RefreshSlot, which also removes an earlier highlight by
        /// recomputing the normal colours and image.
        /// </summary>
        public void SetHighlight(bool highlighted)
        {
            isHighlighted = highlighted;
            if (highlighted && Item != null && !string.IsNullOrEmpty(Item.id))
            {
                iconPictureBox.BackColor = HighlightColor;
                return;
            }

            RefreshSlot();
        }

        private void ItemSlot_Load(object? sender, EventArgs e)
        {
            // Placing the transparent box inside the icon box lets the icon show through it,
            // because WinForms transparency paints the parent's content.
            dragPictureBox.Parent = iconPictureBox;
            dragPictureBox.AllowDrop = true;
        }

        /// <summary>
        /// Sets a base background first, then decides the image: no item, an id equal to string 31,
        /// state 52 or a count below 1 leaves the box blank. The early returns keep that base
        /// colour; only items that get drawn have their background chosen again inside the try.
        /// </summary>
        public void RefreshSlot()
        {
            if (!IsInteractive)
                iconPictureBox.BackColor = Color.FromArgb(64, 64, 64);
            else if (Item != null && Item.wear == 1)
                iconPictureBox.BackColor = Color.FromArgb(80, 70, 30);
            else
                iconPictureBox.BackColor = Color.FromArgb(0, 0, 0);
            try
            {
                if (Item == null)
                {
                    iconPictureBox.Image = null;
                    return;
                }

                // This id counts as an empty slot, so the reference is dropped and later checks on
                // Item see null.
                if (Item.id == StringTable.GetString31())
                {
                    iconPictureBox.Image = null;
                    Item = null;
                    return;
                }

                if (Item.state == StringTable.GetString52())
                {
                    iconPictureBox.Image = null;
                    return;
                }

                // For example, a stack with cnt 0 is blanked here even though its id and file are
                // set.
                if (Item.cnt < 1)
                {
                    iconPictureBox.Image = null;
                    return;
                }

                // For a drawn item wear 1 gets a different colour from the base block, and state
                // 53 gets its own colour except in Mode 4, where it stays black.
                if (Item.wear == 1)
                    iconPictureBox.BackColor = Color.FromArgb(139, 135, 168);
                else
                {
                    iconPictureBox.BackColor = Color.FromArgb(0, 0, 0);
                    if (Item.state == StringTable.GetString53() && Mode != 4)
                        iconPictureBox.BackColor = Color.FromArgb(184, 94, 136);
                }

                // A fileName equal to string 31 means there is no sprite; otherwise the tile set
                // path is the happycity-dependent prefix, the fileName and a shared suffix.
                if (Item.fileName != StringTable.GetString31())
                {
                    if (!Item.happycity)
                        CurrentSprite = ResourceLoader.GetTileSet(
                            StringTable.GetString55() + Item.fileName + StringTable.GetString56(), 0u);
                    else
                        CurrentSprite = ResourceLoader.GetTileSet(
                            StringTable.GetString57() + Item.fileName + StringTable.GetString56(), 0u);

                    // The lowercased file name and fileNum select the frame through GetFrameIndex,
                    // and Invalidate makes IconBox_Paint draw the count over the new frame.
                    CurrentSprite.GetFrame(0u, GetFrameIndex(Item.fileName.ToLower(), Item.fileNum)).DisplayIn(iconPictureBox);

                    iconPictureBox.Invalidate();
                }
                else
                {
                    iconPictureBox.Image = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps a file name and number to a frame index in its tile set. Names that don't match and
        /// numbers without their own arm fall through to num - 1, so num 1 gives frame 0. Arms are
        /// tested in order, so fixed values win over the ranges after them.
        /// </summary>
        private static int GetFrameIndex(string name, int num)
        {
            if (name == StringTable.GetString58())
                return num switch
                {
                    5 => 2,
                    3 => 5,
                    4 => 4,
                    6 => 3,
                    7 => 7,
                    8 => 9,
                    _ => num - 1
                };
            // Fixed arms only for 19–25, so num 21 gives 17 and num 10 gives 9.
            if (name == StringTable.GetString59())
                return num switch
                {
                    19 => 12,
                    20 => 15,
                    21 => 17,
                    22 => 13,
                    23 => 16,
                    24 => 18,
                    25 => 14,
                    _ => num - 1
                };
            // num 19 gives 14, num 26 falls to the >= 25 arm and gives 19, and num 10 gives 9.
            if (name == StringTable.GetString60())
                return num switch
                {
                    19 => 14,
                    20 => 16,
                    21 => 12,
                    22 => 15,
                    23 => 17,
                    24 => 13,
                    >= 25 => num - 7,
                    _ => num - 1
                };
            // num 25 matches its own arm and gives 22 before the range is tested, num 20 falls in
            // 19–24 and gives 25, and num 31 gives 30.
            if (name == StringTable.GetString61())
                return num switch
                {
                    25 => 22,
                    26 => 23,
                    27 => 20,
                    28 => 21,
                    29 => 19,
                    30 => 18,
                    >= 19 and <= 24 => num + 5,
                    _ => num - 1
                };
            if (name == StringTable.GetString62())
                return num switch
                {
                    4 => 2,
                    5 => 0,
                    24 => 8,
                    25 => 10,
                    26 => 7,
                    27 => 9,
                    28 => 6,
                    29 => 5,
                    30 => 17,
                    31 => 18,
                    32 => 19,
                    _ => num - 1
                };
            // Apart from 40–42 this table subtracts 13, so num 20 gives 7.
            if (name == StringTable.GetString63())
                return num switch
                {
                    40 => 26,
                    41 => 27,
                    42 => 28,
                    _ => num - 13
                };
            if (name == StringTable.GetString64())
                return num switch
                {
                    1 => 1,
                    6 => 2,
                    7 => 15,
                    8 => 16,
                    9 => 17,
                    10 => 18,
                    _ => num - 1
                };
            if (name == StringTable.GetString65())
                return num == 3 ? 0 : num - 1;
            // 100, 128 and 162 have fixed frames, any other value from 100 up subtracts 21 (num
            // 130 gives 109), and values below 100 subtract 1.
            if (name == StringTable.GetString66())
                return num switch
                {
                    100 => 80,
                    128 => 125,
                    162 => 159,
                    >= 100 => num - 21,
                    _ => num - 1
                };
            // Tested in order: below 3 gives num - 1, 3 gives 2, 4–9 subtract 3 (num 6 gives 3),
            // 10 matches no arm and takes the default 9, and 11 and above subtract 5 (num 12 gives
            // 7).
            if (name == StringTable.GetString67())
                return num switch
                {
                    < 3 => num - 1,
                    3 => 2,
                    <= 9 => num - 3,
                    >= 11 => num - 5,
                    _ => num - 1
                };
            // These two names shift by 2 only from a threshold on: num 60 gives 58, while num 40
            // takes the final num - 1 and gives 39.
            if (name == StringTable.GetString68() && num >= 52)
                return num - 2;
            if (name == StringTable.GetString69() && num >= 6)
                return num - 2;
            return num - 1;
        }

        /// <summary>
        /// Gives the separator only once the subtitle differs from string 31, so the first part
        /// appended after an unpriced title has no leading separator; the result depends on the
        /// current label text, so it must be called just before each append.
        /// </summary>
        private string InfoSeparator()
        {
            return InfoPanel!.SubtitleLabel.Text != StringTable.GetString31()
                ? StringTable.GetString72()
                : StringTable.GetString31();
        }

        /// <summary>
        /// In Mode 4 it first pushes SourceId and DisplayValue to the event form. It then sets the
        /// title to the item's name and builds the subtitle from the price, then each non-zero stat
        /// in a fixed order, each joined by InfoSeparator. An item with price 0 and hp 50 starts
        /// from string 31 and gets the hp label with no separator before it.
        /// </summary>
        public void UpdateInfoText()
        {
            try
            {
                if (Mode == 4)
                {
                    OverlayForm.GetEventForm().SelectedIndex = SourceId;
                    OverlayForm.GetEventForm().AmountBox.Text = "" + DisplayValue;
                    OverlayForm.GetEventForm().RefreshSlots();
                }


                if (Item != null && Item.id != StringTable.GetString31())
                {
                    if (InfoPanel != null)
                    {
                        // One format string from the table is applied to every number shown.
                        string format = StringTable.GetString71();
                        InfoPanel.TitleLabel.Text = Item.name;
                        InfoPanel.SubtitleLabel.Text = Item.price == 0L
                            ? StringTable.GetString31()
                            : StringTable.GetString70() + Item.price.ToString(format);
                        if (Item.hp != 0)
                            InfoPanel.SubtitleLabel.Text = InfoPanel.SubtitleLabel.Text + InfoSeparator() +
                                                           StringTable.GetString73() + Item.hp.ToString(format);
                        if (Item.exp != 0)
                            InfoPanel.SubtitleLabel.Text = InfoPanel.SubtitleLabel.Text + InfoSeparator() +
                                                           StringTable.GetString74() + Item.exp.ToString(format);
                        if (Item.bn != 0L)
                            InfoPanel.SubtitleLabel.Text = InfoPanel.SubtitleLabel.Text + InfoSeparator() +
                                                           StringTable.GetString75() + Item.bn.ToString(format) +
                                                           StringTable.GetString76();
                        if (Item.hit != 0)
                            InfoPanel.SubtitleLabel.Text = InfoPanel.SubtitleLabel.Text + InfoSeparator() +
                                                           StringTable.GetString77() + Item.hit.ToString(format);
                        if (Item.fuel != 0)
                            InfoPanel.SubtitleLabel.Text = InfoPanel.SubtitleLabel.Text + InfoSeparator() +
                                                           StringTable.GetString78() + Item.fuel.ToString(format);
                        // Quality is shown as the current value, string 80 and the maximum, and
                        // only when the maximum is non-zero.
                        if (Item.qualityMax != 0)
                            InfoPanel.SubtitleLabel.Text = InfoPanel.SubtitleLabel.Text + InfoSeparator() +
                                                           StringTable.GetString79() + Item.quality.ToString(format) +
                                                           StringTable.GetString80() + Item.qualityMax.ToString(format);
                        if (!string.IsNullOrEmpty(Item.description))
                            InfoPanel.SubtitleLabel.Text = InfoPanel.SubtitleLabel.Text + InfoSeparator() + Item.description;
                    }
                }
                else
                {
                    if (InfoPanel != null)
                    {
                        InfoPanel.TitleLabel.Text = StringTable.GetString31();
                        InfoPanel.SubtitleLabel.Text = StringTable.GetString31();
                    }

                    // An empty slot places the drag box back inside the icon box, the same step
                    // ItemSlot_Load performs.
                    dragPictureBox.Parent = iconPictureBox;
                }
            }
            catch (Exception)
            {
                // Any exception clears both labels rather than leave a partly built subtitle
                // showing.
                if (InfoPanel != null)
                {
                    InfoPanel.TitleLabel.Text = StringTable.GetString31();
                    InfoPanel.SubtitleLabel.Text = StringTable.GetString31();
                }
            }
        }

        /// <summary>
        /// True only when the state is none of the nine listed strings. Those are exactly the
        /// states ReceiveItem gives to placed copies, plus state 52, which it gives to the
        /// inventory entry a copy was taken from. An item already placed or hidden therefore can't
        /// be placed again.
        /// </summary>
        private static bool IsFreeState(string state)
        {
            return state != StringTable.GetString53() && state != StringTable.GetString84() &&
                   state != StringTable.GetString85() && state != StringTable.GetString52() &&
                   state != StringTable.GetString83() && state != StringTable.GetString86() &&
                   state != StringTable.GetString87() && state != StringTable.GetString88() &&
                   state != StringTable.GetString89();
        }

        private void SlotBox_Click(object? sender, EventArgs e)
        {
            Console.WriteLine($"{StringTable.GetString81()}{SlotNumber}");
            // The cast assumes the click came from the mouse, which is how the drag box raises
            // Click here.
            var mouseArgs = (MouseEventArgs)e;
            if (mouseArgs.Button == MouseButtons.Left)
            {
                // A left click selects this slot number in the settings form's candidate grid and,
                // when present, in this slot's own grid before the info panel is refreshed.
                OverlayForm.GetSettingsForm().Candidates.selectedIndex = SlotNumber;
                if (Container != null)
                    Container.SelectIndex(SlotNumber);
                else
                    Console.WriteLine($"{StringTable.GetString82()}{SlotNumber}");
                UpdateInfoText();
            }
            else if (mouseArgs.Button == MouseButtons.Right)
            {
                // The deck shortcuts apply only when the deck-move option is on and no slot is
                // picked.
                if (OverlayForm.RightClickDeckMove && OverlayForm.PickedSlot == null)
                {
                    // An item in state 83 shown in a Mode 6 slot goes to the first empty candidate
                    // slot, whose ReceiveItem handles state 83 by removing it from its deck.
                    if (Item != null && Item.state == StringTable.GetString83() && Mode == 6)
                    {
                        ItemSlot? emptySlot = OverlayForm.GetSettingsForm()?.Candidates?.FindEmptySlot();
                        emptySlot?.ReceiveItem(Item);
                        return;
                    }

                    // An inventory item that isn't worn, has a count and is in a free state goes
                    // to the first empty slot of the first visible deck window; with no visible
                    // deck the click falls through.
                    if (IsInventorySlot() && Item != null && Item.cnt > 0 && Item.wear != 1 &&
                        IsFreeState(Item.state))
                    {
                        var deck = FindVisibleDeck();
                        if (deck != null)
                        {
                            ItemSlot? target = FindEmptySlot(deck);
                            target?.ReceiveItem(Item);
                            return;
                        }
                    }
                }

                // A slot outside a grid that holds a placed item sends it back to its inventory
                // slot.
                if (OverlayForm.RightClickPanelMove && IsReturnableState())
                {
                    ReturnToInventory();
                    return;
                }

                // Otherwise an inventory item goes to the first empty interactive slot of the
                // first visible panel form. While a panel is open the click ends here even when
                // nothing moved, so the pick logic below isn't reached.
                if (OverlayForm.RightClickPanelMove && OverlayForm.PickedSlot == null && IsInventorySlot() && Item != null)
                {
                    ItemSlot[]? panelSlots = FindOpenPanelSlots();
                    if (panelSlots != null)
                    {
                        if (Item.cnt > 0 && Item.wear != 1 && IsFreeState(Item.state))
                        {
                            var target = FindEmptySlot(panelSlots);
                            if (target != null)
                            {
                                // Both values must be set before ReceiveItem, which reads
                                // isScoring in Mode 1 and scrollOffset when clearing a source
                                // slot.
                                OverlayForm.Instance().isScoring = IsInInventory();
                                OverlayForm.Instance().scrollOffset = SourceId;
                                target.ReceiveItem(Item);
                            }
                        }

                        return;
                    }
                }

                // The first right click marks this slot as the source in PickedSlot. A right click on the
                // same slot cancels, and one on another slot delivers the item there.
                if (OverlayForm.PickedSlot == null)
                {
                    // Same gate as a drag start in SlotBox_MouseMove: the item needs a count or
                    // state 83 or 86, must not be worn (wear 1), and must not be in state 53
                    // unless the slot is in Mode 4.
                    if (Item != null &&
                        (Item.cnt > 0 || Item.state == StringTable.GetString83() ||
                         Item.state == StringTable.GetString86()) &&
                        Item.wear != 1 && (Item.state != StringTable.GetString53() || Mode == 4))
                    {
                        // PickedSourceId is kept apart from PickedSlot so that the delivery branch
                        // can still read it after ClearSelection.
                        OverlayForm.PickedSlot = this;
                        OverlayForm.PickedSourceId = SourceId;
                        // This colour stays until ClearSelection's RefreshSlot repaints the slot.
                        iconPictureBox.BackColor = SelectedColor;
                    }
                }
                else
                {
                    if (OverlayForm.PickedSlot == this)
                    {
                        ClearSelection();
                    }
                    else
                    {
                        // The source is captured before ClearSelection, because ClearSelection
                        // sets PickedSlot to null. scrollOffset takes the source's SourceId for the same
                        // reason as during a drag.
                        ItemSlot selected = OverlayForm.PickedSlot;
                        OverlayForm.Instance().scrollOffset = OverlayForm.PickedSourceId;
                        ClearSelection();
                        ReceiveItem(selected.Item);
                    }
                }
            }
        }

        /// <summary>
        /// True when this slot's grid is the settings form's Candidates grid; SlotBox_MouseMove
        /// runs the same test inline.
        /// </summary>
        private bool IsInInventory()
        {
            return Container != null && OverlayForm.GetSettingsForm() != null &&
                   Container == OverlayForm.GetSettingsForm().Candidates;
        }

        /// <summary>
        /// Only slots outside a grid that hold an item in one of six placed states can send it
        /// back; any slot in a grid returns false.
        /// </summary>
        private bool IsReturnableState()
        {
            if (Item == null || Container != null)
                return false;
            var state = Item.state;
            return state == StringTable.GetString84() || state == StringTable.GetString85() ||
                   state == StringTable.GetString87() || state == StringTable.GetString89() ||
                   state == StringTable.GetString88() || state == StringTable.GetString53();
        }

        /// <summary>
        /// Finds the candidate slot for item.num and stores this slot's SourceId in scrollOffset,
        /// so the state branch in ReceiveItem clears this slot through GameActions. A missing slot
        /// or any exception leaves things unchanged.
        /// </summary>
        private void ReturnToInventory()
        {
            try
            {
                if (Item == null) return;
                var slot = OverlayForm.GetSettingsForm()?.Candidates?.FindSlot(Item.num);
                if (slot == null) return;
                OverlayForm.Instance().scrollOffset = SourceId;
                slot.ReceiveItem(Item);
            }
            catch
            {
            }
        }

        /// <summary>
        /// An inventory slot is one that sits in a grid and has Mode 0.
        /// </summary>
        private bool IsInventorySlot()
        {
            return Container != null && Mode == 0;
        }

        /// <summary>
        /// Checks the panel forms in a fixed order and returns the slots of the first visible one,
        /// so with both the filter and trade forms open the filter form's slots win.
        /// </summary>
        private static ItemSlot[]? FindOpenPanelSlots()
        {
            if (OverlayForm.GetFilterForm() != null && OverlayForm.GetFilterForm().Visible)
                return OverlayForm.GetFilterForm().GetSlots();
            if (OverlayForm.GetPartyForm() != null && OverlayForm.GetPartyForm().Visible)
                return OverlayForm.GetPartyForm().GetSlots();
            if (OverlayForm.GetRankingForm() != null && OverlayForm.GetRankingForm().Visible)
                return OverlayForm.GetRankingForm().GetSlots();
            if (OverlayForm.GetGuildForm() != null && OverlayForm.GetGuildForm().Visible)
                return OverlayForm.GetGuildForm().GetSlots();
            if (OverlayForm.GetPetForm() != null && OverlayForm.GetPetForm().Visible)
                return OverlayForm.GetPetForm().GetSlots();
            if (OverlayForm.GetStatsForm() != null && OverlayForm.GetStatsForm().Visible)
                return OverlayForm.GetStatsForm().GetSlots();
            if (OverlayForm.GetEventForm() != null && OverlayForm.GetEventForm().Visible)
                return OverlayForm.GetEventForm().GetSlots();
            if (OverlayForm.GetTradeForm() != null && OverlayForm.GetTradeForm().Visible)
                return OverlayForm.GetTradeForm().GetSlots();
            if (OverlayForm.GetBattleForm() != null && OverlayForm.GetBattleForm().Visible)
                return OverlayForm.GetBattleForm().GetSlots();
            return null;
        }

        /// <summary>
        /// Returns the first visible deck window in the dictionary's enumeration order, or null
        /// when none is visible.
        /// </summary>
        private static DeckPanel? FindVisibleDeck()
        {
            foreach (KeyValuePair<string, DeckPanel> kvp in OverlayForm.GameItemWindows)
                if (kvp.Value != null && kvp.Value.Visible)
                    return kvp.Value;
            return null;
        }

        /// <summary>
        /// An empty slot has no item or an item with a null or empty id; this overload doesn't test
        /// IsInteractive, unlike the array overload.
        /// </summary>
        private static ItemSlot? FindEmptySlot(DeckPanel? deck)
        {
            if (deck?.Slots == null) return null;
            foreach (ItemSlot slot in deck.Slots)
                if (slot != null && (slot.Item == null || string.IsNullOrEmpty(slot.Item.id)))
                    return slot;
            return null;
        }


        /// <summary>
        /// The property pattern skips null entries and non-interactive slots in the same test.
        /// </summary>
        private static ItemSlot? FindEmptySlot(ItemSlot[]? slots)
        {
            if (slots == null) return null;
            foreach (var slot in slots)
                if (slot is { IsInteractive: true } && (slot.Item == null || string.IsNullOrEmpty(slot.Item.id)))
                    return slot;
            return null;
        }

        /// <summary>
        /// Only a left press arms a drag; the point is in drag-box coordinates, the same ones
        /// SlotBox_MouseMove receives.
        /// </summary>
        private void SlotBox_MouseDown(object? sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                dragStartPoint = e.Location;
        }

        private void SlotBox_MouseUp(object? sender, MouseEventArgs e)
        {
            // Clearing here stops a later move from starting a drag with a stale start point.
            dragStartPoint = null;
        }

        /// <summary>
        /// Only GameItem data is accepted, and only with a Move effect; otherwise the effect stays
        /// None and no DragDrop arrives.
        /// </summary>
        private void SlotBox_DragEnter(object? sender, DragEventArgs e)
        {
            if (!DragDisabled && e.Data.GetDataPresent(typeof(GameItem)))
            {
                e.Effect = DragDropEffects.Move;
                ShowDropHighlight();
            }
        }

        /// <summary>
        /// Overlays the dragged icon on an empty, interactive slot while a drag hovers over it.
        /// dragImage is set only while a drag from an ItemSlot in this process is running, so other
        /// drags get no highlight. The current image and the dragged icon at 55% opacity are both
        /// stretched onto a new bitmap of the box's size.
        /// </summary>
        private void ShowDropHighlight()
        {
            if (isDropHighlighted) return;
            Image? overlay = dragImage;
            if (overlay == null)
                return;

            if (!IsInteractive)
                return;

            if (Item != null && !string.IsNullOrEmpty(Item.id))
                return;

            try
            {
                int width = iconPictureBox.Width;
                int height = iconPictureBox.Height;
                if (width <= 0 || height <= 0)
                    return;

                var highlighted = new Bitmap(width, height);
                using (var g = Graphics.FromImage(highlighted))
                {
                    if (iconPictureBox.Image != null)
                        g.DrawImage(iconPictureBox.Image, new Rectangle(0, 0, width, height));

                    // A new ColorMatrix starts as the identity, so setting Matrix33 only scales
                    // alpha, here to 0.55.
                    var colorMatrix = new System.Drawing.Imaging.ColorMatrix
                        { Matrix33 = 0.55f };
                    using (var att = new System.Drawing.Imaging.ImageAttributes())
                    {
                        att.SetColorMatrix(colorMatrix);
                        g.DrawImage(overlay, new Rectangle(0, 0, width, height), 0, 0, overlay.Width, overlay.Height,
                            GraphicsUnit.Pixel, att);
                    }
                }

                // The old image is kept rather than disposed, because HideDropHighlight puts it
                // back.
                previousImage = iconPictureBox.Image;
                iconPictureBox.Image = highlighted;
                isDropHighlighted = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears the flag first so repeated calls do nothing, restores the saved image, and
        /// disposes only the composed bitmap, never the restored one.
        /// </summary>
        private void HideDropHighlight()
        {
            if (!isDropHighlighted) return;
            isDropHighlighted = false;
            try
            {
                var prev = iconPictureBox.Image;
                iconPictureBox.Image = previousImage;
                previousImage = null;
                if (prev != null && prev != iconPictureBox.Image)
                    prev.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Static because a pick spans two slots: it repaints the picked slot's normal colours
        /// before releasing it, because only RefreshSlot removes SelectedColor.
        /// </summary>
        public static void ClearSelection()
        {
            if (OverlayForm.PickedSlot != null)
            {
                OverlayForm.PickedSlot.RefreshSlot();
                OverlayForm.PickedSlot = null;
            }
        }

        private void SlotBox_DragDrop(object? sender, DragEventArgs e)
        {
            // The highlight is removed before delivery so the composed bitmap doesn't become the
            // saved image of a slot that now holds an item.
            HideDropHighlight();

            // The as cast gives null for data of another type.
            var dragData = e.Data.GetData(typeof(GameItem)) as GameItem;

            ReceiveItem(dragData);
        }

        /// <summary>
        /// Delivers a dragged or picked item to this slot. An item in state 83 dropped on its own
        /// deck is only reordered. If the slot is empty or has the item's own number, AllowPlace
        /// slots place a copy according to Mode and other slots undo a placement according to the
        /// item's state. If both items are mergeable, matching sprites are merged. scrollOffset
        /// must already hold the source's SourceId.
        /// </summary>
        public void ReceiveItem(GameItem? item)
        {
            if (!IsInteractive)
                return;
            // Runs before the DragDisabled check, so deck slots reorder even when dragging is off;
            // dropping an item on its own position changes nothing.
            if (item != null && item.state == StringTable.GetString83() && Mode == 6)
            {
                DeckPanel? ownerDeck = FindOwnerDeck(item);
                DeckPanel? parentDeck = FindParentDeck();
                if (ownerDeck != null && parentDeck != null && parentDeck.Key == ownerDeck.Key)
                {
                    if (item.num != SlotNumber)
                        GameActions.MoveInDeck(ownerDeck.Key, item.num, SlotNumber);

                    return;
                }
            }


            if (DragDisabled)
                return;
            // The target counts as empty when it has no item, its id equals string 31, or the
            // item's num equals this slot's number.
            if (Item == null || Item.id == StringTable.GetString31() || item.num == SlotNumber)
            {
                if (AllowPlace)
                {
                    // Each Mode below follows the same pattern: copy the GameItems entry for
                    // item.num, give the copy its placed state, set the entry to state 52 (which
                    // RefreshSlot draws blank), tell GameActions, then refresh Candidates.
                    if (IsFreeState(item.state))
                    {
                        if (Mode == 1)
                        {
                            // When the drag came from the inventory grid (isScoring is set at drag
                            // start), Mode 1 only refreshes the candidates and places nothing.
                            if (OverlayForm.Instance().isScoring)
                            {
                                OverlayForm.GetSettingsForm().Candidates.Refresh();
                                return;
                            }

                            // A type 6 item has its open window, keyed by id, closed before it is
                            // placed.
                            if (item.type == 6)
                                OverlayForm.CloseGameItemWindow(item.id);
                            GameActions.SetReady(false);
                            Item = (GameItem)OverlayForm.GameItems[item.num].Clone();
                            Item.state = StringTable.GetString87();
                            OverlayForm.GameItems[item.num].state = StringTable.GetString52();
                            OverlayForm.GetFilterForm().LoadSlots();
                            GameActions.SetFilterSlot(SourceId, item.num);
                            OverlayForm.GetSettingsForm().Candidates.Refresh();
                        }


                        // Besides placing, it loads the copy into the battle form's slots and
                        // shows its details, resetting the form first if it is visible.
                        if (Mode == 5)
                        {
                            Item = (GameItem)OverlayForm.GameItems[item.num].Clone();
                            Item.state = StringTable.GetString88();
                            OverlayForm.GameItems[item.num].state = StringTable.GetString52();
                            GameActions.SetLoadoutItem(item.num);
                            OverlayForm.GetSettingsForm().Candidates.Refresh();
                            if (OverlayForm.GetBattleForm().Visible)
                                OverlayForm.GetBattleForm().Reset();
                            OverlayForm.GetBattleForm().Slots.CurrentObject = new GameObject();
                            OverlayForm.GetBattleForm().Slots.CurrentItem = Item;
                            OverlayForm.GetBattleForm().Slots.LoadItemDetails();
                        }

                        if (Mode == 2)
                        {
                            if (item.type == 6)
                                OverlayForm.CloseGameItemWindow(item.id);
                            Item = (GameItem)OverlayForm.GameItems[item.num].Clone();
                            Item.state = StringTable.GetString89();
                            OverlayForm.GameItems[item.num].state = StringTable.GetString52();
                            GameActions.SetTradeSlot(SourceId, item.num);
                            OverlayForm.GetSettingsForm().Candidates.Refresh();


                            if (OverlayForm.GetFilterForm().Visible)
                                OverlayForm.GetFilterForm().LoadSlots();

                            if (OverlayForm.GetTradeForm().Visible)
                                OverlayForm.GetTradeForm().InitializeSlots();

                            OverlayForm.GetTradeForm().InitializeSlots();
                        }

                        // Here the inventory entry also gets state 53 instead of 52, the amount
                        // starts at 0, and the amount box is cleared and focused for the user's
                        // value.
                        if (Mode == 4)
                        {
                            if (item.type == 6)
                                OverlayForm.CloseGameItemWindow(item.id);
                            OverlayForm.GetEventForm().SelectedIndex = SourceId;
                            Item = (GameItem)OverlayForm.GameItems[item.num].Clone();
                            Item.state = StringTable.GetString53();
                            OverlayForm.GameItems[item.num].state = StringTable.GetString53();
                            GameActions.SetItemAmount(SourceId, item.num, 0L);
                            OverlayForm.GetSettingsForm().Candidates.Refresh();

                            if (OverlayForm.GetEventForm().Visible)
                                OverlayForm.GetEventForm().RefreshSlots();

                            OverlayForm.GetEventForm().AmountBox.Text = StringTable.GetString31();
                            OverlayForm.GetEventForm().AmountBox.Focus();
                        }

                        if (Mode == 6)
                        {
                            DeckPanel? deck = FindParentDeck();
                            if (deck != null)
                            {
                                // Dropping the item that matches this deck's ItemId onto it restores
                                // the item's inventory state. The item is not placed.
                                if (deck.Key.StartsWith(StringTable.GetString90()) && deck.ItemId != null &&
                                    item.id == deck.ItemId)
                                {
                                    // The inventory entry is reset only if it is in state 52.
                                    if (OverlayForm.GameItems.TryGetValue(item.num, out GameItem? existing) &&
                                        existing.state == StringTable.GetString52())
                                        existing.state = StringTable.GetString31();
                                    OverlayForm.GetSettingsForm().Candidates.Refresh();
                                    return;
                                }

                                if (item.type == 6)
                                    OverlayForm.CloseGameItemWindow(item.id);
                                Item = (GameItem)OverlayForm.GameItems[item.num].Clone();
                                Item.state = StringTable.GetString83();
                                OverlayForm.GameItems[item.num].state = StringTable.GetString52();
                                // The deck key, the item's num and this slot's number identify the
                                // placement.
                                GameActions.AddToDeck(deck.Key, item.num, SlotNumber);
                                OverlayForm.GetSettingsForm().Candidates.Refresh();
                            }
                        }

                        // Type 6 items can't go into these slots; the slot is redrawn at once
                        // after the copy is stored.
                        if (Mode == 7)
                        {
                            if (item.type == 6)
                                return;
                            Item = (GameItem)OverlayForm.GameItems[item.num].Clone();
                            Item.state = StringTable.GetString86();
                            OverlayForm.GameItems[item.num].state = StringTable.GetString52();
                            GameActions.AddToPetSlot(item.num, SlotNumber);

                            OverlayForm.GetSettingsForm().Candidates.Refresh();

                            RefreshSlot();
                            Invalidate();
                        }


                        // SubMode 0 accepts only items whose fileName equals string 91 with
                        // fileNum in 79–93, excluding 85, 89 and 93. So 80 is placed, 85 is
                        // refused, and 94 matches nothing.
                        if (Mode == 3)
                            if (SubMode == 0)
                            {
                                if (OverlayForm.GameItems[item.num].fileName == StringTable.GetString91() &&
                                    OverlayForm.GameItems[item.num].fileNum >= 79 &&
                                    OverlayForm.GameItems[item.num].fileNum <= 93)
                                {
                                    if (OverlayForm.GameItems[item.num].fileNum == 85)
                                        return;
                                    if (OverlayForm.GameItems[item.num].fileNum == 89)
                                        return;
                                    if (OverlayForm.GameItems[item.num].fileNum == 93)
                                        return;
                                    // The copy comes from the dragged object, not the inventory
                                    // entry, and the entry loses one from its count instead of
                                    // being hidden. An entry with cnt 1 drops to 0, which
                                    // RefreshSlot then draws blank.
                                    Item = (GameItem)item.Clone();
                                    Item.state = StringTable.GetString85();
                                    if (OverlayForm.GameItems[item.num].cnt <= 0)
                                        OverlayForm.GameItems[item.num].state = StringTable.GetString52();
                                    else
                                        OverlayForm.GameItems[item.num].cnt -= 1;
                                    GameActions.SetStatsSlot(SourceId, item.num);
                                    OverlayForm.GetSettingsForm().Candidates.Refresh();
                                    RefreshSlot();
                                    try
                                    {
                                        iconPictureBox.Refresh();
                                    }
                                    catch
                                    {
                                    }

                                    Refresh();
                                    OverlayForm.GetStatsForm().ConfigureSlots();
                                    return;
                                }
                            }
                            else
                            {
                                Item = (GameItem)item.Clone();
                                Item.state = StringTable.GetString84();
                                // The entry's count is lowered the same way as in SubMode 0;
                                // SubMode 1 also refreshes the party, guild, ranking and pet forms
                                // that are visible.
                                if (OverlayForm.GameItems[item.num].cnt <= 0)
                                    OverlayForm.GameItems[item.num].state = StringTable.GetString52();
                                else
                                    OverlayForm.GameItems[item.num].cnt -= 1;
                                GameActions.SetGameSlot(SourceId, item.num);
                                OverlayForm.GetSettingsForm().Candidates.Refresh();
                                RefreshSlot();
                                try
                                {
                                    iconPictureBox.Refresh();
                                }
                                catch
                                {
                                }

                                Refresh();
                                if (SubMode == 1)
                                {
                                    if (OverlayForm.GetPartyForm().Visible)
                                        OverlayForm.GetPartyForm().ClearSlots();

                                    if (OverlayForm.GetGuildForm().Visible)
                                        OverlayForm.GetGuildForm().RefreshSlots();

                                    if (OverlayForm.GetRankingForm().Visible)
                                        OverlayForm.GetRankingForm().RefreshSlots();

                                    if (OverlayForm.GetPetForm().Visible)
                                        OverlayForm.GetPetForm().RefreshSlots();
                                }
                            }
                    }
                }
                else if (item.state == StringTable.GetString87())
                {
                    GameActions.SetReady(false);
                    Item = (GameItem)item.Clone();
                    Item.state = StringTable.GetString31();
                    OverlayForm.GameItems[item.num].state = StringTable.GetString31();
                    GameActions.SetFilterSlot(OverlayForm.Instance().scrollOffset, -1);
                    item.id = StringTable.GetString31();

                    if (OverlayForm.GetFilterForm().Visible)
                        OverlayForm.GetFilterForm().LoadSlots();
                }
                else
                {
                    if (item.state == StringTable.GetString89())
                    {
                        Item = (GameItem)item.Clone();
                        Item.state = StringTable.GetString31();
                        OverlayForm.GameItems[item.num].state = StringTable.GetString31();
                        GameActions.SetTradeSlot(OverlayForm.Instance().scrollOffset, -1);
                        item.id = StringTable.GetString31();
                        RefreshSlot();
                        OverlayForm.GetSettingsForm().Candidates.Refresh();
                        OverlayForm.GetTradeForm().InitializeSlots();
                    }
                    else if (item.state == StringTable.GetString88())
                    {
                        Item = (GameItem)item.Clone();
                        Item.state = StringTable.GetString31();
                        OverlayForm.GameItems[item.num].state = StringTable.GetString31();
                        GameActions.SetLoadoutItem(-1);
                        item.id = StringTable.GetString31();
                        RefreshSlot();
                        OverlayForm.GetSettingsForm().Candidates.Refresh();
                        OverlayForm.GetBattleForm().Reset();
                        OverlayForm.GetBattleForm().Slots.CurrentObject = new GameObject();
                        OverlayForm.GetBattleForm().Slots.CurrentItem = null;
                        OverlayForm.GetBattleForm().Slots.ClearPreview();
                    }
                    else if (item.state == StringTable.GetString85())
                    {
                        Item = (GameItem)item.Clone();
                        Item.state = StringTable.GetString31();
                        // Adds back the one taken from the count when the item was placed in a
                        // Mode 3 slot.
                        OverlayForm.GameItems[item.num].cnt += 1;
                        OverlayForm.GameItems[item.num].state = StringTable.GetString31();
                        GameActions.SetStatsSlot(OverlayForm.Instance().scrollOffset, -1);
                        item.id = StringTable.GetString31();
                        RefreshSlot();
                        OverlayForm.GetSettingsForm().Candidates.Refresh();
                        OverlayForm.GetStatsForm().ConfigureSlots();
                    }
                    else if (item.state == StringTable.GetString84())
                    {
                        Item = (GameItem)item.Clone();
                        Item.state = StringTable.GetString31();
                        OverlayForm.GameItems[item.num].cnt += 1;
                        OverlayForm.GameItems[item.num].state = StringTable.GetString31();
                        GameActions.SetGameSlot(OverlayForm.Instance().scrollOffset, -1);
                        item.id = StringTable.GetString31();
                        RefreshSlot();
                        OverlayForm.GetSettingsForm().Candidates.Refresh();
                        if (OverlayForm.GetPartyForm().Visible)
                            OverlayForm.GetPartyForm().ClearSlots();

                        if (OverlayForm.GetGuildForm().Visible)
                            OverlayForm.GetGuildForm().RefreshSlots();

                        if (OverlayForm.GetRankingForm().Visible)
                            OverlayForm.GetRankingForm().RefreshSlots();

                        if (OverlayForm.GetPetForm().Visible)
                            OverlayForm.GetPetForm().RefreshSlots();
                    }
                    else if (item.state == StringTable.GetString53())
                    {
                        Item = (GameItem)item.Clone();
                        Item.state = StringTable.GetString31();
                        OverlayForm.GameItems[item.num].state = StringTable.GetString31();
                        GameActions.SetItemAmount(OverlayForm.Instance().scrollOffset, -1, 0L);
                        item.id = StringTable.GetString31();
                        RefreshSlot();
                        OverlayForm.GetSettingsForm().Candidates.Refresh();
                        OverlayForm.GetEventForm().RefreshSlots();
                    }
                    else if (item.state == StringTable.GetString83())
                    {
                        // In Mode 6 of the same deck at another position the item is moved;
                        // outside Mode 6 it is removed from its deck; on another deck's Mode 6
                        // slot nothing happens.
                        DeckPanel? ownerDeck = FindOwnerDeck(item);
                        if (ownerDeck != null)
                        {
                            if (Mode == 6)
                            {
                                DeckPanel? parentDeck = FindParentDeck();
                                if (parentDeck != null && parentDeck.Key == ownerDeck.Key && item.num != SlotNumber)
                                {
                                    GameActions.MoveInDeck(ownerDeck.Key, item.num, SlotNumber);
                                    return;
                                }
                            }
                            else
                            {
                                GameActions.RemoveFromDeck(ownerDeck.Key, item.num, SlotNumber);
                            }
                        }
                    }
                    else if (item.state == StringTable.GetString86())
                    {
                        if (Mode == 7)
                        {
                            if (item.num != SlotNumber)
                                GameActions.MoveBetweenPetSlots(item.num, SlotNumber);
                        }
                        else
                        {
                            // GameItems is looked up by this slot's number; that entry is reset
                            // from state 52 or 86 before the pet slot is emptied.
                            if (OverlayForm.GameItems.TryGetValue(SlotNumber, out GameItem? current) && current != null)
                                if (current.state == StringTable.GetString52() ||
                                    current.state == StringTable.GetString86())
                                    current.state = StringTable.GetString31();
                            GameActions.RemoveFromPetSlot(item.num, SlotNumber);
                        }
                    }
                    else if (item.num != SlotNumber)
                    {
                        if (OverlayForm.GetStatsForm().Visible || OverlayForm.GetPartyForm().Visible ||
                            OverlayForm.GetRankingForm().Visible || OverlayForm.GetGuildForm().Visible ||
                            OverlayForm.GetPetForm().Visible)
                            return;
                        if (item.type == 6)
                            OverlayForm.CloseGameItemWindow(item.id);
                        if (item.cnt >= 2)
                        {
                            OverlayForm.MergeDialog = new MergeQuantityDialog();
                            OverlayForm.MergeDialog.FirstItemId = item.num;
                            OverlayForm.MergeDialog.SecondItemId = SlotNumber;
                            OverlayForm.MergeDialog.Show();
                            OverlayForm.MergeDialog.Focus();
                            return;
                        }

                        GameActions.MergeItems(item.num, SlotNumber, 1);
                    }
                }
            }
            else if (item.merge && Item.merge)
            {
                if (OverlayForm.GetStatsForm().Visible || OverlayForm.GetPartyForm().Visible ||
                    OverlayForm.GetRankingForm().Visible || OverlayForm.GetGuildForm().Visible ||
                    OverlayForm.GetPetForm().Visible)
                    return;

                if (item.state != StringTable.GetString53())
                {
                    if (item.fileName == Item.fileName && item.fileNum == Item.fileNum)
                    {
                        if (item.type == 6)
                            OverlayForm.CloseGameItemWindow(item.id);

                        if (item.cnt >= 2)
                        {
                            OverlayForm.MergeDialog = new MergeQuantityDialog();
                            OverlayForm.MergeDialog.FirstItemId = item.num;
                            OverlayForm.MergeDialog.SecondItemId = SlotNumber; // slot เป้าหมาย
                            OverlayForm.MergeDialog.Show();
                            OverlayForm.MergeDialog.Focus();
                            return;
                        }

                        GameActions.MergeItems(item.num, SlotNumber, 1);
                    }
                }
            }
        }

        private void SlotBox_DragLeave(object? sender, EventArgs e)
        {
            HideDropHighlight();
        }

        private void SlotBox_GiveFeedback(object? sender, GiveFeedbackEventArgs e)
        {
            // Both feedback handlers show a hand cursor instead of the default drag cursors.
            e.UseDefaultCursors = false;
            Cursor.Current = Cursors.Hand;
        }

        private void ItemSlot_GiveFeedback(object? sender, GiveFeedbackEventArgs e)
        {
            e.UseDefaultCursors = false;
            Cursor.Current = Cursors.Hand;
        }

        /// <summary>
        /// Logs the slot settings, then ignores items in five placed states and any double click
        /// while the stats form is visible. In Mode 7, type 8 items are used and type 9 items are
        /// worn or taken off depending on wear. Other modes use the slot only when both
        /// DragDisabled and AllowPlace are false.
        /// </summary>
        private void SlotBox_DoubleClick(object? sender, EventArgs e)
        {
            Console.WriteLine(StringTable.GetString92() + SlotNumber + StringTable.GetString93() + DragDisabled +
                              StringTable.GetString94() + AllowPlace + StringTable.GetString95() + Mode +
                              StringTable.GetString96() + OverlayForm.Instance().isPaused);
            if (Item == null)
                return;

            if (Item.state == StringTable.GetString89())
                return;

            if (Item.state == StringTable.GetString85())
                return;

            if (Item.state == StringTable.GetString84())
                return;

            if (Item.state == StringTable.GetString53())
                return;

            if (Item.state == StringTable.GetString83())
                return;

            if (OverlayForm.GetStatsForm().Visible)
                return;
            if (Mode == 7)
            {
                if (Item.type == 8)
                    GameActions.UsePetItem(SlotNumber);
                else if (Item.type == 9)
                    if (Item.wear == 1)
                    {
                        GameActions.TakeOffPetItem(SlotNumber);
                    }
                    else
                    {
                        GameActions.WearPetItem(SlotNumber, Item.fileNum);
                    }

                return;
            }


            if (!DragDisabled && !AllowPlace)
                GameActions.UseSlot(SlotNumber);
        }

        /// <summary>
        /// Walks up the parent chain and returns the nearest DeckPanel, or null.
        /// </summary>
        private DeckPanel? FindParentDeck()
        {
            Control? ctrl = Parent;
            while (ctrl != null)
            {
                if (ctrl is DeckPanel holder)
                    return holder;
                ctrl = ctrl.Parent;
            }

            return null;
        }

        /// <summary>
        /// Returns the first deck window whose Items maps the item's num to an entry with the same
        /// id, or null.
        /// </summary>
        private DeckPanel? FindOwnerDeck(GameItem? dragged)
        {
            if (dragged == null) return null;
            foreach (KeyValuePair<string, DeckPanel> kvp in OverlayForm.GameItemWindows)
            {
                DeckPanel holder = kvp.Value;
                // The owner is the deck whose Items maps the item's num to an item with the same id.
                if (holder.Items.TryGetValue(dragged.num, out GameItem? slot)
                    && slot.id == dragged.id)
                    return holder;
            }

            return null;
        }

        /// <summary>
        /// Starts a drag once the left button has moved at least DragThreshold pixels on either
        /// axis. The shared values are set first, because DoDragDrop blocks until the drop ends and
        /// the target's ReceiveItem runs inside that call. The finally block clears the hover and
        /// dragImage even when the drop throws.
        /// </summary>
        private void SlotBox_MouseMove(object? sender, MouseEventArgs e)
        {
            if (OverlayForm.Instance().isPaused) return;

            if (DragDisabled) return;
            if (e.Button != MouseButtons.Left) return;
            if (dragStartPoint == null) return;


            var startPos = dragStartPoint.Value;
            int dx = Math.Abs(e.X - startPos.X);
            int dy = Math.Abs(e.Y - startPos.Y);


            if (dx < DragThreshold && dy < DragThreshold)
                return;


            if (Item == null) return;
            // Same gate as a right-click pick in SlotBox_Click: an empty stack may be dragged only
            // in state 83 or 86.
            if (Item.cnt <= 0 &&
                Item.state != StringTable.GetString83() &&
                Item.state != StringTable.GetString86()) return;

            if (Item.wear == 1 ||
                (Item.state == StringTable.GetString53() && Mode != 4))
                return;

            // Lets the target clear this slot when the item is returned.
            OverlayForm.Instance().scrollOffset = SourceId;


            OverlayForm.Instance().HintText = OverlayForm.Instance().CurrentProfile;
            OverlayForm.Instance().isTopMost = OverlayForm.GetFilterForm() != null && OverlayForm.GetFilterForm().Visible;


            OverlayForm.Instance().isScoring = Container != null && OverlayForm.GetSettingsForm() != null &&
                                               Container == OverlayForm.GetSettingsForm().Candidates;
            // Reset so further moves during the same press can't start a second drag.
            dragStartPoint = null;

            dragImage = iconPictureBox.Image;
            OverlayForm.Instance()?.SetHoverItem(Item);

            try
            {
                // Offers Copy and Move, but SlotBox_DragEnter accepts only Move.
                DoDragDrop(Item, DragDropEffects.Copy | DragDropEffects.Move);
            }
            finally
            {
                OverlayForm.Instance()?.ClearHover();
                dragImage = null;
            }
        }


        /// <summary>
        /// Draws the count only for stacks above 1 that are not in state 85, 84 or 52. The text is
        /// drawn in black at the eight offsets around (1,1), then in cyan at (1,1), which gives it
        /// an outline.
        /// </summary>
        private void IconBox_Paint(object? sender, PaintEventArgs e)
        {
            if (Item == null)
                return;
            if (Item.cnt <= 1)
                return;
            if (Item.state == StringTable.GetString85() || Item.state == StringTable.GetString84())
                return;
            if (Item.state == StringTable.GetString52())
                return;
            string text = Item.cnt.ToString();
            var pos = new Point(1, 1);

            for (int dx = -1; dx <= 1; dx++)
            for (int dy = -1; dy <= 1; dy++)
                if (dx != 0 || dy != 0)
                    e.Graphics.DrawString(text, CountFont, Brushes.Black,
                        new Point(pos.X + dx, pos.Y + dy));
            e.Graphics.DrawString(text, CountFont, Brushes.Cyan, pos);
        }

        protected override void Dispose(bool disposing)
        {
            // Only designer components are disposed here; the child boxes are released by
            // base.Dispose through the Controls collection.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both boxes are 36×36; the icon box sits at (1,1) inside the black 38×38 control, leaving
        /// a 1-pixel border. The drag box is added first, so it is in front and gets the mouse.
        /// </summary>
        private void InitializeComponent()
        {
            dragPictureBox = new PictureBox();
            iconPictureBox = new PictureBox();
            ((ISupportInitialize)dragPictureBox).BeginInit();
            ((ISupportInitialize)iconPictureBox).BeginInit();
            SuspendLayout();
            dragPictureBox.BackColor = Color.Transparent;
            dragPictureBox.Location = new Point(0, 0);
            dragPictureBox.Name = StringTable.GetString97();
            dragPictureBox.Size = new Size(36, 36);
            dragPictureBox.TabIndex = 0;
            dragPictureBox.TabStop = false;
            dragPictureBox.Click += SlotBox_Click;
            dragPictureBox.DragDrop += SlotBox_DragDrop;
            dragPictureBox.DragEnter += SlotBox_DragEnter;
            dragPictureBox.DragLeave += SlotBox_DragLeave;
            dragPictureBox.DoubleClick += SlotBox_DoubleClick;
            dragPictureBox.GiveFeedback += SlotBox_GiveFeedback;
            dragPictureBox.MouseDown += SlotBox_MouseDown;
            dragPictureBox.MouseMove += SlotBox_MouseMove;
            dragPictureBox.MouseUp += SlotBox_MouseUp;
            iconPictureBox.BackColor = Color.Black;
            iconPictureBox.Location = new Point(1, 1);
            iconPictureBox.Name = StringTable.GetString98();
            iconPictureBox.Size = new Size(36, 36);
            iconPictureBox.TabIndex = 2;
            iconPictureBox.TabStop = false;
            iconPictureBox.Paint += IconBox_Paint;
            AllowDrop = true;
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.Black;
            Controls.Add(dragPictureBox);
            Controls.Add(iconPictureBox);
            Name = StringTable.GetString99();
            Size = new Size(38, 38);
            GiveFeedback += ItemSlot_GiveFeedback;
            Load += ItemSlot_Load;
            ((ISupportInitialize)dragPictureBox).EndInit();
            ((ISupportInitialize)iconPictureBox).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// Holds one readonly value set in its constructor.
        /// </summary>
        public class ValueHolder<T0>
        {
            public readonly T0 Value;

            public ValueHolder(T0 value) => this.Value = value;
        }
    }
}
