using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System.Runtime;
using App.Strings;
using App.Common;

namespace Overlay
{
    public partial class OverlayForm : Form
    {
        private Thread renderThread;
        private long lastTickMs;
        private double accumulatedMs;
        private double moveSpeedFactor;
        private int movementStep;
        private bool isRendering;
        private bool forceRender;
        private bool postDrawPending;
        private bool layoutDirty;
        private bool overlayDirty;
        private bool hasMovingObjects;
        private bool TimingEnabled;
        private int frameSamples;
        private double frameMsTotal;
        private double frameMsMax;
        private double lastDrawMs;
        private int drawSamples;
        private double drawMsTotal;
        private double drawMsMax;
        private long lastReportTick;
        private int reportIndex;
        private int skippedFrames;
        private double endDrawMsTotal;
        private double presentMsTotal;
        private int renderErrors;
        private double extraMsTotal1;
        private double extraMsTotal2;
        private int PeakCount;
        private int bannerAlpha;
        private long timingStartTick;
        private int timingFrameCount;
        private double timingTotalMs;
        private double timingMaxMs;
        private int timingSampleCount;
        private double timingRenderMs;
        private double timingPresentMs;
        private int timingSlowFrames;
        private readonly Dictionary<string, long> stageSuppressUntil = new();
        private int effectiveScrollX;
        private int effectiveScrollY;
        private float scaleX;
        private float scaleY;
        private int frameRate;
        private int pixelOffsetY;
        private int dragX;
        private int dragY;
        private float cameraCenterX;
        private float cameraCenterY;
        private float OffsetX;
        private float OffsetY;
        private bool isLeftDown;
        private bool isRightDown;
        private float FlashOffsetX;
        private float FlashOffsetY;
        private bool showHighlight;
        private Vortice.Direct2D1.ID2D1SolidColorBrush maskBrush;
        private Vortice.Direct2D1.ID2D1SolidColorBrush highlightFillBrush;
        private Vortice.Direct2D1.ID2D1SolidColorBrush highlightStrokeBrush;

        private bool panelsBuilt;

        public void RebuildPanels()
        {
            // 防止重复调用
            if (panelsBuilt) return;
            // The flag is set before the try, so a failed build is never retried. The catch only
            // makes the old content panel visible again.
            panelsBuilt = true;

            try
            {
                // The old panels are hidden and chatLog/inputBox are detached, not disposed,
                // because ConversationView takes over those same controls.
                if (contentPanel != null) contentPanel.Visible = false;
                if (footerPanel != null) footerPanel.Visible = false;
                if (chatPanel != null) chatPanel.Visible = false;

                // 仅从源容器移除（不 Dispose）
                if (chatPanel != null && chatPanel.Controls.Contains(chatLog))
                {
                    chatPanel.Controls.Remove(chatLog);
                }
                if (footerPanel != null && footerPanel.Controls.Contains(inputBox))
                {
                    footerPanel.Controls.Remove(inputBox);
                }

                topToolbar = new ShimmerBar
                {
                    Dock = DockStyle.Bottom
                };
                // Both toolbars dock to the bottom. WinForms docks later-added controls further
                // inward, so bottomToolbar ends up above topToolbar.
                Controls.Add(topToolbar);

                bottomToolbar = new ConversationView(chatLog, inputBox)
                {
                    Dock = DockStyle.Bottom,
                    Height = 180
                };
                bottomToolbar.MinimumSize = new Size(0, 80);
                Controls.Add(bottomToolbar);

                topToolbar.ResizeTarget = bottomToolbar;

                // 绑定事件
                topToolbar.HeightChanged += OnHomeAction;
                bottomToolbar.SizeChanged += OnChatPanelResized;
                topToolbar.Clicked += FocusOutputBox;

                // 托管面板 Click 事件处理
                BindClick(topToolbar.ToolButton1, ShowHomePanel);
                BindClick(topToolbar.ToolButton2, ShowCommandPanel);
                BindClick(topToolbar.ToolButton3, ShowFilePanel);
                BindClick(topToolbar.ToolButton4, ShowOptionsPanel);
                BindClick(topToolbar.ToolButton5, OnHistoryClick);
                BindClick(topToolbar.ToolButton6, OnUpdateClick);
                BindClick(topToolbar.ToolButton7, ShowSettingsPanel);
                BindClick(topToolbar.ToolButton8, OnNewTabClick);
                BindClick(topToolbar.ToolButton9, ShowDataPanel);
                BindClick(topToolbar.ToolButton10, OpenViewerWindowWithLog);
                BindClick(topToolbar.ToolButton11, ShowSearchPanel);

                // 输入框鼠标事件
                topToolbar.ToolButton12.MouseDown += ShowOptionsPanel;
                topToolbar.ToolButton12.MouseUp += OnIndicatorMouseDown;
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.GetString622() + ex.Message);
                // 失败时降级：恢复内容面板可见性
                if (contentPanel != null) contentPanel.Visible = true;
            }
        }

        public void SetProgress(int a, int b)
        {
            if (topToolbar == null) return;
            // Percent is capped at 100, and b <= 0 gives 0. The long cast stops a * 100 from
            // overflowing. Example: a = 30_000_000, b = 40_000_000 gives 75.
            int p = b > 0 ? (int)Math.Min(100, (long)a * 100 / b) : 0;
            topToolbar.Badge.Percent = p;
            topToolbar.Badge.SetDetail(a, b);
        }

        // 请求重绘进度面板
        public void RefreshProgress()
        {
            topToolbar?.Badge.Invalidate();
        }

        public void SetBounds(int a, int b)
        {
            if (topToolbar == null) return;
            topToolbar.Badge.Value = a;
            topToolbar.Badge.Total = b;
        }

        public void SetCounter(long a)
        {
            if (topToolbar == null) return;
            topToolbar.Overflow.Value = a;
        }

        public void SetLevel(int a)
        {
            if (topToolbar == null) return;
            topToolbar.ToolButton6.BadgeCount = a;
        }

        // 停止覆盖面板上的动画并重绘
        public void RefreshViews()
        {
            topToolbar?.Rebuild();
            ((Control)topToolbar)?.Invalidate();
            ((Control)bottomToolbar)?.Invalidate();
        }

        private void RaiseLoaded()
        {
            try { LayoutConsole(this, EventArgs.Empty); }
            catch { }
            try { if (isBorderlessMode) ShowStatusLater(StringTable.GetString623()); }
            catch { }
        }

