/*
 * Runs a timed fishing minigame window. The constructor unhooks GameClock's own Tick handler and
 * starts a background timer; every 100 ms that timer marshals PollTick onto the UI thread, so
 * GameClock.Enabled acts only as the "game running" flag. OnStartClick resets the state, sets the
 * target from the number of filled item slots, and enables that flag. Each OnGameTick then moves
 * the gauge from the pull and release input, adds progress while the gauge sits in a band, and
 * ends the round by reporting success or failure through the overlay. EndGame and the close button
 * stop the round from outside.
 */
namespace App.Ui;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Overlay;

public class FishingForm : BaseForm
{
  private System.Threading.Timer pollTimer;

  private SpriteSheet sprites;

  /// <summary>
  /// Gauge value, kept between 0 and 199 during play; RefreshSprites scales it into gaugeHeight.
  /// </summary>
  private double gaugePosition;

  /// <summary>
  /// Whole seconds left, recomputed each tick from startTicks, so it can go negative once the limit
  /// passes.
  /// </summary>
  private int timeLeft = 30;

  private int timeLimit = 30;

  private int progress;

  /// <summary>
  /// Score needed for the timed win, set to 65 plus 5 per filled slot when the game starts.
  /// </summary>
  private int targetProgress = 70;

  private int progressMax = 100;

  private double velocity;

  private int gaugeHeight = 50;

  private int timeBarWidth = 35;

  private int progressWidth = 170;

  private int frame;

  private bool loaded;

  private bool isPulling;

  private bool isReleasing;

  private double gaugeMax = 100.0;

  /// <summary>
  /// Timestamped pull and release events, capped at MaxInputLog and sent with a success result.
  /// </summary>
  private readonly List<string> inputLog = [];

  private const int MaxInputLog = 120;

  /// <summary>
  /// Reel power kept in 0..1; it blends the velocity target between full sink and full pull.
  /// </summary>
  private double reelPower;

  private double smoothedVelocity;

  /// <summary>
  /// Starting score from SetBaseScore; progress is always this plus the whole part of
  /// bonusProgress.
  /// </summary>
  private int baseProgress;

  private long startTicks;

  private long lastTicks;

  /// <summary>
  /// Fractional score earned while the gauge stays in the bonus band.
  /// </summary>
  private double bonusProgress;

  private double pullStrength = 2.1;

  private double sinkStrength = 1.1;

  private double acceleration = 0.12;

  private double decay = 0.012;

  private Button closeButton;

  private Button startButton;

  private PictureBox progressBox;

  private PictureBox releaseBox;

  private PictureBox pullBox;

  private Label timeLabel;

  public PictureBox StatusIcon;

  private PictureBox gaugeBox;

  private PictureBox logoBox;

  private PictureBox titleBox;

  private PictureBox sceneBox;

  public System.Windows.Forms.Timer GameClock;

  public ItemSlot TopSlot;

  public ItemSlot MiddleLeftSlot;

  public ItemSlot MiddleRightSlot;

  public ItemSlot BottomLeftSlot;

  public ItemSlot BottomRightSlot;

  private IContainer components = null;

  public FishingForm()
  {
    InitializeComponent();
    WindowDarkMode.ApplyDarkMode(this);
    // InitializeComponent subscribed OnGameTick to GameClock.Tick; removing it leaves the poll
    // timer as the only driver, so ticks do not run twice.
    GameClock.Tick -= OnGameTick;
    pollTimer = new System.Threading.Timer(OnPollTimer, null, 100, 100);
  }

  protected override void OnVisibleChanged(EventArgs a)
  {
    base.OnVisibleChanged(a);
    // The overlay may not exist yet or may already be disposed; its window is only adjusted when
    // it is live.
    if (OverlayForm.Instance() == null || OverlayForm.Instance().IsDisposed)
    {
      return;
    }
    if (base.Visible)
    {
      if (OverlayForm.Instance().WindowState == FormWindowState.Minimized)
      {
        OverlayForm.Instance().PinWindow();
      }
    }
    else
    {
      OverlayForm.Instance().RefreshVisibility();
    }
  }

