using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Dialogs;
using Overlay;
using Xunit;
using static Quavarex.Tests.TestUi;

namespace Quavarex.Tests
{
    /// <summary>
    /// Server messages through the program's own connection and dispatch table (MessageHandlers),
    /// one test per family of handlers, then the framing and skipping rules the dispatch rests on.
    /// </summary>
    [Collection("Program")]
    public sealed class HandlersTests : IDisposable
    {
        private readonly ProgramFixture program;

        public HandlersTests(ProgramFixture program) => this.program = program;

        public void Dispose() => program.AssertNoUiErrors();

        private static string Message(string type, params object[] keysAndValues) =>
            ProgramFixture.Json(new object[] { StringTable.GetString426(), type }.Concat(keysAndValues).ToArray());

        private static object Item(string id, string name, int num) => new { id, name, num };

        private T Shown<T>(string text) where T : Form =>
            program.WaitForForm<T>(form => form.Controls.OfType<Control>().Any(control => control.Text.Contains(text)));

        private void Click(Form form, string buttonText) =>
            program.OnUi(() => form.Controls.OfType<Button>().First(button => button.Text == buttonText).PerformClick());

        [Fact]
        public void MapMessagesEnterTheMapAndAddMoveIndexAndRemoveItsObjects()
        {
            // An object from before is on the map; entering a map without it takes it off.
            program.Send(Message(StringTable.GameObjectType(), "no", 49, "name", "leftover"));
            program.WaitFor(() => OverlayForm.GameObjectMap().ContainsKey(49));
            program.Send(Message(StringTable.EnterMapType(), StringTable.GetNameKey(), "harbor", StringTable.GetString428(), 41,
                StringTable.ListKey(), new[] { new { no = 41L, name = "me", OX = 3, OY = 4 }, new { no = 42L, name = "other", OX = 5, OY = 6 } }));
            program.WaitFor(() => program.Form.MapName == "harbor" && program.Form.playerId == 41
                && OverlayForm.GameObjectMap().TryGetValue(42, out GameObject other) && other.OX == 5 && other.OY == 6);
            program.WaitFor(() => !OverlayForm.GameObjectMap().ContainsKey(49));

            // An object comes in, says something, and is sent again: the new fields replace the
            // old ones and its chat bubble stays.
            program.Send(Message(StringTable.GameObjectType(), "no", 43, "name", "newcomer", "OX", 1, "OY", 2, "chatColor", new[] { 255, 255, 255 }));
            program.WaitFor(() => OverlayForm.GameObjectMap().ContainsKey(43));
            program.Send(Message(StringTable.GetString498(), StringTable.GetString428(), 43, StringTable.GetString499(), "hello"));
            program.WaitFor(() => OverlayForm.GameObjectMap()[43].Chat == "hello");
            program.Send(Message(StringTable.GameObjectType(), "no", 43, "name", "renamed", "OX", 1, "OY", 2));
            program.WaitFor(() => OverlayForm.GameObjectMap()[43].name == "renamed" && OverlayForm.GameObjectMap()[43].Chat == "hello");

            // It moves to a cell, changes its sprite indices and leaves.
            program.Send(Message(StringTable.GetString500(), StringTable.GetString428(), 43, StringTable.GetString435(), 9, StringTable.GetString436(), 10));
            program.WaitFor(() => OverlayForm.GameObjectMap()[43].OX == 9 && OverlayForm.GameObjectMap()[43].OY == 10);
            program.Send(Message(StringTable.ObjectIndexType(), StringTable.GetString428(), 43, StringTable.GetIndexKey(), 2, StringTable.GetSubIndexKey(), 3));
            program.WaitFor(() => OverlayForm.GameObjectMap()[43].idx == 2 && OverlayForm.GameObjectMap()[43].idxs == 3);
            program.Send(Message(StringTable.RemoveObjectType(), StringTable.GetString428(), 43, StringTable.DelayKey(), 50));
            program.WaitFor(() => !OverlayForm.GameObjectMap().ContainsKey(43));
        }

