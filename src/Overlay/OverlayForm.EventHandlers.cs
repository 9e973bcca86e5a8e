/*
 * Event handlers for the overlay form. They lay out the board panel and its drawing canvas, run
 * the close sequence and save window bounds, and open child windows from the toolbar. They also
 * handle the chat input (history, local commands, sending) and the board mouse (hover hit tests,
 * dragging objects, dropping them on a tile), and a tick handler counts down label, status, chat
 * and typing timers. Outgoing messages are string dictionaries passed through
 * DictionaryEncoder.Encode to ValidateAsync. A drag needs its calls in order: hover picks
 * SelectedObjectHandle, mouse down copies it into draggedHandle, moves reposition the object, and
 * mouse up resolves the drop and clears draggedHandle.
 */
using App.Common;
using App.Strings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Vortice.Direct2D1;
using LegacyColor = System.Drawing.Color;
using VX = Vortice;

namespace Overlay {
    public partial class OverlayForm : Form {
		/// <summary>
		/// Sends the player's tile and the argument as one message. GameObjectMap() is indexed with
		/// playerId directly, so the player must already be in the map. OX and OY are cast to uint
		/// unclamped (CursorTileX clamps), so an OX of -1 would go out as 4294967295.
		/// </summary>
		public void SendBoardState(int a) {
			Dictionary<string, string> c;

			c = new Dictionary<string, string>() {
				{ StringTable.GetString426(), StringTable.GetString450() },
				{ StringTable.GetString451(), ((uint)GameObjectMap()[playerId].OX).ToString() ?? StringTable.GetString31() },
				{ StringTable.GetString452(), ((uint)GameObjectMap()[playerId].OY).ToString() ?? StringTable.GetString31() },
				{ StringTable.GetString337(), a + "" }
			};

			// The call's result isn't used here; the send is fire-and-forget as far as this method
			// is concerned.
			ValidateAsync(DictionaryEncoder.Encode(c));
		}
		/// <summary>
		/// Fills a rounded rectangle with Direct2D: one closed path geometry goes round the
		/// rectangle clockwise, alternating a quarter arc of radius r with a straight edge, and is
		/// then filled with the brush. The geometry and the sink are disposed when the method
		/// returns, through the using declarations.
		/// </summary>
		public static void FillRoundedRectangle(ID2D1RenderTarget rt, ID2D1Brush brush, Rectangle rc, int radius, ID2D1Factory factory) {
			// The parameter names in these exceptions come from StringTable.
			if(rt == null) throw new ArgumentNullException(StringTable.GetString250());
			if(brush == null) throw new ArgumentNullException(StringTable.GetString251());
			if(factory == null) throw new ArgumentNullException(StringTable.GetString252());

			using ID2D1PathGeometry geo = factory.CreatePathGeometry();
			using ID2D1GeometrySink sink = geo.Open();

			// Corner points as float vectors; the arcs and lines below are offset from them by r.
			System.Numerics.Vector2 tl = new System.Numerics.Vector2(rc.Left, rc.Top);
			System.Numerics.Vector2 tr = new System.Numerics.Vector2(rc.Right, rc.Top);
			System.Numerics.Vector2 br = new System.Numerics.Vector2(rc.Right, rc.Bottom);
			System.Numerics.Vector2 bl = new System.Numerics.Vector2(rc.Left, rc.Bottom);

			// The radius as a float, for the arc size and the corner offsets.
			float r = radius;

			// The figure starts on the left edge, r below the top corner, where the top-left arc
			// begins; the last AddLine returns to this same point.
			sink.BeginFigure(new System.Numerics.Vector2(tl.X, tl.Y + r), FigureBegin.Filled);

			// 1사분면 호를 그립니다.
			sink.AddArc(new ArcSegment(new System.Numerics.Vector2(tl.X + r, tl.Y), new Vortice.Mathematics.Size(r, r), 0, SweepDirection.Clockwise, ArcSize.Small));

			// 1 상단
			sink.AddLine(new System.Numerics.Vector2(tr.X - r, tr.Y));

			// 2사분면 호를 그립니다.
			sink.AddArc(new ArcSegment(new System.Numerics.Vector2(tr.X, tr.Y + r), new Vortice.Mathematics.Size(r, r), 0, SweepDirection.Clockwise, ArcSize.Small));
			// 2 우측
			sink.AddLine(new System.Numerics.Vector2(br.X, br.Y - r));
			// 3사분면 호
			sink.AddArc(new ArcSegment(new System.Numerics.Vector2(br.X - r, br.Y), new Vortice.Mathematics.Size(r, r), 0, SweepDirection.Clockwise, ArcSize.Small));
			// 3하단
			sink.AddLine(new System.Numerics.Vector2(bl.X + r, bl.Y));
			// 4사분면 호
			sink.AddArc(new ArcSegment(new System.Numerics.Vector2(bl.X, bl.Y - r), new Vortice.Mathematics.Size(r, r), 0, SweepDirection.Clockwise, ArcSize.Small));
			// 4 좌측
			sink.AddLine(new System.Numerics.Vector2(tl.X, tl.Y + r));

			// The figure and the sink must be closed before FillGeometry, since Direct2D does not
			// draw a geometry whose sink is still open.
			sink.EndFigure(FigureEnd.Closed);
			sink.Close();

			rt.FillGeometry(geo, brush);
		}
		/// <summary>
		/// GDI+ counterpart: one arc rectangle of size 2r is moved to each corner in turn, and
		/// GraphicsPath joins consecutive arcs with straight lines. Example: a = (0,0,100,50) and r
		/// = 8 put the 16×16 arc box at (0,0), then X = 84, then Y = 34, then X = 0. The caller
		/// owns the returned path.
		/// </summary>
		public static System.Drawing.Drawing2D.GraphicsPath GetRoundedRectPath(System.Drawing.Rectangle a, int r) {
			int diameter = r * 2;
			Size arcSize = new Size(diameter, diameter);
			Rectangle arcRect = new Rectangle(a.Location, arcSize);
			GraphicsPath path = new GraphicsPath();

			// With r of 0 a plain rectangle is returned, which avoids zero-size arc rectangles.
			if(r == 0) {
				path.AddRectangle(a);
				return path;
			}

			// 상단 왼쪽
			path.AddArc(arcRect, 180, 90);

			// 상단 오른쪽
			arcRect.X = a.Right - diameter;
			// The arcs' start angles 180, 270, 0 and 90 with 90-degree sweeps trace the corners
			// clockwise from the top-left.
			path.AddArc(arcRect, 270, 90);

			// 하단 오른쪽
			arcRect.Y = a.Bottom - diameter;
			path.AddArc(arcRect, 0, 90);

			// 하단 왼쪽
			arcRect.X = a.Left;
			path.AddArc(arcRect, 90, 90);

			// CloseFigure adds the left edge from the bottom-left arc back to the first arc.
			path.CloseFigure();

			return path;
		}
		/// <summary>
		/// Scales each 0–255 channel to 0–1 for Color4, in the order its constructor takes them
		/// (red, green, blue, alpha). Example: 128 becomes about 0.502.
		/// </summary>
		public static VX.Mathematics.Color4 ToColor4(byte g, byte h, byte i, byte j) {
			return new VX.Mathematics.Color4(g / 255f, h / 255f, i / 255f, j / 255f);
		}
		/// <summary>
		/// Counts how many 64×32 tiles fit, decides per axis whether the map is smaller than the
		/// view, and then sizes and centres headerPanel. It then places the canvas at (-64,-32)
		/// with extra margin, rebuilds the render target only when the canvas size changed, and
		/// finally updates the panel's rounded region.
		/// </summary>
		void LayoutBoardControls(object sender, EventArgs e) {
			bool cropWidth = false;
			bool cropHeight = false;

			int clientWidth = ClientSize.Width;
			// If either toolbar is missing, contentPanel's height stands in for the space under
			// the board.
			int toolbarHeight = topToolbar != null && bottomToolbar != null ?
				topToolbar.Height + bottomToolbar.Height :
				contentPanel.Height;
			int availableHeight = ClientSize.Height - toolbarHeight;

			// crop 계산 (DPI 고려)
			float scale = Math.Max(GetEffectiveScale(), 1.0f);
			// Example: 1280 px at scale 1.25 gives 1280/64/1.25 = 16 columns. A 17-column map is
			// then cropped because 17 < 16 + 2.
			int visibleColumns = (int)(clientWidth / 64f / scale);
			int visibleRows = (int)(availableHeight / 32f / scale);
			// A map width of 0 or less leaves the axis uncropped.
			if(mapWidth2 > 0 && mapWidth2 < visibleColumns + 2) {
				cropWidth = true;
			}
			if(mapHeight2 > 0 && mapHeight2 < visibleRows + 2) {
				cropHeight = true;
			}

			float cropScale = Math.Max(GetEffectiveScale(), 1.0f);
			// The map's pixel size is one tile less than its tile count, scaled: 10 columns at
			// scale 1 give 576 px, and Math.Max keeps it from going negative.
			int mapPixelWidth = Math.Max(0, (int)((mapWidth2 * 64 - 64) * cropScale));
			int mapPixelHeight = Math.Max(0, (int)((mapHeight2 * 32 - 32) * cropScale));

			if(cropWidth && mapPixelWidth < clientWidth && mapPixelWidth > 0) {
				// The width is rounded down to whole tiles, with at least one. Example: 576 stays
				// 576 and is centred at (1280 − 576)/2 = 352.
				int panelWidth = (mapPixelWidth / 64) * 64;
				if(panelWidth < 64)
					panelWidth = 64;

				headerPanel.Width = panelWidth;
				headerPanel.Left = (clientWidth - panelWidth) / 2;
			} else {
				headerPanel.Width = clientWidth;
				headerPanel.Left = 0;
			}

			// Same rule per 32-px row: a map of 8 rows gives (256 − 32) = 224 px, centred in
			// availableHeight.
			if(cropHeight && mapPixelHeight < availableHeight && mapPixelHeight > 0) {
				int panelHeight = (mapPixelHeight / 32) * 32;
				if(panelHeight < 32)
					panelHeight = 32;

				headerPanel.Height = panelHeight;
				headerPanel.Top = (availableHeight - panelHeight) / 2;
			} else {
				headerPanel.Height = availableHeight;
				headerPanel.Top = 0;
			}

			// 오버레이 레이아웃
			isWidthCropped = cropWidth;
			isHeightCropped = cropHeight;
			// Because the canvas starts 64 px left of the panel, a cropped width (+64) ends at the
			// panel's right edge and an uncropped one (+128) runs 64 px past it. Heights work the
			// same way with 32 and 64. Example: panel 576 cropped gives canvas 640, from −64 to
			// 576.
			int canvasWidth = cropWidth ? headerPanel.Width + 64 : headerPanel.Width + 128;
			int canvasHeight = IsRegistryInstalled ? headerPanel.Height + 32 : (cropHeight ? headerPanel.Height + 32 : headerPanel.Height + 64);

			// Borderless under IsRegistryInstalled, the canvas spans the client width and reaches
			// down to the first of topToolbar or contentPanel with a positive Top, or else to 100
			// px above the client bottom, with at least 64 px. Example: bottomEdge 600 and a panel
			// Top of 0 give a height of 632.
			if(isBorderlessMode && IsRegistryInstalled) {
				int bottomEdge = (topToolbar != null && topToolbar.Top > 0) ? topToolbar.Top :
					(contentPanel != null && contentPanel.Top > 0) ? contentPanel.Top :
					ClientSize.Height - 100;

				canvas.Left = -64;
				canvas.Top = -32;
				canvas.Width = ClientSize.Width;
				canvas.Height = Math.Max(64, bottomEdge + 32 - headerPanel.Top);
			}
			else {
				canvas.Left = -64;
				canvas.Top = -32;
				canvas.Width = canvasWidth;
				canvas.Height = canvasHeight;
			}

			// ResizeToPictureBox runs only when the size differs from the last one applied, so
			// repeated layout events at the same size don't rebuild it.
			if(lastCanvasWidth != canvas.Width || lastCanvasHeight != canvas.Height) {
				ResizeToPictureBox(canvas);
				lastCanvasWidth = canvas.Width;
				lastCanvasHeight = canvas.Height;
			}
			
			// 오버레이 모서리 둥글기 업데이트
			RefreshBounds();
		}
		/// <summary>
		/// Close sequence. Most steps have their own empty catch, so one failure does not stop the
		/// ones after it. The order is unmute, release devices, flush the log, clear IsActive, save
		/// bounds, dispose audio and clear caches, then the unguarded disposals and the exit.
		/// </summary>
		void ShutdownApplication(object s, FormClosingEventArgs b) {
			try {
				try {
					SetAudioMuted(false);
				} catch { }
				try {
					ReleaseDevices();
				} catch { }
				try {
					if(logBufferEnabled) FlushLogBuffer();
				} catch { }
				IsActive = false;
				try {
					if(IniSettingsStore.CurrentFlagSet()) {
						bool isMinimized = WindowState == FormWindowState.Minimized;
						// When maximized or minimized, RestoreBounds gives the normal-size
						// rectangle, so the saved bounds stay usable on the next start.
						IniSettingsStore.SaveWindowBounds(
							WindowState == FormWindowState.Normal ? Bounds : RestoreBounds,
							isMinimized
						);
						// A panel height of 0 or less is not saved.
						int panelHeight = GetPanelHeight();
						if(panelHeight > 0)
							IniSettingsStore.SaveSelectionIndex(panelHeight);
					}
				} catch { }
				try {
					AudioOutput?.Dispose();
				} catch { }
				try {
					ClearBitmapCaches();
				} catch { }
				// These three calls have no own guard; an exception jumps to the outer catch,
				// which skips ExitThread but still ends the process.
				hotkeys?.Dispose();
				packetState?.Shutdown();
				renderThread?.Interrupt();
				Application.ExitThread();
				// Environment.Exit ends the process even if other threads are still running.
				Environment.Exit(0);
			} catch(Exception) {
				Environment.Exit(0);
			}
		}
		private void SaveBoundsOnResize(object a, EventArgs b) {
			// 창 크기/위치 변경 시 즉시 저장
			try {
				// Only the Normal state is saved, so maximizing or minimizing does not overwrite
				// the stored normal bounds. The minimized flag is therefore always false here.
				if(IniSettingsStore.CurrentFlagSet() && WindowState == FormWindowState.Normal) {
					IniSettingsStore.SaveWindowBounds(
						Bounds,
						false
					);
					int panelHeight = GetPanelHeight();
					if(panelHeight > 0)
						IniSettingsStore.SaveSelectionIndex(panelHeight);
				}
			} catch { }
		}
		void OnFormLoaded(object e, EventArgs d) {
		}
		void OnPaintBackground(object e, PaintEventArgs f) {
		}
		void OnPaintOverlay(object e, PaintEventArgs f) {
		}
		void OnPaintForeground(object e, PaintEventArgs f) {
		}

