using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using App.Common;
using App.Strings;

using Dialogs;

namespace Overlay {
    public partial class OverlayForm : Form {
        public void HandleFunctionKey(Keys key) {
            try {
                // Any combination that includes Control goes to the letter handler with the
                // modifiers removed. Ctrl+Q and Ctrl+Shift+Q therefore both land on Keys.Q.
                if ((key & Keys.Control) == Keys.Control) {
                    HandleLetterKey(key & Keys.KeyCode);
                    return;
                }
                // The whole key value is matched here, so an F key pressed with Shift or Alt
                // matches no case and does nothing. With the toolbar, each key triggers its tab;
                // without it, the window is opened directly.
                switch (key) {
                    case Keys.F1:
                        if (topToolbar != null) topToolbar.ToolButton1.TriggerClick(); else ShowHomePanel(this, EventArgs.Empty);
                        break;
                    case Keys.F2:
                        if (topToolbar != null) topToolbar.ToolButton2.TriggerClick(); else ShowCommandPanel(this, EventArgs.Empty);
                        break;
                    case Keys.F3:
                        if (topToolbar != null) topToolbar.ToolButton3.TriggerClick(); else ShowFilePanel(this, EventArgs.Empty);
                        break;
                    case Keys.F4:
                        if (topToolbar != null) topToolbar.ToolButton4.TriggerClick(); else ShowOptionsPanel(this, EventArgs.Empty);
                        break;
                    case Keys.F5:
                        if (topToolbar != null) topToolbar.ToolButton5.TriggerClick(); else OnHistoryClick(this, EventArgs.Empty);
                        break;
                    case Keys.F6:
                        if (topToolbar != null) topToolbar.ToolButton6.TriggerClick(); else OnUpdateClick(this, EventArgs.Empty);
                        break;
                    case Keys.F7:
                        if (topToolbar != null) topToolbar.ToolButton7.TriggerClick(); else ShowSettingsPanel(this, EventArgs.Empty);
                        break;
                    case Keys.F8:
                        // F8 toggles the mail form. When it is shown, it is also brought in front
                        // of the other windows.
                        if ((GetMailForm()).Visible) (GetMailForm()).Hide(); else { (GetMailForm()).Show(); (GetMailForm()).BringToFront(); }
                        break;
                }
            } catch { }
        }
        private void HandleLetterKey(Keys key) {
            try {
                switch (key) {
                    case Keys.Q: SendUserEvent(62, StringTable.GetString31()); break;
                    case Keys.W: SendUserEvent(42, StringTable.GetString31()); break;
                    case Keys.E: SendUserEvent(92, StringTable.GetString31()); break;
                    case Keys.R: SendUserEvent(52, StringTable.GetString31()); break;
                    case Keys.T: SendUserEvent(102, StringTable.GetString31()); break;
                    case Keys.Y: SendUserEvent(72, StringTable.GetString31()); break;
                    case Keys.U: SendUserEvent(82, StringTable.GetString31()); break;
                    case Keys.S: SelectSlot(0); break;
                    case Keys.D: SelectSlot(1); break;
                    case Keys.F: SelectSlot(2); break;
                    case Keys.G: if (UserJobLists.Count == 0) { GameActions.RequestJobList(); } GetAchievementForm().StartJob(9); break;
                    case Keys.V:
                        break;
                    case Keys.X:
                        break;
                }
            } catch { }
        }
        /// <summary>
        /// Sets the slot on the achievement form, then runs its refresh and handler steps in that
        /// order, so they read the new slot.
        /// </summary>
        private void SelectSlot(int slot) {
            if (UserJobLists.Count == 0) { GameActions.RequestJobList(); }
            GetAchievementForm().SelectedIndex = slot;
            GetAchievementForm().ShowSelectedJob();
            GetAchievementForm().StartSelectedJob(this, EventArgs.Empty);
        }
        public void ShowNotice(string text) {
            Color color = Color.FromArgb(0, 255, 255);
            (Instance().statusLabel).Visible = false;
            Instance().AddRecentMessage(text, color, 15000);
            Instance().WriteText(StringTable.GetString72() + text, color, false);
        }
        public void ShowMessage(string text, Color color) {
            (Instance().statusLabel).Visible = false;
            Instance().AddRecentMessage(text, color, 15000);
            Instance().WriteText(StringTable.GetString72() + text, color, false);
        }
        /// <summary>
        /// Returns null when no bitmap is given or when the effect throws. Callers must handle
        /// null.
        /// </summary>
        public Vortice.Direct2D1.ID2D1Bitmap ApplyEffect(Vortice.Direct2D1.ID2D1Bitmap bitmap, float amount) {
            if (bitmap == null) return null;
            try {
                return bitmapRenderer.FadeBitmap(bitmap, amount);
            } catch {
                return null;
            }
        }
        private static readonly System.Collections.Generic.Dictionary<string, Bitmap> resourceBitmapCache = new();
        private static Bitmap LoadResourceBitmap(string name) {
            Bitmap bitmap;
            // The cache is static, so every form instance shares the same resource bitmaps.
            if (resourceBitmapCache.TryGetValue(name, out bitmap)) return bitmap;
            bitmap = Quavarex.Properties.Resources.ResourceManager.GetObject(name, Quavarex.Properties.Resources.Culture) as Bitmap;
            if (bitmap != null) resourceBitmapCache[name] = bitmap;
            return bitmap;
        }
        private void SetPictureImage(PictureBox box, string name, float opacity) {
            if (box == null) return;
            Bitmap image = this.GetTintedBitmap(name, opacity, null);
            // The image is only assigned when it is a different instance, which avoids setting the
            // same cached bitmap again on every refresh.
            if (image != null && box.Image != image) {
                box.Image = image;
            }
        }
        private void SetPictureTintedImage(PictureBox box, string name, float opacity, Color tint) {
            if (box == null) return;
            Bitmap image = this.GetTintedBitmap(name, opacity, tint);
            if (image != null && box.Image != image) {
                box.Image = image;
            }
        }
        /// <summary>
        /// Scaled bitmaps are drawn from resource bitmaps, so both caches are emptied together. The
        /// next request then rebuilds both.
        /// </summary>
        private void ClearBitmapCaches() {
            // Distinct makes sure each bitmap instance is disposed only once, even if it were
            // stored under more than one key.
            foreach (Bitmap bitmap in scaledBitmaps.Values.Distinct()) {
                try { bitmap.Dispose(); } catch { }
            }
            scaledBitmaps.Clear();
            foreach (Bitmap bitmap in resourceBitmapCache.Values) {
                try { bitmap.Dispose(); } catch { }
            }
            resourceBitmapCache.Clear();
        }
        private Bitmap GetTintedBitmap(string name, float opacity, Color? tint) {
            try {
                // Opacity is clamped to 0..1 and stored as thousandths so it can be part of the
                // cache key. For example, 0.6 becomes 600, and values that round to the same
                // thousandth share one cached bitmap.
                int alpha = (int)Math.Round(Math.Clamp(opacity, 0f, 1f) * 1000f);
                // A missing tint is keyed as 0 so untinted requests have their own cache entries
                // apart from tinted ones.
                int tintArgb = tint == null ? 0 : tint.Value.ToArgb();
                var key = (name, alpha, tintArgb);
                // Cached bitmaps are shared and returned as they are. Callers assign them to
                // PictureBoxes and must not dispose them; ClearBitmapCaches does that.
                if (scaledBitmaps.TryGetValue(key, out Bitmap cached)) return cached;
                Bitmap source = LoadResourceBitmap(name);
                // A resource that can't be found yields null, and nothing is cached for it, so the
                // lookup is retried on the next call.
                if (source == null) return null;
                // The output is always 32bpp ARGB, whatever the source format, so the alpha
                // scaling has a channel to write to.
                Bitmap result = new(source.Width, source.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics graphics = Graphics.FromImage(result)) {
                    System.Drawing.Imaging.ColorMatrix matrix;
                    if (tint == null) {
                        matrix = new System.Drawing.Imaging.ColorMatrix();
                        // With no tint, only the alpha scale changes. An identity matrix with
                        // Matrix33 = 0.6 keeps colours and makes the icon 60% opaque.
                        matrix.Matrix33 = alpha / 1000f;
                    } else {
                        Color tintColor = tint.Value;
                        // Each colour channel is multiplied by the tint component over 255, and
                        // alpha by the opacity. For example, tint (255,128,0) at opacity 0.6 keeps
                        // red, halves green, removes blue and leaves 60% of the alpha.
                        matrix = new System.Drawing.Imaging.ColorMatrix(new float[][]{
                            new float[]{tintColor.R / 255f, 0, 0, 0, 0},
                            new float[]{0, tintColor.G / 255f, 0, 0, 0},
                            new float[]{0, 0, tintColor.B / 255f, 0, 0},
                            new float[]{0, 0, 0, alpha / 1000f, 0},
                            new float[]{0, 0, 0, 0, 1}});
                    }
                    using System.Drawing.Imaging.ImageAttributes attributes = new();
                    attributes.SetColorMatrix(matrix, System.Drawing.Imaging.ColorMatrixFlag.Default, System.Drawing.Imaging.ColorAdjustType.Bitmap);
                    graphics.DrawImage(source, new Rectangle(0, 0, result.Width, result.Height), 0, 0, result.Width, result.Height, GraphicsUnit.Pixel, attributes);
                }
                scaledBitmaps[key] = result;
                return result;
            } catch {
                return null;
            }
        }
        public void ShakeControl(Control control) {
            BeginShake(control);
        }
        private void BeginShake(Control control) {
            // A shake already running is left alone. Starting again would record the current,
            // offset position as the origin, and the control would come to rest out of place.
            if (controlTimers.ContainsKey(control) && controlTimers[control].Enabled) return;
            controlPositions[control] = control.Location;
            controlIndices[control] = 0;
            // One timer is created per control and kept for reuse. Later shakes only reset the
            // step and origin, then restart it.
            if (!controlTimers.ContainsKey(control)) {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                // At 25 ms per tick, the 18 offsets take about 450 ms. One more tick puts the
                // control back at its origin.
                timer.Interval = 25;
                timer.Tick += (sender, e) => StepShake(control);
                controlTimers[control] = timer;
            }
            controlTimers[control].Start();
        }
        private void StepShake(Control control) {
            // If the state for the control is gone, the timer stops instead of reading missing
            // entries.
            if (!controlIndices.ContainsKey(control) || !controlPositions.ContainsKey(control)) {
                controlTimers[control]?.Stop();
                return;
            }
            int step = controlIndices[control];
            Point origin = controlPositions[control];
            // The movement is vertical only, in pixels, and each swing is smaller than the last:
            // 5, then 3, 2, 1.
            int[] offsets = { -3, -5, -3, 0, 3, 0, -2, -3, -2, 0, 2, 0, -1, -2, -1, 0, 1, 0 };
            if (step < offsets.Length) {
                control.Location = new Point(origin.X, origin.Y + offsets[step]);
                controlIndices[control] = step + 1;
            } else {
                // The last tick returns the control to the exact stored origin and resets the step
                // so the next shake starts from the beginning.
                control.Location = origin;
                controlTimers[control].Stop();
                controlIndices[control] = 0;
            }
        }
        /// <summary>
        /// The voice button shows whether a notice is running: full strength while NoticeVisible,
        /// dimmed like the other icons otherwise.
        /// </summary>
        public void RefreshModeIndicator() {
            SetPictureImage(voiceButton, StringTable.VoiceButtonImage(), NoticeVisible ? 1f : 0.6f);
        }
        public void UpdateIconImages() {
            SetPictureImage(iconButton3, StringTable.jqg(), 0.6f);
            SetPictureImage(iconButton8, StringTable.jqh(), 0.6f);
            SetPictureImage(iconButton7, StringTable.jqi(), 0.6f);
            SetPictureImage(iconButton1, StringTable.jqj(), 0.6f);
            SetPictureImage(iconButton2, StringTable.jqk(), 0.6f);
            SetPictureImage(iconButton6, StringTable.jql(), 0.6f);
            SetPictureImage(iconButton5, StringTable.jqm(), 0.6f);
            SetPictureImage(iconButton9, StringTable.jqn(), 0.6f);
            SetPictureImage(iconButton4, StringTable.jqo(), 0.6f);
            SetPictureImage(iconButton10, StringTable.jqp(), 0.6f);
            SetPictureImage(iconButton11, StringTable.jqq(), 0.6f);
            RefreshModeIndicator();
        }
        private void OnFormLoad(object sender, EventArgs e) {
            UpdateIconImages();
            LoadSettings();
            InitTrayIcon();
            // The height is set before RefreshBounds and the panel placement below, because those
            // read the client size.
            Height = 780;
            if (IsRegistryInstalled) {
                (contentPanel).Dock = DockStyle.None;
                (contentPanel).Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            }
            (canvas).AllowDrop = true;
            RefreshBounds();
            if (IsRegistryInstalled) {
                (contentPanel).Left = 0;
                (contentPanel).Top = (headerPanel).Bottom + 33;
                (contentPanel).Width = ClientSize.Width;
                (contentPanel).Height -= 33;
                (contentPanel).BringToFront();
                (footerPanel).Parent = this;
                (footerPanel).Dock = DockStyle.None;
                (footerPanel).Left = 0;
                (footerPanel).Top = ClientSize.Height - (footerPanel).Height;
                (footerPanel).Width = ClientSize.Width;
                (footerPanel).BringToFront();
            }
            ResetView();
            (statusLabel).Parent = this;
            (statusLabel).BringToFront();
            (statusLabel).Visible = false;
            RebuildPanels();
            // KeyPreview lets the form's two KeyDown handlers see keys before the focused child
            // control does. Both run for every key, in the order they were added.
            KeyPreview = true;
            KeyDown += new KeyEventHandler(this.OnKeyDown);
            KeyDown += new KeyEventHandler(this.OnShortcutKeyDown);
            InitializeInput();
            this.ShakeControl(trayMenu);
            EnsureBadge();
            InitHotkeys();
            // The window is ready for the server's messages, so the connection opens last.
            _ = ConnectToServerAsync();
        }
        /// <summary>
        /// ProcessCmdKey runs before KeyDown handlers. Returning true consumes the key, so these
        /// shortcuts never reach them or the focused control.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            if (keyData == (Keys.Alt | Keys.Enter)) {
                ToggleBorderless();
                return true;
            } else if (keyData == (Keys.Alt | Keys.D0) || keyData == (Keys.Alt | Keys.NumPad0)) {
                fadeAmount = 1.0f;
                return true;
            } else if (keyData == (Keys.Control | Keys.Shift | Keys.M) || keyData == Keys.F9) {
                OpenInfoWindow();
                return true;
            } else if (keyData == (Keys.Control | Keys.Shift | Keys.F)) {
                RestoreWindow(GetSupportForm());
                GetSupportForm().FocusSearchBox();
                return true;
            } else if (keyData == (Keys.Control | Keys.M)) {
                try {
                    // Ctrl+M hides the settings panel if it is showing. Otherwise it opens the
                    // monster form, but only for a known profile.
                    if (settingsPanel != null && !settingsPanel.IsDisposed && settingsPanel.Visible) {
                        settingsPanel.Visible = false;
                    } else if (GetMonsterForm().IsKnownName(CurrentProfile)) {
                        if (!GetItemLogForm().HasItems) {
                            GameActions.RequestPhraseList();
                        }
                        GetMonsterForm().Visible = true;
                        GetMonsterForm().LoadContent(AppPaths.GetProfilePath(CurrentProfile));
                    }
                } catch { }
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
        public void OpenInfoWindow() {
            try {
                if (GameHostForm.Instance != null) {
                    GameHostForm.Instance.BringToFront();
                } else {
                    new GameHostForm().Show(this);
                }
            } catch (Exception ex) {
                Logger.Log(StringTable.jqr(), ex, null);
            }
        }
        // Layout saved on entering borderless mode and restored on leaving it.
        private bool isBorderlessMode;
        private FormBorderStyle borderStyle;
        private FormWindowState savedWindowState2;
        private Rectangle restoreBounds;
        private DockStyle dockStyle;
        private AnchorStyles savedAnchor;
        private Padding savedMargin;
        private Point lastLocation;
        private Size lastSize;
        /// <summary>
        /// Entering borderless mode saves the form and canvas layout first, and leaving restores
        /// it. The saved fields are only valid while isBorderlessMode is true.
        /// </summary>
        private void ToggleBorderless() {
            if (isBorderlessMode) {
                // Layout is suspended so the dock, anchor, size and border changes are applied in
                // a single pass.
                SuspendLayout();
                canvas.Dock = dockStyle;
                canvas.Anchor = savedAnchor;
                canvas.Margin = savedMargin;
                canvas.Location = lastLocation;
                canvas.Size = lastSize;
                FormBorderStyle = borderStyle;
                WindowState = savedWindowState2;
                Bounds = restoreBounds;
                ResumeLayout(true);
                isBorderlessMode = false;
                this.SetOtherFormsTopMost(false);
            } else {
                borderStyle = FormBorderStyle;
                savedWindowState2 = WindowState;
                restoreBounds = Bounds;
                dockStyle = canvas.Dock;
                savedAnchor = canvas.Anchor;
                savedMargin = canvas.Margin;
                lastLocation = canvas.Location;
                lastSize = canvas.Size;
                SuspendLayout();
                canvas.Dock = DockStyle.None;
                canvas.Margin = new Padding(0);
                FormBorderStyle = FormBorderStyle.None;
                // The window is set to Normal before its bounds are set to the full monitor, so
                // the bounds are not overridden by a maximized state.
                WindowState = FormWindowState.Normal;
                Bounds = Screen.FromHandle(Handle).Bounds;
                // The canvas is pushed past the screen edges: 64 px left and 32 px up. It is then
                // enlarged to cover the far edges too.
                canvas.Location = new Point(-64, -32);
                if (IsRegistryInstalled) {
                    // Here the space taken by the toolbars is left out of the height. The extra 32
                    // px makes up for the canvas starting 32 px above the top.
                    int head = (topToolbar != null && bottomToolbar != null) ? topToolbar.Height + bottomToolbar.Height : (contentPanel).Height;
                    int body = ClientSize.Height - head;
                    canvas.Size = new Size(ClientSize.Width, body + 32);
                } else {
                    // Width +128 and height +64 give the same overhang on the far sides. On
                    // 1920x1080 the canvas is 2048x1144 at (-64,-32).
                    canvas.Size = new Size(ClientSize.Width + 128, ClientSize.Height + 64);
                }
                ResumeLayout(true);
                isBorderlessMode = true;
                // Other visible forms are made topmost so they stay above the full-screen window.
                // The flag is cleared again when leaving.
                this.SetOtherFormsTopMost(true);
            }
            // The size is recorded after ResumeLayout, so it matches the canvas's final size in
            // either mode.
            this.SetPendingSize(canvas.Width, canvas.Height);
            try { LayoutConsole(this, EventArgs.Empty); } catch { }
            ShowStatusLater(isBorderlessMode ? StringTable.jqt() : StringTable.jqs());
        }
        /// <summary>
        /// Only visible forms other than this one change. Forms opened later keep their own TopMost
        /// setting.
        /// </summary>
        private void SetOtherFormsTopMost(bool topMost) {
            foreach (Form form in Application.OpenForms) {
                if (form != this && form.Visible) {
                    form.TopMost = topMost;
                }
            }
        }
        public bool IsBorderless() {
            return isBorderlessMode;
        }
        // DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 (-4), then PER_MONITOR_AWARE (-3).
        private static readonly IntPtr primaryDpiContext = new IntPtr(-4);
        private static readonly IntPtr fallbackDpiContext = new IntPtr(-3);
        /// <summary>
        /// The DPI of the monitor the window is on, or 96 when it can't be read.
        /// </summary>
        private (float, float) GetDpi(IntPtr hwnd) {
            try {
                IntPtr monitor = MonitorFromWindow(hwnd, 2u);
                if (monitor != IntPtr.Zero && GetDpiForMonitor(monitor, 0, out uint dpiX, out uint dpiY) == 0 && dpiX > 0 && dpiY > 0) {
                    return (dpiX, dpiY);
                }
            } catch { }
            return (96f, 96f);
        }
        private void LogWindowState(string reason) {
            try {
                Rectangle formBounds = Bounds;
                Size formClientSize = ClientSize;
                Rectangle monitorBounds = Screen.FromHandle(Handle).Bounds;
                String boundsText = StringTable.jqu() + formBounds.Width + StringTable.jqv() + formBounds.Height + StringTable.jqw() + formBounds.X + StringTable.jqx() + formBounds.Y + StringTable.jqy() + formClientSize.Width + StringTable.jqv() + formClientSize.Height;
                String headerText = headerPanel == null ? StringTable.jqz() : StringTable.jra() + headerPanel.Width + StringTable.jqv() + headerPanel.Height + StringTable.jqw() + headerPanel.Left + StringTable.jqx() + headerPanel.Top;
                String canvasText = canvas == null ? StringTable.jrb() : StringTable.jrc() + canvas.Width + StringTable.jqv() + canvas.Height + StringTable.jqw() + canvas.Left + StringTable.jqx() + canvas.Top;
                String layoutText = boundsText + headerText + canvasText;
                String monitorText = StringTable.jrd();
                // The native geometry section is only logged when IsRegistryInstalled is false.
                // Otherwise the default monitor text is kept.
                if (!IsRegistryInstalled) {
                    IntPtr previousContext = IntPtr.Zero;
                    try {
                        // The thread's DPI awareness is switched for these native queries. If the
                        // first context is refused, the fallback is tried.
                        previousContext = SetThreadDpiAwarenessContext(primaryDpiContext);
                        if (previousContext == IntPtr.Zero) {
                            previousContext = SetThreadDpiAwarenessContext(fallbackDpiContext);
                        }
                        GetWindowRect(Handle, out WindowRect winRect);
                        // The flag 2 is MONITOR_DEFAULTTONEAREST, so a window that is off screen
                        // still gets a monitor.
                        nint monitor = MonitorFromWindow(Handle, 2u);
                        // GetMonitorInfoW needs cbSize set to the structure size before the call.
                        MonitorInfo info = new MonitorInfo() { cbSize = Marshal.SizeOf<MonitorInfo>() };
                        bool hasInfo = monitor != IntPtr.Zero && GetMonitorInfoW(monitor, ref info);
                        uint dpiX = 0, dpiY = 0;
                        try {
                            if (monitor != IntPtr.Zero) {
                                // dpiType 0 asks for the effective DPI. If the call fails, dpiX
                                // stays 0, and the log shows 0.
                                GetDpiForMonitor(monitor, 0, out dpiX, out dpiY);
                            }
                        } catch { }
                        String windowRectText = StringTable.jre() + (winRect.Right - winRect.Left) + StringTable.jqv() + (winRect.Bottom - winRect.Top) + StringTable.jqw() + winRect.Left + StringTable.jqx() + winRect.Top;
                        String monitorSizeText = hasInfo ? StringTable.jrg() + (info.rcMonitor.Right - info.rcMonitor.Left) + StringTable.jqv() + (info.rcMonitor.Bottom - info.rcMonitor.Top) : StringTable.jrf();
                        monitorText = windowRectText + monitorSizeText + StringTable.jrh() + dpiX;
                    } finally {
                        // The previous context is restored only when a switch succeeded. A zero
                        // result means nothing was changed.
                        if (previousContext != IntPtr.Zero) {
                            try { SetThreadDpiAwarenessContext(previousContext); } catch { }
                        }
                    }
                }
                String summary = reason + StringTable.jri() + (IsRegistryInstalled ? 1 : 0) + StringTable.jrj() + monitorBounds.Width + StringTable.jqv() + monitorBounds.Height + StringTable.GetString265() + layoutText + StringTable.jrk() + GetEffectiveScale().ToString(StringTable.jrl());
                String pointerText = StringTable.jrm() + OffsetX.ToString(StringTable.jrn()) + StringTable.jqx() + OffsetY.ToString(StringTable.jrn()) + StringTable.jro() + (isLeftDown ? 1 : 0) + StringTable.GetString80() + (isRightDown ? 1 : 0) + StringTable.jrp() + mapWidth2 + StringTable.jqv() + mapHeight2 + StringTable.jrq() + HoverX + StringTable.jqx() + HoverY + StringTable.jrr() + dragX + StringTable.jqx() + dragY + StringTable.jrs() + canvas.Width + StringTable.jqv() + canvas.Height;
                String detail = monitorText + StringTable.jrt() + snapX + StringTable.jqv() + snapY + StringTable.jru() + snapWidth + StringTable.jqv() + snapHeight + StringTable.jrv() + (isSnapped ? 1 : 0) + StringTable.jrw() + (IsCaptureEnabled ? 1 : 0) + StringTable.GetString265() + pointerText;
                Logger.Log(StringTable.jrx(), summary, detail);
            } catch {
            }
        }
        private HotkeyService hotkeys;
        /// <summary>A key the hotkey service caught: handled as a key pressed in the window.</summary>
        private void OnHotkeyTriggered(Keys key) => HandleFunctionKey(key);
        private void InitHotkeys() {
            hotkeys = new HotkeyService();
            hotkeys.SetKeyHandler(OnHotkeyTriggered);
#if LOST_PARTS // q is lost: no file defines it and nothing shows what q.abr did (README, "Parts left out").
            hotkeys.ivb(_ => q.abr());
#endif
        }
        public void StartHotkeys() {
            hotkeys?.Start();
        }
        public void StopHotkeys() {
            hotkeys?.Stop();
        }
        /// <summary>
        /// This replaces any size that is already pending. If the canvas handle can't be read, the
        /// last known handle is used.
        /// </summary>
        public void SetPendingSize(int width, int height) {
            nint hWnd = IntPtr.Zero;
            try {
                hWnd = canvas.Handle;
            } catch {
                // 他スレッドやハンドル破棄後の参照を避ける
                hWnd = pendingHandle;
            }
            // The lock keeps width, height, handle and flag consistent with each other for whoever
            // reads the pending size.
            lock (cacheLock) {
                pendingWidth = width;
                pendingHeight = height;
                pendingHandle = hWnd;
                hasPendingSize = true;
            }
        }
        private void QueuePendingSize(int width, int height, nint handle) {
            lock (cacheLock) {
                // Unlike SetPendingSize, this never overwrites a request that is still pending.
                // The first queued size wins until the flag is cleared.
                if (hasPendingSize) return;
                pendingWidth = width;
                pendingHeight = height;
                pendingHandle = handle;
                hasPendingSize = true;
            }
        }
    }
}
