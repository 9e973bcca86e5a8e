using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Dialogs;
using Quavarex;
using Vortice.Direct2D1;
using Vortice.DXGI;

namespace Overlay {
    public partial class OverlayForm : Form {
        private Vortice.Direct3D11.ID3D11Device d3dDevice;
        private ID2D1Factory d2dFactory;
        private Vortice.DirectWrite.IDWriteFactory dwriteFactory;
        private Vortice.WIC.IWICImagingFactory wicFactory;
        private IDXGISwapChain swapChain;
        public ID2D1RenderTarget RenderTarget;
        private ID2D1DeviceContext d2dContext;
        private BitmapRenderer bitmapRenderer;
        private bool hasPendingSize;
        private int pendingWidth;
        private int pendingHeight;
        private bool allowDpiScaling;
        private bool useTripleBuffer;
        private bool IsCaptureEnabled;
        private int snapX;
        private int snapY;
        private int snapWidth;
        private int snapHeight;
        private bool isSnapped;
        private ID2D1SolidColorBrush borderBrush;
        private ID2D1SolidColorBrush fillBrush;
        private ID2D1SolidColorBrush outlineBrush;
        private ID2D1SolidColorBrush overlayResource1;
        private ID2D1SolidColorBrush overlayResource2;
        private ID2D1SolidColorBrush overlayResource3;
        private ID2D1SolidColorBrush overlayResource4;
        private ID2D1SolidColorBrush overlayResource5;
        private ID2D1SolidColorBrush overlayResource6;
        private ID2D1SolidColorBrush overlayResource7;
        private ID2D1SolidColorBrush overlayResource8;
        private ID2D1SolidColorBrush overlayResource9;
        private ID2D1SolidColorBrush overlayResource10;

        /// <summary>
        /// Creates the Direct3D device the swap chain is made on (with the BGRA support Direct2D
        /// needs) and the Direct2D factory that makes the render target on it. The DirectWrite
        /// factory is made by the constructor.
        /// </summary>
        private void CreateDevices() {
            Vortice.Direct3D11.D3D11.D3D11CreateDevice(null, Vortice.Direct3D.DriverType.Hardware,
                Vortice.Direct3D11.DeviceCreationFlags.BgraSupport,
                new[] { Vortice.Direct3D.FeatureLevel.Level_11_0, Vortice.Direct3D.FeatureLevel.Level_10_1, Vortice.Direct3D.FeatureLevel.Level_10_0 },
                out d3dDevice).CheckError();
            d2dFactory = D2D1.D2D1CreateFactory<ID2D1Factory>();
        }