		/// <summary>
		/// The debug switch was toggled: the window's layout goes to the log and the draw stages,
		/// slowest first, to the chat log.
		/// </summary>
		private void LogDiagnostics() {
			// Writes the window state to the log. The durations are copied into a new list and
			// sorted descending by MenuActions.Instance.SelectValue. The empty catch means an
			// error can leave the output partial.
			LogWindowState(StringTable.GetString464());
			try {
				foreach(var stage in System.Linq.Enumerable.OrderByDescending(new List<KeyValuePair<string, double>>(durations), MenuActions.Instance.SelectValue)) {
					AppendLine(FormatDuration(stage));
				}
			} catch { }
		}

		/// <summary>A cropped (centred) board gets a thin frame around it.</summary>
		void OnPanelPaint(object sender, PaintEventArgs e) {
			if(isWidthCropped || isHeightCropped) {
				// Width − 1 and Height − 1 keep the right and bottom lines of the 1-px pen inside
				// the panel.
				e.Graphics.DrawRectangle(Pens.DimGray, 0, 0, headerPanel.Width - 1, headerPanel.Height - 1);
			}
		}

		/// <summary>
		/// Gives the corners of a cropped (centred, smaller) board a rounded edge; a board that fills
		/// the window has square corners. Runs on the UI thread even when the swap-chain rebuild calls
		/// it from the render thread.
		/// </summary>
		private void RefreshBounds() {
			// From another thread the call is queued on the UI thread with BeginInvoke and returns
			// at once. A failure, for example on a form without a handle, is ignored.
			if(InvokeRequired) {
				try { BeginInvoke(new MethodInvoker(RefreshBounds)); } catch { }
				return;
			}
			// The old region is disposed only after the new one is assigned, so the panel never
			// holds a disposed Region. The corner radius is 8 px.
			Region old = headerPanel.Region;
			headerPanel.Region = (isWidthCropped || isHeightCropped)
				? new Region(GetRoundedRectPath(new Rectangle(0, 0, headerPanel.Width, headerPanel.Height), 8))
				: null;
			old?.Dispose();
		}

