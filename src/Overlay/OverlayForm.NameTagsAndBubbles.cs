/*
 * Draws the overlay's per-frame text layer onto a Direct2D render target: a fixed HUD line, name
 * labels with level badges, status-effect text, chat and typing bubbles, and the selected object's
 * name. DrawScene is the entry point. It lazily builds text formats and brushes, then walks
 * GameObjectMap() several times: first to collect handles to leave out, then to queue bubbles and
 * draw labels. DrawStatusEffects runs between labels and bubbles. Formats, brushes and cached
 * label bitmaps live in fields across frames and are rebuilt only when FontFamily or the render
 * target changes. An exception inside DrawScene silently ends that frame's drawing.
 */
namespace Overlay;

using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using App.Strings;
using SharpGen.Runtime;
using Vortice.DCommon;
using Vortice.Direct2D1;
using Vortice.DirectWrite;
using Vortice.Mathematics;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Rect = Vortice.Mathematics.Rect;
using StatusEffect = Overlay.TimedEntry;

public partial class OverlayForm : Form
{
	private IDWriteTextFormat HudTextFormat;
	private IDWriteTextFormat SecondaryTextFormat;
	private IDWriteTextFormat NameTagFormat;
	private IDWriteTextFormat BubbleTextFormat;
	private IDWriteTextFormat StatusTextFormat;
	private IDWriteTextFormat ChatTextFormat;
	/// <summary>
	/// FontFamily that ChatTextFormat was built with. It is tracked apart from textFormatFontName
	/// because RebuildTextFormats never touches ChatTextFormat.
	/// </summary>
	private string lastFontName;
	/// <summary>
	/// FontFamily the formats of RebuildTextFormats were last built with; it is compared on every
	/// call to decide whether to rebuild.
	/// </summary>
	private string textFormatFontName;
	/// <summary>
	/// Render target the cached label bitmaps were drawn for. It is compared by reference, so a
	/// recreated target invalidates every cached label.
	/// </summary>
	private object labelTarget;
	/// <summary>
	/// Brushes are created on first use and afterwards only have their Color changed, so one brush
	/// object serves many colors within a frame.
	/// </summary>
	private ID2D1SolidColorBrush WhiteBrush;
	private ID2D1SolidColorBrush ShadowBrush;
	private ID2D1SolidColorBrush HudBrush;
	private ID2D1SolidColorBrush StatusBrush;
	private ID2D1SolidColorBrush chatBackgroundBrush;
	private ID2D1SolidColorBrush chatTextBrush;

	/// <summary>
	/// Creates the board's text formats on first use and again whenever FontFamily changes; the
	/// old formats, and the name labels drawn with them, are released first. Names and labels are
	/// centred in their boxes.
	/// </summary>
	private void RebuildTextFormats()
	{
		if(HudTextFormat != null && textFormatFontName == FontFamily)
		{
			return;
		}

		// ChatTextFormat is not disposed here; DrawScene replaces it on its own check against
		// lastFontName.
		HudTextFormat?.Dispose();
		SecondaryTextFormat?.Dispose();
		NameTagFormat?.Dispose();
		BubbleTextFormat?.Dispose();
		StatusTextFormat?.Dispose();
		ClearBitmapCache();
		HudTextFormat = dwriteFactory.CreateTextFormat(FontFamily, 14f);
		SecondaryTextFormat = dwriteFactory.CreateTextFormat(FontFamily, 14f);
		NameTagFormat = dwriteFactory.CreateTextFormat(FontFamily, 12f);
		NameTagFormat.TextAlignment = TextAlignment.Center;
		BubbleTextFormat = dwriteFactory.CreateTextFormat(FontFamily, 12f);
		BubbleTextFormat.TextAlignment = TextAlignment.Center;
		// StatusTextFormat is the only bold format and is used only by DrawStatusEffects.
		StatusTextFormat = dwriteFactory.CreateTextFormat(FontFamily, FontWeight.Bold, FontStyle.Normal, FontStretch.Normal, 14f);
		textFormatFontName = FontFamily;
	}

