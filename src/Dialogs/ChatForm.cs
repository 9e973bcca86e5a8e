/*
 * Runs a chat window with two tabs, direct threads keyed by a name string and groups keyed by an
 * int id, that share one list panel and one message panel. Server data arrives through the public
 * Load and Add methods. Each marshals itself onto the UI thread, updates the threads or groups
 * dictionary, and rebuilds list items or appends message bubbles. User actions go out as
 * GameActions calls, and sent text or images are echoed into the message panel at once. A list is
 * rebuilt only when a state string built from every item's signature differs from the cached one.
 * A search box offers name suggestions in a separate non-activating popup window, driven by
 * TextChanged and by IME composition messages read through imm32.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Quavarex;
using Overlay;

namespace Dialogs
{
    /// <summary>
    /// Holds the chat state for both tabs. currentThreadKey and selectedGroupId name what the
    /// message panel shows, and the context fields carry the right-clicked item to the menu
    /// handlers, which reset them after they run. A user close only hides the form, so this state
    /// lives as long as the process.
    /// </summary>
    public class ChatForm : BaseForm
    {
        /// <summary>
        /// The three SetWindowPos flags are combined in ShowSearchPopup so that the call changes
        /// only the popup's z-order and leaves its size, position and activation alone.
        /// </summary>
        private const uint SwpNoSize = 1u;
        private const uint SwpNoMove = 2u;
        private const uint SwpNoActivate = 16u;
        /// <summary>
        /// ShowWindow commands: SwHide hides the popup and SwShowNoActivate shows it without taking
        /// focus from the search box.
        /// </summary>
        private const int SwHide = 0;
        private const int SwShowNoActivate = 4;
        /// <summary>
        /// The IME composition message and the flag passed to ImmGetCompositionString to read the
        /// text the user is still composing.
        /// </summary>
        private const int WmImeComposition = 271;
        private const int GcsCompStr = 8;
        /// <summary>
        /// The redraw message that SuspendDrawing and ResumeDrawing send, with wParam 0 to stop
        /// painting and 1 to resume it.
        /// </summary>
        private const int WmSetRedraw = 11;

        /// <summary>
        /// Passed as the insert-after handle to SetWindowPos, it places the search popup in the
        /// topmost band, which it needs because this form is itself TopMost.
        /// </summary>
        private static readonly nint HwndTopmost = new IntPtr(-1);
        /// <summary>
        /// Static fonts shared by every list item, bubble and date header, so each label built
        /// during a rebuild does not allocate its own font.
        /// </summary>
        private static readonly Font TinyFont = new Font(StringTable.GetString101(), 7f);
        private static readonly Font SmallFont = new Font(StringTable.GetString101(), 8f);
        private static readonly Font SmallBoldFont = new Font(StringTable.GetString101(), 8f, FontStyle.Bold);
        private static readonly Font NormalFont = new Font(StringTable.GetString101(), 10f);
        private static readonly Font NormalBoldFont = new Font(StringTable.GetString101(), 10f, FontStyle.Bold);

        /// <summary>
        /// Name of the thread shown in the message panel, or null when none is open or the Groups
        /// tab shows. AddMessage compares it to choose between raising the unread count and
        /// appending a bubble, and LoadThreadMessages drops any page for another key.
        /// </summary>
        private string currentThreadKey;
        /// <summary>
        /// Highlighted item in the thread list. Every rebuild sets it to null before the old panels
        /// are disposed, and CreateThreadItem sets it again for the item whose name equals
        /// currentThreadKey.
        /// </summary>
        private Panel selectedThreadPanel;
        /// <summary>
        /// Trailing 15-pixel panel that AddBottomSpacer keeps as the last child of messagePanel, so
        /// there is space below the newest bubble.
        /// </summary>
        private Panel bottomSpacer;
        /// <summary>
        /// Which tab is active. RefreshThreadList draws only in Message mode, and LoadNotes,
        /// AddNoteMessage and RemoveNote redraw the group list only in Group mode.
        /// </summary>
        private StreamDirection viewMode;
        private bool suggestionsVisible;
        /// <summary>
        /// Key of the right-clicked thread, read by OnDeleteThreadClick and reset to null after it
        /// runs.
        /// </summary>
        private string contextThreadKey;
        /// <summary>
        /// Right-clicked message and its row panel, set together by the bubble's MouseUp handler.
        /// The delete handler needs both, the model entry to remove from the thread and the panel
        /// to remove from messagePanel.
        /// </summary>
        private NoteEntry contextMessage;
        private Panel contextMessagePanel;
        /// <summary>
        /// Id of the right-clicked group. Each group menu handler returns at once when it is null
        /// and sets it back to null when it finishes.
        /// </summary>
        private int? contextGroupId;
        /// <summary>
        /// Lazily created top-level suggestion window. popupVisible tracks its state because it is
        /// shown and hidden with native ShowWindow calls rather than through Visible.
        /// </summary>
        private SearchPopup searchPopup;
        private bool popupVisible;
        /// <summary>
        /// Set on the first priming attempt, whether or not it succeeds, so PrimeSearchPopup runs
        /// at most once per form.
        /// </summary>
        private bool popupPrimed;
        /// <summary>
        /// Cancels the pending delayed search whenever a new one is scheduled, so only the latest
        /// input within the delay window is acted on.
        /// </summary>
        private CancellationTokenSource searchCts;
        /// <summary>
        /// Subclass of the search box's window handle that forwards composition messages. It is
        /// replaced whenever the handle is recreated.
        /// </summary>
        private ImeMessageWindow imeWindow;
        /// <summary>
        /// Id of the group shown in the message panel, or null. SwitchMode clears it when the
        /// Messages tab is chosen.
        /// </summary>
        private int? selectedGroupId;
        private IContainer components;

        private Panel headerPanel;
        private Label titleLabel;
        private Button messagesTabButton;
        private Button groupsTabButton;
        private Label searchLabel;
        private TextBox searchTextBox;
        private Button searchButton;
        private Button createGroupButton;
        private SplitContainer splitContainer;
        private Panel listPanel;
        private Label listHeaderLabel;
        private DoubleBufferedFlowPanel threadListPanel;
        private Panel chatPanel;
        private DoubleBufferedFlowPanel messagePanel;
        private Panel inputPanel;
        private Button attachButton;
        private TextBox messageTextBox;
        private Button sendButton;

        /// <summary>
        /// Thread model keyed by name with the default ordinal comparer, so keys differing only in
        /// case are separate threads. LoadThreadList replaces its whole content.
        /// </summary>
        private Dictionary<string, NoteGroup> threads = new Dictionary<string, NoteGroup>();
        /// <summary>
        /// Cached state strings from the last thread and group list rebuilds. A refresh whose new
        /// state matches, with the same item count, skips the rebuild. SwitchMode resets both.
        /// </summary>
        private string threadListState = StringTable.GetString31();
        private string groupListState = StringTable.GetString31();
        /// <summary>
        /// Inline suggestion list whose custom type refuses focus and mouse activation, so showing
        /// or clicking it leaves the search box active.
        /// </summary>
        private ListBox suggestionList = new SuggestionListBox();
        private ContextMenuStrip threadMenu = new ContextMenuStrip();
        private ContextMenuStrip messageMenu = new ContextMenuStrip();
        private ContextMenuStrip groupMenu = new ContextMenuStrip();
        /// <summary>
        /// Group model keyed by id. LoadNotes stores only entries whose id is above zero.
        /// </summary>
        private Dictionary<int, Note> groups = new Dictionary<int, Note>();

        /// <summary>
        /// Used only with HwndTopmost and the no-size, no-move and no-activate flags, to raise the
        /// popup without moving it.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(nint hWnd, nint hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(nint hWnd, int command);

        /// <summary>
        /// ImmGetContext and ImmReleaseContext are always called in pairs inside
        /// GetCompositionString.
        /// </summary>
        [DllImport("imm32.dll", EntryPoint = "ImmGetContext")]
        private static extern nint ImmGetContext(nint hWnd);

        [DllImport("imm32.dll", EntryPoint = "ImmReleaseContext")]
        private static extern bool ImmReleaseContext(nint hWnd, nint hImc);

        /// <summary>
        /// Returns a byte count rather than a character count. Called with a null buffer and length
        /// 0, it reports the size that GetCompositionString then allocates.
        /// </summary>
        [DllImport("imm32.dll", EntryPoint = "ImmGetCompositionStringW", CharSet = CharSet.Unicode)]
        private static extern int ImmGetCompositionString(nint hImc, int index, byte[] buffer, int bufferLength);

        /// <summary>
        /// Used only to send the redraw message in SuspendDrawing and ResumeDrawing.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern nint SendMessage(nint hWnd, int msg, nint wParam, nint lParam);

        /// <summary>
        /// The calls run in order: InitializeComponent must create the controls before
        /// LoadAttachIcon, BuildContextMenus and InitSearchBox touch them. Two separate
        /// VisibleChanged handlers are attached, one here for the list request and one in
        /// InitSearchBox for the popup.
        /// </summary>
        public ChatForm()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            UpdateStyles();
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
            Icon = IconFactory.MailIcon();
            LoadAttachIcon();
            BuildContextMenus();
            InitSearchBox();
            VisibleChanged += OnVisibleChangedRefresh;
            // OverlayForm.Instance() can be null here, so the three menus are registered with it
            // only when an instance exists.
            if (OverlayForm.Instance() != null)
            {
                OverlayForm.Instance().RestoreOnMenuClose(this, threadMenu);
                OverlayForm.Instance().RestoreOnMenuClose(this, messageMenu);
                OverlayForm.Instance().RestoreOnMenuClose(this, groupMenu);
            }
            // With KeyPreview on, the form's KeyDown sees keys before the focused child, so Escape
            // in any box reaches OnFormKeyDown and hides the form.
            KeyPreview = true;
            KeyDown += OnFormKeyDown;
            // Drop handlers are attached to both the form and messagePanel, because messagePanel
            // fills most of the chat area and drops over it go to it rather than to the form.
            AllowDrop = true;
            messagePanel.AllowDrop = true;
            DragEnter += OnDragEnter;
            DragDrop += OnDragDrop;
            messagePanel.DragEnter += OnDragEnter;
            messagePanel.DragDrop += OnDragDrop;
            // Keeps the width of existing rows in line with the panel after the split or the
            // window is resized.
            messagePanel.Resize += OnMessagePanelResize;
        }

        /// <summary>
        /// Builds a 20 by 20 color-inverted copy of the attachment icon for the attach button. If
        /// loading or drawing throws, the button falls back to a bold text label in its place.
        /// </summary>
        private void LoadAttachIcon()
        {
            try
            {
                using (Bitmap source = Quavarex.Properties.Resources.Icon_attachment)
                {
                    // The new bitmap is not disposed because it becomes attachButton.Image and
                    // must outlive this method.
                    Bitmap icon = new Bitmap(20, 20);
                    using (Graphics graphics = Graphics.FromImage(icon))
                    {
                        graphics.Clear(Color.Transparent);
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        // The matrix maps each color channel to 1 minus its value and keeps alpha.
                        // A channel of 0.2 becomes 0.8, so a dark glyph becomes light on the dark
                        // button, and transparent pixels stay transparent.
                        ColorMatrix invert = new ColorMatrix(new float[][]
                        {
                            new float[] { -1f, 0f, 0f, 0f, 0f },
                            new float[] { 0f, -1f, 0f, 0f, 0f },
                            new float[] { 0f, 0f, -1f, 0f, 0f },
                            new float[] { 0f, 0f, 0f, 1f, 0f },
                            new float[] { 1f, 1f, 1f, 0f, 1f }
                        });
                        using (ImageAttributes attributes = new ImageAttributes())
                        {
                            attributes.SetColorMatrix(invert);
                            graphics.DrawImage(source, new Rectangle(0, 0, 20, 20), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
                        }
                    }
                    attachButton.Image = icon;
                    attachButton.ImageAlign = ContentAlignment.MiddleCenter;
                }
            }
            catch
            {
                // Fallback used when the resource or the drawing fails: the button shows
                // StringTable.kzt as bold white text instead of an image.
                attachButton.Text = StringTable.kzt();
                attachButton.Font = new Font(StringTable.GetString101(), 12f, FontStyle.Bold);
                attachButton.ForeColor = Color.White;
            }
        }

        /// <summary>
        /// Wires the search box. AutoCompleteMode is None so the built-in completion does not
        /// compete with the custom popup. The IME subclass is re-attached on every HandleCreated,
        /// because a recreated handle would otherwise leave imeWindow bound to the old one.
        /// </summary>
        private void InitSearchBox()
        {
            searchTextBox.AutoCompleteMode = AutoCompleteMode.None;
            searchTextBox.TextChanged += OnSearchTextChanged;
            searchTextBox.Enter += OnSearchBoxEnter;
            searchTextBox.LostFocus += OnSearchBoxLostFocus;
            VisibleChanged += OnVisibleChangedPopup;
            searchTextBox.HandleCreated += OnSearchBoxHandleCreated;
            searchTextBox.HandleDestroyed += OnSearchBoxHandleDestroyed;
            // HandleCreated does not fire for a handle that already exists, so in that case the
            // IME window is attached here.
            if (searchTextBox.IsHandleCreated)
            {
                AttachImeWindow();
            }
        }

        /// <summary>
        /// Feeds the popup from GetSearchCandidates, keeping names for which
        /// HangulText.ContainsInitials holds. Names that also pass StartsWithInitials come first,
        /// then the rest, each part sorted by the default string order and cut to 10 in total. With
        /// 12 matches of which 3 pass StartsWithInitials, the popup shows those 3 followed by the
        /// first 7 of the other 9.
        /// </summary>
        private void ShowSearchSuggestions()
        {
            // GetSearchText includes uncommitted IME text, so suggestions follow typing before a
            // composition is committed. An empty result hides the popup.
            string searchText = GetSearchText();
            if (string.IsNullOrEmpty(searchText))
            {
                HideSearchPopup();
                return;
            }
            List<string> matches = GetSearchCandidates()
                .Where(name => HangulText.ContainsInitials(name, searchText))
                .OrderBy(name => HangulText.StartsWithInitials(name, searchText) ? 0 : 1)
                .ThenBy(name => name)
                .Take(10)
                .ToList();
            if (matches.Count == 0)
            {
                HideSearchPopup();
                return;
            }
            ShowSearchPopup(matches);
        }

        /// <summary>
        /// Creates the popup on first use or after it has been disposed. The Click handler is
        /// attached once per instance, so reusing a live popup never stacks handlers.
        /// </summary>
        private void EnsureSearchPopup()
        {
            if (searchPopup != null && !searchPopup.IsDisposed)
            {
                return;
            }
            searchPopup = new SearchPopup();
            searchPopup.GetResultList().Click += OnPopupListClick;
        }

        /// <summary>
        /// Fills the list and places the popup directly under the search box in screen coordinates,
        /// since the popup is a separate top-level window. The width is at least 120. The height is
        /// 22 per item plus 4, capped at 150: 3 items give 70, while 10 items would give 224 and
        /// are capped to 150 with scrolling.
        /// </summary>
        private void ShowSearchPopup(List<string> items)
        {
            EnsureSearchPopup();
            ListBox list = searchPopup.GetResultList();
            list.BeginUpdate();
            list.Items.Clear();
            foreach (string item in items)
            {
                list.Items.Add(item);
            }
            list.EndUpdate();
            Point location = searchTextBox.PointToScreen(new Point(0, searchTextBox.Height));
            int width = Math.Max(searchTextBox.Width + searchButton.Width + 5, 120);
            int height = Math.Min(items.Count * 22 + 4, 150);
            // Reading Handle forces the window to be created, so the native ShowWindow and
            // SetWindowPos calls below get a valid handle.
            if (!searchPopup.IsHandleCreated)
            {
                _ = searchPopup.Handle;
            }
            searchPopup.Bounds = new Rectangle(location.X, location.Y, width, height);
            // The native show with no activation keeps keyboard focus in the search box while the
            // popup appears. SetWindowPos then raises it into the topmost band without moving or
            // activating it.
            ShowWindow(searchPopup.Handle, SwShowNoActivate);
            SetWindowPos(searchPopup.Handle, HwndTopmost, 0, 0, 0, 0, SwpNoSize | SwpNoMove | SwpNoActivate);
            popupVisible = true;
        }

        /// <summary>
        /// Acts only while popupVisible is set and the popup has a live handle, so repeated calls
        /// are harmless. Any exception is swallowed, so callers such as the VisibleChanged and
        /// lost-focus handlers never see a failure.
        /// </summary>
        private void HideSearchPopup()
        {
            try
            {
                if (searchPopup != null && !searchPopup.IsDisposed && searchPopup.IsHandleCreated && popupVisible)
                {
                    ShowWindow(searchPopup.Handle, SwHide);
                    popupVisible = false;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// One-time warm-up when the form is first shown. It queries the item log names, then shows
        /// and hides the popup once far off screen at 8 by 8 pixels. It then activates this form
        /// again and gives focus back to the search box if it had it before. popupVisible is not
        /// changed because the popup ends hidden.
        /// </summary>
        private void PrimeSearchPopup()
        {
            if (popupPrimed)
            {
                return;
            }
            popupPrimed = true;
            try
            {
                bool hadFocus = searchTextBox.Focused;
                try
                {
                    // The returned names are discarded. Any exception from this call is ignored,
                    // so priming goes on without them.
                    OverlayForm.GetItemLogForm().GetAllNames();
                }
                catch
                {
                }
                EnsureSearchPopup();
                if (!searchPopup.IsHandleCreated)
                {
                    _ = searchPopup.Handle;
                }
                // Placing the popup at -32000 keeps the brief show and hide cycle below out of
                // sight.
                searchPopup.Bounds = new Rectangle(-32000, -32000, 8, 8);
                ShowWindow(searchPopup.Handle, SwShowNoActivate);
                ShowWindow(searchPopup.Handle, SwHide);
                try
                {
                    // Activation and search-box focus are put back in case the show and hide cycle
                    // moved them. Each step sits in its own try, so a failure in one does not skip
                    // the other.
                    Activate();
                }
                catch
                {
                }
                if (hadFocus && !searchTextBox.Focused)
                {
                    try
                    {
                        searchTextBox.Focus();
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Picks the item under the cursor rather than trusting SelectedIndex, and falls back to
        /// SelectedIndex when the click lands outside any item. Setting the text raises
        /// TextChanged, which can show the popup again, so the popup is hidden only after the
        /// assignment and before the thread opens.
        /// </summary>
        private void OnPopupListClick(object sender, EventArgs e)
        {
            if (searchPopup == null || searchPopup.IsDisposed)
            {
                return;
            }
            ListBox list = searchPopup.GetResultList();
            int index = list.IndexFromPoint(list.PointToClient(Cursor.Position));
            if (index < 0 || index >= list.Items.Count)
            {
                index = list.SelectedIndex;
            }
            if (index >= 0 && index < list.Items.Count)
            {
                searchTextBox.Text = list.Items[index]?.ToString() ?? StringTable.GetString31();
                HideSearchPopup();
                OpenSearchedThread();
            }
        }

        /// <summary>
        /// Releases the previous subclass before binding a new one to the current search-box
        /// handle, so at most one NativeWindow owns it. Failures are ignored and suggestions then
        /// come only from TextChanged.
        /// </summary>
        private void AttachImeWindow()
        {
            try
            {
                imeWindow?.ReleaseHandle();
                imeWindow = new ImeMessageWindow(this, searchTextBox.Handle);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Collects names from thread keys, from the item log and from GameObjectMap entries whose
        /// type equals StringTable.GetString60 and whose name is set. The set ignores case, so
        /// names differing only in case appear once, in the spelling added first, thread keys
        /// before the other sources. Each outside source has its own try, so a failing one drops
        /// only its own names.
        /// </summary>
        private List<string> GetSearchCandidates()
        {
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in threads.Keys)
            {
                names.Add(key);
            }
            try
            {
                foreach (string name in OverlayForm.GetItemLogForm().GetAllNames())
                {
                    names.Add(name);
                }
            }
            catch
            {
            }
            try
            {
                foreach (KeyValuePair<long, GameObject> entry in OverlayForm.GameObjectMap())
                {
                    if (entry.Value.type == StringTable.GetString60() && !string.IsNullOrEmpty(entry.Value.name))
                    {
                        names.Add(entry.Value.name);
                    }
                }
            }
            catch
            {
            }
            // Blank and whitespace-only names are dropped here rather than at each Add.
            return names.Where(name => !string.IsNullOrWhiteSpace(name)).ToList();
        }

        /// <summary>
        /// True only while the search box has a handle and the IME reports a non-empty composition
        /// string. Any failure counts as not composing.
        /// </summary>
        private bool IsImeComposing()
        {
            try
            {
                return searchTextBox.IsHandleCreated && !string.IsNullOrEmpty(GetCompositionString(searchTextBox.Handle));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Shows the inline list using plain case-insensitive substring matching. Names starting
        /// with the text come first, then the rest sorted, 10 at most. For "ab", "Abby" sorts
        /// before "Cab". While the IME is still composing, it reschedules itself instead of showing
        /// anything.
        /// </summary>
        private void UpdateInlineSuggestions(string searchText)
        {
            if (IsImeComposing())
            {
                // Another 120 ms delay is scheduled instead of matching on a half-composed string,
                // and this repeats until the composition ends.
                ScheduleInlineSearch();
                return;
            }
            if (string.IsNullOrEmpty(searchText))
            {
                HideInlineSuggestions();
                return;
            }
            List<string> matches = GetSearchCandidates()
                .Where(name => name.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                .OrderBy(name => name.StartsWith(searchText, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .ThenBy(name => name)
                .Take(10)
                .ToList();
            if (matches.Count == 0)
            {
                HideInlineSuggestions();
                return;
            }
            suggestionList.Items.Clear();
            foreach (string match in matches)
            {
                suggestionList.Items.Add(match);
            }
            // The list is a child of the form, so the search box's screen position is converted
            // into form client coordinates and the list is placed just below the box.
            Point screenPoint = searchTextBox.PointToScreen(Point.Empty);
            Point clientPoint = PointToClient(screenPoint);
            suggestionList.Location = new Point(clientPoint.X, clientPoint.Y + searchTextBox.Height);
            suggestionList.Width = searchTextBox.Width + searchButton.Width + 5;
            // The same height formula as the popup: 22 pixels per item plus 4, capped at 150.
            suggestionList.Height = Math.Min(matches.Count * 22 + 4, 150);
            bool hadFocus = searchTextBox.Focused;
            bool wasVisible = suggestionList.Visible;
            suggestionList.Visible = true;
            // BringToFront runs only when the list goes from hidden to shown, so later updates do
            // not reorder controls again.
            if (!wasVisible)
            {
                suggestionList.BringToFront();
            }
            suggestionsVisible = true;
            // Focus goes back to the search box at once and again after pending messages run. The
            // deferred attempt is skipped while a composition is in progress.
            if (hadFocus)
            {
                if (!searchTextBox.Focused)
                {
                    try
                    {
                        searchTextBox.Focus();
                    }
                    catch
                    {
                    }
                }
                try
                {
                    BeginInvoke(new Action(() =>
                    {
                        if (!searchTextBox.Focused && !IsImeComposing())
                        {
                            try
                            {
                                searchTextBox.Focus();
                            }
                            catch
                            {
                            }
                        }
                    }));
                }
                catch
                {
                }
            }
        }

        private void HideInlineSuggestions()
        {
            suggestionList.Visible = false;
            suggestionsVisible = false;
        }

        /// <summary>
        /// Two-call pattern: the first call with a null buffer returns the byte length, and the
        /// second fills a buffer of that size, decoded as UTF-16. Two composed characters give 4
        /// bytes and 2 chars. Returns StringTable.GetString31 when there is no context, no
        /// composition or an error. The context is released in finally only once it was actually
        /// obtained.
        /// </summary>
        private static string GetCompositionString(nint hWnd)
        {
            nint context = ImmGetContext(hWnd);
            if (context == IntPtr.Zero)
            {
                return StringTable.GetString31();
            }
            try
            {
                int length = ImmGetCompositionString(context, GcsCompStr, null, 0);
                if (length <= 0)
                {
                    return StringTable.GetString31();
                }
                byte[] buffer = new byte[length];
                ImmGetCompositionString(context, GcsCompStr, buffer, length);
                return Encoding.Unicode.GetString(buffer, 0, length);
            }
            catch
            {
                return StringTable.GetString31();
            }
            finally
            {
                ImmReleaseContext(hWnd, context);
            }
        }

        /// <summary>
        /// Appends the uncommitted IME text unless Text already ends with it, so the same
        /// characters are not counted twice. For Text "ab" and composition "c" the result is "abc".
        /// For Text "abc" with the same composition it stays "abc". The result is trimmed.
        /// </summary>
        private string GetSearchText()
        {
            string text = searchTextBox.Text;
            try
            {
                if (searchTextBox.IsHandleCreated)
                {
                    string composition = GetCompositionString(searchTextBox.Handle);
                    if (!string.IsNullOrEmpty(composition) && !text.EndsWith(composition, StringComparison.Ordinal))
                    {
                        text += composition;
                    }
                }
            }
            catch
            {
            }
            return text.Trim();
        }

        /// <summary>
        /// Routes input changes into the same delayed inline search.
        /// </summary>
        private void OnSearchInputChanged(object sender, EventArgs e)
        {
            ScheduleInlineSearch();
        }

        /// <summary>
        /// Debounces the inline search by 120 ms. Each call cancels the previous token, so
        /// keystrokes at 0, 50 and 100 ms produce a single update at about 220 ms. The text is
        /// captured when the search is scheduled, not when it fires.
        /// </summary>
        private void ScheduleInlineSearch()
        {
            searchCts?.Cancel();
            searchCts = new CancellationTokenSource();
            CancellationToken token = searchCts.Token;
            string searchText = GetSearchText();
            // The continuation runs on a pool thread, so BeginInvoke moves the update to the UI
            // thread. The token is checked again there because a newer call may cancel it after
            // the delay completes. BeginInvoke failures, for example after the handle is
            // destroyed, are ignored.
            Task.Delay(120, token).ContinueWith(task =>
            {
                if (task.IsCanceled)
                {
                    return;
                }
                try
                {
                    BeginInvoke(new Action(() =>
                    {
                        if (!token.IsCancellationRequested)
                        {
                            UpdateInlineSuggestions(searchText);
                        }
                    }));
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Waits 150 ms before checking, so a click on the popup list can register before focus
        /// loss hides it. HidePopupIfCursorOutside keeps the popup open while the cursor is over
        /// it.
        /// </summary>
        private void OnSearchBoxLostFocus(object sender, EventArgs e)
        {
            Task.Delay(150).ContinueWith(new Action<Task>(OnLostFocusDelayElapsed));
        }

        /// <summary>
        /// Same selection rule as the popup click. It prefers the item under the cursor and falls
        /// back to SelectedIndex, then copies the name, hides the list and opens the thread.
        /// </summary>
        private void OnSuggestionListClick(object sender, EventArgs e)
        {
            int index = suggestionList.IndexFromPoint(suggestionList.PointToClient(Cursor.Position));
            if (index < 0 || index >= suggestionList.Items.Count)
            {
                index = suggestionList.SelectedIndex;
            }
            if (index >= 0 && index < suggestionList.Items.Count)
            {
                searchTextBox.Text = suggestionList.Items[index]?.ToString() ?? StringTable.GetString31();
                HideInlineSuggestions();
                OpenSearchedThread();
            }
        }

        /// <summary>
        /// Enter opens the selected name, and Escape closes the list and returns focus to the
        /// search box.
        /// </summary>
        private void OnSuggestionListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && suggestionList.SelectedItem != null)
            {
                searchTextBox.Text = suggestionList.SelectedItem.ToString();
                HideInlineSuggestions();
                OpenSearchedThread();
                return;
            }
            if (e.KeyCode == Keys.Escape)
            {
                HideInlineSuggestions();
                searchTextBox.Focus();
            }
        }

        /// <summary>
        /// Resizes every child panel, including rows, date headers and the spacer, to the panel
        /// width minus 25, the same margin used when they are created. At width 398 each becomes
        /// 373 wide with a minimum height of 50.
        /// </summary>
        private void OnMessagePanelResize(object sender, EventArgs e)
        {
            foreach (Control control in messagePanel.Controls)
            {
                if (control is Panel panel)
                {
                    panel.Width = messagePanel.Width - 25;
                    panel.MinimumSize = new Size(messagePanel.Width - 25, 50);
                }
            }
        }

        /// <summary>
        /// Each time the form becomes visible, it asks the server for the list that belongs to the
        /// active tab.
        /// </summary>
        private void OnVisibleChangedRefresh(object sender, EventArgs e)
        {
            if (Visible)
            {
                if (viewMode == StreamDirection.Group)
                {
                    GameActions.RequestGroupList();
                    return;
                }
                GameActions.RequestThreadList();
            }
        }

        /// <summary>
        /// Builds the three dark right-click menus. CreateGroupItem later finds the clear item by
        /// comparing its text with StringTable.mzi, so that item's text must remain that value.
        /// </summary>
        private void BuildContextMenus()
        {
            threadMenu.BackColor = Color.FromArgb(50, 50, 50);
            threadMenu.ForeColor = Color.White;
            threadMenu.ShowImageMargin = false;
            ToolStripMenuItem deleteThreadItem = new ToolStripMenuItem(StringTable.mzc());
            deleteThreadItem.Click += OnDeleteThreadClick;
            threadMenu.Items.Add(deleteThreadItem);

            messageMenu.BackColor = Color.FromArgb(50, 50, 50);
            messageMenu.ForeColor = Color.White;
            messageMenu.ShowImageMargin = false;
            ToolStripMenuItem deleteMessageItem = new ToolStripMenuItem(StringTable.mzd());
            deleteMessageItem.Click += OnDeleteMessageClick;
            messageMenu.Items.Add(deleteMessageItem);
            ToolStripMenuItem copyMessageItem = new ToolStripMenuItem(StringTable.mze());
            copyMessageItem.Click += OnCopyMessageClick;
            messageMenu.Items.Add(copyMessageItem);

            groupMenu.BackColor = Color.FromArgb(50, 50, 50);
            groupMenu.ForeColor = Color.White;
            groupMenu.ShowImageMargin = false;
            ToolStripMenuItem openGroupItem = new ToolStripMenuItem(StringTable.mzf());
            openGroupItem.Click += OnOpenGroupClick;
            groupMenu.Items.Add(openGroupItem);
            ToolStripMenuItem renameGroupItem = new ToolStripMenuItem(StringTable.mzg());
            renameGroupItem.Click += OnRenameGroupClick;
            groupMenu.Items.Add(renameGroupItem);
            groupMenu.Items.Add(new ToolStripSeparator());
            ToolStripMenuItem deleteGroupItem = new ToolStripMenuItem(StringTable.mzh());
            deleteGroupItem.Click += OnDeleteGroupClick;
            groupMenu.Items.Add(deleteGroupItem);
            ToolStripMenuItem clearGroupItem = new ToolStripMenuItem(StringTable.mzi());
            clearGroupItem.Click += OnClearGroupClick;
            groupMenu.Items.Add(clearGroupItem);
        }

        /// <summary>
        /// Adds one message to a thread, creating the thread if needed. The preview becomes
        /// StringTable.kkr for type 1 and the text otherwise. The modified time, which orders the
        /// list newest first, becomes the message time. IsPinned marks the user's own message and
        /// decides bubble color and side, SortOrder holds the type and Body holds image data.
        /// </summary>
        public void AddMessage(string threadKey, string text, bool isSelf, long messageId = 0L, DateTime? time = null, int messageType = 0, string imageData = null)
        {
            if (!threads.ContainsKey(threadKey))
            {
                NoteGroup newThread = new NoteGroup();
                newThread.SetName(threadKey);
                threads[threadKey] = newThread;
            }
            NoteGroup thread = threads[threadKey];
            thread.SetDescription(messageType == 1 ? StringTable.kkr() : text);
            thread.SetModifiedAt(time ?? DateTime.Now);
            NoteEntry message = new NoteEntry();
            message.SetId(messageId);
            message.SetTitle(isSelf ? StringTable.mzj() : threadKey);
            message.SetSubtitle(text);
            message.SetCreatedAt(time ?? DateTime.Now);
            message.SetIsPinned(isSelf);
            message.SetSortOrder(messageType);
            message.Body = imageData;
            thread.GetNotes().Add(message);
            // Only messages from others in a thread that is not open raise the unread count. An
            // incoming message to a closed thread at level 2 moves it to 3, and the badge total
            // rises by one at the refresh below.
            if (!isSelf && currentThreadKey != threadKey)
            {
                thread.SetLevel(thread.GetLevel() + 1);
            }
            RefreshThreadList();
            // A bubble is appended only when the thread is open. For any other thread the message
            // is only stored and shown when that thread is selected.
            if (currentThreadKey == threadKey)
            {
                AddMessageBubble(message);
                RequestScrollToBottom();
            }
        }

        /// <summary>
        /// Called from any thread and marshalled with a blocking Invoke. TryParse writes
        /// DateTime.MinValue when it fails, so the time is reset to now when it fails. The incoming
        /// sound plays before the message is stored.
        /// </summary>
        public void AddIncomingMessage(string threadKey, string text, long messageId = 0L, string timeStr = null, int messageType = 0, string imageData = null)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => AddIncomingMessage(threadKey, text, messageId, timeStr, messageType, imageData)));
                return;
            }
            DateTime time = DateTime.Now;
            if (!string.IsNullOrEmpty(timeStr) && !DateTime.TryParse(timeStr, out time))
            {
                time = DateTime.Now;
            }
            OverlayForm.Instance().PlaySoundAsync(StringTable.mzk());
            AddMessage(threadKey, text, false, messageId, time, messageType, imageData);
        }

        /// <summary>
        /// Replaces all threads with the server list, dropping any messages held locally. The key,
        /// preview and time properties are read with GetProperty, which throws if one is missing.
        /// Unread is optional and defaults to 0. Entries with an empty key are skipped, and a
        /// repeated key keeps the later entry.
        /// </summary>
        public void LoadThreadList(JsonElement threadsJson, int page)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => LoadThreadList(threadsJson, page)));
                return;
            }
            threads.Clear();
            foreach (JsonElement item in threadsJson.EnumerateArray())
            {
                string key = item.GetProperty(StringTable.mzl()).GetString() ?? StringTable.GetString31();
                string preview = item.GetProperty(StringTable.mzm()).GetString() ?? StringTable.GetString31();
                string timeText = item.GetProperty(StringTable.mzn()).GetString() ?? StringTable.GetString31();
                int unread = item.TryGetProperty(StringTable.mzo(), out JsonElement unreadElement) ? unreadElement.GetInt32() : 0;
                if (!DateTime.TryParse(timeText, out DateTime lastActivity))
                {
                    lastActivity = DateTime.Now;
                }
                if (!string.IsNullOrEmpty(key))
                {
                    NoteGroup thread = new NoteGroup();
                    thread.SetName(key);
                    thread.SetDescription(preview);
                    thread.SetModifiedAt(lastActivity);
                    thread.SetLevel(unread);
                    threads[key] = thread;
                }
            }
            RefreshThreadList();
            // If the user is typing a search, the popup is refreshed so it includes the newly
            // loaded names.
            if (searchTextBox.Focused && !string.IsNullOrEmpty(searchTextBox.Text))
            {
                ShowSearchSuggestions();
            }
        }

        /// <summary>
        /// Loads one page of messages for the open thread. Responses for any other key are ignored.
        /// Page 0 clears the stored messages and the panel under suspended drawing. Later pages
        /// append below the existing bubbles in the order received. Sender, text and time are
        /// required, and id, self flag, type and image are optional.
        /// </summary>
        public void LoadThreadMessages(string threadKey, JsonElement messagesJson, int page, bool isComplete)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => LoadThreadMessages(threadKey, messagesJson, page, isComplete)));
                return;
            }
            if (currentThreadKey != threadKey)
            {
                return;
            }
            if (!threads.TryGetValue(threadKey, out NoteGroup thread))
            {
                thread = new NoteGroup();
                thread.SetName(threadKey);
                threads[threadKey] = thread;
            }
            // Drawing and layout are suspended only for page 0, and the finally block below
            // resumes them under the same condition, so the calls always pair.
            if (page == 0)
            {
                thread.GetNotes().Clear();
                SuspendDrawing(messagePanel);
                messagePanel.SuspendLayout();
                ClearControls(messagePanel);
            }
            try
            {
                foreach (JsonElement item in messagesJson.EnumerateArray())
                {
                    long id = item.TryGetProperty(StringTable.mpv(), out JsonElement idElement) ? idElement.GetInt64() : 0L;
                    string sender = item.GetProperty(StringTable.lwc()).GetString() ?? StringTable.GetString31();
                    string text = item.GetProperty(StringTable.GetString255()).GetString() ?? StringTable.GetString31();
                    string timeText = item.GetProperty(StringTable.lwd()).GetString() ?? StringTable.GetString31();
                    bool isSelf = item.TryGetProperty(StringTable.mzp(), out JsonElement selfElement) && selfElement.GetBoolean();
                    int type = item.TryGetProperty(StringTable.kks(), out JsonElement typeElement) ? typeElement.GetInt32() : 0;
                    string imageData = item.TryGetProperty(StringTable.kju(), out JsonElement imageElement) ? imageElement.GetString() : null;
                    if (!DateTime.TryParse(timeText, out DateTime time))
                    {
                        time = DateTime.Now;
                    }
                    NoteEntry message = new NoteEntry();
                    message.SetId(id);
                    message.SetTitle(isSelf ? StringTable.mzj() : sender);
                    message.SetSubtitle(text);
                    message.SetCreatedAt(time);
                    message.SetIsPinned(isSelf);
                    message.SetSortOrder(type);
                    message.Body = imageData;
                    thread.GetNotes().Add(message);
                    AddMessageBubble(message);
                }
            }
            finally
            {
                if (page == 0)
                {
                    messagePanel.ResumeLayout(false);
                    messagePanel.PerformLayout();
                    ResumeDrawing(messagePanel);
                    RequestScrollToBottom();
                }
            }
            // Loading the messages counts as reading them, so the unread count returns to 0 and
            // the list and badge are refreshed.
            thread.SetLevel(0);
            RefreshThreadList();
        }

        /// <summary>
        /// Sums unread counts across all threads and groups for the overlay badge. The overlay may
        /// be absent, and any error leaves the badge as it was.
        /// </summary>
        private void UpdateUnreadBadge()
        {
            try
            {
                int total = 0;
                foreach (NoteGroup thread in threads.Values)
                {
                    total += thread.GetLevel();
                }
                foreach (Note group in groups.Values)
                {
                    // The badge total adds the thread unread counts and the per-group counts
                    // returned by GetUnreadCount.
                    total += group.GetUnreadCount();
                }
                OverlayForm.Instance()?.SetBadgeCount(total);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a change-detection signature. Name and description are each prefixed with their
        /// length, so a separator character inside a field cannot make two different threads
        /// produce the same text. A name "ab" contributes "2", the separator, then "ab".
        /// </summary>
        private static string GetThreadSignature(NoteGroup thread)
        {
            return $"{thread.GetName().Length}{StringTable.kdy()}{thread.GetName()}{StringTable.kdy()}{thread.GetModifiedAt().Ticks}{StringTable.kdy()}{thread.GetLevel()}{StringTable.kdy()}{thread.GetDescription().Length}{StringTable.kdy()}{thread.GetDescription()}";
        }

        /// <summary>
        /// Group counterpart of GetThreadSignature, with the same length prefixes on name, time
        /// text and preview.
        /// </summary>
        private static string GetGroupSignature(Note group)
        {
            return $"{group.GetId()}{StringTable.kdy()}{group.GetName().Length}{StringTable.kdy()}{group.GetName()}{StringTable.kdy()}{group.GetMemberCount()}{StringTable.kdy()}{group.GetTimeText().Length}{StringTable.kdy()}{group.GetTimeText()}{StringTable.kdy()}{group.GetUnreadCount()}{StringTable.kdy()}{group.GetPreview().Length}{StringTable.kdy()}{group.GetPreview()}";
        }

        private void RefreshThreadList()
        {
            UpdateUnreadBadge();
            // The list panel is shared with the Groups tab, so threads are drawn only while the
            // Messages tab shows; the badge above still counts them.
            if (viewMode != StreamDirection.Message)
            {
                return;
            }
            // Newest activity first. The state string adds the mode, the selected key and the
            // panel width to the signatures, so a selection change or a resize forces a rebuild,
            // which gives items the new width and highlight.
            List<NoteGroup> list = threads.Values.OrderByDescending(thread => thread.GetModifiedAt()).ToList();
            string state = $"{viewMode}{StringTable.kaa()}{currentThreadKey}{StringTable.kaa()}{threadListPanel.ClientSize.Width}{StringTable.kaa()}{list.Count}{StringTable.kaa()}"
                + string.Join(StringTable.kaa(), list.Select(GetThreadSignature));
            // The rebuild is also skipped only if the panel still holds one control per thread, so
            // a panel that other code emptied or refilled is rebuilt even when the state matches.
            if (state == threadListState && threadListPanel.Controls.Count == list.Count)
            {
                threadListPanel.HorizontalScroll.Enabled = false;
                threadListPanel.HorizontalScroll.Visible = false;
                return;
            }
            SuspendDrawing(threadListPanel);
            threadListPanel.SuspendLayout();
            try
            {
                // Cleared before the old panels are disposed, so no disposed panel stays
                // referenced. CreateThreadItem sets it again for the open thread.
                selectedThreadPanel = null;
                ClearControls(threadListPanel);
                foreach (NoteGroup thread in list)
                {
                    Panel panel = CreateThreadItem(thread);
                    threadListPanel.Controls.Add(panel);
                }
            }
            finally
            {
                threadListPanel.ResumeLayout(false);
                threadListPanel.PerformLayout();
                ResumeDrawing(threadListPanel);
            }
            threadListState = state;
            // The horizontal scroll bar is hidden on both the rebuild path and the skip path,
            // since items are sized to the client width.
            threadListPanel.HorizontalScroll.Enabled = false;
            threadListPanel.HorizontalScroll.Visible = false;
        }

        /// <summary>
        /// Copies the children to an array first so that they can all be detached with one Clear,
        /// then disposes each one. A failure while disposing one control does not stop the rest
        /// from being disposed.
        /// </summary>
        private static void ClearControls(Control container)
        {
            Control[] controls = new Control[container.Controls.Count];
            container.Controls.CopyTo(controls, 0);
            container.Controls.Clear();
            foreach (Control control in controls)
            {
                try
                {
                    control.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Builds one 55-pixel list item with name, preview, unread badge and time. Its width is
        /// the client width minus the scroll bar width minus 6, so the item fits whether or not the
        /// bar is shown. Tag holds the thread name, which OpenThread and OpenSearchedThread use to
        /// find it.
        /// </summary>
        private Panel CreateThreadItem(NoteGroup thread)
        {
            bool isSelected = currentThreadKey == thread.GetName();
            Color itemColor = isSelected ? Color.FromArgb(60, 60, 60) : Color.FromArgb(45, 45, 45);
            int width = threadListPanel.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 6;
            Panel panel = new Panel
            {
                Size = new Size(width, 55),
                BackColor = itemColor,
                Margin = new Padding(2),
                Cursor = Cursors.Hand,
                Tag = thread.GetName()
            };
            Label nameLabel = new Label
            {
                Text = thread.GetName(),
                Font = NormalBoldFont,
                ForeColor = Color.White,
                Location = new Point(10, 8),
                Size = new Size(panel.Width - 50, 20),
                BackColor = Color.Transparent
            };
            panel.Controls.Add(nameLabel);
            // Descriptions longer than 20 characters are cut to their first 20 and followed by
            // StringTable.GetString253. A 25-character preview therefore shows 20 characters and
            // the suffix.
            string preview = thread.GetDescription().Length > 20 ? thread.GetDescription().Substring(0, 20) + StringTable.GetString253() : thread.GetDescription();
            Label previewLabel = new Label
            {
                Text = preview,
                Font = SmallFont,
                ForeColor = Color.Gray,
                Location = new Point(10, 30),
                Size = new Size(panel.Width - 50, 18),
                BackColor = Color.Transparent
            };
            panel.Controls.Add(previewLabel);
            // The badge shows the count up to 99 and StringTable.lam above that.
            if (thread.GetLevel() > 0)
            {
                Label badgeLabel = new Label
                {
                    Text = thread.GetLevel() > 99 ? StringTable.lam() : thread.GetLevel().ToString(),
                    Font = SmallBoldFont,
                    ForeColor = Color.White,
                    BackColor = Color.FromArgb(244, 67, 54),
                    Size = new Size(24, 18),
                    Location = new Point(panel.Width - 35, 18),
                    TextAlign = ContentAlignment.MiddleCenter
                };
                panel.Controls.Add(badgeLabel);
            }
            Label timeLabel = new Label
            {
                Text = FormatListTime(thread.GetModifiedAt()),
                Font = TinyFont,
                ForeColor = Color.DarkGray,
                Location = new Point(panel.Width - 50, 5),
                Size = new Size(45, 14),
                TextAlign = ContentAlignment.TopRight,
                BackColor = Color.Transparent
            };
            panel.Controls.Add(timeLabel);
            Color normalColor = panel.BackColor;
            // The closures capture this thread and panel. Hover coloring applies only when the
            // item is not the open thread, so the selected highlight is never overwritten.
            EventHandler onEnter = (sender, args) =>
            {
                if (currentThreadKey != thread.GetName())
                {
                    panel.BackColor = Color.FromArgb(55, 55, 55);
                }
            };
            EventHandler onLeave = (sender, args) =>
            {
                if (currentThreadKey != thread.GetName())
                {
                    panel.BackColor = normalColor;
                }
            };
            EventHandler onClick = (sender, args) => SelectThread(thread.GetName(), panel);
            // A right click records the thread for the delete handler. When LacksNativeDarkTheme
            // is true, a PopupMenu with the same delete action is used instead of the ToolStrip
            // menu.
            MouseEventHandler onMouseUp = (sender, args) =>
            {
                if (args.Button == MouseButtons.Right)
                {
                    contextThreadKey = thread.GetName();
                    if (Quavarex.Program.LacksNativeDarkTheme())
                    {
                        PopupMenu.ShowMenu(Cursor.Position, new (string, Action)[]
                        {
                            (StringTable.mzc(), () => OnDeleteThreadClick(this, EventArgs.Empty))
                        });
                        return;
                    }
                    threadMenu.Show(Cursor.Position);
                }
            };
            panel.MouseEnter += onEnter;
            panel.MouseLeave += onLeave;
            panel.Click += onClick;
            panel.MouseUp += onMouseUp;
            // The same handlers go on each child label because the labels cover most of the panel
            // and would otherwise take the clicks and hover events.
            foreach (Control child in panel.Controls)
            {
                child.MouseEnter += onEnter;
                child.MouseLeave += onLeave;
                child.Click += onClick;
                child.MouseUp += onMouseUp;
            }
            if (isSelected)
            {
                selectedThreadPanel = panel;
            }
            return panel;
        }

        /// <summary>
        /// Switches the open thread. It unhighlights the old item, resets unread, requests page 0
        /// with 50 messages, and shows the locally held messages at once. The server page later
        /// replaces them through LoadThreadMessages. The list refresh rebuilds the items because
        /// the selection is part of the state, which disposes the clicked panel and highlights its
        /// replacement.
        /// </summary>
        private void SelectThread(string threadKey, Panel panel)
        {
            if (selectedThreadPanel != null && !selectedThreadPanel.IsDisposed)
            {
                selectedThreadPanel.BackColor = Color.FromArgb(45, 45, 45);
            }
            currentThreadKey = threadKey;
            selectedThreadPanel = panel;
            panel.BackColor = Color.FromArgb(60, 60, 60);
            if (threads.TryGetValue(threadKey, out NoteGroup thread))
            {
                thread.SetLevel(0);
            }
            GameActions.RequestThreadPage(threadKey, 0, 50);
            ShowThreadMessages(threadKey);
            RefreshThreadList();
        }

        /// <summary>
        /// Rebuilds the message panel from the thread's stored messages with drawing suspended,
        /// then scrolls to the newest one. An unknown key leaves the panel empty.
        /// </summary>
        private void ShowThreadMessages(string threadKey)
        {
            SuspendDrawing(messagePanel);
            messagePanel.SuspendLayout();
            try
            {
                ClearControls(messagePanel);
                if (threads.TryGetValue(threadKey, out NoteGroup thread))
                {
                    foreach (NoteEntry message in thread.GetNotes())
                    {
                        AddMessageBubble(message);
                    }
                }
            }
            finally
            {
                messagePanel.ResumeLayout(false);
                messagePanel.PerformLayout();
                ResumeDrawing(messagePanel);
            }
            RequestScrollToBottom();
        }

        /// <summary>
        /// Adds a centered date separator only when the date changes. It scans backwards for the
        /// last row tagged with a message, skipping the spacer and older headers. If that row has
        /// the same calendar date, nothing is added. A message dated the 4th after one dated the
        /// 3rd gets a header, as does the first message in an empty panel.
        /// </summary>
        private void AddDateHeader(DateTime date)
        {
            for (int i = messagePanel.Controls.Count - 1; i >= 0; i--)
            {
                if (messagePanel.Controls[i].Tag is NoteEntry lastMessage)
                {
                    if (lastMessage.GetCreatedAt().Date == date.Date)
                    {
                        return;
                    }
                    break;
                }
            }

            // The header row has the same width and margin of 25 as message rows, so
            // OnMessagePanelResize keeps all of them in step.
            Panel panel_date = new Panel
            {
                Width = messagePanel.Width - 25,
                BackColor = Color.Transparent,
                Margin = new Padding(0, 10, 0, 4),
                Anchor = (AnchorStyles.Left | AnchorStyles.Right)
            };

            BubbleLabel dateBubble = new BubbleLabel
            {
                Padding = new Padding(12, 5, 12, 5),
                CornerRadius = 12,
                BackColor = Color.FromArgb(52, 52, 52)
            };

            Label lblDate = new Label
            {
                Text = date.ToString(StringTable.mzq(), new CultureInfo(StringTable.mzr())),
                Font = SmallFont,
                ForeColor = Color.FromArgb(180, 180, 180),
                AutoSize = true,
                Location = new Point(12, 5),
                BackColor = Color.Transparent
            };
            dateBubble.Controls.Add(lblDate);

            // The bubble is sized from the label's preferred size plus its padding: 12 on each
            // side and 5 above and below.
            dateBubble.Width = lblDate.PreferredWidth + 24;
            dateBubble.Height = lblDate.PreferredHeight + 10;

            // Centers the bubble and clamps it at 0 when the row is narrower than the bubble. A
            // 373-wide row and a 100-wide bubble give x = 136. It runs again on every resize of
            // the row.
            Action centerAction = () =>
            {
                dateBubble.Location = new Point(
                    System.Math.Max(0, (panel_date.Width - dateBubble.Width) / 2),
                    2);
            };
            centerAction();
            panel_date.Resize += (s, e) => centerAction();

            panel_date.Controls.Add(dateBubble);
            panel_date.Height = dateBubble.Height + 6;

            messagePanel.Controls.Add(panel_date);
        }

        /// <summary>
        /// Adds one message row: a date header if needed, a rounded bubble holding the sender name
        /// for others' messages, then text or an image thumbnail, then a timestamp. The bubble is
        /// capped at 70 percent of the panel width and text at 65 percent, so at a width of 398
        /// they are at most 278 and 258 pixels wide.
        /// </summary>
        private void AddMessageBubble(NoteEntry message)
        {
            AddDateHeader(message.GetCreatedAt());
            Panel rowPanel = new Panel
            {
                Width = messagePanel.Width - 25,
                AutoSize = true,
                MinimumSize = new Size(messagePanel.Width - 25, 50),
                Margin = new Padding(0, 3, 0, 3),
                BackColor = Color.Transparent,
                Anchor = (AnchorStyles.Left | AnchorStyles.Right)
            };

            BubbleLabel bubble = new BubbleLabel
            {
                AutoSize = true,
                MaximumSize = new Size((int)(messagePanel.Width * 0.7), 0),
                MinimumSize = new Size(80, 35),
                Padding = new Padding(12, 8, 12, 8),
                CornerRadius = 15,
                BackColor = (message.GetIsPinned() ? Color.FromArgb(76, 175, 80) : Color.FromArgb(65, 65, 65))
            };

            // yPos is the top of the next content control. The sender label moves it down to 2
            // pixels below itself.
            int yPos = 5;
            Control lastContentControl;
            int bottomY;

            if (!message.GetIsPinned())
            {
                Label lblSender = new Label
                {
                    Text = message.GetTitle(),
                    Font = SmallBoldFont,
                    ForeColor = Color.FromArgb(129, 199, 132),
                    AutoSize = true,
                    Location = new Point(12, yPos),
                    BackColor = Color.Transparent
                };
                bubble.Controls.Add(lblSender);
                yPos = lblSender.Bottom + 2;
            }

            // Image messages need type 1 and a non-empty Body. The base64 data is decoded and the
            // longest side scaled down to 200 with the aspect ratio kept, and never up. A 400x300
            // image becomes 200x150, a 100x500 one becomes 40x200. Each side is at least 1.
            if (message.GetSortOrder() == 1 && !string.IsNullOrEmpty(message.Body))
            {
                try
                {
                    using (var ms = new MemoryStream(Convert.FromBase64String(message.Body)))
                    using (var original = Image.FromStream(ms))
                    {
                        int maxSize = 200;
                        int w, h;
                        if (original.Width > original.Height)
                        {
                            w = Math.Min(original.Width, maxSize);
                            h = (int)(original.Height * ((float)w / original.Width));
                        }
                        else
                        {
                            h = Math.Min(original.Height, maxSize);
                            w = (int)(original.Width * ((float)h / original.Height));
                        }
                        w = Math.Max(1, w);
                        h = Math.Max(1, h);

                        // The thumbnail is a separate bitmap so the stream and the decoded
                        // original can be released when the using block ends. The thumbnail is
                        // disposed together with its PictureBox.
                        Bitmap thumb = new Bitmap(w, h);
                        using (var g = Graphics.FromImage(thumb))
                        {
                            g.CompositingQuality = CompositingQuality.HighQuality;
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            g.SmoothingMode = SmoothingMode.HighQuality;
                            g.DrawImage(original, 0, 0, w, h);
                        }

                        PictureBox pictureBox = new PictureBox
                        {
                            Size = new Size(w, h),
                            Location = new Point(12, yPos),
                            SizeMode = PictureBoxSizeMode.Zoom,
                            Image = thumb,
                            Cursor = Cursors.Hand,
                            BackColor = Color.Transparent
                        };
                        pictureBox.Disposed += (s, ev) =>
                        {
                            try
                            {
                                thumb.Dispose();
                            }
                            catch
                            {
                            }
                        };
                        // Clicking the thumbnail opens the full image decoded again from Body, not
                        // the thumbnail.
                        pictureBox.Click += (s, ev) => ShowImagePreview(message.Body);
                        bubble.Controls.Add(pictureBox);

                        lastContentControl = pictureBox;
                        bottomY = pictureBox.Bottom;
                    }
                }
                catch
                {
                    Label lblImgErr = new Label
                    {
                        Text = StringTable.mzs(),
                        Font = NormalFont,
                        ForeColor = Color.LightGray,
                        AutoSize = true,
                        Location = new Point(12, yPos),
                        BackColor = Color.Transparent
                    };
                    bubble.Controls.Add(lblImgErr);
                    lastContentControl = lblImgErr;
                    bottomY = lblImgErr.Bottom;
                }
            }
            else
            {
                Label lblContent = new Label
                {
                    Text = message.GetSubtitle(),
                    Font = NormalFont,
                    ForeColor = Color.White,
                    AutoSize = true,
                    MaximumSize = new Size((int)(messagePanel.Width * 0.65), 0),
                    Location = new Point(12, yPos),
                    BackColor = Color.Transparent
                };
                bubble.Controls.Add(lblContent);
                lastContentControl = lblContent;
                bottomY = lblContent.Bottom;
            }

            Label lblTimestamp = new Label
            {
                Text = message.GetCreatedAt().ToString(StringTable.mzt()),
                Font = TinyFont,
                ForeColor = (message.GetIsPinned() ? Color.FromArgb(200, 230, 200) : Color.FromArgb(150, 150, 150)),
                AutoSize = true,
                Location = new Point(12, bottomY + 4),
                BackColor = Color.Transparent
            };
            bubble.Controls.Add(lblTimestamp);

            // The bubble ends 10 pixels below the timestamp and is wide enough for the wider of
            // content and timestamp plus 12 pixels on each side.
            bubble.Height = lblTimestamp.Bottom + 10;
            bubble.Width = Math.Max(lastContentControl.Width + 24, lblTimestamp.Width + 24);

            // The user's own messages sit 5 pixels from the right edge and follow row resizes.
            // Others' messages stay 5 pixels from the left.
            if (message.GetIsPinned())
            {
                bubble.Location = new Point(rowPanel.Width - bubble.Width - 5, 0);
                rowPanel.Resize += (s, e) =>
                {
                    bubble.Location = new Point(rowPanel.Width - bubble.Width - 5, 0);
                };
            }
            else
            {
                bubble.Location = new Point(5, 0);
            }

            // A right click records the message and its row for the delete and copy handlers,
            // using the PopupMenu fallback when LacksNativeDarkTheme is true.
            MouseEventHandler onMouseUp = (s, e) =>
            {
                if (e.Button == MouseButtons.Right)
                {
                    contextMessage = message;
                    contextMessagePanel = rowPanel;
                    if (Quavarex.Program.LacksNativeDarkTheme())
                    {
                        PopupMenu.ShowMenu(Cursor.Position, new (string, Action)[]
                        {
                            (StringTable.mzd(), () => OnDeleteMessageClick(this, EventArgs.Empty)),
                            (StringTable.mze(), () => OnCopyMessageClick(this, EventArgs.Empty))
                        });
                        return;
                    }
                    messageMenu.Show(Cursor.Position);
                }
            };
            bubble.MouseUp += onMouseUp;
            // All child controls already exist at this point, so each of them gets the right-click
            // handler.
            foreach (Control child in bubble.Controls)
            {
                child.MouseUp += onMouseUp;
            }

            // The message in Tag is what AddDateHeader scans for to find the last message date.
            rowPanel.Tag = message;
            rowPanel.Controls.Add(bubble);
            rowPanel.Height = bubble.Height + 6;
            messagePanel.Controls.Add(rowPanel);
            // Moves the spacer behind the new row so it stays last.
            AddBottomSpacer();
        }

        /// <summary>
        /// Removes and disposes the old spacer before adding a new one, so only one spacer is ever
        /// in the panel and it is always last.
        /// </summary>
        private void AddBottomSpacer()
        {
            if (bottomSpacer != null && messagePanel.Controls.Contains(bottomSpacer))
            {
                messagePanel.Controls.Remove(bottomSpacer);
                bottomSpacer.Dispose();
            }
            bottomSpacer = new Panel
            {
                Height = 15,
                Width = messagePanel.Width - 25,
                BackColor = Color.Transparent,
                Margin = new Padding(0)
            };
            messagePanel.Controls.Add(bottomSpacer);
        }

        /// <summary>
        /// Queues ScrollToBottom with BeginInvoke so it runs after pending layout. If queuing
        /// throws, for example before the handle exists, it scrolls the last control into view
        /// directly.
        /// </summary>
        private void RequestScrollToBottom()
        {
            if (messagePanel.Controls.Count == 0)
            {
                return;
            }
            messagePanel.PerformLayout();
            try
            {
                BeginInvoke(new Action(ScrollToBottom));
            }
            catch
            {
                messagePanel.ScrollControlIntoView(messagePanel.Controls[messagePanel.Controls.Count - 1]);
            }
        }

        /// <summary>
        /// Today's times use the StringTable.mzt format, yesterday shows the StringTable.mzu text,
        /// and older dates use the StringTable.mzv format.
        /// </summary>
        private string FormatListTime(DateTime time)
        {
            DateTime today = DateTime.Today;
            if (time.Date == today)
            {
                return time.ToString(StringTable.mzt());
            }
            if (time.Date == today.AddDays(-1.0))
            {
                return StringTable.mzu();
            }
            return time.ToString(StringTable.mzv());
        }

        /// <summary>
        /// Sends the trimmed input to the selected group or the open thread and echoes it locally.
        /// Without a target it shows a message and keeps the text. A group echo has id 0 and is
        /// only drawn, not stored. The group's preview and time change in the model and appear at
        /// the next group list rebuild.
        /// </summary>
        private void SendCurrentMessage()
        {
            string text = messageTextBox.Text.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            if (viewMode == StreamDirection.Group)
            {
                if (!selectedGroupId.HasValue)
                {
                    MessageDialog.ShowMessage(StringTable.mzw(), StringTable.jwj());
                    return;
                }
                GameActions.SendGroupMessage(selectedGroupId.Value, text);
                OverlayForm.Instance().PlaySoundAsync(StringTable.mzx());
                NoteEntry message = new NoteEntry();
                message.SetId(0L);
                message.SetTitle(StringTable.mzj());
                message.SetSubtitle(text);
                message.SetCreatedAt(DateTime.Now);
                message.SetIsPinned(true);
                message.SetSortOrder(0);
                AddMessageBubble(message);
                RequestScrollToBottom();
                if (groups.TryGetValue(selectedGroupId.Value, out Note group))
                {
                    group.SetPreview(text);
                    group.SetTimeText(DateTime.Now.ToString(StringTable.kez()));
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(currentThreadKey))
                {
                    MessageDialog.ShowMessage(StringTable.mzy(), StringTable.jwj());
                    return;
                }
                GameActions.SendThreadMessage(currentThreadKey, text);
                OverlayForm.Instance().PlaySoundAsync(StringTable.mzx());
                // AddMessage with isSelf true stores the message, updates the preview and order,
                // and draws the bubble because this thread is open.
                AddMessage(currentThreadKey, text, true, 0L, null, 0, null);
            }
            // The box is cleared only after a successful send path. Both early returns leave the
            // typed text in place.
            messageTextBox.Clear();
            messageTextBox.Focus();
        }

        /// <summary>
        /// Opens or creates a thread by name and selects it. A new placeholder gets the current
        /// time, so it sorts to the top of the list. After the rebuild, the item is found through
        /// its Tag and selected, which loads its messages.
        /// </summary>
        public void OpenThread(string threadKey)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => OpenThread(threadKey)));
                return;
            }
            // A thread is shown in the Messages tab, so opening one from the Groups tab switches
            // tabs first.
            SwitchMode(StreamDirection.Message);
            if (!threads.ContainsKey(threadKey))
            {
                NoteGroup thread = new NoteGroup();
                thread.SetName(threadKey);
                thread.SetDescription(StringTable.GetString31());
                thread.SetModifiedAt(DateTime.Now);
                threads[threadKey] = thread;
            }
            RefreshThreadList();
            foreach (Control control in threadListPanel.Controls)
            {
                if (control is Panel panel && panel.Tag?.ToString() == threadKey)
                {
                    SelectThread(threadKey, panel);
                    break;
                }
            }
            messageTextBox.Focus();
        }

        private void OnSendButtonClick(object sender, EventArgs e)
        {
            SendCurrentMessage();
        }

        /// <summary>
        /// Enter without Shift sends, and SuppressKeyPress keeps the key from reaching the text
        /// box.
        /// </summary>
        private void OnMessageBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && !e.Shift)
            {
                e.SuppressKeyPress = true;
                SendCurrentMessage();
            }
        }

        private void OnSearchButtonClick(object sender, EventArgs e)
        {
            OpenSearchedThread();
        }

        /// <summary>
        /// Up and Down move the popup selection within bounds. Down from -1 goes to 0 and from the
        /// last item stays there. Up from 0 stays at 0. Enter copies a selected suggestion into the
        /// box if there is one, then always opens the text as a thread.
        /// </summary>
        private void OnSearchBoxKeyDown(object sender, KeyEventArgs e)
        {
            bool popupActive = searchPopup != null && !searchPopup.IsDisposed && popupVisible && searchPopup.GetResultList().Items.Count > 0;
            if (popupActive)
            {
                if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
                {
                    ListBox list = searchPopup.GetResultList();
                    int count = list.Items.Count;
                    int index = list.SelectedIndex;
                    if (e.KeyCode == Keys.Down)
                    {
                        index = index < 0 ? 0 : Math.Min(index + 1, count - 1);
                    }
                    else
                    {
                        index = index <= 0 ? 0 : index - 1;
                    }
                    list.SelectedIndex = index;
                    list.Invalidate();
                    e.SuppressKeyPress = true;
                    return;
                }
            }
            if (e.KeyCode == Keys.Enter)
            {
                if (popupActive && searchPopup.GetResultList().SelectedIndex >= 0)
                {
                    searchTextBox.Text = searchPopup.GetResultList().SelectedItem?.ToString() ?? searchTextBox.Text;
                    HideSearchPopup();
                }
                e.SuppressKeyPress = true;
                OpenSearchedThread();
                return;
            }
            // Escape is handled here only while the popup is showing. With KeyPreview, the form's
            // own Escape handler also sees the key.
            if (e.KeyCode == Keys.Escape && popupActive)
            {
                HideSearchPopup();
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// An exact key match, which is case-sensitive, selects the existing list item, and any
        /// other text goes through OpenThread, which creates a thread. Clearing the search box
        /// raises TextChanged with no text, which hides the popup.
        /// </summary>
        private void OpenSearchedThread()
        {
            string text = searchTextBox.Text.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            if (threads.ContainsKey(text))
            {
                foreach (Control control in threadListPanel.Controls)
                {
                    if (control is Panel panel && panel.Tag?.ToString() == text)
                    {
                        SelectThread(text, panel);
                        break;
                    }
                }
            }
            else
            {
                OpenThread(text);
            }
            searchTextBox.Clear();
            messageTextBox.Focus();
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // A user's close only hides the form and is cancelled, so the single instance and its
            // data survive.
            Visible = false;
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
        }

        /// <summary>
        /// Escape hides the window the same way a user close does.
        /// </summary>
        private void OnFormKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Visible = false;
            }
        }

        /// <summary>
        /// Stops the control from painting. Reading Handle creates the handle if it does not exist
        /// yet.
        /// </summary>
        private static void SuspendDrawing(Control control)
        {
            SendMessage(control.Handle, WmSetRedraw, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Painting is turned back on, and Refresh forces one repaint because nothing was drawn
        /// while it was off.
        /// </summary>
        private static void ResumeDrawing(Control control)
        {
            SendMessage(control.Handle, WmSetRedraw, (nint)1, IntPtr.Zero);
            control.Refresh();
        }

        /// <summary>
        /// After confirmation it asks the server to delete, removes the thread locally, and clears
        /// the message panel if that thread was open. contextThreadKey is reset whatever the
        /// answer.
        /// </summary>
        private void OnDeleteThreadClick(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(contextThreadKey))
            {
                return;
            }
            if (MessageDialog.ShowConfirm(StringTable.GetString213() + contextThreadKey + StringTable.mzz(), StringTable.mzc()) == DialogResult.Yes)
            {
                GameActions.DeleteThread(contextThreadKey);
                threads.Remove(contextThreadKey);
                if (currentThreadKey == contextThreadKey)
                {
                    currentThreadKey = null;
                    selectedThreadPanel = null;
                    ClearControls(messagePanel);
                }
                RefreshThreadList();
            }
            contextThreadKey = null;
        }

        /// <summary>
        /// In the Groups tab currentThreadKey is null, so this returns without deleting. Locally
        /// echoed messages have id 0 and are removed only locally. After removal the thread takes
        /// its preview and time from the last remaining message, or the StringTable.GetString31
        /// value when none remain.
        /// </summary>
        private void OnDeleteMessageClick(object sender, EventArgs e)
        {
            if (contextMessage == null || contextMessagePanel == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(currentThreadKey))
            {
                return;
            }
            if (MessageDialog.ShowConfirm(StringTable.naa(), StringTable.mzd()) == DialogResult.Yes)
            {
                if (contextMessage.GetId() > 0L)
                {
                    GameActions.DeleteMessage(contextMessage.GetId());
                }
                if (threads.TryGetValue(currentThreadKey, out NoteGroup thread))
                {
                    thread.GetNotes().Remove(contextMessage);
                    if (thread.GetNotes().Count > 0)
                    {
                        List<NoteEntry> notes = thread.GetNotes();
                        NoteEntry last = notes[notes.Count - 1];
                        thread.SetDescription(last.GetSubtitle());
                        thread.SetModifiedAt(last.GetCreatedAt());
                    }
                    else
                    {
                        thread.SetDescription(StringTable.GetString31());
                    }
                }
                messagePanel.Controls.Remove(contextMessagePanel);
                contextMessagePanel.Dispose();
                RefreshThreadList();
            }
            contextMessage = null;
            contextMessagePanel = null;
        }

        /// <summary>
        /// Copies the message text. For image messages that is the StringTable.kkr placeholder, not
        /// the image. Clipboard errors are ignored.
        /// </summary>
        private void OnCopyMessageClick(object sender, EventArgs e)
        {
            if (contextMessage == null)
            {
                return;
            }
            try
            {
                Clipboard.SetText(contextMessage.GetSubtitle());
            }
            catch
            {
            }
            contextMessage = null;
            contextMessagePanel = null;
        }

        /// <summary>
        /// Only sends the open request. Nothing local changes here.
        /// </summary>
        private void OnOpenGroupClick(object sender, EventArgs e)
        {
            if (!contextGroupId.HasValue)
            {
                return;
            }
            GameActions.OpenGroup(contextGroupId.Value);
            contextGroupId = null;
        }

        /// <summary>
        /// PromptText returns null on cancel, so cancel and blank input send nothing.
        /// </summary>
        private void OnRenameGroupClick(object sender, EventArgs e)
        {
            if (!contextGroupId.HasValue)
            {
                return;
            }
            string text = PromptText(StringTable.nab(), StringTable.mzg());
            if (!string.IsNullOrWhiteSpace(text))
            {
                GameActions.RenameGroup(contextGroupId.Value, text);
            }
            contextGroupId = null;
        }

        /// <summary>
        /// Only the server request is sent. The local dictionary changes when RemoveNote is called.
        /// </summary>
        private void OnDeleteGroupClick(object sender, EventArgs e)
        {
            if (!contextGroupId.HasValue)
            {
                return;
            }
            if (MessageDialog.ShowConfirm(StringTable.nac(), StringTable.nad()) == DialogResult.Yes)
            {
                GameActions.DeleteGroup(contextGroupId.Value);
            }
            contextGroupId = null;
        }

        private void OnClearGroupClick(object sender, EventArgs e)
        {
            if (!contextGroupId.HasValue)
            {
                return;
            }
            // Clearing is offered only where GetIsOwner is true. Otherwise a message is shown and no
            // request is sent.
            if (groups.TryGetValue(contextGroupId.Value, out Note group) && group.GetIsOwner())
            {
                if (MessageDialog.ShowConfirm(StringTable.nae(), StringTable.naf()) == DialogResult.Yes)
                {
                    GameActions.ClearGroup(contextGroupId.Value);
                }
            }
            else
            {
                MessageDialog.ShowMessage(StringTable.nag(), StringTable.jwj());
            }
            contextGroupId = null;
        }

        /// <summary>
        /// Applies the same target checks as sending text, then lets the user pick one file, which
        /// is sent as an image.
        /// </summary>
        private void OnAttachButtonClick(object sender, EventArgs e)
        {
            if (viewMode == StreamDirection.Group)
            {
                if (!selectedGroupId.HasValue)
                {
                    MessageDialog.ShowMessage(StringTable.nah(), StringTable.jwj());
                    return;
                }
            }
            else if (string.IsNullOrEmpty(currentThreadKey))
            {
                MessageDialog.ShowMessage(StringTable.nai(), StringTable.jwj());
                return;
            }
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = StringTable.naj();
                dialog.Filter = StringTable.nak();
                dialog.FilterIndex = 1;
                dialog.Multiselect = false;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    SendImageAsync(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Only the first dropped file's extension is checked, lowercased and compared with the
        /// five StringTable values. Anything else shows the no-drop cursor.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data?.GetDataPresent(DataFormats.FileDrop) ?? false)
            {
                if (e.Data.GetData(DataFormats.FileDrop) is string[] files && files.Length != 0)
                {
                    string extension = Path.GetExtension(files[0]).ToLower();
                    if (extension == StringTable.GetString247() || extension == StringTable.jwo() || extension == StringTable.jwp() || extension == StringTable.jwq() || extension == StringTable.jwr())
                    {
                        e.Effect = DragDropEffects.Copy;
                        return;
                    }
                }
            }
            e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Checks the send target first, then the first file's extension again. Extra files are
        /// ignored.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            if (viewMode == StreamDirection.Group)
            {
                if (!selectedGroupId.HasValue)
                {
                    MessageDialog.ShowMessage(StringTable.nah(), StringTable.jwj());
                    return;
                }
            }
            else if (string.IsNullOrEmpty(currentThreadKey))
            {
                MessageDialog.ShowMessage(StringTable.nai(), StringTable.jwj());
                return;
            }
            string[] files = e.Data?.GetData(DataFormats.FileDrop) as string[];
            if (files == null || files.Length == 0)
            {
                return;
            }
            string path = files[0];
            string extension = Path.GetExtension(path).ToLower();
            if (extension != StringTable.GetString247() && extension != StringTable.jwo() && extension != StringTable.jwp() && extension != StringTable.jwq() && extension != StringTable.jwr())
            {
                MessageDialog.ShowMessage(StringTable.nal(), StringTable.jwj());
                return;
            }
            SendImageAsync(path);
        }

        /// <summary>
        /// Disables and relabels the send button while working, and finally restores it on every
        /// path, including early returns. Files over 5242880 bytes (5 MiB) are refused before they
        /// are read. Compression runs on a pool thread. Encoded results over 2,800,000 characters,
        /// about 2,100,000 bytes since base64 uses 4 characters per 3 bytes, are refused.
        /// </summary>
        private async void SendImageAsync(string path)
        {
            sendButton.Enabled = false;
            string originalText = sendButton.Text;
            sendButton.Text = StringTable.off();
            try
            {
                FileInfo fileInfo = new FileInfo(path);
                if (fileInfo.Length > 5242880L)
                {
                    MessageDialog.ShowMessage(StringTable.ofg(), StringTable.jwj());
                    return;
                }
                string base64 = await Task.Run(() => CompressImageToBase64(path));
                if (base64 == null)
                {
                    return;
                }
                if (base64.Length > 2800000)
                {
                    MessageDialog.ShowMessage(StringTable.ofh(), StringTable.jwj());
                    return;
                }
                // The mode and target are read again after the await, so the image goes to
                // whatever is selected when compression finishes.
                if (viewMode == StreamDirection.Group && selectedGroupId.HasValue)
                {
                    GameActions.SendGroupImage(selectedGroupId.Value, base64);
                    OverlayForm.Instance().PlaySoundAsync(StringTable.mzx());
                    NoteEntry message = new NoteEntry();
                    message.SetId(0L);
                    message.SetTitle(StringTable.mzj());
                    message.SetSubtitle(StringTable.kkr());
                    message.SetCreatedAt(DateTime.Now);
                    message.SetIsPinned(true);
                    message.SetSortOrder(1);
                    message.Body = base64;
                    AddMessageBubble(message);
                    RequestScrollToBottom();
                    if (groups.TryGetValue(selectedGroupId.Value, out Note group))
                    {
                        group.SetPreview(StringTable.kkr());
                        group.SetTimeText(DateTime.Now.ToString(StringTable.kez()));
                    }
                }
                else if (!string.IsNullOrEmpty(currentThreadKey))
                {
                    GameActions.SendThreadImage(currentThreadKey, base64);
                    OverlayForm.Instance().PlaySoundAsync(StringTable.mzx());
                    AddMessage(currentThreadKey, StringTable.kkr(), true, 0L, DateTime.Now, 1, base64);
                }
            }
            catch (Exception ex)
            {
                MessageDialog.ShowMessage(StringTable.ofi() + ex.Message, StringTable.kft());
            }
            finally
            {
                sendButton.Text = originalText;
                sendButton.Enabled = true;
            }
        }

        /// <summary>
        /// Scales the image so its longest side is at most 800, keeping the ratio and never
        /// enlarging. 1600x1200 becomes 800x600 and 1000x3000 becomes 266x800. It draws onto a
        /// white 24-bit bitmap, so transparent areas turn white, and encodes JPEG at quality 85
        /// into base64.
        /// </summary>
        private static string CompressImageToBase64(string path)
        {
            using (Image image = Image.FromFile(path))
            {
                int maxSize = 800;
                float scale = 1f;
                if (image.Width > maxSize || image.Height > maxSize)
                {
                    scale = Math.Min((float)maxSize / image.Width, (float)maxSize / image.Height);
                }
                int width = (int)(image.Width * scale);
                int height = (int)(image.Height * scale);
                using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(Color.White);
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.DrawImage(image, 0, 0, width, height);
                    }
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // First throws if no JPEG encoder is installed, and the exception reaches
                        // the catch in SendImageAsync.
                        ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(info => info.FormatID == ImageFormat.Jpeg.Guid);
                        EncoderParameters parameters = new EncoderParameters(1);
                        parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 85L);
                        bitmap.Save(stream, codec, parameters);
                        return Convert.ToBase64String(stream.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Opens a non-modal, owned, topmost window with the full image. The decoded image is
        /// copied into a new bitmap so the stream can close. The window is the image size plus 20
        /// by 40, capped at 80 percent of the working area: a 1920x1080 area caps it at 1536x864.
        /// Escape or a click closes it, and the bitmap is disposed on close.
        /// </summary>
        private void ShowImagePreview(string base64)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(base64)))
                using (Image source = Image.FromStream(stream))
                {
                    Bitmap previewBitmap = new Bitmap(source);
                    Form previewForm = new Form
                    {
                        Text = StringTable.nam(),
                        StartPosition = FormStartPosition.CenterScreen,
                        BackColor = Color.FromArgb(30, 30, 30),
                        FormBorderStyle = FormBorderStyle.Sizable,
                        MinimumSize = new Size(300, 200),
                        TopMost = true,
                        Owner = this
                    };
                    Screen screen = Screen.FromControl(this);
                    int maxWidth = (int)(screen.WorkingArea.Width * 0.8);
                    int maxHeight = (int)(screen.WorkingArea.Height * 0.8);
                    int width = Math.Min(previewBitmap.Width + 20, maxWidth);
                    int height = Math.Min(previewBitmap.Height + 40, maxHeight);
                    previewForm.Size = new Size(width, height);
                    PictureBox pictureBox = new PictureBox
                    {
                        Dock = DockStyle.Fill,
                        SizeMode = PictureBoxSizeMode.Zoom,
                        Image = previewBitmap,
                        BackColor = Color.Transparent
                    };
                    previewForm.KeyPreview = true;
                    previewForm.KeyDown += (s, e) =>
                    {
                        if (e.KeyCode == Keys.Escape)
                        {
                            previewForm.Close();
                        }
                    };
                    pictureBox.Click += (s, e) => previewForm.Close();
                    previewForm.FormClosed += (s, e) =>
                    {
                        try
                        {
                            previewBitmap.Dispose();
                        }
                        catch
                        {
                        }
                    };
                    previewForm.Controls.Add(pictureBox);
                    previewForm.Show();
                }
            }
            catch (Exception ex)
            {
                MessageDialog.ShowMessage(StringTable.nan() + ex.Message, StringTable.kft());
            }
        }

        /// <summary>
        /// Replaces all groups with the server list. Every field is optional, and entries whose id
        /// is missing or not above zero are skipped. The list is redrawn only in the Groups tab,
        /// and only that redraw updates the badge.
        /// </summary>
        public void LoadNotes(JsonElement notesJson)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => LoadNotes(notesJson)));
                return;
            }
            groups.Clear();
            foreach (JsonElement item in notesJson.EnumerateArray())
            {
                int id = item.TryGetProperty(StringTable.mpv(), out JsonElement idElement) ? idElement.GetInt32() : 0;
                string name = item.TryGetProperty(StringTable.khu(), out JsonElement nameElement) ? nameElement.GetString() ?? StringTable.GetString31() : StringTable.GetString31();
                string description = item.TryGetProperty(StringTable.lwa(), out JsonElement descriptionElement) ? descriptionElement.GetString() ?? StringTable.GetString31() : StringTable.GetString31();
                int memberCount = item.TryGetProperty(StringTable.nao(), out JsonElement memberElement) ? memberElement.GetInt32() : 0;
                int unread = item.TryGetProperty(StringTable.mzo(), out JsonElement unreadElement) ? unreadElement.GetInt32() : 0;
                string preview = item.TryGetProperty(StringTable.mzm(), out JsonElement previewElement) ? previewElement.GetString() ?? StringTable.GetString31() : StringTable.GetString31();
                string timeText = item.TryGetProperty(StringTable.mzn(), out JsonElement timeElement) ? timeElement.GetString() ?? StringTable.GetString31() : StringTable.GetString31();
                bool isOwner = item.TryGetProperty(StringTable.krc(), out JsonElement ownerElement) && ownerElement.GetBoolean();
                if (id > 0)
                {
                    Note group = new Note();
                    group.SetId(id);
                    group.SetName(name);
                    group.SetDescription(description);
                    group.SetMemberCount(memberCount);
                    group.SetUnreadCount(unread);
                    group.SetPreview(preview);
                    group.SetTimeText(timeText);
                    group.SetIsOwner(isOwner);
                    groups[id] = group;
                }
            }
            if (viewMode == StreamDirection.Group)
            {
                RefreshGroupList();
            }
        }

        /// <summary>
        /// Shows the matching names in one dialog with a count. Flagged names get the
        /// StringTable.naq suffix, and entries without a name are skipped.
        /// </summary>
        public void ShowNoteSearchResults(int noteId, string title, string subtitle, JsonElement itemsJson)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => ShowNoteSearchResults(noteId, title, subtitle, itemsJson)));
                return;
            }
            List<string> names = new List<string>();
            foreach (JsonElement item in itemsJson.EnumerateArray())
            {
                string name = item.TryGetProperty(StringTable.mzl(), out JsonElement nameElement) ? nameElement.GetString() ?? StringTable.GetString31() : StringTable.GetString31();
                bool flagged = item.TryGetProperty(StringTable.nap(), out JsonElement flagElement) && flagElement.GetBoolean();
                if (!string.IsNullOrEmpty(name))
                {
                    names.Add(name + (flagged ? StringTable.naq() : StringTable.GetString31()));
                }
            }
            MessageDialog.ShowMessage($"{StringTable.GetString267()}{title}{StringTable.nar()}{names.Count}{StringTable.nas()}{string.Join(StringTable.GetString72(), names)}", StringTable.nat());
        }

        /// <summary>
        /// Updates the group's preview and time, and raises its unread count unless it is the
        /// selected group. For example, with group 7 open, a message for group 9 raises group 9's
        /// count and draws nothing. The incoming sound plays in every case.
        /// </summary>
        public void AddNoteMessage(int noteId, long messageId, string senderName, string text, int messageType, string timeText, string imageData)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => AddNoteMessage(noteId, messageId, senderName, text, messageType, timeText, imageData)));
                return;
            }
            if (groups.TryGetValue(noteId, out Note group))
            {
                group.SetPreview(messageType == 1 ? StringTable.kkr() : text);
                group.SetTimeText(timeText);
                if (selectedGroupId != noteId)
                {
                    group.SetUnreadCount(group.GetUnreadCount() + 1);
                }
            }
            OverlayForm.Instance().PlaySoundAsync(StringTable.mzk());
            // For the open group a bubble is drawn. The message counts as the user's own when the
            // sender equals the overlay's ProfileName exactly, and a missing sender gets the
            // StringTable.nau title.
            if (selectedGroupId == noteId)
            {
                if (!DateTime.TryParse(timeText, out DateTime time))
                {
                    time = DateTime.Now;
                }
                NoteEntry message = new NoteEntry();
                message.SetId(messageId);
                message.SetTitle(string.IsNullOrEmpty(senderName) ? StringTable.nau() : senderName);
                message.SetSubtitle(text);
                message.SetCreatedAt(time);
                message.SetIsPinned(senderName == OverlayForm.Instance()?.ProfileName);
                message.SetSortOrder(messageType);
                message.Body = imageData;
                AddMessageBubble(message);
                RequestScrollToBottom();
            }
            if (viewMode == StreamDirection.Group)
            {
                RefreshGroupList();
            }
        }

        /// <summary>
        /// Loads a page of group messages for the selected group only. Unlike threads, group
        /// messages are not stored, only drawn, so clearing the panel is the only reset. Every
        /// field is optional. A missing sender gives the StringTable.nau title even for the user's
        /// own messages. Unread is reset to 0, but the list is not redrawn here.
        /// </summary>
        public void LoadNoteMessages(int noteId, JsonElement messagesJson, int page, bool isComplete)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => LoadNoteMessages(noteId, messagesJson, page, isComplete)));
                return;
            }
            if (selectedGroupId != noteId)
            {
                return;
            }
            if (page == 0)
            {
                SuspendDrawing(messagePanel);
                messagePanel.SuspendLayout();
                ClearControls(messagePanel);
            }
            try
            {
                foreach (JsonElement item in messagesJson.EnumerateArray())
                {
                    long id = item.TryGetProperty(StringTable.mpv(), out JsonElement idElement) ? idElement.GetInt64() : 0L;
                    string sender = item.TryGetProperty(StringTable.lwc(), out JsonElement senderElement) ? senderElement.GetString() ?? StringTable.GetString31() : StringTable.GetString31();
                    string text = item.TryGetProperty(StringTable.GetString255(), out JsonElement textElement) ? textElement.GetString() ?? StringTable.GetString31() : StringTable.GetString31();
                    string timeText = item.TryGetProperty(StringTable.lwd(), out JsonElement timeElement) ? timeElement.GetString() ?? StringTable.GetString31() : StringTable.GetString31();
                    bool isSelf = item.TryGetProperty(StringTable.mzp(), out JsonElement selfElement) && selfElement.GetBoolean();
                    int type = item.TryGetProperty(StringTable.kks(), out JsonElement typeElement) ? typeElement.GetInt32() : 0;
                    string imageData = item.TryGetProperty(StringTable.kju(), out JsonElement imageElement) ? imageElement.GetString() : null;
                    if (!DateTime.TryParse(timeText, out DateTime time))
                    {
                        time = DateTime.Now;
                    }
                    NoteEntry message = new NoteEntry();
                    message.SetId(id);
                    message.SetTitle(string.IsNullOrEmpty(sender) ? StringTable.nau() : isSelf ? StringTable.mzj() : sender);
                    message.SetSubtitle(text);
                    message.SetCreatedAt(time);
                    message.SetIsPinned(isSelf);
                    message.SetSortOrder(type);
                    message.Body = imageData;
                    AddMessageBubble(message);
                }
            }
            finally
            {
                if (page == 0)
                {
                    messagePanel.ResumeLayout(false);
                    messagePanel.PerformLayout();
                    ResumeDrawing(messagePanel);
                    RequestScrollToBottom();
                }
            }
            if (groups.TryGetValue(noteId, out Note group))
            {
                group.SetUnreadCount(0);
            }
        }

        /// <summary>
        /// Drops the group. If it was selected, the selection is cleared and the message panel is
        /// emptied.
        /// </summary>
        public void RemoveNote(int noteId)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => RemoveNote(noteId)));
                return;
            }
            groups.Remove(noteId);
            if (selectedGroupId == noteId)
            {
                selectedGroupId = null;
                ClearControls(messagePanel);
            }
            if (viewMode == StreamDirection.Group)
            {
                RefreshGroupList();
            }
        }

        private void OnMessagesTabClick(object sender, EventArgs e)
        {
            SwitchMode(StreamDirection.Message);
        }

        private void OnGroupsTabClick(object sender, EventArgs e)
        {
            SwitchMode(StreamDirection.Group);
        }

        /// <summary>
        /// Sends the create request only for a non-blank name. The new group appears when a group
        /// list next arrives.
        /// </summary>
        private void OnCreateGroupClick(object sender, EventArgs e)
        {
            string name = PromptText(StringTable.nav(), StringTable.naw());
            if (!string.IsNullOrWhiteSpace(name))
            {
                GameActions.CreateGroup(name);
            }
        }

        /// <summary>
        /// Switching to the current mode does nothing. Messages mode shows the search controls,
        /// clears the group selection and redraws threads. Groups mode shows the create button,
        /// clears the thread selection, requests the group list and draws the cached groups at
        /// once. Either way the message panel is emptied until an item is selected.
        /// </summary>
        private void SwitchMode(StreamDirection mode)
        {
            if (viewMode == mode)
            {
                return;
            }
            viewMode = mode;
            // Both lists share one panel, so the cached states are dropped and the tab's list is
            // always rebuilt.
            threadListState = groupListState = StringTable.GetString31();
            if (mode == StreamDirection.Message)
            {
                messagesTabButton.BackColor = Color.FromArgb(76, 175, 80);
                messagesTabButton.ForeColor = Color.White;
                groupsTabButton.BackColor = Color.FromArgb(60, 60, 60);
                groupsTabButton.ForeColor = Color.LightGray;
                searchLabel.Visible = true;
                searchTextBox.Visible = true;
                searchButton.Visible = true;
                createGroupButton.Visible = false;
                listHeaderLabel.Text = StringTable.nax();
                selectedGroupId = null;
                RefreshThreadList();
                ClearControls(messagePanel);
                return;
            }
            messagesTabButton.BackColor = Color.FromArgb(60, 60, 60);
            messagesTabButton.ForeColor = Color.LightGray;
            groupsTabButton.BackColor = Color.FromArgb(76, 175, 80);
            groupsTabButton.ForeColor = Color.White;
            searchLabel.Visible = false;
            searchTextBox.Visible = false;
            searchButton.Visible = false;
            createGroupButton.Visible = true;
            listHeaderLabel.Text = StringTable.nay();
            currentThreadKey = null;
            selectedThreadPanel = null;
            GameActions.RequestGroupList();
            RefreshGroupList();
            ClearControls(messagePanel);
        }

        /// <summary>
        /// Same caching scheme as RefreshThreadList. The state includes the selected group id and
        /// the width, so selecting a group or resizing forces a rebuild.
        /// </summary>
        private void RefreshGroupList()
        {
            UpdateUnreadBadge();
            // Groups sort by the value returned by GetTimeText, newest first, compared as it is returned.
            List<Note> list = groups.Values.OrderByDescending(group => group.GetTimeText()).ToList();
            string state = $"{viewMode}{StringTable.kaa()}{selectedGroupId}{StringTable.kaa()}{threadListPanel.ClientSize.Width}{StringTable.kaa()}{list.Count}{StringTable.kaa()}"
                + string.Join(StringTable.kaa(), list.Select(GetGroupSignature));
            // Groups use their own cached state, separate from threads; SwitchMode drops both, so
            // switching tabs always rebuilds.
            if (state == groupListState && threadListPanel.Controls.Count == list.Count)
            {
                threadListPanel.HorizontalScroll.Enabled = false;
                threadListPanel.HorizontalScroll.Visible = false;
                return;
            }
            SuspendDrawing(threadListPanel);
            threadListPanel.SuspendLayout();
            try
            {
                selectedThreadPanel = null;
                ClearControls(threadListPanel);
                foreach (Note group in list)
                {
                    Panel panel = CreateGroupItem(group);
                    threadListPanel.Controls.Add(panel);
                }
            }
            finally
            {
                threadListPanel.ResumeLayout(false);
                threadListPanel.PerformLayout();
                ResumeDrawing(threadListPanel);
            }
            groupListState = state;
            threadListPanel.HorizontalScroll.Enabled = false;
            threadListPanel.HorizontalScroll.Visible = false;
        }

        /// <summary>
        /// Builds a 55-pixel group item showing the name with its member count, the preview cut at
        /// 20 characters, an unread badge up to 99, and an owner mark in gold. Tag holds the int
        /// id.
        /// </summary>
        private Panel CreateGroupItem(Note group)
        {
            Color itemColor = selectedGroupId == group.GetId() ? Color.FromArgb(60, 60, 60) : Color.FromArgb(45, 45, 45);
            int width = threadListPanel.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 6;
            Panel panel = new Panel
            {
                Size = new Size(width, 55),
                BackColor = itemColor,
                Margin = new Padding(2),
                Cursor = Cursors.Hand,
                Tag = group.GetId()
            };
            Label nameLabel = new Label
            {
                Text = $"{group.GetName()}{StringTable.kbp()}{group.GetMemberCount()}{StringTable.GetString182()}",
                Font = NormalBoldFont,
                ForeColor = Color.White,
                Location = new Point(10, 8),
                Size = new Size(panel.Width - 50, 20),
                BackColor = Color.Transparent
            };
            panel.Controls.Add(nameLabel);
            string preview = group.GetPreview().Length > 20 ? group.GetPreview().Substring(0, 20) + StringTable.GetString253() : group.GetPreview();
            Label previewLabel = new Label
            {
                Text = preview,
                Font = SmallFont,
                ForeColor = Color.Gray,
                Location = new Point(10, 30),
                Size = new Size(panel.Width - 50, 18),
                BackColor = Color.Transparent
            };
            panel.Controls.Add(previewLabel);
            if (group.GetUnreadCount() > 0)
            {
                Label badgeLabel = new Label
                {
                    Text = group.GetUnreadCount() <= 99 ? group.GetUnreadCount().ToString() : StringTable.lam(),
                    Font = SmallBoldFont,
                    ForeColor = Color.White,
                    BackColor = Color.FromArgb(244, 67, 54),
                    Size = new Size(24, 18),
                    Location = new Point(panel.Width - 35, 18),
                    TextAlign = ContentAlignment.MiddleCenter
                };
                panel.Controls.Add(badgeLabel);
            }
            if (group.GetIsOwner())
            {
                Label ownerLabel = new Label
                {
                    Text = StringTable.naz(),
                    Font = TinyFont,
                    ForeColor = Color.Gold,
                    Location = new Point(panel.Width - 40, 5),
                    Size = new Size(35, 14),
                    TextAlign = ContentAlignment.TopRight,
                    BackColor = Color.Transparent
                };
                panel.Controls.Add(ownerLabel);
            }
            Color normalColor = panel.BackColor;
            EventHandler onEnter = (sender, args) =>
            {
                if (selectedGroupId != group.GetId())
                {
                    panel.BackColor = Color.FromArgb(55, 55, 55);
                }
            };
            EventHandler onLeave = (sender, args) =>
            {
                if (selectedGroupId != group.GetId())
                {
                    panel.BackColor = normalColor;
                }
            };
            EventHandler onClick = (sender, args) => SelectGroup(group.GetId(), panel);
            // Before the menu opens, the clear item is enabled only for owned groups, found by its
            // text. The PopupMenu fallback instead leaves that item out for groups the user does
            // not own.
            MouseEventHandler onMouseUp = (sender, args) =>
            {
                if (args.Button == MouseButtons.Right)
                {
                    contextGroupId = group.GetId();
                    foreach (ToolStripItem item in groupMenu.Items)
                    {
                        if (item is ToolStripMenuItem menuItem && menuItem.Text == StringTable.mzi())
                        {
                            menuItem.Enabled = group.GetIsOwner();
                        }
                    }
                    if (Quavarex.Program.LacksNativeDarkTheme())
                    {
                        List<(string, Action)> items = new List<(string, Action)>
                        {
                            (StringTable.mzf(), () => OnOpenGroupClick(this, EventArgs.Empty)),
                            (StringTable.mzg(), () => OnRenameGroupClick(this, EventArgs.Empty)),
                            (StringTable.mzh(), () => OnDeleteGroupClick(this, EventArgs.Empty))
                        };
                        if (group.GetIsOwner())
                        {
                            items.Add((StringTable.mzi(), () => OnClearGroupClick(this, EventArgs.Empty)));
                        }
                        PopupMenu.ShowMenu(Cursor.Position, items.ToArray());
                        return;
                    }
                    groupMenu.Show(Cursor.Position);
                }
            };
            panel.MouseEnter += onEnter;
            panel.MouseLeave += onLeave;
            panel.Click += onClick;
            panel.MouseUp += onMouseUp;
            foreach (Control child in panel.Controls)
            {
                child.MouseEnter += onEnter;
                child.MouseLeave += onLeave;
                child.Click += onClick;
                child.MouseUp += onMouseUp;
            }
            return panel;
        }

        /// <summary>
        /// Resets every item's color, highlights the clicked one, clears its unread count and
        /// requests page 0 with 50 messages. The panel is cleared when LoadNoteMessages receives
        /// page 0. The refresh rebuilds the items because the selection is part of the state.
        /// </summary>
        private void SelectGroup(int groupId, Panel panel)
        {
            foreach (Control control in threadListPanel.Controls)
            {
                if (control is Panel item)
                {
                    item.BackColor = Color.FromArgb(45, 45, 45);
                }
            }
            selectedGroupId = groupId;
            panel.BackColor = Color.FromArgb(60, 60, 60);
            if (groups.TryGetValue(groupId, out Note group))
            {
                group.SetUnreadCount(0);
            }
            GameActions.RequestGroupPage(groupId, 0, 50);
            RefreshGroupList();
        }

        /// <summary>
        /// Small modal text prompt. OK or Enter, through AcceptButton, returns the typed text,
        /// possibly empty. Cancel, Escape or closing the window returns null.
        /// </summary>
        private string PromptText(string prompt, string title)
        {
            Form form = new Form
            {
                Width = 350,
                Height = 150,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                Text = title,
                StartPosition = FormStartPosition.CenterParent,
                BackColor = Color.FromArgb(45, 45, 45),
                MaximizeBox = false,
                MinimizeBox = false,
                TopMost = true
            };
            Label label = new Label
            {
                Left = 15,
                Top = 15,
                Text = prompt,
                ForeColor = Color.White,
                AutoSize = true
            };
            TextBox textBox = new TextBox
            {
                Left = 15,
                Top = 45,
                Width = 300,
                BackColor = Color.FromArgb(60, 60, 60),
                ForeColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            Button button = new Button
            {
                Text = StringTable.kiq(),
                Left = 165,
                Width = 70,
                Top = 80,
                DialogResult = DialogResult.OK,
                BackColor = Color.FromArgb(76, 175, 80),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            button.FlatAppearance.BorderSize = 0;
            Button button2 = new Button
            {
                Text = StringTable.mol(),
                Left = 245,
                Width = 70,
                Top = 80,
                DialogResult = DialogResult.Cancel,
                BackColor = Color.FromArgb(60, 60, 60),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            button2.FlatAppearance.BorderSize = 0;
            form.Controls.Add(label);
            form.Controls.Add(textBox);
            form.Controls.Add(button);
            form.Controls.Add(button2);
            form.AcceptButton = button;
            form.CancelButton = button2;
            if (form.ShowDialog() != DialogResult.OK)
            {
                return null;
            }
            return textBox.Text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a 40-pixel header with tab buttons and either search controls or the
        /// create-group button, then a split with a fixed 180-pixel list side (minimum 160) and the
        /// chat side. In each container the Fill control is added before its Top or Bottom sibling,
        /// so the sibling is docked first and the Fill control takes the rest.
        /// </summary>
        private void InitializeComponent()
        {
            headerPanel = new Panel();
            titleLabel = new Label();
            messagesTabButton = new Button();
            groupsTabButton = new Button();
            searchLabel = new Label();
            searchTextBox = new TextBox();
            searchButton = new Button();
            createGroupButton = new Button();
            splitContainer = new SplitContainer();
            listPanel = new Panel();
            listHeaderLabel = new Label();
            threadListPanel = new DoubleBufferedFlowPanel();
            chatPanel = new Panel();
            messagePanel = new DoubleBufferedFlowPanel();
            inputPanel = new Panel();
            attachButton = new Button();
            messageTextBox = new TextBox();
            sendButton = new Button();
            headerPanel.SuspendLayout();
            ((ISupportInitialize)splitContainer).BeginInit();
            splitContainer.Panel1.SuspendLayout();
            splitContainer.Panel2.SuspendLayout();
            splitContainer.SuspendLayout();
            listPanel.SuspendLayout();
            chatPanel.SuspendLayout();
            inputPanel.SuspendLayout();
            SuspendLayout();

            headerPanel.BackColor = Color.FromArgb(37, 37, 37);
            headerPanel.Controls.Add(messagesTabButton);
            headerPanel.Controls.Add(groupsTabButton);
            headerPanel.Controls.Add(searchLabel);
            headerPanel.Controls.Add(searchTextBox);
            headerPanel.Controls.Add(searchButton);
            headerPanel.Controls.Add(createGroupButton);
            headerPanel.Dock = DockStyle.Top;
            headerPanel.Location = new Point(0, 0);
            headerPanel.Name = StringTable.leq();
            headerPanel.Size = new Size(580, 40);
            headerPanel.TabIndex = 0;

            titleLabel.AutoSize = true;
            titleLabel.Font = new Font(StringTable.GetString101(), 12f, FontStyle.Bold);
            titleLabel.ForeColor = Color.White;
            titleLabel.Location = new Point(15, 12);
            titleLabel.Name = StringTable.les();
            titleLabel.Size = new Size(50, 21);
            titleLabel.TabIndex = 0;
            titleLabel.Text = StringTable.laa();

            messagesTabButton.BackColor = Color.FromArgb(76, 175, 80);
            messagesTabButton.Cursor = Cursors.Hand;
            messagesTabButton.FlatAppearance.BorderSize = 0;
            messagesTabButton.FlatStyle = FlatStyle.Flat;
            messagesTabButton.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Bold);
            messagesTabButton.ForeColor = Color.White;
            messagesTabButton.Location = new Point(8, 8);
            messagesTabButton.Name = StringTable.nba();
            messagesTabButton.Size = new Size(60, 24);
            messagesTabButton.TabIndex = 4;
            messagesTabButton.Text = StringTable.nbb();
            messagesTabButton.UseVisualStyleBackColor = false;
            messagesTabButton.Click += OnMessagesTabClick;

            groupsTabButton.BackColor = Color.FromArgb(60, 60, 60);
            groupsTabButton.Cursor = Cursors.Hand;
            groupsTabButton.FlatAppearance.BorderSize = 0;
            groupsTabButton.FlatStyle = FlatStyle.Flat;
            groupsTabButton.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Bold);
            groupsTabButton.ForeColor = Color.LightGray;
            groupsTabButton.Location = new Point(73, 8);
            groupsTabButton.Name = StringTable.nbc();
            groupsTabButton.Size = new Size(60, 24);
            groupsTabButton.TabIndex = 5;
            groupsTabButton.Text = StringTable.nbd();
            groupsTabButton.UseVisualStyleBackColor = false;
            groupsTabButton.Click += OnGroupsTabClick;

            searchLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            searchLabel.AutoSize = true;
            searchLabel.Font = new Font(StringTable.GetString101(), 9f);
            searchLabel.ForeColor = Color.LightGray;
            searchLabel.Location = new Point(360, 12);
            searchLabel.Name = StringTable.nbe();
            searchLabel.Size = new Size(46, 15);
            searchLabel.TabIndex = 1;
            searchLabel.Text = StringTable.nbf();

            searchTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            searchTextBox.BackColor = Color.FromArgb(37, 37, 37);
            searchTextBox.BorderStyle = BorderStyle.FixedSingle;
            searchTextBox.Font = new Font(StringTable.GetString101(), 9f);
            searchTextBox.ForeColor = Color.White;
            searchTextBox.Location = new Point(415, 11);
            searchTextBox.Name = StringTable.nbg();
            searchTextBox.PlaceholderText = StringTable.mng();
            searchTextBox.Size = new Size(115, 23);
            searchTextBox.TabIndex = 2;
            searchTextBox.KeyDown += OnSearchBoxKeyDown;

            searchButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            searchButton.BackColor = Color.FromArgb(100, 181, 246);
            searchButton.Cursor = Cursors.Hand;
            searchButton.FlatAppearance.BorderSize = 0;
            searchButton.FlatStyle = FlatStyle.Flat;
            searchButton.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Bold);
            searchButton.ForeColor = Color.White;
            searchButton.Location = new Point(535, 8);
            searchButton.Name = StringTable.nbh();
            searchButton.Size = new Size(35, 24);
            searchButton.TabIndex = 3;
            searchButton.Text = StringTable.kzt();
            searchButton.UseVisualStyleBackColor = false;
            searchButton.Click += OnSearchButtonClick;

            createGroupButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            createGroupButton.BackColor = Color.FromArgb(100, 181, 246);
            createGroupButton.Cursor = Cursors.Hand;
            createGroupButton.FlatAppearance.BorderSize = 0;
            createGroupButton.FlatStyle = FlatStyle.Flat;
            createGroupButton.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Bold);
            createGroupButton.ForeColor = Color.White;
            createGroupButton.Location = new Point(455, 8);
            createGroupButton.Name = StringTable.nbi();
            createGroupButton.Size = new Size(115, 24);
            createGroupButton.TabIndex = 6;
            createGroupButton.Text = StringTable.naw();
            createGroupButton.UseVisualStyleBackColor = false;
            createGroupButton.Visible = false;
            createGroupButton.Click += OnCreateGroupClick;

            splitContainer.BackColor = Color.FromArgb(60, 60, 60);
            splitContainer.Panel1.BackColor = Color.FromArgb(35, 35, 35);
            splitContainer.Panel2.BackColor = Color.FromArgb(35, 35, 35);
            splitContainer.Dock = DockStyle.Fill;
            splitContainer.FixedPanel = FixedPanel.Panel1;
            splitContainer.Location = new Point(0, 40);
            splitContainer.Name = StringTable.nbj();
            splitContainer.Panel1.Controls.Add(listPanel);
            splitContainer.Panel1MinSize = 160;
            splitContainer.Panel2.Controls.Add(chatPanel);
            splitContainer.Size = new Size(580, 335);
            splitContainer.SplitterDistance = 180;
            splitContainer.SplitterWidth = 1;
            splitContainer.TabIndex = 1;

            listPanel.BackColor = Color.FromArgb(35, 35, 35);
            listPanel.Controls.Add(threadListPanel);
            listPanel.Controls.Add(listHeaderLabel);
            listPanel.Dock = DockStyle.Fill;
            listPanel.Location = new Point(0, 0);
            listPanel.Name = StringTable.nbk();
            listPanel.Size = new Size(180, 335);
            listPanel.TabIndex = 0;

            listHeaderLabel.BackColor = Color.FromArgb(35, 35, 35);
            listHeaderLabel.Dock = DockStyle.Top;
            listHeaderLabel.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Bold);
            listHeaderLabel.ForeColor = Color.LightGray;
            listHeaderLabel.Location = new Point(0, 0);
            listHeaderLabel.Name = StringTable.nbl();
            listHeaderLabel.Padding = new Padding(10, 0, 0, 0);
            listHeaderLabel.Size = new Size(180, 28);
            listHeaderLabel.TabIndex = 0;
            listHeaderLabel.Text = StringTable.nax();
            listHeaderLabel.TextAlign = ContentAlignment.MiddleLeft;

            threadListPanel.AutoScroll = true;
            threadListPanel.BackColor = Color.FromArgb(35, 35, 35);
            threadListPanel.Dock = DockStyle.Fill;
            threadListPanel.FlowDirection = FlowDirection.TopDown;
            threadListPanel.Location = new Point(0, 28);
            threadListPanel.Name = StringTable.nbm();
            threadListPanel.Padding = new Padding(3);
            threadListPanel.Size = new Size(180, 307);
            threadListPanel.TabIndex = 1;
            threadListPanel.WrapContents = false;

            chatPanel.BackColor = Color.FromArgb(35, 35, 35);
            chatPanel.Controls.Add(messagePanel);
            chatPanel.Controls.Add(inputPanel);
            chatPanel.Dock = DockStyle.Fill;
            chatPanel.Location = new Point(0, 0);
            chatPanel.Name = StringTable.nbn();
            chatPanel.Size = new Size(398, 335);
            chatPanel.TabIndex = 0;

            messagePanel.AutoScroll = true;
            messagePanel.AutoScrollMargin = new Size(0, 10);
            messagePanel.BackColor = Color.FromArgb(35, 35, 35);
            messagePanel.Dock = DockStyle.Fill;
            messagePanel.FlowDirection = FlowDirection.TopDown;
            messagePanel.Location = new Point(0, 0);
            messagePanel.Name = StringTable.nbo();
            messagePanel.Padding = new Padding(8, 8, 8, 20);
            messagePanel.Size = new Size(398, 285);
            messagePanel.TabIndex = 0;
            messagePanel.WrapContents = false;

            inputPanel.BackColor = Color.FromArgb(50, 50, 50);
            inputPanel.Controls.Add(attachButton);
            inputPanel.Controls.Add(messageTextBox);
            inputPanel.Controls.Add(sendButton);
            inputPanel.Dock = DockStyle.Bottom;
            inputPanel.Location = new Point(0, 285);
            inputPanel.Name = StringTable.mnc();
            inputPanel.Padding = new Padding(8, 13, 8, 8);
            inputPanel.Size = new Size(398, 55);
            inputPanel.TabIndex = 1;

            attachButton.BackColor = Color.FromArgb(60, 60, 60);
            attachButton.Cursor = Cursors.Hand;
            attachButton.FlatAppearance.BorderSize = 0;
            attachButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(80, 80, 80);
            attachButton.FlatStyle = FlatStyle.Flat;
            attachButton.Location = new Point(8, 12);
            attachButton.Name = StringTable.nbp();
            attachButton.Size = new Size(28, 24);
            attachButton.TabIndex = 2;
            attachButton.UseVisualStyleBackColor = false;
            attachButton.Click += OnAttachButtonClick;

            messageTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            messageTextBox.BackColor = Color.FromArgb(50, 50, 50);
            messageTextBox.BorderStyle = BorderStyle.FixedSingle;
            messageTextBox.Font = new Font(StringTable.GetString101(), 10f);
            messageTextBox.ForeColor = Color.White;
            messageTextBox.Location = new Point(45, 14);
            messageTextBox.Name = StringTable.nbq();
            messageTextBox.PlaceholderText = StringTable.nbr();
            messageTextBox.Size = new Size(273, 25);
            messageTextBox.TabIndex = 0;
            messageTextBox.KeyDown += OnMessageBoxKeyDown;

            sendButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            sendButton.BackColor = Color.FromArgb(76, 175, 80);
            sendButton.Cursor = Cursors.Hand;
            sendButton.FlatAppearance.BorderSize = 0;
            sendButton.FlatStyle = FlatStyle.Flat;
            sendButton.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Bold);
            sendButton.ForeColor = Color.White;
            sendButton.Location = new Point(325, 10);
            sendButton.Name = StringTable.nbs();
            sendButton.Size = new Size(60, 28);
            sendButton.TabIndex = 1;
            sendButton.Text = StringTable.nbt();
            sendButton.UseVisualStyleBackColor = false;
            sendButton.Click += OnSendButtonClick;

            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(35, 35, 35);
            ClientSize = new Size(580, 380);
            Controls.Add(splitContainer);
            Controls.Add(headerPanel);
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new Size(450, 300);
            Name = StringTable.nbu();
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.laa();
            TopMost = true;
            FormClosing += OnFormClosing;
            headerPanel.ResumeLayout(false);
            headerPanel.PerformLayout();
            splitContainer.Panel1.ResumeLayout(false);
            splitContainer.Panel2.ResumeLayout(false);
            ((ISupportInitialize)splitContainer).EndInit();
            splitContainer.ResumeLayout(false);
            listPanel.ResumeLayout(false);
            chatPanel.ResumeLayout(false);
            inputPanel.ResumeLayout(false);
            inputPanel.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Every text change refreshes the popup suggestions at once, with no delay.
        /// </summary>
        private void OnSearchTextChanged(object sender, EventArgs e)
        {
            ShowSearchSuggestions();
        }

        /// <summary>
        /// When no threads are loaded yet, entering the search box requests the thread list so
        /// suggestions have names to use.
        /// </summary>
        private void OnSearchBoxEnter(object sender, EventArgs e)
        {
            if (threads.Count == 0)
            {
                try
                {
                    GameActions.RequestThreadList();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// When the form is shown, priming is deferred with BeginInvoke until the show finishes.
        /// The popup is a separate unowned window, so it is hidden explicitly when the form hides.
        /// </summary>
        private void OnVisibleChangedPopup(object sender, EventArgs e)
        {
            if (Visible)
            {
                try
                {
                    BeginInvoke(new Action(PrimeSearchPopup));
                }
                catch
                {
                }
            }
            else
            {
                HideSearchPopup();
            }
        }

        private void OnSearchBoxHandleCreated(object sender, EventArgs e)
        {
            AttachImeWindow();
        }

        private void OnSearchBoxHandleDestroyed(object sender, EventArgs e)
        {
            imeWindow?.ReleaseHandle();
            imeWindow = null;
        }

        /// <summary>
        /// Runs on a pool thread after the delay and blocks on Invoke to check the popup on the UI
        /// thread. Invoke failures, such as a destroyed form, are ignored.
        /// </summary>
        private void OnLostFocusDelayElapsed(Task task)
        {
            try
            {
                Invoke(new Action(HidePopupIfCursorOutside));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hides the popup only if the cursor is not over it, so a click into the list that caused
        /// the focus loss still lands.
        /// </summary>
        private void HidePopupIfCursorOutside()
        {
            if (searchPopup == null || searchPopup.IsDisposed || !popupVisible)
            {
                return;
            }
            if (!searchPopup.Bounds.Contains(Cursor.Position))
            {
                HideSearchPopup();
            }
        }

        /// <summary>
        /// Scrolls to the end. It sets the scroll position to the display height minus the client
        /// height, so a display of 1200 and a client of 285 give 915. It then scrolls the last
        /// control, normally the spacer, into view.
        /// </summary>
        private void ScrollToBottom()
        {
            if (messagePanel.Controls.Count == 0)
            {
                return;
            }
            messagePanel.PerformLayout();
            int offset = messagePanel.DisplayRectangle.Height - messagePanel.ClientSize.Height;
            if (offset > 0)
            {
                messagePanel.AutoScrollPosition = new Point(0, offset);
            }
            messagePanel.ScrollControlIntoView(messagePanel.Controls[messagePanel.Controls.Count - 1]);
        }

        /// <summary>
        /// ListBox that cannot be selected and answers mouse activation with no-activate, so
        /// clicking an item leaves the search box focused and the form active.
        /// </summary>
        private sealed class SuggestionListBox : ListBox
        {
            private const int WmMouseActivate = 33;
            private const int MaNoActivate = 3;

            public SuggestionListBox()
            {
                SetStyle(ControlStyles.Selectable, false);
            }

            /// <summary>
            /// The mouse-activation message is answered here and not passed on, so the default
            /// handling cannot activate the window.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WmMouseActivate)
                {
                    m.Result = (nint)MaNoActivate;
                    return;
                }
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Borderless, taskbar-free suggestion window placed by hand under the search box. It is
        /// shown without activation so typing continues in the search box.
        /// </summary>
        private sealed class SearchPopup : Form
        {
            private readonly ListBox resultList;

            public ListBox GetResultList()
            {
                return resultList;
            }

            public SearchPopup()
            {
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                resultList = new SuggestionListBox
                {
                    Dock = DockStyle.Fill,
                    BorderStyle = BorderStyle.FixedSingle,
                    BackColor = Color.FromArgb(50, 50, 50),
                    ForeColor = Color.White,
                    Font = new Font(StringTable.GetString101(), 9f),
                    ItemHeight = 22,
                    IntegralHeight = false,
                    DrawMode = DrawMode.OwnerDrawFixed
                };
                GetResultList().DrawItem += OnDrawItem;
                Controls.Add(GetResultList());
            }

            /// <summary>
            /// Owner-draws each row: blue fill for the selected index, the dark fill otherwise, and
            /// white text centered vertically. The keyboard handler calls Invalidate after changing
            /// the selection so the rows repaint.
            /// </summary>
            private void OnDrawItem(object sender, DrawItemEventArgs e)
            {
                if (e.Index < 0)
                {
                    return;
                }
                using (SolidBrush brush = new SolidBrush(e.Index == GetResultList().SelectedIndex ? Color.FromArgb(0, 120, 215) : Color.FromArgb(50, 50, 50)))
                {
                    e.Graphics.FillRectangle(brush, e.Bounds);
                }
                string text = GetResultList().Items[e.Index]?.ToString() ?? StringTable.GetString31();
                TextRenderer.DrawText(e.Graphics, text, GetResultList().Font, e.Bounds, Color.White, TextFormatFlags.VerticalCenter);
            }

            protected override bool ShowWithoutActivation
            {
                get
                {
                    return true;
                }
            }

            protected override CreateParams CreateParams
            {
                get
                {
                    CreateParams createParams = base.CreateParams;
                    // Adds extra extended window style bits to those of the base form when the
                    // handle is created.
                    createParams.ExStyle |= 0x08000088;
                    return createParams;
                }
            }
        }

        /// <summary>
        /// Listens on the search box's own handle. After normal processing, each composition
        /// message queues ShowSearchSuggestions, so suggestions also follow uncommitted IME input.
        /// </summary>
        private sealed class ImeMessageWindow : NativeWindow
        {
            private readonly ChatForm owner;

            public ImeMessageWindow(ChatForm owner, nint handle)
            {
                this.owner = owner;
                AssignHandle(handle);
            }

            protected override void WndProc(ref Message m)
            {
                // The base handler runs first, so the composition has been processed before the
                // suggestion refresh runs. The refresh is queued with BeginInvoke rather than run
                // inside message handling.
                base.WndProc(ref m);
                if (m.Msg == WmImeComposition)
                {
                    try
                    {
                        owner.BeginInvoke(new Action(owner.ShowSearchSuggestions));
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