        private void RebuildSwapChain() {
            int w, h;
            nint hwnd;
            lock (cacheLock) {
                // Consumes one queued size under cacheLock; if none is queued the rebuild is a
                // no-op, so repeated calls without a new size cost nothing.
                if (!hasPendingSize) {
                    return;
                }
                w = pendingWidth;
                h = pendingHeight;
                hwnd = pendingHandle;
                // Cleared inside the lock so a size queued by another thread after this point is
                // kept for the next call rather than lost.
                hasPendingSize = false;
            }
            MarkRedrawPending();
            // Without a device, factory or window handle the size is queued again instead of
            // dropped, so a later call can still apply it.
            if (d3dDevice == null || d2dFactory == null || hwnd == IntPtr.Zero) {
                QueuePendingSize(w, h, hwnd);
                return;
            }
            try {
                // This block only logs the computed sizes; any failure here is swallowed and does
                // not stop the rebuild.
                var (dpiWx, dpiHx) = GetDpi(hwnd);
                var windowScaleX = dpiWx / 96f;
                var doubleSize = (!IsRegistryInstalled || allowDpiScaling) && IsWholeScale(windowScaleX);
                var swapChainWidth = doubleSize ? (int)Math.Round(w * windowScaleX) : w;
                var swapChainHeight = doubleSize ? (int)Math.Round(h * windowScaleX) : h;
                Console.WriteLine(
                    $"[DXGI交换链] 窗口={w}x{h} 窗口DPI={dpiWx:F1} bitmapScale={windowScaleX:F2} doubleSize={doubleSize} 交换链={swapChainWidth}x{swapChainHeight} borderless={isBorderlessMode}");
            } catch { }
            // Every resource tied to the old render target is released before the swap chain is
            // replaced, with the device context first and the swap chain last.
            if (d2dContext != null) { d2dContext.Dispose(); d2dContext = null; }
            DisposeOverlayBitmaps();
            if (chatBackgroundBrush != null) { chatBackgroundBrush.Dispose(); chatBackgroundBrush = null; }
            if (chatTextBrush != null) { chatTextBrush.Dispose(); chatTextBrush = null; }
            if (WhiteBrush != null) { WhiteBrush.Dispose(); WhiteBrush = null; }
            if (ShadowBrush != null) { ShadowBrush.Dispose(); ShadowBrush = null; }
            if (HudBrush != null) { HudBrush.Dispose(); HudBrush = null; }
            if (StatusBrush != null) { StatusBrush.Dispose(); StatusBrush = null; }
            if (borderBrush != null) { borderBrush.Dispose(); borderBrush = null; }
            if (fillBrush != null) { fillBrush.Dispose(); fillBrush = null; }
            if (outlineBrush != null) { outlineBrush.Dispose(); outlineBrush = null; }
            if (overlayResource1 != null) { overlayResource1.Dispose(); overlayResource1 = null; }
            if (overlayResource2 != null) { overlayResource2.Dispose(); overlayResource2 = null; }
            if (overlayResource3 != null) { overlayResource3.Dispose(); overlayResource3 = null; }
            if (overlayResource4 != null) { overlayResource4.Dispose(); overlayResource4 = null; }
            if (overlayResource5 != null) { overlayResource5.Dispose(); overlayResource5 = null; }
            if (overlayResource6 != null) { overlayResource6.Dispose(); overlayResource6 = null; }
            if (overlayResource7 != null) { overlayResource7.Dispose(); overlayResource7 = null; }
            if (overlayResource8 != null) { overlayResource8.Dispose(); overlayResource8 = null; }
            if (overlayResource9 != null) { overlayResource9.Dispose(); overlayResource9 = null; }
            if (overlayResource10 != null) { overlayResource10.Dispose(); overlayResource10 = null; }
            if (RenderTarget != null) { RenderTarget.Dispose(); RenderTarget = null; }
            if (swapChain != null) { swapChain.Dispose(); swapChain = null; }

            using (var dxgiDevice = d3dDevice.QueryInterface<IDXGIDevice>())
            using (var adapter = dxgiDevice.GetAdapter())
            using (var dxgiFactory = adapter.GetParent<IDXGIFactory1>()) {
                var (dpiX, dpiY) = GetDpi(hwnd);
                var windowScaleX = dpiX / 96f;
                var windowScaleY = dpiY / 96f;
                // The bitmap scale stays 1 unless the DPI scale is a whole number; for example 192
                // DPI gives 2.0 and a 2x back buffer, while 144 DPI gives 1.5, which is rejected,
                // so the buffer stays at window size.
                var bitmapScaleX = IsRegistryInstalled && !allowDpiScaling ? 1f : IsWholeScale(windowScaleX) ? windowScaleX : 1f;
                var bitmapScaleY = IsRegistryInstalled && !allowDpiScaling ? 1f : IsWholeScale(windowScaleY) ? windowScaleY : 1f;
                // Math.Max keeps each dimension at least 1 even for a minimized or zero-sized
                // window; a 640x480 window at 2.0 scale yields a 1280x960 buffer.
                var swapChainWidth = Math.Max(1, (int)Math.Round(w * bitmapScaleX));
                var swapChainHeight = Math.Max(1, (int)Math.Round(h * bitmapScaleY));
                // Render target DPI is set to match the bitmap scale, so at 2.0 it is 192 and
                // drawing stays in window units while the buffer holds twice the pixels.
                var bitmapDpiX = bitmapScaleX * 96f;
                var bitmapDpiY = bitmapScaleY * 96f;
                bool useSwapChain1 = false;
                // The flip-model swap chain is only tried when IsRegistryInstalled is false;
                // otherwise the older blt-model path below is always used.
                if (!IsRegistryInstalled) {
                    try {
                        using var dxgiFactory2 = adapter.GetParent<IDXGIFactory2>();
                        var scDesc1 = new SwapChainDescription1 {
                            Width = (uint)swapChainWidth,
                            Height = (uint)swapChainHeight,
                            Format = Format.R8G8B8A8_UNorm,
                            Stereo = false,
                            SampleDescription = new SampleDescription(1, 0),
                            BufferUsage = Usage.RenderTargetOutput,
                            BufferCount = 2,
                            Scaling = Scaling.Stretch,
                            SwapEffect = SwapEffect.FlipDiscard,
                            AlphaMode = AlphaMode.Unspecified,
                            Flags = SwapChainFlags.None
                        };
                        swapChain = dxgiFactory2.CreateSwapChainForHwnd(d3dDevice, hwnd, scDesc1);
                        // Set right after creation so that a failure in the optional steps below
                        // does not trigger the fallback path and a second swap chain.
                        useSwapChain1 = true;
                        try { dxgiFactory2.MakeWindowAssociation(hwnd, WindowAssociationFlags.IgnoreAltEnter); } catch { }
                        try {
                            using var dxgiDevice1 = d3dDevice.QueryInterface<IDXGIDevice1>();
                            // Limits queued frames to one; if the interface is not available the
                            // swap chain still works with the default latency.
                            dxgiDevice1.MaximumFrameLatency = 1;
                        } catch { }
                    } catch (Exception ex) {
                        Console.WriteLine($"[DXGI交换链] SwapChain1 创建失败，回退到 SwapChain: {ex.Message}");
                    }
                }

                // Fallback path, reached either when the registry mode is on or when the
                // flip-model creation threw.
                if (!useSwapChain1) {
                    var scDesc = new SwapChainDescription {
                        BufferCount = useTripleBuffer ? 3u : 2u,
                        BufferDescription = new ModeDescription((uint)swapChainWidth, (uint)swapChainHeight,
                            new Rational(60, 1), Format.R8G8B8A8_UNorm),
                        Windowed = true,
                        OutputWindow = hwnd,
                        SampleDescription = new SampleDescription(1, 0),
                        SwapEffect = SwapEffect.Discard,
                        BufferUsage = Usage.RenderTargetOutput,
                        Flags = SwapChainFlags.None
                    };
                    swapChain = dxgiFactory.CreateSwapChain(d3dDevice, scDesc);
                    try { dxgiFactory.MakeWindowAssociation(hwnd, WindowAssociationFlags.IgnoreAltEnter); } catch { }
                }
                // Capture and snap state depend on which swap chain kind was created, so these
                // must be set after the choice is final.
                IsCaptureEnabled = !useSwapChain1;
                snapX = swapChainWidth; snapY = swapChainHeight; snapWidth = w; snapHeight = h;
                isSnapped = useSwapChain1;
                using (var backBuffer = swapChain.GetBuffer<IDXGISurface>(0)) {
                    ID2D1RenderTarget rt;
                    // In registry mode the render target uses default DPI, which matches the
                    // unscaled 1x buffer chosen above.
                    if (IsRegistryInstalled) {
                        var rtProps = new RenderTargetProperties(new Vortice.DCommon.PixelFormat(
                            Format.Unknown, Vortice.DCommon.AlphaMode.Premultiplied));
                        rt = d2dFactory.CreateDxgiSurfaceRenderTarget(backBuffer, rtProps);
                    } else {
                        var rtProps = new RenderTargetProperties {
                            Type = RenderTargetType.Hardware,
                            PixelFormat = new Vortice.DCommon.PixelFormat(Format.Unknown,
                                Vortice.DCommon.AlphaMode.Premultiplied),
                            DpiX = bitmapDpiX,
                            DpiY = bitmapDpiY,
                            Usage = RenderTargetUsage.None
                        };
                        rt = d2dFactory.CreateDxgiSurfaceRenderTarget(backBuffer, rtProps);
                    }
                    RenderTarget = rt;
                    // The transform is reset so that no offset or scale carries over into drawing
                    // on the new target.
                    RenderTarget.Transform = Matrix3x2.Identity;
                    // If the target does not expose a device context, d2dContext is left null and
                    // callers must handle that.
                    try { d2dContext = RenderTarget.QueryInterface<ID2D1DeviceContext>(); } catch { d2dContext = null; }
                    // bitmapRenderer is created again on every rebuild so it always holds the
                    // current render target; ReleaseResources also clears it.
                    bitmapRenderer = new BitmapRenderer(RenderTarget, wicFactory);
                }

                // Called last so the bounds are computed against the new swap chain and snap
                // values.
                RefreshBounds();
            }
        }

