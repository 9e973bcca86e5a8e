using System;
using System.Reflection;
using System.Windows.Forms;
using App.Strings;
using Xunit;

namespace Quavarex.Tests
{
    [Collection("Program")]
    public sealed class StartTests : IDisposable
    {
        private readonly ProgramFixture program;

        public StartTests(ProgramFixture program) => this.program = program;

        public void Dispose() => program.AssertNoUiErrors();

        [Fact]
        public void ServerChatReachesTheChatLogAndATypedLineReachesTheServer()
        {
            // The server puts the player on a map, then a chat line of that player arrives.
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.EnterMapType(), StringTable.GetNameKey(), "plaza",
                StringTable.GetString428(), 7, StringTable.ListKey(), new[] { new { no = 7L, name = "tester", chatColor = new[] { 255, 255, 255 } } }));
            program.WaitFor(() => Overlay.OverlayForm.GameObjectMap().ContainsKey(7));
            program.Send(ProgramFixture.Json(StringTable.GetString426(), StringTable.GetString498(), StringTable.GetString428(), 7, StringTable.GetString499(), "hi there"));
            program.WaitFor(() => program.Form.chatLog.Text.Contains("tester") && program.Form.chatLog.Text.Contains("hi there"));

            // A line typed into the input box and sent with Enter goes to the server as a chat message.
            program.ClearReceived();
            program.OnUi(() =>
            {
                program.Form.inputBox.Text = "hello";
                typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(program.Form.inputBox, new object[] { new KeyPressEventArgs('\r') });
            });
            program.Receive("\"" + StringTable.GetString498() + "\"", "\"hello\"");
        }
    }
}
