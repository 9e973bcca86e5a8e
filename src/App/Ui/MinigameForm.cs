/*
 * Runs a timed minigame in a top-most window. Items go into up to five slots, and the player holds
 * pull and release buttons to steer a position gauge. Start picks the time limit and progress
 * target from the filled-slot count, seeds progress from the power set by SetPower, and enables
 * gameTimer, which serves as the running flag. While that flag is on, a thread-pool timer posts a
 * tick to the UI thread every 100 ms, and each tick moves the gauge and adds progress while it
 * sits in a middle band. Success, timeout and EndGame each send an encoded message through the
 * overlay's ValidateAsync and hide the form so it can be reused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Overlay;

namespace App.Ui;

public class MinigameForm : BaseForm
{
    /// <summary>
    /// Fires every 100 ms on a thread-pool thread from construction on, but only forwards a tick to
    /// the UI thread while gameTimer is enabled.
    /// </summary>
    private System.Threading.Timer _pollTimer;
    private SpriteSheet _gaugeSheet;
    private SpriteSheet _buttonSheet;
    private double _maxPosition = 100.0;
    private double _position;
    private int _timeLeft = 30;
    private int _timeLimit = 30;
    /// <summary>
    /// Kept between 0 and 1. Pulling raises it, releasing or idling lowers it, and it sets the
    /// speed the position moves toward.
    /// </summary>
    private int _progress;
    private int _progressTarget = 100;
    private double _velocity;
    private int _positionHeight = 50;
    private int _timeHeight = 35;
    private int _progressWidth = 170;
    private int _frame;
    private bool _loaded;
    public int slotsUnlocked = 1;
    private int _power;
    private bool _pulling;
    private bool _releasing;
    /// <summary>
    /// Each entry is an action name followed by the deciseconds since start. The entries are sent
    /// joined in the success message.
    /// </summary>
    private readonly List<string> _actions = new List<string>();
    private const int MaxActions = 120;
    /// <summary>
    /// Player input is recorded only while a game runs, and only the first MaxActions entries.
    /// </summary>
    private double _tension;
    private double _speed;
    private double _maxPull = 0.85;
    private double _sinkRate = 0.5;
    private double _acceleration = 0.055;
    private double _tensionDecay = 0.012;
    private long _startTick;
    private long _lastTick;
    private double _bonusProgress;
    private IContainer _components;
    private PictureBox _mainPicture;
    private PictureBox _positionGauge;
    private Panel _controlPanel;
    private PictureBox _releaseButton;
    public PictureBox pointer;
    private PictureBox _pullButton;
    private PictureBox _progressBar;
    private Label _timeLabel;
    private Button _closeButton;
    private Button _startButton;
    public System.Windows.Forms.Timer gameTimer;
    public ItemSlot slotFive;
    public ItemSlot slotFour;
    public ItemSlot slotThree;
    public ItemSlot slotTwo;
    public ItemSlot slotOne;

    public MinigameForm()
    {
        InitializeComponent();
        WindowDarkMode.ApplyDarkMode(this);
        // Removes the handler that InitializeComponent attached, so within this form the tick runs
        // only through _pollTimer and RunTick, and gameTimer.Enabled just marks a running game.
        gameTimer.Tick -= OnGameTick;
        _pollTimer = new System.Threading.Timer(OnPollTimer, null, 100, 100);
    }

    protected override void OnVisibleChanged(EventArgs e)
    {
        base.OnVisibleChanged(e);
        // With no live overlay there is nothing to pin or refresh.
        if (OverlayForm.Instance() == null || OverlayForm.Instance().IsDisposed) return;
        if (Visible)
        {
            if (OverlayForm.Instance().WindowState == FormWindowState.Minimized)
                OverlayForm.Instance().PinWindow();
        }
        else
        {
            OverlayForm.Instance().RefreshVisibility();
        }
    }

    private void OnFormLoad(object sender, EventArgs e)
    {
        _gaugeSheet = ResourceLoader.GetTileSet(StringTable.GaugeSheetName(), 0u);
        _buttonSheet = ResourceLoader.GetTileSet(StringTable.ButtonSheetName(), 0u);
        _gaugeSheet.GetFrame(0u, 6).DrawTo(_mainPicture);
        _buttonSheet.GetFrame(0u, 8).DrawTo(_pullButton, 0, 0, 52, 54);
        _buttonSheet.GetFrame(0u, 9).DrawTo(_releaseButton, 0, 0, 52, 54);
        InitSlots();
        DrawGauges();
        // ResetGame checks this flag before drawing, because the sprite sheets exist only after
        // Load has run.
        _loaded = true;
    }

    public void ResetGame()
    {
        _position = 0.0;
        // A zero time left leaves the time gauge empty until the next start.
        _timeLeft = 0;
        _progress = 0;
        _velocity = 0.0;
        _tension = 0.0;
        _speed = 0.0;
        if (_loaded)
        {
            gameTimer.Enabled = false;
            ButtonStyler.UnmarkButton(_startButton);
            InitSlots();
            DrawGauges();
        }
        slotOne.Item = null;
        slotTwo.Item = null;
        slotThree.Item = null;
        slotFour.Item = null;
        slotFive.Item = null;
        ClearSlots();
        Visible = true;
    }

    public void DrawGauges()
    {
        try
        {
            // Scales the values to pixel sizes. For example, position 50 of 100 gives 50/100*95,
            // which truncates to 47, and progress 70 of 140 gives a width of 85.
            _positionHeight = (int)(_position / _maxPosition * 95.0);
            // Floor rather than truncation makes the height negative as soon as _timeLeft is below
            // zero. For example, -1 of 30 gives floor(-1.17), which is -2. OnGameTick uses this to
            // detect the timeout.
            _timeHeight = (int)Math.Floor((double)_timeLeft / (double)_timeLimit * 35.0);
            _progressWidth = (int)((double)_progress / (double)_progressTarget * 170.0);
        }
        catch { }

        _gaugeSheet.GetFrame(0u, 5).DrawTo(_positionGauge, 0, 95, 20, 95);
        // Each gauge is drawn twice from the same frame, and the second draw's extent shrinks as
        // the scaled value grows.
        _gaugeSheet.GetFrame(0u, 5).DrawTo(_positionGauge, 0, 0, 20, 95 - _positionHeight);
        _gaugeSheet.GetFrame(0u, 3).DrawTo(pointer, 0, 37, 25, 37);
        _gaugeSheet.GetFrame(0u, 3).DrawTo(pointer, 0, 0, 25, 37 - _timeHeight);
        _gaugeSheet.GetFrame(0u, 4).DrawTo(_progressBar, 0, 0, 175, 27);
        _gaugeSheet.GetFrame(0u, 4).DrawTo(_progressBar, 0, 28, 5 + _progressWidth, 27);
        _gaugeSheet.GetFrame(0u, 6).DisplayTransparent(_mainPicture);
        // _frame modulo 3 steps through three 44-pixel rows of the frame, so the overlay animates
        // once per tick while tension is held or release is pressed.
        if (_tension > 0.0)
        {
            if (_frame % 3 == 0) _gaugeSheet.GetFrame(0u, 7).DrawTo(_mainPicture, 44, 0, 0, 0, 180, 44);
            if (_frame % 3 == 1) _gaugeSheet.GetFrame(0u, 7).DrawTo(_mainPicture, 44, 0, 0, 44, 180, 44);
            if (_frame % 3 == 2) _gaugeSheet.GetFrame(0u, 7).DrawTo(_mainPicture, 44, 0, 0, 88, 180, 44);
        }
        if (_releasing)
        {
            if (_frame % 3 == 0) _gaugeSheet.GetFrame(0u, 8).DrawTo(_mainPicture, 44, 0, 0, 0, 180, 44);
            if (_frame % 3 == 1) _gaugeSheet.GetFrame(0u, 8).DrawTo(_mainPicture, 44, 0, 0, 44, 180, 44);
            if (_frame % 3 == 2) _gaugeSheet.GetFrame(0u, 8).DrawTo(_mainPicture, 44, 0, 0, 88, 180, 44);
        }
    }

    public ItemSlot[] GetSlots()
    {
        return new ItemSlot[] { slotOne, slotTwo, slotThree, slotFour, slotFive };
    }

    public void ClearSlots()
    {
        slotOne.RefreshSlot();
        slotTwo.RefreshSlot();
        slotThree.RefreshSlot();
        slotFour.RefreshSlot();
        slotFive.RefreshSlot();
    }

    public void InitSlots()
    {
        slotOne.SubMode = 1;
        slotTwo.SubMode = 1;
        slotThree.SubMode = 1;
        slotFour.SubMode = 1;
        slotFive.SubMode = 1;
        slotOne.Mode = 3;
        slotTwo.Mode = 3;
        slotThree.Mode = 3;
        slotFour.Mode = 3;
        slotFive.Mode = 3;
        slotOne.SourceId = 0;
        slotTwo.SourceId = 1;
        slotThree.SourceId = 2;
        slotFour.SourceId = 3;
        slotFive.SourceId = 4;
        slotOne.AllowPlace = true;
        slotTwo.AllowPlace = true;
        slotThree.AllowPlace = true;
        slotFour.AllowPlace = false;
        slotFive.AllowPlace = false;
        slotOne.IsInteractive = true;
        slotTwo.IsInteractive = true;
        slotThree.IsInteractive = true;
        slotFour.IsInteractive = false;
        slotFive.IsInteractive = false;
        // Slots one to three are always open. slotsUnlocked of 2 opens slot four, and 3 or more
        // also opens slot five.
        if (slotsUnlocked >= 2)
        {
            slotFour.AllowPlace = true;
            slotFour.IsInteractive = true;
        }
        if (slotsUnlocked >= 3)
        {
            slotFive.AllowPlace = true;
            slotFive.IsInteractive = true;
        }
        slotOne.RefreshSlot();
        slotTwo.RefreshSlot();
        slotThree.RefreshSlot();
        slotFour.RefreshSlot();
        slotFive.RefreshSlot();
    }

    public void SetPower(int a)
    {
        _power = a;
        // a is a percentage of the target, and integer division truncates it. For example, target
        // 140 and a 25 give 35.
        _progress = _progressTarget * a / 100;
        DrawGauges();
    }

    private void OnStartClick(object sender, EventArgs e)
    {
        // A marked start button means a game is already running, so a second click is ignored.
        if (ButtonStyler.IsMarked(_startButton)) return;
        OverlayForm.Instance().isPaused = true;
        OverlayForm.Instance().StartHotkeys();
        ButtonStyler.MarkButton(_startButton);
        // Only filled slots count. Zero or one item keeps the 30 s and 100 defaults, and each
        // further item raises both, up to 50 s and 200 for five items.
        int usedSlots = 0;
        if (slotOne.Item != null) usedSlots++;
        if (slotTwo.Item != null) usedSlots++;
        if (slotThree.Item != null) usedSlots++;
        if (slotFour.Item != null) usedSlots++;
        if (slotFive.Item != null) usedSlots++;
        _timeLimit = 30;
        _progressTarget = 100;
        if (usedSlots == 2) { _timeLimit = 35; _progressTarget = 120; }
        if (usedSlots == 3) { _timeLimit = 40; _progressTarget = 140; }
        if (usedSlots == 4) { _timeLimit = 45; _progressTarget = 170; }
        if (usedSlots >= 5) { _timeLimit = 50; _progressTarget = 200; }
        _timeLeft = _timeLimit;
        _position = 0.0;
        _maxPosition = 100.0;
        _velocity = 0.0;
        _tension = 0.0;
        _speed = 0.0;
        RandomizeSink();
        // For example, three items (target 140) with power 50 start the game at 70 progress.
        _progress = _progressTarget * _power / 100;
        _frame = 0;
        _pulling = false;
        _releasing = false;
        try
        {
            _buttonSheet.GetFrame(0u, 8).DrawTo(_pullButton, 0, 0, 52, 52);
            _buttonSheet.GetFrame(0u, 9).DrawTo(_releaseButton, 0, 0, 52, 52);
        }
        catch { }
        DrawGauges();
        try
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds((long)_timeLeft);
            _timeLabel.Text = string.Format(StringTable.TimeFormat(), timeSpan.Minutes, timeSpan.Seconds);
        }
        catch { }
        // Both tick values restart here. Time left and the action timestamps are measured from
        // _startTick, and the per-tick step from _lastTick.
        _startTick = Environment.TickCount64;
        _lastTick = _startTick;
        _bonusProgress = 0.0;
        _actions.Clear();
        gameTimer.Interval = 100;
        gameTimer.Enabled = true;
        Dictionary<string, string> data = new Dictionary<string, string>
        {
            { StringTable.TypeKey(), StringTable.MinigameStartType() },
            { StringTable.DataKey(), StringTable.MinigameStartData() }
        };
        // Reports the start to the overlay before any tick has run.
        OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(data));
    }

    private void LogAction(string a)
    {
        if (!gameTimer.Enabled || _actions.Count >= MaxActions)
            return;
        // For example, a press 2.35 s after start yields the action name plus "23".
        long num = (Environment.TickCount64 - _startTick) / 100;
        _actions.Add(a + num);
    }

    private void RandomizePull()
    {
        // maxPull falls in 0.75 to 0.95, acceleration in 0.04 to 0.07 and tensionDecay in 0.008 to
        // 0.016. Acceleration is also rerolled by RandomizeSink, so the most recently pressed
        // button decides it.
        _maxPull = 0.75 + Random.Shared.NextDouble() * 0.2;
        _acceleration = 0.04 + Random.Shared.NextDouble() * 0.03;
        _tensionDecay = 0.008 + Random.Shared.NextDouble() * 0.008;
    }

    private void RandomizeSink()
    {
        // sinkRate falls in 0.4 to 0.6.
        _sinkRate = 0.4 + Random.Shared.NextDouble() * 0.2;
        _acceleration = 0.04 + Random.Shared.NextDouble() * 0.03;
    }

    private void OnPullMouseDown(object sender, MouseEventArgs e)
    {
        _buttonSheet.GetFrame(0u, 8).DrawTo(_pullButton, 0, 53, 52, 52);
        _pulling = true;
        // Each press adds an immediate 0.45 of tension, on top of the 0.12 per tick while held.
        _tension = Math.Min(1.0, _tension + 0.45);
        RandomizePull();
        LogAction(StringTable.PullDownAction());
        OverlayForm.Instance().PlaySoundAsync(StringTable.ClickSound());
    }

    private void OnPullMouseUp(object sender, MouseEventArgs e)
    {
        _buttonSheet.GetFrame(0u, 8).DrawTo(_pullButton, 0, 0, 52, 52);
        _pulling = false;
        LogAction(StringTable.GetString58());
    }

    private void OnReleaseMouseDown(object sender, MouseEventArgs e)
    {
        _buttonSheet.GetFrame(0u, 9).DrawTo(_releaseButton, 0, 53, 52, 52);
        _releasing = true;
        RandomizeSink();
        LogAction(StringTable.ReleaseDownAction());
        OverlayForm.Instance().PlaySoundAsync(StringTable.ClickSound());
    }

    private void OnReleaseMouseUp(object sender, MouseEventArgs e)
    {
        _buttonSheet.GetFrame(0u, 9).DrawTo(_releaseButton, 0, 0, 52, 52);
        _releasing = false;
        LogAction(StringTable.ReleaseUpAction());
    }

    public void ResetSlots()
    {
        slotOne.Item = null;
        slotOne.RefreshSlot();
        slotTwo.Item = null;
        slotTwo.RefreshSlot();
        slotThree.Item = null;
        slotThree.RefreshSlot();
        slotFour.Item = null;
        slotFour.RefreshSlot();
        slotFive.Item = null;
        slotFive.RefreshSlot();
    }

    public void EndGame()
    {
        gameTimer.Enabled = false;
        // Sets the state of every game item not already in the first state to the second state.
        foreach (KeyValuePair<long, Quavarex.GameItem> keyValuePair in OverlayForm.GameItems)
        {
            if (keyValuePair.Value.state != StringTable.GetString53())
                keyValuePair.Value.state = StringTable.GetString31();
        }
        // Slots are emptied without RefreshSlot, and the form is hidden right after.
        slotOne.Item = null;
        slotTwo.Item = null;
        slotThree.Item = null;
        slotFour.Item = null;
        slotFive.Item = null;
        Dictionary<string, string> data = new Dictionary<string, string>
        {
            { StringTable.TypeKey(), StringTable.MinigameCancelType() }
        };
        OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(data));
        OverlayForm.GetSettingsForm().Candidates.Refresh();
        OverlayForm.Instance().isPaused = false;
        OverlayForm.Instance().StopHotkeys();
        Visible = false;
    }

    private void OnFormClosing(object sender, FormClosingEventArgs e)
    {
        // Runs for every close reason, so any closing also ends the game and sends a cancel.
        EndGame();
        // A user's close is cancelled. The form is only hidden by EndGame and reused for the next
        // game.
        e.Cancel = e.CloseReason == CloseReason.UserClosing;
    }

    private void OnGameTick(object sender, EventArgs e)
    {
        Random random = new Random();
        _frame++;
        DrawGauges();
        long tickCount = Environment.TickCount64;
        // Clamped at zero so a clock step backwards cannot move the gauge in reverse.
        double elapsed = Math.Max(0L, tickCount - _lastTick);
        _lastTick = tickCount;
        // Whole seconds since start. For example, 12.7 s into a 40 s game leaves 28.
        _timeLeft = _timeLimit - (int)((tickCount - _startTick) / 1000L);

        // With both buttons held, the 0.12 added here is removed again by the release branch. With
        // neither held, tension decays at the slower randomized rate.
        if (_pulling) _tension = Math.Min(1.0, _tension + 0.12);
        if (_releasing) _tension = Math.Max(0.0, _tension - 0.12);
        else if (!_pulling) _tension = Math.Max(0.0, _tension - _tensionDecay);

        // Target speed runs from -sinkRate at zero tension to maxPull at full tension. For
        // example, sinkRate 0.5, maxPull 0.85 and tension 0.6 give -0.5 + 1.35*0.6 = 0.31.
        double target = -_sinkRate + (_maxPull + _sinkRate) * _tension;
        // Holding release with no tension left sinks faster, by 0.25 more.
        if (_releasing && _tension <= 0.0) target -= 0.25;
        // Speed approaches the target by at most acceleration per tick and never overshoots it.
        if (_speed < target) _speed = Math.Min(target, _speed + _acceleration);
        else if (_speed > target) _speed = Math.Max(target, _speed - _acceleration);

        // Adds jitter of up to ±0.03 per tick.
        _velocity = _speed + (random.NextDouble() - 0.5) * 0.06;
        // Uses the height drawn at the start of this tick, so this checks the position before this
        // tick's move. For example, 44 to 65 of 95 pixels is roughly position 46.3 to 69.4. A 100
        // ms tick in the band adds 1 progress.
        if (_positionHeight >= 44 && _positionHeight <= 65) _bonusProgress += elapsed / 100.0;
        _progress = _progressTarget * _power / 100 + (int)_bonusProgress;
        // A 100 ms step moves by one velocity unit. A delay over 300 ms is capped at three units,
        // so a stalled UI cannot make the position jump.
        _position += _velocity * Math.Min(3.0, elapsed / 100.0);
        if (_position <= 0.0) _position = 0.0;
        // The position stays in 0 to 99, so the gauge never fills completely.
        if (_position >= 99.0) _position = 99.0;

        TimeSpan timeSpan = TimeSpan.FromSeconds((long)_timeLeft);
        try { _timeLabel.Text = string.Format(StringTable.TimeFormat(), timeSpan.Minutes, timeSpan.Seconds); }
        catch { }

        // Unlike EndGame, this path leaves item states and slot contents unchanged.
        if (_progress >= _progressTarget)
        {
            gameTimer.Enabled = false;
            Dictionary<string, string> data = new Dictionary<string, string>
            {
                { StringTable.TypeKey(), StringTable.MinigameSuccessType() },
                { StringTable.DateKey(), DateTime.Now.ToString() },
                { StringTable.ActionsKey(), string.Join(StringTable.ActionSeparator(), _actions) }
            };
            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(data));
            OverlayForm.Instance().isPaused = false;
            OverlayForm.Instance().StopHotkeys();
            Visible = false;
        }

        // _timeHeight goes negative only once _timeLeft is negative. It comes from DrawGauges at
        // the start of the tick. A tick that wins reports no cancel as well.
        else if (_timeHeight < 0)
        {
            gameTimer.Enabled = false;
            Dictionary<string, string> data = new Dictionary<string, string>
            {
                { StringTable.TypeKey(), StringTable.MinigameCancelType() }
            };
            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(data));
            OverlayForm.Instance().isPaused = false;
            OverlayForm.Instance().StopHotkeys();
            Visible = false;
        }
    }

    private void OnCloseClick(object sender, EventArgs e)
    {
        EndGame();
    }

    private void OnPullClick(object sender, EventArgs e)
    {
    }

    private void OnReleaseClick(object sender, EventArgs e)
    {
    }

    protected override void Dispose(bool a)
    {
        if (a && _components != null) _components.Dispose();
        base.Dispose(a);
    }

    private void InitializeComponent()
    {
        _components = new Container();
        _mainPicture = new PictureBox();
        _positionGauge = new PictureBox();
        _controlPanel = new Panel();
        _closeButton = new Button();
        _startButton = new Button();
        _progressBar = new PictureBox();
        _timeLabel = new Label();
        _releaseButton = new PictureBox();
        pointer = new PictureBox();
        _pullButton = new PictureBox();
        gameTimer = new System.Windows.Forms.Timer(_components);
        slotFive = new ItemSlot();
        slotFour = new ItemSlot();
        slotThree = new ItemSlot();
        slotTwo = new ItemSlot();
        slotOne = new ItemSlot();

        ((ISupportInitialize)_mainPicture).BeginInit();
        ((ISupportInitialize)_positionGauge).BeginInit();
        _controlPanel.SuspendLayout();
        ((ISupportInitialize)_progressBar).BeginInit();
        ((ISupportInitialize)_releaseButton).BeginInit();
        ((ISupportInitialize)pointer).BeginInit();
        ((ISupportInitialize)_pullButton).BeginInit();
        SuspendLayout();

        _mainPicture.BackColor = Color.Transparent;
        _mainPicture.Location = new Point(71, 95);
        _mainPicture.Name = StringTable.MainPictureName();
        _mainPicture.Size = new Size(259, 141);
        _mainPicture.TabIndex = 5;
        _mainPicture.TabStop = false;

        _positionGauge.BackColor = Color.Transparent;
        _positionGauge.Location = new Point(32, 95);
        _positionGauge.Name = StringTable.PositionGaugeName();
        _positionGauge.Size = new Size(33, 141);
        _positionGauge.TabIndex = 6;
        _positionGauge.TabStop = false;

        _controlPanel.BackgroundImage = Quavarex.Properties.Resources.backgrounds;
        _controlPanel.Controls.Add(_closeButton);
        _controlPanel.Controls.Add(_startButton);
        _controlPanel.Controls.Add(_progressBar);
        _controlPanel.Controls.Add(_timeLabel);
        _controlPanel.Controls.Add(_releaseButton);
        _controlPanel.Controls.Add(pointer);
        _controlPanel.Controls.Add(_pullButton);
        _controlPanel.Location = new Point(0, 210);
        _controlPanel.Name = StringTable.ControlPanelName();
        _controlPanel.Size = new Size(357, 169);
        _controlPanel.TabIndex = 9;

        _closeButton.BackColor = Color.FromArgb(70, 70, 70);
        _closeButton.FlatAppearance.BorderSize = 0;
        _closeButton.FlatStyle = FlatStyle.Flat;
        _closeButton.ForeColor = Color.White;
        _closeButton.Location = new Point(188, 134);
        _closeButton.Name = StringTable.GetString130();
        _closeButton.Size = new Size(77, 21);
        _closeButton.TabIndex = 15;
        _closeButton.Text = StringTable.CloseButtonText();
        _closeButton.Cursor = Cursors.Hand;
        _closeButton.Click += OnCloseClick;

        _startButton.BackColor = Color.FromArgb(70, 70, 70);
        _startButton.FlatAppearance.BorderSize = 0;
        _startButton.FlatStyle = FlatStyle.Flat;
        _startButton.ForeColor = Color.White;
        _startButton.Location = new Point(101, 134);
        _startButton.Name = StringTable.StartButtonName();
        _startButton.Size = new Size(77, 21);
        _startButton.TabIndex = 14;
        _startButton.Text = StringTable.StartButtonText();
        _startButton.Cursor = Cursors.Hand;
        _startButton.Click += OnStartClick;

        _progressBar.Location = new Point(110, 82);
        _progressBar.Name = StringTable.ProgressBarName();
        _progressBar.Size = new Size(175, 27);
        _progressBar.TabIndex = 13;
        _progressBar.TabStop = false;

        _timeLabel.AutoSize = true;
        _timeLabel.BackColor = Color.Transparent;
        _timeLabel.ForeColor = Color.White;
        _timeLabel.Location = new Point(34, 85);
        _timeLabel.Name = StringTable.TimeLabelName();
        _timeLabel.Size = new Size(31, 15);
        _timeLabel.TabIndex = 12;
        _timeLabel.Text = StringTable.TimeLabelText();

        _releaseButton.BackColor = Color.Transparent;
        _releaseButton.Location = new Point(208, 10);
        _releaseButton.Name = StringTable.ReleaseButtonName();
        _releaseButton.Size = new Size(57, 57);
        _releaseButton.TabIndex = 11;
        _releaseButton.TabStop = false;
        _releaseButton.Click += OnReleaseClick;
        _releaseButton.MouseDown += OnReleaseMouseDown;
        _releaseButton.MouseUp += OnReleaseMouseUp;

        pointer.BackColor = Color.Transparent;
        pointer.Location = new Point(34, 43);
        pointer.Name = StringTable.PointerName();
        pointer.Size = new Size(37, 66);
        pointer.TabIndex = 10;
        pointer.TabStop = false;

        _pullButton.BackColor = Color.Transparent;
        _pullButton.Location = new Point(133, 10);
        _pullButton.Name = StringTable.PullButtonName();
        _pullButton.Size = new Size(57, 57);
        _pullButton.TabIndex = 9;
        _pullButton.TabStop = false;
        _pullButton.Click += OnPullClick;
        _pullButton.MouseDown += OnPullMouseDown;
        _pullButton.MouseUp += OnPullMouseUp;

        gameTimer.Tick += OnGameTick;

        slotFive.AllowDrop = true;
        slotFive.BackColor = Color.Black;
        slotFive.BorderStyle = BorderStyle.FixedSingle;
        slotFive.Location = new Point(263, 34);
        slotFive.Name = StringTable.SlotFiveName();
        slotFive.Size = new Size(36, 36);
        slotFive.TabIndex = 34;

        slotFour.AllowDrop = true;
        slotFour.BackColor = Color.Black;
        slotFour.BorderStyle = BorderStyle.FixedSingle;
        slotFour.Location = new Point(209, 34);
        slotFour.Name = StringTable.SlotFourName();
        slotFour.Size = new Size(36, 36);
        slotFour.TabIndex = 33;

        slotThree.AllowDrop = true;
        slotThree.BackColor = Color.Black;
        slotThree.BorderStyle = BorderStyle.FixedSingle;
        slotThree.Location = new Point(155, 34);
        slotThree.Name = StringTable.SlotThreeName();
        slotThree.Size = new Size(36, 36);
        slotThree.TabIndex = 32;

        slotTwo.AllowDrop = true;
        slotTwo.BackColor = Color.Black;
        slotTwo.BorderStyle = BorderStyle.FixedSingle;
        slotTwo.Location = new Point(102, 34);
        slotTwo.Name = StringTable.SlotTwoName();
        slotTwo.Size = new Size(36, 36);
        slotTwo.TabIndex = 31;

        slotOne.AllowDrop = true;
        slotOne.BackColor = Color.Black;
        slotOne.BorderStyle = BorderStyle.FixedSingle;
        slotOne.Location = new Point(51, 34);
        slotOne.Name = StringTable.SlotOneName();
        slotOne.Size = new Size(36, 36);
        slotOne.TabIndex = 30;

        AutoScaleMode = AutoScaleMode.None;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        BackColor = Color.FromArgb(23, 59, 21);
        BackgroundImage = Quavarex.Properties.Resources.background;
        ClientSize = new Size(353, 377);
        Controls.Add(slotFive);
        Controls.Add(slotFour);
        Controls.Add(slotThree);
        Controls.Add(slotTwo);
        Controls.Add(slotOne);
        Controls.Add(_controlPanel);
        Controls.Add(_positionGauge);
        Controls.Add(_mainPicture);
        MaximizeBox = false;
        Name = StringTable.MinigameFormName();
        StartPosition = FormStartPosition.CenterScreen;
        Text = StringTable.MinigameFormTitle();
        TopMost = true;
        FormClosing += OnFormClosing;
        Load += OnFormLoad;

        ((ISupportInitialize)_mainPicture).EndInit();
        ((ISupportInitialize)_positionGauge).EndInit();
        _controlPanel.ResumeLayout(false);
        _controlPanel.PerformLayout();
        ((ISupportInitialize)_progressBar).EndInit();
        ((ISupportInitialize)_releaseButton).EndInit();
        ((ISupportInitialize)pointer).EndInit();
        ((ISupportInitialize)_pullButton).EndInit();
        ResumeLayout(false);
    }

    /// <summary>
    /// BeginInvoke throws when the handle is gone, which can happen between the check and the call.
    /// The catch swallows that.
    /// </summary>
    private void OnPollTimer(object state)
    {
        try
        {
            if (IsDisposed || !IsHandleCreated || !gameTimer.Enabled) return;
            BeginInvoke(new MethodInvoker(RunTick));
        }
        catch { }
    }

    private void RunTick()
    {
        // Checked again on the UI thread, because the game may have ended after the tick was
        // posted.
        if (!IsDisposed && gameTimer.Enabled)
            OnGameTick(gameTimer, EventArgs.Empty);
    }
}