	/// <summary>
	/// A name label as DrawScene otherwise draws it by hand (shadow one pixel down and right),
	/// drawn once per name into a 182 x 18 bitmap kept in bitmapCache. Labels belong to the render
	/// target, so a new target starts a new cache, and past 512 names the cache starts over. Gives
	/// null for an empty name or when the target can't make the bitmap.
	/// </summary>
	private ID2D1Bitmap GetLabelBitmap(string name)
	{
		if(string.IsNullOrEmpty(name))
		{
			return null;
		}

		// The reset runs before the lookup, so a label made for an earlier target is never
		// returned.
		if(!ReferenceEquals(labelTarget, RenderTarget) || bitmapCache.Count >= 512)
		{
			ClearBitmapCache();
			labelTarget = RenderTarget;
		}

		if(!bitmapCache.TryGetValue(name, out ID2D1BitmapRenderTarget label))
		{
			try
			{
				// 182 x 18 leaves room beyond the 180 x 16 text box for the one-pixel shadow
				// offset.
				label = RenderTarget.CreateCompatibleRenderTarget(new Vortice.Mathematics.Size(182f, 18f), null, null, CompatibleRenderTargetOptions.None);
			}
			catch(SharpGenException)
			{
				// On failure the caller gets null and DrawScene falls back to drawing the name
				// directly.
				return null;
			}

			label.BeginDraw();
			// A transparent clear means only the glyphs cover the scene when the bitmap is
			// composited.
			label.Clear(new Color4(0f, 0f, 0f, 0f));
			// The shadow goes first so the white text lands on top of it.
			label.DrawText(name, BubbleTextFormat, new Rect(1f, 1f, 180f, 16f), ShadowBrush, DrawTextOptions.Clip);
			label.DrawText(name, BubbleTextFormat, new Rect(0f, 0f, 180f, 16f), WhiteBrush, DrawTextOptions.Clip);
			label.EndDraw();
			bitmapCache[name] = label;
		}

		return label.Bitmap;
	}

	/// <summary>Releases the name labels of GetLabelBitmap.</summary>
	private void ClearBitmapCache()
	{
		foreach(var label in bitmapCache.Values)
		{
			// Each Dispose is guarded on its own, so one failing label doesn't stop the rest from
			// being released or the dictionary from being cleared.
			try
			{
				label?.Dispose();
			}
			catch
			{
			}
		}

		bitmapCache.Clear();
	}

