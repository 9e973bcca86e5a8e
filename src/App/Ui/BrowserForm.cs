using System;

using System.Linq;

using System.Windows.Forms;

using Quavarex;

using Microsoft.Web.WebView2.WinForms;

using CefSharp.WinForms;

using System.Runtime;

using System.Diagnostics;

using System.Drawing;

using App.Common;
using App.Strings;
using Dialogs;
using Overlay;

namespace App.Ui
{
    /// <summary>
    /// Dialog with nine choices and a web preview. It uses CefSharp or WebView2, picked once in the
    /// constructor by Program.UseCefSharp().
    /// </summary>
    public class BrowserForm : BaseForm
    {
        #region Style
            private System.Windows.Forms.Control browser;

            private System.ComponentModel.IContainer components = null;

            private System.Windows.Forms.Panel headerPanel = null;

            private System.Windows.Forms.Label titleLabel = null;

            private System.Windows.Forms.Panel selectionPanel = null;

            private System.Windows.Forms.Label selectionTitleLabel = null;

            private System.Windows.Forms.ComboBox optionComboBox = null;

            private System.Windows.Forms.Label infoLabel = null;

            private System.Windows.Forms.Button applyButton = null;

            private System.Windows.Forms.Panel previewPanel = null;

            private System.Windows.Forms.Label previewTitleLabel = null;

            private System.Windows.Forms.Panel browserHost = null;
        #endregion

            public BrowserForm()
            {
                this.InitializeComponent();

                WindowDarkMode.ApplyDarkMode(this);

                // LoadPreview checks the same flag to cast browser. Both places must agree, or the
                // cast throws.
                if (Program.UseCefSharp())
                {
                    this.CreateCefBrowser();
                }
                else
                {
                    this.CreateWebView();
                }
            }

            /// <summary>
            /// NoInlining keeps the CefSharp types inside this method. They are then resolved only
            /// when this path actually runs.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void CreateCefBrowser()
            {
                var a = new CefSharp.WinForms.ChromiumWebBrowser(
                    StringTable.GetString31(),
                    null
                );

                a.Dock = System.Windows.Forms.DockStyle.Fill;

                a.FrameLoadEnd += (s, e) =>
                {
                    // Limiting this to the main frame runs the script once per page load, not once
                    // per embedded frame.
                    if (!e.Frame.IsMain) return;

                    e.Frame.ExecuteJavaScriptAsync(StringTable.oeb(), StringTable.GetString205(), 1);
                };

                this.browserHost.Controls.Add(a);
                this.browser = a;
            }

            private void CreateWebView()
            {
                var a = new Microsoft.Web.WebView2.WinForms.WebView2();
                a.Dock = System.Windows.Forms.DockStyle.Fill;

                this.browserHost.Controls.Add(a);
                this.browser = a;

                a.CoreWebView2InitializationCompleted += (s, e) =>
                {
                    // If initialisation fails, CoreWebView2 stays null and none of the handlers
                    // below are attached.
                    if (!e.IsSuccess) return;

                    a.CoreWebView2.Settings.IsStatusBarEnabled = false;

                    // Pop-up windows are suppressed and their address is sent to the system
                    // browser instead.
                    a.CoreWebView2.NewWindowRequested += (s2, e) =>
                    {
                        e.Handled = true;

                        OpenExternal(e.Uri);
                    };

                    a.CoreWebView2.NavigationStarting += (s2, e) =>
                    {
                        // Only addresses containing oec() stay inside the preview. Every other
                        // navigation is cancelled and opened externally.
                        if (e.Uri.Contains(StringTable.oec()))
                        {
                            return;
                        }

                        e.Cancel = true;

                        OpenExternal(e.Uri);
                    };
                };

                // This is attached outside the initialisation handler. It fires only after the
                // core exists, so CoreWebView2 is non-null here.
                a.NavigationCompleted += (s, e) =>
                {
                    if (!e.IsSuccess) return;

                    a.CoreWebView2.ExecuteScriptAsync(StringTable.oeb());
                };

                a.EnsureCoreWebView2Async(null, null);
            }

            private static void OpenExternal(string uri)
            {
                // Only absolute http and https addresses are handed to the shell. Anything else is
                // dropped without notice.
                if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri target)
                    || (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps))
                {
                    return;
                }

