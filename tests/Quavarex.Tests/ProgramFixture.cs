using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using App.Strings;
using Overlay;
using Xunit;

namespace Quavarex.Tests
{
    /// <summary>
    /// Starts the program as a user does (Program.Main on its own UI thread) against a game server
    /// played by the test: a listener on 127.0.0.1, whose host and port the program's own settings
    /// file names.
    /// Messages both ways end with the program's terminator, string-table entry 72.
    /// </summary>
    public sealed class ProgramFixture : IDisposable
    {
        private readonly TcpListener listener;
        private readonly TcpClient connection;
        private readonly NetworkStream stream;
        private readonly BlockingCollection<string> received = new BlockingCollection<string>();
        private readonly Thread uiThread;
        private volatile bool ending;

        public OverlayForm Form => OverlayForm.Instance();

        /// <summary>The settings' web base address: a port of this machine where nothing listens.</summary>
        public const string WebBase = "http://127.0.0.1:9/";

        /// <summary>Exceptions that reached the program's message loop unhandled and no test has expected yet.</summary>
        private readonly List<Exception> uiErrors = new List<Exception>();

        public ProgramFixture()
        {
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            string settingsFile = Application.StartupPath + StringTable.GetString330();
            System.IO.File.Delete(settingsFile);
            OverlayForm.WritePrivateProfileString(OverlayForm.ResolveConfigDirectory(), StringTable.ServerHostKey(), "127.0.0.1", settingsFile);
            OverlayForm.WritePrivateProfileString(OverlayForm.ResolveConfigDirectory(), StringTable.ServerPortKey(), port.ToString(), settingsFile);
            // Sound files play through Windows' sound APIs, which this machine lacks: the sound option is off.
            OverlayForm.WritePrivateProfileString(OverlayForm.ResolveConfigDirectory(), StringTable.GetString334(), StringTable.GetString158(), settingsFile);
            // The volumes are numbers, as the options window writes them (their default, entry 333, is a
            // placeholder that int.Parse refuses), and the web addresses point at this machine (README).
            foreach (string volume in new[] { StringTable.GetString332(), StringTable.GetString335(), StringTable.GetString338() })
                OverlayForm.WritePrivateProfileString(OverlayForm.ResolveConfigDirectory(), volume, "50", settingsFile);
            OverlayForm.WritePrivateProfileString(OverlayForm.ResolveConfigDirectory(), StringTable.WebBaseKey(), WebBase, settingsFile);
            // The options window's main option is off, as its Save writes it: the start then asks
            // which settings slot to read (Program.ChooseSettingsSlot), and the user picks the one
            // written above.
            string section = OverlayForm.ResolveConfigDirectory();
            OverlayForm.WritePrivateProfileString(StringTable.GetString328(), StringTable.GetString329(), StringTable.GetString158(), settingsFile);

            // The CefSharp runtime ships beside the program (its stand-in, stubs/CefSharp): the web
            // windows take the engine whose page writes its messages into the title, which a test plays.
            System.IO.File.WriteAllText(System.IO.Path.Combine(Application.StartupPath, StringTable.CefRuntimeFileName()), "");

            Application.ThreadException += (sender, e) => RecordUiError(e.Exception);
            uiThread = new Thread(RunProgram);
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            uiThread.Start();
            try
            {
                PickSettingsSlot(section);

                IAsyncResult accept = listener.BeginAcceptTcpClient(null, null);
                Assert.True(accept.AsyncWaitHandle.WaitOne(30000), "the program did not connect to the server");
                connection = listener.EndAcceptTcpClient(accept);
                stream = connection.GetStream();
                new Thread(ReadLoop) { IsBackground = true }.Start();
                WaitFor(() => Form != null && Form.IsHandleCreated && Form.Visible);
                // The status window's refresh timer throws on its first tick, the money format being a
                // placeholder (README, "Where a placeholder cannot serve"); under Mono that stops the timer
                // and leaves the message loop, which RunProgram enters again. It happens here, before any
                // test, so that it cannot break into the loop of a dialog that a test has open.
                OnUi(() => OverlayForm.GetOptionsPanel());
                ExpectUiError<FormatException>("StatusForm.OnRefreshTimerTick");
            }
            catch (Exception)
            {
                // A start that fails leaves the program's message loop running, which would keep
                // the run from ending: it is ended as Dispose ends it.
                if (Form != null)
                    try { Dispose(); } catch (Exception) { }
                throw;
            }
        }