        private void ReleaseResources() {
            // The whole release is wrapped so that one failure is logged under the map name and
            // does not escape to the caller.
            try {
                // 清理 Direct2D 资源
                if (entityCache != null) {
                    foreach (var cache in entityCache.Values) cache.Clear();
                    entityCache.Clear();
                }
                glyphPool.Clear();
                ClearBitmapCache();
                foreach (var kvp in scaledBitmapCache) { try { kvp.Value?.Dispose(); } catch { } }
                scaledBitmapCache.Clear();
                foreach (var kvp in bitmapsByKey) { try { kvp.Value?.Dispose(); } catch { } }
                bitmapsByKey.Clear();
                foreach (var kvp in iconBitmaps) { try { kvp.Value?.Dispose(); } catch { } }
                iconBitmaps.Clear();
                hitCounts.Clear();
                visitedKeys.Clear();
                spritePool.Clear();
                foreach (var kvp in bitmapCache3) { try { kvp.Value?.Dispose(); } catch { } }
                bitmapCache3.Clear();
                bitmapCache2.Clear();
                this.ReleaseNumberBitmaps();
                DisposeOverlayBitmaps();
                // Queued bitmaps are drained one at a time and disposed, so none are left behind
                // in the queue.
                while (bitmapQueue.TryDequeue(out var bmp)) {
                    try { bmp?.Dispose(); } catch { }
                }
                if (chatBackgroundBrush != null) { try { chatBackgroundBrush.Dispose(); } catch { } chatBackgroundBrush = null; }
                if (chatTextBrush != null) { try { chatTextBrush.Dispose(); } catch { } chatTextBrush = null; }
                if (WhiteBrush != null) { try { WhiteBrush.Dispose(); } catch { } WhiteBrush = null; }
                if (ShadowBrush != null) { try { ShadowBrush.Dispose(); } catch { } ShadowBrush = null; }
                if (HudBrush != null) { try { HudBrush.Dispose(); } catch { } HudBrush = null; }
                if (StatusBrush != null) { try { StatusBrush.Dispose(); } catch { } StatusBrush = null; }
                if (borderBrush != null) { try { borderBrush.Dispose(); } catch { } borderBrush = null; }
                if (fillBrush != null) { try { fillBrush.Dispose(); } catch { } fillBrush = null; }
                if (outlineBrush != null) { try { outlineBrush.Dispose(); } catch { } outlineBrush = null; }
                if (overlayResource1 != null) { try { overlayResource1.Dispose(); } catch { } overlayResource1 = null; }
                if (overlayResource2 != null) { try { overlayResource2.Dispose(); } catch { } overlayResource2 = null; }
                if (overlayResource3 != null) { try { overlayResource3.Dispose(); } catch { } overlayResource3 = null; }
                if (overlayResource4 != null) { try { overlayResource4.Dispose(); } catch { } overlayResource4 = null; }
                if (overlayResource5 != null) { try { overlayResource5.Dispose(); } catch { } overlayResource5 = null; }
                if (overlayResource6 != null) { try { overlayResource6.Dispose(); } catch { } overlayResource6 = null; }
                if (overlayResource7 != null) { try { overlayResource7.Dispose(); } catch { } overlayResource7 = null; }
                if (overlayResource8 != null) { try { overlayResource8.Dispose(); } catch { } overlayResource8 = null; }
                if (overlayResource9 != null) { try { overlayResource9.Dispose(); } catch { } overlayResource9 = null; }
                if (overlayResource10 != null) { try { overlayResource10.Dispose(); } catch { } overlayResource10 = null; }
                // Dropped so that the next RebuildSwapChain creates a new BitmapRenderer on the
                // new render target.
                bitmapRenderer = null;
            } catch (Exception ex) {
                try { Logger.Error("游戏", ex, MapName ?? "未知"); } catch { }
            }
        }