		/// <summary>A click on an empty part of the window puts the focus back in the chat input.</summary>
		void FocusOutputBox(object sender, EventArgs e) {
			// Any exception from Focus, such as on a disposed box, is ignored.
			try { inputBox.Focus(); } catch { }
		}
		/// <summary>The status banner: a click puts the focus back in the input box, as a click on the panel does.</summary>
		void OnEmptyClick(object sender, EventArgs e) => FocusOutputBox(sender, e);
		/// <summary>The window was resized or the chat panel changed: the board is laid out again.</summary>
		void LayoutConsole(object sender, EventArgs e) => LayoutBoardControls(sender, e);

		/// <summary>The chat panel's height changed: the board is laid out again.</summary>
		void OnChatPanelResized(object sender, EventArgs e) {
			LayoutBoardControls(sender, e);
		}

		/// <summary>The chat panel was resized with the toolbar's grip: its height is kept for the next start.</summary>
		void OnHomeAction(object sender, EventArgs e) {
			// GetPanelHeight is read twice: once for the check and once for the value saved.
			try {
				if(IniSettingsStore.CurrentFlagSet() && GetPanelHeight() > 0)
					IniSettingsStore.SaveSelectionIndex(GetPanelHeight());
			} catch { }
		}

		// Dragging the grip above the old bottom panel (resizeGrip) resizes that panel.
		private bool splitterDragging;
		/// <summary>
		/// Screen Y where the drag began, and the panel's height at that moment.
		/// </summary>
		private int splitterStartY;
		private int splitterStartHeight;
		/// <summary>
		/// Only the left button starts a drag. Screen coordinates from Cursor.Position are used
		/// because the grip itself moves as the panel resizes.
		/// </summary>
		void OnSplitterMouseDown(object sender, MouseEventArgs e) {
			if(e.Button != MouseButtons.Left) return;
			splitterDragging = true;
			splitterStartY = Cursor.Position.Y;
			splitterStartHeight = contentPanel.Height;
		}
		void OnSplitterMouseMove(object sender, MouseEventArgs e) {
			if(!splitterDragging) return;
			// Dragging up makes the panel taller; it keeps at least 120 px for the board above it.
			int height = splitterStartHeight - (Cursor.Position.Y - splitterStartY);
			// Example: a start height of 200 dragged up 50 px gives 250. With footerPanel 30 px
			// and client height 700 the allowed range is 70 to 580, and the upper bound never
			// drops below the lower.
			contentPanel.Height = Math.Clamp(height, footerPanel.Height + 40, Math.Max(footerPanel.Height + 40, ClientSize.Height - 120));
			LayoutBoardControls(sender, e);
		}
		void OnSplitterMouseUp(object sender, MouseEventArgs e) {
			// Releasing the button ends the drag; nothing else resets splitterDragging.
			splitterDragging = false;
		}

		// The icon buttons light up under the mouse and dim again when it leaves (UpdateIconImages).
		void OnHomeHover(object sender, MouseEventArgs e) { SetPictureImage(iconButton3, StringTable.jqg(), 1f); }
		void OnCommandHover(object sender, MouseEventArgs e) { SetPictureImage(iconButton8, StringTable.jqh(), 1f); }
		void OnFileHover(object sender, MouseEventArgs e) { SetPictureImage(iconButton7, StringTable.jqi(), 1f); }
		void OnLogHover(object sender, MouseEventArgs e) { SetPictureImage(iconButton1, StringTable.jqj(), 1f); }
		void OnViewerHover(object sender, MouseEventArgs e) { SetPictureImage(iconButton2, StringTable.jqk(), 1f); }
		void OnSearchHover(object sender, MouseEventArgs e) { SetPictureImage(iconButton6, StringTable.jql(), 1f); }
		void OnSettingsHover(object sender, MouseEventArgs e) { SetPictureImage(iconButton5, StringTable.jqm(), 1f); }
		void OnExportHover(object sender, MouseEventArgs e) { SetPictureImage(iconButton9, StringTable.jqn(), 1f); }
		void OnHelpHover(object sender, MouseEventArgs e) { SetPictureImage(iconButton4, StringTable.jqo(), 1f); }
		void OnRecentHover(object sender, MouseEventArgs e) { SetPictureImage(iconButton10, StringTable.jqp(), 1f); }
		void OnUpdateHover(object sender, MouseEventArgs e) { SetPictureImage(iconButton11, StringTable.jqq(), 1f); }
		void OnStatusHover(object sender, MouseEventArgs e) { SetPictureImage(voiceButton, StringTable.VoiceButtonImage(), 1f); }
		/// <summary>
		/// A refresh request resets all icon images through UpdateIconImages.
		/// </summary>
		void OnRefreshRequested(object sender, EventArgs e) { UpdateIconImages(); }
		void OnModeChanged(object sender, EventArgs e) { RefreshModeIndicator(); }

