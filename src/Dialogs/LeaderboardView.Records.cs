/*
 * Defines plain data holders nested inside LeaderboardView: EventRecord, ScriptRecord, Group,
 * GroupRecord, ItemRecord, EntryRecord, DefaultValues and FlagRecord. Each class exposes its
 * private fields through Get and Set methods that read or overwrite a single field with no checks,
 * so any value, including null strings, zero or negative numbers, is stored exactly as passed.
 * Every string field starts from StringTable.GetString31() rather than null, and GroupRecord
 * starts with its own empty ItemRecord list. The only logic lives in a few derived members:
 * EventRecord.CanTransition tests the status code, Group and EntryRecord assemble display text
 * from StringTable pieces, and GroupRecord maps its mode to a badge color.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.Common;
using App.Strings;

namespace Dialogs
{
public partial class LeaderboardView : BaseForm
{
    public partial class EventRecord
    {
        /// <summary>
        /// Starts from the StringTable.GetString31() value instead of null, like every string field
        /// in these classes, so GetTitle returns that value until SetTitle is called.
        /// </summary>
        private string title = StringTable.GetString31();

        /// <summary>
        /// Same starting value as title; the two fields are independent and neither setter touches
        /// the other.
        /// </summary>
        private string notes = StringTable.GetString31();

        /// <summary>
        /// No getter for index appears among these members; the value is stored as given, with no
        /// range check, so zero and negative indexes are kept.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetIndex(int a)
        {
            this.index = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetTitle()
        {
            return this.title;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTitle(string a)
        {
            // Null is accepted and replaces the non-null starting value, so after SetTitle(null)
            // GetTitle returns null and callers that format it must allow for that.
            this.title = a;
        }

        /// <summary>
        /// GetRank and SetRank work on the kind field. GetPriority works on ordinal, GetStage on
        /// shift, GetWeight on ratio and GetLevel on level. Keep each pair on the same field when
        /// renaming.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public int GetRank()
        {
            return this.kind;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetRank(int a)
        {
            this.kind = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public long GetTimestamp()
        {
            // Returned as stored; nothing here converts or compares it with duration, so any
            // relation between the two long values is up to the callers.
            return this.timestamp;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTimestamp(long a)
        {
            this.timestamp = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetPriority()
        {
            return this.ordinal;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetPriority(int a)
        {
            this.ordinal = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetNotes()
        {
            return this.notes;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetNotes(string a)
        {
            // Like SetTitle, this overwrites the starting value with whatever is passed, null
            // included.
            this.notes = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public long GetDuration()
        {
            return this.duration;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetDuration(long a)
        {
            this.duration = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetStatus()
        {
            // Reads the limit field, which is the value CanTransition tests; GetLimit reads the
            // separate limit2 field, so the two getters are not interchangeable.
            return this.limit;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetStatus(int a)
        {
            // Changing this value changes what CanTransition returns for every argument, because
            // that method reads the status through GetStatus on each call.
            this.limit = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetPhase()
        {
            // Phase is kept apart from the status read by GetStatus; CanTransition does not look
            // at it.
            return this.phase;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetPhase(int a)
        {
            this.phase = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetStage()
        {
            return this.shift;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetStage(int a)
        {
            this.shift = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetWeight()
        {
            return this.ratio;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetWeight(int a)
        {
            this.ratio = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetLevel()
        {
            return this.level;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetLevel(int a)
        {
            this.level = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetCost()
        {
            // Cost is stored as a plain int with no lower bound, so negative costs are kept as
            // passed.
            return this.cost;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetCost(int a)
        {
            this.cost = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetLimit()
        {
            // Independent of GetStatus despite the similar field names; CanTransition never reads
            // limit2.
            return this.limit2;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetLimit(int a)
        {
            this.limit2 = a;
        }

        /// <summary>
        /// Decides from the current status code whether the given argument is allowed: status 6
        /// allows anything, arguments 1 and 2 need status 4 or 5, and any other argument needs
        /// status 1, 2 or 3.
        /// </summary>
        public bool CanTransition(int a)
        {
            // Status 6 is tested first, so it returns true for every argument, including 1 and 2,
            // before the per-argument rules are reached.
            if (this.GetStatus() == 6)
            {
                return true;
            }

            // Arguments 1 and 2 share one rule; any other value, such as 0, 3 or a negative
            // number, falls to the else branch.
            if (a == 1 || a == 2)
            {
                // Example: status 4 or 5 with argument 2 returns true, while status 3 with
                // argument 2 returns false.
                return this.GetStatus() == 4 || this.GetStatus() == 5;
            }
            else
            {
                // Example: status 2 with argument 3 returns true, status 2 with argument 1 returns
                // false, and status 0 or 7 returns false whatever the argument.
                return this.GetStatus() == 1 || this.GetStatus() == 2 || this.GetStatus() == 3;
            }
        }

        /// <summary>
        /// Field initializers run before this empty body, so a new record already holds the
        /// StringTable.GetString31() strings and zeroed numbers.
        /// </summary>
        public EventRecord()
        {
        }
    }

    /// <summary>
    /// Holds six values with no logic beyond get and set; nothing here ties offset, size or ticks
    /// to each other, so callers keep any such rule themselves.
    /// </summary>
    public class ScriptRecord
    {
        private int code;

        private string name = StringTable.GetString31();

        private int size;

        private int offset;

        private string label = StringTable.GetString31();

        private long ticks;

        [System.Runtime.CompilerServices.SpecialName]
        public int GetCode()
        {
            return this.code;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetCode(int a)
        {
            this.code = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetName()
        {
            return this.name;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetName(string a)
        {
            // Null is stored as given and replaces the starting string value.
            this.name = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetSize()
        {
            return this.size;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetSize(int a)
        {
            // Size and offset are separate ints; neither setter checks the other, so an offset
            // past the size is accepted.
            this.size = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetOffset()
        {
            return this.offset;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetOffset(int a)
        {
            this.offset = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetLabel()
        {
            return this.label;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetLabel(string a)
        {
            this.label = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public long GetTicks()
        {
            return this.ticks;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTicks(long a)
        {
            this.ticks = a;
        }

        public ScriptRecord()
        {
        }
    }

    /// <summary>
    /// Holds a row and column position, three strings and a quantity, and turns the quantity into
    /// display text through GetDisplayText.
    /// </summary>
    public class Group
    {
        private int row;

        private string key = StringTable.GetString31();

        private string description = StringTable.GetString31();

        private int column;

        private string tag = StringTable.GetString31();

        private int quantity;

        [System.Runtime.CompilerServices.SpecialName]
        public int GetRow()
        {
            return this.row;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetRow(int a)
        {
            // Row and column are stored without bounds checks; negative values are kept.
            this.row = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetKey()
        {
            return this.key;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetKey(string a)
        {
            this.key = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetDescription()
        {
            return this.description;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetDescription(string a)
        {
            this.description = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetColumn()
        {
            return this.column;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetColumn(int a)
        {
            this.column = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetTag()
        {
            return this.tag;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTag(string a)
        {
            this.tag = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetQuantity()
        {
            return this.quantity;
        }

        /// <summary>
        /// The quantity set here is the only input to GetDisplayText, so any value at or below zero
        /// makes that method show the fallback text.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetQuantity(int a)
        {
            this.quantity = a;
        }

        /// <summary>
        /// Builds the text shown for this group from its quantity and StringTable pieces, read
        /// fresh on each call.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public string GetDisplayText()
        {
            // Zero and negative quantities both take this branch, so for example -3 and 0 give the
            // same fallback text from StringTable.LoadString3483().
            if (this.GetQuantity() <= 0)
            {
                return StringTable.LoadString3483();
            }

            // Example: a quantity of 5 gives "5" immediately followed by the
            // StringTable.QuantitySuffix() text, with no separator added here.
            return $"{this.GetQuantity()}{StringTable.QuantitySuffix()}";
        }

        public Group()
        {
        }
    }

    /// <summary>
    /// Holds identifying values, a range from start to end, flags, an active switch and a list of
    /// ItemRecord entries, and maps its mode to a badge color.
    /// </summary>
    public class GroupRecord
    {
        private int id;

        private string name = StringTable.GetString31();

        private int size;

        private string code = StringTable.GetString31();

        private int mode;

        /// <summary>
        /// Each GroupRecord gets its own empty list at construction, so GetItems returns a usable
        /// list before SetItems is ever called.
        /// </summary>
        private List<ItemRecord> items = new List<ItemRecord>();

        /// <summary>
        /// Total is a separate long; nothing here sums the items into it, so it only changes
        /// through SetTotal.
        /// </summary>
        private long total;

        private int start;

        private int end;

        private string text = StringTable.GetString31();

        private int flags;

        private bool isActive;

        [System.Runtime.CompilerServices.SpecialName]
        public int GetId()
        {
            return this.id;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetId(int a)
        {
            this.id = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetName()
        {
            return this.name;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetName(string a)
        {
            this.name = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetSize()
        {
            return this.size;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetSize(int a)
        {
            this.size = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetCode()
        {
            return this.code;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetCode(string a)
        {
            this.code = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetMode()
        {
            return this.mode;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetMode(int a)
        {
            this.mode = a;
        }

        /// <summary>
        /// Returns the list itself, not a copy, so adding to or removing from the result changes
        /// this record's items directly.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public List<ItemRecord> GetItems()
        {
            return this.items;
        }

        /// <summary>
        /// Replaces the stored reference; the passed list is then shared with the caller, and
        /// passing null makes later GetItems calls return null.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetItems(List<ItemRecord> a)
        {
            this.items = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public long GetTotal()
        {
            return this.total;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTotal(long a)
        {
            this.total = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetStart()
        {
            return this.start;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetStart(int a)
        {
            // Start and end are stored independently; a start greater than end is accepted.
            this.start = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetEnd()
        {
            return this.end;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetEnd(int a)
        {
            this.end = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetText()
        {
            return this.text;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetText(string a)
        {
            this.text = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetFlags()
        {
            return this.flags;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetFlags(int a)
        {
            // Flags is a plain int here; no bits are read or combined in these methods.
            this.flags = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetIsActive()
        {
            return this.isActive;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetIsActive(bool a)
        {
            this.isActive = a;
        }

        /// <summary>
        /// Chooses the badge color from the mode on each call, so changing the mode through SetMode
        /// changes the color without other updates.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public Color GetBadgeColor()
        {
            switch (this.GetMode())
            {
                // Mode 0, the default of a new record, gives light green.
                case 0:
                    return Color.LightGreen;
                case 1:
                    return Color.Yellow;
                case 2:
                    return Color.OrangeRed;
                // Any mode other than 0, 1 or 2, for example -1 or 3, falls back to white instead
                // of failing.
                default:
                    return Color.White;
            }
        }

        public GroupRecord()
        {
        }
    }

    /// <summary>
    /// Plain item entry kept in a GroupRecord list, with an id, two strings, a rank, a count and a
    /// done switch and no derived members.
    /// </summary>
    public class ItemRecord
    {
        private int id;

        private string title = StringTable.GetString31();

        private string label = StringTable.GetString31();

        private int rank;

        private int count;

        private bool done;

        [System.Runtime.CompilerServices.SpecialName]
        public string GetTitle()
        {
            return this.title;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTitle(string a)
        {
            this.title = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetId()
        {
            return this.id;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetId(int a)
        {
            this.id = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetLabel()
        {
            return this.label;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetLabel(string a)
        {
            this.label = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetRank()
        {
            return this.rank;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetRank(int a)
        {
            // Rank is stored as given; nothing here keeps ranks unique or ordered among the items
            // of a group.
            this.rank = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetCount()
        {
            return this.count;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetCount(int a)
        {
            // Count has no lower bound; negative counts are kept.
            this.count = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetDone()
        {
            return this.done;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetDone(bool a)
        {
            this.done = a;
        }

        public ItemRecord()
        {
        }
    }

    /// <summary>
    /// Holds caption, summary, prefix, suffix and owner strings with numeric and lock or visibility
    /// values, and builds two texts from them: Describe for the record itself and BuildSummary for
    /// its lock and visibility state.
    /// </summary>
    public class EntryRecord
    {
        private int number;

        private string caption = StringTable.GetString31();

        private string summary = StringTable.GetString31();

        private int entryLevel;

        private string prefix = StringTable.GetString31();

        private string suffix = StringTable.GetString31();

        private int depth;

        /// <summary>
        /// Read together with isVisible by BuildSummary; a locked record never gets the hidden
        /// note.
        /// </summary>
        private bool isLocked;

        private string owner = StringTable.GetString31();

        private bool isVisible;

        [System.Runtime.CompilerServices.SpecialName]
        public int GetNumber()
        {
            return this.number;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetNumber(int a)
        {
            this.number = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetCaption()
        {
            return this.caption;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetCaption(string a)
        {
            this.caption = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetSummary()
        {
            return this.summary;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetSummary(string a)
        {
            this.summary = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetEntryLevel()
        {
            return this.entryLevel;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetEntryLevel(int a)
        {
            this.entryLevel = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetPrefix()
        {
            return this.prefix;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetPrefix(string a)
        {
            this.prefix = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetSuffix()
        {
            return this.suffix;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetSuffix(string a)
        {
            this.suffix = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetDepth()
        {
            return this.depth;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetDepth(int a)
        {
            this.depth = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetIsLocked()
        {
            return this.isLocked;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetIsLocked(bool a)
        {
            this.isLocked = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetOwner()
        {
            return this.owner;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetOwner(string a)
        {
            this.owner = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetIsVisible()
        {
            return this.isVisible;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetIsVisible(bool a)
        {
            this.isVisible = a;
        }

        /// <summary>
        /// Joins caption, summary and prefix in that order with the StringTable.CaptionSeparator()
        /// and StringTable.SummarySeparator() texts between them; a null string field simply adds
        /// nothing at its place.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public string Describe()
        {
            return $"{this.GetCaption()}{StringTable.CaptionSeparator()}{this.GetSummary()}{StringTable.SummarySeparator()}{this.GetPrefix()}";
        }

        /// <summary>
        /// Routes every ToString call, and so string interpolation of this record, through
        /// Describe.
        /// </summary>
        public override string ToString()
        {
            return this.Describe();
        }

        /// <summary>
        /// Builds a status text from the lock and visibility values, using a StringTable fallback
        /// when neither applies.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public string BuildSummary()
        {
            List<string> parts = new List<string>();
            // A locked record adds the LoadString3484 text followed directly by the owner, so an
            // owner still at its starting value leaves only the StringTable text and that value.
            if (this.GetIsLocked())
            {
                parts.Add(StringTable.LoadString3484() + this.GetOwner());
            }

            // The not-locked condition makes this branch and the locked one exclusive, so at most
            // one part is ever added.
            if (!this.GetIsVisible() && !this.GetIsLocked())
            {
                parts.Add(StringTable.LoadString3485());
            }

            // Visible and unlocked is the only case that reaches here, returning the
            // LoadString3486 text.
            if (parts.Count <= 0)
            {
                return StringTable.LoadString3486();
            }

            // Since parts holds a single entry at this point, the GetString218 separator never
            // appears in the result; it would only matter if more parts were added.
            return string.Join(StringTable.GetString218(), parts);
        }

        public EntryRecord()
        {
        }
    }

    /// <summary>
    /// Holds an enabled switch, title and subtitle strings, an order and a long stamp, with no
    /// logic beyond get and set.
    /// </summary>
    public class DefaultValues
    {
        private bool enabled;

        private string title = StringTable.GetString31();

        private string subtitle = StringTable.GetString31();

        private int order;

        private long stamp;

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetEnabled()
        {
            return this.enabled;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetEnabled(bool a)
        {
            // A new instance starts disabled, since the bool field defaults to false until
            // SetEnabled(true) is called.
            this.enabled = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetTitle()
        {
            return this.title;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTitle(string a)
        {
            this.title = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetSubtitle()
        {
            return this.subtitle;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetSubtitle(string a)
        {
            this.subtitle = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetOrder()
        {
            return this.order;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetOrder(int a)
        {
            // Order is stored as given; nothing here sorts instances or checks for duplicate
            // orders.
            this.order = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public long GetStamp()
        {
            return this.stamp;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetStamp(long a)
        {
            this.stamp = a;
        }

        public DefaultValues()
        {
        }
    }

    /// <summary>
    /// Holds selection and pinning switches with two ints; both switches start false and both ints
    /// start at zero.
    /// </summary>
    public class FlagRecord
    {
        private bool isSelected;

        private int position;

        private bool isPinned;

        private int offset;

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetIsSelected()
        {
            return this.isSelected;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetIsSelected(bool a)
        {
            // Selection and pinning are independent; setting one does not clear the other.
            this.isSelected = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetPosition()
        {
            return this.position;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetPosition(int a)
        {
            // Position and offset are separate values with no checks, so negative numbers are
            // kept.
            this.position = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetIsPinned()
        {
            return this.isPinned;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetIsPinned(bool a)
        {
            this.isPinned = a;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetOffset()
        {
            return this.offset;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetOffset(int a)
        {
            this.offset = a;
        }

        public FlagRecord()
        {
        }
    }
}
}
