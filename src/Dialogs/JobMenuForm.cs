/*
 * Shows the user's jobs from the shared OverlayForm.UserJobLists as pages of five tiles, shows
 * details of the selected job, and starts the chosen job. RebuildJobList does the main work: it
 * builds Jobs from UserJobLists, appends a WorkId 9 placeholder when a WorkId 4, 5 or 6 job
 * exists, reorders the entries by the WorkId order saved in the settings file, fills the tiles for
 * the current page, and then calls ShowSelectedJob. Each Jobs entry stores in No an index into
 * UserJobLists, so that list must not change between a rebuild and a lookup. Paging, drops on the
 * page buttons and MoveJob change the page, the selection or the saved order, and then rebuild.
 * Closing the form only hides it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Overlay;
namespace Dialogs
{
    public class JobMenuForm : BaseForm
    {
        /// <summary>
        /// Index into Jobs in display order, not into UserJobLists; nothing here keeps it in range,
        /// so each use first checks Jobs.Count &gt; SelectedIndex.
        /// </summary>
        public int SelectedIndex = 0;
        /// <summary>
        /// Zero-based page of Slots.Length tiles; RebuildJobList clamps it, so 7 jobs give 2 pages
        /// and a pageIndex of 3 becomes 1.
        /// </summary>
        private int pageIndex = 0;
        /// <summary>
        /// Recomputed on each rebuild; it decides whether the WorkId 9 placeholder entry is added.
        /// </summary>
        private bool hasSpecialJob = false;
        private System.ComponentModel.IContainer components;
        private Label expCaptionLabel;
        private Label infoCaptionLabel;
        public Label TitleLabel;
        public ProgressBar ExpProgressBar;
        public Label ExpPercentLabel;
        public PictureBox JobIconBox;
        public ReorderableTile FirstSlot;
        public ReorderableTile SecondSlot;
        public ReorderableTile ThirdSlot;
        public ReorderableTile FourthSlot;
        public ReorderableTile FifthSlot;
        private Button battleButton;
        public Button StartButton;
        private Button prevPageButton;
        private Button nextPageButton;
        private Label pageLabel;
        /// <summary>
        /// Filled from the five named tiles by RebuildJobList, so its entries are null before the
        /// first rebuild; its length is the page size used in every page calculation.
        /// </summary>
        public ReorderableTile[] Slots = new ReorderableTile[5];
        /// <summary>
        /// Display-ordered entries whose No indexes OverlayForm.UserJobLists.
        /// </summary>
        public List<Quavarex.JobList> Jobs = new List<Quavarex.JobList>();

        public JobMenuForm()
        {
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
            // KeyPreview lets the form receive Escape even while a child control has focus.
            KeyPreview = true;
            KeyDown += new KeyEventHandler(OnKeyDown);
            // The drag hookups run after InitializeComponent because the page buttons must already
            // exist.
            WireDragEvents();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Escape hides the form rather than closing it, as OnFormClosing does.
                Visible = false;
            }
        }

        /// <summary>
        /// Returns the WorkIds saved as a separated list in the settings file; an empty value gives an
        /// empty list and parts that are not integers are skipped.
        /// </summary>
        private static List<int> LoadJobOrder()
        {
            var buffer = new System.Text.StringBuilder(255);
            // The section, key, default value and file name all come from StringTable, and the
            // file sits under the startup folder; the buffer and the size argument both allow 255
            // characters.
            OverlayForm.GetPrivateProfileString(
                OverlayForm.ResolveConfigDirectory(),
                StringTable.GetString3352(),
                StringTable.GetString31(),
                buffer,
                255,
                Application.StartupPath + StringTable.GetString330()
            );

            var text = buffer.ToString();
            var order = new List<int>();
            if (string.IsNullOrWhiteSpace(text))
                return order;

            // Parsing splits on the separator SaveJobOrder joins with.
            foreach (var part in text.Split(new[] { StringTable.GetString387() }, StringSplitOptions.None))
            {
                // A part that does not parse, such as an empty piece between two separators, is
                // skipped instead of failing the whole load.
                if (int.TryParse(part.Trim(), out var workId))
                    order.Add(workId);
            }

            return order;
        }

        /// <summary>
        /// Writes the list to the same section, key and file that LoadJobOrder reads, joined with
        /// the same separator, so a saved list reads back as the same WorkIds.
        /// </summary>
        private static void SaveJobOrder(List<int> order)
        {
            var text = string.Join(
                StringTable.GetString387(),
                order
            );
            OverlayForm.WritePrivateProfileString(
                OverlayForm.ResolveConfigDirectory(),
                StringTable.GetString3352(),
                text,
                Application.StartupPath + StringTable.GetString330()
            );
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            // Runs on the Load event, so the list is first built when the form is first shown.
            RebuildJobList();
        }

        /// <summary>
        /// Refreshes every bound tile, then fills the detail area from the UserJobLists entry that
        /// the selected Jobs entry points to; if Jobs is empty or the index is past its end, the
        /// details keep their old content.
        /// </summary>
        public void ShowSelectedJob()
        {
            for (var i = 0; i < Slots.Length; i++)
            {
                if (Slots[i] != null)
                {
                    Slots[i].RefreshImage();
                }
            }
            if (Jobs.Count > SelectedIndex)
            {
                int workId = OverlayForm.UserJobLists[Jobs[SelectedIndex].No].WorkId;
                int level = OverlayForm.UserJobLists[Jobs[SelectedIndex].No].Level;

                TitleLabel.Text = Jobs[SelectedIndex].Title;
                int exp = OverlayForm.UserJobLists[Jobs[SelectedIndex].No].Exp;
                int expMax = OverlayForm.UserJobLists[Jobs[SelectedIndex].No].ExpMax;
                ExpProgressBar.Maximum = expMax;
                // ProgressBar throws if Value exceeds Maximum, so Value is capped; an Exp of 130
                // out of 100 shows a full bar.
                ExpProgressBar.Value = Math.Min(expMax, exp);
                // Rounds to the nearest percent and caps it at 100; an Exp of 37 out of 120 gives
                // 30.83, shown as 31, and an ExpMax of 0 gives 0 rather than dividing by zero.
                int percent = expMax > 0 ? (int)Math.Round(exp * 100.0 / expMax) : 0;
                if (percent > 100) percent = 100;
                ExpPercentLabel.Text = $"{exp}{StringTable.GetString80()}{expMax}{StringTable.GetString650()}{percent}{StringTable.GetString3353()}";
                var tiles = ResourceLoader.GetTileSet(StringTable.GetString3354(), 0);
                // Only WorkIds up to 7 have icons, with seven frames per level: WorkId 3 at level
                // 2 uses frame 3 + 7 - 1 = 9. Other ids, including the placeholder 9, clear the
                // icon.
                if (workId <= 7)
                {
                    tiles.GetFrame(0, workId + (level - 1) * 7 - 1).DrawTo(JobIconBox);
                }
                else
                {
                    JobIconBox.Image = null;
                }
            }
        }

        public void RebuildJobList()
        {

            // Slots are rebound and their positions reset on each rebuild; for visible tiles, the
            // page loop below replaces Position with the job's absolute index in Jobs.
            Slots[0] = FirstSlot;
            Slots[1] = SecondSlot;
            Slots[2] = ThirdSlot;
            Slots[3] = FourthSlot;
            Slots[4] = FifthSlot;

            FirstSlot.Position = 0;
            SecondSlot.Position = 1;
            ThirdSlot.Position = 2;
            FourthSlot.Position = 3;
            FifthSlot.Position = 4;

            hasSpecialJob = false;
            Jobs.Clear();
            // The old placeholder is removed first, so a rebuild never adds a second one and the
            // scan below does not see it.
            OverlayForm.UserJobLists.RemoveAll(job => job.WorkId == 9);
            battleButton.Visible = false;

            // This first pass only sets flags: whether any WorkId 4, 5 or 6 exists, and whether
            // the battle button shows (WorkId 4 at level 2 or higher).
            foreach (var job in OverlayForm.UserJobLists)
            {
                if (!hasSpecialJob)
                {
                    if (job.WorkId == 4 || job.WorkId == 5 || job.WorkId == 6)
                    {
                        hasSpecialJob = true;
                    }
                }
                if (job.WorkId == 4 && job.Level >= 2)
                {
                    battleButton.Visible = true;
                }
            }

            // listIndex counts every UserJobLists entry, including skipped ones, so No stays a
            // true index; with WorkIds [0, 2, 5] the two entries get No 1 and 2.
            int listIndex = 0;
            foreach (var job in OverlayForm.UserJobLists)
            {
                if (job.WorkId != 0 && job.WorkId != 9)
                {
                    // Both names start from the same default text and keep it when the level or
                    // WorkId matches none of the cases below.
                    string level = StringTable.GetString31();
                    string work = StringTable.GetString31();
                    if (job.Level == 1) level = StringTable.GetString3355();
                    if (job.Level == 2) level = StringTable.GetString3356();
                    if (job.Level == 3) level = StringTable.GetString3357();
                    if (job.Level == 4) level = StringTable.GetString3358();

                    if (job.WorkId == 1) work = StringTable.GetString2084();
                    if (job.WorkId == 2) work = StringTable.GetString2085();
                    if (job.WorkId == 3) work = StringTable.GetString2086();
                    if (job.WorkId == 4)
                    {
                        work = StringTable.GetString2087();
                        // Building the list also copies the levels of WorkIds 4, 5 and 6 into the
                        // slot counts of their forms, so those counts are only current after a
                        // rebuild.
                        OverlayForm.GetRankingForm().unlockedSlotCount = job.Level;
                    }
                    if (job.WorkId == 5)
                    {
                        work = StringTable.GetString2088();
                        OverlayForm.GetPartyForm().slotsUnlocked = job.Level;
                    }
                    if (job.WorkId == 6)
                    {
                        work = StringTable.GetString2089();
                        OverlayForm.GetGuildForm().unlockedSlotCount = job.Level;
                    }
                    if (job.WorkId == 7) work = StringTable.GetString1528();

                    Quavarex.JobList jobEntry = new Quavarex.JobList();
                    jobEntry.Title = level + StringTable.GetString265() + work;
                    jobEntry.No = listIndex;
                    Jobs.Add(jobEntry);
                }
                listIndex++;
            }
            // The extra entry's No is the current count, which is the index the placeholder gets
            // when it is appended just below; with 4 jobs it is 4. Exp and ExpMax of 100 give the
            // placeholder a full bar.
            if (hasSpecialJob)
            {
                Quavarex.JobList jobEntry = new Quavarex.JobList();
                jobEntry.Title = StringTable.GetString2820();
                jobEntry.No = OverlayForm.UserJobLists.Count();
                Jobs.Add(jobEntry);
                Quavarex.UserJobList placeholder = new Quavarex.UserJobList();
                placeholder.WorkId = 9;
                placeholder.Exp = 100;
                placeholder.ExpMax = 100;
                placeholder.Level = 1;
                OverlayForm.UserJobLists.Add(placeholder);
            }

            // Each saved WorkId takes the first unused entry with that id; saved ids with no match
            // are ignored, and unsaved jobs keep their order at the end. Saved [5, 1] with jobs
            // [1, 3, 5] gives [5, 1, 3].
            var savedOrder = LoadJobOrder();
            if (savedOrder.Count > 0 && Jobs.Count > 0)
            {
                var ordered = new List<Quavarex.JobList>();
                var remaining = new List<Quavarex.JobList>(Jobs);
                foreach (var workId in savedOrder)
                {
                    int found = remaining.FindIndex(entry => OverlayForm.UserJobLists[entry.No].WorkId == workId);
                    if (found >= 0)
                    {
                        ordered.Add(remaining[found]);
                        remaining.RemoveAt(found);
                    }
                }
                ordered.AddRange(remaining);
                Jobs = ordered;
                // The merged order is written back only when some job was missing from the saved
                // list; that write also drops saved ids that match no job.
                if (remaining.Count > 0)
                {
                    SaveJobOrder(Jobs.Select(entry => OverlayForm.UserJobLists[entry.No].WorkId).ToList());
                }
            }
            int slotCount = Slots.Length;
            // Ceiling division, with at least one page: 0 or 5 jobs give 1 page and 6 give 2.
            int totalPages = Math.Max(1, (Jobs.Count + slotCount - 1) / slotCount);
            if (pageIndex >= totalPages)
            {
                pageIndex = totalPages - 1;
            }
            if (pageIndex < 0)
            {
                pageIndex = 0;
            }
            // Page p shows Jobs from p * slotCount on; page 1 of 7 jobs shows indices 5 and 6 and
            // hides the other three tiles.
            int startIdx = pageIndex * slotCount;
            for (var slot = 0; slot < slotCount; slot++)
            {
                int jobIndex = startIdx + slot;
                if (jobIndex < Jobs.Count)
                {
                    Slots[slot].Visible = true;
                    Slots[slot].Position = jobIndex;
                    // The tile frame is WorkId * 2 + 8, so WorkId 3 gives 14; the placeholder
                    // would give 26 and is set to 24 instead.
                    Slots[slot].Frame = OverlayForm.UserJobLists[Jobs[jobIndex].No].WorkId * 2 + 8;
                    if (OverlayForm.UserJobLists[Jobs[jobIndex].No].WorkId == 9)
                    {
                        Slots[slot].Frame = 24;
                    }
                }
                else
                {
                    Slots[slot].Visible = false;
                    Slots[slot].Frame = 0;
                }
            }

            // The paging controls appear only when there is more than one page, and each arrow is
            // disabled at its end.
            bool pagesUsed = totalPages > 1;
            prevPageButton.Visible = pagesUsed;
            nextPageButton.Visible = pagesUsed;
            pageLabel.Visible = pagesUsed;
            if (pagesUsed)
            {
                pageLabel.Text = $"{pageIndex + 1}{StringTable.GetString80()}{totalPages}";
                prevPageButton.Enabled = pageIndex > 0;
                nextPageButton.Enabled = pageIndex < totalPages - 1;
            }

            // Details are refreshed last, once Jobs is in its final order, because SelectedIndex
            // indexes that order.
            ShowSelectedJob();
        }
        private void OnFirstSlotLoad(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Does nothing while the stats, party, guild or ranking form is visible, or while
        /// SelectedIndex lies outside Jobs. Otherwise it hides the menu and acts on the workId
        /// argument: 1 to 3 send a request with the id, 4 to 6 send a request and then show and
        /// reset their form, 7 sets WorkStarted and sends a request, 9 opens the common job. Any
        /// other id only hides the menu.
        /// </summary>
        public void StartJob(int workId)
        {
            if (OverlayForm.GetStatsForm().Visible) return;
            if (OverlayForm.GetPartyForm().Visible) return;
            if (OverlayForm.GetGuildForm().Visible) return;
            if (OverlayForm.GetRankingForm().Visible) return;
            if (Jobs.Count > SelectedIndex)
            {
                int selectedWorkId = workId;
                Visible = false;
                if(selectedWorkId >= 1 && selectedWorkId <= 3)
                {
                    var request = new Dictionary<string, string>
                    {
                        { StringTable.GetString426(), StringTable.GetString3359() },
                        { StringTable.GetString833(), selectedWorkId.ToString() ?? StringTable.GetString31() }
                    };
                    // Each request is a key/value dictionary, encoded by DictionaryEncoder before
                    // it is passed to ValidateAsync.
                    OverlayForm.Instance().ValidateAsync(
                        DictionaryEncoder.Encode(request)
                    );
                }

                if (selectedWorkId == 4)
                {
                    var request = new Dictionary<string, string>
                    {
                        { StringTable.GetString426(), StringTable.GetString1186() },
                        { StringTable.GetString2017(), StringTable.GetString2053() }
                    };
                    OverlayForm.Instance().ValidateAsync(
                        DictionaryEncoder.Encode(request)
                    );
                    OverlayForm.GetRankingForm().Show();
                    OverlayForm.GetRankingForm().ResetGame();
                }
                if (selectedWorkId ==5)
                {
                    var request = new Dictionary<string, string>
                    {
                        { StringTable.GetString426(), StringTable.GetString1186() },
                        { StringTable.GetString2017(), StringTable.GetString2064() }
                    };
                    OverlayForm.Instance().ValidateAsync(
                        DictionaryEncoder.Encode(request)
                    );
                    OverlayForm.GetPartyForm().Show();
                    OverlayForm.GetPartyForm().ResetGame();
                }
                if (selectedWorkId ==6)
                {
                    var request = new Dictionary<string, string>
                    {
                        { StringTable.GetString426(), StringTable.GetString1186() },
                        { StringTable.GetString2017(), StringTable.GetString2074() }
                    };
                    OverlayForm.Instance().ValidateAsync(
                        DictionaryEncoder.Encode(request)
                    );
                    OverlayForm.GetGuildForm().Show();
                    OverlayForm.GetGuildForm().ResetGame();
                }
                if (selectedWorkId == 7)
                {
                    // WorkStarted is set before the request is sent.
                    OverlayForm.WorkStarted = true;
                    var request = new Dictionary<string, string>
                    {
                        { StringTable.GetString426(), StringTable.GetString2037() },
                        { StringTable.GetString851(), StringTable.GetString159() }
                    };
                    OverlayForm.Instance().ValidateAsync(
                        DictionaryEncoder.Encode(request)
                    );
                }
                if (selectedWorkId == 9)
                {
                    GameActions.OpenCommonJob();
                }
            }
        }
        /// <summary>
        /// StartButton's click handler; it looks up the selected entry's WorkId in UserJobLists and
        /// passes it to StartJob.
        /// </summary>
        public void StartSelectedJob(object sender, EventArgs e)
        {
            if (Jobs.Count > SelectedIndex)
            {
                this.StartJob(OverlayForm.UserJobLists[Jobs[SelectedIndex].No].WorkId);
            }
        }

        private void OnPrevPageClick(object sender, EventArgs e)
        {
            // A page change keeps the selection and rebuilds only to show the tiles of the new
            // page.
            if (pageIndex > 0)
            {
                pageIndex--;
                RebuildJobList();
            }
        }

        private void OnNextPageClick(object sender, EventArgs e)
        {
            int slotCount = Slots.Length;
            // The page count is worked out the same way as in RebuildJobList.
            int totalPages = Math.Max(1, (Jobs.Count + slotCount - 1) / slotCount);
            if (pageIndex < totalPages - 1)
            {
                pageIndex++;
                RebuildJobList();
            }
        }

        /// <summary>
        /// Takes absolute indices into Jobs. It moves one WorkId within the current order, saves
        /// that order and rebuilds, so LoadJobOrder applies the change; indices out of range, or
        /// equal to each other, do nothing.
        /// </summary>
        public void MoveJob(int fromIndex, int toIndex)
        {
            if (fromIndex < 0 || fromIndex >= Jobs.Count) return;
            if (toIndex < 0 || toIndex >= Jobs.Count) return;
            if (fromIndex == toIndex) return;
            var order = Jobs.Select(entry => OverlayForm.UserJobLists[entry.No].WorkId).ToList();
            int moved = order[fromIndex];
            order.RemoveAt(fromIndex);
            // After the removal the list is one shorter; moving from 0 to 5 among 6 jobs inserts
            // at 5, the new end.
            int ins = Math.Min(toIndex, order.Count);
            order.Insert(ins, moved);
            SaveJobOrder(order);
            int selected = SelectedIndex;
            // The selection stays on the same job. The moved job takes index ins, and a job the
            // move passes over shifts by one: with 3 selected, moving 1 to 4 makes it 2, and
            // moving 5 to 2 makes it 4.
            if (SelectedIndex == fromIndex)
            {
                selected = ins;
            }
            else if (fromIndex < SelectedIndex && ins >= SelectedIndex)
            {
                selected = SelectedIndex - 1;
            }
            else if (fromIndex > SelectedIndex && ins <= SelectedIndex)
            {
                selected = SelectedIndex + 1;
            }
            SelectedIndex = selected;
            int slotCount = Slots.Length;
            // The view jumps to the page that holds the moved job's new index; ins 7 gives page 1.
            pageIndex = ins / slotCount;
            RebuildJobList();
        }

        /// <summary>
        /// Makes the page arrows drop targets, so a dragged job, carried as an int index into Jobs,
        /// can cross a page boundary.
        /// </summary>
        public void WireDragEvents()
        {
            prevPageButton.AllowDrop = true;
            nextPageButton.AllowDrop = true;
            prevPageButton.DragEnter += new DragEventHandler(OnPageButtonDragEnter);
            nextPageButton.DragEnter += new DragEventHandler(OnPageButtonDragEnter);
            prevPageButton.DragDrop += new DragEventHandler(OnPageButtonDragDrop);
            nextPageButton.DragDrop += new DragEventHandler(OnPageButtonDragDrop);
        }

        private void OnPageButtonDragEnter(object sender, DragEventArgs e)
        {
            // A drag is accepted as a move only when it carries an int.
            e.Effect = e.Data != null && e.Data.GetDataPresent(typeof(int))
                ? DragDropEffects.Move
                : DragDropEffects.None;
        }

        private void OnPageButtonDragDrop(object sender, DragEventArgs e)
        {
            if (e.Data == null || !e.Data.GetDataPresent(typeof(int))) return;
            int from = (int)e.Data.GetData(typeof(int));
            int slotCount = Slots.Length;
            int to;
            if (sender == prevPageButton)
            {
                // Targets the last index of the previous page; on page 2 that is 9, and on page 0
                // it is 0.
                to = Math.Max(0, pageIndex * slotCount - 1);
            }
            else
            {
                // Targets the first index of the next page, for example 5 from page 0; if that
                // index is past the end of Jobs, MoveJob ignores the drop.
                to = (pageIndex + 1) * slotCount;
            }
            MoveJob(from, to);
        }

        /// <summary>
        /// A user's close is cancelled and the form only hides, so the same instance and its state
        /// can be shown again.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            Visible = false;
            // The form is hidden whatever the close reason, but only a user's close is cancelled;
            // other reasons let it close.
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
        }

        private void OnBattleButtonClick(object sender, EventArgs e)
        {
            // The menu is hidden first, then the battle form is reset before it is shown.
            Visible = false;
            OverlayForm.GetBattleForm().Reset();
            OverlayForm.GetBattleForm().Show();
        }

        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on an explicit dispose, then the base class
            // cleans up.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls in a fixed 254×238 client area with no auto-scaling; the five
        /// tiles sit 46 pixels apart at y 126. The click, closing and load handlers are attached
        /// here, while the Escape and drag handlers are attached in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            JobIconBox = new PictureBox();
            TitleLabel = new Label();
            expCaptionLabel = new Label();
            infoCaptionLabel = new Label();
            StartButton = new Button();
            ExpProgressBar = new ProgressBar();
            ExpPercentLabel = new Label();
            FirstSlot = new ReorderableTile();
            SecondSlot = new ReorderableTile();
            ThirdSlot = new ReorderableTile();
            FourthSlot = new ReorderableTile();
            FifthSlot = new ReorderableTile();
            battleButton = new Button();
            prevPageButton = new Button();
            nextPageButton = new Button();
            pageLabel = new Label();
            ((System.ComponentModel.ISupportInitialize)JobIconBox).BeginInit();
            SuspendLayout();
            // JobIconBox
            JobIconBox.BackColor = Color.Black;
            JobIconBox.Location = new Point(12, 12);
            JobIconBox.Name = StringTable.GetString3360();
            JobIconBox.Size = new Size(75, 108);
            JobIconBox.TabIndex = 0;
            JobIconBox.TabStop = false;
            // TitleLabel
            TitleLabel.AutoSize = true;
            TitleLabel.Font = new Font(StringTable.GetString101(), 11f, FontStyle.Bold, GraphicsUnit.Point, 0);
            TitleLabel.ForeColor = Color.FromArgb(255, 255, 128);
            TitleLabel.Location = new Point(96, 14);
            TitleLabel.Name = StringTable.GetString3361();
            TitleLabel.Size = new Size(59, 19);
            TitleLabel.TabIndex = 1;
            TitleLabel.Text = StringTable.GetString3362();
            // expCaptionLabel
            expCaptionLabel.AutoSize = true;
            expCaptionLabel.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            expCaptionLabel.ForeColor = Color.FromArgb(180, 180, 180);
            expCaptionLabel.Location = new Point(96, 46);
            expCaptionLabel.Name = StringTable.GetString3363();
            expCaptionLabel.Size = new Size(43, 15);
            expCaptionLabel.TabIndex = 2;
            expCaptionLabel.Text = StringTable.GetString3364();
            // infoCaptionLabel
            infoCaptionLabel.AutoSize = true;
            infoCaptionLabel.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            infoCaptionLabel.ForeColor = Color.FromArgb(180, 180, 180);
            infoCaptionLabel.Location = new Point(96, 75);
            infoCaptionLabel.Name = StringTable.GetString2038();
            infoCaptionLabel.Size = new Size(43, 15);
            infoCaptionLabel.TabIndex = 3;
            infoCaptionLabel.Text = StringTable.GetString3365();
            // StartButton
            StartButton.BackColor = Color.FromArgb(70, 70, 70);
            StartButton.FlatAppearance.BorderSize = 0;
            StartButton.FlatStyle = FlatStyle.Flat;
            StartButton.ForeColor = Color.White;
            StartButton.Location = new Point(161, 200);
            StartButton.Name = StringTable.GetString3366();
            StartButton.Size = new Size(75, 23);
            StartButton.TabIndex = 4;
            StartButton.Text = StringTable.GetString3367();
            StartButton.UseVisualStyleBackColor = false;
            StartButton.Cursor = Cursors.Hand;
            StartButton.Click += new EventHandler(StartSelectedJob);
            // ExpProgressBar
            ExpProgressBar.ForeColor = Color.FromArgb(255, 128, 128);
            ExpProgressBar.Location = new Point(143, 47);
            ExpProgressBar.Name = StringTable.GetString3368();
            ExpProgressBar.Size = new Size(93, 10);
            ExpProgressBar.Style = ProgressBarStyle.Continuous;
            ExpProgressBar.TabIndex = 5;
            // ExpPercentLabel
            ExpPercentLabel.AutoSize = true;
            ExpPercentLabel.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            ExpPercentLabel.ForeColor = Color.White;
            ExpPercentLabel.Location = new Point(96, 92);
            ExpPercentLabel.Name = StringTable.GetString3369();
            ExpPercentLabel.Size = new Size(14, 15);
            ExpPercentLabel.TabIndex = 6;
            ExpPercentLabel.Text = StringTable.GetString158();
            // FirstSlot
            FirstSlot.BackColor = Color.Black;
            FirstSlot.Location = new Point(12, 126);
            FirstSlot.Name = StringTable.GetString3370();
            FirstSlot.Size = new Size(40, 40);
            FirstSlot.TabIndex = 7;
            FirstSlot.Load += new EventHandler(OnFirstSlotLoad);
            // SecondSlot
            SecondSlot.BackColor = Color.Black;
            SecondSlot.Location = new Point(58, 126);
            SecondSlot.Name = StringTable.GetString3371();
            SecondSlot.Size = new Size(40, 40);
            SecondSlot.TabIndex = 8;
            // ThirdSlot
            ThirdSlot.BackColor = Color.Black;
            ThirdSlot.Location = new Point(104, 126);
            ThirdSlot.Name = StringTable.GetString3372();
            ThirdSlot.Size = new Size(40, 40);
            ThirdSlot.TabIndex = 9;
            // FourthSlot
            FourthSlot.BackColor = Color.Black;
            FourthSlot.Location = new Point(150, 126);
            FourthSlot.Name = StringTable.GetString3373();
            FourthSlot.Size = new Size(40, 40);
            FourthSlot.TabIndex = 10;
            // FifthSlot
            FifthSlot.BackColor = Color.Black;
            FifthSlot.Location = new Point(196, 126);
            FifthSlot.Name = StringTable.GetString3374();
            FifthSlot.Size = new Size(40, 40);
            FifthSlot.TabIndex = 11;
            // battleButton
            battleButton.BackColor = Color.FromArgb(70, 70, 70);
            battleButton.FlatAppearance.BorderSize = 0;
            battleButton.FlatStyle = FlatStyle.Flat;
            battleButton.ForeColor = Color.White;
            battleButton.Location = new Point(12, 200);
            battleButton.Name = StringTable.GetString3375();
            battleButton.Size = new Size(47, 23);
            battleButton.TabIndex = 12;
            battleButton.Text = StringTable.GetString3376();
            battleButton.Cursor = Cursors.Hand;
            battleButton.Visible = false;
            battleButton.Click += new EventHandler(OnBattleButtonClick);
            // prevPageButton
            prevPageButton.BackColor = Color.FromArgb(70, 70, 70);
            prevPageButton.FlatAppearance.BorderSize = 0;
            prevPageButton.FlatStyle = FlatStyle.Flat;
            prevPageButton.ForeColor = Color.White;
            prevPageButton.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Bold, GraphicsUnit.Point, 0);
            prevPageButton.Location = new Point(75, 172);
            prevPageButton.Name = StringTable.GetString3377();
            prevPageButton.Size = new Size(28, 22);
            prevPageButton.TabIndex = 13;
            prevPageButton.Text = StringTable.GetString3378();
            prevPageButton.Cursor = Cursors.Hand;
            prevPageButton.Visible = false;
            prevPageButton.Click += new EventHandler(OnPrevPageClick);
            // pageLabel
            pageLabel.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            pageLabel.ForeColor = Color.White;
            pageLabel.Location = new Point(105, 175);
            pageLabel.Name = StringTable.GetString3379();
            pageLabel.Size = new Size(44, 16);
            pageLabel.TabIndex = 14;
            pageLabel.Text = StringTable.GetString3380();
            pageLabel.TextAlign = ContentAlignment.MiddleCenter;
            pageLabel.Visible = false;
            // nextPageButton
            nextPageButton.BackColor = Color.FromArgb(70, 70, 70);
            nextPageButton.FlatAppearance.BorderSize = 0;
            nextPageButton.FlatStyle = FlatStyle.Flat;
            nextPageButton.ForeColor = Color.White;
            nextPageButton.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Bold, GraphicsUnit.Point, 0);
            nextPageButton.Location = new Point(151, 172);
            nextPageButton.Name = StringTable.GetString3381();
            nextPageButton.Size = new Size(28, 22);
            nextPageButton.TabIndex = 15;
            nextPageButton.Text = StringTable.GetString3382();
            nextPageButton.Cursor = Cursors.Hand;
            nextPageButton.Visible = false;
            nextPageButton.Click += new EventHandler(OnNextPageClick);
            // JobMenuForm
            AutoScaleMode = AutoScaleMode.None;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = Color.FromArgb(37, 37, 37);
            ClientSize = new Size(254, 238);
            Controls.Add(battleButton);
            Controls.Add(prevPageButton);
            Controls.Add(pageLabel);
            Controls.Add(nextPageButton);
            Controls.Add(FifthSlot);
            Controls.Add(FourthSlot);
            Controls.Add(ThirdSlot);
            Controls.Add(SecondSlot);
            Controls.Add(FirstSlot);
            Controls.Add(ExpPercentLabel);
            Controls.Add(ExpProgressBar);
            Controls.Add(StartButton);
            Controls.Add(infoCaptionLabel);
            Controls.Add(expCaptionLabel);
            Controls.Add(TitleLabel);
            Controls.Add(JobIconBox);
            MaximizeBox = false;
            Name = StringTable.GetString3383();
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.GetString573();
            TopMost = true;
            FormClosing += new FormClosingEventHandler(OnFormClosing);
            Load += new EventHandler(OnFormLoad);
            ((System.ComponentModel.ISupportInitialize)JobIconBox).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
