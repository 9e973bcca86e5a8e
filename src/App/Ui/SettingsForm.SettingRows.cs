/*
 * Builds two kinds of settings rows for SettingsForm, a checkbox row and a numeric row. Each row
 * pins its control to the right edge and moves it when ApplyWidth receives a new width. Every user
 * change is forwarded to the apply callback given at construction. Exceptions thrown by apply are
 * swallowed, so a failing handler leaves the control showing the new value.
 */
using System;
using App.Common;
using App.Strings;

namespace App.Ui
{
	public sealed partial class SettingsForm:BaseForm
	{
		/// <summary>
		/// Describes an on/off setting; ChangedHandler defaults to null and IsPerUser to false, and
		/// the common fields go to SettingItem.
		/// </summary>
		private sealed record ToggleSetting(string Key, string Title, string Description, bool IsEnabled, Action<bool>? ChangedHandler = null, bool IsPerUser = false):SettingItem(Key, Title, Description, IsPerUser);
	}

	public sealed partial class SettingsForm
	{
		private sealed class CheckBoxSettingRow:SettingRow
		{
			private System.Windows.Forms.CheckBox? checkBox;

			protected override void OnActivate()
			{
				if(checkBox!=null)
				{
					// Activating the row flips the box, which raises CheckedChanged and so runs
					// apply just as a click would.
					checkBox.Checked=!checkBox.Checked;
				}
			}

			protected override int ReservedWidth
				=>36;

			protected override void ApplyWidth(int value)
			{
				if(checkBox!=null)
				{
					// For a width of 400 the 22-pixel box spans 364 to 386, inside the 36
					// reserved.
					checkBox.Left=value-36;
				}
			}

			public CheckBoxSettingRow(ToggleSetting config, bool initialValue, Action<bool> apply):base(config)
			{
				checkBox = new () {Checked = initialValue, AutoSize = false, Bounds = new (0, 14, 22, 22), BackColor = System.Drawing.Color.Transparent, Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right};
				checkBox.CheckedChanged += delegate
				{
					try
					{
						apply(checkBox.Checked);
					}
					catch
					{
					}
				};
				Controls.Add(checkBox);
				checkBox.BringToFront();
				this.HookHover(checkBox);
			}
		}
	}

	public sealed partial class SettingsForm
	{
		private sealed class NumberItemControl:SettingRow
		{
			private System.Windows.Forms.NumericUpDown? valueBox;

			protected override int ReservedWidth
				=>56;

			protected override void ApplyWidth(int value)
			{
				if(valueBox!=null)
				{
					valueBox.Left=value-60;
				}
			}

			public NumberItemControl(NumberSetting config, int value, Action<int> apply):base(config)
			{
				// Clamping stops an out-of-range stored value from throwing on assignment; 500
				// with a Maximum of 100 shows as 100.
				valueBox = new () {Minimum = config.Minimum, Maximum = config.Maximum, Value = Math.Clamp(value, config.Minimum, config.Maximum), BackColor = System.Drawing.Color.FromArgb(60, 60, 60), ForeColor = System.Drawing.Color.White};
				valueBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
				valueBox.Font = new (StringTable.GetString101(), 10F);
				valueBox.Width = 52;
				valueBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
				valueBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
				valueBox.Location = new (0, (Height-valueBox.Height)/2);
				valueBox.ValueChanged += delegate
				{
					try
					{
						apply(unchecked((int)valueBox.Value));
					}
					catch
					{
					}
				};
				Controls.Add(valueBox);
				valueBox.BringToFront();
				this.HookHover(valueBox);
			}
		}
	}
}