		/// <summary>Shows a window, or hides it when it is already showing.</summary>
		private static void ToggleWindow(Form form) {
			// Showing goes through RestoreWindow rather than Show.
			if(form.Visible) form.Hide();
			else RestoreWindow(form);
		}
		/// <summary>Btn_Item, F1: the inventory.</summary>
		void ShowHomePanel(object sender, EventArgs e) { ToggleWindow(GetSettingsForm()); }
		/// <summary>The inventory's footer button: the same window as Btn_Item.</summary>
		void ShowMainPanel(object sender, EventArgs e) => ShowHomePanel(sender, e);
		/// <summary>Btn_Work, F2: the job menu; the job list is asked for first when it is empty.</summary>
		void ShowCommandPanel(object sender, EventArgs e) {
			// The list request is sent only while UserJobLists is empty, and the window opens
			// without waiting for the reply.
			if(UserJobLists.Count == 0) { GameActions.RequestJobList(); }
			ToggleWindow(GetAchievementForm());
		}
		/// <summary>Btn_Card, F3: the shop, enhance and card-exchange window.</summary>
		void ShowFilePanel(object sender, EventArgs e) { ToggleWindow(GetOverlayPanel()); }
		/// <summary>Btn_Info, F4: the player's status window.</summary>
		void ShowOptionsPanel(object sender, EventArgs e) { ToggleWindow(GetOptionsPanel()); }
		/// <summary>Btn_friends, F5: the friend list; the list is asked for first when it is empty.</summary>
		void OnHistoryClick(object sender, EventArgs e) {
			// The request is sent only when the form reports no items.
			if(!GetItemLogForm().HasItems) { GameActions.RequestPhraseList(); }
			ToggleWindow(GetItemLogForm());
		}
		/// <summary>The mail button, F6: the messages window; opening it clears the unread badge.</summary>
		void OnUpdateClick(object sender, EventArgs e) {
			ToggleWindow(GetMailForm());
			// The visibility check runs after the toggle, so the badge is cleared only when the
			// window has just been shown.
			if(GetMailForm().Visible) { StopBounce(); ResetBadge(); }
		}
		/// <summary>Btn_Bus, F7: the bus shortcuts.</summary>
		void ShowSettingsPanel(object sender, EventArgs e) { ToggleWindow(GetMapForm()); }
		/// <summary>Btn_Map: the world map of the current screen, as Ctrl+M.</summary>
		void OnNewTabClick(object sender, EventArgs e) {
			// A default Message is passed; ProcessCmdKey then runs the same code as the Ctrl+M
			// shortcut.
			Message msg = default;
			ProcessCmdKey(ref msg, Keys.Control | Keys.M);
		}
		/// <summary>Btn_Block: the word lists (blocked names and keywords).</summary>
		void ShowDataPanel(object sender, EventArgs e) { new App.Ui.ConfigForm().Show(this); }
		/// <summary>Btn_Setting: the options window.</summary>
		void OpenViewerWindowWithLog(object sender, EventArgs e) { new App.Common.SettingsForm().Show(this); }
		/// <summary>Btn_Web: the web page chooser.</summary>
		void ShowSearchPanel(object sender, EventArgs e) { ToggleWindow(GetChannelForm()); }
		/// <summary>The chat-log search window.</summary>
		void OpenLogWindow(object sender, EventArgs e) {
			// Unlike the other buttons this never hides the window; it shows it and moves the
			// focus to its search box.
			RestoreWindow(GetSupportForm());
			GetSupportForm().FocusSearchBox();
		}
		/// <summary>Btn_Voice: mutes or unmutes the music.</summary>
		void OnFooterClick(object sender, EventArgs e) {
			// Flips the current audioMuted state.
			SetAudioMuted(!audioMuted);
		}
		/// <summary>A right click on the voice button opens the options, where the sound is set.</summary>
		void OnIndicatorMouseDown(object sender, MouseEventArgs e) {
			if(e.Button == MouseButtons.Right) OpenViewerWindowWithLog(sender, e);
		}

		/// <summary>
		/// With the key-echo option on, what is being typed is sent, so others see it as the typing
		/// bubble over this player.
		/// </summary>
		void OnInputTextChanged(object sender, EventArgs e) {
			// Each change sends the whole current text, including an empty one after the box is
			// cleared.
			if(!EchoKeys) return;
			Dictionary<string, string> message = new Dictionary<string, string>() {
				{ StringTable.GetString426(), StringTable.TypingMessageType() },
				{ StringTable.GetString499(), inputBox.Text }
			};
			ValidateAsync(DictionaryEncoder.Encode(message));
		}

		/// <summary>
		/// Up and Down walk through the lines sent before; past the newest one the box is empty again.
		/// </summary>
		void OnInputKeyDown(object sender, KeyEventArgs e) {
			// historyIndex equal to indexNames.Count stands for the empty new line. Example with 3
			// entries: Up goes 3 → 2 → 1 → 0 and then stops; Down from 2 goes to 3 and clears the
			// box.
			if(e.KeyCode == Keys.Up) {
				if(historyIndex > 0 && indexNames.Count > 0) {
					// Math.Min pulls an index above Count back into range before stepping back.
					historyIndex = Math.Min(historyIndex, indexNames.Count) - 1;
					inputBox.Text = indexNames[historyIndex];
					inputBox.SelectionStart = inputBox.Text.Length;
				}
			} else if(e.KeyCode == Keys.Down) {
				if(historyIndex < indexNames.Count - 1) {
					historyIndex++;
					inputBox.Text = indexNames[historyIndex];
					inputBox.SelectionStart = inputBox.Text.Length;
				} else {
					historyIndex = indexNames.Count;
					inputBox.Text = StringTable.GetString31();
				}
			}
		}

		/// <summary>A file dragged over the chat accepts the copy.</summary>
		void OnDragEnter(object sender, DragEventArgs e) {
			// Only file drops get the Copy effect; anything else gets None, so it cannot be
			// dropped.
			e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
		}
		/// <summary>A file dropped on the chat opens the upload dialog for it.</summary>
		void OnFileDrop(object sender, DragEventArgs e) {
			// Only the first dropped file is used, and the dialog is disposed after it closes.
			if(!(e.Data.GetData(DataFormats.FileDrop) is string[] files) || files.Length == 0) return;
			using(var upload = new Dialogs.UploadForm(files[0])) {
				upload.ShowDialog(this);
			}
		}

