/*
 * Shows a topmost dialog with five item slots, each paired with a value label, and an amount box
 * that writes a new amount for the selected slot through GameActions.SetItemAmount. SetSlot fills
 * one slot and its label, ClearSlots empties all of them, and RefreshSlots bolds the label at
 * SelectedIndex and resets each slot's mode, source id and placement flag. The amount box regroups
 * its digits as the user types, and Enter or Apply parses the amount, sends it, and updates that
 * slot's value and label on success. Closing hides the form and sends a message to the overlay.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Quavarex;
using App.Common;
using App.Strings;
using Overlay;
#pragma warning disable IDE0060
namespace App.Ui
{    
    public class SlotEditorForm : BaseForm
    {
        /// <summary>
        /// Index 0 to 4 chooses the slot that Apply writes to and whose label RefreshSlots bolds;
        /// any other value selects no slot, so Apply changes nothing and no label is bold.
        /// </summary>
        public int SelectedIndex;
        private System.ComponentModel.IContainer components = null;
        public ItemSlot FifthSlot;
        public ItemSlot FourthSlot;
        public ItemSlot ThirdSlot;
        public ItemSlot SecondSlot;
        public ItemSlot FirstSlot;
        private System.Windows.Forms.Button applyButton;
        private System.Windows.Forms.Label amountLabel;
        private System.Windows.Forms.Label hintLabel;
        public System.Windows.Forms.TextBox AmountBox;
        private System.Windows.Forms.Label firstValueLabel;
        private System.Windows.Forms.Label secondValueLabel;
        private System.Windows.Forms.Label thirdValueLabel;
        private System.Windows.Forms.Label fourthValueLabel;
        private System.Windows.Forms.Label fifthValueLabel;

        public SlotEditorForm()
        {
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
        }

        private void HandleFormLoad(object sender, EventArgs e)
        {
            RefreshSlots();
        }

        /// <summary>
        /// Returns the slots in display order, so position n in the array matches SelectedIndex n
        /// and SourceId n.
        /// </summary>
        public ItemSlot[] GetSlots()
        {
            return new[] { FirstSlot, SecondSlot, ThirdSlot, FourthSlot, FifthSlot };
        }

        /// <summary>
        /// Every label is first reset to regular weight, so after a change of SelectedIndex only
        /// the new selection stays bold. Labels of slots without an item get the placeholder text,
        /// but labels of filled slots are kept as they are.
        /// </summary>
        public void RefreshSlots()
        {
            firstValueLabel.Font = new Font(StringTable.GetFontName(), 9, FontStyle.Regular);
            secondValueLabel.Font = new Font(StringTable.GetFontName(), 9, FontStyle.Regular);
            thirdValueLabel.Font = new Font(StringTable.GetFontName(), 9, FontStyle.Regular);
            fourthValueLabel.Font = new Font(StringTable.GetFontName(), 9, FontStyle.Regular);
            fifthValueLabel.Font = new Font(StringTable.GetFontName(), 9, FontStyle.Regular);

            if (SelectedIndex == 0)
                firstValueLabel.Font = new Font(StringTable.GetFontName(), 9, FontStyle.Bold);
            if (SelectedIndex == 1)
                secondValueLabel.Font = new Font(StringTable.GetFontName(), 9, FontStyle.Bold);
            if (SelectedIndex == 2)
                thirdValueLabel.Font = new Font(StringTable.GetFontName(), 9, FontStyle.Bold);
            if (SelectedIndex == 3)
                fourthValueLabel.Font = new Font(StringTable.GetFontName(), 9, FontStyle.Bold);
            if (SelectedIndex == 4)
                fifthValueLabel.Font = new Font(StringTable.GetFontName(), 9, FontStyle.Bold);

            if (FirstSlot.Item == null) firstValueLabel.Text = StringTable.GetString158();
            if (SecondSlot.Item == null) secondValueLabel.Text = StringTable.GetString158();
            if (ThirdSlot.Item == null) thirdValueLabel.Text = StringTable.GetString158();
            if (FourthSlot.Item == null) fourthValueLabel.Text = StringTable.GetString158();
            if (FifthSlot.Item == null) fifthValueLabel.Text = StringTable.GetString158();

            FirstSlot.Mode = 0x4; SecondSlot.Mode = 0x4; ThirdSlot.Mode = 0x4; FourthSlot.Mode = 0x4; FifthSlot.Mode = 0x4;
            // SourceId equals the slot's position, which is the id that HandleApplyClick passes to
            // the game call.
            FirstSlot.SourceId = 0x0; SecondSlot.SourceId = 0x1; ThirdSlot.SourceId = 0x2; FourthSlot.SourceId = 0x3; FifthSlot.SourceId = 0x4;
            FirstSlot.AllowPlace = true; SecondSlot.AllowPlace = true; ThirdSlot.AllowPlace = true; FourthSlot.AllowPlace = true; FifthSlot.AllowPlace = true;
            // Redraws each slot after its mode, id and placement flag have been set.
            FirstSlot.RefreshSlot(); SecondSlot.RefreshSlot(); ThirdSlot.RefreshSlot(); FourthSlot.RefreshSlot(); FifthSlot.RefreshSlot();
        }

        /// <summary>
        /// Sends a minimize action to the overlay as an encoded key-value message. The call is not
        /// awaited, so the form hides without waiting for the result.
        /// </summary>
        private void HandleFormClosing(object sender, FormClosingEventArgs e)
        {
            var message = new Dictionary<string, string>()
            {
                { StringTable.GetActionKey(), StringTable.GetMinimizeAction() },
                { StringTable.GetValueKey(), StringTable.GetString161() }
            };
            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(message));
            // Cancelling a user's close keeps the form alive and only hides it, so the same
            // instance can be shown again.
            Visible = false; e.Cancel = e.CloseReason == CloseReason.UserClosing;
        }

        /// <summary>
        /// Maps SelectedIndex to its slot; an index outside 0 to 4 leaves slot null.
        /// </summary>
        private void HandleApplyClick(object sender, EventArgs e)
        {
            ItemSlot slot = null;

            if (SelectedIndex == 0) slot = FirstSlot;
            if (SelectedIndex == 1) slot = SecondSlot;
            if (SelectedIndex == 2) slot = ThirdSlot;
            if (SelectedIndex == 3) slot = FourthSlot;
            if (SelectedIndex == 4) slot = FifthSlot;

            // Group separators are replaced before parsing because the text-changed handler
            // inserts them. If parsing fails, for example with empty text or a value above
            // long.MaxValue, the method returns before the game call and before the refresh.
            if (!long.TryParse(AmountBox.Text.Replace(StringTable.GetGroupSeparator(), StringTable.GetString31()), out var amount)) return;

            // Any exception from the game call is discarded, so the inventory refresh below still
            // runs. The slot value and label change only when the call has succeeded.
            bool applied = false;
            try
            {
                if (slot != null && slot.Item != null)
                {
                    GameActions.SetItemAmount(slot.SourceId, slot.Item.num, amount);
                    applied = true;
                }
            }
            catch { }

            // The cached DisplayValue and the label text are written only after SetItemAmount
            // returned without throwing.
            if (applied && SelectedIndex == 0) FirstSlot.DisplayValue = amount;
            if (applied && SelectedIndex == 1) SecondSlot.DisplayValue = amount;
            if (applied && SelectedIndex == 2) ThirdSlot.DisplayValue = amount;
            if (applied && SelectedIndex == 3) FourthSlot.DisplayValue = amount;
            if (applied && SelectedIndex == 4) FifthSlot.DisplayValue = amount;

            if (applied && SelectedIndex == 0) firstValueLabel.Text = amount.ToString(StringTable.GetString71());
            if (applied && SelectedIndex == 1) secondValueLabel.Text = amount.ToString(StringTable.GetString71());
            if (applied && SelectedIndex == 2) thirdValueLabel.Text = amount.ToString(StringTable.GetString71());
            if (applied && SelectedIndex == 3) fourthValueLabel.Text = amount.ToString(StringTable.GetString71());
            if (applied && SelectedIndex == 4) fifthValueLabel.Text = amount.ToString(StringTable.GetString71());

            try
            {
                // Runs whether or not the amount was applied, and any exception is discarded.
                OverlayForm.GetSettingsForm()?.Candidates?.Refresh();
            }
            catch { }
        }

        /// <summary>
        /// Strips separators, keeps only digit characters, and rewrites the box in the grouped
        /// format. Empty text is left alone.
        /// </summary>
        private void HandleAmountTextChanged(object sender, EventArgs e)
        {
            string text = AmountBox.Text.Replace(StringTable.GetGroupSeparator(), StringTable.GetString31());

            if (string.IsNullOrEmpty(text)) return;

            string digits = StringTable.GetString31();
            foreach (char ch in text)
            {
                if (char.IsDigit(ch))
                {
                    digits += ch;
                }
            }

            if (string.IsNullOrEmpty(digits))
            {
                AmountBox.Text = StringTable.GetString31();
                return;
            }

            // Parsing fails when there are too many digits for a long, and then the text is left
            // as typed.
            if (long.TryParse(digits, out long value))
            {
                string formatted = value.ToString(StringTable.GetString71());
                // Text is assigned only when it differs from the formatted text. The assignment
                // raises this handler again, and that second run stops here, so there is no loop.
                if (AmountBox.Text != formatted)
                {
                    int caret = AmountBox.SelectionStart;
                    int oldLength = AmountBox.Text.Length;
                    AmountBox.Text = formatted;

                    int newLength = AmountBox.Text.Length;
                    // The caret moves by the change in length. For example, if the text grows from
                    // 5 to 6 characters because a separator was inserted, a caret at 5 moves to 6.
                    // The clamp keeps it between 0 and the new length.
                    int newCaret = caret + (newLength - oldLength);
                    AmountBox.SelectionStart = Math.Max(0, Math.Min(newCaret, newLength));
                }
            }
        }

        private void HandleAmountKeyPress(object sender, KeyPressEventArgs e)
        {
            // Marking Enter as handled stops the text box from processing it further, then the
            // amount is applied as if Apply had been clicked.
            if (e.KeyChar == (char)Keys.Enter)
            {
                e.Handled = true;
                HandleApplyClick(sender, e);
            }
        }
        
        /// <summary>
        /// Clears each slot's item and label but leaves DisplayValue and the slot drawing unchanged
        /// until RefreshSlot runs, for example through RefreshSlots.
        /// </summary>
        public void ClearSlots()
        {
            FirstSlot.Item = null;
            SecondSlot.Item = null;
            ThirdSlot.Item = null;
            FourthSlot.Item = null;
            FifthSlot.Item = null;
            firstValueLabel.Text = StringTable.GetString158();
            secondValueLabel.Text = StringTable.GetString158();
            thirdValueLabel.Text = StringTable.GetString158();
            fourthValueLabel.Text = StringTable.GetString158();
            fifthValueLabel.Text = StringTable.GetString158();
        }

        /// <summary>
        /// Indexes outside 0 to 4 are ignored. Otherwise the slot gets the item and amount, and its
        /// label shows the amount in the grouped format. SelectedIndex is not changed.
        /// </summary>
        public void SetSlot(int index, GameItem item, long amount)
        {
            if (index < 0 || index >= 0x5) return;

            ItemSlot[] slots = new[] { FirstSlot, SecondSlot, ThirdSlot, FourthSlot, FifthSlot };
            Label[] labels = new[] { firstValueLabel, secondValueLabel, thirdValueLabel, fourthValueLabel, fifthValueLabel };

            slots[index].Item = item;
            slots[index].DisplayValue = amount;

            labels[index].Text = amount.ToString(StringTable.GetString71());
            slots[index].RefreshSlot();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Stacks the five 36-pixel slots at x 31, from y 22 down to y 190, with their value labels
        /// at x 79. It also wires Apply, the amount box's TextChanged and KeyPress events, form
        /// loading and form closing to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            FifthSlot = new ItemSlot();
            FourthSlot = new ItemSlot();
            ThirdSlot = new ItemSlot();
            SecondSlot = new ItemSlot();
            FirstSlot = new ItemSlot();
            applyButton = new System.Windows.Forms.Button();
            amountLabel = new System.Windows.Forms.Label();
            AmountBox = new System.Windows.Forms.TextBox();
            hintLabel = new System.Windows.Forms.Label();
            firstValueLabel = new System.Windows.Forms.Label();
            secondValueLabel = new System.Windows.Forms.Label();
            thirdValueLabel = new System.Windows.Forms.Label();
            fourthValueLabel = new System.Windows.Forms.Label();
            fifthValueLabel = new System.Windows.Forms.Label();
            SuspendLayout();
            FifthSlot.AllowDrop = true;
            FifthSlot.BackColor = System.Drawing.Color.Black;
            FifthSlot.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            FifthSlot.Location = new System.Drawing.Point(31, 190);
            FifthSlot.Name = StringTable.GetFifthSlotName();
            FifthSlot.Size = new System.Drawing.Size(36, 36);
            FifthSlot.TabIndex = 9;
            FourthSlot.AllowDrop = true;
            FourthSlot.BackColor = System.Drawing.Color.Black;
            FourthSlot.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            FourthSlot.Location = new System.Drawing.Point(31, 148);
            FourthSlot.Name = StringTable.GetFourthSlotName();
            FourthSlot.Size = new System.Drawing.Size(36, 36);
            FourthSlot.TabIndex = 8;
            ThirdSlot.AllowDrop = true;
            ThirdSlot.BackColor = System.Drawing.Color.Black;
            ThirdSlot.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            ThirdSlot.Location = new System.Drawing.Point(31, 106);
            ThirdSlot.Name = StringTable.GetThirdSlotName();
            ThirdSlot.Size = new System.Drawing.Size(36, 36);
            ThirdSlot.TabIndex = 7;
            SecondSlot.AllowDrop = true;
            SecondSlot.BackColor = System.Drawing.Color.Black;
            SecondSlot.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            SecondSlot.Location = new System.Drawing.Point(31, 64);
            SecondSlot.Name = StringTable.GetSecondSlotName();
            SecondSlot.Size = new System.Drawing.Size(36, 36);
            SecondSlot.TabIndex = 6;
            FirstSlot.AllowDrop = true;
            FirstSlot.BackColor = System.Drawing.Color.Black;
            FirstSlot.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            FirstSlot.Location = new System.Drawing.Point(31, 22);
            FirstSlot.Name = StringTable.GetFirstSlotName();
            FirstSlot.Size = new System.Drawing.Size(36, 36);
            FirstSlot.TabIndex = 5;
            applyButton.BackColor = System.Drawing.Color.FromArgb(70, 70, 70);
            applyButton.FlatAppearance.BorderSize = 0;
            applyButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            applyButton.ForeColor = System.Drawing.Color.White;
            applyButton.Location = new System.Drawing.Point(276, 244);
            applyButton.Name = StringTable.GetString130();
            applyButton.Size = new System.Drawing.Size(55, 23);
            applyButton.TabIndex = 10;
            applyButton.Text = StringTable.GetApplyText();
            applyButton.Cursor = Cursors.Hand;
            applyButton.Click += new System.EventHandler(HandleApplyClick);
            amountLabel.AutoSize = true;
            amountLabel.ForeColor = System.Drawing.Color.White;
            amountLabel.Location = new System.Drawing.Point(28, 249);
            amountLabel.Name = StringTable.GetAmountLabelName();
            amountLabel.Size = new System.Drawing.Size(55, 15);
            amountLabel.TabIndex = 11;
            amountLabel.Text = StringTable.GetAmountLabelText();
            AmountBox.BackColor = System.Drawing.Color.Black;
            AmountBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            AmountBox.ForeColor = System.Drawing.Color.White;
            AmountBox.Location = new System.Drawing.Point(89, 244);
            AmountBox.Name = StringTable.GetAmountBoxName();
            AmountBox.Size = new System.Drawing.Size(181, 23);
            AmountBox.TabIndex = 12;
            AmountBox.TextChanged += new System.EventHandler(HandleAmountTextChanged);
            AmountBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(HandleAmountKeyPress);
            hintLabel.AutoSize = true;
            hintLabel.ForeColor = System.Drawing.Color.White;
            hintLabel.Location = new System.Drawing.Point(51, 278);
            hintLabel.Name = StringTable.GetHintLabelName();
            hintLabel.Size = new System.Drawing.Size(266, 15);
            hintLabel.TabIndex = 13;
            hintLabel.Text = StringTable.GetHintText();
            firstValueLabel.AutoSize = true;
            firstValueLabel.ForeColor = System.Drawing.Color.White;
            firstValueLabel.Location = new System.Drawing.Point(79, 32);
            firstValueLabel.Name = StringTable.GetFirstValueLabelName();
            firstValueLabel.Size = new System.Drawing.Size(14, 15);
            firstValueLabel.TabIndex = 14;
            firstValueLabel.Text = StringTable.GetString158();
            secondValueLabel.AutoSize = true;
            secondValueLabel.ForeColor = System.Drawing.Color.White;
            secondValueLabel.Location = new System.Drawing.Point(79, 75);
            secondValueLabel.Name = StringTable.GetSecondValueLabelName();
            secondValueLabel.Size = new System.Drawing.Size(14, 15);
            secondValueLabel.TabIndex = 15;
            secondValueLabel.Text = StringTable.GetString158();
            thirdValueLabel.AutoSize = true;
            thirdValueLabel.ForeColor = System.Drawing.Color.White;
            thirdValueLabel.Location = new System.Drawing.Point(79, 117);
            thirdValueLabel.Name = StringTable.GetThirdValueLabelName();
            thirdValueLabel.Size = new System.Drawing.Size(14, 15);
            thirdValueLabel.TabIndex = 16;
            thirdValueLabel.Text = StringTable.GetString158();
            fourthValueLabel.AutoSize = true;
            fourthValueLabel.ForeColor = System.Drawing.Color.White;
            fourthValueLabel.Location = new System.Drawing.Point(79, 158);
            fourthValueLabel.Name = StringTable.GetFourthValueLabelName();
            fourthValueLabel.Size = new System.Drawing.Size(14, 15);
            fourthValueLabel.TabIndex = 17;
            fourthValueLabel.Text = StringTable.GetString158();
            fifthValueLabel.AutoSize = true;
            fifthValueLabel.ForeColor = System.Drawing.Color.White;
            fifthValueLabel.Location = new System.Drawing.Point(79, 201);
            fifthValueLabel.Name = StringTable.GetFifthValueLabelName();
            fifthValueLabel.Size = new System.Drawing.Size(14, 15);
            fifthValueLabel.TabIndex = 18;
            fifthValueLabel.Text = StringTable.GetString158();
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = System.Drawing.Color.FromArgb(37, 37, 37);
            ClientSize = new System.Drawing.Size(358, 308);
            Controls.Add(fifthValueLabel);
            Controls.Add(fourthValueLabel);
            Controls.Add(thirdValueLabel);
            Controls.Add(secondValueLabel);
            Controls.Add(firstValueLabel);
            Controls.Add(hintLabel);
            Controls.Add(AmountBox);
            Controls.Add(amountLabel);
            Controls.Add(applyButton);
            Controls.Add(FifthSlot);
            Controls.Add(FourthSlot);
            Controls.Add(ThirdSlot);
            Controls.Add(SecondSlot);
            Controls.Add(FirstSlot);
            MaximizeBox = false;
            Name = StringTable.GetFormName();
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = StringTable.GetFormTitle();
            TopMost = true;
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(HandleFormClosing);
            Load += new System.EventHandler(HandleFormLoad);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
