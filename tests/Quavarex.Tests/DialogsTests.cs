using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Strings;
using Overlay;
using Xunit;
using static Quavarex.Tests.TestUi;

namespace Quavarex.Tests
{
    [Collection("Program")]
    public sealed class DialogsTests : IDisposable
    {
        private readonly ProgramFixture program;

        public DialogsTests(ProgramFixture program) => this.program = program;

        public void Dispose() => program.AssertNoUiErrors();

        /// <summary>
        /// Clicks the button of a shown window whose text is the given one, as a user does. The click
        /// is posted to the UI thread, so a modal window it opens does not hold up the test.
        /// </summary>
        private void Click(Form form, string text)
        {
            Button button = program.OnUi(() => AllControls(form).OfType<Button>().First(b => b.Text == text));
            program.BeginOnUi(button.PerformClick);
        }

        /// <summary>Raises a mouse event of a control through its own On... method, as the window system does.</summary>
        private static void Mouse(Control control, string onEvent, MouseButtons buttons, int x, int y)
        {
            Raise(control, onEvent, new MouseEventArgs(buttons, 1, x, y, 0));
        }

        [Fact]
        public void ShopManagerChoiceAndItsInputGoToTheServer()
        {
            // The server asks what to do with slot 3: the shop manager offers four actions; "add"
            // asks for a number, which goes back as the slot's new index.
            program.ClearReceived();
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.GameStartType(), StringTable.GetNameKey(), "stall",
                StringTable.GetIndexKey(), 2, StringTable.GetSubIndexKey(), 1, StringTable.GetLevelKey(), 4, StringTable.GetString428(), 3));
            Dialogs.ShopManagerDialog manager = program.WaitForForm<Dialogs.ShopManagerDialog>();
            Click(manager, StringTable.ocq());
            Dialogs.InputDialog input = program.WaitForForm<Dialogs.InputDialog>();
            program.OnUi(() => AllControls(input).OfType<TextBox>().First().Text = "12");
            Click(input, StringTable.kiq());
            program.Receive("\"" + StringTable.SlotIndexType() + "\"", "\"" + StringTable.ActionSlotKey() + "\":\"3\"", "\"" + StringTable.ActionIndexKey() + "\":\"12\"");