		/// <summary>
		/// The chat input starts focused, with its history browsing starting from an empty line.
		/// </summary>
		private void InitializeInput() {
			// The index starts at Count, so the first Up shows the newest line.
			historyIndex = indexNames.Count;
			ActiveControl = inputBox;
		}

		/// <summary>
		/// The function keys F1 to F8 and the Ctrl shortcuts work in the whole window, whichever
		/// control has the focus.
		/// </summary>
		private void OnShortcutKeyDown(object sender, KeyEventArgs e) {
			// A Ctrl combination, but not the Ctrl key pressed alone, or any key from F1 to F8,
			// goes to HandleFunctionKey.
			if((e.Control && e.KeyCode != Keys.ControlKey) || (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F8)) {
				HandleFunctionKey(e.KeyData);
			}
		}

		// Board position and input state. HoverX/HoverY are the map tile at the view's top-left.
		public uint HoverX;
		public uint HoverY;
		public bool HoverXDisabled;
		public bool HoverYDisabled;
		public bool HoverXLocked;
		public bool HoverYLocked;
		public int ScrollX;
		public int ScrollY;
		private int boardMouseX;
		private int boardMouseY;
		private int hoverTileX;
		private int hoverTileY;
		private bool isMouseOverBoard;
		/// <summary>
		/// Handle of the object picked by the hover hit test; 0 means none.
		/// </summary>
		private long SelectedObjectHandle;
		private long hoveredObjectId;
		private long contextTargetId;
		/// <summary>
		/// Non-zero while an object is being dragged: set on mouse down and cleared on mouse up.
		/// </summary>
		private long draggedHandle;
		/// <summary>
		/// Mouse position relative to the dragged object's drawn top-left when the drag began, so
		/// the object doesn't jump to the cursor.
		/// </summary>
		private int dragOffsetX;
		private int dragOffsetY;
		/// <summary>
		/// The dragged object's OX/OY before the drag, put back when the drop tile is taken.
		/// </summary>
		private int dragStartX;
		private int dragStartY;
		private bool dropOnSelf;
		private bool rightClickPending;
		private int interactionMode;
		private bool shiftHeld;
		private bool showCoordinates;
		/// <summary>
		/// Last canvas size passed to ResizeToPictureBox.
		/// </summary>
		private int lastCanvasWidth;
		private int lastCanvasHeight;
		private bool isWidthCropped;
		private bool isHeightCropped;
		private ShimmerBar topToolbar;
		private ConversationView bottomToolbar;
		private int tickCounter;
		private int labelTimer;
		private int statusTimer;
		private bool layoutPending;
		/// <summary>
		/// Position in indexNames while browsing history; Count means the empty new line.
		/// </summary>
		private int historyIndex;
		private bool logBufferEnabled;
		public bool IsMuted;
		private bool forceIntegerScale;
		private bool showTileOverlay;
		private bool showObjectBounds;

		/// <summary>
		/// The player's own tile, which the map form, the chat range and the walk requests measure
		/// from.
		/// </summary>
		public uint CursorTileX => GameObjectMap().TryGetValue(playerId, out var player) ? (uint)Math.Max(0, player.OX) : 0u;
		public uint CursorTileY => GameObjectMap().TryGetValue(playerId, out var player) ? (uint)Math.Max(0, player.OY) : 0u;