        private void RecordUiError(Exception e)
        {
            // A handler that a test raises through reflection throws inside a TargetInvocationException.
            if (e is System.Reflection.TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            lock (uiErrors)
                uiErrors.Add(e);
        }

        /// <summary>
        /// Waits for the throw that a test runs up to (a place where a placeholder cannot serve,
        /// README): an exception of the type whose stack names the method. That throw, each time it
        /// came, is then taken from the unexpected ones.
        /// </summary>
        public void ExpectUiError<T>(string method) where T : Exception
        {
            Predicate<Exception> atPlace = e => e is T && (e.StackTrace ?? "").Contains(method);
            WaitFor(() =>
            {
                lock (uiErrors)
                    return uiErrors.Exists(atPlace);
            });
            lock (uiErrors)
                uiErrors.RemoveAll(atPlace);
        }

        /// <summary>Fails on every exception that reached the message loop and no test expected; a test class calls it when each test ends.</summary>
        public void AssertNoUiErrors()
        {
            Exception[] errors;
            lock (uiErrors)
            {
                errors = uiErrors.ToArray();
                uiErrors.Clear();
            }
            Assert.True(errors.Length == 0, "unexpected UI errors: " + string.Join<Exception>(" | ", errors));
        }

        /// <summary>
        /// Runs the program's start. Under Mono an exception thrown in a timer's Tick leaves the
        /// message loop, where Windows hands it to Application.ThreadException and goes on; here it is
        /// recorded with the others and the main window's loop goes on as well.
        /// </summary>
        private void RunProgram()
        {
            for (int runs = 0; runs <= 100 && (runs == 0 || Form != null && !Form.IsDisposed); runs++)
            {
                try
                {
                    if (runs == 0)
                        Program.Main();
                    else
                        Application.Run(Form);
                    return;
                }
                catch (Exception e)
                {
                    // The throw that Dispose brings on ends the thread.
                    if (ending)
                        return;
                    RecordUiError(e);
                }
            }
        }

        /// <summary>Waits for the window in which the start asks for the settings slot and clicks the slot's row.</summary>
        private static void PickSettingsSlot(string section)
        {
            Dialogs.SaveSlotForm slots = null;
            for (DateTime until = DateTime.UtcNow.AddSeconds(30); slots == null; Thread.Sleep(50))
            {
                Assert.True(DateTime.UtcNow < until, "the start did not ask for the settings slot");
                try
                {
                    slots = Application.OpenForms.OfType<Dialogs.SaveSlotForm>().FirstOrDefault(f => f.IsHandleCreated && f.Visible);
                }
                catch (InvalidOperationException)
                {
                }
            }
            slots.Invoke(new Action(() =>
            {
                foreach (Control row in TestUi.Field<FlowLayoutPanel>(slots, "slotPanel").Controls)
                    foreach (Control label in row.Controls)
                        if (label.Text == section)
                            TestUi.Raise(label, "OnClick", EventArgs.Empty);
            }));
        }

        private void ReadLoop()
        {
            string terminator = StringTable.GetString72();
            var pending = new StringBuilder();
            var buffer = new byte[8192];
            try
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.Append(Encoding.UTF8.GetString(buffer, 0, read));
                    string text = pending.ToString();
                    int start = 0, end;
                    while ((end = text.IndexOf(terminator, start, StringComparison.Ordinal)) >= 0)
                    {
                        received.Add(text.Substring(start, end - start));
                        start = end + terminator.Length;
                    }
                    pending.Remove(0, start);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Sends one message from the server to the program.</summary>
        public void Send(string json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json + StringTable.GetString72());
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Writes bytes to the program as they are, with no terminator added (part of a message, or several).</summary>
        public void SendBytes(byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>A JSON object of the given keys and values, as the server writes its messages.</summary>
        public static string Json(params object[] keysAndValues)
        {
            var fields = new System.Collections.Generic.Dictionary<string, object>();
            for (int i = 0; i < keysAndValues.Length; i += 2)
                fields[(string)keysAndValues[i]] = keysAndValues[i + 1];
            return System.Text.Json.JsonSerializer.Serialize(fields);
        }

        /// <summary>Forgets what the program has sent so far.</summary>
        public void ClearReceived()
        {
            while (received.TryTake(out _)) { }
        }

        /// <summary>The next message the program sends that contains every given part, or a failure after the timeout.</summary>
        public string Receive(params string[] parts)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(10);
            while (true)
            {
                int left = Math.Max(0, (int)(until - DateTime.UtcNow).TotalMilliseconds);
                bool got = received.TryTake(out string message, left);
                Assert.True(got, "the program sent no message with " + string.Join(", ", parts));
                bool all = true;
                foreach (string part in parts)
                    all &= message.Contains(part);
                if (all)
                    return message;
            }
        }

        /// <summary>Clicks button n of the main window's toolbar (the visible one, at the bottom), as the user does.</summary>
        public void ClickToolbar(int n) => OnUi(() =>
        {
            ShimmerBar bar = TestUi.Field<ShimmerBar>(Form, "topToolbar");
            ((IconButton)typeof(ShimmerBar).GetProperty("ToolButton" + n).GetValue(bar)).TriggerClick();
        });

        /// <summary>Runs a function on the program's UI thread.</summary>
        public T OnUi<T>(Func<T> function) => (T)Call(function);

        public void OnUi(Action action) => Call(action);

        /// <summary>
        /// Posts an action to the UI thread and returns at once, as a click that comes through the
        /// message loop. What it throws is recorded, as a throw in an event handler is: Mono keeps a
        /// BeginInvoke's exception for an EndInvoke that nobody calls.
        /// </summary>
        public void BeginOnUi(Action action) => Form.BeginInvoke(new Action(() =>
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                RecordUiError(e);
            }
        }));

