using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Strings;
using Overlay;
using Xunit;
using static Quavarex.Tests.TestUi;

namespace Quavarex.Tests
{
    /// <summary>
    /// The main window's own jobs, reached as a user reaches them: its toolbar and board menu
    /// buttons, its keys, the tray icon and the unread badge, the chat input's commands, the board's
    /// mouse and what is dropped on the window.
    /// </summary>
    [Collection("Program")]
    public sealed class MainWindowTests : IDisposable
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly ProgramFixture program;

        public MainWindowTests(ProgramFixture program) => this.program = program;

        public void Dispose() => program.AssertNoUiErrors();

        private OverlayForm Form => program.Form;

        /// <summary>A field of the main window (its controls and state are private).</summary>
        private T Get<T>(string name) => (T)typeof(OverlayForm).GetField(name, Members).GetValue(Form);

        /// <summary>A mouse button pressed and let go on a control.</summary>
        private void Press(Control control, MouseButtons button)
        {
            program.OnUi(() =>
            {
                Raise(control, "OnMouseDown", new MouseEventArgs(button, 1, 5, 5, 0));
                Raise(control, "OnMouseUp", new MouseEventArgs(button, 1, 5, 5, 0));
            });
        }

        private static void Hide(Form form)
        {
            if (form.Visible) form.Hide();
        }

        /// <summary>
        /// A key pressed while a control of the main window has the focus, in the order WinForms
        /// handles it: the command keys first (ProcessCmdKey, which goes up to the window), then the
        /// window's KeyDown (KeyPreview), then the control's own KeyDown unless already handled.
        /// </summary>
        private void PressKey(Func<Control> focused, Keys keyData)
        {
            program.OnUi(() =>
            {
                Control control = focused();
                Message message = Message.Create(control.Handle, 0x100, (IntPtr)(int)(keyData & Keys.KeyCode), IntPtr.Zero);
                object[] args = { message, keyData };
                if ((bool)typeof(Control).GetMethod("ProcessCmdKey", Members).Invoke(control, args))
                    return;
                var e = new KeyEventArgs(keyData);
                Raise(Form, "OnKeyDown", e);
                if (!e.Handled)
                    Raise(control, "OnKeyDown", e);
            });
        }

        /// <summary>A line typed into the chat input and sent with Enter.</summary>
        private void Type(string text)
        {
            program.OnUi(() =>
            {
                Form.inputBox.Text = text;
                Raise(Form.inputBox, "OnKeyPress", new KeyPressEventArgs('\r'));
            });
        }

        private IconButton ToolButton(int number)
        {
            object toolbar = Get<object>("topToolbar");
            return program.OnUi(() => (IconButton)toolbar.GetType().GetProperty("ToolButton" + number).GetValue(toolbar));
        }

