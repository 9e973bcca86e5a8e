/*
 * Nested helpers for the overlay form. BitmapKey and BitmapKey2 are immutable value keys whose
 * equality and hashing cover every field, suited to dictionary lookup. BitmapCache keeps Direct2D
 * bitmaps in least-recently-used order under one lock and disposes the bitmaps it drops.
 * TimerState is a hidden native window that registers a shell notification icon, shows balloons on
 * it and raises Clicked when the shell reports a click. The remaining classes carry captured state
 * for methods used as delegates: list filters and comparers, writing screenshots or pixel buffers
 * to PNG and posting a result notice back through BeginInvoke, and showing a status panel anchored
 * to a visible popup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Strings;
using Quavarex;
using Vortice.Direct2D1;

namespace Overlay
{
    public partial class OverlayForm : Form
    {
        private readonly partial struct BitmapKey : IEquatable<BitmapKey>
        {
            /// <summary>
            /// The text is a prefix, an opening piece, the labelled fields, a space and a closing
            /// brace; AppendFields always returns true, so the space is always written.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();
                sb.Append(StringTable.GetString1793());
                sb.Append(StringTable.GetString22());
                if (AppendFields(sb))
                {
                    sb.Append(' ');
                }
                sb.Append('}');
                return sb.ToString();
            }
            /// <summary>
            /// Writes all six values in declaration order, each after its own label from the string
            /// table, and returns true so ToString adds the trailing space.
            /// </summary>
            private bool AppendFields(StringBuilder builder)
            {
                builder.Append(StringTable.GetString1794());
                builder.Append(Left.ToString());
                builder.Append(StringTable.GetString1779());
                builder.Append(Top.ToString());
                builder.Append(StringTable.GetString1771());
                builder.Append(Right.ToString());
                builder.Append(StringTable.GetString1795());
                builder.Append(Bottom.ToString());
                builder.Append(StringTable.GetString1780());
                builder.Append(Width.ToString());
                builder.Append(StringTable.GetString1781());
                builder.Append(Height.ToString());
                return true;
            }
            /// <summary>
            /// Negates ==, so both operators agree with Equals(BitmapKey) on every pair.
            /// </summary>
            public static bool operator !=(BitmapKey left, BitmapKey right)
            {
                return !(left == right);
            }
            /// <summary>
            /// Calls the typed Equals overload, so comparing two keys does not box them.
            /// </summary>
            public static bool operator ==(BitmapKey left, BitmapKey right)
            {
                return left.Equals(right);
            }
            /// <summary>
            /// Folds the six fields in order by multiplying the running value by -1521134295 and
            /// adding the next field's hash, with overflow wrapping in an unchecked context; field
            /// order matters. Example: with left through width all 0 and height 5, every earlier
            /// term is 0, so the result is 5.
            /// </summary>
            public override int GetHashCode()
            {
                return
                    (
                        (
                            (
                                (((EqualityComparer<uint>.Default.GetHashCode(left) * -1521134295)
                                  + EqualityComparer<uint>.Default.GetHashCode(top))
                                 * -1521134295)
                                + EqualityComparer<uint>.Default.GetHashCode(right)
                            )
                            * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(bottom)
                        )
                        * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(width)
                    )
                    * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(height);
            }
            /// <summary>
            /// Returns false for null or any other type; a boxed BitmapKey is unboxed and compared
            /// field by field.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is BitmapKey other && Equals(other);
            }
            public bool Equals(BitmapKey other)
            {
                // Two keys are equal only when all six fields match, which keeps this consistent
                // with GetHashCode.
                return EqualityComparer<uint>.Default.Equals(left, other.left) && EqualityComparer<uint>.Default.Equals(top, other.top) && EqualityComparer<uint>.Default.Equals(right, other.right) && EqualityComparer<uint>.Default.Equals(bottom, other.bottom) && EqualityComparer<uint>.Default.Equals(width, other.width) && EqualityComparer<uint>.Default.Equals(height, other.height);
            }
            /// <summary>
            /// Lets callers write var (l, t, r, b, w, h) = key; the order matches the properties,
            /// not the arguments of any constructor.
            /// </summary>
            public void Deconstruct(out uint out0, out uint out1, out uint out2, out uint out3, out uint out4, out uint out5)
            {
                out0 = Left;
                out1 = Top;
                out2 = Right;
                out3 = Bottom;
                out4 = Width;
                out5 = Height;
            }
        }
        private readonly partial struct BitmapKey
        {
            /// <summary>
            /// The struct is readonly, so these values cannot change while a key sits in a
            /// dictionary, and its hash stays valid.
            /// </summary>
            private readonly uint left;
            private readonly uint top;
            private readonly uint right;
            private readonly uint bottom;
            private readonly uint width;
            private readonly uint height;
            public uint Left
            {
                get { return left; }
            }
            public uint Top
            {
                get { return top; }
            }
            public uint Right
            {
                get { return right; }
            }
            public uint Bottom
            {
                get { return bottom; }
            }
            public uint Width
            {
                get { return width; }
            }
            public uint Height
            {
                get { return height; }
            }
        }
        /// <summary>
        /// Five-part key that includes a string. The name is compared with
        /// EqualityComparer&lt;string&gt;.Default, which is ordinal and case-sensitive; a null name
        /// hashes to 0 and equals only another null.
        /// </summary>
        private readonly struct BitmapKey2 : IEquatable<BitmapKey2>
        {
            private readonly byte channel;
            private readonly string name;
            private readonly uint offset;
            private readonly uint size;
            private readonly uint flags;
            /// <summary>
            /// Sets every field; init accessors can still replace single values in an object
            /// initializer or a with expression, and either one produces a new copy.
            /// </summary>
            public BitmapKey2(byte channel, string name, uint offset, uint size, uint flags)
            {
                this.channel = channel; this.name = name; this.offset = offset; this.size = size; this.flags = flags;
            }
            public byte Channel
            {
                get { return channel; }
                // An init accessor may assign the readonly field, but only while the value is
                // being created.
                init { channel = value; }
            }
            public string Name
            {
                get { return name; }
                init { name = value; }
            }
            public uint Offset
            {
                get { return offset; }
                init { offset = value; }
            }
            public uint Size
            {
                get { return size; }
                init { size = value; }
            }
            public uint Flags
            {
                get { return flags; }
                init { flags = value; }
            }
            /// <summary>
            /// Same layout as BitmapKey.ToString: prefix, opening, labelled fields, then a space
            /// and '}' because AppendFields returns true.
            /// </summary>
            public override string ToString()
            {
                var builder = new StringBuilder();
                builder.Append(StringTable.GetString1796());
                builder.Append(StringTable.GetString22());
                if (AppendFields(builder))
                {
                    builder.Append(' ');
                }
                builder.Append('}');
                return builder.ToString();
            }
            /// <summary>
            /// Name is appended as it stands; a null name adds nothing between its label and the
            /// next one.
            /// </summary>
            private bool AppendFields(StringBuilder builder)
            {
                builder.Append(StringTable.GetString1797());
                builder.Append(Channel.ToString());
                builder.Append(StringTable.GetString1777());
                builder.Append(Name);
                builder.Append(StringTable.GetString1778());
                builder.Append(Offset.ToString());
                builder.Append(StringTable.GetString1779());
                builder.Append(Size.ToString());
                builder.Append(StringTable.GetString1771());
                builder.Append(Flags.ToString());
                return true;
            }
            public static bool operator !=(BitmapKey2 left, BitmapKey2 right)
            {
                return !(left == right);
            }
            public static bool operator ==(BitmapKey2 left, BitmapKey2 right)
            {
                return left.Equals(right);
            }
            /// <summary>
            /// Same multiply-add fold over five fields as BitmapKey, with the byte channel first
            /// and the string name second.
            /// </summary>
            public override int GetHashCode()
            {
                return
                    (
                        (
                            (
                                ((EqualityComparer<byte>.Default.GetHashCode(channel) * -1521134295
                                  + EqualityComparer<string>.Default.GetHashCode(name))
                                 * -1521134295)
                                + EqualityComparer<uint>.Default.GetHashCode(offset)
                            )
                            * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(size)
                        )
                        * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(flags)
                    );
            }
            /// <summary>
            /// Returns false for null or non-BitmapKey2 objects.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is BitmapKey2 other && Equals(other);
            }
            /// <summary>
            /// All five fields must match, including the name compared ordinally.
            /// </summary>
            public bool Equals(BitmapKey2 other)
            {
                return EqualityComparer<byte>.Default.Equals(channel, other.channel) && EqualityComparer<string>.Default.Equals(name, other.name) && EqualityComparer<uint>.Default.Equals(offset, other.offset) && EqualityComparer<uint>.Default.Equals(size, other.size) && EqualityComparer<uint>.Default.Equals(flags, other.flags);
            }
            /// <summary>
            /// Deconstruction order is channel, name, offset, size, flags, the same as the
            /// constructor.
            /// </summary>
            public void Deconstruct(out byte out0, out string out1, out uint out2, out uint out3, out uint out4)
            {
                out0 = Channel;
                out1 = Name;
                out2 = Offset;
                out3 = Size;
                out4 = Flags;
            }
        }
        /// <summary>
        /// Least-recently-used cache. The dictionary finds a key's node in O(1), and the linked
        /// list keeps order, with the most recently used entry at the front and the next to evict
        /// at the back. Every member takes syncRoot, so the dictionary and the list change
        /// together.
        /// </summary>
        private sealed class BitmapCache<TKey>
        {
            /// <summary>
            /// Always at least 1, because the constructor clamps it.
            /// </summary>
            private readonly int capacity;
            private readonly object syncRoot;
            /// <summary>
            /// Maps each key to its node in recency, so a hit can move that node without searching
            /// the list.
            /// </summary>
            private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, ID2D1Bitmap>>> index;
            private readonly LinkedList<KeyValuePair<TKey, ID2D1Bitmap>> recency;
            public BitmapCache(int maxEntries)
            {
                syncRoot = new object();
                // A zero or negative limit becomes 1. For example, maxEntries 0 gives a cache that
                // holds one bitmap.
                capacity = Math.Max(1, maxEntries);
                index = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, ID2D1Bitmap>>>(capacity);
                recency = new LinkedList<KeyValuePair<TKey, ID2D1Bitmap>>();
            }
            public int Count
            {
                get
                {
                    lock (syncRoot)
                    {
                        return index.Count;
                    }
                }
            }
            /// <summary>
            /// On a hit the same node moves to the front, so the entry is marked as most recent.
            /// The bitmap returned still belongs to the cache: a later Add that evicts it, or
            /// Clear, disposes it.
            /// </summary>
            public bool TryGet(TKey key, out ID2D1Bitmap bitmap)
            {
                lock (syncRoot)
                {
                    if (index.TryGetValue(key, out var node))
                    {
                        recency.Remove(node);
                        recency.AddFirst(node);
                        bitmap = node.Value.Value;
                        return true;
                    }
                }
                // Reached only on a miss; the out value is null and nothing in the cache changes.
                bitmap = null;
                return false;
            }
            /// <summary>
            /// Returns false for a key already present, without replacing the stored bitmap and
            /// without disposing the one passed in, which stays the caller's. Otherwise the cache
            /// takes ownership of the bitmap.
            /// </summary>
            public bool Add(TKey key, ID2D1Bitmap bitmap)
            {
                lock (syncRoot)
                {
                    if (index.ContainsKey(key))
                    {
                        return false;
                    }
                    // Evicts from the back until there is room. Example: capacity 2 holding A then
                    // B, so B is in front; adding C removes and disposes A and leaves C then B.
                    while (index.Count >= capacity && recency.Last != null)
                    {
                        var last = recency.Last;
                        recency.RemoveLast();
                        index.Remove(last.Value.Key);
                        // A bitmap that throws while being disposed must not stop the eviction, so
                        // the exception is dropped; null bitmaps are skipped.
                        try { last.Value.Value?.Dispose(); } catch { }
                    }
                    // The new entry goes to the front, because it is now the most recently used.
                    var node = recency.AddFirst(new KeyValuePair<TKey, ID2D1Bitmap>(key, bitmap));
                    index[key] = node;
                    return true;
                }
            }
            /// <summary>
            /// Disposes every cached bitmap, then empties both structures together, so index and
            /// recency never disagree.
            /// </summary>
            public void Clear()
            {
                lock (syncRoot)
                {
                    foreach (var kv in index.Values)
                    {
                        try { kv.Value.Value?.Dispose(); } catch { }
                    }
                    index.Clear();
                    recency.Clear();
                }
            }
        }
        /// <summary>
        /// Hidden native window that owns one shell notification icon. The constructor registers
        /// the icon; ShowBalloon and Dispose act on it only if that registration succeeded. WndProc
        /// turns the icon's callback messages into Clicked.
        /// </summary>
        private sealed class TimerState : NativeWindow, IDisposable
        {
            private const int NimAdd = 0;
            private const int NimModify = 1;
            private const int NimDelete = 2;
            private const int NimSetVersion = 4;
            private const int NifMessage = 1;
            private const int NifIcon = 2;
            private const int NifTip = 4;
            private const int NifInfo = 16;
            private const int NiifInfo = 1;
            private const int NiifNoSound = 16;
            private const int NiifUser = 4;
            /// <summary>
            /// The message the shell posts to this window for icon events; the constructor
            /// registers it and WndProc looks for it.
            /// </summary>
            private const int WmTrayCallback = 32769;
            private const int WmLButtonDblClk = 515;
            private const int WmUser = 1024;
            private const int WmUserPlus1 = 1025;
            private const int WmUserPlus5 = 1029;
            /// <summary>
            /// The id the shell pairs with the window handle; it holds the value of NiifInfo (1).
            /// </summary>
            private readonly int iconId;
            private readonly Icon icon;
            /// <summary>
            /// True only after NimAdd succeeds; it gates balloons and removal, and Dispose clears
            /// it.
            /// </summary>
            private bool registered;
            /// <summary>
            /// Raised from WndProc on the window's thread; any exception it throws is dropped.
            /// </summary>
            public Action Clicked;
            public TimerState(Icon icon, string tooltip)
            {
                iconId = NiifInfo;
                this.icon = icon;
                // The handle must exist before CreateData runs, because every call identifies the
                // icon by this window handle plus iconId. The hidden window gets an empty caption
                // (Mono's window system cannot create one without).
                CreateHandle(new CreateParams { Caption = StringTable.GetString31() });
                // ExStyle takes the flags that tell the shell which members of the structure to
                // read: here the callback message, the icon and the tooltip.
                NotifyIconData m = CreateData();
                m.ExStyle = NifMessage | NifIcon | NifTip;
                m.X = WmTrayCallback;
                // A null icon is passed as a zero handle instead of throwing.
                m.IconHandle = icon != null ? icon.Handle : IntPtr.Zero;
                m.Title = tooltip ?? StringTable.GetString31();
                registered = OverlayForm.Shell_NotifyIcon(NimAdd, ref m);
                if (registered)
                {
                    // The version request goes out only after a successful add; it fails silently.
                    // With this version the event code arrives in the low word of lParam, which
                    // WndProc reads.
                    NotifyIconData ver = CreateData();
                    ver.Version = NiifUser;
                    try { OverlayForm.Shell_NotifyIcon(NimSetVersion, ref ver); } catch { }
                }
            }
            /// <summary>
            /// Returns a structure set to its defaults except size, window handle and id. Every
            /// call therefore starts from the same identity, and each caller sets only the flags
            /// and members it needs.
            /// </summary>
            private NotifyIconData CreateData()
            {
                NotifyIconData data;
                data = default(NotifyIconData);
                data.StructSize = Marshal.SizeOf<NotifyIconData>();
                data.Handle = base.Handle;
                data.Style = iconId;
                return data;
            }
            /// <summary>
            /// Does nothing when no icon was registered. Null text is replaced with a string-table
            /// value, the info flags ask for the info icon without sound, and errors from the shell
            /// are dropped.
            /// </summary>
            public void ShowBalloon(string title, string info)
            {
                if (!registered)
                {
                    return;
                }
                NotifyIconData m = CreateData();
                m.ExStyle = NifInfo;
                m.Description = info ?? StringTable.GetString31();
                m.Name = title ?? StringTable.GetString31();
                m.InfoFlags = NiifInfo + NiifNoSound;
                try { OverlayForm.Shell_NotifyIcon(NimModify, ref m); } catch { }
            }
            /// <summary>
            /// Every tray callback is handled here and never reaches base.WndProc, even for events
            /// the switch ignores; other messages go on to the normal handling.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WmTrayCallback)
                {
                    // Keeps only the low 16 bits of lParam, where the event code is.
                    int ev = (int)(m.LParam.ToInt64() & 65535L);
                    switch (ev)
                    {
                    // A double-click and the three WM_USER-based notifications are treated alike:
                    // each one raises Clicked.
                    case WmLButtonDblClk:
                    case WmUser:
                    case WmUserPlus1:
                    case WmUserPlus5:
                        try { Clicked?.Invoke(); } catch { }
                        break;
                    }
                    return;
                }
                base.WndProc(ref m);
            }
            /// <summary>
            /// Removes the icon first and then destroys the window, each step in its own try, so a
            /// failed removal still frees the handle. A second call finds registered false and a
            /// zero handle, so it does nothing.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    if (registered)
                    {
                        NotifyIconData data = CreateData();
                        OverlayForm.Shell_NotifyIcon(NimDelete, ref data);
                        registered = false;
                    }
                }
                catch { }
                try { if (base.Handle != IntPtr.Zero) DestroyHandle(); } catch { }
            }
        }
        /// <summary>
        /// A shared stateless Instance whose methods match the static delegate fields by signature:
        /// string predicates, an EventHandler, comparers, an index step and a task continuation.
        /// </summary>
        [Serializable]
        private sealed class MenuActions
        {
            public static readonly MenuActions Instance = new MenuActions();
            public static Func<string, bool> NonBlankFilter;
            public static Func<string, bool> NonBlankValidator;
            public static Func<string, bool> ExtensionFilter;
            public static EventHandler TimerTickHandler;
            public static Action<string> LineWriter;
            public static Action NoOpAction;
            public static Action NoOpCallback;
            public static Func<KeyValuePair<string, double>, double> ValueSelector;
            public static Comparison<GameObject> DepthTimeComparer;
            public static Comparison<GameObject> DepthComparer;
            public static Func<long, int, int> IndexIncrement;
            public static Predicate<Sprite> NullTest;
            public static Action<Task, object> TaskFailureLogger;
            /// <summary>
            /// True for non-null text with at least one non-whitespace character; HasNonBlankText
            /// below applies the same test.
            /// </summary>
            internal bool IsNonBlank(string path)
            {
                return !string.IsNullOrWhiteSpace(path);
            }
            internal bool HasNonBlankText(string path)
            {
                return !string.IsNullOrWhiteSpace(path);
            }
            /// <summary>
            /// Ordinal, case-insensitive suffix test against a string-table value; a null name
            /// throws.
            /// </summary>
            internal bool EndsWithExtension(string name)
            {
                return name.EndsWith(StringTable.GetString1799(), StringComparison.OrdinalIgnoreCase);
            }
            /// <summary>
            /// Matches EventHandler; it unmutes audio and drops any error, so a timer tick never
            /// throws.
            /// </summary>
            internal void OnDelayedRefresh(object o, EventArgs args)
            {
                try
                {
                    OverlayForm.SetAudioMuted(false);
                }
                catch { }
            }
            internal void WriteLine(string t)
            {
                Console.WriteLine(t);
            }
            internal void NoOp()
            {
            }
            internal void NoOpAlternate()
            {
            }
            internal double SelectValue(KeyValuePair<string, double> kv)
            {
                return kv.Value;
            }
            /// <summary>
            /// Depth is DY * 32 + PY, and ties go to ChatTime, both ascending. Example: DY 1, PY 5
            /// gives 37, and DY 1, PY 10 gives 42, so the result is -5 and the first object sorts
            /// first.
            /// </summary>
            internal int CompareByDepthThenTime(GameObject a, GameObject b)
            {
                int yA = a.DY * 32 + a.PY;
                int yB = b.DY * 32 + b.PY;
                if (yA != yB)
                {
                    return yA - yB;
                }
                return a.ChatTime - b.ChatTime;
            }
            /// <summary>
            /// The same depth order with no tie-break, so equal depths compare as 0.
            /// </summary>
            internal int CompareByDepth(GameObject a, GameObject b)
            {
                return a.DY * 32 + a.PY - (b.DY * 32 + b.PY);
            }
            /// <summary>
            /// The long argument is ignored; the method only fits the Func&lt;long, int, int&gt;
            /// shape.
            /// </summary>
            internal int IncrementIndex(long _, int x)
            {
                return x + 1;
            }
            internal bool IsNull(Sprite x)
            {
                return x == null;
            }
            /// <summary>
            /// The state must be a (OverlayForm, GameObject, string) tuple or the cast throws; the
            /// task's AggregateException is passed to the form's LogFaults. The signature fits
            /// ContinueWith's Action&lt;Task, object&gt;.
            /// </summary>
            internal void LogTaskFailure(Task task, object s)
            {
                (OverlayForm form, GameObject go, string senderName) = ((ValueTuple<OverlayForm, GameObject, string>)s);
                form.LogFaults(task.Exception, go, senderName);
            }
            /// <summary>
            /// Nulls sort first; then sortKey, height, owner number (0 when there is no owner) and
            /// zIndex are compared in turn. Example: equal sortKeys with heights 10 and 12 give a
            /// negative result. Any exception makes the pair compare as equal.
            /// </summary>
            internal int CompareRecords(Sprite a, Sprite b)
            {
                try
                {
                    if (a == null) return b == null ? 0 : -1;
                    if (b == null) return 1;

                    {
                        var ag = a.sortKey;
                        var bg = b.sortKey;

                        int c = ag.CompareTo(bg);
                        if (c != 0) return c;
                    }

                    {
                        int ad = a.GetHeight().CompareTo(b.GetHeight());
                        if (ad != 0) return ad;
                    }

                    {
                        long ai = a.GetOwner()?.no ?? 0L;
                        long bi = b.GetOwner()?.no ?? 0L;
                        int ci = ai.CompareTo(bi);
                        if (ci != 0) return ci;
                    }

                    return a.zIndex.CompareTo(b.zIndex);
                }
                catch { return 0; }
            }
        }
        /// <summary>
        /// Holds the window for a ToolStripDropDown Closed handler. A minimized window is restored
        /// before it is activated, and a null Window or a failed call is dropped.
        /// </summary>
        private sealed class ContextMenuState
        {
            public Form Window;
            internal void RestoreAndActivate(object s, ToolStripDropDownClosedEventArgs a)
            {
                try
                {
                    if (Window.WindowState == FormWindowState.Minimized)
                        Window.WindowState = FormWindowState.Normal;
                    Window.Activate();
                    Window.BringToFront();
                }
                catch { }
            }
        }
        /// <summary>
        /// Captures the owner so the region capture can run as a parameterless delegate; Owner must
        /// be set first.
        /// </summary>
        private sealed class ControlInvokeState
        {
            public OverlayForm Owner;
            internal void ReloadOwner()
            {
                Owner.CaptureWindowRegion();
            }
        }
        /// <summary>
        /// Writes Bitmap as a PNG under the documents path, never overwriting a file, and posts a
        /// success or error notice to the owner's thread. It owns Bitmap and disposes it on every
        /// path.
        /// </summary>
        private sealed class ScreenshotSaver
        {
            public OverlayForm Owner;
            public Bitmap Bitmap;
            internal void SaveScreenshot()
            {
                try
                {
                    SavedNotice args = new SavedNotice
                    {
                        Saver = this
                    };
                    // CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory(OverlayForm.GetDocumentsPath());
                    string baseName = DateTime.Now.ToString(StringTable.GetString1800());
                    args.FilePath = Path.Combine(OverlayForm.GetDocumentsPath(), baseName + StringTable.GetString1801());
                    // The first name that collides is retried with 2, then 3, and so on, until an
                    // unused name is found.
                    int counter = 2;
                    while (File.Exists(args.FilePath))
                    {
                        args.FilePath = Path.Combine(OverlayForm.GetDocumentsPath(), $"{baseName}{StringTable.GetString1802()}{counter}{StringTable.GetString1803()}");
                        counter++;
                    }
                    Bitmap.Save(args.FilePath, ImageFormat.Png);
                    // BeginInvoke queues the notice on the form's UI thread; if posting fails, for
                    // example because the form has no handle, the notice is lost.
                    try { Owner.BeginInvoke(new MethodInvoker(args.ShowSavedNotice)); }
                    catch { }
                }
                catch (Exception ex)
                {
                    // Any failure in naming or saving is reported with the exception's message.
                    SaveErrorNotice args2 = new SaveErrorNotice
                    {
                        Saver = this,
                        Error = ex
                    };
                    try { Owner.BeginInvoke(new MethodInvoker(args2.ShowErrorNotice)); }
                    catch { }
                }
                finally
                {
                    // Runs after both success and failure, so the bitmap is released even when the
                    // save fails.
                    try { Bitmap.Dispose(); }
                    catch { }
                }
            }
        }
        /// <summary>
        /// Runs on the form's thread and shows only the file name, not the full path, in green
        /// text.
        /// </summary>
        private sealed class SavedNotice
        {
            public string FilePath;
            public ScreenshotSaver Saver;
            internal void ShowSavedNotice()
            {
                Saver.Owner.WriteText(StringTable.GetString1804() + Path.GetFileName(FilePath), Color.FromArgb(150, 200, 150), false);
            }
        }
        /// <summary>
        /// Runs on the form's thread and shows the failure message in red text.
        /// </summary>
        private sealed class SaveErrorNotice
        {
            public Exception Error;
            public ScreenshotSaver Saver;
            internal void ShowErrorNotice()
            {
                Saver.Owner.WriteText(StringTable.GetString1805() + Error.Message, Color.FromArgb(220, 150, 150), false);
            }
        }
        /// <summary>
        /// Copies a rectangle out of a 32-bit pixel buffer into a new bitmap and saves it as a PNG.
        /// Left, Top, Width and Height are in pixels, and Stride is the number of bytes per source
        /// row.
        /// </summary>
        private sealed class PixelBufferSaver
        {
            public bool NeedsChannelSwap;
            public byte[] Pixels;
            public int Width;
            public int Height;
            public int Top;
            public int Stride;
            public int Left;
            public OverlayForm Owner;
            internal void SaveBitmap()
            {
                try
                {
                    PixelSavedNotice args = new PixelSavedNotice
                    {
                        Saver = this
                    };
                    // The swap of bytes 0 and 2 in every 4-byte pixel happens when
                    // NeedsChannelSwap is false. It changes the whole Pixels array in place,
                    // outside the rectangle too, so a second call would swap the bytes back.
                    if (!NeedsChannelSwap)
                    {
                        for (int idx = 0; idx < Pixels.Length; idx += 4)
                        {
                            (Pixels[idx], Pixels[idx + 2]) = (Pixels[idx + 2], Pixels[idx]);
                        }
                    }
                    // Format32bppRgb ignores the fourth byte of each pixel, so the file keeps no
                    // alpha.
                    using (var bmp = new Bitmap(Width, Height, PixelFormat.Format32bppRgb))
                    {
                        var bits = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
                        try
                        {
                            // Rows are copied one by one because the source Stride and the
                            // bitmap's stride can differ. Example: Stride 800, Left 10, Top 5 and
                            // y 0 start the copy at 5 * 800 + 40 = 4040. A rectangle outside
                            // Pixels makes Marshal.Copy throw, and the error notice reports it.
                            int rowBytes = Width * 4;
                            for (int y = 0; y < Height; y++)
                            {
                                Marshal.Copy(Pixels, (Top + y) * Stride + Left * 4,
                                    IntPtr.Add(bits.Scan0, y * bits.Stride), rowBytes);
                            }
                        }
                        finally
                        {
                            // The bits are unlocked before the save; Save cannot run while they
                            // are locked.
                            bmp.UnlockBits(bits);
                        }
                        Directory.CreateDirectory(OverlayForm.GetDocumentsPath());
                        string baseName = DateTime.Now.ToString(StringTable.GetString1800());
                        args.FilePath = Path.Combine(OverlayForm.GetDocumentsPath(), baseName + StringTable.GetString247());
                        int counter = 2;
                        while (File.Exists(args.FilePath))
                        {
                            args.FilePath = Path.Combine(OverlayForm.GetDocumentsPath(), $"{baseName}{StringTable.GetString665()}{counter}{StringTable.GetString1803()}");
                            counter++;
                        }
                        // The bitmap is disposed when the using block ends, while Pixels is left
                        // to its owner.
                        bmp.Save(args.FilePath, ImageFormat.Png);
                        try { Owner.BeginInvoke(new MethodInvoker(args.ShowSavedNotice)); }
                        catch { }
                    }
                }
                catch (Exception ex)
                {
                    PixelSaveErrorNotice args2 = new PixelSaveErrorNotice
                    {
                        Saver = this,
                        Error = ex
                    };
                    try { Owner.BeginInvoke(new MethodInvoker(args2.ShowErrorNotice)); }
                    catch { }
                }
            }
        }
        /// <summary>
        /// Runs on the form's thread and shows the saved file name in green text.
        /// </summary>
        private sealed class PixelSavedNotice
        {
            public string FilePath;
            public PixelBufferSaver Saver;
            internal void ShowSavedNotice()
            {
                Saver.Owner.WriteText(StringTable.GetString1806() + Path.GetFileName(FilePath), Color.FromArgb(150, 200, 150), false);
            }
        }
        /// <summary>
        /// Runs on the form's thread and shows the failure message in red text.
        /// </summary>
        private sealed class PixelSaveErrorNotice
        {
            public Exception Error;
            public PixelBufferSaver Saver;
            internal void ShowErrorNotice()
            {
                Saver.Owner.WriteText(StringTable.GetString1807() + Error.Message, Color.FromArgb(220, 150, 150), false);
            }
        }
        /// <summary>
        /// Shows Entries in the shared status form, next to whichever popup is visible. When there
        /// is no popup, the tip is disposed and nothing is shown. The form is recreated if it is
        /// missing or disposed, and the anchor's move and resize events are moved to the new host,
        /// so OnAnchorMoved follows only the current popup.
        /// </summary>
        private sealed class MessageDispatch
        {
            public OverlayForm Owner;
            public List<(string userId, string userName)> Entries;
            public bool Expanded;
            internal void ShowPanel()
            {
                try
                {
                    Form host = OverlayForm.FindVisiblePopup();
                    if (host == null) { Owner.DisposeTip(); return; }
                    if (OverlayForm.keyboardHook == null || OverlayForm.keyboardHook.IsDisposed)
                        OverlayForm.keyboardHook = new StatusOverlayForm();
                    OverlayForm.keyboardHook.ShowItems(Entries, Expanded);
                    // The check against the same host stops handlers from being added twice, which
                    // would run OnAnchorMoved twice per event.
                    if (!ReferenceEquals(OverlayForm.anchorForm, host))
                    {
                        if (OverlayForm.anchorForm != null)
                        {
                            try
                            {
                                // Unsubscribing from the old anchor keeps it from moving the tip
                                // after the host changes.
                                OverlayForm.anchorForm.LocationChanged -= Owner.OnAnchorMoved;
                                OverlayForm.anchorForm.SizeChanged -= Owner.OnAnchorMoved;
                            }
                            catch { }
                        }
                        OverlayForm.anchorForm = host;
                        try
                        {
                            OverlayForm.anchorForm.LocationChanged += Owner.OnAnchorMoved;
                            OverlayForm.anchorForm.SizeChanged += Owner.OnAnchorMoved;
                        }
                        catch { }
                    }
                    // Positioning before Show makes the panel appear in its final place, and Show
                    // runs only when the panel is hidden.
                    Owner.RepositionTip();
                    if (!OverlayForm.keyboardHook.Visible) OverlayForm.keyboardHook.Show();
                }
                catch { }
            }
        }
        private sealed partial class ComponentDisposer
        {
            public StatusOverlayForm Target;
        }
    }
}
