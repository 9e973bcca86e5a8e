/*
 * A pair-matching mini-game window: a 5x5 board of face-down tiles holding twelve pairs and one
 * special tile that reshuffles the unmatched tiles, plus a countdown gauge, a progress bar and
 * five item slots. The start button resets the state, shuffles a deck into question and enables
 * gameTimer. A 100 ms threading timer then posts each tick to the UI thread, where Timer_Tick
 * redraws, counts time down, hides mismatched pairs and ends the game on a win or on timeout.
 * Board clicks go through OnMouseDownAsync, which reveals tiles in answer, compares pairs and
 * records matches in mask. Game start, clear and over are sent to OverlayForm as encoded
 * dictionaries, and the form is hidden rather than closed so it can be reused.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Overlay;

namespace App.Ui
{
    public class MatchGameForm : BaseForm
    {
        /// <summary>
        /// Remaining time in seconds, shown as minutes and seconds; Timer_Tick lowers it by one
        /// every tenth tick, which is about once per second.
        /// </summary>
        private int score = 90;

        /// <summary>
        /// Full time used to scale the time gauge; set to 105 (1:45) when a game starts.
        /// </summary>
        private int maxScore = 90;

        /// <summary>
        /// Progress value that fills the whole bar.
        /// </summary>
        private int line = 25;

        /// <summary>
        /// Time gauge level from 0 to 35, computed from score; a negative value ends the game.
        /// </summary>
        private int limit = 90;

        /// <summary>
        /// Bar fill width in pixels, from 0 to 170, computed from progress.
        /// </summary>
        private int total = 170;

        /// <summary>
        /// Raised by 2 for each matched pair; 24 means all twelve pairs are done.
        /// </summary>
        private int progress;

        /// <summary>
        /// Percentage of line given as starting progress; reused on each restart.
        /// </summary>
        private int startRate;

        /// <summary>
        /// 1 enables slots 1 to 3, 2 also enables slot 4, and 3 or more also enables slot 5 (see
        /// ConfigureSlots).
        /// </summary>
        public int unlockedSlotCount = 1;

        /// <summary>
        /// Drives the game every 100 ms from a pool thread; gameTimer only serves as the running
        /// flag.
        /// </summary>
        private System.Threading.Timer scoreTimer;

        /// <summary>
        /// Hidden value of each cell: 20 to 31 for pair faces and 19 for the shuffle tile.
        /// </summary>
        private int[,] question = new int[5, 5];

        /// <summary>
        /// Frame shown for each cell; 18 is the face-down frame.
        /// </summary>
        private int[,] answer = new int[5, 5];

        /// <summary>
        /// Cells of matched pairs; reshuffles leave these cells and their values in place.
        /// </summary>
        private bool[,] mask = new bool[5, 5];

        private SpriteSheet open;
        private SpriteSheet matcoinsheet;

        /// <summary>
        /// 0 when the next click opens the first tile of a pair, 1 when it opens the second.
        /// </summary>
        private int current;
        private bool init;

        private int timerCount;

        /// <summary>
        /// Row and column of the first revealed tile; the next three fields hold the second tile
        /// and its countdown.
        /// </summary>
        private int open_y1;
        private int open_x1;
        private int open_y2;
        private int open_x2;
        /// <summary>
        /// Ticks left before the revealed tiles flip back, counted only while has_rest is set.
        /// </summary>
        private int rest;
        private bool has_rest;

        /// <summary>
        /// Click gate: cleared while a click is handled, then set again. clickResetTimer also sets
        /// it every 1.5 s.
        /// </summary>
        private bool scoreStartFlag = true;

        private System.ComponentModel.IContainer components;
        private Button cancelButton;
        private Button button1;
        private PictureBox scorebar;
        private Label button3;
        public PictureBox timeGauge;
        public System.Windows.Forms.Timer gameTimer;
        private PictureBox picturebox2;
        private System.Windows.Forms.Timer clickResetTimer;
        public ItemSlot slot5;
        public ItemSlot slot4;
        public ItemSlot slot3;
        public ItemSlot slot2;
        public ItemSlot slot1;

        public MatchGameForm()
        {
            // InitializeComponent attaches Timer_Tick to gameTimer, so it is detached here to keep
            // scoreTimer as the only source of ticks.
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);

            gameTimer.Tick -= Timer_Tick;
            scoreTimer = new System.Threading.Timer(OnScoreTimer, null, 100, 100);
        }

        /// <summary>
        /// When shown while the overlay is minimized, the overlay is pinned; when hidden, the
        /// overlay recomputes its own visibility. Nothing happens if the overlay is missing or
        /// disposed.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (OverlayForm.Instance() == null || OverlayForm.Instance().IsDisposed)
                return;
            if (Visible)
            {
                if (OverlayForm.Instance().WindowState == FormWindowState.Minimized)
                {
                    OverlayForm.Instance().PinWindow();
                    return;
                }
            }
            else
            {
                OverlayForm.Instance().RefreshVisibility();
            }
        }

        private void Form_Load(object sender, EventArgs e)
        {
            open = ResourceLoader.GetTileSet(StringTable.GaugeSheetPath(), 0u);
            matcoinsheet = ResourceLoader.GetTileSet(StringTable.TileSheetPath(), 0u);
            // Frame 17 of the tile sheet is drawn as the board background.
            matcoinsheet.GetFrame(0u, 17).Draw(picturebox2);
            ConfigureSlots();
            RedrawGauges();
            // Marks the sprite sheets as loaded, so ResetGame may redraw the gauges.
            init = true;
        }

        /// <summary>
        /// Sets time and progress to zero, empties the slots, turns every cell face down and shows
        /// the form. Gauges and slot setup are redrawn only after Form_Load, because the gauge
        /// sheet is null before then.
        /// </summary>
        public void ResetGame()
        {
            score = 0;
            progress = 0;
            if (init)
            {
                gameTimer.Enabled = false;
                ButtonStyler.UnmarkButton(button1);
                ConfigureSlots();
                RedrawGauges();
            }
            slot1.Item = null;
            slot2.Item = null;
            slot3.Item = null;
            slot4.Item = null;
            slot5.Item = null;
            RefreshSlots();
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    answer[i, j] = 18;
                    mask[i, j] = false;
                }
            }
            Visible = true;
            DrawBoard();
        }


        /// <summary>
        /// Recomputes limit and total, then draws each gauge in two calls from frames 3 and 4. The
        /// second call is sized from 37 - limit or from 5 + total. Example: score 105 of 105 gives
        /// limit 35; progress 12 of 25 gives total = 0.48*170 = 81.
        /// </summary>
        public void RedrawGauges()
        {
            try
            {
                limit = (int)Math.Floor((double)score / (double)maxScore * 35.0);
                total = (int)((double)progress / (double)line * 170.0);
            }
            catch
            {
            }
            open.GetFrame(0u, 3).Draw(timeGauge, 0, 37, 25, 37);
            open.GetFrame(0u, 3).Draw(timeGauge, 0, 0, 25, 37 - limit);
            open.GetFrame(0u, 4).Draw(scorebar, 0, 0, 175, 27);
            open.GetFrame(0u, 4).Draw(scorebar, 0, 28, 5 + total, 27);
        }

        /// <summary>
        /// Returns a new array each call, in slot order 1 to 5.
        /// </summary>
        public ItemSlot[] GetSlots()
        {
            return new ItemSlot[5] { slot1, slot2, slot3, slot4, slot5 };
        }

        public void RefreshSlots()
        {
            slot1.RefreshSlot();
            slot2.RefreshSlot();
            slot3.RefreshSlot();
            slot4.RefreshSlot();
            slot5.RefreshSlot();
        }

        /// <summary>
        /// Gives the slots SourceId 0 to 4 by position. Slots 1 to 3 are always placeable and
        /// interactive; slots 4 and 5 are enabled only by unlockedSlotCount. Each slot is redrawn
        /// to show the new settings.
        /// </summary>
        public void ConfigureSlots()
        {
            slot1.SubMode = 1;
            slot2.SubMode = 1;
            slot3.SubMode = 1;
            slot4.SubMode = 1;
            slot5.SubMode = 1;
            slot1.Mode = 3;
            slot2.Mode = 3;
            slot3.Mode = 3;
            slot4.Mode = 3;
            slot5.Mode = 3;
            slot1.SourceId = 0;
            slot2.SourceId = 1;
            slot3.SourceId = 2;
            slot4.SourceId = 3;
            slot5.SourceId = 4;
            slot1.AllowPlace = true;
            slot2.AllowPlace = true;
            slot3.AllowPlace = true;
            slot4.AllowPlace = false;
            slot5.AllowPlace = false;
            slot1.IsInteractive = true;
            slot2.IsInteractive = true;
            slot3.IsInteractive = true;
            slot4.IsInteractive = false;
            slot5.IsInteractive = false;
            if (unlockedSlotCount > 1)
            {
                slot4.AllowPlace = true;
                slot4.IsInteractive = true;
            }
            if (unlockedSlotCount > 2)
            {
                slot5.AllowPlace = true;
                slot5.IsInteractive = true;
            }
            slot1.RefreshSlot();
            slot2.RefreshSlot();
            slot3.RefreshSlot();
            slot4.RefreshSlot();
            slot5.RefreshSlot();
        }

        /// <summary>
        /// Takes a percentage with integer math; for example, rate 40 gives progress 25*40/100 =
        /// 10. The rate is also stored because a restart recomputes progress from it.
        /// </summary>
        public void SetInitialProgress(int rate)
        {
            startRate = rate;
            progress = line * rate / 100;
            RedrawGauges();
        }

        /// <summary>
        /// Empties the slots without touching the board, the time or the progress.
        /// </summary>
        public void ClearSlots()
        {
            slot1.Item = null;
            slot1.RefreshSlot();
            slot2.Item = null;
            slot2.RefreshSlot();
            slot3.Item = null;
            slot3.RefreshSlot();
            slot4.Item = null;
            slot4.RefreshSlot();
            slot5.Item = null;
            slot5.RefreshSlot();
        }

        private void OnCancelPlayButtonClicked(object sender, EventArgs e)
        {
            EndGame();
        }

        /// <summary>
        /// Runs every 100 ms while the game is active. The gauges are recomputed before score is
        /// lowered, so a score drop to -1 is seen as limit -1, and so as game over, on the
        /// following tick.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            DrawBoard();
            timerCount++;
            RedrawGauges();
            if (timerCount % 10 == 0)
            {
                score--;
            }
            // A revealed pair set with rest 10 stays visible for eleven ticks: rest reaches -1 on
            // the eleventh tick, and then both cells turn face down.
            if (has_rest)
            {
                rest--;
            }
            if (has_rest && rest < 0)
            {
                answer[open_y1, open_x1] = 18;
                answer[open_y2, open_x2] = 18;
                has_rest = false;
                rest = 0;
            }
            TimeSpan timeSpan = TimeSpan.FromSeconds(score);
            try
            {
                button3.Text = string.Format(StringTable.TimeFormat(), timeSpan.Minutes, timeSpan.Seconds);
            }
            catch
            {
            }
            // With a starting progress of 10 (rate 40), seven matches reach 24 and win. The win
            // report also carries the current local time.
            if (progress >= 24)
            {
                gameTimer.Enabled = false;
                Dictionary<string, string> src = new Dictionary<string, string>
                {
                    { StringTable.CodeKey(), StringTable.GameClearCode() },
                    {
                        StringTable.TimeKey(),
                        DateTime.Now.ToString()
                    }
                };
                OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(src));
                OverlayForm.Instance().isPaused = false;
                OverlayForm.Instance().StopHotkeys();
                Visible = false;
            }
            // The end checks are chained, so a tick that wins sends no game-over report as well.
            else if (limit < 0)
            {
                gameTimer.Enabled = false;
                Dictionary<string, string> src2 = new Dictionary<string, string>
                {
                    { StringTable.CodeKey(), StringTable.GameOverCode() }
                };
                OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(src2));
                OverlayForm.Instance().isPaused = false;
                OverlayForm.Instance().StopHotkeys();
                Visible = false;
            }
        }

        private void OnReplayButtonClicked(object sender, EventArgs e)
        {
            // The start button stays marked while a game runs, and only ResetGame clears the mark,
            // so repeated clicks do not restart a running game.
            if (ButtonStyler.IsMarked(button1))
            {
                return;
            }

            timerCount = 0;
            scoreStartFlag = true;
            current = 0;
            has_rest = false;
            rest = 0;
            // The overlay is paused and hotkeys are enabled for the game; every end path undoes
            // both.
            OverlayForm.Instance().isPaused = true;
            OverlayForm.Instance().StartHotkeys();
            ButtonStyler.MarkButton(button1);
            picturebox2.Focus();
            maxScore = 105;
            score = maxScore;
            line = 25;
            progress = line * startRate / 100;
            RedrawGauges();
            try
            {
                TimeSpan timeSpan = TimeSpan.FromSeconds(score);
                button3.Text = string.Format(StringTable.TimeFormat(), timeSpan.Minutes, timeSpan.Seconds);
            }
            catch
            {
            }
            gameTimer.Interval = 100;
            // Enabling gameTimer is what lets OnScoreTimer start posting ticks.
            gameTimer.Enabled = true;
            Dictionary<string, string> src = new Dictionary<string, string>
            {
                {
                    StringTable.CodeKey(),
                    StringTable.GameStartCode()
                },
                {
                    StringTable.StartOptionKey(),
                    StringTable.StartOptionValue()
                }
            };
            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(src));
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    answer[i, j] = 18;
                    mask[i, j] = false;
                }
            }
            // Builds the deck: values 20 to 31 twice each (24 cards) plus one 19, which fills all
            // 25 cells.
            List<int> list = new List<int>();
            for (int k = 20; k <= 31; k++)
            {
                list.Add(k);
                list.Add(k);
            }
            list.Add(19);
            Random random = new Random();
            // Fisher-Yates shuffle from the end: each position num, from 24 down to 1, swaps with
            // a random index from 0 to num.
            int num = list.Count - 1;
            while (num > 0)
            {
                int index = random.Next(num + 1);
                int index2 = num--;
                int value = list[num + 1];
                list[index2] = list[index];
                list[index] = value;
            }
            // Fills the board row by row from the shuffled deck.
            int num2 = 0;
            for (int k = 0; k < question.GetLength(0); k++)
            {
                for (int m = 0; m < question.GetLength(1); m++)
                {
                    question[k, m] = list[num2];
                    num2++;
                }
            }
        }

        /// <summary>
        /// Cells are 36 px apart with an 11 px margin, so cell (row 2, column 3) is drawn from
        /// (119, 83) to (155, 119). OnMouseDownAsync uses the same layout for hit testing.
        /// </summary>
        public void DrawBoard()
        {
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    matcoinsheet.GetFrame(0u, answer[i, j]).Draw(picturebox2, 11 + 36 * j, 11 + 36 * i, 0, 0, 47 + 36 * j, 47 + 36 * i);
                }
            }
        }


        /// <summary>
        /// Used by both the cancel button and form closing. Each overlay game item not in one
        /// string-table state is moved to another state. The slots are emptied, game over is
        /// reported, the settings candidates are refreshed, and the overlay is unpaused before the
        /// form hides.
        /// </summary>
        public void EndGame()
        {
            gameTimer.Enabled = false;
            foreach (KeyValuePair<long, Quavarex.GameItem> item in OverlayForm.GameItems)
            {
                if (item.Value.state != StringTable.GetString53())
                {
                    item.Value.state = StringTable.GetString31();
                }
            }

            slot1.Item = null;
            slot2.Item = null;
            slot3.Item = null;
            slot4.Item = null;
            slot5.Item = null;

            Dictionary<string, string> resp = new Dictionary<string, string> {
            { StringTable.CodeKey(), StringTable.GameOverCode() }
        };

            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(resp));
            OverlayForm.GetSettingsForm().Candidates.Refresh();
            OverlayForm.Instance().isPaused = false;
            OverlayForm.Instance().StopHotkeys();
            Visible = false;
        }

        private void Mouse_Down(object sender, MouseEventArgs e)
        {
            // The task is not awaited; the scoreStartFlag gate in OnMouseDownAsync keeps clicks
            // from overlapping.
            _ = OnMouseDownAsync(sender, e);
        }
        private void Form_End(object sender, FormClosingEventArgs e)
        {
            EndGame();
            // A user's close is cancelled so the form is only hidden and can be reused for the next game.
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
        }

        private void SoundStop(object sender, EventArgs e)
        {
            // Reopens the click gate every 1.5 s, even while a click is still being handled.
            scoreStartFlag = true;
        }

        private void OnScoreTimer(object state)
        {
            try
            {
                // This runs on a pool thread, so it posts to the UI thread only while the game is
                // running. Exceptions from BeginInvoke, such as a handle destroyed after the
                // check, are swallowed.
                if (IsDisposed || !IsHandleCreated || !gameTimer.Enabled)
                {
                    return;
                }
                BeginInvoke(new MethodInvoker(OnGameTick));
            }
            catch
            {
            }
        }

        private void OnGameTick()
        {
            // Checks again on the UI thread, because the game may have ended after the tick was
            // posted.
            if (!IsDisposed && gameTimer.Enabled)
            {
                Timer_Tick(gameTimer, EventArgs.Empty);
            }
        }

        private async Task OnMouseDownAsync(object sender, MouseEventArgs e)
        {
            if (!scoreStartFlag)
            {
                return;
            }
            scoreStartFlag = false;

            int diff = 36;
            int margin_x = 11;
            int margin_y = 11;
            string state = StringTable.GetString31();
            // Hit test with 36 px cells after an 11 px margin. Example: a click at (90, 50) gives
            // x = 79/36 = 2 and y = 39/36 = 1, which is row 1, column 2. A click at x = 195 gives
            // column 5 and is rejected.
            int x_screen = e.X - margin_x;
            int y_screen = e.Y - margin_y;
            int x = x_screen / diff;
            int y = y_screen / diff;
            if (y >= 0 && y < answer.GetLength(0) &&
                x >= 0 && x < answer.GetLength(1))
            {
                // Tiles already face up, whether matched or still revealed, ignore the click.
                if (answer[y, x] != 18)
                {
                    await Task.Delay(100);
                    scoreStartFlag = true;
                    return;
                }
                // A pair still waiting to flip back is hidden at once, and this click starts a new
                // pair.
                if (has_rest)
                {
                    current = 0;
                    answer[open_y1, open_x1] = 18;
                    answer[open_y2, open_x2] = 18;
                }
                if (current == 0)
                {
                    open_y1 = y;
                    open_x1 = x;
                    answer[y, x] = question[y, x];
                    has_rest = false;
                    state = StringTable.FlipEvent();
                }
                if (current == 1)
                {
                    // Clicking the first tile again is ignored and does not count as the second
                    // pick.
                    if (open_y1 == y && open_x1 == x)
                    {
                        scoreStartFlag = true;
                        return;
                    }
                    open_y2 = y;
                    open_x2 = x;
                    answer[y, x] = question[y, x];
                    has_rest = false;
                }
                // The shuffle tile hides any first pick and rebuilds the deck without matched
                // values: one Remove per masked cell drops both cards of each pair. Example: with
                // 3 pairs matched, 19 values fill the 19 unmatched cells. Those cells all turn
                // face down except the clicked cell, which shows 19.
                if (question[y, x] == 19)
                {
                    if (current == 1)
                    {
                        answer[open_y1, open_x1] = 18;
                    }
                    answer[y, x] = 19;
                    open_y1 = y;
                    open_x1 = x;
                    open_y2 = y;
                    open_x2 = x;
                    has_rest = true;
                    current = 0;
                    // Shows the shuffle tile for the same eleven ticks as a mismatched pair,
                    // because both open cells point to it.
                    rest = 10;
                    List<int> list = new List<int>();
                    for (int i = 20; i <= 31; i++)
                    {
                        list.Add(i);
                        list.Add(i);
                    }
                    list.Add(19);
                    for (int j = 0; j < 5; j++)
                    {
                        for (int k = 0; k < 5; k++)
                        {
                            if (mask[j, k])
                            {
                                list.Remove(question[j, k]);
                            }
                        }
                    }
                    Random random = new Random();
                    int num = list.Count - 1;
                    while (num > 0)
                    {
                        int index = random.Next(num + 1);
                        int index2 = num--;
                        int value = list[num + 1];
                        list[index2] = list[index];
                        list[index] = value;
                    }
                    int num2 = 0;
                    for (int j = 0; j < 5; j++)
                    {
                        for (int k = 0; k < 5; k++)
                        {
                            if (!mask[j, k])
                            {
                                question[j, k] = list[num2];
                                num2++;
                                answer[j, k] = ((j != y || k != x) ? 18 : 19);
                            }
                        }
                    }
                    state = StringTable.ShuffleEvent();
                    OverlayForm.Instance().PlayEffectAsync(state);
                    await Task.Delay(100);
                    scoreStartFlag = true;
                    return;
                }
                // On a mismatch both tiles stay visible for the rest countdown. On a match,
                // progress rises by 2 and both cells are locked in mask.
                if (current == 1)
                {
                    if (question[open_y1, open_x1] != question[open_y2, open_x2])
                    {
                        has_rest = true;
                        rest = 10;
                        state = StringTable.FlipEvent();
                    }
                    if (question[open_y1, open_x1] == question[open_y2, open_x2])
                    {
                        has_rest = false;
                        progress += 2;
                        mask[open_y1, open_x1] = true;
                        mask[open_y2, open_x2] = true;
                        state = StringTable.MatchEvent();
                    }
                    current = 0;
                }
                else
                {
                    current++;
                }
                // Plays the flip, mismatch or match effect chosen above before the click gate
                // reopens.
                OverlayForm.Instance().PlayEffectAsync(state);
                await Task.Delay(100);
                scoreStartFlag = true;
                return;
            }
            // Clicks outside the grid only reopen the gate.
            scoreStartFlag = true;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the designer timers, so disposing it stops gameTimer and
            // clickResetTimer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. It wires Timer_Tick (detached again by the constructor), the board
        /// MouseDown, Load and FormClosing, and starts clickResetTimer at 1500 ms.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MatchGameForm));
            cancelButton = new Button();
            button1 = new Button();
            scorebar = new PictureBox();
            button3 = new Label();
            timeGauge = new PictureBox();
            gameTimer = new System.Windows.Forms.Timer(components);
            picturebox2 = new PictureBox();
            clickResetTimer = new System.Windows.Forms.Timer(components);
            slot5 = new ItemSlot();
            slot4 = new ItemSlot();
            slot3 = new ItemSlot();
            slot2 = new ItemSlot();
            slot1 = new ItemSlot();
            ((System.ComponentModel.ISupportInitialize)scorebar).BeginInit();
            ((System.ComponentModel.ISupportInitialize)timeGauge).BeginInit();
            ((System.ComponentModel.ISupportInitialize)picturebox2).BeginInit();
            SuspendLayout();
            // 
            // cancelButton
            // 
            cancelButton.BackColor = Color.FromArgb(70, 70, 70);
            cancelButton.FlatAppearance.BorderSize = 0;
            cancelButton.FlatStyle = FlatStyle.Flat;
            cancelButton.ForeColor = Color.White;
            cancelButton.Location = new Point(160, 350);
            cancelButton.Name = StringTable.GetString130();
            cancelButton.Size = new Size(77, 21);
            cancelButton.TabIndex = 20;
            cancelButton.Text = StringTable.CancelButtonText();
            cancelButton.Cursor = Cursors.Hand;
            cancelButton.Click += OnCancelPlayButtonClicked;
            // 
            // button1
            // 
            button1.BackColor = Color.FromArgb(70, 70, 70);
            button1.FlatAppearance.BorderSize = 0;
            button1.FlatStyle = FlatStyle.Flat;
            button1.ForeColor = Color.White;
            button1.Location = new Point(73, 350);
            button1.Name = StringTable.StartButtonName();
            button1.Size = new Size(77, 21);
            button1.TabIndex = 19;
            button1.Text = StringTable.StartButtonText();
            button1.Cursor = Cursors.Hand;
            button1.Click += OnReplayButtonClicked;
            // 
            // scorebar
            // 
            scorebar.Location = new Point(70, 300);
            scorebar.Name = StringTable.ProgressBarName();
            scorebar.Size = new Size(175, 27);
            scorebar.TabIndex = 18;
            scorebar.TabStop = false;
            // 
            // button3
            // 
            button3.AutoSize = true;
            button3.BackColor = Color.Transparent;
            button3.ForeColor = Color.White;
            button3.Location = new Point(22, 327);
            button3.Name = StringTable.TimeLabelName();
            button3.Size = new Size(31, 15);
            button3.TabIndex = 17;
            button3.Text = StringTable.TimeLabelText();
            // 
            // timeGauge
            // 
            timeGauge.BackColor = Color.Transparent;
            timeGauge.Location = new Point(22, 285);
            timeGauge.Name = StringTable.TimeGaugeName();
            timeGauge.Size = new Size(37, 66);
            timeGauge.TabIndex = 16;
            timeGauge.TabStop = false;
            // 
            // gameTimer
            // 
            gameTimer.Tick += Timer_Tick;
            // 
            // picturebox2
            // 
            picturebox2.Location = new Point(48, 71);
            picturebox2.Name = StringTable.BoardName();
            picturebox2.Size = new Size(202, 202);
            picturebox2.TabIndex = 21;
            picturebox2.TabStop = false;
            picturebox2.MouseDown += Mouse_Down;
            // 
            // clickResetTimer
            // 
            clickResetTimer.Enabled = true;
            clickResetTimer.Interval = 1500;
            clickResetTimer.Tick += SoundStop;
            // 
            // slot5
            // 
            slot5.AllowDrop = true;
            slot5.BackColor = Color.Black;
            slot5.BorderStyle = BorderStyle.FixedSingle;
            slot5.Location = new Point(233, 19);
            slot5.Name = StringTable.Slot5Name();
            slot5.Size = new Size(36, 36);
            slot5.TabIndex = 39;
            // 
            // slot4
            // 
            slot4.AllowDrop = true;
            slot4.BackColor = Color.Black;
            slot4.BorderStyle = BorderStyle.FixedSingle;
            slot4.Location = new Point(179, 19);
            slot4.Name = StringTable.Slot4Name();
            slot4.Size = new Size(36, 36);
            slot4.TabIndex = 38;
            // 
            // slot3
            // 
            slot3.AllowDrop = true;
            slot3.BackColor = Color.Black;
            slot3.BorderStyle = BorderStyle.FixedSingle;
            slot3.Location = new Point(125, 19);
            slot3.Name = StringTable.Slot3Name();
            slot3.Size = new Size(36, 36);
            slot3.TabIndex = 37;
            // 
            // slot2
            // 
            slot2.AllowDrop = true;
            slot2.BackColor = Color.Black;
            slot2.BorderStyle = BorderStyle.FixedSingle;
            slot2.Location = new Point(72, 19);
            slot2.Name = StringTable.Slot2Name();
            slot2.Size = new Size(36, 36);
            slot2.TabIndex = 36;
            // 
            // slot1
            // 
            slot1.AllowDrop = true;
            slot1.BackColor = Color.Black;
            slot1.BorderStyle = BorderStyle.FixedSingle;
            slot1.Location = new Point(21, 19);
            slot1.Name = StringTable.Slot1Name();
            slot1.Size = new Size(36, 36);
            slot1.TabIndex = 35;
            // 
            // MatchGameForm
            // 
            AutoScaleMode = AutoScaleMode.None;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = Color.FromArgb(23, 59, 21);
            BackgroundImage = (Image)resources.GetObject(StringTable.BackgroundImageKey());
            ClientSize = new Size(293, 390);
            Controls.Add(slot5);
            Controls.Add(slot4);
            Controls.Add(slot3);
            Controls.Add(slot2);
            Controls.Add(slot1);
            Controls.Add(picturebox2);
            Controls.Add(cancelButton);
            Controls.Add(button1);
            Controls.Add(scorebar);
            Controls.Add(button3);
            Controls.Add(timeGauge);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = StringTable.MatchGameFormName();
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.MatchGameTitle();
            TopMost = true;
            FormClosing += Form_End;
            Load += Form_Load;
            ((System.ComponentModel.ISupportInitialize)scorebar).EndInit();
            ((System.ComponentModel.ISupportInitialize)timeGauge).EndInit();
            ((System.ComponentModel.ISupportInitialize)picturebox2).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