		/// <summary>
		/// Mouse move over the board. ScalePoint maps the mouse to board space, and frameRate,
		/// boardOffsetY and the canvas's −64/−32 margin are subtracted to get board pixels. Without
		/// a drag, three passes over GameObjectMap() pick the hovered object of each kind.
		/// </summary>
		void OnBoardMouseHover(object sender, MouseEventArgs e) {
			isMouseOverBoard = true; MarkRedrawPending();
			var point = ScalePoint(e.X, e.Y);
			var scaledX = point.Item1;
			var scaledY = point.Item2;
			lastClickX = e.X;
			lastClickY = e.Y;
			boardMouseX = scaledX - frameRate - 64;
			boardMouseY = scaledY - boardOffsetY - 32;
			hoverTileX = scaledX / 64;
			hoverTileY = scaledY / 32;
			try {
				if(draggedHandle == 0) {
					SelectedObjectHandle = 0;
					int bestCharacterY = int.MaxValue;
					foreach(var entry in GameObjectMap()) {
						if(GameObjectMap()[entry.Key].type == StringTable.GetString289() || GameObjectMap()[entry.Key].type == StringTable.GetString69()) {
							// Hit box: x must lie between DX*64 + PX − 86 and DX*64 + PX − 42,
							// plus 32 when hX is set. Example: DX 5, PX 0 and hX false give 234 <
							// x < 278. Among hits the smallest OY wins, and a tie goes to the
							// later entry.
							if(boardMouseX > GameObjectMap()[entry.Key].DX * 64 - 86 + GameObjectMap()[entry.Key].PX + (GameObjectMap()[entry.Key].hX ? 32 : 0)) {
								if(boardMouseX < GameObjectMap()[entry.Key].DX * 64 + GameObjectMap()[entry.Key].PX + (GameObjectMap()[entry.Key].hX ? 32 : 0) - 42) {
									// In this first pass the mouse Y is taken 32 px higher than in
									// the other two passes, which shifts its vertical box.
									if(boardMouseY - 32 > GameObjectMap()[entry.Key].DY * 32 - 64 + GameObjectMap()[entry.Key].PY - GameObjectMap()[entry.Key].EY / 2 - 16) {
										if(boardMouseY - 32 < GameObjectMap()[entry.Key].DY * 32 + GameObjectMap()[entry.Key].PY - 48) {
											int objectY = GameObjectMap()[entry.Key].OY;
											if(objectY <= bestCharacterY) {
												SelectedObjectHandle = entry.Key;
												bestCharacterY = objectY;
											}
										}
									}
								}
							}
						}
					}
					hoveredCharacterHandle = 0;
					int bestAvatarY = int.MaxValue;
					foreach(var entry in GameObjectMap()) {
						if(GameObjectMap()[entry.Key].type == StringTable.GetString60() || GameObjectMap()[entry.Key].type == StringTable.GetString453()) {
							if(boardMouseX > GameObjectMap()[entry.Key].DX * 64 - 86 + GameObjectMap()[entry.Key].PX + (GameObjectMap()[entry.Key].hX ? 32 : 0)) {
								if(boardMouseX < GameObjectMap()[entry.Key].DX * 64 + GameObjectMap()[entry.Key].PX + (GameObjectMap()[entry.Key].hX ? 32 : 0) - 42) {
									if(boardMouseY > GameObjectMap()[entry.Key].DY * 32 - 64 + GameObjectMap()[entry.Key].PY - GameObjectMap()[entry.Key].EY / 2 - 16) {
										if(boardMouseY < GameObjectMap()[entry.Key].DY * 32 + GameObjectMap()[entry.Key].PY - 48) {
											int objectY = GameObjectMap()[entry.Key].OY;
											if(objectY <= bestAvatarY) {
												hoveredCharacterHandle = entry.Key;
												bestAvatarY = objectY;
											}
										}
									}
								}
							}
						}
					}
					hoveredItemHandle = 0;
					int bestItemY = int.MaxValue;
					foreach(var entry in GameObjectMap()) {
						if(GameObjectMap()[entry.Key].type == StringTable.GetString68() && GameObjectMap()[entry.Key].itemFilename == StringTable.GetString67()) {
							if(boardMouseX > GameObjectMap()[entry.Key].DX * 64 - 86 + GameObjectMap()[entry.Key].PX + (GameObjectMap()[entry.Key].hX ? 32 : 0)) {
								if(boardMouseX < GameObjectMap()[entry.Key].DX * 64 + GameObjectMap()[entry.Key].PX + (GameObjectMap()[entry.Key].hX ? 32 : 0) - 42) {
									if(boardMouseY > GameObjectMap()[entry.Key].DY * 32 - 64 + GameObjectMap()[entry.Key].PY - GameObjectMap()[entry.Key].EY / 2 - 16) {
										if(boardMouseY < GameObjectMap()[entry.Key].DY * 32 + GameObjectMap()[entry.Key].PY - 48) {
											int objectY = GameObjectMap()[entry.Key].OY;
											if(objectY <= bestItemY) {
												hoveredItemHandle = entry.Key;
												bestItemY = objectY;
											}
										}
									}
								}
							}
						}
					}

				}
			} catch { }

			// During a drag the object is drawn at the mouse position: DX and DY become 1, and PX
			// and PY carry the pixel position minus the grab offset.
			if(draggedHandle != 0 && GameObjectMap().ContainsKey(draggedHandle)) {
				GameObjectMap()[draggedHandle].DX = 1;
				GameObjectMap()[draggedHandle].DY = 1;

				GameObjectMap()[draggedHandle].PX = boardMouseX - dragOffsetX;
				GameObjectMap()[draggedHandle].PY = boardMouseY - dragOffsetY;

				// SortY is set to 1000 here, and UpdateObjectOffset resets it to 0 on drop.
				if(GameObjectMap().ContainsKey(SelectedObjectHandle))
					GameObjectMap()[SelectedObjectHandle].SortY = 1000;
			}

			try {
				var cursor = Cursors.Default;
				if(draggedHandle == 0) {
					// Finds the tile under the mouse. Example: HoverX 0, HoverY 0 and board point
					// (100,50) give tileRow floor(34/32) + 2 = 3, tileColumn floor(84/32) = 2, and
					// gridX (4 + 2 − 1) >> 1 = 2.
					int tileRow = (int)(HoverY + Math.Floor((boardMouseY - 16) / 32d)) + 2;
					int tileColumn = (int)(Math.Floor((boardMouseX - 16) / 32d));

					int baseColumn = (int)HoverX + 2;
					int gridX = (baseColumn * 2 + tileColumn - 1) >> 1;

					// Bounds are checked before indexing. A non-zero TileGrid cell shows the hand
					// cursor, and the cursor is set only when it differs.
					if(gridX >= 0 && tileRow >= 0 && gridX < TileGrid.GetLength(0) && tileRow < TileGrid.GetLength(1) && TileGrid[gridX, tileRow] != 0) {
						cursor = Cursors.Hand;
					}
				}
				if(canvas.Cursor != cursor)
					canvas.Cursor = cursor;
			} catch { }
		}
		/// <summary>
		/// Marks ten specific characters as handled so they are not typed. Enter resets
		/// defaultColor to 255,255,255, checks the box against exact-match local commands, then
		/// adds the text to history and either runs a prefixed command or sends it as chat.
		/// </summary>
		void OnChatKeyPress(object sender, KeyPressEventArgs f) {
			bool suppressKey = false;
			if(f.KeyChar.ToString() == StringTable.GetString454()) {
				suppressKey = true;
			}
			if(f.KeyChar.ToString() == StringTable.GetString455()) {
				suppressKey = true;
			}
			if(f.KeyChar.ToString() == StringTable.GetString456()) {
				suppressKey = true;
			}
			if(f.KeyChar.ToString() == StringTable.GetString457()) {
				suppressKey = true;
			}
			if(f.KeyChar.ToString() == StringTable.GetString458()) {
				suppressKey = true;
			}
			if(f.KeyChar.ToString() == StringTable.GetString459()) {
				suppressKey = true;
			}
			if(f.KeyChar.ToString() == StringTable.GetString460()) {
				suppressKey = true;
			}
			if(f.KeyChar.ToString() == StringTable.GetString461()) {
				suppressKey = true;
			}
			if(f.KeyChar.ToString() == StringTable.GetString462()) {
				suppressKey = true;
			}
			if(f.KeyChar.ToString() == StringTable.GetString463()) {
				suppressKey = true;
			}
			if(f.KeyChar == '\r') {
				defaultColor[0] = 255;
				defaultColor[1] = 255;
				defaultColor[2] = 255;
				if(inputBox.Text != StringTable.GetString31()) {
					// This command both toggles IsMuted and writes the diagnostics.
					if(inputBox.Text == StringTable.GetString464()) {
						IsMuted = !IsMuted;
						LogDiagnostics();
					}

					// The commands in this block leave the text in the box, so the same text also
					// goes through the history and sending branches below.
					if(inputBox.Text == StringTable.GetString465()) {
						IsCaptureEnabled = !IsCaptureEnabled;
						AppendLine(StringTable.GetString466() + (IsCaptureEnabled ? StringTable.GetString468() : StringTable.GetString467()) + StringTable.GetString469());
					}

					if(inputBox.Text == StringTable.GetString470()) {
						forceIntegerScale = !forceIntegerScale;
						try {
							// The scale is dpiX/96: 144 dpi gives 1.5 and 192 gives 2.0.
							// renderScale is 1.0 under IsRegistryInstalled unless forced;
							// otherwise it is dpiScale when IsWholeScale accepts it, and 1.0 when
							// it doesn't.
							float dpiX = GetDpi(pendingHandle).Item1;
							float dpiScale = dpiX / 96f;
							float renderScale = (IsRegistryInstalled && !forceIntegerScale) ? 1.0f :
								 (IsWholeScale(dpiScale) ? dpiScale : 1.0f);
							string modeName = IsRegistryInstalled ? StringTable.GetString472() : StringTable.GetString471();
							string note = StringTable.GetString31();
							// The extra note is added only when forced under IsRegistryInstalled
							// with a result of 1.01 or less; if the DPI scale is above 1.01, the
							// note includes that scale.
							if(IsRegistryInstalled && forceIntegerScale && renderScale <= 1.01f && dpiScale > 1.01f)
								note = StringTable.GetString473() + dpiScale.ToString(StringTable.GetString401()) + StringTable.GetString474();
							else if(IsRegistryInstalled && forceIntegerScale && renderScale <= 1.01f)
								note = StringTable.GetString475();
							AppendLine(
								StringTable.GetString476() + (forceIntegerScale ? StringTable.GetString202() : StringTable.GetString201()) + StringTable.GetString477() + modeName
								+ StringTable.GetString478() + dpiX.ToString(StringTable.GetString403())
								+ StringTable.GetString479() + renderScale.ToString(StringTable.GetString401()) + note + StringTable.GetString480()
							);
						} catch {
							// If the DPI lookup throws, a shorter message without the numbers is
							// written.
							AppendLine(StringTable.GetString476() + (forceIntegerScale ? StringTable.GetString482() : StringTable.GetString481()) + StringTable.GetString483());
						}
						// The current canvas size is submitted again after the toggle.
						try { SetPendingSize(canvas.Width, canvas.Height); } catch { }
					}

					if(inputBox.Text == StringTable.GetString484()) {
						showTileOverlay = !showTileOverlay;
						MarkRedrawPending();
						AppendLine(StringTable.GetString485() + (showTileOverlay ? StringTable.GetString487() : StringTable.GetString486()));
					}

					if(inputBox.Text == StringTable.GetString488()) {
						showObjectBounds = !showObjectBounds;
						MarkRedrawPending();
						AppendLine(StringTable.GetString489() + (showObjectBounds ? StringTable.GetString491() : StringTable.GetString490()));
					}

					if(inputBox.Text == StringTable.GetString492()) {
						// The counters are reset on every toggle, whether timing is switched on or
						// off.
						TimingEnabled = !TimingEnabled;
						timingStartTick = Environment.TickCount64;
						timingFrameCount = 0;
						timingTotalMs = 0;
						timingMaxMs = 0;
						timingSampleCount = 0;
						timingRenderMs = 0;
						timingPresentMs = 0;
						timingSlowFrames = 0;
						AppendLine(StringTable.GetString493() + (TimingEnabled ? StringTable.GetString494() : StringTable.GetString201()));
					}

					if(inputBox.Text == StringTable.GetString495()) {
						// Writes one line per cell, so a 100×100 grid adds 10,000 lines.
						for(int x = 0; x < TileGrid.GetLength(0); x++) {
							for(int y = 0; y < TileGrid.GetLength(1); y++) {
								AppendLine(x.ToString() + StringTable.GetString265() + y.ToString() + StringTable.GetString265() + TileGrid[x, y].ToString() + StringTable.GetString265());
							}
						}
					}
				}

				if(inputBox.Text != StringTable.GetString31()) {
					// The key is the current Count, so the keys run 0 to Count − 1 as the history
					// browsing expects. The history has no size limit.
					indexNames.Add(indexNames.Count, inputBox.Text);
					historyIndex = indexNames.Count;

					if (inputBox.Text.StartsWith(StringTable.GetString496()))
					{
						// 창 투명도 (20~100)
						try
						{
							// Example: a second word of 10 is clamped to 20 and gives an Opacity
							// of 0.2. A non-numeric or missing second word leaves the opacity
							// unchanged, and the box is cleared either way.
							string[] parts = inputBox.Text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
							if(parts.Length >= 2 && int.TryParse(parts[1], out int pct))
							{
								pct = Math.Clamp(pct, 20, 100);
								Opacity = pct / 100.0;
							}
						}
						catch { }
						inputBox.Text = StringTable.GetString31();
					}
					else if (inputBox.Text.StartsWith(StringTable.GetString497()))
					{
						// Whatever follows the first three characters, trimmed, is passed on; an
						// empty rest passes null.
						string mode = inputBox.Text.Length > 3 ? inputBox.Text.Substring(3).Trim() : StringTable.GetString31();
						ToggleOverlay(string.IsNullOrWhiteSpace(mode) ? null : mode);
						inputBox.Text = StringTable.GetString31();
					}
					else if (inputBox.Text.StartsWith(StringTable.GetString80()) && GetChatLogForm().TryRunCommand(inputBox.Text))
					{
						inputBox.Text = StringTable.GetString31();
					}
					else
					{
						Dictionary<string, string> message = new Dictionary<string, string>() {
							{ StringTable.GetString426(), StringTable.GetString498() },
							{ StringTable.GetString499(), inputBox.Text }
						};
						ValidateAsync(DictionaryEncoder.Encode(message));
						// After the first chat line sent while layoutPending is set, the pending
						// layout is applied once and layoutName is cleared.
						if(layoutPending) {
							layoutPending = false;
							layoutName = StringTable.GetString31();
							GameActions.ApplyLayout();
						}
						inputBox.Text = StringTable.GetString31();
					}
				}
				// Every Enter is marked handled, so the TextBox does not process the Enter
				// character itself.
				f.Handled = true;
			}
			if(suppressKey) {
				try {
					f.Handled = true;
				}
				catch(Exception) {
				}
			}
		}
		void OnIdleEmpty(object e, EventArgs d) {
		}
		void OnPaintPlaceholders(object e, PaintEventArgs f) {
		}
		void OnClosedEmpty(object e, EventArgs d) {
		}
		void OnGameTick(object e, EventArgs d) {
			// Each tick records its start time and asks for a redraw. Every 30th tick reports
			// MapName and playerId to ProgressService.
			FrameStartTick = Environment.TickCount64;
			MarkRedrawPending();
			tickCounter++;
			if(tickCounter >= 30) {
				tickCounter = 0;
				ProgressService.Report(MapName, playerId);
			}
			labelTimer--;
			// The timers keep counting down below zero, and the label and status are cleared on
			// each tick once they are negative.
			if(labelTimer < 0)
				LabelText = StringTable.GetString31();
			statusTimer--;
			if(statusTimer < 0)
				statusLabel.Visible = false;
			foreach(var entry in GameObjectMap()) {
				var obj = entry.Value;
				if(obj.type == StringTable.GetString60() || obj.type == StringTable.GetString69()) {
					// Example: a ChatTime of 3 goes 3 → 2 → 1, and the chat is cleared on the tick
					// that finds 1. The typing text follows the same rule.
					if(obj.ChatTime <= 1) {
						obj.Chat = StringTable.GetString31();
						obj.ChatImage = null;
					} else {
						obj.ChatTime -= 1;
					}
					if(obj.TypingTime <= 1) {
						obj.TypingText = null;
						obj.TypingTime = 0;
					} else {
						obj.TypingTime -= 1;
					}
				}
			}
		}
		/// <summary>
		/// Returns floor(a/t) for a positive t. Non-negative a truncates, and negative a rounds
		/// away from zero: CeilDivide(−1, 32) = −1 and CeilDivide(33, 32) = 1.
		/// </summary>
		static int CeilDivide(int a, int t) {
			if(a < 0)
				return -((-a + t - 1) / t);
			return a / t;
		}
		void OnBoardMouseDown(object sender, MouseEventArgs b) {
			// Right-clicking in interactionMode 2 only sets rightClickPending, which mouse up
			// clears.
			isMouseOverBoard = false; MarkRedrawPending();
			if(b.Button == MouseButtons.Right && interactionMode == 2) {
				rightClickPending = true;
			}
			try {
				// A drag starts only with no drag active, no Alt key, the player present in the
				// map, and both its SX and SY at 0.
				if(draggedHandle == 0
				   && (ModifierKeys & Keys.Alt) == 0
				   && GameObjectMap().ContainsKey(playerId)
				   && GameObjectMap()[playerId].SX == 0 && GameObjectMap()[playerId].SY == 0)
				{
					if(GameObjectMap().ContainsKey(SelectedObjectHandle))
					{
						var selected = GameObjectMap()[SelectedObjectHandle];
						// An object of this type that is not the player's own cannot be dragged.
						if(selected.type == StringTable.GetString69() && selected.handle != playerId) return;
					}
					// SelectedObjectHandle comes from the last hover hit test, so a value of 0
					// here means no drag starts.
					draggedHandle = SelectedObjectHandle;
					dragOffsetX = 0;
					dragOffsetY = 0;
					if(draggedHandle != 0 && GameObjectMap().ContainsKey(draggedHandle))
					{
						var g = GameObjectMap()[draggedHandle];
						dragStartX = g.OX;
						dragStartY = g.OY;
						var point = ScalePoint(b.X, b.Y);
						var scaledX = point.Item1;
						var scaledY = point.Item2;
						var boardX = scaledX - frameRate - 64;
						var boardY = scaledY - boardOffsetY - 32;

						// Example: DX 3 and PX 0 draw the object from x = 128, so a board x of 150
						// gives a grab offset of 22.
						dragOffsetX = boardX - (g.DX * 64 + g.PX - 64);
						dragOffsetY = boardY - (g.DY * 32 + g.PY - 32);
					}
				}
			} catch { }
		}

