/*
 * Renders a preview of a game object's current animation frame from sprite layers. It lets the
 * user pan, zoom, turn the object and recolour individual parts, and shows the result over an
 * animated gradient. LoadItemDetails parses the current item's JSON detail into per-part stock
 * counts and colours on CurrentObject, then RenderPreview composites the tinted layers and centres
 * the visible pixels in the picture box. RenderPreview also stores the layer list and draw
 * transform that SelectPartAt later uses to hit-test clicks. RefreshCanvas paints the gradient
 * under the last rendered bitmap; the 50 ms timer only advances the gradient angle, while the 150
 * ms blink timer re-renders to flash the selected part. Most handlers change this shared state and
 * then call RenderPreview again.
 */
namespace Overlay;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Strings;
using Dialogs;
using Quavarex;
using Quavarex.Properties;

public class GamePreviewControl : UserControl {
    /// <summary>
    /// Frame indices cycled by right-clicks; LoadItemDetails sets idxs to 2 and directionIndex to
    /// 0, which matches the first entry.
    /// </summary>
    private static readonly int[] DirectionOrder = [2, 3, 6, 9, 8, 7, 4, 1];
    private static readonly Color GradientStartColor = Color.FromArgb(18, 15, 55);
    private static readonly Color GradientEndColor = Color.FromArgb(85, 40, 155);
    /// <summary>
    /// Static, so entry indexes loaded by one preview are reused by every instance; keyed by the
    /// full index path and never evicted.
    /// </summary>
    private static readonly Dictionary<string, CachedBitmap> indexCache = [];

    private bool isDragging;
    private Point lastMousePos;
    private Point panOffset = Point.Empty;
    private int directionIndex;
    /// <summary>
    /// Degrees, advanced by one per animation tick and wrapped at 360.
    /// </summary>
    private float gradientAngle = 135f;
    private System.Windows.Forms.Timer animationTimer = null!;
    /// <summary>
    /// Scale applied to the composite; the wheel keeps it within 0.3 to 4 and LoadItemDetails
    /// resets it to 1.4.
    /// </summary>
    private double zoom = 1.4;
    /// <summary>
    /// False during the highlighted half of a blink; RenderPreview brightens the selected part only
    /// while this is false and blinkCount is positive.
    /// </summary>
    private bool blinkNormal = true;
    private System.Drawing.Bitmap previewBitmap = null!;
    private System.Windows.Forms.Timer blinkTimer = null!;
    private int blinkCount;
    /// <summary>
    /// Layers of the last successful render in draw order, with x and y from the sprite's BoundLeft
    /// and BoundBottom, the part index from its Height and flags from its Id; kept for hit-testing
    /// together with the origin and draw fields below.
    /// </summary>
    private List<(byte[] bgra, int w, int h, int x, int y, int itemIdx, int flags)> renderedLayers;
    private int layersOriginX;
    private int layersOriginY;
    /// <summary>
    /// Top-left of the scaled composite inside the picture box, pan included.
    /// </summary>
    private int drawOffsetX;
    private int drawOffsetY;
    /// <summary>
    /// Zoom used by the last successful render, so clicks map back through the same scale as the
    /// bitmap on screen.
    /// </summary>
    private double drawScale = 1.4;
    private Point mouseDownPos;
    private bool hasDragged;
    /// <summary>
    /// Count of part keys found in the detail, including ones whose value failed to parse.
    /// </summary>
    private int itemPartCount;
    private int selectedPartIndex;
    public GameObject CurrentObject = new();
    public GameItem CurrentItem = new();
    // The sales window's offers call the previewed item and object and their loading by these names.
    public GameItem PreviewSaleItem { get => CurrentItem; set => CurrentItem = value; }
    public GameObject PreviewObject { get => CurrentObject; set => CurrentObject = value; }
    public void LoadPreview() => LoadItemDetails();
    public void RefreshPreview() => ReloadItem();
    /// <summary>
    /// Part index that the buttons and picker edit; it indexes ItemStock and the per-part
    /// collections on CurrentObject.
    /// </summary>
    public int selectedItemId = 1;
    /// <summary>
    /// Per-part counts parsed from the item detail; LoadItemDetails fills only the first 15 slots,
    /// and a zero marks a part that can't be selected or recoloured.
    /// </summary>
    public int[] ItemStock = new int[20];
    /// <summary>
    /// Part indices present in the detail, in ascending order; the next and previous buttons cycle
    /// through them.
    /// </summary>
    private List<int> itemParts = [];
    /// <summary>
    /// Per-instance sheet cache, emptied entirely once it holds 64 entries.
    /// </summary>
    private Dictionary<string, SpriteSheet2> spriteSheetCache = [];
    private System.Drawing.Bitmap canvasBitmap = null!;
    private IContainer components = null!;
    private PictureBox previewBox = null!;
    public Panel toolPanel;
    private Button resetColorButton;
    private Button changeColorButton;
    private Button previousButton;
    private Button nextButton;
    private Label partLabel;