                Process.Start(new ProcessStartInfo
                {
                    FileName = target.AbsoluteUri,
                    UseShellExecute = true
                });
            }

            private void OnFormLoad(object sender, EventArgs e)
            {
                // The order of these nine items fixes the indices used by OnOptionChanged and
                // passed to ApplyBrowserRankChoice and ApplyBrowserChoice.
                optionComboBox.Items.Add(StringTable.min());
                optionComboBox.Items.Add(StringTable.mio());
                optionComboBox.Items.Add(StringTable.mip());
                optionComboBox.Items.Add(StringTable.miq());
                optionComboBox.Items.Add(StringTable.mir());
                optionComboBox.Items.Add(StringTable.mis());
                optionComboBox.Items.Add(StringTable.mit());
                optionComboBox.Items.Add(StringTable.miu());
                optionComboBox.Items.Add(StringTable.miv());

                // Setting the index raises SelectedIndexChanged, which loads the first preview and
                // description.
                optionComboBox.SelectedIndex = 0;

                // The label switches when RankValue text differs from GetString31(). OnApplyClick uses
                // the same test to choose between ApplyBrowserRankChoice and ApplyBrowserChoice.
                if ((OverlayForm.GetOptionsPanel().RankValue.Text) != StringTable.GetString31())
                {
                    applyButton.Text = (StringTable.miw());
                }
            }

            private void OnApplyClick(object sender, EventArgs e)
            {
                // Both branches hide the form only after the user confirms with Yes.
                if (OverlayForm.GetOptionsPanel().RankValue.Text != StringTable.GetString31())
                {
                    if (MessageDialog.ShowConfirm((StringTable.mix()), StringTable.lzh()) == DialogResult.Yes)
                    {
                        GameActions.ApplyBrowserRankChoice(optionComboBox.SelectedIndex);
                        base.Visible = false;
                    }
                }
                else
                {
                    if (MessageDialog.ShowConfirm((StringTable.miy()), StringTable.lzh()) == DialogResult.Yes)
                    {
                        GameActions.ApplyBrowserChoice(optionComboBox.SelectedIndex);
                        base.Visible = false;
                    }
                }
            }

            private void LoadPreview(int index)
            {
                if (Program.UseCefSharp())
                {
                    this.LoadCefUrl(index);
                }
                else
                {
                    this.LoadWebViewUrl(index);
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void LoadCefUrl(int index)
            {
                ((CefSharp.WinForms.ChromiumWebBrowser)this.browser).LoadUrl(AppPaths.GetPreviewPageUrl(index));
            }

            private void LoadWebViewUrl(int index)
            {
                ((Microsoft.Web.WebView2.WinForms.WebView2)this.browser).Source = new Uri(AppPaths.GetPreviewPageUrl(index));
            }

            private void OnOptionChanged(object sender, EventArgs e)
            {
                // Kept if the index is outside 0..8, for example -1 when nothing is selected.
                string description = StringTable.GetString31();

                // Guards the case where no browser control has been assigned.
                if (this.browser != null)
                {
                    this.LoadPreview(this.optionComboBox.SelectedIndex);
                }

                if (this.optionComboBox.SelectedIndex == 0)
                {
                    description = StringTable.miz();
                }

                if (this.optionComboBox.SelectedIndex == 1)
                {
                    description = StringTable.mja();
                }

                if (this.optionComboBox.SelectedIndex == 2)
                {
                    description = StringTable.mjb();
                }

                // Indices 3 to 5 reuse the descriptions of 0 to 2.
                if (this.optionComboBox.SelectedIndex == 3)
                {
                    description = StringTable.miz();
                }

                if (this.optionComboBox.SelectedIndex == 4)
                {
                    description = StringTable.mja();
                }

                if (this.optionComboBox.SelectedIndex == 5)
                {
                    description = StringTable.mjb();
                }

                if (this.optionComboBox.SelectedIndex == 6)
                {
                    description = StringTable.mjc();
                }

                if (this.optionComboBox.SelectedIndex == 7)
                {
                    description = StringTable.mjd();
                }

                if (this.optionComboBox.SelectedIndex == 8)
                {
                    description = StringTable.mje();
                }

                this.infoLabel.Text = ((StringTable.GetString70()) + description);
            }

            /// <summary>
            /// Hiding instead of closing keeps the browser control and its loaded page for the next
            /// show.
            /// </summary>
            private void OnFormClosing(object sender, FormClosingEventArgs e)
            {
                if (e.CloseReason != CloseReason.UserClosing) return;

                base.Visible = false; e.Cancel = true;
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
                this.headerPanel = new System.Windows.Forms.Panel();
                this.titleLabel = new System.Windows.Forms.Label();
                this.selectionPanel = new System.Windows.Forms.Panel();
                this.selectionTitleLabel = new System.Windows.Forms.Label();
                this.optionComboBox = new System.Windows.Forms.ComboBox();
                this.infoLabel = new System.Windows.Forms.Label();
                this.applyButton = new System.Windows.Forms.Button();
                this.previewPanel = new System.Windows.Forms.Panel();
                this.previewTitleLabel = new System.Windows.Forms.Label();
                this.browserHost = new System.Windows.Forms.Panel();
                this.headerPanel.SuspendLayout();
                this.selectionPanel.SuspendLayout();
                this.previewPanel.SuspendLayout();
                this.SuspendLayout();

                this.headerPanel.BackColor = System.Drawing.Color.FromArgb(37, 37, 37);
                this.headerPanel.Controls.Add(this.titleLabel);
                this.headerPanel.Dock = DockStyle.Top;
                this.headerPanel.Location = new System.Drawing.Point(0, 0);
                this.headerPanel.Size = new System.Drawing.Size(500, 45);

                this.titleLabel.AutoSize = true;
                this.titleLabel.Font = new Font(StringTable.GetString101(), 12f, System.Drawing.FontStyle.Bold);
                this.titleLabel.ForeColor = (Color.FromArgb(100, 181, 246));
                this.titleLabel.Location = new Point(12, 12);
                this.titleLabel.Text = (StringTable.mjf());

                this.selectionPanel.BackColor = (Color.FromArgb(50, 50, 50));
                this.selectionPanel.Controls.Add(this.selectionTitleLabel);
                this.selectionPanel.Controls.Add(this.optionComboBox);
                this.selectionPanel.Controls.Add(this.infoLabel);
                this.selectionPanel.Controls.Add(this.applyButton);
                this.selectionPanel.Location = new Point(12, 8);
                this.selectionPanel.Size = new System.Drawing.Size(476, 90);

                this.selectionTitleLabel.AutoSize = true;
                this.selectionTitleLabel.Font = new Font(StringTable.GetString101(), 9f, System.Drawing.FontStyle.Bold);
                this.selectionTitleLabel.ForeColor = (Color.FromArgb(129, 199, 132));
                this.selectionTitleLabel.Location = new Point(10, 10);
                this.selectionTitleLabel.Text = (StringTable.mjg());

                this.optionComboBox.BackColor = (Color.FromArgb(60, 60, 60));
                this.optionComboBox.ForeColor = (Color.White);
                this.optionComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                this.optionComboBox.Font = new Font(StringTable.GetString101(), 10f);
                this.optionComboBox.FormattingEnabled = true;
                this.optionComboBox.Location = new Point(12, 35);
                this.optionComboBox.Size = new System.Drawing.Size(350, 25);
                this.optionComboBox.SelectedIndexChanged += this.OnOptionChanged;

                this.infoLabel.AutoSize = true;
                this.infoLabel.Font = new Font(StringTable.GetString101(), 9f, System.Drawing.FontStyle.Bold);
                this.infoLabel.ForeColor = (Color.FromArgb(255, 213, 79));
                this.infoLabel.Location = new Point(12, 65);
                this.infoLabel.Text = (StringTable.GetString31());

                this.applyButton.BackColor = (Color.FromArgb(76, 175, 80));
                this.applyButton.Cursor = System.Windows.Forms.Cursors.Hand;
                this.applyButton.FlatAppearance.BorderSize = 0;
                this.applyButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                this.applyButton.Font = new Font(StringTable.GetString101(), 9f, System.Drawing.FontStyle.Bold);
                this.applyButton.ForeColor = (Color.White);
                this.applyButton.Location = new Point(370, 35);
                this.applyButton.Size = new System.Drawing.Size(94, 25);
                this.applyButton.Text = (StringTable.mjh());
                this.applyButton.Click += this.OnApplyClick;

                this.previewPanel.BackColor = (Color.FromArgb(50, 50, 50));
                this.previewPanel.Controls.Add(this.previewTitleLabel);
                this.previewPanel.Controls.Add(this.browserHost);
                this.previewPanel.Location = new Point(12, 106);
                this.previewPanel.Size = new System.Drawing.Size(476, 320);

                this.previewTitleLabel.AutoSize = true;
                this.previewTitleLabel.Font = new Font(StringTable.GetString101(), 9f, System.Drawing.FontStyle.Bold);
                this.previewTitleLabel.ForeColor = (Color.FromArgb(255, 183, 77));
                this.previewTitleLabel.Location = new Point(10, 10);
                this.previewTitleLabel.Text = (StringTable.mji());

                this.browserHost.Dock = DockStyle.None;
                this.browserHost.Location = new Point(12, 35);
                this.browserHost.Size = new System.Drawing.Size(452, 275);

                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
                this.BackColor = (Color.FromArgb(37, 37, 37));
                this.ClientSize = new System.Drawing.Size(500, 438);
                this.Controls.Add(this.selectionPanel);
                this.Controls.Add(this.previewPanel);
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
                this.MaximizeBox = false;
                this.Name = (StringTable.mjj());
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                this.Text = (StringTable.mjk());

                base.FormClosing += this.OnFormClosing;
                this.Load += this.OnFormLoad;

                this.headerPanel.ResumeLayout(false);
                this.headerPanel.PerformLayout();
                this.selectionPanel.ResumeLayout(false);
                this.selectionPanel.PerformLayout();
                this.previewPanel.ResumeLayout(false);
                this.previewPanel.PerformLayout();
                this.ResumeLayout(false);
            }
    }
}