            // A server question answered Yes in the confirm dialog sends the answer with its id;
            // a notice shows in the message dialog and closes with OK.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.DialogChoiceType(), StringTable.GetActionKey(), StringTable.lxb(),
                StringTable.GetString255(), "sure?", StringTable.lxc(), "q7"));
            Dialogs.MessageDialog confirm = program.WaitForForm<Dialogs.MessageDialog>(d => d.Text == StringTable.lwy());
            Click(confirm, StringTable.ocn());
            program.Receive("\"" + StringTable.lxd() + "\"", "\"q7\"");
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.PanelNoticeType(), StringTable.GetString255(), "notice text"));
            Dialogs.MessageDialog notice = program.WaitForForm<Dialogs.MessageDialog>(d => AllControls(d).Any(c => c.Text == "notice text"));
            Click(notice, StringTable.kiq());
            program.WaitFor(() => notice.IsDisposed);
        }

        private static string Awards(params object[] awards) => System.Text.Json.JsonSerializer.Serialize(awards);

        private Dialogs.AwardDetailForm ShowProfileCard(int id, string name, string awards)
        {
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.InventoryPanelType(), StringTable.GetIdKey(), id,
                StringTable.GetNameKey(), name, StringTable.GetDetailKey(), "rank", StringTable.GetRarityKey(), "date",
                StringTable.GetNoteKey(), "note", StringTable.ListKey(), awards));
            return program.WaitForForm<Dialogs.AwardDetailForm>(f => f.nameTextBox.Text == name);
        }

        [Fact]
        public void ProfileCardMemoAndCommentGoToTheServer()
        {
            program.ClearReceived();
            Dialogs.AwardDetailForm card = ShowProfileCard(42, "bob", Awards());

            // The profile button asks the server about the player; its answer opens the memo, which
            // is saved trimmed under the player's id.
            Click(card, StringTable.GetString2811());
            program.Receive("\"" + StringTable.ShowProfileType() + "\"", "\"" + StringTable.ActionItemKey() + "\":\"42\"");
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.InventoryTextType(), StringTable.GetString499(), "old memo"));
            Dialogs.NoteEditorForm memo = program.WaitForForm<Dialogs.NoteEditorForm>();
            TextBox memoBox = program.OnUi(() => AllControls(memo).OfType<TextBox>().First());
            Assert.Equal("old memo", program.OnUi(() => memoBox.Text));
            program.OnUi(() => memoBox.Text = "  new memo ");
            Click(memo, StringTable.mkm());
            program.Receive("\"" + StringTable.SaveNoteType() + "\"", "\"" + StringTable.ActionItemKey() + "\":\"42\"", "\"new memo\"");

            // The comment button opens the report form; a confirmed comment goes to the server and
            // the card closes with a notice.
            Click(card, StringTable.GetString2815());
            Dialogs.CommentForm comment = program.WaitForForm<Dialogs.CommentForm>();
            program.OnUi(() => AllControls(comment).OfType<TextBox>().First().Text = "rude in chat");
            Click(comment, StringTable.SubmitButtonText());
            Click(program.WaitForForm<Dialogs.MessageDialog>(d => d.Text == StringTable.ConfirmTitle()), StringTable.ocn());
            program.Receive("\"" + StringTable.SubmitCommentType() + "\"", "\"42\"", "\"rude in chat\"");
            Dialogs.MessageDialog done = program.WaitForForm<Dialogs.MessageDialog>(d => d.Text == StringTable.GetString529());
            Click(done, StringTable.kiq());
            program.WaitFor(() => done.IsDisposed && !card.Visible);
        }

        [Fact]
        public void ProfileCardBlocksThePlayerOnceAndDropsTheirChat()
        {
            // The block list is a file of names, one a line, that the chat reads again; it starts
            // empty here. (A name added to a list that has names is joined with the table's line
            // separator, entry 2423, which a placeholder cannot stand for.)
            string listFile = StringTable.GetString259();
            string before = System.IO.File.Exists(listFile) ? System.IO.File.ReadAllText(listFile) : null;
            System.IO.File.WriteAllText(listFile, "");
            try
            {
                Dialogs.AwardDetailForm card = ShowProfileCard(44, "dave", Awards());
                Click(card, StringTable.GetString2813());
                Click(program.WaitForForm<Dialogs.MessageDialog>(d => d.Text == StringTable.GetString2789()), StringTable.ocn());
                Dialogs.MessageDialog blocked = program.WaitForForm<Dialogs.MessageDialog>(d => d.Text == StringTable.GetString2792());
                Click(blocked, StringTable.kiq());
                program.WaitFor(() => blocked.IsDisposed && !card.Visible && program.Form.Names.Contains("dave"));

                // dave's chat no longer shows; another player's does.
                program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.EnterMapType(), StringTable.GetNameKey(), "plaza", StringTable.GetString428(), 7,
                    StringTable.ListKey(), new[] { new { no = 7L, name = "tester", chatColor = new[] { 255, 255, 255 } }, new { no = 9L, name = "dave", chatColor = new[] { 255, 255, 255 } } }));
                program.WaitFor(() => OverlayForm.GameObjectMap().ContainsKey(9));
                program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.GetString498(), StringTable.GetString428(), 9, StringTable.GetString499(), "spam from dave"));
                program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.GetString498(), StringTable.GetString428(), 7, StringTable.GetString499(), "after dave"));
                program.WaitFor(() => program.Form.chatLog.Text.Contains("after dave"));
                Assert.DoesNotContain("spam from dave", program.OnUi(() => program.Form.chatLog.Text));

                // Blocking him again only says he is listed already.
                card = ShowProfileCard(44, "Dave", Awards());
                Click(card, StringTable.GetString2813());
                Click(program.WaitForForm<Dialogs.MessageDialog>(d => d.Text == StringTable.GetString2789()), StringTable.ocn());
                Dialogs.MessageDialog listed = program.WaitForForm<Dialogs.MessageDialog>(d => d.Text == StringTable.GetString529());
                Click(listed, StringTable.kiq());
                program.WaitFor(() => listed.IsDisposed);
                Assert.Single(System.IO.File.ReadAllLines(listFile), line => line.Trim().Equals("dave", StringComparison.OrdinalIgnoreCase));
                program.OnUi(() => card.Close());
            }
            finally
            {
                if (before == null)
                    System.IO.File.Delete(listFile);
                else
                    System.IO.File.WriteAllText(listFile, before);
                program.OnUi(() => program.Form.LoadWordLists());
            }
        }

        [Fact]
        public void ProfileCardShowsAwardsAndTheStatusWindowSavesTheirOrder()
        {
            // Another player's card lists the awards it is sent, leaving out the hidden ones; each
            // icon comes from the web server the settings name, its dark pixels drawn white.
            string awards = Awards(new { Id = "a1", Title = "first", Max = 3, Hit = 3, Img = "medal-" + Guid.NewGuid().ToString("N") },
                new { Id = "a2", Title = "second", Img = "" }, new { Id = "a3", Title = "third", Hidden = true });
            string icon = System.Text.Json.JsonDocument.Parse(awards).RootElement[0].GetProperty("Img").GetString();
            // The web server is this machine (a plain listener that answers one GET).
            var web = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            web.Start();
            WriteSetting(StringTable.WebBaseKey(), "http://127.0.0.1:" + ((System.Net.IPEndPoint)web.LocalEndpoint).Port + "/");
            try
            {
                Dialogs.AwardDetailForm card = ShowProfileCard(43, "carol", awards);
                program.WaitFor(() => AwardRows(card).Select(r => r.id).SequenceEqual(new[] { "a1", "a2" }));
                // Each shown award asks for its icon (its image name, else its id); the first one's is a PNG.
                var asked = new System.Collections.Generic.List<string>();
                for (int i = 0; i < 2; i++)
                {
                    IAsyncResult request = web.BeginAcceptTcpClient(null, null);
                    Assert.True(request.AsyncWaitHandle.WaitOne(10000), "no icon was asked of the web server");
                    using (System.Net.Sockets.TcpClient client = web.EndAcceptTcpClient(request))
                    using (System.Net.Sockets.NetworkStream stream = client.GetStream())
                    using (var bitmap = new System.Drawing.Bitmap(2, 1))
                    using (var png = new System.IO.MemoryStream())
                    {
                        var head = new System.Text.StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n"))
                            head.Append((char)stream.ReadByte());
                        string path = head.ToString().Split(' ')[1];
                        asked.Add(path);
                        bitmap.SetPixel(0, 0, System.Drawing.Color.FromArgb(255, 20, 30, 40));
                        bitmap.SetPixel(1, 0, System.Drawing.Color.FromArgb(255, 200, 0, 0));
                        bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                        bool found = path.Contains(icon);
                        byte[] answer = System.Text.Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\nContent-Type: image/png\r\nContent-Length: "
                            + (found ? png.Length : 0) + "\r\nConnection: close\r\n\r\n");
                        stream.Write(answer, 0, answer.Length);
                        if (found)
                            stream.Write(png.ToArray(), 0, (int)png.Length);
                    }
                }
                string iconBase = "/" + StringTable.AssetBaseUrl();
                Assert.Equal(new[] { iconBase + "a2" + StringTable.GetString247(), iconBase + icon + StringTable.GetString247() }, asked.OrderBy(a => a.Contains(icon)));
                program.WaitFor(() => AllControls(card).OfType<PictureBox>().Any(p => p.Image is System.Drawing.Bitmap b && b.Width == 2
                    && b.GetPixel(0, 0).ToArgb() == System.Drawing.Color.White.ToArgb() && b.GetPixel(1, 0).ToArgb() == System.Drawing.Color.FromArgb(255, 200, 0, 0).ToArgb()));
                program.OnUi(() => card.Close());
            }
            finally
            {
                WriteSetting(StringTable.WebBaseKey(), ProgramFixture.WebBase);
                web.Stop();
            }

            // The toolbar's status button opens the own status window; the server's award list
            // fills it, hidden awards below the separator. (Its refresh timer formats the money
            // with the table's number format, entry 71, which a placeholder cannot stand for.)
            program.ClearReceived();
            program.OnUi(() => OverlayForm.PeekOptionsPanel()?.Hide());
            program.ClickToolbar(4);
            Dialogs.StatusForm status = program.WaitForForm<Dialogs.StatusForm>();
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.AwardListType(), StringTable.CaptionKey(), "rank 5", StringTable.ListKey(), awards));
            program.WaitFor(() => status.RankValue.Text == "rank 5" && AwardRows(status).Count == 3);

            // Dragging the first award below the second saves the new order with the server.
            Panel first = program.OnUi(() => AwardPanelOf(status).Controls[0] as Panel);
            program.OnUi(() =>
            {
                Mouse(first, "OnMouseDown", MouseButtons.Left, 10, 10);
                Mouse(first, "OnMouseMove", MouseButtons.Left, 10, 30);
                Mouse(first, "OnMouseMove", MouseButtons.Left, 10, 60);
                Mouse(first, "OnMouseUp", MouseButtons.Left, 10, 60);
            });
            string saved = program.Receive("\"" + StringTable.SaveAwardOrderType() + "\"");
            Assert.True(saved.IndexOf("a2") < saved.IndexOf("a1") && saved.IndexOf("a1") < saved.IndexOf("a3"), saved);
            Assert.Equal(new[] { ("a2", false), ("a1", false), ("a3", true) }, AwardRows(status));

            // Its refresh button asks the server for the status again.
            Click(status, StringTable.RefreshButtonText());
            program.Receive("\"" + StringTable.StatusRequestType() + "\"");
            program.OnUi(() => status.Close());
        }

        [Fact]
        public void PetStatusShowsTheServersPetAndSendsItsCare()
        {
            // The server's pet status opens the pet window; for the owner it asks for the pet's
            // equipment, which fills the slots; the cleaning button goes to the server.
            program.ClearReceived();
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.ResultScreenType(), StringTable.GetNameKey(), "Momo",
                StringTable.GetScoreKey(), 40, StringTable.GetResultField1(), 80, StringTable.GetResultField2(), 120,
                StringTable.GetResultFlag2(), true, StringTable.GetResultField8(), 3, StringTable.GetResultFlag4(), true));
            Dialogs.CharacterStatusForm pet = program.WaitForForm<Dialogs.CharacterStatusForm>();
            program.WaitFor(() => AllControls(pet).OfType<Label>().Any(l => l.Text == "Momo")
                && AllControls(pet).OfType<ProgressBar>().Single().Value == 40 && AllControls(pet).OfType<ProgressBar>().Single().Maximum == 80
                && AllControls(pet).OfType<Label>().Any(l => l.Text == StringTable.kzd() + 3));
            program.Receive("\"" + StringTable.PetStateType() + "\"");
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.QuestItemsType(), StringTable.ListKey(),
                new System.Collections.Generic.Dictionary<string, object> { { "2", new { id = "collar", num = 2, type = 9, wear = 1 } } }));
            program.WaitFor(() => pet.slots[2].Item != null && pet.slots[2].Item.id == "collar" && pet.slots[0].Item == null);
            Click(pet, StringTable.mwx());
            program.Receive("\"" + StringTable.PetCareType() + "\"", "\"" + StringTable.lvv() + "\":\"true\"");
            program.OnUi(() => pet.Close());
        }

        [Fact]
        public void RefineCountdownTakesAnItemAndItsCloseStopsIt()
        {
            // The server starts the refine countdown: the window opens and counts while paused.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.CountdownTimerType(), StringTable.StartKey(), 1, StringTable.EndKey(), 60));
            Dialogs.CountdownForm countdown = program.WaitForForm<Dialogs.CountdownForm>();
            program.WaitFor(() => program.Form.isPaused && !countdown.RevealButton.Visible && countdown.ProgressBar.Maximum == 60);

            // A refinable item of the server's inventory (a stack of 2 in slot 11) dropped on its
            // first slot goes to the server and takes one from the stack.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.InventoryType(), StringTable.ListKey(), new[]
            {
                new { id = "ore", num = 11, cnt = 2, fileName = StringTable.GetString91(), fileNum = 80 }
            }));
            program.WaitFor(() => OverlayForm.GetSettingsForm().Candidates.FindSlot(11).Item?.id == "ore");
            program.ClearReceived();
            program.OnUi(() => Raise(Field<PictureBox>(countdown.GetSlots()[0], "dragPictureBox"), "OnDragDrop", new DragEventArgs(
                new DataObject(OverlayForm.GetSettingsForm().Candidates.FindSlot(11).Item), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move)));
            program.Receive("\"" + StringTable.StatsSlotType() + "\"", "\"" + StringTable.ActionSlotKey() + "\":\"0\"", "\"" + StringTable.ActionItemKey() + "\":\"11\"");
            program.WaitFor(() => countdown.GetSlots()[0].Item?.id == "ore" && OverlayForm.GameItems[11].cnt == 1);

            // Closing it tells the server to stop, empties the slots and ends the pause.
            program.ClearReceived();
            program.OnUi(() => countdown.Close());
            program.Receive("\"" + StringTable.CommandKey() + "\":\"" + StringTable.StopCommand() + "\"");
            program.WaitFor(() => !program.Form.isPaused && !countdown.Visible && countdown.GetSlots()[0].Item == null);
        }

        [Fact]
        public void SkillBoardRunsItsItemsAndTheirAliasesTypedInChat()
        {
            // The server's skill list opens the board, one card per skill.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.RemoteSetupType(), StringTable.StartKey(), 5, StringTable.ListKey(), new[]
            {
                Skill("heal", "Heal", 1, 0, true), Skill("shout", "Shout", 2, 1, true), Skill("fly", "Fly", 3, 0, false)
            }));
            Dialogs.ItemBoardForm board = program.WaitForForm<Dialogs.ItemBoardForm>();
            program.WaitFor(() => Cards(board).Count == 3);

            // A click on an enabled card without input runs it at once.
            program.ClearReceived();
            program.OnUi(() => Mouse(Cards(board)[0], "OnMouseUp", MouseButtons.Left, 5, 5));
            program.Receive("\"" + StringTable.RunBoardItemType() + "\"", "\"" + StringTable.ActionNameKey() + "\":\"heal\"");

            // A right click gives a card an alias; the command prefix and the alias typed in the
            // chat, with a text, run that card with the text. The board takes the prefix to be one
            // character, so under placeholders (entry 80 is longer) the alias carries the rest.
            string alias = StringTable.GetString80().Substring(1) + "yell";
            try
            {
                Panel shout = program.OnUi(() => Cards(board).First(c => ((LevelProgress)c.Tag).Title == "shout"));
                program.OnUi(() => Mouse(shout, "OnMouseUp", MouseButtons.Right, 5, 5));
                ContextMenuStrip menu = program.OnUi(() => (ContextMenuStrip)typeof(Dialogs.ItemBoardForm).GetField("_contextMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(board));
                ToolStripItem setAlias = program.OnUi(() => menu.Items.Cast<ToolStripItem>().First(i => i.Text == StringTable.nze()));
                program.BeginOnUi(() => { menu.Close(); setAlias.PerformClick(); });
                Form aliasInput = program.WaitForForm<Form>(f => f.Owner == board || f.Text.Contains("Shout"));
                program.OnUi(() => AllControls(aliasInput).OfType<TextBox>().First().Text = alias);
                Click(aliasInput, StringTable.kiq());
                program.WaitFor(() => aliasInput.IsDisposed || !aliasInput.Visible);

                program.ClearReceived();
                program.OnUi(() =>
                {
                    program.Form.inputBox.Text = StringTable.GetString80() + "yell hello all";
                    typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(program.Form.inputBox, new object[] { new KeyPressEventArgs('\r') });
                });
                string sent = program.Receive("\"" + StringTable.RunBoardItemType() + "\"");
                Assert.Contains("\"" + StringTable.ActionNameKey() + "\":\"shout\"", sent);
                Assert.Contains("\"hello all\"", sent);
                Assert.Equal(StringTable.GetString31(), program.OnUi(() => program.Form.inputBox.Text));
            }
            finally
            {
                // The alias is taken back the same way, so the aliases file is left as it was.
                Panel shout = program.OnUi(() => Cards(board).First(c => ((LevelProgress)c.Tag).Title == "shout"));
                program.OnUi(() =>
                {
                    Mouse(shout, "OnMouseUp", MouseButtons.Right, 5, 5);
                    ContextMenuStrip menu = (ContextMenuStrip)typeof(Dialogs.ItemBoardForm).GetField("_contextMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(board);
                    menu.Close();
                    menu.Items.Cast<ToolStripItem>().First(i => i.Text == StringTable.nzf()).PerformClick();
                    board.Close();
                });
            }
        }

        private static object Skill(string title, string name, int level, int offset, bool enabled) => new System.Collections.Generic.Dictionary<string, object>
        {
            { StringTable.mpv(), title }, { StringTable.khu(), name }, { StringTable.nll(), "caption" }, { StringTable.LoadString3493(), "" },
            { StringTable.lyw(), level }, { StringTable.LoadString3494(), 0 }, { StringTable.lyj(), 5 }, { StringTable.LoadString3495(), offset },
            { StringTable.LoadString3496(), enabled }
        };

        private System.Collections.Generic.List<Panel> Cards(Dialogs.ItemBoardForm board) => program.OnUi(() =>
            AllControls(board).OfType<Panel>().Where(p => p.Tag is LevelProgress).ToList());

        private static void WriteSetting(string key, string value) =>
            OverlayForm.WritePrivateProfileString(OverlayForm.ResolveConfigDirectory(), key, value, Application.StartupPath + StringTable.GetString330());

        [Fact]
        public void JobMenuShowsTheServersJobsAndStartsTheChosenOne()
        {
            // The server's job list fills the job menu, the first job selected. (The selected job's
            // icon comes from the job tile set, whose hidden signature no file can match under
            // placeholders: the menu's update stops there, after the title and the experience.)
            // No job order is saved in the settings yet, so the jobs keep the server's order.
            WriteSetting(StringTable.GetString3352(), null);
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.JobListType(), StringTable.GetString1965(), new[]
            {
                Job(2, 37, 120, 3), Job(3, 5, 10, 1)
            }));
            Dialogs.JobMenuForm menu = program.OnUi(() => OverlayForm.GetAchievementForm());
            program.WaitFor(() => menu.Jobs.Count == 2 && menu.TitleLabel.Text == menu.Jobs[0].Title && menu.ExpProgressBar.Maximum == 120 && menu.ExpProgressBar.Value == 37);

            // Btn_Work (a toggle, so the menu is hidden first) opens the menu; a click on the second
            // tile selects that job (posted, as a click comes through the message loop), and Start
            // asks the server for it.
            program.ClearReceived();
            program.OnUi(() => menu.Hide());
            program.ClickToolbar(2);
            program.WaitFor(() => menu.Visible);
            Control tile = program.OnUi(() => menu.SecondSlot.Controls[0]);
            program.BeginOnUi(() =>
            {
                Mouse(tile, "OnMouseDown", MouseButtons.Left, 3, 3);
                Mouse(tile, "OnMouseUp", MouseButtons.Left, 3, 3);
            });
            program.WaitFor(() => menu.SelectedIndex == 1 && menu.TitleLabel.Text == menu.Jobs[1].Title && menu.ExpProgressBar.Maximum == 10);
            Click(menu, StringTable.GetString3367());
            program.Receive("\"" + StringTable.GetString3359() + "\"", "\"" + StringTable.GetString833() + "\":\"3\"");
            program.WaitFor(() => !menu.Visible);
            program.ExpectUiError<System.IO.FileNotFoundException>("JobMenuForm.ShowSelectedJob");
        }

        private static object Job(int workId, int exp, int expMax, int level) => new System.Collections.Generic.Dictionary<string, object>
        {
            { StringTable.GetString1966(), workId }, { StringTable.GetString1967(), exp }, { StringTable.GetString1968(), expMax }, { StringTable.GetString1969(), level }
        };

        private Dialogs.AwardPanel AwardPanelOf(Form form) => program.OnUi(() => AllControls(form).OfType<Dialogs.AwardPanel>().First());

        private System.Collections.Generic.List<(string id, bool hidden)> AwardRows(Form form) => program.OnUi(() =>
            AllControls(form).OfType<Dialogs.AwardPanel>().First().Controls.Cast<Control>()
                .Select(c => c.Tag).OfType<Quavarex.Component.AwardData>().Select(a => (a.Id, a.Hidden)).ToList());
    }
}