  private void OnFormLoad(object sender, EventArgs e)
  {
    // Every handler that draws uses sprites, so they must not run before this load handler assigns
    // it.
    sprites = ResourceLoader.GetTileSet(StringTable.FishingTilesetName(), 0u);
    sprites.GetFrame(0u, 0).DrawTo(logoBox);
    sprites.GetFrame(0u, 1).DrawTo(titleBox);
    sprites.GetFrame(0u, 3).DrawTo(sceneBox, 0, 0, 0, 0, 1000, 1000);
    sprites.GetFrame(0u, 14).DrawTo(sceneBox, 168, 0, 0, 0, 338, 405);
    sprites.GetFrame(0u, 8).DrawTo(sceneBox, 40, 40, 0, 0, 285, 150);
    sprites.GetFrame(0u, 9).DrawTo(sceneBox, 40, 150, 0, 0, 240, 330);
    sprites.GetFrame(0u, 20).DrawTo(sceneBox, 40, 290, 0, 0, 250, 350);
    sprites.GetFrame(0u, 4).DrawTo(StatusIcon, 0, 0, 0, 0, 33, 45);
    sprites.GetFrame(0u, 5).DrawTo(releaseBox, 0, 0, 0, 0, 70, 61);
    sprites.GetFrame(0u, 7).DrawTo(pullBox, 0, 0, 0, 0, 70, 66);
    sprites.GetFrame(0u, 6).DrawTo(gaugeBox, 0, 0, 0, 0, 60, 280);
    sprites.GetFrame(0u, 13).DrawTo(progressBox, 0, 0, 0, 0, 215, 40);
    ConfigureSlots();
    // ResetGame checks this flag so it does not redraw sprites before the tile set exists.
    loaded = true;
  }

  public void ResetGame()
  {
    gaugePosition = 0.0;
    // timeLeft is zeroed here and set again to timeLimit only when the next game starts.
    timeLeft = 0;
    progress = 0;
    velocity = 0.0;
    reelPower = 0.0;
    smoothedVelocity = 0.0;
    if (loaded)
    {
      ButtonStyler.UnmarkButton(startButton);
      RefreshSprites();
    }
    TopSlot.Item = null;
    MiddleLeftSlot.Item = null;
    MiddleRightSlot.Item = null;
    BottomLeftSlot.Item = null;
    BottomRightSlot.Item = null;
    RefreshSlots();
    // Shows the form even if it was hidden by EndGame or by a finished round.
    base.Visible = true;
  }

  public void RefreshSprites()
  {
    // frame % 5 and frame % 6 drive two animations at different periods, so together they repeat
    // every 30 ticks.
    if (frame % 5 == 0)
    {
      sprites.GetFrame(0u, 27).DrawTo(sceneBox, 40, 40, 0, 0, 285, 150);
    }
    if (frame % 5 == 1)
    {
      sprites.GetFrame(0u, 28).DrawTo(sceneBox, 40, 40, 0, 0, 285, 150);
    }
    if (frame % 5 == 2)
    {
      sprites.GetFrame(0u, 29).DrawTo(sceneBox, 40, 40, 0, 0, 285, 150);
    }
    if (frame % 5 == 3)
    {
      sprites.GetFrame(0u, 30).DrawTo(sceneBox, 40, 40, 0, 0, 285, 150);
    }
    if (frame % 5 == 4)
    {
      sprites.GetFrame(0u, 31).DrawTo(sceneBox, 40, 40, 0, 0, 285, 150);
    }
    if (frame % 6 == 0)
    {
      sprites.GetFrame(0u, 21).DrawTo(sceneBox, 40, 290, 0, 0, 250, 350);
    }
    if (frame % 6 == 1)
    {
      sprites.GetFrame(0u, 22).DrawTo(sceneBox, 40, 290, 0, 0, 250, 350);
    }
    if (frame % 6 == 2)
    {
      sprites.GetFrame(0u, 23).DrawTo(sceneBox, 40, 290, 0, 0, 250, 350);
    }
    if (frame % 6 == 3)
    {
      sprites.GetFrame(0u, 24).DrawTo(sceneBox, 40, 290, 0, 0, 250, 350);
    }
    if (frame % 6 == 4)
    {
      sprites.GetFrame(0u, 25).DrawTo(sceneBox, 40, 290, 0, 0, 250, 350);
    }
    if (frame % 6 == 5)
    {
      sprites.GetFrame(0u, 26).DrawTo(sceneBox, 40, 290, 0, 0, 250, 350);
    }
    try
    {
      // With gaugeMax 200 during play, a gaugePosition of 107 gives (int)(107 / 200 * 140) = 74,
      // inside the bonus band.
      gaugeHeight = (int)(gaugePosition / gaugeMax * 140.0);
      // The cast truncates toward zero, so timeLeft 0 gives 0 and timeLeft -1 gives (int)(-1.17) =
      // -1; OnGameTick uses these two values to end the round.
      timeBarWidth = (int)((double)timeLeft / timeLimit * 35.0);
      progressWidth = (int)((double)progress / progressMax * 210.0);
    }
    catch
    {
    }
    sprites.GetFrame(0u, 6).DrawTo(gaugeBox, 0, 140, 60, 140);
    sprites.GetFrame(0u, 6).DrawTo(gaugeBox, 0, 0, 60, 140 - gaugeHeight);
    sprites.GetFrame(0u, 13).DrawTo(progressBox, 0, 0, 215, 45);
    // Marks the target; with targetProgress 70 the drawn width is 5 + 147 = 152.
    sprites.GetFrame(0u, 13).DrawTo(progressBox, 0, 45, 5 + (int)((double)targetProgress / progressMax * 210.0), 45);
    sprites.GetFrame(0u, 13).DrawTo(progressBox, 0, 90, 5 + progressWidth, 45);
  }

