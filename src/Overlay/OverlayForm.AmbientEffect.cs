/*
 * Renders one frame of the overlay's ambient effect chosen by EffectMode, drawing through the
 * form's Direct2D render target. Each frame, Draw checks whether the particle array still matches
 * the mode and intensity, rebuilds it through BuildScene if not, sets how many particles are live,
 * and calls StepFrame to advance them. Then one switch on sceneMode paints that mode's background
 * washes, particle shapes and overlays with a single reused solid brush whose colour is set before
 * every primitive. The render target transform is forced to identity while drawing and restored in
 * a finally block, so an early return still leaves the caller's transform intact.
 */
using System;
using System.Windows.Forms;
using Vortice.Direct2D1;
using Vortice.Mathematics;

namespace Overlay
{
    public partial class OverlayForm : Form
    {
        /// <summary>The ambient effect style (1..29) the server chose; 0 is none.</summary>
        public int EffectMode;
        /// <summary>
        /// When true, the live particle count and the case 18 gain follow smoothedIntensity, which
        /// eases toward Intensity2, instead of jumping straight to lastParticleCount.
        /// </summary>
        private bool smoothingEnabled;

        /// <summary>
        /// Called once per frame. The order is fixed: the scene is rebuilt first, then the live
        /// count is chosen, then StepFrame moves the particles, and only then is anything drawn.
        /// Drawing therefore always uses positions already advanced for this frame.
        /// </summary>
        private void Draw()
        {
            // Mode 0 draws nothing. The scene state is cleared only once, on the first frame after
            // the switch to 0, because the block checks that sceneMode is still nonzero.
            if (EffectMode == 0)
            {
                if (sceneMode != 0)
                {
                    // Zeroing sceneMode here makes a later switch back to any mode differ from
                    // sceneMode again, which forces BuildScene to run.
                    sceneMode = 0;
                    // With the count at zero and the array dropped, no stale particles from the
                    // previous mode can be stepped or drawn before the rebuild.
                    ParticleCount = 0;
                    particles = null;
                }
                return;
            }
            // sceneMode is the mode the current particles were built for, so a change of either
            // the mode or the intensity percent rebuilds the particle array before anything is
            // stepped or drawn.
            if (EffectMode != sceneMode || Intensity != lastIntensityPercent) BuildScene(EffectMode);
            // Smoothing needs a built scene. When lastParticleCount is 0, the else branch keeps
            // ParticleCount at 0.
            if (smoothingEnabled && lastParticleCount > 0)
            {
                // An exponential ease that closes 2% of the remaining gap each frame. For example,
                // smoothedIntensity 0 and Intensity2 1 give 0.02 after one frame, about 0.18 after
                // ten frames and about 0.64 after fifty.
                smoothedIntensity += (Intensity2 - smoothedIntensity) * 0.02f;
                // The live count is a fraction of the built count. For example, with
                // lastParticleCount 200 and smoothedIntensity 0.02, the result is (int)4, so only
                // the first four array slots are drawn.
                ParticleCount = (int)(lastParticleCount * smoothedIntensity);
            }
            else ParticleCount = lastParticleCount;
            // StepFrame runs before drawing, and it also runs for modes whose case never reads
            // particles.
            StepFrame();

            int width = this.canvas.Width;
            int height = this.canvas.Height;
            // Converts the frame counter into the animation clock that all the sine-based pulses
            // use. For example, animationPhase 100 gives time 5.
            float time = (float)this.animationPhase * 0.05f;

            // The saved transform is restored in the finally block. Particle and shape coordinates
            // are in untransformed canvas pixels, so identity is set for the whole switch.
            var oldTransform = RenderTarget.Transform;
            RenderTarget.Transform = System.Numerics.Matrix3x2.Identity;
            try
            {
            // A single brush is created on first use and kept across frames. Every case overwrites
            // brush.Color before each draw call, so no colour carries over between primitives or
            // frames.
            if (borderBrush == null) borderBrush = RenderTarget.CreateSolidColorBrush(ToColor4(255, 255, 255, 180));
            var brush = borderBrush;
            // Particle loops run only when the array exists and at least one particle is live.
            // Modes that also paint a background test this flag inline instead of returning, so
            // their background still appears with zero particles.
            bool hasParticles = particles != null && ParticleCount > 0;

            switch (sceneMode)
            {
                case 1:
                    // The early return still passes through the finally block, so the transform is
                    // restored.
                    if (!hasParticles) return;
                    brush.Color = ToColor4(150, 185, 255, 150);
                    for (int i = 0; i < ParticleCount; i++)
                    {
                        ref var p = ref particles[i];
                        // Each particle is drawn as a slanted 2px streak. Its horizontal lean is
                        // 0.8 of VelocityX and its length downward is Size.
                        RenderTarget.DrawLine(
                            new System.Numerics.Vector2(p.X, p.Y),
                            new System.Numerics.Vector2(p.X + p.VelocityX * 0.8f, p.Y + p.Size),
                            brush, 2f);
                    }
                    break;
                case 2:
                    if (!hasParticles) return;
                    brush.Color = ToColor4(255, 255, 255, 180);
                    for (int i = 0; i < ParticleCount; i++)
                    {
                        ref var p = ref particles[i];
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), p.Size, p.Size), brush);
                    }
                    break;
                case 3:
                    if (!hasParticles) return;
                    brush.Color = ToColor4(255, 183, 197, 150);
                    for (int i = 0; i < ParticleCount; i++)
                    {
                        ref var p = ref particles[i];
                        // The cosine and sine of Angle squash the two radii between 60% and 100%
                        // of Width and Height. At Angle 0, w equals Width and h is 0.6 × Height;
                        // at a quarter turn, the two are swapped.
                        float sy = (float)Math.Cos(p.Angle);
                        float sx = (float)Math.Sin(p.Angle);
                        float w = p.Width * (0.6f + 0.4f * Math.Abs(sy));
                        float h = p.Height * (0.6f + 0.4f * Math.Abs(sx));
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), w, h), brush);
                    }
                    break;
                case 4:
                    {
                        // 暖色のレイ + グローリング + 光の粒。雰囲気用の演出テーマ。
                        brush.Color = ToColor4(255, 224, 150, (byte)(18 + 8 * Math.Sin(time * 0.3f)));
                        RenderTarget.FillRectangle(new Rect(0, 0, width, height), brush);

                        float originX = width * 0.5f;
                        // The ray origin sits 10% of the height above the top edge, centred
                        // horizontally. farRadius is long enough for the rays to run past the
                        // bottom corners.
                        float originY = -height * 0.1f;
                        float farRadius = height * 1.7f + width * 0.4f;
                        const int rayCount = 7;
                        for (int ray = 0; ray < rayCount; ray++)
                        {
                            // t spreads the seven rays evenly from 0 to 1. 1.5708 rad points
                            // straight down in screen space, and the fan spans ±0.625 rad around
                            // it. For example, ray 0 sits at about 0.946 rad before its ±0.035 rad
                            // sway is added.
                            float t = ray / (float)(rayCount - 1);
                            float angle = 1.5708f + (t - 0.5f) * 1.25f
                                        + (float)Math.Sin(time * 0.3f + ray) * 0.035f;
                            // Each ray flickers on its own phase, so its alpha stays between 3 and
                            // 15 and the 80px-wide strokes overlap softly.
                            byte alpha = (byte)(9 + 6 * Math.Sin(time * 0.5f + ray * 1.5f));
                            brush.Color = ToColor4(255, 236, 175, alpha);
                            float endX = originX + (float)Math.Cos(angle) * farRadius;
                            float endY = originY + (float)Math.Sin(angle) * farRadius;
                            RenderTarget.DrawLine(
                                new System.Numerics.Vector2(originX, originY),
                                new System.Numerics.Vector2(endX, endY),
                                brush, 80f);
                        }

                        // This ellipse adds a faint glow centred on the ray origin, so only its
                        // lower half falls on screen.
                        brush.Color = ToColor4(255, 248, 210, 26);
                        RenderTarget.FillEllipse(
                            new Ellipse(new System.Numerics.Vector2(originX, originY), width * 0.3f, height * 0.18f),
                            brush);

                        if (hasParticles)
                        {
                            for (int i = 0; i < ParticleCount; i++)
                            {
                                ref var p = ref particles[i];
                                // The sparkle runs from −0.1 to 1. The clamp keeps the alpha from
                                // going negative, so each particle goes dark briefly before
                                // brightening to alpha 200 at its peak.
                                float sparkle = 0.45f + 0.55f * (float)Math.Sin(time * 1.5f + p.Phase);
                                if (sparkle < 0f) sparkle = 0f;
                                brush.Color = ToColor4(255, 240, 180, (byte)(sparkle * 200));
                                RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), p.Size, p.Size), brush);
                            }
                        }

                        for (int i = 0; i < 11; i++)
                        {
                            // Eleven glow spots spread across the width from 6% to 91%, each
                            // drifting ±45px horizontally and ±32px vertically.
                            float bx = width * (0.06f + 0.085f * i) + (float)Math.Sin(time * 0.15f + i * 1.3f) * 45f;
                            // (i × 0.37) mod 1 scatters the rows. For example, i = 3 gives 0.11,
                            // which places the spot at about 22% of the height. It also keeps
                            // neighbouring spots from lining up.
                            float by = height * (0.15f + 0.62f * ((i * 0.37f) % 1f)) + (float)Math.Cos(time * 0.12f + i) * 32f;
                            float r = 16f + 12f * (float)Math.Sin(time * 0.45f + i);
                            float a = 9f + 7f * (float)Math.Sin(time * 0.35f + i * 2f);
                            if (a < 1f) a = 1f;
                            // The radius would otherwise dip to 4px at the low point of its sine.
                            // The clamp keeps the spot at least 6px across.
                            if (r < 6f) r = 6f;
                            brush.Color = ToColor4(255, 242, 195, (byte)a);
                            RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(bx, by), r, r), brush);
                            // The inner disc is 1.4 times as opaque as the outer one and 55% of
                            // its radius. It gives each spot a brighter core, at most about alpha
                            // 22.
                            brush.Color = ToColor4(255, 248, 215, (byte)(a * 1.4f));
                            RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(bx, by), r * 0.55f, r * 0.55f), brush);
                        }
                        break;
                    }
                case 5:
                    if (!hasParticles) return;
                    for (int i = 0; i < ParticleCount; i++)
                    {
                        ref var p = ref particles[i];
                        float sy = (float)Math.Cos(p.Angle);
                        float sx = (float)Math.Sin(p.Angle);
                        float w = p.Width * (0.55f + 0.45f * Math.Abs(sy));
                        float h = p.Height * (0.55f + 0.45f * Math.Abs(sx));
                        // The colour runs from orange toward yellow as Size grows. Size 0 gives
                        // (150, 70, 30) and Size 1 gives (240, 140, 30).
                        int r = (int)(150 + 90 * p.Size);
                        int g = (int)(70 + 70 * p.Size);
                        brush.Color = ToColor4((byte)r, (byte)g, 30, 210);
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), w, h), brush);
                    }
                    break;
                case 6:
                    if (!hasParticles) return;
                    for (int i = 0; i < ParticleCount; i++)
                    {
                        ref var p = ref particles[i];
                        // A blink between 0 and 1 on each particle's own phase. It drives both a
                        // 3×-radius halo with alpha up to 60 and a solid core with alpha up to
                        // 230.
                        float sp = 0.5f + 0.5f * (float)Math.Sin(time * 2.0f + p.Phase);
                        if (sp < 0) sp = 0;
                        brush.Color = ToColor4(180, 255, 120, (byte)(sp * 60));
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), p.Size * 3f, p.Size * 3f), brush);
                        brush.Color = ToColor4(220, 255, 170, (byte)(sp * 230));
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), p.Size, p.Size), brush);
                    }
                    break;
                case 7:
                    if (hasParticles)
                    {
                        brush.Color = ToColor4(170, 195, 255, 160);
                        for (int i = 0; i < ParticleCount; i++)
                        {
                            ref var p = ref particles[i];
                            RenderTarget.DrawLine(
                                new System.Numerics.Vector2(p.X, p.Y),
                                new System.Numerics.Vector2(p.X + p.VelocityX * 0.8f, p.Y + p.Size),
                                brush, 2.2f);
                        }
                    }
                    // The full-screen white flash is drawn only above a small threshold. For
                    // example, flashLevel 0.5 gives alpha 127, and the flash is skipped below
                    // 0.01.
                    if (flashLevel > 0.01f)
                    {
                        brush.Color = ToColor4(255, 255, 255, (byte)(flashLevel * 255));
                        RenderTarget.FillRectangle(new Rect(0, 0, width, height), brush);
                    }
                    break;
                case 29:
                {
                    // Intensity is treated as a percentage and scales every alpha in this mode.
                    // For example, 150 clamps to 1, and 40 gives 0.4.
                    float emph = Math.Clamp(Intensity, 0, 100) / 100f;
                    float pulse = 0.5f + 0.5f * (float)Math.Abs(Math.Sin(time * 1.6f));
                    // The purple wash pulses with |sin|, so pulse stays between 0.5 and 1. At full
                    // emph, the alpha moves between 55 and 70.
                    brush.Color = ToColor4(70, 20, 130, (byte)((40f + 30f * pulse) * emph));
                    RenderTarget.FillRectangle(new Rect(0, 0, width, height), brush);
                    if (hasParticles)
                    {
                        for (int i = 0; i < ParticleCount; i++)
                        {
                            ref var p = ref particles[i];
                            float flicker = 0.55f + 0.45f * (float)Math.Sin(time * 8f + p.Phase);
                            // The flicker runs from 0.1 to 1, and the clamp only guards the byte
                            // cast. p.Alpha scales the result, so a fading particle dims its arcs.
                            byte arcAlpha = (byte)(p.Alpha * 200f * Math.Clamp(flicker, 0f, 1f));
                            for (int arm = 0; arm < 3; arm++)
                            {
                                // Three arms are drawn 2.094 rad (120°) apart around the
                                // particle's own Angle.
                                float angle = p.Angle + arm * 2.094f;
                                float len = p.Size;
                                float bend = (float)Math.Sin(time * 11f + p.Phase + arm * 1.7f) * len * 0.45f;
                                float endX = p.X + (float)Math.Cos(angle) * len;
                                float endY = p.Y + (float)Math.Sin(angle) * len;
                                // The midpoint is pushed sideways, perpendicular to the arm, by a
                                // bend of up to ±0.45 of the arm length. Drawing the arm as two
                                // segments through that point gives a jagged line that re-kinks
                                // every frame.
                                float midX = p.X + (float)Math.Cos(angle) * len * 0.5f + (float)Math.Cos(angle + 1.5708f) * bend;
                                float midY = p.Y + (float)Math.Sin(angle) * len * 0.5f + (float)Math.Sin(angle + 1.5708f) * bend;
                                brush.Color = ToColor4(180, 90, 255, arcAlpha);
                                RenderTarget.DrawLine(new System.Numerics.Vector2(p.X, p.Y), new System.Numerics.Vector2(midX, midY), brush, 1.6f);
                                RenderTarget.DrawLine(new System.Numerics.Vector2(midX, midY), new System.Numerics.Vector2(endX, endY), brush, 1.6f);
                            }
                            brush.Color = ToColor4(200, 230, 255, (byte)(p.Alpha * 230f));
                            RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), 2.6f, 2.6f), brush);
                        }
                    }
                    if (flashLevel > 0.01f)
                    {
                        brush.Color = ToColor4(150, 70, 255, (byte)(flashLevel * 255f * emph));
                        RenderTarget.FillRectangle(new Rect(0, 0, width, height), brush);
                    }
                    break;
                }
                case 8:
                {
                    if (!hasParticles) return;
                    for (int i = 0; i < ParticleCount; i++)
                    {
                        ref var p = ref particles[i];
                        // The alpha is very low, at most 9 when Alpha is 1. The three nested
                        // ellipses overlap, so the centre builds up about three layers of opacity
                        // while the edges stay faint.
                        byte a = (byte)(p.Alpha * 9f);
                        brush.Color = ToColor4(222, 228, 240, a);
                        var c = new System.Numerics.Vector2(p.X, p.Y);
                        RenderTarget.FillEllipse(new Ellipse(c, p.Size, p.Size * 0.62f), brush);
                        RenderTarget.FillEllipse(new Ellipse(c, p.Size * 0.66f, p.Size * 0.42f), brush);
                        RenderTarget.FillEllipse(new Ellipse(c, p.Size * 0.36f, p.Size * 0.26f), brush);
                    }
                    break;
                }
                case 9:
                {
                    brush.Color = ToColor4(12, 18, 45, 70);
                    RenderTarget.FillRectangle(new Rect(0, 0, width, height), brush);
                    if (hasParticles)
                        for (int i = 0; i < ParticleCount; i++)
                        {
                            ref var p = ref particles[i];
                            // Star twinkle ranges from −0.3 to 1. After the clamp, each star
                            // spends part of its cycle fully dark.
                            float bl = 0.35f + 0.65f * (float)Math.Sin(time * 1.3f + p.Phase);
                            if (bl < 0f) bl = 0f;
                            byte a = (byte)(p.Alpha * bl * 255);
                            brush.Color = ToColor4(255, 255, 240, a);
                            RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), p.Size, p.Size), brush);
                        }
                    // This draws a streak behind the point (burstX, burstY), extending back along
                    // the burst velocity, while burstLife is positive.
                    if (burstLife > 0f)
                    {
                        for (int s = 0; s < 6; s++)
                        {
                            // Segment s covers a fraction t0..t1 of the trail back from the head,
                            // and the opacity falls off toward the tail. For example, with
                            // burstLife 1, segment 0 has alpha 230 and segment 5 has about 38.
                            float t0 = s / 6f, t1 = (s + 1) / 6f;
                            byte td = (byte)(burstLife * (1f - t0) * 230);
                            brush.Color = ToColor4(255, 255, 235, td);
                            RenderTarget.DrawLine(
                                new System.Numerics.Vector2(burstX - burstVelocityX * t1, burstY - burstVelocityY * t1),
                                new System.Numerics.Vector2(burstX - burstVelocityX * t0, burstY - burstVelocityY * t0),
                                brush, 2.2f);
                        }
                    }
                    break;
                }
                case 10:
                {
                    float ax = width * 0.5f;
                    // The arc centre sits below the bottom edge, at 1.12 × height. With radius
                    // 1.05 × height, only the top of each circle shows, as a band across the
                    // screen.
                    float ay = height * 1.12f;
                    float baseR = height * 1.05f;
                    // The band thickness is 2.4% of the height, but at least 6px. For example, a
                    // height of 1080 gives 25.92px. Each stroke is 1px wider than the band step,
                    // so neighbouring rings overlap instead of leaving a gap.
                    float band = Math.Max(6f, height * 0.024f);
                    byte[][] colors = new byte[][] {
                        new byte[]{255,40,40},   new byte[]{255,140,30}, new byte[]{255,225,40},
                        new byte[]{60,200,70},   new byte[]{50,120,255}, new byte[]{80,60,200}, new byte[]{150,60,210}
                    };
                    // The arcs fade in and out as a whole through fadeProgress, reaching alpha 110
                    // at 1.
                    byte alpha = (byte)(fadeProgress * 110);
                    for (int i = 0; i < colors.Length; i++)
                    {
                        // Each colour is one band further inward, so the first colour in the list
                        // is the outermost arc.
                        float rr = baseR - i * band;
                        brush.Color = ToColor4(colors[i][0], colors[i][1], colors[i][2], alpha);
                        RenderTarget.DrawEllipse(new Ellipse(new System.Numerics.Vector2(ax, ay), rr, rr), brush, band + 1f);
                    }
                    break;
                }
                case 11:
                    if (!hasParticles) return;
                    for (int i = 0; i < ParticleCount; i++)
                    {
                        ref var p = ref particles[i];
                        brush.Color = ToColor4(255, 255, 255, (byte)(p.Alpha * 55));
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), p.Size * 1.9f, p.Size * 1.9f), brush);
                        brush.Color = ToColor4(255, 255, 250, (byte)(p.Alpha * 210));
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), p.Size * 0.5f, p.Size * 0.5f), brush);
                    }
                    break;
                case 12:
                    if (!hasParticles) return;
                    for (int i = 0; i < ParticleCount; i++)
                    {
                        ref var p = ref particles[i];
                        brush.Color = ToColor4(150, 130, 105, (byte)(p.Alpha * 200));
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), p.Size, p.Size), brush);
                    }
                    break;
                case 13:
                {
                    brush.Color = ToColor4(10, 14, 40, 80);
                    RenderTarget.FillRectangle(new Rect(0, 0, width, height), brush);
                    if (hasParticles)
                        for (int i = 0; i < ParticleCount; i++)
                        {
                            ref var p = ref particles[i];
                            // Particles with zero or negative alpha are skipped before any colour
                            // is computed.
                            if (p.Alpha <= 0f) continue;
                            // Angle is used as a hue position. The channels use the same sine,
                            // offset by 2.09 and 4.18 rad (about a third of a turn each), so each
                            // channel stays between 105 and 255 and the colour cycles smoothly as
                            // Angle runs from 0 to 1.
                            double ph = p.Angle * 6.2832;
                            byte r = (byte)(180 + 75 * Math.Sin(ph));
                            byte g = (byte)(180 + 75 * Math.Sin(ph + 2.09));
                            byte b = (byte)(180 + 75 * Math.Sin(ph + 4.18));
                            byte alpha = (byte)(Math.Clamp(p.Alpha, 0f, 1f) * 255f);
                            brush.Color = ToColor4(r, g, b, alpha);
                            RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), p.Size, p.Size), brush);
                        }
                    break;
                }
                case 14:
                {
                    brush.Color = ToColor4(8, 12, 35, 90);
                    RenderTarget.FillRectangle(new Rect(0, 0, width, height), brush);
                    byte[][] palette = new byte[][] {
                        new byte[]{60,255,150}, new byte[]{80,200,255}, new byte[]{180,100,255}
                    };
                    for (int l = 0; l < 3; l++)
                    {
                        // The three curtains sit lower and sway more with each layer. Layer 0 is
                        // at 18% of the height with a 40px swing, and layer 2 is at 42% with an
                        // 80px swing.
                        float baseY = height * (0.18f + 0.12f * l);
                        float amp = 40f + 20f * l;
                        // Vertical 13px strokes every 12px overlap by 1px, so each curtain reads
                        // as a continuous ribbon instead of separate bars.
                        for (int x = 0; x < width; x += 12)
                        {
                            // Two sines of x and time make the wavy top edge. The curtain height
                            // varies between 25 and 75px, and the alpha between 5 and 55.
                            float y = baseY
                                + (float)Math.Sin(x * 0.008f + time * 0.5f + l) * amp
                                + (float)Math.Sin(x * 0.02f + time * 0.8f) * 15f;
                            float h = 50f + 25f * (float)Math.Sin(x * 0.01f + time + l);
                            byte a = (byte)(30 + 25 * Math.Sin(x * 0.013f + time * 0.6f + l));
                            brush.Color = ToColor4(palette[l][0], palette[l][1], palette[l][2], a);
                            RenderTarget.DrawLine(new System.Numerics.Vector2(x, y), new System.Numerics.Vector2(x, y + h), brush, 13f);
                        }
                    }
                    break;
                }
                case 27: // 花火
                {
                    // As in case 29, Intensity becomes a 0–1 multiplier that scales every alpha in
                    // this mode.
                    float emph = Math.Clamp(Intensity, 0, 100) / 100f;
                    float flash = 0.45f + 0.55f * (float)Math.Abs(Math.Sin(time * 2.2f));
                    brush.Color = ToColor4(10, 5, 25, (byte)((35 + 30 * flash) * emph));
                    RenderTarget.FillRectangle(new Rect(0, 0, width, height), brush);

                    byte[][] fireworkColors = new byte[][] {
                        new byte[]{255,40,120}, new byte[]{40,200,255}, new byte[]{120,255,80},
                        new byte[]{255,180,40}, new byte[]{180,80,255}
                    };
                    for (int f = 0; f < 5; f++)
                    {
                        // Five launch points sit along the top edge, from 15% to 85% of the width.
                        // The stroke's end x, held in by, swings ±25% of the width around its
                        // launch x at a different speed for each f.
                        float ox = width * (0.15f + 0.175f * f);
                        float dir = (float)Math.Sin(time * (0.6f + 0.15f * f) + f * 1.3f);
                        float by = ox + dir * width * 0.25f;
                        // The stroke's end y drifts between 56% and 88% of the canvas height.
                        float burstY = height * (0.72f + 0.16f * (float)Math.Sin(time * 0.4f + f));
                        byte[] c = fireworkColors[f % fireworkColors.Length];

                        // 打ち上げ中の玉（残像付き）
                        byte trailA = (byte)((45 + 60 * flash) * emph);
                        const int trailSteps = 3;
                        // The loop draws from the widest, faintest stroke to the narrowest,
                        // brightest one, so the bright core lands on top. Widths are 40, 24 and
                        // 8px, with alphas of trailA/3, trailA/2 and trailA.
                        for (int s = trailSteps - 1; s >= 0; s--)
                        {
                            float w = 8f + s * 16f;
                            byte a = (byte)(trailA / (s + 1));
                            brush.Color = ToColor4(c[0], c[1], c[2], a);
                            RenderTarget.DrawLine(
                                new System.Numerics.Vector2(ox, -20f),
                                new System.Numerics.Vector2(by, burstY), brush, w);
                        }
                        brush.Color = ToColor4(c[0], c[1], c[2], (byte)(190f * emph));
                        // A small dot marks the launch point just inside the top edge. The trail
                        // strokes themselves start 20px above the edge so their rounded ends stay
                        // off screen.
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(ox, 4f), 7f, 7f), brush);

                        brush.Color = ToColor4(c[0], c[1], c[2], trailA);
                        // The flat flare at the end of the stroke stretches horizontally with the
                        // flash, from 22 to 58px in radius.
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(by, burstY),
                                        22f + 36f * flash, 11f), brush);
                    }
                    break;
                }
                case 28:
                {
                    float emph = Math.Clamp(Intensity, 0, 100) / 100f;
                    float strobe = 0.4f + 0.6f * (float)Math.Abs(Math.Sin(time * 3.2f));
                    brush.Color = ToColor4(8, 4, 22, (byte)((45 + 35 * strobe) * emph));
                    RenderTarget.FillRectangle(new Rect(0, 0, width, height), brush);

                    byte[][] palette = new byte[][] {
                        new byte[]{255,30,90}, new byte[]{30,220,255}, new byte[]{120,255,60},
                        new byte[]{255,230,30}, new byte[]{200,60,255}, new byte[]{255,120,0}
                    };
                    for (int f = 0; f < 8; f++)
                    {
                        // Each of the eight beams has its own fast oscillation. While the value is
                        // below −0.2, the beam is skipped entirely.
                        float wave = (float)Math.Sin(time * (5f + f * 0.7f) + f * 2.1f);
                        if (wave < -0.2f) continue;
                        // lift ramps the beam in. For example, wave 0.3 gives 0.65, and any wave
                        // from about 0.57 upward gives a full lift of 1.
                        float lift = Math.Clamp((wave + 0.2f) * 1.3f, 0f, 1f);
                        float ox = width * (0.08f + 0.12f * f);
                        // The sweep direction alternates, so even-numbered beams swing one way and
                        // odd-numbered beams the opposite way.
                        float dir = (float)Math.Sin(time * (1f + 0.2f * f) * (f % 2 == 0 ? 1f : -1f) + f);
                        float by = ox + dir * width * 0.30f;
                        float burstY = height * (0.70f + 0.20f * (float)Math.Sin(time * 0.6f + f));
                        byte[] c = palette[f % palette.Length];
                        byte beamA = (byte)((55 + 70 * strobe) * emph * lift);

                        // Same layering as the firework trails: the widest and faintest stroke
                        // goes first (36, 21 and 6px wide) so the brightest core stays on top.
                        for (int s = 2; s >= 0; s--)
                        {
                            float w = 6f + s * 15f;
                            byte a = (byte)(beamA / (s + 1));
                            brush.Color = ToColor4(c[0], c[1], c[2], a);
                            RenderTarget.DrawLine(
                                new System.Numerics.Vector2(ox, -20f),
                                new System.Numerics.Vector2(by, burstY), brush, w);
                        }
                        brush.Color = ToColor4(c[0], c[1], c[2], (byte)(200f * emph * lift));
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(ox, 4f), 6f, 6f), brush);
                        brush.Color = ToColor4(c[0], c[1], c[2], (byte)(beamA * 0.9f));
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(by, burstY),
                                        18f + 34f * strobe, 10f), brush);
                    }

                    // キラキラ飛ぶスパーク
                    {
                        // The spark count follows intensity. For example, emph 0.5 gives 13
                        // sparks, and emph 0 gives none.
                        int sparks = (int)(26 * emph);
                        for (int i = 0; i < sparks; i++)
                        {
                            float ph = (float)Math.Sin(time * 4f + i * 1.7f);
                            // A spark appears only while its sine is at least 0.3. Its alpha and
                            // radius grow with that value, up to 4px in radius.
                            if (ph < 0.3f) continue;
                            // The positions come from fixed integer arithmetic on the index, so
                            // each spark always appears in the same place. The modulo keeps the
                            // fraction in [0, 1) of the width, and the y position stays within the
                            // top 85% of the height.
                            float x = (((i * 9301 + 49297) % 233280) / 233280f) * width;
                            float y = (((i * 49297 + 9301) % 233280) / 233280f) * height * 0.85f;
                            byte[] c = palette[i % palette.Length];
                            brush.Color = ToColor4(c[0], c[1], c[2], (byte)(220 * ph * emph));
                            float r = 2f + 2f * ph;
                            RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(x, y), r, r), brush);
                        }
                    }
                    break;
                }
                case 15:
                {
                    brush.Color = ToColor4(10, 14, 40, 70);
                    RenderTarget.FillRectangle(new Rect(0, 0, width, height), brush);
                    if (hasParticles)
                        for (int i = 0; i < ParticleCount; i++)
                        {
                            ref var p = ref particles[i];
                            // The tail start lies back along the velocity, scaled by Size × 0.06,
                            // so bigger particles leave longer trails.
                            float px = p.X - p.VelocityX * (p.Size * 0.06f), py = p.Y - p.VelocityY * (p.Size * 0.06f);
                            brush.Color = ToColor4(255, 255, 235, (byte)(p.Alpha * 200));
                            RenderTarget.DrawLine(new System.Numerics.Vector2(px, py), new System.Numerics.Vector2(p.X, p.Y), brush, 2f);
                            brush.Color = ToColor4(255, 255, 255, (byte)(p.Alpha * 230));
                            RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), 2f, 2f), brush);
                        }
                    break;
                }
                case 16:
                    if (!hasParticles) return;
                    for (int i = 0; i < ParticleCount; i++)
                    {
                        ref var p = ref particles[i];
                        // |sin| moves the half-widths between 30% and 100% of Size. The two
                        // mirrored ellipses either side of X therefore open and close together.
                        float bl = (float)Math.Abs(Math.Sin(time * 6f + p.Phase));
                        double ph = p.Angle * 6.2832;
                        byte r = (byte)(150 + 90 * Math.Sin(ph));
                        byte g = (byte)(150 + 90 * Math.Sin(ph + 2.09));
                        byte b = (byte)(150 + 90 * Math.Sin(ph + 4.18));
                        brush.Color = ToColor4(r, g, b, 210);
                        float rx = p.Size * (0.3f + 0.7f * bl);
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X - rx * 0.6f, p.Y), rx, p.Size), brush);
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X + rx * 0.6f, p.Y), rx, p.Size), brush);
                    }
                    break;
                case 17:
                    if (!hasParticles) return;
                    for (int i = 0; i < ParticleCount; i++)
                    {
                        ref var p = ref particles[i];
                        // The body colour comes from the same three-phase hue scheme as case 13,
                        // but centred on 150 ±90.
                        double ph = p.Angle * 6.2832;
                        byte r = (byte)(150 + 90 * Math.Sin(ph));
                        byte g = (byte)(150 + 90 * Math.Sin(ph + 2.09));
                        byte b = (byte)(150 + 90 * Math.Sin(ph + 4.18));
                        brush.Color = ToColor4(200, 200, 200, 110);
                        // A 1px grey line hangs below the body, from one Size to 2.2 Size beneath
                        // its centre. A small white ellipse at the upper left adds a highlight.
                        RenderTarget.DrawLine(new System.Numerics.Vector2(p.X, p.Y + p.Size), new System.Numerics.Vector2(p.X, p.Y + p.Size * 2.2f), brush, 1f);
                        brush.Color = ToColor4(r, g, b, 210);
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), p.Size * 0.8f, p.Size), brush);
                        brush.Color = ToColor4(255, 255, 255, 120);
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X - p.Size * 0.25f, p.Y - p.Size * 0.35f), p.Size * 0.18f, p.Size * 0.22f), brush);
                    }
                    break;
                case 18:
                {
                    // The wash combines the clamped Intensity percentage with the smoothed
                    // intensity when smoothing is on. For example, Intensity 80 and
                    // smoothedIntensity 0.5 give a gain of 0.4 and a wash alpha of 18.
                    float gain = Math.Clamp(Intensity, 0, 100) / 100f * (smoothingEnabled ? Math.Clamp(smoothedIntensity, 0f, 1f) : 1f);
                    brush.Color = ToColor4(200, 170, 80, (byte)(45 * gain));
                    RenderTarget.FillRectangle(new Rect(0, 0, width, height), brush);
                    if (hasParticles)
                        for (int i = 0; i < ParticleCount; i++)
                        {
                            ref var p = ref particles[i];
                            brush.Color = ToColor4(190, 160, 90, (byte)(p.Alpha * 180));
                            RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), p.Size, p.Size), brush);
                        }
                    break;
                }
                case 19:
                    brush.Color = ToColor4(255, 224, 150, 18);
                    RenderTarget.FillRectangle(new Rect(0, 0, width, height), brush);
                    if (hasParticles)
                    {
                        brush.Color = ToColor4(180, 200, 255, 140);
                        for (int i = 0; i < ParticleCount; i++)
                        {
                            ref var p = ref particles[i];
                            RenderTarget.DrawLine(
                                new System.Numerics.Vector2(p.X, p.Y),
                                new System.Numerics.Vector2(p.X + p.VelocityX * 0.8f, p.Y + p.Size),
                                brush, 1.8f);
                        }
                    }
                    break;
                case 20:
                    if (!hasParticles) return;
                    for (int i = 0; i < ParticleCount; i++)
                    {
                        ref var p = ref particles[i];
                        float si = p.Size;
                        byte a = (byte)(p.Alpha * 220);
                        brush.Color = ToColor4(255, 90, 120, a);
                        // cx moves the square's centre a quarter Size below the particle. Rotating
                        // the square π/4 about that centre turns it into a diamond, and the two
                        // circles above it complete the shape.
                        float cx = p.Y + si * 0.25f;
                        float s = si * 0.95f;
                        RenderTarget.Transform = System.Numerics.Matrix3x2.CreateRotation((float)System.Math.PI / 4f, new System.Numerics.Vector2(p.X, cx));
                        RenderTarget.FillRectangle(new Rect(p.X - s * 0.5f, cx - s * 0.5f, s, s), brush);
                        // The transform goes back to identity before the circles, so only the
                        // square is rotated. The finally block restores the caller's transform
                        // afterwards.
                        RenderTarget.Transform = System.Numerics.Matrix3x2.Identity;
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X - si * 0.32f, p.Y - si * 0.02f), si * 0.42f, si * 0.42f), brush);
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X + si * 0.32f, p.Y - si * 0.02f), si * 0.42f, si * 0.42f), brush);
                    }
                    break;
                case 21: // 音符
                    if (!hasParticles) return;
                    for (int i = 0; i < ParticleCount; i++)
                    {
                        ref var p = ref particles[i];
                        double ph = p.Angle * 6.2832;
                        byte r = (byte)(150 + 90 * Math.Sin(ph));
                        byte g = (byte)(150 + 90 * Math.Sin(ph + 2.09));
                        byte b = (byte)(150 + 90 * Math.Sin(ph + 4.18));
                        brush.Color = ToColor4(r, g, b, (byte)(p.Alpha * 220));
                        // Each particle is drawn as a filled oval, a 2px vertical line rising from
                        // its right edge to 1.6 Size above, and a short diagonal stroke from the
                        // top of that line.
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), p.Size * 0.55f, p.Size * 0.4f), brush);
                        RenderTarget.DrawLine(new System.Numerics.Vector2(p.X + p.Size * 0.5f, p.Y), new System.Numerics.Vector2(p.X + p.Size * 0.5f, p.Y - p.Size * 1.6f), brush, 2f);
                        RenderTarget.DrawLine(new System.Numerics.Vector2(p.X + p.Size * 0.5f, p.Y - p.Size * 1.6f), new System.Numerics.Vector2(p.X + p.Size * 1.1f, p.Y - p.Size * 1.1f), brush, 2f);
                    }
                    break;
                case 22:
                    if (!hasParticles) return;
                    for (int i = 0; i < ParticleCount; i++)
                    {
                        ref var p = ref particles[i];
                        float sy = (float)Math.Cos(p.Angle);
                        float sx = (float)Math.Sin(p.Angle);
                        float w = p.Width * (0.4f + 0.6f * Math.Abs(sy));
                        float h = p.Height * (0.4f + 0.6f * Math.Abs(sx));
                        // Unlike the other hue-based modes, the hue here comes from Size, so each
                        // particle's colour is fixed by its size. The tumbling squash uses a wider
                        // 40–100% range.
                        double ph = p.Size * 6.2832;
                        byte r = (byte)(160 + 90 * Math.Sin(ph));
                        byte g = (byte)(160 + 90 * Math.Sin(ph + 2.09));
                        byte b = (byte)(160 + 90 * Math.Sin(ph + 4.18));
                        brush.Color = ToColor4(r, g, b, (byte)(p.Alpha * 220));
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), w, h), brush);
                    }
                    break;
                case 23:
                    brush.Color = ToColor4(235, 240, 250, 35);
                    RenderTarget.FillRectangle(new Rect(0, 0, width, height), brush);
                    if (hasParticles)
                    {
                        brush.Color = ToColor4(255, 255, 255, 210);
                        for (int i = 0; i < ParticleCount; i++)
                        {
                            ref var p = ref particles[i];
                            RenderTarget.DrawLine(
                                new System.Numerics.Vector2(p.X, p.Y),
                                new System.Numerics.Vector2(p.X + p.VelocityX * 0.5f, p.Y + p.VelocityY * 0.5f),
                                brush, p.Size);
                        }
                    }
                    break;
                case 24: // 泡
                    if (!hasParticles) return;
                    for (int i = 0; i < ParticleCount; i++)
                    {
                        ref var p = ref particles[i];
                        // Each particle draws three layers: an outline ring at alpha up to 120, a
                        // fill at a quarter of that, and a small white highlight up and to the
                        // left of centre.
                        byte a = (byte)(p.Alpha * 120);
                        double ph = p.Angle * 6.2832;
                        byte r = (byte)(200 + 55 * Math.Sin(ph));
                        byte g = (byte)(200 + 55 * Math.Sin(ph + 2.09));
                        byte b = (byte)(200 + 55 * Math.Sin(ph + 4.18));
                        brush.Color = ToColor4(r, g, b, a);
                        RenderTarget.DrawEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), p.Size, p.Size), brush, 1.5f);
                        brush.Color = ToColor4(r, g, b, (byte)(a * 0.25f));
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), p.Size, p.Size), brush);
                        brush.Color = ToColor4(255, 255, 255, (byte)(p.Alpha * 180));
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X - p.Size * 0.3f, p.Y - p.Size * 0.3f), p.Size * 0.18f, p.Size * 0.18f), brush);
                    }
                    break;
                case 25:
                    if (!hasParticles) return;
                    brush.Color = ToColor4(45, 45, 60, 200);
                    for (int i = 0; i < ParticleCount; i++)
                    {
                        ref var p = ref particles[i];
                        // Both segments meet at the particle. Their outer ends rise and fall
                        // together by up to half of Size, on each particle's own phase, while the
                        // span stays fixed at one Size either side.
                        float dy = p.Size * 0.5f * (float)Math.Sin(time * 5f + p.Phase);
                        float dx = p.Size;
                        RenderTarget.DrawLine(new System.Numerics.Vector2(p.X - dx, p.Y - dy), new System.Numerics.Vector2(p.X, p.Y), brush, 2f);
                        RenderTarget.DrawLine(new System.Numerics.Vector2(p.X, p.Y), new System.Numerics.Vector2(p.X + dx, p.Y - dy), brush, 2f);
                    }
                    break;
                case 26:
                    if (!hasParticles) return;
                    for (int i = 0; i < ParticleCount; i++)
                    {
                        ref var p = ref particles[i];
                        float sy = (float)Math.Cos(p.Angle);
                        float sx = (float)Math.Sin(p.Angle);
                        float w = p.Width * (0.6f + 0.4f * Math.Abs(sy));
                        float h = p.Height * (0.6f + 0.4f * Math.Abs(sx));
                        double ph = p.Size * 6.2832;
                        byte r = (byte)(200 + 55 * Math.Sin(ph));
                        // The channels use different bases, amplitudes and phases from the shared
                        // scheme, so the hues that come from Size stay within a warm pink-to-lilac
                        // range.
                        byte g = (byte)(150 + 80 * Math.Sin(ph + 2.0));
                        byte b = (byte)(180 + 60 * Math.Sin(ph + 4.0));
                        brush.Color = ToColor4(r, g, b, (byte)(p.Alpha * 200));
                        RenderTarget.FillEllipse(new Ellipse(new System.Numerics.Vector2(p.X, p.Y), w, h), brush);
                    }
                    break;
            }
            }
            finally
            {
                // This also runs after the early returns inside the switch, so a frame that draws
                // nothing still restores the transform.
                RenderTarget.Transform = oldTransform;
            }
        }
    }
}