        /// <summary>
        /// Stops the frame loop, waits up to a second for it to leave, then releases everything it
        /// drew with, down to the device and the factories. Released members are set to null, so a
        /// second call does nothing.
        /// </summary>
        private void ReleaseDevices() {
            IsActive = false;
            try { renderThread?.Join(1000); } catch { }
            ReleaseResources();
            ClearTextCache();
            if (cacheTarget != null) { cacheTarget.Dispose(); cacheTarget = null; }
            if (overlayTarget != null) { overlayTarget.Dispose(); overlayTarget = null; }
            if (pathGeometry != null) { pathGeometry.Dispose(); pathGeometry = null; }
            if (d2dContext != null) { d2dContext.Dispose(); d2dContext = null; }
            if (RenderTarget != null) { RenderTarget.Dispose(); RenderTarget = null; }
            if (swapChain != null) { swapChain.Dispose(); swapChain = null; }
            if (d2dFactory != null) { d2dFactory.Dispose(); d2dFactory = null; }
            if (d3dDevice != null) { d3dDevice.Dispose(); d3dDevice = null; }
            if (dwriteFactory != null) { dwriteFactory.Dispose(); dwriteFactory = null; }
            if (wicFactory != null) { wicFactory.Dispose(); wicFactory = null; }
        }

        public void ResizeToPictureBox(PictureBox pb) { // 指定参与渲染的Form尺寸变化时，动态调整对应Bitmap尺寸
            SetPendingSize(pb.Width, pb.Height);
        }
        /// <summary>
        /// Values below 1 are never treated as whole; the tolerance of 0.01 accepts float noise
        /// such as 1.999 as 2.
        /// </summary>
        private static bool IsWholeScale(float x) {
            if (x < 1f) return false;
            return Math.Abs(x - Math.Round(x)) < 0.01f;
        }