    /// <summary>
    /// The animation timer isn't started here; RenderPreview starts it after the first successful
    /// render.
    /// </summary>
    public GamePreviewControl() {
        InitializeComponent();
        previewBox.MouseDown += OnPreviewMouseDown;
        previewBox.MouseMove += OnPreviewMouseMove;
        previewBox.MouseUp += OnPreviewMouseUp;
        animationTimer = new System.Windows.Forms.Timer { Interval = 50 };
        animationTimer.Tick += OnAnimationTick;
        blinkTimer = new System.Windows.Forms.Timer { Interval = 150 };
        blinkTimer.Tick += OnBlinkTick;
        previewBox.MouseWheel += OnPreviewMouseWheel;
    }

    /// <summary>
    /// A left press starts a possible drag; a right press turns the object one step through
    /// DirectionOrder, backwards when clicked in the left half of the box and forwards in the right
    /// half, wrapping at both ends (index 0 stepping back becomes 7).
    /// </summary>
    private void OnPreviewMouseDown(object sender, MouseEventArgs e) {
        if (e.Button == MouseButtons.Left) {
            isDragging = true;
            lastMousePos = e.Location;
            mouseDownPos = e.Location;
            hasDragged = false;
        } else if (e.Button == MouseButtons.Right) {
            var half = previewBox.Width / 2;
            if (e.X < half) {
                directionIndex = (directionIndex - 1 + DirectionOrder.Length) % DirectionOrder.Length;
            } else {
                directionIndex = (directionIndex + 1) % DirectionOrder.Length;
            }
            CurrentObject.idxs = DirectionOrder[directionIndex];
            RenderPreview(CurrentObject);
        }
    }

    /// <summary>
    /// Adds the mouse delta since the last move to the pan and re-renders on every move. Once the
    /// pointer has gone more than 4 pixels (Manhattan distance) from the press point, the release
    /// no longer counts as a click; for example, a press at (10,10) and a move to (13,12) give 5,
    /// so hasDragged becomes true.
    /// </summary>
    private void OnPreviewMouseMove(object sender, MouseEventArgs e) {
        if (isDragging) {
            if (Math.Abs(e.X - mouseDownPos.X) + Math.Abs(e.Y - mouseDownPos.Y) > 4) {
                hasDragged = true;
            }
            panOffset.X += e.X - lastMousePos.X;
            panOffset.Y += e.Y - lastMousePos.Y;
            lastMousePos = e.Location;
            RenderPreview(CurrentObject);
        }
    }

    /// <summary>
    /// A left release that never passed the drag threshold is treated as a click on a part.
    /// </summary>
    private void OnPreviewMouseUp(object sender, MouseEventArgs e) {
        if (e.Button == MouseButtons.Left) {
            isDragging = false;
            if (!hasDragged) {
                SelectPartAt(e.Location);
            }
        }
    }

    /// <summary>
    /// Maps the click into composite coordinates by undoing the last render's offset and scale,
    /// then tests layers from the topmost (last drawn) down. Example: drawOffsetX 40, drawScale 1.4
    /// and click X 110 give localX 50; with layersOriginX -5 and a layer at x 12, px is 50 - 17 =
    /// 33.
    /// </summary>
    private void SelectPartAt(Point location) {
        if (renderedLayers == null) {
            return;
        }
        if (CurrentObject == null) {
            return;
        }
        if (ItemStock == null) {
            return;
        }
        // The 0.01 floor keeps a zero scale from dividing by zero.
        var localX = (location.X - drawOffsetX) / Math.Max(0.01, drawScale);
        var localY = (location.Y - drawOffsetY) / Math.Max(0.01, drawScale);
        for (var i = renderedLayers.Count - 1; i >= 0; i--) {
            var layer = renderedLayers[i];
            // Colour-key layers and layers with flags 2 or 3 are skipped, the same layers
            // RenderPreview leaves out when measuring visible pixels.
            if ((layer.flags & 4) is 4) {
                continue;
            }
            if (layer.flags is 2 or 3) {
                continue;
            }
            var px = (int)(localX - (layer.x - layersOriginX));
            var py = (int)(localY - (layer.y - layersOriginY));
            if (px < 0 || py < 0 || px >= layer.w || py >= layer.h) {
                continue;
            }
            var alphaIndex = (py * layer.w + px) * 4 + 3;
            if (alphaIndex >= layer.bgra.Length) {
                continue;
            }
            // Pixels with alpha 24 or less count as transparent, the same threshold RenderPreview
            // uses for the visible bounds.
            if (layer.bgra[alphaIndex] <= 24) {
                continue;
            }
            var itemIdx = layer.itemIdx;
            // The first opaque layer decides the outcome: if its part is out of range or has no
            // stock, the click does nothing and layers beneath it are not checked.
            if (itemIdx is < 0 || itemIdx >= ItemStock.Length) {
                return;
            }
            if (ItemStock[itemIdx] == 0) {
                return;
            }
            selectedItemId = itemIdx;
            var partIndex = itemParts.IndexOf(itemIdx);
            if (partIndex >= 0) {
                selectedPartIndex = partIndex;
            }
            // Opens the colour picker for the part just hit.
            OnChangeColorClick(null!, EventArgs.Empty);
            break;
        }
    }

    private void OnPreviewMouseWheel(object sender, MouseEventArgs e) {
        if (e.Delta > 0) {
            zoom = Math.Min(4d, zoom + 0.1);
        } else {
            zoom = Math.Max(0.3, zoom - 0.1);
        }
        RenderPreview(CurrentObject);
    }

