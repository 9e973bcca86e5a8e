using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Dialogs;
using Quavarex;
using Vortice.Direct2D1;

namespace Overlay;

public partial class OverlayForm : Form
{
    public string BuildSpriteKey(GameObject gameObject, uint layer, int modulus = 0)
    {
        // With no modulus, the frame counter is masked to its low 8 bits, so keys cycle through
        // 0..255. Example: a count of 300 becomes 44.
        int g = ((modulus > 0) ? (gameObject.animationCount % modulus) : (gameObject.animationCount & 0xFF));
        return gameObject.idx.ToString() + StringTable.GetString135() + gameObject.idxs + StringTable.GetString135() + layer + StringTable.GetString592() + g + StringTable.GetString593() + gameObject.colorVariant;
    }

    public void ReleaseEntry(double key)
    {
        if (entityCache.TryRemove(key, out var entry))
        {
            entry.Clear();
        }
    }

    private CachedBitmap LoadCachedBitmap(string name)
    {
        CachedBitmap result = null;
        try
        {
            result = ResourceLoader.LoadEntryIndex(name);
        }
        catch
        {
        }

        // LoggedErrors.Add returns false for a message already seen, so each missing name is
        // logged once.
        if (result == null && LoggedErrors.Add(StringTable.GetString594() + name))
        {
            try
            {
                Logger.Log(StringTable.GetString595(), name + StringTable.GetString596(), MapName);
            }
            catch
            {
            }
        }

        return result;
    }

