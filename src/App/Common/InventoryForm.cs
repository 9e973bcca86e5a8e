/*
 * Shows a fixed, always-on-top window with a grid above a details panel. Escape or a user close
 * only hides the window, so the same instance can be shown again. On Load the grid is linked to
 * the panel and refreshed.
 */
namespace App.Common
{
	public class InventoryForm : BaseForm
	{
		private System.ComponentModel.IContainer components;


		public InventoryGrid Candidates;


		public Overlay.InfoPanel Input;
		public InventoryForm()
		{
			InitializeComponent();
			WindowDarkMode.ApplyDarkMode(this);
			base.Icon = IconFactory.ToSizedIcon(Quavarex.Properties.Resources.Icon_item, 32);
			// KeyPreview makes the form receive KeyDown before the focused child control, so
			// Escape hides the window wherever focus is.
			base.KeyPreview = true;
			base.KeyDown += new System.Windows.Forms.KeyEventHandler(OverlayForm_KeyDown);
		}


		private void OverlayForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Escape)
			{
				base.Visible = false;
			}
		}

		private void OverlayForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Closes the user did not start, such as application exit, go through unchanged. Only
			// user closes are turned into a hide.
			if (e.CloseReason != System.Windows.Forms.CloseReason.UserClosing)
			{
				return;
			}
			base.Visible = false;
			e.Cancel = true;
		}


		private void OverlayForm_Load(object sender, System.EventArgs e)
		{
			// Linking waits for Load, after InitializeComponent has created both controls. A refresh
			// made before the first showing handed the slots no details box, so the grid is
			// refreshed again once it is linked.
			Candidates.Owner = Input;
			Candidates.Refresh();
		}

		private void Candidates_Load(object sender, System.EventArgs e)
		{
		}


		private void Input_Load(object sender, System.EventArgs e)
		{
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		private void InitializeComponent()
		{
			Candidates = new InventoryGrid();
			Input = new Overlay.InfoPanel();
			SuspendLayout();
			Candidates.Location = new System.Drawing.Point(8, 10);
			Candidates.Name = App.Strings.StringTable.lni();
			Candidates.Size = new System.Drawing.Size(254, 211);
			Candidates.TabIndex = 0;
			Candidates.Load += Candidates_Load;
			Input.BackColor = System.Drawing.Color.FromArgb(45, 45, 45);
			Input.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			Input.Location = new System.Drawing.Point(11, 227);
			Input.Name = App.Strings.StringTable.lnj();
			Input.Size = new System.Drawing.Size(246, 130);
			Input.TabIndex = 1;
			Input.Load += Input_Load;
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			BackColor = System.Drawing.Color.FromArgb(37, 37, 37);
			base.ClientSize = new System.Drawing.Size(270, 368);
			base.Controls.Add(Input);
			base.Controls.Add(Candidates);
			base.MaximizeBox = false;
			base.Name = App.Strings.StringTable.lnk();
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			Text = App.Strings.StringTable.GetString103();
			base.TopMost = true;
			base.FormClosing += OverlayForm_FormClosing;
			base.Load += OverlayForm_Load;
			ResumeLayout(false);
		}
	}
}
