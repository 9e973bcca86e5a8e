/*
 * Edits the text of one note, identified by an id, and passes the result to GameActions.SaveNote.
 * Save stores the trimmed text, Delete stores a fixed StringTable value after a Yes confirmation,
 * and Cancel stores nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Strings;
using Overlay;
using App.Common;

namespace Dialogs
{
	public class NoteEditorForm : BaseForm
    {
		public NoteEditorForm(int id, string title, string text = "")
        {
			// This must run first because it creates noteTextBox, and it sets a default caption
			// that the title line below replaces.
			this.InitializeComponent();
			WindowDarkMode.ApplyDarkMode(this);
			this.noteId = id;
			this.title = title;
			this.Text = title + StringTable.myu();
			this.noteTextBox.Text = text;
		}

        private void OnSaveClick(object sender, EventArgs e)
        {
            // Trim removes leading and trailing whitespace, so a note of only spaces is saved as
            // an empty string.
            string text = this.noteTextBox.Text.Trim();
			GameActions.SaveNote(this.noteId, text);
			base.Close();
		}

        private void OnCancelClick(object sender, EventArgs e)
        {
			base.Close();
		}

        private void OnDeleteClick(object sender, EventArgs e)
        {
			// Any answer other than Yes leaves the form open and the note unchanged.
			if (MessageDialog.ShowConfirm(StringTable.myv(), StringTable.kiq()) == DialogResult.Yes)
            {
				GameActions.SaveNote(this.noteId, StringTable.GetString31());
				base.Close();
			}
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.noteTextBox = new TextBox();
            this.saveButton = new Button();
            this.cancelButton = new Button();
            this.deleteButton = new Button();
            this.hintLabel = new Label();
            base.SuspendLayout();
            this.hintLabel.ForeColor = Color.FromArgb(180, 180, 180);
            this.hintLabel.Font = new Font(StringTable.GetString101(), 9f);
            this.hintLabel.Location = new Point(12, 9);
            this.hintLabel.Name = StringTable.mwn();
            this.hintLabel.Size = new Size(276, 20);
            this.hintLabel.TabIndex = 0;
            this.hintLabel.Text = StringTable.myw();
            this.noteTextBox.BackColor = Color.FromArgb(55, 55, 55);
            this.noteTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.noteTextBox.Font = new Font(StringTable.GetString101(), 10f);
            this.noteTextBox.ForeColor = Color.White;
            this.noteTextBox.Location = new Point(12, 32);
            this.noteTextBox.Multiline = true;
            this.noteTextBox.Name = StringTable.myx();
            this.noteTextBox.ScrollBars = ScrollBars.Vertical;
            this.noteTextBox.Size = new Size(276, 120);
            this.noteTextBox.TabIndex = 1;
            this.saveButton.BackColor = Color.FromArgb(56, 142, 60);
            this.saveButton.FlatAppearance.BorderSize = 0;
            this.saveButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(76, 175, 80);
            this.saveButton.FlatStyle = FlatStyle.Flat;
            this.saveButton.Font = new Font(StringTable.GetString101(), 9f);
            this.saveButton.ForeColor = Color.White;
            this.saveButton.Location = new Point(12, 160);
            this.saveButton.Name = StringTable.myy();
            this.saveButton.Size = new Size(85, 30);
            this.saveButton.TabIndex = 2;
            this.saveButton.Text = StringTable.mkm();
            this.saveButton.UseVisualStyleBackColor = false;
            this.saveButton.Cursor = Cursors.Hand;
            this.saveButton.Click += this.OnSaveClick;
            this.deleteButton.BackColor = Color.FromArgb(198, 40, 40);
            this.deleteButton.FlatAppearance.BorderSize = 0;
            this.deleteButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(229, 57, 53);
            this.deleteButton.FlatStyle = FlatStyle.Flat;
            this.deleteButton.Font = new Font(StringTable.GetString101(), 9f);
            this.deleteButton.ForeColor = Color.White;
            this.deleteButton.Location = new Point(103, 160);
            this.deleteButton.Name = StringTable.myz();
            this.deleteButton.Size = new Size(85, 30);
            this.deleteButton.TabIndex = 3;
            this.deleteButton.Text = StringTable.mvf();
            this.deleteButton.UseVisualStyleBackColor = false;
            this.deleteButton.Cursor = Cursors.Hand;
            this.deleteButton.Click += this.OnDeleteClick;
            this.cancelButton.BackColor = Color.FromArgb(97, 97, 97);
            this.cancelButton.FlatAppearance.BorderSize = 0;
            this.cancelButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(117, 117, 117);
            this.cancelButton.FlatStyle = FlatStyle.Flat;
            this.cancelButton.Font = new Font(StringTable.GetString101(), 9f);
            this.cancelButton.ForeColor = Color.White;
            this.cancelButton.Location = new Point(194, 160);
            this.cancelButton.Name = StringTable.mwr();
            this.cancelButton.Size = new Size(94, 30);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = StringTable.mol();
            this.cancelButton.UseVisualStyleBackColor = false;
            this.cancelButton.Cursor = Cursors.Hand;
            this.cancelButton.Click += this.OnCancelClick;
            base.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.FromArgb(37, 37, 37);
            base.ClientSize = new Size(300, 200);
            base.Controls.Add(this.hintLabel);
            base.Controls.Add(this.noteTextBox);
            base.Controls.Add(this.saveButton);
            base.Controls.Add(this.deleteButton);
            base.Controls.Add(this.cancelButton);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = StringTable.mza();
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = StringTable.mzb();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private int noteId;

        private string title;

        private IContainer components;

        private TextBox noteTextBox;

        private Button saveButton;

        private Button cancelButton;

        private Button deleteButton;

        private Label hintLabel;
    }
}
