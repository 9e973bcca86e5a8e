/*
 * Two dark-mode WinForms dialogs are defined here. The first lays six transparent, clickable
 * picture boxes over a stretched background image. Each click passes a fixed id to
 * ConfirmAvatarSelection, which asks a Yes/No question, then calls GameActions.SelectAvatar and
 * closes the form. The second dialog loads two text files into multiline boxes when it opens and
 * ignores read failures. On save it writes both files back, asks the overlay singleton to reload
 * its word lists and hides itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Dialogs;
using Overlay;

namespace App.Ui
{
    // ========== アバター選択画面 ==========
    public class AvatarSelectForm : BaseForm
    {
        private IContainer components;
        private PictureBox backgroundPictureBox;
        private PictureBox avatarPictureBox1;
        private PictureBox avatarPictureBox2;
        private PictureBox avatarPictureBox3;
        private PictureBox avatarPictureBox4;
        private PictureBox avatarPictureBox5;
        private PictureBox avatarPictureBox6;

        public AvatarSelectForm()
        {
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
        }

        /// <summary>
        /// Any id other than the six handled ones falls to the default string, so an unmapped id
        /// still yields a name instead of failing.
        /// </summary>
        private string GetAvatarName(int a)
        {
            string result;
            switch (a)
            {
                case 0: result = StringTable.mjl(); break;
                case 1: result = StringTable.mjm(); break;
                case 2: result = StringTable.mjn(); break;
                case 1000: result = StringTable.mjo(); break;
                case 1001: result = StringTable.mjp(); break;
                case 1002: result = StringTable.mjq(); break;
                default: result = StringTable.mjr(); break;
            }
            return result;
        }

        /// <summary>
        /// On any answer other than Yes nothing happens and the form stays open for another pick.
        /// </summary>
        private void ConfirmAvatarSelection(int a)
        {
            string name = GetAvatarName(a);
            string message = StringTable.mjs() + name + StringTable.mjt();
            string caption = StringTable.mju();
            if (MessageDialog.ShowConfirm(message, caption) == DialogResult.Yes)
            {
                GameActions.SelectAvatar(a);
                Close();
            }
        }

        /// <summary>
        /// Left to right, the boxes map to ids 1000, 0, 1001, 1, 1002 and 2, alternating between
        /// the two id ranges.
        /// </summary>
        private void OnAvatar1Click(object a, EventArgs b)
        {
            ConfirmAvatarSelection(1000);
        }

        /// <summary>
        /// Reparenting onto the background lets Color.Transparent show the background image instead
        /// of the form colour. Locations then count from the background's corner at (-26,-5), so
        /// box 1 at (25,140) appears at (-1,135) in the form.
        /// </summary>
        private void OnFormLoad(object a, EventArgs b)
        {
            avatarPictureBox1.Parent = backgroundPictureBox;
            avatarPictureBox2.Parent = backgroundPictureBox;
            avatarPictureBox3.Parent = backgroundPictureBox;
            avatarPictureBox4.Parent = backgroundPictureBox;
            avatarPictureBox5.Parent = backgroundPictureBox;
            avatarPictureBox6.Parent = backgroundPictureBox;
        }

        private void OnAvatar2Click(object a, EventArgs b)
        {
            ConfirmAvatarSelection(0);
        }

        private void OnAvatar3Click(object a, EventArgs b)
        {
            ConfirmAvatarSelection(1001);
        }

        private void OnAvatar4Click(object a, EventArgs b)
        {
            ConfirmAvatarSelection(1);
        }

        private void OnAvatar5Click(object a, EventArgs b)
        {
            ConfirmAvatarSelection(1002);
        }

        private void OnAvatar6Click(object a, EventArgs b)
        {
            ConfirmAvatarSelection(2);
        }

        /// <summary>
        /// Nothing in this class assigns components, so it stays null and only the base disposal
        /// runs.
        /// </summary>
        protected override void Dispose(bool A_0)
        {
            if (A_0 && components != null)
            {
                components.Dispose();
            }
            base.Dispose(A_0);
        }

        private void InitializeComponent()
        {
            backgroundPictureBox = new PictureBox();
            avatarPictureBox1 = new PictureBox();
            avatarPictureBox2 = new PictureBox();
            avatarPictureBox3 = new PictureBox();
            avatarPictureBox4 = new PictureBox();
            avatarPictureBox5 = new PictureBox();
            avatarPictureBox6 = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)backgroundPictureBox).BeginInit();
            ((System.ComponentModel.ISupportInitialize)avatarPictureBox1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)avatarPictureBox2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)avatarPictureBox3).BeginInit();
            ((System.ComponentModel.ISupportInitialize)avatarPictureBox4).BeginInit();
            ((System.ComponentModel.ISupportInitialize)avatarPictureBox5).BeginInit();
            ((System.ComponentModel.ISupportInitialize)avatarPictureBox6).BeginInit();
            SuspendLayout();

            backgroundPictureBox.Image = global::Quavarex.Properties.Resources.AvatarSelect;
            backgroundPictureBox.Location = new System.Drawing.Point(-26, -5);
            backgroundPictureBox.Name = StringTable.mjv();
            backgroundPictureBox.Size = new System.Drawing.Size(687, 283);
            backgroundPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            backgroundPictureBox.TabIndex = 0;
            backgroundPictureBox.TabStop = false;

            avatarPictureBox1.BackColor = Color.Transparent;
            avatarPictureBox1.Location = new System.Drawing.Point(25, 140);
            avatarPictureBox1.Name = StringTable.mjw();
            avatarPictureBox1.Size = new System.Drawing.Size(93, 108);
            avatarPictureBox1.TabIndex = 1;
            avatarPictureBox1.TabStop = false;
            avatarPictureBox1.Click += new EventHandler(OnAvatar1Click);

            avatarPictureBox2.BackColor = Color.Transparent;
            avatarPictureBox2.Location = new System.Drawing.Point(124, 140);
            avatarPictureBox2.Name = StringTable.mjx();
            avatarPictureBox2.Size = new System.Drawing.Size(93, 108);
            avatarPictureBox2.TabIndex = 2;
            avatarPictureBox2.TabStop = false;
            avatarPictureBox2.Click += new EventHandler(OnAvatar2Click);

            avatarPictureBox3.BackColor = Color.Transparent;
            avatarPictureBox3.Location = new System.Drawing.Point(223, 140);
            avatarPictureBox3.Name = StringTable.mjy();
            avatarPictureBox3.Size = new System.Drawing.Size(93, 108);
            avatarPictureBox3.TabIndex = 3;
            avatarPictureBox3.TabStop = false;
            avatarPictureBox3.Click += new EventHandler(OnAvatar3Click);

            avatarPictureBox4.BackColor = Color.Transparent;
            avatarPictureBox4.Location = new System.Drawing.Point(332, 140);
            avatarPictureBox4.Name = StringTable.mjz();
            avatarPictureBox4.Size = new System.Drawing.Size(93, 108);
            avatarPictureBox4.TabIndex = 4;
            avatarPictureBox4.TabStop = false;
            avatarPictureBox4.Click += new EventHandler(OnAvatar4Click);

            avatarPictureBox5.BackColor = Color.Transparent;
            avatarPictureBox5.Location = new System.Drawing.Point(431, 140);
            avatarPictureBox5.Name = StringTable.mka();
            avatarPictureBox5.Size = new System.Drawing.Size(93, 108);
            avatarPictureBox5.TabIndex = 5;
            avatarPictureBox5.TabStop = false;
            avatarPictureBox5.Click += new EventHandler(OnAvatar5Click);

            avatarPictureBox6.BackColor = Color.Transparent;
            avatarPictureBox6.Location = new System.Drawing.Point(530, 140);
            avatarPictureBox6.Name = StringTable.mkb();
            avatarPictureBox6.Size = new System.Drawing.Size(93, 108);
            avatarPictureBox6.TabIndex = 6;
            avatarPictureBox6.TabStop = false;
            avatarPictureBox6.Click += new EventHandler(OnAvatar6Click);

            AutoScaleDimensions = new System.Drawing.SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(651, 276);
            Controls.Add(avatarPictureBox6);
            Controls.Add(avatarPictureBox5);
            Controls.Add(avatarPictureBox4);
            Controls.Add(avatarPictureBox3);
            Controls.Add(avatarPictureBox2);
            Controls.Add(avatarPictureBox1);
            Controls.Add(backgroundPictureBox);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.mkc();
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.mkd();
            TopMost = true;
            Load += new EventHandler(OnFormLoad);
            ((System.ComponentModel.ISupportInitialize)backgroundPictureBox).EndInit();
            ((System.ComponentModel.ISupportInitialize)avatarPictureBox1).EndInit();
            ((System.ComponentModel.ISupportInitialize)avatarPictureBox2).EndInit();
            ((System.ComponentModel.ISupportInitialize)avatarPictureBox3).EndInit();
            ((System.ComponentModel.ISupportInitialize)avatarPictureBox4).EndInit();
            ((System.ComponentModel.ISupportInitialize)avatarPictureBox5).EndInit();
            ((System.ComponentModel.ISupportInitialize)avatarPictureBox6).EndInit();
            ResumeLayout(false);
        }
    }

    // ========== カスタム単語リスト編集画面 ==========
    public class ConfigForm : BaseForm
    {
        private IContainer components;
        private Panel firstPanel;
        private Label firstTitleLabel;
        private Label firstDescriptionLabel;
        private TextBox firstTextBox;
        private Panel secondPanel;
        private Label secondTitleLabel;
        private Label secondDescriptionLabel;
        private TextBox secondTextBox;
        private Button saveButton;

        public ConfigForm()
        {
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
        }

        /// <summary>
        /// Each file is read in its own try, so if the first file is missing or unreadable the
        /// second still loads. A box whose read fails keeps its designer text, which is empty.
        /// </summary>
        private void OnFormLoad(object a, EventArgs b)
        {
            try
            {
                firstTextBox.Text = File.ReadAllText(StringTable.GetString259());
            }
            catch (System.Exception)
            {
            }
            try
            {
                secondTextBox.Text = File.ReadAllText(StringTable.GetString260());
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Both files are written before LoadWordLists, so the overlay reloads the new text. The
        /// form is hidden rather than closed, so the same instance can be shown again with its text
        /// intact.
        /// </summary>
        private void OnSaveButtonClick(object a, EventArgs b)
        {
            File.WriteAllText(StringTable.GetString259(), firstTextBox.Text);
            File.WriteAllText(StringTable.GetString260(), secondTextBox.Text);
            OverlayForm.Instance().LoadWordLists();
            Visible = false;
        }

        protected override void Dispose(bool A_0)
        {
            if (A_0 && components != null)
            {
                components.Dispose();
            }
            base.Dispose(A_0);
        }

        /// <summary>
        /// Both panels share one layout, with the second moved 180 px down (y 12 to 192). The save
        /// button sits below them at y 372 in a 416-high client area.
        /// </summary>
        private void InitializeComponent()
        {
            firstPanel = new Panel();
            firstTitleLabel = new Label();
            firstDescriptionLabel = new Label();
            firstTextBox = new TextBox();
            secondPanel = new Panel();
            secondTitleLabel = new Label();
            secondDescriptionLabel = new Label();
            secondTextBox = new TextBox();
            saveButton = new Button();
            firstPanel.SuspendLayout();
            secondPanel.SuspendLayout();
            SuspendLayout();

            firstPanel.BackColor = System.Drawing.Color.FromArgb(50, 50, 50);
            firstPanel.Controls.Add(firstTitleLabel);
            firstPanel.Controls.Add(firstDescriptionLabel);
            firstPanel.Controls.Add(firstTextBox);
            firstPanel.Location = new System.Drawing.Point(12, 12);
            firstPanel.Name = StringTable.mke();
            firstPanel.Size = new System.Drawing.Size(326, 170);
            firstPanel.TabIndex = 0;

            firstTitleLabel.AutoSize = true;
            firstTitleLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 11f, FontStyle.Bold);
            firstTitleLabel.ForeColor = System.Drawing.Color.FromArgb(239, 83, 80);
            firstTitleLabel.Location = new System.Drawing.Point(12, 10);
            firstTitleLabel.Text = StringTable.mkf();

            firstDescriptionLabel.AutoSize = true;
            firstDescriptionLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 9f);
            firstDescriptionLabel.ForeColor = System.Drawing.Color.FromArgb(180, 180, 180);
            firstDescriptionLabel.Location = new System.Drawing.Point(12, 35);
            firstDescriptionLabel.Text = StringTable.mkg();

            firstTextBox.BackColor = System.Drawing.Color.FromArgb(60, 60, 60);
            firstTextBox.BorderStyle = BorderStyle.FixedSingle;
            firstTextBox.Font = new System.Drawing.Font(StringTable.GetString101(), 10f);
            firstTextBox.ForeColor = System.Drawing.Color.White;
            firstTextBox.Location = new System.Drawing.Point(12, 58);
            firstTextBox.Multiline = true;
            firstTextBox.Name = StringTable.mkh();
            firstTextBox.ScrollBars = ScrollBars.Vertical;
            firstTextBox.Size = new System.Drawing.Size(302, 100);
            firstTextBox.TabIndex = 0;

            secondPanel.BackColor = System.Drawing.Color.FromArgb(50, 50, 50);
            secondPanel.Controls.Add(secondTitleLabel);
            secondPanel.Controls.Add(secondDescriptionLabel);
            secondPanel.Controls.Add(secondTextBox);
            secondPanel.Location = new System.Drawing.Point(12, 192);
            secondPanel.Name = StringTable.mki();
            secondPanel.Size = new System.Drawing.Size(326, 170);
            secondPanel.TabIndex = 1;

            secondTitleLabel.AutoSize = true;
            secondTitleLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 11f, FontStyle.Bold);
            secondTitleLabel.ForeColor = System.Drawing.Color.FromArgb(255, 183, 77);
            secondTitleLabel.Location = new System.Drawing.Point(12, 10);
            secondTitleLabel.Text = StringTable.mkj();

            secondDescriptionLabel.AutoSize = true;
            secondDescriptionLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 9f);
            secondDescriptionLabel.ForeColor = System.Drawing.Color.FromArgb(180, 180, 180);
            secondDescriptionLabel.Location = new System.Drawing.Point(12, 35);
            secondDescriptionLabel.Text = StringTable.mkk();

            secondTextBox.BackColor = System.Drawing.Color.FromArgb(60, 60, 60);
            secondTextBox.BorderStyle = BorderStyle.FixedSingle;
            secondTextBox.Font = new System.Drawing.Font(StringTable.GetString101(), 10f);
            secondTextBox.ForeColor = System.Drawing.Color.White;
            secondTextBox.Location = new System.Drawing.Point(12, 58);
            secondTextBox.Multiline = true;
            secondTextBox.Name = StringTable.mkl();
            secondTextBox.ScrollBars = ScrollBars.Vertical;
            secondTextBox.Size = new System.Drawing.Size(302, 100);
            secondTextBox.TabIndex = 1;

            saveButton.BackColor = System.Drawing.Color.FromArgb(76, 175, 80);
            saveButton.Cursor = Cursors.Hand;
            saveButton.FlatAppearance.BorderSize = 0;
            saveButton.FlatStyle = FlatStyle.Flat;
            saveButton.Font = new System.Drawing.Font(StringTable.GetString101(), 9f, FontStyle.Bold);
            saveButton.ForeColor = System.Drawing.Color.White;
            saveButton.Location = new System.Drawing.Point(238, 372);
            saveButton.Name = StringTable.GetString130();
            saveButton.Size = new System.Drawing.Size(100, 32);
            saveButton.TabIndex = 2;
            saveButton.Text = StringTable.mkm();
            saveButton.Click += new EventHandler(OnSaveButtonClick);

            AutoScaleDimensions = new System.Drawing.SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.FromArgb(37, 37, 37);
            ClientSize = new System.Drawing.Size(350, 416);
            Controls.Add(firstPanel);
            Controls.Add(secondPanel);
            Controls.Add(saveButton);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.mkn();
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.lqh();
            Load += new EventHandler(OnFormLoad);
            firstPanel.ResumeLayout(false);
            firstPanel.PerformLayout();
            secondPanel.ResumeLayout(false);
            secondPanel.PerformLayout();
            ResumeLayout(false);
        }
    }
}