        /// <summary>
        /// Clears the tile, collision and mask grids of the previous screen.
        /// </summary>
        private void RebuildTileGrid() {
            Array.Clear(TileGrid, 0, TileGrid.Length);
            Array.Clear(collisionMap, 0, collisionMap.Length);
            Array.Clear(maskBuffer, 0, maskBuffer.Length);
        }

        /// <summary>
        /// Shows the screen the server selected: its name (CurrentProfile, set with the screen's
        /// other values) becomes the map that is drawn and hit-tested, the map's resource sets are
        /// loaded again and the old tile grids are dropped. Called after every other screen value
        /// is set.
        /// </summary>
        public void ReloadPage() {
            MapName = CurrentProfile ?? StringTable.GetString31();
            LoadPrimaryProfile();
            LoadSecondaryProfile();
            LoadPrimaryEntryIndex();
            LoadSecondaryEntryIndex();
            RebuildTileGrid();
            MarkRedrawPending();
        }

        public void ResetView() {
            _ = IsRegistryInstalled;
            RebuildTileGrid();
            this.ReloadPage();
#if LOST_PARTS // u is lost: no file defines it and nothing shows what it did (README, "Parts left out").
            _ = new u();
#endif
        }

        // The connection to the game server: the socket, its stream (written by SendLineAsync) and
        // the reader that hands the server's messages to MessageHandlers.
        private System.Net.Sockets.TcpClient tcpClient;
        private System.IO.Stream tcpStream;
        private PacketReader packetState;
        private const int DefaultServerPort = 7000;

        /// <summary>
        /// Connects to the game server named by the settings (keys ServerHostKey/ServerPortKey in
        /// the settings file, default DefaultServerHost and DefaultServerPort) and starts reading its
        /// messages. A failed connect is logged and leaves the window without a connection.
        /// </summary>
        public async System.Threading.Tasks.Task ConnectToServerAsync() {
            System.Text.StringBuilder hostSetting = new System.Text.StringBuilder(255);
            GetPrivateProfileString(ResolveConfigDirectory(), StringTable.ServerHostKey(), StringTable.DefaultServerHost(), hostSetting, 255, Application.StartupPath + StringTable.GetString330());
            System.Text.StringBuilder portSetting = new System.Text.StringBuilder(255);
            GetPrivateProfileString(ResolveConfigDirectory(), StringTable.ServerPortKey(), DefaultServerPort.ToString(), portSetting, 255, Application.StartupPath + StringTable.GetString330());
            if (!int.TryParse(portSetting.ToString(), out int port)) port = DefaultServerPort;
            CloseStreams();
            System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient();
            try {
                await client.ConnectAsync(hostSetting.ToString(), port);
            } catch (Exception ex) {
                try { client.Close(); } catch { }
                try { Logger.Log(StringTable.GetString1831(), ex, hostSetting + StringTable.GetString80() + port); } catch { }
                return;
            }
            tcpClient = client;
            tcpStream = client.GetStream();
            packetState = new PacketReader(tcpStream);
            packetState.Start();
        }

        private void CloseStreams() {
            try {
                if (packetState != null) {
                    // The packet state is stopped before the stream and client are closed, so
                    // nothing reads from a closed stream.
                    packetState.Stop();
                    packetState = null;
                }
                if (tcpStream != null) {
                    try { tcpStream.Close(); tcpStream.Dispose(); } catch { }
                    tcpStream = null;
                }
                if (tcpClient != null) {
                    try { tcpClient.Close(); tcpClient.Dispose(); } catch { }
                    tcpClient = null;
                }

                // Resetting playerId means later lookups by player id no longer match the old
                // connection's avatar.
                playerId = 0;
            } catch { }
        }
        public void AimGameObject(long no, int speed = 0) {
            // Clear previous keys to stop movement
            var protoMe = GameObjectMap()[no];
            // Previous velocity is cleared first, so an axis that is already aligned with the
            // target ends with speed 0 on that axis.
            protoMe.SX = 0;
            protoMe.SY = 0;
            // 速度参数：使用显式值控制行走速度（像素/帧）— 默认为 4
            protoMe.moveBudget = 0.0;
            // Speed is taken from the call, then from the object itself, then falls back to 4 when
            // both are zero.
            if (speed == 0) speed = protoMe.speed;
            if (speed == 0) speed = 4;

            //计算玩家所在位置
            int vx = (protoMe.no != playerId) ? protoMe.VX : protoMe.OX;

            //计算距离
            long dy_double = ((protoMe.no != playerId) ? protoMe.VY : protoMe.OY) - protoMe.TY;

            // 计算玩家的下标
            long idx_me_double = vx * 2L + (protoMe.hX ? 1 : 0);
            // X is compared in half-tile units: tile*2 plus 1 for the half flag. For example tile
            // 5 with the half flag is 11 and tile 6 without it is 12, so dx is -1 and the object
            // moves right.
            long idx_other_double = protoMe.TX * 2L + (protoMe.tHalfX ? 1 : 0);
            long dx_double = idx_me_double - idx_other_double;
            // Only the sign of each difference matters; movement is a fixed step toward the target
            // on each axis and never overshoot-corrected here.
            if (dy_double < 0) protoMe.SY = speed;
            if (dy_double > 0) protoMe.SY = -speed;
            if (dx_double > 0) protoMe.SX = -speed;
            if (dx_double < 0) protoMe.SX = speed;
        }

