/*
 * Builds a dark-themed settings window whose check boxes and sliders are read from and written to
 * an INI file under the application's startup folder, through the Win32 private-profile functions.
 * The constructor builds the designer layout first. It then enlarges the system panel to hold four
 * extra check boxes and adds a header button that opens a second settings window. When the form
 * loads, on_load fills the font list and copies stored values into the controls. on_save writes
 * every control back, pushes several values into OverlayForm's static fields and instance, and
 * closes. Two slider handlers act on the overlay at once, before any save.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using App.Strings;
using App.Ui;
using Overlay;
using Dialogs;

namespace App.Common
{
    /// <summary>
    /// 설정 창
    /// 
    /// 오디오 설정, 시스템 설정, 표시(폰트/투명도) 설정 등을 관리
    /// Win32 API를 사용한 INI 파일 읽기/쓰기 기능 제공
    /// 저장 시 오버레이 창에 설정을 즉시 반영
    /// </summary>
    public class SettingsForm : BaseForm
    {
        /// <summary>
        /// Created in initializecomponent2 rather than initializecomponent, so it stays null if
        /// kiosk_reopen has no parent. on_save checks it and the next three fields for null before
        /// writing their keys.
        /// </summary>
        private CheckBox modern_ui_radio;
        private CheckBox compatibility_radio;
        private CheckBox reopen_after_end_modui;
        private CheckBox reopen_after_end_utf8;
        /// <summary>
        /// Set by on_tx_check_changed on every toggle of tx_check. That includes the toggle on_load
        /// makes when the stored value is not GetString159, because the handler is attached in
        /// initializecomponent before Load fires. on_save checks it to decide whether to call
        /// PlayAudio.
        /// </summary>
        private bool font_changed;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Top strip at (12,12), 376×36, holding main_option_check; add_ptt_button adds one more
        /// button against its right edge.
        /// </summary>
        private Panel compat_panel;
        /// <summary>
        /// Stored under section GetString328, not under the ResolveConfigDirectory section used by
        /// every other key in this form.
        /// </summary>
        private CheckBox main_option_check;
        private Panel audio_panel;
        private Label audio_title;
        private CheckBox rx_check;
        private CheckBox rx_auto_check;
        private Panel rx_volume_panel;
        /// <summary>
        /// Range 0..100. It is disabled while rx_auto_check is checked, which is the starting
        /// state, and on_rx_auto_changed enables it when that box is cleared.
        /// </summary>
        private TrackBar rx_volume;
        private CheckBox mp3_check;
        private CheckBox mp3_auto_check;
        private Panel mp3_volume_panel;
        private TrackBar mp3_volume;
        private CheckBox tx_check;
        private CheckBox tx_extra_check;
        private Panel tx_volume_panel;
        /// <summary>
        /// The only volume slider enabled from the start and the only one wired to a Scroll
        /// handler, which applies its value to the overlay's AudioOutput while it is dragged.
        /// </summary>
        private TrackBar tx_volume;
        private CheckBox audio_extra_check;
        private Panel system_panel;
        private Label system_title;
        private CheckBox system_check;
        /// <summary>
        /// initializecomponent2 uses this box's parent as the panel to enlarge and its Top as the
        /// reference row for the four added check boxes.
        /// </summary>
        private CheckBox kiosk_reopen;
        private Panel display_panel;
        private Label display_title;
        private CheckBox display_check;
        private CheckBox display_extra_check;
        private Label font_name_label;
        private ComboBox combo_font_name;
        private Label font_size_label;
        private Panel font_size_panel;
        /// <summary>
        /// Range 20..100, labelled as font size, but on_font_size_scroll divides its value by 100
        /// and assigns the result to OverlayForm.formOpacity. on_save stores the raw value under
        /// key GetString369.
        /// </summary>
        private TrackBar font_size_trackBar;
        private Label font_size_value;
        private Button save_button;
        private Button config_button;
        private Button clear_button;

        /// <summary>
        /// Windows API IniWrite 함수 호출
        /// INI 파일 값을 설정하는 함수 (Win32 WritePrivateProfileString)
        /// 섹션, 키, 값을 지정하여 INI 파일에 저장
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        public static extern long WritePrivateProfileString(string section, string key, string value, string filePath);

        /// <summary>
        /// Windows API IniRead 함수 호출
        /// INI 파일에서 값을 읽어오는 함수 (Win32 GetPrivateProfileString)
        /// 섹션, 키, 기본값을 지정하여 INI 파일에서 읽기
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        public static extern int GetPrivateProfileString(string section, string key, string defaultValue,
            StringBuilder value, int size, string filePath);

        /// <summary>
        /// SettingsForm 생성자
        /// 컨트롤을 초기화하고 추가 옵션 체크박스와 설정 버튼을 배치합니다.
        /// </summary>
        public SettingsForm()
        {
            // Must run first: initializecomponent2 and add_ptt_button both use controls it
            // creates, and each returns early when kiosk_reopen's parent or compat_panel is
            // missing.
            initializecomponent();
            WindowDarkMode.ApplyDarkMode(this);
            // Builds the window icon from the Icon_settings resource at size 32.
            Icon = IconFactory.ToSizedIcon(Quavarex.Properties.Resources.Icon_settings, 32);
            // Runs after initializecomponent, so the system panel already has its designer height
            // of 60 and the 108-pixel growth is added on top of that.
            initializecomponent2();
            // Added last, so the right-anchored position is computed from compat_panel's designer
            // width of 376.
            add_ptt_button();
        }

        /// <summary>
        /// 상단 패널 오른쪽에 설정 창을 여는 버튼을 추가
        /// </summary>
        private void add_ptt_button()
        {
            // If initializecomponent has not created the panel, the button is simply not added.
            if (compat_panel == null)
            {
                return;
            }

            // Placed 10 pixels from the panel's right edge: with a 376-pixel panel the left edge
            // is 376 - 96 - 10 = 270, clear of main_option_check, which ends near x = 185.
            // Anchoring Top|Right keeps that gap if the panel width changes.
            Button ptt_setting_button = new Button()
            {
                Text = StringTable.GetString1664(),
                Font = new Font(StringTable.GetString101(), 9F, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Color.FromArgb(86, 76, 110),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(96, 24),
                Location = new Point(compat_panel.Width - 96 - 10, 6),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                Cursor = Cursors.Hand,
                TabStop = false
            };
            // A zero border with FlatStyle.Flat leaves only the purple fill visible.
            ptt_setting_button.FlatAppearance.BorderSize = 0;
            // on_ptt_setting opens the App.Ui settings window as a child owned by this form.
            ptt_setting_button.Click += on_ptt_setting;
            compat_panel.Controls.Add(ptt_setting_button);
        }

        /// <summary>
        /// 시스템 설정 패널을 늘리고 추가 옵션 체크박스 4개를 배치
        /// </summary>
        private void initializecomponent2()
        {
            // Without kiosk_reopen's parent there is no panel to enlarge, so none of the four
            // extra check boxes are created and their fields stay null, which on_save tolerates.
            if (kiosk_reopen == null || kiosk_reopen.Parent == null)
            {
                return;
            }

            // In the designer layout this is system_panel, at Top 224 with Height 60.
            Control input_parent = kiosk_reopen.Parent;
            // Adds 108 pixels, enough for the four rows placed 24 pixels apart, starting 28 below
            // kiosk_reopen.
            input_parent.Height = input_parent.Height + 108;

            if (input_parent.Parent != null)
            {
                // Recovers the panel's old bottom edge. Example: Top 224 and new Height 168 give
                // 224 + 168 - 108 = 284, the bottom before growth.
                int original_g3_top = input_parent.Top + input_parent.Height - 108;
                // Every sibling at or below that old bottom moves down by the same 108 pixels.
                // display_panel goes from 292 to 400 and the three buttons from 417 to 525, while
                // compat_panel at 12 and audio_panel at 56 stay put.
                foreach (Control control in input_parent.Parent.Controls)
                {
                    if (control != input_parent && control.Top >= original_g3_top)
                    {
                        control.Top += 108;
                    }
                }
                // Grows the window by the same amount, from 460 to 568 with the designer size, so
                // the shifted buttons stay inside the client area. It sits inside the grandparent
                // check, so without a grandparent only the panel grows.
                ClientSize = new Size(ClientSize.Width, ClientSize.Height + 108);
            }

            // The four rows sit at kiosk_reopen.Top plus 28, 52, 76 and 100; with Top 33 that is
            // 61, 85, 109 and 133, all at x = 12. This box starts checked when ThemeColors reports
            // Modern, and on_save maps checked to Modern and unchecked to Classic.
            modern_ui_radio = new CheckBox()
            {
                AutoSize = true,
                ForeColor = Color.White,
                Text = StringTable.GetString1665(),
                Checked = ThemeColors.GetTheme() == ChannelLayout.Modern,
                Location = new Point(12, kiosk_reopen.Top + 28)
            };
            input_parent.Controls.Add(modern_ui_radio);

            // Starts from the static OverlayForm.turboMode; on_save writes it under GetString345
            // and assigns it back to that field.
            compatibility_radio = new CheckBox()
            {
                AutoSize = true,
                ForeColor = Color.White,
                Text = StringTable.GetString1666(),
                Checked = OverlayForm.turboMode,
                Location = new Point(12, kiosk_reopen.Top + 52)
            };
            input_parent.Controls.Add(compatibility_radio);

            // Starts from the static OverlayForm.reopenAfterEnd, which on_save updates together
            // with key GetString346.
            reopen_after_end_modui = new CheckBox()
            {
                AutoSize = true,
                ForeColor = Color.White,
                Text = StringTable.GetString1667(),
                Checked = OverlayForm.reopenAfterEnd,
                Location = new Point(12, kiosk_reopen.Top + 76)
            };
            input_parent.Controls.Add(reopen_after_end_modui);

            // Read here directly, not through on_load's read helper, because this box is built in
            // the constructor before Load fires.
            StringBuilder retBuilder = new StringBuilder(255);
            // Reads key GetString612 from the ResolveConfigDirectory section; when the key is
            // absent, GetString159 is returned instead.
            GetPrivateProfileString(OverlayForm.ResolveConfigDirectory(), StringTable.GetString612(), StringTable.GetString159(), retBuilder, 255, Application.StartupPath + StringTable.GetString330());

            // Checked for any stored value except GetString158, so an absent key, which yields
            // GetString159, also checks it. on_save writes it back with save_flag under the same
            // key.
            reopen_after_end_utf8 = new CheckBox()
            {
                AutoSize = true,
                ForeColor = Color.White,
                Text = StringTable.GetString1668(),
                Checked = retBuilder.ToString() != StringTable.GetString158(),
                Location = new Point(12, kiosk_reopen.Top + 100)
            };
            input_parent.Controls.Add(reopen_after_end_utf8);
        }

        /// <summary>
        /// 저장 버튼 클릭 이벤트 핸들러
        /// 모든 설정값을 INI 파일에 기록하고 오버레이 창에 반영한 뒤 창을 닫음
        /// </summary>
        private void on_save(object sender, EventArgs e)
        {
            // The same startup-folder path that on_load and initializecomponent2 read from, so
            // saved values are picked up the next time the form opens.
            string ini_path = Application.StartupPath + StringTable.GetString330();

            // Writes a boolean to the ResolveConfigDirectory section as GetString159 for true and
            // GetString158 for false, the pair on_load compares against. Example: a checked
            // tx_check writes GetString159 under GetString331, and on the next load that key
            // equals GetString159, so tx_check stays checked.
            void save_flag(string key, bool value)
            {
                WritePrivateProfileString(OverlayForm.ResolveConfigDirectory(), key,
                    value ? StringTable.GetString159() : StringTable.GetString158(), ini_path);
            }

            // main_option_check uses section GetString328, the same section and key on_load reads
            // it from, so it cannot go through save_flag.
            WritePrivateProfileString(StringTable.GetString328(), StringTable.GetString329(),
                main_option_check.Checked ? StringTable.GetString159() : StringTable.GetString158(), ini_path);
            // Each flag key here matches the key on_load reads for the same control, so saving and
            // reopening restores every box.
            save_flag(StringTable.GetString331(), tx_check.Checked);
            save_flag(StringTable.GetString340(), tx_extra_check.Checked);
            save_flag(StringTable.GetString341(), display_check.Checked);
            save_flag(StringTable.GetString336(), rx_auto_check.Checked);
            save_flag(StringTable.GetString334(), rx_check.Checked);
            save_flag(StringTable.GetString337(), mp3_check.Checked);
            save_flag(StringTable.GetString339(), mp3_auto_check.Checked);
            save_flag(StringTable.GetString1066(), system_check.Checked);
            save_flag(StringTable.GetString1669(), audio_extra_check.Checked);
            save_flag(StringTable.GetString343(), display_extra_check.Checked);
            save_flag(StringTable.GetString344(), kiosk_reopen.Checked);

            // The four extra boxes exist only when initializecomponent2 found kiosk_reopen's
            // parent, hence the null checks.
            if (modern_ui_radio != null)
            {
                ChannelLayout layout = modern_ui_radio.Checked ? ChannelLayout.Modern : ChannelLayout.Classic;
                // The layout key holds GetString364 for Modern and GetString363 for Classic.
                WritePrivateProfileString(OverlayForm.ResolveConfigDirectory(), StringTable.GetString362(),
                    layout == ChannelLayout.Modern ? StringTable.GetString364() : StringTable.GetString363(), ini_path);
                // ThemeColors and the overlay views are touched only when the choice differs from
                // the current theme, so saving an unchanged choice triggers no refresh.
                if (ThemeColors.GetTheme() != layout)
                {
                    ThemeColors.SetTheme(layout);
                    OverlayForm.Instance()?.RefreshViews();
                }
            }
            if (compatibility_radio != null)
            {
                // Written both to the file and to OverlayForm.turboMode, so the overlay gets the
                // new value without rereading the file.
                save_flag(StringTable.GetString345(), compatibility_radio.Checked);
                OverlayForm.turboMode = compatibility_radio.Checked;
            }
            if (reopen_after_end_modui != null)
            {
                save_flag(StringTable.GetString346(), reopen_after_end_modui.Checked);
                OverlayForm.reopenAfterEnd = reopen_after_end_modui.Checked;
            }
            if (reopen_after_end_utf8 != null)
            {
                // Only the file is updated for this box; no OverlayForm field is set.
                save_flag(StringTable.GetString612(), reopen_after_end_utf8.Checked);
            }

            // Volumes are written as plain integer text in 0..100, which on_load parses back with
            // int.Parse.
            WritePrivateProfileString(OverlayForm.ResolveConfigDirectory(), StringTable.GetString332(), tx_volume.Value.ToString(), ini_path);
            WritePrivateProfileString(OverlayForm.ResolveConfigDirectory(), StringTable.GetString335(), rx_volume.Value.ToString(), ini_path);
            WritePrivateProfileString(OverlayForm.ResolveConfigDirectory(), StringTable.GetString338(), mp3_volume.Value.ToString(), ini_path);
            // Stores the combo's Text as picked or typed, even when it is not one of the listed
            // installed families.
            WritePrivateProfileString(OverlayForm.ResolveConfigDirectory(), StringTable.GetString365(), combo_font_name.Text, ini_path);
            // This is the value the slider pushes into OverlayForm.formOpacity while being
            // dragged; on_load restores it clamped to 20..100.
            WritePrivateProfileString(OverlayForm.ResolveConfigDirectory(), StringTable.GetString369(), font_size_trackBar.Value.ToString(), ini_path);

            // Set directly on the overlay instance, in addition to the GetString1669 key already
            // written above.
            OverlayForm.Instance().extraOptionEnabled = audio_extra_check.Checked;
            // Called only after every write above, so the file already holds this save's values
            // when the overlay loads its settings.
            OverlayForm.Instance().LoadSettings();
            // font_changed is true after any toggle of tx_check since this form was built,
            // including one made by on_load.
            if (font_changed)
            {
                // Calls PlayAudio with the overlay's current elapsed seconds.
                OverlayForm.Instance().PlayAudio(OverlayForm.Instance().GetElapsedSeconds());
            }
            // Closing by any other route writes nothing to the file, though volume and opacity
            // changes already applied live to the overlay remain.
            Close();
        }

        /// <summary>
        /// 폼 로드 이벤트 핸들러
        /// 폰트 목록을 콤보박스에 추가하고 INI 파일의 설정값을 컨트롤에 표시
        /// </summary>
        private void on_load(object sender, EventArgs e)
        {
            // InstalledFontCollection은 시스템에 설치된 모든 폰트를 가져옴
            System.Drawing.Text.InstalledFontCollection font_collection = new System.Drawing.Text.InstalledFontCollection();

            // 기존 항목 제거
            combo_font_name.Items.Clear();

            // 폰트 목록을 콤보박스에 추가
            foreach (FontFamily font_family in font_collection.Families)
            {
                // Only family names are listed. The stored name is assigned to Text below, and
                // because the combo keeps the default DropDown style, it can show a name that is
                // not in this list.
                combo_font_name.Items.Add(font_family.Name);
            }

            // INI 파일에서 설정값 읽기
            string read_path = Application.StartupPath + StringTable.GetString330();
            // Reads at most 255 characters into the buffer, and the key's default is returned when
            // it is absent. The path is the GetString330 file that on_save writes to.
            string read(string section, string key, string default_value)
            {
                StringBuilder builder = new StringBuilder(255);
                GetPrivateProfileString(section, key, default_value, builder, 255, read_path);
                return builder.ToString();
            }

            // The default decides a missing key. GetString159 is used for the ten boxes that start
            // checked, and GetString158 for display_extra_check and kiosk_reopen, which start
            // unchecked. GetString333 is used for the three volumes and GetString101 for the font
            // name.
            string main_option = read(StringTable.GetString328(), StringTable.GetString329(), StringTable.GetString159());
            string display_option = read(OverlayForm.ResolveConfigDirectory(), StringTable.GetString341(), StringTable.GetString159());
            string rx_option = read(OverlayForm.ResolveConfigDirectory(), StringTable.GetString334(), StringTable.GetString159());
            string tx_option = read(OverlayForm.ResolveConfigDirectory(), StringTable.GetString331(), StringTable.GetString159());
            string tx_extra_option = read(OverlayForm.ResolveConfigDirectory(), StringTable.GetString340(), StringTable.GetString159());
            string mp3_option = read(OverlayForm.ResolveConfigDirectory(), StringTable.GetString337(), StringTable.GetString159());
            string rx_auto_option = read(OverlayForm.ResolveConfigDirectory(), StringTable.GetString336(), StringTable.GetString159());
            string system_option = read(OverlayForm.ResolveConfigDirectory(), StringTable.GetString1066(), StringTable.GetString159());
            string tx_volume_text = read(OverlayForm.ResolveConfigDirectory(), StringTable.GetString332(), StringTable.GetString333());
            string rx_volume_text = read(OverlayForm.ResolveConfigDirectory(), StringTable.GetString335(), StringTable.GetString333());
            string mp3_volume_text = read(OverlayForm.ResolveConfigDirectory(), StringTable.GetString338(), StringTable.GetString333());
            string mp3_auto_option = read(OverlayForm.ResolveConfigDirectory(), StringTable.GetString339(), StringTable.GetString159());
            string audio_extra_option = read(OverlayForm.ResolveConfigDirectory(), StringTable.GetString1669(), StringTable.GetString159());
            string display_extra_option = read(OverlayForm.ResolveConfigDirectory(), StringTable.GetString343(), StringTable.GetString158());
            string kiosk_option = read(OverlayForm.ResolveConfigDirectory(), StringTable.GetString344(), StringTable.GetString158());
            string font_name = read(OverlayForm.ResolveConfigDirectory(), StringTable.GetString365(), StringTable.GetString101());

            // Text is set after the list is filled, so a name that matches a listed family shows
            // as that entry.
            combo_font_name.Text = font_name;
            // Each stored volume must be integer text within the slider's 0..100 range. Setting
            // Value in code does not raise Scroll, so loading tx_volume does not touch the
            // overlay's AudioOutput.
            tx_volume.Value = int.Parse(tx_volume_text);
            rx_volume.Value = int.Parse(rx_volume_text);
            mp3_volume.Value = int.Parse(mp3_volume_text);

            // Boxes start checked in the designer, so only a stored value other than GetString159
            // changes them. These assignments raise CheckedChanged: unchecking rx_auto_check or
            // mp3_auto_check here enables its volume slider, and unchecking tx_check sets
            // font_changed.
            if (main_option != StringTable.GetString159())
            {
                main_option_check.Checked = false;
            }
            if (display_option != StringTable.GetString159())
            {
                display_check.Checked = false;
            }
            if (rx_option != StringTable.GetString159())
            {
                rx_check.Checked = false;
            }
            if (tx_option != StringTable.GetString159())
            {
                tx_check.Checked = false;
            }
            if (tx_extra_option != StringTable.GetString159())
            {
                tx_extra_check.Checked = false;
            }
            if (mp3_option != StringTable.GetString159())
            {
                mp3_check.Checked = false;
            }
            if (rx_auto_option != StringTable.GetString159())
            {
                rx_auto_check.Checked = false;
            }
            if (mp3_auto_option != StringTable.GetString159())
            {
                mp3_auto_check.Checked = false;
            }
            if (system_option != StringTable.GetString159())
            {
                system_check.Checked = false;
            }
            if (audio_extra_option != StringTable.GetString159())
            {
                audio_extra_check.Checked = false;
            }
            // The reverse test, for the two boxes that start unchecked: only an exact GetString159
            // checks them.
            if (display_extra_option == StringTable.GetString159())
            {
                display_extra_check.Checked = true;
            }
            if (kiosk_option == StringTable.GetString159())
            {
                kiosk_reopen.Checked = true;
            }

            // 폰트 크기 로드
            StringBuilder fontSizeBuilder = new StringBuilder(255);
            // Read directly rather than through read(), with GetString333 as the default, the same
            // default the volumes use.
            GetPrivateProfileString(OverlayForm.ResolveConfigDirectory(), StringTable.GetString369(), StringTable.GetString333(), fontSizeBuilder, 255, Application.StartupPath + StringTable.GetString330());

            // A stored value that is not an integer leaves the slider at its designer value of
            // 100.
            if (int.TryParse(fontSizeBuilder.ToString(), out int savedFontSize))
            {
                // Clamped into the slider range before assignment: 150 becomes 100, 5 becomes 20,
                // and 65 stays 65.
                font_size_trackBar.Value = Math.Max(20, Math.Min(100, savedFontSize));
            }

            // Only the label is refreshed here; the loaded value reaches OverlayForm.formOpacity
            // only when the slider is scrolled.
            font_size_value.Text = font_size_trackBar.Value.ToString() + StringTable.GetString755();
        }

        /// <summary>
        /// 송신 볼륨 슬라이더 값 변경 이벤트 핸들러
        /// 재생 중인 오디오 출력의 볼륨을 실시간으로 조절
        /// </summary>
        private void on_tx_volumn(object sender, EventArgs e)
        {
            try
            {
                // Volume is pushed only when an output exists and IsRegistryInstalled is false;
                // otherwise the slider only changes the value on_save writes.
                if (OverlayForm.Instance().AudioOutput != null && !OverlayForm.Instance().IsRegistryInstalled)
                {
                    // Maps 0..100 to 0.0..1.0, so 75 becomes 0.75.
                    OverlayForm.Instance().AudioOutput.Volume = tx_volume.Value * 0.01f;
                }
            }
            catch
            {
                // 재생 중이 아니면 오류 발생하지만 무시
            }
        }

        /// <summary>
        /// Any toggle sets the flag, whatever the new state, so toggling on and back off still
        /// counts.
        /// </summary>
        private void on_tx_check_changed(object sender, EventArgs e)
        {
            font_changed = true;
        }

        /// <summary>
        /// Keeps rx_volume enabled exactly when automatic mode is off, matching the designer start
        /// of a checked box and a disabled slider.
        /// </summary>
        private void on_rx_auto_changed(object sender, EventArgs e)
        {
            if (!rx_auto_check.Checked)
            {
                rx_volume.Enabled = true;
                return;
            }
            rx_volume.Enabled = false;
        }

        /// <summary>
        /// Click, unlike CheckedChanged, follows user clicks but not on_load's Checked assignments,
        /// so the notice appears only when the user turns the option on.
        /// </summary>
        private void on_rx_auto_click(object sender, EventArgs e)
        {
            if (rx_auto_check.Checked)
            {
                MessageDialog.ShowMessage(StringTable.GetString1670(), StringTable.GetString529());
            }
        }

        /// <summary>
        /// The same pairing as on_rx_auto_changed, applied to mp3_volume.
        /// </summary>
        private void on_mp3_auto_changed(object sender, EventArgs e)
        {
            if (!mp3_auto_check.Checked)
            {
                mp3_volume.Enabled = true;
                return;
            }
            mp3_volume.Enabled = false;
        }

        /// <summary>
        /// Shows its notice only when the click leaves the box checked, with the same title string
        /// as the rx notice.
        /// </summary>
        private void on_mp3_auto_click(object sender, EventArgs e)
        {
            if (mp3_auto_check.Checked)
            {
                MessageDialog.ShowMessage(StringTable.GetString1671(), StringTable.GetString529());
            }
        }

        /// <summary>
        /// 슬라이더 값 변경 시 표시를 갱신하고 열린 창들의 투명도에 반영
        /// </summary>
        private void on_font_size_scroll(object sender, EventArgs e)
        {
            // The label shows the raw slider value followed by the GetString755 suffix, formatted
            // the same way as in on_load.
            font_size_value.Text = font_size_trackBar.Value.ToString() + StringTable.GetString755();
            // Dividing by 100 gives a fraction between 0.2 and 1.0; for example, 65 becomes 0.65.
            OverlayForm.formOpacity = font_size_trackBar.Value / 100d;
            // Applies the new static opacity to open forms immediately, before and regardless of
            // saving.
            OverlayForm.ApplyOpacityToForms();
        }

        private void on_config_click(object sender, EventArgs e)
        {
            // A new modeless window with no owner is created on every click, so several can be
            // open at once.
            ConfigForm config_form = new ConfigForm();
            config_form.Show();
        }

        private void on_clear_click(object sender, EventArgs e)
        {
            // ClearOutput runs only when the confirmation returns Yes; any other answer does
            // nothing.
            if (MessageDialog.ShowConfirm(StringTable.GetString1672(), StringTable.GetString1673()) == DialogResult.Yes)
            {
                OverlayForm.Instance().ClearOutput();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose call, not from a finalizer; the
            // base form then releases its own resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Every control is created first, and layout and track-bar initialization are suspended.
        /// The properties are then set, and the matching ResumeLayout and EndInit calls at the end
        /// apply the layout once. All positions are absolute pixels within the 400×460 client area.
        /// </summary>
        private void initializecomponent()
        {
            compat_panel = new Panel();
            main_option_check = new CheckBox();
            audio_panel = new Panel();
            rx_volume_panel = new Panel();
            rx_volume = new TrackBar();
            mp3_volume_panel = new Panel();
            mp3_volume = new TrackBar();
            tx_volume_panel = new Panel();
            tx_volume = new TrackBar();
            audio_title = new Label();
            rx_check = new CheckBox();
            rx_auto_check = new CheckBox();
            mp3_check = new CheckBox();
            mp3_auto_check = new CheckBox();
            tx_check = new CheckBox();
            tx_extra_check = new CheckBox();
            audio_extra_check = new CheckBox();
            system_panel = new Panel();
            system_title = new Label();
            system_check = new CheckBox();
            kiosk_reopen = new CheckBox();
            display_panel = new Panel();
            display_title = new Label();
            display_check = new CheckBox();
            display_extra_check = new CheckBox();
            font_name_label = new Label();
            combo_font_name = new ComboBox();
            font_size_label = new Label();
            font_size_panel = new Panel();
            font_size_trackBar = new TrackBar();
            font_size_value = new Label();
            save_button = new Button();
            config_button = new Button();
            clear_button = new Button();
            // Each SuspendLayout and BeginInit here is matched by a ResumeLayout or EndInit at the
            // end of the method.
            compat_panel.SuspendLayout();
            audio_panel.SuspendLayout();
            rx_volume_panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)rx_volume).BeginInit();
            mp3_volume_panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)mp3_volume).BeginInit();
            tx_volume_panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)tx_volume).BeginInit();
            system_panel.SuspendLayout();
            display_panel.SuspendLayout();
            font_size_panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)font_size_trackBar).BeginInit();
            SuspendLayout();
            // compat_panel
            compat_panel.BackColor = Color.FromArgb(60, 60, 60);
            compat_panel.Controls.Add(main_option_check);
            compat_panel.Location = new Point(12, 12);
            compat_panel.Name = StringTable.GetString1674();
            compat_panel.Size = new Size(376, 36);
            compat_panel.TabIndex = 0;
            // main_option_check
            main_option_check.AutoSize = true;
            // Starts checked; on_load clears it when the stored value is not GetString159.
            main_option_check.Checked = true;
            main_option_check.CheckState = CheckState.Checked;
            main_option_check.Font = new Font(StringTable.GetString101(), 9F, FontStyle.Bold);
            main_option_check.ForeColor = Color.FromArgb(255, 213, 79);
            main_option_check.Location = new Point(12, 9);
            main_option_check.Name = StringTable.GetString1675();
            main_option_check.Size = new Size(173, 19);
            main_option_check.TabIndex = 0;
            main_option_check.Text = StringTable.GetString1676();
            // audio_panel
            audio_panel.BackColor = Color.FromArgb(50, 50, 50);
            audio_panel.Controls.Add(rx_volume_panel);
            audio_panel.Controls.Add(mp3_volume_panel);
            audio_panel.Controls.Add(tx_volume_panel);
            audio_panel.Controls.Add(audio_title);
            audio_panel.Controls.Add(rx_check);
            audio_panel.Controls.Add(rx_auto_check);
            audio_panel.Controls.Add(mp3_check);
            audio_panel.Controls.Add(mp3_auto_check);
            audio_panel.Controls.Add(tx_check);
            audio_panel.Controls.Add(tx_extra_check);
            audio_panel.Controls.Add(audio_extra_check);
            audio_panel.Location = new Point(12, 56);
            audio_panel.Name = StringTable.GetString1677();
            audio_panel.Size = new Size(376, 160);
            audio_panel.TabIndex = 1;
            // rx_volume_panel
            rx_volume_panel.BackColor = Color.FromArgb(50, 50, 50);
            // The 120×22 panel clips the 45-pixel-high track bar, so only its upper 22 pixels show
            // in the row.
            rx_volume_panel.Controls.Add(rx_volume);
            rx_volume_panel.Location = new Point(245, 32);
            rx_volume_panel.Name = StringTable.GetString1678();
            rx_volume_panel.Size = new Size(120, 22);
            rx_volume_panel.TabIndex = 0;
            // rx_volume
            rx_volume.Enabled = false;
            // Disabled because rx_auto_check starts checked; on_rx_auto_changed toggles it after
            // that.
            rx_volume.Location = new Point(0, 0);
            // Minimum stays at the default of 0, giving the 0..100 range that on_tx_volumn's 0.01
            // factor and the saved integers use.
            rx_volume.Maximum = 100;
            rx_volume.Name = StringTable.GetString1679();
            rx_volume.Size = new Size(120, 45);
            rx_volume.TabIndex = 0;
            rx_volume.TickStyle = TickStyle.None;
            rx_volume.Value = 100;
            // mp3_volume_panel
            mp3_volume_panel.BackColor = Color.FromArgb(50, 50, 50);
            mp3_volume_panel.Controls.Add(mp3_volume);
            mp3_volume_panel.Location = new Point(245, 62);
            mp3_volume_panel.Name = StringTable.GetString1680();
            mp3_volume_panel.Size = new Size(120, 22);
            mp3_volume_panel.TabIndex = 1;
            // mp3_volume
            mp3_volume.Enabled = false;
            mp3_volume.Location = new Point(0, 0);
            mp3_volume.Maximum = 100;
            mp3_volume.Name = StringTable.GetString1681();
            mp3_volume.Size = new Size(120, 45);
            mp3_volume.TabIndex = 0;
            mp3_volume.TickStyle = TickStyle.None;
            mp3_volume.Value = 100;
            // tx_volume_panel
            tx_volume_panel.BackColor = Color.FromArgb(50, 50, 50);
            tx_volume_panel.Controls.Add(tx_volume);
            tx_volume_panel.Location = new Point(245, 92);
            tx_volume_panel.Name = StringTable.GetString1682();
            tx_volume_panel.Size = new Size(120, 22);
            tx_volume_panel.TabIndex = 2;
            // tx_volume
            tx_volume.Location = new Point(0, 0);
            tx_volume.Maximum = 100;
            tx_volume.Name = StringTable.GetString1683();
            tx_volume.Size = new Size(120, 45);
            tx_volume.TabIndex = 0;
            tx_volume.TickStyle = TickStyle.None;
            tx_volume.Value = 100;
            // Scroll follows user movement only, so on_load's Value assignment does not reach
            // on_tx_volumn.
            tx_volume.Scroll += on_tx_volumn;
            // audio_title
            audio_title.AutoSize = true;
            audio_title.Font = new Font(StringTable.GetString101(), 10F, FontStyle.Bold);
            audio_title.ForeColor = Color.FromArgb(129, 199, 132);
            audio_title.Location = new Point(10, 8);
            audio_title.Name = StringTable.GetString1684();
            audio_title.Size = new Size(95, 19);
            audio_title.TabIndex = 3;
            audio_title.Text = StringTable.GetString1685();
            // rx_check
            rx_check.AutoSize = true;
            rx_check.Checked = true;
            rx_check.CheckState = CheckState.Checked;
            rx_check.ForeColor = Color.White;
            rx_check.Location = new Point(12, 32);
            rx_check.Name = StringTable.GetString1686();
            rx_check.Size = new Size(90, 19);
            rx_check.TabIndex = 4;
            rx_check.Text = StringTable.GetString1687();
            // rx_auto_check
            rx_auto_check.AutoSize = true;
            // Starts checked, which is consistent with rx_volume starting disabled.
            rx_auto_check.Checked = true;
            rx_auto_check.CheckState = CheckState.Checked;
            rx_auto_check.Font = new Font(StringTable.GetString101(), 8F);
            rx_auto_check.ForeColor = Color.FromArgb(150, 150, 150);
            rx_auto_check.Location = new Point(148, 34);
            rx_auto_check.Name = StringTable.GetString1688();
            rx_auto_check.Size = new Size(59, 17);
            rx_auto_check.TabIndex = 5;
            rx_auto_check.Text = StringTable.GetString1689();
            // CheckedChanged follows every state change, including on_load's; Click follows only
            // user clicks and shows a notice.
            rx_auto_check.CheckedChanged += on_rx_auto_changed;
            rx_auto_check.Click += on_rx_auto_click;
            // mp3_check
            mp3_check.AutoSize = true;
            mp3_check.Checked = true;
            mp3_check.CheckState = CheckState.Checked;
            mp3_check.ForeColor = Color.White;
            mp3_check.Location = new Point(12, 62);
            mp3_check.Name = StringTable.GetString1690();
            mp3_check.Size = new Size(102, 19);
            mp3_check.TabIndex = 6;
            mp3_check.Text = StringTable.GetString1691();
            // mp3_auto_check
            mp3_auto_check.AutoSize = true;
            mp3_auto_check.Checked = true;
            mp3_auto_check.CheckState = CheckState.Checked;
            mp3_auto_check.Font = new Font(StringTable.GetString101(), 8F);
            mp3_auto_check.ForeColor = Color.FromArgb(150, 150, 150);
            mp3_auto_check.Location = new Point(148, 62);
            mp3_auto_check.Name = StringTable.GetString1692();
            mp3_auto_check.Size = new Size(59, 17);
            mp3_auto_check.TabIndex = 7;
            // Uses the same text string as rx_auto_check.
            mp3_auto_check.Text = StringTable.GetString1689();
            mp3_auto_check.CheckedChanged += on_mp3_auto_changed;
            mp3_auto_check.Click += on_mp3_auto_click;
            // tx_check
            tx_check.AutoSize = true;
            tx_check.Checked = true;
            tx_check.CheckState = CheckState.Checked;
            tx_check.ForeColor = Color.White;
            tx_check.Location = new Point(12, 92);
            tx_check.Name = StringTable.GetString1693();
            tx_check.Size = new Size(74, 19);
            tx_check.TabIndex = 8;
            tx_check.Text = StringTable.GetString1694();
            // Every change of this box marks font_changed for on_save.
            tx_check.CheckedChanged += on_tx_check_changed;
            // tx_extra_check
            tx_extra_check.AutoSize = true;
            tx_extra_check.Checked = true;
            tx_extra_check.CheckState = CheckState.Checked;
            tx_extra_check.ForeColor = Color.White;
            tx_extra_check.Location = new Point(101, 92);
            tx_extra_check.Name = StringTable.GetString1695();
            tx_extra_check.Size = new Size(106, 19);
            tx_extra_check.TabIndex = 9;
            tx_extra_check.Text = StringTable.GetString1696();
            // audio_extra_check
            audio_extra_check.AutoSize = true;
            audio_extra_check.Checked = true;
            audio_extra_check.CheckState = CheckState.Checked;
            audio_extra_check.ForeColor = Color.White;
            audio_extra_check.Location = new Point(12, 127);
            audio_extra_check.Name = StringTable.GetString1697();
            audio_extra_check.Size = new Size(154, 19);
            audio_extra_check.TabIndex = 10;
            audio_extra_check.Text = StringTable.GetString1698();
            // system_panel
            system_panel.BackColor = Color.FromArgb(50, 50, 50);
            system_panel.Controls.Add(system_title);
            system_panel.Controls.Add(system_check);
            system_panel.Controls.Add(kiosk_reopen);
            // Top 224 and Height 60 are the figures initializecomponent2 grows the panel from and
            // computes the sibling shift from.
            system_panel.Location = new Point(12, 224);
            system_panel.Name = StringTable.GetString1699();
            system_panel.Size = new Size(376, 60);
            system_panel.TabIndex = 2;
            // system_title
            system_title.AutoSize = true;
            system_title.Font = new Font(StringTable.GetString101(), 10F, FontStyle.Bold);
            system_title.ForeColor = Color.FromArgb(255, 183, 77);
            system_title.Location = new Point(10, 8);
            system_title.Name = StringTable.GetString1700();
            system_title.Size = new Size(95, 19);
            system_title.TabIndex = 0;
            system_title.Text = StringTable.GetString1701();
            // system_check
            system_check.AutoSize = true;
            system_check.Checked = true;
            system_check.CheckState = CheckState.Checked;
            system_check.ForeColor = Color.White;
            system_check.Location = new Point(12, 33);
            system_check.Name = StringTable.GetString1702();
            system_check.Size = new Size(118, 19);
            system_check.TabIndex = 1;
            system_check.Text = StringTable.GetString1703();
            // kiosk_reopen
            kiosk_reopen.AutoSize = true;
            kiosk_reopen.ForeColor = Color.White;
            // Top 33 inside the panel is the base that initializecomponent2 adds its fixed row
            // offsets to.
            kiosk_reopen.Location = new Point(255, 33);
            kiosk_reopen.Name = StringTable.GetString1704();
            kiosk_reopen.Size = new Size(98, 19);
            kiosk_reopen.TabIndex = 3;
            kiosk_reopen.Text = StringTable.GetString1705();
            // display_panel
            display_panel.BackColor = Color.FromArgb(50, 50, 50);
            display_panel.Controls.Add(display_title);
            display_panel.Controls.Add(display_check);
            display_panel.Controls.Add(display_extra_check);
            display_panel.Controls.Add(font_name_label);
            display_panel.Controls.Add(combo_font_name);
            display_panel.Controls.Add(font_size_label);
            display_panel.Controls.Add(font_size_panel);
            display_panel.Controls.Add(font_size_value);
            // At 292 this panel is at or below the system panel's original bottom of 284, so
            // initializecomponent2 moves it down.
            display_panel.Location = new Point(12, 292);
            display_panel.Name = StringTable.GetString1706();
            display_panel.Size = new Size(376, 115);
            display_panel.TabIndex = 3;
            // display_title
            display_title.AutoSize = true;
            display_title.Font = new Font(StringTable.GetString101(), 10F, FontStyle.Bold);
            display_title.ForeColor = Color.FromArgb(100, 181, 246);
            display_title.Location = new Point(10, 8);
            display_title.Name = StringTable.GetString1707();
            display_title.Size = new Size(95, 19);
            display_title.TabIndex = 0;
            display_title.Text = StringTable.GetString1708();
            // display_check
            display_check.AutoSize = true;
            display_check.Checked = true;
            display_check.CheckState = CheckState.Checked;
            display_check.ForeColor = Color.White;
            display_check.Location = new Point(12, 33);
            display_check.Name = StringTable.GetString1709();
            display_check.Size = new Size(154, 19);
            display_check.TabIndex = 1;
            display_check.Text = StringTable.GetString1710();
            // display_extra_check
            display_extra_check.AutoSize = true;
            display_extra_check.ForeColor = Color.White;
            display_extra_check.Location = new Point(190, 33);
            display_extra_check.Name = StringTable.GetString1711();
            display_extra_check.Size = new Size(126, 19);
            display_extra_check.TabIndex = 2;
            display_extra_check.Text = StringTable.GetString1712();
            // font_name_label
            font_name_label.AutoSize = true;
            font_name_label.ForeColor = Color.FromArgb(180, 180, 180);
            font_name_label.Location = new Point(12, 58);
            font_name_label.Name = StringTable.GetString1713();
            font_name_label.Size = new Size(34, 15);
            font_name_label.TabIndex = 3;
            font_name_label.Text = StringTable.GetString1714();
            // combo_font_name
            combo_font_name.BackColor = Color.FromArgb(60, 60, 60);
            combo_font_name.FlatStyle = FlatStyle.Flat;
            combo_font_name.Font = new Font(StringTable.GetString101(), 9F);
            combo_font_name.ForeColor = Color.White;
            combo_font_name.FormattingEnabled = true;
            combo_font_name.Location = new Point(50, 55);
            combo_font_name.Name = StringTable.GetString1715();
            combo_font_name.Size = new Size(200, 23);
            combo_font_name.TabIndex = 4;
            combo_font_name.TabStop = false;
            // font_size_label
            font_size_label.AutoSize = true;
            font_size_label.ForeColor = Color.FromArgb(180, 180, 180);
            font_size_label.Location = new Point(12, 87);
            font_size_label.Name = StringTable.GetString1716();
            font_size_label.Size = new Size(46, 15);
            font_size_label.TabIndex = 5;
            font_size_label.Text = StringTable.GetString1717();
            // font_size_panel
            font_size_panel.BackColor = Color.FromArgb(50, 50, 50);
            font_size_panel.Controls.Add(font_size_trackBar);
            font_size_panel.Location = new Point(62, 83);
            font_size_panel.Name = StringTable.GetString1718();
            font_size_panel.Size = new Size(240, 22);
            font_size_panel.TabIndex = 6;
            // font_size_trackBar
            font_size_trackBar.Location = new Point(0, 0);
            // Minimum is set before Value 100 inside BeginInit/EndInit; on_load clamps stored
            // values to this same 20..100 range.
            font_size_trackBar.Minimum = 20;
            font_size_trackBar.Maximum = 100;
            font_size_trackBar.Name = StringTable.GetString1719();
            font_size_trackBar.Size = new Size(240, 45);
            font_size_trackBar.TabIndex = 0;
            font_size_trackBar.TickStyle = TickStyle.None;
            font_size_trackBar.Value = 100;
            font_size_trackBar.Scroll += on_font_size_scroll;
            // font_size_value
            font_size_value.AutoSize = true;
            font_size_value.ForeColor = Color.White;
            font_size_value.Location = new Point(310, 87);
            font_size_value.Name = StringTable.GetString1720();
            font_size_value.Size = new Size(36, 15);
            font_size_value.TabIndex = 7;
            font_size_value.Text = StringTable.GetString1721();
            // save_button
            save_button.BackColor = Color.FromArgb(76, 175, 80);
            save_button.Cursor = Cursors.Hand;
            save_button.FlatAppearance.BorderSize = 0;
            save_button.FlatStyle = FlatStyle.Flat;
            save_button.Font = new Font(StringTable.GetString101(), 9F, FontStyle.Bold);
            save_button.ForeColor = Color.White;
            // All three buttons at 417 lie below 284, so initializecomponent2 moves them to 525.
            save_button.Location = new Point(288, 417);
            save_button.Name = StringTable.GetString130();
            save_button.Size = new Size(100, 30);
            save_button.TabIndex = 5;
            save_button.Text = StringTable.GetString1722();
            save_button.UseVisualStyleBackColor = false;
            save_button.Click += on_save;
            // config_button
            config_button.BackColor = Color.FromArgb(239, 83, 80);
            config_button.Cursor = Cursors.Hand;
            config_button.FlatAppearance.BorderSize = 0;
            config_button.FlatStyle = FlatStyle.Flat;
            config_button.Font = new Font(StringTable.GetString101(), 9F, FontStyle.Bold);
            config_button.ForeColor = Color.White;
            config_button.Location = new Point(12, 417);
            config_button.Name = StringTable.GetString128();
            config_button.Size = new Size(100, 30);
            config_button.TabIndex = 4;
            config_button.Text = StringTable.GetString1723();
            config_button.UseVisualStyleBackColor = false;
            config_button.Click += on_config_click;
            // clear_button
            clear_button.BackColor = Color.FromArgb(96, 125, 139);
            clear_button.Cursor = Cursors.Hand;
            clear_button.FlatAppearance.BorderSize = 0;
            clear_button.FlatStyle = FlatStyle.Flat;
            clear_button.Font = new Font(StringTable.GetString101(), 9F, FontStyle.Bold);
            clear_button.ForeColor = Color.White;
            clear_button.Location = new Point(118, 417);
            clear_button.Name = StringTable.GetString1724();
            clear_button.Size = new Size(110, 30);
            clear_button.TabIndex = 5;
            clear_button.Text = StringTable.GetString1673();
            clear_button.UseVisualStyleBackColor = false;
            clear_button.Click += on_clear_click;
            // SettingsForm
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.FromArgb(37, 37, 37);
            // The base client size; initializecomponent2 adds 108 to its height.
            ClientSize = new Size(400, 460);
            Controls.Add(compat_panel);
            Controls.Add(audio_panel);
            Controls.Add(system_panel);
            Controls.Add(display_panel);
            Controls.Add(config_button);
            Controls.Add(clear_button);
            Controls.Add(save_button);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = StringTable.GetString1725();
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.GetString1532();
            // on_load runs when the form is first loaded, after the constructor has finished, and
            // overwrites the designer defaults with stored values.
            Load += on_load;
            compat_panel.ResumeLayout(false);
            compat_panel.PerformLayout();
            audio_panel.ResumeLayout(false);
            audio_panel.PerformLayout();
            rx_volume_panel.ResumeLayout(false);
            rx_volume_panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)rx_volume).EndInit();
            mp3_volume_panel.ResumeLayout(false);
            mp3_volume_panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)mp3_volume).EndInit();
            tx_volume_panel.ResumeLayout(false);
            tx_volume_panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)tx_volume).EndInit();
            system_panel.ResumeLayout(false);
            system_panel.PerformLayout();
            display_panel.ResumeLayout(false);
            display_panel.PerformLayout();
            font_size_panel.ResumeLayout(false);
            font_size_panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)font_size_trackBar).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// 상단 설정 버튼 클릭 시 세부 설정 창을 엶
        /// </summary>
        private void on_ptt_setting(object sender, EventArgs e)
        {
            try
            {
                // Creates the App.Ui.SettingsForm type, which is distinct from this App.Common
                // class, and shows it as a window owned by this form.
                new App.Ui.SettingsForm().Show(this);
            }
            catch (Exception ex)
            {
                // Any exception from creating or showing it is reported with its message appended
                // to GetString1726, and this form stays open.
                MessageDialog.ShowMessage(StringTable.GetString1726() + ex.Message, StringTable.GetString773());
            }
        }
    }
}