        // 通用 Click 事件注册
        private void BindClick(Control a, EventHandler b)
        {
            a.Click += delegate(object sender, EventArgs args)
            {
                b?.Invoke(sender, args);
            };
        }

        public void UpdateCamera()
        {
            effectiveScrollX = ScrollX;
            effectiveScrollY = ScrollY;
            // Scroll only counts on an axis whose hover value is non-zero and which is neither
            // disabled nor locked.
            if (HoverX == 0 || HoverXDisabled || HoverXLocked) effectiveScrollX = 0;
            if (HoverY == 0 || HoverYDisabled || HoverYLocked) effectiveScrollY = 0;

            // 计算进度条区域高度（使用实际控件高度）
            int progressBarHeight = topToolbar != null && bottomToolbar != null ? topToolbar.Height + bottomToolbar.Height : contentPanel.Height;
            float a, b;

            // 游戏渲染区域
            var clientSz = ClientSize;
            int clientWidth = clientSz.Width;
            // The game area height is the client height minus the toolbars, and never less than 1.
            // The scale is floored at 0.01 so the divisions below cannot blow up.
            int clientHeight = Math.Max(1, ClientSize.Height - progressBarHeight);

            float _rcVsRaw = Math.Max(GetEffectiveScale(), 0.01f);
            // These are the tiles visible at the current scale, with tiles 64 px wide and 32 px
            // tall. Example: 1280 px wide at scale 2 gives 1280 / 64 / 2 = 10 columns.
            int zmChoice = (int)(clientWidth / 64 / _rcVsRaw);
            int canChoice = (int)(clientHeight / 32 / _rcVsRaw);

            // An axis counts as full when the whole map is narrower than the view. A map size of 0
            // is never full.
            bool isZmFull = (mapWidth2 > 0) && (mapWidth2 < zmChoice);
            bool isCanFull = (mapHeight2 > 0) && (mapHeight2 < canChoice);
            isLeftDown = isZmFull;
            isRightDown = isCanFull;

            int camLeft, camTop;
            // 相机坐标计算
            if (GameObjectMap().TryGetValue(playerId, out Quavarex.GameObject mcCo) && mcCo != null)
            {
                // The player's world position is tile * size plus a half-tile shift when hX is
                // set, plus the pixel offset. The camera puts the player near the view centre and
                // is clamped to [0, max].
                int mapStartWorldX = mcCo.OX * 64 + (mcCo.hX ? 32 : 0) + mcCo.PX;
                int mapStartWorldY = mcCo.OY * 32 + mcCo.PY;
                int maxLeft = Math.Max(0, (mapWidth2 - ViewWidth + 3) * 64 + 64);
                int maxTop = Math.Max(0, (mapHeight2 - ViewHeight + 3) * 32 + 32);
                camLeft = Math.Clamp(mapStartWorldX - ((GetHalfColumnCount() * 64) - 64), 0, maxLeft);
                camTop = Math.Clamp(mapStartWorldY - ((GetHalfRowCount() * 32) - 32), 0, maxTop);
                // The view origin follows the camera: the tile it starts in, so that the offset
                // below keeps only the pixels into that tile.
                HoverX = (uint)(camLeft / 64);
                HoverY = (uint)(camTop / 32);
            }
            else
            {
                camLeft = (int)(HoverX * 64) + ((isZmFull || HoverXDisabled || HoverX == 0) ? 0 : (64 + effectiveScrollX));
                camTop = (int)(HoverY * 32) + ((isCanFull || HoverYDisabled || HoverY == 0) ? 0 : (32 + effectiveScrollY));
            }

            // 计算背景偏移
            a = (int)(HoverX * 64) - camLeft;
            b = (int)(HoverY * 32) - camTop;

            scaleX = a;
            scaleY = b;
            frameRate = (int)a;
            pixelOffsetY = (int)b;
            dragX = camLeft;
            dragY = camTop;

            // ------ 玩家摄像机居中控制 ------
            float posLeft = canvas.Width / 2.0f;
            float posTop = canvas.Height / 2.0f;

            // Player centring applies only when zoomed in. At scale 1 or below, the zoom pivot
            // stays at the canvas centre.
            if (GetEffectiveScale() > 1.0f && GameObjectMap().TryGetValue(playerId, out Quavarex.GameObject playerObj))
            {
                float vOffset = (isCanFull || HoverYDisabled || HoverY == 0) ? 32 : 0;
                float pWorldX = (playerObj.OX - HoverX) * 64L + (playerObj.hX ? 32 : 0) + playerObj.PX + a;
                float pWorldY = (playerObj.OY - HoverY) * 32L + vOffset + playerObj.PY + b;

                int relCharX = playerObj.OX - (int)HoverX;
                int relCharY = playerObj.OY - (int)HoverY;

                if (!isZmFull)
                {
                    if (HoverXDisabled && relCharX < 4)
                    {
                        // Near a disabled or locked map edge the pivot is pushed outward so the
                        // zoom doesn't pull the view past the edge. This is skipped when that axis
                        // already fits.
                        pWorldX -= 256;
                    }
                    else if (HoverXLocked && relCharX >= zmChoice - 4)
                    {
                        pWorldX += 128;
                    }
                }

                if (!isCanFull)
                {
                    if (HoverYDisabled && relCharY < 4)
                    {
                        pWorldY -= 64;
                    }
                    else if (HoverYLocked && relCharY >= canChoice - 4)
                    {
                        pWorldY += 64;
                    }
                }

                // 原始坐标边缘吸附（贴墙矫正）
                int loCX = playerObj.OX;
                int loCY = playerObj.OY;

                if (!isZmFull)
                {
                    // Within a few tiles of a map edge the pivot snaps to a fixed position beyond
                    // that edge. This overrides the shift above.
                    if (loCX <= 2) pWorldX = -64;
                    else if (loCX >= mapWidth2 - 4) pWorldX = (zmChoice + 2) * 64;
                }

                if (!isCanFull)
                {
                    if (loCY <= 2) pWorldY = -32;
                    else if (loCY >= mapHeight2 - 4) pWorldY = (canChoice + 1) * 32;
                }

                if (isZmFull && isCanFull)
                {
                    posLeft = 64f;
                    posTop = 32f;
                }
                else if (isZmFull)
                {
                    posLeft = 64f;
                    float yScale = 0.8f;
                    posTop = pWorldY * yScale + posTop * (1.0f - yScale);
                }
                else if (isCanFull)
                {
                    posTop = 32f;
                    float xScale = 0.8f;
                    posLeft = pWorldX * xScale + posLeft * (1.0f - xScale);
                }
                else
                {
                    // Follow strength grows with zoom: 0 at scale 1, reaching the full 0.8 at
                    // scale 1.5 and above. Example: scale 1.25 gives 0.5 * 0.8 = 0.4.
                    float fillFactorX = Math.Min((GetEffectiveScale() - 1.0f) * 2.0f, 1.0f);
                    float lerpRatioX = 0.8f * fillFactorX;
                    posLeft = pWorldX * lerpRatioX + posLeft * (1.0f - lerpRatioX);
                    posTop = pWorldY * lerpRatioX + posTop * (1.0f - lerpRatioX);

                    float cpL = (GetEffectiveScale() - 1.0f) * 64f;
                    posTop -= cpL;
                }
            }

            // 记录期望的相机位置
            cameraCenterX = posLeft;
            cameraCenterY = posTop;

            UpdateFlash();

            // 统一变换矩阵
            var mat = new System.Numerics.Matrix3x2
            {
                M11 = GetEffectiveScale(), M12 = 0f,
                M21 = 0f, M22 = GetEffectiveScale(),
                M31 = posLeft * (1.0f - GetEffectiveScale()) + a * GetEffectiveScale() + FlashOffsetX,
                M32 = posTop * (1.0f - GetEffectiveScale()) + b * GetEffectiveScale() + FlashOffsetY
            };
            RenderTarget.Transform = mat;
            // 缓存实际写入的 M31/M32/zoom
            OffsetX = mat.M31;
            OffsetY = mat.M32;
            alpha = GetEffectiveScale();

            // 地图放大时禁用反锯齿
            RenderTarget.AntialiasMode = GetEffectiveScale() > 1.0f ? Vortice.Direct2D1.AntialiasMode.Aliased : Vortice.Direct2D1.AntialiasMode.PerPrimitive;

            // The clear comes after the transform is set and inside BeginDraw, so the camera stage
            // has to run first each frame.
            RenderTarget.Clear(new Vortice.Mathematics.Color4(0.0f, 0.0f, 0.0f, 1.0f));
        }