	private void DrawScene()
	{
		try
		{
			IDWriteFactory writeFactory = dwriteFactory;
			RebuildTextFormats();
			if(WhiteBrush == null)
			{
				WhiteBrush = RenderTarget.CreateSolidColorBrush(new Color4(1f, 1f, 1f, 1f));
			}

			if(ShadowBrush == null)
			{
				ShadowBrush = RenderTarget.CreateSolidColorBrush(new Color4(0f, 0f, 0f, 0.5f));
			}

			// Only while IsMuted is TileLabel refreshed from the tile under the cursor; otherwise
			// the previous TileLabel is shown. The float cursor coordinates are truncated to index
			// TileGrid.
			if(IsMuted)
			{
				TileLabel = TileGrid[(int)CursorTileX, (int)CursorTileY].ToString() ?? StringTable.GetString31();
			}

			// The HUD is drawn with an identity transform so it stays at fixed screen pixels. The
			// finally restores the scene transform even if DrawText throws.
			Matrix3x2 transform = RenderTarget.Transform;
			RenderTarget.Transform = Matrix3x2.Identity;
			try
			{
				if(HudBrush == null)
				{
					HudBrush = RenderTarget.CreateSolidColorBrush(
						ToColor4(117, 251, 76, 255));
				}

				// The color is reset every frame because the second HUD line recolors this same
				// brush cyan.
				HudBrush.Color = ToColor4(117, 251, 76, 255);
				RenderTarget.DrawText(FooterText + StringTable.GetString665() + CursorTileX.ToString()
					+ StringTable.GetString387() + CursorTileY.ToString() + StringTable.GetString182() + TileLabel,
					HudTextFormat, new Rect(76f, 40f, 400f, 100f), HudBrush);
				// The second line is drawn only when LabelText differs from
				// StringTable.GetString31().
				if(LabelText != StringTable.GetString31())
				{
					HudBrush.Color = ToColor4(0, 255, 255, 255);
					RenderTarget.DrawText(LabelText, SecondaryTextFormat, new Rect(76f, 70f, 400f, 100f),
						HudBrush);
				}
			}
			finally
			{
				RenderTarget.Transform = transform;
			}

			// Rebuilt each frame. It holds objects of type GetString60 with a nonzero handle whose
			// name is in Names; these get no bubble, name label or badge below.
			HiddenHandles.Clear();
			if(HighlightTracked && Names.Count > 0)
			{
				foreach(var keyValuePair in GameObjectMap())
				{
					Quavarex.GameObject trackedObject = keyValuePair.Value;
					if(trackedObject.type == StringTable.GetString60()
						&& trackedObject.handle != 0L && trackedObject.name != null
						&& Names.Contains(trackedObject.name))
					{
						HiddenHandles.Add(trackedObject.handle);
					}
				}
			}

			// Same as HiddenHandles, but selected by isBot, and it needs only HighlightBots.
			BotHandles.Clear();
			if(HighlightBots)
			{
				foreach(var keyValuePair2 in GameObjectMap())
				{
					Quavarex.GameObject botObject = keyValuePair2.Value;
					if(botObject.type == StringTable.GetString60()
						&& botObject.handle != 0L && botObject.isBot)
					{
						BotHandles.Add(botObject.handle);
					}
				}
			}

			// Each object lands in at most one list. A nonempty Chat wins, and typing text is
			// queued only when Chat is empty and TypingTime is positive.
			ChatEntries.Clear();
			TypingEntries.Clear();
			foreach(var keyValuePair3 in GameObjectMap())
			{
				Quavarex.GameObject gameObject = keyValuePair3.Value;
				if((HiddenHandles.Count <= 0) || !HiddenHandles.Contains(gameObject.handle))
				{
					if((BotHandles.Count <= 0) || !BotHandles.Contains(gameObject.handle))
					{
						if(!string.IsNullOrEmpty(gameObject.Chat))
						{
							ChatEntries.Add(gameObject);
						}
						else if(!string.IsNullOrEmpty(gameObject.TypingText) &&
							gameObject.TypingTime > 0)
						{
							TypingEntries.Add(gameObject);
						}

						// Objects of type GetString295 get a plain centred tag one tile (64 px)
						// right of DX, with no shadow and no cached bitmap.
						if(gameObject.type == StringTable.GetString295())
						{
							Rect rect = new((gameObject.DX + 1) * 64, gameObject.DY * 32,
								180f, 16f);
							RenderTarget.DrawText(gameObject.name, NameTagFormat, rect, WhiteBrush,
								DrawTextOptions.Clip);
						}

						if(gameObject.type == StringTable.GetString60() || gameObject.type == StringTable.GetString453())
						{
							// With ShowAllChats on, per-object labels and level badges are skipped
							// entirely.
							if(!ShowAllChats)
							{
								var nameFormat = BubbleTextFormat;
								var shadowBrush = ShadowBrush;
								var textBrush = WhiteBrush;
								int tileX = gameObject.DX;
								int tileY = gameObject.DY;
								// hX shifts the anchor 32 px right; bubbles and status effects
								// apply the same shift.
								int pixelX = gameObject.PX + (gameObject.hX ? 32 : 0);
								int pixelY = gameObject.PY;
								int extentY = gameObject.EY;
								int level = gameObject.level;
								var name = gameObject.name;
								// Example: DX 3, PX 10 and level 5 give x = 192 - 80 + 10 = 122;
								// with level 0 the label sits 10 px further left, at 112.
								float x = tileX * 64 - 80 + pixelX;
								if(level == 0)
								{
									x = tileX * 64 - 90 + pixelX;
								}

								// Example: DY 4, PY 0 and EY 40 give y = 96 + 0 - 15 - 20 = 61.
								float y = (tileY - 1) * 32 + pixelY - 15 - extentY / 2;
								// Only the visibility test uses the effective scale and offsets,
								// with a 128-pixel margin. Drawing uses the unscaled x and y under
								// the render target's current transform.
								float screenX = x * GetEffectiveScale() + OffsetX;
								float screenY = y * GetEffectiveScale() + OffsetY;
								float scaledWidth = 182f * GetEffectiveScale();
								float scaledHeight = 18f * GetEffectiveScale();
								if(!(screenX + scaledWidth < -128f) && !(screenX > canvas.Width + 128f)
									&& !(screenY + scaledHeight < -128f) && !(screenY > canvas.Height + 128f))
								{
									var rect2 = new Rect((int)x, (int)y, 180f, 16f);
									var labelBitmap = GetLabelBitmap(name);
									if(labelBitmap != null)
									{
										RenderTarget.DrawBitmap(labelBitmap,
											new Rect((int)x, (int)y, 182f, 18f),
											1f, BitmapInterpolationMode.Linear,
											new Rect(0f, 0f, 182f, 18f));
									}
									else
									{
										Rect rect3 = new((int)x + 1, (int)y + 1, 180f, 16f);
										RenderTarget.DrawText(name, nameFormat, rect3, shadowBrush,
											DrawTextOptions.Clip);
										RenderTarget.DrawText(name, nameFormat, rect2, textBrush,
											DrawTextOptions.Clip);
									}

									if(level != 0)
									{
										float nameWidth;
										ID2D1Bitmap levelBitmap;
										float x2;
										float y2;
										Rect imgRect;
										Rect rect4;
										// Name widths are measured once with a 240 x 16 layout.
										// The cache is emptied when a miss finds more than 512
										// entries.
										if(!WidthCache.TryGetValue(name, out nameWidth))
										{
											using(var textLayout = writeFactory.CreateTextLayout(
												name, nameFormat, 240f, 16f))
											{
												nameWidth = textLayout.Metrics.Width;
												if(WidthCache.Count > 512)
												{
													WidthCache.Clear();
												}

												WidthCache[name] = nameWidth;
											}
										}

										levelBitmap = GetNumberBitmap(level);
										// Example: nameWidth 60, DX 3 and PX 10 give x2 = 192 + 10
										// - 30 - 15 = 157, placing the 25 x 22 badge left of the
										// centred name.
										x2 = tileX * 64 + pixelX - nameWidth / 2f - 15f;
										y2 = (tileY - 1) * 32 + pixelY - 18 - extentY / 2;
										imgRect = new Rect(0f, 0f, 25f, 22f);
										rect4 = new Rect(x2, y2, 25f, 22f);
										// A bitmap whose native pointer is zero has been released
										// and is skipped.
										if(levelBitmap != null && levelBitmap.NativePointer != IntPtr.Zero)
										{
											RenderTarget.DrawBitmap(levelBitmap, rect4,
												1f, BitmapInterpolationMode.Linear,
												imgRect);
										}
									}
								}
							}
						}
					}
				}
			}

			// Status text is drawn after the names and before the bubbles, so bubbles cover it
			// where they overlap.
			DrawStatusEffects(writeFactory);
			// Ascending Y means objects lower on screen draw later and on top. List.Sort is not
			// stable, so objects with equal Y may draw in either order.
			ChatEntries.Sort((left, right) =>
				left.Y.CompareTo(right.Y));
			foreach(var obj in ChatEntries)
			{
				var chat = obj.Chat;
				// The format is rebuilt at most once per font change, because lastFontName is
				// updated immediately; TextSizeCache is emptied at the same time.
				if(ChatTextFormat == null || lastFontName != FontFamily)
				{
					try
					{
						ChatTextFormat?.Dispose();
					}
					catch
					{
					}

					ChatTextFormat = dwriteFactory.CreateTextFormat(FontFamily, 12f);
					ChatTextFormat.WordWrapping = WordWrapping.Wrap;
					lastFontName = FontFamily;
					TextSizeCache.Clear();
				}

				IDWriteTextFormat tfMes = ChatTextFormat;
				// Bubbles move 30 px down for objects of type GetString69, or for all objects when
				// ShowAllChats is on.
				int offsetYY = obj.type == StringTable.GetString69() || ShowAllChats ? 30 : 0;
				Rectangle rectangle = new(
					obj.DX * 64 - 120 + obj.PX + (obj.hX ? 32 : 0),
					(obj.DY - 1) * 32 + obj.PY - 100 - obj.EY / 2 + offsetYY,
					240,
					66);
				// Item1 is the text that is drawn; Item2 and Item3 are the width and height that
				// size the box.
				var value3 = MeasureText(chat, tfMes);
				string item = value3.Item1;
				float item2 = value3.Item2;
				float item3 = value3.Item3;
				var rectangle2 = rectangle;
				// Example: a measured width of 100 gives 116, and X becomes base - 58 + 120,
				// centring the bubble on DX*64 + PX (+32). Width is kept within 38..245.
				rectangle2.Width = (int)item2 + 16;
				if(rectangle2.Width >= 245)
				{
					rectangle2.Width = 245;
				}

				if(rectangle2.Width <= 38)
				{
					rectangle2.Width = 38;
				}

				rectangle2.X = rectangle2.X - rectangle2.Width / 2 + 120;
				rectangle2.Height = (int)item3 + 10;
				if(rectangle2.Height >= 80)
				{
					rectangle2.Height = 80;
				}

				// The bottom edge stays at the base Y + 70 whatever the height, so taller bubbles
				// grow upward; height is capped at 80.
				rectangle2.Y = rectangle2.Y - rectangle2.Height + 70;
				byte value5;
				int maxAlpha = 160;
				int minAlpha = 0;
				// Example: ChatTime 4 gives fadeSeconds max(5, 1 + 3) = 5; elapsed 1 leaves
				// remaining 3, so ratio 0.6 and alpha 96. With ChatTime 30, fadeSeconds is 13 and
				// alpha stays 160 until 13 remain.
				int fadeSeconds = Math.Max(5, obj.ChatTime / 3 + 3);
				// elapsed is clamped to 0..1, so at most one second is taken off ChatTime for the
				// fade.
				float elapsed = Math.Clamp((Environment.TickCount64 - FrameStartTick) / 1000f, 0f, 1f);
				float remaining = Math.Max(0f, obj.ChatTime - elapsed);
				if(remaining > fadeSeconds)
				{
					value5 = (byte)maxAlpha;
				}
				else
				{
					float ratio = remaining / fadeSeconds;
					value5 = (byte)(minAlpha + (maxAlpha - minAlpha) * ratio);
				}

				var backgroundColor = ToColor4(0, 0, 0, value5);
				if(chatBackgroundBrush == null)
				{
					chatBackgroundBrush = RenderTarget.CreateSolidColorBrush(
						backgroundColor);
				}
				else
				{
					chatBackgroundBrush.Color = backgroundColor;
				}

				var id2D1SolidColorBrush = chatBackgroundBrush;
				FillRoundedRect(RenderTarget, id2D1SolidColorBrush, rectangle2, 10, d2dFactory);
				DrawPointer(
					rectangle2.X + rectangle2.Width / 2,
					rectangle2.Y + rectangle2.Height,
					id2D1SolidColorBrush);
				// Text alpha follows the background: 160 maps to 1.0 and 96 to 0.6.
				float textAlpha = value5 / 160f;
				// Red comes from chatColor[0], green from chatColor[2] and blue from chatColor[1].
				var textColor = new Color4(
					obj.chatColor[0] / 255f,
					obj.chatColor[2] / 255f,
					obj.chatColor[1] / 255f,
					textAlpha);
				if(chatTextBrush == null)
				{
					chatTextBrush = RenderTarget.CreateSolidColorBrush(
						textColor);
				}
				else
				{
					chatTextBrush.Color = textColor;
				}

				var id2D1SolidColorBrush2 = chatTextBrush;
				var rect5 = new Rect(
					rectangle2.X + 6,
					rectangle2.Y + 4,
					rectangle2.Width - 12,
					rectangle2.Height - 8);
				// The shared ChatTextFormat keeps this alignment, so it is set before every draw.
				tfMes.TextAlignment =
					TextAlignment.Center;
				RenderTarget.DrawText(item, tfMes, rect5,
					id2D1SolidColorBrush2,
					DrawTextOptions.Clip, MeasuringMode.Natural);
			}

			// DrawOverlayLabels runs between chat and typing bubbles, so typing bubbles draw over
			// its output.
			DrawOverlayLabels();
			TypingEntries.Sort((m, n) =>
				m.Y.CompareTo(n.Y));
			foreach(var tfTip in TypingEntries)
			{
				if(ChatTextFormat == null || lastFontName != FontFamily)
				{
					try
					{
						ChatTextFormat?.Dispose();
					}
					catch
					{
					}

					ChatTextFormat = dwriteFactory.CreateTextFormat(FontFamily, 12f);
					ChatTextFormat.WordWrapping = WordWrapping.Wrap;
					lastFontName = FontFamily;
					TextSizeCache.Clear();
				}

				IDWriteTextFormat tfMes = ChatTextFormat;
				int num3 = tfTip.type == StringTable.GetString69() ? 30 : 0;
				Rectangle rectContent;
				// When scale exceeds 1, the height above the anchor uses EY*scale + 30 instead of
				// EY/2. Example: EY 40 and scale 1.5 give 90, so num4 = (DY-1)*32 + PY - 80.
				if(tfTip.scale > 1f)
				{
					int height = (int)(tfTip.EY * tfTip.scale) + 30;
					int num4 = (tfTip.DY - 1) * 32 + tfTip.PY - height + 10;
					rectContent = new Rectangle(
						tfTip.DX * 64 - 120 + tfTip.PX + (tfTip.hX ? 32 : 0),
						num4 - 80 + num3,
						240,
						66);
				}
				else
				{
					rectContent = new Rectangle(
						tfTip.DX * 64 - 120 + tfTip.PX + (tfTip.hX ? 32 : 0),
						(tfTip.DY - 1) * 32 + tfTip.PY - 100 - tfTip.EY / 2 + num3,
						240,
						66);
				}

				var value8 = MeasureText(tfTip.TypingText, tfMes);
				float item2 = value8.Item2;
				float item3 = value8.Item3;
				var rectangle3 = rectContent;
				// Typing bubbles get the same 38 minimum width but, unlike chat bubbles, no width
				// or height cap.
				rectangle3.Width = (int)item2 + 16;
				if(rectangle3.Width <= 38)
				{
					rectangle3.Width = 38;
				}

				rectangle3.X = rectangle3.X - rectangle3.Width / 2 + 120;
				rectangle3.Height = (int)item3 + 10;
				rectangle3.Y = rectangle3.Y - rectangle3.Height + 70;
				// Typing bubbles never fade: background alpha is fixed at 120 and text alpha at
				// 0.75.
				byte b = 120;
				var backgroundColor = ToColor4(0, 0, 0, b);
				if(chatBackgroundBrush == null)
				{
					chatBackgroundBrush = RenderTarget.CreateSolidColorBrush(backgroundColor);
				}
				else
				{
					chatBackgroundBrush.Color = backgroundColor;
				}

				ID2D1SolidColorBrush id2D1SolidColorBrush = chatBackgroundBrush;
				FillRoundedRect(RenderTarget, id2D1SolidColorBrush, rectangle3, 10, d2dFactory);
				DrawPointer(rectangle3.X + rectangle3.Width / 2, rectangle3.Y + rectangle3.Height,
					id2D1SolidColorBrush);
				var textColor = new Color4(
					tfTip.chatColor[0] / 255f,
					tfTip.chatColor[2] / 255f,
					tfTip.chatColor[1] / 255f,
					0.75f);
				if(chatTextBrush == null)
				{
					chatTextBrush = RenderTarget.CreateSolidColorBrush(textColor);
				}
				else
				{
					chatTextBrush.Color = textColor;
				}

				var id2D1SolidColorBrush2 = chatTextBrush;
				Rect rect2 = new(
					rectangle3.X + 6,
					rectangle3.Y + 4,
					rectangle3.Width - 12,
					rectangle3.Height - 8);
				tfMes.TextAlignment = TextAlignment.Center;
				RenderTarget.DrawText(tfTip.TypingText, tfMes, rect2, id2D1SolidColorBrush2,
					DrawTextOptions.Clip, MeasuringMode.Natural);
			}

			// The selected object's name is drawn last, over the bubbles, in the bubble format.
			if(SelectedObjectHandle > 0L)
			{
				try
				{
					var tf = BubbleTextFormat;
					var selectedObject = GameObjectMap()[SelectedObjectHandle];
					var name = selectedObject.name;
					float num = selectedObject.DX * 64 - 98 + selectedObject.PX
						+ (selectedObject.hX ? 32 : 0);
					// A nonzero EOY anchors the name at DY*32 + PY - EOY - 12; otherwise the
					// anchor is taken from EY as the labels do.
					float num22 = selectedObject.EOY != 0
						? selectedObject.DY * 32 + selectedObject.PY - selectedObject.EOY - 12f
						: (selectedObject.DY - 1) * 32 + selectedObject.PY - selectedObject.EY / 2 + 10;
					Rect rect = new(num, num22, 200f, 12f);
					var brush = WhiteBrush;
					if(name != null)
					{
						RenderTarget.DrawText(name, tf, rect, brush,
							DrawTextOptions.Clip);
					}
				}
				catch(Exception)
				{
				}
			}
		}
		catch(Exception)
		{
		}
	}