  public ItemSlot[] GetSlots()
  {
    // Array order matches the SourceId values 0 to 4 set in ConfigureSlots.
    return [TopSlot, MiddleLeftSlot, MiddleRightSlot, BottomLeftSlot, BottomRightSlot];
  }

  public void RefreshSlots()
  {
    TopSlot.RefreshSlot();
    MiddleLeftSlot.RefreshSlot();
    MiddleRightSlot.RefreshSlot();
    BottomLeftSlot.RefreshSlot();
    BottomRightSlot.RefreshSlot();
  }

  public void ConfigureSlots()
  {
    TopSlot.SubMode = 1;
    MiddleLeftSlot.SubMode = 1;
    MiddleRightSlot.SubMode = 1;
    BottomLeftSlot.SubMode = 1;
    BottomRightSlot.SubMode = 1;
    TopSlot.Mode = 3;
    MiddleLeftSlot.Mode = 3;
    MiddleRightSlot.Mode = 3;
    BottomLeftSlot.Mode = 3;
    BottomRightSlot.Mode = 3;
    TopSlot.SourceId = 0;
    MiddleLeftSlot.SourceId = 1;
    MiddleRightSlot.SourceId = 2;
    BottomLeftSlot.SourceId = 3;
    BottomRightSlot.SourceId = 4;
    TopSlot.AllowPlace = true;
    MiddleLeftSlot.AllowPlace = true;
    MiddleRightSlot.AllowPlace = true;
    BottomLeftSlot.AllowPlace = true;
    BottomRightSlot.AllowPlace = true;
    TopSlot.IsInteractive = true;
    MiddleLeftSlot.IsInteractive = true;
    MiddleRightSlot.IsInteractive = true;
    BottomLeftSlot.IsInteractive = true;
    BottomRightSlot.IsInteractive = true;
    TopSlot.RefreshSlot();
    MiddleLeftSlot.RefreshSlot();
    MiddleRightSlot.RefreshSlot();
    BottomLeftSlot.RefreshSlot();
    BottomRightSlot.RefreshSlot();
  }

  private void OnReleaseMouseDown(object a, MouseEventArgs b)
  {
    OverlayForm.Instance().PlayEffectAsync(string.Format(StringTable.EffectFormat(), 127));
    sprites.GetFrame(0u, 5).DrawTo(releaseBox, 0, 0, 0, 122, 70, 61);
    isReleasing = true;
    // Each press draws a new sink strength in 0.9..1.4 and a new acceleration.
    RandomizeSink();
    LogInput(StringTable.ReleaseDownFlag());
  }

  private void OnReleaseMouseUp(object a, MouseEventArgs b)
  {
    sprites.GetFrame(0u, 5).DrawTo(releaseBox, 0, 0, 0, 0, 70, 61);
    isReleasing = false;
    LogInput(StringTable.ReleaseUpFlag());
  }

  private void OnReleaseMouseLeave(object a, EventArgs b)
  {
    sprites.GetFrame(0u, 5).DrawTo(releaseBox, 0, 0, 0, 0, 70, 61);
  }

  private void OnPullMouseDown(object a, MouseEventArgs b)
  {
    OverlayForm.Instance().PlayEffectAsync(string.Format(StringTable.EffectFormat(), 126));
    sprites.GetFrame(0u, 7).DrawTo(pullBox, 0, 0, 0, 134, 70, 70);
    isPulling = true;
    // A press adds a burst of power on top of the per-tick increase: from 0.8 it jumps to 1.0, not
    // 1.25.
    reelPower = Math.Min(1.0, reelPower + 0.45);
    RandomizePull();
    LogInput(StringTable.PullDownFlag());
  }

