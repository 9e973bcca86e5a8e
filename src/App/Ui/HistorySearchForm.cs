/*
 * Builds a dark, resizable window that searches the console log folder for a keyword and shows
 * each match with the lines around it. Find takes the query and a start date from ScopeSince, then
 * scans dated .txt files on a background task, newest file first and each file from the bottom up.
 * It posts at most 500 hits back to the UI thread. Each list row is paired by index with an entry
 * in hits, which holds the file path and zero-based line number that ShowContext uses to reread
 * the file. A generation counter shared by Find and its callback makes sure only the latest search
 * fills the list.
 */
using App.Common;
using App.Strings;
using Overlay;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace App.Ui
{
    /// <summary>
    /// 콘솔에 떠 있던 내용을 지나간 날까지 로그 파일에서 통째로 뒤지는 찾아보기 창이에요.
    /// 찾기를 누를 때만 파일을 훑어요.
    /// </summary>
    public sealed class HistorySearchForm : BaseForm
    {
        readonly TextBox box;
        readonly ComboBox scope;
        readonly Button go;
        readonly ListView list;
        readonly RichTextBox context;
        readonly Label status;
        /// <summary>
        /// Kept parallel to list.Items, so row n maps to hits[n]. Both are cleared together in Find
        /// and filled together in the same callback loop, which keeps their indices aligned.
        /// </summary>
        readonly List<(string File, int Line)> hits = new List<(string, int)>();
        int generation; // 검색이 겹칠 때 예전 결과가 새 결과를 덮지 않게 하는 표시예요.

        /// <summary>
        /// Restored at the start of every search so old context never stays next to new results.
        /// </summary>
        const string PlaceholderText = "결과를 클릭하면 앞뒤 대화가 여기에 표시돼요.";

        static readonly Color Back = Color.FromArgb(50, 50, 54);
        static readonly Color Mid = Color.FromArgb(30, 30, 33);
        static readonly Color TextColor = Color.FromArgb(228, 228, 232);
        static readonly Color Mute = Color.FromArgb(150, 150, 158);
        static readonly Color Head = Color.FromArgb(45, 45, 49);
        static readonly Color Highlight = Color.FromArgb(84, 96, 42);

        /// <summary>지난 대화를 찾아보는 찾아보기 창을 세팅해요.</summary>
        public HistorySearchForm()
        {
            Text = "핵심 대화 찾아보기";
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ClientSize = new Size(640, 472);
            MinimumSize = new Size(460, 340);
            StartPosition = FormStartPosition.CenterParent;
            KeyPreview = true; // Esc는 폼이 받아야 해요.
            ContentPanel.Padding = new Padding(8, 6, 8, 8);

            var top = new Panel { Dock = DockStyle.Top, Height = 36, BackColor = Color.Transparent };
            box = new TextBox
            {
                Left = 0,
                Top = 5,
                Width = 330,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                BackColor = Back,
                ForeColor = TextColor,
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font(StringTable.GetString101(), 10f),
            };
            scope = new ComboBox
            {
                Left = 338,
                Top = 5,
                Width = 104,
                DropDownStyle = ComboBoxStyle.DropDownList,
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                BackColor = Back,
                ForeColor = TextColor,
                FlatStyle = FlatStyle.Flat,
            };
            // Item order must match the case numbers in ScopeSince: 0 is today, 1 is the last
            // seven days, 2 is the last thirty days, and 3 is everything.
            scope.Items.AddRange(new object[] { "오늘", "이번 주", "이번 달", "전체" });
            scope.SelectedIndex = 1; // 이번 주가 기본값이에요.
            go = new Button
            {
                Left = 450,
                Top = 4,
                Width = 62,
                Height = 26,
                Text = "찾기",
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(60, 60, 66),
                ForeColor = TextColor,
            };
            go.FlatAppearance.BorderColor = Color.FromArgb(85, 85, 92);
            top.Controls.Add(box);
            top.Controls.Add(scope);
            top.Controls.Add(go);

            status = new Label
            {
                Dock = DockStyle.Top,
                Height = 20,
                Padding = new Padding(2, 2, 0, 0),
                ForeColor = Mute,
                BackColor = Color.Transparent,
                Text = "키워드를 넣고 찾기를 누르세요",
            };

            context = new RichTextBox
            {
                Dock = DockStyle.Bottom,
                Height = 118,
                ReadOnly = true,
                BorderStyle = BorderStyle.None,
                BackColor = Mid,
                ForeColor = Mute,
                Font = new Font(StringTable.GetString101(), 9f),
                Text = PlaceholderText,
            };

            list = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                HideSelection = false,
                MultiSelect = false,
                BorderStyle = BorderStyle.None,
                BackColor = Mid,
                ForeColor = TextColor,
                OwnerDraw = true, // 헤더를 어두운 색으로 직접 그려요.
            };
            list.Columns.Add("날짜", 86);
            list.Columns.Add("시각", 62);
            list.Columns.Add("한 줄", 440);
            list.DrawColumnHeader += (s, a) =>
            {
                using (var hb = new SolidBrush(Head)) a.Graphics.FillRectangle(hb, a.Bounds);
                TextRenderer.DrawText(a.Graphics, a.Header.Text, list.Font,
                    new Rectangle(a.Bounds.X + 6, a.Bounds.Y, a.Bounds.Width - 6, a.Bounds.Height),
                    Mute, TextFormatFlags.VerticalCenter);
            };
            // With OwnerDraw on, rows and cells have to opt back into default drawing or they
            // would not be painted. Only the header is drawn by hand.
            list.DrawItem += (s, a) => a.DrawDefault = true;
            list.DrawSubItem += (s, a) => a.DrawDefault = true;

            var sep = new Panel { Dock = DockStyle.Bottom, Height = 6, BackColor = Color.Transparent };
            // Controls added later are docked first. So top and then status take the upper edge,
            // context and then sep take the bottom, and list, added first, fills whatever space is
            // left.
            Controls.Add(list);
            Controls.Add(sep);
            Controls.Add(context);
            Controls.Add(status);
            Controls.Add(top);

            Resize += (a, b) =>
            {
                try
                {
                    // The third column takes the leftover width. With the initial widths, a
                    // 600-pixel list gives 600 − 86 − 62 − 6 = 446, and it never goes below 180.
                    list.Columns[2].Width = Math.Max(180, list.ClientSize.Width
                        - list.Columns[0].Width - list.Columns[1].Width - 6);
                }
                catch
                {
                    // 창을 줄이는 동안 폭이 잠깐 안 잡혀도 그냥 넘어가도 돼요.
                }
            };
            box.KeyDown += (a, b) =>
            {
                if (b.KeyCode == Keys.Enter)
                {
                    b.SuppressKeyPress = true; // 엔터 소리를 막는 줄이에요.
                    Find();
                }
            };
            go.Click += (a, b) => Find();
            list.SelectedIndexChanged += (a, b) => ShowContext();
            KeyDown += (a, b) =>
            {
                // Escape only hides the window, so the query and results are still there when it
                // is shown again.
                if (b.KeyCode == Keys.Escape) Visible = false;
            };
            // 닫기는 숨기기로 돌려요.
            FormClosing += (s, a) =>
            {
                // Only closes started by the user become a hide. Other close reasons fall through
                // and close the form normally.
                if (a.CloseReason == CloseReason.UserClosing)
                {
                    a.Cancel = true;
                    Visible = false;
                }
            };
            try
            {
                // 다크 창으로 바꿔요.
                WindowDarkMode.ApplyDarkMode(this);
            }
            catch
            {
                // 이게 빠져도 창은 정상 동작해요.
            }
        }

        /// <summary>검색칸에 포커스를 맞추고 텍스트를 전체 선택해 바로 검색할 준비를 해요.</summary>
        public void FocusSearchBox()
        {
            try
            {
                box.Focus();
                // Selecting all lets the next typed query replace the previous one at once.
                box.SelectAll();
            }
            catch
            {
                // 포커스를 못 잡아도 그냥 넘어가요.
            }
        }

        /// <summary>콘솔 로그 폴더를 지난 날까지 훑어 키워드와 일치하는 줄을 찾아 목록에 띄워요.</summary>
        void Find()
        {
            string q = box.Text.Trim();
            // A blank query returns before generation is bumped, so a search that is already
            // running still posts its results.
            if (q.Length < 1)
            {
                status.Text = "찾을 내용을 넣어 주세요";
                return;
            }
            // Each call takes a new ticket. When the callback later runs on the UI thread it
            // compares the ticket with generation, so a slower earlier scan that finishes after a
            // newer Find is dropped.
            int gen = ++generation;
            DateTime since = ScopeSince();
            status.Text = "찾는 중…";
            // These resets run on the UI thread before the task starts, so list and hits begin
            // empty together.
            list.Items.Clear();
            context.Clear();
            context.ForeColor = Mute;
            context.Text = PlaceholderText;
            hits.Clear();

            // The scan runs on a thread-pool task so large logs do not freeze the window. Inside
            // it, no control of this form is touched until BeginInvoke.
            _ = Task.Run(() =>
            {
                // Each entry is the day text, time, body, file path and line index as text, read
                // back by position in the callback.
                var found = new List<string[]>();
                bool more = false;
                try
                {
                    string dir = OverlayForm.LogFolder();
                    string suffix = StringTable.GetString265() + OverlayForm.GetSafeFileName() + StringTable.GetString266();
                    if (Directory.Exists(dir))
                    {
                        var files = new List<(DateTime Day, string Path)>();
                        foreach (string path in Directory.GetFiles(dir, "*.txt"))
                        {
                            string fn = Path.GetFileName(path);
                            // A name must end with the composed suffix and be at least ten
                            // characters long. Its first ten characters must parse as a date,
                            // which becomes the file's day; otherwise the file is skipped.
                            if (!fn.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) || fn.Length < 10) continue;
                            if (!DateTime.TryParse(fn.Substring(0, 10), out DateTime day)) continue;
                            // since is a midnight, so for scope 1 seven calendar days including
                            // today pass. DateTime.MinValue lets every dated file through.
                            if (day < since) continue;
                            files.Add((day, path));
                        }
                        // Newest day first, combined with the bottom-up line loop, puts results in
                        // reverse time order. That way the cap keeps the most recent matches.
                        files.Sort((a, b) => b.Day.CompareTo(a.Day)); // 최신 날짜부터
                        // On the 500th match more is set and both loops stop.
                        const int cap = 500; // 결과가 너무 많으면 여기서 끊어요.
                        foreach (var f in files)
                        {
                            string[] lines;
                            try
                            {
                                // The whole file is read into memory. A file that fails to read is
                                // skipped without ending the scan.
                                lines = File.ReadAllLines(f.Path, Encoding.UTF8);
                            }
                            catch
                            {
                                continue; // 읽을 수 없는 파일은 그냥 건너뛰어요.
                            }
                            for (int i = lines.Length - 1; i >= 0; i--)
                            {
                                string ln = lines[i];
                                // Case-insensitive ordinal substring match, with no word
                                // boundaries.
                                if (ln.IndexOf(q, StringComparison.OrdinalIgnoreCase) < 0) continue;
                                string time = StringTable.GetString31();
                                string body = ln;
                                // Lines shaped like "[hh:mm:ss] text" are split. For example,
                                // "[12:34:56] hi" gives time "12:34:56" and body "hi". Other lines
                                // keep the whole line as body and the default time text.
                                if (ln.Length >= 10 && ln[0] == '[' && ln[9] == ']')
                                {
                                    time = ln.Substring(1, 8);
                                    body = ln.Substring(10).TrimStart();
                                }
                                found.Add(new[]
                                {
                                    f.Day.ToString(StringTable.GetString264()),
                                    time,
                                    body,
                                    f.Path,
                                    i.ToString(),
                                });
                                if (found.Count >= cap)
                                {
                                    more = true;
                                    break;
                                }
                            }
                            // Passes the cap's break out to the file loop.
                            if (more) break;
                        }
                    }
                }
                catch
                {
                    // 훑다가 실패하면 모은 데까지만 보여 줘요.
                }
                try
                {
                    // BeginInvoke hands the collected results to the UI thread, where the list and
                    // hits may be changed.
                    BeginInvoke((Action)(() =>
                    {
                        if (gen != generation) return; // 그 사이에 다시 찾았어요.
                        list.BeginUpdate();
                        foreach (var r in found)
                        {
                            var it = new ListViewItem(new[] { r[0], r[1], r[2] });
                            list.Items.Add(it);
                            // Added in the same step as the row so hits stays index-aligned with
                            // list.Items.
                            hits.Add((r[3], int.Parse(r[4])));
                        }
                        list.EndUpdate();
                        // When nothing matched, the wording depends on OverlayForm.brm. Otherwise
                        // the count is shown, with a note when the 500 cap was reached.
                        status.Text = found.Count == 0
                            ? (OverlayForm.brm ? "이 범위에는 없어요 — 전체로 바꿔 볼까요" : "찾는 내용이 없어요")
                            : found.Count + "개" + (more ? " (너무 많아서 일부만)" : StringTable.GetString31());
                    }));
                }
                catch
                {
                    // 찾아보기 창이 닫혔으면 결과를 받을 곳이 없어요.
                }
            });
        }

        /// <summary>찾기 범위 콤보박스 값으로 검색 시작 날짜를 계산해요.</summary>
        DateTime ScopeSince()
        {
            // Returns midnight of the first day in range, based on the local date when Find runs.
            // Index 3 or any other value gives DateTime.MinValue.
            switch (scope.SelectedIndex)
            {
                case 0: return DateTime.Today; // 오늘
                case 1: return DateTime.Today.AddDays(-6); // 이번 주
                case 2: return DateTime.Today.AddDays(-29); // 이번 달
                default: return DateTime.MinValue; // 전체
            }
        }

        /// <summary>선택된 결과 줄의 앞뒤 몇 줄을 파일에서 읽어 하단 컨텍스트 영역에 표시해요.</summary>
        void ShowContext()
        {
            try
            {
                // SelectedIndexChanged also fires when the selection is cleared, as happens in
                // Find, so there may be no row to show.
                if (list.SelectedIndices.Count == 0) return;
                int i = list.SelectedIndices[0];
                // Guards against list and hits being briefly out of step, such as while a new
                // search has cleared hits.
                if (i < 0 || i >= hits.Count) return;
                var (Path, Line) = hits[i];
                // The file is reread on every click, so the context shows the file as it is now,
                // not as it was when searched.
                string[] all = File.ReadAllLines(Path, Encoding.UTF8);
                int from = Math.Max(0, Line - 10), to = Math.Min(all.Length - 1, Line + 10);
                context.Clear();
                context.ForeColor = TextColor;
                for (int k = from; k <= to; k++)
                {
                    // The offset is taken before appending so the matched line can be selected and
                    // highlighted afterwards.
                    int at = context.TextLength;
                    context.AppendText(all[k] + StringTable.GetString72());
                    if (k == Line)
                    {
                        // Only the line's own text is selected, not the separator appended after
                        // it.
                        context.Select(at, all[k].Length);
                        context.SelectionBackColor = Highlight;
                        context.SelectionColor = Color.White;
                    }
                }
                // Drops the selection and scrolls back to the start. The highlight stays because
                // it is formatting, not selection.
                context.Select(0, 0);
                context.ScrollToCaret();
            }
            catch
            {
                // 파일이 사라졌어도 창이 터지진 않게 해요.
            }
        }
    }
}
