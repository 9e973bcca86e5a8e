using App.Common;
using App.Strings;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Overlay;
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace Dialogs
{
    public class MapForm : BaseForm
    {
        private Control? browserControl;
        private bool polyfillInjected = false;

        /// <summary>
        /// In CEF there is no chrome.webview, so postMessage is emulated by writing '__MAPMSG__'
        /// plus JSON into document.title. OnCefTitleChanged strips the prefix. The window flag
        /// makes repeated injection a no-op.
        /// </summary>
        private const string MapPolyfillScript = @"
            (function() {
                if (window.__mapPolyfillLoaded) return;
                window.__mapPolyfillLoaded = true;
                window.chrome = window.chrome || {};
                window.chrome.webview = {
                    postMessage: function(msg) {
                        document.title = '__MAPMSG__' + JSON.stringify(msg);
                    }
                };
                document.addEventListener('keydown', function(e) {
                    if (e.key === 'Escape' || e.keyCode === 27) {
                        window.chrome.webview.postMessage({ type: 'escape' });
                        e.preventDefault();
                    }
                });
            })();
        ";

        /// <summary>
        /// WebView2 already supplies chrome.webview.postMessage, so only the Escape listener is
        /// needed.
        /// </summary>
        private const string EscapeKeyScript = @"
            (function() {
                if (window.__wv2EscLoaded) return;
                window.__wv2EscLoaded = true;
                document.addEventListener('keydown', function(e) {
                    if (e.key === 'Escape' || e.keyCode === 27) {
                        window.chrome.webview.postMessage({ type: 'escape' });
                        e.preventDefault();
                    }
                });
            })();
        ";

        private System.ComponentModel.IContainer? components = null;
        public Panel MapPanel;
        public System.Windows.Forms.Timer RefreshTimer;

        public MapForm()
        {
            InitializeComponent();
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new Size(360, 280);
            WindowDarkMode.ApplyDarkMode(this);
            TopMost = true;
            MapPanel.Margin = Padding.Empty;
            MapPanel.Padding = Padding.Empty;
            MapPanel.Anchor = AnchorStyles.None;
            // Dock Fill replaces the designer's anchored layout, so the panel tracks the resizable
            // client area.
            MapPanel.Dock = DockStyle.Fill;
            KeyPreview = true;
            KeyDown += OnKeyDown;
            if (Quavarex.Program.UseCefSharp())
            {
                InitializeCef();
            }
            else
            {
                InitializeWebView2();
            }
        }

        /// <summary>
        /// NoInlining keeps CefSharp types out of the constructor's compiled code, so the CefSharp
        /// assembly is only loaded when this branch runs. The other CefSharp-only methods carry it
        /// for the same reason.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeCef()
        {
            var browser = new CefSharp.WinForms.ChromiumWebBrowser(StringTable.GetString31(), null)
            {
                Dock = DockStyle.Fill
            };
            browser.LoadingStateChanged += OnCefLoadingStateChanged;
            browser.TitleChanged += OnCefTitleChanged;
            MapPanel.Controls.Add(browser);
            browserControl = browser;
        }

        private void InitializeWebView2()
        {
            var wv = new WebView2
            {
                Dock = DockStyle.Fill
            };
            MapPanel.Controls.Add(wv);
            browserControl = wv;
            // WebMessageReceived is attached only after a successful initialization. If it fails,
            // page messages are never handled.
            wv.CoreWebView2InitializationCompleted += (s, a) =>
            {
                if (!a.IsSuccess) return;
                wv.CoreWebView2.WebMessageReceived += OnWebMessageReceived;
            };
            wv.NavigationCompleted += OnNavigationCompleted;
            wv.EnsureCoreWebView2Async();
        }

        /// <summary>
        /// Runs after every successful navigation, so the script is re-injected on each page load.
        /// </summary>
        private void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (!e.IsSuccess) return;
            var wv = (WebView2)sender!;
            wv.CoreWebView2.ExecuteScriptAsync(StringTable.mya());
            RefreshMapAsync();
        }

        private void OnWebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            HandleMapMessage(e.WebMessageAsJson);
        }

        /// <summary>
        /// Escape is caught here before the focused control sees it. When the browser has focus,
        /// Escape arrives instead as an 'escape' message from the injected script.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                Visible = false;
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void OnKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Visible = false;
            }
        }

        private void OnFormClosing(object? sender, FormClosingEventArgs e)
        {
            // A user close is cancelled and the form is hidden instead, so the same instance and
            // browser are reused. The timer is stopped until the next refresh re-enables it.
            RefreshTimer.Stop();
            if (e.CloseReason != CloseReason.UserClosing) return;
            Visible = false;
            e.Cancel = true;
        }

        public async Task RefreshMapAsync()
        {
            // While hidden, ticks return here without touching the browser. Escape hides the form
            // but leaves the timer running.
            if (IsDisposed || !Visible || browserControl == null) return;

            if (Quavarex.Program.UseCefSharp())
            {
                await InjectCefMapAsync();
            }
            else
            {
                await InjectWebView2MapAsync();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task InjectCefMapAsync()
        {
            var cef = (CefSharp.WinForms.ChromiumWebBrowser)browserControl!;
            if (!cef.IsBrowserInitialized) return;
            var frame = cef.GetMainFrame();
            if (frame == null || !frame.IsValid) return;

            // The timer starts only once the browser can run script. The first refresh comes from
            // the load or navigation callbacks.
            RefreshTimer.Enabled = true;

            // Tile to map pixel: x is scaled by 6.35, and y by half that plus 10. For example,
            // tile (10, 20) gives x = (int)63.5 = 63 and y = (int)63.5 + 10 = 73. The cast
            // truncates toward zero.
            int playerX = (int)(OverlayForm.Instance().CursorTileX * 6.35);
            int playerY = (int)(OverlayForm.Instance().CursorTileY * 3.175) + 10;
            string pColor = StringTable.ofc();
            try
            {
                frame.ExecuteJavaScriptAsync($"{StringTable.ofd()}{playerX}{StringTable.jqx()}{playerY}{StringTable.ofe()}{pColor}{StringTable.GetString223()}", StringTable.GetString205(), 1);
            }
            catch
            {
            }

            try
            {
                string? markerJs = BuildMarkerScript();
                if (markerJs != null)
                    frame.ExecuteJavaScriptAsync(markerJs, StringTable.GetString205(), 1);
            }
            catch
            {
            }
        }

        private async Task InjectWebView2MapAsync()
        {
            var wv = (WebView2)browserControl!;
            if (wv.CoreWebView2 == null) return;

            RefreshTimer.Enabled = true;

            int playerX = (int)(OverlayForm.Instance().CursorTileX * 6.35);
            int playerY = (int)(OverlayForm.Instance().CursorTileY * 3.175) + 10;
            string pColor = StringTable.ofc();
            try
            {
                await wv.CoreWebView2.ExecuteScriptAsync($"{StringTable.ofd()}{playerX}{StringTable.jqx()}{playerY}{StringTable.ofe()}{pColor}{StringTable.GetString223()}");
            }
            catch
            {
            }

            try
            {
                string? markerJs = BuildMarkerScript();
                if (markerJs != null)
                    await wv.CoreWebView2.ExecuteScriptAsync(markerJs);
            }
            catch
            {
            }
        }

        public class MapCoordinates
        {
            public int x
            {
                get;
                set;
            }

            public int y
            {
                get;
                set;
            }
        }

        private string BuildMarkerScript()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(StringTable.myb());

            try
            {
                var locatorNames = OverlayForm.GetItemLogForm()?.GetAllNames();
                var availableNames = OverlayForm.GetItemLogForm()?.GetFavoriteNames();

                foreach (var kvp in OverlayForm.GameObjectMap())
                {
                    var obj = kvp.Value;
                    if (obj == null || string.IsNullOrEmpty(obj.name)) continue;

                    if (obj.name == StringTable.myc() || obj.name == StringTable.myd())
                    {
                        // Each axis falls back to DX/DY on its own when OX/OY is 0, so one object
                        // can mix sources.
                        int posX = obj.OX != 0 ? obj.OX : obj.DX;
                        int posY = obj.OY != 0 ? obj.OY : obj.DY;
                        int playerX = (int)(posX * 6.35);
                        int playerY = (int)(posY * 3.175) + 10;
                        // JSON serialization yields quoted, escaped JS string literals, so names
                        // are embedded as string literals, not raw script.
                        var nameJs = JsonSerializer.Serialize(obj.name);
                        var key = JsonSerializer.Serialize(StringTable.mye() + kvp.Key);
                        sb.Append(StringTable.myf());
                        sb.Append(key);
                        sb.Append(StringTable.myg());
                        sb.Append(playerX);
                        sb.Append(StringTable.jqx());
                        sb.Append(playerY);
                        sb.Append(StringTable.jqx());
                        sb.Append(nameJs);
                        sb.Append(StringTable.jqx());
                        sb.Append(key);
                        sb.Append(StringTable.GetString219());
                        continue;
                    }

                    // The player's own profile is skipped because the player is drawn separately.
                    if (obj.name == OverlayForm.Instance().ProfileName) continue;
                    // A null locator list suppresses every non-special marker. Names are matched
                    // exactly.
                    if (locatorNames == null || !locatorNames.Contains(obj.name)) continue;

                    int mapX = (int)(obj.OX * 6.35);
                    int mapY = (int)(obj.OY * 3.175) + 10;
                    int avail = availableNames != null && availableNames.Contains(obj.name) ? 1 : 0;
                    var nameRaw = JsonSerializer.Serialize(obj.name);
                    var key2 = JsonSerializer.Serialize(StringTable.myh() + obj.name);
                    sb.Append(StringTable.myi());
                    sb.Append(key2);
                    sb.Append(StringTable.myj());
                    sb.Append(mapX);
                    sb.Append(StringTable.jqx());
                    sb.Append(mapY);
                    sb.Append(StringTable.jqx());
                    sb.Append(nameRaw);
                    sb.Append(StringTable.jqx());
                    sb.Append(key2);
                    sb.Append(StringTable.jqx());
                    sb.Append(avail);
                    sb.Append(StringTable.GetString219());
                }
            }
            catch
            {
            }

            // Appended even after the loop throws, so markers built before the failure are still
            // sent.
            sb.Append(StringTable.myk());
            sb.Append(StringTable.myl());
            return sb.ToString();
        }

        public void LoadContent(string file)
        {
            if (browserControl == null) return;
            // Reset on every load, because a new page loses any earlier injected script.
            polyfillInjected = false;
            if (Quavarex.Program.UseCefSharp())
            {
                LoadCef(file);
            }
            else
            {
                LoadWebView2(file);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadCef(string file)
        {
            ((CefSharp.WinForms.ChromiumWebBrowser)browserControl!).Load(file);
        }

        private void LoadWebView2(string file)
        {
            ((WebView2)browserControl!).Source = new Uri(file);
        }

        /// <summary>
        /// The array is rebuilt on each call. The match is exact and case-sensitive.
        /// </summary>
        public bool IsKnownName(string name)
        {
            return new[] {
                StringTable.lls(), StringTable.llv(), StringTable.lly(), StringTable.lmb(), StringTable.lme(), StringTable.lmg(),
                StringTable.llt(), StringTable.llw(), StringTable.llz(), StringTable.mym(), StringTable.llq(),
                StringTable.llu(), StringTable.llx(), StringTable.lma(), StringTable.lmc(), StringTable.lmf(),
                StringTable.lmh(), StringTable.lmi(), StringTable.myn()
            }.Contains(name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCefLoadingStateChanged(object? sender, CefSharp.LoadingStateChangedEventArgs e)
        {
            if (e.IsLoading) return;
            var cef = (CefSharp.WinForms.ChromiumWebBrowser)sender!;
            var frame = cef.GetMainFrame();
            if (frame == null || !frame.IsValid) return;
            string url = frame.Url;
            if (string.IsNullOrEmpty(url) || url == StringTable.GetString205()) return;
            try
            {
                frame.ExecuteJavaScriptAsync(StringTable.myo(), StringTable.GetString205(), 1);
                polyfillInjected = true;
            }
            catch
            {
            }
            // The refresh runs on the UI thread because it touches the timer and the form's state.
            BeginInvoke(new Action(ScheduleRefresh));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCefTitleChanged(object? sender, CefSharp.TitleChangedEventArgs e)
        {
            // Title changes arrive on a CEF thread. BeginInvoke moves message handling onto the
            // form's UI thread.
            if (e.Title != null && e.Title.StartsWith(StringTable.myp()))
            {
                string json = e.Title.Substring(StringTable.myp().Length);
                if (!string.IsNullOrEmpty(json))
                    BeginInvoke(new Action(() => HandleMapMessage(json)));
            }
        }

        private async void OnRefreshTimerTick(object? sender, EventArgs eventArgs)
        {
            await RefreshMapAsync();
        }

        private void HandleMapMessage(string json)
        {
            try
            {
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                if (root.TryGetProperty(StringTable.jsk(), out var typeProp) && typeProp.GetString() == StringTable.myq())
                {
                    Visible = false;
                    return;
                }

                if (root.TryGetProperty(StringTable.jqv(), out var ptXProp) && root.TryGetProperty(StringTable.GetString91(), out var ptYProp))
                {
                    // GetInt32 throws on non-integer values. The catch below then discards the
                    // message.
                    int mx = ptXProp.GetInt32();
                    int my = ptYProp.GetInt32();
                    // Map pixel back to tile uses the same factors, then adds 3 to x and 9 to y.
                    // Keep these in step with the forward scaling in the inject methods and
                    // BuildMarkerScript.
                    int x = (int)(mx / 6.35) + 3;
                    int y = (int)(my / 3.175) + 9;
                    // Select is requested by true or by any nonzero number. Anything else,
                    // including a missing flag, is treated as a move.
                    if (root.TryGetProperty(StringTable.myr(), out var selectProp) &&
                        (selectProp.ValueKind == JsonValueKind.True ||
                         (selectProp.ValueKind == JsonValueKind.Number && selectProp.GetInt32() != 0)))
                    {
                        // When OverlayForm.MapSelectEnabled is false, a select click is dropped rather than
                        // falling back to a move.
                        if (!OverlayForm.MapSelectEnabled) return;
                        GameActions.SelectMapTile(x, y);
                    }
                    else
                    {
                        GameActions.MoveToMapTile(x, y);
                    }
                }
            }
            catch
            {
            }
        }

        private async void ScheduleRefresh()
        {
            await RefreshMapAsync();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            MapPanel = new Panel();
            RefreshTimer = new System.Windows.Forms.Timer(components);
            SuspendLayout();
            MapPanel.Dock = DockStyle.None;
            MapPanel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            MapPanel.Location = new Point(0, 0);
            MapPanel.Name = StringTable.mys();
            MapPanel.Size = new Size(474, 341);
            MapPanel.TabIndex = 0;
            RefreshTimer.Interval = 300;
            RefreshTimer.Tick += OnRefreshTimerTick;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(473, 340);
            Controls.Add(MapPanel);
            MaximizeBox = false;
            Name = StringTable.myt();
            StartPosition = FormStartPosition.CenterParent;
            Text = StringTable.ljc();
            FormClosing += OnFormClosing;
            ResumeLayout(false);
        }
    }
}
