using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using App.Strings;
using Overlay;
using Xunit;
using static Quavarex.Tests.TestUi;

namespace Quavarex.Tests
{
    /// <summary>
    /// The windows of src/App, each opened the way the user or the server reaches it.
    /// </summary>
    [Collection("Program")]
    public sealed class AppTests : IDisposable
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly ProgramFixture program;

        public AppTests(ProgramFixture program) => this.program = program;

        public void Dispose() => program.AssertNoUiErrors();

        /// <summary>Raises a control's own click with a left mouse button, as a click on it does.</summary>
        private static void LeftClick(Control control)
        {
            Raise(control, "OnClick", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        }

        /// <summary>Drops an inventory item on a slot, as dragging it there with the mouse does.</summary>
        private static void Drop(GameItem item, ItemSlot slot)
        {
            var drop = new DragEventArgs(new DataObject(item), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move);
            Raise(Field<PictureBox>(slot, "dragPictureBox"), "OnDragDrop", drop);
        }

        /// <summary>Answers the program's yes/no question.</summary>
        private void Answer(bool yes)
        {
            var dialog = program.WaitForForm<Dialogs.MessageDialog>();
            program.OnUi(() => Field<Button>(dialog, yes ? "yesButton" : "noButton").PerformClick());
        }

        /// <summary>A part of a sent message: a JSON string value or key.</summary>
        private static string Quoted(string text) => "\"" + text + "\"";

        /// <summary>The server lists one job, which is then the job menu's selection (Start is pressed by the caller).</summary>
        private Dialogs.JobMenuForm StartJob(int workId, int level)
        {
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.JobListType(), StringTable.GetString1965(), new[]
            {
                new System.Collections.Generic.Dictionary<string, object>
                {
                    { StringTable.GetString1966(), workId }, { StringTable.GetString1967(), 0 }, { StringTable.GetString1968(), 10 }, { StringTable.GetString1969(), level }
                }
            }));
            var menu = program.OnUi(() => OverlayForm.GetAchievementForm());
            program.WaitFor(() => menu.Jobs.Any(job => OverlayForm.UserJobLists[job.No].WorkId == workId));
            if (!program.OnUi(() => menu.Visible))
                program.ClickToolbar(2);
            program.WaitFor(() => menu.Visible);
            // A click on the job's tile selects it. The selected job's icon is in the job tile set, game data
            // that is not in the project (README): showing the selection stops there.
            int index = program.OnUi(() => menu.Jobs.FindIndex(job => OverlayForm.UserJobLists[job.No].WorkId == workId));
            Control tile = program.OnUi(() => menu.Slots.First(slot => slot.Position == index).Controls[0]);
            program.BeginOnUi(() =>
            {
                Raise(tile, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 3, 3, 0));
                Raise(tile, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 3, 3, 0));
            });
            program.OnUi(() => { });
            Assert.Equal(index, program.OnUi(() => menu.SelectedIndex));
            program.ExpectUiError<System.IO.FileNotFoundException>("JobMenuForm.ShowSelectedJob");
            return menu;
        }

        /// <summary>The server's inventory list: items by their slot number, an item with no id an empty slot.</summary>
        private void SendInventory(params object[] items)
        {
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.InventoryType(), StringTable.ListKey(), items));
        }

        /// <summary>The server's page message for a game window (kinds 4, 5, 6 and 8).</summary>
        private void SendPage(int kind, int value)
        {
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.ShowPageType(), StringTable.ModeKey(), kind, StringTable.GetString428(), value));
        }

        private static string ReadSetting(string section, string key)
        {
            var buffer = new StringBuilder(255);
            OverlayForm.GetPrivateProfileString(section, key, "", buffer, 255, Application.StartupPath + StringTable.GetString330());
            return buffer.ToString();
        }

        [Fact]
        public void OptionsWindowWritesTheSettingsFileAndTheMainWindowAppliesThemAtOnce()
        {
            // Btn_Setting opens the options window; the font and the window opacity are changed and saved.
            program.ClickToolbar(10);
            var options = program.WaitForForm<App.Common.SettingsForm>();
            string oldFont = program.OnUi(() => program.Form.FontFamily);
            program.OnUi(() =>
            {
                Field<ComboBox>(options, "combo_font_name").Text = "RoundTripFont";
                Field<TrackBar>(options, "font_size_trackBar").Value = 55;
                Field<Button>(options, "save_button").PerformClick();
            });
            program.WaitFor(() => options.IsDisposed);

            // The values are in the settings file (written through WritePrivateProfileString,
            // read back through GetPrivateProfileString by the main window's LoadSettings).
            Assert.Equal("RoundTripFont", ReadSetting(OverlayForm.ResolveConfigDirectory(), StringTable.GetString365()));
            Assert.Equal("RoundTripFont", program.OnUi(() => program.Form.FontFamily));
            Assert.Equal(0.55, OverlayForm.formOpacity, 3);

            // Opened again, the window shows what it saved; the old values are put back.
            program.ClickToolbar(10);
            var again = program.WaitForForm<App.Common.SettingsForm>(f => f != options);
            program.OnUi(() =>
            {
                Assert.Equal("RoundTripFont", Field<ComboBox>(again, "combo_font_name").Text);
                Assert.Equal(55, Field<TrackBar>(again, "font_size_trackBar").Value);
                Field<ComboBox>(again, "combo_font_name").Text = oldFont;
                Field<TrackBar>(again, "font_size_trackBar").Value = 100;
                Field<Button>(again, "save_button").PerformClick();
            });
            program.WaitFor(() => again.IsDisposed && OverlayForm.formOpacity == 1.0);

            // Its Clear button empties the chat log after a "yes".
            program.OnUi(() => program.Form.WriteText("a line to clear", System.Drawing.Color.White));
            program.ClickToolbar(10);
            var third = program.WaitForForm<App.Common.SettingsForm>(f => f != options && f != again);
            program.BeginOnUi(() => Field<Button>(third, "clear_button").PerformClick());
            Answer(true);
            program.WaitFor(() => program.Form.chatLog.TextLength == 0);
            program.OnUi(() => third.Close());
        }

        [Fact]
        public void ExtraOptionsSaveEachChangeAndTheMainWindowAppliesIt()
        {
            // Key echo starts off; the extra options turn it on and write it at once.
            Assert.False(OverlayForm.EchoKeys);
            var options = ToggleKeyEcho();
            Assert.True(OverlayForm.EchoKeys);
            Assert.Equal(StringTable.GetString159(), ReadSetting(OverlayForm.ResolveConfigDirectory(), StringTable.GetString360()));

            // Saving the options window reloads the settings into the main window, which reads the
            // option back: what is typed into the input box is now sent as it is typed.
            program.OnUi(() => Field<Button>(options, "save_button").PerformClick());
            program.WaitFor(() => options.IsDisposed);
            program.ClearReceived();
            program.OnUi(() => program.Form.inputBox.Text = "typing now");
            program.Receive(Quoted(StringTable.TypingMessageType()), Quoted("typing now"));
            options = ToggleKeyEcho();
            Assert.False(OverlayForm.EchoKeys);
            program.OnUi(() => options.Close());
        }

        /// <summary>
        /// Opens the options window (Btn_Setting) and its extra options (its top-right button),
        /// narrows those to the key-echo row by a search and clicks it; the options window stays open.
        /// </summary>
        private App.Common.SettingsForm ToggleKeyEcho()
        {
            program.ClickToolbar(10);
            var options = program.WaitForForm<App.Common.SettingsForm>();
            program.OnUi(() => Field<Panel>(options, "compat_panel").Controls.OfType<Button>().Single().PerformClick());
            var extra = program.WaitForForm<App.Ui.SettingsForm>();
            program.OnUi(() =>
            {
                Field<TextBox>(extra, "searchBox").Text = StringTable.GetString360();
                var rows = Field<FlowLayoutPanel>(extra, "itemPanel").Controls.Cast<Control>().Where(r => r.Visible).ToList();
                Assert.Single(rows);
                LeftClick(rows[0]);
                extra.Close();
            });
            return options;
        }

        [Fact]
        public void WordListsDropChatFromBlockedNamesAndWords()
        {
            // Btn_Block opens the word lists; a blocked word is saved.
            program.ClickToolbar(9);
            var lists = program.WaitForForm<App.Ui.ConfigForm>();
            program.OnUi(() =>
            {
                Field<TextBox>(lists, "firstTextBox").Text = "";
                Field<TextBox>(lists, "secondTextBox").Text = "zzblocked";
                Field<Button>(lists, "saveButton").PerformClick();
            });
            program.WaitFor(() => !lists.Visible);

            // A chat line with the word is dropped, the next one shows.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.EnterMapType(), StringTable.GetNameKey(), "plaza",
                StringTable.GetString428(), 8, StringTable.ListKey(), new[] { new { no = 8L, name = "speaker", chatColor = new[] { 255, 255, 255 } } }));
            program.WaitFor(() => OverlayForm.GameObjectMap().ContainsKey(8));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.GetString498(), StringTable.GetString428(), 8, StringTable.GetString499(), "say zzblocked now"));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.GetString498(), StringTable.GetString428(), 8, StringTable.GetString499(), "after the word"));
            program.WaitFor(() => program.Form.chatLog.Text.Contains("after the word"));
            Assert.DoesNotContain("zzblocked", program.OnUi(() => program.Form.chatLog.Text));

            // Without the first list's file the window still shows the second list, which its next
            // save would otherwise empty.
            program.OnUi(() => lists.Close());
            System.IO.File.Delete(StringTable.GetString259());
            program.ClickToolbar(9);
            lists = program.WaitForForm<App.Ui.ConfigForm>();
            Assert.Equal("zzblocked", program.OnUi(() => Field<TextBox>(lists, "secondTextBox").Text));
            program.OnUi(() =>
            {
                Field<TextBox>(lists, "secondTextBox").Text = "";
                Field<Button>(lists, "saveButton").PerformClick();
                lists.Close();
            });
        }

        [Fact]
        public void InventoryShowsTheItemsAndASelectedItemsDetails()
        {
            // The server's inventory list fills the grid; Btn_Item opens it.
            SendInventory(new { id = "i3", num = 3, name = "lantern", cnt = 1 });
            program.WaitFor(() => OverlayForm.GetSettingsForm().Candidates.FindSlot(3).Item?.name == "lantern");
            program.OnUi(() => { if (OverlayForm.GetSettingsForm().Visible) OverlayForm.GetSettingsForm().Hide(); });
            program.ClickToolbar(1);
            var inventory = program.WaitForForm<App.Common.InventoryForm>();

            // Clicking the slot shows the item in the details box, and the selection stays over a refresh.
            program.OnUi(() =>
            {
                LeftClick(Field<PictureBox>(inventory.Candidates.FindSlot(3), "dragPictureBox"));
                Assert.Equal("lantern", inventory.Input.TitleLabel.Text);
                inventory.Input.TitleLabel.Text = "";
                inventory.Candidates.Refresh();
                Assert.Equal("lantern", inventory.Input.TitleLabel.Text);
                // Closing only hides it: the same window comes back.
                inventory.Close();
                Assert.False(inventory.IsDisposed);
                Assert.False(inventory.Visible);
            });
            SendInventory(new { num = 3 });
        }

        [Fact]
        public void WebChooserSendsTheChosenPageAfterConfirmation()
        {
            // The server's award list gives the player a rank, which the status window shows.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.AwardListType(), StringTable.CaptionKey(), "rank 2", StringTable.ListKey(), "[]"));
            program.WaitFor(() => OverlayForm.GetOptionsPanel().RankValue.Text == "rank 2");

            // Btn_Web opens the chooser; with a rank, the fifth page applied and confirmed goes to
            // the server as the rank choice.
            program.ClickToolbar(11);
            var chooser = program.WaitForForm<App.Ui.BrowserForm>();
            program.ClearReceived();
            program.OnUi(() => Field<ComboBox>(chooser, "optionComboBox").SelectedIndex = 4);
            program.BeginOnUi(() => Field<Button>(chooser, "applyButton").PerformClick());
            Answer(true);
            program.Receive(Quoted(StringTable.BrowserRankChoiceType()), Quoted(StringTable.ActionIndexKey()) + ":" + Quoted("4"));
            program.WaitFor(() => !chooser.Visible);
        }

        [Fact]
        public void AvatarChoiceOpensFromTheServerAndSendsTheConfirmedAvatar()
        {
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.LobbyType()));
            var avatars = program.WaitForForm<App.Ui.AvatarSelectForm>();
            program.ClearReceived();
            // The third picture is avatar 1001; a "no" keeps the window open, a "yes" sends it.
            program.BeginOnUi(() => LeftClick(Field<PictureBox>(avatars, "avatarPictureBox3")));
            Answer(false);
            program.WaitFor(() => avatars.Visible && !Application.OpenForms.OfType<Dialogs.MessageDialog>().Any());
            program.BeginOnUi(() => LeftClick(Field<PictureBox>(avatars, "avatarPictureBox3")));
            Answer(true);
            program.Receive(Quoted(StringTable.AvatarSelectType()), Quoted(StringTable.ActionItemKey()) + ":" + Quoted("1001"));
            program.WaitFor(() => avatars.IsDisposed);
        }

        [Fact]
        public void BusShortcutSendsTheClickedStopAndHides()
        {
            // Btn_Bus opens the shortcuts; a click on the first stop's picture sends its key.
            program.ClickToolbar(7);
            var shortcuts = program.WaitForForm<App.Common.ShortcutForm>();
            program.ClearReceived();
            string key = program.OnUi(() =>
            {
                Control tile = Field<FlowLayoutPanel>(shortcuts, "itemsPanel").Controls[0];
                Control picture = tile.Controls[0].Controls[0];
                LeftClick(picture);
                return (string)picture.Tag;
            });
            program.Receive(Quoted(StringTable.ShortcutType()), Quoted(StringTable.ActionNameKey()) + ":" + Quoted(key));
            Assert.False(program.OnUi(() => shortcuts.Visible));
        }

        [Fact]
        public void ChatLogSearchScansTheLogFolderForTheWord()
        {
            // Ctrl+Shift+F opens the search; a word is searched in this week's log files.
            program.OnUi(() =>
            {
                var message = new Message();
                typeof(OverlayForm).GetMethod("ProcessCmdKey", AnyInstance).Invoke(program.Form, new object[] { message, Keys.Control | Keys.Shift | Keys.F });
            });
            var search = program.WaitForForm<App.Ui.HistorySearchForm>();
            var status = Field<Label>(search, "status");
            string before = program.OnUi(() => status.Text);
            program.OnUi(() =>
            {
                Field<TextBox>(search, "box").Text = "zzneedle";
                Field<Button>(search, "go").PerformClick();
            });
            // The scan runs in the background and reports on the window: nothing is found here, since the
            // log files' names end in entry 266, which the folder listing (*.txt) cannot match under its placeholder.
            var list = Field<ListView>(search, "list");
            program.WaitFor(() => status.Text != before && status.Text != "찾는 중…");
            program.OnUi(() =>
            {
                Assert.Empty(list.Items);
                search.Hide();
            });
        }

        [Fact]
        public void ShopGridPagesThroughTheOffersShowsOneAndBuysItOnDoubleClick()
        {
            // The server opens the shop with 30 offers: page one shows 24, the next page the other six.
            var offers = Enumerable.Range(0, 30).Select(i => new { id = "o" + i, name = "offer" + i, order = i, saleNo = 500L + i, salePrice = 10L, count = 1 }).ToArray();
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.StatusPanelType(), StringTable.TitleKey(), "U1", StringTable.ModeKey(), 1, StringTable.ListKey(), offers));
            var shop = program.WaitForForm<Dialogs.SalesForm>();
            program.WaitFor(() => Field<App.Common.SaleItemView>(shop.SaleGrid, "saleItemView24").SaleItem?.name == "offer23");
            program.ClearReceived();
            program.OnUi(() =>
            {
                // Past the last page the grid stays on the last one.
                Field<Button>(shop, "nextPageButton").PerformClick();
                Field<Button>(shop, "nextPageButton").PerformClick();
                Assert.Equal(1, shop.CurrentSalePage);
                var tile = Field<App.Common.SaleItemView>(shop.SaleGrid, "saleItemView2");
                Assert.Equal("offer25", tile.SaleItem.name);
                Assert.Null(Field<App.Common.SaleItemView>(shop.SaleGrid, "saleItemView7").SaleItem);
                var picture = Field<PictureBox>(tile, "pictureBox");
                LeftClick(picture);
                Assert.Equal("offer25", shop.InfoBar.TitleLabel.Text);
                Raise(picture, "OnDoubleClick", EventArgs.Empty);
            });
            program.Receive(Quoted(StringTable.BuyItemType()), Quoted("525"), Quoted("offer25"));
            program.OnUi(() => shop.Close());
        }

        [Fact]
        public void MatchGameOpensFromTheJobMenuAndReportsItsCancel()
        {
            // Work 4 opens the pair-matching game and asks the server for it.
            var menu = StartJob(4, 1);
            program.ClearReceived();
            program.BeginOnUi(() => menu.StartButton.PerformClick());
            program.Receive(Quoted(StringTable.GetString1186()), Quoted(StringTable.GetString2053()));
            var game = program.WaitForForm<App.Ui.MatchGameForm>();
            // Its board picture comes from the window's own resources.
            Assert.NotNull(program.OnUi(() => game.BackgroundImage));
            // The server's page message sets the head start; the close button gives the game up.
            SendPage(4, 40);
            program.WaitFor(() => Field<int>(game, "startRate") == 40);
            program.OnUi(() => Field<Button>(game, "cancelButton").PerformClick());
            program.Receive(Quoted(StringTable.CodeKey()) + ":" + Quoted(StringTable.GameOverCode()));
            program.WaitFor(() => !game.Visible);
            SendPage(4, 0);
            // The board's tile sets are game data that is not in the project (README): the window's Load stops
            // there, and the game's start then draws a board it has no tiles for.
            program.ExpectUiError<System.IO.FileNotFoundException>("MatchGameForm.Form_Load");
            program.ExpectUiError<NullReferenceException>("MatchGameForm.DrawBoard");
        }

        [Fact]
        public void MinigameOpensFromTheJobMenuAndReportsItsCancel()
        {
            // Work 5 opens the reeling game and asks the server for it.
            var menu = StartJob(5, 1);
            program.ClearReceived();
            program.BeginOnUi(() => menu.StartButton.PerformClick());
            program.Receive(Quoted(StringTable.GetString1186()), Quoted(StringTable.GetString2064()));
            var game = program.WaitForForm<App.Ui.MinigameForm>();
            // The server's page message sets the power; the close button cancels.
            SendPage(5, 40);
            program.WaitFor(() => Field<int>(game, "_power") == 40);
            program.OnUi(() => Field<Button>(game, "_closeButton").PerformClick());
            program.Receive(Quoted(StringTable.TypeKey()) + ":" + Quoted(StringTable.MinigameCancelType()));
            program.WaitFor(() => !game.Visible);
            SendPage(5, 0);
            // Its tile sets are game data that is not in the project (README): the window's Load stops there.
            program.ExpectUiError<System.IO.FileNotFoundException>("MinigameForm.OnFormLoad");
        }

        [Fact]
        public void FishingReportsItsCancel()
        {
            // Nothing in the program shows the fishing window; it is opened here the way the job menu
            // opens the other games (its getter, then ResetGame).
            program.BeginOnUi(() => OverlayForm.GetPetForm().ResetGame());
            var game = program.WaitForForm<App.Ui.FishingForm>();
            program.ClearReceived();
            program.OnUi(() => Field<Button>(game, "closeButton").PerformClick());
            program.Receive(Quoted(StringTable.ResultKey()) + ":" + Quoted(StringTable.FailResult()));
            program.WaitFor(() => !game.Visible);
            // Its tile set is game data that is not in the project (README): the window's Load stops there.
            program.ExpectUiError<System.IO.FileNotFoundException>("FishingForm.OnFormLoad");
        }

        [Fact]
        public void OutfitEditorTakesAnItemAndGivesItBackOnClose()
        {
            // At level 2 of work 4 the job menu offers the outfit editor. The coat's details name
            // none of its parts.
            SendInventory(new { id = "i5", num = 5, name = "coat", cnt = 1, detail = "{}" });
            var menu = StartJob(4, 2);
            program.OnUi(() => Field<Button>(menu, "battleButton").PerformClick());
            var editor = program.WaitForForm<App.Ui.LoadoutForm>();

            // An inventory item dropped on its slot is asked for and previewed, and leaves the inventory.
            program.ClearReceived();
            program.OnUi(() =>
            {
                var slot = Field<ItemSlot>(editor, "item");
                Drop(OverlayForm.GameItems[5], slot);
                Assert.Same(slot.Item, editor.Slots.CurrentItem);
                Assert.NotEqual(StringTable.GetString31(), OverlayForm.GameItems[5].state);
            });
            program.Receive(Quoted(StringTable.LoadoutItemType()), Quoted(StringTable.ActionItemKey()) + ":" + Quoted("5"));
            // Saving builds on the outfit template (entry 4195), a JSON object its placeholder cannot stand
            // for; closing hides the editor and gives the item back to the inventory.
            program.OnUi(() => editor.Close());
            program.WaitFor(() => !editor.Visible && !editor.IsDisposed && OverlayForm.GameItems[5].state == StringTable.GetString31());
            SendInventory(new { num = 5 });
        }

        [Fact]
        public void AmountEditorOpensForTheStartedEventJobAndTakesAnItem()
        {
            // Work 7 is started from the job menu; the server's sync for it opens the five-slot amount editor.
            var menu = StartJob(7, 1);
            program.ClearReceived();
            program.OnUi(() => menu.StartButton.PerformClick());
            program.Receive(Quoted(StringTable.GetString2037()), Quoted(StringTable.GetString851()) + ":" + Quoted(StringTable.GetString159()));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.EventWindowSyncType(), StringTable.FlagKey(), true,
                StringTable.lxy(), new[] { new { id = "i6", num = 6, name = "gem", cnt = 3 } }));
            var editor = program.WaitForForm<App.Ui.SlotEditorForm>();

            // An item dropped on the first slot is put in with no amount yet. (The typed amount is shown and
            // sent through the number format of entry 71, which its placeholder cannot stand for.)
            program.OnUi(() =>
            {
                Drop(OverlayForm.GameItems[6], editor.FirstSlot);
                Assert.Equal("gem", editor.FirstSlot.Item.name);
            });
            program.Receive(Quoted(StringTable.SetItemAmountType()), Quoted(StringTable.ActionItemKey()) + ":" + Quoted("6"), Quoted(StringTable.ActionCountKey()) + ":" + Quoted("0"));
            // Closing only hides it and tells the server.
            program.OnUi(() => editor.Close());
            program.Receive(Quoted(StringTable.GetActionKey()) + ":" + Quoted(StringTable.GetMinimizeAction()));
            program.OnUi(() =>
            {
                Assert.False(editor.Visible || editor.IsDisposed);
                editor.FirstSlot.Item = null;
            });
            SendInventory(new { num = 6 });
        }

        [Fact]
        public void NumberEntrySendsTheNumberAndItsConfirmation()
        {
            // Nothing in the program shows the number entry (its getter's only caller is the craft reply,
            // which hides it); it is shown here through that getter.
            program.OnUi(() => OverlayForm.GetCraftForm().Show());
            var entry = program.WaitForForm<App.Ui.NumberEntryForm>();
            program.ClearReceived();
            program.OnUi(() =>
            {
                entry.InputBox.Text = "12";
                Field<Button>(entry, "submitButton").PerformClick();
            });
            program.Receive(Quoted(StringTable.NumberEntryType()), Quoted(StringTable.ActionCountKey()) + ":" + Quoted("12"));
            program.WaitFor(() => !entry.Visible);

            // Shown again, its confirm button asks first and then sends the confirmation.
            program.OnUi(() => entry.Show());
            program.BeginOnUi(() => Field<Button>(entry, "confirmButton").PerformClick());
            Answer(true);
            program.Receive(Quoted(StringTable.NumberConfirmType()));
            // The server's craft reply hides it and shows its message.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.CraftMessageType(), StringTable.FlagKey(), false, StringTable.GetString499(), "done"));
            var note = program.WaitForForm<Dialogs.MessageDialog>();
            Assert.False(program.OnUi(() => entry.Visible));
            program.OnUi(() => Field<Button>(note, "okButton").PerformClick());
        }
    }
}
