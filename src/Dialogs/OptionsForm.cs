/*
 * Backs the controller options dialog. The constructor builds the layout, applies dark mode, fills
 * the six read-only help tabs and loads the five check boxes from the ini file. After that, each
 * check box change is written back to its key at once; `loadingChecks` stops those writes while
 * values are being loaded. Closing with the title-bar button or Esc only hides the form, so the
 * same instance can be shown again. `StartLevelWatch` can show the form on its own after polling
 * the player's level.
 */
namespace Dialogs
{
    public partial class OptionsForm : App.Common.BaseForm
    {
        // 設定読み込み中はチェック変更を保存しない
        private bool loadingChecks = false;
        public OptionsForm()
        {
            this.InitializeComponent();

            App.Common.WindowDarkMode.ApplyDarkMode(this);
            this.LoadHelpTexts();
            this.LoadCheckStates();
        }
        // 説明文をセット
        private void LoadHelpTexts()
        {
            this.whyTextBox.Text = App.Strings.StringTable.GetOptionsWhyText();
            this.remainingTextBox.Text = App.Strings.StringTable.GetOptionsRemainingText();
            this.steamTextBox.Text = App.Strings.StringTable.GetOptionsSteamText();
            this.nintendoTextBox.Text = App.Strings.StringTable.GetOptionsNintendoText();
            this.switchTextBox.Text = App.Strings.StringTable.GetOptionsSwitchText();
            this.remoteTextBox.Text = App.Strings.StringTable.GetOptionsRemoteText();
        }
        // 現在の設定から各チェックボックスの状態を反映
        private void LoadCheckStates()
        {
            // Setting `Checked` raises `CheckedChanged`, so without this flag every loaded value
            // would be written straight back to the file. The `finally` clears the flag even if a
            // read throws, so later user clicks are still saved.
            this.loadingChecks = true;
            try
            {
                this.tailscaleCheckBox.Checked = ReadFlag(App.Strings.StringTable.GetTailscaleKey());
                this.remoteLightCheckBox.Checked = ReadFlag(App.Strings.StringTable.GetRemoteDesktopLightKey());
                this.remoteAlwaysCheckBox.Checked = ReadFlag(App.Strings.StringTable.GetRemoteDesktopAlwaysKey());
                this.blockJoyConCheckBox.Checked = ReadFlag(App.Strings.StringTable.GetBlockJoyConKey());
                this.blockVirtualPadCheckBox.Checked = ReadFlag(App.Strings.StringTable.GetBlockVirtualPadKey());
            }
            finally
            {
                this.loadingChecks = false;
            }
        }
        // ini のフラグ値を bool に変換
        private static bool ReadFlag(string key)
        {
            // The value is read into an 8-character buffer, so only a short value can ever match
            // the true string.
            System.Text.StringBuilder value = new System.Text.StringBuilder(8);
            // The section is the resolved config directory and the file sits under the startup
            // path. A missing key returns the same default string that `WriteFlag` stores for
            // false, so it reads as unchecked.
            Overlay.OverlayForm.GetPrivateProfileString(
                Overlay.OverlayForm.ResolveConfigDirectory(), key,
                App.Strings.StringTable.GetString158(), value, 8,
                System.Windows.Forms.Application.StartupPath + App.Strings.StringTable.GetString330());
            // Only an exact match, after trimming, with the string that `WriteFlag` writes for
            // true counts as checked; any other value reads as false.
            return value.ToString().Trim() == App.Strings.StringTable.GetString159();
        }
        // チェックボックスの状態をファイルに保存
        private static void WriteFlag(string key, bool chk)
        {
            // Writes one of the two strings that `ReadFlag` recognises, so a saved flag reads back
            // with the same checked state.
            Overlay.OverlayForm.WritePrivateProfileString(
                Overlay.OverlayForm.ResolveConfigDirectory(), key,
                chk ? App.Strings.StringTable.GetString159() : App.Strings.StringTable.GetString158(),
                System.Windows.Forms.Application.StartupPath + App.Strings.StringTable.GetString330());
        }
        // チェックボックスが変更されたとき設定に保存
        private void OnCheckChanged(object sender, System.EventArgs e)
        {
            // Ignores the events raised by `LoadCheckStates`, so only user changes reach the file.
            if (this.loadingChecks) return;
            // Each check box maps to exactly one ini key; a sender that matches none of them
            // writes nothing.
            if (sender == this.tailscaleCheckBox)
                WriteFlag(App.Strings.StringTable.GetTailscaleKey(), this.tailscaleCheckBox.Checked);
            else if (sender == this.remoteLightCheckBox)
                WriteFlag(App.Strings.StringTable.GetRemoteDesktopLightKey(), this.remoteLightCheckBox.Checked);
            else if (sender == this.remoteAlwaysCheckBox)
                WriteFlag(App.Strings.StringTable.GetRemoteDesktopAlwaysKey(), this.remoteAlwaysCheckBox.Checked);
            else if (sender == this.blockJoyConCheckBox)
                WriteFlag(App.Strings.StringTable.GetBlockJoyConKey(), this.blockJoyConCheckBox.Checked);
            else if (sender == this.blockVirtualPadCheckBox)
                WriteFlag(App.Strings.StringTable.GetBlockVirtualPadKey(), this.blockVirtualPadCheckBox.Checked);
        }
        // 「現在の設定」画面を開く
        private void OnCurrentSettingsButtonClick(object sender, System.EventArgs e)
        {
            try
            {
                // Failures while fetching or showing the other window are swallowed, so the button
                // does nothing instead of throwing.
                Overlay.OverlayForm.GetAchievementForm().Visible = true;
                Overlay.OverlayForm.GetAchievementForm().Focus();
            }
            catch { }
        }
        // 「キー割り当て画面」を開く
        private void OnKeyBindingButtonClick(object sender, System.EventArgs e)
        {
            try
            {
                Overlay.OverlayForm.GetSettingsForm().Visible = true;
                // Refresh the list before focusing, so the window shows the current assignments.
                Overlay.OverlayForm.GetSettingsForm().Candidates.Refresh();
                Overlay.OverlayForm.GetSettingsForm().Focus();
            }
            catch { }
        }
        // アドオン配布ページをブラウザで開く
        private void OnAddonLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // `UseShellExecute` lets the shell open the address with its default handler. Any
                // error starting it is ignored.
                System.Diagnostics.Process.Start(
                    new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = App.Strings.StringTable.GetAddonPageUrl(),
                        UseShellExecute = true
                    });
            }
            catch { }
        }
        // ×で閉じようとしたらキャンセルして隠すだけにする
        private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Only a user close is cancelled and turned into a hide; other close reasons, such as
            // application exit, still close the form.
            if (e.CloseReason == System.Windows.Forms.CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }
        // ESCで閉じる
        private void OnFormKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // This works even when a child control has focus, because the designer sets
            // `KeyPreview`.
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                this.Hide();
            }
        }
        // 5秒間プレイヤーのレベルを監視して、レベル1なら表示する
        public void StartLevelWatch()
        {
            // The counter is captured by the tick handler and caps polling at five ticks, roughly
            // five seconds.
            int tickCount = 0;
            System.Windows.Forms.Timer pollTimer = new System.Windows.Forms.Timer();
            pollTimer.Interval = 1000;
            // Windows Forms timer ticks run on the UI thread, so the handler can call `Show`
            // directly.
            pollTimer.Tick += (sender, e) =>
            {
                tickCount++;
                try
                {
                    long playerId = Overlay.OverlayForm.Instance().playerId;
                    // A player that is not found yet, or whose level is still 0, keeps polling. An
                    // exception here also counts as one used tick.
                    if (Overlay.OverlayForm.GameObjectMap().TryGetValue(playerId, out Quavarex.GameObject obj)
                        && obj.level > 0)
                    {
                        pollTimer.Stop();
                        pollTimer.Dispose();
                        // For example, if the player is found at level 3 on tick 2, the timer
                        // stops and the form stays hidden.
                        if (obj.level == 1)
                        {
                            // Flags are reloaded before showing, so the boxes reflect the file as
                            // it is now rather than when the form was built.
                            this.LoadCheckStates();
                            this.Show();
                            this.BringToFront();
                        }
                        return;
                    }
                }
                catch { }
                // If no level has appeared by the fifth tick, polling ends without showing the
                // form.
                if (tickCount >= 5) { pollTimer.Stop(); pollTimer.Dispose(); }
            };
            pollTimer.Start();
        }
    }
}
