/*
 * Builds the sprites drawn for each game object on a frame and holds the small state classes that
 * carry values into callbacks. RunAnimationAsync places the object relative to HoverX/HoverY and
 * culls it, picks its image set and animation, and settles end-of-animation cases. For each layer
 * it then builds or reuses a Direct2D bitmap, applying tint and colour replacement. The layers
 * either become separate sprites in activeItems or are gathered in the shared spriteQueue for
 * DrawTile to merge into one bitmap. The pixel filter classes rewrite BGRA byte arrays one row at
 * a time, and FetchStatusAsync reads a JSON status over HTTP.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Quavarex;
using NAudio.Wave;
using Vortice.DCommon;
using Vortice.Direct2D1;
using Vortice.DXGI;
using SizeI = Vortice.Mathematics.SizeI;
using AlphaMode = Vortice.DCommon.AlphaMode;

namespace Overlay
{
    public partial class OverlayForm : Form
    {
        /// <summary>
        /// When set, and only while a render target exists, a frame's layers are merged by DrawTile
        /// into one cached bitmap instead of being queued one by one.
        /// </summary>
        private bool batchingEnabled;
        /// <summary>
        /// Latch for the player's animation 132: it is set when the validation query is sent and
        /// cleared once the player's object shows another animation, so the query goes out once per
        /// time 132 finishes.
        /// </summary>
        private bool validationSent;
        /// <summary>
        /// Colour swaps keyed by an object's colorVariant. Each pair is (old, new) as three-byte
        /// tuples, applied in list order with tolerance 15 when a layer bitmap is first built.
        /// </summary>
        private readonly Dictionary<int, List<((byte, byte, byte), (byte, byte, byte))>> colorReplacements = new();
        /// <summary>
        /// Sprite indices whose animations skip the play-once handling in RunAnimationAsync (except
        /// idx 602), so their frame counter simply wraps to 0.
        /// </summary>
        private readonly HashSet<int> movingObjectIds = new();

        private sealed partial class ComponentDisposer
        {
            /// <summary>
            /// Any exception thrown by Dispose is swallowed, so a failing target never stops the
            /// caller.
            /// </summary>
            internal void TryDispose()
            {
                try
                {
                    Target.Dispose();
                }
                catch { }
            }
        }

        /// <summary>
        /// Carries a suffix into a deferred call that writes a fixed prefix plus the suffix in cyan
        /// through WriteText.
        /// </summary>
        private sealed class LogContext
        {
            public OverlayForm Owner;
            public string Suffix;

            internal void ShowCyanMessage()
            {
                Owner.WriteText(string.Concat(StringTable.GetString184(), Suffix), Color.Cyan, false);
            }
        }

        /// <summary>
        /// Keeps the key a window was registered under, so closing the window removes its
        /// GameItemWindows entry.
        /// </summary>
        private sealed class FormClosedRemover
        {
            public string Key;

            internal void OnFormClosed(object s, FormClosedEventArgs a)
            {
                GameItemWindows.Remove(Key);
            }
        }

        /// <summary>
        /// Playback-stopped handler: it disposes the stream and the player, then removes the sender
        /// from activePlayers under playersLock. A sender that is not an IWavePlayer makes Remove
        /// look up null.
        /// </summary>
        private sealed class WaveStopHandler
        {
            public OverlayForm Owner;
            public WaveStream Stream;
            public IWavePlayer Player;

            internal void OnStopped(object sender, StoppedEventArgs a)
            {
                Stream?.Dispose();
                Player?.Dispose();
                lock (Owner.playersLock)
                {
                    Owner.activePlayers.Remove(sender as IWavePlayer);
                }
            }
        }

        /// <summary>
        /// Deferred start of a song: path, progress and timestamp are all set before PlayAudio(0)
        /// so playback begins from the start with fresh timing.
        /// </summary>
        private sealed class SessionStarter
        {
            public string Name;
            public OverlayForm Owner;

            internal void Start2()
            {
                Owner.SongPath = Name;
                Owner.Progress = 0d;
                Owner.LastUpdateTime = DateTime.Now;
                Owner.PlayAudio(0d);
            }
        }

        /// <summary>
        /// Tints an image toward grey, one row per call. Pixels holds 4 bytes per pixel in B, G, R,
        /// A order, and a row spans Width pixels.
        /// </summary>
        private sealed class GrayscaleFilter
        {
            public int Width;
            public byte[] Pixels;
            public byte RedWeight;
            public byte GreenWeight;
            public byte BlueWeight;

            internal void ApplyGrayscale(int row)
            {
                for (int column = 0; column < Width; column++)
                {
                    int offset = (row * Width + column) * 4;
                    // Pixels whose four bytes would run past the array are skipped, so a short
                    // buffer only leaves its tail untouched.
                    if (offset + 3 < Pixels.Length)
                    {
                        byte blue = Pixels[offset];
                        byte green = Pixels[offset + 1];
                        byte red = Pixels[offset + 2];
                        byte alpha = Pixels[offset + 3];
                        // Luma weights 0.299 R, 0.587 G, 0.114 B. Pure red (B0, G0, R255) gives
                        // gray 76; with RedWeight 255 and BlueWeight 0 the pixel becomes R76, B0.
                        // Alpha is written back unchanged.
                        int gray = (int)(blue * 0.114 + green * 0.587 + red * 0.299);
                        Pixels[offset] = (byte)Math.Min(255, gray * BlueWeight / 255);
                        Pixels[offset + 1] = (byte)Math.Min(255, gray * GreenWeight / 255);
                        Pixels[offset + 2] = (byte)Math.Min(255, gray * RedWeight / 255);
                        Pixels[offset + 3] = alpha;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces one colour with another, one row per call. SourceColor and TargetColor are
        /// ordered (R, G, B) while Pixels is B, G, R, A.
        /// </summary>
        private sealed class ColorReplaceContext
        {
            public int Width;
            public byte[] Pixels;
            public (byte, byte, byte) SourceColor;
            public int Tolerance;
            public (byte, byte, byte) TargetColor;

            internal void ReplaceColor(int row)
            {
                for (int column = 0; column < Width; column++)
                {
                    int offset = (row * Width + column) * 4;
                    // Fully transparent pixels (alpha 0) are never changed.
                    if (offset + 3 < Pixels.Length && Pixels[offset + 3] != 0)
                    {
                        byte blue = Pixels[offset];
                        byte green = Pixels[offset + 1];
                        byte red = Pixels[offset + 2];
                        int redDiff = Math.Abs(red - SourceColor.Item1);
                        int greenDiff = Math.Abs(green - SourceColor.Item2);
                        int blueDiff = Math.Abs(blue - SourceColor.Item3);
                        // Each channel must lie within Tolerance on its own; the differences are
                        // not summed.
                        if (redDiff <= Tolerance && greenDiff <= Tolerance && blueDiff <= Tolerance)
                        {
                            // Ratios keep the pixel's shading relative to the source colour. With
                            // source (200,100,50), target (100,200,0) and a pixel R180 G110, red
                            // becomes 100×0.9=90 and green 200×1.1=220. A zero source channel uses
                            // ratio 1, so the target value is copied as is. Alpha stays.
                            float redRatio = SourceColor.Item1 > 0 ? (float)red / (float)SourceColor.Item1 : 1f;
                            float greenRatio = SourceColor.Item2 > 0 ? (float)green / (float)SourceColor.Item2 : 1f;
                            float blueRatio = SourceColor.Item3 > 0 ? (float)blue / (float)SourceColor.Item3 : 1f;
                            Pixels[offset + 2] = (byte)Math.Min(255, (int)(TargetColor.Item1 * redRatio));
                            Pixels[offset + 1] = (byte)Math.Min(255, (int)(TargetColor.Item2 * greenRatio));
                            Pixels[offset] = (byte)Math.Min(255, (int)(TargetColor.Item3 * blueRatio));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Click handler that runs StepShake on the control it was bound to.
        /// </summary>
        private sealed class ControlActionHandler
        {
            public OverlayForm Owner;
            public Control Target;

            internal void OnClick(object s, EventArgs a)
            {
                Owner.StepShake(Target);
            }
        }

        /// <summary>
        /// Deferred query holding Value: a two-entry dictionary (a fixed action entry plus Value)
        /// is encoded and handed to ValidateAsync.
        /// </summary>
        private sealed class QueryRequest
        {
            public string Value;
            public OverlayForm Owner;

            internal void RunQuery()
            {
                Dictionary<string, string> query = new Dictionary<string, string>
                {
                    { StringTable.GetString426(), StringTable.lto() },
                    { StringTable.kkl(), Value }
                };
                Owner.ValidateAsync(DictionaryEncoder.Encode(query));
            }
        }

        /// <summary>
        /// Carries a message and highlight flag into a later UpdateContextMenuText call.
        /// </summary>
        private sealed class MessageDisplay
        {
            public string Message;
            public bool Highlight;
            public OverlayForm Owner;

            internal void Display()
            {
                Owner.UpdateContextMenuText(Message, Highlight);
            }
        }

        /// <summary>
        /// Closes an image window and, once it has closed, disposes its image and then its memory
        /// buffer. Exceptions from either are swallowed.
        /// </summary>
        private sealed class ImageFormCloser
        {
            public Form Form;
            public Image Image;
            public MemoryStream Buffer;

            internal void CloseForm(object s, EventArgs a)
            {
                Form.Close();
            }

            internal void OnFormClosed(object s, FormClosedEventArgs a)
            {
                try
                {
                    Image.Dispose();
                    Buffer.Dispose();
                }
                catch { }
            }
        }

        /// <summary>
        /// Raises each colour channel by its own offset, clamped at 255, one row per call; alpha is
        /// never touched. Blue 250 with BlueOffset 10 gives 255.
        /// </summary>
        private sealed class BrightnessFilter
        {
            public int Width;
            public byte[] Pixels;
            public byte BlueOffset;
            public byte GreenOffset;
            public byte RedOffset;

            internal void ApplyBrightness(int row)
            {
                for (int column = 0; column < Width; column++)
                {
                    int offset = (row * Width + column) * 4;
                    if (offset + 2 < Pixels.Length)
                    {
                        byte blue = Pixels[offset];
                        byte green = Pixels[offset + 1];
                        byte red = Pixels[offset + 2];
                        Pixels[offset] = (byte)Math.Min(255, blue + BlueOffset);
                        Pixels[offset + 1] = (byte)Math.Min(255, green + GreenOffset);
                        Pixels[offset + 2] = (byte)Math.Min(255, red + RedOffset);
                    }
                }
            }
        }

        /// <summary>
        /// Carries two strings into a later ShowNotification call.
        /// </summary>
        private sealed class NotificationState
        {
            public OverlayForm Owner;
            public string First;
            public string Second;

            internal void ExecutePair()
            {
                Owner.ShowNotification(First, Second);
            }
        }

        /// <summary>
        /// Same stop handling as WaveStopHandler: dispose stream and player, then drop the sender
        /// from activePlayers under playersLock.
        /// </summary>
        private sealed class SoundState
        {
            public OverlayForm Owner;
            public WaveStream Stream;
            public IWavePlayer Player;

            internal void OnWaveStopped(object sender, StoppedEventArgs a)
            {
                Stream?.Dispose();
                Player?.Dispose();
                lock (Owner.playersLock)
                {
                    Owner.activePlayers.Remove(sender as IWavePlayer);
                }
            }
        }

        /// <summary>
        /// Carries a count into a later SetBadgeCount call.
        /// </summary>
        private sealed class BadgeState
        {
            public OverlayForm Owner;
            public int Channel;

            internal void InvokeChannel()
            {
                Owner.SetBadgeCount(Channel);
            }
        }

        /// <summary>
        /// Carries an index into a later IncrementBadge call.
        /// </summary>
        private sealed class BadgeIncrementState
        {
            public OverlayForm Owner;
            public int Index;

            internal void InvokeIndex()
            {
                Owner.IncrementBadge(Index);
            }
        }

        /// <summary>
        /// Wraps a click handler so BeginShake runs on the target before the wrapped handler is
        /// invoked.
        /// </summary>
        private sealed class ControlClickBinding
        {
            public OverlayForm Owner;
            public Control Target;
            public EventHandler Handler;

            internal void RaiseEvent(object s, EventArgs a)
            {
                Owner.BeginShake(Target);
                Handler.Invoke(s, a);
            }
        }

        /// <summary>
        /// Releases a stream and player when playback stops, removing the sender from activePlayers
        /// under playersLock.
        /// </summary>
        private sealed class WaveStopRelease
        {
            public OverlayForm Owner;
            public WaveStream Stream;
            public IWavePlayer Player;

            internal void OnPlayerStopped(object sender, StoppedEventArgs a)
            {
                Stream?.Dispose();
                Player?.Dispose();
                lock (Owner.playersLock)
                {
                    Owner.activePlayers.Remove(sender as IWavePlayer);
                }
            }
        }

        /// <summary>
        /// Runs synchronously up to its final await, so the fire-and-forget recursive calls below
        /// finish their drawing before the caller returns. Each call uses the object's current
        /// animation (idxs) and frame counter (animationCount).
        /// </summary>
        private async Task RunAnimationAsync(GameObject gameObject)
        {
            // DX/DY are the object's offsets from the hover origin. Objects pass the cull only
            // when each lies between -4 and the view size plus 3; with ViewWidth 20, DX -4 and 23
            // are drawn, -5 and 24 are not.
            gameObject.DX = gameObject.OX - (int)HoverX;
            gameObject.DY = gameObject.OY - (int)HoverY;
            if (gameObject.DX <= -5 || gameObject.DX >= ViewWidth + 4 || gameObject.DY <= -5 || gameObject.DY >= ViewHeight + 4)
            {
                return;
            }

            // Indices outside 0 to 65535 are logged once per index, only when LoggedErrors.Add
            // reports a new key, and never drawn.
            if (gameObject.idx < 0 || gameObject.idx > 65535)
            {
                if (LoggedErrors.Add(string.Concat(StringTable.ltp(), gameObject.idx.ToString())))
                {
                    try
                    {
                        Logger.Log(StringTable.ltq(), $"{StringTable.jzc()}{gameObject.idx}{StringTable.jzd()}{gameObject.no}{StringTable.jze()}{gameObject.name}{StringTable.jzf()}{gameObject.type}", MapName);
                    }
                    catch { }
                }
                return;
            }

            int spriteIndex = gameObject.idx;
            // These six indices always set happycity before the bank is chosen, so PickImageSet
            // receives true for them whatever the flag held before.
            if (spriteIndex is 0 or 1 or 2 or 1000 or 1001 or 1002)
            {
                gameObject.happycity = true;
            }

            string basePath = StringTable.GetString107();
            // No set holding this index means nothing is drawn.
            AudioBank bank = PickImageSet(spriteIndex, gameObject.happycity);
            if (bank == null)
            {
                return;
            }

            List<Frame> animations = bank.GetFrames((uint)spriteIndex);
            SpriteData header = bank.GetPart((uint)spriteIndex, 0);
            if (header == null || animations == null)
            {
                return;
            }

            string bitmapKey = string.Concat(basePath, StringTable.GetString110(), header.Path, StringTable.GetString111());
            // The loaded bitmap is stored even when it is null; a null cachedBitmap later makes
            // every layer's source lookup come back null, so each layer is skipped.
            if (!cachedBitmaps.TryGetValue(bitmapKey, out CachedBitmap cachedBitmap))
            {
                cachedBitmap = LoadCachedBitmap(bitmapKey);
                cachedBitmaps.TryAdd(bitmapKey, cachedBitmap);
            }

            // An out-of-range animation falls back to defaultAni, or to 2 if that is also out of
            // range, and the counter resets. This call draws nothing; the next call uses the fixed
            // values.
            if (gameObject.idxs < 0 || gameObject.idxs >= animations.Count)
            {
                gameObject.idxs = gameObject.defaultAni;
                gameObject.animationCount = 0;
                if (gameObject.idxs < 0 || gameObject.idxs >= animations.Count)
                {
                    gameObject.idxs = 2;
                }
                return;
            }

            uint[] frameIds = animations[gameObject.idxs].GetIds();
            if (frameIds.Length == 0)
            {
                gameObject.idxs = gameObject.defaultAni;
                return;
            }

            bool isMoving = movingObjectIds.Contains(spriteIndex);

            // When animation 182 has shown all its frames, an object with scale above 1 returns to
            // its default animation and is redrawn at once. Any other object has its cached
            // composites released and is removed from the object map.
            if (gameObject.idxs == 182 && gameObject.animationCount >= animations[gameObject.idxs].GetIds().Length)
            {
                if (gameObject.scale > 1f)
                {
                    gameObject.animationCount = 0;
                    gameObject.idxs = gameObject.defaultAni;
                    _ = RunAnimationAsync(gameObject);
                    return;
                }

                ReleaseEntry((double)gameObject.no);
                GameObjectMap().Remove(gameObject.no, out _);
                return;
            }

            // Play-once rules apply only to objects not in movingObjectIds, and always to idx 602.
            if (!isMoving || gameObject.idx == 602)
            {
                // For the player's own object, animation 132 holds on its last frame instead of
                // looping. The validation query is sent only once, while validationSent stays set.
                if (gameObject.idxs == 132 && gameObject.no == playerId)
                {
                    int lastFrame = animations[gameObject.idxs].GetIds().Length;
                    if (gameObject.animationCount >= lastFrame)
                    {
                        if (!validationSent)
                        {
                            validationSent = true;
                            Dictionary<string, string> query = new Dictionary<string, string>
                            {
                                { StringTable.GetString426(), StringTable.jzu() }
                            };
                            ValidateAsync(DictionaryEncoder.Encode(query));
                        }

                        // Holds the last frame: with 8 frames the counter is pinned to 7 and the
                        // object is redrawn. When the animation has no frames at all, Math.Max
                        // keeps it at 0.
                        gameObject.animationCount = Math.Max(0, lastFrame - 1);
                        _ = RunAnimationAsync(gameObject);
                        return;
                    }
                }
                else if (gameObject.idxs < 200 && gameObject.idxs > 40 && gameObject.animationCount >= animations[gameObject.idxs].GetIds().Length)
                {
                    gameObject.animationCount = 0;
                    gameObject.idxs = gameObject.defaultAni;
                    _ = RunAnimationAsync(gameObject);
                    return;
                }
            }

            // Clearing validationSent once the player leaves animation 132 lets the query fire again the next
            // time 132 finishes.
            if (gameObject.idxs != 132 && validationSent && gameObject.no == playerId)
            {
                validationSent = false;
            }

            // Any other finished animation loops from its first frame.
            if (gameObject.animationCount >= frameIds.Length)
            {
                gameObject.animationCount = 0;
            }

            // Every bitmap made here is 32-bit BGRA with premultiplied alpha, matching the byte
            // order the filters above use.
            var properties = new BitmapProperties(new PixelFormat(Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied));
            uint frameId = frameIds[gameObject.animationCount % frameIds.Length];
            List<SpriteData> layers = bank.GetSprites((uint)spriteIndex, frameId);
            if (layers == null)
            {
                return;
            }

            bool drawn = false;
            // Batching is used only when batchingEnabled is set and a render target exists. A single
            // colour-keyed layer (Id bit 4) switches the whole frame to individual sprites.
            bool batched = batchingEnabled && RenderTarget != null;
            if (batched)
            {
                for (int i = 0; i < layers.Count; i++)
                {
                    SpriteData candidate = layers[i];
                    if (candidate != null && (candidate.Id & 4u) == 4u)
                    {
                        batched = false;
                        break;
                    }
                }
            }

            if (batched)
            {
                // spriteQueue is a shared field, so it must be emptied before this object's layers
                // are gathered.
                spriteQueue.Clear();
            }

            for (int layerIndex = 0; layerIndex < layers.Count; layerIndex++)
            {
                SpriteData layer = layers[layerIndex];
                if (layer == null)
                {
                    continue;
                }

                // RY is reassigned for each layer, so the last drawn layer's value stands unless
                // DrawTile sets it again.
                gameObject.RY = (int)HoverY * 32 - layer.BoundBottom;
                List<uint> frames = layer.Frames;
                // A layer's Height serves as its equipment slot, which indexes preorder,
                // itemColord and itemColor.
                uint slot = layer.Height;
                // For idx 1000 in animation 42, frames with id 95 or more move slots 7 and above
                // up by one.
                if (gameObject.idx == 1000 & gameObject.idxs == 42 && frameIds[gameObject.animationCount % frameIds.Length] >= 95u && slot >= 7u)
                {
                    slot++;
                }

                // preorder chooses which frame variant a slot shows. A missing slot, a
                // single-frame layer or an out-of-range choice falls back to variant 0.
                int frameIndex = slot < gameObject.preorder.Length ? gameObject.preorder[(int)slot] : 0;
                if (frames.Count == 1 || frameIndex >= frames.Count)
                {
                    frameIndex = 0;
                }

                SpriteSource source = cachedBitmap?.GetSource(frames[frameIndex]);
                if (source == null)
                {
                    continue;
                }

                uint frameCount = source.FrameCount;
                uint duration = source.Duration;
                string path = layer.Path;
                ID2D1Bitmap bitmap = null;
                // Size is the atlas end minus the offset; OffsetX 10 and AtlasX 74 give width 64.
                int width = (int)(layer.AtlasX - layer.OffsetX);
                int height = (int)(layer.AtlasY - layer.OffsetY);
                // EY is the layer height, but idx 5003 forces 250 and a non-zero EOY overrides
                // both.
                gameObject.EY = height;
                if (gameObject.idx == 5003)
                {
                    gameObject.EY = 250;
                }
                if (gameObject.EOY != 0)
                {
                    gameObject.EY = gameObject.EOY;
                }

                int tintB = -1;
                int tintG = -1;
                int tintR = -1;
                bool hasTint = false;
                // Tint applies only to slots 1 and up that are flagged in itemColord and have a
                // colour entry. Pure white (255,255,255) means untinted and leaves all tint values
                // at -1.
                if (layer.Height >= 1u && gameObject.itemColord != null && (int)slot < gameObject.itemColord.Length && gameObject.itemColord[(int)slot] && gameObject.itemColor != null && gameObject.itemColor.TryGetValue((int)slot, out ItemColorTable itemColor) && itemColor != null)
                {
                    if (itemColor.b != 255 || itemColor.g != 255 || itemColor.r != 255)
                    {
                        tintB = itemColor.b;
                        tintG = itemColor.g;
                        tintR = itemColor.r;
                        hasTint = true;
                    }
                }

                // The key includes tint and colour variant, so each recoloured version is cached
                // on its own. Kind 0 marks a single layer; DrawTile uses kind 1.
                var entryKey = new BatchEntry(0, path, frameCount, duration, (int)layer.OffsetX, (int)layer.OffsetY, width, height, tintB, tintG, tintR, gameObject.colorVariant);
                BitmapCache<BatchEntry> cache = glyphPool;
                if (!cache.TryGet(entryKey, out ID2D1Bitmap cached))
                {
                    // Loaded sheets are kept in bitmapSources even when the load returns null, so
                    // a later lookup reuses that result without loading again.
                    string sheetPath = string.Concat(basePath.Replace(StringTable.GetString113(), StringTable.GetString31()), StringTable.GetString110(), path, StringTable.GetString110(), path, frameCount.ToString(StringTable.jso()), StringTable.jzj());
                    if (!bitmapSources.TryGetValue(sheetPath, out SpriteSheet2 sheet))
                    {
                        sheet = ResourceLoader.LoadStreetMap(sheetPath, 0u);
                        bitmapSources[sheetPath] = sheet;
                    }

                    // The source's Duration selects which image inside the sheet holds this frame.
                    PixelImage image = sheet != null && sheet.HasImage(duration) ? sheet.GetImage(duration) : null;
                    if (image == null)
                    {
                        // A missing image is logged once per sheet path and image index, and only
                        // this layer is skipped.
                        if (LoggedErrors.Add(string.Concat(StringTable.ltr(), sheetPath, StringTable.kdy(), duration.ToString())))
                        {
                            try
                            {
                                Logger.Log(StringTable.lts(), $"{sheetPath}{StringTable.kcb()}{duration}{StringTable.ltt()}", $"{MapName}{StringTable.ltu()}{gameObject.idx}{StringTable.GetString80()}{gameObject.idxs}");
                            }
                            catch { }
                        }
                        continue;
                    }

                    byte[] pixels;
                    // Colour-keyed layers (Id bit 4) are cut with ExtractColorKeyRegion and never
                    // tinted.
                    if ((layer.Id & 4u) == 4u)
                    {
                        pixels = image.ExtractColorKeyRegion((int)layer.OffsetX, (int)layer.OffsetY, width, height);
                    }
                    else
                    {
                        pixels = image.ExtractPixels((int)layer.OffsetX, (int)layer.OffsetY, width, height);
                        if (pixels == null || pixels.Length == 0)
                        {
                            // An empty extraction returns from the whole method, so later layers,
                            // the batch draw and QueueObjectSpritesAsync are all left out for this
                            // call.
                            return;
                        }

                        if (hasTint)
                        {
                            pixels = SwizzlePixels(pixels, width, height, (byte)tintB, (byte)tintG, (byte)tintR);
                        }
                    }

                    // Pairs run in sequence, so a later pair can match colours an earlier pair
                    // produced.
                    if (gameObject.colorVariant > 0 && colorReplacements.TryGetValue(gameObject.colorVariant, out var replacements))
                    {
                        foreach (var (oldColor, newColor) in replacements)
                        {
                            pixels = ReplaceColor(pixels, width, height, oldColor, newColor, 15);
                        }
                    }

                    // The buffer must hold at least width×height×4 bytes (64×32 needs 8192),
                    // matching the stride of width×4 passed to CreateBitmap.
                    if (pixels != null && width > 0 && height > 0 && pixels.Length >= width * height * 4)
                    {
                        unsafe
                        {
                            // fixed pins the array so its address stays valid for the length of
                            // the CreateBitmap call.
                            fixed (byte* data = pixels)
                            {
                                ID2D1Bitmap created = RenderTarget.CreateBitmap(new SizeI(width, height), (IntPtr)data, (uint)(width * 4), properties);
                                cache.Add(entryKey, created);
                                bitmap = created;
                            }
                        }
                    }
                }
                else
                {
                    // A cache hit holding null skips the layer.
                    if (cached == null)
                    {
                        continue;
                    }
                    bitmap = cached;
                }

                if (animations.Count == 0)
                {
                    return;
                }

                if (gameObject.idxs < 0 || gameObject.idxs >= animations.Count)
                {
                    gameObject.idxs = gameObject.defaultAni;
                    return;
                }

                if (gameObject.idx == 602)
                {
                    // Objects with idx 602 get SortY 999.
                    gameObject.SortY = 999;
                }

                if (bitmap != null)
                {
                    if (batched)
                    {
                        spriteQueue.Add((bitmap, layer, source));
                    }
                    else
                    {
                        Sprite sprite = SpritePool.Rent();
                        sprite.ResetWithOwner(gameObject.DX, gameObject.DY, gameObject.DX, gameObject.DY, path, layer, source, bitmap, gameObject);
                        activeItems.Add(sprite);
                    }
                }

                // drawn is set for every layer that gets this far, even when no bitmap was made
                // for it.
                drawn = true;
            }

            // Batched layers become a single sprite only if at least one bitmap was queued.
            if (batched && spriteQueue.Count > 0)
            {
                DrawTile(gameObject, (uint)spriteIndex, frameId);
            }

            if (!drawn)
            {
                return;
            }

            // The object is passed to TryRemoveAsync only after at least one layer was processed.
            // TryRemoveAsync's state machine is lost (OverlayForm.ItemDrop.cs, under LOST_PARTS); its work is
            // QueueObjectSpritesAsync's, the one body of its shape (a GameObject in, a Task<bool> out).
            await QueueObjectSpritesAsync(gameObject);
        }

        /// <summary>
        /// The image set that holds a sprite index: happycity objects look in the secondary sets
        /// (5 to 8), others in the primary ones (1 to 4); the first set with the index wins. Null
        /// when none has it.
        /// </summary>
        public static AudioBank PickImageSet(int spriteIndex, bool happycity)
        {
            OverlayForm form = Instance();
            // Sets are searched in array order, so the lower-numbered set wins when two hold the
            // index.
            AudioBank[] banks = happycity
                ? new[] { form.imageSet5, form.imageSet6, form.imageSet7, form.imageSet8 }
                : new[] { form.imageSet1, form.imageSet2, form.imageSet3, form.imageSet4 };
            foreach (AudioBank bank in banks)
            {
                if (bank != null && bank.Contains((uint)spriteIndex))
                {
                    return bank;
                }
            }
            return null;
        }

        /// <summary>
        /// Draws the layers queued in spriteQueue into one bitmap and queues that as the object's
        /// single sprite. The bitmap spans the layers' union, so each layer keeps its place from the
        /// object's anchor, and it is kept per object in entityCache under BuildSpriteKey (the
        /// object's sprite, animation, frame and colour variant); ReleaseEntry drops them.
        /// </summary>
        private void DrawTile(GameObject gameObject, uint spriteIndex, uint frameId)
        {
            // Union of the queued layers' rectangles, using BoundLeft and BoundBottom as the
            // top-left corner. A 20×30 layer at (0,10) and a 10×10 layer at (5,0) give left 0, top
            // 0, right 20, bottom 40, so the bitmap is 20×40.
            int left = int.MaxValue;
            int top = int.MaxValue;
            int right = int.MinValue;
            int bottom = int.MinValue;
            foreach (var (bmp, geo, _) in spriteQueue)
            {
                Vortice.Mathematics.Size size = bmp.Size;
                left = Math.Min(left, geo.BoundLeft);
                top = Math.Min(top, geo.BoundBottom);
                right = Math.Max(right, geo.BoundLeft + (int)size.Width);
                bottom = Math.Max(bottom, geo.BoundBottom + (int)size.Height);
            }
            // Each object gets its own cache of up to 64 composites, keyed by object number.
            BitmapCache<BatchEntry> cache = entityCache.GetOrAdd(gameObject.no, _ => new BitmapCache<BatchEntry>(64));
            var key = new BatchEntry(1, BuildSpriteKey(gameObject, frameId), spriteIndex, frameId, left, top, right - left, bottom - top, -1, -1, -1, gameObject.colorVariant);
            if (!cache.TryGet(key, out ID2D1Bitmap bitmap))
            {
                // The composite is drawn offscreen on a render target compatible with the main
                // one; its Bitmap is taken after EndDraw and kept in the cache.
                using (ID2D1BitmapRenderTarget target = RenderTarget.CreateCompatibleRenderTarget(new Vortice.Mathematics.Size(right - left, bottom - top), null, null, CompatibleRenderTargetOptions.None))
                {
                    target.BeginDraw();
                    // A transparent clear leaves pixels that no layer covers see-through.
                    target.Clear(new Vortice.Mathematics.Color4(0f, 0f, 0f, 0f));
                    foreach (var (bmp, geo, _) in spriteQueue)
                    {
                        Vortice.Mathematics.Size size = bmp.Size;
                        // Each layer is drawn whole at its offset from the union origin, at full
                        // opacity with linear interpolation.
                        target.DrawBitmap(bmp, new Vortice.Mathematics.Rect(geo.BoundLeft - left, geo.BoundBottom - top, size.Width, size.Height), 1f, BitmapInterpolationMode.Linear, new Vortice.Mathematics.Rect(0f, 0f, size.Width, size.Height));
                    }
                    target.EndDraw();
                    bitmap = target.Bitmap;
                }
                cache.Add(key, bitmap);
            }
            // The merged sprite takes its path, slot, name and source from the first queued layer.
            var (_, first, source) = spriteQueue[0];
            // The layout carries the union as the sprite's bounds and size (AtlasX/AtlasY with no
            // offset), so DrawSprites places and cuts the combined bitmap like a single layer.
            SpriteData layout = new SpriteData(frameId, first.Height, first.Name, first.Tag, first.Path, 0u, 0u, (uint)(right - left), (uint)(bottom - top), 0u, 0u, left, top, first.BoundTop, 0u, spriteIndex, new List<uint> { frameId });
            // RY is set from the union's top so placement matches the merged bitmap.
            gameObject.RY = (int)HoverY * 32 - layout.BoundBottom;
            Sprite sprite = SpritePool.Rent();
            sprite.ResetWithOwner(gameObject.DX, gameObject.DY, gameObject.DX, gameObject.DY, first.Path, layout, source, bitmap, gameObject);
            activeItems.Add(sprite);
        }

        /// <summary>Logs the failure of an object's frame task (see UpdateGameObjects).</summary>
        private void LogFaults(AggregateException exception, GameObject gameObject, string senderName)
        {
            try
            {
                // Logs the first inner exception when there is one, otherwise the exception
                // itself, with the map name and object number as context.
                Logger.Log(senderName, exception?.InnerException ?? exception, MapName + StringTable.ObjectFaultContext() + gameObject?.no);
            }
            catch { }
        }

        /// <summary>
        /// Fetches a JSON status document with a 5-second timeout and returns a flag and a version
        /// string. Any failure (network, timeout, bad JSON, a missing or wrongly typed property)
        /// yields false with a fallback string.
        /// </summary>
        public static async Task<(bool Result, string Version)> FetchStatusAsync()
        {
            try
            {
                // A fresh HttpClient is made and disposed on each call.
                using var hsv = new HttpClient();
                hsv.Timeout = TimeSpan.FromSeconds(5);

                var hsw = await hsv.GetStringAsync(AppPaths.GetStatusCheckUrl());

                using var hsx = JsonDocument.Parse(hsw);
                var hsy = hsx.RootElement;

                var exists = hsy.GetProperty(StringTable.ltv()).GetBoolean();
                // A JSON null version is replaced by a fixed fallback string.
                var version = hsy.GetProperty(StringTable.GetString255()).GetString() ?? StringTable.ltw();

                return (exists, version);
            }
            catch
            {
                return (false, StringTable.GetString31());
            }
        }
    }
}