    /// <summary>
    /// Edits one part's tint through a modal picker. Values are snapshotted first because the
    /// picker's ColorChanged event updates the object live. Cancel restores the snapshot; OK
    /// commits the chosen colour and sets the part's preorder entry to its stock count.
    /// </summary>
    private void OnChangeColorClick(object sender, EventArgs e) {
        if (CurrentObject == null) {
            return;
        }
        if (ItemStock == null) {
            return;
        }
        if (selectedItemId < 0 || selectedItemId >= ItemStock.Length) {
            return;
        }
        if (ItemStock[selectedItemId] == 0) {
            return;
        }
        if (!CurrentObject.itemColor.ContainsKey(selectedItemId)) {
            return;
        }
        var wasColored = CurrentObject.itemColord[selectedItemId];
        var oldRed = CurrentObject.itemColor[selectedItemId].r;
        var oldGreen = CurrentObject.itemColor[selectedItemId].g;
        var oldBlue = CurrentObject.itemColor[selectedItemId].b;
        var oldOrder = CurrentObject.preorder[selectedItemId];
        using var picker = new ColorPickerForm();
        // The stored b value goes into the picker's red and the stored r into its blue. The OK
        // branch and OnColorChanged swap them back the same way, and TintPixels applies b to the
        // red byte, so the on-screen colour matches the picker.
        if (CurrentObject.itemColord[selectedItemId]) {
            picker.SelectedColor = Color.FromArgb(CurrentObject.itemColor[selectedItemId].b, CurrentObject.itemColor[selectedItemId].g, CurrentObject.itemColor[selectedItemId].r);
        }
        picker.ColorChanged += OnColorChanged;
        if (picker.ShowDialog(this) == DialogResult.OK) {
            CurrentObject.itemColord[selectedItemId] = true;
            CurrentObject.itemColor[selectedItemId].b = picker.SelectedColor.R;
            CurrentObject.itemColor[selectedItemId].g = picker.SelectedColor.G;
            CurrentObject.itemColor[selectedItemId].r = picker.SelectedColor.B;
            CurrentObject.preorder[selectedItemId] = ItemStock[selectedItemId];
        } else {
            CurrentObject.itemColord[selectedItemId] = wasColored;
            CurrentObject.itemColor[selectedItemId].r = oldRed;
            CurrentObject.itemColor[selectedItemId].g = oldGreen;
            CurrentObject.itemColor[selectedItemId].b = oldBlue;
            CurrentObject.preorder[selectedItemId] = oldOrder;
        }
        RenderPreview(CurrentObject);
    }

    /// <summary>
    /// Copies tightly packed 4-byte-per-pixel data straight into a 32bpp ARGB bitmap, whose memory
    /// order of blue, green, red, alpha is the layout the layer buffers use. The caller disposes
    /// the returned bitmap.
    /// </summary>
    private Bitmap CreateBitmap(byte[] pixels, int width, int height) {
        var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
        Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
        bitmap.UnlockBits(data);
        return bitmap;
    }

    /// <summary>
    /// Replaces each pixel's colour with its luminance (0.299 red, 0.587 green, 0.114 blue) scaled
    /// by the three tint bytes, keeping alpha; first scales the red byte and third the blue byte.
    /// Example: gray 200 with first 255, second 128 and third 0 gives red 200, green 100, blue 0.
    /// Empty, zero-size or short input returns null, which makes RenderPreview drop the layer.
    /// </summary>
    private byte[] TintPixels(byte[] pixels, int width, int height, byte first, byte second, byte third) {
        if (pixels == null || pixels.Length == 0) {
            return null!;
        }
        if (width <= 0 || height <= 0) {
            return null!;
        }
        var size = width * height * 4;
        if (pixels.Length < size) {
            return null!;
        }
        var result = new byte[size];
        Array.Copy(pixels, 0, result, 0, Math.Min(pixels.Length, size));
        for (var row = 0; row < height; row++) {
            for (var column = 0; column < width; column++) {
                var offset = (row * width + column) * 4;
                if (offset + 3 >= result.Length) {
                    continue;
                }
                var blue = result[offset];
                var green = result[offset + 1];
                var red = result[offset + 2];
                var alpha = result[offset + 3];
                var gray = (int)(blue * 0.114 + green * 0.587 + red * 0.299);
                result[offset] = (byte)Math.Min(255, gray * third / 255);
                result[offset + 1] = (byte)Math.Min(255, gray * second / 255);
                result[offset + 2] = (byte)Math.Min(255, gray * first / 255);
                result[offset + 3] = alpha;
            }
        }
        return result;
    }

    /// <summary>
    /// Moves each colour byte of every non-transparent pixel 70% of the way to 255; for example,
    /// 100 becomes 100 + 155*7/10 = 208. Alpha and fully transparent pixels are left as they are.
    /// </summary>
    private byte[] HighlightPixels(byte[] pixels, int width, int height) {
        var size = width * height * 4;
        var result = new byte[size];
        Array.Copy(pixels, 0, result, 0, Math.Min(pixels.Length, size));
        for (var i = 0; i < size; i += 4) {
            if (i + 3 >= result.Length) {
                break;
            }
            if (result[i + 3] == 0) {
                continue;
            }
            result[i] = (byte)(result[i] + (255 - result[i]) * 7 / 10);
            result[i + 1] = (byte)(result[i + 1] + (255 - result[i + 1]) * 7 / 10);
            result[i + 2] = (byte)(result[i + 2] + (255 - result[i + 2]) * 7 / 10);
        }
        return result;
    }

