/*
 * Runs a small always-on-top refine window with three item slots, a progress bar, a time label and
 * a reveal button. StartCountdown records a start time, and a thread-pool timer then marshals a
 * tick to the UI thread each second. Each tick recomputes elapsed time from
 * Environment.TickCount64 instead of counting ticks, and UiTimer.Enabled works as the on switch
 * for that path. A user's close resets item states and slots, sends a stop command to the overlay
 * and hides the form.
 */
using System;

namespace Dialogs
{
    public class CountdownForm : App.Common.BaseForm
    {
        /// <summary>
        /// Fires every 1000 ms on a thread-pool thread from construction onward;
        /// HandleProgressTimer forwards each tick to the UI thread.
        /// </summary>
        private System.Threading.Timer progressTimer;
        /// <summary>
        /// Together with startSeconds this defines the clock: RemainingSeconds is startSeconds plus
        /// the whole seconds elapsed since startTicks.
        /// </summary>
        private long startTicks;
        private int startSeconds;
        public int RemainingSeconds;
        public int TotalSeconds;

        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.Button RevealButton;
        public System.Windows.Forms.ProgressBar ProgressBar;
        public System.Windows.Forms.Label TimeLabel;
        public System.Windows.Forms.Timer UiTimer;
        private Overlay.ItemSlot firstSlot;
        private Overlay.ItemSlot secondSlot;
        private Overlay.ItemSlot thirdSlot;
        private System.Windows.Forms.PictureBox backgroundPicture;

        public CountdownForm()
        {
            InitializeComponent();
            App.Common.WindowDarkMode.ApplyDarkMode(this);
            // Detaches the handler that InitializeComponent attached, so UiTimer's own ticks do
            // nothing and its Enabled flag only gates progressTimer; without this, each second
            // would update the display twice.
            UiTimer.Tick -= new System.EventHandler(HandleUiTimerTick);
            progressTimer = new System.Threading.Timer(HandleProgressTimer, null, 1000, 1000);
        }

        public void StartCountdown(int a, int b)
        {
            // Negative starts become 0, and enabling UiTimer is what lets the next progressTimer
            // tick through.
            startSeconds = System.Math.Max(0, a);
            TotalSeconds = b;
            startTicks = System.Environment.TickCount64;
            RemainingSeconds = startSeconds;
            UiTimer.Enabled = true;
        }

        public void ResetSlots()
        {
            firstSlot.Item = null;
            secondSlot.Item = null;
            thirdSlot.Item = null;
        }

        public Overlay.ItemSlot[] GetSlots()
        {
            return new Overlay.ItemSlot[]
                   {
                       firstSlot,
                       secondSlot,
                       thirdSlot
                   };
        }

        public void ConfigureSlots()
        {
            firstSlot.Mode = 3;
            secondSlot.Mode = 3;
            thirdSlot.Mode = 3;
            // SourceId 0, 1 and 2 follow the order in which GetSlots returns the slots.
            firstSlot.SourceId = 0;
            secondSlot.SourceId = 1;
            thirdSlot.SourceId = 2;
            firstSlot.AllowPlace = true;
            secondSlot.AllowPlace = true;
            thirdSlot.AllowPlace = true;
            // Refreshed last, so each slot redraws with the settings just applied.
            firstSlot.RefreshSlot();
            secondSlot.RefreshSlot();
            thirdSlot.RefreshSlot();
        }

        /// <summary>
        /// A user's close only hides the form: it is cancelled, so the same instance and its timers
        /// stay alive for reuse.
        /// </summary>
        private void HandleFormClosing(object a, System.Windows.Forms.FormClosingEventArgs b)
        {
            foreach (var pair in Overlay.OverlayForm.GameItems)
            {
                // Items whose state matches either of two strings are set to a third state.
                if (pair.Value.state == App.Strings.StringTable.GetString85() || pair.Value.state == App.Strings.StringTable.GetString52())
                    pair.Value.state = App.Strings.StringTable.GetString31();
            }
            firstSlot.Item = null;
            secondSlot.Item = null;
            thirdSlot.Item = null;
            var stop = new System.Collections.Generic.Dictionary<string, string>
                       {
                           { App.Strings.StringTable.CommandKey(), App.Strings.StringTable.StopCommand() }
                       };
            // The stop command is a one-entry dictionary encoded by DictionaryEncoder;
            // ValidateAsync is not awaited, so closing does not wait for it.
            Overlay.OverlayForm.Instance().ValidateAsync(Overlay.DictionaryEncoder.Encode(stop));
            Overlay.OverlayForm.GetSettingsForm().Candidates.Refresh();
            Overlay.OverlayForm.Instance().isPaused = false;
            this.Visible = false;
            // Only a user's close is cancelled; closes for other reasons, such as application
            // exit, go through and dispose the form.
            b.Cancel = b.CloseReason == System.Windows.Forms.CloseReason.UserClosing;
        }

