/*
 * Fills the dialog's tabs from the current Profile, Pages and Listings data. RefreshDisplay is the
 * main entry: it writes the profile's values into labels, sets button states, resets GameActions,
 * rebuilds the preview panels through RebuildPanels, refills pagesList from the profile's rules
 * and finishes with UpdateStatusBanners. Two selection fields carry the current choice: entryItem
 * for cards in panelHost and pageItem for cards in selectionRow. Each rebuild clears its field and
 * its details pane before it creates new cards. RebuildList can restore the previous selection and
 * scroll position, and FillEventList filters listings by the profile's tier.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Overlay;

namespace Dialogs;

public partial class LeaderboardView : BaseForm
{
    #region 商店タブ

    /// <summary>
    /// Returns before touching any control when Profile is null, so every label keeps its previous
    /// text. Otherwise it rewrites all profile-driven labels and rebuilds both the preview panels
    /// and the rule list on each call.
    /// </summary>
    private void RefreshDisplay()
    {
        if (Profile == null) return;

        titleLabel.Text = $"{Profile.Name()}{StringTable.GetString665()}{Profile.TierLabel()}{StringTable.GetString182()}";
        nameLabel.Text = $"{StringTable.GetString2952()}{Profile.Label()}";
        valueLabel.Text = $"{Profile.MinBytes():N0}{StringTable.GetString1344()}";
        infoLabel.Text = $"{Profile.MaxBytes():N0}{StringTable.GetString1344()}";
        hintLabel.Text = $"{Profile.EndBytes():N0}{StringTable.GetString1344()}";
        noteLabel.Text = $"{Profile.Weight()}{StringTable.GetString1405()}";
        captionLabel.Text = $"{Profile.Cap():N0}{StringTable.GetString2953()}";
        detailLabel.Text = $"{StringTable.GetString2954()}{Profile.Budget():N0}{StringTable.GetString1344()}";
        prefixLabel.Text = $"{StringTable.GetString2955()}{Profile.Reserve():N0}{StringTable.GetString1344()}";
        suffixLabel.Text = $"{StringTable.GetString2956()}{Profile.Limit()}{StringTable.GetString2957()}";
        macroTitle.Text = $"{StringTable.GetString2958()}{Profile.Ratio():F2}";
        macroSubtitle.Text = $"{Profile.Minimum()}{StringTable.GetString2959()}";
        macroHint.Text = $"{Profile.Window()}{StringTable.GetString80()}{Profile.Threshold()}{StringTable.GetString2960()}";
        macroDetail.Text = $"{Profile.Retries()}{StringTable.GetString80()}{Profile.Batch()}{StringTable.GetString2960()}";
        macroNote.Text = $"{Profile.Rules().Count}{StringTable.GetString80()}{Profile.Factor()}{StringTable.GetString2961()}";

        macroValue.Text = $"{Profile.Points()}";
        // Keeps start and stop mutually exclusive. When Enabled() is true, only stop is clickable
        // and the unit label shows the mode in green. Otherwise only start is clickable and the
        // label shows fixed text in silver.
        if (Profile.Enabled())
        {
            macroUnit.Text = $"{StringTable.GetString2962()}{Profile.Mode()}{StringTable.GetString2963()}";
            macroUnit.ForeColor = Color.LimeGreen;
            macroStopButton.Enabled = true;
            macroStartButton.Enabled = false;
        }
        else
        {
            macroUnit.Text = StringTable.GetString2964();
            macroUnit.ForeColor = Color.Silver;
            macroStopButton.Enabled = false;
            macroStartButton.Enabled = true;
        }

        // Here isIdentified comes from Verbose(), not HasTierLimit() as in UpdateDetails. It only
        // chooses between the green and the red style of moveButton.
        bool isIdentified = Profile.Verbose();
        if (isIdentified)
        {
            moveButton.Text = StringTable.GetString2965();
            moveButton.BackColor = Color.FromArgb(50, 100, 50);
            moveButton.FlatAppearance.BorderColor = Color.FromArgb(70, 130, 70);
        }
        else
        {
            moveButton.Text = StringTable.GetString2966();
            moveButton.BackColor = Color.FromArgb(100, 50, 50);
            moveButton.FlatAppearance.BorderColor = Color.FromArgb(130, 70, 70);
        }

        historyTitle.Text = $"{StringTable.GetString2967()}{Profile.Threshold()}{StringTable.GetString2968()}{Profile.Timeout()}{StringTable.GetString1346()}";
        historyDate.Text = $"{StringTable.GetString2967()}{Profile.Batch()}{StringTable.GetString2968()}{Profile.Quota()}{StringTable.GetString1346()}";
        historyStatus.Text = $"{StringTable.GetString2967()}{Profile.Factor()}{StringTable.GetString2969()}{Profile.Spacing()}{StringTable.GetString2961()}";
        historyTotal.Text = $"{StringTable.GetString2967()}{Profile.Minimum()}{StringTable.GetString2970()}";
        // Each history button stays enabled only while its current value is below its cap. For
        // example, Threshold 3 with Timeout 5 enables export, while 5 and 5 disables it. The
        // previous button uses a fixed bound, so Minimum values 0 to 2 enable it.
        historyExportButton.Enabled = Profile.Threshold() < Profile.Timeout();
        historyClearButton.Enabled = Profile.Batch() < Profile.Quota();
        historyRefreshButton.Enabled = Profile.Factor() < Profile.Spacing();
        historyPrevButton.Enabled = Profile.Minimum() < 3;

        // undoButton may be null, so it is checked before use. It is hidden whenever the profile
        // has a tier limit.
        if (undoButton != null)
            undoButton.Visible = !Profile.HasTierLimit();

        // GameActions is reset and given the profile's priority before RebuildPanels recreates the
        // preview cards.
        GameActions.Reset();
        GameActions.SetPriority(Profile.Priority());
        RebuildPanels();

        // Clearing first keeps repeated refreshes from stacking duplicate rows.
        pagesList.Items.Clear();
        foreach (var it in Profile.Rules())
        {
            var item = new ListViewItem(it.Name());
            // Active rules show a fixed status string in this column; inactive ones show their
            // kind name.
            item.SubItems.Add(it.IsActive() ? StringTable.GetString2971() : it.KindName());

            // Inactive rules show their ceiling and active ones a fixed string. A non-empty
            // Summary() appends one more marker string.
            string detail = !it.IsActive()
                ? $"{it.Ceiling()}{StringTable.GetString755()}"
                : StringTable.GetString2972();
            if (!string.IsNullOrEmpty(it.Summary()))
                detail += StringTable.GetString2973();
            item.SubItems.Add(detail);

            item.SubItems.Add($"{it.Amount():N0}");

            // The last column's layout depends on HasTierLimit(). With a tier limit it shows cost,
            // reward and penalty with labels. Without one it shows phase, score, bonus and penalty
            // joined by the same separator string.
            if (Profile.HasTierLimit())
            {
                item.SubItems.Add($"{StringTable.GetString2974()}{it.Cost()}{StringTable.GetString2975()}{it.Reward()}{StringTable.GetString2976()}{it.Penalty()}");
            }
            else
            {
                item.SubItems.Add($"{it.Phase()}{StringTable.GetString80()}{it.Score()}{StringTable.GetString80()}{it.Bonus()}{StringTable.GetString80()}{it.Penalty()}");
            }

            // Tag keeps the rule object so later handlers can get it back from the selected row.
            item.Tag = it;
            pagesList.Items.Add(item);
        }

        // status text 更新
        UpdateStatusBanners();
    }

    /// <summary>
    /// Restyles clearButton, exportButton and importButton for one of two modes. With a tier limit,
    /// exportButton is hidden and importButton stays visible. Without one, all three are visible
    /// with their own text and colours. A null Profile leaves the buttons unchanged.
    /// </summary>
    private void UpdateStatusBanners()
    {
        if (Profile == null) return;

        if (Profile.HasTierLimit())
        {
            clearButton.Text = StringTable.GetString2977();
            clearButton.BackColor = Color.FromArgb(120, 80, 40);
            exportButton.Visible = false;

            importButton.Text = StringTable.GetString2978();
            importButton.BackColor = Color.FromArgb(40, 100, 80);
            importButton.Visible = true;
        }
        else
        {
            clearButton.Text = StringTable.GetString2979();
            clearButton.BackColor = Color.FromArgb(50, 90, 120);

            exportButton.Text = StringTable.GetString2980();
            exportButton.BackColor = Color.FromArgb(90, 90, 50);
            exportButton.Visible = true;

            importButton.Text = StringTable.GetString2981();
            importButton.BackColor = Color.FromArgb(90, 50, 90);
            importButton.Visible = true;
        }
    }

    /// <summary>コントロールに添付された子コントロールを安全に破棄する</summary>
    private static void DisposeChildren(Control p)
    {
        // The children are copied into an array and removed from the parent before any is
        // disposed, so the loop walks a fixed snapshot rather than the live collection. An
        // exception from one Dispose is swallowed, so the remaining children are still disposed.
        var children = new Control[p.Controls.Count];
        p.Controls.CopyTo(children, 0);
        p.Controls.Clear();
        foreach (var c in children)
        {
            try { c.Dispose(); } catch { /* コントロール破棄失敗は無視 */ }
        }
    }

    #endregion

    #region プレビュー表示

    /// <summary>
    /// Old cards are disposed and entryItem and the details pane are reset first, so the selection
    /// never refers to a card that no longer exists. With a null Profile, only the unit label is
    /// set.
    /// </summary>
    private void RebuildPanels()
    {
        DisposeChildren(panelHost);
        entryItem = null;
        ClearDetails();

        if (Profile == null)
        {
            unitLabel.Text = StringTable.GetString2982();
            return;
        }

        int patternCount = Profile.Entries().Count;
        // Groups() may return null, which counts as zero groups. Entries() is used without a null
        // check.
        int cardCount = Profile.Groups()?.Count ?? 0;

        if (cardCount > 0)
        {
            // Group panels are added ahead of the entry cards, so they always appear first in
            // panelHost.
            foreach (var card in Profile.Groups()!)
            {
                var cardPanel = this.BuildItemPanel(card);
                panelHost.Controls.Add(cardPanel);
            }
        }

        if (patternCount > 0)
        {
            // Entries are shown by Id descending, so Ids 3, 7 and 5 appear as 7, 5, 3.
            foreach (var p in Profile.Entries().OrderByDescending(x => x.Id()).ToList())
            {
                var card = new ReportPanel();
                card.SetEntry(p);
                card.AddClicked(this.SelectPanel);
                card.AddDoubleClicked(this.ShowPanelDetails);
                card.Margin = new Padding(3);
                panelHost.Controls.Add(card);
            }
        }

        // The summary always shows the entry count. The group count is appended only when it is
        // above zero.
        string text = $"{StringTable.GetString2983()}{patternCount}{StringTable.GetString1346()}";
        if (cardCount > 0) text += $"{StringTable.GetString2984()}{cardCount}{StringTable.GetString2985()}";
        unitLabel.Text = text;
    }

    /// <summary>プレビューカードを生成する</summary>
    private Panel BuildItemPanel(Group card)
    {
        // Builds a fixed 195×75 panel with four labels at fixed positions. It is a plain Panel
        // with no click handlers, so SelectPanel's highlight loop skips it and it cannot become
        // entryItem.
        var panel = new Panel
        {
            Size = new Size(195, 75),
            BackColor = Color.FromArgb(40, 50, 70),
            Margin = new Padding(3),
            BorderStyle = BorderStyle.FixedSingle
        };

        var nameLabel = new Label
        {
            Text = StringTable.GetString2986(),
            Font = new Font(StringTable.GetString101(), 8, FontStyle.Bold),
            ForeColor = Color.Cyan,
            Location = new Point(5, 5),
            AutoSize = true
        };
        panel.Controls.Add(nameLabel);

        var charLabel = new Label
        {
            Text = card.GetDisplayText(),
            Font = new Font(StringTable.GetString101(), 8),
            ForeColor = Color.Yellow,
            Location = new Point(130, 5),
            AutoSize = true
        };
        panel.Controls.Add(charLabel);

        var descLabel = new Label
        {
            Text = card.GetKey(),
            Font = new Font(StringTable.GetString101(), 9, FontStyle.Bold),
            ForeColor = Color.White,
            Location = new Point(5, 28),
            Size = new Size(185, 20)
        };
        panel.Controls.Add(descLabel);

        var costLabel = new Label
        {
            Text = $"{StringTable.GetString2987()}{card.GetColumn()}{StringTable.GetString1346()}",
            Font = new Font(StringTable.GetString101(), 9),
            ForeColor = Color.LightGray,
            Location = new Point(5, 50),
            AutoSize = true
        };
        panel.Controls.Add(costLabel);

        return panel;
    }

    #endregion

    #region イベント

    /// <summary>
    /// Clears the highlight on every ReportPanel in panelHost before highlighting the clicked one,
    /// so at most one entry card is highlighted. It then shows that card's entry in the details
    /// pane.
    /// </summary>
    private void SelectPanel(ReportPanel card)
    {
        foreach (Control c in panelHost.Controls)
        {
            if (c is ReportPanel fc)
                fc.IsHighlighted = false;
        }
        card.IsHighlighted = true;
        entryItem = card.Entry;
        UpdateDetails();
    }

    /// <summary>
    /// Sets entryItem and shows a message dialog, but leaves the highlight and the details pane
    /// unchanged. A null Entry shows nothing.
    /// </summary>
    private void ShowPanelDetails(ReportPanel card)
    {
        entryItem = card.Entry;
        if (entryItem != null)
        {
            var sb = $"{entryItem.Name()}{StringTable.GetString72()}"
                + $"{StringTable.GetString2988()}{entryItem.Value():N0}{StringTable.GetString2989()}"
                + $"{StringTable.GetString2990()}{entryItem.Level()}{StringTable.GetString2991()}"
                + $"{StringTable.GetString2992()}{entryItem.Rate()}{StringTable.GetString755()}";
            // The link line is added only when LinkName() is non-empty and differs from one
            // specific string-table value. The count is appended only when LinkCount() is
            // positive.
            if (!string.IsNullOrEmpty(entryItem.LinkName()) && entryItem.LinkName() != StringTable.GetString1350())
            {
                sb += $"{StringTable.GetString2993()}{entryItem.LinkName()}";
                if (entryItem.LinkCount() > 0)
                    sb += $"{StringTable.GetString665()}{entryItem.LinkCount()}{StringTable.GetString2994()}";
            }
            MessageDialog.ShowMessage(sb, StringTable.GetString2995());
        }
    }

    /// <summary>
    /// A null entryItem resets the pane through ClearDetails. Otherwise the two stat captions
    /// switch on HasTierLimit(), and a null Profile counts as no tier limit.
    /// </summary>
    private void UpdateDetails()
    {
        if (entryItem == null)
        {
            ClearDetails();
            return;
        }

        fieldLabel.Text = entryItem.Name();

        bool isIdentified = Profile?.HasTierLimit() ?? false;
        string atkLabel = isIdentified ? StringTable.GetString2997() : StringTable.GetString2996();
        string defLabel = isIdentified ? StringTable.GetString2998() : StringTable.GetString2980();
        string detail = StringTable.GetString2999() + $"{entryItem.StartValue():N0}{StringTable.GetString72()}" +
                       $"{StringTable.GetString2988()}{entryItem.Value():N0}{StringTable.GetString72()}" +
                       $"{atkLabel}{StringTable.GetString235()}{entryItem.FirstStat()}{StringTable.GetString2991()}" +
                       $"{defLabel}{StringTable.GetString235()}{entryItem.SecondStat()}{StringTable.GetString2991()}" +
                       $"{StringTable.GetString2956()}{entryItem.Limit()}{StringTable.GetString2991()}" +
                       $"{StringTable.GetString2992()}{entryItem.Rate()}{StringTable.GetString755()}";
        if (!string.IsNullOrEmpty(entryItem.LinkName()) && entryItem.LinkName() != StringTable.GetString1350())
        {
            detail += $"{StringTable.GetString3000()}{entryItem.LinkName()}";
            if (entryItem.LinkCount() > 0)
                detail += $"{StringTable.GetString3001()}{entryItem.LinkCount()}{StringTable.GetString61()}";
        }
        // Undo is enabled only for entries whose FirstStat() is above zero, and it is skipped when
        // undoButton is null.
        if (undoButton != null)
            undoButton.Enabled = entryItem.FirstStat() > 0;
        valueHint.Text = detail;
        idLabel.Text = entryItem.Value().ToString();
    }

    private void ClearDetails()
    {
        fieldLabel.Text = StringTable.GetString3002();
        valueHint.Text = StringTable.GetString31();
        idLabel.Text = StringTable.GetString31();
    }

    #endregion

    #region 強化タブ

    /// <summary>
    /// With v true, the rebuild keeps the previous selection and scroll position. With v false, it
    /// starts with nothing selected, and the scroll position is not restored.
    /// </summary>
    private void RebuildList(bool v = false)
    {
        // 初回セレクション描写後に適用するスクロール位置をキャプチャ
        int capturedScrollY = v ? selectionRow.VerticalScroll.Value : 0;
        // The previous Id is captured before pageItem is cleared. It is 0 when nothing was
        // selected.
        int prevSelectedSord = pageItem?.Id() ?? 0;

        DisposeChildren(selectionRow);
        pageItem = null;
        ClearSelectionDetails();

        // With no pages, the count label gets fixed text and no cards are created.
        if (Pages.Count == 0)
        {
            countLabel.Text = StringTable.GetString2982();
            return;
        }

        foreach (var sword in Pages)
        {
            // Index 0 of the category list shows every item; any other index shows its category
            // only.
            if (categoryCombo.SelectedIndex > 0 && sword.Category != categoryCombo.SelectedItem?.ToString())
                continue;
            var card = new ItemCard();
            card.SetItem(sword);
            card.AddClicked(this.OnSessionClicked);
            card.AddDoubleClicked(this.OnSessionDoubleClicked);
            card.Margin = new Padding(3);
            selectionRow.Controls.Add(card);

            // リフレッシュ時は元の項目を再選択
            if (v && sword.Id() == prevSelectedSord)
            {
                card.IsHighlighted = true;
                pageItem = sword;
                UpdateSelectionDetails();
            }
        }

        // The count uses Pages.Count, so it includes items hidden by the category filter.
        countLabel.Text = $"{StringTable.GetString2983()}{Pages.Count}{StringTable.GetString1346()}";

        // 描写完了後にスクロール位置を復元
        if (v && capturedScrollY > 0)
            BeginInvoke(() => selectionRow.VerticalScroll.Value = capturedScrollY);
    }

    /// <summary>
    /// In multi-select mode (active), a click toggles the item's Id in selectedCounts. The amount
    /// is read from amountInput at the moment of the click: with amount 4, the first click stores
    /// Id→4 and shows badge 4, and a second click removes the Id. The totals are then recomputed.
    /// In single-select mode, only the clicked card stays highlighted.
    /// </summary>
    private void OnSessionClicked(ItemCard card)
    {
        if (active)
        {
            // マルチ選択モード: チェックをトグル
            if (card.Item == null) return;
            // Only multi-select mode returns early for a card without an item. Single-select mode
            // may set pageItem to null, which clears the details.
            int s = card.Item.Id();
            int laboAdd = (int)amountInput.Value;
            if (selectedCounts.ContainsKey(s))
            {
                selectedCounts.Remove(s);
                card.IsFlagged = false;
            }
            else
            {
                selectedCounts[s] = laboAdd;
                card.IsFlagged = true;
                card.BadgeCount = laboAdd;
            }
            UpdateTotals();
            pageItem = card.Item;
            UpdateSelectionDetails();
        }
        else
        {
            foreach (Control c in selectionRow.Controls)
            {
                if (c is ItemCard wc)
                    wc.IsHighlighted = false;
            }
            card.IsHighlighted = true;
            pageItem = card.Item;
            UpdateSelectionDetails();
        }
    }

    /// <summary>
    /// The page action runs with null sender and null arguments, and the highlight is left
    /// unchanged. Cards without an item do nothing.
    /// </summary>
    private void OnSessionDoubleClicked(ItemCard card)
    {
        pageItem = card.Item;
        if (pageItem != null)
        {
            OnPageActionClick(null, null);
        }
    }

    /// <summary>
    /// Hours of 24 or more are shown in whole days by integer division, so 50 hours shows 2. Values
    /// from 1 to 23 show hours, and 0 or less shows a fixed string.
    /// </summary>
    private void UpdateSelectionDetails()
    {
        if (pageItem == null)
        {
            ClearSelectionDetails();
            return;
        }

        summaryLabel.Text = pageItem.Title();

        string detail = $"{StringTable.GetString2999()}{pageItem.Previous():N0}{StringTable.GetString72()}" +
                       $"{StringTable.GetString3003()}{pageItem.Current():N0}{StringTable.GetString72()}" +
                       $"{StringTable.GetString3004()}{pageItem.Target():N0}";

        if (pageItem.Hours() > 0)
        {
            if (pageItem.Hours() >= 24)
                detail += $"{StringTable.GetString3005()}{pageItem.Hours() / 24}{StringTable.GetString1405()}";
            else
                detail += $"{StringTable.GetString3005()}{pageItem.Hours()}{StringTable.GetString1406()}";
        }
        else
        {
            detail += StringTable.GetString3006();
        }

        totalLabel.Text = detail;
    }

    private void ClearSelectionDetails()
    {
        summaryLabel.Text = StringTable.GetString3002();
        totalLabel.Text = StringTable.GetString31();
    }

    #endregion

    #region 交換カードタブ

    /// <summary>
    /// Keeps listings whose timestamp is at least the profile's tier. A null Profile uses 0, so any
    /// listing with a non-negative timestamp passes. Each row's Tag holds its listing.
    /// </summary>
    private void FillEventList()
    {
        selectedList.Items.Clear();
        int sordId = Profile?.Tier() ?? 0;
        var available = Listings.Where(c => c.GetTimestamp() >= sordId).ToList();

        foreach (var card in available)
        {
            var item = new ListViewItem(card.GetTitle());
            item.SubItems.Add($"{card.GetTimestamp():N0}{StringTable.GetString2953()}");
            item.SubItems.Add($"{card.GetPriority()}{StringTable.GetString755()}");
            item.SubItems.Add($"{card.GetDuration():N0}{StringTable.GetString1344()}");
            item.Tag = card;
            selectedList.Items.Add(item);
        }
    }

    #endregion
}