    /// <summary>
    /// Builds the bitmap for target's current animation frame. It picks the image bank and frame
    /// list and composites every sprite layer at its bounds. It then scales the result by zoom and
    /// centres the box of its visible pixels in the picture box, shifted by the pan. Missing data,
    /// empty results or any exception leave the previous preview on screen; on success it also
    /// stores the layers and transform used by SelectPartAt.
    /// </summary>
    private void RenderPreview(Quavarex.GameObject target) {
        // An idx of -1 falls back to file 0; items whose fileName matches the special table entry
        // use their own fileNum instead.
        var fileIndex = Convert.ToInt32(target.idx);
        if (target.idx == -1) {
            fileIndex = 0;
        }
        if (CurrentItem.fileName == StringTable.GetString106()) {
            fileIndex = CurrentItem.fileNum;
        }
        var folder = StringTable.GetString107();
        var bank = OverlayForm.PickImageSet(fileIndex, target.happycity);
        if (bank == null) {
            return;
        }
        // For that special file name, the bank comes from the form's primary or secondary image
        // dictionary, chosen by happycity, together with a matching folder.
        if (CurrentItem.fileName == StringTable.GetString106()) {
            if (!target.happycity) {
                bank = OverlayForm.Instance().PrimaryImages[CurrentItem.fileName];
                folder = StringTable.GetString108();
            } else {
                bank = OverlayForm.Instance().SecondaryImages[CurrentItem.fileName];
                folder = StringTable.GetString109();
            }
        }
        var sprites = bank.GetParts((uint)fileIndex);
        var frames = bank.GetFrames((uint)fileIndex);
        if (sprites == null || sprites.Count == 0 || frames == null) {
            return;
        }
        var indexPath = folder + StringTable.GetString110() + sprites[0].Path + StringTable.GetString111();
        if (!indexCache.TryGetValue(indexPath, out var index)) {
            index = ResourceLoader.LoadEntryIndex(indexPath);
            indexCache[indexPath] = index;
        }
        // An out-of-range direction leaves the preview unchanged.
        if (target.idxs < 0 || target.idxs >= frames.Count) {
            return;
        }
        var animation = frames[target.idxs].GetIds();
        // An empty frame list resets the direction and default animation to 2 without drawing; the
        // next render uses that direction.
        if (animation.Length == 0) {
            target.idxs = 2;
            target.defaultAni = 2;
            return;
        }
        var layers = new List<(byte[] bgra, int w, int h, int x, int y, int itemIdx, int flags)>();
        var minX = int.MaxValue;
        var minY = int.MaxValue;
        var maxX = int.MinValue;
        var maxY = int.MinValue;
        var visibleLeft = int.MaxValue;
        var visibleTop = int.MaxValue;
        var visibleRight = int.MinValue;
        var visibleBottom = int.MinValue;
        System.Drawing.Bitmap composite = null!;
        System.Drawing.Graphics compositeGraphics = null!;
        try {
            // animationCount selects the frame modulo the frame count.
            foreach (var sprite in bank.GetSprites((uint)fileIndex, animation[target.animationCount % animation.Length])) {
                var spriteFrames = sprite.Frames;
                // The sprite's Height value serves as the part index. That part's preorder entry
                // picks the frame variant, falling back to variant 0 for single-frame sprites or
                // an out-of-range value.
                var variant = target.preorder[(int)sprite.Height];
                if (spriteFrames.Count is 1 || variant >= spriteFrames.Count) {
                    variant = 0;
                }
                if (spriteFrames[variant] < 0) {
                    continue;
                }
                var source = index.GetSource(spriteFrames[variant]);
                if (source == null) {
                    continue;
                }
                var frameCount = source.FrameCount;
                var duration = source.Duration;
                var sheetPath = StringTable.GetString31();
                var spritePath = sprite.Path;
                var pathFormat = StringTable.GetString112();
                sheetPath = string.Format(pathFormat, folder.Replace(StringTable.GetString113(), StringTable.GetString31()), spritePath, spritePath, frameCount);
                // When the cache reaches 64 sheets, it is emptied before the new one is added
                // rather than evicting a single entry.
                if (!spriteSheetCache.ContainsKey(sheetPath)) {
                    if (spriteSheetCache.Count >= 64) {
                        spriteSheetCache.Clear();
                    }
                    spriteSheetCache[sheetPath] = ResourceLoader.LoadStreetMap(sheetPath, sprite.Id & 4u);
                }
                byte[] pixels = null!;
                // Width and height are the atlas extent minus the offset; the height is also
                // written back to target.EY.
                var width = (int)(sprite.AtlasX - sprite.OffsetX);
                var height = (int)(sprite.AtlasY - sprite.OffsetY);
                target.EY = height;
                // The 4 bit of Id selects colour-key extraction, and such layers are never tinted.
                if ((sprite.Id & 4u) is 4u) {
                    pixels = spriteSheetCache[sheetPath]?.GetImage(duration)?.ExtractColorKeyRegion((int)sprite.OffsetX, (int)sprite.OffsetY, width, height);
                } else {
                    pixels = spriteSheetCache[sheetPath]?.GetImage(duration)?.ExtractPixels((int)sprite.OffsetX, (int)sprite.OffsetY, width, height);
                    // Tinting needs a part index of at least 1 within itemColord, the part marked
                    // as coloured and a colour entry. Pure white is skipped because tinting with
                    // it would only turn the sprite gray.
                    if (pixels != null && pixels.Length > 0 && sprite.Height >= 1 && target.itemColord != null && (int)sprite.Height < target.itemColord.Length && target.itemColord[(int)sprite.Height] && target.itemColor != null && target.itemColor.TryGetValue((int)sprite.Height, out var color) && color != null) {
                        int blue = color.b;
                        int green = color.g;
                        var red = color.r;
                        if (!(blue == 255 && green == 255 && red == 255)) {
                            pixels = TintPixels(pixels, width, height, (byte)blue, (byte)green, (byte)red);
                        }
                    }
                }
                // During the highlighted half of a blink, the selected part is brightened after
                // tinting.
                if (pixels != null && blinkCount > 0 && !blinkNormal && (int)sprite.Height == selectedItemId) {
                    pixels = HighlightPixels(pixels, width, height);
                }
                if (pixels == null) {
                    continue;
                }
                // The overall bounds grow to cover every kept layer, including colour-key and
                // flagged ones.
                layers.Add((pixels, width, height, sprite.BoundLeft, sprite.BoundBottom, (int)sprite.Height, (int)sprite.Id));
                minX = Math.Min(minX, sprite.BoundLeft);
                minY = Math.Min(minY, sprite.BoundBottom);
                maxX = Math.Max(maxX, sprite.BoundLeft + width);
                maxY = Math.Max(maxY, sprite.BoundBottom + height);
                // Only ordinary layers (no 4 bit, Id not 2 or 3) count toward the visible bounds,
                // using only pixels whose alpha exceeds 24.
                if ((sprite.Id & 4u) is 0u && sprite.Id is not 2u and not 3u) {
                    for (var row = 0; row < height; row++) {
                        var rowOffset = row * width * 4;
                        for (var column = 0; column < width; column++) {
                            if (pixels[rowOffset + column * 4 + 3] <= 24) {
                                continue;
                            }
                            var pixelX = sprite.BoundLeft + column;
                            var pixelY = sprite.BoundBottom + row;
                            if (pixelX < visibleLeft) {
                                visibleLeft = pixelX;
                            }
                            if (pixelX > visibleRight) {
                                visibleRight = pixelX;
                            }
                            if (pixelY < visibleTop) {
                                visibleTop = pixelY;
                            }
                            if (pixelY > visibleBottom) {
                                visibleBottom = pixelY;
                            }
                        }
                    }
                }
            }
            // With nothing drawable or zero-size bounds, the previous preview stays.
            if (layers.Count == 0 || maxX <= minX || maxY <= minY) {
                return;
            }
            // If no layer contributed a visible pixel, the whole bounding box is centred instead.
            if (visibleRight < visibleLeft) {
                visibleLeft = minX;
                visibleTop = minY;
                visibleRight = maxX - 1;
                visibleBottom = maxY - 1;
            }
            // Each layer is drawn at its bound position relative to the box's top-left.
            composite = new Bitmap(maxX - minX, maxY - minY);
            compositeGraphics = Graphics.FromImage(composite);
            foreach (var layer in layers) {
                using var layerBitmap = CreateBitmap(layer.bgra, layer.w, layer.h);
                compositeGraphics.DrawImage(layerBitmap, layer.x - minX, layer.y - minY);
            }
            var image = (Image)composite;
            var scaledWidth = image.Width * zoom;
            var scaledHeight = image.Height * zoom;
            var scaledSize = new Size(Math.Max(1, (int)scaledWidth), Math.Max(1, (int)scaledHeight));
            // Centre of the visible pixels in composite coordinates; the +1 turns the inclusive
            // right and bottom edges into exclusive ones. Example: visibleLeft 10, visibleRight 29
            // and minX 0 give centerX 20.
            var centerX = (visibleLeft + visibleRight + 1) / 2f - minX;
            var centerY = (visibleTop + visibleBottom + 1) / 2f - minY;
            var output = new Bitmap(previewBox.Width, previewBox.Height);
            using (var scaled = new Bitmap(image, scaledSize))
            using (var outputGraphics = Graphics.FromImage(output)) {
                outputGraphics.Clear(Color.Transparent);
                // Puts that centre at the middle of the box after scaling, then adds the pan.
                // Example: box width 203, centerX 20 and zoom 1.4 give 101.5 - 28 = 73.5,
                // truncated to 73 before the pan.
                var drawX = (int)(previewBox.Width / 2f - centerX * zoom) + panOffset.X;
                var drawY = (int)(previewBox.Height / 2f - centerY * zoom) + panOffset.Y;
                outputGraphics.DrawImage(scaled, drawX, drawY, scaled.Width, scaled.Height);
                // Hit-test state is stored alongside the new bitmap, so both come from the same
                // render.
                renderedLayers = layers;
                layersOriginX = minX;
                layersOriginY = minY;
                drawOffsetX = drawX;
                drawOffsetY = drawY;
                drawScale = zoom;
            }
            // The previous preview is disposed only after the new one exists.
            previewBitmap?.Dispose();
            previewBitmap = output;
            RefreshCanvas();
            // The gradient animation starts with the first successful render and runs until
            // ClearPreview or Dispose stops it.
            if (!animationTimer.Enabled) {
                animationTimer.Start();
            }
        } catch (Exception) {
            return;
        } finally {
            compositeGraphics?.Dispose();
            composite?.Dispose();
        }
    }

