// Stand-in for CefSharp.WinForms (the Chromium browser control; not served, and its browser engine is
// native Windows code): ChromiumWebBrowser and the members the game-host, map and browser windows
// call. It is a plain Control that shows nothing and loads nothing: no browser starts, so it is never
// initialized, has no main frame, and raises none of its events.
using System;
using System.Windows.Forms;

namespace CefSharp
{
    public interface IRequestContext
    {
    }

    public interface IFrame
    {
        bool IsValid { get; }
        bool IsMain { get; }
        string Url { get; }
        void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1);
    }

    public enum LogSeverity
    {
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public bool IsLoading { get; }
    }

    public class TitleChangedEventArgs : EventArgs
    {
        public string Title { get; }
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public LogSeverity Level { get; }
        public string Message { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public IFrame Frame { get; }
    }

    public static class WebBrowserExtensions
    {
        public static void ShowDevTools(this WinForms.ChromiumWebBrowser browser)
        {
        }

        public static void ExecuteScriptAsync(this WinForms.ChromiumWebBrowser browser, string script)
        {
        }
    }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control
    {
        public ChromiumWebBrowser(string address = "", IRequestContext requestContext = null)
        {
        }

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<TitleChangedEventArgs> TitleChanged;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public bool IsBrowserInitialized => false;

        public void Load(string url)
        {
        }

        public void LoadUrl(string url)
        {
        }

        public IFrame GetMainFrame()
        {
            return null;
        }
    }
}
