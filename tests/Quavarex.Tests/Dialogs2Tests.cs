using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
    /// resell box, the trade window, slot naming, the file upload and the web minigame host, each
    /// reached from the running program as a user or the server reaches it.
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

        /// <summary>
        /// The page of a web window posts a message: the CefSharp page writes the prefix and the
        /// JSON into its title, and the browser raises TitleChanged, the event the window handles.
        /// </summary>
        private void PagePosts(Form window, string prefix, string json)
        {
            program.WaitFor(() => AllControls(window).OfType<CefSharp.WinForms.ChromiumWebBrowser>().Any());
            program.OnUi(() =>
            {
                var browser = AllControls(window).OfType<CefSharp.WinForms.ChromiumWebBrowser>().Single();
                var title = new CefSharp.TitleChangedEventArgs();
                typeof(CefSharp.TitleChangedEventArgs).GetField("<Title>k__BackingField", Members).SetValue(title, prefix + json);
                Field<Delegate>(browser, "TitleChanged").DynamicInvoke(browser, title);
            });
        }

        /// <summary>A key pressed in the main window (its ProcessCmdKey shortcuts).</summary>
        private void PressKey(Keys keys) => program.OnUi(() =>
            typeof(OverlayForm).GetMethod("ProcessCmdKey", Members).Invoke(program.Form, new object[] { new Message(), keys }));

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
            PagePosts(host, StringTable.TitleMessagePrefix(), forward);
            Assert.Equal(forward, program.Receive(StringTable.ForwardCommandPrefix() + "ready"));

            // Server to host: an open-page command opens the game window on the page, match cancelled.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.HostMessageType(), StringTable.TypeKey(), StringTable.OpenPageCommand(),
                StringTable.UrlKey(), "room/1", StringTable.AudioKey(), "http://127.0.0.1/game/"));
            MinigameWindow game = program.WaitForForm<MinigameWindow>();
            program.WaitFor(() => game.IsMatchCancelled && MinigameWindow.Instance == game);

            // The page's close command closes the lobby, which tells the server it closed and, with
            // no game launched from it, that it was cancelled.
            PagePosts(host, StringTable.TitleMessagePrefix(), ProgramFixture.Json(StringTable.TypeKey(), StringTable.CloseCommand()));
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
            PagePosts(map, StringTable.myp(), ProgramFixture.Json(StringTable.jqv(), 63, StringTable.GetString91(), 73));
            program.Receive(Pair(StringTable.GetString426(), StringTable.MapMoveType()), Pair(StringTable.GetString435(), "12"), Pair(StringTable.GetString436(), "31"));

            // The page's close message hides the map.
            PagePosts(map, StringTable.myp(), ProgramFixture.Json(StringTable.jsk(), StringTable.myq()));
            program.WaitFor(() => !map.Visible);
        }

        [Fact]
        public void MovingPartOfAStackTakesWhatTheStacksAllowAndAtMost20()
        {
            // The server's inventory: 5 pearls in slot 21, 18 of the same kind in slot 22; slot 23
            // has never been filled.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.InventoryType(), StringTable.ListKey(), new[]
            {
                new { id = "pearl-a", num = 21, cnt = 5, merge = true, fileName = "pearl", fileNum = 1 },
                new { id = "pearl-b", num = 22, cnt = 18, merge = true, fileName = "pearl", fileNum = 1 }
            }));
            program.WaitFor(() => Slot(22).Item?.id == "pearl-b");
            program.ClearReceived();

            // Dropped on the other stack, the dialog asks how many, the whole stack first. None is
            // not taken; more than the stack holds, or more than fit beside the 18, are refused.
            MergeQuantityDialog dialog = DragStack(21, 22);
            program.WaitFor(() => dialog.QuantityBox.Text == "5");
            Enter(dialog, "0");
            Enter(dialog, "6");
            Refused(StringTable.GetString2539());
            Enter(dialog, "3");
            Refused(StringTable.GetString2540());
            Enter(dialog, "2");
            Assert.Contains(Pair(StringTable.ActionCountKey(), "2"), program.Receive(Pair(StringTable.GetString426(), StringTable.MergeItemsType()),
                Pair(StringTable.ActionItemKey(), "21"), Pair(StringTable.ActionSlotKey(), "22")));
            program.WaitFor(() => !dialog.Visible);

            // Into the empty slot no stack limits the move, but one move takes at most 20.
            dialog = DragStack(21, 23);
            Enter(dialog, "21");
            Enter(dialog, "4");
            Assert.Contains(Pair(StringTable.ActionCountKey(), "4"), program.Receive(Pair(StringTable.GetString426(), StringTable.MergeItemsType()),
                Pair(StringTable.ActionItemKey(), "21"), Pair(StringTable.ActionSlotKey(), "23")));
            program.WaitFor(() => !dialog.Visible);
        }

        private static ItemSlot Slot(int number) => OverlayForm.GetSettingsForm().Candidates.FindSlot(number);

        /// <summary>Drags the stack of one inventory slot onto another, as the mouse does: a stack asks how many to move.</summary>
        private MergeQuantityDialog DragStack(int from, int to)
        {
            program.OnUi(() => Raise(Field<PictureBox>(Slot(to), "dragPictureBox"), "OnDragDrop",
                new DragEventArgs(new DataObject(Slot(from).Item), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move)));
            return program.WaitForForm<MergeQuantityDialog>(d => d.SecondItemId == to);
        }

        /// <summary>Types an amount and presses Enter (posted, since a refusal shows a modal message).</summary>
        private void Enter(MergeQuantityDialog dialog, string amount) => program.BeginOnUi(() =>
        {
            dialog.QuantityBox.Text = amount;
            Raise(dialog.QuantityBox, "OnKeyPress", new KeyPressEventArgs('\r'));
        });

        /// <summary>Waits for the message that refuses the amount and closes it with OK.</summary>
        private void Refused(string message)
        {
            MessageDialog refusal = program.WaitForForm<MessageDialog>(d => Field<Label>(d, "messageLabel").Text == message);
            program.OnUi(() => Field<Button>(refusal, "okButton").PerformClick());
            program.WaitFor(() => !refusal.Visible);
        }

        [Fact]
        public void FriendButtonShowsTheServersListAndSendsToTheChosenFriend()
        {
            // Btn_friends opens the friend list; the server's list fills it.
            program.OnUi(() => OverlayForm.GetItemLogForm().Hide());
            program.ClickToolbar(5);
            PhrasePicker friends = program.WaitForForm<PhrasePicker>();
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.PhrasesType(), StringTable.GetPhrasesKey(), new[]
            {
                Obj(StringTable.GetNameKey(), "amy", StringTable.GetPhraseFlagKey(), true),
                Obj(StringTable.GetNameKey(), "bob", StringTable.GetPhraseFlagKey(), false, StringTable.GetPhraseMarkKey(), true)
            }));
            program.WaitFor(() => friends.HasItems);

            // The list starts filtered by entry 31, the empty text, whose placeholder no name
            // matches (README); a name typed into the search box shows that friend.
            program.OnUi(() => Field<TextBox>(friends, "searchBox").Text = "bo");
            program.WaitFor(() => friends.PhraseList.Items.Count == 1);
            program.ClearReceived();
            program.OnUi(() =>
            {
                friends.PhraseList.SelectedIndex = 0;
                Field<Button>(friends, "firstSendButton").PerformClick();
            });
            program.Receive(Pair(StringTable.GetString426(), StringTable.SendTextType()), Pair(StringTable.GetString428(), StringTable.GetFirstSendPrefix() + "bob"));
            program.OnUi(() =>
            {
                Field<TextBox>(friends, "searchBox").Text = "";
                friends.Hide();
            });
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
    }
}