    /// <summary>
    /// Stops the gradient animation and drops the rendered preview; a later RefreshCanvas puts the
    /// canvas back in place of the placeholder image.
    /// </summary>
    public void ClearPreview() {
        animationTimer.Stop();
        previewBitmap?.Dispose();
        previewBitmap = null!;
        previewBox.Image = Resources.PreivewBg;
    }

    /// <summary>
    /// The brush rectangle is a square as wide as the control's diagonal and centred on it, so the
    /// rotated gradient reaches every corner at any angle. Example: 203 by 246 gives a diagonal of
    /// 319 and a square starting at (-58, -36).
    /// </summary>
    private void DrawGradientBackground(System.Drawing.Graphics graphics, int width, int height, float angle) {
        var diagonal = (int)Math.Ceiling(Math.Sqrt(width * width + height * height));
        using var brush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(-(diagonal - width) / 2, -(diagonal - height) / 2, diagonal, diagonal), GradientStartColor, GradientEndColor, angle);
        graphics.FillRectangle(brush, 0, 0, width, height);
    }

    /// <summary>
    /// Only the background angle moves here; sprite frames are not advanced or re-rendered.
    /// </summary>
    private void OnAnimationTick(object sender, EventArgs e) {
        gradientAngle = (gradientAngle + 1f) % 360;
        RefreshCanvas();
    }

    /// <summary>
    /// Paints the gradient, then the last preview stretched to the box, into a canvas bitmap that
    /// is reused until the box size changes. Assigning a new image to the picture box disposes the
    /// one it replaces. Repainting the same bitmap needs Invalidate, because the image reference is
    /// unchanged.
    /// </summary>
    private void RefreshCanvas() {
        var width = previewBox.Width;
        var height = previewBox.Height;
        if (width <= 0 || height <= 0) {
            return;
        }
        if (canvasBitmap == null || canvasBitmap.Width != width || canvasBitmap.Height != height) {
            canvasBitmap?.Dispose();
            canvasBitmap = new System.Drawing.Bitmap(width, height);
        }
        using (var graphics = Graphics.FromImage(canvasBitmap)) {
            DrawGradientBackground(graphics, width, height, gradientAngle);
            if (previewBitmap != null) {
                graphics.DrawImage(previewBitmap, 0, 0, width, height);
            }
        }
        if (previewBox.Image != canvasBitmap) {
            var oldImage = previewBox.Image;
            previewBox.Image = canvasBitmap;
            oldImage?.Dispose();
        } else {
            previewBox.Invalidate();
        }
    }

    /// <summary>
    /// Toggles the highlight and counts down; when the count runs out, the timer stops and the
    /// normal look is restored before the final render.
    /// </summary>
    private void OnBlinkTick(object sender, EventArgs e) {
        blinkNormal = !blinkNormal;
        blinkCount--;
        if (blinkCount <= 0) {
            blinkTimer.Stop();
            blinkNormal = true;
            blinkCount = 0;
        }
        RenderPreview(CurrentObject);
    }

    /// <summary>
    /// Starts in the highlighted phase. Ten 150 ms ticks follow, so the part flashes five times
    /// over about 1.5 seconds: at the start and at ticks 2, 4, 6 and 8.
    /// </summary>
    private void StartBlink() {
        blinkCount = 10;
        blinkNormal = false;
        blinkTimer.Start();
        RenderPreview(CurrentObject);
    }

    /// <summary>
    /// Releases both timers, the preview bitmap and the designer components before the base
    /// control.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if (disposing) {
            animationTimer?.Stop();
            animationTimer?.Dispose();
            blinkTimer?.Stop();
            blinkTimer?.Dispose();
            previewBitmap?.Dispose();
            components?.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the picture box and the tool panel with the previous, change-colour, reset and next
    /// buttons and the hidden part label; the click handlers are wired here and the mouse handlers
    /// in the constructor.
    /// </summary>
    private void InitializeComponent() {
        this.previewBox = new System.Windows.Forms.PictureBox();
        this.toolPanel = new System.Windows.Forms.Panel();
        this.partLabel = new System.Windows.Forms.Label();
        this.resetColorButton = new System.Windows.Forms.Button();
        this.changeColorButton = new System.Windows.Forms.Button();
        this.previousButton = new System.Windows.Forms.Button();
        this.nextButton = new System.Windows.Forms.Button();
        ((System.ComponentModel.ISupportInitialize)(this.previewBox)).BeginInit();
        this.toolPanel.SuspendLayout();
        this.SuspendLayout();
        this.previewBox.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(45)))), ((int)(((byte)(45)))), ((int)(((byte)(45)))));
        this.previewBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.previewBox.Cursor = System.Windows.Forms.Cursors.Hand;
        this.previewBox.Image = global::Quavarex.Properties.Resources.PreivewBg;
        this.previewBox.Location = new System.Drawing.Point(3, 3);
        this.previewBox.Name = StringTable.GetString120();
        this.previewBox.Size = new System.Drawing.Size(203, 246);
        this.previewBox.TabIndex = 10;
        this.previewBox.TabStop = false;
        this.toolPanel.Controls.Add(this.partLabel);
        this.toolPanel.Controls.Add(this.resetColorButton);
        this.toolPanel.Controls.Add(this.changeColorButton);
        this.toolPanel.Controls.Add(this.previousButton);
        this.toolPanel.Controls.Add(this.nextButton);
        this.toolPanel.Location = new System.Drawing.Point(3, 255);
        this.toolPanel.Name = StringTable.GetString121();
        this.toolPanel.Size = new System.Drawing.Size(209, 49);
        this.toolPanel.TabIndex = 16;
        this.partLabel.AutoSize = true;
        this.partLabel.ForeColor = System.Drawing.Color.White;
        this.partLabel.Location = new System.Drawing.Point(103, 30);
        this.partLabel.Name = StringTable.GetString122();
        this.partLabel.Size = new System.Drawing.Size(12, 15);
        this.partLabel.TabIndex = 19;
        this.partLabel.Text = StringTable.GetString123();
        this.partLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        this.partLabel.Visible = false;
        this.resetColorButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(70)))), ((int)(((byte)(70)))));
        this.resetColorButton.FlatAppearance.BorderSize = 0;
        this.resetColorButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.resetColorButton.ForeColor = System.Drawing.Color.White;
        this.resetColorButton.Location = new System.Drawing.Point(113, 1);
        this.resetColorButton.Name = StringTable.GetString124();
        this.resetColorButton.Size = new System.Drawing.Size(57, 23);
        this.resetColorButton.TabIndex = 18;
        this.resetColorButton.Text = StringTable.GetString125();
        this.resetColorButton.UseVisualStyleBackColor = false;
        this.resetColorButton.Cursor = System.Windows.Forms.Cursors.Hand;
        this.resetColorButton.Click += new System.EventHandler(this.OnResetColorClick);
        this.changeColorButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(70)))), ((int)(((byte)(70)))));
        this.changeColorButton.FlatAppearance.BorderSize = 0;
        this.changeColorButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.changeColorButton.ForeColor = System.Drawing.Color.White;
        this.changeColorButton.Location = new System.Drawing.Point(39, 1);
        this.changeColorButton.Name = StringTable.GetString126();
        this.changeColorButton.Size = new System.Drawing.Size(67, 23);
        this.changeColorButton.TabIndex = 17;
        this.changeColorButton.Text = StringTable.GetString127();
        this.changeColorButton.UseVisualStyleBackColor = false;
        this.changeColorButton.Cursor = System.Windows.Forms.Cursors.Hand;
        this.changeColorButton.Click += new System.EventHandler(this.OnChangeColorClick);
        this.previousButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(70)))), ((int)(((byte)(70)))));
        this.previousButton.FlatAppearance.BorderSize = 0;
        this.previousButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.previousButton.ForeColor = System.Drawing.Color.White;
        this.previousButton.Location = new System.Drawing.Point(3, 1);
        this.previousButton.Name = StringTable.GetString128();
        this.previousButton.Size = new System.Drawing.Size(30, 23);
        this.previousButton.TabIndex = 16;
        this.previousButton.Text = StringTable.GetString129();
        this.previousButton.UseVisualStyleBackColor = false;
        this.previousButton.Cursor = System.Windows.Forms.Cursors.Hand;
        this.previousButton.Click += new System.EventHandler(this.OnPreviousClick);
        this.nextButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(70)))), ((int)(((byte)(70)))));
        this.nextButton.FlatAppearance.BorderSize = 0;
        this.nextButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.nextButton.ForeColor = System.Drawing.Color.White;
        this.nextButton.Location = new System.Drawing.Point(176, 1);
        this.nextButton.Name = StringTable.GetString130();
        this.nextButton.Size = new System.Drawing.Size(30, 23);
        this.nextButton.TabIndex = 15;
        this.nextButton.Text = StringTable.GetString131();
        this.nextButton.UseVisualStyleBackColor = false;
        this.nextButton.Cursor = System.Windows.Forms.Cursors.Hand;
        this.nextButton.Click += new System.EventHandler(this.OnNextClick);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
        this.Controls.Add(this.toolPanel);
        this.Controls.Add(this.previewBox);
        this.Name = StringTable.GetString132();
        this.Size = new System.Drawing.Size(212, 312);
        ((System.ComponentModel.ISupportInitialize)(this.previewBox)).EndInit();
        this.toolPanel.ResumeLayout(false);
        this.toolPanel.PerformLayout();
        this.ResumeLayout(false);
    }

    /// <summary>
    /// Steps to the next part in itemParts, wrapping to the first, then flashes it.
    /// </summary>
    private void OnNextClick(object sender, EventArgs e) {
        if (itemParts.Count == 0) {
            return;
        }
        selectedPartIndex = (selectedPartIndex + 1) % itemParts.Count;
        selectedItemId = itemParts[selectedPartIndex];
        UpdatePartLabel(selectedItemId);
        StartBlink();
    }

    /// <summary>
    /// Steps back, wrapping from the first part to the last, then flashes it.
    /// </summary>
    private void OnPreviousClick(object sender, EventArgs e) {
        if (itemParts.Count == 0) {
            return;
        }
        selectedPartIndex = (selectedPartIndex - 1 + itemParts.Count) % itemParts.Count;
        selectedItemId = itemParts[selectedPartIndex];
        UpdatePartLabel(selectedItemId);
        StartBlink();
    }

    /// <summary>
    /// Re-renders with the current state, without reparsing the detail or resetting view or
    /// colours; it does nothing when the detail equals the table entry that LoadItemDetails also
    /// rejects.
    /// </summary>
    public void ReloadItem() {
        if (CurrentObject == null) {
            return;
        }
        if (CurrentItem == null) {
            return;
        }
        if (CurrentItem.detail == StringTable.GetString31()) {
            return;
        }
        RenderPreview(CurrentObject);
    }

    /// <summary>
    /// Resets the view and parses CurrentItem's JSON detail into per-part state on CurrentObject,
    /// then selects a part and renders. A rejected or unparsable detail returns after clearing only
    /// the pan, zoom and part list.
    /// </summary>
    public void LoadItemDetails() {
        panOffset = Point.Empty;
        zoom = 1.4;
        itemParts.Clear();
        if (CurrentItem is null) {
            return;
        }
        if (CurrentItem.detail == StringTable.GetString31()) {
            return;
        }
        System.Text.Json.JsonElement root;
        try {
            root = System.Text.Json.JsonDocument.Parse(CurrentItem.detail).RootElement;
        } catch (Exception) {
            return;
        }
        // Every item starts facing direction 2, which is DirectionOrder[0].
        CurrentObject.idx = CurrentItem.idx;
        CurrentObject.happycity = CurrentItem.happycity;
        CurrentObject.idxs = 2;
        directionIndex = 0;
        itemPartCount = 0;
        var lastPart = 0;
        // All 15 parts are first reset to no stock and a white tint marked as coloured, which
        // RenderPreview treats as untinted.
        for (var part = 0; part < 15; part++) {
            ItemStock[part] = 0;
            CurrentObject.itemColor[part] = new Quavarex.ItemColorTable {
                r = 255,
                g = 255,
                b = 255
            };
            CurrentObject.itemColord[part] = true;
        }
        // Each part is read separately, so a bad number stops only that part. A count that parses
        // is stored before any colour is read, so a bad colour value leaves the count and part
        // listing in place.
        for (var part = 0; part < 15; part++) {
            try {
                if (DictionaryEncoder.HasProperty(root, StringTable.GetString114() + part + StringTable.GetString115())) {
                    itemPartCount++;
                    lastPart = part;
                    CurrentObject.preorder[part] = int.Parse(DictionaryEncoder.GetPropertyString(root, StringTable.GetString114() + part + StringTable.GetString115()));
                    ItemStock[part] = CurrentObject.preorder[part];
                    itemParts.Add(part);
                    if (DictionaryEncoder.HasProperty(root, StringTable.GetString116() + part + StringTable.GetString115())) {
                        CurrentObject.itemColor[part].r = int.Parse(DictionaryEncoder.GetPropertyString(root, StringTable.GetString116() + part + StringTable.GetString115()));
                    }
                    if (DictionaryEncoder.HasProperty(root, StringTable.GetString117() + part + StringTable.GetString115())) {
                        CurrentObject.itemColor[part].g = int.Parse(DictionaryEncoder.GetPropertyString(root, StringTable.GetString117() + part + StringTable.GetString115()));
                    }
                    if (DictionaryEncoder.HasProperty(root, StringTable.GetString118() + part + StringTable.GetString115())) {
                        CurrentObject.itemColor[part].b = int.Parse(DictionaryEncoder.GetPropertyString(root, StringTable.GetString118() + part + StringTable.GetString115()));
                    }
                }
            } catch {
                // ignored
            }
        }
        selectedPartIndex = 0;
        // With no parts found, the previous selection is kept.
        if (itemPartCount == 1) {
            // A single found key is selected even if its count failed to parse and it never
            // reached itemParts.
            selectedItemId = lastPart;
        } else if (itemParts.Count > 0) {
            selectedItemId = itemParts[0];
        }
        selectedPartIndex = 0;
        UpdatePartLabel(selectedItemId);
        RenderPreview(CurrentObject);
    }

    private void UpdatePartLabel(int part) => partLabel.Text = part + StringTable.GetString119();

    /// <summary>
    /// Turns off the part's tint and sets its preorder entry to 0, so the next render uses the
    /// first variant untinted.
    /// </summary>
    private void OnResetColorClick(object sender, EventArgs e) {
        CurrentObject.itemColord[selectedItemId] = false;
        CurrentObject.preorder[selectedItemId] = 0;
        RenderPreview(CurrentObject);
    }

    /// <summary>
    /// Live update from the open picker, stored with the same channel swap as the OK path and
    /// rendered at once; OnChangeColorClick undoes it on Cancel.
    /// </summary>
    private void OnColorChanged(Color color) {
        CurrentObject.itemColord[selectedItemId] = true;
        CurrentObject.itemColor[selectedItemId].b = color.R;
        CurrentObject.itemColor[selectedItemId].g = color.G;
        CurrentObject.itemColor[selectedItemId].r = color.B;
        CurrentObject.preorder[selectedItemId] = ItemStock[selectedItemId];
        RenderPreview(CurrentObject);
    }
}
