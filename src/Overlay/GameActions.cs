using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using App.Strings;

namespace Overlay
{
    /// <summary>
    /// The requests the windows send to the server. Each method sends one JSON line: the request
    /// type under the type key (GetString426) and its values, as text, under the keys below.
    /// Keys: ActionItemKey a numeric id (item, user, group, note, message, sale), ActionSlotKey
    /// a slot number, ActionIndexKey a second number (target slot, page, choice), ActionCountKey
    /// a count or amount, ActionNameKey a textual id (deck, thread, option, caption),
    /// GetString428 a text value, lvv a true/false answer, GetString435/436 a map column and row.
    /// </summary>
    public static class GameActions
    {
        /// <summary>The id of the leaderboard profile whose window is open (0 when none).</summary>
        private static int priority;

        private static void Send(string type, params (string Key, string Value)[] fields)
        {
            Dictionary<string, string> message = new Dictionary<string, string> { { StringTable.GetString426(), type } };
            foreach ((string key, string value) in fields)
            {
                message[key] = value;
            }
            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(message));
        }

        private static (string, string) Item(long a) => (StringTable.ActionItemKey(), a.ToString());
        private static (string, string) Slot(int a) => (StringTable.ActionSlotKey(), a.ToString());
        private static (string, string) Index(int a) => (StringTable.ActionIndexKey(), a.ToString());
        private static (string, string) Count(long a) => (StringTable.ActionCountKey(), a.ToString());
        private static (string, string) Name(string a) => (StringTable.ActionNameKey(), a);
        private static (string, string) Text(string a) => (StringTable.GetString428(), a);
        private static (string, string) Flag(bool a) => (StringTable.lvv(), a.ToString().ToLower());
        private static (string, string) Column(int a) => (StringTable.GetString435(), a.ToString());
        private static (string, string) Row(int a) => (StringTable.GetString436(), a.ToString());

        // Award detail window: actions on the player it shows.
        public static void AddFriend(int a) => Send(StringTable.AddFriendType(), Item(a));

        public static void OpenPrivateChat(int a) => Send(StringTable.OpenPrivateChatType(), Item(a));

        public static void InviteToGame(int a) => Send(StringTable.InviteToGameType(), Item(a));

        public static void ShowProfile(int a) => Send(StringTable.ShowProfileType(), Item(a));

        /// <summary>The award order (and hidden flags) as one JSON array.</summary>
        public static void SaveAwardOrder(List<Dictionary<string, object>> a) => Send(StringTable.SaveAwardOrderType(), Text(JsonSerializer.Serialize(a)));

        public static void SubmitComment(int a, string b) => Send(StringTable.SubmitCommentType(), Item(a), Text(b));

        public static void StartReveal() => Send(StringTable.StartRevealType());

        /// <summary>Opens the common job: the job-game request JobMenuForm sends for works 4 to 6.</summary>
        public static void OpenCommonJob() => Send(StringTable.GetString1186(), (StringTable.GetString2017(), StringTable.CommonJobGame()));

        /// <summary>Moves <paramref name="c"/> of the stack in slot <paramref name="a"/> onto slot <paramref name="b"/>.</summary>
        public static void MergeItems(int a, int b, int c) => Send(StringTable.MergeItemsType(), Item(a), Slot(b), Count(c));

        // Phrase picker.
        public static void SetFavorite(string a, bool b) => Send(StringTable.SetFavoriteType(), Text(a), Flag(b));

        public static void DeletePhrase(string a) => Send(StringTable.DeletePhraseType(), Text(a));

        public static void SendText(string a) => Send(StringTable.SendTextType(), Text(a));

        // Slot assign window: the amount offered and its confirmation.
        public static void SetAmount(string a) => Send(StringTable.SetAmountType(), Text(a));

        public static void SetAmountConfirmed(bool a) => Send(StringTable.SetAmountConfirmedType(), Flag(a));

        public static void SetSlotName(string a, int b) => Send(StringTable.SetSlotNameType(), Text(a), Slot(b));