    private bool TryGetValidIndex(GameObject gameObject, string context, out int index)
    {
        index = gameObject.idx;
        // Indices outside 0..65535 are rejected; each context and value pair is logged only once.
        if (gameObject.idx < 0 || gameObject.idx > 65535)
        {
            if (LoggedErrors.Add(context + StringTable.GetString597() + gameObject.idx))
            {
                try
                {
                    Logger.Log(StringTable.GetString598() + context + StringTable.GetString599(), StringTable.GetString600() + gameObject.idx + StringTable.GetString601() + gameObject.no + StringTable.GetString602() + gameObject.name + StringTable.GetString603() + gameObject.type, MapName);
                }
                catch
                {
                }
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Queues the sprites of the hover preview and tells whether its sprite and animation exist.
    /// The preview's OX is a half-tile column (ResolveHoverTarget); for the sprite queue it becomes
    /// the tile plus the half-tile flag, as a placed object has, and is put back afterwards.
    /// </summary>
    public async Task<bool> CheckSlotAsync(GameObject gameObject)
    {
        int column = gameObject.OX;
        bool half = gameObject.hX;
        gameObject.OX = column >> 1;
        gameObject.hX = (column & 1) != 0;
        try
        {
            return await QueueObjectSpritesAsync(gameObject);
        }
        finally
        {
            gameObject.OX = column;
            gameObject.hX = half;
        }
    }

#if LOST_PARTS // its state machine is lost and nothing calls it (README, "Parts left out").
    [AsyncStateMachine(typeof(SlotCheckState))]
    public Task<bool> ValidateObjectAsync(GameObject gameObject)
    {
        SlotCheckState stateMachine = default(SlotCheckState);
        stateMachine.Builder = AsyncTaskMethodBuilder<bool>.Create();
        stateMachine.Form = this;
        stateMachine.GameObject = gameObject;
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
        return stateMachine.Builder.Task;
    }
#endif

#if LOST_PARTS // its state machine is lost and nothing calls it (README, "Parts left out").
    [AsyncStateMachine(typeof(PlaceCheckState))]
    public Task<bool> CanPlaceAsync(GameObject gameObject)
    {
        PlaceCheckState stateMachine = default(PlaceCheckState);
        stateMachine.Builder = AsyncTaskMethodBuilder<bool>.Create();
        stateMachine.Form = this;
        stateMachine.GameObject = gameObject;
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
        return stateMachine.Builder.Task;
    }
#endif

    private unsafe void RenderSprite(GameObject gameObject, List<SpriteData> layers, CachedBitmap cache, string key)
    {
        if (cache == null || layers == null)
        {
            return;
        }

        // The found frame id is cached per key even when it is 0, so sprites with no match skip
        // the search on later frames.
        if (!colorCodes.TryGetValue(key, out uint frameId))
        {
            frameId = 0u;
            foreach (SpriteData layer in layers)
            {
                if (layer.Height == 1u && layer.Frames != null && layer.Frames.Count != 0)
                {
                    uint first = layer.Frames[0];
                    // Searches only the 8 frame ids after the first frame of the first
                    // single-height layer with frames. The outer loop stops after that layer
                    // whether or not a match was found.
                    for (uint candidate = first + 1u; candidate <= first + 8u; candidate++)
                    {
                        SpriteSource candidateSource = cache.GetSource(candidate);
                        if (candidateSource != null && candidateSource.Name != null)
                        {
                            string name = candidateSource.Name;
                            bool hasNonAscii = false;
                            for (int i = 0; i < name.Length; i++)
                            {
                                if (name[i] > 127)
                                {
                                    hasNonAscii = true;
                                    break;
                                }
                            }

                            if (name.StartsWith(StringTable.GetString604()) && name.EndsWith(StringTable.GetString605()) && hasNonAscii)
                            {
                                frameId = candidate;
                                break;
                            }
                        }
                    }

                    break;
                }
            }

            // Later calls with the same key reuse this frame id. Clearing colorCodes forces the
            // search to run again.
            colorCodes[key] = frameId;
        }

        if (frameId == 0u)
        {
            return;
        }

        SpriteSource source = cache.GetSource(frameId);
        if (source == null)
        {
            return;
        }

        string sheetKey = key + StringTable.GetString606() + source.FrameCount.ToString(StringTable.GetString430()) + StringTable.GetString607();
        if (!imageSources.TryGetValue(sheetKey, out SpriteSheet2 sheet))
        {
            sheet = ResourceLoader.LoadStreetMap(sheetKey, 0u);
            imageSources[sheetKey] = sheet;
        }

        PixelImage image = sheet?.GetImage(source.Duration);
        if (image == null)
        {
            return;
        }

        int width = image.Width;
        int height = image.Height;
        if (width <= 0 || height <= 0)
        {
            return;
        }

        SpriteItem itemKey = new SpriteItem(2, gameObject.no, frameId, 6L, 0L, source.Duration);
        if (!spritePool.TryGet(itemKey, out ID2D1Bitmap bitmap))
        {
            byte[] pixels = image.ExtractPixels(0, 0, width, height);
            // A pixel buffer shorter than width×height×4 (BGRA) is rejected, and a null bitmap is
            // stored so the extraction is not retried for this item key.
            if (pixels == null || pixels.Length < width * height * 4)
            {
                spritePool.Add(itemKey, null);
                return;
            }

            Vortice.DCommon.PixelFormat pixelFormat = new Vortice.DCommon.PixelFormat(Vortice.DXGI.Format.B8G8R8A8_UNorm, Vortice.DCommon.AlphaMode.Premultiplied);
            BitmapProperties properties = new BitmapProperties(pixelFormat);
            // The array is pinned only while CreateBitmap copies from it, so the pointer must not
            // be kept past this block.
            fixed (byte* data = pixels)
            {
                bitmap = RenderTarget.CreateBitmap(new Vortice.Mathematics.SizeI(width, height), new IntPtr(data), (uint)(width * 4), properties);
            }

            spritePool.Add(itemKey, bitmap);
        }

        if (bitmap == null)
        {
            return;
        }

        if (!fontFaces.TryGetValue(key, out SpriteData layout))
        {
            layout = new SpriteData(0u, 6u, StringTable.GetString31(), StringTable.GetString31(), StringTable.GetString31(), 0u, 0u, (uint)width, (uint)height, 0u, 0u, 20, 144, -64, 0u, 13u, new List<uint> { frameId });
            fontFaces[key] = layout;
        }

        // Positions the sprite from the hover row (32 px per row) minus the layout's bottom bound.
        gameObject.RY = (int)HoverY * 32 - layout.BoundBottom;
        Sprite entry = SpritePool.Rent();
        entry.ResetWithOwner(gameObject.DX, gameObject.DY, gameObject.DX, gameObject.DY, StringTable.GetString31(), layout, source, bitmap, gameObject);
        activeItems.Add(entry);
    }

#if LOST_PARTS // its state machine is lost and nothing calls it (README, "Parts left out").
    [AsyncStateMachine(typeof(SpawnRequestState))]
    public Task<bool> TrySpawnAsync(GameObject gameObject)
    {
        SpawnRequestState stateMachine = default(SpawnRequestState);
        stateMachine.Builder = AsyncTaskMethodBuilder<bool>.Create();
        stateMachine.Form = this;
        stateMachine.GameObject = gameObject;
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
        return stateMachine.Builder.Task;
    }
#endif

#if LOST_PARTS // its state machine is lost; its caller (OverlayForm.ObjectAnimation.cs) runs QueueObjectSpritesAsync (README, "Parts left out").
    [AsyncStateMachine(typeof(RemoveRequestState))]
    public Task<bool> TryRemoveAsync(GameObject gameObject)
    {
        RemoveRequestState stateMachine = default(RemoveRequestState);
        stateMachine.Builder = AsyncTaskMethodBuilder<bool>.Create();
        stateMachine.Form = this;
        stateMachine.GameObject = gameObject;
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
        return stateMachine.Builder.Task;
    }
#endif

#if LOST_PARTS // its state machine is lost and nothing calls it (README, "Parts left out").
    [AsyncStateMachine(typeof(PendingTaskMachine))]
    public Task<bool> ProbeAsync(GameObject gameObject)
    {
        PendingTaskMachine stateMachine = default(PendingTaskMachine);
        stateMachine.Builder = AsyncTaskMethodBuilder<bool>.Create();
        stateMachine.Form = this;
        stateMachine.GameObject = gameObject;
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
        return stateMachine.Builder.Task;
    }
#endif

    // Item drop and the hover preview of a dragged item.
    internal bool isTopMost;
    private bool confirmDrops;
    private bool hoverEnabled;
    private bool hoverInside;
    private int hoverColumn;
    private int hoverRow;
    private int hoverFileNum;
    private int hoverIdx;
    private GameObject playerObject;

    private void OnDragEnter2(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(typeof(GameItem)))
        {
            e.Effect = DragDropEffects.Move;
        }
    }

    private void OnDragDrop(object sender, DragEventArgs e)
    {
        // The first drop after isTopMost is set is consumed without placing anything, and the flag
        // is cleared.
        if (isTopMost)
        {
            isTopMost = false;
            return;
        }

        // A pending hint that differs from the current profile cancels this drop; the hint is
        // cleared in either case.
        if (!string.IsNullOrEmpty(HintText) && HintText != CurrentProfile)
        {
            HintText = StringTable.GetString31();
            return;
        }

        HintText = StringTable.GetString31();
        Point clientPoint = canvas.PointToClient(new Point(e.X, e.Y));
        (int x, int y) = ScalePoint(clientPoint.X, clientPoint.Y);
        GameItem item = e.Data.GetData(typeof(GameItem)) as GameItem;
        if (item == null)
        {
            return;
        }

        if (item.state == StringTable.GetString83() || item.state == StringTable.GetString52() || item.state == StringTable.GetString87() || item.state == StringTable.GetString89() || item.state == StringTable.GetString85() || item.state == StringTable.GetString84() || item.state == StringTable.GetString53() || item.state == StringTable.GetString88() || item.state == StringTable.GetString86())
        {
            return;
        }

        // The dragged item must still exist under its num with the same id; stale drag data is
        // ignored.
        if (!GameItems.ContainsKey((long)item.num) || GameItems[(long)item.num].id != item.id)
        {
            return;
        }

        int offsetX = x - 64 - frameRate;
        int offsetY = y - 32 - boardOffsetY;
        // The board uses staggered columns: each HoverX step spans two columns, and the +16 rounds
        // to the nearest 32-pixel cell. Odd columns sit half a cell lower, so their row below is
        // computed without the +16.
        int column = (int)HoverX * 2 + CeilDivide(offsetX + 16, 32) + 2;
        int row = (int)HoverY + CeilDivide(offsetY + 16, 32) + 1;
        if (column % 2 == 1)
        {
            row = (int)HoverY + CeilDivide(offsetY, 32) + 1;
        }

        // Row 0 is treated as off the board, and the drop is ignored.
        if (row == 0)
        {
            return;
        }

        if (confirmDrops && MessageDialog.ShowConfirm(StringTable.GetString213() + item.name + StringTable.GetString608(), StringTable.GetString609()) != DialogResult.Yes)
        {
            return;
        }

        // Type-6 items have their item window closed before the drop is sent.
        if (item.type == 6)
        {
            CloseGameItemWindow(item.id);
        }

        Dictionary<string, string> request = new Dictionary<string, string>
        {
            { StringTable.GetString426(), StringTable.GetString610() },
            { StringTable.GetString428(), item.num.ToString() },
            { StringTable.GetString435(), column.ToString() },
            { StringTable.GetString436(), row.ToString() }
        };
        ValidateAsync(ActionMenuBuilder.Serialize(request));
    }

    public bool IsHoverActive()
    {
        return hoverEnabled && hoverInside;
    }

    public void SetHoverItem(GameItem item)
    {
        if (item == null)
        {
            hoverEnabled = false;
            playerObject = null;
            return;
        }

        try
        {
            columnCount = item.idxs;
            hoverFileNum = item.fileNum;
            hoverIdx = item.idx;
            string fileName = item.fileName?.ToLower();
            // Builds a negative object number from the item id and detail, so the preview object
            // cannot collide with the positive numbers of real objects. The uint cast plus 1 keeps
            // the value at or below -1, including when the hash is 0.
            long no = -((uint)unchecked((17 * 31 + (item.id ?? StringTable.GetString31()).GetHashCode()) * 31 + (item.detail ?? StringTable.GetString31()).GetHashCode()) + 1L);
            GameObject hover = new GameObject
            {
                no = no,
                type = StringTable.GetString289(),
                itemFilename = fileName,
                idx = item.fileNum,
                idxs = item.idxs,
                happycity = item.happycity
            };
            // Starts all 15 colour slots at white, so slots not named in detail render untinted.
            for (int k = 0; k < 15; k++)
            {
                hover.itemColor[k] = new ItemColorTable { r = 255, g = 255, b = 255 };
                hover.itemColord[k] = true;
            }

            if (!string.IsNullOrEmpty(item.detail))
            {
                try
                {
                    using (JsonDocument document = JsonDocument.Parse(item.detail))
                    {
                        JsonElement root = document.RootElement;
                        for (int y = 0; y < 15; y++)
                        {
                            if (ActionMenuBuilder.HasProperty(root, StringTable.GetString114() + y.ToString() + StringTable.GetString115()))
                            {
                                // Colour channels are read only for slots that have a preorder
                                // entry. Any parse failure drops the rest of the detail, but the
                                // preview is still shown.
                                hover.preorder[y] = int.Parse(ActionMenuBuilder.GetPropertyString(root, StringTable.GetString114() + y.ToString() + StringTable.GetString115()));
                                if (ActionMenuBuilder.HasProperty(root, StringTable.GetString116() + y.ToString() + StringTable.GetString115()))
                                {
                                    hover.itemColor[y].r = int.Parse(ActionMenuBuilder.GetPropertyString(root, StringTable.GetString116() + y.ToString() + StringTable.GetString115()));
                                }

                                if (ActionMenuBuilder.HasProperty(root, StringTable.GetString117() + y.ToString() + StringTable.GetString115()))
                                {
                                    hover.itemColor[y].g = int.Parse(ActionMenuBuilder.GetPropertyString(root, StringTable.GetString117() + y.ToString() + StringTable.GetString115()));
                                }

                                if (ActionMenuBuilder.HasProperty(root, StringTable.GetString118() + y.ToString() + StringTable.GetString115()))
                                {
                                    hover.itemColor[y].b = int.Parse(ActionMenuBuilder.GetPropertyString(root, StringTable.GetString118() + y.ToString() + StringTable.GetString115()));
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            playerObject = hover;
            // hoverInside stays false until UpdateHover confirms the cursor is over the canvas.
            hoverInside = false;
            hoverEnabled = true;
        }
        catch
        {
            hoverEnabled = false;
            playerObject = null;
        }
    }

    public void UpdateHover(Point screenPoint)
    {
        if (!hoverEnabled)
        {
            return;
        }

        try
        {
            Point clientPoint = canvas.PointToClient(screenPoint);
            bool inside = canvas.ClientRectangle.Contains(clientPoint);
            hoverInside = inside;
            if (inside && TryHitTest(clientPoint, out int column, out int row))
            {
                hoverColumn = column;
                hoverRow = row;
            }
        }
        catch
        {
            hoverInside = false;
        }
    }

    public void ClearHover()
    {
        hoverEnabled = false;
        hoverInside = false;
        playerObject = null;
    }

    private bool TryHitTest(Point point, out int column, out int row)
    {
        column = 0;
        row = 0;
        (int x, int y) = ScalePoint(point.X, point.Y);
        int offsetX = x - 64 - frameRate;
        int offsetY = y - 32 - boardOffsetY;
        // Same tile formula as OnDragDrop; the two must stay in step, or the hover preview and the
        // actual drop land on different tiles.
        column = (int)HoverX * 2 + CeilDivide(offsetX + 16, 32) + 2;
        row = (int)HoverY + CeilDivide(offsetY + 16, 32) + 1;
        if (column % 2 == 1)
        {
            row = (int)HoverY + CeilDivide(offsetY, 32) + 1;
        }

        if (row == 0)
        {
            return false;
        }

        return true;
    }

    private void ResolveHoverTarget()
    {
        if (!hoverEnabled || !hoverInside)
        {
            return;
        }

        GameObject hover = playerObject;
        if (hover == null || RenderTarget == null)
        {
            return;
        }

        hover.OX = hoverColumn;
        hover.OY = hoverRow;
        hover.DX = (int)(hover.OX / 2 - (long)HoverX);
        hover.DY = (int)(hover.OY - (long)HoverY);
        int[] indices = new int[] { hoverFileNum, hoverIdx };
        // Tries the item's own variant first, then 0, 2 and 1. When columnCount equals 0, 2 or 1,
        // the previous-value check skips only an immediate repeat, so a later duplicate is still
        // tried again.
        int[] variants = new int[] { columnCount, 0, 2, 1 };
        foreach (int index in indices)
        {
            hover.idx = index;
            int previous = int.MinValue;
            bool found = false;
            foreach (int variant in variants)
            {
                if (variant != previous)
                {
                    previous = variant;
                    hover.idxs = variant;
                    bool ok = false;
                    try
                    {
                        // Blocks the calling thread on the async check. Any exception counts as
                        // "not a match", and the next variant is tried.
                        ok = CheckSlotAsync(hover).GetAwaiter().GetResult();
                    }
                    catch
                    {
                    }

                    if (ok)
                    {
                        found = true;
                        break;
                    }
                }
            }

            if (found)
            {
                break;
            }
        }
    }

    private TimerState trayNotifier;

    private void InitTrayIcon()
    {
        try
        {
            trayNotifier = new TimerState(Icon ?? IconFactory.MailIcon(), StringTable.GetString611());
            trayNotifier.Clicked = new Action(RestoreWindow);
        }
        catch
        {
            trayNotifier = null;
        }
    }

    public void ShowNotification(string title, string message)
    {
        if (trayNotifier == null)
        {
            return;
        }

        if (InvokeRequired)
        {
            try
            {
                BeginInvoke(new Action(() => ShowNotification(title, message)));
            }
            catch
            {
            }

            return;
        }

        StringBuilder setting = new StringBuilder(255);
        // The notification setting is read from an INI file next to the executable; if it matches
        // the "off" value, nothing is shown.
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString612(), StringTable.GetString159(), setting, 255, Application.StartupPath + StringTable.GetString330());
        if (setting.ToString() == StringTable.GetString158())
        {
            return;
        }

        // The balloon appears only when the window is minimized or inactive.
        if (WindowState != FormWindowState.Minimized && isActive)
        {
            return;
        }

        string caption = string.IsNullOrWhiteSpace(title) ? StringTable.GetString614() : title + StringTable.GetString613();
        string text = string.IsNullOrWhiteSpace(message) ? StringTable.GetString615() : message;
        // Messages longer than 120 characters are cut to 120 and given a suffix.
        if (text.Length > 120)
        {
            text = text.Substring(0, 120) + StringTable.GetString616();
        }

        trayNotifier.ShowBalloon(caption, text);
    }

    private void RestoreWindow()
    {
        try
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(RestoreWindow));
                return;
            }

            // Clears any drag in progress, so a restore during a drag does not leave the window
            // following the cursor.
            isDragging = false;
            dragStartTicks = 0L;
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }

            try
            {
                Activate();
                SetForegroundWindow(Handle);
            }
            catch
            {
            }

            LayoutStore.Restore(this);
            RestoreWindow(GetHelpForm());
            StopBounce();
            ResetBadge();
        }
        catch
        {
        }
    }

    // The unread badge on iconButton11 and its bounce.
    private Label badgeLabel;
    private int badgeCount;
    private float badgeAlpha;
    private Timer bounceTimer;
    private int bounceStep;
    private int bounceBaseY;
    private readonly int[] bounceOffsets = BuildBounceTable();

    public void EnsureBadge()
    {
        if (badgeLabel != null)
        {
            return;
        }

        badgeLabel = new Label
        {
            AutoSize = false,
            Size = new Size(16, 16),
            BackColor = Color.FromArgb(244, 67, 54),
            ForeColor = Color.White,
            Font = new Font(StringTable.GetString101(), 7f, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleCenter,
            Text = StringTable.GetString31(),
            Visible = false
        };
        PositionBadge();
        contentPanel.Controls.Add(badgeLabel);
        badgeLabel.BringToFront();
    }

    private void PositionBadge()
    {
        if (badgeLabel == null)
        {
            return;
        }

        // Pins the badge to the top-right corner of iconButton11. It is called again on every
        // bounce step so the badge moves with the button.
        badgeLabel.Location = new Point(iconButton11.Location.X + iconButton11.Width - 10, iconButton11.Location.Y - 4);
    }

    public void SetBadgeCount(int count)
    {
        if (InvokeRequired)
        {
            Invoke(new Action(() => SetBadgeCount(count)));
            return;
        }

        badgeCount = count;
        RefreshBadge();
    }

    private void RefreshBadge()
    {
        if (badgeLabel == null)
        {
            EnsureBadge();
        }

        if (badgeLabel == null)
        {
            return;
        }

        if (badgeCount > 0)
        {
            // Counts above 99 are shown with a fixed label so the text fits the 16×16 badge.
            badgeLabel.Text = badgeCount > 99 ? StringTable.GetString617() : badgeCount.ToString();
            badgeLabel.Visible = true;
        }
        else
        {
            badgeLabel.Visible = false;
        }

        SetLevel(badgeCount);
    }

    public void ResetBadge()
    {
        badgeCount = 0;
        if (badgeLabel != null)
        {
            badgeLabel.Visible = false;
        }

        SetLevel(0);
    }

    public void IncrementBadge(int index = 0)
    {
        if (InvokeRequired)
        {
            Invoke(new Action(() => IncrementBadge(index)));
            return;
        }

        // A positive index sets the count outright; zero or a negative value adds one.
        if (index > 0)
        {
            badgeCount = index;
        }
        else
        {
            badgeCount++;
        }

        RefreshBadge();
        // While the help form is visible, the unread count is cleared instead of bouncing.
        if (GetHelpForm().Visible)
        {
            ResetBadge();
            return;
        }

        // If a bounce is already running, it restarts from the first step rather than starting a
        // second timer.
        if (bounceTimer != null && bounceTimer.Enabled)
        {
            bounceStep = 0;
            badgeAlpha = 0f;
            return;
        }

        StartBounce();
    }

    /// <summary>
    /// Builds three half-sine hops of 4, 2 and 1 pixels upward (16, 12 and 8 steps: 36 in total).
    /// At 35 ms per tick the bounce lasts about 1.26 s.
    /// </summary>
    private static int[] BuildBounceTable()
    {
        List<int> offsets = new List<int>();
        for (int i = 0; i < 16; i++)
        {
            double angle = i / 16d * Math.PI;
            offsets.Add((int)(-Math.Sin(angle) * 4d));
        }

        for (int i = 0; i < 12; i++)
        {
            double angle = i / 12d * Math.PI;
            offsets.Add((int)(-Math.Sin(angle) * 2d));
        }

        for (int i = 0; i < 8; i++)
        {
            double angle = i / 8d * Math.PI;
            offsets.Add((int)(-Math.Sin(angle) * 1d));
        }

        return offsets.ToArray();
    }

    private void StartBounce()
    {
        // Saves the button's resting Y position so StopBounce can put it back exactly.
        bounceBaseY = iconButton11.Location.Y;
        bounceStep = 0;
        badgeAlpha = 0f;
        if (bounceTimer == null)
        {
            bounceTimer = new Timer();
            bounceTimer.Interval = 35;
            bounceTimer.Tick += OnBounceTick;
        }

        bounceTimer.Start();
    }

    private void StopBounce()
    {
        if (bounceTimer != null)
        {
            bounceTimer.Stop();
            iconButton11.Location = new Point(iconButton11.Location.X, bounceBaseY);
            PositionBadge();
        }

        if (badgeLabel != null && badgeCount > 0)
        {
            // Restores a fully opaque badge in case the bounce stopped partway through the fade.
            badgeLabel.BackColor = Color.FromArgb(255, 244, 67, 54);
        }
    }

    private void OnBounceTick(object sender, EventArgs e)
    {
        if (bounceStep < bounceOffsets.Length)
        {
            int offset = bounceOffsets[bounceStep];
            int top = bounceBaseY + offset;
            iconButton11.Location = new Point(iconButton11.Location.X, top);
            PositionBadge();
        }

        // The badge fades in over the first 15 ticks at +0.1 alpha per tick, reaching full opacity
        // by tick 10.
        if (bounceStep < 15 && badgeLabel != null)
        {
            badgeAlpha = Math.Min(1f, badgeAlpha + 0.1f);
            int alpha = (int)(badgeAlpha * 255f);
            badgeLabel.BackColor = Color.FromArgb(alpha, 244, 67, 54);
        }

        bounceStep++;
        if (bounceStep >= bounceOffsets.Length)
        {
            StopBounce();
        }
    }

    private bool statusNotified;

    internal void NotifyStatusIfNeeded()
    {
        if (statusNotified)
        {
            return;
        }

        // The status request is sent once, only when the player's idxs is 132. ResetSyncFlag lets
        // it be sent again.
        if (!GameObjectMap().TryGetValue(playerId, out GameObject player) || player.idxs != 132)
        {
            return;
        }

        statusNotified = true;
        Dictionary<string, string> request = new Dictionary<string, string>
        {
            { StringTable.GetString426(), StringTable.GetString618() }
        };
        ValidateAsync(ActionMenuBuilder.Serialize(request));
    }

    internal void ResetSyncFlag()
    {
        statusNotified = false;
    }

    // The timing game: StartEffect runs a marker over a 120-wide track until a Space press or a
    // click reports where it stood.
    private bool effectActive;
    private int effectFirst;
    private int effectSecond;
    private int effectThird;
    private int waveSpeed;
    private int wavePhase;
    private long effectStartTime;
    private long lastKeyTime;

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (!effectActive)
        {
            return;
        }

        if (e.KeyCode != Keys.Space)
        {
            return;
        }

        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // Presses less than 100 ms apart are dropped, so a held or bouncing Space key reports only
        // once per 100 ms.
        if (now - lastKeyTime < 100L)
        {
            return;
        }

        lastKeyTime = now;
        ReportElapsed();
        // Suppressing the key keeps Space from reaching the focused control while the effect is
        // running.
        e.SuppressKeyPress = true;
        e.Handled = true;
    }

    public void StartEffect(int first, int second, int third, int speed, int phase, int multiplier)
    {
        effectActive = true;
        effectFirst = first;
        effectSecond = second;
        effectThird = third;
        waveSpeed = speed;
        wavePhase = phase;
        rowCount = multiplier;
        effectStartTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        try
        {
            // Focus is taken off the input box so that Space presses reach OnKeyDown rather than
            // being typed as text.
            if (inputBox != null && inputBox.Focused)
            {
                ActiveControl = null;
            }
        }
        catch
        {
        }
    }

    public void StopEffect(bool success, int first, int second, string message)
    {
        effectActive = false;
        effectFirst = 0;
        effectSecond = 0;
        effectThird = 0;
    }

    private int ComputeWave(long elapsed)
    {
        // Maps elapsed time to a triangle wave over 0..120: the position runs 0..240 and folds
        // back past 120. Example: speed 60, multiplier 1, phase 0, 3000 ms gives 180, which folds
        // to 60. The double modulo keeps a negative phase inside 0..240.
        double position = ((elapsed / 1000d * waveSpeed * rowCount + wavePhase) % 240d + 240d) % 240d;
        return (int)(position < 120d ? position : 240d - position);
    }

    private ID2D1SolidColorBrush trackBrush;
    private ID2D1SolidColorBrush targetBrush;
    private ID2D1SolidColorBrush markerBrush;
    private ID2D1SolidColorBrush textBrush;
    private Vortice.DirectWrite.IDWriteTextFormat bannerFormat;
    private string bannerText;

    private void DrawOverlay()
    {
        if (!effectActive)
        {
            return;
        }

        if (RenderTarget == null)
        {
            return;
        }

        if (!GameObjectMap().TryGetValue(playerId, out GameObject player))
        {
            return;
        }

        // Converts the player's tile position to pixels (64 px per column, 32 per row) plus the
        // pixel offset. hX shifts by half a column; the 120-wide bar is centred on that point.
        float centerX = (player.OX - HoverX) * 64L + player.PX + (player.hX ? 32 : 0);
        float baseY = (player.OY - (long)HoverY) * 32L - 8L + player.PY;
        float left = centerX - 60f;
        float top = baseY;
        float barHeight = 12f;
        long elapsed = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - effectStartTime;
        int wave = ComputeWave(elapsed);
        float markerX = left + wave;
        // Brushes are created once and reused on later frames.
        if (trackBrush == null)
        {
            trackBrush = RenderTarget.CreateSolidColorBrush(new Vortice.Mathematics.Color4(0.2f, 0.2f, 0.2f, 0.85f));
        }

        if (borderBrush == null)
        {
            borderBrush = RenderTarget.CreateSolidColorBrush(new Vortice.Mathematics.Color4(0.9f, 0.9f, 0.9f, 0.9f));
        }

        if (targetBrush == null)
        {
            targetBrush = RenderTarget.CreateSolidColorBrush(new Vortice.Mathematics.Color4(1f, 0.85f, 0.1f, 0.9f));
        }

        if (markerBrush == null)
        {
            markerBrush = RenderTarget.CreateSolidColorBrush(new Vortice.Mathematics.Color4(0.4f, 0.7f, 1f, 1f));
        }

        Vortice.Mathematics.Rect track = new Vortice.Mathematics.Rect(left, top, 120f, barHeight);
        RenderTarget.FillRectangle(track, trackBrush);
        RenderTarget.DrawRectangle(track, borderBrush, 1f);
        // The target zone is 22 wide and centred at 60 on the 120-wide track, so wave values from
        // 49 to 71 fall inside it.
        Vortice.Mathematics.Rect target = new Vortice.Mathematics.Rect(left + 60f - 11f, top, 22f, barHeight);
        RenderTarget.FillRectangle(target, targetBrush);
        Vortice.Mathematics.Rect marker = new Vortice.Mathematics.Rect(markerX - 3f, top - 1f, 7f, barHeight + 2f);
        RenderTarget.FillRectangle(marker, markerBrush);
        string label = $"{effectFirst}{StringTable.GetString80()}{effectSecond}{StringTable.GetString619()}{effectThird}{StringTable.GetString182()}";
        // The text format is rebuilt only when FontFamily changes, and the old one is disposed
        // first.
        if (bannerFormat == null || bannerText != FontFamily)
        {
            try
            {
                bannerFormat?.Dispose();
            }
            catch
            {
            }

            bannerFormat = dwriteFactory.CreateTextFormat(FontFamily, Vortice.DirectWrite.FontWeight.Bold, Vortice.DirectWrite.FontStyle.Normal, Vortice.DirectWrite.FontStretch.Normal, 11f);
            bannerText = FontFamily;
        }

        if (textBrush == null)
        {
            textBrush = RenderTarget.CreateSolidColorBrush(new Vortice.Mathematics.Color4(1f, 1f, 1f, 1f));
        }

        Vortice.Mathematics.Rect textRect = new Vortice.Mathematics.Rect(left + 120f + 6f, top - 4f, 120f, 18f);
        RenderTarget.DrawText(label, bannerFormat, textRect, textBrush);
    }

    private void ReportElapsed()
    {
        if (!effectActive)
        {
            return;
        }

        long elapsed = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - effectStartTime;
        // The value sent is the same wave position DrawOverlay uses for the marker, so the
        // reported number matches where the marker was drawn on the 120-wide track.
        int value = ComputeWave(elapsed);
        Dictionary<string, string> request = new Dictionary<string, string>
        {
            { StringTable.GetString426(), StringTable.GetString620() },
            { StringTable.GetString621(), value.ToString() }
        };
        ValidateAsync(ActionMenuBuilder.Serialize(request));
    }

    private static int GetJobLevelBonus()
    {
        int level = 0;
        foreach (UserJobList job in UserJobLists)
        {
            if (job.WorkId == 2)
            {
                level = job.Level;
                break;
            }
        }

        // Maps the level of the first job with WorkId 2 to a bonus. Levels outside 1..4, including
        // having no such job, give 5.
        switch (level)
        {
            case 1:
                return 3;
            case 2:
                return 4;
            case 3:
                return 5;
            case 4:
                return 6;
            default:
                return 5;
        }
    }

    private static bool HasWorkerJob()
    {
        foreach (UserJobList job in UserJobLists)
        {
            if (job.WorkId == 2)
            {
                return true;
            }
        }

        return false;
    }

    public int GetPanelHeight()
    {
        return bottomToolbar?.Height ?? 0;
    }

    public void SetPanelHeight(int height)
    {
        try
        {
            if (bottomToolbar == null || height <= 0)
            {
                return;
            }

            // Positive heights are clamped to 80..480; zero or negative heights leave the toolbar
            // as it is.
            bottomToolbar.Height = Math.Clamp(height, 80, 480);
        }
        catch
        {
        }
    }
}
