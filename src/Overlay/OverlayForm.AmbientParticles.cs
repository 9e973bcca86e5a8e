/*
 * Seeds and animates the overlay's ambient particle styles. BuildScene takes a style number,
 * stores it in sceneMode and fills the particles array with a count scaled by Intensity, giving
 * each particle a random position, velocity, size, alpha, phase and angle. StepFrame then advances
 * one frame. It hands styles 13 and 16 to UpdateParticles and MoveParticles and runs the other
 * styles through a shared loop of drift, pointer shift, per-style wobble and edge respawn. Gust,
 * flash, burst and fade fields carry effect state between frames. StepFrame reads the array, count
 * and sceneMode that BuildScene leaves, so BuildScene must run first for a style.
 */
using System;
using System.Windows.Forms;

namespace Overlay;

public partial class OverlayForm : Form
{
	/// <summary>
	/// Holds one entry per particle for the current style. BuildScene replaces it on every call and
	/// sets it to null for styles 10, 14, 27, 28 and for unknown numbers.
	/// </summary>
	private Particle[] particles;
	/// <summary>
	/// Loop bound for every updater. BuildScene sets it to the array length, or to 0 when the array
	/// is null, so the two must always change together.
	/// </summary>
	private int ParticleCount;
	private int lastParticleCount;
	/// <summary>
	/// Jumps to Intensity2 when SetIntensity is called with immediate set.
	/// </summary>
	private float smoothedIntensity;
	/// <summary>
	/// Style 10's 0..1 progress. BuildScene resets it and StepFrame adds 0.012 per frame, so it
	/// reaches 1 on the 84th frame (83 steps give 0.996).
	/// </summary>
	private float fadeProgress;
	/// <summary>
	/// Shared by styles 7 and 29. Building either one resets it to 0, and StepFrame decays and
	/// re-triggers it with rates that differ per style.
	/// </summary>
	private float flashLevel;
	/// <summary>
	/// Random extra sideways push added to sway. It is set to 3..7 and decays 5% per frame until it
	/// drops under 0.05.
	/// </summary>
	private float gust;
	/// <summary>
	/// False before the first shared-loop frame, so that frame applies no pointer shift because
	/// there is no earlier position to compare.
	/// </summary>
	private bool hasPreviousPointer;
	private int previousPointerX;
	private int previousPointerY;
	/// <summary>
	/// Style 9's single moving burst: its position, its per-frame velocity and a life that runs
	/// from 1 down to 0.
	/// </summary>
	private float burstX;
	private float burstY;
	private float burstVelocityX;
	private float burstVelocityY;
	private float burstLife;

	/// <summary>
	/// Builds the particle set for one style from the current canvas size and Intensity. The count
	/// is the style's base count times the clamped intensity fraction, truncated. At Intensity 50,
	/// style 1 gets (int)(600 * 0.5) = 300 particles; at Intensity 5, style 25 gets (int)(14 *
	/// 0.05) = 0. Many falling styles seed Y across -height..height, so about half start above the
	/// view and enter over time rather than all at once.
	/// </summary>
	private void BuildScene(int type)
	{
		// StepFrame branches on sceneMode, so it must match the style just built, or the frame
		// logic runs against particles seeded for another style.
		sceneMode = type;
		// Records the Intensity value this build was scaled from.
		lastIntensityPercent = Intensity;
		int width = canvas.Width;
		int height = canvas.Height;
		// Clamping keeps counts between 0 and the base count: an Intensity of -20 gives 0
		// particles and 130 gives the full base.
		float scale = Math.Clamp(Intensity, 0, 100) / 100f;
		switch (type)
		{
			case 1:
				ParticleCount = (int)(600f * scale);
				particles = new Particle[ParticleCount];
				for (int i1 = 0; i1 < ParticleCount; i1++)
				{
					particles[i1] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(-height, height),
						VelocityX = 3.5f + (float)random.NextDouble() * 2f,
						VelocityY = 13f + (float)random.NextDouble() * 7f,
						Alpha = 0.5882353f,
						Size = 14f + (float)random.NextDouble() * 12f,
						Phase = 0f,
						Angle = 0f
					};
				}
				break;

			case 2:
				ParticleCount = (int)(200f * scale);
				particles = new Particle[ParticleCount];
				for (int i2 = 0; i2 < ParticleCount; i2++)
				{
					particles[i2] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(-height, height),
						VelocityX = 0f,
						VelocityY = 1f + (float)random.NextDouble() * 2f,
						Alpha = 0.7058824f,
						Size = 2f + (float)random.NextDouble() * 2f,
						Phase = (float)(random.NextDouble() * Math.PI * 2.0),
						Angle = 0f
					};
				}
				break;

