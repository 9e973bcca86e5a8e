/*
 * Draws the map view with Direct2D: tile layers come from the loaded TileGrid and sprites from
 * activeItems, with pixels taken from numbered sheets in ResourceLoader. RenderCachedMap paints
 * layer 1 into an offscreen target that is kept across frames and redrawn only when the view, map
 * or scale changes. It then paints layer 2 every frame, either through a second offscreen target
 * or straight onto RenderTarget. DrawSprites and GetTileBitmap share the sheet cache
 * (StreetMapsById) and the bitmap cache (bitmapsByKey), keyed by sheet, image and a colour-key
 * flag. RebuildResults fills activeItems and effects for each frame, and DrawSprites draws the
 * sprites in that sorted order.
 */
using App.Common;
using App.Strings;
using Quavarex;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Vortice.Direct2D1;
using Vortice.DXGI;

namespace Overlay
{
	public partial class OverlayForm : Form
	{
		/// <summary>
		/// Offscreen target that holds layer 1 of the visible map; it is reused until RenderTarget
		/// or the needed size changes.
		/// </summary>
		private ID2D1BitmapRenderTarget cacheTarget;
		/// <summary>
		/// Offscreen target for layer 2, used only while zoomed in (scale above 1).
		/// </summary>
		private ID2D1BitmapRenderTarget overlayTarget;
		/// <summary>
		/// The RenderTarget that cacheTarget was created from, compared by reference so a new
		/// render target forces a new cache.
		/// </summary>
		private object cachedDevice;
		private object overlayDevice;
		/// <summary>
		/// Pixel size of cacheTarget, (ViewWidth + 2) * 64 by (ViewHeight + 2) * 32.
		/// </summary>
		private int cachedWidth;
		private int cachedHeight;
		private int overlayWidth;
		private int overlayHeight;
		/// <summary>
		/// False forces layer 1 to be redrawn on the next call; it is set true only after a draw
		/// with no exception, no tile error and DisableCache off.
		/// </summary>
		private bool mapCacheValid;
		private string cachedMapName;
		/// <summary>
		/// Reset before each layer-1 redraw and raised by DrawTileLayer for each tile that throws.
		/// </summary>
		private int errorCount;
		/// <summary>
		/// Layer-2 draws in the current frame; lastOverlayDrawCount keeps the previous frame's
		/// count, which decides whether the overlay target is used.
		/// </summary>
		private int overlayDrawCount;
		private int lastOverlayDrawCount;
		/// <summary>
		/// Counts DrawSprites calls that reach the sprite loop; it drives the periodic console line
		/// and the retry hold times.
		/// </summary>
		private int frameTick;
		/// <summary>
		/// Object key mapped to the frameTick before which that sprite is skipped.
		/// </summary>
		private readonly System.Collections.Concurrent.ConcurrentDictionary<long, int> retryUntilFrame = new();
		/// <summary>
		/// Failures in a row per object key; an entry is removed when that sprite draws
		/// successfully.
		/// </summary>
		private readonly System.Collections.Concurrent.ConcurrentDictionary<long, int> failureCounts = new();
		/// <summary>
		/// Grid size seen by the last RenderCachedMap call.
		/// </summary>
		private int mapWidth2;
		private int mapHeight2;

