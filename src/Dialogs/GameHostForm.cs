/*
 * Hosts a web page in a resizable dark window and relays JSON messages between that page, an
 * overlay and a separate game window. The constructor picks CefSharp or WebView2 and stores the
 * start URL in pendingUrl until the chosen engine can navigate. If WebView2 fails to initialize,
 * the form switches to CefSharp. Pages send messages through a script bridge: WebView2 uses web
 * messages and CefSharp uses title changes. Both routes reach HandleBridgeMessage on the UI
 * thread. Host-side messages enter through HandleHostMessage, which either launches or opens a
 * game window or forwards the raw JSON into the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using App.Common;
using App.Strings;
using Overlay;

namespace Dialogs {
    public class GameHostForm: BaseForm
    {
        /// <summary>
        /// Only one engine is live at a time: cefBrowser when CefSharp is in use or after WebView2
        /// fails, otherwise webView. usesWebView2 decides which one Navigate, PostToPage and
        /// OnShown address.
        /// </summary>
        ChromiumWebBrowser? cefBrowser;
        WebView2? webView;
        bool usesWebView2;
        /// <summary>
        /// Holds the start URL until an engine can load it, and is set back to null once it has
        /// been handed over. This keeps the URL from being loaded twice.
        /// </summary>
        string? pendingUrl;
        /// <summary>
        /// Set only when a launch-game message has been handled. OnFormClosed reads it to decide
        /// whether to also report a cancellation.
        /// </summary>
        bool launchedGame;

        /// <summary>
        /// Set when the form is shown and cleared in OnFormClosing, but only if it still points to
        /// this form, so a newer instance is not cleared by an older one.
        /// </summary>
        public static GameHostForm? Instance { get; private set; }
        const string MessageTitlePrefix = "__MGMSG__";
        /// <summary>
        /// Defines minigameBridge.sendToHost so that it writes the JSON text of the payload into
        /// document.title after the prefix, where a title-change handler can pick it up. It also
        /// blocks the context menu and the F12, Ctrl/Cmd+Shift+I/J/C and Ctrl/Cmd+U shortcuts. The
        /// __mgPolyfillLoaded flag makes running the script again harmless.
        /// </summary>
        const string CefPolyfillScript =
            "\r\n            (function(){if(window.__mgPolyfillLoaded)return;window.__mgPolyfillLoaded=true;" +
            "\r\n              window.minigameBridge=window.minigameBridge||{};" +
            "\r\n              window.minigameBridge.sendToHost=function(p){try{document.title='__MGMSG__'+JSON.stringify(p);}catch(e){}};" +
            "\r\n              document.addEventListener('contextmenu',function(e){e.preventDefault();},true);" +
            "\r\n              document.addEventListener('keydown',function(e){" +
            "\r\n                if (e.key === 'F12') { e.preventDefault(); }" +
            "\r\n                else if ((e.ctrlKey || e.metaKey) && e.shiftKey && (e.key === 'I' || e.key === 'i' || e.key === 'J' || e.key === 'j' || e.key === 'C' || e.key === 'c')) e.preventDefault();" +
            "\r\n                else if ((e.ctrlKey || e.metaKey) && (e.key === 'U' || e.key === 'u')) e.preventDefault();" +
            "\r\n              },true);" +
            "\r\n            })();";
        /// <summary>
        /// Same as the CefSharp script, except that sendToHost passes the payload to
        /// window.chrome.webview.postMessage. The host then receives it as a web message.
        /// </summary>
        const string WebViewPolyfillScript =
            "\r\n            (function(){if(window.__mgPolyfillLoaded)return;window.__mgPolyfillLoaded=true;" +
            "\r\n              window.minigameBridge=window.minigameBridge||{};" +
            "\r\n              window.minigameBridge.sendToHost=function(p){try{window.chrome.webview.postMessage(p);}catch(e){}};" +
            "\r\n              document.addEventListener('contextmenu',function(e){e.preventDefault();},true);" +
            "\r\n              document.addEventListener('keydown',function(e){" +
            "\r\n                if (e.key === 'F12') { e.preventDefault(); }" +
            "\r\n                else if ((e.ctrlKey || e.metaKey) && e.shiftKey && (e.key === 'I' || e.key === 'i' || e.key === 'J' || e.key === 'j' || e.key === 'C' || e.key === 'c')) e.preventDefault();" +
            "\r\n                else if ((e.ctrlKey || e.metaKey) && (e.key === 'U' || e.key === 'u')) e.preventDefault();" +
            "\r\n              },true);" +
            "\r\n            })();";
        IContainer? components;
        Panel hostPanel;

        public GameHostForm()
        {
            InitializeComponent();
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new Size(720, 600);
            WindowDarkMode.ApplyDarkMode(this);
            Text = StringTable.WindowTitle();
            KeyPreview = true;
            hostPanel.Margin = Padding.Empty;
            hostPanel.Padding = Padding.Empty;
            // Docking to Fill sizes the panel to the whole client area, so the browser added to it
            // fills the window whatever the form's size.
            hostPanel.Anchor = AnchorStyles.None;
            hostPanel.Dock = DockStyle.Fill;
            hostPanel.BackColor = System.Drawing.Color.Black;
            KeyDown += OnFormKeyDown;
            // Captured before either engine exists. CefSharp loads it at once, while WebView2
            // loads it only after its asynchronous initialization finishes.
            pendingUrl = AppPaths.GetHostPageUrl();
            if (Quavarex.Program.UseCefSharp())
            {
                InitializeCefSharp();
                return;
            }

            InitializeWebView2();
        }
        /// <summary>
        /// Each engine's setup sits in its own non-inlined method. As a result, its types are only
        /// resolved when that branch actually runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void InitializeWebView2()
        {
            usesWebView2 = true;
            webView = new WebView2 { Dock = DockStyle.Fill };
            hostPanel.Controls.Add(webView);
            webView.CoreWebView2InitializationCompleted += OnWebViewInitialized;
            // Returns before the core exists. Navigation and script setup wait for
            // OnWebViewInitialized, which is why the URL stays in pendingUrl.
            webView.EnsureCoreWebView2Async(null);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void InitializeCefSharp()
        {
            usesWebView2 = false;
            cefBrowser = new ChromiumWebBrowser(StringTable.GetString31(), null);
            cefBrowser.Dock = DockStyle.Fill;
            // Once a load finishes, runs a string-table script in the main frame. Frames that are
            // invalid, have an empty URL or have the fixed URL also used at close are skipped, and
            // failures are swallowed.
            cefBrowser.LoadingStateChanged += ( static (ss, a) =>
            {
                if (a.IsLoading) return;
                var mainFrame = ((ChromiumWebBrowser)ss!).GetMainFrame();
                if (mainFrame == null || !mainFrame.IsValid) return;
                if (string.IsNullOrEmpty(mainFrame.Url) || mainFrame.Url == StringTable.GetString205()) return;
                try { mainFrame.ExecuteJavaScriptAsync(StringTable.LoadString3468(), StringTable.GetString205(), 1); } catch {}
            } );
            cefBrowser.TitleChanged += OnTitleChanged;
            // Echoes page console output to the process console as level and message.
            cefBrowser.ConsoleMessage += static (s, a) => Console.WriteLine($"{StringTable.LoadString3469()}{a.Level}{StringTable.GetString269()}{a.Message}");
            hostPanel.Controls.Add(cefBrowser);
            // CefSharp accepts LoadUrl right after construction, so the pending URL is used and
            // cleared here. This is also what happens on the WebView2 fallback path.
            if (pendingUrl != null)
            {
                cefBrowser.LoadUrl(pendingUrl);
                pendingUrl = null;
            }
        }
        void ShowDevTools()
        {
            try
            {
                // Prefers CefSharp when it exists. WebView2 can only open DevTools once its core
                // is ready; before that, nothing happens.
                if (cefBrowser != null)
                {
                    cefBrowser.ShowDevTools();
                }
                else if (webView?.CoreWebView2 != null)
                {
                    webView.CoreWebView2.OpenDevToolsWindow();
                }
            }
            catch { }
        }
        protected override void OnShown(EventArgs a)
        {
            base.OnShown(a);
            Instance = this;
            try
            {
                if (usesWebView2)
                {
                    webView?.Focus();
                }
                else
                {
                    cefBrowser?.Focus();
                }
            }
            catch { }
        }
        /// <summary>
        /// Returning false for arrows, Tab, Shift+Tab, Space, Backspace and Enter stops the form
        /// from using them for dialog navigation. They then reach the focused browser and the game
        /// page.
        /// </summary>
        protected override bool ProcessDialogKey(Keys a)
        {
            switch (a)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                case Keys.Tab:
                case Keys.Tab | Keys.Shift:
                case Keys.Space:
                case Keys.Back:
                case Keys.Enter:
                    return false;
            }
            return base.ProcessDialogKey(a);
        }
        protected override void OnFormClosing(FormClosingEventArgs a)
        {
            if (Instance == this)
            {
                Instance = null;
            }
            // Each teardown step is guarded on its own, so a failure while navigating or removing
            // the control still lets Dispose run and the field be cleared.
            try
            {
                if (cefBrowser != null)
                {
                    // Navigates away before disposing, which moves the page off its current
                    // content first.
                    try { cefBrowser.LoadUrl(StringTable.GetString205()); } catch { }
                    try { hostPanel?.Controls.Remove(cefBrowser); } catch { }
                    try { cefBrowser.Dispose(); } catch { }
                    cefBrowser = null;
                }
                if (webView != null)
                {
                    try { hostPanel?.Controls.Remove(webView); } catch { }
                    try { webView.Dispose(); } catch { }
                    webView = null;
                }
            }
            catch { }
            base.OnFormClosing(a);
        }
        protected override void OnFormClosed(FormClosedEventArgs a)
        {
            try
            {
                // Always tells the overlay the window closed. A second cancelled event follows
                // only when no game was launched from this form.
                var msg = new Dictionary<string, string> { [StringTable.TypeKey()] = StringTable.ClosedEventType() };
                OverlayForm.Instance()?.ValidateAsync(JsonSerializer.Serialize(msg));
                if (!launchedGame)
                {
                    msg = new Dictionary<string, string> { [StringTable.TypeKey()] = StringTable.CancelledEventType() };
                    OverlayForm.Instance()?.ValidateAsync(JsonSerializer.Serialize(msg));
                }
            }
            catch { }
            base.OnFormClosed(a);
        }
        /// <summary>
        /// Handles a message from the page. The JSON must have the type key, or it is ignored. The
        /// close command closes the form. Any type starting with the forward prefix is passed to
        /// the overlay as the original raw text, and all other types are dropped. Malformed JSON is
        /// logged rather than thrown.
        /// </summary>
        void HandleBridgeMessage(string a)
        {
            try
            {
                using var jsonDocument = JsonDocument.Parse(a);
                JsonElement ele;
                if (!jsonDocument.RootElement.TryGetProperty(StringTable.TypeKey(), out ele))
                {
                    return;
                }
                var command = ele.GetString() ?? StringTable.GetString31();
                if (command == StringTable.CloseCommand())
                {
                    Close();
                    return;
                }
                if (command.StartsWith(StringTable.ForwardCommandPrefix()))
                {
                    OverlayForm.Instance()?.ValidateAsync(a);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(StringTable.BridgeMessageErrorLog(), ex, null);
            }
        }
        /// <summary>
        /// Dispatches host-side messages. The launch and open-page commands build a query URL and
        /// drive the shared game window. Any other type, including a message without a type key, is
        /// injected into the page unchanged through PostToPage.
        /// </summary>
        public void HandleHostMessage(string raw)
        {
            try
            {
                using var jsonDocument = JsonDocument.Parse(raw);
                var root = jsonDocument.RootElement;
                string command2;
                JsonElement ele2;
                if (!root.TryGetProperty(StringTable.TypeKey(), out ele2))
                {
                    command2 = StringTable.GetString31();
                }
                else
                {
                    command2 = ele2.GetString() ?? StringTable.GetString31();
                }
                var command = command2;
                if (command == StringTable.LaunchGameCommand())
                {
                    string url2;
                    JsonElement ele9;
                    if (!root.TryGetProperty(StringTable.UrlKey(), out ele9))
                    {
                        url2 = StringTable.GetString31();
                    }
                    else
                    {
                        url2 = ele9.GetString() ?? StringTable.GetString31();
                    }
                    var url = url2;
                    string audio2;
                    JsonElement ele10;
                    if (!root.TryGetProperty(StringTable.AudioKey(), out ele10))
                    {
                        audio2 = StringTable.GetString31();
                    }
                    else
                    {
                        audio2 = ele10.GetString() ?? StringTable.GetString31();
                    }
                    var audio = audio2;
                    // Missing fields take defaults: role 0, session 0 and rate 60. A value of the
                    // wrong JSON kind, such as a string role, makes GetInt32 throw, and the whole
                    // message is logged and skipped.
                    var role = root.TryGetProperty(StringTable.RoleKey(), out var rv) ? rv.GetInt32() : 0;
                    var sessionId = root.TryGetProperty(StringTable.SessionIdKey(), out var sv) ? sv.GetInt64() : 0;
                    var sampleRate = root.TryGetProperty(StringTable.RateKey(), out var srv) ? srv.GetInt32() : 60;
                    // The RTC config is kept as raw JSON and Base64-encoded so it survives inside
                    // the query string. For example, {"a":1} becomes eyJhIjoxfQ==.
                    var rtcCfgJson = root.TryGetProperty(StringTable.RtcConfigKey(), out var rcv) ? rcv.GetRawText() : StringTable.DefaultRtcConfig();
                    var rtcCfgB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(rtcCfgJson));

                    var resolved = AppPaths.ResolveBaseUrl(audio);
                    // The URL is escaped as data, so for example "a b&c" becomes a%20b%26c and
                    // cannot break the surrounding query parameters.
                    var enc = $"{resolved}{StringTable.UrlQueryPart()}{Uri.EscapeDataString(url)}{StringTable.RoleQueryPart()}{role}{StringTable.SessionQueryPart()}{sessionId}{StringTable.RateQueryPart()}{sampleRate}{StringTable.RtcConfigQueryPart()}{rtcCfgB64}";
                    var browser = MinigameWindow.Instance;
                    var owner = Owner;
                    // An existing, undisposed game window is reused. A new one is owned by this
                    // form's owner, or has no owner when this form has none.
                    if (browser == null || browser.IsDisposed)
                    {
                        browser = new MinigameWindow();
                        if (owner != null) browser.Show(owner); else browser.Show();
                    }
                    browser.NavigateWithUrl(audio, enc);

                    // Marks the launch before closing, so OnFormClosed skips the cancelled event.
                    // The form is hidden at once and closed by a one-shot 1200 ms timer.
                    launchedGame = true;
                    try { Hide(); } catch { }
                    var t = new System.Windows.Forms.Timer { Interval = 1200 };
                    t.Tick += (ts, a) =>
                    {
                        // Stops and disposes the timer on its first tick, so the close runs only
                        // once. IsDisposed guards against the form having been closed some other
                        // way in the meantime.
                        try { t.Stop(); t.Dispose(); } catch { }
                        try { if (!IsDisposed) Close(); } catch { }
                    };
                    t.Start();

                    // Brings the game window forward after this form hides, so focus lands on it
                    // rather than on whatever was behind.
                    try { browser.BringToFront(); browser.Activate(); browser.Focus(); } catch { }
                    return;
                }
                if (command == StringTable.OpenPageCommand())
                {
                    string url3;
                    JsonElement ele19;
                    if (!root.TryGetProperty(StringTable.UrlKey(), out ele19))
                    {
                        url3 = StringTable.GetString31();
                    }
                    else
                    {
                        url3 = ele19.GetString() ?? StringTable.GetString31();
                    }
                    var url = url3;
                    string audio3;
                    JsonElement ele20;
                    if (!root.TryGetProperty(StringTable.AudioKey(), out ele20))
                    {
                        audio3 = StringTable.GetString31();
                    }
                    else
                    {
                        audio3 = ele20.GetString() ?? StringTable.GetString31();
                    }
                    var audio = audio3;
                    var role = root.TryGetProperty(StringTable.RoleKey(), out var rv) ? rv.GetInt32() : 0;
                    var sessionId = root.TryGetProperty(StringTable.SessionIdKey(), out var sv) ? sv.GetInt64() : 0;
                    var sampleRate = root.TryGetProperty(StringTable.RateKey(), out var srv) ? srv.GetInt32() : 60;
                    var rtcCfgJson = root.TryGetProperty(StringTable.RtcConfigKey(), out var rcv) ? rcv.GetRawText() : StringTable.DefaultRtcConfig();
                    var rtcCfgB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(rtcCfgJson));

                    var resolved = AppPaths.ResolveBaseUrl(audio);
                    // Built the same way as the launch URL, but the RTC config goes under a
                    // different query part.
                    var enc = $"{resolved}{StringTable.UrlQueryPart()}{Uri.EscapeDataString(url)}{StringTable.RoleQueryPart()}{role}{StringTable.SessionQueryPart()}{sessionId}{StringTable.RateQueryPart()}{sampleRate}{StringTable.PageRtcConfigQueryPart()}{rtcCfgB64}";
                    var browser = MinigameWindow.Instance;
                    var owner = Owner;
                    if (browser == null || browser.IsDisposed)
                    {
                        browser = new MinigameWindow();
                        // Unlike the launch case, a new window falls back to this form as owner,
                        // because this form stays open.
                        browser.Show(owner ?? this);
                    }
                    // Flags the game window as a cancelled match. This form is neither hidden nor
                    // closed, and launchedGame stays false.
                    browser.IsMatchCancelled = true;
                    browser.NavigateWithUrl(audio, enc);

                    try { browser.BringToFront(); browser.Activate(); browser.Focus(); } catch { }
                    return;
                }
                PostToPage(raw);
            }
            catch (Exception ex)
            {
                Logger.Error(StringTable.HostMessageErrorLog(), ex, null);
            }
        }

        /// <summary>
        /// When WebView2 is in use but its core is not ready, the call falls through to cefBrowser.
        /// That field is null in that mode, so nothing is loaded.
        /// </summary>
        public void Navigate(string url)
        {
            if (usesWebView2)
            {
                if (webView?.CoreWebView2 != null)
                {
                    webView.CoreWebView2.Navigate(url);
                    return;
                }
            }
            cefBrowser?.LoadUrl(url);
        }
        void PostToPage(string raw)
        {
            // Escapes the raw JSON with string-table replacements so it can sit inside a script
            // literal, then wraps it in a fixed prefix and suffix. The resulting script is run in
            // the page without waiting for a result.
            string escaped = raw
                .Replace(StringTable.GetString110(), StringTable.GetString212())
                .Replace(StringTable.GetString213(), StringTable.GetString214())
                .Replace(StringTable.GetString72(), StringTable.EscapeReplacement())
                .Replace(StringTable.RemovedSequence(), StringTable.GetString31());
            var js = StringTable.PostMessageScriptPrefix() + escaped + StringTable.GetString223();
            try
            {
                if (usesWebView2)
                {
                    if (webView?.CoreWebView2 != null)
                    {
                        webView.CoreWebView2.ExecuteScriptAsync(js);
                        return;
                    }

                }
                cefBrowser?.ExecuteScriptAsync(js);
            }
            catch { }
        }
        protected override void Dispose(bool a)
        {
            if (a && components != null)
                components.Dispose();
            base.Dispose(a);
        }
        void InitializeComponent()
        {
            hostPanel = new Panel();
            SuspendLayout();
            hostPanel.Dock = DockStyle.Fill;
            hostPanel.Location = new Point(0, 0);
            hostPanel.Margin = new Padding(0);
            hostPanel.Name = StringTable.HostPanelName();
            hostPanel.Size = new Size(800, 600);
            hostPanel.TabIndex = 0;
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(800, 600);
            Controls.Add(hostPanel);
            Name = StringTable.FormName();
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.WindowTitle();
            ResumeLayout(false);
        }
        /// <summary>
        /// Works because KeyPreview is set in the constructor, so F12 reaches the form even while a
        /// child control has focus.
        /// </summary>
        void OnFormKeyDown(object? s, KeyEventArgs a)
        {
            if (a.KeyCode == Keys.F12)
            {
                ShowDevTools();
            }
        }

        void OnWebViewInitialized(object? s, CoreWebView2InitializationCompletedEventArgs a)
        {
            // On failure, logs the reason, discards the WebView2 control and rebuilds the form on
            // CefSharp. InitializeCefSharp loads the pending URL and clears it itself.
            if (!a.IsSuccess)
            {
                Logger.Error(StringTable.WebViewInitFailedLog(), a.InitializationException?.Message ?? StringTable.UnknownError(), null);
                hostPanel.Controls.Remove(webView);
                try { webView!.Dispose(); } catch { }
                webView = null;
                InitializeCefSharp();
                if (pendingUrl != null) cefBrowser?.LoadUrl(pendingUrl);
                return;
            }
            var core = webView!.CoreWebView2;
            // The bridge script is registered to run on every new document and is also re-run
            // after each successful navigation.
            core.AddScriptToExecuteOnDocumentCreatedAsync(StringTable.WebViewPolyfill());
            core.WebMessageReceived += OnWebMessageReceived;
            core.NavigationCompleted += (ss, e) =>
            {
                if (e.IsSuccess)
                {
                    core.ExecuteScriptAsync(StringTable.WebViewPolyfill());
                }
            };
            // Logs the parameters of the named DevTools protocol event to the console. The method
            // call after it is sent without awaiting its result.
            core.GetDevToolsProtocolEventReceiver(StringTable.DevToolsEventName()).DevToolsProtocolEventReceived += static (ss, e) =>
            {
                Console.WriteLine(StringTable.LoadString3467() + e.ParameterObjectAsJson);
            };
            core.CallDevToolsProtocolMethodAsync(StringTable.DevToolsMethodName(), StringTable.DevToolsMethodParams());
            if (pendingUrl != null)
            {
                core.Navigate(pendingUrl);
                pendingUrl = null;
            }
        }
        void OnWebMessageReceived(object? ss, CoreWebView2WebMessageReceivedEventArgs a)
        {
            try
            {
                // The JSON is read on the event thread, and handling is queued to the form's UI
                // thread with BeginInvoke, so Close and the overlay calls run there.
                var json = a.WebMessageAsJson;
                BeginInvoke(() => HandleBridgeMessage(json));
            }
            catch { }
        }
        /// <summary>
        /// Treats titles starting with the message prefix as bridge messages. For example, a title
        /// of the prefix followed by {"type":"x"} yields the payload {"type":"x"}. Ordinary titles
        /// and a bare prefix are ignored.
        /// </summary>
        void OnTitleChanged(object? s, TitleChangedEventArgs a)
        {
            if (a.Title == null || !a.Title.StartsWith(StringTable.TitleMessagePrefix()))
            {
                return;
            }
            var payload = a.Title[StringTable.TitleMessagePrefix().Length..];
            if (string.IsNullOrEmpty(payload))
            {
                return;
            }
            BeginInvoke(() => HandleBridgeMessage(payload));
        }
    }
}
