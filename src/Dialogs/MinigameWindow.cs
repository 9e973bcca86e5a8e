using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using App.Common;
using App.Strings;
using Overlay;

namespace Dialogs
{
    /// <summary>
    /// The browser window the game itself runs in. GameHostForm opens it and points it at the game
    /// page (NavigateWithUrl); the server's game messages reach the page through HandleJsonMessage,
    /// and the page answers through the same bridge script as GameHostForm: a close command closes
    /// the window, forward commands go to the server unchanged.
    /// </summary>
    public class MinigameWindow : BaseForm
    {
        ChromiumWebBrowser? cefBrowser;
        WebView2? webView;
        bool usesWebView2;
        string? pendingUrl;

        /// <summary>The open game window; GameHostForm reuses it while it is not disposed.</summary>
        public static MinigameWindow? Instance { get; private set; }

        /// <summary>Set by GameHostForm when it opens a page rather than launching a match.</summary>
        public bool IsMatchCancelled { get; set; }

        public MinigameWindow()
        {
            Text = StringTable.MinigameWindowTitle();
            ClientSize = new Size(800, 600);
            MinimumSize = new Size(720, 600);
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.Black;
            WindowDarkMode.ApplyDarkMode(this);
            Instance = this;
            // The engine is chosen as in GameHostForm; usesWebView2 records which one runs.
            if (Quavarex.Program.UseCefSharp())
            {
                InitializeCefSharp();
                return;
            }

            InitializeWebView2();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void InitializeWebView2()
        {
            usesWebView2 = true;
            webView = new WebView2 { Dock = DockStyle.Fill };
            Controls.Add(webView);
            webView.CoreWebView2InitializationCompleted += OnWebViewInitialized;
            webView.EnsureCoreWebView2Async(null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void InitializeCefSharp()
        {
            usesWebView2 = false;
            cefBrowser = new ChromiumWebBrowser(StringTable.GetString31(), null);
            cefBrowser.Dock = DockStyle.Fill;
            // The bridge script is injected into the main frame after each page load, as in
            // GameHostForm.
            cefBrowser.LoadingStateChanged += static (ss, a) =>
            {
                if (a.IsLoading) return;
                var mainFrame = ((ChromiumWebBrowser)ss!).GetMainFrame();
                if (mainFrame == null || !mainFrame.IsValid) return;
                if (string.IsNullOrEmpty(mainFrame.Url) || mainFrame.Url == StringTable.GetString205()) return;
                try { mainFrame.ExecuteJavaScriptAsync(StringTable.LoadString3468(), StringTable.GetString205(), 1); } catch {}
            };
            cefBrowser.TitleChanged += OnTitleChanged;
            Controls.Add(cefBrowser);
            if (pendingUrl != null)
            {
                cefBrowser.LoadUrl(pendingUrl);
                pendingUrl = null;
            }
        }

        /// <summary>
        /// Loads the game page. The audio name only chose the page's base address, which the URL
        /// already carries.
        /// </summary>
        public void NavigateWithUrl(string audio, string url)
        {
            if (usesWebView2)
            {
                if (webView?.CoreWebView2 != null)
                {
                    webView.CoreWebView2.Navigate(url);
                    return;
                }
                // The core is still starting: OnWebViewInitialized loads the address.
                pendingUrl = url;
                return;
            }
            cefBrowser?.LoadUrl(url);
        }

        /// <summary>A message from the server for the game page, handed to the page script.</summary>
        public void HandleJsonMessage(string raw)
        {
            // Escaped and wrapped as GameHostForm.PostToPage does.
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
                    }
                    return;
                }
                cefBrowser?.ExecuteScriptAsync(js);
            }
            catch { }
        }

        void HandleBridgeMessage(string a)
        {
            try
            {
                using var jsonDocument = JsonDocument.Parse(a);
                if (!jsonDocument.RootElement.TryGetProperty(StringTable.TypeKey(), out JsonElement ele))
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
                Logger.Log(StringTable.BridgeMessageErrorLog(), ex, null);
            }
        }

        void OnWebViewInitialized(object? s, CoreWebView2InitializationCompletedEventArgs a)
        {
            // As in GameHostForm, a WebView2 that cannot start is replaced by CefSharp.
            if (!a.IsSuccess)
            {
                Logger.Log(StringTable.WebViewInitFailedLog(), a.InitializationException?.Message ?? StringTable.UnknownError(), null);
                Controls.Remove(webView);
                try { webView!.Dispose(); } catch { }
                webView = null;
                InitializeCefSharp();
                return;
            }
            var core = webView!.CoreWebView2;
            core.AddScriptToExecuteOnDocumentCreatedAsync(StringTable.WebViewPolyfill());
            core.WebMessageReceived += OnWebMessageReceived;
            core.NavigationCompleted += (ss, e) =>
            {
                if (e.IsSuccess)
                {
                    core.ExecuteScriptAsync(StringTable.WebViewPolyfill());
                }
            };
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
                var json = a.WebMessageAsJson;
                BeginInvoke(() => HandleBridgeMessage(json));
            }
            catch { }
        }

        void OnTitleChanged(object? s, TitleChangedEventArgs a)
        {
            if (a.Title == null || !a.Title.StartsWith(StringTable.TitleMessagePrefix()))
            {
                return;
            }
            var payload = a.Title.Substring(StringTable.TitleMessagePrefix().Length);
            if (string.IsNullOrEmpty(payload))
            {
                return;
            }
            BeginInvoke(() => HandleBridgeMessage(payload));
        }

        protected override void OnFormClosing(FormClosingEventArgs a)
        {
            if (Instance == this)
            {
                Instance = null;
            }
            try
            {
                if (cefBrowser != null)
                {
                    try { cefBrowser.LoadUrl(StringTable.GetString205()); } catch { }
                    try { Controls.Remove(cefBrowser); } catch { }
                    try { cefBrowser.Dispose(); } catch { }
                    cefBrowser = null;
                }
                if (webView != null)
                {
                    try { Controls.Remove(webView); } catch { }
                    try { webView.Dispose(); } catch { }
                    webView = null;
                }
            }
            catch { }
            base.OnFormClosing(a);
        }
    }
}
