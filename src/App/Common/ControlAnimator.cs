/*
 * Drives every animation from one shared WinForms timer that fires about every 16 ms on the UI
 * thread. StartTween queues a tween. On each tick the timer merges that queue, applies eased
 * values through callbacks and retires finished or cancelled tweens. The floating text, slide and
 * pulse helpers are built on StartTween and use their cancel keys so that a new animation on a
 * control takes over from the old one. Floating labels are kept in per-parent lists and drawn from
 * the parent's Paint event, which is hooked the first time a label is shown on that parent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using App.Strings;

namespace App.Common
{
    /// <summary>
    /// 부드러운 UI 인터랙션/모션 유틸. 별도의 타이머를 공유해 다수의 버튼·요소 애니메이션 비용을 누른다.
    /// </summary>
    public static class ControlAnimator
    {
        /// <summary>
        /// Started in the static constructor and never stopped; ticks with no tweens return right
        /// after merging the queue.
        /// </summary>
        private static readonly Timer slotManager;

        private const int frameHz = 16;

        /// <summary>
        /// Tweens advanced on each tick; only deadline changes this list's membership.
        /// </summary>
        private static readonly List<Tween> anims;

        /// <summary>
        /// New tweens wait here until the next tick, so StartTween called from inside an update or
        /// completion callback never changes anims while deadline is looping over it.
        /// </summary>
        private static readonly List<Tween> newAnims;

        private static long startTick;

        /// <summary>
        /// One label list per parent control; an entry is removed when that parent is disposed.
        /// </summary>
        private static readonly Dictionary<Control, List<FloatLabel>> floaters;

        private static readonly StringFormat floatFormat;

        /// <summary>
        /// Size and location of each control before its running pulse, so that a pulse started
        /// over another one restores the control to its real size.
        /// </summary>
        private static readonly Dictionary<Control, (Size, Point)> pulseOrigins = new Dictionary<Control, (Size, Point)>();

        static ControlAnimator()
        {
            anims = new List<Tween>();
            newAnims = new List<Tween>();
            floaters = new Dictionary<Control, List<FloatLabel>>();
            floatFormat = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near };
            slotManager = new Timer { Interval = frameHz };
            slotManager.Tick += deadline;
            slotManager.Start();
            startTick = Environment.TickCount64;
        }

        /// <summary>
        /// Fast start, slow finish: 0.5 maps to 0.75.
        /// </summary>
        public static double EaseOutQuad(double a)
        {
            return a * (2 - a);
        }

        /// <summary>
        /// Stronger ease-out than the quadratic: 0.5 maps to 0.875.
        /// </summary>
        public static double EaseOutCubic(double a)
        {
            double b = a - 1;
            return b * b * b + 1;
        }

        /// <summary>
        /// Maps 0 to 0 and 1 to 1 but rises above 1 near the end, so an animated value overshoots
        /// its target and then settles back.
        /// </summary>
        public static double EaseOutBack(double a)
        {
            double b = a - 1;
            return b * b * (2.70158 * b + 1.70158) + 1;
        }

        /// <summary>
        /// Slow at both ends: 0.25 maps to 0.125 and 0.75 maps to 0.875.
        /// </summary>
        public static double EaseInOutQuad(double a)
        {
            return a < 0.5 ? 2 * a * a : -1 + (4 - 2 * a) * a;
        }

        /// <summary>
        /// Starting with a cancelKey marks every running or queued tween with an equal key as
        /// cancelled, so the new one takes over without a fight. Cancelled tweens
        /// never run onDone. Duration is clamped to at least 1 ms to avoid dividing by zero.
        /// </summary>
        public static object StartTween(double from, double to, int durationMs, System.Action<double> applier, Func<double, double> ease = null, System.Action onDone = null, object cancelKey = null)
        {
            // Keys are compared with Equals, so value keys such as tuples match by content, not by
            // reference.
            if (cancelKey != null)
            {
                for (int i = 0; i < anims.Count; i++)
                    if (Equals(anims[i].Owner, cancelKey))
                        anims[i].Cancelled = true;

                for (int i = 0; i < newAnims.Count; i++)
                    if (Equals(newAnims[i].Owner, cancelKey))
                        newAnims[i].Cancelled = true;
            }

            Tween s = new Tween
            {
                StartValue = from,
                EndValue = to,
                DurationMs = Math.Max(1, durationMs),
                StartTime = Environment.TickCount64,
                OnUpdate = applier,
                OnComplete = onDone,
                Easing = ease ?? new Func<double, double>(EaseOutQuad),
                Owner = cancelKey
            };

            newAnims.Add(s);
            // The Tween is returned as a plain object because its type is private.
            return s;
        }

        public static void StartIntTween(int from, int to, int durationMs, System.Action<int> applier, Func<double, double> ease = null, System.Action onDone = null, object cancelKey = null)
        {
            // The double value is rounded before it is passed on, so the integer callback can
            // receive the same value on several ticks.
            StartTween((double) from, (double) to, durationMs, (double v) => applier((int) Math.Round(v)), ease, onDone, cancelKey);
        }

        public static void StartLongTween(long from, long to, int durationMs, System.Action<long> applier, Func<double, double> ease = null, System.Action onDone = null, object cancelKey = null)
        {
            StartTween((double) from, (double) to, durationMs, (double v) => applier((long) Math.Round(v)), ease, onDone, cancelKey);
        }

        private static void deadline(object s, EventArgs e)
        {
            if (newAnims.Count > 0)
            {
                // Tweens started since the last tick join here, and they get their first update in
                // this same tick.
                anims.AddRange(newAnims);
                newAnims.Clear();
            }

            if (anims.Count == 0)
                return;
            long now = Environment.TickCount64;
            // Iterating backwards lets RemoveAt drop entries without skipping the next one.
            for (int i = anims.Count - 1; i >= 0; i--)
            {
                Tween a = anims[i];
                if (a.Cancelled)
                {
                    // A cancelled tween is dropped without a final update or its completion
                    // callback.
                    anims.RemoveAt(i);
                    continue;
                }

                double elapsed = (double) (now - a.StartTime);
                // Progress is based on wall-clock time, not on tick count, so a late tick jumps
                // ahead. With a duration of 280 and 140 ms elapsed, t is 0.5; EaseOutQuad turns
                // that into 0.75, and a 0→1 tween applies 0.75.
                double t = Math.Min(1.0, elapsed / a.DurationMs);
                double v = a.Easing(t);
                double val = a.StartValue + (a.EndValue - a.StartValue) * v;
                // Callback exceptions are swallowed so that one failing tween cannot stop the
                // others or the timer.
                try { a.OnUpdate?.Invoke(val); }
                catch { }
                // The last update always uses t = 1, so the eased end value is applied before
                // OnComplete runs.
                if (t >= 1.0)
                {
                    try { a.OnComplete?.Invoke(); }
                    catch { }
                    anims.RemoveAt(i);
                }
            }
        }

        // ─────────── Floating +N 텍스트 ───────────

        public static void ShowFloatingText(Control parent, Point origin, string text, Color color, int lifeMs = 900, int riseDistance = 30, float fontSize = 11f, FontStyle style = FontStyle.Bold)
        {
            // 공유 StringFormat 사용.
            if (parent == null || parent.IsDisposed || string.IsNullOrEmpty(text))
                return;
            // The first label on a parent hooks Paint and Disposed once. The Disposed handler
            // disposes the fonts of labels still in flight and unhooks Paint.
            if (!floaters.TryGetValue(parent, out List<FloatLabel> list))
            {
                list = new List<FloatLabel>();
                floaters[parent] = list;
                parent.Paint += drawFloaters;
                parent.Disposed += delegate
                {
                    if (floaters.TryGetValue(parent, out List<FloatLabel> labels))
                    {
                        foreach (FloatLabel f in labels)
                            f.Font?.Dispose();

                        floaters.Remove(parent);
                    }

                    parent.Paint -= drawFloaters;
                };
            }
            // Rough box size for invalidation, not a measurement: "+5" at 11 pt gives width 2 × 13
            // + 24 = 50 and height (int)26.4 = 26.
            int w = text.Length * (int) (fontSize * 1.2f) + 24;
            int h = (int) (fontSize * 2.4f);
            FloatLabel fl = new FloatLabel
            {
                Text = text,
                Location = origin,
                BaseColor = color,
                CurrentColor = color,
                YOffset = 0,
                Font = new Font(StringTable.GetString101(), fontSize, style, GraphicsUnit.Point, (byte) 129),
                RiseDistance = riseDistance,
                StartTime = Environment.TickCount64,
                LifetimeMs = Math.Max(1, lifeMs),
                TextWidth = w,
                TextHeight = h,
                DirtyRect = new Rectangle(origin.X - 12, origin.Y - 6, w, h)
            };
            list.Add(fl);
            // The label itself is the cancel key, so no other tween can cancel this one, and
            // doneFloater always runs at the end.
            StartTween(0, 1, lifeMs, (double v) => moveFloater(fl, parent, v), new Func<double, double>(EaseOutCubic), () => doneFloater(fl, parent), fl);
        }

        private static void moveFloater(FloatLabel fl, Control owner, double p)
        {
            if (fl.IsDone || owner.IsDisposed)
                return;
            // p is already eased, so the label rises quickly at first and then slows.
            fl.YOffset = -(int) (fl.RiseDistance * p);
            // The label stays fully opaque until 40% of the way through, then fades linearly to 0:
            // at p = 0.7 the alpha is 255 × 0.5 = 127.
            int alpha = p > 0.4 ? Math.Max(0, (int) (255 * (1 - (p - 0.4) / 0.6))) : 255;
            fl.CurrentColor = Color.FromArgb(alpha, fl.BaseColor);
            int top = fl.Location.Y + fl.YOffset - 6;
            Rectangle next = new Rectangle(fl.Location.X - 12, top, fl.TextWidth, fl.TextHeight);
            // Invalidating the union of the old and new boxes erases the previous position as well
            // as painting the new one.
            Rectangle dirty = Rectangle.Union(fl.DirtyRect, next);
            fl.DirtyRect = next;
            try { owner.Invalidate(dirty); }
            catch { }
        }

        private static void doneFloater(FloatLabel fl, Control owner)
        {
            // IsDone comes first so that a paint already holding a snapshot skips this label
            // before its font is disposed.
            fl.IsDone = true;
            if (floaters.TryGetValue(owner, out List<FloatLabel> list))
                list.Remove(fl);
            try { owner.Invalidate(fl.DirtyRect); }
            catch { }
            fl.Font?.Dispose();
        }

        private static void drawFloaters(object sender, PaintEventArgs e)
        {
            Control ctrl = sender as Control;
            if (ctrl == null)
                return;
            if (!floaters.TryGetValue(ctrl, out List<FloatLabel> list) || list.Count == 0)
                return;
            Graphics g = e.Graphics;
            // With a background image, the clipped area is refilled with BackColor and the image,
            // drawn stretched to the control's size, so the faded text does not leave a trail over
            // the image.
            if (ctrl.BackgroundImage != null)
            {
                Rectangle clip = e.ClipRectangle;
                if (clip.Width > 0 && clip.Height > 0)
                {
                    try
                    {
                        using (SolidBrush bg = new SolidBrush(ctrl.BackColor))
                        {
                            g.FillRectangle(bg, clip);
                        }
                        Region saved = g.Clip;
                        g.SetClip(clip);
                        g.DrawImage(ctrl.BackgroundImage, 0, 0, ctrl.Width, ctrl.Height);
                        g.Clip = saved;
                    }
                    catch { }
                }
            }
            g.TextRenderingHint = Quavarex.Program.GetTextRenderingHint();
            g.SmoothingMode = SmoothingMode.AntiAlias;
            FloatLabel[] snapshot;
            // Drawing from a copy keeps the loop valid even if a callback changes the live list.
            try { snapshot = list.ToArray(); }
            catch { return; }
            foreach (FloatLabel fl in snapshot)
            {
                if (fl.IsDone)
                    continue;
                int x = fl.Location.X;
                int y = fl.Location.Y + fl.YOffset;
                // The drop shadow is offset by one pixel and fades with the text at 40% of its
                // alpha.
                int shadowAlpha = (int) (fl.CurrentColor.A * 0.4f);
                if (shadowAlpha > 0)
                {
                    using (SolidBrush shadow = new SolidBrush(Color.FromArgb(shadowAlpha, 0, 0, 0)))
                    {
                        g.DrawString(fl.Text, fl.Font, shadow, (float) (x + 1), (float) (y + 1), floatFormat);
                    }
                }
                using (SolidBrush brush = new SolidBrush(fl.CurrentColor))
                {
                    g.DrawString(fl.Text, fl.Font, brush, (float) x, (float) y, floatFormat);
                }
            }
        }

        /// <summary>컨트롤을 목표 위치에서 살짝 벗어난 곳에 놓고 튕기듯 제자리로 미끄러뜨린다.</summary>
        public static void SlideInControl(Control ctrl, Point target, int offsetY = -20, int durationMs = 280)
        {
            if (ctrl == null || ctrl.IsDisposed)
                return;
            // The control is placed at its offset start and shown before the first tick, so it
            // does not appear at the target first.
            ctrl.Location = new Point(target.X, target.Y + offsetY);
            ctrl.Visible = true;
            // The control itself is the cancel key, the same key SlideUpAndHide uses, so starting
            // either one on a control cancels the other.
            StartTween(0, 1, durationMs, delegate (double p)
            {
                if (ctrl.IsDisposed) return;
                // Because EaseOutBack overshoots, p briefly exceeds 1: with offsetY -20 and p =
                // 1.1, dy is 2, which puts the control 2 px past the target before it settles.
                int dy = (int) (offsetY * (1 - p));
                ctrl.Location = new Point(target.X, target.Y + dy);
            },
            new Func<double, double>(EaseOutBack),
            null,
            ctrl);
        }

        /// <summary>짧은 펄스(스케일) 모션 (예: 버튼 눌렀을 때).</summary>
        public static void PulseControl(Control ctrl, int durationMs = 280, float scale = 1.12f)
        {
            if (ctrl == null || ctrl.IsDisposed)
                return;
            // A pulse started while another pulse is running reuses the stored geometry, so
            // scaling never compounds on an already enlarged size.
            if (!pulseOrigins.TryGetValue(ctrl, out (Size, Point) origin))
                pulseOrigins[ctrl] = origin = (ctrl.Size, ctrl.Location);
            Size origSize = origin.Item1;
            Point origLoc = origin.Item2;
            // A width of 100 with scale 1.12 gives 12 extra pixels at the peak.
            int dw = (int)(origSize.Width * (scale - 1));
            int dh = (int)(origSize.Height * (scale - 1));
            StartTween(0, 1, durationMs, delegate (double p)
            {
                if (ctrl.IsDisposed) return;
                // 0 → 1(peak) → 0 곡선: sin 사용 대신 단순 2단계
                double wave = p < 0.4 ? p / 0.4 : (1 - (p - 0.4) / 0.6);
                int extraW = (int)(dw * wave);
                int extraH = (int)(dh * wave);
                ctrl.Size = new Size(origSize.Width + extraW, origSize.Height + extraH);
                // The position is shifted by half the growth so the control grows around its
                // center.
                ctrl.Location = new Point(origLoc.X - extraW / 2, origLoc.Y - extraH / 2);
            },
            new Func<double, double>(EaseOutQuad),
            onDone: delegate
            {
                // Only a pulse that finishes removes the stored origin; a pulse cancelled by a
                // newer one never runs this block.
                pulseOrigins.Remove(ctrl);
                if (ctrl.IsDisposed) return;
                ctrl.Size = origSize;
                ctrl.Location = origLoc;
            },
            cancelKey: new ValueTuple<string, Control>(StringTable.GetPulseKey(), ctrl));
        }

        // ─────────── 위로 살짝 올렸다가 숨기기 ───────────

        /// <summary>컨트롤을 약간 위로 올린 뒤 숨긴다. 끝나면 Visible=false 처리.</summary>
        public static void SlideUpAndHide(Control ctrl, int durationMs = 200, System.Action onDone = null)
        {
            // The caller's callback still runs when nothing can be animated. If another tween with
            // this control as its key cancels this one, the callback never runs.
            if (ctrl == null || ctrl.IsDisposed) { onDone?.Invoke(); return; }
            int origTop = ctrl.Top;
            StartTween(0, 1, durationMs, delegate (double p)
            {
                if (ctrl.IsDisposed) return;
                ctrl.Top = origTop - (int)(10 * p);
            },
            new Func<double, double>(EaseInOutQuad),
            onDone: delegate
            {
                if (ctrl.IsDisposed) { onDone?.Invoke(); return; }
                ctrl.Visible = false;
                // The original Top is restored after hiding, so showing the control again puts it
                // back in its old place.
                ctrl.Top = origTop;
                onDone?.Invoke();
            },
            cancelKey: ctrl);
        }

        /// <summary>
        /// One running animation. Owner holds the cancel key and Cancelled marks it for removal on
        /// the next tick.
        /// </summary>
        private sealed class Tween
        {
            public double StartValue;
            public double EndValue;
            public int DurationMs;
            public long StartTime;
            public System.Action<double> OnUpdate;
            public System.Action OnComplete;
            public Func<double, double> Easing;
            public object Owner;
            public bool Cancelled;
        }

        /// <summary>
        /// A floating label's draw state, updated by moveFloater and read by drawFloaters.
        /// DirtyRect is the box last invalidated for it.
        /// </summary>
        private sealed class FloatLabel
        {
            public string Text;
            public Point Location;
            public Color BaseColor;
            public Color CurrentColor;
            public int YOffset;
            public Font Font;
            public int RiseDistance;
            public long StartTime;
            public int LifetimeMs;
            public bool IsDone;
            public Rectangle DirtyRect;
            public int TextWidth;
            public int TextHeight;
        }
    }
}