  private void OnPullMouseEnter(object a, EventArgs b)
  {
    sprites.GetFrame(0u, 7).DrawTo(pullBox, 0, 0, 0, 67, 70, 70);
  }

  private void OnPullMouseLeave(object a, EventArgs b)
  {
    sprites.GetFrame(0u, 7).DrawTo(pullBox, 0, 0, 0, 0, 70, 70);
  }

  private void OnPullMouseUp(object a, MouseEventArgs b)
  {
    sprites.GetFrame(0u, 7).DrawTo(pullBox, 0, 0, 0, 0, 70, 70);
    isPulling = false;
    LogInput(StringTable.GetString58());
  }

  private void OnReleaseMouseMove(object a, MouseEventArgs b)
  {
  }

  private void OnReleaseMouseEnter(object a, EventArgs b)
  {
    sprites.GetFrame(0u, 5).DrawTo(releaseBox, 0, 0, 0, 61, 70, 61);
  }

  private void LogInput(string a)
  {
    // Events are recorded only while a game runs, and at most 120 per game.
    if (GameClock.Enabled && inputLog.Count < MaxInputLog)
    {
      // Elapsed time is kept in tenths of a second, e.g. 2350 ms after the start is logged as 23.
      long num = (Environment.TickCount64 - startTicks) / 100;
      inputLog.Add(a + num);
    }
  }

  private void RandomizePull()
  {
    // Pull strength ranges over 1.8..2.4, acceleration over 0.09..0.16 and decay over
    // 0.008..0.016; release also redraws acceleration, so the most recent press decides it.
    pullStrength = 1.8 + Random.Shared.NextDouble() * 0.6;
    acceleration = 0.09 + Random.Shared.NextDouble() * 0.07;
    decay = 0.008 + Random.Shared.NextDouble() * 0.008;
  }

  private void RandomizeSink()
  {
    sinkStrength = 0.9 + Random.Shared.NextDouble() * 0.5;
    acceleration = 0.09 + Random.Shared.NextDouble() * 0.07;
  }

  /// <summary>
  /// Also sets progress so the bar shows the base score before a start.
  /// </summary>
  public void SetBaseScore(int a)
  {
    baseProgress = a;
    progress = a;
    RefreshSprites();
  }