	/// <summary>
	/// Refreshes NetworkSession once, then draws each status effect of every object of type
	/// GetString60 as bold text. Color is chosen by Bandwidth kind and alpha by GetAlpha. An
	/// exception ends the remaining effects, but DrawScene carries on with the bubbles.
	/// </summary>
	private void DrawStatusEffects(IDWriteFactory writeFactory)
	{
		try
		{
			NetworkSession.GetInstance().Refresh();

			foreach(var keyValuePair in GameObjectMap())
			{
				Quavarex.GameObject gameObject = keyValuePair.Value;
				if(gameObject.type != StringTable.GetString60())
				{
					continue;
				}

				List<StatusEffect> list = NetworkSession.GetInstance().GetStatusEffects(gameObject.no);
				if(list.Count == 0)
				{
					continue;
				}

				foreach(StatusEffect statusEffect in list)
				{
					Color4 value;
					switch(statusEffect.GetKind())
					{
						case Bandwidth.Narrowband:
							value = new Color4(1f, 0.85f, 0f, statusEffect.GetAlpha());
							break;
						case Bandwidth.Mediumband:
							value = new Color4(0f, 1f, 0f, statusEffect.GetAlpha());
							break;
						case Bandwidth.Wideband:
							value = new Color4(1f, 0f, 0f, statusEffect.GetAlpha());
							break;
						case Bandwidth.Fullband:
							value = new Color4(1f, 0.65f, 0f, statusEffect.GetAlpha());
							break;
						default:
							value = new Color4(1f, 1f, 1f, statusEffect.GetAlpha());
							break;
					}

					var textFormat = StatusTextFormat;
					if(StatusBrush == null)
					{
						StatusBrush = RenderTarget.CreateSolidColorBrush(value);
					}
					else
					{
						StatusBrush.Color = value;
					}

					var id2D1SolidColorBrush = StatusBrush;
					int pixelX = gameObject.PX + (gameObject.hX ? 32 : 0);
					// Text starts 5 px right of the tile anchor, and GetOffsetY stacks several
					// effects vertically.
					float x = gameObject.DX * 64 + 5 + pixelX;
					float y = (gameObject.DY - 1) * 32 + gameObject.PY
						- gameObject.EY / 4 + statusEffect.GetOffsetY();
					var rect = new Rect((int)x, (int)y, 100f, 24f);
					RenderTarget.DrawText(statusEffect.GetText(), textFormat, rect, id2D1SolidColorBrush,
						DrawTextOptions.None);
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Returns true only when both dimensions are positive. On null, or if reading Size throws, it
	/// returns false with w and h left at 0.
	/// </summary>
	private static bool TryGetBitmapSize(ID2D1Bitmap a, out float w, out float h)
	{
		w = 0f;
		h = 0f;
		if(a == null)
		{
			return false;
		}

		try
		{
			var size = a.Size;
			w = size.Width;
			h = size.Height;
			return w > 0f && h > 0f;
		}
		catch(NullReferenceException)
		{
			return false;
		}
		catch(SharpGenException)
		{
			return false;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Packs the low 16 bits of the bitmap id, Red, Green and Blue into one long, from high to low.
	/// Example: id 3, Red 1, Green 2 and Blue 4 give 0x0003000100020004. A null sprite or null data
	/// gives 0.
	/// </summary>
	private static long GetObjectKey(Sprite a)
	{
		if(a?.GetData() == null)
		{
			return 0L;
		}

		return (long)(a.GetBitmapId() & 65535u) << 48
			| (long)(a.GetData().Red & 65535u) << 32
			| (long)(a.GetData().Green & 65535u) << 16
			| (a.GetData().Blue & 65535u);
	}
}
