/*
 * Keeps short-lived, fading text notes grouped by a numeric key and draws a fixed-height toolbar
 * strip with a drag grip, a rim glow and a passing shimmer. NotificationHub is a single shared
 * store: Add puts a TimedEntry into the key's list, GetEntries hands out copies, and Update must
 * be called repeatedly to move each entry's fade forward and drop expired entries and empty keys.
 * Entries work out their progress from the clock, so how fast they fade does not depend on how
 * often Update runs. ShimmerBar lays out twelve icon buttons around a badge and counter, lets its
 * top edge resize another control, and repaints on a 16 ms timer. ConversationView wraps a
 * caller-supplied rich text box and text box in themed, docked panels.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Text.RegularExpressions;
using App.Common;
using App.Strings;

namespace Overlay;

/// <summary>
/// One note that fades out over Duration seconds from the moment it is created; Offset and Opacity
/// change only when Advance is called.
/// </summary>
public class TimedEntry
{
    public long Key { get; set; }
    public string Message { get; set; }
    public float Offset { get; set; }
    public float Opacity { get; set; }
    public DateTime Created { get; set; }
    public float Duration { get; set; }
    public Bandwidth Kind { get; set; }

    /// <summary>
    /// Offset starts at 0 and Opacity at 1, and Created is taken from the local clock, so the fade
    /// starts when the entry is built, not when it is added.
    /// </summary>
    public TimedEntry(long key, string message, Bandwidth kind = Bandwidth.Heal, float duration = 1.5f)
    {
        this.Key = key;
        this.Message = message;
        this.Offset = 0f;
        this.Opacity = 1f;
        this.Created = DateTime.Now;
        this.Duration = duration;
        this.Kind = kind;
    }

    /// <summary>
    /// Elapsed seconds over Duration, capped at 1 but not bounded below. For example, 0.75 s into a
    /// 1.5 s entry gives 0.5.
    /// </summary>
    public float Progress
    {
        get
        {
            return Math.Min(1f, (float)(DateTime.Now - this.Created).TotalSeconds / this.Duration);
        }
    }

    public bool IsExpired
    {
        get
        {
            return this.Progress >= 1f;
        }
    }

    /// <summary>
    /// Moves Offset linearly from 0 to -40 and Opacity from 1 to 0 as progress grows; at progress
    /// 0.5 these are -20 and 0.5.
    /// </summary>
    public void Advance()
    {
        float progress = this.Progress;
        this.Offset = -40f * progress;
        this.Opacity = 1f - progress;
    }

    // The board reads a note by these names (it calls a note a StatusEffect).
    public Bandwidth GetKind() => this.Kind;
    public float GetAlpha() => this.Opacity;
    public float GetOffsetY() => this.Offset;
    public string GetText() => this.Message;
}

/// <summary>
/// A single lazily created store of notes per key. Every change to a key's list happens under
/// syncRoot, because List&lt;T&gt; itself has no locking.
/// </summary>
public class NotificationHub
{
    private static NotificationHub instance;

    public static NotificationHub Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new NotificationHub();
            }
            return instance;
        }
    }

    /// <summary>
    /// Reads the dictionary without taking syncRoot, so it can briefly disagree with a running
    /// Update.
    /// </summary>
    public bool HasEntries
    {
        get
        {
            return !this.entriesByKey.IsEmpty;
        }
    }

    /// <summary>
    /// Each key maps to the notes still fading for it. Update removes a key once its list is empty,
    /// so an empty list is not kept.
    /// </summary>
    private readonly ConcurrentDictionary<long, List<TimedEntry>> entriesByKey = new ConcurrentDictionary<long, List<TimedEntry>>();
    private readonly object syncRoot = new object();

    private NotificationHub()
    {
    }

    /// <summary>
    /// Creates the key's list the first time the key is seen. Each call appends a new entry with
    /// the fixed 1.5 s duration, even if the same text is already showing.
    /// </summary>
    public void Add(long key, string message, Bandwidth kind = Bandwidth.Heal)
    {
        lock (this.syncRoot)
        {
            if (!this.entriesByKey.TryGetValue(key, out List<TimedEntry> entries))
            {
                entries = new List<TimedEntry>();
                this.entriesByKey[key] = entries;
            }
            entries.Add(new TimedEntry(key, message, kind, 1.5f));
        }
    }

    /// <summary>
    /// Zero or negative counts are ignored. Otherwise the count is shown after the prefix from the
    /// string table, as a Heal note.
    /// </summary>
    public void AddWithCount(long key, int count)
    {
        if (count > 0)
        {
            this.Add(key, $"{StringTable.AmountPrefix()}{count}", Bandwidth.Heal);
        }
    }

    /// <summary>
    /// Like AddWithCount, but it formats the amount with the string table's number format and marks
    /// the note as Gold. Amounts of zero or less add nothing.
    /// </summary>
    public void AddWithAmount(long key, long amount)
    {
        if (amount > 0L)
        {
            this.Add(key, StringTable.AmountPrefix() + amount.ToString(StringTable.AmountFormat()), Bandwidth.Gold);
        }
    }

    /// <summary>
    /// Returns a new list, so callers can enumerate it while Update edits the stored one. The
    /// TimedEntry objects inside are the same ones Update changes.
    /// </summary>
    public List<TimedEntry> GetEntries(long key)
    {
        lock (this.syncRoot)
        {
            if (this.entriesByKey.TryGetValue(key, out List<TimedEntry> entries))
            {
                return new List<TimedEntry>(entries);
            }
        }
        return new List<TimedEntry>();
    }

    /// <summary>
    /// Advances every entry and drops the ones that have reached full progress. Keys left with no
    /// entries are gathered first and removed after the loop.
    /// </summary>
    public void Update()
    {
        lock (this.syncRoot)
        {
            List<long> list = new List<long>();
            foreach (KeyValuePair<long, List<TimedEntry>> keyValuePair in this.entriesByKey)
            {
                List<TimedEntry> value = keyValuePair.Value;
                // Walking backwards keeps RemoveAt from shifting entries that have not been
                // visited yet.
                for (int i = value.Count - 1; i >= 0; i--)
                {
                    value[i].Advance();
                    if (value[i].IsExpired)
                    {
                        value.RemoveAt(i);
                    }
                }
                if (value.Count == 0)
                {
                    list.Add(keyValuePair.Key);
                }
            }
            foreach (long key in list)
            {
                this.entriesByKey.TryRemove(key, out _);
            }
        }
    }

    public void Clear()
    {
        lock (this.syncRoot)
        {
            this.entriesByKey.Clear();
        }
    }

    // The names the message handlers and the board call the notes by, through NetworkSession.
    public bool HasPending() => this.HasEntries;
    public void SendScore(long key, int count) => this.AddWithCount(key, count);
    public List<TimedEntry> GetStatusEffects(long key) => this.GetEntries(key);
    public void Refresh() => this.Update();
}

/// <summary>
/// A bottom-docked bar 46 px high. Its top 4 px act as a grip that resizes ResizeTarget. Its
/// background is a vertical gradient, with a rim glow over the top 5 px and, every 22 to 30
/// seconds, a 3-second highlight that sweeps across those same pixels.
/// </summary>
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class ShimmerBar : UserControl
{
    private readonly IconButton toolButton1;

    private readonly IconButton toolButton2;

    private readonly IconButton toolButton3;

    private readonly IconButton toolButton4;

    private readonly IconButton toolButton5;

    private readonly IconButton toolButton6;

    private readonly IconButton toolButton7;

    private readonly IconButton toolButton8;

    private readonly IconButton toolButton9;

    private readonly IconButton toolButton10;

    private readonly IconButton toolButton11;

    private readonly IconButton toolButton12;

    private readonly StatBar badge;

    private readonly CounterBadge overflow;

    /// <summary>
    /// Made from the buttons' bitmaps when the handle is created, and disposed and made again by
    /// Rebuild. It is told to reposition on every resize.
    /// </summary>
    private ImageStrip imageStrip;

    private const int BarHeight = 46;

    /// <summary>
    /// The top band, in pixels, where a left press starts a resize instead of raising Clicked.
    /// </summary>
    private const int GripHeight = 4;

    /// <summary>
    /// The control whose Height the grip changes. If it is null, the grip does nothing and every
    /// left press counts as a click.
    /// </summary>
    private Control resizeTarget;

    private bool isResizing;

    /// <summary>
    /// Screen Y of the cursor and the target's height when the drag began. Each move measures
    /// against these, not against the previous move, so changes do not add up step by step.
    /// </summary>
    private int resizeStartY;

    private int resizeStartHeight;

    private System.Windows.Forms.Timer shimmerTimer;

    /// <summary>
    /// True only while a sweep is running. Otherwise the timer just waits out shimmerInterval.
    /// </summary>
    private bool shimmerActive;

    private ColorBlend rimBlend;

    private ColorBlend rimGlowBlend;

    /// <summary>
    /// The theme colours the cached blends were built from, compared on each paint to decide
    /// whether to rebuild them.
    /// </summary>
    private (Color, Color) rimColors;

    public IconButton ToolButton1 => this.toolButton1;

    public IconButton ToolButton2 => this.toolButton2;

    public IconButton ToolButton3 => this.toolButton3;

    public IconButton ToolButton4 => this.toolButton4;

    public IconButton ToolButton5 => this.toolButton5;

    public IconButton ToolButton6 => this.toolButton6;

    public IconButton ToolButton7 => this.toolButton7;

    public IconButton ToolButton8 => this.toolButton8;

    public IconButton ToolButton9 => this.toolButton9;

    public IconButton ToolButton10 => this.toolButton10;

    public IconButton ToolButton11 => this.toolButton11;

    public IconButton ToolButton12 => this.toolButton12;

    public StatBar Badge => this.badge;

    public CounterBadge Overflow => this.overflow;

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Control ResizeTarget
    {
        get
        {
            return this.resizeTarget;
        }
        set
        {
            this.resizeTarget = value;
        }
    }

    /// <summary>
    /// Raised only when a drag actually changes the target's height.
    /// </summary>
    public event EventHandler HeightChanged;

    public event EventHandler Clicked;

    private readonly List<IconButton> buttons = [];

    /// <summary>
    /// Where the sweep centre is, as a fraction of width plus sweep width. A sweep runs from -0.3
    /// to 1.3, so it starts and ends fully off screen.
    /// </summary>
    private float shimmerPosition = -0.3f;

    private DateTime shimmerLastChange = DateTime.Now;

    /// <summary>
    /// A random pause of 22 to 30 seconds. It is drawn again after each sweep so the sweeps do not
    /// land on a steady beat.
    /// </summary>
    private double shimmerInterval = 22.0 + shimmerRandom.NextDouble() * 8.0;

    public ShimmerBar()
    {
        base.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, value: true);
        base.Height = BarHeight;
        base.Dock = DockStyle.Bottom;
        base.DoubleBuffered = true;
        // Matching minimum and maximum heights, together with SetBoundsCore, keep layout and
        // docking from ever stretching the bar.
        base.MinimumSize = new Size(0, BarHeight);
        base.MaximumSize = new Size(0, BarHeight);
        base.MouseMove += OnBarMouseMove;
        base.MouseDown += OnBarMouseDown;
        base.MouseUp += OnBarMouseUp;
        base.MouseLeave += OnBarMouseLeave;
        // The order of these calls is the order of buttons, which is also the order Rebuild and
        // the image strip get the bitmaps in.
        this.toolButton1 = this.AddButton(StringTable.ToolButton1Text(), StringTable.GetString103());
        this.toolButton2 = this.AddButton(StringTable.ToolButton2Text(), StringTable.ToolButton2Tip());
        this.toolButton3 = this.AddButton(StringTable.ToolButton3Text(), StringTable.ToolButton3Tip());
        this.toolButton4 = this.AddButton(StringTable.GetString329(), StringTable.ToolButton4Tip());
        this.toolButton5 = this.AddButton(StringTable.ToolButton5Text(), StringTable.ToolButton5Tip());
        this.toolButton6 = this.AddButton(StringTable.ToolButton6Text(), StringTable.ToolButton6Tip());
        this.toolButton7 = this.AddButton(StringTable.ToolButton7Text(), StringTable.ToolButton7Tip());
        this.toolButton8 = this.AddButton(StringTable.ToolButton8Text(), StringTable.ToolButton8Tip());
        this.toolButton9 = this.AddButton(StringTable.ToolButton9Text(), StringTable.ToolButton9Tip());
        this.toolButton10 = this.AddButton(StringTable.ToolButton10Text(), StringTable.ToolButton10Tip());
        this.toolButton11 = this.AddButton(StringTable.ToolButton11Text(), StringTable.ToolButton11Tip());
        this.toolButton12 = this.AddButton(StringTable.ToolButton12Text(), StringTable.ToolButton12Tip());
        this.badge = new StatBar();
        this.overflow = new CounterBadge();
        base.Controls.Add(this.Badge);
        base.Controls.Add(this.Overflow);
        base.Resize += OnBarResize;
        base.HandleCreated += OnBarHandleCreated;
    }

    /// <summary>
    /// Each button is added both to Controls and to buttons, the list that Rebuild and handle
    /// creation walk to collect bitmaps.
    /// </summary>
    private IconButton AddButton(string a, string b)
    {
        IconButton button = new IconButton(a, b, 24);
        base.Controls.Add(button);
        this.buttons.Add(button);
        return button;
    }

    protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
    {
        // Width may change so docking works, but the height stays locked to 46.
        height = BarHeight;
        // Adding Height to the flags makes the base class apply the locked height even when the
        // caller set only location or width.
        specified |= BoundsSpecified.Height;
        base.SetBoundsCore(x, y, width, height, specified);
    }

    /// <summary>
    /// While dragging, it sets the target height. Otherwise it only shows the split cursor over the
    /// grip band.
    /// </summary>
    private void OnBarMouseMove(object sender, MouseEventArgs a)
    {
        if (this.isResizing && this.ResizeTarget is not null)
        {
            // Dragging up gives a negative delta and so a taller target. Starting at 200 px and
            // moving up 30 px gives 230 px.
            int dragDelta = Cursor.Position.Y - this.resizeStartY;
            int newHeight = this.resizeStartHeight - dragDelta;
            int parentHeight = base.Parent?.ClientSize.Height ?? newHeight;
            // Leaves room for the bar plus 100 px of the parent; for a 600 px parent this is 454.
            // It never goes below 80 px.
            int maxHeight = System.Math.Max(80, parentHeight - BarHeight - 100);
            int minHeight = System.Math.Max(40, this.ResizeTarget.MinimumSize.Height);
            // The target's own MinimumSize counts, but the result is never under 40 px.
            newHeight = System.Math.Clamp(newHeight, minHeight, maxHeight);
            if (this.ResizeTarget.Height != newHeight)
            {
                this.ResizeTarget.Height = newHeight;
                this.HeightChanged?.Invoke(this, EventArgs.Empty);
                return;
            }
        }
        else
        {
            this.Cursor = ((a.Y < GripHeight) ? Cursors.HSplit : Cursors.Default);
        }
    }

    private void OnBarMouseDown(object sender, MouseEventArgs a)
    {
        if (a.Button != MouseButtons.Left)
        {
            return;
        }
        // A press counts as a grip press only when a target is set. Mouse capture keeps move and
        // up events coming to the bar after the cursor leaves it.
        if (a.Y < GripHeight && this.ResizeTarget is not null)
        {
            this.isResizing = true;
            this.resizeStartY = Cursor.Position.Y;
            this.resizeStartHeight = this.ResizeTarget.Height;
            base.Capture = true;
            return;
        }
        // Any left press outside the grip, or any left press when there is no target, raises
        // Clicked.
        this.Clicked?.Invoke(this, EventArgs.Empty);
    }

    private void OnBarMouseUp(object sender, MouseEventArgs a)
    {
        if (!this.isResizing)
        {
            return;
        }
        this.isResizing = false;
        this.Capture = false;
    }

    /// <summary>
    /// Reloads each button's images, then disposes the old strip and builds a new one from the
    /// fresh bitmaps before repainting.
    /// </summary>
    public void Rebuild()
    {
        foreach (IconButton button in this.buttons)
        {
            button.ReloadImages();
        }
        this.imageStrip?.Dispose();
        this.imageStrip = null;
        List<(PictureBox, Bitmap, Bitmap, string)> list = new List<(PictureBox, Bitmap, Bitmap, string)>();
        foreach (var item in this.buttons)
        {
            list.Add((item, item.GetNormalBitmap(), item.GetHoverBitmap(), item.GetOffImageName()));
        }
        this.imageStrip = new ImageStrip(this, list.ToArray());
        base.Invalidate();
    }

    /// <summary>
    /// Places buttons 1 to 8 from the left at a 44 px pitch: x = 16, 60, … 324. The counter sits 14
    /// px from the right edge, the badge 12 px to its left, and buttons 12 down to 9 fill leftward
    /// from the badge.
    /// </summary>
    private void LayoutButtons()
    {
        // (46 − 40) / 2 + 3 gives a top of 6 px for every button.
        int top = (base.Height - 40) / 2 + 1 + 2;
        int left = 16;
        foreach (IconButton item in new IconButton[]
        {
            this.ToolButton1, this.ToolButton2, this.ToolButton3, this.ToolButton4, this.ToolButton5, this.ToolButton6, this.ToolButton7, this.ToolButton8
        })
        {
            item.Location = new Point(left, top);
            left += 44;
        }
        this.Overflow.Location = new Point(base.Width - this.Overflow.Width - 14, (base.Height - this.Overflow.Height) / 2 + 2);
        this.Badge.Location = new Point(this.Overflow.Left - 12 - this.Badge.Width, (base.Height - this.Badge.Height) / 2 + 2);
        int right = this.Badge.Left - 12;

        // Going from the right, each step moves back 40 px to place the button and then 4 px for
        // the gap. Button 12 ends up nearest the badge.
        foreach (IconButton button in new IconButton[]
        {
            this.ToolButton12, this.ToolButton11, this.ToolButton10, this.ToolButton9
        })
        {
            right -= 40;
            button.Location = new Point(right, top);
            right -= 4;
        }
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        Graphics graphics = e.Graphics;
        // Fills the whole client area from the panel colour at the top to the header colour at the
        // bottom, under everything painted later.
        using var background = new LinearGradientBrush(ClientRectangle, ThemeColors.PanelColor(), ThemeColors.HeaderColor(), LinearGradientMode.Vertical);
        graphics.FillRectangle(background, ClientRectangle);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        // The rim is drawn first so the shimmer shows on top of it in the shared top 5 px.
        PaintRimGlow(e.Graphics);
        PaintShimmer(e.Graphics);
    }

    private void StartShimmerTimer()
    {
        // Returning early keeps a second handle creation from adding another timer and another
        // Tick handler.
        if (shimmerTimer is not null)
        {
            return;
        }
        shimmerTimer = new System.Windows.Forms.Timer { Interval = 16 };
        shimmerTimer.Tick += OnShimmerTick;
        shimmerTimer.Start();
        // Resetting the timestamp makes the first pause count from when the timer starts, not from
        // when the control was built.
        shimmerLastChange = DateTime.Now;
    }

    /// <summary>
    /// Runs about every 16 ms. When idle it checks only whether the pause is over. When active it
    /// moves the sweep based on time since the sweep began and repaints.
    /// </summary>
    private void OnShimmerTick(object sender, EventArgs a)
    {
        DateTime now = DateTime.Now;
        double elapsed = (now - this.shimmerLastChange).TotalSeconds;
        if (!this.shimmerActive)
        {
            if (elapsed >= this.shimmerInterval)
            {
                this.shimmerActive = true;
                this.shimmerPosition = -0.3f;
                this.shimmerLastChange = now;
            }
            return;
        }
        // Covers the 1.6 span from -0.3 to 1.3 in 3 seconds of real time. At 1.5 s the position is
        // 0.5, which puts the sweep in the middle.
        this.shimmerPosition = (float)(-0.3 + elapsed / 3.0 * 1.6);
        if (this.shimmerPosition >= 1.3f)
        {
            this.shimmerActive = false;
            this.shimmerLastChange = now;
            // The end of a sweep starts the next pause. The timestamp set here is what that pause
            // is measured from.
            this.shimmerInterval = 22.0 + shimmerRandom.NextDouble() * 8.0;
        }
        base.Invalidate();
    }

    private void PaintShimmer(Graphics a)
    {
        if (!this.shimmerActive)
        {
            return;
        }

        // The sweep is a quarter of the width, but at least 80 px wide and 5 px tall.
        int w = System.Math.Max(80, base.Width / 4);
        // Scales the position across width plus sweep width. On an 800 px bar with w 200, position
        // 0.5 gives px 400, and the rectangle spans 300 to 500. At -0.3 and 1.3 it lies wholly off
        // the left and right edges.
        int px = (int)(this.shimmerPosition * (base.Width + w)) - w / 2;
        var r = new Rectangle(px - w / 2, 0, w, 5);
        using (var gradBr = new LinearGradientBrush(r, Color.Transparent, Color.Transparent, LinearGradientMode.Horizontal))
        {
            gradBr.InterpolationColors = ShimmerBlend;
            a.FillRectangle(gradBr, r);
        }
    }

    private void PaintRimGlow(Graphics a)
    {
        a.SmoothingMode = SmoothingMode.AntiAlias;

        var (rimColor, rimGlowColor) = ThemeColors.GradientColors;
        var c1 = rimColor;
        var c2 = rimGlowColor;

        // Builds the two blends on the first paint and again only when the theme colours change,
        // not on every frame.
        if (rimBlend == null || ((rimColors.Item1 != c1) || (rimColors.Item2 != c2)))
        {
            rimColors = (c1, c2);
            rimBlend = new ColorBlend()
            {
                Colors = [Color.Transparent, c1, c2, c1, Color.Transparent],
                Positions = [0f, 0.2f, 0.5f, 0.8f, 1f]
            };
            rimGlowBlend = new ColorBlend()
            {
                Colors =
                [
                    Color.Transparent,
                    Color.FromArgb(60, c1),
                    Color.FromArgb(100, c2),
                    Color.FromArgb(60, c1),
                    Color.Transparent
                ],
                Positions = [0f, 0.2f, 0.5f, 0.8f, 1f]
            };
        }

        // A 2 px line on top, fading in from transparent to the first colour, peaking at the
        // second colour in the middle and fading out again.
        var r1 = new Rectangle(0, 0, base.Width, 2);
        using var line = new LinearGradientBrush(r1, Color.Transparent, Color.Transparent, LinearGradientMode.Horizontal) { InterpolationColors = rimBlend };
        a.FillRectangle(line, r1);

        // Under the line is a 3 px glow with the same colours at partial alpha (60, 100, 60), so
        // the rim looks softer below.
        var r2 = new Rectangle(0, 2, base.Width, 3);
        using var glow = new LinearGradientBrush(r2, Color.Transparent, Color.Transparent, LinearGradientMode.Horizontal) { InterpolationColors = rimGlowBlend };
        a.FillRectangle(glow, r2);
    }

    private static readonly Random shimmerRandom = new Random();

    /// <summary>
    /// Transparent at both ends, peaking at the middle as a warm white at alpha 120.
    /// </summary>
    private static readonly ColorBlend ShimmerBlend = new ColorBlend
    {
        Colors = new[]
        {
            Color.Transparent,
            Color.FromArgb(0, 255, 255, 255),
            Color.FromArgb(120, 255, 240, 200),
            Color.FromArgb(0, 255, 255, 255),
            Color.Transparent
        },
        Positions = new[] { 0f, 0.3f, 0.5f, 0.7f, 1f }
    };

    /// <summary>
    /// While a resize is running, the split cursor stays in place even if the mouse leaves the bar.
    /// </summary>
    private void OnBarMouseLeave(object s, EventArgs a)
    {
        if (!this.isResizing)
        {
            this.Cursor = Cursors.Default;
        }
    }

    /// <summary>
    /// The height is locked, so a resize here changes width. The right-hand group and the image
    /// strip positions depend on that width.
    /// </summary>
    private void OnBarResize(object s, EventArgs a)
    {
        LayoutButtons();
        this.imageStrip?.UpdatePositions();
    }

    /// <summary>
    /// Lays out first so the buttons are in place before their bitmaps go to the new strip, then
    /// starts the shimmer timer.
    /// </summary>
    private void OnBarHandleCreated(object s, EventArgs a)
    {
        LayoutButtons();
        List<(PictureBox, Bitmap, Bitmap, string)> list = new List<(PictureBox, Bitmap, Bitmap, string)>();
        foreach (var item in this.buttons)
        {
            list.Add((item, item.GetNormalBitmap(), item.GetHoverBitmap(), item.GetOffImageName()));
        }
        this.imageStrip = new ImageStrip(this, list.ToArray());
        StartShimmerTimer();
    }
}

/// <summary>
/// Shows the given rich text box filling a padded body area, with a fixed 42 px strip at the bottom
/// that holds a bold title and the given text box. Thin dividers run at the top and above the
/// strip.
/// </summary>
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class ConversationView : UserControl
{
    private readonly RichTextBox body;

    private readonly TextBox headerBox;

    private readonly DividerLine topDivider;

    private readonly DividerLine bottomDivider;

    private readonly Panel headerPanel;

    private readonly Label titleLabel;

    private readonly Panel bodyPanel;

    public RichTextBox Body => this.body;

    public TextBox HeaderBox => this.headerBox;

    public DividerLine TopDivider => this.topDivider;

    /// <summary>
    /// Both controls are required. A null either way throws ArgumentNullException before any
    /// styling happens.
    /// </summary>
    public ConversationView(RichTextBox a, TextBox b)
    {
        this.body = a ?? throw new ArgumentNullException(StringTable.BodyArgName());
        this.headerBox = b ?? throw new ArgumentNullException(StringTable.HeaderBoxArgName());
        base.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, value: true);
        this.BackColor = ThemeColors.DarkGreen;
        this.DoubleBuffered = true;
        this.topDivider = new DividerLine
        {
            Dock = DockStyle.Top
        };
        this.headerPanel = new Panel
        {
            Dock = DockStyle.Bottom,
            Height = 42,
            BackColor = ThemeColors.DeepGreen,
            Padding = new Padding(18, 12, 18, 12)
        };
        this.titleLabel = new Label
        {
            Text = StringTable.GetString131(),
            ForeColor = ThemeColors.GreenColor,
            Font = new Font(StringTable.TitleFontName(), 12f, FontStyle.Bold),
            AutoSize = true,
            Location = new Point(8, 9),
            BackColor = Color.Transparent
        };
        this.HeaderBox.BorderStyle = BorderStyle.None;
        this.HeaderBox.BackColor = ThemeColors.DeepGreen;
        this.HeaderBox.ForeColor = ThemeColors.LightGray;
        this.HeaderBox.Font = new Font(StringTable.GetString101(), 9.5f);
        this.headerPanel.Controls.Add(this.HeaderBox);
        this.headerPanel.Controls.Add(this.titleLabel);
        this.headerPanel.Resize += OnHeaderResize;
        this.bottomDivider = new DividerLine
        {
            Dock = DockStyle.Bottom
        };
        this.bodyPanel = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = ThemeColors.DarkGreen,
            Padding = new Padding(12, 8, 8, 4)
        };
        this.Body.BorderStyle = BorderStyle.None;
        this.Body.BackColor = ThemeColors.DarkGreen;
        this.Body.ForeColor = ThemeColors.LightGray;
        this.Body.Dock = DockStyle.Fill;
        this.Body.ScrollBars = RichTextBoxScrollBars.Vertical;
        this.bodyPanel.Controls.Add(this.Body);
        // WinForms lays out docked controls in reverse order of adding. The Fill panel is added
        // first, so it takes whatever space the top divider, the bottom strip and the divider
        // above that strip leave.
        base.Controls.Add(this.bodyPanel);
        base.Controls.Add(this.bottomDivider);
        base.Controls.Add(this.headerPanel);
        base.Controls.Add(this.TopDivider);
        base.HandleCreated += OnViewHandleCreated;
    }

    /// <summary>
    /// Puts the title 8 px in and centred vertically, and the text box 6 px to its right, reaching
    /// to 12 px from the edge.
    /// </summary>
    private void LayoutHeader()
    {
        this.titleLabel.Location = new Point(8, (this.headerPanel.Height - this.titleLabel.Height) / 2);
        int boxLeft = this.titleLabel.Right + 6;
        int boxWidth = this.headerPanel.Width - boxLeft - 12;
        // With the 42 px strip and 24 px of vertical padding, the box height is 18 and its top is
        // 12. The height is then raised to 20, so the box spans 12 to 32.
        int boxHeight = this.headerPanel.Height - this.headerPanel.Padding.Vertical;
        int boxTop = (this.headerPanel.Height - boxHeight) / 2;
        // Enforces a minimum of 50 by 20 px, so a narrow strip can push the box past the right
        // edge.
        this.HeaderBox.SetBounds(boxLeft, boxTop, System.Math.Max(50, boxWidth), System.Math.Max(20, boxHeight));
    }

    private void OnHeaderResize(object s, EventArgs a)
    {
        LayoutHeader();
    }

    /// <summary>
    /// Header layout runs once here, after the handle exists, and then on every resize of the
    /// strip.
    /// </summary>
    private void OnViewHandleCreated(object s, EventArgs a)
    {
        LayoutHeader();
    }
}