        // Shop.
        public static void BuyItem(int a, string b, int c, int d) => Send(StringTable.BuyItemType(), Item(a), Name(b), (StringTable.ActionPriceKey(), c.ToString()), Count(d));

        public static void PlaceItemForSale(int a, long b) => Send(StringTable.PlaceItemForSaleType(), Slot(a), Item(b));

        /// <summary>Puts item <paramref name="b"/> (-1: none) into slot <paramref name="a"/> of the event window with an amount.</summary>
        public static void SetItemAmount(int a, long b, long c) => Send(StringTable.SetItemAmountType(), Slot(a), Item(b), Count(c));

        /// <summary>A right click on the selected object.</summary>
        public static void HandleObjectClick(long a) => Send(StringTable.ObjectClickType(), Item(a));

        public static void ApplyLayout() => Send(StringTable.ApplyLayoutType());

        // Leaderboard window: Reset and SetPriority keep the open profile for the requests that
        // don't name it.
        public static void Reset() => priority = 0;

        public static void SetPriority(int a) => priority = a;

        public static void RequestRefresh() => Send(StringTable.LeaderboardRefreshType(), (StringTable.GetString1520(), priority.ToString()));

        public static void RequestToolState(int a) => Send(StringTable.LeaderboardToolStateType(), (StringTable.GetString1520(), a.ToString()));

        /// <summary>Every (skillId, quantity) pair as one JSON array of objects named like the tuple's fields.</summary>
        public static void RequestSellBulk(int a, List<(int skillId, int quantity)> b)
        {
            string items = JsonSerializer.Serialize(b.Select(x => new Dictionary<string, int> { { nameof(x.skillId), x.skillId }, { nameof(x.quantity), x.quantity } }).ToList());
            Send(StringTable.LeaderboardSellType(), (StringTable.GetString1520(), a.ToString()), Text(items));
        }

        public static void SaveOption(string a, bool b) => Send(StringTable.SaveOptionType(), Name(a), Flag(b));

        /// <summary>Clears (or sets) the ready flag of the filter window before its slots change.</summary>
        public static void SetReady(bool a) => Send(StringTable.ReadyFlagType(), Flag(a));

        /// <summary>A page of <paramref name="c"/> messages of a private conversation.</summary>
        public static void RequestThreadPage(string a, int b, int c) => Send(StringTable.ThreadPageType(), Name(a), Index(b), Count(c));

        /// <summary>Saves the text of a note; an empty marker deletes it.</summary>
        public static void SaveNote(int a, string b) => Send(StringTable.SaveNoteType(), Item(a), Text(b));

        /// <summary>Runs an item of the item board with its argument.</summary>
        public static void RunBoardItem(string a, string b) => Send(StringTable.RunBoardItemType(), Name(a), Text(b));

        /// <summary>Walks to a cell picked on the map window.</summary>
        public static void MoveToMapTile(int a, int b) => Send(StringTable.MapMoveType(), Column(a), Row(b));

        /// <summary>The number entry window's confirm button.</summary>
        public static void ConfirmNumber() => Send(StringTable.NumberConfirmType());

        /// <summary>The answer to a server's confirm question, sent either way.</summary>
        public static void AnswerConfirm(string a, int b, int c, bool d) => Send(StringTable.ConfirmAnswerType(), Name(a), Item(b), Index(c), Flag(d));

        /// <summary>Adds inventory item <paramref name="b"/> to deck <paramref name="a"/> at slot <paramref name="c"/>.</summary>
        public static void AddToDeck(string a, int b, int c) => Send(StringTable.DeckAddType(), Name(a), Item(b), Slot(c));

        /// <summary>Selects a cell on the map window.</summary>
        public static void SelectMapTile(int a, int b) => Send(StringTable.MapSelectType(), Column(a), Row(b));

        /// <summary>The pet's care mode: false sleep, true cleaning.</summary>
        public static void SetPetCare(bool a) => Send(StringTable.PetCareType(), Flag(a));

