/*
 * Sets up the main overlay window and holds its state. The fields cover render caches, chat spans,
 * the shared game-object maps, and settings flags that other windows read. The constructor loads
 * the window icon, the DirectWrite and WIC factories, and every image set, then publishes the form
 * through Instance(). LoadSettings reads the INI file into buffers and static flags, then applies
 * the theme, fonts, word lists and opacity, in that order. Chat text flows from AppendLine,
 * WriteText or AppendMessage into AppendColoredText, which colours chatLog and, when logging is
 * on, fills logBuffer for FlushLogBuffer. ToggleOverlay opens or closes a PopupForm whose
 * callbacks feed commands and keys back into this form.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Microsoft.Win32;
using NAudio.Wave;
using Vortice.Direct2D1;
using Vortice.DirectWrite;
using Vortice.DXGI;
using Vortice.WIC;
using Rectangle = System.Drawing.Rectangle;
namespace Overlay;

public partial class OverlayForm : Form
{
    private System.Collections.Generic.List<NAudio.Wave.IWavePlayer> activePlayers = new();
    private readonly System.Threading.Lock playersLock = new();
    public NAudio.Wave.WaveOutEvent AudioOutput = new();
    private float volumeScale = 1f;
    public string StatusText = StringTable.GetString31();
    public DateTime LastUpdateTime = DateTime.MinValue;

    /// <summary>
    /// Pre-sized for 24 entries, so the first two dozen sprites queued need no list growth.
    /// </summary>
    private readonly List<(ID2D1Bitmap bmp, SpriteData geo, SpriteSource brush)> spriteQueue = new(24);
    private readonly Dictionary<CacheKey, CacheEntry> cacheEntries = new();
    /// <summary>
    /// LRUで削除するための順序リスト
    /// </summary>
    private readonly LinkedList<CacheKey> cacheOrder = new();
    /// <summary>
    /// Keyed by string, each value keeps its source string with an x and y size.
    /// </summary>
    private readonly Dictionary<string, (string orig, float x, float y)> TextSizeCache = new();
    private readonly Dictionary<string, float> WidthCache = new();
    private readonly Dictionary<string, ID2D1BitmapRenderTarget> bitmapCache = new();

    private readonly Dictionary<long, (string orig, ID2D1Bitmap bmp, int origW, int origH)> bitmapRecords = new();
    /// <summary>
    /// A ConcurrentDictionary keyed by a long id, so adds and removes from several threads need no
    /// outside lock.
    /// </summary>
    private readonly ConcurrentDictionary<long, (string origName, long trackId)> pendingMessages = new();

    private readonly Dictionary<string, float> fontSizes = new();

    /// <summary>
    /// Volatile, so a write from one thread is visible to reads on other threads without taking a
    /// lock.
    /// </summary>
    private volatile string activeProfile = StringTable.GetString31();

    private float maxWidth = 200f;

    /// <summary>
    /// Starts at Environment.TickCount64 when the form is built; the value is milliseconds since
    /// system start and, being 64-bit, does not wrap around like TickCount.
    /// </summary>
    private long FrameStartTick = Environment.TickCount64;
    private readonly object bitmapLock = new();

    private readonly List<DrawCommand> drawCommands = new();

    private bool isActive = true;

    /// <summary>
    /// Uses an ordinal comparer, so keys match only when their characters are identical, with no
    /// culture or case folding.
    /// </summary>
    private readonly ConcurrentDictionary<string, IDWriteTextLayout> textLayouts = new(StringComparer.Ordinal);

    private readonly ConcurrentQueue<ID2D1Bitmap> bitmapQueue = new();
    public List<string> Lines = new();
    public List<string> Messages = new();
    public List<uint[]> PixelRows = new();
    public HashSet<string> Names = new();
    /// <summary>
    /// Starts as an empty ordinal SearchValues set; LoadWordLists swaps in the keyword list.
    /// </summary>
    public SearchValues<string> KeywordSearch = SearchValues.Create(Array.Empty<string>(), StringComparison.Ordinal);
    public string MapName = StringTable.GetString31();
    public string SubtitleText = StringTable.GetString31();
    public string CurrentProfile = StringTable.GetString31();
    public string FooterText = StringTable.GetString31();
    public string HintText = StringTable.GetString31();
    public string LabelText = StringTable.GetString31();
    public string NoticeText = StringTable.GetString31();
    public bool DisableCache = false;
    public string FontFamily = StringTable.GetString101();

    private float fadeAmount = 1f;

    /// <summary>
    /// Both click coordinates start at -100000, far outside any point on the window.
    /// </summary>
    private int lastClickX = -100000;

    private int lastClickY = -100000;

    public string ProfileName = StringTable.GetString31();

    public int MaxLines = 10;
    public int Intensity = 100;

    public float Intensity2 = 1f;

    /// <summary>
    /// Checked once, while the form's fields are initialised: true when the current-user registry
    /// subkey named by GetString261() exists. The opened key itself is not kept.
    /// </summary>
    public bool IsRegistryInstalled = Registry.CurrentUser.OpenSubKey(StringTable.GetString261()) != null;

    /// <summary>
    /// Pre-sized for 500 sprites.
    /// </summary>
    private List<Sprite> activeItems = new List<Sprite>(500);

    private readonly Dictionary<string, DateTime> lastSeen = new();

    private readonly Stopwatch frameTimer = new();

    private int sceneMode = -1;

    private int lastIntensityPercent = -1;

    private Random random = new();

    public Dictionary<string, AudioBank> PrimaryImages = new();

    public Dictionary<string, AudioBank> SecondaryImages = new();

    private Dictionary<string, CachedBitmap> cachedBitmaps = new();

    private List<EffectSource> effects = new();

    private uint animationPhase = 1;

    private int frameCount = 1;

    private readonly HashSet<long> HiddenHandles = new();

    private readonly HashSet<long> BotHandles = new();
    private readonly StringBuilder textBuffer = new(256);

    /// <summary>
    /// A count of one with a maximum of one, so at most one holder can be inside at a time.
    /// </summary>
    private readonly SemaphoreSlim renderGate = new(1, 1);

    /// <summary>
    /// Twelve 255-character buffers that LoadSettings fills; their capacity matches the 255 size
    /// passed to GetPrivateProfileString, so longer INI values come back truncated.
    /// </summary>
    public StringBuilder SettingBuffer1 = new(255);
    public StringBuilder SettingBuffer2 = new(255);
    public StringBuilder SettingBuffer3 = new(255);
    public StringBuilder SettingBuffer4 = new(255);
    public StringBuilder SettingBuffer5 = new(255);
    public StringBuilder SettingBuffer6 = new(255);
    public StringBuilder SettingBuffer7 = new(255);
    public StringBuilder SettingBuffer8 = new(255);
    public StringBuilder SettingBuffer9 = new(255);
    public StringBuilder SettingBuffer10 = new(255);
    public StringBuilder SettingBuffer11 = new(255);
    public StringBuilder SettingBuffer12 = new(255);

    private readonly Dictionary<(string charaId, int motion, int face), Bitmap> scaledBitmaps = new();
    private Dictionary<Control, Point> controlPositions = new();
    private Dictionary<Control, System.Windows.Forms.Timer> controlTimers = new();
    private Dictionary<Control, int> controlIndices = new();

    private DateTime lastRedrawTime = DateTime.MinValue;

    /// <summary>
    /// Ten thousand rows of two ints, plus a 10000-int buffer, both allocated with the form.
    /// </summary>
    private int[,] sampleGrid = new int[10000, 2];
    private int[] sampleBuffer = new int[10000];
    private readonly Lock stateLock = new();
    public bool IsActive = true;

    private string configPath = StringTable.GetString31();
    private uint updateInterval = 10;

    private string TileLabel = StringTable.GetString31();
    private BitmapCache<string> bitmapCache2 = new(200);
    private readonly object cacheLock = new();
    private nint pendingHandle = nint.Zero;
    private int[] defaultColor = new int[] { 255, 255, 255 };
    /// <summary>
    /// Each of these three 1000 × 1000 uint arrays holds 1,000,000 four-byte cells, about 4 MB
    /// apiece, so about 12 MB is allocated when the form is created.
    /// </summary>
    private uint[,] collisionMap = new uint[1000, 1000];
    private uint[,] TileGrid = new uint[1000, 1000];
    private uint[,] maskBuffer = new uint[1000, 1000];
    private Dictionary<int, string> indexNames = new();

    private TextEngine textEngine = new();

    private readonly List<LogEntry> textItems = new();

    private string layoutName = StringTable.GetString31();

    /// <summary>
    /// Keyed by a double, so two keys match only when their values are exactly equal.
    /// </summary>
    private ConcurrentDictionary<double, BitmapCache<BatchEntry>> entityCache = new();
    private BitmapCache<BatchEntry> glyphPool = new(8000);
    private Dictionary<string, SpriteSheet2> bitmapSources = new();
    private BitmapCache<SpriteItem> spritePool = new(3000);
    private Dictionary<string, SpriteSheet2> textureSources = new();
    private Dictionary<string, SpriteSheet2> fontSources = new();
    private Dictionary<string, SpriteSheet2> imageSources = new();

    private readonly Dictionary<string, uint> colorCodes = new();
    private readonly Dictionary<string, SpriteData> fontFaces = new();

    private Dictionary<BitmapKey2, ID2D1Bitmap> bitmapCache3 = new();
    private Dictionary<string, SpriteSheet2> soundSources = new();

    private int columnCount = 2;

    private int rowCount = 1;

    private float alpha = 1f;
    private Dictionary<BitmapKey, ID2D1Bitmap> scaledBitmapCache = new();
    private Dictionary<string, ID2D1Bitmap> bitmapsByKey = new();
    private readonly List<Quavarex.GameObject> ChatEntries = new(64);
    private readonly List<Quavarex.GameObject> TypingEntries = new(64);

    private Dictionary<string, PixelImage> animations = new();
    private Dictionary<string, ID2D1Bitmap> iconBitmaps = new();
    private readonly Dictionary<string, int> hitCounts = new();
    private readonly HashSet<string> visitedKeys = new();
    private uint cachedHoverX = uint.MaxValue;
    private uint cachedHoverY = uint.MaxValue;
    private float cachedScale = -1f;

    private readonly Stopwatch drawStopwatch = new();
    private readonly Dictionary<string, double> durations = new();

    /// <summary>
    /// The main window, set by the constructor; every other window reaches it through Instance().
    /// </summary>
    private static OverlayForm Current;
    /// <summary>
    /// Returns null until the constructor has run far enough to set Current.
    /// </summary>
    public static OverlayForm Instance() => Current;

    /// <summary>
    /// Objects on the current map by number. The render thread enumerates it while server messages
    /// change it, hence the concurrent dictionary.
    /// </summary>
    private static readonly ConcurrentDictionary<long, Quavarex.GameObject> gameObjects = new();
    /// <summary>
    /// Hands out the live dictionary rather than a copy, so callers add and remove objects in the
    /// shared map directly.
    /// </summary>
    public static ConcurrentDictionary<long, Quavarex.GameObject> GameObjectMap() => gameObjects;
    /// <summary>
    /// These tables are static, so every OverlayForm instance and every other window share the same
    /// collections.
    /// </summary>
    public static Dictionary<long, Quavarex.GameItem> GameItems = new();
    public static ConcurrentDictionary<long, Quavarex.GameItem> GameItemIndex = new();
    public static Dictionary<long, Quavarex.GameSaleItem> GameSaleItems = new();
    private static readonly Dictionary<string, Quavarex.GameItem> itemDbByName = new();
    private static readonly Dictionary<string, Quavarex.GameItem> itemDbByCode = new();
    /// <summary>
    /// Both accessors return the live lookup tables, one keyed by item name and one by code.
    /// </summary>
    public static Dictionary<string, Quavarex.GameItem> ItemDbByName() => itemDbByName;
    public static Dictionary<string, Quavarex.GameItem> ItemDbByCode() => itemDbByCode;
    public static List<Quavarex.UserJobList> UserJobLists = new();
    /// <summary>Messages already logged once; Add returns false for a repeat.</summary>
    public static HashSet<string> LoggedErrors = new();
    public long playerId;

    /// <summary>
    /// The eight fixed image sets, each loaded once in the constructor.
    /// </summary>
    private AudioBank imageSet1;
    private AudioBank imageSet2;
    private AudioBank imageSet3;
    private AudioBank imageSet4;
    private AudioBank imageSet5;
    private AudioBank imageSet6;
    private AudioBank imageSet7;
    private AudioBank imageSet8;

    // Settings read by LoadSettings and set by the settings windows.
    private static readonly StringBuilder configBuffer = new(255);
    /// <summary>
    /// Read once, when the type is first used, from StringTable.DefaultConfigSection().
    /// </summary>
    private static readonly string defaultConfigSection = StringTable.DefaultConfigSection();
    /// <summary>
    /// When set to a non-empty value, ResolveConfigDirectory returns it without reading the INI
    /// file.
    /// </summary>
    public static string configSectionOverride;
    /// <summary>
    /// Ranges from 0.2 to 1.0 once LoadSettings has parsed a percentage; ApplyOpacityToForms copies
    /// it onto the other windows.
    /// </summary>
    public static double formOpacity = 1.0;
    /// <summary>
    /// Starts at 10; LoadSettings writes it through the chatFontSize alias, clamped to 8–22.
    /// </summary>
    public static int BannerFontSize = 10;
    public static bool settingFlag1;
    public static bool turboMode;
    public static bool reopenAfterEnd;
    public static bool IsSuppressed;
    public static bool AutoStart;
    public static bool ShowTray;
    public static bool ShowHints;
    public static bool AudioMuteOption;
    public static bool ShowAllChats;
    public static bool HighlightTracked;
    public static bool HighlightBots;
    public static bool Notifications;
    public static bool Logging;
    public static bool AudioEnabled;
    public static bool SpeakOnSelect;
    public static bool ShowProgress;
    public static bool EchoKeys;
    public static bool PauseOnFocus;
    public bool extraOptionEnabled;

    // Other names that the code gives the fields above and a few others of this window
    // (LoadSettings, the board's mouse handling, the message handlers); each stands for the field
    // it returns.
    private static bool settingFlag2 { get => reopenAfterEnd; set => reopenAfterEnd = value; }
    private static bool settingFlag3 { get => AutoStart; set => AutoStart = value; }
    private static bool settingFlag4 { get => ShowTray; set => ShowTray = value; }
    private static bool settingFlag5 { get => ShowHints; set => ShowHints = value; }
    private static bool settingFlag6 { get => AudioMuteOption; set => AudioMuteOption = value; }
    private static bool settingFlag7 { get => Notifications; set => Notifications = value; }
    private static bool settingFlag8 { get => Logging; set => Logging = value; }
    private static bool settingFlag9 { get => AudioEnabled; set => AudioEnabled = value; }
    private static bool settingFlag10 { get => SpeakOnSelect; set => SpeakOnSelect = value; }
    private static bool settingFlag11 { get => ShowProgress; set => ShowProgress = value; }
    private static bool settingFlag12 { get => EchoKeys; set => EchoKeys = value; }
    private static bool settingFlag13 { get => PauseOnFocus; set => PauseOnFocus = value; }
    private static int chatFontSize { get => BannerFontSize; set => BannerFontSize = value; }
    /// <summary>
    /// Lets other classes in the assembly reach the chat RichTextBox without exposing the field.
    /// </summary>
    internal System.Windows.Forms.RichTextBox ChatBox => chatLog;
    private BitmapRenderer BitmapTools => bitmapRenderer;
    /// <summary>
    /// Both offset names read pixelOffsetY and have no setter.
    /// </summary>
    private int boardOffsetY => pixelOffsetY;
    private int offsetY => pixelOffsetY;
    private int mouseX => boardMouseX;
    private int mouseY => boardMouseY;
    /// <summary>
    /// Both hover names have setters that write straight through, so assigning either one changes
    /// the underlying field.
    /// </summary>
    private long hoveredCharacterHandle { get => hoveredObjectId; set => hoveredObjectId = value; }
    private long hoveredItemHandle { get => contextTargetId; set => contextTargetId = value; }
    private bool isTimingActive => effectActive;

    // Screen and game state that the server messages set and the other windows read.
    public bool isPaused;
    public bool isScoring;
    public int scrollOffset;
    public bool showHints;
    public bool AltMode;
    public bool NoticeVisible;
    public bool IsPlaying;
    public bool IsLocked;
    public long MapValue;
    public long ScoreValue;
    public string SongTitle = StringTable.GetString31();
    public static bool IsFullscreen;
    public static bool StackChat;
    public static bool WorkStarted;
    public static bool MapSelectEnabled;
    public static bool brm;
    public static bool RightClickPanelMove;
    public static bool RightClickDeckMove;
    /// <summary>The inventory slot picked up by a first right click, and its source id.</summary>
    public static ItemSlot PickedSlot;
    public static int PickedSourceId;
    public static Dialogs.MergeQuantityDialog MergeDialog;

    /// <summary>Chat from players farther than GetCellCount() tiles is dropped unless all chats are shown.</summary>
    public bool LimitChatRange => !ShowAllChats;

    /// <summary>How far chat reaches, in tiles: half the view, the wider way.</summary>
    public int GetCellCount() => Math.Max(GetHalfColumnCount(), GetHalfRowCount());

    // The player's record, shown by the status window.
    public int playerLevel;
    public int comboCount;
    public int matchCount;
    public int winStreak;
    public int maxWinStreak;

    /// <summary>The control that tweens started by server messages run on.</summary>
    public Control AnimationOwner => this;

    /// <summary>
    /// When true, AppendLine drops everything, and WriteText passes only text marked as ownMessage.
    /// </summary>
    private bool hideOwnMessages;
    /// <summary>
    /// Non-null while the popup is open; ToggleOverlay and DisableBlockControl set it back to null.
    /// </summary>
    private PopupForm popup;
    /// <summary>
    /// The drag flag and its start tick are always reset together when the popup closes.
    /// </summary>
    private bool isDragging;
    private long dragStartTicks;

    public OverlayForm()
    {
        // Runs first, so chatLog, canvas and inputBox exist before the lines below use them.
        InitializeComponent();
        WindowDarkMode.ApplyDarkMode(this);
        try
        {
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            // Picks the first embedded resource whose name ends with icon.ico. The default
            // String.EndsWith overload compares using the current culture.
            var resName = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("icon.ico"));
            if (resName != null)
            {
                // The resource stream is disposed when this block ends.
                using var s = asm.GetManifestResourceStream(resName);
                if (s != null) this.Icon = new Icon(s);
            }
            else
            {
                // With no embedded icon, takes the icon Windows associates with the running
                // executable.
                this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            }
        }
        catch
        {
            // ignore icon errors
        }
        // Hooks ReleaseOnExit to process shutdown. Each constructed form adds its own handler.
        try { AppDomain.CurrentDomain.ProcessExit += (s, e) => { ReleaseOnExit(); }; } catch { }

        // UserPaint with AllPaintingInWmPaint makes the form paint itself and skip the separate
        // background erase. OptimizedDoubleBuffer draws through an off-screen buffer to cut
        // flicker. UpdateStyles applies the new style bits to the window.
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
        UpdateStyles();
        BackColor = Color.Black;
        canvas.BackColor = Color.Black;
        // The factories are created only when still null, so a second form reuses the ones that
        // already exist. FactoryType.Shared asks DirectWrite for a factory whose font data is
        // shared within the process.
        if (dwriteFactory == null)
        {
            dwriteFactory = DWrite.DWriteCreateFactory<IDWriteFactory>(FactoryType.Shared);
        }
        if (wicFactory == null)
        {
            wicFactory = new IWICImagingFactory();
        }

        // On .NET Core only a few encodings are built in; registering this provider makes the
        // legacy Windows code pages available to Encoding.GetEncoding.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // Current is set before the image sets load, so any code that calls Instance() during
        // loading already sees this form.
        Current = this;

        // All image sets load synchronously here, so the window is not ready until every set has
        // been read.
        imageSet1 = ResourceLoader.LoadImageSetVerbose(StringTable.GetString272());
        imageSet2 = ResourceLoader.LoadImageSetVerbose(StringTable.GetString273());
        imageSet3 = ResourceLoader.LoadImageSetVerbose(StringTable.GetString274());
        imageSet4 = ResourceLoader.LoadImageSetVerbose(StringTable.GetString275());
        imageSet5 = ResourceLoader.LoadImageSetVerbose(StringTable.GetString276());
        imageSet6 = ResourceLoader.LoadImageSetVerbose(StringTable.GetString277());
        imageSet7 = ResourceLoader.LoadImageSetVerbose(StringTable.GetString278());
        imageSet8 = ResourceLoader.LoadImageSetVerbose(StringTable.GetString279());

        // The dictionary indexer adds a missing key or overwrites an existing one, and never
        // throws on a repeated key.
        PrimaryImages[StringTable.GetString280()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString281());
        PrimaryImages[StringTable.GetString59()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString282());
        PrimaryImages[StringTable.GetString60()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString283());
        PrimaryImages[StringTable.GetString62()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString284());
        PrimaryImages[StringTable.GetString68()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString285());
        PrimaryImages[StringTable.GetString58()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString286());
        PrimaryImages[StringTable.GetString64()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString287());
        PrimaryImages[StringTable.GetString61()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString288());
        PrimaryImages[StringTable.GetString289()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString290());
        PrimaryImages[StringTable.GetString69()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString291());
        PrimaryImages[StringTable.GetString292()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString293());
        PrimaryImages[StringTable.GetString65()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString294());
        PrimaryImages[StringTable.GetString295()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString296());
        PrimaryImages[StringTable.GetString297()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString298());
        PrimaryImages[StringTable.GetString63()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString299());
        PrimaryImages[StringTable.GetString106()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString300());
        PrimaryImages[StringTable.GetString66()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString301());
        PrimaryImages[StringTable.GetString67()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString302());
        PrimaryImages[StringTable.GetString303()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString304());
        PrimaryImages[StringTable.GetString303()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString304());
        PrimaryImages[StringTable.GetString91()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString305());
        PrimaryImages[StringTable.GetString306()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString307());

        // Uses the same keys as PrimaryImages except GetString303(), each pointing at a different
        // source.
        SecondaryImages[StringTable.GetString280()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString308());
        SecondaryImages[StringTable.GetString59()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString309());
        SecondaryImages[StringTable.GetString60()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString310());
        SecondaryImages[StringTable.GetString62()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString311());
        SecondaryImages[StringTable.GetString68()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString312());
        SecondaryImages[StringTable.GetString58()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString313());
        SecondaryImages[StringTable.GetString64()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString314());
        SecondaryImages[StringTable.GetString61()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString315());
        SecondaryImages[StringTable.GetString289()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString316());
        SecondaryImages[StringTable.GetString69()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString317());
        SecondaryImages[StringTable.GetString292()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString318());
        SecondaryImages[StringTable.GetString65()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString319());
        SecondaryImages[StringTable.GetString295()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString320());
        SecondaryImages[StringTable.GetString297()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString321());
        SecondaryImages[StringTable.GetString63()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString322());
        SecondaryImages[StringTable.GetString106()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString323());
        SecondaryImages[StringTable.GetString66()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString324());
        SecondaryImages[StringTable.GetString67()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString325());
        SecondaryImages[StringTable.GetString91()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString326());
        SecondaryImages[StringTable.GetString306()] = ResourceLoader.LoadImageSetVerbose(StringTable.GetString327());
    }

    /// <summary>
    /// Runs a GrayscaleFilter over 32-bit pixels, one row per parallel task. Note the parameter
    /// order is blue, green, red. It returns null for empty data, a non-positive size, or a buffer
    /// shorter than width × height × 4 bytes. For example, a 100 × 50 image needs at least 20000
    /// bytes.
    /// </summary>
    private byte[] SwizzlePixels(byte[] pixels, int width, int height, byte blue, byte green, byte red)
    {
        GrayscaleFilter filter = new GrayscaleFilter();
        filter.Width = width;
        filter.RedWeight = red;
        filter.GreenWeight = green;
        filter.BlueWeight = blue;
        // The checks come after the filter is configured, so bad input still builds a filter and
        // then returns null without running it.
        if (pixels == null || pixels.Length == 0) return null;
        if (filter.Width <= 0 || height <= 0) return null;
        int required = filter.Width * height * 4;
        if (pixels.Length < required) return null;
        filter.Pixels = pixels;
        // Parallel.For passes each row index from 0 to height − 1 to ApplyGrayscale and returns
        // only once every row has finished.
        Parallel.For(0, height, filter.ApplyGrayscale);
        return filter.Pixels;
    }

    /// <summary>
    /// Replaces colours within the given tolerance (15 by default) of fromColor with toColor, one
    /// row per parallel task. Unlike SwizzlePixels, bad input returns the array as given rather
    /// than null. With a zero or negative height, no rows run and the data comes back unchanged.
    /// </summary>
    private byte[] ReplaceColor(byte[] imageData, int width, int height, (byte, byte, byte) fromColor, (byte, byte, byte) toColor, int tolerance = 15)
    {
        ColorReplaceContext context = new ColorReplaceContext();
        context.Width = width;
        context.SourceColor = fromColor;
        context.Tolerance = tolerance;
        context.TargetColor = toColor;
        if (imageData == null || imageData.Length == 0) return imageData;
        int required = context.Width * height * 4;
        if (imageData.Length < required) return imageData;
        context.Pixels = imageData;
        Parallel.For(0, height, context.ReplaceColor);
        return context.Pixels;
    }

    /// <summary>
    /// Returns null both for a null bitmap and for any exception thrown by BitmapTools, so callers
    /// must check the result.
    /// </summary>
    private ID2D1Bitmap TintBitmap(ID2D1Bitmap bitmap, byte red, byte green, byte blue)
    {
        if (bitmap == null) return null;
        try
        {
            return BitmapTools.TintBitmap(bitmap, red, green, blue);
        }
        catch
        {
            return null;
        }
    }

    private ID2D1Bitmap CreateBitmap(byte[] pixels, int width, int height)
    {
        if (pixels == null || width <= 0 || height <= 0) return null;
        try
        {
            // B8G8R8A8_UNorm expects 4 bytes per pixel in blue, green, red, alpha order. Any
            // failure, like invalid input, yields null.
            return BitmapTools.CreateBitmap(pixels, width, height, Format.B8G8R8A8_UNorm);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Returns a section name for the INI reads. A non-empty override wins. Otherwise one key is
    /// read from StartupPath + GetString330(), defaulting to GetString159(). If the stored value
    /// differs from both GetString159() and GetString31(), the result is GetString328(), the same
    /// section that lookup used; otherwise it is defaultConfigSection.
    /// </summary>
    public static string ResolveConfigDirectory()
    {
        if (!string.IsNullOrEmpty(configSectionOverride)) return configSectionOverride;
        // configBuffer is static, so each call overwrites the previous call's value.
        // GetPrivateProfileString writes the default when the file or key is missing.
        GetPrivateProfileString(StringTable.GetString328(), StringTable.GetString329(), StringTable.GetString159(), configBuffer, 255, Application.StartupPath + StringTable.GetString330());
        if (configBuffer.ToString() != StringTable.GetString159() && configBuffer.ToString() != StringTable.GetString31()) return StringTable.GetString328();
        return defaultConfigSection;
    }

    public void LoadSettings()
    {
        // Marks a redraw first, before any setting changes.
        MarkRedrawPending();
        // Every read calls ResolveConfigDirectory again, which re-reads its own key from the INI
        // file, so all keys come from whichever section that returns.
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString331(), StringTable.GetString159(), SettingBuffer7, 255, Application.StartupPath + StringTable.GetString330());
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString332(), StringTable.GetString333(), SettingBuffer12, 255, Application.StartupPath + StringTable.GetString330());
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString334(), StringTable.GetString159(), SettingBuffer1, 255, Application.StartupPath + StringTable.GetString330());
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString335(), StringTable.GetString333(), SettingBuffer2, 255, Application.StartupPath + StringTable.GetString330());
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString336(), StringTable.GetString159(), SettingBuffer3, 255, Application.StartupPath + StringTable.GetString330());
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString337(), StringTable.GetString159(), SettingBuffer4, 255, Application.StartupPath + StringTable.GetString330());
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString338(), StringTable.GetString333(), SettingBuffer5, 255, Application.StartupPath + StringTable.GetString330());
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString339(), StringTable.GetString159(), SettingBuffer6, 255, Application.StartupPath + StringTable.GetString330());
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString340(), StringTable.GetString159(), SettingBuffer8, 255, Application.StartupPath + StringTable.GetString330());
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString341(), StringTable.GetString159(), SettingBuffer9, 255, Application.StartupPath + StringTable.GetString330());
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString342(), StringTable.GetString159(), SettingBuffer10, 255, Application.StartupPath + StringTable.GetString330());
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString343(), StringTable.GetString158(), SettingBuffer11, 255, Application.StartupPath + StringTable.GetString330());

        StringBuilder sClusterDataOpening = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString344(), StringTable.GetString158(), sClusterDataOpening, 255, Application.StartupPath + StringTable.GetString330());
        // Each flag is true only when its stored text equals GetString159() exactly, compared
        // case-sensitively. Keys whose default is GetString159(), such as turboMode and
        // reopenAfterEnd, come out true when the key is missing from the file.
        settingFlag1 = sClusterDataOpening.ToString() == StringTable.GetString159();
        StringBuilder sClusterDataOpening2 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString345(), StringTable.GetString159(), sClusterDataOpening2, 255, Application.StartupPath + StringTable.GetString330());
        turboMode = sClusterDataOpening2.ToString() == StringTable.GetString159();
        StringBuilder sClusterDataOpening3 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString346(), StringTable.GetString159(), sClusterDataOpening3, 255, Application.StartupPath + StringTable.GetString330());
        settingFlag2 = sClusterDataOpening3.ToString() == StringTable.GetString159();
        StringBuilder sClusterDataOpening4 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString347(), StringTable.GetString158(), sClusterDataOpening4, 255, Application.StartupPath + StringTable.GetString330());
        IsSuppressed = sClusterDataOpening4.ToString() == StringTable.GetString159();
        StringBuilder sClusterDataOpening5 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString348(), StringTable.GetString158(), sClusterDataOpening5, 255, Application.StartupPath + StringTable.GetString330());
        settingFlag3 = sClusterDataOpening5.ToString() == StringTable.GetString159();
        StringBuilder sClusterDataOpening6 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString349(), StringTable.GetString158(), sClusterDataOpening6, 255, Application.StartupPath + StringTable.GetString330());
        settingFlag4 = sClusterDataOpening6.ToString() == StringTable.GetString159();
        StringBuilder sClusterDataOpening7 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString350(), StringTable.GetString158(), sClusterDataOpening7, 255, Application.StartupPath + StringTable.GetString330());
        settingFlag5 = sClusterDataOpening7.ToString() == StringTable.GetString159();
        StringBuilder sClusterDataOpening8 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString351(), StringTable.GetString158(), sClusterDataOpening8, 255, Application.StartupPath + StringTable.GetString330());
        settingFlag6 = sClusterDataOpening8.ToString() == StringTable.GetString159();
        StringBuilder sClusterDataOpening9 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString352(), StringTable.GetString158(), sClusterDataOpening9, 255, Application.StartupPath + StringTable.GetString330());
        ShowAllChats = sClusterDataOpening9.ToString() == StringTable.GetString159();
        StringBuilder sClusterDataOpening10 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString353(), StringTable.GetString158(), sClusterDataOpening10, 255, Application.StartupPath + StringTable.GetString330());
        HighlightTracked = sClusterDataOpening10.ToString() == StringTable.GetString159();
        StringBuilder sClusterDataOpening11 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString354(), StringTable.GetString158(), sClusterDataOpening11, 255, Application.StartupPath + StringTable.GetString330());
        HighlightBots = sClusterDataOpening11.ToString() == StringTable.GetString159();
        StringBuilder sClusterDataOpening12 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString355(), StringTable.GetString158(), sClusterDataOpening12, 255, Application.StartupPath + StringTable.GetString330());
        settingFlag7 = sClusterDataOpening12.ToString() == StringTable.GetString159();
        StringBuilder sClusterDataOpening13 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString356(), StringTable.GetString158(), sClusterDataOpening13, 255, Application.StartupPath + StringTable.GetString330());
        settingFlag8 = sClusterDataOpening13.ToString() == StringTable.GetString159();
        StringBuilder sClusterDataOpening14 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString357(), StringTable.GetString158(), sClusterDataOpening14, 255, Application.StartupPath + StringTable.GetString330());
        settingFlag9 = sClusterDataOpening14.ToString() == StringTable.GetString159();
        StringBuilder sClusterDataOpening15 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString358(), StringTable.GetString158(), sClusterDataOpening15, 255, Application.StartupPath + StringTable.GetString330());
        settingFlag10 = sClusterDataOpening15.ToString() == StringTable.GetString159();
        StringBuilder sClusterDataOpening16 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString359(), StringTable.GetString158(), sClusterDataOpening16, 255, Application.StartupPath + StringTable.GetString330());
        settingFlag11 = sClusterDataOpening16.ToString() == StringTable.GetString159();

        // Runs right after ShowProgress is read, through settingFlag11, and before EchoKeys and
        // PauseOnFocus are read.
        RefreshProgress();

        StringBuilder sClusterDataOpening17 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString360(), StringTable.GetString158(), sClusterDataOpening17, 255, Application.StartupPath + StringTable.GetString330());
        settingFlag12 = sClusterDataOpening17.ToString() == StringTable.GetString159();
        StringBuilder sClusterDataOpening18 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString361(), StringTable.GetString158(), sClusterDataOpening18, 255, Application.StartupPath + StringTable.GetString330());
        settingFlag13 = sClusterDataOpening18.ToString() == StringTable.GetString159();

        StringBuilder themeNightModeEnabled = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString362(), StringTable.GetString363(), themeNightModeEnabled, 255, Application.StartupPath + StringTable.GetString330());
        // The theme is Dark only when the value matches GetString364() ignoring case; any other
        // value gives Light.
        ThemeColors.SetTheme(themeNightModeEnabled.ToString().Equals(StringTable.GetString364(), StringComparison.OrdinalIgnoreCase) ? ChannelLayout.Dark : ChannelLayout.Light);

        StringBuilder sClusterDataOpening19 = new StringBuilder(255);
        // Font options are read from the same INI file the settings windows write them to.
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString365(), StringTable.GetString101(), sClusterDataOpening19, 255, Application.StartupPath + StringTable.GetString330());
        // The family name is taken as stored, with GetString101() as the default, the same value
        // the field starts with.
        FontFamily = sClusterDataOpening19.ToString();
        StringBuilder sClusterDataOpening20 = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString367(), StringTable.GetString368(), sClusterDataOpening20, 255, Application.StartupPath + StringTable.GetString330());
        // A numeric size is clamped to 8–22: "30" becomes 22 and "5" becomes 8. Text that is not a
        // number leaves the previous size unchanged.
        if (int.TryParse(sClusterDataOpening20.ToString(), out int parsedWeb))
        {
            chatFontSize = Math.Clamp(parsedWeb, 8, 22);
        }
        // The input box always gets 10 pt; only the chat log follows the configured size.
        ApplyFont(inputBox, FontFamily, 10);
        ApplyFont(chatLog, FontFamily, chatFontSize);

        // The word lists are re-read every time settings load.
        LoadWordLists();

        StringBuilder transparentValue = new StringBuilder(255);
        GetPrivateProfileString(ResolveConfigDirectory(), StringTable.GetString369(), StringTable.GetString333(), transparentValue, 255, Application.StartupPath + StringTable.GetString330());
        // The percentage is clamped to 20–100 and divided by 100. For example, "50" gives 0.5, "5"
        // gives 0.2 and "150" gives 1.0. Non-numeric text keeps the previous opacity.
        if (int.TryParse(transparentValue.ToString(), out int parsedPercent))
        {
            formOpacity = Math.Clamp(parsedPercent, 20, 100) / 100.0;
        }

        // Runs last, so the other windows get the opacity just parsed.
        ApplyOpacityToForms();
    }

    /// <summary>
    /// Fonts are built with GDI charset 129, like the ones the designer gives the controls.
    /// </summary>
    private void ApplyFont(Control control, string family, float size)
    {
        // If building the font throws, the error is swallowed and the control keeps its current
        // font.
        try
        {
            control.Font = new Font(family, size, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, (byte)129);
        }
        catch { }
    }

    public void RefreshBannerFont()
    {
        // Reads BannerFontSize, the field the chatFontSize alias writes, so the chat log gets
        // whatever size was last stored there.
        ApplyFont(chatLog, FontFamily, BannerFontSize);
    }

    /// <summary>
    /// Re-reads the two word lists that ConfigForm edits: the first file holds names, the second
    /// keywords that drop a chat line. Blank lines are skipped; a missing file leaves its list
    /// empty.
    /// </summary>
    public void LoadWordLists()
    {
        try
        {
            // Lines are kept when MenuActions.Instance.IsNonBlank accepts them. The HashSet drops
            // duplicates using its default case-sensitive string comparison.
            Names = new HashSet<string>(System.IO.File.ReadAllLines(StringTable.GetString259()).Where(MenuActions.Instance.IsNonBlank));
        }
        catch
        {
            // Any read failure, such as a missing file, leaves an empty name set.
            Names = new HashSet<string>();
        }
        try
        {
            // The keyword filter uses a different predicate, HasNonBlankText, and builds an
            // ordinal SearchValues set from the surviving lines.
            KeywordSearch = SearchValues.Create(System.IO.File.ReadAllLines(StringTable.GetString260()).Where(MenuActions.Instance.HasNonBlankText).ToArray(), StringComparison.Ordinal);
        }
        catch
        {
            KeywordSearch = SearchValues.Create(Array.Empty<string>(), StringComparison.Ordinal);
        }
    }

    /// <summary>指定のフォームを安全に前面に表示する。null は無視</summary>
    public static void RestoreWindow(Form? intent)
    {
        if (intent == null || intent.IsDisposed) return;
        try
        {
            // A minimized window is restored to Normal before it is shown and activated; a normal
            // or maximized window keeps its state.
            if (intent.WindowState == FormWindowState.Minimized)
                intent.WindowState = FormWindowState.Normal;
            intent.Visible = true;
            intent.BringToFront();
            intent.Activate();
        }
        catch { }
    }

    public static void ApplyOpacityToForms()
    {
        // Every open form gets formOpacity except the main window, the settings window, the chat
        // window and the popup.
        foreach (Form form in Application.OpenForms)
        {
            if (form is OverlayForm || form is SettingsForm || form is Dialogs.ChatForm || form is PopupForm)
                continue;
            form.Opacity = formOpacity;
        }
    }

    private void LoadPrimaryProfile()
    {
        // Loads from ObjectFolder into EffectImages. A null result keeps the previously loaded
        // set.
        AudioBank? result = ResourceLoader.LoadImageSetVerbose(ResourceLoader.ObjectFolder);
        if (result != null) { ResourceLoader.EffectImages = result; }
    }
    private void LoadSecondaryProfile()
    {
        // Loads from BackgroundFolder into ObjectImages; a null result changes nothing.
        AudioBank? result = ResourceLoader.LoadImageSetVerbose(ResourceLoader.BackgroundFolder);
        if (result != null) { ResourceLoader.ObjectImages = result; }
    }

    private void LoadPrimaryEntryIndex()
    {
        // MapFolder feeds EntryIndexB and TileFolder feeds EntryIndexA; each keeps its old value
        // when loading returns null.
        CachedBitmap? result = ResourceLoader.LoadEntryIndex(ResourceLoader.MapFolder);
        if (result != null) ResourceLoader.EntryIndexB = result;
    }

    private void LoadSecondaryEntryIndex()
    {
        CachedBitmap? result = ResourceLoader.LoadEntryIndex(ResourceLoader.TileFolder);
        if (result != null) ResourceLoader.EntryIndexA = result;
    }

    public void AppendLine(string message)
    {
        if (!hideOwnMessages)
        {
            // From a worker thread, Invoke re-runs this method on the UI thread and blocks the
            // caller until it has finished.
            if (chatLog.InvokeRequired)
            {
                StringInvoker d = new StringInvoker(AppendLine);
                Invoke(d, new object[] { message });
            }
            else
            {
                // Each line is closed with GetString72() and written in white.
                AppendColoredText(message + StringTable.GetString72(), System.Drawing.Color.White);
            }
        }
    }

    public void WriteText(string message, System.Drawing.Color color, bool ownMessage = false)
    {
        // Unlike AppendLine, this method does not switch threads, so callers must already be on
        // the UI thread because it touches chatLog directly.
        if (!hideOwnMessages || ownMessage)
        {
            AppendColoredText(message, color);
        }
    }

    /// <summary>
    /// Appends at the end of the chat log in the given colour and scrolls to it. With the logging
    /// option on, the text is also kept for the day's log file.
    /// </summary>
    private void AppendColoredText(string text, System.Drawing.Color color)
    {
        // Moving the caret to the end with an empty selection makes SelectionColor apply only to
        // the text appended next.
        chatLog.SelectionStart = chatLog.TextLength;
        chatLog.SelectionLength = 0;
        chatLog.SelectionColor = color;
        chatLog.AppendText(text);
        // Resetting the colour keeps later typed or appended text from inheriting this colour.
        chatLog.SelectionColor = chatLog.ForeColor;
        chatLog.ScrollToCaret();
        if (Logging)
        {
            // The text is split on GetString72() with empty pieces dropped, and each line gets its
            // own timestamp. For example, "a" + separator + "b" becomes two timestamped lines.
            foreach (string line in text.Split(new[] { StringTable.GetString72() }, StringSplitOptions.RemoveEmptyEntries))
            {
                logBuffer.Append(DateTime.Now.ToString(StringTable.LogTimeFormat())).Append(line).Append(Environment.NewLine);
            }
            // The flag is raised only after lines have been added to the buffer.
            logBufferEnabled = true;
        }
    }

    /// <summary>
    /// A notice line: the title and subtitle in the notice colour, the body on the next line.
    /// </summary>
    public void AppendMessage(string title, string body, string subtitle, System.Drawing.Color color)
    {
        // The subtitle follows the title after a GetString265() separator only when it is
        // non-empty. Both parts pass ownMessage false, so hideOwnMessages hides them.
        WriteText(title + (string.IsNullOrEmpty(subtitle) ? StringTable.GetString31() : StringTable.GetString265() + subtitle), color, false);
        if (!string.IsNullOrEmpty(body))
        {
            // The body starts with GetString72(), so it lands on the next line in the same colour.
            WriteText(StringTable.GetString72() + body, color, false);
        }
    }

    // Chat-log spans written for a player and for a link, so a click on them can act.
    private readonly List<(int start, int end, long playerId, string name)> logEntries = new();
    private readonly List<(int start, int end, string name, string text)> linkEntries = new();
    /// <summary>
    /// AppendColoredText fills this buffer, and FlushLogBuffer empties it only after a successful
    /// write.
    /// </summary>
    private readonly StringBuilder logBuffer = new();

    /// <summary>
    /// Start and end are character offsets into chatLog; the end is exclusive, matching the index
    /// &lt; end test in OnOutputMouseDown. ClearOutput drops every span.
    /// </summary>
    public void AddLogEntry(int start, int end, long playerId, string name)
    {
        logEntries.Add((start, end, playerId, name));
    }

    public void AddLinkEntry(int start, int end, string name, string text)
    {
        linkEntries.Add((start, end, name, text));
    }

    /// <summary>
    /// A click on a player's chat line puts a reply to that player in the input box; a click on a
    /// link line shows its text.
    /// </summary>
    private void OnOutputMouseDown(object sender, MouseEventArgs e)
    {
        // GetCharIndexFromPosition returns the character nearest the click point, so a click past
        // the end of a line maps onto that line's last character.
        int index = chatLog.GetCharIndexFromPosition(e.Location);
        // Searches from the newest span back, so on overlapping spans the most recently added one
        // wins. Player spans are always checked before link spans.
        for (int i = logEntries.Count - 1; i >= 0; i--)
        {
            var entry = logEntries[i];
            if (index >= entry.start && index < entry.end)
            {
                // Builds GetString2787() + name + GetString265() in the input box and moves the
                // caret to the end, ready for typing.
                inputBox.Text = StringTable.GetString2787() + entry.name + StringTable.GetString265();
                inputBox.Focus();
                inputBox.SelectionStart = inputBox.Text.Length;
                return;
            }
        }
        for (int i = linkEntries.Count - 1; i >= 0; i--)
        {
            var entry = linkEntries[i];
            if (index >= entry.start && index < entry.end)
            {
                Dialogs.MessageDialog.ShowMessage(entry.text, entry.name);
                return;
            }
        }
    }

    /// <summary>A web address in the chat log opens in the browser.</summary>
    private void OnLinkClicked(object sender, LinkClickedEventArgs e)
    {
        // Any error from starting the link is ignored.
        try { Process.Start(e.LinkText); } catch { }
    }

    /// <summary>Empties the chat log and the spans kept for it.</summary>
    public void ClearOutput()
    {
        // The spans are cleared with the text because their offsets would no longer match
        // anything.
        chatLog.Clear();
        logEntries.Clear();
        linkEntries.Clear();
    }

    /// <summary>
    /// Appends the kept chat lines to the day's log file: LogFolder() / date + name + extension.
    /// </summary>
    private void FlushLogBuffer()
    {
        // An empty buffer returns immediately, so no file or folder is created.
        if (logBuffer.Length == 0) return;
        try
        {
            string dir = LogFolder();
            System.IO.Directory.CreateDirectory(dir);
            // For example, the path is LogFolder() joined with the date string, then
            // GetString265(), then GetSafeFileName() and the GetString266() extension.
            // AppendAllText creates the file if it is absent.
            string path = System.IO.Path.Combine(dir, DateTime.Now.ToString(StringTable.LogDateFormat()) + StringTable.GetString265() + GetSafeFileName() + StringTable.GetString266());
            System.IO.File.AppendAllText(path, logBuffer.ToString(), Encoding.UTF8);
            // The buffer is cleared only after the append succeeds; a failure keeps the lines for
            // the next flush.
            logBuffer.Clear();
        }
        catch { }
    }

    public void ToggleOverlay(string initial = null)
    {
        try
        {
            // A second call while the popup is open closes it instead of opening another one.
            if (popup != null && !popup.IsDisposed)
            {
                // 開いている場合は閉じる
                PopupForm x = popup; popup = null;
                try { x.Close(); x.Dispose(); } catch { }
                isDragging = false; dragStartTicks = 0;
                try { WindowState = FormWindowState.Normal; Activate(); } catch { }
                return;
            }

            // The new popup takes the main window's current bounds, so it opens exactly over it.
            Rectangle garden = base.Bounds;
            // The popup receives three callbacks: one for entered lines, one for closing by
            // itself, and one for keys.
            PopupForm tmd = new PopupForm(OnPopupCommand, DisableBlockControl, OnPopupKey, initial);
            popup = tmd;
            tmd.Bounds = garden;
            tmd.Show();
            tmd.Activate();
            tmd.BringToFront();
            tmd.ApplyNormalPriority();
            // メイン画面を最小化
            try { WindowState = FormWindowState.Minimized; } catch { }
            // Runs after the main window is minimized; any errors here and in the steps above are
            // swallowed.
            try { Suppress(1200); } catch { }
        }
        catch { }
    }

    /// <summary>
    /// A line entered in the popup is sent as a chat line, the same message the input box sends.
    /// </summary>
    public void OnPopupCommand(string text)
    {
        // Null or empty text is ignored.
        if (string.IsNullOrEmpty(text)) return;
        // A two-entry message: one key holds the type GetString498() and the other holds the
        // entered text. It is encoded by DictionaryEncoder and passed to ValidateAsync.
        Dictionary<string, string> message = new Dictionary<string, string>() {
            { StringTable.GetString426(), StringTable.GetString498() },
            { StringTable.GetString499(), text }
        };
        ValidateAsync(DictionaryEncoder.Encode(message));
    }

    /// <summary>OnPopupCommand, as the server's command-text message calls it.</summary>
    public void SendCommandText(string text)
    {
        OnPopupCommand(text);
    }

    /// <summary>
    /// Called when the popup closes by itself: ends the pin and the restore block that
    /// ToggleOverlay set, and brings the main window back.
    /// </summary>
    private void DisableBlockControl()
    {
        // Applies the same resets as ToggleOverlay's close branch, but does not close the popup,
        // which is already closing itself.
        popup = null;
        isDragging = false;
        dragStartTicks = 0;
        try { WindowState = FormWindowState.Normal; Activate(); } catch { }
    }

    /// <summary>
    /// Function and Ctrl keys pressed in the popup act as they do in the main window.
    /// </summary>
    private void OnPopupKey(Keys key)
    {
        // Every key is forwarded to HandleFunctionKey, the handler the main window uses.
        HandleFunctionKey(key);
    }

    /// <summary>
    /// Runs on process exit: restores the audio volume, removes the tray icon and the key hook, and
    /// closes the server connection.
    /// </summary>
    private void ReleaseOnExit()
    {
        // Each step has its own try, so a failure in one still lets the later ones run. The tray
        // field is set to null after disposal; the hotkeys field is left as is.
        try { SetAudioMuted(false); } catch { }
        try { trayNotifier?.Dispose(); trayNotifier = null; } catch { }
        try { hotkeys?.Dispose(); } catch { }
        try { CloseStreams(); } catch { }
    }
}