			// Size is 0 here; the particle instead gets separate Width and Height, plus a starting
			// Angle that the shared loop then spins.
			case 3:
				ParticleCount = (int)(120f * scale);
				particles = new Particle[ParticleCount];
				for (int i3 = 0; i3 < ParticleCount; i3++)
				{
					particles[i3] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(-height, height),
						VelocityX = 0.5f + (float)random.NextDouble() * 1f,
						VelocityY = 1f + (float)random.NextDouble() * 1f,
						Alpha = 0.5882353f,
						Size = 0f,
						Width = 3f + (float)random.NextDouble() * 3f,
						Height = 2f + (float)random.NextDouble() * 1f,
						Phase = (float)(random.NextDouble() * Math.PI * 2.0),
						Angle = (float)(random.NextDouble() * Math.PI * 2.0)
					};
				}
				break;

			// Seeded inside the view with negative VelocityY, so these rise. Style 4 is in
			// StepFrame's upward respawn list, which brings them back from the top to the bottom.
			case 4:
				ParticleCount = (int)(110f * scale);
				particles = new Particle[ParticleCount];
				for (int i4 = 0; i4 < ParticleCount; i4++)
				{
					particles[i4] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(0, height),
						VelocityX = -0.3f + (float)random.NextDouble() * 0.6f,
						VelocityY = -0.35f - (float)random.NextDouble() * 0.4f,
						Alpha = 0.5f,
						Size = 1f + (float)random.NextDouble() * 2f,
						Phase = (float)(random.NextDouble() * Math.PI * 2.0)
					};
				}
				break;

			case 5:
				ParticleCount = (int)(110f * scale);
				particles = new Particle[ParticleCount];
				for (int i5 = 0; i5 < ParticleCount; i5++)
				{
					particles[i5] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(-height, height),
						VelocityX = 0.6f + (float)random.NextDouble() * 1.2f,
						VelocityY = 1.2f + (float)random.NextDouble() * 1.3f,
						Alpha = 0.82f,
						Width = 4f + (float)random.NextDouble() * 4f,
						Height = 2.5f + (float)random.NextDouble() * 1.5f,
						Phase = (float)(random.NextDouble() * Math.PI * 2.0),
						Angle = (float)(random.NextDouble() * Math.PI * 2.0),
						Size = (float)random.NextDouble()
					};
				}
				break;

			// VelocityY spans -0.5..0.5, so particles may drift either up or down. Style 6 is in
			// the upward respawn list, so exits at both the top and the bottom are handled.
			case 6:
				ParticleCount = (int)(95f * scale);
				particles = new Particle[ParticleCount];
				for (int i6 = 0; i6 < ParticleCount; i6++)
				{
					particles[i6] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(0, height),
						VelocityX = -0.5f + (float)random.NextDouble() * 1f,
						VelocityY = -0.5f + (float)random.NextDouble() * 1f,
						Alpha = 1f,
						Size = 1.5f + (float)random.NextDouble() * 2f,
						Phase = (float)(random.NextDouble() * Math.PI * 2.0)
					};
				}
				break;

			// Besides seeding, clears flashLevel so that no flash left over from style 7 carries
			// into this style.
			case 29:
				ParticleCount = (int)(70f * scale);
				particles = new Particle[ParticleCount];
				for (int i29 = 0; i29 < ParticleCount; i29++)
				{
					particles[i29] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(0, height),
						VelocityX = -0.4f + (float)random.NextDouble() * 0.8f,
						VelocityY = -0.4f + (float)random.NextDouble() * 0.8f,
						Size = 12f + (float)random.NextDouble() * 24f,
						Angle = (float)(random.NextDouble() * Math.PI * 2.0),
						Phase = (float)(random.NextDouble() * Math.PI * 2.0),
						Alpha = 0.5f + (float)random.NextDouble() * 0.4f
					};
				}
				flashLevel = 0f;
				break;

			// Resets the shared flashLevel for the same reason as style 29.
			case 7:
				ParticleCount = (int)(600f * scale);
				particles = new Particle[ParticleCount];
				for (int i7 = 0; i7 < ParticleCount; i7++)
				{
					particles[i7] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(-height, height),
						VelocityX = 4f + (float)random.NextDouble() * 2f,
						VelocityY = 16f + (float)random.NextDouble() * 8f,
						Alpha = 0.627451f,
						Size = 16f + (float)random.NextDouble() * 12f
					};
				}
				flashLevel = 0f;
				break;

			// Math.Max(1, ...) keeps the random upper bound at least 1 even on a zero-sized
			// canvas.
			case 8:
				ParticleCount = (int)(80f * scale);
				particles = new Particle[ParticleCount];
				for (int i8 = 0; i8 < ParticleCount; i8++)
				{
					particles[i8] = new Particle
					{
						X = random.Next(0, Math.Max(1, width)),
						Y = random.Next(0, Math.Max(1, height)),
						VelocityX = -0.5f + (float)random.NextDouble() * 1f,
						VelocityY = -0.3f + (float)random.NextDouble() * 0.6f,
						Alpha = 0.6f + (float)random.NextDouble() * 0.4f,
						Size = 55f + (float)random.NextDouble() * 85f,
						Phase = (float)(random.NextDouble() * Math.PI * 2.0)
					};
				}
				break;

			// With zero velocity, these particles only move when StepFrame applies the pointer
			// shift. burstLife is zeroed so that no burst from an earlier build continues.
			case 9:
				ParticleCount = (int)(140f * scale);
				particles = new Particle[ParticleCount];
				for (int i9 = 0; i9 < ParticleCount; i9++)
				{
					particles[i9] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(0, height),
						VelocityX = 0f,
						VelocityY = 0f,
						Alpha = 0.4f + (float)random.NextDouble() * 0.6f,
						Size = 0.8f + (float)random.NextDouble() * 1.6f,
						Phase = (float)(random.NextDouble() * Math.PI * 2.0)
					};
				}
				burstLife = 0f;
				break;

			// No particles. Resetting fadeProgress restarts the 0..1 value that StepFrame advances
			// before its empty-array return.
			case 10:
				ParticleCount = 0;
				particles = null;
				fadeProgress = 0f;
				break;

			case 11:
				ParticleCount = (int)(90f * scale);
				particles = new Particle[ParticleCount];
				for (int i11 = 0; i11 < ParticleCount; i11++)
				{
					particles[i11] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(0, height),
						VelocityX = -0.4f + (float)random.NextDouble() * 0.8f,
						VelocityY = -0.5f - (float)random.NextDouble() * 0.7f,
						Alpha = 0.7f + (float)random.NextDouble() * 0.3f,
						Size = 2.5f + (float)random.NextDouble() * 2.5f,
						Phase = (float)(random.NextDouble() * Math.PI * 2.0)
					};
				}
				break;

			case 12:
				ParticleCount = (int)(90f * scale);
				particles = new Particle[ParticleCount];
				for (int i12 = 0; i12 < ParticleCount; i12++)
				{
					particles[i12] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(-height, height),
						VelocityX = -0.3f + (float)random.NextDouble() * 0.6f,
						VelocityY = 1.5f + (float)random.NextDouble() * 2.5f,
						Alpha = 0.4f + (float)random.NextDouble() * 0.4f,
						Size = 1f + (float)random.NextDouble() * 2f,
						Phase = (float)(random.NextDouble() * Math.PI * 2.0)
					};
				}
				break;

			case 13:
				ParticleCount = (int)(320f * scale);
				particles = new Particle[ParticleCount];
				for (int i13 = 0; i13 < ParticleCount; i13++)
				{
					// Style 13 only sets Alpha here; its positions are handled by UpdateParticles,
					// which StepFrame calls in place of the shared loop.
					particles[i13] = new Particle
					{
						Alpha = 0f
					};
				}
				break;

			// Styles 14, 27 and 28 build no particles, so StepFrame returns early for them.
			case 14:
				ParticleCount = 0;
				particles = null;
				break;

			case 27:
				ParticleCount = 0;
				particles = null;
				break;

			case 28:
				ParticleCount = 0;
				particles = null;
				break;

			case 15:
				ParticleCount = (int)(60f * scale);
				particles = new Particle[ParticleCount];
				for (int i15 = 0; i15 < ParticleCount; i15++)
				{
					particles[i15] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(-height, height),
						VelocityX = 6f + (float)random.NextDouble() * 4f,
						VelocityY = 12f + (float)random.NextDouble() * 6f,
						Alpha = 0.55f + (float)random.NextDouble() * 0.45f,
						Size = 28f + (float)random.NextDouble() * 30f
					};
				}
				break;

			// MoveParticles later only rotates this velocity, so each particle keeps this starting
			// speed of up to about 1.17 px per frame.
			case 16:
				ParticleCount = (int)(30f * scale);
				particles = new Particle[ParticleCount];
				for (int i16 = 0; i16 < ParticleCount; i16++)
				{
					particles[i16] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(0, height),
						VelocityX = -1f + (float)random.NextDouble() * 2f,
						VelocityY = -0.6f + (float)random.NextDouble() * 1.2f,
						Alpha = 1f,
						Size = 4f + (float)random.NextDouble() * 3f,
						Phase = (float)(random.NextDouble() * Math.PI * 2.0),
						Angle = (float)random.NextDouble()
					};
				}
				break;

			case 17:
				ParticleCount = (int)(35f * scale);
				particles = new Particle[ParticleCount];
				for (int i17 = 0; i17 < ParticleCount; i17++)
				{
					particles[i17] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(0, height),
						VelocityX = -0.2f + (float)random.NextDouble() * 0.4f,
						VelocityY = -0.8f - (float)random.NextDouble() * 0.8f,
						Alpha = 0.9f,
						Size = 10f + (float)random.NextDouble() * 8f,
						Phase = (float)(random.NextDouble() * Math.PI * 2.0),
						Angle = (float)random.NextDouble()
					};
				}
				break;

			case 18:
				ParticleCount = (int)(200f * scale);
				particles = new Particle[ParticleCount];
				for (int i18 = 0; i18 < ParticleCount; i18++)
				{
					particles[i18] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(0, height),
						VelocityX = 1.5f + (float)random.NextDouble() * 2f,
						VelocityY = 0.2f + (float)random.NextDouble() * 0.5f,
						Alpha = 0.3f + (float)random.NextDouble() * 0.4f,
						Size = 1.5f + (float)random.NextDouble() * 2.5f
					};
				}
				break;

			case 19:
				ParticleCount = (int)(350f * scale);
				particles = new Particle[ParticleCount];
				for (int i19 = 0; i19 < ParticleCount; i19++)
				{
					particles[i19] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(-height, height),
						VelocityX = 3.5f + (float)random.NextDouble() * 2f,
						VelocityY = 13f + (float)random.NextDouble() * 7f,
						Alpha = 0.5882353f,
						Size = 12f + (float)random.NextDouble() * 10f
					};
				}
				break;

			case 20:
				ParticleCount = (int)(28f * scale);
				particles = new Particle[ParticleCount];
				for (int i20 = 0; i20 < ParticleCount; i20++)
				{
					particles[i20] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(0, height),
						VelocityX = -0.3f + (float)random.NextDouble() * 0.6f,
						VelocityY = -0.7f - (float)random.NextDouble() * 0.8f,
						Alpha = 0.7f + (float)random.NextDouble() * 0.3f,
						Size = 8f + (float)random.NextDouble() * 8f,
						Phase = (float)(random.NextDouble() * Math.PI * 2.0)
					};
				}
				break;

			case 21:
				ParticleCount = (int)(30f * scale);
				particles = new Particle[ParticleCount];
				for (int i21 = 0; i21 < ParticleCount; i21++)
				{
					particles[i21] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(0, height),
						VelocityX = -0.3f + (float)random.NextDouble() * 0.6f,
						VelocityY = -0.8f - (float)random.NextDouble() * 0.9f,
						Alpha = 0.8f + (float)random.NextDouble() * 0.2f,
						Size = 8f + (float)random.NextDouble() * 6f,
						Angle = (float)random.NextDouble(),
						Phase = (float)(random.NextDouble() * Math.PI * 2.0)
					};
				}
				break;

			case 22:
				ParticleCount = (int)(160f * scale);
				particles = new Particle[ParticleCount];
				for (int i22 = 0; i22 < ParticleCount; i22++)
				{
					particles[i22] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(-height, height),
						VelocityX = -1f + (float)random.NextDouble() * 2f,
						VelocityY = 1.5f + (float)random.NextDouble() * 2.5f,
						Width = 3f + (float)random.NextDouble() * 4f,
						Height = 5f + (float)random.NextDouble() * 5f,
						Angle = (float)(random.NextDouble() * Math.PI * 2.0),
						Size = (float)random.NextDouble(),
						Alpha = 0.9f,
						Phase = (float)(random.NextDouble() * Math.PI * 2.0)
					};
				}
				break;

			case 23:
				ParticleCount = (int)(350f * scale);
				particles = new Particle[ParticleCount];
				for (int i23 = 0; i23 < ParticleCount; i23++)
				{
					particles[i23] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(-height, height),
						VelocityX = 6f + (float)random.NextDouble() * 5f,
						VelocityY = 5f + (float)random.NextDouble() * 5f,
						Alpha = 0.85f,
						Size = 2f + (float)random.NextDouble() * 3f,
						Phase = (float)(random.NextDouble() * Math.PI * 2.0)
					};
				}
				break;

			case 24:
				ParticleCount = (int)(45f * scale);
				particles = new Particle[ParticleCount];
				for (int i24 = 0; i24 < ParticleCount; i24++)
				{
					particles[i24] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(0, height),
						VelocityX = -0.4f + (float)random.NextDouble() * 0.8f,
						VelocityY = -0.6f - (float)random.NextDouble() * 0.9f,
						Alpha = 0.6f + (float)random.NextDouble() * 0.3f,
						Size = 8f + (float)random.NextDouble() * 14f,
						Angle = (float)random.NextDouble(),
						Phase = (float)(random.NextDouble() * Math.PI * 2.0)
					};
				}
				break;

			// Seeded only in the top half of the canvas with no vertical speed. These move
			// sideways at 1.5..3.5 px per frame and wrap at the side edges.
			case 25:
				ParticleCount = (int)(14f * scale);
				particles = new Particle[ParticleCount];
				for (int i25 = 0; i25 < ParticleCount; i25++)
				{
					particles[i25] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(0, Math.Max(1, (int)(height * 0.5f))),
						VelocityX = 1.5f + (float)random.NextDouble() * 2f,
						VelocityY = 0f,
						Alpha = 1f,
						Size = 6f + (float)random.NextDouble() * 7f,
						Phase = (float)(random.NextDouble() * Math.PI * 2.0)
					};
				}
				break;

			case 26:
				ParticleCount = (int)(130f * scale);
				particles = new Particle[ParticleCount];
				for (int i26 = 0; i26 < ParticleCount; i26++)
				{
					particles[i26] = new Particle
					{
						X = random.Next(0, width),
						Y = random.Next(-height, height),
						VelocityX = 0.5f + (float)random.NextDouble() * 1.2f,
						VelocityY = 1f + (float)random.NextDouble() * 1.2f,
						Width = 3f + (float)random.NextDouble() * 3f,
						Height = 2f + (float)random.NextDouble() * 1.5f,
						Angle = (float)(random.NextDouble() * Math.PI * 2.0),
						Size = (float)random.NextDouble(),
						Alpha = 0.85f,
						Phase = (float)(random.NextDouble() * Math.PI * 2.0)
					};
				}
				break;

			// Unknown style numbers leave no particles, and StepFrame treats them like the empty
			// styles.
			default:
				ParticleCount = 0;
				particles = null;
				break;
		}
		// Copy of the final count taken after whichever case ran.
		lastParticleCount = ParticleCount;
	}
	/// <summary>
	/// Stores percent as a 0..1 fraction in Intensity2, clamped first, so 150 gives 1 and -5 gives
	/// 0. With immediate set, smoothedIntensity jumps to the same value; otherwise this method
	/// leaves it unchanged. Particle counts in BuildScene come from Intensity, not from this value.
	/// </summary>
	public void SetIntensity(int percent, bool immediate)
	{
		Intensity2 = Math.Clamp(percent, 0, 100) / 100f;
		if (immediate)
		{
			smoothedIntensity = Intensity2;
		}
	}

	/// <summary>
	/// Advances the current style by one frame. The fade and the two self-updating styles are
	/// handled before the empty check. Every other style with particles goes through the shared
	/// loop, and afterwards styles 7, 29 and 9 update their flash or burst. Styles 13 and 16 return
	/// early, so pointer tracking and gust decay do not run while either is active.
	/// </summary>
	private void StepFrame()
	{
		// Runs before any early return, so style 10, which has no particles, still advances.
		if (sceneMode == 10 && fadeProgress < 1f)
		{
			fadeProgress = Math.Min(1f, fadeProgress + 0.012f);
		}
		if (sceneMode == 13)
		{
			UpdateParticles();
			return;
		}
		if (sceneMode == 16)
		{
			MoveParticles();
			return;
		}
		// Covers the empty styles and any style whose scaled count truncated to 0. The flash and
		// burst updates further down are skipped in that case as well.
		if (particles == null || ParticleCount == 0)
		{
			return;
		}
		int width = canvas.Width;
		int height = canvas.Height;
		// Shared time base for all the sine and cosine wobbles below.
		float time = (float)animationPhase * 0.05f;
		int pointerX = dragX;
		int pointerY = dragY;
		float deltaX = 0f;
		float deltaY = 0f;
		// The per-frame pointer change is clamped to ±28 px per axis and then scaled by 0.85. A
		// jump of 40 px to the right becomes 28, then 23.8, and every particle is shifted that far
		// the other way.
		if (hasPreviousPointer)
		{
			deltaX = pointerX - previousPointerX;
			deltaY = pointerY - previousPointerY;
			deltaX = Math.Clamp(deltaX, -28f, 28f);
			deltaY = Math.Clamp(deltaY, -28f, 28f);
		}
		// Stored even on the first frame, so the next frame compares against this position.
		previousPointerX = pointerX;
		previousPointerY = pointerY;
		hasPreviousPointer = true;
		deltaX *= 0.85f;
		deltaY *= 0.85f;
		// Gust decays 5% per frame. A top gust of 7 falls under 0.05 after 97 frames and then
		// snaps to 0.
		gust *= 0.95f;
		if (gust < 0.05f)
		{
			gust = 0f;
		}
		// About one frame in 250 starts a new gust of 3..7, replacing any gust still decaying.
		if (random.NextDouble() < 0.004)
		{
			gust = 3f + (float)random.NextDouble() * 4f;
		}
		// A slow ±1.2 px sideways sway plus the current gust. Each style scales it by its own
		// factor below.
		float sway = (float)Math.Sin(time * 0.25f) * 1.2f + gust;
		for (int i = 0; i < ParticleCount; i++)
		{
			ref Particle particle = ref particles[i];
			particle.X += particle.VelocityX;
			particle.Y += particle.VelocityY;
			// Subtracting the pointer delta moves every particle opposite to the pointer's motion.
			particle.X -= deltaX;
			particle.Y -= deltaY;
			// Styles with no case here, such as 1, 7, 9, 12, 15, 18, 19 and 25, keep only their
			// velocity and the pointer shift.
			switch (sceneMode)
			{
				case 2:
					particle.X += (float)Math.Sin(time + particle.Phase) * 2f;
					particle.X += sway * 0.5f;
					break;
				case 3:
				case 5:
				case 22:
				case 26:
					particle.X += (float)Math.Sin(time + particle.Phase) * 4f;
					particle.X += sway;
					// Angle is advanced as a spin angle, and gusts make it turn faster.
					particle.Angle += 0.02f + gust * 0.01f;
					break;
				case 23:
					particle.X += sway * 1.5f;
					particle.X += (float)Math.Sin(time * 2f + particle.Phase) * 1.5f;
					break;
				case 20:
				case 21:
				case 24:
					particle.X += (float)Math.Sin(time * 0.6f + particle.Phase) * 1.2f;
					break;
				case 11:
					particle.X += (float)Math.Sin(time * 0.7f + particle.Phase) * 1.6f;
					particle.X += sway * 0.7f;
					break;
				case 17:
					particle.X += (float)Math.Sin(time * 0.5f + particle.Phase) * 0.8f;
					break;
				case 4:
					particle.X += (float)Math.Sin(time + particle.Phase) * 0.8f;
					break;
				case 6:
					particle.X += (float)Math.Sin(time + particle.Phase) * 1.2f;
					particle.Y += (float)Math.Cos(time * 0.8f + particle.Phase) * 0.8f;
					break;
				case 8:
					particle.X += (float)Math.Sin(time * 0.3f + particle.Phase) * 0.5f;
					particle.Y += (float)Math.Cos(time * 0.22f + particle.Phase) * 0.35f;
					break;
				// Style 29 turns its Angle by 0.09 per frame, 4.5 times the base spin of the
				// 3/5/22/26 group, and also wanders on both axes.
				case 29:
					particle.Angle += 0.09f;
					particle.X += (float)Math.Sin(time * 0.8f + particle.Phase) * 1.4f;
					particle.Y += (float)Math.Cos(time * 0.7f + particle.Phase) * 1.0f;
					break;
			}

			// Style 8 wraps on a 300 px margin beyond every edge, so its large particles (Size
			// 55..140) leave the view fully before they reappear on the other side; it skips the
			// generic respawn below.
			if (sceneMode == 8)
			{
				if (particle.X > width + 300)
				{
					particle.X = -300f;
				}
				else if (particle.X < -300f)
				{
					particle.X = width + 300;
				}

				if (particle.Y > height + 300)
				{
					particle.Y = -300f;
				}
				else if (particle.Y < -300f)
				{
					particle.Y = height + 300;
				}
				continue;
			}

			// A particle that falls 20 px below the bottom restarts just above the top at a random
			// X.
			if (particle.Y > height + 20)
			{
				particle.Y = random.Next(-50, 0);
				particle.X = random.Next(0, width);
			}

			// Only the listed styles, which can move upward, are brought back from above the top
			// to just below the bottom. Falling styles seeded above the view are left alone up
			// there so they can fall in.
			if (particle.Y < -20f
				&& (sceneMode == 4 || sceneMode == 6 || sceneMode == 11 || sceneMode == 17
					|| sceneMode == 20 || sceneMode == 21 || sceneMode == 24 || sceneMode == 29))
			{
				particle.Y = height + random.Next(0, 20);
				particle.X = random.Next(0, width);
			}

			// Horizontal exits wrap to a random spot within 20 px of the other side, for every
			// style that reaches this point.
			if (particle.X > width + 20)
			{
				particle.X = random.Next(-20, 0);
			}

			if (particle.X < -20f)
			{
				particle.X = width + random.Next(0, 20);
			}
		}

		// Style 7's flash decays 12% per frame, so 0.55 drops under 0.02 after 26 frames and snaps
		// to 0. A new 0.55 flash starts about once every 250 frames.
		if (sceneMode == 7)
		{
			flashLevel *= 0.88f;
			if (flashLevel < 0.02f)
			{
				flashLevel = 0f;
			}

			if (random.NextDouble() < 0.004)
			{
				flashLevel = 0.55f;
			}
			return;
		}

		// Style 29 flashes far more often, about 3 frames in 100, at 0.3..0.6. It decays 20% per
		// frame, so even 0.6 is gone after 16 frames.
		if (sceneMode == 29)
		{
			flashLevel *= 0.8f;
			if (flashLevel < 0.02f)
			{
				flashLevel = 0f;
			}

			if (random.NextDouble() < 0.03)
			{
				flashLevel = 0.3f + (float)random.NextDouble() * 0.3f;
			}
			return;
		}

		// Style 9 keeps at most one burst. While burstLife is positive, the burst moves by its
		// velocity and loses 0.02 per frame, about 50 frames in all. A new burst can start only
		// after that, at about 0.6% per frame.
		if (sceneMode == 9)
		{
			if (burstLife > 0f)
			{
				burstX += burstVelocityX;
				burstY += burstVelocityY;
				burstLife -= 0.02f;
			}
			else if (random.NextDouble() < 0.006)
			{
				// New bursts start within the band from 10% to 70% across the canvas and within
				// the top 30% of its height.
				burstX = random.Next((int)(width * 0.1f), (int)(width * 0.7f));
				burstY = random.Next(0, Math.Max(1, (int)(height * 0.3f)));
				// Angles of 0.55..0.9 rad have positive cosine and sine, so the burst heads right
				// and down. At 0.7 rad and speed 20, the velocity is about (15.3, 12.9) px per
				// frame.
				float angle = 0.55f + (float)random.NextDouble() * 0.35f;
				float speed = 18f + (float)random.NextDouble() * 12f;
				burstVelocityX = (float)Math.Cos(angle) * speed;
				burstVelocityY = (float)Math.Sin(angle) * speed;
				burstLife = 1f;
			}
		}
	}
	/// <summary>
	/// Style 13 moves its own lights: a spent light (alpha 0) comes back with a 1% chance per
	/// frame at a random spot, with a random hue (Angle, 0..1), size and slow drift, and fades out
	/// again over about 2 s (0.008 alpha per frame).
	/// </summary>
	private void UpdateParticles()
	{
		if (particles == null)
		{
			return;
		}

		int width = canvas.Width;
		int height = canvas.Height;
		for (int i = 0; i < ParticleCount; i++)
		{
			ref Particle particle = ref particles[i];
			// This check also catches Alpha dipping just below 0 after the last 0.008 step. Every
			// light starts here after BuildScene, so lights appear one by one, each after about
			// 100 frames on average.
			if (particle.Alpha <= 0f)
			{
				if (random.NextDouble() < 0.01)
				{
					particle.X = random.Next(0, Math.Max(1, width));
					particle.Y = random.Next(0, Math.Max(1, height));
					particle.VelocityX = -0.3f + (float)random.NextDouble() * 0.6f;
					particle.VelocityY = -0.3f + (float)random.NextDouble() * 0.6f;
					particle.Size = 1.5f + (float)random.NextDouble() * 2f;
					particle.Angle = (float)random.NextDouble();
					particle.Alpha = 1f;
				}
				continue;
			}

			particle.X += particle.VelocityX;
			particle.Y += particle.VelocityY;
			// Falling from 1 to 0 takes 125 steps of 0.008. No edge check runs, so a light that
			// drifts off the canvas stays off until it fades and respawns.
			particle.Alpha -= 0.008f;
		}
	}

	/// <summary>
	/// Style 16's butterflies: each veers by up to ±0.1 rad at random every frame at its own
	/// speed, bobs on its phase, and wraps 20 px past the edges to the other side.
	/// </summary>
	private void MoveParticles()
	{
		if (particles == null)
		{
			return;
		}

		int width = canvas.Width;
		int height = canvas.Height;
		float time = (float)animationPhase * 0.05f;
		for (int i = 0; i < ParticleCount; i++)
		{
			ref Particle particle = ref particles[i];
			// Rotating the velocity by a small angle changes the heading but keeps its length, so
			// each particle keeps the speed BuildScene gave it.
			float turn = ((float)random.NextDouble() - 0.5f) * 0.2f;
			float cos = (float)Math.Cos(turn);
			float sin = (float)Math.Sin(turn);
			// The new X goes through a temporary because the new Y must be computed from the old
			// X.
			float velocityX = particle.VelocityX * cos - particle.VelocityY * sin;
			particle.VelocityY = particle.VelocityX * sin + particle.VelocityY * cos;
			particle.VelocityX = velocityX;
			particle.X += particle.VelocityX;
			// The sine bob is added to the position only, so it never builds up in the velocity.
			particle.Y += particle.VelocityY + (float)Math.Sin(time * 3f + particle.Phase) * 0.5f;
			// Unlike the shared loop, this wraps to exactly 20 px beyond the opposite edge with no
			// random offset, and applies to vertical exits as well.
			if (particle.X > width + 20)
			{
				particle.X = -20f;
			}
			else if (particle.X < -20f)
			{
				particle.X = width + 20;
			}

			if (particle.Y > height + 20)
			{
				particle.Y = -20f;
			}
			else if (particle.Y < -20f)
			{
				particle.Y = height + 20;
			}
		}
	}
}