        private void DrawCursorHighlight()
        {
            // 绘制玩家周围的高亮框 - 受显示开关控制
            if (!showHighlight || RenderTarget == null) return;

            Quavarex.GameObject mainObj;
            if (!GameObjectMap().TryGetValue(playerId, out mainObj)) return;
            var relChr = GetJobLevelBonus();
            float relLeft = (mainObj.OX - HoverX) * 64 + mainObj.PX + (mainObj.hX ? 32 : 0);
            float relTop = (mainObj.OY - HoverY) * 32 - 32 + mainObj.PY;
            float lenX = relChr * 64;
            float lenY = relChr * 32;

            // 创建高亮框画刷
            if (highlightFillBrush == null)
                highlightFillBrush = RenderTarget.CreateSolidColorBrush(new Vortice.Mathematics.Color4(0.2f, 1.0f, 0.3f, 0.22f));
            if (highlightStrokeBrush == null)
                highlightStrokeBrush = RenderTarget.CreateSolidColorBrush(new Vortice.Mathematics.Color4(0.1f, 0.8f, 0.2f, 0.6f));

            var rect = new Vortice.Mathematics.Rect(relLeft - lenX, relTop - lenY, lenX * 2, lenY * 2);
            RenderTarget.FillRectangle(ref rect, highlightFillBrush);
            RenderTarget.DrawRectangle(ref rect, highlightStrokeBrush, 1.5f);
        }

        /// <summary>
        /// 绘制地图区域之外的黑色遮罩。
        /// </summary>
        private void FillLetterbox()
        {
            if (RenderTarget == null) return;
            if (mapWidth2 <= 0 || mapHeight2 <= 0) return;

            var vpCheck = RenderTarget.Size;
            int vw = (int)vpCheck.Width;
            int vh = (int)vpCheck.Height;
            // The map's on-screen size comes from the cached zoom and offset. They are truncated
            // to int, so the mask may be off by up to one pixel.
            int mapW = (int)(mapWidth2 * 64 * alpha);
            int mapH = (int)(mapHeight2 * 32 * alpha);
            int effX = (int)OffsetX;
            int effY = (int)OffsetY;

            // 暂存变换矩阵，在标准像素坐标系中绘制遮罩
            var prevTransform = RenderTarget.Transform;
            RenderTarget.Transform = System.Numerics.Matrix3x2.Identity;
            try
            {
                // 复用已缓存的黑色画刷，避免每帧创建
                if (maskBrush == null)
                    maskBrush = RenderTarget.CreateSolidColorBrush(new Vortice.Mathematics.Color4(0f, 0f, 0f, 1f));

                Vortice.Mathematics.Rect area;

                // 地图左侧区域
                if (effX > 0)
                {
                    area = new Vortice.Mathematics.Rect(0, 0, effX, vh);
                    RenderTarget.FillRectangle(ref area, maskBrush);
                }

                // 地图右侧区域
                int mapRight = effX + mapW;
                if (mapRight < vw)
                {
                    area = new Vortice.Mathematics.Rect(mapRight, 0, vw - mapRight, vh);
                    RenderTarget.FillRectangle(ref area, maskBrush);
                }

                // 地图上侧区域（地图横向范围内）
                if (effY > 0)
                {
                    int xLeft = Math.Max(0, effX);
                    int xRight = Math.Min(vw, mapRight);
                    if (xRight > xLeft)
                    {
                        area = new Vortice.Mathematics.Rect(xLeft, 0, xRight - xLeft, effY);
                        RenderTarget.FillRectangle(ref area, maskBrush);
                    }
                }

                // 地图下侧区域（地图横向范围内）
                int mapBottom = effY + mapH;
                if (mapBottom < vh)
                {
                    int xLeft = Math.Max(0, effX);
                    int xRight = Math.Min(vw, mapRight);
                    if (xRight > xLeft)
                    {
                        area = new Vortice.Mathematics.Rect(xLeft, mapBottom, xRight - xLeft, vh - mapBottom);
                        RenderTarget.FillRectangle(ref area, maskBrush);
                    }
                }
            }
            finally
            {
                RenderTarget.Transform = prevTransform;
            }
        }