		/// <summary>
		/// Draws each sprite of activeItems onto RenderTarget in list order, taking its bitmap from
		/// the sprite itself or from a sheet image cached in bitmapsByKey.
		/// </summary>
		private unsafe void DrawSprites()
		{
			// With no usable map name, or a map the loader does not know, nothing is drawn and
			// frameTick does not advance.
			if (MapName == StringTable.GetString31())
			{
				return;
			}
			if (!ResourceLoader.MapLoader.Contains(MapName))
			{
				return;
			}
			frameTick++;
			// Once every 4096 frames a line with pool and cache counts goes to the console.
			if ((frameTick & 4095) == 0)
			{
				global::System.Console.WriteLine($"{StringTable.GetString666()}{glyphPool.Count}{StringTable.GetString667()}{entityCache?.Count ?? 0}{StringTable.GetString668()}{cacheEntries.Count}");
			}
			// One pixel format and property set is shared by every bitmap created in this call.
			global::Vortice.DCommon.PixelFormat pixelFormat = new global::Vortice.DCommon.PixelFormat((global::Vortice.DXGI.Format)87, (global::Vortice.DCommon.AlphaMode)1);
			global::Vortice.Direct2D1.BitmapProperties bitmapProperties = new global::Vortice.Direct2D1.BitmapProperties(pixelFormat);
			foreach (Sprite item in activeItems)
			{
				// The key is computed only when either dictionary has entries; 0 means no lookup
				// and no retry check.
				long num = ((!retryUntilFrame.IsEmpty || !failureCounts.IsEmpty) ? GetObjectKey(item) : 0);
				int value;
				// A sprite on hold is skipped. For example, an 8th failure at frameTick 1000 keeps
				// it from being drawn until frame 1600.
				if (num != 0 && retryUntilFrame.TryGetValue(num, out value) && value > frameTick)
				{
					continue;
				}
				try
				{
					// flag2 becomes true when the bitmap is a sheet image from bitmapsByKey, which
					// is then drawn as a sub-rectangle starting at the sprite's offset.
					bool flag = false;
					global::Vortice.Direct2D1.ID2D1Bitmap? iD2D1Bitmap = null;
					global::Vortice.Direct2D1.ID2D1Bitmap? iD2D1Bitmap2 = null;
					bool flag2 = false;
					// A sprite without frame data has its bitmap cleared, and any error from that
					// call is ignored.
					if ((item == null) || (item.GetData() == null) || (item.GetData().Frames == null) || (item.GetData().Frames.Count == 0))
					{
						try
						{
							item?.SetBitmap(null);
						}
						catch
						{
						}
						continue;
					}
					// Region size, for example AtlasX 96 and OffsetX 32 give 64; sheet images are
					// used only when both sizes are positive.
					int num2 = (int)(item.GetData().AtlasX - item.GetData().OffsetX);
					int num3 = (int)(item.GetData().AtlasY - item.GetData().OffsetY);
					bool flag3 = false;
					uint num4 = 0u;
					// Unowned sprites with Id 4 animate by comparing the frame count of their
					// Height row with that of row 0 of their object group.
					if ((item.GetOwner() == null) && (item.GetData().Id == 4u) && (ResourceLoader.ObjectImages != null))
					{
						try
						{
							// Any exception in this lookup is ignored, and the sprite keeps its
							// first frame.
							List<Frame> list2 = ResourceLoader.ObjectImages.GetFrames(item.GetData().Group);
							if (list2 != null)
							{
								int num5 = list2[0].GetFrameCount((int)item.GetData().Height);
								int num6 = list2[0].GetFrameCount(0);
								// When row 0 is longer, the sprite is hidden for the first num8
								// phases of each cycle. For example, num6 10 and num5 4 give num8
								// 5: phase 23 hides it, and phase 27 shows frame 2.
								if ((num6 > num5) && (num5 > 0))
								{
									uint num7 = animationPhase % (uint)num6;
									uint num8 = (uint)Math.Min(num6 - num5, num6 / 2);
									if (num7 < num8)
									{
										continue;
									}
									if (num5 > 1)
									{
										flag3 = true;
										num4 = num7 - num8;
									}
								}
								else if (num5 > 1)
								{
									flag3 = true;
									// Otherwise the row loops with the phase; 3 frames at phase 7
									// give frame 1.
									num4 = animationPhase % (uint)num5;
								}
							}
						}
						catch
						{
						}
					}
					global::Vortice.Direct2D1.ID2D1Bitmap? iD2D1Bitmap3 = null;
					if ((object)iD2D1Bitmap3 != null)
					{
						iD2D1Bitmap2 = iD2D1Bitmap3;
					}
					else if ((object)item.GetBitmap() == null)
					{
						// A sprite without its own bitmap is built from frame 0's entry; an
						// unknown entry is reported on the console and the sprite is skipped.
						if (!ResourceLoader.EntryIndexA.Contains(item.GetData().Frames[0]))
						{
							global::System.Console.WriteLine(StringTable.GetString669(), item.GetBitmapId(), item.GetData().Height, item.GetData().Frames[0]);
							continue;
						}
						SpriteSource source = ResourceLoader.EntryIndexA.GetSource(item.GetData().Frames[0]);
						if (ResourceLoader.ObjectImages == null)
						{
							// This ends the whole call, so the sprites after this one are not
							// drawn this frame.
							return;
						}
						try
						{
							List<Frame> list3 = ResourceLoader.ObjectImages.GetFrames(item.GetData().Group);
							if (list3 != null)
							{
								// The frame is the Id-4 frame chosen above or, for other ids with
								// several frames, animationPhase modulo the row length; an index
								// past the id array keeps frame 0's source.
								int num9 = list3[0].GetFrameCount((int)item.GetData().Height);
								if (flag3)
								{
									flag = true;
									uint[] array = list3[0].GetFrameIds((int)item.GetData().Height);
									if ((long)num4 < array.Length)
									{
										source = ResourceLoader.EntryIndexA.GetSource(array[num4]);
									}
								}
								else if ((item.GetData().Id != 4u) && (num9 > 1))
								{
									flag = true;
									uint num10 = animationPhase % (uint)num9;
									uint[] array2 = list3[0].GetFrameIds((int)item.GetData().Height);
									if ((long)num10 < array2.Length)
									{
										source = ResourceLoader.EntryIndexA.GetSource(array2[num10]);
									}
								}
							}
						}
						catch
						{
						}
						if (source == null)
						{
							continue;
						}
						// Each sheet is loaded once per FrameCount and stored even when null, so a
						// missing sheet is not loaded again; LoggedErrors makes the log entry
						// appear once per sheet.
						if (!ResourceLoader.StreetMapsById.TryGetValue(source.FrameCount, out var pictureRegister))
						{
							pictureRegister = ResourceLoader.LoadStreetMap($"{ResourceLoader.DataFolder}{StringTable.GetString670()}{source.FrameCount.ToString(StringTable.GetString430())}{StringTable.GetString607()}", 0u);
							ResourceLoader.StreetMapsById[source.FrameCount] = pictureRegister;
						}
						if (pictureRegister == null)
						{
							if (LoggedErrors.Add($"{StringTable.GetString670()}{source.FrameCount}"))
							{
								try
								{
									Logger.Log(StringTable.GetString671(), $"{StringTable.GetString670()}{source.FrameCount.ToString(StringTable.GetString430())}{StringTable.GetString672()}", $"{MapName}{StringTable.GetString673()}{item.GetBitmapId()}{StringTable.GetString674()}{item.GetData().Frames[0]}");
								}
								catch
								{
								}
							}
							continue;
						}
						// source.Duration is the image index inside the sheet.
						if (!pictureRegister.HasImage(source.Duration))
						{
							global::System.Console.WriteLine(StringTable.GetString675(), source.FrameCount, source.Duration);
							continue;
						}
						PixelImage? sprite = pictureRegister.GetImage(source.Duration);
						if (sprite != null)
						{
							item.SetSource(source);
							if ((num2 > 0) && (num3 > 0))
							{
								// Id bit 4 selects colour-key extraction, and the key records that
								// choice, so the two extractions of one image get separate cache
								// entries.
								bool flag4 = (item.GetData().Id & 4) == 4;
								string key = source.FrameCount + StringTable.GetString135() + source.Duration + StringTable.GetString135() + (flag4 ? 1 : 0);
								if (!bitmapsByKey.TryGetValue(key, out iD2D1Bitmap2))
								{
									byte[] array3 = ((sprite.Pixels == null) ? null : (flag4 ? sprite.ExtractColorKeyRegion(0, 0, sprite.Width, sprite.Height) : sprite.ExtractPixels(0, 0, sprite.Width, sprite.Height)));
									global::Vortice.Direct2D1.ID2D1Bitmap? iD2D1Bitmap4 = null;
									// A bitmap is made only when the buffer holds at least Width *
									// Height * 4 bytes, which is 8192 for 64 by 32; the row stride
									// is Width * 4.
									if ((array3 != null) && (sprite.Width > 0) && (sprite.Height > 0) && (array3.Length >= sprite.Width * sprite.Height * 4))
									{
										fixed (byte* data = array3)
										{
											iD2D1Bitmap4 = RenderTarget.CreateBitmap(new global::Vortice.Mathematics.SizeI(sprite.Width, sprite.Height), (nint)data, (uint)(sprite.Width * 4), bitmapProperties);
										}
									}
									// A null result is cached as well, so an image that cannot be
									// built is not extracted again.
									bitmapsByKey[key] = iD2D1Bitmap4;
									iD2D1Bitmap2 = iD2D1Bitmap4;
								}
								if ((iD2D1Bitmap2 != null))
								{
									flag2 = true;
								}
							}
						}
					}
					else if ((item.GetBitmap() != null))
					{
						try
						{
							// Reading Size checks that the sprite's own bitmap can still be used;
							// if it throws, the sprite is skipped.
							_ = item.GetBitmap().Size;
						}
						catch
						{
							continue;
						}
						iD2D1Bitmap2 = item.GetBitmap();
					}
					if ((iD2D1Bitmap2 == null))
					{
						continue;
					}
					if ((item.GetData() == null))
					{
						try
						{
							item.SetBitmap(null);
						}
						catch
						{
						}
						continue;
					}
					// Source rectangle: a sheet image gives the region at the sprite's offset, a
					// bitmap without a sheet region gives its full size, and the sprite's own
					// bitmap gives num2 by num3 from the corner.
					global::Vortice.Mathematics.Rect rect = new global::Vortice.Mathematics.Rect(0f, 0f, 0f, 0f);
					if (flag2)
					{
						iD2D1Bitmap = iD2D1Bitmap2;
						rect = new global::Vortice.Mathematics.Rect((int)item.GetData().OffsetX, (int)item.GetData().OffsetY, num2, num3);
					}
					else if ((item.GetBitmap() == null))
					{
						iD2D1Bitmap = iD2D1Bitmap2;
						if (!TryGetBitmapSize(iD2D1Bitmap, out var item2, out var item3))
						{
							try
							{
								item.SetBitmap(null);
							}
							catch
							{
							}
							continue;
						}
						rect = new global::Vortice.Mathematics.Rect(0f, 0f, (int)item2, (int)item3);
					}
					else
					{
						iD2D1Bitmap = iD2D1Bitmap2;
						rect = new global::Vortice.Mathematics.Rect(0f, 0f, num2, num3);
					}
					if (RenderTarget == null)
					{
						continue;
					}
					if (iD2D1Bitmap == null)
					{
						continue;
					}
					// World position: column * 64 and row * 32 plus the bounds and the pixel
					// offset.
					float num11 = (float)(item.GetWidth() * 64) + item.GetData().BoundLeft + item.GetPixelX();
					float num12 = (float)(item.GetHeight() * 32) + item.GetData().BoundBottom + item.GetPixelY();
					// The visible world range is the canvas mapped through offset and scale. For
					// example, OffsetX -128 at scale 2 puts the left edge at 64, and sprites more
					// than 256 beyond any edge are skipped.
					float num13 = (0f - OffsetX) / GetEffectiveScale();
					float num14 = (0f - OffsetY) / GetEffectiveScale();
					float num15 = canvas.Width - OffsetX;
					float num16 = canvas.Height - OffsetY;
					float num17 = num15 / GetEffectiveScale();
					float num18 = num16 / GetEffectiveScale();
					if ((num11 < num13 - (float)256) || (num11 > num17 + (float)256) || (num12 < num14 - (float)256) || (num12 > num18 + (float)256))
					{
						continue;
					}
					float num19;
					// The player's sprite pulses between 0.38 and 0.62 opacity, with one cycle
					// about every 2.2 seconds (2π × 350 ms); the later cases are checked in order,
					// so an owned sprite with bit 4 set stays opaque.
					if (item.GetOwner() != null && (object)item.GetOwner() == playerObject)
					{
						double num20 = Environment.TickCount64 / 350.0;
						num19 = 0.5f + 0.12f * (float)Math.Sin(num20);
					}
					else if ((item.GetData().Id == 2u) || ((item.GetOwner() != null) && (item.GetOwner().type == StringTable.GetString289()) && (item.GetOwner().drawtype == 2)))
					{
						num19 = 0.5f;
					}
					else if ((item.GetData().Id == 3u))
					{
						num19 = 0.3f;
					}
					else if ((item.GetOwner() == null) && ((item.GetData().Id & 4u) == 4u))
					{
						num19 = 0.9f;
					}
					else
					{
						num19 = 1f;
					}
					bool flag5 = ((item.GetData().Id & 4) == 4);
					// Sprites with bit 4 set change the context's blend for this one draw, and the
					// finally block sets it back even if drawing throws.
					if (flag5 && (d2dContext != null))
					{
						d2dContext.PrimitiveBlend = (global::Vortice.Direct2D1.PrimitiveBlend)3;
					}
					try
					{
						// A missing or non-positive owner scale counts as 1.
						float num21 = item.GetOwner()?.scale ?? 1f;
						if (num21 <= 0f)
						{
							num21 = 1f;
						}
						if (!TryGetBitmapSize(iD2D1Bitmap, out var item4, out var item5))
						{
							try
							{
								item.SetBitmap(null);
							}
							catch
							{
							}
							continue;
						}
						if (flag2)
						{
							// The region is clipped to the bitmap. For example, a bitmap 100 wide
							// with OffsetX 60 and num2 64 gives a width of 40; an empty result
							// skips the sprite.
							float num22 = item4 - (float)(int)item.GetData().OffsetX;
							float num23 = item5 - (float)(int)item.GetData().OffsetY;
							float num24 = Math.Min(num2, num22);
							float num25 = Math.Min(num3, num23);
							if (num24 <= 0f || num25 <= 0f)
							{
								continue;
							}
							rect = new global::Vortice.Mathematics.Rect((int)item.GetData().OffsetX, (int)item.GetData().OffsetY, num24, num25);
							item4 = num24;
							item5 = num25;
						}
						// Scaling grows the sprite about its horizontal centre and upward from its
						// bottom: 64 by 32 at 1.5 becomes 96 by 48, moved left 16 and up 16.
						float num26 = (float)item4 * num21;
						float num27 = (float)item5 * num21;
						float num28 = num11 - (num26 - (float)item4) / 2f;
						float num29 = num12 - (num27 - (float)item5);
						RenderTarget.DrawBitmap(iD2D1Bitmap, new global::Vortice.Mathematics.Rect(num28, num29, num26, num27), num19, GetInterpolationMode(), rect);
						if (num != 0L && !failureCounts.IsEmpty)
						{
							// A successful draw ends the sprite's run of failures.
							failureCounts.TryRemove(num, out value);
						}
					}
					finally
					{
						if (flag5 && (d2dContext != null))
						{
							d2dContext.PrimitiveBlend = (global::Vortice.Direct2D1.PrimitiveBlend)0;
						}
					}
				}
				catch (global::SharpGen.Runtime.SharpGenException)
				{
					// Direct2D errors are rethrown to the caller; every other exception is handled
					// for this sprite alone.
					throw;
				}
				catch (Exception ex)
				{
					try
					{
						// Clearing the bitmap makes the next frame build the sprite again.
						item?.SetBitmap(null);
					}
					catch
					{
					}
					try
					{
						long num28 = GetObjectKey(item);
						if (num28 != 0L)
						{
							// The 8th failure in a row puts the sprite on a 600-frame hold and
							// starts its count again.
							int num29 = failureCounts.AddOrUpdate(num28, 1, (long _, int count) => count + 1);
							if (num29 >= 8)
							{
								retryUntilFrame[num28] = frameTick + 600;
								failureCounts.TryRemove(num28, out value);
							}
						}
					}
					catch
					{
					}
					// The log text describes the sprite's data and owner; if building it fails,
					// the default string is logged instead.
					string arg = StringTable.GetString31();
					try
					{
						SpriteData amd = item?.GetData();
						uint num30 = (uint)(((amd?.Frames != null) && (amd.Frames.Count > 0)) ? amd.Frames[0] : 0);
						global::System.Text.StringBuilder stringBuilder = new global::System.Text.StringBuilder(84);
						stringBuilder.Append(StringTable.GetString673());
						stringBuilder.Append(item?.GetBitmapId());
						stringBuilder.Append(StringTable.GetString676());
						stringBuilder.Append(amd?.Width);
						stringBuilder.Append(StringTable.GetString677());
						stringBuilder.Append(amd?.Height);
						stringBuilder.Append(StringTable.GetString678());
						stringBuilder.Append(amd?.Id);
						stringBuilder.Append(StringTable.GetString674());
						stringBuilder.Append(num30);
						stringBuilder.Append(StringTable.GetString679());
						stringBuilder.Append(amd?.OffsetX);
						stringBuilder.Append(StringTable.GetString387());
						stringBuilder.Append(amd?.OffsetY);
						stringBuilder.Append(StringTable.GetString680());
						stringBuilder.Append(amd?.AtlasX);
						stringBuilder.Append(StringTable.GetString387());
						stringBuilder.Append(amd?.AtlasY);
						stringBuilder.Append(StringTable.GetString182());
						stringBuilder.Append(StringTable.GetString681());
						stringBuilder.Append(item?.GetOwner()?.no);
						stringBuilder.Append(StringTable.GetString80());
						stringBuilder.Append(item?.GetOwner()?.type);
						arg = stringBuilder.ToString();
					}
					catch
					{
					}
					try
					{
						Logger.Log(StringTable.GetString682(), ex, $"{MapName}{StringTable.GetString683()}{arg}");
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Draws the tile layers of the visible map: layer 1 comes from the cached offscreen
		/// target, and layer 2 is drawn afresh each call.
		/// </summary>
		private void RenderCachedMap()
		{
			if (MapName == StringTable.GetString31())
			{
				return;
			}
			if (!ResourceLoader.MapLoader.Contains(MapName))
			{
				return;
			}
			// Carries the cells and the exclusive end column and row to DrawTileLayer.
			DrawArgs drawArgs = default;
			// Any exception ends the call without a report, leaving whatever was already drawn
			// this frame.
			try
			{
				TileGrid grid = ResourceLoader.MapLoader.Load(MapName);
				if (grid == null)
				{
					return;
				}
				drawArgs.Cells = grid.GetCells();
				if (drawArgs.Cells == null)
				{
					return;
				}
				mapWidth2 = grid.Columns;
				mapHeight2 = grid.Rows;
				drawArgs.MaxColumn = grid.Columns;
				drawArgs.MaxRow = grid.Rows;
				// The end stops at the view or at the grid, whichever comes first. With 100
				// columns and ViewWidth 20, HoverX 10 gives 30 and HoverX 90 gives 100.
				if ((long)HoverX + ViewWidth < drawArgs.MaxColumn)
				{
					drawArgs.MaxColumn = (int)HoverX + ViewWidth;
				}
				if ((long)HoverY + ViewHeight < drawArgs.MaxRow)
				{
					drawArgs.MaxRow = (int)HoverY + ViewHeight;
				}
				bool flag = mapWidth2 < ViewWidth;
				bool flag2 = mapHeight2 < ViewHeight;
				if ((flag || flag2) && GetEffectiveScale() > 1f)
				{
					if (drawArgs.MaxColumn > mapWidth2)
					{
						drawArgs.MaxColumn = mapWidth2;
					}
					if (drawArgs.MaxRow > mapHeight2)
					{
						drawArgs.MaxRow = mapHeight2;
					}
					if (HoverX < 0)
					{
						HoverX = 0u;
					}
					if (HoverY < 0)
					{
						HoverY = 0u;
					}
				}
				global::Vortice.DCommon.PixelFormat pixelFormat = new global::Vortice.DCommon.PixelFormat((global::Vortice.DXGI.Format)87, (global::Vortice.DCommon.AlphaMode)1);
				new global::Vortice.Direct2D1.BitmapProperties(pixelFormat);
				// The cache is two tiles larger than the view each way, so ViewWidth 20 gives 1408
				// pixels.
				int num3 = (ViewWidth + 2) * 64;
				int num4 = (ViewHeight + 2) * 32;
				// A missing target, a different RenderTarget or a new size makes a new target, and
				// a new target is always marked invalid.
				if (cacheTarget == null || cachedDevice != (object)RenderTarget || cachedWidth != num3 || cachedHeight != num4)
				{
					try
					{
						cacheTarget?.Dispose();
					}
					catch
					{
					}
					cacheTarget = RenderTarget.CreateCompatibleRenderTarget(new global::Vortice.Mathematics.Size(num3, num4), default(global::Vortice.Mathematics.SizeI?), new global::Vortice.DCommon.PixelFormat((global::Vortice.DXGI.Format)87, (global::Vortice.DCommon.AlphaMode)1), (global::Vortice.Direct2D1.CompatibleRenderTargetOptions)0);
					try
					{
						// At 96 DPI one device-independent unit is one pixel, so the tile
						// coordinates map 1:1.
						cacheTarget.SetDpi(96f, 96f);
					}
					catch
					{
					}
					cachedDevice = RenderTarget;
					cachedWidth = num3;
					cachedHeight = num4;
					mapCacheValid = false;
				}
				// Layer 1 is redrawn when the cache is invalid or when the hover cell, map or
				// scale changed since it was drawn.
				if (!mapCacheValid || cachedHoverX != HoverX || cachedHoverY != HoverY || cachedMapName != MapName || cachedScale != GetEffectiveScale())
				{
					if (TimingEnabled)
					{
						drawStopwatch.Restart();
					}
					// flag3 turns false if clearing, drawing or EndDraw throws; the view is still
					// recorded, but the cache stays invalid, so the next call redraws it.
					bool flag3 = true;
					errorCount = 0;
					cacheTarget.BeginDraw();
					try
					{
						try
						{
							cacheTarget.Clear(new global::Vortice.Mathematics.Color4(new global::System.Numerics.Vector4(0f, 0f, 0f, 0f)));
							DrawTileLayer(cacheTarget, 1, ref drawArgs);
						}
						catch
						{
							flag3 = false;
						}
					}
					finally
					{
						try
						{
							cacheTarget.EndDraw();
						}
						catch
						{
							flag3 = false;
						}
					}
					cachedHoverX = HoverX;
					cachedHoverY = HoverY;
					cachedMapName = MapName;
					cachedScale = GetEffectiveScale();
					mapCacheValid = flag3 && errorCount == 0 && !DisableCache;
					if (TimingEnabled)
					{
						drawStopwatch.Stop();
						lastDrawMs = drawStopwatch.Elapsed.TotalMilliseconds;
					}
				}
				// The cached layer is copied at the origin 1:1 on every call, whether fresh or
				// kept.
				global::Vortice.Direct2D1.ID2D1Bitmap bitmap = cacheTarget.Bitmap;
				if (bitmap != null)
				{
					RenderTarget.DrawBitmap(bitmap, new global::Vortice.Mathematics.Rect(0f, 0f, num3, num4), 1f, (global::Vortice.Direct2D1.BitmapInterpolationMode)1, new global::Vortice.Mathematics.Rect(0f, 0f, num3, num4));
				}
				overlayDrawCount = 0;
				// The overlay target is used only when zoomed in and the previous frame drew on
				// layer 2; otherwise, including the first zoomed frame, layer 2 goes straight onto
				// RenderTarget.
				if (GetEffectiveScale() > 1f && lastOverlayDrawCount > 0)
				{
					if (overlayTarget == null || overlayDevice != (object)RenderTarget || overlayWidth != num3 || overlayHeight != num4)
					{
						try
						{
							overlayTarget?.Dispose();
						}
						catch
						{
						}
						overlayTarget = RenderTarget.CreateCompatibleRenderTarget(new global::Vortice.Mathematics.Size(num3, num4), default(global::Vortice.Mathematics.SizeI?), new global::Vortice.DCommon.PixelFormat((global::Vortice.DXGI.Format)87, (global::Vortice.DCommon.AlphaMode)1), (global::Vortice.Direct2D1.CompatibleRenderTargetOptions)0);
						try
						{
							overlayTarget.SetDpi(96f, 96f);
						}
						catch
						{
						}
						overlayDevice = RenderTarget;
						overlayWidth = num3;
						overlayHeight = num4;
					}
					overlayTarget.BeginDraw();
					try
					{
						try
						{
							overlayTarget.Clear(new global::Vortice.Mathematics.Color4(new global::System.Numerics.Vector4(0f, 0f, 0f, 0f)));
							DrawTileLayer(overlayTarget, 2, ref drawArgs);
						}
						catch
						{
						}
					}
					finally
					{
						try
						{
							overlayTarget.EndDraw();
						}
						catch
						{
						}
					}
					global::Vortice.Direct2D1.ID2D1Bitmap bitmap2 = overlayTarget.Bitmap;
					// The overlay is copied only if this frame drew something into it.
					if (overlayDrawCount > 0 && (bitmap2 != null))
					{
						RenderTarget.DrawBitmap(bitmap2, new global::Vortice.Mathematics.Rect(0f, 0f, num3, num4), 1f, (global::Vortice.Direct2D1.BitmapInterpolationMode)1, new global::Vortice.Mathematics.Rect(0f, 0f, num3, num4));
					}
				}
				else
				{
					DrawTileLayer(RenderTarget, 2, ref drawArgs);
				}
				// This count decides which path layer 2 takes on the next call.
				lastOverlayDrawCount = overlayDrawCount;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Draws one layer of the visible part of the tile map onto target, cell (HoverX + i,
		/// HoverY + j) at (i * 64, j * 32). Layer 1 is the ground (the cell's tile SourceX, image
		/// Height further on in its sheet), drawn into the cached map. Layer 2, drawn every frame,
		/// holds the cells' second tiles (SourceY) and, while showTileOverlay is on, each cell's
		/// outline. A tile that fails to draw counts in errorCount; each layer-2 draw counts in
		/// overlayDrawCount.
		/// </summary>
		private void DrawTileLayer(global::Vortice.Direct2D1.ID2D1RenderTarget target, int layer, ref DrawArgs args)
		{
			// The outline brush is created once, from the first target that needs it, and then
			// kept.
			if (layer == 2 && showTileOverlay && outlineBrush == null)
			{
				outlineBrush = target.CreateSolidColorBrush(new global::Vortice.Mathematics.Color4(1f, 1f, 1f, 0.35f));
			}
			for (int x = (int)HoverX; x < args.MaxColumn; x++)
			{
				for (int y = (int)HoverY; y < args.MaxRow; y++)
				{
					Tile tile = args.Cells[x, y];
					// Screen place relative to the hover cell; HoverX 10 and x 13 give left 192.
					float left = (x - (int)HoverX) * 64;
					float top = (y - (int)HoverY) * 32;
					uint tileId = layer == 1 ? tile.SourceX : tile.SourceY;
					if (tileId != 0)
					{
						try
						{
							// Layer 1 passes the cell's Height as the image variant, and layer 2
							// always passes 0.
							global::Vortice.Direct2D1.ID2D1Bitmap bitmap = GetTileBitmap(tileId, layer == 1 ? tile.Height : 0u);
							if (bitmap != null)
							{
								global::Vortice.Mathematics.Size size = bitmap.Size;
								target.DrawBitmap(bitmap, new global::Vortice.Mathematics.Rect(left, top, size.Width, size.Height), 1f, GetInterpolationMode(), new global::Vortice.Mathematics.Rect(0f, 0f, size.Width, size.Height));
								if (layer == 2)
								{
									overlayDrawCount++;
								}
							}
						}
						catch (global::SharpGen.Runtime.SharpGenException)
						{
							// Direct2D errors are rethrown; any other failure only counts in
							// errorCount.
							throw;
						}
						catch
						{
							errorCount++;
						}
					}
					if (layer == 2 && showTileOverlay)
					{
						// The outline is drawn whether or not the cell has a tile.
						target.DrawRectangle(new global::Vortice.Mathematics.Rect(left, top, 64f, 32f), outlineBrush, 1f);
						overlayDrawCount++;
					}
				}
			}
		}

		/// <summary>
		/// The bitmap of one map tile: the tile index names an entry of the tile index
		/// ResourceLoader.EntryIndexA (a sheet and an image in it), and variant moves that many
		/// images further on. Sheets and bitmaps are shared with DrawSprites (StreetMapsById,
		/// bitmapsByKey), a missing sheet or image included. Gives null when there is nothing to
		/// draw.
		/// </summary>
		private unsafe global::Vortice.Direct2D1.ID2D1Bitmap GetTileBitmap(uint tileId, uint variant)
		{
			if (!ResourceLoader.EntryIndexA.Contains(tileId))
			{
				return null;
			}
			SpriteSource source = ResourceLoader.EntryIndexA.GetSource(tileId);
			if (source == null)
			{
				return null;
			}
			// The variant moves along the sheet; Duration 5 with variant 2 gives image 7.
			uint imageIndex = source.Duration + variant;
			// Same key format as DrawSprites with the flag 0, so a tile and a sprite that use the
			// same image share one bitmap.
			string key = source.FrameCount + StringTable.GetString135() + imageIndex + StringTable.GetString135() + 0;
			if (bitmapsByKey.TryGetValue(key, out global::Vortice.Direct2D1.ID2D1Bitmap bitmap))
			{
				return bitmap;
			}
			if (!ResourceLoader.StreetMapsById.TryGetValue(source.FrameCount, out SpriteSheet2 sheet))
			{
				sheet = ResourceLoader.LoadStreetMap($"{ResourceLoader.DataFolder}{StringTable.GetString670()}{source.FrameCount.ToString(StringTable.GetString430())}{StringTable.GetString607()}", 0u);
				ResourceLoader.StreetMapsById[source.FrameCount] = sheet;
			}
			PixelImage image = sheet?.GetImage(imageIndex);
			// Premultiplied pixels match the bitmap properties used below.
			byte[] pixels = image?.GetPremultipliedPixels();
			if (pixels != null)
			{
				fixed (byte* data = pixels)
				{
					bitmap = RenderTarget.CreateBitmap(new global::Vortice.Mathematics.SizeI(image.Width, image.Height), (nint)data, (uint)(image.Width * 4), new global::Vortice.Direct2D1.BitmapProperties(new global::Vortice.DCommon.PixelFormat((global::Vortice.DXGI.Format)87, (global::Vortice.DCommon.AlphaMode)1)));
				}
			}
			// Null is cached as well, so a missing sheet or image is not looked up again.
			bitmapsByKey[key] = bitmap;
			return bitmap;
		}

		/// <summary>
		/// Rebuilds, once per drawn frame, what the later stages and the mouse work from: the
		/// clickable cells of the visible map (one per cell with ground; the list is replaced, not
		/// changed, since the mouse reads it on the UI thread) and the sprites of the map's objects
		/// (a cell's object index names its set in ResourceLoader.ObjectImages; frame 0's parts are
		/// queued). Then every queued sprite is put in draw order.
		/// </summary>
		private void RebuildResults()
		{
			// A new list is filled and swapped into effects at the end.
			List<EffectSource> cells = new List<EffectSource>();
			if (MapName != StringTable.GetString31() && ResourceLoader.MapLoader.Contains(MapName))
			{
				TileGrid grid = ResourceLoader.MapLoader.Load(MapName);
				Tile[,] map = grid?.GetCells();
				if (map != null)
				{
					int lastColumn = Math.Min(grid.Columns, (int)HoverX + ViewWidth);
					int lastRow = Math.Min(grid.Rows, (int)HoverY + ViewHeight);
					for (int x = (int)HoverX; x < lastColumn; x++)
					{
						for (int y = (int)HoverY; y < lastRow; y++)
						{
							Tile tile = map[x, y];
							int column = x - (int)HoverX;
							int row = y - (int)HoverY;
							// The mouse reads a cell's tile as HoverX + Left / 64 + 1, so cells
							// start one tile to the left and up of their drawn place.
							if (tile.SourceX != 0)
							{
								cells.Add(new EffectSource((column - 1) * 64, (row - 1) * 32, 64, 32));
							}
							// The cell's Width is used as its object index; 0 means the cell has
							// no object.
							List<SpriteData> parts = tile.Width != 0 ? ResourceLoader.ObjectImages.GetSprites(tile.Width, 0u) : null;
							if (parts != null)
							{
								foreach (SpriteData part in parts)
								{
									// Sprites come from SpritePool and are appended to
									// activeItems, which this method does not clear.
									Sprite sprite = SpritePool.Rent();
									sprite.Reset(column, row, column, row, tile.Width, part);
									activeItems.Add(sprite);
								}
							}
						}
					}
				}
			}
			effects = cells;
			// Entries judged null are removed before the draw-order sort.
			activeItems.RemoveAll(MenuActions.Instance.IsNull);
			activeItems.Sort(MenuActions.Instance.CompareRecords);
		}

		/// <summary>Zoomed in, bitmaps are scaled without smoothing so pixel art stays sharp.</summary>
		private global::Vortice.Direct2D1.BitmapInterpolationMode GetInterpolationMode()
		{
			// At scale 1 or below, Linear smoothing is used.
			return GetEffectiveScale() > 1f ? global::Vortice.Direct2D1.BitmapInterpolationMode.NearestNeighbor : global::Vortice.Direct2D1.BitmapInterpolationMode.Linear;
		}
	}
}