        /// <summary>Applies a choice of the browser window (when no rank is shown).</summary>
        public static void ApplyBrowserChoice(int a) => Send(StringTable.BrowserChoiceType(), Index(a));

        /// <summary>Saves the part orders and colours (JSON) of an item.</summary>
        public static void SaveLoadout(int a, string b) => Send(StringTable.SaveLoadoutType(), Item(a), Text(b));

        /// <summary>Sends a private message.</summary>
        public static void SendThreadMessage(string a, string b) => Send(StringTable.ThreadSendType(), Name(a), Text(b));

        /// <summary>Deletes one private message.</summary>
        public static void DeleteMessage(long a) => Send(StringTable.MessageDeleteType(), Item(a));

        /// <summary>Takes inventory item <paramref name="b"/> out of deck <paramref name="a"/> onto slot <paramref name="c"/>.</summary>
        public static void RemoveFromDeck(string a, int b, int c) => Send(StringTable.DeckRemoveType(), Name(a), Item(b), Slot(c));

        /// <summary>Applies a choice of the browser window (when a rank is shown).</summary>
        public static void ApplyBrowserRankChoice(int a) => Send(StringTable.BrowserRankChoiceType(), Index(a));

        /// <summary>Sends an image (Base64 JPEG) in a private conversation.</summary>
        public static void SendThreadImage(string a, string b) => Send(StringTable.ThreadImageType(), Name(a), Text(b));

        /// <summary>Moves item <paramref name="b"/> to slot <paramref name="c"/> within deck <paramref name="a"/>.</summary>
        public static void MoveInDeck(string a, int b, int c) => Send(StringTable.DeckMoveType(), Name(a), Item(b), Slot(c));

        /// <summary>Puts item <paramref name="b"/> (-1: none) into slot <paramref name="a"/> of the filter window.</summary>
        public static void SetFilterSlot(int a, int b) => Send(StringTable.FilterSlotType(), Slot(a), Item(b));

        /// <summary>Renames a group.</summary>
        public static void RenameGroup(int a, string b) => Send(StringTable.GroupRenameType(), Item(a), Text(b));

        /// <summary>Puts item <paramref name="b"/> (-1: none) into slot <paramref name="a"/> of the stats window.</summary>
        public static void SetStatsSlot(int a, int b) => Send(StringTable.StatsSlotType(), Slot(a), Item(b));

        /// <summary>Chooses an avatar.</summary>
        public static void SelectAvatar(int a) => Send(StringTable.AvatarSelectType(), Item(a));

        /// <summary>Puts item <paramref name="b"/> (-1: none) into slot <paramref name="a"/> of the party, guild, ranking or pet window.</summary>
        public static void SetGameSlot(int a, int b) => Send(StringTable.GameSlotType(), Slot(a), Item(b));

        /// <summary>Asks for the player's job list.</summary>
        public static void RequestJobList() => Send(StringTable.JobListRequestType());

        /// <summary>Runs a shortcut by its key.</summary>
        public static void RunShortcut(string a) => Send(StringTable.ShortcutType(), Name(a));

        /// <summary>The number typed into the number entry window.</summary>
        public static void SubmitNumber(int a) => Send(StringTable.NumberEntryType(), Count(a));

        /// <summary>Sends a text to a group.</summary>
        public static void SendGroupMessage(int a, string b) => Send(StringTable.GroupSendType(), Item(a), Text(b));

        /// <summary>A page of <paramref name="c"/> messages of a group.</summary>
        public static void RequestGroupPage(int a, int b, int c) => Send(StringTable.GroupPageType(), Item(a), Index(b), Count(c));

        /// <summary>Sends an image (Base64 JPEG) to a group.</summary>
        public static void SendGroupImage(int a, string b) => Send(StringTable.GroupImageType(), Item(a), Text(b));

