/*
 * Shows entries from a JSON array as cards in a scrollable list, and lets the user favorite,
 * alias, reorder and activate them. Activating an entry either calls GameActions.RunBoardItem
 * straight away or first opens a bottom input panel for text or a color. Favorites, card order and
 * aliases are kept in three line-based files under roaming application data, and the color is kept
 * in an INI file through the kernel32 profile functions. Icons are downloaded over HTTP, recolored
 * and held in a static cache shared by every instance. LoadItemsAsync must fill the list before
 * TryRunCommand or FindItemByKey can resolve an alias to a loaded entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Overlay;

namespace Dialogs
{
    public class ItemBoardForm : BaseForm
    {
        // === Static fields ===
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        /// <summary>
        /// Keyed by the icon key handed to LoadImageAsync (Footer or Title), not by the full URL.
        /// Values are the recolored bitmaps, kept until ClearImageCache disposes them.
        /// </summary>
        private static readonly ConcurrentDictionary<string, System.Drawing.Image> _imageCache = new ConcurrentDictionary<string, System.Drawing.Image>();
        /// <summary>
        /// All three settings files sit in the same folder; SaveOrder, SaveAliases and
        /// SaveFavorites create it when it is missing.
        /// </summary>
        private static readonly string _favoritesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.ljj(), StringTable.oan());
        private static readonly string _orderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.ljj(), StringTable.oao());
        private static readonly string _aliasesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.ljj(), StringTable.oap());
        /// <summary>
        /// Fonts are created once and shared by every card and by both filter-button states, so
        /// rebuilding the list creates no new font objects.
        /// </summary>
        private static readonly Font _smallFont = new Font(StringTable.GetString101(), 8F);
        private static readonly Font _normalFont = new Font(StringTable.GetString101(), 9F);
        private static readonly Font _boldFont = new Font(StringTable.GetString101(), 9F, FontStyle.Bold);
        private static readonly Font _starFont = new Font(StringTable.GetString101(), 14F, FontStyle.Bold);
        // === Instance fields ===
        private LevelProgress _activeItem;
        private bool _favoritesOnly = false;
        /// <summary>
        /// The order of this list is the display order and is what SaveOrder writes, one Title per
        /// line.
        /// </summary>
        private List<LevelProgress> _items = new List<LevelProgress>();
        private int _maxCount = 100;
        /// <summary>
        /// Keyed by Title with the default case-sensitive comparer, so titles differing only in
        /// case are separate favorites.
        /// </summary>
        private HashSet<string> _favorites = new HashSet<string>();
        /// <summary>
        /// Filled once by the constructor and read by LoadItemsAsync to place known titles first.
        /// </summary>
        private List<string> _savedOrder = new List<string>();
        /// <summary>
        /// Set on a left press over a card and cleared when DoDragDrop returns or a drop completes;
        /// drag-over and drop handlers compare against it.
        /// </summary>
        private Panel _dragSource;
        private Point _dragStart;
        /// <summary>
        /// Created lazily on the first drag-over and added to the form rather than to itemsPanel,
        /// so it can overlay the gap between cards.
        /// </summary>
        private Panel _dropIndicator;
        /// <summary>
        /// True only while an Offset 3 entry has the panel open. It makes a click on the box open
        /// the color picker, and it stops RunItem from refocusing the read-only box.
        /// </summary>
        private bool _colorMode;
        /// <summary>
        /// Maps an entry Title to a user-chosen command word; FindItemByKey and TryRunCommand
        /// search by value, not by key.
        /// </summary>
        private Dictionary<string, string> _aliases = new Dictionary<string, string>();
        private ContextMenuStrip _contextMenu = new ContextMenuStrip();
        /// <summary>
        /// The card last right-clicked; both context-menu handlers act on it and return early when
        /// it is null.
        /// </summary>
        private LevelProgress _contextItem;
        /// <summary>
        /// The card color captured when a drag starts. SetPanelOpacity rebuilds from it, so
        /// returning to full alpha restores the card's color.
        /// </summary>
        private Color _dragColor;
        private IContainer components;
        private Panel headerPanel;
        private Label titleLabel;
        private Label countLabel;
        private Panel filterPanel;
        private Button showAllButton;
        private Button favoritesButton;
        private DoubleBufferedFlowPanel itemsPanel;
        private Panel inputPanel;
        private Label inputLabel;
        private TextBox inputBox;
        private Button sendButton;
        private Button cancelButton;

        /// <summary>
        /// Win32 INI write, used only by SaveColor.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string value, string filePath);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, System.Text.StringBuilder returnValue, int size, string filePath);

        private static string GetImageBaseUrl()
        {
            return AppPaths.GetAssetBaseUrl();
        }

        /// <summary>
        /// Used as the filter predicate when the favorites-only view is rebuilt.
        /// </summary>
        private bool IsFavorite(LevelProgress a)
        {
            return _favorites.Contains(a.Title);
        }

        /// <summary>
        /// Live preview while the picker is open: each channel is formatted with the same format
        /// string and the results are joined as R, G, B. Text turns black when the channel average
        /// is above 128; for example (200, 200, 40) gives 440 / 3 = 146, so black. Nothing is saved
        /// here; only an OK in OnInputBoxClick saves.
        /// </summary>
        private void OnPickerColorChanged(Color a)
        {
            inputBox.Text = a.R.ToString(StringTable.mon()) + a.G.ToString(StringTable.mon()) + a.B.ToString(StringTable.mon());
            inputBox.BackColor = a;
            int b2 = (a.R + a.G + a.B) / 3;
            inputBox.ForeColor = b2 > 128 ? Color.Black : Color.White;
        }
        // === Constructor ===
        public ItemBoardForm()
        {
            // InitializeComponent must run first because the steps below use inputBox and the
            // form. The three files are read before any LoadItemsAsync call, so the saved order
            // and aliases apply to the first list built.
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
            base.Icon = IconFactory.ToSizedIcon(global::Quavarex.Properties.Resources.Icon_skill, 32);
            LoadFavorites();
            LoadOrder();
            LoadAliases();
            InitializeContextMenu();
            inputBox.Click += new EventHandler(OnInputBoxClick);
            inputBox.KeyDown += new KeyEventHandler(OnInputKeyDown);
            // KeyPreview lets Escape reach OnFormKeyDown even while the input box or a card has
            // focus.
            KeyPreview = true;
            KeyDown += new KeyEventHandler(OnFormKeyDown);
        }

        /// <summary>
        /// The menu is built once and shared by all cards; which entry it acts on comes from
        /// _contextItem, set on right-click.
        /// </summary>
        private void InitializeContextMenu()
        {
            _contextMenu.BackColor = Color.FromArgb(50, 50, 50);
            _contextMenu.ForeColor = Color.White;
            _contextMenu.ShowImageMargin = false;
            var item = new ToolStripMenuItem(StringTable.nze());
            item.Click += new EventHandler(OnSetAliasClick);
            _contextMenu.Items.Add(item);
            var itemReset = new ToolStripMenuItem(StringTable.nzf());
            itemReset.Click += new EventHandler(OnResetAliasClick);
            _contextMenu.Items.Add(itemReset);
        }

        /// <summary>
        /// The dialog is prefilled with the current alias when one exists. Whitespace and leading
        /// slashes are trimmed, so "/heal " is stored as "heal", the same form FindItemByKey
        /// compares after its own TrimStart. Cancel returns null, and a result that is empty after
        /// trimming is ignored. Otherwise the alias is saved and every card is rebuilt to show it.
        /// </summary>
        private void OnSetAliasClick(object sender, EventArgs a)
        {
            if (_contextItem == null) return;
            string currentIcon = StringTable.GetString31();
            string existing;
            if (_aliases.TryGetValue(_contextItem.Title, out existing))
            {
                currentIcon = existing;
            }
            string result = ShowInputDialog(StringTable.GetString267() + _contextItem.Subtitle + StringTable.nzg(), StringTable.nzh(), currentIcon);
            if (result != null)
            {
                result = result.Trim().TrimStart('/');
                if (!string.IsNullOrEmpty(result))
                {
                    _aliases[_contextItem.Title] = result;
                    SaveAliases();
                    _ = RefreshItemsAsync();
                }
            }
        }

        /// <summary>
        /// The file is saved and the list rebuilt only when an alias actually existed for the
        /// entry.
        /// </summary>
        private void OnResetAliasClick(object sender, EventArgs a)
        {
            if (_contextItem == null) return;
            if (_aliases.ContainsKey(_contextItem.Title))
            {
                _aliases.Remove(_contextItem.Title);
                SaveAliases();
                _ = RefreshItemsAsync();
            }
        }

        /// <summary>
        /// Builds a modal prompt: a is the window title, b the prompt text and e the initial text.
        /// It returns the box text when OK is pressed or Enter is hit (AcceptButton), and null on
        /// Cancel, Escape or window close.
        /// </summary>
        private string ShowInputDialog(string a, string b, string e)
        {
            var f = new Form
            {
                Width = 350,
                Height = 180,
                Text = a,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterScreen,
                MaximizeBox = false,
                MinimizeBox = false,
                BackColor = Color.FromArgb(45, 45, 45),
                TopMost = true
            };
            var l = new Label
            {
                Left = 15,
                Top = 15,
                Width = 300,
                Height = 40,
                Text = b,
                ForeColor = Color.White
            };
            var t = new TextBox
            {
                Left = 15,
                Top = 60,
                Width = 300,
                Text = e,
                BackColor = Color.FromArgb(60, 60, 60),
                ForeColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            var b_ok = new Button
            {
                Text = StringTable.kiq(),
                Left = 155,
                Top = 100,
                Width = 75,
                DialogResult = DialogResult.OK,
                BackColor = Color.FromArgb(76, 175, 80),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            b_ok.FlatAppearance.BorderSize = 0;
            var b_cancel = new Button
            {
                Text = StringTable.mol(),
                Left = 240,
                Top = 100,
                Width = 75,
                DialogResult = DialogResult.Cancel,
                BackColor = Color.FromArgb(80, 80, 80),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            b_cancel.FlatAppearance.BorderSize = 0;
            f.Controls.Add(l);
            f.Controls.Add(t);
            f.Controls.Add(b_ok);
            f.Controls.Add(b_cancel);
            f.AcceptButton = b_ok;
            f.CancelButton = b_cancel;
            // Passing this as the owner keeps the prompt above this topmost form.
            if (f.ShowDialog(this) == DialogResult.OK)
            {
                return t.Text;
            }
            return null;
        }

        private void OnInputKeyDown(object sender, KeyEventArgs a)
        {
            // Enter acts as Send; SuppressKeyPress stops the key from also reaching the text box.
            if (a.KeyCode == Keys.Enter)
            {
                a.SuppressKeyPress = true;
                OnSendClick(sender, a);
            }
        }

        private void OnFormKeyDown(object a, KeyEventArgs b)
        {
            // Escape hides instead of closing, so the loaded list and settings remain for the next
            // show.
            if (b.KeyCode == Keys.Escape)
            {
                Visible = false;
            }
        }

        /// <summary>
        /// Reads one Title per line and drops blank lines. Any read error leaves the list empty,
        /// and LoadItemsAsync then falls back to sorting by Level and Step.
        /// </summary>
        private void LoadOrder()
        {
            try
            {
                if (File.Exists(_orderPath))
                {
                    _savedOrder = File.ReadAllLines(_orderPath).Where((string l) => !string.IsNullOrWhiteSpace(l)).ToList();
                }
            }
            catch
            {
                _savedOrder = new List<string>();
            }
        }

        /// <summary>
        /// Writes the Title of every loaded entry in current order, including entries hidden by the
        /// favorites filter. Write errors are swallowed.
        /// </summary>
        private void SaveOrder()
        {
            try
            {
                string directoryName = Path.GetDirectoryName(_orderPath);
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
                string[] contents = _items.Select((LevelProgress t) => t.Title).ToArray<string>();
                File.WriteAllLines(_orderPath, contents);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each array element must have all nine properties: GetProperty throws when one is
        /// missing, and GetInt32 or GetBoolean throw on the wrong JSON kind. The exception reaches
        /// the caller after _items has already been cleared. A JSON null string is replaced by the
        /// GetString31 default.
        /// </summary>
        public async Task LoadItemsAsync(JsonElement itemsJson, int maxCount, int reserved1, int reserved2)
        {
            _maxCount = maxCount;
            countLabel.Text = StringTable.GetString73() + maxCount;
            _items.Clear();
            foreach (JsonElement jsonElement in itemsJson.EnumerateArray())
            {
                LevelProgress item = new LevelProgress();
                JsonElement jsonElement2 = jsonElement.GetProperty(StringTable.mpv());
                item.Title = jsonElement2.GetString() ?? StringTable.GetString31();
                jsonElement2 = jsonElement.GetProperty(StringTable.khu());
                item.Subtitle = jsonElement2.GetString() ?? StringTable.GetString31();
                jsonElement2 = jsonElement.GetProperty(StringTable.nll());
                item.Caption = jsonElement2.GetString() ?? StringTable.GetString31();
                jsonElement2 = jsonElement.GetProperty(StringTable.LoadString3493());
                item.Footer = jsonElement2.GetString() ?? StringTable.GetString31();
                jsonElement2 = jsonElement.GetProperty(StringTable.lyw());
                item.Level = jsonElement2.GetInt32();
                jsonElement2 = jsonElement.GetProperty(StringTable.LoadString3494());
                item.Step = jsonElement2.GetInt32();
                jsonElement2 = jsonElement.GetProperty(StringTable.lyj());
                item.MaxLevel = jsonElement2.GetInt32();
                jsonElement2 = jsonElement.GetProperty(StringTable.LoadString3495());
                item.Offset = jsonElement2.GetInt32();
                jsonElement2 = jsonElement.GetProperty(StringTable.LoadString3496());
                item.IsEnabled = jsonElement2.GetBoolean();
                _items.Add(item);
            }
            // Titles listed in the saved order come first, in file order. Each title takes the
            // first entry with a matching Title, and the Contains check skips repeats. The
            // remaining entries follow, sorted by Level and then Step. Example: saved [C, A] with
            // A(1,2), B(0,5), C(2,0), D(0,1) gives C, A, D, B.
            if (_savedOrder.Count > 0)
            {
                List<LevelProgress> orderedList = new List<LevelProgress>();
                foreach (string key in _savedOrder)
                {
                    LevelProgress orderedMod = _items.FirstOrDefault((t) => t.Title == key);
                    if (orderedMod != null && !orderedList.Contains(orderedMod))
                    {
                        orderedList.Add(orderedMod);
                    }
                }
                foreach (LevelProgress item2 in from t in _items
                                                orderby t.Level, t.Step
                                                select t)
                {
                    if (!orderedList.Contains(item2))
                    {
                        orderedList.Add(item2);
                    }
                }
                _items = orderedList;
            }
            else
            {
                // With no saved order, entries sort by Level and then Step; OrderBy is stable, so
                // ties keep their JSON order.
                _items = (from t in _items
                          orderby t.Level, t.Step
                          select t).ToList<LevelProgress>();
            }
            await RefreshItemsAsync();
        }

        /// <summary>
        /// Every card is thrown away and rebuilt from _items, honoring the favorites filter.
        /// AddItemPanelAsync contains no await, so each call finishes synchronously and cards are
        /// added in list order; only icon downloads continue afterwards.
        /// </summary>
        private async Task RefreshItemsAsync()
        {
            ClearItemPanels();
            IEnumerable<LevelProgress> modsToBuild = _favoritesOnly ? _items.Where(IsFavorite) : _items;
            foreach (LevelProgress mod in modsToBuild)
            {
                await AddItemPanelAsync(mod);
            }
            UpdateFilterButtons();
        }

        /// <summary>
        /// Highlights whichever filter is active: amber with black bold text for favorites, green
        /// bold for show-all, and grey for the inactive button.
        /// </summary>
        private void UpdateFilterButtons()
        {
            if (_favoritesOnly)
            {
                showAllButton.BackColor = Color.FromArgb(80, 80, 80);
                showAllButton.Font = _normalFont;
                favoritesButton.BackColor = Color.FromArgb(255, 193, 7);
                favoritesButton.Font = _boldFont;
                favoritesButton.ForeColor = Color.Black;
            }
            else
            {
                showAllButton.BackColor = Color.FromArgb(76, 175, 80);
                showAllButton.Font = _boldFont;
                favoritesButton.BackColor = Color.FromArgb(80, 80, 80);
                favoritesButton.Font = _normalFont;
                favoritesButton.ForeColor = Color.White;
            }
        }

        private void ClearItemPanels()
        {
            // The controls are copied to an array first because disposing a child removes it from
            // its parent's collection, which would change the collection during enumeration.
            foreach (Control control in itemsPanel.Controls.Cast<Control>().ToArray())
            {
                control.Dispose();
            }
            itemsPanel.Controls.Clear();
        }

        private async Task AddItemPanelAsync(LevelProgress item)
        {
            // Disabled entries get a darker card, a no-entry cursor, grey text and no left-click
            // action.
            Color bg = item.IsEnabled ? Color.FromArgb(55, 55, 55) : Color.FromArgb(40, 40, 40);
            bool isFavorite = _favorites.Contains(item.Title);
            // Tag holds the entry itself so the drag-drop handler can find the card's position in
            // _items.
            Panel card = new Panel
            {
                Size = new Size(itemsPanel.Width - 30, 60),
                BackColor = bg,
                Margin = new Padding(2),
                Cursor = item.IsEnabled ? Cursors.Hand : Cursors.No,
                Tag = item
            };
            // The star toggles the favorite. It is left out of the hover, click and drag wiring
            // below, so clicking it neither activates the entry nor starts a drag.
            Label favBtn = new Label
            {
                Text = isFavorite ? StringTable.nzj() : StringTable.nzi(),
                Font = _starFont,
                ForeColor = isFavorite ? Color.FromArgb(255, 193, 7) : Color.Gray,
                Location = new Point(card.Width - 30, 18),
                Size = new Size(24, 24),
                BackColor = Color.Transparent,
                Cursor = Cursors.Hand,
                Tag = item.Title
            };
            favBtn.Click += (s, e) => ToggleFavorite(item.Title, favBtn);
            card.Controls.Add(favBtn);
            PictureBox iconPicture = new PictureBox
            {
                SizeMode = PictureBoxSizeMode.Zoom,
                Location = new Point(8, 8),
                Size = new Size(44, 44),
                BackColor = Color.Transparent
            };
            card.Controls.Add(iconPicture);
            string levelText = StringTable.GetString267() + item.DescribeLevel() + StringTable.lve() + item.Step + StringTable.LoadString3488();
            // The alias suffix on the info line is added only when aliasText ends up non-empty
            // after the lookup below.
            string aliasText = StringTable.GetString31();
            if (_aliases.TryGetValue(item.Title, out string alias))
            {
                aliasText = StringTable.LoadString3489() + alias;
            }
            Label nameLabel = new Label
            {
                Text = item.Subtitle + StringTable.GetString265() + levelText,
                Font = _boldFont,
                ForeColor = item.IsEnabled ? Color.White : Color.Gray,
                Location = new Point(60, 6),
                Size = new Size(card.Width - 100, 18),
                BackColor = Color.Transparent
            };
            card.Controls.Add(nameLabel);
            Label descLabel = new Label
            {
                Text = item.Caption,
                Font = _smallFont,
                ForeColor = item.IsEnabled ? Color.LightGray : Color.DarkGray,
                Location = new Point(60, 24),
                Size = new Size(card.Width - 100, 16),
                BackColor = Color.Transparent
            };
            card.Controls.Add(descLabel);
            string infoText = StringTable.LoadString3490() + item.MaxLevel;
            if (!string.IsNullOrEmpty(aliasText))
            {
                infoText = infoText + StringTable.ksm() + aliasText.Trim() + StringTable.GetString182();
            }
            Label versionLabel = new Label
            {
                Text = infoText,
                Font = _smallFont,
                ForeColor = item.IsEnabled ? Color.FromArgb(255, 183, 77) : Color.DarkGray,
                Location = new Point(60, 40),
                Size = new Size(180, 16),
                BackColor = Color.Transparent
            };
            card.Controls.Add(versionLabel);
            // The description is measured wrapped to its label width. Any height above 16 px is
            // added to the description label, moves the info label down and makes the card taller.
            // Example: a measured height of 30 gives a difference of 14, so the label becomes 30
            // high, the info label moves from 40 to 54 and the card grows from 60 to 74.
            int minHeight = 16;
            Size size = TextRenderer.MeasureText(descLabel.Text, descLabel.Font, new Size(descLabel.Width, int.MaxValue), TextFormatFlags.WordBreak);
            int finalHeight = Math.Max(minHeight, size.Height);
            int difference = finalHeight - 16;
            if (difference > 0)
            {
                descLabel.Height = finalHeight;
                versionLabel.Top += difference;
                card.Height += difference;
            }
            // Captured after the disabled/enabled color is chosen, so leaving the card restores
            // the correct shade.
            Color originalColor = card.BackColor;
            card.MouseEnter += delegate (object s, EventArgs e)
            {
                card.BackColor = Color.FromArgb(70, 70, 70);
            };
            card.MouseLeave += delegate (object s, EventArgs e)
            {
                card.BackColor = originalColor;
            };
            // A left button activates only enabled entries. A right button records the entry and
            // opens the menu at the cursor for any entry, including disabled ones.
            card.MouseUp += delegate (object s, MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Left)
                {
                    if (item.IsEnabled)
                    {
                        ActivateItem(item);
                        return;
                    }
                }
                else if (e.Button == MouseButtons.Right)
                {
                    _contextItem = item;
                    _contextMenu.Show(Cursor.Position);
                }
            };
            // The child labels and picture would otherwise take these mouse events themselves, so
            // each one forwards hover and click behavior to the card.
            foreach (object obj in card.Controls)
            {
                Control child = (Control)obj;
                if (child != favBtn)
                {
                    child.MouseEnter += delegate (object s, EventArgs e)
                    {
                        card.BackColor = Color.FromArgb(70, 70, 70);
                    };
                    child.MouseLeave += delegate (object s, EventArgs e)
                    {
                        card.BackColor = originalColor;
                    };
                    child.MouseUp += delegate (object s, MouseEventArgs e)
                    {
                        if (e.Button == MouseButtons.Left)
                        {
                            if (item.IsEnabled)
                            {
                                ActivateItem(item);
                                return;
                            }
                        }
                        else if (e.Button == MouseButtons.Right)
                        {
                            _contextItem = item;
                            _contextMenu.Show(Cursor.Position);
                        }
                    };
                }
            }
            // Every card is both a drag source and a drop target; reordering happens only between
            // cards in itemsPanel.
            card.AllowDrop = true;
            card.MouseDown += (s, e) => OnItemMouseDown(card, e);
            card.MouseMove += (s, e) => OnItemMouseMove(card, e);
            card.DragEnter += OnItemDragEnter;
            card.DragLeave += OnItemDragLeave;
            card.DragOver += OnItemDragOver;
            card.DragDrop += OnItemDragDrop;
            card.GiveFeedback += OnItemGiveFeedback;
            // Children forward press and move so a drag can begin from anywhere on the card except
            // the star.
            foreach (object obj in card.Controls)
            {
                Control child = (Control)obj;
                if (child != favBtn)
                {
                    child.MouseDown += delegate (object s, MouseEventArgs e)
                    {
                        OnItemMouseDown(card, e);
                    };
                    child.MouseMove += delegate (object s, MouseEventArgs e)
                    {
                        OnItemMouseMove(card, e);
                    };
                }
            }
            itemsPanel.Controls.Add(card);
            // The icon key is Footer when it is set and Title otherwise. The load is not awaited,
            // so the card appears at once and the image fills in later.
            string iconUrl = !string.IsNullOrEmpty(item.Footer) ? item.Footer : item.Title;
            _ = LoadImageAsync(iconPicture, iconUrl);
        }

        /// <summary>
        /// The star label is updated in place and the set is saved at once; the card list is not
        /// rebuilt.
        /// </summary>
        private void ToggleFavorite(string a, Label b)
        {
            if (_favorites.Contains(a))
            {
                _favorites.Remove(a);
                b.Text = StringTable.nzi();
                b.ForeColor = Color.Gray;
            }
            else
            {
                _favorites.Add(a);
                b.Text = StringTable.nzj();
                b.ForeColor = Color.FromArgb(255, 193, 7);
            }
            SaveFavorites();
        }

        /// <summary>
        /// Offset selects the activation mode: 1 and 2 open a free-text prompt with different
        /// labels, 3 opens a read-only color box filled from the INI file, and any other value runs
        /// the entry at once with the default argument.
        /// </summary>
        private void ActivateItem(LevelProgress a)
        {
            _activeItem = a;
            _colorMode = false;
            if (a.Offset == 1)
            {
                inputLabel.Text = StringTable.GetString267() + a.Subtitle + StringTable.nzk();
                inputBox.Text = StringTable.GetString31();
                inputBox.ReadOnly = false;
                inputBox.Focus();
                inputPanel.Visible = true;
                return;
            }
            if (a.Offset == 2)
            {
                inputLabel.Text = StringTable.GetString267() + a.Subtitle + StringTable.nzl();
                inputBox.Text = StringTable.GetString31();
                inputBox.ReadOnly = false;
                inputBox.Focus();
                inputPanel.Visible = true;
                return;
            }
            else if (a.Offset == 3)
            {
                _colorMode = true;
                inputLabel.Text = StringTable.GetString267() + a.Subtitle + StringTable.nzm();
                // The stored text is read as three two-digit hex channels. Text shorter than six
                // characters or not valid hex throws, and the box falls back to white with black
                // text. Example: "FF8000" gives 255, 128, 0; the average (383 / 3 = 127) is not
                // above 128, so the text is white.
                string text2 = LoadColor();
                inputBox.Text = text2;
                inputBox.ReadOnly = true;
                try
                {
                    int i = Convert.ToInt32(text2.Substring(0, 2), 16);
                    int j = Convert.ToInt32(text2.Substring(2, 2), 16);
                    int k = Convert.ToInt32(text2.Substring(4, 2), 16);
                    inputBox.BackColor = Color.FromArgb(i, j, k);
                    int l = (i + j + k) / 3;
                    inputBox.ForeColor = (l > 128) ? Color.Black : Color.White;
                }
                catch
                {
                    inputBox.BackColor = Color.White;
                    inputBox.ForeColor = Color.Black;
                }
                inputPanel.Visible = true;
                return;
            }
            else
            {
                RunItem(a.Title, StringTable.GetString31());
                return;
            }
        }

        /// <summary>
        /// In the text modes, the box is focused and its text selected after sending, so the next
        /// value can be typed over it. Color mode skips this because its box is read-only.
        /// </summary>
        private void RunItem(string a, string b)
        {
            GameActions.RunBoardItem(a, b);
            if (!_colorMode)
            {
                inputBox.Focus();
                inputBox.SelectAll();
            }
        }

        /// <summary>
        /// The panel stays open after a send, so the same entry can be sent repeatedly. Empty or
        /// whitespace input shows a message, with the Offset 2 wording or the other wording, and
        /// sends nothing.
        /// </summary>
        private void OnSendClick(object a, EventArgs b)
        {
            if (_activeItem == null)
            {
                return;
            }
            string text = inputBox.Text.Trim();
            if (string.IsNullOrEmpty(text))
            {
                MessageDialog.ShowMessage((_activeItem.Offset == 2) ? StringTable.nzo() : StringTable.nzn(), StringTable.jwj());
                return;
            }
            RunItem(_activeItem.Title, text);
        }

        /// <summary>
        /// Hides the panel, drops the active entry and undoes any color-mode styling.
        /// </summary>
        private void OnCancelClick(object a, EventArgs b)
        {
            inputPanel.Visible = false;
            _activeItem = null;
            ResetInputBox();
        }

        /// <summary>
        /// Restores the box to the colors and editability set in InitializeComponent.
        /// </summary>
        private void ResetInputBox()
        {
            _colorMode = false;
            inputBox.ReadOnly = false;
            inputBox.BackColor = Color.FromArgb(45, 45, 45);
            inputBox.ForeColor = Color.White;
        }

        /// <summary>
        /// Only reacts in color mode. The picker is seeded from the box only when the text is
        /// exactly six characters after stripping '#'. Any parse error is ignored and the picker
        /// keeps its own starting color. Changes preview live through OnPickerColorChanged, and
        /// only OK saves the color to the INI file.
        /// </summary>
        private void OnInputBoxClick(object sender, EventArgs a)
        {
            if (!_colorMode)
            {
                return;
            }
            using (ColorPickerForm picker = new ColorPickerForm())
            {
                try
                {
                    string hex = inputBox.Text.TrimStart('#');
                    if (hex.Length == 6)
                    {
                        int r = Convert.ToInt32(hex.Substring(0, 2), 16);
                        int g = Convert.ToInt32(hex.Substring(2, 2), 16);
                        int b = Convert.ToInt32(hex.Substring(4, 2), 16);
                        picker.SelectedColor = Color.FromArgb(r, g, b);
                    }
                }
                catch
                {
                }
                picker.ColorChanged += OnPickerColorChanged;
                if (picker.ShowDialog(this) == DialogResult.OK)
                {
                    Color color = picker.SelectedColor;
                    string colorText = color.R.ToString(StringTable.mon()) + color.G.ToString(StringTable.mon()) + color.B.ToString(StringTable.mon());
                    inputBox.Text = colorText;
                    inputBox.BackColor = color;
                    int brightness = (color.R + color.G + color.B) / 3;
                    inputBox.ForeColor = brightness > 128 ? Color.Black : Color.White;
                    SaveColor(colorText);
                }
            }
        }

        /// <summary>
        /// A user's close only hides the form and is cancelled, so the instance, its list and its
        /// loaded state survive for the next show. The input panel is reset so it does not reappear
        /// half-filled.
        /// </summary>
        private void OnFormClosing(object a, FormClosingEventArgs b)
        {
            Visible = false;
            inputPanel.Visible = false;
            ResetInputBox();
            b.Cancel = b.CloseReason == CloseReason.UserClosing;
        }

        /// <summary>
        /// The cache is checked first. Otherwise the URL is the asset base plus the key, with the
        /// extension string appended unless the key already ends with it, compared ignoring case.
        /// The download is decoded, recolored and cached, and the decoded original is disposed. The
        /// PictureBox gets the result only if it still exists. Any failure is written to the
        /// console and the box stays empty.
        /// </summary>
        private async Task LoadImageAsync(PictureBox a, string b)
        {
            try
            {
                if (_imageCache.TryGetValue(b, out Image existing))
                {
                    if (!a.IsDisposed)
                    {
                        SetImage(a, existing);
                        return;
                    }
                    return;
                }
                string openUrl;
                if (b.EndsWith(StringTable.GetString247(), StringComparison.OrdinalIgnoreCase))
                {
                    openUrl = GetImageBaseUrl() + b;
                }
                else
                {
                    openUrl = GetImageBaseUrl() + b + StringTable.GetString247();
                }
                byte[] fileBytes = await _httpClient.GetByteArrayAsync(openUrl);
                using (MemoryStream ms = new MemoryStream(fileBytes))
                {
                    Image image = Image.FromStream(ms);
                    // The cast requires a raster image; anything else throws and ends in the catch
                    // below.
                    Bitmap processedBitmap = WhitenDarkPixels((Bitmap)image);
                    image.Dispose();
                    // TryAdd keeps the first bitmap stored under a key if two loads of the same
                    // key finish close together.
                    _imageCache.TryAdd(b, processedBitmap);
                    if (!a.IsDisposed)
                    {
                        SetImage(a, processedBitmap);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.LoadString3491() + b + StringTable.LoadString3492() + ex.Message);
            }
        }

        /// <summary>
        /// Assigns through Invoke when called off the UI thread and the handle exists; otherwise it
        /// assigns directly. A disposed box is skipped.
        /// </summary>
        private static void SetImage(PictureBox a, Image b)
        {
            if (a.IsDisposed)
            {
                return;
            }
            if (a.InvokeRequired && a.IsHandleCreated)
            {
                a.Invoke(() => a.Image = b);
                return;
            }
            a.Image = b;
        }

        /// <summary>
        /// Copies the image into a new 32-bit ARGB bitmap. Any pixel with alpha above zero whose
        /// three color channels are all 50 or less becomes white with its alpha kept; every other
        /// pixel is copied unchanged. In this format each pixel is laid out in memory as B, G, R,
        /// A. Example: (B20, G30, R10, A200) becomes (255, 255, 255, 200), while (B20, G60, R10,
        /// A200) is unchanged. Both bitmaps are locked in the same format and size, so each byte
        /// offset refers to the same pixel in both.
        /// </summary>
        private static unsafe Bitmap WhitenDarkPixels(Bitmap a)
        {
            Bitmap bitmap = new Bitmap(a.Width, a.Height, PixelFormat.Format32bppArgb);
            BitmapData bitmapData = a.LockBits(new Rectangle(0, 0, a.Width, a.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData bitmapData2 = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            byte* ptr = (byte*)(void*)bitmapData.Scan0;
            byte* ptr2 = (byte*)(void*)bitmapData2.Scan0;
            int num = bitmapData.Stride * a.Height;
            for (int i = 0; i < num; i += 4)
            {
                byte b = ptr[i];
                byte b2 = ptr[i + 1];
                byte b3 = ptr[i + 2];
                byte b4 = ptr[i + 3];
                if (b3 <= 50 && b2 <= 50 && b <= 50 && b4 > 0)
                {
                    ptr2[i] = byte.MaxValue;
                    ptr2[i + 1] = byte.MaxValue;
                    ptr2[i + 2] = byte.MaxValue;
                    ptr2[i + 3] = b4;
                }
                else
                {
                    ptr2[i] = b;
                    ptr2[i + 1] = b2;
                    ptr2[i + 2] = b3;
                    ptr2[i + 3] = b4;
                }
            }
            a.UnlockBits(bitmapData);
            bitmap.UnlockBits(bitmapData2);
            return bitmap;
        }

        /// <summary>
        /// Disposes every cached bitmap and empties the cache. A PictureBox still showing one of
        /// these bitmaps would then hold a disposed image, so call this when no cards display them.
        /// </summary>
        public static void ClearImageCache()
        {
            foreach (System.Drawing.Image image in _imageCache.Values)
            {
                if (image != null)
                {
                    image.Dispose();
                }
            }
            _imageCache.Clear();
        }

        /// <summary>
        /// The filter handlers only set the flag and rebuild; UpdateFilterButtons runs at the end
        /// of the rebuild.
        /// </summary>
        private async void OnShowAllClick(object sender, EventArgs a)
        {
            _favoritesOnly = false;
            await RefreshItemsAsync();
        }

        private async void OnShowFavoritesClick(object sender, EventArgs a)
        {
            _favoritesOnly = true;
            await RefreshItemsAsync();
        }

        /// <summary>
        /// Writes one line per alias as key, separator and value; LoadAliases splits on the same
        /// separator. Errors are logged and the in-memory aliases stay as they are.
        /// </summary>
        private void SaveAliases()
        {
            try
            {
                string directoryName = Path.GetDirectoryName(_aliasesPath);
                if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
                string[] contents = _aliases.Select((KeyValuePair<string, string> kvp) => kvp.Key + StringTable.kej() + kvp.Value).ToArray<string>();
                File.WriteAllLines(_aliasesPath, contents);
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.nzp() + ex.Message);
            }
        }

        /// <summary>
        /// Clears first, so a failed or missing file leaves no aliases rather than stale ones.
        /// </summary>
        private void LoadAliases()
        {
            try
            {
                _aliases.Clear();
                if (File.Exists(_aliasesPath))
                {
                    string[] array = File.ReadAllLines(_aliasesPath);
                    for (int i = 0; i < array.Length; i++)
                    {
                        string[] array2 = array[i].Split(new string[]
                        {
                            StringTable.kej()
                        }, StringSplitOptions.None);
                        // A line that does not split on the separator SaveAliases writes into
                        // exactly two non-blank parts is dropped, including values that contain
                        // the separator again. A later line for the same key overwrites an earlier
                        // one.
                        if (array2.Length == 2 && !string.IsNullOrWhiteSpace(array2[0]) && !string.IsNullOrWhiteSpace(array2[1]))
                        {
                            _aliases[array2[0]] = array2[1];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.nzq() + ex.Message);
            }
        }

        /// <summary>
        /// Leading slashes are stripped and the first alias whose value matches ignoring case is
        /// used. The result is the loaded entry with that Title, or null when no alias matches or
        /// no loaded entry has the title.
        /// </summary>
        public LevelProgress FindItemByKey(string a)
        {
            a = a.TrimStart('/');
            foreach (KeyValuePair<string, string> keyValuePair in _aliases)
            {
                if (keyValuePair.Value.Equals(a, StringComparison.OrdinalIgnoreCase))
                {
                    string key0 = keyValuePair.Key;
                    return _items.FirstOrDefault((LevelProgress t) => t.Title == key0);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false when the text lacks the prefix or its first word matches no alias;
        /// otherwise it returns true, even when only a message is shown. Substring(1) drops one
        /// character, and the rest splits once on a space. Example: the prefix followed by "heal 50
        /// " gives the word "heal" and the argument "50".
        /// </summary>
        public bool TryRunCommand(string a)
        {
            if (!a.StartsWith(StringTable.GetString80()))
            {
                return false;
            }
            string[] array = a.Substring(1).Split(new char[]
            {
                ' '
            }, 2);
            string text = array[0];
            string text2 = (array.Length > 1) ? array[1].Trim() : StringTable.GetString31();
            string originalId2 = null;
            foreach (KeyValuePair<string, string> keyValuePair in _aliases)
            {
                if (keyValuePair.Value.Equals(text, StringComparison.OrdinalIgnoreCase))
                {
                    originalId2 = keyValuePair.Key;
                    break;
                }
            }
            if (originalId2 == null)
            {
                return false;
            }
            // When the alias points to a title that is not loaded, the title and argument are sent
            // as they are, with no enabled or Offset checks.
            LevelProgress mod = _items.FirstOrDefault((LevelProgress t) => t.Title == originalId2);
            if (mod != null)
            {
                if (!mod.IsEnabled)
                {
                    string text3 = StringTable.GetString267() + mod.Subtitle + StringTable.nzr();
                    MessageDialog.ShowMessage(text3, StringTable.jwj());
                    return true;
                }
                // Mirrors ActivateItem without the panel: 0 runs with the default argument, 1 and
                // 2 need an argument or show usage text, 3 sends the stored color, and other
                // values pass the argument.
                if (mod.Offset == 0)
                {
                    GameActions.RunBoardItem(mod.Title, StringTable.GetString31());
                }
                else if (mod.Offset == 1 || mod.Offset == 2)
                {
                    if (string.IsNullOrEmpty(text2))
                    {
                        string text4 = StringTable.nzs() + text + StringTable.nzt() + ((mod.Offset == 1) ? StringTable.mng() : StringTable.mkx()) + StringTable.GetString131();
                        MessageDialog.ShowMessage(text4, StringTable.jwj());
                        return true;
                    }
                    GameActions.RunBoardItem(mod.Title, text2);
                }
                else if (mod.Offset == 3)
                {
                    string defaultColor = LoadColor();
                    GameActions.RunBoardItem(mod.Title, defaultColor);
                }
                else
                {
                    GameActions.RunBoardItem(mod.Title, text2);
                }
            }
            else
            {
                GameActions.RunBoardItem(originalId2, text2);
            }
            return true;
        }

        /// <summary>
        /// Writes the whole set in its enumeration order; errors are logged and the set in memory
        /// is kept.
        /// </summary>
        private void SaveFavorites()
        {
            try
            {
                string directoryName = Path.GetDirectoryName(_favoritesPath);
                if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
                File.WriteAllLines(_favoritesPath, _favorites);
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.nzu() + ex.Message);
            }
        }

        /// <summary>
        /// Replaces the set only when the file exists and can be read, dropping blank lines;
        /// otherwise the empty set from field initialization stays.
        /// </summary>
        private void LoadFavorites()
        {
            try
            {
                if (File.Exists(_favoritesPath))
                {
                    string[] array = File.ReadAllLines(_favoritesPath);
                    _favorites = new HashSet<string>(array.Where((string z) => !string.IsNullOrWhiteSpace(z)));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.nzv() + ex.Message);
            }
        }

        private static string GetIniPath()
        {
            return Application.StartupPath + StringTable.GetString330();
        }

        /// <summary>
        /// The section name comes from OverlayForm.ResolveConfigDirectory(), so the stored color is
        /// per configuration directory in the INI file beside the executable.
        /// </summary>
        private void SaveColor(string a)
        {
            WritePrivateProfileString(OverlayForm.ResolveConfigDirectory(), StringTable.nzw(), a, GetIniPath());
        }

        /// <summary>
        /// When the key is absent the default string is returned, and values longer than 254
        /// characters are cut by the 255-character buffer.
        /// </summary>
        private string LoadColor()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(255);
            GetPrivateProfileString(OverlayForm.ResolveConfigDirectory(), StringTable.nzw(), StringTable.nzx(), stringBuilder, 255, GetIniPath());
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Records where the left press began and on which card; OnItemMouseMove measures movement
        /// from this point.
        /// </summary>
        private void OnItemMouseDown(Panel a, MouseEventArgs b)
        {
            if (b.Button == MouseButtons.Left)
            {
                _dragStart = b.Location;
                _dragSource = a;
            }
        }

        private void OnItemMouseMove(Panel a, MouseEventArgs b)
        {
            // A drag starts only after moving more than 10 px on either axis with the left button
            // held on the same card. Example: pressing at (5, 5) and moving to (5, 17) is 12 px,
            // which is enough. DoDragDrop blocks until the drop or cancel, so the lines after it
            // run once the drag ends.
            if (b.Button == MouseButtons.Left && _dragSource == a && (Math.Abs(b.X - _dragStart.X) > 10 || Math.Abs(b.Y - _dragStart.Y) > 10))
            {
                _dragColor = a.BackColor;
                SetPanelOpacity(a, 0.5F);
                Cursor.Current = Cursors.Hand;
                a.DoDragDrop(a, DragDropEffects.Move);
                SetPanelOpacity(a, 1F);
                HideDropIndicator();
                _dragSource = null;
            }
        }

        private void SetPanelOpacity(Panel a, float b)
        {
            // Alpha is truncated, so 0.5 gives 127 and 1.0 gives 255.
            var alpha = (int)(255 * b);
            Color bg = _dragColor;
            a.BackColor = Color.FromArgb(alpha, bg.R, bg.G, bg.B);
        }

        /// <summary>
        /// The card location is converted from itemsPanel coordinates to form coordinates through
        /// screen coordinates. A true b draws the 3 px bar 2 px above the card's top edge; a false
        /// b draws it 1 px below its bottom edge.
        /// </summary>
        private void ShowDropIndicator(Panel a, bool b)
        {
            if (_dropIndicator == null)
            {
                _dropIndicator = new Panel
                {
                    BackColor = Color.FromArgb(100, 181, 246),
                    Height = 3,
                    Width = itemsPanel.Width - 30
                };
                base.Controls.Add(_dropIndicator);
            }
            Point point = itemsPanel.PointToScreen(a.Location);
            point = base.PointToClient(point);
            int top;
            if (b)
            {
                top = point.Y - 2;
            }
            else
            {
                top = point.Y + a.Height + 1;
            }
            _dropIndicator.Location = new Point(point.X, top);
            _dropIndicator.BringToFront();
            _dropIndicator.Visible = true;
        }

        private void HideDropIndicator()
        {
            if (_dropIndicator != null)
            {
                _dropIndicator.Visible = false;
            }
        }

        private void OnItemDragEnter(object a, DragEventArgs b)
        {
            // Only a dragged Panel is accepted, so outside drags show the no-drop effect.
            if (b.Data.GetDataPresent(typeof(Panel)))
            {
                b.Effect = DragDropEffects.Move;
                return;
            }
            b.Effect = DragDropEffects.None;
        }

        private void OnItemDragOver(object a, DragEventArgs b)
        {
            if (b.Data.GetDataPresent(typeof(Panel)))
            {
                Panel panel = a as Panel;
                if (panel != null && panel != _dragSource)
                {
                    b.Effect = DragDropEffects.Move;
                    // When the source sits below the target (higher index), the bar is drawn above
                    // the target, otherwise below; this matches where SetChildIndex places the
                    // source on drop.
                    int num = itemsPanel.Controls.IndexOf(_dragSource);
                    int num2 = itemsPanel.Controls.IndexOf(panel);
                    bool b2 = num > num2;
                    ShowDropIndicator(panel, b2);
                }
            }
        }

        private void OnItemDragLeave(object a, EventArgs b)
        {
            HideDropIndicator();
        }

        /// <summary>
        /// The source card takes the target's index in itemsPanel, and the entry moves the same way
        /// in _items; the two indices are found separately because the favorites filter can hide
        /// entries. Example: [A, B, C, D] with A dropped on C gives from 0 and to 2, so removing
        /// and reinserting yields [B, C, A, D]; D dropped on B yields [A, D, B, C]. The new order
        /// is then saved.
        /// </summary>
        private void OnItemDragDrop(object a, DragEventArgs b)
        {
            HideDropIndicator();
            Panel panel = a as Panel;
            if (panel != null)
            {
                Panel panel2 = b.Data.GetData(typeof(Panel)) as Panel;
                if (panel2 != null)
                {
                    if (panel2 == panel)
                    {
                        return;
                    }
                    int num = itemsPanel.Controls.IndexOf(panel2);
                    int num2 = itemsPanel.Controls.IndexOf(panel);
                    if (num < 0 || num2 < 0)
                    {
                        return;
                    }
                    itemsPanel.Controls.SetChildIndex(panel2, num2);
                    int fromIndex = _items.IndexOf(panel2.Tag as LevelProgress);
                    int toIndex = _items.IndexOf(panel.Tag as LevelProgress);
                    if (fromIndex >= 0 && toIndex >= 0)
                    {
                        LevelProgress item = _items[fromIndex];
                        _items.RemoveAt(fromIndex);
                        _items.Insert(toIndex, item);
                    }
                    SaveOrder();
                }
            }
            _dragSource = null;
        }

        private void OnItemGiveFeedback(object a, GiveFeedbackEventArgs b)
        {
            // Turning off the default cursors keeps the hand cursor for the whole drag instead of
            // the system move cursor.
            b.UseDefaultCursors = false;
            Cursor.Current = Cursors.Hand;
        }

        /// <summary>
        /// Disposes the component container when present before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool a)
        {
            if (a && components != null)
            {
                components.Dispose();
            }
            base.Dispose(a);
        }

        /// <summary>
        /// Builds the fixed 320 x 420 layout. Docked controls are laid out from the last added to
        /// the first, so the zero-height hidden header, the bottom input panel and the top filter
        /// bar are placed before itemsPanel, which was added first and fills the remaining space.
        /// </summary>
        private void InitializeComponent()
        {
            headerPanel = new Panel();
            titleLabel = new Label();
            countLabel = new Label();
            filterPanel = new Panel();
            showAllButton = new Button();
            favoritesButton = new Button();
            itemsPanel = new DoubleBufferedFlowPanel();
            inputPanel = new Panel();
            inputLabel = new Label();
            inputBox = new TextBox();
            sendButton = new Button();
            cancelButton = new Button();
            headerPanel.SuspendLayout();
            filterPanel.SuspendLayout();
            inputPanel.SuspendLayout();
            SuspendLayout();
            headerPanel.BackColor = Color.FromArgb(37, 37, 37);
            headerPanel.Dock = DockStyle.Top;
            headerPanel.Location = new Point(0, 0);
            headerPanel.Name = StringTable.leq();
            headerPanel.Size = new Size(320, 0);
            headerPanel.Visible = false;
            headerPanel.TabIndex = 0;
            titleLabel.AutoSize = true;
            titleLabel.Font = new Font(StringTable.GetString101(), 11F, FontStyle.Bold);
            titleLabel.ForeColor = Color.White;
            titleLabel.Location = new Point(12, 10);
            titleLabel.Name = StringTable.les();
            titleLabel.Size = new Size(37, 20);
            titleLabel.TabIndex = 0;
            titleLabel.Text = StringTable.jyd();
            countLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            countLabel.AutoSize = true;
            countLabel.Font = new Font(StringTable.GetString101(), 9F);
            countLabel.ForeColor = Color.LightGreen;
            countLabel.Location = new Point(225, 9);
            countLabel.Name = StringTable.nzy();
            countLabel.Size = new Size(75, 15);
            countLabel.TabIndex = 1;
            countLabel.Text = StringTable.nzz();
            filterPanel.BackColor = Color.FromArgb(45, 45, 45);
            filterPanel.Controls.Add(showAllButton);
            filterPanel.Controls.Add(favoritesButton);
            filterPanel.Controls.Add(countLabel);
            filterPanel.Dock = DockStyle.Top;
            filterPanel.Location = new Point(0, 0);
            filterPanel.Name = StringTable.oaa();
            filterPanel.Size = new Size(320, 32);
            filterPanel.TabIndex = 3;
            showAllButton.BackColor = Color.FromArgb(76, 175, 80);
            showAllButton.FlatAppearance.BorderSize = 0;
            showAllButton.FlatStyle = FlatStyle.Flat;
            showAllButton.Font = new Font(StringTable.GetString101(), 9F, FontStyle.Bold);
            showAllButton.ForeColor = Color.White;
            showAllButton.Location = new Point(10, 4);
            showAllButton.Name = StringTable.oab();
            showAllButton.Size = new Size(80, 24);
            showAllButton.TabIndex = 0;
            showAllButton.Text = StringTable.oac();
            showAllButton.UseVisualStyleBackColor = false;
            showAllButton.Click += new EventHandler(OnShowAllClick);
            favoritesButton.BackColor = Color.FromArgb(80, 80, 80);
            favoritesButton.FlatAppearance.BorderSize = 0;
            favoritesButton.FlatStyle = FlatStyle.Flat;
            favoritesButton.Font = new Font(StringTable.GetString101(), 9F);
            favoritesButton.ForeColor = Color.White;
            favoritesButton.Location = new Point(100, 4);
            favoritesButton.Name = StringTable.oad();
            favoritesButton.Size = new Size(80, 24);
            favoritesButton.TabIndex = 1;
            favoritesButton.Text = StringTable.oae();
            favoritesButton.UseVisualStyleBackColor = false;
            favoritesButton.Click += new EventHandler(OnShowFavoritesClick);
            itemsPanel.AutoScroll = true;
            itemsPanel.BackColor = Color.FromArgb(37, 37, 37);
            itemsPanel.Dock = DockStyle.Fill;
            itemsPanel.FlowDirection = FlowDirection.TopDown;
            itemsPanel.Location = new Point(0, 72);
            itemsPanel.Name = StringTable.oaf();
            itemsPanel.Padding = new Padding(5);
            itemsPanel.Size = new Size(320, 278);
            itemsPanel.TabIndex = 1;
            itemsPanel.WrapContents = false;
            inputPanel.BackColor = Color.FromArgb(60, 60, 60);
            inputPanel.Controls.Add(inputLabel);
            inputPanel.Controls.Add(inputBox);
            inputPanel.Controls.Add(sendButton);
            inputPanel.Controls.Add(cancelButton);
            inputPanel.Dock = DockStyle.Bottom;
            inputPanel.Location = new Point(0, 350);
            inputPanel.Name = StringTable.oag();
            inputPanel.Size = new Size(320, 70);
            inputPanel.TabIndex = 2;
            inputPanel.Visible = false;
            inputLabel.AutoSize = true;
            inputLabel.Font = new Font(StringTable.GetString101(), 9F);
            inputLabel.ForeColor = Color.White;
            inputLabel.Location = new Point(12, 10);
            inputLabel.Name = StringTable.oah();
            inputLabel.Size = new Size(150, 15);
            inputLabel.TabIndex = 0;
            inputLabel.Text = StringTable.oai();
            inputBox.BackColor = Color.FromArgb(45, 45, 45);
            inputBox.BorderStyle = BorderStyle.FixedSingle;
            inputBox.Font = new Font(StringTable.GetString101(), 10F);
            inputBox.ForeColor = Color.White;
            inputBox.Location = new Point(12, 30);
            inputBox.Name = StringTable.oaj();
            inputBox.Size = new Size(150, 25);
            inputBox.TabIndex = 1;
            sendButton.BackColor = Color.FromArgb(76, 175, 80);
            sendButton.FlatAppearance.BorderSize = 0;
            sendButton.FlatStyle = FlatStyle.Flat;
            sendButton.Font = new Font(StringTable.GetString101(), 9F, FontStyle.Bold);
            sendButton.ForeColor = Color.White;
            sendButton.Location = new Point(170, 28);
            sendButton.Name = StringTable.oak();
            sendButton.Size = new Size(60, 28);
            sendButton.TabIndex = 2;
            sendButton.Text = StringTable.oal();
            sendButton.UseVisualStyleBackColor = false;
            sendButton.Click += new EventHandler(OnSendClick);
            cancelButton.BackColor = Color.FromArgb(100, 100, 100);
            cancelButton.FlatAppearance.BorderSize = 0;
            cancelButton.FlatStyle = FlatStyle.Flat;
            cancelButton.Font = new Font(StringTable.GetString101(), 9F);
            cancelButton.ForeColor = Color.White;
            cancelButton.Location = new Point(240, 28);
            cancelButton.Name = StringTable.mrw();
            cancelButton.Size = new Size(60, 28);
            cancelButton.TabIndex = 3;
            cancelButton.Text = StringTable.mol();
            cancelButton.UseVisualStyleBackColor = false;
            cancelButton.Click += new EventHandler(OnCancelClick);
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(37, 37, 37);
            base.ClientSize = new Size(320, 420);
            base.Controls.Add(itemsPanel);
            base.Controls.Add(filterPanel);
            base.Controls.Add(inputPanel);
            base.Controls.Add(headerPanel);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = StringTable.oam();
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = StringTable.jyd();
            base.TopMost = true;
            FormClosing += new FormClosingEventHandler(OnFormClosing);
            headerPanel.ResumeLayout(false);
            headerPanel.PerformLayout();
            filterPanel.ResumeLayout(false);
            inputPanel.ResumeLayout(false);
            inputPanel.PerformLayout();
            ResumeLayout(false);
        }

    }
}