		void OnBoardMouseUp(object sender, MouseEventArgs f) {
			MarkRedrawPending();

			if(rightClickPending) {
				rightClickPending = false;
			}

			if(draggedHandle != 0) {
				var point = ScalePoint(f.X, f.Y);
				var scaledX = point.Item1;
				var scaledY = point.Item2;

				// Board position of the dragged object's top-left. Example with HoverX and HoverY
				// at 0: dropX 100 gives targetX floor(116/32) + 2 = 5, which is odd, so targetY
				// becomes floor(40/32) + 1 = 2 for a dropY of 40.
				int dropX = scaledX - 64 - frameRate - dragOffsetX;
				int dropY = scaledY - 32 - boardOffsetY - dragOffsetY;
				int targetX = (int)HoverX * 2 + CeilDivide(dropX + 16, 32) + 2;
				int targetY = (int)HoverY + CeilDivide(dropY + 16, 32) + 1;
				if(targetX % 2 == 1)
					targetY = (int)HoverY + CeilDivide(dropY, 32) + 1;
				dropOnSelf = false;
				bool isCharacter = GameObjectMap().ContainsKey(draggedHandle) && GameObjectMap()[draggedHandle].type == StringTable.GetString69();
				// If another object already sits on the target tile, the drag is cancelled: the
				// start tile is restored, the offsets are reset and the method returns. A dragged
				// object of this type ignores occupants of the other type.
				foreach(var entry in GameObjectMap()) {
					if(targetX == GameObjectMap()[entry.Key].OX && targetY == GameObjectMap()[entry.Key].OY) {
						if(entry.Key != draggedHandle) {
							if(isCharacter && GameObjectMap()[entry.Key].type == StringTable.GetString289())
								continue;
							if(GameObjectMap().ContainsKey(draggedHandle)) {
								GameObjectMap()[draggedHandle].OX = dragStartX;
								GameObjectMap()[draggedHandle].OY = dragStartY;
							}
							this.UpdateObjectOffset(draggedHandle);
							draggedHandle = 0;
							return;
						}
						// Reached only when the dragged object's own OX/OY is the target.
						dropOnSelf = true;
					}
				}

				try {
					// No move is sent when targetY is 1. Otherwise the handle and target tile are
					// sent, and locally only the offsets are reset while OX/OY stay unchanged.
					if(targetY != 1) {
						Dictionary<string, string> c = new Dictionary<string, string>() {
							{ StringTable.GetString426(), StringTable.GetString500() },
							{ StringTable.GetString428(), draggedHandle + "" ?? StringTable.GetString31() },
							{ StringTable.GetString435(), targetX + "" ?? StringTable.GetString31() },
							{ StringTable.GetString436(), targetY + "" ?? StringTable.GetString31() }
						};
						ValidateAsync(DictionaryEncoder.Encode(c));
					}
				} catch {
				}
				this.UpdateObjectOffset(draggedHandle);
			}
			draggedHandle = 0;
		}