        private bool hasJoinedRoom;
        private bool isUserSaleEnabled;
        private CachedBitmap hudPanel;

        /// <summary>
        /// The three actions of the board's context menu for an item object (contextTargetId); the
        /// tray menu's three items run the same ones.
        /// </summary>
        private void RunFirstMenuAction() {
            OnReportClick(this, EventArgs.Empty);
        }
        private void RunSecondMenuAction() {
            OnFeedbackClick(this, EventArgs.Empty);
        }
        private void RunThirdMenuAction() {
            OnMenuHide(this, EventArgs.Empty);
        }
        /// <summary>Reports the object to the server.</summary>
        private void OnReportClick(object sender, EventArgs e) {
            if (contextTargetId <= 0) return;
            var request = new Dictionary<string, string> { { StringTable.GetString426(), StringTable.ReportObjectType() }, { StringTable.GetString428(), contextTargetId.ToString() } };
            ValidateAsync(DictionaryEncoder.Encode(request));
        }
        /// <summary>Sends the player's reaction to the object to the server.</summary>
        private void OnFeedbackClick(object sender, EventArgs e) {
            if (contextTargetId <= 0) return;
            var request = new Dictionary<string, string> { { StringTable.GetString426(), StringTable.ObjectFeedbackType() }, { StringTable.GetString428(), contextTargetId.ToString() } };
            ValidateAsync(DictionaryEncoder.Encode(request));
        }
        /// <summary>The menu's last item closes the menu and leaves the object alone.</summary>
        private void OnMenuHide(object sender, EventArgs e) {
            trayMenu.Hide();
        }

