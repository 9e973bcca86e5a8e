/*
 * Adds visual feedback to WinForms buttons: a darker color while the left mouse button is held, a
 * short lighter flash on each click, and an optional temporary disabled "busy" label. Per-button
 * state lives in a weak table, so wiring the same button twice is a no-op and the table does not
 * keep a button alive. The press handlers and the click handler share that state: the click flash
 * reads the color saved at press time, so it never captures the pressed shade as the color to
 * restore.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace App.Common
{
    /// <summary>
    /// 버튼 hover/press 색 변화와 처리 중 표시 모션.
    /// </summary>
    public static class ButtonEffects
    {
        // ─────────── Button hover/press 모션 ───────────

        private sealed class HoverState
        {
            /// <summary>
            /// Set between MouseDown and the first MouseUp or MouseLeave; it keeps a second press
            /// from saving the already-darkened color.
            /// </summary>
            public bool IsPressed;
            public Color ColorBeforePress;

            /// <summary>
            /// Created on the first click and reused, so each button owns at most one flash timer.
            /// </summary>
            public System.Windows.Forms.Timer RestoreTimer;

            /// <summary>
            /// Color the flash timer puts back; it is captured only when the timer is idle.
            /// </summary>
            public Color RestoreColor;
        }

        /// <summary>
        /// Keyed by button; TryGetValue before Add keeps each button wired at most once.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Button, HoverState> state = new System.Runtime.CompilerServices.ConditionalWeakTable<Button, HoverState>();

        /// <summary>
        /// Walks the whole control tree depth-first, so buttons nested in panels or group boxes are
        /// wired too.
        /// </summary>
        public static void WireButtonsRecursively(Control parent)
        {
            if (parent == null)
                return;
            foreach (Control c in parent.Controls)
            {
                if (c is Button b)
                {
                    WireHoverEffect(b);
                }
                if (c.HasChildren)
                {
                    WireButtonsRecursively(c);
                }
            }
        }

        public static void WireHoverEffect(Button btn)
        {
            if (btn == null)
                return;
            if (state.TryGetValue(btn, out _))
                return;
            HoverState st = new HoverState();
            state.Add(btn, st);

            btn.MouseDown += delegate (object s, MouseEventArgs e)
            {
                // Right or middle clicks, disabled buttons and buttons for which
                // ButtonStyler.IsMarked returns true get no press effect.
                if (e.Button != MouseButtons.Left || !btn.Enabled)
                    return;
                if (ButtonStyler.IsMarked(btn))
                    return;
                if (st.IsPressed)
                    return;
                st.IsPressed = true;
                st.ColorBeforePress = btn.BackColor;
                // A negative amount scales each channel by 1 + amount: R=200 becomes (int)(200 ×
                // 0.86) = 172.
                try { btn.BackColor = Darken(btn.BackColor, (float) -0.14); }
                catch
                {
                }
            };
            // Shared by MouseUp and MouseLeave, so dragging off a held button also restores its
            // color; the IsPressed check makes the second of the two calls do nothing.
            EventHandler release = delegate
            {
                if (!st.IsPressed)
                    return;
                st.IsPressed = false;
                try { btn.BackColor = st.ColorBeforePress; }
                catch
                {
                }
            };
            btn.MouseUp += delegate (object s, MouseEventArgs e) { release(s, e); };
            btn.MouseLeave += release;

            btn.Click += delegate
            {
                if (!btn.Enabled)
                    return;
                if (ButtonStyler.IsMarked(btn))
                    return;
                try
                {
                    if (st.RestoreTimer == null)
                    {
                        st.RestoreTimer = new System.Windows.Forms.Timer { Interval = 130 };
                        st.RestoreTimer.Tick += delegate
                        {
                            st.RestoreTimer.Stop();
                            try
                            {
                                if (!btn.IsDisposed)
                                {
                                    btn.BackColor = st.RestoreColor;
                                }
                            }
                            catch
                            {
                            }
                        };
                    }
                    // When a click lands while a flash is still running, the current BackColor is
                    // the flash shade, so the saved color is kept and only the timer restarts.
                    // When the press is still registered, the pre-press color is restored instead
                    // of the darkened one.
                    if (!st.RestoreTimer.Enabled)
                    {
                        st.RestoreColor = (st.IsPressed) ? st.ColorBeforePress : btn.BackColor;
                        // A positive amount moves each channel toward 255: R=200 with 0.18 gives
                        // 200 + 55 × 0.18 = 209.9, so 209.
                        btn.BackColor = Darken(st.RestoreColor, (float) 0.18);
                    }

                    // Stop then Start restarts the 130 ms countdown, so rapid clicks extend one
                    // flash.
                    st.RestoreTimer.Stop();
                    st.RestoreTimer.Start();
                }
                catch
                {
                }
            };
        }

        // ─────────── 처리 중 표시 ───────────

        /// <summary>버튼을 잠시 비활성화하고 라벨을 바꿨다가 정해진 시간 뒤 되돌린다.</summary>
        public static void WireBusyFeedback(Button btn, string runningText = "처리 중…", int fakeMs = 2000)
        {
            if (btn == null)
                return;
            // A disabled button raises no further clicks, so the label cannot be swapped twice
            // while the timer runs.
            btn.Click += delegate
            {
                if (!btn.Enabled)
                    return;
                // Captured per click, so the label restored is the one shown just before this
                // click.
                string origText = btn.Text;
                btn.Enabled = false;
                btn.Text = runningText;
                System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = fakeMs };
                t.Tick += delegate
                {
                    t.Stop();
                    // Each click creates its own one-shot timer, which disposes itself on its
                    // first tick.
                    t.Dispose();
                    try
                    {
                        if (!btn.IsDisposed)
                        {
                            btn.Enabled = true;
                            btn.Text = origText;
                        }
                    }
                    catch
                    {
                    }
                };
                t.Start();
            };
        }

        /// <summary>
        /// Alpha is kept. Positive amounts blend toward white and negative amounts scale toward
        /// black; g, b and a hold the blended red, green and blue.
        /// </summary>
        private static Color Darken(Color color, float amount)
        {
            // amount < 0 → 어둡게, amount > 0 → 밝게. WinForms에 직접 darken API가 없어서 RGB 비율 곱셈.
            int g, b, a;
            if (amount >= 0)
            {
                g = (int) (color.R + (255 - color.R) * amount);
                b = (int) (color.G + (255 - color.G) * amount);
                a = (int) (color.B + (255 - color.B) * amount);
                return Color.FromArgb((int) color.A, Clamp(g), Clamp(b), Clamp(a));
            }
            float k = 1f + amount;
            return Color.FromArgb((int) color.A, Clamp((int) (color.R * k)), Clamp((int) (color.G * k)), Clamp((int) (color.B * k)));
        }

        private static int Clamp(int v)
        {
            if (v < 0)
                return 0;
            if (v > 255)
                return 255;
            return v;
        }
    }
}