        /// <summary>
        /// Puts the given objects, the player's among them, on a map, as the server does when the
        /// player enters one, and waits until the window has them (and no others).
        /// </summary>
        private void EnterMap(long player, params object[] objects)
        {
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.EnterMapType(), StringTable.GetNameKey(), "board",
                StringTable.GetString428(), player, StringTable.ListKey(), objects));
            program.WaitFor(() => objects.Length == OverlayForm.GameObjectMap().Count
                && OverlayForm.GameObjectMap().ContainsKey(player) && Form.playerId == player);
        }

        /// <summary>
        /// The canvas point under which the board's mouse code finds the board point (x, y): the
        /// inverse of ScalePoint and of the camera offset, read from the window as it stands.
        /// </summary>
        private Point CanvasPoint(int boardX, int boardY)
        {
            return program.OnUi(() =>
            {
                float offsetX = Get<float>("OffsetX"), offsetY = Get<float>("OffsetY"), zoom = Get<float>("alpha");
                float scaleX = Get<float>("scaleX"), scaleY = Get<float>("scaleY");
                int shiftX = Get<int>("frameRate"), shiftY = Get<int>("pixelOffsetY");
                return new Point((int)Math.Round((boardX + 64 + shiftX - scaleX) * zoom + offsetX), (int)Math.Round((boardY + 32 + shiftY - scaleY) * zoom + offsetY));
            });
        }

        /// <summary>The mouse moved over the board at the given board point (the hover picking).</summary>
        private Point Hover(int boardX, int boardY)
        {
            Point point = CanvasPoint(boardX, boardY);
            program.OnUi(() => Raise(Form.canvas, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, point.X, point.Y, 0)));
            return point;
        }

        /// <summary>
        /// The mouse moved over an object where the frame loop has placed it (DX, DY: its cell in
        /// the view), at the height of an avatar's hit box, or lower by the given pixels.
        /// </summary>
        private Point HoverOn(long id, int lower = 0)
        {
            GameObject target = Placed(id);
            return Hover(target.DX * 64 - 64, target.DY * 32 - 64 + lower);
        }

        /// <summary>
        /// The object once the frame loop has placed it in the view, and the view has stayed where it
        /// is for a few checks (the frame loop runs on its own thread and moves the view after a map
        /// change).
        /// </summary>
        private GameObject Placed(long id)
        {
            GameObject target = null;
            var view = new Point(-1, -1);
            int still = 0;
            program.WaitFor(() =>
            {
                bool placed = OverlayForm.GameObjectMap().TryGetValue(id, out target)
                    && target.DX == target.OX - (int)Form.HoverX && target.DY == target.OY - (int)Form.HoverY;
                var now = new Point((int)Form.HoverX, (int)Form.HoverY);
                still = placed && now == view ? still + 1 : 0;
                view = now;
                return still >= 4;
            });
            return target;
        }

        private void BoardClick(Point point, MouseButtons button)
        {
            // The board ignores a click within 100 ms of the last one.
            System.Threading.Thread.Sleep(150);
            program.OnUi(() => Raise(Form.canvas, "OnClick", new MouseEventArgs(button, 1, point.X, point.Y, 0)));
        }

        // ---- The toolbar (the visible one, at the bottom of the window) ----

        [Fact]
        public void CardAndStatusButtonsToggleTheirWindows()
        {
            // Btn_Card (3): the shop, enhance and card-exchange window. Btn_Info (4): the status
            // window, whose refresh timer stopped at its first tick when the program started (the
            // money format, entry 71: README), so showing it again throws nothing more.
            foreach (var (button, window) in new (int, Func<Form>)[] { (3, OverlayForm.GetOverlayPanel), (4, OverlayForm.GetOptionsPanel) })
            {
                Form form = program.OnUi(window);
                program.OnUi(() => Hide(form));
                program.ClickToolbar(button);
                program.WaitFor(() => form.Visible);
                program.ClickToolbar(button);
                program.WaitFor(() => !form.Visible);
            }
        }

        [Fact]
        public void IndicatorButtonShowsTheStatusWhenPressedAndTheOptionsOnARightClick()
        {
            // Button 12 answers the mouse, not Click: a press toggles the status window, and the
            // right button let go opens the options.
            Form status = program.OnUi(OverlayForm.GetOptionsPanel);
            program.OnUi(() => Hide(status));
            IconButton indicator = ToolButton(12);
            Press(indicator, MouseButtons.Left);
            program.WaitFor(() => status.Visible);
            Press(indicator, MouseButtons.Right);
            App.Common.SettingsForm options = program.WaitForForm<App.Common.SettingsForm>();
            Assert.False(program.OnUi(() => status.Visible));
            program.OnUi(() => options.Close());
        }

        [Fact]
        public void JobAndFriendButtonsAskTheServerForTheirEmptyLists()
        {
            // The server's job list (sent silently: the job menu stays shut) and friend list are empty.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.JobListType(), StringTable.GetString1965(), new object[0], StringTable.FlagKey(), true));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.PhrasesType(), StringTable.GetPhrasesKey(), new object[0]));
            program.WaitFor(() => OverlayForm.UserJobLists.Count == 0 && !OverlayForm.GetItemLogForm().HasItems);
            program.OnUi(() => { Hide(OverlayForm.GetAchievementForm()); Hide(OverlayForm.GetItemLogForm()); });
            program.ClearReceived();
            program.ClickToolbar(2);    // Btn_Work: the job menu
            program.Receive(Pair(StringTable.GetString426(), StringTable.JobListRequestType()));
            program.WaitFor(() => OverlayForm.GetAchievementForm().Visible);
            program.ClickToolbar(5);    // Btn_friends: the friend list
            program.Receive(Pair(StringTable.GetString426(), StringTable.ProfileDataRequestType()));
            program.WaitFor(() => OverlayForm.GetItemLogForm().Visible);
            program.OnUi(() => { Hide(OverlayForm.GetAchievementForm()); Hide(OverlayForm.GetItemLogForm()); });
        }

        [Fact]
        public void MapButtonShowsTheMapOfAKnownScreen()
        {
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.ScreenResetType(), StringTable.GetProfileKey(), StringTable.lls()));
            program.WaitFor(() => Form.CurrentProfile == StringTable.lls());
            program.OnUi(() => Hide(OverlayForm.GetMonsterForm()));
            program.ClickToolbar(8);    // Btn_Map
            program.WaitFor(() => OverlayForm.GetMonsterForm().Visible);
            program.ClickToolbar(8);
            program.WaitFor(() => !OverlayForm.GetMonsterForm().Visible);
        }

        [Fact]
        public void BoardMenuReportsOrRatesTheItemUnderTheMouse()
        {
            // A right click on an item object opens the board's menu for it; its items send the
            // report and the feedback for that object, the last one closes the menu.
            EnterMap(31, new { no = 31L, handle = 31L, type = StringTable.GetString69(), OX = 2, OY = 2 },
                new { no = 32L, handle = 32L, type = StringTable.GetString68(), itemFilename = StringTable.GetString67(), OX = 6, OY = 9 });
            ContextMenuStrip menu = Get<ContextMenuStrip>("trayMenu");
            foreach (var (item, type) in new[] { ("contextMenuFirstItem", StringTable.ReportObjectType()), ("contextMenuSecondItem", StringTable.ObjectFeedbackType()) })
            {
                BoardClick(HoverOn(32), MouseButtons.Right);
                program.WaitFor(() => menu.Visible);
                program.ClearReceived();
                ToolStripMenuItem menuItem = Get<ToolStripMenuItem>(item);
                program.OnUi(() => menuItem.PerformClick());
                program.Receive(Pair(StringTable.GetString426(), type), Pair(StringTable.GetString428(), "32"));
            }
            BoardClick(HoverOn(32), MouseButtons.Right);
            program.WaitFor(() => menu.Visible);
            ToolStripMenuItem last = Get<ToolStripMenuItem>("contextMenuThirdItem");
            program.OnUi(() => last.PerformClick());
            program.WaitFor(() => !menu.Visible);
        }

        // ---- Keys ----

        [Fact]
        public void FunctionKeysToggleTheirWindowsWhicheverControlHasTheFocus()
        {
            Form inventory = program.OnUi(OverlayForm.GetSettingsForm);
            program.OnUi(() => Hide(inventory));
            PressKey(() => Form.chatLog, Keys.F1);
            program.WaitFor(() => inventory.Visible);
            // In the chat input the key toggles the window once, not once per handler.
            PressKey(() => Form.inputBox, Keys.F1);
            program.WaitFor(() => !inventory.Visible);

            Form mail = program.OnUi(OverlayForm.GetMailForm);
            program.OnUi(() => Hide(mail));
            PressKey(() => Form.inputBox, Keys.F8);
            program.WaitFor(() => mail.Visible);
            PressKey(() => Form.chatLog, Keys.F8);
            program.WaitFor(() => !mail.Visible);
        }

        [Fact]
        public void CtrlKeysSendTheirEvents()
        {
            // (Ctrl+Shift+F, the chat-log search, is run in AppTests.ChatLogSearchScansTheLogFolderForTheWord.)
            program.ClearReceived();
            PressKey(() => Form.inputBox, Keys.Control | Keys.Q);
            program.Receive(Pair(StringTable.GetString426(), StringTable.GetString337()), Pair(StringTable.GetString337(), "62"));
            PressKey(() => Form.chatLog, Keys.Control | Keys.T);
            program.Receive(Pair(StringTable.GetString426(), StringTable.GetString337()), Pair(StringTable.GetString337(), "102"));
        }

        // ---- Tray icon, balloon notice and unread badge ----

        private void ReceiveDirectMessage(string text)
        {
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.RecordEntryType(), StringTable.GetString1874(), "friend",
                StringTable.GetString255(), text, StringTable.GetString909(), 5));
        }

        [Fact]
        public void DirectMessageRaisesTheUnreadBadgeAndOpeningTheMailClearsIt()
        {
            Form mail = program.OnUi(OverlayForm.GetMailForm);
            program.OnUi(() => Hide(mail));
            IconButton mailButton = ToolButton(6);
            int before = program.OnUi(() => mailButton.BadgeCount);
            ReceiveDirectMessage("one");
            program.WaitFor(() => mailButton.BadgeCount > before);
            int one = program.OnUi(() => mailButton.BadgeCount);
            ReceiveDirectMessage("two");
            program.WaitFor(() => mailButton.BadgeCount > one);

            program.OnUi(() => mailButton.TriggerClick());
            program.WaitFor(() => mail.Visible && mailButton.BadgeCount == 0);
            program.OnUi(() => Hide(mail));
        }

        [Fact]
        public void TrayIconClickRestoresTheWindowWithTheMail()
        {
            Form mail = program.OnUi(OverlayForm.GetMailForm);
            program.OnUi(() => Hide(mail));
            IconButton mailButton = ToolButton(6);
            ReceiveDirectMessage("while away");
            program.WaitFor(() => mailButton.BadgeCount > 0);
            // (Under Xvfb, with no window manager, a minimised window still reads as Normal.)
            program.OnUi(() => Form.WindowState = FormWindowState.Minimized);

            // The shell reports a click on the tray icon to the icon's window.
            object tray = Get<object>("trayNotifier");
            Assert.NotNull(tray);
            program.OnUi(() =>
            {
                var args = new object[] { Message.Create(((NativeWindow)tray).Handle, 32769, IntPtr.Zero, (IntPtr)1024) };
                tray.GetType().GetMethod("WndProc", Members).Invoke(tray, args);
            });
            program.WaitFor(() => mail.Visible && mailButton.BadgeCount == 0 && Form.WindowState == FormWindowState.Normal);
            program.OnUi(() => Hide(mail));
        }

        [Fact]
        public void WithTheMuteOptionTheMusicIsSilentWhileAnotherApplicationIsActive()
        {
            // The settings file turns the sound and its mute option on (this edition's extra options
            // leave both out); saving the options window applies the file.
            void SaveOptions(string onOrOff)
            {
                foreach (string key in new[] { StringTable.GetString357(), StringTable.GetString351() })
                    OverlayForm.WritePrivateProfileString(OverlayForm.ResolveConfigDirectory(), key, onOrOff, Application.StartupPath + StringTable.GetString330());
                program.ClickToolbar(10);
                var options = program.WaitForForm<App.Common.SettingsForm>();
                program.OnUi(() => Field<Button>(options, "save_button").PerformClick());
                program.WaitFor(() => options.IsDisposed);
            }
            SaveOptions(StringTable.GetString159());
            Assert.True(OverlayForm.AudioEnabled && OverlayForm.AudioMuteOption);

            // Windows tells the window when another application becomes active (WM_ACTIVATEAPP, 28) and
            // when it is back: the music's volume goes to 0, then back to what it was.
            void ActivateApp(bool active) => program.OnUi(() => typeof(Control).GetMethod("WndProc", Members)
                .Invoke(Form, new object[] { Message.Create(Form.Handle, 28, (IntPtr)(active ? 1 : 0), IntPtr.Zero) }));
            float volume = program.OnUi(() => Form.AudioOutput.Volume);
            Assert.NotEqual(0f, volume);
            ActivateApp(false);
            Assert.Equal(0f, program.OnUi(() => Form.AudioOutput.Volume));
            ActivateApp(true);
            Assert.Equal(volume, program.OnUi(() => Form.AudioOutput.Volume));
            SaveOptions(StringTable.GetString158());
        }

        // ---- Chat input and its local commands ----

        // The "/" commands (the skill board's aliases) are run in
        // DialogsTests.SkillBoardRunsItsItemsAndTheirAliasesTypedInChat.

        [Fact]
        public void ExactCommandsSwitchTheBoardAidsAndSayItInTheChatLog()
        {
            var switches = new (string Command, string Field, string On)[]
            {
                (StringTable.GetString484(), "showTileOverlay", StringTable.GetString485() + StringTable.GetString487()),
                (StringTable.GetString488(), "showObjectBounds", StringTable.GetString489() + StringTable.GetString491()),
            };
            foreach (var (command, field, on) in switches)
            {
                bool before = Get<bool>(field);
                program.ClearReceived();
                Type(command);
                Assert.Equal(!before, Get<bool>(field));
                if (!before)
                    program.WaitFor(() => Form.chatLog.Text.Contains(on));
                // The line still goes out as a chat line.
                program.Receive(Pair(StringTable.GetString426(), StringTable.GetString498()), Pair(StringTable.GetString499(), command));
                Type(command);
                Assert.Equal(before, Get<bool>(field));
            }
        }

        [Fact]
        public void TimingCommandTimesTheFrameStagesWhichTheDebugCommandListsInTheChatLog()
        {
            // With timing on, the frame loop sums the time of each of its draw stages; the debug
            // command lists them in the chat log, each time in the stage-time format (entry 215,
            // which prints as its placeholder: README). The debug command is typed twice each time,
            // which switches the debug view on and off again.
            string cameraStage = StringTable.GetString628() + StringTable.StageTimeSeparator() + StringTable.GetString215();
            Type(StringTable.GetString492());
            try
            {
                program.WaitFor(() =>
                {
                    Type(StringTable.GetString464());
                    Type(StringTable.GetString464());
                    return Form.chatLog.Text.Contains(cameraStage);
                });
            }
            finally
            {
                Type(StringTable.GetString492());
            }
        }

        [Fact]
        public void OpacityCommandSetsTheWindowsOpacityWithinItsRange()
        {
            program.ClearReceived();
            Type(StringTable.GetString496() + " 50");
            Assert.Equal(0.5, program.OnUi(() => Form.Opacity), 2);
            Type(StringTable.GetString496() + " 5");
            Assert.Equal(0.2, program.OnUi(() => Form.Opacity), 2);
            Type(StringTable.GetString496() + " 100");
            Assert.Equal(1.0, program.OnUi(() => Form.Opacity), 2);
            Assert.Equal(StringTable.GetString31(), program.OnUi(() => Form.inputBox.Text));
        }

        [Fact]
        public void PopupCommandOpensTheCompactChatWhoseLinesGoToTheServer()
        {
            Type(StringTable.GetString497());
            PopupForm popup = program.WaitForForm<PopupForm>();
            program.ClearReceived();
            program.OnUi(() =>
            {
                TextBox input = popup.Controls.OfType<TextBox>().Single();
                input.Text = "from the popup";
                Raise(input, "OnKeyPress", new KeyPressEventArgs('\r'));
            });
            program.Receive(Pair(StringTable.GetString426(), StringTable.GetString498()), Pair(StringTable.GetString499(), "from the popup"));
            // Closing the popup hands the main window back (the popup is let go); the command
            // typed again then opens a new one instead of closing the old.
            program.OnUi(() => popup.Close());
            program.WaitFor(() => Get<object>("popup") == null && Form.WindowState == FormWindowState.Normal);
            Type(StringTable.GetString497());
            PopupForm second = program.WaitForForm<PopupForm>(f => f != popup);
            Type(StringTable.GetString497());
            program.WaitFor(() => second.IsDisposed && Get<object>("popup") == null);
        }

        // ---- The board's mouse ----

        [Fact]
        public void ClickOnAnAvatarSendsItsClickEventAndRightClickAsksForThePlayer()
        {
            EnterMap(41, new { no = 41L, handle = 41L, type = StringTable.GetString69(), OX = 2, OY = 2 },
                new { no = 42L, handle = 42L, type = StringTable.GetString60(), OX = 8, OY = 9, ClickEvent = 5, saleId = "d42" },
                new { no = 43L, handle = 43L, type = StringTable.GetString60(), OX = 12, OY = 9, level = 3 });
            program.ClearReceived();
            BoardClick(HoverOn(42), MouseButtons.Left);
            program.Receive(Pair("cmd", "ClickEvent"), Pair("opt", "5"), Pair("detId", "d42"));
            BoardClick(HoverOn(43), MouseButtons.Right);
            program.Receive(Pair("cmd", "wayPlayerInfo"), Pair("no", "43"));

            // An avatar that leaves while the mouse rests on it is not asked for.
            Point resting = HoverOn(43);
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.RemoveObjectType(), StringTable.GetString428(), 43, StringTable.DelayKey(), 0));
            program.WaitFor(() => !OverlayForm.GameObjectMap().ContainsKey(43));
            BoardClick(resting, MouseButtons.Right);

            // Moved by the server, the avatar is hit at its new cell once the frame loop has placed it there.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.GetString500(), StringTable.GetString428(), 42, StringTable.GetString435(), 4, StringTable.GetString436(), 6));
            program.WaitFor(() => OverlayForm.GameObjectMap()[42].OX == 4);
            program.ClearReceived();
            BoardClick(HoverOn(42), MouseButtons.Left);
            program.Receive(Pair("cmd", "ClickEvent"), Pair("opt", "5"), Pair("detId", "d42"));
        }

        [Fact]
        public void DraggingTheOwnCharacterSendsItsMove()
        {
            EnterMap(51, new { no = 51L, handle = 51L, type = StringTable.GetString69(), OX = 4, OY = 2 });
            // The character is picked 32 px lower than an avatar (its hit box), then carried two
            // tiles to the left: the move names the cell in half-tile columns, 2 * (4 - 2). (The view
            // follows the character while it is carried; near the map's corner it stays where it is.)
            Point start = HoverOn(51, 32);
            program.OnUi(() => Raise(Form.canvas, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, start.X, start.Y, 0)));
            Point end = new Point(start.X - 128, start.Y);
            program.OnUi(() => Raise(Form.canvas, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, end.X, end.Y, 0)));
            program.ClearReceived();
            program.OnUi(() => Raise(Form.canvas, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, end.X, end.Y, 0)));
            string move = program.Receive(Pair(StringTable.GetString426(), StringTable.GetString500()), Pair(StringTable.GetString428(), "51"));
            Assert.Contains(Pair(StringTable.GetString435(), "4"), move);
            Assert.Contains(Pair(StringTable.GetString436(), "2"), move);

            // The server may take the character away while it is carried: the mouse goes on moving.
            start = HoverOn(51, 32);
            program.OnUi(() => Raise(Form.canvas, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, start.X, start.Y, 0)));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.RemoveObjectType(), StringTable.GetString428(), 51, StringTable.DelayKey(), 0));
            program.WaitFor(() => !OverlayForm.GameObjectMap().ContainsKey(51));
            program.OnUi(() => Raise(Form.canvas, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, end.X, end.Y, 0)));
            program.OnUi(() => Raise(Form.canvas, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, end.X, end.Y, 0)));
        }

        [Fact]
        public void ClickOnTheGroundOfAScrolledMapWalksThePlayerThere()
        {
            // A 60x40 map whose every cell has ground (tile index 1), read from the data folder.
            string name = "walkmap";
            using (var map = new BinaryWriter(File.Create(StringTable.GetString45() + name)))
            {
                byte[] signature = System.Text.Encoding.ASCII.GetBytes(StringTable.GetString36());
                map.Write((byte)signature.Length);
                map.Write(signature);
                map.Write(60u);
                map.Write(40u);
                map.Write((byte)0);
                map.Write(0u);
                map.Write(0u);
                for (int cell = 0; cell < 60 * 40; cell++)
                    map.Write(new byte[] { 0x10, 0, 0, 0, 0, 0, 0, 0 });
            }
            try
            {
                // The player stands far from the map's corner, so the view follows it: the view
                // origin (HoverX, HoverY) moves with the camera.
                program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.EnterMapType(), StringTable.GetNameKey(), name,
                    StringTable.GetString428(), 61, StringTable.ListKey(), new[] { new { no = 61L, handle = 61L, type = StringTable.GetString69(), OX = 40, OY = 30 } }));
                program.WaitFor(() => Form.MapName == name && Form.HoverX > 0 && Form.HoverY > 0 && Get<System.Collections.IList>("effects").Count > 0);
                int column = 40 - (int)Form.HoverX, row = 30 - (int)Form.HoverY;
                Assert.InRange(column, 1, Form.ViewWidth - 1);
                Assert.InRange(row, 2, Form.ViewHeight - 1);

                // A click just right of the player, on the ground, walks one tile to the right.
                program.ClearReceived();
                BoardClick(Hover(column * 64 - 16, row * 32 - 48), MouseButtons.Left);
                program.Receive(Pair(StringTable.GetString426(), StringTable.WalkMessageType()), Pair(StringTable.WalkToXKey(), "41"), Pair(StringTable.WalkToYKey(), "30"),
                    Pair(StringTable.WalkFromXKey(), "40"), Pair(StringTable.WalkFromYKey(), "30"));
            }
            finally
            {
                File.Delete(StringTable.GetString45() + name);
            }
        }

        // ---- Drops on the window ----

        /// <summary>
        /// The left button let go over a control once a drag that started there has been taken in by
        /// Mono's X11 drag and drop: its loop runs and its own window has had the drag's entry (an X
        /// message that goes round the X server). The window system then posts the button's release,
        /// which the drag's loop takes to drop on the control under the mouse.
        /// </summary>
        private void ReleaseLeftButtonAfterTheDragStarted(Control control)
        {
            Assembly windowSystem = typeof(Control).Assembly;
            object dragAndDrop = windowSystem.GetType("System.Windows.Forms.XplatUIX11").GetField("Dnd", Members).GetValue(null);
            program.WaitFor(() => Field<bool>(dragAndDrop, "tracking") && Field<IntPtr>(dragAndDrop, "source") != IntPtr.Zero);
            Type message = windowSystem.GetType("System.Windows.Forms.Msg");
            MethodInfo post = windowSystem.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage", Members, null,
                new[] { typeof(IntPtr), message, typeof(IntPtr), typeof(IntPtr) }, null);
            program.OnUi(() => post.Invoke(null, new object[] { control.Handle, Enum.ToObject(message, 0x202), IntPtr.Zero, IntPtr.Zero }));
        }

        [Fact]
        public void DraggingAnItemFromTheInventoryOntoTheBoardPlacesIt()
        {
            // The server puts a lamp in slot 17 of the inventory; the user opens it (Btn_Item).
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.InventoryType(), StringTable.ListKey(), new[] { new { id = "i17", num = 17, name = "lamp", cnt = 1 } }));
            App.Common.InventoryForm inventory = program.OnUi(OverlayForm.GetSettingsForm);
            program.WaitFor(() => inventory.Candidates.FindSlot(17).Item?.id == "i17");
            program.OnUi(() => Hide(inventory));
            // The mouse is over a cell of the board when its button is let go; windows that other
            // jobs left open over that cell are put out of the way.
            Point target = CanvasPoint(5 * 64 - 32, 7 * 32 - 16);
            program.OnUi(() =>
            {
                Cursor.Position = Form.canvas.PointToScreen(target);
                foreach (Form other in Application.OpenForms.Cast<Form>().Where(f => f != Form && f.Visible && f.Bounds.Contains(Cursor.Position)).ToArray())
                    other.Hide();
            });
            program.ClickToolbar(1);
            program.WaitFor(() => inventory.Visible);
            try
            {
                // The lamp is pressed and moved in its slot, which starts the drag; Mono drops it
                // on the control under the mouse.
                PictureBox slot = program.OnUi(() => Field<PictureBox>(inventory.Candidates.FindSlot(17), "dragPictureBox"));
                program.ClearReceived();
                program.BeginOnUi(() =>
                {
                    Raise(slot, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                    Raise(slot, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 25, 25, 0));
                });
                ReleaseLeftButtonAfterTheDragStarted(slot);
                // The cell is counted from the view origin, in half-tile columns: the point is in
                // half-column 9 and row 7 of the view (an odd column takes its row unrounded).
                program.Receive(Pair(StringTable.GetString426(), StringTable.GetString610()), Pair(StringTable.GetString428(), "17"),
                    Pair(StringTable.GetString435(), (Form.HoverX * 2 + 11).ToString()), Pair(StringTable.GetString436(), (Form.HoverY + 7).ToString()));
            }
            finally
            {
                program.ClickToolbar(1);
                program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.InventoryType(), StringTable.ListKey(), new[] { new { num = 17 } }));
            }
        }

        // A file dropped on the chat opens its upload: Dialogs2Tests.DroppedFileOpensTheUploadWhichAsksTheServerForItsToken.
    }
}