        // SetSlotIndex, ResetSlotLevel, SetSlotLevel, SetSlotSubIndex: the slot picker's answers.
        /// <summary>Uses the item in an inventory slot (double click).</summary>
        public static void UseSlot(int a) => Send(StringTable.SlotUseType(), Slot(a));

        public static void SetSlotIndex(int a, int b) => Send(StringTable.SlotIndexType(), Slot(a), Index(b));

        public static void ResetSlotLevel(int a) => Send(StringTable.SlotLevelResetType(), Slot(a));

        public static void SetSlotLevel(int a, int b) => Send(StringTable.SlotLevelType(), Slot(a), Index(b));

        /// <summary>Chooses the item (-1: none) of the loadout window.</summary>
        public static void SetLoadoutItem(int a) => Send(StringTable.LoadoutItemType(), Item(a));

        public static void SetSlotSubIndex(int a, int b) => Send(StringTable.SlotSubIndexType(), Slot(a), Index(b));

        /// <summary>Puts item <paramref name="b"/> (-1: none) into slot <paramref name="a"/> of the trade window.</summary>
        public static void SetTradeSlot(int a, int b) => Send(StringTable.TradeSlotType(), Slot(a), Item(b));

        /// <summary>Asks for the entries of the phrase picker (the friend list); the server answers with its phrases message.</summary>
        public static void RequestPhraseList() => Send(StringTable.ProfileDataRequestType());

        /// <summary>Deletes a private conversation.</summary>
        public static void DeleteThread(string a) => Send(StringTable.ThreadDeleteType(), Name(a));

        /// <summary>Asks for the list of private conversations.</summary>
        public static void RequestThreadList() => Send(StringTable.ThreadListType());

        /// <summary>Creates a group.</summary>
        public static void CreateGroup(string a) => Send(StringTable.GroupCreateType(), Text(a));

        // Pet window slots.
        /// <summary>Puts inventory item <paramref name="a"/> into pet slot <paramref name="b"/>.</summary>
        public static void AddToPetSlot(int a, int b) => Send(StringTable.PetSlotAddType(), Item(a), Slot(b));

        /// <summary>Takes the item of pet slot <paramref name="a"/> back to inventory slot <paramref name="b"/>.</summary>
        public static void RemoveFromPetSlot(int a, int b) => Send(StringTable.PetSlotRemoveType(), Item(a), Slot(b));

        /// <summary>Moves an item from pet slot <paramref name="a"/> to pet slot <paramref name="b"/>.</summary>
        public static void MoveBetweenPetSlots(int a, int b) => Send(StringTable.PetSlotMoveType(), Item(a), Slot(b));

        /// <summary>Asks for the list of groups.</summary>
        public static void RequestGroupList() => Send(StringTable.GroupListType());

        /// <summary>Wears the item of pet slot <paramref name="a"/> (its file number <paramref name="b"/>).</summary>
        public static void WearPetItem(int a, int b) => Send(StringTable.PetWearType(), Slot(a), Index(b));

        /// <summary>Asks for the pet's state.</summary>
        public static void RequestPetState() => Send(StringTable.PetStateType());

        /// <summary>Uses the item of pet slot <paramref name="a"/>.</summary>
        public static void UsePetItem(int a) => Send(StringTable.PetUseType(), Slot(a));

        /// <summary>Takes off the item of pet slot <paramref name="a"/>.</summary>
        public static void TakeOffPetItem(int a) => Send(StringTable.PetUnwearType(), Slot(a));

        // Groups.
        public static void ClearGroup(int a) => Send(StringTable.GroupClearType(), Item(a));

        public static void DeleteGroup(int a) => Send(StringTable.GroupDeleteType(), Item(a));

        /// <summary>Opens a group; the answer is its member list.</summary>
        public static void OpenGroup(int a) => Send(StringTable.GroupOpenType(), Item(a));

        /// <summary>Confirms the exit the server asked about.</summary>
        public static void ConfirmExit(int a) => Send(StringTable.ConfirmExitType(), Index(a));
    }
}