        private void HandleRevealClick(object a, System.EventArgs b)
        {
            var revealer = new ButtonRevealer();
            revealer.owner = this;
            // The button stays hidden until a one-shot 4000 ms timer fires; each click builds its
            // own ButtonRevealer, which holds that timer and this form for the tick handler.
            RevealButton.Visible = false;
            Overlay.OverlayForm.GetStatsForm().UiTimer.Enabled = true;
            Overlay.GameActions.StartReveal();
            revealer.revealTimer = new System.Windows.Forms.Timer
                      {
                          Interval = 4000
                      };
            revealer.revealTimer.Tick += new System.EventHandler(revealer.HandleRevealTimerTick);
            revealer.revealTimer.Start();
        }

        private void HandleUiTimerTick(object a, System.EventArgs b)
        {
            // The display changes only while the overlay's isPaused flag is true; otherwise the
            // tick leaves everything as it is.
            if (Overlay.OverlayForm.Instance().isPaused)
            {
                // Example: startSeconds 10, TotalSeconds 60 and 5.4 s elapsed give 10 + 5 = 15,
                // because integer division drops the fraction, clamped to 0..60; the label then
                // shows 60 - 15 = 45 s as 0 minutes 45 seconds.
                RemainingSeconds = System.Math.Clamp(startSeconds + (int)((System.Environment.TickCount64 - startTicks) / 1000L), 0,
                              System.Math.Max(0, TotalSeconds));
                var ts = System.TimeSpan.FromSeconds(TotalSeconds - RemainingSeconds);
                try
                {
                    TimeLabel.Text = string.Format(App.Strings.StringTable.TimeFormat(), ts.Minutes, ts.Seconds);
                    // Maximum is at least 1 and Value is capped at it, so a TotalSeconds of 0 or
                    // less still gives valid bar settings; any other failure is swallowed.
                    ProgressBar.Maximum = System.Math.Max(1, TotalSeconds);
                    ProgressBar.Value = System.Math.Min(RemainingSeconds, ProgressBar.Maximum);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The slots take refinable items once configured, as the other game windows configure
        /// theirs when they load.
        /// </summary>
        private void HandleLoad(object a, System.EventArgs b)
        {
            ConfigureSlots();
        }

        protected override void Dispose(bool a)
        {
            if (a && components != null)
            {
                components.Dispose();
            }

            base.Dispose(a);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            RevealButton = new System.Windows.Forms.Button();
            ProgressBar = new System.Windows.Forms.ProgressBar();
            TimeLabel = new System.Windows.Forms.Label();
            UiTimer = new System.Windows.Forms.Timer(components);
            firstSlot = new Overlay.ItemSlot();
            secondSlot = new Overlay.ItemSlot();
            thirdSlot = new Overlay.ItemSlot();
            backgroundPicture = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)backgroundPicture).BeginInit();
            SuspendLayout();
            RevealButton.BackColor = System.Drawing.Color.White;
            RevealButton.ForeColor = System.Drawing.Color.Black;
            RevealButton.Location = new System.Drawing.Point(68, 104);
            RevealButton.Name = App.Strings.StringTable.RevealButtonName();
            RevealButton.Size = new System.Drawing.Size(75, 23);
            RevealButton.TabIndex = 0;
            RevealButton.Text = App.Strings.StringTable.RevealButtonText();
            RevealButton.UseVisualStyleBackColor = false;
            RevealButton.Click += new System.EventHandler(HandleRevealClick);
            ProgressBar.ForeColor = System.Drawing.Color.Red;
            ProgressBar.Location = new System.Drawing.Point(167, 41);
            ProgressBar.Name = App.Strings.StringTable.ProgressBarName();
            ProgressBar.Size = new System.Drawing.Size(34, 9);
            ProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            ProgressBar.TabIndex = 4;
            ProgressBar.Value = 50;
            TimeLabel.AutoSize = true;
            TimeLabel.BackColor = System.Drawing.Color.Transparent;
            TimeLabel.ForeColor = System.Drawing.Color.White;
            TimeLabel.Location = new System.Drawing.Point(165, 55);
            TimeLabel.Name = App.Strings.StringTable.TimeLabelName();
            TimeLabel.Size = new System.Drawing.Size(38, 15);
            TimeLabel.TabIndex = 5;
            TimeLabel.Text = App.Strings.StringTable.TimeLabelText();
            UiTimer.Interval = 1000;
            UiTimer.Tick += new System.EventHandler(HandleUiTimerTick);
            firstSlot.AllowDrop = true;
            firstSlot.BackColor = System.Drawing.Color.Black;
            firstSlot.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            firstSlot.Location = new System.Drawing.Point(28, 35);
            firstSlot.Name = App.Strings.StringTable.FirstSlotName();
            firstSlot.Size = new System.Drawing.Size(36, 36);
            firstSlot.TabIndex = 6;
            secondSlot.AllowDrop = true;
            secondSlot.BackColor = System.Drawing.Color.Black;
            secondSlot.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            secondSlot.Location = new System.Drawing.Point(73, 35);
            secondSlot.Name = App.Strings.StringTable.SecondSlotName();
            secondSlot.Size = new System.Drawing.Size(36, 36);
            secondSlot.TabIndex = 7;
            thirdSlot.AllowDrop = true;
            thirdSlot.BackColor = System.Drawing.Color.Black;
            thirdSlot.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            thirdSlot.Location = new System.Drawing.Point(120, 35);
            thirdSlot.Name = App.Strings.StringTable.ThirdSlotName();
            thirdSlot.Size = new System.Drawing.Size(36, 36);
            thirdSlot.TabIndex = 8;
            backgroundPicture.Image = Quavarex.Properties.Resources.refine;
            backgroundPicture.Location = new System.Drawing.Point(8, 8);
            backgroundPicture.Name = App.Strings.StringTable.BackgroundPictureName();
            backgroundPicture.Size = new System.Drawing.Size(210, 106);
            backgroundPicture.TabIndex = 9;
            backgroundPicture.TabStop = false;
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            base.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            BackColor = System.Drawing.Color.FromArgb(23, 59, 21);
            base.ClientSize = new System.Drawing.Size(218, 142);
            base.Controls.Add(thirdSlot);
            base.Controls.Add(secondSlot);
            base.Controls.Add(firstSlot);
            base.Controls.Add(TimeLabel);
            base.Controls.Add(ProgressBar);
            base.Controls.Add(RevealButton);
            base.Controls.Add(backgroundPicture);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = App.Strings.StringTable.CountdownFormName();
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = App.Strings.StringTable.CountdownFormTitle();
            base.TopMost = true;
            base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(HandleFormClosing);
            base.Load += new System.EventHandler(HandleLoad);
            ((System.ComponentModel.ISupportInitialize)backgroundPicture).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        private void HandleProgressTimer(object state)
        {
            try
            {
                // Runs off the UI thread and skips ticks before the handle exists, after disposal,
                // or while the countdown is off; the catch covers the form closing between this
                // check and BeginInvoke.
                if (IsDisposed || !IsHandleCreated || !UiTimer.Enabled)
                    return;

                BeginInvoke(new System.Windows.Forms.MethodInvoker(InvokeTick));
            }
            catch
            {
            }
        }

        private void InvokeTick()
        {
            // Checked again on the UI thread, because the form may be disposed or the countdown
            // stopped after the tick was posted.
            if (IsDisposed || !UiTimer.Enabled)
                return;

            HandleUiTimerTick(UiTimer, System.EventArgs.Empty);
        }

        private sealed class ButtonRevealer
        {
            public System.Windows.Forms.Timer revealTimer;
            public CountdownForm owner;
            
            public ButtonRevealer()
            {
            }
            
            internal void HandleRevealTimerTick(object s2, System.EventArgs a)
            {
                // Stopping and disposing the timer before anything else makes it fire only once.
                revealTimer.Stop();
                revealTimer.Dispose();
                try
                {
                    // The button comes back only if it still exists, is still hidden, and the
                    // overlay is not paused.
                    if (!owner.RevealButton.IsDisposed && !owner.RevealButton.Visible && !Overlay.OverlayForm.Instance().isPaused)
                    {
                        owner.RevealButton.Visible = true;
                    }
                }
                catch
                {
                }
            }
        }
    }
}