        /// <summary>包裹每帧绘制阶段的计时器。</summary>
        private void RunProfiled(string name, Action action)
        {
            // 自动降级：抛异常的阶段 30s 内跳过
            var key1 = MapName + StringTable.GetString624() + name;
            if (stageSuppressUntil.TryGetValue(key1, out var skipUntil) && skipUntil > Environment.TickCount64)
                return;

            long t0 = TimingEnabled ? System.Diagnostics.Stopwatch.GetTimestamp() : 0L;
            try
            {
                action();
            }
            catch (SharpGen.Runtime.SharpGenException) { throw; }
            catch (Exception ex)
            {
                // A failing stage is skipped for 30 s. The key holds the map name, so the same
                // stage is retried right away after a map change.
                stageSuppressUntil[key1] = Environment.TickCount64 + 30_000;
                try
                {
                    var site = (ex.TargetSite?.DeclaringType?.Name ?? StringTable.GetString625()) + StringTable.GetString242() + (ex.TargetSite?.Name ?? StringTable.GetString625());
                    Logger.Log(StringTable.GetString598() + name, ex, MapName + StringTable.GetString626() + site);
                }
                catch { }
            }
            finally
            {
                // t0 is 0 when timing was off at entry. The check keeps a stage started with
                // timing off from adding a bogus duration if timing is switched on mid-call.
                if (TimingEnabled && t0 != 0)
                {
                    double ms = (System.Diagnostics.Stopwatch.GetTimestamp() - t0) * 1000.0 / System.Diagnostics.Stopwatch.Frequency;
                    durations.TryGetValue(name, out var cur);
                    durations[name] = cur + ms;
                }
            }
        }

        /// <summary>左侧与顶部的黑色遮罩条。</summary>
        private void DrawHeaderBars()
        {
            if (RenderTarget == null) return;
            var prev = RenderTarget.Transform;
            RenderTarget.Transform = System.Numerics.Matrix3x2.Identity;
            try
            {
                // 复用已缓存的黑色画刷，避免每帧创建
                if (maskBrush == null)
                    maskBrush = RenderTarget.CreateSolidColorBrush(new Vortice.Mathematics.Color4(0f, 0f, 0f, 1f));
                int vw = canvas.Width;
                int vh = canvas.Height;
                // 左侧
                var bar = new Vortice.Mathematics.Rect(0, 0, 64, vh);
                RenderTarget.FillRectangle(ref bar, maskBrush);
                // 顶部
                bar = new Vortice.Mathematics.Rect(0, 0, vw, 32);
                RenderTarget.FillRectangle(ref bar, maskBrush);
            }
            finally { RenderTarget.Transform = prev; }
        }

        /// <summary>返回是否有待处理的绘制命令。</summary>
        private bool HasPendingWork()
        {
            lock (bitmapLock) return drawCommands.Count > 0;
        }

        /// <summary>返回任意对象是否仍有气泡动画在播放。</summary>
        private bool HasRecentChat()
        {
            foreach (var kv in GameObjectMap())
            {
                var obj = kv.Value;
                int ct = obj.ChatTime;
                // A timer over 0 counts as active when ct <= max(5, ct/3 + 3) + 1. In integer math
                // that holds only for ct up to 6.
                if (ct > 0 && ct <= Math.Max(5, ct / 3 + 3) + 1) return true;
            }
            return false;
        }

        /// <summary>
        /// Creates the device and the factories, then runs the frame loop on a background thread.
        /// A device that can't be made is logged, and the loop still runs: RebuildSwapChain keeps
        /// the size queued until there is a device, and nothing is drawn meanwhile.
        /// </summary>
        private void StartRenderLoop()
        {
            try
            {
                CreateDevices();
            }
            catch (Exception ex)
            {
                try { Logger.Log(StringTable.DeviceCreateFailed(), ex, MapName); } catch { }
            }
            renderThread = new Thread(RunRenderLoop) { IsBackground = true };
            renderThread.Start();
        }