        /// <summary>Invoke with a deadline, so that a UI thread that never answers fails the test instead of hanging the run.</summary>
        private object Call(Delegate function)
        {
            if (!Form.InvokeRequired)
                return function.DynamicInvoke();
            IAsyncResult call = Form.BeginInvoke(function);
            Assert.True(call.AsyncWaitHandle.WaitOne(30000), "the UI thread did not answer within 30 s");
            return Form.EndInvoke(call);
        }

        /// <summary>Waits until a condition, checked on the UI thread, holds.</summary>
        public void WaitFor(Func<bool> condition, int seconds = 10)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                OverlayForm form = Form;
                if (form != null && form.IsHandleCreated && (bool)Call(condition))
                    return;
                if (form == null && condition())
                    return;
                Assert.True(DateTime.UtcNow < until, "timed out waiting for " + condition.Method.Name);
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits until a window of the type is shown (one that matches, if a test is given) and returns it.</summary>
        public T WaitForForm<T>(Func<T, bool> match = null) where T : Form
        {
            T found = null;
            WaitFor(() =>
            {
                foreach (Form form in Application.OpenForms)
                    if (form is T t && t.Visible && (match == null || match(t)))
                        found = t;
                return found != null;
            });
            return found;
        }

        /// <summary>
        /// Ends the program's UI thread: a throw in a timer's Tick leaves its message loop under Mono,
        /// and RunProgram returns. Closing the main window would end the whole process with
        /// Environment.Exit (ShutdownApplication); a loop left running keeps the process alive after
        /// the runner's summary, since Mono waits at exit for the background threads it stops.
        /// </summary>
        public void Dispose()
        {
            ending = true;
            OnUi(() =>
            {
                var leave = new System.Windows.Forms.Timer { Interval = 1, Enabled = true };
                leave.Tick += (sender, e) => throw new OperationCanceledException();
            });
            bool ended = uiThread.Join(10000);
            try { connection?.Close(); } catch { }
            try { listener.Stop(); } catch { }
            Assert.True(ended, "the program's UI thread did not end");
        }
    }

    [CollectionDefinition("Program")]
    public sealed class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
