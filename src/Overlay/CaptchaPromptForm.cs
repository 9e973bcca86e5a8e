using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.Common;
using App.Strings;

namespace Overlay
{
    /// <summary>
    /// The server's check that a person is playing: shows the question the server sends and the
    /// number it sends with it, sends the typed answer back under the question's own message type,
    /// and closes when the server reports a right answer; after a wrong one the box is cleared for
    /// the next try. One window at a time: a new question reuses the open one.
    /// </summary>
    public class CaptchaPromptForm : BaseForm
    {
        private static CaptchaPromptForm current;

        private readonly Label questionLabel;
        private readonly Label countLabel;
        private readonly TextBox answerBox;

        public static void ShowPrompt(string name, int count)
        {
            if (current == null || current.IsDisposed)
            {
                current = new CaptchaPromptForm();
            }
            current.questionLabel.Text = name;
            current.countLabel.Text = StringTable.CaptchaCountPrefix() + count;
            current.answerBox.Text = StringTable.GetString31();
            current.Show();
            current.Activate();
        }

        /// <summary>
        /// The open window, or null when none is open.
        /// </summary>
        public static CaptchaPromptForm Current()
        {
            return current != null && !current.IsDisposed ? current : null;
        }

        public void HandleAttemptResult(bool ok)
        {
            if (ok)
            {
                Close();
                return;
            }
            answerBox.Text = StringTable.GetString31();
            answerBox.Focus();
        }

        private CaptchaPromptForm()
        {
            Text = StringTable.CaptchaTitle();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.FromArgb(45, 45, 45);
            ForeColor = Color.White;
            MaximizeBox = false;
            MinimizeBox = false;
            TopMost = true;
            AutoScaleMode = AutoScaleMode.None;

            questionLabel = new Label
            {
                ForeColor = Color.White,
                Font = new Font(StringTable.GetString101(), 10f),
                Location = new Point(20, 15),
                Size = new Size(260, 40)
            };
            Controls.Add(questionLabel);

            countLabel = new Label
            {
                ForeColor = Color.White,
                Font = new Font(StringTable.GetString101(), 9f),
                Location = new Point(20, 60),
                Size = new Size(260, 20)
            };
            Controls.Add(countLabel);

            answerBox = new TextBox
            {
                Location = new Point(20, 85),
                Size = new Size(260, 25),
                Font = new Font(StringTable.GetString101(), 10f),
                BackColor = Color.FromArgb(60, 60, 60),
                ForeColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            Controls.Add(answerBox);

            Button sendButton = new Button
            {
                Text = StringTable.kiq(),
                Size = new Size(80, 30),
                Location = new Point(110, 125),
                BackColor = Color.FromArgb(70, 70, 70),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            sendButton.FlatAppearance.BorderSize = 0;
            sendButton.Click += OnSendClick;
            Controls.Add(sendButton);

            ClientSize = new Size(300, 170);
            AcceptButton = sendButton;
            WindowDarkMode.ApplyDarkMode(this);
        }

        private void OnSendClick(object sender, System.EventArgs e)
        {
            Dictionary<string, string> answer = new Dictionary<string, string>
            {
                { StringTable.GetString426(), StringTable.CaptchaType() },
                { StringTable.GetString499(), answerBox.Text }
            };
            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(answer));
        }
    }
}
