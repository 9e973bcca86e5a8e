using System;
using System.Collections.Generic;
using System.Globalization;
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
    [Collection("Program")]
    public sealed class ChatTests : IDisposable
    {
        private readonly ProgramFixture program;

        public ChatTests(ProgramFixture program) => this.program = program;

        public void Dispose() => program.AssertNoUiErrors();

        [Fact]
        public void PrivateMessagesListReadSendSearchAndDelete()
        {
            ChatForm chat = ShowChat();
            // Other tests' groups would add their unread counts to the badge.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.AuthTokenType(), StringTable.lvy(), new object[0]));
            program.OnUi(() => Raise(Field<Button>(chat, "messagesTabButton"), "OnClick", EventArgs.Empty));

            // The thread list arrives; the unread counts add up on the main window's badge.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.RecordType(), StringTable.GetString1974(), 0, StringTable.GetString1973(), new[]
            {
                Thread("홍길동", "hello", 3),
                Thread("김철수", "bye", 0)
            }));
            Until(() => ThreadPanel(chat, "홍길동") != null && ThreadPanel(chat, "김철수") != null);
            Until(() => Badge() == 3);

            // Clicking a thread asks for its first page and clears its unread count.
            program.ClearReceived();
            program.OnUi(() => Raise(ThreadPanel(chat, "홍길동"), "OnClick", EventArgs.Empty));
            program.Receive(Pair(StringTable.GetString426(), StringTable.ThreadPageType()), Pair(StringTable.ActionNameKey(), "홍길동"), Pair(StringTable.ActionIndexKey(), "0"), Pair(StringTable.ActionCountKey(), "50"));
            Until(() => Badge() == 0);

            // The page becomes the thread's messages (drawing them stops at the date chip: UpToBubble).
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.ServerUpdateType(), StringTable.kkv(), "홍길동", StringTable.kkw(), 0, StringTable.lvw(), true, StringTable.lvx(), new[]
            {
                Message(11, "홍길동", "first", false)
            }));
            Until(() => StoredTexts(chat, "홍길동").SequenceEqual(new[] { "first" }));

            // Enter sends the typed text, which is kept and becomes the thread's preview.
            program.ClearReceived();
            UpToBubble(() =>
            {
                TextBox box = Field<TextBox>(chat, "messageTextBox");
                box.Text = "hello there";
                Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            });
            program.Receive(Pair(StringTable.GetString426(), StringTable.ThreadSendType()), Pair(StringTable.ActionNameKey(), "홍길동"), Pair(StringTable.GetString428(), "hello there"));
            Until(() => StoredTexts(chat, "홍길동").Last() == "hello there" && Texts(ThreadPanel(chat, "홍길동")).Contains("hello there"));

            // A message of the open thread arrives: kept and previewed, not counted unread.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.RecordEntryType(), StringTable.GetString1874(), "홍길동", StringTable.GetString255(), "incoming",
                StringTable.GetString909(), 13, StringTable.GetString1875(), "2024-05-01 10:00:00", StringTable.GetString902(), 0));
            Until(() => StoredTexts(chat, "홍길동").Last() == "incoming" && Texts(ThreadPanel(chat, "홍길동")).Contains("incoming"));
            Assert.DoesNotContain("1", program.OnUi(() => Texts(ThreadPanel(chat, "홍길동"))));

            // Enter in the search box opens the thread of the typed name. (Its suggestions append
            // the IME's composition, entry 31 when there is none, so they find nothing here.)
            program.ClearReceived();
            program.OnUi(() =>
            {
                TextBox box = Field<TextBox>(chat, "searchTextBox");
                box.Text = "김철수";
                Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            });
            program.Receive(Pair(StringTable.GetString426(), StringTable.ThreadPageType()), Pair(StringTable.ActionNameKey(), "김철수"));

            // Deleting a thread asks the server and drops it from the list.
            program.ClearReceived();
            program.OnUi(() => Raise(ThreadPanel(chat, "홍길동"), "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0)));
            ChooseMenuItem(StringTable.mzc());
            Confirm();
            program.Receive(Pair(StringTable.GetString426(), StringTable.ThreadDeleteType()), Pair(StringTable.ActionNameKey(), "홍길동"));
            Until(() => ThreadPanel(chat, "홍길동") == null);
        }

        [Fact]
        public void FilesAreRefusedWithoutAnOpenThreadOrWhenNotImages()
        {
            ChatForm chat = ShowChat();
            // The Groups tab closes the open thread; back on Messages the attach button refuses.
            program.OnUi(() =>
            {
                Raise(Field<Button>(chat, "groupsTabButton"), "OnClick", EventArgs.Empty);
                Raise(Field<Button>(chat, "messagesTabButton"), "OnClick", EventArgs.Empty);
            });
            program.BeginOnUi(Field<Button>(chat, "attachButton").PerformClick);
            CloseMessage(StringTable.nai());

            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.RecordType(), StringTable.GetString1974(), 0, StringTable.GetString1973(), new[] { Thread("pen pal", "hi", 0) }));
            Until(() => ThreadPanel(chat, "pen pal") != null);
            program.OnUi(() => Raise(ThreadPanel(chat, "pen pal"), "OnClick", EventArgs.Empty));

            // Another kind of file is refused while dragged and when dropped.
            string text = Path.Combine(Path.GetTempPath(), "chat-test.txt");
            File.WriteAllText(text, "not an image");
            Assert.Equal(DragDropEffects.None, program.OnUi(() => DragOver(chat, text)));
            program.ClearReceived();
            program.BeginOnUi(() => Drop(chat, text));
            CloseMessage(StringTable.nal());

            // Nothing went out: the next message sent is the text typed afterwards.
            UpToBubble(() =>
            {
                TextBox box = Field<TextBox>(chat, "messageTextBox");
                box.Text = "only text";
                Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            });
            Assert.Contains(Pair(StringTable.GetString426(), StringTable.ThreadSendType()), program.Receive(StringTable.GetString426()));
        }

        [Fact]
        public void GroupChatsListOpenSendCreateRenameClearDelete()
        {
            ChatForm chat = ShowChat();
            program.OnUi(() => Raise(Field<Button>(chat, "messagesTabButton"), "OnClick", EventArgs.Empty));
            program.ClearReceived();
            program.OnUi(() => Field<Button>(chat, "groupsTabButton").PerformClick());
            program.Receive(Pair(StringTable.GetString426(), StringTable.GroupListType()));

            // The group list arrives: name and member count, and the owner's mark.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.AuthTokenType(), StringTable.lvy(), new[]
            {
                Group(5, "team", 3, 2, true),
                Group(6, "club", 8, 0, false)
            }));
            Until(() => ThreadPanel(chat, 5) != null && ThreadPanel(chat, 6) != null);
            Assert.Contains("team", program.OnUi(() => Texts(ThreadPanel(chat, 5))[0]));
            Assert.Contains(StringTable.naz(), program.OnUi(() => Texts(ThreadPanel(chat, 5))));

            // Clicking a group asks for its first page. (Its page stores nothing before drawing,
            // which stops at the date chip: UpToBubble.)
            program.ClearReceived();
            program.OnUi(() => Raise(ThreadPanel(chat, 5), "OnClick", EventArgs.Empty));
            program.Receive(Pair(StringTable.GetString426(), StringTable.GroupPageType()), Pair(StringTable.ActionItemKey(), "5"), Pair(StringTable.ActionIndexKey(), "0"), Pair(StringTable.ActionCountKey(), "50"));

            // The send button sends the typed text to the group.
            program.ClearReceived();
            UpToBubble(() =>
            {
                Field<TextBox>(chat, "messageTextBox").Text = "hi team";
                Field<Button>(chat, "sendButton").PerformClick();
            });
            program.Receive(Pair(StringTable.GetString426(), StringTable.GroupSendType()), Pair(StringTable.ActionItemKey(), "5"), Pair(StringTable.GetString428(), "hi team"));

            // A message of the open group arrives: it becomes the group's preview, not counted unread.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.MatchResultType(), StringTable.kqa(), 5, StringTable.kkz(), 23, StringTable.lwc(), "bob",
                StringTable.GetString255(), "see you", StringTable.kks(), 0, StringTable.lwd(), "2024-05-01 10:00:00"));
            Until(() => Groups(chat)[5].GetPreview() == "see you");
            Assert.Equal(0, program.OnUi(() => Groups(chat)[5].GetUnreadCount()));

            // Creating a group sends the name typed into the prompt.
            program.ClearReceived();
            program.BeginOnUi(Field<Button>(chat, "createGroupButton").PerformClick);
            AnswerPrompt(StringTable.naw(), "new team");
            program.Receive(Pair(StringTable.GetString426(), StringTable.GroupCreateType()), Pair(StringTable.GetString428(), "new team"));

            // The group's menu renames it, clears it (its owner may) and deletes it.
            program.ClearReceived();
            program.OnUi(() => Raise(ThreadPanel(chat, 5), "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0)));
            ChooseMenuItem(StringTable.mzg());
            AnswerPrompt(StringTable.mzg(), "renamed");
            program.Receive(Pair(StringTable.GetString426(), StringTable.GroupRenameType()), Pair(StringTable.ActionItemKey(), "5"), Pair(StringTable.GetString428(), "renamed"));

            program.OnUi(() => Raise(ThreadPanel(chat, 5), "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0)));
            ChooseMenuItem(StringTable.mzi());
            Confirm();
            program.Receive(Pair(StringTable.GetString426(), StringTable.GroupClearType()), Pair(StringTable.ActionItemKey(), "5"));

            program.OnUi(() => Raise(ThreadPanel(chat, 5), "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0)));
            ChooseMenuItem(StringTable.mzh());
            Confirm();
            program.Receive(Pair(StringTable.GetString426(), StringTable.GroupDeleteType()), Pair(StringTable.ActionItemKey(), "5"));

            // The server's answer removes the group and closes it.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.MoneyType(), StringTable.kqa(), 5));
            Until(() => ThreadPanel(chat, 5) == null && Field<int?>(chat, "selectedGroupId") == null);
        }

        [Fact]
        public void ServerRepliesFillTheHiddenWindowEachOnItsOwnTab()
        {
            ChatForm chat = ShowChat();
            program.OnUi(() => Raise(Field<Button>(chat, "groupsTabButton"), "OnClick", EventArgs.Empty));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.AuthTokenType(), StringTable.lvy(), new[] { Group(7, "crew", 2, 0, false) }));
            Until(() => ThreadPanel(chat, 7) != null);
            program.OnUi(() => chat.Hide());

            // A private message, a page for its thread (not open, so dropped) and a message of a
            // group not open arrive while the Groups tab shows: the group's count rises, the list
            // keeps showing groups only, and the thread keeps the one message.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.RecordEntryType(), StringTable.GetString1874(), "newcomer", StringTable.GetString255(), "psst",
                StringTable.GetString909(), 31, StringTable.GetString1875(), "2024-05-01 10:00:00", StringTable.GetString902(), 0));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.ServerUpdateType(), StringTable.kkv(), "newcomer", StringTable.kkw(), 0, StringTable.lvw(), true, StringTable.lvx(), new[]
            {
                Message(30, "newcomer", "older", false)
            }));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.MatchResultType(), StringTable.kqa(), 7, StringTable.kkz(), 32, StringTable.lwc(), "amy",
                StringTable.GetString255(), "news", StringTable.kks(), 0, StringTable.lwd(), "2024-05-01 11:00:00"));
            Until(() => ThreadPanel(chat, 7) != null && Texts(ThreadPanel(chat, 7)).Contains("1") && Texts(ThreadPanel(chat, 7)).Contains("news"));
            Assert.True(program.OnUi(() => Field<Control>(chat, "threadListPanel").Controls.Cast<Control>().All(panel => panel.Tag is int)));
            Assert.Equal(new[] { "psst" }, program.OnUi(() => StoredTexts(chat, "newcomer")));

            // The Messages tab lists the new thread with its unread count.
            program.OnUi(() => Raise(Field<Button>(chat, "messagesTabButton"), "OnClick", EventArgs.Empty));
            Until(() => ThreadPanel(chat, "newcomer") != null && Texts(ThreadPanel(chat, "newcomer")).Contains("1"));

            // The member list of a group, the server's answer to its menu's first item, shows in a
            // message window.
            program.OnUi(() => Raise(Field<Button>(chat, "groupsTabButton"), "OnClick", EventArgs.Empty));
            Until(() => ThreadPanel(chat, 7) != null);
            program.ClearReceived();
            program.OnUi(() => Raise(ThreadPanel(chat, 7), "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0)));
            ChooseMenuItem(StringTable.mzf());
            program.Receive(Pair(StringTable.GetString426(), StringTable.GroupOpenType()), Pair(StringTable.ActionItemKey(), "7"));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.PlayerStatusType(), StringTable.kqa(), 7, StringTable.lvz(), "crew", StringTable.lwa(), "about",
                StringTable.lwb(), new[] { new Dictionary<string, object> { { StringTable.mzl(), "amy" }, { StringTable.nap(), true } }, new Dictionary<string, object> { { StringTable.mzl(), "ben" } } }));
            MessageDialog members = program.WaitForForm<MessageDialog>(dialog => dialog.Text == StringTable.nat());
            string text = program.OnUi(() => Field<Label>(members, "messageLabel").Text);
            Assert.Contains("amy" + StringTable.naq(), text);
            Assert.Contains("ben", text);
            program.OnUi(() => Field<Button>(members, "okButton").PerformClick());

            // Being removed from a group: a notice, then the group leaves the list.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.LogoutType(), StringTable.kqa(), 7));
            MessageDialog notice = program.WaitForForm<MessageDialog>(dialog => Field<Label>(dialog, "messageLabel").Text == StringTable.lwh());
            program.OnUi(() => Field<Button>(notice, "okButton").PerformClick());
            Until(() => ThreadPanel(chat, 7) == null);
        }

        [Fact]
        public void ManagementWindowLoadsFromTheServerAndItsButtonsSendRequests()
        {
            // F3 opens the window, which asks for the profile.
            program.OnUi(() => OverlayForm.GetOverlayPanel().Hide());
            program.ClearReceived();
            program.OnUi(() => Raise(program.Form, "OnKeyDown", new KeyEventArgs(Keys.F3)));
            LeaderboardView view = program.WaitForForm<LeaderboardView>();
            program.Receive(Pair(StringTable.GetString426(), StringTable.LeaderboardRefreshType()));

            // Without a profile the window offers to make one with the typed name.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.PanelGssType(), StringTable.GetString2871(), false));
            Until(() => Field<Panel>(view, "loadingPanel").Visible);
            program.ClearReceived();
            program.OnUi(() =>
            {
                Field<TabControl>(view, "tabs").SelectedTab = Field<TabPage>(view, "pageGeneral");
                Field<TextBox>(view, "searchBox").Text = "Alpha";
                Field<Button>(view, "addButton").PerformClick();
            });
            program.Receive(Pair(StringTable.GetString426(), StringTable.LeaderboardCreateType()), Pair(StringTable.GetString428(), "Alpha"));

            // The profile, its categories, items and listings arrive.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.PanelGssType(), StringTable.GetString2871(), true, StringTable.GetString1520(), new Dictionary<string, object>
            {
                { StringTable.GetString2387(), 42 }, { StringTable.GetString965(), "Alpha" },
                { StringTable.GetString2904(), new[] { new Dictionary<string, object> { { StringTable.GetString2387(), 1 }, { StringTable.GetString860(), "entry one" }, { StringTable.GetString2907(), 500 } } } },
                { StringTable.GetString2918(), new[] { new Dictionary<string, object> { { StringTable.GetString2387(), 3 }, { StringTable.GetString2919(), "rule A" } } } }
            }));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.PanelGsuType(), StringTable.GetString2942(), new[] { "swords", "shields" }));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.PanelGsvType(), StringTable.GetString1082(), new[]
            {
                new Dictionary<string, object> { { StringTable.GetString2387(), 100 }, { StringTable.GetString860(), "Blade" }, { StringTable.GetString976(), "swords" }, { StringTable.GetString2906(), 1500 } },
                new Dictionary<string, object> { { StringTable.GetString2387(), 101 }, { StringTable.GetString860(), "Buckler" }, { StringTable.GetString976(), "shields" }, { StringTable.GetString2906(), 200 } }
            }));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.PanelGswType(), StringTable.GetString2918(), new[]
            {
                new Dictionary<string, object> { { StringTable.GetString2387(), 9 }, { StringTable.GetString826(), "listing" }, { StringTable.GetString2880(), 10 } }
            }));
            Until(() => Field<Panel>(view, "contentPanel").Visible && Field<Label>(view, "titleLabel").Text.StartsWith("Alpha")
                && Field<Control>(view, "panelHost").Controls.OfType<ReportPanel>().Count() == 1
                && Field<ComboBox>(view, "categoryCombo").Items.Count == 3 && Cards(view).Count == 2
                && Field<ListView>(view, "selectedList").Items.Count == 1 && Field<ListView>(view, "pagesList").Items.Count == 1);

            // Display tab: the category filters the cards; in multi-select mode the chosen cards
            // are sold in one request after the confirmation.
            program.OnUi(() =>
            {
                Field<TabControl>(view, "tabs").SelectedTab = Field<TabPage>(view, "pageDisplay");
                Field<ComboBox>(view, "categoryCombo").SelectedIndex = 2;
            });
            Assert.Equal(new[] { "Buckler" }, program.OnUi(() => Cards(view).Select(card => card.Item.Title).ToArray()));
            program.OnUi(() =>
            {
                Field<ComboBox>(view, "categoryCombo").SelectedIndex = 0;
                Field<CheckBox>(view, "enableBox").Checked = true;
                Field<NumericUpDown>(view, "amountInput").Value = 3;
                Raise(Cards(view).Single(card => card.Item.Title == "Blade"), "OnClick", EventArgs.Empty);
            });
            program.ClearReceived();
            program.BeginOnUi(Field<Button>(view, "applyButton").PerformClick);
            Confirm();
            program.Receive(Pair(StringTable.GetString426(), StringTable.LeaderboardSellType()), Pair(StringTable.GetString1520(), "42"),
                Pair(StringTable.GetString428(), "[{\"skillId\":100,\"quantity\":3}]"));

            // Logs tab: a rule button acts on the selected rule.
            program.ClearReceived();
            program.OnUi(() =>
            {
                Field<TabControl>(view, "tabs").SelectedTab = Field<TabPage>(view, "pageLogs");
                Field<ListView>(view, "pagesList").Items[0].Selected = true;
                Field<Button>(view, "sortButton").PerformClick();
            });
            program.Receive(Pair(StringTable.GetString426(), StringTable.LeaderboardRuleSortType()), Pair(StringTable.GetString2387(), "3"), Pair(StringTable.GetString428(), "rule A"));

            // Tools tab: the tool state is asked for and listed; Run starts the selected tool.
            program.ClearReceived();
            program.OnUi(() => Field<TabControl>(view, "tabs").SelectedTab = Field<TabPage>(view, "pageTools"));
            program.Receive(Pair(StringTable.GetString426(), StringTable.LeaderboardToolStateType()), Pair(StringTable.GetString1520(), "42"));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.PanelGsxType(), StringTable.LeaderboardToolsKey(), new[]
            {
                new Dictionary<string, object> { { StringTable.GetString2387(), 8 }, { StringTable.LeaderboardToolNameKey(), "drill" } }
            }));
            Until(() => Field<Control>(view, "toolRow").Controls.Count == 1);
            program.ClearReceived();
            program.OnUi(() =>
            {
                Raise(Field<Control>(view, "toolRow").Controls[0], "OnClick", EventArgs.Empty);
                Field<Button>(view, "runButton").PerformClick();
            });
            program.Receive(Pair(StringTable.GetString426(), StringTable.LeaderboardToolRunType()), Pair(StringTable.GetString2387(), "8"));

            // Macros tab: the macro list and the targets arrive; Run runs the chosen macro on the
            // chosen target.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.PanelGstType(), StringTable.GetString2939(), new[]
            {
                new Dictionary<string, object> { { StringTable.GetString2387(), 12 }, { StringTable.GetString876(), "macro one" } }
            }));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.PanelGsyType(), StringTable.LeaderboardTargetsKey(), new[]
            {
                new Dictionary<string, object> { { StringTable.GetString2387(), 77 } }
            }));
            Until(() => Field<ComboBox>(view, "macroCombo").Items.Count == 1 && Field<ComboBox>(view, "targetCombo").Items.Count == 1);
            program.ClearReceived();
            program.OnUi(() =>
            {
                Field<TabControl>(view, "tabs").SelectedTab = Field<TabPage>(view, "pageMacros");
                Field<Button>(view, "macroRunButton").PerformClick();
            });
            program.Receive(Pair(StringTable.GetString426(), StringTable.LeaderboardMacroRunType()), Pair(StringTable.GetString2387(), "12"), Pair(StringTable.GetString428(), "77"));

            // The server's answers: a success shows its text and refreshes; an error shows a
            // message window.
            program.ClearReceived();
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.PanelResultType(), StringTable.GetString499(), "sell", StringTable.FlagKey(), true, StringTable.CaptionKey(), "done"));
            program.Receive(Pair(StringTable.GetString426(), StringTable.LeaderboardRefreshType()));
            Assert.Equal("done", program.OnUi(() => Field<Label>(view, "messageLabel").Text));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.PanelErrorType(), StringTable.GetString499(), "refused"));
            MessageDialog error = program.WaitForForm<MessageDialog>(dialog => Field<Label>(dialog, "messageLabel").Text == "refused");
            program.OnUi(() => Field<Button>(error, "okButton").PerformClick());
        }

        [Fact]
        public void ServerOptionsShowTheirStateAndEachToggleIsSaved()
        {
            // The server's option flags open the window with them; loading sends nothing back.
            program.ClearReceived();
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.ToolbarFlagsType(), StringTable.FlagsKey(), new Dictionary<string, bool>
            {
                { StringTable.OptionKey1(), true }, { StringTable.OptionKey3(), true }, { StringTable.OptionKey4(), false }
            }));
            OptionsForm2 options = program.WaitForForm<OptionsForm2>();
            Until(() => Field<CheckBox>(options, "optionCheck1").Checked && Field<CheckBox>(options, "optionCheck3").Checked);
            Assert.Equal(new[] { true, false, true, false, false, false, false }, program.OnUi(() => Enumerable.Range(1, 7).Select(i => Field<CheckBox>(options, "optionCheck" + i).Checked).ToArray()));

            // A click on a box saves that option alone.
            program.OnUi(() => Raise(Field<CheckBox>(options, "optionCheck2"), "OnClick", EventArgs.Empty));
            string saved = program.Receive(Pair(StringTable.GetString426(), StringTable.SaveOptionType()));
            Assert.Contains(Pair(StringTable.ActionNameKey(), StringTable.OptionKey2()), saved);
            Assert.Contains(Pair(StringTable.lvv(), "true"), saved);
            program.OnUi(() => options.Hide());
        }

        [Fact]
        public void ControllerSettingsOpenForANewPlayerAndSaveEachBoxToTheSettingsFile()
        {
            // A level-1 player entering the game sees the controller settings within five seconds.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.EnterMapType(), StringTable.GetNameKey(), "start", StringTable.GetString428(), 90501,
                StringTable.ListKey(), new[] { new { no = 90501L, name = "rookie", level = 1 } }));
            OptionsForm settings = program.WaitForForm<OptionsForm>();

            // Each box is written to the settings file at once.
            program.OnUi(() => Raise(Field<CheckBox>(settings, "tailscaleCheckBox"), "OnClick", EventArgs.Empty));
            bool on = program.OnUi(() => Field<CheckBox>(settings, "tailscaleCheckBox").Checked);
            Assert.Equal(on ? StringTable.GetString159() : StringTable.GetString158(), ReadSetting(StringTable.GetTailscaleKey()));
            program.OnUi(() => Raise(Field<CheckBox>(settings, "tailscaleCheckBox"), "OnClick", EventArgs.Empty));
            Assert.Equal(on ? StringTable.GetString158() : StringTable.GetString159(), ReadSetting(StringTable.GetTailscaleKey()));


            // The current-settings button opens the job window (what that window loads is its own
            // tests' matter: with a job listed it reads a game data file, StringTable.GetString3354()).
            program.OnUi(() => Field<Button>(settings, "currentSettingsButton").PerformClick());
            JobMenuForm jobs = program.WaitForForm<JobMenuForm>();
            program.OnUi(() =>
            {
                jobs.Hide();
                settings.Hide();
            });
        }

        // ---- helpers ----

        /// <summary>WaitFor, naming what was awaited and what went wrong on the UI thread.</summary>
        private void Until(Func<bool> condition, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            try
            {
                program.WaitFor(condition);
            }
            catch (Exception e)
            {
                throw new Exception("line " + line + ": " + e.Message, e);
            }
        }

        /// <summary>The unread count on the main window's mail button (the toolbar's sixth button).</summary>
        private int Badge() => Field<ShimmerBar>(program.Form, "topToolbar").ToolButton6.BadgeCount;

        /// <summary>Opens the chat window with F8 in the main window's input box, as a user does.</summary>
        private ChatForm ShowChat()
        {
            program.ClearReceived();
            bool wasVisible = program.OnUi(() => OverlayForm.GetMailForm().Visible);
            if (!wasVisible)
            {
                // Each show asks for the list of the tab the window was left on.
                bool groups = program.OnUi(() => Field<object>(OverlayForm.GetMailForm(), "viewMode").ToString() == "Group");
                program.OnUi(() => Raise(program.Form, "OnKeyDown", new KeyEventArgs(Keys.F8)));
                program.Receive(Pair(StringTable.GetString426(), groups ? StringTable.GroupListType() : StringTable.ThreadListType()));
            }
            ChatForm chat = program.WaitForForm<ChatForm>();
            return chat;
        }

        private static object Thread(string key, string preview, int unread) => new Dictionary<string, object>
        {
            { StringTable.mzl(), key }, { StringTable.mzm(), preview }, { StringTable.mzn(), "2024-05-01 10:00:00" }, { StringTable.mzo(), unread }
        };

        private static object Message(long id, string sender, string text, bool mine) => new Dictionary<string, object>
        {
            { StringTable.mpv(), id }, { StringTable.lwc(), sender }, { StringTable.GetString255(), text }, { StringTable.lwd(), "2024-05-01 10:00:00" }, { StringTable.mzp(), mine }
        };

        private static object Group(int id, string name, int members, int unread, bool owner) => new Dictionary<string, object>
        {
            { StringTable.mpv(), id }, { StringTable.khu(), name }, { StringTable.lwa(), "about " + name }, { StringTable.nao(), members }, { StringTable.mzo(), unread },
            { StringTable.mzm(), "last" }, { StringTable.mzn(), "2024-05-01 10:00:00" }, { StringTable.krc(), owner }
        };

        private static string Pair(string key, string value) => System.Text.Json.JsonSerializer.Serialize(key) + ":" + System.Text.Json.JsonSerializer.Serialize(value);

        /// <summary>
        /// Runs a step that ends by drawing a message bubble, posted as a key or click comes through
        /// the message loop. ChatForm.AddDateHeader makes each bubble's date chip with
        /// new CultureInfo(StringTable.mzr()), a culture name that a placeholder cannot be (README),
        /// so the step stops there: that throw is expected, and the test fails if it does not come.
        /// </summary>
        private void UpToBubble(Action step)
        {
            program.BeginOnUi(step);
            program.ExpectUiError<CultureNotFoundException>("ChatForm.AddDateHeader");
        }

        private static Panel ThreadPanel(ChatForm chat, object tag)
        {
            return Field<Control>(chat, "threadListPanel").Controls.OfType<Panel>().FirstOrDefault(panel => Equals(panel.Tag, tag));
        }

        private static string ReadSetting(string key)
        {
            System.Text.StringBuilder value = new System.Text.StringBuilder(255);
            OverlayForm.GetPrivateProfileString(OverlayForm.ResolveConfigDirectory(), key, StringTable.GetString31(), value, 255, Application.StartupPath + StringTable.GetString330());
            return value.ToString();
        }

        private static List<ItemCard> Cards(LeaderboardView view) => Field<Control>(view, "selectionRow").Controls.OfType<ItemCard>().ToList();

        private static List<string> Texts(Control bubble) => bubble.Controls.OfType<Label>().Select(label => label.Text).ToList();

        /// <summary>The text of each message the window holds for the thread, in order.</summary>
        private static List<string> StoredTexts(ChatForm chat, string threadKey)
        {
            return Field<Dictionary<string, NoteGroup>>(chat, "threads").TryGetValue(threadKey, out NoteGroup thread)
                ? thread.GetNotes().Select(entry => entry.GetSubtitle()).ToList()
                : new List<string>();
        }

        private static Dictionary<int, Note> Groups(ChatForm chat) => Field<Dictionary<int, Note>>(chat, "groups");

        /// <summary>Clicks the item of the open pop-up menu (the menu a right click opened).</summary>
        private void ChooseMenuItem(string text)
        {
            ToolStripItem item = null;
            Until(() =>
            {
                var strips = (List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                foreach (WeakReference reference in strips.ToList())
                {
                    if (reference.Target is ContextMenuStrip menu && menu.Visible && !menu.IsDisposed)
                    {
                        item = menu.Items.Cast<ToolStripItem>().FirstOrDefault(candidate => candidate.Text == text);
                        if (item != null)
                        {
                            menu.Close();
                            return true;
                        }
                    }
                }
                return false;
            });
            // The item may open a modal dialog, so it is clicked without waiting for it.
            program.BeginOnUi(item.PerformClick);
        }

        private static DragDropEffects DragOver(ChatForm chat, string path)
        {
            DragEventArgs e = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
            Raise(Field<Control>(chat, "messagePanel"), "OnDragEnter", e);
            return e.Effect;
        }

        private static void Drop(ChatForm chat, string path)
        {
            Raise(Field<Control>(chat, "messagePanel"), "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        }

        /// <summary>Waits for the message window with that text and presses its OK button.</summary>
        private void CloseMessage(string text)
        {
            MessageDialog dialog = program.WaitForForm<MessageDialog>(candidate => Field<Label>(candidate, "messageLabel").Text == text);
            program.OnUi(() => Field<Button>(dialog, "okButton").PerformClick());
            Until(() => !dialog.Visible);
        }

        /// <summary>Answers Yes in the confirmation dialog.</summary>
        private void Confirm()
        {
            MessageDialog dialog = program.WaitForForm<MessageDialog>();
            program.OnUi(() => Field<Button>(dialog, "yesButton").PerformClick());
            Until(() => !dialog.Visible);
        }

        /// <summary>Types the text into the open prompt window of that title and presses its OK button.</summary>
        private void AnswerPrompt(string title, string text)
        {
            Form prompt = program.WaitForForm<Form>(form => form.Text == title && form.Modal);
            program.OnUi(() =>
            {
                prompt.Controls.OfType<TextBox>().Single().Text = text;
                ((Button)prompt.AcceptButton).PerformClick();
            });
            Until(() => !prompt.Visible);
        }
    }
}