        [Fact]
        public void WindowMessagesOpenAndFillTheirWindows()
        {
            // A shop opens with its offers in the grid, narrow for mode 1; a hide message for its
            // code closes it with a note.
            program.Send(Message(StringTable.StatusPanelType(), StringTable.TitleKey(), "Shats", StringTable.ModeKey(), 1,
                StringTable.ListKey(), new[] { new { saleNo = 100L, order = 0, id = "h1", name = "hat", salePrice = 50L }, new { saleNo = 101L, order = 1, id = "c1", name = "cap", salePrice = 70L } }));
            SalesForm sales = program.WaitForForm<SalesForm>();
            program.WaitFor(() => sales.Width == 270 && sales.CurrentTitle == "Shats"
                && sales.SaleGrid.Controls.OfType<SaleItemView>().Select(view => view.SaleItem?.name).Where(name => name != null).OrderBy(name => name).SequenceEqual(new[] { "cap", "hat" }));
            program.Send(Message(StringTable.HideWindowType(), StringTable.GetString428(), "Shats"));
            Click(Shown<MessageDialog>(StringTable.lwo()), StringTable.kiq());
            program.WaitFor(() => !sales.Visible);

            // An item's slot window opens with its items, and a catalog message for its key
            // refills it.
            program.Send(Message(StringTable.CaptureCallType(), StringTable.GetNameKey(), "box-1", StringTable.CaptionKey(), "Box", StringTable.kje(), 5,
                StringTable.TagKey(), "it9", StringTable.ListKey(), new Dictionary<string, object> { { "0", Item("it1", "sword", 0) }, { "2", Item("it2", "shield", 2) } }));
            DeckPanel deck = program.WaitForForm<DeckPanel>(form => form.Key == "box-1");
            program.WaitFor(() => deck.Text == "Box" && deck.ItemId == "it9" && deck.Slots.Length == 5 && deck.Slots[2].Item.name == "shield");
            program.Send(Message(StringTable.GameCatalogType(), StringTable.jsr(), "box-1", StringTable.ListKey(), new Dictionary<string, object> { { "1", Item("it3", "bow", 1) } }));
            program.WaitFor(() => deck.Slots[1].Item?.name == "bow" && deck.Slots[2].Item == null);
            program.OnUi(() => deck.Close());

            // A table window lists its players; a player-list message fills both lists.
            program.Send(Message(StringTable.TableWindowType(), StringTable.GetString428(), 12, StringTable.GetNameKey(), "table 12",
                StringTable.ListKey(), new[] { new { Name = "p1" }, new { Name = "p2" } }, StringTable.PrivateKey(), true));
            App.Ui.ReminderForm table = program.WaitForForm<App.Ui.ReminderForm>(form => form.Text == "table 12");
            program.WaitFor(() => table.ParentId == 12);
            program.Send(Message(StringTable.PlayerListsType(),
                StringTable.ListKey(), new[] { new Dictionary<string, object> { { StringTable.GetIndexKey(), 1 }, { StringTable.GetNameKey(), "alice" } } },
                StringTable.DataKey(), new[] { new Dictionary<string, object> { { StringTable.GetNameKey(), "bob" } } }));
            PlayerListForm players = program.WaitForForm<PlayerListForm>();
            program.WaitFor(() => string.Join(",", players.Controls.OfType<ListView>().Select(list => string.Join("/", list.Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text)))) == "alice,bob");

            // The inventory comes by slot number and the inventory grid shows it.
            program.Send(Message(StringTable.InventoryType(), StringTable.ListKey(), new[] { Item("p1", "potion", 28), Item("r1", "rope", 29) }));
            program.WaitFor(() => OverlayForm.GameItems.TryGetValue(28, out GameItem potion) && potion.name == "potion"
                && AllControls(OverlayForm.GetSettingsForm().Candidates).OfType<ItemSlot>().Any(slot => slot.SlotNumber == 29 && slot.Item?.name == "rope"));
            program.OnUi(() => { table.Hide(); players.Hide(); });
        }

        [Fact]
        public void NoticesAndConfirmationsAskTheUserAndAnswerTheServer()
        {
            // A join request answered Yes sends its value back.
            program.ClearReceived();
            program.Send(Message(StringTable.JoinRequestType(), StringTable.GetString499(), "join table 8?", StringTable.GetString428(), "8"));
            Click(Shown<MessageDialog>("join table 8?"), StringTable.ocn());
            program.Receive("\"" + StringTable.GetString1958() + "\"", "\"8\"");

            // A consent question answered No sends "false" with its value.
            program.Send(Message(StringTable.ConsentNoticeType(), StringTable.GetString499(), "share your list?", StringTable.GetString428(), "10"));
            Click(Shown<MessageDialog>("share your list?"), StringTable.oco());
            program.Receive("\"" + StringTable.GetString1174() + "\"", "\"false\"", "\"10\"");

            // A dialog choice that asks for text sends what was typed.
            program.Send(Message(StringTable.DialogChoiceType(), StringTable.GetActionKey(), StringTable.lww()));
            InputDialog input = program.WaitForForm<InputDialog>();
            program.OnUi(() => { input.Controls.OfType<TextBox>().First().Text = "room 5"; ((Button)input.AcceptButton).PerformClick(); });
            program.Receive("\"" + StringTable.lwz() + "\"", "\"room 5\"");

            // A report is shown until the user closes it.
            program.Send(Message(StringTable.ReportType(), StringTable.GetString499(), "weekly report"));
            MessageDialog report = Shown<MessageDialog>("weekly report");
            Click(report, StringTable.kiq());
            program.WaitFor(() => !report.Visible);

            // A coloured notice goes into the chat log.
            program.Send(Message(StringTable.ColoredMessageType(), StringTable.TitleKey(), "Event", StringTable.GetString499(), "double points today", StringTable.GetString88(), "#00ff00"));
            program.WaitFor(() => program.Form.chatLog.Text.Contains("double points today"));
        }