		/// <summary>
		/// Odd columns are drawn half a tile right and down (32,16), and even columns at (0,0).
		/// Example: OX 5 gives (32,16). A negative odd OX gives −1 from % in C#, so it takes the
		/// even branch.
		/// </summary>
		internal void UpdateObjectOffset(long bh) {
			if(!GameObjectMap().ContainsKey(bh))
				return;
			var g = GameObjectMap()[bh];
			if(g.OX % 2 == 1) {
				g.PX = 32;
				g.PY = 16;
			} else {
				g.PX = 0;
				g.PY = 0;
			}
			g.SortY = 0;
		}
		void OnMouseWheelZoom(object e, MouseEventArgs f) {
			if((ModifierKeys & Keys.Alt) != 0) {
				// Each wheel notch changes fadeAmount by 0.025, kept between 1.0 and 2.5. Setting
				// Handled keeps the wheel from being passed on.
				float step = f.Delta > 0 ? 0.025f : -0.025f;
				fadeAmount = Math.Clamp(fadeAmount + step, 1.0f, 2.5f);
				MarkRedrawPending();
				((HandledMouseEventArgs)f).Handled = true;
			}
		}

		void OnFunctionKeyDown(object e, KeyEventArgs f) {
			// F1 to F8 go through the window's key handler (OnShortcutKeyDown, HandleFunctionKey),
			// which runs whichever control has the focus.
			// The message is chosen from the state before the toggle.
			if(f.Control && f.KeyCode == Keys.D1) {
				if(!showCoordinates)
					this.WriteText(StringTable.GetString501(), LegacyColor.Cyan, true);
				if(showCoordinates)
					this.WriteText(StringTable.GetString502(), LegacyColor.Cyan, true);
				showCoordinates = !showCoordinates;
			}

			// shiftHeld is set on any key down while Shift is held, and nothing here resets it.
			if((ModifierKeys & Keys.Shift) == Keys.Shift) {
				shiftHeld = true;
			}
		}
		
		/// <summary>
		/// C→S JSON 응답 전송 헬퍼
		/// </summary>
		public void SendUserEvent(int type, string response)
		{
			// The same StringTable entry names the message kind and keys the number, and the
			// response goes in a third field.
			Dictionary<string, string> data = new Dictionary<string, string>
			{
				{ StringTable.GetString426(), StringTable.GetString337() },
				{ StringTable.GetString337(), type.ToString() },
				{ StringTable.GetString503(), response }
			};
			ValidateAsync(DictionaryEncoder.Encode(data));
		}
    }
}
