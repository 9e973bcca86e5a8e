namespace Overlay {
    using App.Common;
    using App.Strings;
    using App.Ui;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using Vortice.Direct2D1;
    using Vortice.DirectWrite;
    using Vortice.DXGI;
    using Vortice.Mathematics;
    using Vortice.WIC;
    using Color = System.Drawing.Color;
    using Point = System.Drawing.Point;
    using Rectangle = System.Drawing.Rectangle;
    public partial class OverlayForm : Form {
    [DllImport("user32", EntryPoint = "GetAsyncKeyState")]
    public static extern ushort GetAsyncKeyState(int vKey);
    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);
    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll")]
    private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);
    [DllImport("shcore.dll")]
    private static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);
    [DllImport("kernel32")]
    public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
    [DllImport("kernel32")]
    public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, 
                                 string filePath);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool GetMonitorInfoW(IntPtr hMonitor, ref MonitorInfo lpmi);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wp, ref Point lp);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
    [DllImport("user32.dll")]
    private static extern bool GetScrollInfo(IntPtr hwnd, int nBar, ref ScrollOverlay.ScrollInfo lpsi);
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern bool Shell_NotifyIcon(int dwMessage, ref NotifyIconData lpData);
    [DllImport("user32.dll")]
    internal static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);
    [DllImport("user32.dll")]
    internal static extern bool UnhookWindowsHookEx(IntPtr hhk);
    [DllImport("user32.dll")]
    internal static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
    [DllImport("user32.dll")]
    internal static extern short GetKeyState(int nVirtKey);
    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(IntPtr hwnd, out WindowRect lpRect);
    [DllImport("user32.dll")]
    private static extern IntPtr SetThreadDpiAwarenessContext(IntPtr dpiContext);
    private void DrawOverlayLabels() {
        if (RenderTarget == null) {
            return;
        }
        if (pendingMessages.IsEmpty) {
            return;
        }
        var now = Environment.TickCount64;
        foreach (var kvp in pendingMessages) {
            var id = kvp.Key;
            var (image, expireTick) = kvp.Value;
            // Expiry is handled while drawing: the entry and its bitmap are dropped on the first
            // frame after the deadline.
            if (now > expireTick) {
                pendingMessages.TryRemove(id, out _);
                (string b64, ID2D1Bitmap? bmp, int w, int h) expired;
                if (bitmapRecords.TryGetValue(id, out expired)) {
                    try {
                        expired.bmp?.Dispose();
                    } catch {
                    }

                    bitmapRecords.Remove(id);
                }
            } else {
                // An id with no matching game object is skipped but kept, so its bubble returns if
                // the object appears again before expiry.
                if (!GameObjectMap().TryGetValue(id, out var obj) || obj == null) {
                    continue;
                }
                (string b64, ID2D1Bitmap? bmp, int w, int h) record;
                // The bitmap is rebuilt only when the text for this id changed. Otherwise the
                // decoded bitmap is reused each frame.
                if (!bitmapRecords.TryGetValue(id, out record) || record.b64 != image) {
                    // On a failed lookup the record is default, so bmp is null and nothing is
                    // disposed.
                    if (record.bmp != null) {
                        try {
                            record.bmp.Dispose();
                        } catch {
                        }
                    }

                    var (decoded, decodedWidth, decodedHeight) = DecodeBase64Bitmap(image);
                    record = (image, decoded, decodedWidth, decodedHeight);
                    bitmapRecords[id] = record;
                }
 
                // A failed decode is stored as a null bitmap with zero size. It is skipped here
                // and not retried until the text changes.
                if (record.bmp == null || record.w <= 0 || record.h <= 0) {
                    continue;
                }
                // Scales down only, never up, so the longer side ends at most 128 px. A 256x64
                // image gets scale 0.5 and draws at 128x32; a 40x20 image stays 40x20.
                var scale = Math.Min(1.0f, Math.Min(128f / record.w, 128f / record.h));
                // The Max(1, ...) keeps a very thin image from truncating to a zero-width or
                // zero-height destination.
                var width = Math.Max(1, (int)(record.w * scale));
                var height = Math.Max(1, (int)(record.h * scale));
                var lift = obj.type == StringTable.GetString69() ? 30 : 0;
                var centerX = obj.DX * 64 + obj.PX + (obj.hX ? 32 : 0);
                var baseY = (obj.DY - 1) * 32 + obj.PY - 100 - obj.EY / 2 + lift + 70;
                // The bubble pads the image by 4 px on every side and sits wholly above baseY,
                // centred on centerX.
                var bubble = new Rectangle(centerX - width / 2 - 4, baseY - height - 8, width + 8, height + 8);
                var remaining = expireTick - now;
                // Fully opaque until the last second, then linear. With 400 ms left, fade is 0.4.
                var fade = remaining > 1000 ? 1f : remaining / 1000f;
                // The click point is in window pixels while the bubble is in drawing coordinates.
                // Both corners go through the current transform so the hit test compares like with
                // like.
                var transform = RenderTarget.Transform;
                var topLeft = System.Numerics.Vector2.Transform(new System.Numerics.Vector2(bubble.X + 4, bubble.Y + 4), 
                                                               transform);
                var bottomRight = System.Numerics.Vector2.Transform(
                    new System.Numerics.Vector2(bubble.X + 4 + width, bubble.Y + 4 + height), transform);
                var hot = lastClickX >= topLeft.X && lastClickX <= bottomRight.X && lastClickY >= topLeft.Y && lastClickY <= bottomRight.Y;
                var highlight = hot ? 0.9f : 0.55f;
                // Without a click it is 200 * 0.55 = 110; with a click it is 200 * 0.9 = 180, both
                // scaled by fade.
                var alpha = (byte)(200.0f * highlight * fade);
                var opacity = highlight * fade;
                try {
                    var background = ToColor4(0, 0, 0, alpha);
                    if (chatBackgroundBrush == null) {
                        chatBackgroundBrush = RenderTarget.CreateSolidColorBrush(background);
                    } else {
                        chatBackgroundBrush.Color = background;
                    }

                    // The rounded bubble and its pointer share one brush, so they fade and
                    // highlight together.
                    FillRoundedRect(RenderTarget, chatBackgroundBrush, bubble, 8, d2dFactory);
                    DrawPointer(bubble.X + bubble.Width / 2, bubble.Y + bubble.Height, chatBackgroundBrush);
                    var dst = new Rect(bubble.X + 4, bubble.Y + 4, width, height);
                    var src = new Rect(0, 0, record.w, record.h);
                    RenderTarget.DrawBitmap(record.bmp, dst, opacity, BitmapInterpolationMode.Linear, src);
                } catch {
                }
            }
        }

        if (bitmapRecords.Count <= 0) {
            return;
        }
        // Second pass frees bitmaps whose message is gone, including ones taken out by
        // RemoveMessage. The list is filled first because the dictionary cannot be changed while
        // its keys are enumerated.
        List<long>? staleKeys = null;
        foreach (var key in bitmapRecords.Keys) {
            if (pendingMessages.ContainsKey(key)) {
                continue;
            }
            (staleKeys ??= new List<long>()).Add(key);
        }

        if (staleKeys == null) {
            return;
        }
        foreach (var key in staleKeys) {
            (string b64, ID2D1Bitmap? bmp, int w, int h) stale;
            if (bitmapRecords.TryGetValue(key, out stale)) {
                try {
                    stale.bmp?.Dispose();
                } catch {
                }
            }

            bitmapRecords.Remove(key);
        }
    }
    private void DisposeOverlayBitmaps() {
        if (bitmapRecords.Count == 0) {
            return;
        }
        foreach (var (_, bmp, _, _) in bitmapRecords.Values) {
            try {
                bmp?.Dispose();
            } catch {
            }
        }

        bitmapRecords.Clear();
    }
    /// <summary>
    /// Produces a Direct2D bitmap owned by the caller. Returns (null, 0, 0) on any failure,
    /// including bad base64 or an unreadable image.
    /// </summary>
    private (ID2D1Bitmap? bmp, int w, int h) DecodeBase64Bitmap(string b64) {
        try {
            var bytes = Convert.FromBase64String(b64);
            using (var stream = new MemoryStream(bytes)) {
                using (var source = new Bitmap(stream)) {
                    var w = source.Width;
                    var h = source.Height;
                    // Redrawing into a 32bpp premultiplied ARGB bitmap gives the byte layout that
                    // B8G8R8A8 premultiplied expects, whatever the source format was.
                    using var converted = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                    using (var g = Graphics.FromImage(converted)) {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.DrawImage(source, 0, 0, w, h);
                    }

                    var bmpRect = new Rectangle(0, 0, w, h);
                    var bmpData = converted.LockBits(bmpRect, ImageLockMode.ReadOnly,
                                                     System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                    // This copy assumes the locked stride equals w * 4, which holds for 32 bits
                    // per pixel.
                    var raw = new byte[w * 4 * h];
                    try {
                        Marshal.Copy(bmpData.Scan0, raw, 0, raw.Length);
                    } finally {
                        converted.UnlockBits(bmpData);
                    }

                    var pf = new Vortice.DCommon.PixelFormat(Format.B8G8R8A8_UNorm,
                                                             Vortice.DCommon.AlphaMode.Premultiplied);
                    var props = new BitmapProperties(pf, 96, 96);
                    ID2D1Bitmap result;
                    unsafe {
                        // &raw[0] throws on an empty array. The outer catch turns that into the
                        // failure result.
                        fixed (byte* ptr = &raw[0]) {
                            result = RenderTarget.CreateBitmap(new SizeI(w, h), (nint)ptr, (uint)(w * 4), props);
                        }
                    }

                    // The size is reported only when a bitmap exists, so callers can test w and h
                    // alone.
                    return result == null ? ((ID2D1Bitmap?)null, 0, 0) : (result, w, h);
                }
            }
        } catch (Exception ex) {
            Logger.LogException(StringTable.GetString237(), ex, null);
            return ((ID2D1Bitmap?)null, 0, 0);
        }
    }
    /// <summary>
    /// Misses are cached as null, so a missing or broken file is reported once and not looked up
    /// again. A pixel format that cannot be converted is not cached and is retried on each call.
    /// </summary>
    private ID2D1Bitmap? LoadBitmapFromFile(ID2D1RenderTarget renderTarget, IWICImagingFactory factory, string path) {
        {
            ID2D1Bitmap cached;
            if (bitmapCache2.TryGet(path, out cached)) {
                return cached;
            }

            var fullPath = Path.GetFullPath(path);
            if (!File.Exists(fullPath)) {
                Console.WriteLine(StringTable.GetString238() + fullPath);
                bitmapCache2.Add(path, null);
                return null;
            }

            try {
                // CacheOnDemand reads the file lazily, which is why the decoder stays open until
                // the bitmap is created.
                using (var decoder = factory.CreateDecoderFromFileName(fullPath, FileAccess.Read, DecodeOptions.CacheOnDemand)) {
                    using (var frame = decoder.GetFrame(0)) {
                        using (var converter = factory.CreateFormatConverter()) {
                            if (!converter.CanConvert(frame.PixelFormat, Vortice.WIC.PixelFormat.Format32bppPBGRA)) {
                                Console.WriteLine($"{StringTable.GetString239()}{frame.PixelFormat}");
                                return null;
                            }

                            converter.Initialize(frame, Vortice.WIC.PixelFormat.Format32bppPBGRA);
                            var bitmap = renderTarget.CreateBitmapFromWicBitmap(converter);
                            if (bitmap == null || bitmap.NativePointer == IntPtr.Zero) {
                                Console.WriteLine(StringTable.GetString240());
                                return null;
                            }

                            bitmapCache2.Add(path, bitmap);
                            return bitmap;
                        }
                    }
                }
            } catch (Exception ex) {
                Console.WriteLine(
                    $"{StringTable.GetString241()}{ex.Message}{StringTable.GetString72()}{ex.StackTrace}");
                bitmapCache2.Add(path, null);
                return null;
            }
        }
    }
    private ID2D1Bitmap? LoadEmbeddedBitmap(ID2D1RenderTarget renderTarget, IWICImagingFactory factory, string path) {
        try {
            var assembly = Assembly.GetExecutingAssembly();
            // Resource names use dots in place of path separators, so the path is changed the same
            // way before matching by suffix.
            var resourceSuffix = StringTable.GetString242() + path.Replace('\\', '.').Replace('/', '.');
            if (!resourceNameMap.TryGetValue(path, out var resourceName)) {
                resourceName = null;
                foreach (var name in assembly.GetManifestResourceNames()) {
                    if (name.EndsWith(resourceSuffix, StringComparison.OrdinalIgnoreCase) ||
                        name.EndsWith(path.Replace('\\', '.').Replace('/', '.'), StringComparison.OrdinalIgnoreCase)) {
                        resourceName = name;

                        break;
                    }
                }

                // Not-found is cached as null, so the manifest is scanned only once per path.
                resourceNameMap[path] = resourceName;
            }

            if (resourceName == null) {
                Console.WriteLine(StringTable.GetString243() + path);
                return null;
            }

            byte[] data;
            using (var stream = assembly.GetManifestResourceStream(resourceName)) {
                if (stream == null) {
                    return null;
                }

                data = new byte[stream.Length];
                int offset = 0, read;
                // Read may return fewer bytes than asked for, so it loops until the buffer is full
                // or the stream ends.
                while (offset < data.Length && (read = stream.Read(data, offset, data.Length - offset)) > 0) {
                    offset += read;
                }
            }

            return DecodeBitmap(renderTarget, factory, data);
        } catch (Exception ex) {
            Console.WriteLine(StringTable.GetString244() + path + StringTable.GetString245() + ex.Message);
            return null;
        }
    }
    private static ID2D1Bitmap? DecodeBitmap(ID2D1RenderTarget renderTarget, IWICImagingFactory factory, byte[] data) {
        using (var stream = factory.CreateStream()) {
            stream.Initialize(data);
            // CacheOnLoad decodes everything up front, so nothing depends on the stream after this
            // block ends.
            using (var decoder = factory.CreateDecoderFromStream(stream, Guid.Empty, DecodeOptions.CacheOnLoad)) {
                using (var frame = decoder.GetFrame(0)) {
                    using (var converter = factory.CreateFormatConverter()) {
                        if (!converter.CanConvert(frame.PixelFormat, Vortice.WIC.PixelFormat.Format32bppPBGRA)) {
                            return null;
                        }

                        converter.Initialize(frame, Vortice.WIC.PixelFormat.Format32bppPBGRA);
                        var bitmap = renderTarget.CreateBitmapFromWicBitmap(converter);
                        return bitmap != null && bitmap.NativePointer != IntPtr.Zero ? bitmap : null;
                    }
                }
            }
        }
    }
    private ID2D1PathGeometry? pathGeometry;
    private ID2D1Bitmap?[]? frameBitmaps;
    private ID2D1RenderTarget? frameTarget;
    private readonly Dictionary<string, string?> resourceNameMap = new();
    private ID2D1Bitmap? GetNumberBitmap(int number) {
        if (number is < 1 or > 10) {
            return null;
        }

        // Bitmaps belong to the render target that created them. If the target changes they are
        // released and all ten are loaded again.
        if (frameBitmaps == null || !ReferenceEquals(frameTarget, RenderTarget)) {
            ReleaseNumberBitmaps();
            // The array has 11 slots so that numbers 1 through 10 index it directly. Slot 0 stays
            // null.
            frameBitmaps = new ID2D1Bitmap?[11];
            for (var index = 1; index <= 10; index++) {
                var target = RenderTarget;
                var factory = wicFactory;
                // The embedded resource is tried first, then the file of the same name on disk.
                // Either may give null, which is stored and returned as is.
                var bitmap = LoadEmbeddedBitmap(target, factory, $"{StringTable.GetString246()}{index}{StringTable.GetString247()}") ??
                          LoadBitmapFromPath(target, factory, $"{StringTable.GetString246()}{index}{StringTable.GetString247()}");
                var loaded = bitmap;
                frameBitmaps[index] = loaded;
            }

            frameTarget = RenderTarget;
        }

        return frameBitmaps[number];
    }
    private static ID2D1Bitmap? LoadBitmapFromPath(ID2D1RenderTarget renderTarget, IWICImagingFactory factory, string path) {
        try {
            var fullPath = Path.GetFullPath(path);
            if (!File.Exists(fullPath)) {
                Console.WriteLine(StringTable.GetString248() + fullPath);
                return null;
            }

            var bytes = File.ReadAllBytes(fullPath);
            return DecodeBitmap(renderTarget, factory, bytes);
        } catch (Exception ex) {
            Console.WriteLine(StringTable.GetString249() + path + StringTable.GetString245() + ex.Message);
            return null;
        }
    }
    private void ReleaseNumberBitmaps() {
        if (frameBitmaps == null) {
            return;
        }

        for (var index = 0; index < frameBitmaps.Length; index++) {
            try {
                frameBitmaps[index]?.Dispose();
            } catch {
            }

            frameBitmaps[index] = null;
        }

        frameBitmaps = null;
        frameTarget = null;
    }
    public static void FillRoundedRect(
        ID2D1RenderTarget target, ID2D1Brush brush, Rectangle rect, int radius, ID2D1Factory factory) {
        if (target == null) {
            throw new ArgumentNullException(StringTable.GetString250());
        }

        if (brush == null) {
            throw new ArgumentNullException(StringTable.GetString251());
        }

        if (factory == null) {
            throw new ArgumentNullException(StringTable.GetString252());
        }

        var renderTarget = target;
        var rounded = new RoundedRectangle {
            Rect = new Rect(rect.Left, rect.Top, rect.Width, rect.Height),
            RadiusX = radius,
            RadiusY = radius
        };
        renderTarget.FillRoundedRectangle(rounded, brush);
    }
    private void DrawPointer(int x, int y, ID2D1Brush brush) {
        if (pathGeometry == null) {
            pathGeometry = d2dFactory.CreatePathGeometry();
            using (var sink = pathGeometry.Open()) {
                sink.BeginFigure(new System.Numerics.Vector2(-10, 0), FigureBegin.Filled);
                sink.AddLine(new System.Numerics.Vector2(10, 0));
                sink.AddLine(new System.Numerics.Vector2(0, 8));
                sink.EndFigure(FigureEnd.Closed);
                sink.Close();
            }
        }

        var saved = RenderTarget.Transform;
        // The pointer is a 20 px wide, 8 px tall triangle built once around the origin and moved
        // here, its tip pointing down from the bubble's lower edge.
        RenderTarget.Transform = System.Numerics.Matrix3x2.CreateTranslation(x, y) * saved;
        RenderTarget.FillGeometry(pathGeometry, brush);
        // The transform is restored so later drawing and hit tests are not shifted.
        RenderTarget.Transform = saved;
    }
    private (string txt, float width, float height) MeasureText(string str, IDWriteTextFormat txt) {
        if (TextSizeCache.TryGetValue(str, out var cache)) {
            return cache;
        }

        // The layout box is 230 wide. Text taller than 64 is trimmed to 90 % of its length each
        // round and given the suffix until it fits: 100 chars tries 90, 81, 72, and so on.
        using (var layout = dwriteFactory.CreateTextLayout(str, txt, 230, 200)) {
            var metrics = layout.Metrics;
            var text = str;
            if (metrics.Height > 64) {
                var length = str.Length;
                // If nothing fits before one character remains, the full text is kept and its
                // measured size is used.
                while (length > 1) {
                    length = (int)(length * 0.9);
                    var candidate = str.Substring(0, length) + StringTable.GetString253();
                    using (var trial = dwriteFactory.CreateTextLayout(candidate, txt, 230, 200)) {
                        if (trial.Metrics.Height <= 64) {
                            text = candidate;
                            break;
                        }
                    }
                }

                using (var finalLayout = dwriteFactory.CreateTextLayout(text, txt, 230, 200)) {
                    metrics = finalLayout.Metrics;
                }
            }

            // The cache is emptied once it passes 256 entries, which bounds memory without
            // tracking use.
            if (TextSizeCache.Count > 256) {
                TextSizeCache.Clear();
            }

            var result = (text, metrics.Width, metrics.Height);
            // The cache key is the input text only, so the same string with another text format
            // returns the first result.
            TextSizeCache[str] = result;
            return result;
        }
    }
    public void AddMessage(long id, string b64) {
        if (string.IsNullOrEmpty(b64)) {
            return;
        }

        // Each message lives 30 seconds from its last add. Adding with an existing id replaces the
        // text and restarts the timer.
        pendingMessages[id] = (b64, Environment.TickCount64 + 30000);
        MarkRedrawPending();
    }
    public void RemoveMessage(long id) {
        pendingMessages.TryRemove(id, out _);
        MarkRedrawPending();
    }
    public void SetStatusText(string? text) {
        activeProfile = text ?? StringTable.GetString31();
        MarkRedrawPending();
    }
    /// <summary>
    /// Suppressed while pinned, or for a short window after Suppress or RefreshVisibility.
    /// </summary>
    private bool IsSuppressed2 => isDragging || Environment.TickCount64 < dragStartTicks;
    public void Suppress(int ms = 800) {
        dragStartTicks = Environment.TickCount64 + ms;
    }
    public void PinWindow() {
        isDragging = true;
    }
    public void EndDrag() {
        isDragging = false;
    }
    public void RefreshVisibility() {
        if (isDragging) {
            dragStartTicks = Environment.TickCount64 + 1000;
            try {
                if (WindowState != FormWindowState.Minimized) {
                    // 7 is SW_SHOWMINNOACTIVE: the window is minimised without taking focus.
                    ShowWindow(Handle, 7);
                }
            } catch {
            }

            try {
                // Pinning ends on a later message-loop pass, after this call has returned. If
                // posting fails, pinning is cleared at once so the window does not stay locked.
                BeginInvoke(new System.Windows.Forms.MethodInvoker(EndDrag));
            } catch {
                isDragging = false;
            }
        } else if (WindowState == FormWindowState.Minimized || !isActive) {
            dragStartTicks = Environment.TickCount64 + 1000;
            try {
                if (WindowState != FormWindowState.Minimized) {
                    ShowWindow(Handle, 7);
                }
            } catch {
            }
        }

        DisposeTip();
    }
    // The status tip, the popup it is anchored to, and the game windows it may be anchored to.
    private static StatusOverlayForm keyboardHook;
    private static Form anchorForm;
    private static Form sidebarForm;
    private static Form dialogForm;
    private static Form panelForm;
    private static Form toolForm;
    private static Form menuForm;
    // The windows other parts reach through the static getters below. Each getter makes its window
    // on first use, or again after it was disposed, and hands the same instance to every caller.
    // The five game windows are kept in the fields FindVisiblePopup looks at.
    private static Dialogs.JobMenuForm achievementForm;
    private static App.Ui.LoadoutForm battleForm;
    private static Dialogs.ItemBoardForm chatLogForm;
    private static App.Ui.SlotEditorForm eventForm;
    private static Dialogs.SlotAssignForm filterForm;
    private static Dialogs.AwardDetailForm inventoryForm;
    private static Dialogs.PhrasePicker itemLogForm;
    private static Dialogs.MapForm settingsPanel;
    private static Dialogs.StatusForm optionsPanel;
    private static Dialogs.LeaderboardView overlayPanel;
    private static App.Common.InventoryForm settingsForm;
    private static Dialogs.ResellForm tradeForm;
    private static Dialogs.ChatForm helpForm;
    private static Dialogs.OptionsForm2 toolbarPanel;
    private static App.Ui.HistorySearchForm supportForm;
    private static Dialogs.CharacterStatusForm questForm;
    private static App.Ui.BrowserForm channelForm;
    private static App.Ui.AvatarSelectForm profilePanel;
    private static App.Ui.NumberEntryForm craftForm;
    private static App.Common.ShortcutForm mapForm;
    private static Dialogs.SalesForm statusPanel;
    private static App.Ui.ReminderForm chatModel;
    private static Dialogs.NoticeForm noticeModel;
    private static Dialogs.PlayerListForm skillForm;
    private static Dialogs.RecordListForm listPanel;
    private static Dialogs.SlotNameDialog arenaForm;

    private static T GetOrCreate<T>(ref T form) where T : Form, new() {
        if (form == null || form.IsDisposed) {
            form = new T();
        }
        return form;
    }
    private static T GetOrCreateGame<T>(ref Form form) where T : Form, new() {
        if (!(form is T) || form.IsDisposed) {
            form = new T();
        }
        return (T)form;
    }
    public static Dialogs.JobMenuForm GetAchievementForm() => GetOrCreate(ref achievementForm);
    public static App.Ui.LoadoutForm GetBattleForm() => GetOrCreate(ref battleForm);
    public static Dialogs.ItemBoardForm GetChatLogForm() => GetOrCreate(ref chatLogForm);
    public static App.Ui.SlotEditorForm GetEventForm() => GetOrCreate(ref eventForm);
    public static Dialogs.SlotAssignForm GetFilterForm() => GetOrCreate(ref filterForm);
    public static Dialogs.AwardDetailForm GetInventoryForm() => GetOrCreate(ref inventoryForm);
    public static Dialogs.PhrasePicker GetItemLogForm() => GetOrCreate(ref itemLogForm);
    public static Dialogs.MapForm GetMonsterForm() => GetOrCreate(ref settingsPanel);
    public static Dialogs.StatusForm GetOptionsPanel() => GetOrCreate(ref optionsPanel);
    /// <summary>The status window if one is open, without making one.</summary>
    public static Dialogs.StatusForm PeekOptionsPanel() => optionsPanel != null && !optionsPanel.IsDisposed ? optionsPanel : null;
    public static Dialogs.LeaderboardView GetOverlayPanel() => GetOrCreate(ref overlayPanel);
    /// <summary>The shop is the shop tab of the same window.</summary>
    public static Dialogs.LeaderboardView GetShopForm() => GetOverlayPanel();
    public static App.Common.InventoryForm GetSettingsForm() => GetOrCreate(ref settingsForm);
    public static Dialogs.ResellForm GetTradeForm() => GetOrCreate(ref tradeForm);
    public static Dialogs.ChatForm GetHelpForm() => GetOrCreate(ref helpForm);
    public static Dialogs.ChatForm GetMailForm() => GetHelpForm();
    public static Dialogs.OptionsForm2 GetToolbarPanel() => GetOrCreate(ref toolbarPanel);
    public static App.Ui.HistorySearchForm GetSupportForm() => GetOrCreate(ref supportForm);
    public static Dialogs.CharacterStatusForm GetQuestForm() => GetOrCreate(ref questForm);
    public static App.Ui.BrowserForm GetChannelForm() => GetOrCreate(ref channelForm);
    public static App.Ui.AvatarSelectForm GetProfilePanel() => GetOrCreate(ref profilePanel);
    public static App.Ui.NumberEntryForm GetCraftForm() => GetOrCreate(ref craftForm);
    public static App.Common.ShortcutForm GetMapForm() => GetOrCreate(ref mapForm);
    public static Dialogs.SalesForm GetStatusPanel() => GetOrCreate(ref statusPanel);
    public static App.Ui.ReminderForm GetChatModel() => GetOrCreate(ref chatModel);
    public static Dialogs.NoticeForm GetNoticeModel() => GetOrCreate(ref noticeModel);
    public static Dialogs.PlayerListForm GetSkillForm() => GetOrCreate(ref skillForm);
    public static Dialogs.RecordListForm GetListPanel() => GetOrCreate(ref listPanel);
    /// <summary>The slot-naming dialog: hidden on close, so one instance is kept like the others.</summary>
    public static Dialogs.SlotNameDialog GetArenaForm() => GetOrCreate(ref arenaForm);
    public static Dialogs.CountdownForm GetStatsForm() => GetOrCreateGame<Dialogs.CountdownForm>(ref sidebarForm);
    public static App.Ui.MinigameForm GetPartyForm() => GetOrCreateGame<App.Ui.MinigameForm>(ref dialogForm);
    public static App.Ui.MatchGameForm GetGuildForm() => GetOrCreateGame<App.Ui.MatchGameForm>(ref panelForm);
    public static App.Ui.MatchGameForm GetRankingForm() => GetOrCreateGame<App.Ui.MatchGameForm>(ref toolForm);
    public static App.Ui.FishingForm GetPetForm() => GetOrCreateGame<App.Ui.FishingForm>(ref menuForm);
    /// <summary>Opens the leaderboard window over the others.</summary>
    public static void ShowOverlayPanel() {
        RestoreWindow(GetOverlayPanel());
    }

    /// <summary>
    /// The game-item windows by key. Each removes itself when it closes (FormClosedRemover).
    /// </summary>
    public static Dictionary<string, DeckPanel> GameItemWindows = new Dictionary<string, DeckPanel>();
    /// <summary>
    /// Shows the window of an item's slots. A window already open under the key takes the new items
    /// instead of a second window being made.
    /// </summary>
    public static void OpenGameItemWindow(string key, string caption, Dictionary<int, Quavarex.GameItem> items, int count, string itemId) {
        if (GameItemWindows.TryGetValue(key, out DeckPanel open) && open != null && !open.IsDisposed) {
            open.ShowItems(items);
            RestoreWindow(open);
            return;
        }
        DeckPanel deck = new DeckPanel(key, itemId, caption, items, count);
        FormClosedRemover remover = new FormClosedRemover { Key = key };
        deck.FormClosed += remover.OnFormClosed;
        GameItemWindows[key] = deck;
        deck.Show(Current);
    }
    /// <summary>Closes the windows opened by the item with this id.</summary>
    public static void CloseGameItemWindow(string itemId) {
        foreach (DeckPanel deck in new List<DeckPanel>(GameItemWindows.Values)) {
            if (deck != null && !deck.IsDisposed && deck.ItemId == itemId) {
                deck.Close();
            }
        }
    }
    public static void CloseGameItemWindows() {
        foreach (DeckPanel deck in new List<DeckPanel>(GameItemWindows.Values)) {
            if (deck != null && !deck.IsDisposed) {
                deck.Close();
            }
        }
    }

    /// <summary>
    /// A window hands its context menu over: when the menu closes, the window is restored and
    /// activated again (the main window may have minimised it while it was pinned).
    /// </summary>
    public void RestoreOnMenuClose(Form window, ContextMenuStrip menu) {
        ContextMenuState state = new ContextMenuState { Window = window };
        menu.Closed += state.RestoreAndActivate;
    }

    /// <summary>Screenshots are saved in the user's documents folder.</summary>
    public static string GetDocumentsPath() {
        return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    }

    /// <summary>
    /// Takes a screenshot of the board: the next frame reads its back buffer back after drawing
    /// (RunPostDrawTask) and saves it.
    /// </summary>
    public void CaptureWindowRegion() {
        postDrawPending = true;
        MarkRedrawPending();
    }

    /// <summary>Shows a message in the first item of the board's context menu.</summary>
    public void UpdateContextMenuText(string text, bool highlight) {
        contextMenuFirstItem.Text = text;
        contextMenuFirstItem.ForeColor = highlight ? Color.Red : SystemColors.ControlText;
    }

    /// <summary>The folder the chat log files are written to.</summary>
    public static string LogFolder() {
        return Path.Combine(Application.StartupPath, StringTable.LogFolderName());
    }

    /// <summary>
    /// The player's name made usable in a file name: characters a file name can't hold become '_'.
    /// </summary>
    public static string GetSafeFileName() {
        OverlayForm form = Current;
        string name = form != null && GameObjectMap().TryGetValue(form.playerId, out var player) && !string.IsNullOrEmpty(player.name) ? player.name : form?.ProfileName ?? StringTable.GetString31();
        foreach (char invalid in Path.GetInvalidFileNameChars()) {
            name = name.Replace(invalid, '_');
        }
        return name;
    }

    private static Form? FindVisiblePopup() {
        if (sidebarForm != null && !sidebarForm.IsDisposed && sidebarForm.Visible) {
            return sidebarForm;
        }

        if (dialogForm != null && !dialogForm.IsDisposed && dialogForm.Visible) {
            return dialogForm;
        }

        if (panelForm != null && !panelForm.IsDisposed && panelForm.Visible) {
            return panelForm;
        }

        if (toolForm != null && !toolForm.IsDisposed && toolForm.Visible) {
            return toolForm;
        }

        if (menuForm != null && !menuForm.IsDisposed && menuForm.Visible) {
            return menuForm;
        }

        return null;
    }
    public void ShowItemsOnUi(List<(string key, string display)> items, bool groups) {
        var dispatch = new MessageDispatch { Owner = this, Entries = items, Expanded = groups };
        try {
            if (IsDisposed) {
                return;
            }

            BeginInvoke(new System.Windows.Forms.MethodInvoker(dispatch.ShowPanel));
        } catch {
        }
    }
    private void OnAnchorMoved(object? sender, EventArgs e) {
        this.RepositionTip();
    }
    private void RepositionTip() {
        try {
            if (keyboardHook == null || keyboardHook.IsDisposed) {
                return;
            }

            var anchor = anchorForm;
            if (anchor == null || anchor.IsDisposed || !anchor.Visible) {
                return;
            }

            // Centres on the content panel of a BaseForm, or on the form itself. FishingForm uses
            // a fixed 75,100 offset instead. Negative offsets are clamped to zero.
            var host = (anchor as BaseForm)?.ContentPanel ?? anchor;
            Point offset;
            if (anchor is FishingForm) {
                offset = new Point(75, 100);
            } else {
                var clientSize = host.ClientSize;
                offset = new Point(Math.Max(0, (clientSize.Width - keyboardHook.Width) / 2),
                              Math.Max(0, (clientSize.Height - keyboardHook.Height) / 2));
            }

            keyboardHook.Location = host.PointToScreen(offset);
        } catch {
        }
    }
    public void DisposeTip() {
        try {
            if (anchorForm != null) {
                try {
                    anchorForm.LocationChanged -= OnAnchorMoved;
                    anchorForm.SizeChanged -= OnAnchorMoved;
                } catch {
                }

                anchorForm = null;
            }

            if (keyboardHook == null || keyboardHook.IsDisposed) {
                return;
            }

            // The field is cleared before disposal so a second call returns early. Disposal is
            // posted to the tip's own thread when needed.
            var tip = keyboardHook;
            keyboardHook = null;
            try {
                if (tip.InvokeRequired) {
                    tip.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => tip.Dispose()));
                } else {
                    tip.Dispose();
                }
            } catch {
            }
        } catch {
        }
    }
    protected override void WndProc(ref Message m) {
        // 28 is WM_ACTIVATEAPP, whose wParam is non-zero when the application becomes active.
        if (m.Msg == 28) {
            isActive = m.WParam != IntPtr.Zero;
            UpdateAudioMute();
        }

        if (IsSuppressed2) {
            // 19 is WM_QUERYOPEN. A zero result refuses to restore the window from minimised.
            if (m.Msg == 19) {
                m.Result = IntPtr.Zero;

                return;
            }

            if (m.Msg == 274) {
                // 274 is WM_SYSCOMMAND. The low four bits are used by the system, so they are
                // masked off. The codes 61728 and 61488 are SC_RESTORE and SC_MAXIMIZE; both are
                // swallowed.
                var command = m.WParam.ToInt32() & 65520;
                if (command is 61728 or 61488) {
                    return;
                }
            }
        }

        // 161 with wParam 2 is a left click on the caption, which moves focus to the input box.
        if (m.Msg == 161) {
            if (m.WParam.ToInt32() == 2) {
                try {
                    inputBox?.Focus();
                } catch {
                }
            }
        }

        base.WndProc(ref m);
        // 71 is WM_WINDOWPOSCHANGED. A restore that gets past the checks above is turned back into
        // a minimise after the default handling.
        if (IsSuppressed2 && m.Msg == 71 && WindowState != FormWindowState.Minimized) {
            try {
                ShowWindow(Handle, 7);
            } catch {
            }
        }
    }
    public void AddRecentMessage(string text, Color color, int duration = 15000) {
        if (string.IsNullOrEmpty(text)) {
            return;
        }

        // The alpha of the passed colour is ignored; text is always opaque.
        var c4 = new Color4(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, 1.0f);
        lock (bitmapLock) {
            // Holds at most three messages; the oldest is dropped first.
            if (drawCommands.Count >= 3) {
                drawCommands.RemoveAt(0);
            }

            drawCommands.Add(new DrawCommand { Text = text, Color = c4, StartTicks = Environment.TickCount64, Duration = duration });
        }
    }
}
}