        [Fact]
        public void PickerAndDelayedSendMessagesAnswerTheServer()
        {
            // The item picker sends the slot number of the picked item.
            program.ClearReceived();
            program.Send(Message(StringTable.ItemPickerType(), StringTable.TitleKey(), "pick one",
                StringTable.ListKey(), new Dictionary<string, object> { { "0", Item("it1", "sword", 0) }, { "2", Item("it2", "shield", 2) } }));
            ItemPickerForm picker = program.WaitForForm<ItemPickerForm>(form => form.Text == "pick one");
            program.OnUi(() => { picker.Controls.OfType<ListBox>().First().SelectedIndex = 1; ((Button)picker.AcceptButton).PerformClick(); });
            program.Receive("\"" + StringTable.ItemPickerType() + "\"", "\"2\"");

            // A delayed send goes out under its label once its wait is over.
            program.Send(Message(StringTable.DelayedSendType(), StringTable.DelayKey(), 50, StringTable.GetNameKey(), "wake-up"));
            program.Receive("\"" + StringTable.GetString426() + "\":\"wake-up\"");
        }

        [Fact]
        public void AnUploadAsksTheServerForItsInputAndWaitsForTheReply()
        {
            // A file dropped on the chat opens the upload window; its upload button asks the server
            // first, and an empty answer stops the upload with a note.
            string file = Path.Combine(Path.GetTempPath(), "handlers-upload.txt");
            File.WriteAllText(file, "x");
            program.ClearReceived();
            DragEventArgs drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
            program.BeginOnUi(() =>
                typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(program.Form.chatLog, new object[] { drop }));
            UploadForm upload = program.WaitForForm<UploadForm>();
            program.OnUi(() => AllControls(upload).OfType<Button>().First(button => button.Text == StringTable.mrv()).PerformClick());
            program.Receive("\"" + StringTable.InputRequestType() + "\"");
            program.Send(Message(StringTable.InputRequestType(), StringTable.GetString428(), ""));
            Click(Shown<MessageDialog>(StringTable.oej()), StringTable.kiq());
            program.OnUi(() => upload.Close());
            program.WaitFor(() => !upload.Visible);
        }

        [Fact]
        public void UnknownTypesAndBrokenLinesAreSkippedAndLaterMessagesStillArrive()
        {
            program.Send(Message("no-such-type", StringTable.GetString428(), 1));
            program.Send("{\"x\":1}");
            program.Send("not json at all");
            program.Send(Message(StringTable.GameObjectType(), "no", 61, "name", "after"));
            program.WaitFor(() => OverlayForm.GameObjectMap().TryGetValue(61, out GameObject found) && found.name == "after");
        }

        [Fact]
        public void AMessageCutAcrossReadsAndTwoMessagesInOneReadEachArriveWhole()
        {
            // Cut in the middle of a two-byte character: the first read ends half-way through it.
            string head = "{\"" + StringTable.GetString426() + "\":\"" + StringTable.GameObjectType() + "\",\"no\":62,\"name\":\"caf";
            byte[] line = Encoding.UTF8.GetBytes(head + "\u00e9\"}" + StringTable.GetString72());
            int cut = Encoding.UTF8.GetByteCount(head) + 1;
            program.SendBytes(line.Take(cut).ToArray());
            Thread.Sleep(300);
            program.SendBytes(line.Skip(cut).ToArray());
            program.WaitFor(() => OverlayForm.GameObjectMap().TryGetValue(62, out GameObject found) && found.name == "caf\u00e9");

            program.Send(Message(StringTable.GameObjectType(), "no", 63, "name", "first") + StringTable.GetString72() + Message(StringTable.GameObjectType(), "no", 64, "name", "second"));
            program.WaitFor(() => OverlayForm.GameObjectMap().ContainsKey(63) && OverlayForm.GameObjectMap().ContainsKey(64));
        }
    }
}