  private void OnGameTick(object a, EventArgs b)
  {
    Random random = new Random();
    frame++;
    // Redraws first, so gaugeHeight and timeBarWidth read below still come from the previous
    // tick's values.
    RefreshSprites();
    long tickCount = Environment.TickCount64;
    // Real milliseconds since the last tick; the gauge and bonus scale by it, so late ticks do not
    // slow the game.
    double num = Math.Max(0L, tickCount - lastTicks);
    lastTicks = tickCount;
    timeLeft = timeLimit - (int)((tickCount - startTicks) / 1000);
    if (isPulling)
    {
      // Holding pull adds 0.12 per tick; holding release subtracts 0.12; with neither held, power
      // decays by the random decay.
      reelPower = Math.Min(1.0, reelPower + 0.12);
    }
    if (isReleasing)
    {
      reelPower = Math.Max(0.0, reelPower - 0.12);
    }
    else if (!isPulling)
    {
      reelPower = Math.Max(0.0, reelPower - decay);
    }
    // The target runs from -sinkStrength at power 0 to pullStrength at power 1; with sink 1.1,
    // pull 2.1 and power 0.5 it is -1.1 + 3.2 * 0.5 = 0.5.
    double num2 = -sinkStrength + (pullStrength + sinkStrength) * reelPower;
    if (isReleasing && reelPower <= 0.0)
    {
      // Holding release with no power left sinks faster, e.g. -1.1 becomes -1.6.
      num2 -= 0.5;
    }
    // The smoothed velocity moves toward the target by at most acceleration per tick and never
    // overshoots it.
    if (smoothedVelocity < num2)
    {
      smoothedVelocity = Math.Min(num2, smoothedVelocity + acceleration);
    }
    else if (smoothedVelocity > num2)
    {
      smoothedVelocity = Math.Max(num2, smoothedVelocity - acceleration);
    }
    // Adds jitter of at most ±0.05 on top of the smoothed velocity.
    velocity = smoothedVelocity + (random.NextDouble() - 0.5) * 0.1;
    // The band is 70..80 of 140 gauge pixels, about gaugePosition 100..115 at gaugeMax 200; each
    // 100 ms spent there adds one point.
    if (gaugeHeight >= 70 && gaugeHeight <= 80)
    {
      bonusProgress += num / 100.0;
    }
    progress = baseProgress + (int)bonusProgress;
    // A normal 100 ms tick moves the gauge by exactly velocity; a long stall is capped at three
    // times that.
    gaugePosition += velocity * Math.Min(3.0, num / 100.0);
    if (gaugePosition <= 0.0)
    {
      gaugePosition = 0.0;
    }
    if (gaugePosition >= 200.0)
    {
      gaugePosition = 199.0;
    }
    TimeSpan timeSpan = TimeSpan.FromSeconds(timeLeft);
    try
    {
      timeLabel.Text = string.Format(StringTable.TimerFormat(), timeSpan.Minutes, timeSpan.Seconds);
    }
    catch
    {
    }
    // Reaching 100 wins at once. The checks are chained, so one tick reports at most one result.
    if (progress >= 100)
    {
      GameClock.Enabled = false;
      Dictionary<string, string> dictionary = new Dictionary<string, string>
      {
        { StringTable.ResultKey(), StringTable.SuccessResult() },
        {
          StringTable.FlagsKey(),
          string.Join(StringTable.FlagSeparator(), inputLog)
        }
      };
      OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(dictionary));
      OverlayForm.Instance().isPaused = false;
      OverlayForm.Instance().StopHotkeys();
      base.Visible = false;
    }
    else if (progress >= targetProgress && timeBarWidth == 0)
    {
      // Reached on the tick where timeBarWidth is exactly 0, i.e. after timeLeft hit 0, and only
      // if the target is met; otherwise play continues until the width goes negative.
      GameClock.Enabled = false;
      Dictionary<string, string> dictionary2 = new Dictionary<string, string>
      {
        { StringTable.ResultKey(), StringTable.SuccessResult() },
        {
          StringTable.FlagsKey(),
          string.Join(StringTable.FlagSeparator(), inputLog)
        }
      };
      OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(dictionary2));
      OverlayForm.Instance().isPaused = false;
      OverlayForm.Instance().StopHotkeys();
      base.Visible = false;
    }
    else if (timeBarWidth < 0)
    {
      // Fails once the clock shows -1 second, with no input log attached.
      GameClock.Enabled = false;
      OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(new Dictionary<string, string> { { StringTable.ResultKey(), StringTable.FailResult() } }));
      OverlayForm.Instance().isPaused = false;
      OverlayForm.Instance().StopHotkeys();
      base.Visible = false;
    }
  }

  private void OnStartClick(object a, EventArgs b)
  {
    // A marked button means a game is already running; EndGame unmarks it.
    if (ButtonStyler.IsMarked(startButton))
    {
      return;
    }
    // Pauses the overlay and starts hotkeys for the length of the game; every end path undoes
    // both.
    OverlayForm.Instance().isPaused = true;
    OverlayForm.Instance().StartHotkeys();
    ButtonStyler.MarkButton(startButton);
    timeLimit = 30;
    timeLeft = timeLimit;
    velocity = 0.0;
    reelPower = 0.0;
    smoothedVelocity = 0.0;
    RandomizeSink();
    gaugePosition = 0.0;
    // The gauge range doubles from the field's initial 100, so gaugeHeight maps 0..199 onto 140
    // pixels.
    gaugeMax = 200.0;
    frame = 0;
    isPulling = false;
    isReleasing = false;
    try
    {
      sprites.GetFrame(0u, 7).DrawTo(pullBox, 0, 0, 0, 0, 70, 70);
      sprites.GetFrame(0u, 5).DrawTo(releaseBox, 0, 0, 0, 0, 70, 61);
    }
    catch
    {
    }
    // Counts filled slots: 0 gives target 65 and 5 gives 90, 5 points per slot.
    int num = 0;
    if (TopSlot.Item != null)
    {
      num++;
    }
    if (MiddleLeftSlot.Item != null)
    {
      num++;
    }
    if (MiddleRightSlot.Item != null)
    {
      num++;
    }
    if (BottomLeftSlot.Item != null)
    {
      num++;
    }
    if (BottomRightSlot.Item != null)
    {
      num++;
    }
    if (num == 0)
    {
      targetProgress = 65;
    }
    else if (num == 1)
    {
      targetProgress = 70;
    }
    else if (num == 2)
    {
      targetProgress = 75;
    }
    else if (num == 3)
    {
      targetProgress = 80;
    }
    else if (num == 4)
    {
      targetProgress = 85;
    }
    else if (num == 5)
    {
      targetProgress = 90;
    }
    progress = baseProgress;
    progressMax = 100;
    RefreshSprites();
    try
    {
      TimeSpan timeSpan = TimeSpan.FromSeconds(timeLeft);
      timeLabel.Text = string.Format(StringTable.TimerFormat(), timeSpan.Minutes, timeSpan.Seconds);
    }
    catch
    {
    }
    // The clock base is set after the redraw, and enabling GameClock below is what lets the poll
    // timer start ticking.
    startTicks = Environment.TickCount64;
    lastTicks = startTicks;
    bonusProgress = 0.0;
    inputLog.Clear();
    GameClock.Interval = 100;
    GameClock.Enabled = true;
    Dictionary<string, string> dictionary = new Dictionary<string, string>
    {
      { StringTable.ResultKey(), StringTable.StartedResult() },
      { StringTable.StatusKey(), StringTable.FishingStatus() }
    };
    OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(dictionary));
  }

  public void ClearSlots()
  {
    TopSlot.Item = null;
    TopSlot.RefreshSlot();
    MiddleLeftSlot.Item = null;
    MiddleLeftSlot.RefreshSlot();
    MiddleRightSlot.Item = null;
    MiddleRightSlot.RefreshSlot();
    BottomLeftSlot.Item = null;
    BottomLeftSlot.RefreshSlot();
    BottomRightSlot.Item = null;
    BottomRightSlot.RefreshSlot();
  }

  public void EndGame()
  {
    GameClock.Enabled = false;
    // Every item whose state differs from one table string is set to another.
    foreach (KeyValuePair<long, Quavarex.GameItem> entry in OverlayForm.GameItems)
    {
      if (entry.Value.state != StringTable.GetString53())
      {
        entry.Value.state = StringTable.GetString31();
      }
    }
    TopSlot.Item = null;
    MiddleLeftSlot.Item = null;
    MiddleRightSlot.Item = null;
    BottomLeftSlot.Item = null;
    BottomRightSlot.Item = null;
    // Ending from outside always reports a failure, even mid-game.
    OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(new Dictionary<string, string> { { StringTable.ResultKey(), StringTable.FailResult() } }));
    // Unmarking lets OnStartClick run again the next time.
    ButtonStyler.UnmarkButton(startButton);
    OverlayForm.GetSettingsForm().Candidates.Refresh();
    OverlayForm.Instance().isPaused = false;
    OverlayForm.Instance().StopHotkeys();
    base.Visible = false;
  }

  private void OnCloseClick(object a, EventArgs b)
  {
    EndGame();
  }

  private void OnFormClosing(object a, FormClosingEventArgs b)
  {
    // Runs for any close reason; only a user close is then cancelled.
    EndGame();
    // A user close is cancelled, so the window only hides and the form stays reusable.
    b.Cancel = b.CloseReason == CloseReason.UserClosing;
  }

  protected override void Dispose(bool a)
  {
    if (a && components != null)
    {
      components.Dispose();
    }
    base.Dispose(a);
  }

  /// <summary>
  /// Builds and places all controls and wires their handlers; GameClock.Tick is subscribed here and
  /// then removed by the constructor.
  /// </summary>
  private void InitializeComponent()
  {
    components = new Container();
    closeButton = new Button();
    startButton = new Button();
    progressBox = new PictureBox();
    timeLabel = new Label();
    releaseBox = new PictureBox();
    StatusIcon = new PictureBox();
    pullBox = new PictureBox();
    gaugeBox = new PictureBox();
    logoBox = new PictureBox();
    titleBox = new PictureBox();
    sceneBox = new PictureBox();
    GameClock = new System.Windows.Forms.Timer(components);
    BottomRightSlot = new ItemSlot();
    BottomLeftSlot = new ItemSlot();
    MiddleRightSlot = new ItemSlot();
    MiddleLeftSlot = new ItemSlot();
    TopSlot = new ItemSlot();
    ((ISupportInitialize)progressBox).BeginInit();
    ((ISupportInitialize)releaseBox).BeginInit();
    ((ISupportInitialize)StatusIcon).BeginInit();
    ((ISupportInitialize)pullBox).BeginInit();
    ((ISupportInitialize)gaugeBox).BeginInit();
    ((ISupportInitialize)logoBox).BeginInit();
    ((ISupportInitialize)titleBox).BeginInit();
    ((ISupportInitialize)sceneBox).BeginInit();
    SuspendLayout();
    closeButton.BackColor = Color.FromArgb(70, 70, 70);
    closeButton.FlatAppearance.BorderSize = 0;
    closeButton.FlatStyle = FlatStyle.Flat;
    closeButton.ForeColor = Color.White;
    closeButton.Location = new Point(258, 496);
    closeButton.Name = StringTable.GetString130();
    closeButton.Size = new Size(77, 21);
    closeButton.TabIndex = 15;
    closeButton.Text = StringTable.CloseButtonText();
    closeButton.Cursor = Cursors.Hand;
    closeButton.Click += OnCloseClick;
    startButton.BackColor = Color.FromArgb(70, 70, 70);
    startButton.FlatAppearance.BorderSize = 0;
    startButton.FlatStyle = FlatStyle.Flat;
    startButton.ForeColor = Color.White;
    startButton.Location = new Point(258, 469);
    startButton.Name = StringTable.StartButtonName();
    startButton.Size = new Size(77, 21);
    startButton.TabIndex = 14;
    startButton.Text = StringTable.StartButtonText();
    startButton.Cursor = Cursors.Hand;
    startButton.Click += OnStartClick;
    progressBox.Location = new Point(33, 472);
    progressBox.Name = StringTable.ProgressBoxName();
    progressBox.Size = new Size(215, 40);
    progressBox.TabIndex = 13;
    progressBox.TabStop = false;
    timeLabel.AutoSize = true;
    timeLabel.BackColor = Color.Transparent;
    timeLabel.ForeColor = Color.White;
    timeLabel.Location = new Point(283, 126);
    timeLabel.Name = StringTable.TimeLabelName();
    timeLabel.Size = new Size(31, 15);
    timeLabel.TabIndex = 12;
    timeLabel.Text = StringTable.TimeLabelText();
    releaseBox.BackColor = Color.Transparent;
    releaseBox.Location = new Point(258, 156);
    releaseBox.Name = StringTable.ReleaseBoxName();
    releaseBox.Size = new Size(71, 61);
    releaseBox.TabIndex = 11;
    releaseBox.TabStop = false;
    releaseBox.MouseDown += OnReleaseMouseDown;
    releaseBox.MouseEnter += OnReleaseMouseEnter;
    releaseBox.MouseLeave += OnReleaseMouseLeave;
    releaseBox.MouseMove += OnReleaseMouseMove;
    releaseBox.MouseUp += OnReleaseMouseUp;
    StatusIcon.BackColor = Color.Transparent;
    StatusIcon.Location = new Point(283, 77);
    StatusIcon.Name = StringTable.StatusIconName();
    StatusIcon.Size = new Size(32, 45);
    StatusIcon.TabIndex = 10;
    StatusIcon.TabStop = false;
    pullBox.BackColor = Color.Transparent;
    pullBox.Location = new Point(258, 363);
    pullBox.Name = StringTable.PullBoxName();
    pullBox.Size = new Size(71, 61);
    pullBox.TabIndex = 9;
    pullBox.TabStop = false;
    pullBox.MouseDown += OnPullMouseDown;
    pullBox.MouseEnter += OnPullMouseEnter;
    pullBox.MouseLeave += OnPullMouseLeave;
    pullBox.MouseUp += OnPullMouseUp;
    gaugeBox.BackColor = Color.Transparent;
    gaugeBox.Location = new Point(266, 221);
    gaugeBox.Name = StringTable.GaugeBoxName();
    gaugeBox.Size = new Size(60, 141);
    gaugeBox.TabIndex = 36;
    gaugeBox.TabStop = false;
    logoBox.Location = new Point(91, 2);
    logoBox.Name = StringTable.LogoBoxName();
    logoBox.Size = new Size(44, 51);
    logoBox.TabIndex = 43;
    logoBox.TabStop = false;
    titleBox.Location = new Point(144, 10);
    titleBox.Name = StringTable.TitleBoxName();
    titleBox.Size = new Size(118, 44);
    titleBox.TabIndex = 44;
    titleBox.TabStop = false;
    sceneBox.BackColor = Color.Transparent;
    sceneBox.Location = new Point(12, 58);
    sceneBox.Name = StringTable.SceneBoxName();
    sceneBox.Size = new Size(357, 405);
    sceneBox.TabIndex = 45;
    sceneBox.TabStop = false;
    GameClock.Tick += OnGameTick;
    BottomRightSlot.AllowDrop = true;
    BottomRightSlot.BackColor = Color.Black;
    BottomRightSlot.BorderStyle = BorderStyle.FixedSingle;
    BottomRightSlot.Location = new Point(168, 308);
    BottomRightSlot.Name = StringTable.BottomRightSlotName();
    BottomRightSlot.Size = new Size(36, 36);
    BottomRightSlot.TabIndex = 50;
    BottomLeftSlot.AllowDrop = true;
    BottomLeftSlot.BackColor = Color.Black;
    BottomLeftSlot.BorderStyle = BorderStyle.FixedSingle;
    BottomLeftSlot.Location = new Point(108, 308);
    BottomLeftSlot.Name = StringTable.BottomLeftSlotName();
    BottomLeftSlot.Size = new Size(36, 36);
    BottomLeftSlot.TabIndex = 49;
    MiddleRightSlot.AllowDrop = true;
    MiddleRightSlot.BackColor = Color.Black;
    MiddleRightSlot.BorderStyle = BorderStyle.FixedSingle;
    MiddleRightSlot.Location = new Point(168, 265);
    MiddleRightSlot.Name = StringTable.MiddleRightSlotName();
    MiddleRightSlot.Size = new Size(36, 36);
    MiddleRightSlot.TabIndex = 48;
    MiddleLeftSlot.AllowDrop = true;
    MiddleLeftSlot.BackColor = Color.Black;
    MiddleLeftSlot.BorderStyle = BorderStyle.FixedSingle;
    MiddleLeftSlot.Location = new Point(107, 265);
    MiddleLeftSlot.Name = StringTable.MiddleLeftSlotName();
    MiddleLeftSlot.Size = new Size(36, 36);
    MiddleLeftSlot.TabIndex = 47;
    TopSlot.AllowDrop = true;
    TopSlot.BackColor = Color.Black;
    TopSlot.BorderStyle = BorderStyle.FixedSingle;
    TopSlot.Location = new Point(139, 222);
    TopSlot.Name = StringTable.TopSlotName();
    TopSlot.Size = new Size(36, 36);
    TopSlot.TabIndex = 46;
    AutoScaleMode = AutoScaleMode.None;
    AutoSizeMode = AutoSizeMode.GrowAndShrink;
    BackColor = Color.FromArgb(23, 59, 21);
    BackgroundImage = Quavarex.Properties.Resources.backgrounds;
    ClientSize = new Size(363, 533);
    Controls.Add(BottomRightSlot);
    Controls.Add(BottomLeftSlot);
    Controls.Add(MiddleRightSlot);
    Controls.Add(MiddleLeftSlot);
    Controls.Add(TopSlot);
    Controls.Add(closeButton);
    Controls.Add(titleBox);
    Controls.Add(startButton);
    Controls.Add(logoBox);
    Controls.Add(progressBox);
    Controls.Add(releaseBox);
    Controls.Add(timeLabel);
    Controls.Add(pullBox);
    Controls.Add(StatusIcon);
    Controls.Add(gaugeBox);
    Controls.Add(sceneBox);
    FormBorderStyle = FormBorderStyle.FixedSingle;
    Name = StringTable.FishingFormName();
    StartPosition = FormStartPosition.CenterScreen;
    Text = StringTable.FishingFormTitle();
    TopMost = true;
    FormClosing += OnFormClosing;
    Load += OnFormLoad;
    ((ISupportInitialize)progressBox).EndInit();
    ((ISupportInitialize)releaseBox).EndInit();
    ((ISupportInitialize)StatusIcon).EndInit();
    ((ISupportInitialize)pullBox).EndInit();
    ((ISupportInitialize)gaugeBox).EndInit();
    ((ISupportInitialize)logoBox).EndInit();
    ((ISupportInitialize)titleBox).EndInit();
    ((ISupportInitialize)sceneBox).EndInit();
    ResumeLayout(false);
    PerformLayout();
  }

  private void OnPollTimer(object state)
  {
    try
    {
      // Runs on a thread-pool thread, so it only checks state and queues the real work onto the UI
      // thread.
      if (IsDisposed || !IsHandleCreated || !GameClock.Enabled)
      {
        return;
      }
      // BeginInvoke can throw if the handle is destroyed after the check; the empty catch drops
      // that tick.
      BeginInvoke(new MethodInvoker(PollTick));
    }
    catch
    {
    }
  }

  private void PollTick()
  {
    // Checked again because a tick queued earlier may have ended the game or closed the form
    // before this one runs.
    if (!IsDisposed && GameClock.Enabled)
    {
      OnGameTick(GameClock, EventArgs.Empty);
    }
  }
}
