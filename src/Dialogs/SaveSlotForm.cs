/*
 * Lists the section names of an INI file in the application folder as clickable rows, so the user
 * can pick a name, delete one or enter a new one. LoadSlots rebuilds the list each time: a fixed
 * first row that selects a fixed section name, one row for each other section, and a last row that
 * prompts for a name. A chosen name is stored, the form closes with OK, and GetSelectedSlot
 * returns that name. Deleting a row removes the section through Win32 and rebuilds the list.
 * ResizeRows keeps every row as wide as the list's client area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Quavarex.Properties;
namespace Dialogs
{

    public sealed class SaveSlotForm : BaseForm
    {
        /// <summary>
        /// The buffer receives the section names, each ending in a null character. The return value
        /// is the count of characters copied.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileSectionNames", CharSet = CharSet.Unicode)]
        private static extern uint GetPrivateProfileSectionNames(char[] buffer, uint size, string fileName);

        /// <summary>
        /// With a null key, this call removes the whole section.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section, string key, string value, string fileName);

        /// <summary>
        /// Stays null until a row or the new-name prompt selects something.
        /// </summary>
        private string selectedSlot;
        private readonly Label titleLabel;
        private readonly FlowLayoutPanel slotPanel;

        public string GetSelectedSlot()
        {
            return this.selectedSlot;
        }

        public SaveSlotForm()
        {
            Text = StringTable.nhq();
            BackColor = System.Drawing.Color.FromArgb(37, 37, 37);
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(300, 380);
            // If the icon cannot be built, the error is ignored and the form keeps its default
            // icon.
            try
            {
                Icon = IconFactory.ToSizedIcon(Resources.Icon_settings, 32);
            }
            catch
            {
            }

            // These bounds are only a starting point; OnHandleCreated recomputes them from the
            // content panel.
            titleLabel = new Label
            {
                Text = StringTable.nhr(),
                ForeColor = System.Drawing.Color.FromArgb(210, 210, 210),
                Font = new System.Drawing.Font(StringTable.GetString101(), 9.5f, FontStyle.Bold),
                AutoSize = false,
                Bounds = new Rectangle(12, 12, 276, 24),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            slotPanel = new FlowLayoutPanel
            {
                Bounds = new Rectangle(12, 42, 276, 326),
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoScroll = true,
                BackColor = System.Drawing.Color.FromArgb(45, 45, 45),
                BorderStyle = BorderStyle.None,
                Padding = new Padding(6),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom
            };
            // Row widths are set by hand, so they must follow the list whenever its anchors make
            // it grow or shrink.
            slotPanel.Resize += new EventHandler(this.OnSlotPanelResize);
            Controls.Add(titleLabel);
            Controls.Add(slotPanel);
            // Rows exist before the handle is created, so the ResizeRows call in OnHandleCreated
            // can widen them.
            LoadSlots();
            WindowDarkMode.ApplyDarkMode(this);
        }

        private static string GetIniPath()
        {
            // The path is rebuilt on each call from the executable's folder.
            return Application.StartupPath + StringTable.GetString330();
        }

        /// <summary>
        /// Sizes the title and list from the client area of the base form's ContentPanel control, keeping a
        /// 12 pixel margin and a 42 pixel top band for the title. For a 300 by 380 area the list is
        /// 276 by 326.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // slotPanel is null if the handle is created before this constructor assigns it. In
            // that case, and when there is no content panel, the fixed bounds stay.
            if (base.ContentPanel == null || this.slotPanel == null)
            {
                return;
            }

            int width = base.ContentPanel.ClientSize.Width;
            int height = base.ContentPanel.ClientSize.Height;
            this.titleLabel.Bounds = new Rectangle(12, 12, width - 24, 24);
            this.slotPanel.Bounds = new Rectangle(12, 42, width - 24, height - 42 - 12);
            this.ResizeRows();
        }

        private void ResizeRows()
        {
            // Subtracting 12 leaves room for the list's 6 pixel padding on each side. For example,
            // a 276 pixel client width gives 264 pixel rows. Below 40 pixels the rows are left as
            // they are.
            int rowWidth = this.slotPanel.ClientSize.Width - 12;
            if (rowWidth < 40)
            {
                return;
            }

            foreach (Control control in this.slotPanel.Controls)
            {
                control.Width = rowWidth;
            }
        }

        private void LoadSlots()
        {
            this.slotPanel.SuspendLayout();
            // The rows are copied first because disposing a control removes it from its parent's
            // collection, which would change Controls while it is being enumerated.
            Control[] oldRows = new Control[this.slotPanel.Controls.Count];
            this.slotPanel.Controls.CopyTo(oldRows, 0);
            foreach (Control control in oldRows)
            {
                control.Dispose();
            }

            this.slotPanel.Controls.Clear();
            // This row passes a null slot name, so it has no delete label. ReadSectionNames skips
            // the same fixed name, so it is never listed twice.
            this.AddRow(StringTable.nhs(), System.Drawing.Color.FromArgb(66, 92, 128), true, null, delegate
            {
                this.SelectAndClose(StringTable.GetString328());
            });
            foreach (string section in ReadSectionNames())
            {
                // Each foreach iteration has its own captured section variable, so each row
                // selects its own name.
                this.AddRow(section, System.Drawing.Color.FromArgb(55, 55, 55), false, section, delegate
                {
                    SelectAndClose(section);
                });
            }

            this.AddRow(StringTable.nht(), System.Drawing.Color.FromArgb(64, 64, 64), true, null, delegate
            {
                this.PromptNewSlot();
            });
            this.slotPanel.ResumeLayout();
            // Rows are built with the width measured before they were added. This pass corrects
            // them if the client width changed once the list filled, for example when a scrollbar
            // appears.
            this.ResizeRows();
        }

        private void AddRow(string text, System.Drawing.Color color, bool centered, string slotName, System.Action onClick)
        {
            // Only rows for file sections can be deleted; the fixed first and last rows pass null.
            bool deletable = slotName != null;
            Panel panel = new Panel
            {
                Size = new System.Drawing.Size(this.slotPanel.ClientSize.Width - 12, 40),
                Margin = new Padding(2, 2, 2, 2),
                BackColor = color,
                Cursor = Cursors.Hand
            };
            Label deleteLabel = null;
            if (deletable)
            {
                deleteLabel = new Label
                {
                    Text = StringTable.nhu(),
                    Font = new System.Drawing.Font(StringTable.GetString101(), 14f, FontStyle.Bold),
                    ForeColor = System.Drawing.Color.White,
                    BackColor = System.Drawing.Color.Transparent,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Dock = DockStyle.Right,
                    Width = 36,
                    Cursor = Cursors.Hand
                };
                deleteLabel.Click += delegate (object sender, EventArgs e)
                {
                    this.DeleteSlot(slotName);
                };
                panel.Controls.Add(deleteLabel);
            }

            Label textLabel = new Label
            {
                Text = text,
                Font = new System.Drawing.Font(StringTable.GetString101(), 9.5f),
                ForeColor = System.Drawing.Color.White,
                BackColor = System.Drawing.Color.Transparent,
                TextAlign = (centered ? ContentAlignment.MiddleCenter : ContentAlignment.MiddleLeft),
                Padding = new Padding(centered ? 0 : 12, 0, 0, 0),
                Dock = DockStyle.Fill,
                Cursor = Cursors.Hand
            };
            // The filled label covers most of the row, so the label and the panel both forward
            // clicks to the same action.
            textLabel.Click += delegate
            {
                onClick();
            };
            panel.Controls.Add(textLabel);
            // Each channel is raised and capped at 255; for example, (55, 55, 55) becomes (73, 73,
            // 73).
            System.Drawing.Color hoverColor = Lighten(color, 18);
            panel.MouseEnter += delegate
            {
                panel.BackColor = hoverColor;
                panel.Invalidate(true);
            };
            // Moving onto a child label raises MouseLeave on the panel. The containment check
            // keeps the hover color while the cursor is still inside the row.
            panel.MouseLeave += delegate
            {
                if (!panel.ClientRectangle.Contains(panel.PointToClient(Cursor.Position)))
                {
                    panel.BackColor = color;
                    panel.Invalidate(true);
                }
            };
            textLabel.MouseEnter += delegate
            {
                panel.BackColor = hoverColor;
                panel.Invalidate(true);
            };
            textLabel.MouseLeave += delegate
            {
                if (!panel.ClientRectangle.Contains(panel.PointToClient(Cursor.Position)))
                {
                    panel.BackColor = color;
                    panel.Invalidate(true);
                }
            };
            if (deleteLabel != null)
            {
                deleteLabel.MouseEnter += delegate
                {
                    panel.BackColor = hoverColor;
                    panel.Invalidate(true);
                };
                deleteLabel.MouseLeave += delegate
                {
                    if (!panel.ClientRectangle.Contains(panel.PointToClient(Cursor.Position)))
                    {
                        panel.BackColor = color;
                        panel.Invalidate(true);
                    }
                };
            }

            panel.Click += delegate
            {
                onClick();
            };
            // The region is built from the current size, so it must be rebuilt after every resize
            // or the corners would be cut for the old size.
            panel.Resize += delegate
            {
                ApplyRoundedRegion(panel, 8);
            };
            ApplyRoundedRegion(panel, 8);
            this.slotPanel.Controls.Add(panel);
        }

        private static System.Drawing.Color Lighten(System.Drawing.Color c, int amount)
        {
            return System.Drawing.Color.FromArgb(System.Math.Min(255, c.R + amount), System.Math.Min(255, c.G + amount), System.Math.Min(255, c.B + amount));
        }

        private static void ApplyRoundedRegion(Control control, int radius)
        {
            // Arcs would be invalid for a control with no size; the previous region is kept.
            if (control.Width <= 0 || control.Height <= 0)
            {
                return;
            }

            try
            {
                // The radius of 8 gives 16 pixel corner arcs. On a 264 by 40 row they start at x 0
                // and x 248, and at y 0 and y 24.
                int diameter = radius * 2;
                GraphicsPath graphicsPath = new GraphicsPath();
                graphicsPath.AddArc(0, 0, diameter, diameter, 180f, 90f);
                graphicsPath.AddArc(control.Width - diameter, 0, diameter, diameter, 270f, 90f);
                graphicsPath.AddArc(control.Width - diameter, control.Height - diameter, diameter, diameter, 0f, 90f);
                graphicsPath.AddArc(0, control.Height - diameter, diameter, diameter, 90f, 90f);
                graphicsPath.CloseFigure();
                control.Region = new Region(graphicsPath);
                graphicsPath.Dispose();
            }
            catch
            {
            }
        }

        private void SelectAndClose(string slot)
        {
            this.selectedSlot = slot;
            // On a modal form, setting DialogResult already ends ShowDialog. The caller sees OK
            // and can then read GetSelectedSlot.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void DeleteSlot(string slotName)
        {
            // Any answer other than Yes leaves the file unchanged.
            if (MessageBox.Show(this, StringTable.GetString213() + slotName + StringTable.nhw(), StringTable.nhx(), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != 
                DialogResult.Yes)
            {
                return;
            }

            try
            {
                // Errors are ignored and the list is reloaded anyway. If the delete fails, the
                // section simply appears again.
                WritePrivateProfileString(slotName, null, null, GetIniPath());
            }
            catch
            {
            }

            this.LoadSlots();
        }

        private void PromptNewSlot()
        {
            using NameInputDialog dialog = new NameInputDialog(StringTable.nhv());
            // The using declaration disposes the dialog when this method returns, after its text
            // has been read.
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            // A name that is empty after trimming is ignored. Nothing is written to the file here;
            // the name only becomes the selection.
            string text = dialog.GetEnteredText().Trim();
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            SelectAndClose(text);
        }

        private static IEnumerable<string> ReadSectionNames()
        {
            List<string> list = new List<string>();
            try
            {
                // The buffer holds 16384 characters for all section names together.
                char[] buffer = new char[16384];
                uint length = GetPrivateProfileSectionNames(buffer, (uint)buffer.Length, GetIniPath());
                if (length == 0)
                {
                    return list;
                }

                string text = new string(buffer, 0, (int)length);
                // Splitting "A\0B\0" gives "A", "B" and an empty entry; empty and blank entries
                // are skipped.
                string[] sections = text.Split('\0');
                foreach (string section in sections)
                {
                    if (string.IsNullOrWhiteSpace(section))
                    {
                        continue;
                    }

                    // The fixed first-row name is skipped without regard to case, since it already
                    // has its own row.
                    if (!section.Equals(StringTable.GetString328(), StringComparison.OrdinalIgnoreCase))
                    {
                        list.Add(section);
                    }
                }
            }
            catch
            {
            }

            // Any failure returns the names gathered so far, which can be none.
            return list;
        }

        private void OnSlotPanelResize(object sender, EventArgs e)
        {
            this.ResizeRows();
        }

        /// <summary>
        /// A small modal dialog for entering a name. AcceptButton makes Enter confirm and
        /// CancelButton makes Escape cancel, and each button's DialogResult closes the dialog with
        /// that result.
        /// </summary>
        private sealed class NameInputDialog : BaseForm
        {
            private readonly TextBox inputBox;

            public string GetEnteredText()
            {
                return inputBox.Text;
            }

            public NameInputDialog(string prompt)
            {
                Text = StringTable.LoadString3470();
                BackColor = System.Drawing.Color.FromArgb(37, 37, 37);
                StartPosition = FormStartPosition.CenterParent;
                ClientSize = new System.Drawing.Size(300, 120);
                Label label = new Label
                {
                    Left = 14,
                    Top = 12,
                    Width = 272,
                    Height = 20,
                    Text = prompt,
                    ForeColor = System.Drawing.Color.White,
                    AutoSize = false
                };

                TextBox textBox = new TextBox
                {
                    Left = 14,
                    Top = 38,
                    Width = 272,
                    BackColor = System.Drawing.Color.FromArgb(60, 60, 60),
                    ForeColor = System.Drawing.Color.White,
                    BorderStyle = BorderStyle.FixedSingle
                };
                // The text box is kept in a field so that GetEnteredText can read it after
                // ShowDialog returns.
                inputBox = textBox;
                Button okButton = new Button
                {
                    Text = StringTable.kiq(),
                    Left = 130,
                    Top = 74,
                    Width = 70,
                    DialogResult = DialogResult.OK,
                    BackColor = System.Drawing.Color.FromArgb(76, 175, 80),
                    ForeColor = System.Drawing.Color.White,
                    FlatStyle = FlatStyle.Flat,
                    TabStop = false
                };
                Button cancelButton = new Button
                {
                    Text = StringTable.mol(),
                    Left = 216,
                    Top = 74,
                    Width = 70,
                    DialogResult = DialogResult.Cancel,
                    BackColor = System.Drawing.Color.FromArgb(80, 80, 80),
                    ForeColor = System.Drawing.Color.White,
                    FlatStyle = FlatStyle.Flat,
                    TabStop = false
                };
                okButton.FlatAppearance.BorderSize = 0;
                cancelButton.FlatAppearance.BorderSize = 0;
                Controls.AddRange(new Control[4]
                {
            label,
            inputBox,
            okButton,
            cancelButton
                });
                AcceptButton = okButton;
                CancelButton = cancelButton;
                WindowDarkMode.ApplyDarkMode(this);
            }
        }
    }
}
