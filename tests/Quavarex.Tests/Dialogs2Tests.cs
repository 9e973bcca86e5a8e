using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using App.Strings;
using Dialogs;
using Overlay;
using Xunit;
using static Quavarex.Tests.TestUi;

namespace Quavarex.Tests
{
    /// <summary>
    /// The second half of the dialogs: the world map page, the stack move, the friend list, the
    /// resell box, the trade window, slot naming, the file upload, the web address setting and the
    /// web minigame host, each reached from the running program as a user or the server reaches it.
    /// </summary>
    [Collection("Program")]
    public sealed class Dialogs2Tests : IDisposable
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly ProgramFixture program;

        public Dialogs2Tests(ProgramFixture program) => this.program = program;

        public void Dispose() => program.AssertNoUiErrors();

        /// <summary>A JSON object of keys and values, for the lists inside a server message.</summary>
        private static Dictionary<string, object> Obj(params object[] keysAndValues)
        {
            var fields = new Dictionary<string, object>();
            for (int i = 0; i < keysAndValues.Length; i += 2)
                fields[(string)keysAndValues[i]] = keysAndValues[i + 1];
            return fields;
        }

        private static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, Members).Invoke(target, args);

        /// <summary>A key pressed in the main window (its ProcessCmdKey shortcuts).</summary>
        private void PressKey(Keys keys) => program.OnUi(() =>
            typeof(OverlayForm).GetMethod("ProcessCmdKey", Members).Invoke(program.Form, new object[] { new Message(), keys }));

        private static void WriteSetting(string key, string value) =>
            OverlayForm.WritePrivateProfileString(OverlayForm.ResolveConfigDirectory(), key, value, Application.StartupPath + StringTable.GetString330());

        [Fact]
        public void GameHostCarriesPageMessagesToTheServerAndServerMessagesToTheGameWindow()
        {
            // F9 opens the minigame lobby.
            program.ClearReceived();
            PressKey(Keys.F9);
            GameHostForm host = program.WaitForForm<GameHostForm>();
            program.WaitFor(() => GameHostForm.Instance == host);

            // Page to host to server: a forward command goes to the server as the page wrote it.
            string forward = ProgramFixture.Json(StringTable.TypeKey(), StringTable.ForwardCommandPrefix() + "ready", "seat", 2);
            program.OnUi(() => Call(host, "HandleBridgeMessage", forward));
            Assert.Equal(forward, program.Receive(StringTable.ForwardCommandPrefix() + "ready"));

            // Server to host: an open-page command opens the game window on the page, match cancelled.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.HostMessageType(), StringTable.TypeKey(), StringTable.OpenPageCommand(),
                StringTable.UrlKey(), "room/1", StringTable.AudioKey(), "http://127.0.0.1/game/"));
            MinigameWindow game = program.WaitForForm<MinigameWindow>();
            program.WaitFor(() => game.IsMatchCancelled && MinigameWindow.Instance == game);

            // The page's close command closes the lobby, which tells the server it closed and, with
            // no game launched from it, that it was cancelled.
            program.OnUi(() => Call(host, "HandleBridgeMessage", ProgramFixture.Json(StringTable.TypeKey(), StringTable.CloseCommand())));
            program.Receive(Pair(StringTable.TypeKey(), StringTable.ClosedEventType()));
            program.Receive(Pair(StringTable.TypeKey(), StringTable.CancelledEventType()));
            program.WaitFor(() => host.IsDisposed && GameHostForm.Instance == null);
            program.OnUi(() => game.Close());
        }

        [Fact]
        public void LaunchedGameClosesTheLobbyWithoutReportingItCancelled()
        {
            program.ClearReceived();
            PressKey(Keys.F9);
            GameHostForm host = program.WaitForForm<GameHostForm>();
            program.WaitFor(() => GameHostForm.Instance == host);

            // The server launches the game: the game window opens, the lobby hides and closes
            // 1.2 s later, telling the server only that it closed.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.HostMessageType(), StringTable.TypeKey(), StringTable.LaunchGameCommand(),
                StringTable.UrlKey(), "room/2", StringTable.AudioKey(), "http://127.0.0.1/game/", StringTable.RoleKey(), 1, StringTable.SessionIdKey(), 99));
            MinigameWindow game = program.WaitForForm<MinigameWindow>();
            program.WaitFor(() => !game.IsMatchCancelled && !host.Visible);
            program.Receive(Pair(StringTable.TypeKey(), StringTable.ClosedEventType()));
            program.WaitFor(() => host.IsDisposed);
            program.OnUi(() => program.Form.ValidateAsync("marker"));
            Assert.Equal("marker", program.Receive());
            program.OnUi(() => game.Close());
        }

        [Fact]
        public void WorldMapPageOpensWithCtrlMAndAClickOnItMovesThePlayer()
        {
            // The server shows a screen that has a world map; Ctrl+M opens its page.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.ScreenResetType(), StringTable.GetProfileKey(), StringTable.lls()));
            program.WaitFor(() => program.Form.CurrentProfile == StringTable.lls());
            // Ctrl+M hides the map when it is showing, so it starts hidden.
            program.OnUi(() => OverlayForm.GetMonsterForm().Visible = false);
            PressKey(Keys.Control | Keys.M);
            MapForm map = program.WaitForForm<MapForm>();

            // A click on the page at map pixel (63, 73) asks the server to walk to tile (12, 31).
            program.ClearReceived();
            program.OnUi(() => Call(map, "HandleMapMessage", ProgramFixture.Json(StringTable.jqv(), 63, StringTable.GetString91(), 73)));
            program.Receive(Pair(StringTable.GetString426(), StringTable.MapMoveType()), Pair(StringTable.GetString435(), "12"), Pair(StringTable.GetString436(), "31"));

            // The page's close message hides the map.
            program.OnUi(() => Call(map, "HandleMapMessage", ProgramFixture.Json(StringTable.jsk(), StringTable.myq())));
            program.WaitFor(() => !map.Visible);
        }

        [Fact]
        public void DroppingPartOfAStackOnAnotherAsksHowManyAndMovesThem()
        {
            // Two stacks of one kind in the inventory, slots 3 (5 pieces) and 4 (2 pieces).
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.InventoryType(), StringTable.ListKey(), new[]
            {
                new { id = "pearl-a", num = 3, cnt = 5, merge = true, fileName = "pearl", fileNum = 1 },
                new { id = "pearl-b", num = 4, cnt = 2, merge = true, fileName = "pearl", fileNum = 1 }
            }));
            program.WaitFor(() => OverlayForm.GetSettingsForm().Candidates.FindSlot(4).Item?.id == "pearl-b");

            // The user drags slot 3 onto slot 4: the quantity dialog asks, prefilled with the stack.
            program.ClearReceived();
            program.OnUi(() =>
            {
                ItemSlot target = OverlayForm.GetSettingsForm().Candidates.FindSlot(4);
                Raise(Field<PictureBox>(target, "dragPictureBox"), "OnDragDrop",
                    new DragEventArgs(new DataObject(OverlayForm.GameItems[3]), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
            });
            MergeQuantityDialog dialog = program.WaitForForm<MergeQuantityDialog>();
            program.WaitFor(() => dialog.QuantityBox.Text == "5");

            // Three of them, confirmed with Enter.
            program.OnUi(() =>
            {
                dialog.QuantityBox.Text = "3";
                Raise(dialog.QuantityBox, "OnKeyPress", new KeyPressEventArgs('\r'));
            });
            program.Receive(Pair(StringTable.GetString426(), StringTable.MergeItemsType()), Pair(StringTable.ActionItemKey(), "3"),
                Pair(StringTable.ActionSlotKey(), "4"), Pair(StringTable.ActionCountKey(), "3"));
            program.WaitFor(() => !dialog.Visible);
        }

        [Fact]
        public void MovingPartOfAStackIntoAnEmptySlotSendsTheMove()
        {
            // A stack of 5 in slot 3; slot 7 is empty, with no item under it (the state before the
            // server ever put one there).
            program.OnUi(() => OverlayForm.GameItems.Remove(7));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.InventoryType(), StringTable.ListKey(), new[]
            {
                new { id = "pearl-c", num = 3, cnt = 5, merge = true, fileName = "pearl", fileNum = 1 }
            }));
            program.WaitFor(() => OverlayForm.GetSettingsForm().Candidates.FindSlot(3).Item?.id == "pearl-c");
            program.ClearReceived();
            program.OnUi(() =>
            {
                ItemSlot target = OverlayForm.GetSettingsForm().Candidates.FindSlot(7);
                Raise(Field<PictureBox>(target, "dragPictureBox"), "OnDragDrop",
                    new DragEventArgs(new DataObject(OverlayForm.GameItems[3]), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
            });
            MergeQuantityDialog dialog = program.WaitForForm<MergeQuantityDialog>(d => d.SecondItemId == 7);
            program.OnUi(() =>
            {
                dialog.QuantityBox.Text = "2";
                Raise(dialog.QuantityBox, "OnKeyPress", new KeyPressEventArgs('\r'));
            });
            program.Receive(Pair(StringTable.GetString426(), StringTable.MergeItemsType()), Pair(StringTable.ActionItemKey(), "3"),
                Pair(StringTable.ActionSlotKey(), "7"), Pair(StringTable.ActionCountKey(), "2"));
            program.WaitFor(() => !dialog.Visible);
        }

        [Fact]
        public void FriendButtonShowsTheServersListAndSendsToTheChosenFriend()
        {
            program.OnUi(() => OverlayForm.GetItemLogForm().Hide());
            program.OnUi(() => Raise(Field<PictureBox>(program.Form, "iconButton10"), "OnClick", EventArgs.Empty));
            PhrasePicker friends = program.WaitForForm<PhrasePicker>();
            // The list starts unfiltered: its search text starts as GetString31, the empty text of
            // the real string table, whose placeholder here would filter every name out.
            program.OnUi(() => friends.GetType().GetField("searchText", Members).SetValue(friends, string.Empty));

            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.PhrasesType(), StringTable.GetPhrasesKey(), new[]
            {
                Obj(StringTable.GetNameKey(), "amy", StringTable.GetPhraseFlagKey(), true),
                Obj(StringTable.GetNameKey(), "bob", StringTable.GetPhraseFlagKey(), false, StringTable.GetPhraseMarkKey(), true)
            }));
            program.WaitFor(() => friends.PhraseList.Items.Count == 2);

            program.ClearReceived();
            program.OnUi(() =>
            {
                friends.PhraseList.SelectedIndex = 1;
                Field<Button>(friends, "firstSendButton").PerformClick();
            });
            program.Receive(Pair(StringTable.GetString426(), StringTable.SendTextType()), Pair(StringTable.GetString428(), StringTable.GetFirstSendPrefix() + "bob"));
            program.OnUi(() => friends.Hide());
        }

        [Fact]
        public void ResellBoxOpensForTheServerTakesAnItemAndSendsTheConfirmation()
        {
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.InventoryType(), StringTable.ListKey(), new[]
            {
                new { id = "ring", num = 5, cnt = 1, fileName = "ring", fileNum = 2 }
            }));
            program.WaitFor(() => OverlayForm.GetSettingsForm().Candidates.FindSlot(5).Item?.id == "ring");
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.TradeWindowType()));
            ResellForm box = program.WaitForForm<ResellForm>();

            // The ring dragged into the box's first slot is offered to the server.
            program.ClearReceived();
            program.OnUi(() => Raise(Field<PictureBox>(box.GetSlots()[0], "dragPictureBox"), "OnDragDrop",
                new DragEventArgs(new DataObject(OverlayForm.GameItems[5]), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move)));
            program.Receive(Pair(StringTable.GetString426(), StringTable.TradeSlotType()), Pair(StringTable.ActionSlotKey(), "0"), Pair(StringTable.ActionItemKey(), "5"));
            program.WaitFor(() => box.GetSlots()[0].Item?.id == "ring");

            // Confirm sells what the box holds and hides it.
            program.OnUi(() => box.confirmButton.PerformClick());
            program.Receive(Pair(StringTable.GetString426(), StringTable.nhl()), Pair(StringTable.lzm(), StringTable.kkg()));
            program.WaitFor(() => !box.Visible);
        }

        [Fact]
        public void SlotNamingOpensForTheServerAndSendsTheNameAfterTheFeeIsConfirmed()
        {
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.ArenaWindowType()));
            SlotNameDialog naming = program.WaitForForm<SlotNameDialog>();

            // The third slot named "Harbor"; the fee is confirmed in the question that follows.
            program.ClearReceived();
            program.OnUi(() =>
            {
                Field<ComboBox>(naming, "slotComboBox").SelectedIndex = 2;
                Field<TextBox>(naming, "nameTextBox").Text = "Harbor";
            });
            program.BeginOnUi(() => Field<Button>(naming, "confirmButton").PerformClick());
            MessageDialog fee = program.WaitForForm<MessageDialog>(d => d.Text == StringTable.GetString1955());
            program.OnUi(() => Field<Button>(fee, "yesButton").PerformClick());
            program.Receive(Pair(StringTable.GetString426(), StringTable.SetSlotNameType()), Pair(StringTable.GetString428(), "Harbor"), Pair(StringTable.ActionSlotKey(), "3"));
            program.WaitFor(() => !naming.Visible);
        }

        [Fact]
        public void TradeWindowOpensForTheServerAndSendsTheAmountItsConfirmationAndTheCancel()
        {
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.EnterMapType(), StringTable.GetNameKey(), "market",
                StringTable.GetString428(), 21, StringTable.ListKey(), new[] { new { no = 21L, name = "trader", chatColor = new[] { 255, 255, 255 } } }));
            program.WaitFor(() => program.Form.playerId == 21 && OverlayForm.GameObjectMap().ContainsKey(21));

            // The server opens a trade with "partner".
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.RoomSlotsType(), StringTable.GetNameKey(), "partner"));
            SlotAssignForm trade = program.WaitForForm<SlotAssignForm>();
            program.WaitFor(() => trade.rightCaptionBox.Text == "partner" && trade.leftCaptionBox.Text == "trader");

            // Typing an amount sends it, unconfirmed; the left button confirms it.
            program.ClearReceived();
            program.OnUi(() => trade.leftAmountBox.Text = "1234");
            program.Receive(Pair(StringTable.GetString426(), StringTable.SetAmountType()));
            program.Receive(Pair(StringTable.GetString426(), StringTable.SetAmountConfirmedType()), Pair(StringTable.lvv(), "false"));
            program.OnUi(() => trade.leftButton.PerformClick());
            program.Receive(Pair(StringTable.GetString426(), StringTable.SetAmountConfirmedType()), Pair(StringTable.lvv(), "true"));

            // Escape closes the trade, which tells the server.
            program.OnUi(() => Raise(trade, "OnKeyDown", new KeyEventArgs(Keys.Escape)));
            program.Receive(Pair(StringTable.GetString426(), StringTable.GetString1174()), Pair(StringTable.GetString1962(), StringTable.GetString889()));
            program.WaitFor(() => !trade.Visible);
        }

        [Fact]
        public void DroppedFileOpensTheUploadWhichAsksTheServerForItsToken()
        {
            string file = Path.Combine(Path.GetTempPath(), "dialogs2-upload.dat");
            File.WriteAllText(file, "file-body-123");
            try
            {
                // A file dropped on the chat opens the upload window (modal, so the drop is queued),
                // titled with the file's name.
                program.ClearReceived();
                program.BeginOnUi(() => Raise(program.Form.inputBox, "OnDragDrop",
                    new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy)));
                UploadForm upload = program.WaitForForm<UploadForm>();
                Assert.Equal("dialogs2-upload", program.OnUi(() => Field<TextBox>(upload, "titleTextBox").Text));

                // Upload asks the server for a token first and posts only with the one it sends back.
                program.OnUi(() => Field<Button>(upload, "uploadButton").PerformClick());
                program.Receive(Pair(StringTable.GetString426(), StringTable.InputRequestType()));
                program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.InputRequestType(), StringTable.GetString428(), "token-77"));

                // The post needs the real content type of the file part (StringTable.oes(), a media
                // type whose placeholder the HTTP headers refuse), so here the window ends in its
                // error message; the user closes it and cancels.
                MessageDialog error = program.WaitForForm<MessageDialog>(d => d.Text == StringTable.kft());
                program.OnUi(() => Field<Button>(error, "okButton").PerformClick());
                program.WaitFor(() => Field<Button>(upload, "uploadButton").Enabled);
                program.OnUi(() => Field<Button>(upload, "cancelButton").PerformClick());
                program.WaitFor(() => upload.IsDisposed);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void WebBaseSettingPointsTheWindowsHttpCallsAtItsServer()
        {
            // The web server is this machine (a plain listener that reads one request line): the
            // settings give its base address.
            var web = new TcpListener(IPAddress.Loopback, 0);
            web.Start();
            string webBase = "http://127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port + "/";
            WriteSetting(StringTable.WebBaseKey(), webBase);
            try
            {
                // A profile card with one award: its icon is fetched from the configured server.
                IAsyncResult pending = web.BeginAcceptTcpClient(null, null);
                string awards = System.Text.Json.JsonSerializer.Serialize(new[] { new { Id = "a1", Img = "medal", Title = "first", Description = "d", Hit = 1, Max = 1 } });
                program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.InventoryPanelType(), StringTable.GetIdKey(), 5,
                    StringTable.GetNameKey(), "carol", StringTable.ListKey(), awards));
                Assert.True(pending.AsyncWaitHandle.WaitOne(10000), "the icon was not fetched from the configured web server");
                using (TcpClient client = web.EndAcceptTcpClient(pending))
                {
                    NetworkStream stream = client.GetStream();
                    string requestLine = new StreamReader(stream, Encoding.ASCII).ReadLine();
                    Assert.Equal("GET /" + StringTable.AssetBaseUrl() + "medal" + StringTable.GetString247() + " HTTP/1.1", requestLine);
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);
                }
                program.WaitForForm<AwardDetailForm>();
                program.OnUi(() => OverlayForm.GetInventoryForm().Hide());
            }
            finally
            {
                WriteSetting(StringTable.WebBaseKey(), null);
                web.Stop();
            }
        }
    }
}