        /// <summary>
        /// The per-frame object pass, run before each frame is drawn: the last frame's sprites go
        /// back to the pool, moving objects take their step, each object queues the sprites of its
        /// current frame, and so does the preview of an item dragged over the board. A failing
        /// object is logged and does not stop the others.
        /// </summary>
        private void UpdateGameObjects()
        {
            SpritePool.ReturnAll(activeItems);
            activeItems.Clear();
            bool moving = false;
            foreach (var kv in GameObjectMap())
            {
                Quavarex.GameObject gameObject = kv.Value;
                if (gameObject.SX != 0 || gameObject.SY != 0)
                {
                    MoveObject(gameObject);
                    moving = true;
                }
                RunAnimationAsync(gameObject).ContinueWith(MenuActions.Instance.LogTaskFailure, (this, gameObject, StringTable.AnimationTaskName()), System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
            }
            hasMovingObjects = moving;
            ResolveHoverTarget();
        }

        /// <summary>
        /// Walks a moving object toward its target (TX and tHalfX, TY) at SX/SY pixels per 16 ms
        /// of frame time, so the pace does not depend on the frame rate. X runs in half tiles of
        /// 32 px (hX is the half), Y in rows of 32 px, and PX/PY hold the pixels walked into the
        /// next cell. An axis that reaches its target stops there with its offset cleared.
        /// </summary>
        private void MoveObject(Quavarex.GameObject gameObject)
        {
            gameObject.moveBudget += moveSpeedFactor / 16.0;
            int steps = (int)gameObject.moveBudget;
            gameObject.moveBudget -= steps;
            if (steps == 0) return;
            if (gameObject.SX != 0)
            {
                int half = gameObject.OX * 2 + (gameObject.hX ? 1 : 0);
                int targetHalf = gameObject.TX * 2 + (gameObject.tHalfX ? 1 : 0);
                int pixels = gameObject.PX + gameObject.SX * steps;
                half += pixels / 32;
                pixels %= 32;
                if (gameObject.SX > 0 ? half >= targetHalf : half <= targetHalf)
                {
                    half = targetHalf;
                    pixels = 0;
                    gameObject.SX = 0;
                }
                gameObject.OX = half >> 1;
                gameObject.hX = (half & 1) != 0;
                gameObject.PX = pixels;
            }
            if (gameObject.SY != 0)
            {
                int row = gameObject.OY;
                int pixels = gameObject.PY + gameObject.SY * steps;
                row += pixels / 32;
                pixels %= 32;
                if (gameObject.SY > 0 ? row >= gameObject.TY : row <= gameObject.TY)
                {
                    row = gameObject.TY;
                    pixels = 0;
                    gameObject.SY = 0;
                }
                gameObject.OY = row;
                gameObject.PY = pixels;
            }
        }

        private void RunRenderLoop()
        {
            FrameStats.BeginSession();
            int frameCounter = 0;
            while (IsActive)
            {
                frameTimer.Restart();

                FrameStats.MarkFrame();

                if (hasPendingSize)
                {
                    RebuildSwapChain();
                }

                // 以 90ms 为步长推进动画计数
                long now = Environment.TickCount64;
                // Animation advances in fixed 90 ms steps. The first frame counts as one full
                // step. A gap over 1000 ms resets the accumulator instead of catching up. Example:
                // deltas of 60, 60 give 60 then 120, one step, leaving 30. The accumulator is
                // capped at 180, so one frame never banks more than two steps, yet only one step
                // is taken per frame.
                double delta = lastTickMs == 0 ? 90d : now - lastTickMs;
                lastTickMs = now;
                // 间隔超过 1 秒时重置，避免长时间阻塞后的跳帧
                if (delta > 1000)
                {
                    accumulatedMs = 0;
                    moveSpeedFactor = 0;
                    movementStep = 0;
                }
                else
                {
                    // A negative delta is clamped to 0, so a time step backwards never rewinds the
                    // accumulator.
                    if (delta < 0) delta = 0;
                    moveSpeedFactor = delta;
                    if (moveSpeedFactor > 180) moveSpeedFactor = 180;
                    accumulatedMs += moveSpeedFactor;
                    if (accumulatedMs > 180) accumulatedMs = 180;
                    movementStep = 0;
                    if (accumulatedMs >= 90)
                    {
                        accumulatedMs -= 90;
                        movementStep = 1;
                    }
                }

                try
                {
                    UpdateGameObjects();
                }
                catch (Exception ex)
                {
                    try { Logger.Log(StringTable.GetString627(), ex, null); } catch { }
                }

                if (movementStep > 0)
                {
                    animationPhase++;
                    foreach (var kv in GameObjectMap())
                    {
                        kv.Value.animationCount += 1;
                    }
                }

                bool hasWork = hasMovingObjects || EffectMode != 0 || layoutDirty || overlayDirty || NetworkSession.Instance().HasPending() || HasPendingWork() || HasRecentChat();
                // A frame is drawn when work is pending, an animation step is due, caching is off,
                // nothing has been presented yet, a post-draw task waits, or frameCount was
                // exactly 1 when swapped to 0. The exchange always clears the counter, so a
                // request is used up by this one frame even when other conditions already forced a
                // render.
                bool needsRender = forceRender || hasWork
                                   || movementStep > 0
                                   || DisableCache
                                   || !isRendering
                                   || postDrawPending
                                   || Interlocked.Exchange(ref frameCount, 0) == 1;
                if (!needsRender)
                {
                    skippedFrames++;
                }

                if (needsRender && RenderTarget != null && base.WindowState != FormWindowState.Minimized)
                {
                    try
                    {
                        RenderTarget.BeginDraw();
                        this.RunProfiled(StringTable.GetString628(), UpdateCamera);
                        this.RunProfiled(StringTable.GetString629(), RenderCachedMap);
                        this.RunProfiled(StringTable.GetString630(), RebuildResults);
                        this.RunProfiled(StringTable.GetString631(), DrawSprites);
                        this.RunProfiled(StringTable.GetString632(), DrawCursorHighlight);
                        this.RunProfiled(StringTable.GetString633(), DrawOverlay);
                        this.RunProfiled(StringTable.GetString634(), Draw);
                        this.RunProfiled(StringTable.GetString635(), DrawScene);

                        // Header bars draw after the scene but before the letterbox, so the
                        // letterbox and notifications still draw on top of them.
                        if (IsRegistryInstalled)
                        { this.RunProfiled(StringTable.GetString636(), DrawHeaderBars); }

                        this.RunProfiled(StringTable.GetString637(), FillLetterbox);
                        this.RunProfiled(StringTable.GetString638(), DrawNotificationStack);
                        this.RunProfiled(StringTable.GetString639(), DrawBanner);

                        // EndDraw 单独计时
                        long csc = TimingEnabled ? System.Diagnostics.Stopwatch.GetTimestamp() : 0L;
                        RenderTarget.EndDraw();
                        if (TimingEnabled && csc != 0)
                        {
                            endDrawMsTotal += (System.Diagnostics.Stopwatch.GetTimestamp() - csc) * 1000.0 / System.Diagnostics.Stopwatch.Frequency;
                        }

                        // The post-draw task runs after EndDraw, outside the draw session, and
                        // before Present.
                        if (postDrawPending)
                        {
                            postDrawPending = false;
                            this.RunProfiled(StringTable.GetString640(), RunPostDrawTask);
                        }

                        if (!DisableCache && swapChain != null)
                        {
                            long csd = TimingEnabled ? System.Diagnostics.Stopwatch.GetTimestamp() : 0L;
                            swapChain.Present(IsCaptureEnabled ? 1u : 0u, Vortice.DXGI.PresentFlags.None);
                            if (TimingEnabled)
                            {
                                double emit = (System.Diagnostics.Stopwatch.GetTimestamp() - csd) * 1000.0 / System.Diagnostics.Stopwatch.Frequency;
                                // Present times of 500 ms or more are left out of the average so
                                // one stall, such as a window drag, does not skew the report.
                                if (emit < 500) presentMsTotal += emit;
                            }
                            // isRendering turns true after the first successful Present. Until
                            // then every loop pass renders.
                            if (!isRendering) isRendering = true;
                        }
                        bannerAlpha = 0;
                    }
                    catch (SharpGen.Runtime.SharpGenException ex)
                    {
                        // 0x8899000C means the render target must be recreated. Resources are
                        // released and a pending resize to the canvas size is queued, so
                        // RebuildSwapChain runs at the top of the next loop pass.
                        if (ex.HResult == unchecked((int)0x8899000C))
                        {
                            // D2DERR_RECREATE_TARGET → 必须完整重建
                            ReleaseResources();
                            // 强制重置为当前实际客户区尺寸
                            try { this.SetPendingSize(canvas.Width, canvas.Height); } catch { }
                            Logger.Log(StringTable.GetString641(), ex, MapName + StringTable.GetString642());
                            bannerAlpha = 0;
                        }
                        else
                        {
                            Logger.Log(StringTable.GetString641(), ex, MapName + StringTable.GetString643() + ex.HResult.ToString(StringTable.GetString644()));
                        }
                    }
                    catch (Exception ex)
                    {
                        var site = (ex.TargetSite?.DeclaringType?.Name ?? StringTable.GetString625()) + StringTable.GetString242() + (ex.TargetSite?.Name ?? StringTable.GetString625());
                        Logger.Log(StringTable.GetString641(), ex, MapName + StringTable.GetString645() + site);
                        // bannerAlpha counts consecutive non-Direct2D draw failures. After three
                        // in a row the resources are rebuilt. A successful frame resets it to 0.
                        bannerAlpha++;
                        if (bannerAlpha >= 3)
                        {
                            ReleaseResources();
                            // 强制重置为实际客户区尺寸
                            try { this.SetPendingSize(canvas.Width, canvas.Height); } catch { }
                            try { Logger.Log(StringTable.GetString641(), ex, MapName + StringTable.GetString646() + bannerAlpha); } catch { }
                            bannerAlpha = 0;
                        }
                    }
                }

                frameTimer.Stop();
                int desiredMs = (int)frameTimer.ElapsedMilliseconds;

                // === 帧时序统计，每 20 秒汇总一次 ===
                if (TimingEnabled)
                {
                    double frameMs = frameTimer.Elapsed.TotalMilliseconds;
                    frameSamples++;
                    frameMsTotal += frameMs;
                    if (frameMs > frameMsMax) frameMsMax = frameMs;
                    // lastDrawMs is summed only when set during this frame and is cleared after
                    // each frame, so frames without a draw do not count toward the draw average.
                    if (lastDrawMs > 0)
                    {
                        drawSamples++;
                        drawMsTotal += lastDrawMs;
                        if (lastDrawMs > drawMsMax) drawMsMax = lastDrawMs;
                    }

                    // Aggregates are reported and reset at most every 20 s. frameSamples > 0 keeps
                    // the averages below from dividing by zero.
                    if (Environment.TickCount64 - lastReportTick >= 20000 && frameSamples > 0)
                    {
                        double avgFrame = frameMsTotal / frameSamples;
                        double avgDraw = drawSamples > 0 ? drawMsTotal / drawSamples : 0d;
                        double drawRatio = 100d * drawSamples / frameSamples;
                        string topStages = string.Join(StringTable.GetString265(), durations.OrderByDescending(kv => kv.Value).Take(7).Select(FormatDuration));
                        double avgEndDraw = endDrawMsTotal / frameSamples;
                        double avgPresent = presentMsTotal / frameSamples;
                        string report = StringTable.GetString647() + MapName
                            + StringTable.GetString412() + (IsCaptureEnabled ? 1 : 0)
                            + StringTable.GetString648() + frameSamples
                            + StringTable.GetString649() + skippedFrames
                            + StringTable.GetString650() + (100d * skippedFrames / frameSamples).ToString(StringTable.GetString403())
                            + StringTable.GetString651() + avgFrame.ToString(StringTable.GetString215())
                            + StringTable.GetString652() + frameMsMax.ToString(StringTable.GetString403())
                            + StringTable.GetString653() + avgEndDraw.ToString(StringTable.GetString215())
                            + StringTable.GetString654() + avgPresent.ToString(StringTable.GetString215())
                            + StringTable.GetString655() + drawSamples
                            + StringTable.GetString650() + drawRatio.ToString(StringTable.GetString403())
                            + StringTable.GetString656() + avgDraw.ToString(StringTable.GetString215())
                            + StringTable.GetString80() + drawMsMax.ToString(StringTable.GetString215())
                            + StringTable.GetString657() + renderErrors
                            + StringTable.GetString658() + extraMsTotal1.ToString(StringTable.GetString403())
                            + StringTable.GetString659() + extraMsTotal2.ToString(StringTable.GetString403())
                            + StringTable.GetString660() + PeakCount
                            + StringTable.GetString661() + topStages
                            + StringTable.GetString115();
                        try
                        {
                            Logger.Log(StringTable.GetString662() + (reportIndex++).ToString(), report, null);
                        }
                        catch { }
                        lastReportTick = Environment.TickCount64;
                        frameSamples = 0;
                        frameMsTotal = 0d;
                        frameMsMax = 0d;
                        drawSamples = 0;
                        drawMsTotal = 0d;
                        drawMsMax = 0d;
                        endDrawMsTotal = 0d;
                        presentMsTotal = 0d;
                        renderErrors = 0;
                        extraMsTotal1 = 0d;
                        extraMsTotal2 = 0d;
                        PeakCount = 0;
                        skippedFrames = 0;
                        durations.Clear();
                    }
                    lastDrawMs = 0d;
                }

                // Target is about 16 ms per frame, or 90 ms while minimized. Only the time spent
                // this frame is subtracted. Example: a 10 ms frame sleeps 6 ms, and a 20 ms frame
                // does not sleep.
                int sleepMs = (base.WindowState == FormWindowState.Minimized ? 90 : 16) - desiredMs;
                if (sleepMs > 0)
                {
                    Thread.Sleep(sleepMs);
                }

                frameCounter++;
                // Every 625 frames the FrameStats snapshot is taken, about every 10 s at 16 ms
                // frames. It is printed only when its first value is over 20.
                if (frameCounter >= 625)
                {
                    frameCounter = 0;
                    var (fwg, bib) = FrameStats.Snapshot();
                    if (fwg > 20) Console.WriteLine(StringTable.GetString663() + fwg.ToString(StringTable.GetString215()) + StringTable.GetString664() + bib.ToString(StringTable.GetString403()));
                }
            }
        }

        /// <summary>Asks the frame loop to draw the next frame even when nothing else changed.</summary>
        public void MarkRedrawPending()
        {
            Interlocked.Exchange(ref frameCount, 1);
        }

        /// <summary>The board zoom, 1.0 to 2.5 (Alt+wheel, Alt+0 resets it).</summary>
        private float GetEffectiveScale()
        {
            return fadeAmount;
        }

        /// <summary>
        /// Turns a canvas point into the unzoomed board point the mouse code works in: the inverse
        /// of the camera transform, shifted back by the camera offset (scaleX, scaleY) so that at
        /// zoom 1 a point maps to itself.
        /// </summary>
        private (int, int) ScalePoint(int x, int y)
        {
            return ((int)((x - OffsetX) / alpha + scaleX), (int)((y - OffsetY) / alpha + scaleY));
        }

        /// <summary>Whole 64 px tile columns visible across the window at the current zoom.</summary>
        public int ViewWidth
        {
            get { return (int)(ClientSize.Width / 64 / Math.Max(GetEffectiveScale(), 0.01f)); }
        }

        /// <summary>
        /// Whole 32 px tile rows visible at the current zoom, in the window height left above the
        /// toolbars (at least one pixel).
        /// </summary>
        public int ViewHeight
        {
            get
            {
                int toolbarHeight = topToolbar != null && bottomToolbar != null ? topToolbar.Height + bottomToolbar.Height : contentPanel.Height;
                return (int)(Math.Max(1, ClientSize.Height - toolbarHeight) / 32 / Math.Max(GetEffectiveScale(), 0.01f));
            }
        }

        private int GetHalfColumnCount()
        {
            return ViewWidth / 2;
        }

        private int GetHalfRowCount()
        {
            return ViewHeight / 2;
        }

        /// <summary>
        /// A lightning flash of the weather effect shakes the view: while flashLevel is up, the
        /// offsets jitter by up to 6 px times the flash level; otherwise they rest at 0.
        /// </summary>
        private void UpdateFlash()
        {
            float shake = EffectMode != 0 ? flashLevel * 6f : 0f;
            FlashOffsetX = shake > 0.1f ? (float)(random.NextDouble() * 2.0 - 1.0) * shake : 0f;
            FlashOffsetY = shake > 0.1f ? (float)(random.NextDouble() * 2.0 - 1.0) * shake : 0f;
        }

        /// <summary>One stage of the timing report: its name and its summed milliseconds.</summary>
        private static string FormatDuration(KeyValuePair<string, double> stage)
        {
            return stage.Key + StringTable.StageTimeSeparator() + stage.Value.ToString(StringTable.GetString215());
        }

        /// <summary>
        /// Draws the recent messages (AddRecentMessage) stacked at the bottom left of the board, the
        /// newest lowest, each on a dark strip. A message fades out over its last second and is
        /// dropped once its time is up, which lets the loop go idle again.
        /// </summary>
        private void DrawNotificationStack()
        {
            DrawCommand[] commands;
            long now = Environment.TickCount64;
            lock (bitmapLock)
            {
                drawCommands.RemoveAll(command => now - command.StartTicks >= command.Duration);
                if (drawCommands.Count == 0) return;
                commands = drawCommands.ToArray();
            }
            RebuildTextFormats();
            var prev = RenderTarget.Transform;
            RenderTarget.Transform = System.Numerics.Matrix3x2.Identity;
            try
            {
                if (overlayResource1 == null)
                    overlayResource1 = RenderTarget.CreateSolidColorBrush(new Vortice.Mathematics.Color4(0f, 0f, 0f, 0.5f));
                if (overlayResource2 == null)
                    overlayResource2 = RenderTarget.CreateSolidColorBrush(new Vortice.Mathematics.Color4(1f, 1f, 1f, 1f));
                // The canvas reaches one tile (64 x 32 px) past the board's left and top edges.
                float left = 64 + 12;
                float bottom = 32 + headerPanel.Height - 12;
                for (int i = commands.Length - 1, line = 1; i >= 0; i--, line++)
                {
                    DrawCommand command = commands[i];
                    long remaining = command.Duration - (now - command.StartTicks);
                    float fade = remaining > 1000 ? 1f : remaining / 1000f;
                    var strip = new Vortice.Mathematics.Rect(left, bottom - line * 26, 400f, 22f);
                    overlayResource1.Color = new Vortice.Mathematics.Color4(0f, 0f, 0f, 0.5f * fade);
                    RenderTarget.FillRectangle(strip, overlayResource1);
                    overlayResource2.Color = new Vortice.Mathematics.Color4(command.Color.R, command.Color.G, command.Color.B, fade);
                    RenderTarget.DrawText(command.Text, HudTextFormat, new Vortice.Mathematics.Rect(left + 6, strip.Y + 2, 388f, 18f), overlayResource2, Vortice.Direct2D1.DrawTextOptions.Clip);
                }
            }
            finally
            {
                RenderTarget.Transform = prev;
            }
        }

        /// <summary>
        /// Draws the status text set by SetStatusText as a banner centred at the top of the board,
        /// sized to the text. The empty marker (SetStatusText(null) stores it) draws nothing.
        /// </summary>
        private void DrawBanner()
        {
            string text = activeProfile;
            if (text == StringTable.GetString31()) return;
            RebuildTextFormats();
            var prev = RenderTarget.Transform;
            RenderTarget.Transform = System.Numerics.Matrix3x2.Identity;
            try
            {
                if (overlayResource3 == null)
                    overlayResource3 = RenderTarget.CreateSolidColorBrush(new Vortice.Mathematics.Color4(0f, 0f, 0f, 0.6f));
                if (overlayResource4 == null)
                    overlayResource4 = RenderTarget.CreateSolidColorBrush(new Vortice.Mathematics.Color4(1f, 1f, 1f, 1f));
                using (var layout = dwriteFactory.CreateTextLayout(text, HudTextFormat, Math.Max(64, headerPanel.Width - 48), 200f))
                {
                    float width = layout.Metrics.Width + 24;
                    float height = layout.Metrics.Height + 12;
                    float left = 64 + (headerPanel.Width - width) / 2;
                    float top = 32 + 8;
                    FillRoundedRect(RenderTarget, overlayResource3, new Rectangle((int)left, (int)top, (int)width, (int)height), 8, d2dFactory);
                    RenderTarget.DrawTextLayout(new System.Numerics.Vector2(left + 12, top + 6), layout, overlayResource4, Vortice.Direct2D1.DrawTextOptions.None);
                }
            }
            finally
            {
                RenderTarget.Transform = prev;
            }
        }

        /// <summary>
        /// Saves the frame just drawn as a screenshot. The back buffer holds the whole frame only
        /// between EndDraw and Present, so it is copied out here through a CPU-readable texture; the
        /// board part of it (the canvas reaches one tile past the board's left and top edges, at the
        /// swap chain's scale) is written to a PNG on a worker thread.
        /// </summary>
        private void RunPostDrawTask()
        {
            using var backBuffer = swapChain.GetBuffer<Vortice.Direct3D11.ID3D11Texture2D>(0);
            var description = backBuffer.Description;
            description.MipLevels = 1;
            description.ArraySize = 1;
            description.SampleDescription = new Vortice.DXGI.SampleDescription(1, 0);
            description.Usage = Vortice.Direct3D11.ResourceUsage.Staging;
            description.BindFlags = Vortice.Direct3D11.BindFlags.None;
            description.CPUAccessFlags = Vortice.Direct3D11.CpuAccessFlags.Read;
            description.MiscFlags = Vortice.Direct3D11.ResourceOptionFlags.None;
            using var staging = d3dDevice.CreateTexture2D(description);
            using var context = d3dDevice.ImmediateContext;
            context.CopyResource(staging, backBuffer);
            var mapped = context.Map(staging, 0, Vortice.Direct3D11.MapMode.Read, Vortice.Direct3D11.MapFlags.None);
            byte[] pixels;
            try
            {
                pixels = new byte[mapped.RowPitch * description.Height];
                System.Runtime.InteropServices.Marshal.Copy(mapped.DataPointer, pixels, 0, pixels.Length);
            }
            finally
            {
                context.Unmap(staging, 0);
            }
            float bufferScale = snapWidth > 0 ? (float)snapX / snapWidth : 1f;
            int left = (int)(64 * bufferScale);
            int top = (int)(32 * bufferScale);
            var saver = new PixelBufferSaver
            {
                Owner = this,
                Pixels = pixels,
                Stride = (int)mapped.RowPitch,
                Left = left,
                Top = top,
                Width = Math.Min((int)(headerPanel.Width * bufferScale), (int)description.Width - left),
                Height = Math.Min((int)(headerPanel.Height * bufferScale), (int)description.Height - top),
                // The saver swaps red and blue unless this is set; the swap chain's buffers are
                // RGBA, which the PNG writer needs as BGRA.
                NeedsChannelSwap = description.Format == Vortice.DXGI.Format.B8G8R8A8_UNorm
            };
            System.Threading.Tasks.Task.Run(saver.SaveBitmap);
        }

        public void DrawText2(string a, Vortice.DirectWrite.IDWriteTextFormat b, Vortice.Mathematics.Rect e, Vortice.Direct2D1.ID2D1Brush g, Vortice.Direct2D1.DrawTextOptions k = Vortice.Direct2D1.DrawTextOptions.None)
        {
            if (string.IsNullOrEmpty(a) || RenderTarget == null) return;

            // 构建文本布局 key
            string key = a + StringTable.GetString135() + b.FontFamilyName + StringTable.GetString135() + b.FontSize + StringTable.GetString135() + e.Width;

            // 复用已缓存的 IDWriteTextLayout
            if (!textLayouts.TryGetValue(key, out var layout))
            {
                // At 500 entries the whole cache is disposed and cleared, not just the oldest
                // entries.
                if (textLayouts.Count >= 500)
                {
                    ClearTextCache();
                }

                if (dwriteFactory == null) dwriteFactory = Vortice.DirectWrite.DWrite.DWriteCreateFactory<Vortice.DirectWrite.IDWriteFactory>();

                layout = dwriteFactory.CreateTextLayout(a, b, e.Width, e.Height);
                textLayouts.TryAdd(key, layout);
            }
            RenderTarget.DrawTextLayout(new System.Numerics.Vector2(e.X, e.Y), layout, g, k);
        }

        public void ClearTextCache()
        {
            foreach (var layout in textLayouts.Values)
            {
                layout?.Dispose();
            }
            textLayouts.Clear();
        }

        public Vortice.Direct2D1.ID2D1Bitmap CreateBitmap2(byte[] a, int b, int e)
        {
            return bitmapRenderer?.CreateBitmap(a, b, e, Vortice.DXGI.Format.B8G8R8A8_UNorm);
        }

        // 位图回收入池，池满时直接释放
        public void ReturnBitmap(Vortice.Direct2D1.ID2D1Bitmap a)
        {
            if (a == null) return;
            // 保持池固定尺寸（过多保留会占用显存）
            if (bitmapQueue.Count < 100)
            {
                bitmapQueue.Enqueue(a);
            }
            else
            {
                a.Dispose();
            }
        }

        public void ClearBitmapPool()
        {
            while (bitmapQueue.TryDequeue(out var bmp))
                bmp?.Dispose();
        }

        // 检查单元格是否有效（边界检查）
        private bool IsInBounds(int ki, int kj)
        {
            return ki >= 0 && ki < mapWidth2 && kj >= 0 && kj < mapHeight2;
        }

        private bool IsPassable(int ki, int kj)
        {
            return IsInBounds(ki, kj) && collisionMap[ki, kj] == 0;
        }

        /// <summary>
        /// Only the eight single-edge and corner combinations get codes 31–39. Code 35 and every
        /// other combination give 0.
        /// </summary>
        private int ClassifyEdges(bool left, bool right, bool top, bool bottom)
        {
            if (!left && right && top && !bottom) return 31;
            if (!left && right && !top && !bottom) return 32;
            if (!left && right && !top && bottom) return 33;
            if (!left && !right && top && !bottom) return 34;
            if (!left && !right && !top && bottom) return 36;
            if (left && !right && top && !bottom) return 37;
            if (left && !right && !top && !bottom) return 38;
            if (left && !right && !top && bottom) return 39;
            return 0;
        }

        /// <summary>
        /// The check follows ClassifyEdges pattern for pattern: each edge case looks at the one
        /// neighbouring cell in that direction. Any other combination is treated as closed.
        /// </summary>
        private bool IsNeighborOpen(int ki, int kj, bool left, bool right, bool top, bool bottom)
        {
            if (!left && right && top && !bottom) return IsPassable(ki - 1, kj + 1);
            if (!left && right && !top && !bottom) return IsPassable(ki, kj + 1);
            if (!left && right && !top && bottom) return IsPassable(ki + 1, kj + 1);
            if (!left && !right && top && !bottom) return IsPassable(ki - 1, kj);
            if (!left && !right && !top && bottom) return IsPassable(ki + 1, kj);
            if (left && !right && top && !bottom) return IsPassable(ki - 1, kj - 1);
            if (left && !right && !top && !bottom) return IsPassable(ki, kj - 1);
            if (left && !right && !top && bottom) return IsPassable(ki + 1, kj - 1);
            return false;
        }
    }
}