        // 鼠标事件处理程序
        private void OnMouseUp(object? sender, EventArgs e) {
            this.inputBox.Focus();
            var me = (MouseEventArgs)e;

            switch (me.Button) {
                // 左键
                case MouseButtons.Left:
                    // 基本防双击响应
                    var timeSpan = DateTime.Now - lastRedrawTime;
                    // Left clicks within 100 ms of the last accepted click are ignored; the
                    // timestamp is shared with right clicks.
                    if (timeSpan.TotalMilliseconds < 100) break; // 小于 100ms 不响应
                    lastRedrawTime = DateTime.Now; // 更新时间
                    if (isTimingActive) {
                        ReportElapsed();
                        return;
                    }
                    // Holding Ctrl skips the room-join branch and lets the click fall through to
                    // the object and seat handling.
                    if (SelectedObjectHandle > 1 && ((int)ModifierKeys & (int)Keys.Control) == 0) {
                        if (!hasJoinedRoom) { // 未进入沙蚕共享
                            var outerObj1 = new Dictionary<string, string> { { "cmd", "joinUserRoom" }, { "roomId", SelectedObjectHandle.ToString() } };
                            ValidateAsync(DictionaryEncoder.Encode(outerObj1));
                            var se = Instance();
                            se.SetStatusText($"正在进入沙蚕共享 ({16}%)");
                        }
                        return;
                    }
                    try {
                        if (hoveredObjectId > 0 && GameObjectMap()[hoveredObjectId].ClickEvent != 0) {
                            var clk = GameObjectMap()[hoveredObjectId].ClickEvent;
                            var saleId = GameObjectMap()[hoveredObjectId].saleId;
                            var isUserSale = isUserSaleEnabled && !string.IsNullOrEmpty(saleId) && saleId[0] == 'U';
                            // Event 201 is left to the right-click handler, which asks for
                            // confirmation, and user sales marked with 'U' are not sent from a
                            // left click.
                            if (clk != 201 && !isUserSale) {
                                var outerObj = new Dictionary<string, string> { { "cmd", "ClickEvent" }, { "opt", clk.ToString() }, { "detId", saleId } };
                                ValidateAsync(DictionaryEncoder.Encode(outerObj));
                                return;
                            }
                        }
                    } catch { }
                    if (((int)ModifierKeys & (int)Keys.Alt) == (int)Keys.Alt) {
                        var vr = 0L;
                        var inRoom = 0;
                        // When HoverY is zero or disabled, the hit test is shifted 16 pixels down
                        // and the row offset j becomes 2 instead of 3, so both paths give the same
                        // tile row.
                        var camTop = (HoverY == 0u || HoverYDisabled) ? mouseY + 16 : mouseY;
                        foreach (EffectSource cl in effects) {
                            if (cl.HitTest(mouseX, camTop)) {
                                var j = (HoverY == 0u || HoverYDisabled) ? 2 : 3;
                                vr = (int)((long)HoverY + (cl.Top - 16) / 32) + j;
                                var ax = (int)Math.Floor((cl.Left - 32) / (double)32);
                                inRoom = ((int)HoverX + 2) * 2 + ax;
                            }
                        }
                        var tObj = GameObjectMap().TryGetValue(playerId, out var tMe) && tMe.hX ? 1 : 0;
                        var effBase = (int)CursorTileX * 2 + tObj;
                        // stepD compares the target and current positions in half-tile columns,
                        // and stepWrite compares rows; together they pick a direction code.
                        var stepD = inRoom - effBase;
                        var stepAbove = stepD < 0L;
                        var stepTooFar = stepD > 1L;

                        var stepWrite = (int)(vr - (long)CursorTileY);
                        var stepRead = stepWrite < 0L;
                        var stepBelow = stepWrite > 0L;

                        // Defaults to 2 for any sign combination that no rule below matches,
                        // including no movement.
                        var stepIndex = 2;
                        if (!stepRead && stepBelow && stepAbove && !stepTooFar) stepIndex = 1;
                        if (!stepRead && stepBelow && !stepAbove && !stepTooFar) stepIndex = 2;
                        if (!stepRead && stepBelow && !stepAbove && stepTooFar) stepIndex = 3;
                        if (!stepRead && !stepBelow && stepAbove && !stepTooFar) stepIndex = 4;
                        if (!stepRead && !stepBelow && !stepAbove && stepTooFar) stepIndex = 6;
                        if (stepRead && !stepBelow && stepAbove && !stepTooFar) stepIndex = 7;
                        if (stepRead && !stepBelow && !stepAbove && !stepTooFar) stepIndex = 8;
                        if (stepRead && !stepBelow && !stepAbove && stepTooFar) stepIndex = 9;

                        var testObj1 = new Dictionary<string, string> { { "cmd", "guestSeatMove" }, { "toX", CursorTileX.ToString() }, { "toY", CursorTileY.ToString() }, { "type", stepIndex.ToString() } };
                        ValidateAsync(DictionaryEncoder.Encode(testObj1));
                        return;
                    }
                    foreach (EffectSource cl in effects) {
                        if (cl.HitTest(mouseX, mouseY)) {
                            foreach (uint[] bx in PixelRows) {
                                uint vs = bx[0];
                                uint vt = bx[1];
                                uint vu = bx[2];
                                uint vv = bx[3];
                                uint vw = bx[4];
                                // The seat's pixel bounds are turned into tiles (64 px wide, 32 px
                                // tall) and checked against the hovered tile, inclusive on both
                                // ends.
                                if (vs != 0 && (long)HoverX + cl.Left / 64 + 1 >= vt / 64 &&
                                    (long)HoverY + cl.Top / 32 + 1 >= vu / 32 &&
                                    (long)HoverX + cl.Left / 64 + 1 <= vv / 64 &&
                                    (long)HoverY + cl.Top / 32 + 1 <= vw / 32) {
                                    if (IsMuted) {
                                        AppendLine("座位 " + MapName + StringTable.GetString265() + vs.ToString());
                                    }
                                    var outerObj1 = new Dictionary<string, string> { { "cmd", "handsUpOrDown" }, { "seatIndex", vs.ToString() } };
                                    ValidateAsync(DictionaryEncoder.Encode(outerObj1));
                                }
                            }
                            if (GameObjectMap().ContainsKey(playerId)) {
                                var player = GameObjectMap()[playerId];
                                int ioh = 2;
                                int iox = (int)(HoverY + Math.Floor((mouseY - 16) / (double)32)) + ioh, ioo = (int)Math.Floor((mouseX - 16) / (double)32);
                                // ax is a half-tile column index: txy is the whole tile (ax>>1),
                                // and the low bit is the half flag, so ax 13 means tile 6 plus
                                // half.
                                int ax = ((int)HoverX + 2) * 2 + ioo - 1, txy = ax >> 1;
                                bool txj = (ax & 1) != 0;
                                // A move is only sent when the clicked half-tile position differs
                                // from the player's current one.
                                if ((player.OX != txy || player.OY != iox || player.tHalfX != txj)) {
                                    ValidateAsync(DictionaryEncoder.Encode(txy, iox, player.OX, player.OY, txj ? 1 : 0));
                                }
                            }
                        }
                    }
                    break;
                // 右键
                case MouseButtons.Right:
                    // 基本防双击响应
                    var timeSpanRight = DateTime.Now - lastRedrawTime;
                    // Uses the same 100 ms debounce and shared timestamp as the left button.
                    if (timeSpanRight.TotalMilliseconds < 100) break; // 小于 100ms 不响应
                    lastRedrawTime = DateTime.Now; // 更新时间
                    if (SelectedObjectHandle > 0 && GameObjectMap().TryGetValue(SelectedObjectHandle, out var selected) && selected.type == StringTable.GetString69()) {
                        GameActions.HandleObjectClick(SelectedObjectHandle);
                        return;
                    }
                    if (hoveredObjectId > 0 && GameObjectMap().ContainsKey(hoveredObjectId) && GameObjectMap()[hoveredObjectId].ClickEvent == 201) {
                        if (MessageDialog.ShowConfirm((GameObjectMap()[hoveredObjectId].name ?? "该角色") + " 确认操作？", "提示") == DialogResult.Yes) {
                            var outerObj = new Dictionary<string, string> { { "cmd", "ClickEvent" }, { "opt", "201" }, { "detId", GameObjectMap()[hoveredObjectId].saleId } };
                            ValidateAsync(DictionaryEncoder.Encode(outerObj));
                        }
                        return;
                    }
                    // The hovered id is checked against the map before the indexer is used.
                    if (hoveredObjectId > 0 && GameObjectMap().ContainsKey(hoveredObjectId) && GameObjectMap()[hoveredObjectId].level != 0) {
                        var k = GameObjectMap()[hoveredObjectId].no;
                        var out1 = new Dictionary<string, string> { { "cmd", "wayPlayerInfo" }, { "no", k.ToString() } };
                        ValidateAsync(DictionaryEncoder.Encode(out1));
                        return;
                    }
                    if (contextTargetId > 0) {
                        if (IsRegistryInstalled) {
                            PopupMenu.ShowMenu(canvas.PointToScreen(new Point(mouseX, mouseY)), new (string, Action)[] {
                                ("选项一", new Action(RunFirstMenuAction)),
                                ("选项二", new Action(RunSecondMenuAction)),
                                ("选项三", new Action(RunThirdMenuAction))
                            });
                            return;
                        }
                        trayMenu.Show(canvas, new Point(mouseX, mouseY));
                        return;
                    }
                    var x = me.X - 64 - frameRate;
                    var y = me.Y - 32 - offsetY;
                    // Column is in half-tile units with a 16 px rounding offset; odd columns use a
                    // row offset of -8 instead of +16, because those tiles are shifted by half a
                    // row.
                    int inJ = (int)HoverX * 2 + (x + 16) / 32 + 2, inJy = (int)HoverY + (y + 16) / 32 + 1;
                    if (inJ % 2 == 1) {
                        inJy = (int)HoverY + (y - 8) / 32 + 1;
                    }
                    // One move is sent for each effect whose hit test passes, so overlapping
                    // effects can send more than one.
                    foreach (EffectSource cl in effects) {
                        if (cl.HitTest(mouseX, mouseY)) {
                            Dictionary<string, string> obj1 = new Dictionary<string, string> { { "cmd", "wayseatMove" }, { "toX", inJ.ToString() }, { "toY", inJy.ToString() } };
                            ValidateAsync(DictionaryEncoder.Encode(obj1));
                        }
                    }
                    break;
            }
        }

        private void OnResizeEvent(object? sender, EventArgs e) {
            this.BeginShake(canvas);
            StartRenderLoop();
        }

        public void LoadMap(string path) {
            hudPanel = ResourceLoader.LoadEntryIndex(path);
            if (hudPanel == null) { return; }
            var i = 0;
            // Each tile is painted in the order the panel gives; the counter i is never read.
            foreach (uint tile in hudPanel.Tiles()) {
                hudPanel.PaintTile(tile);
                i += 1;
            }
        }
    }
}
