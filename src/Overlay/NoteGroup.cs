using System;
using System.Collections.Generic;
using App.Strings;

namespace Overlay
{
    public class NoteEntry
    {
        public long GetId()
        {
            return this.id;
        }

        public void SetId(long value)
        {
            this.id = value;
        }

        public string GetTitle()
        {
            return this.title;
        }

        public void SetTitle(string value)
        {
            this.title = value;
        }

        public string GetSubtitle()
        {
            return this.subtitle;
        }

        public void SetSubtitle(string value)
        {
            this.subtitle = value;
        }

        public DateTime GetCreatedAt()
        {
            return this.createdAt;
        }

        public void SetCreatedAt(DateTime value)
        {
            this.createdAt = value;
        }

        public bool GetIsPinned()
        {
            return this.isPinned;
        }

        public void SetIsPinned(bool value)
        {
            this.isPinned = value;
        }

        public int GetSortOrder()
        {
            return this.sortOrder;
        }

        public void SetSortOrder(int value)
        {
            this.sortOrder = value;
        }

        public string Body
        {
            get
            {
                return this.body;
            }
            set
            {
                this.body = value;
            }
        }

        private long id;

        private string title = StringTable.GetString31();

        private string subtitle = StringTable.GetString31();

        /// <summary>
        /// Each new entry is stamped with local time when the object is constructed.
        /// </summary>
        private DateTime createdAt = DateTime.Now;

        private bool isPinned;

        private int sortOrder;

        private string body;
    }

    public class NoteGroup
    {
        public string GetName()
        {
            return this.name;
        }

        public void SetName(string value)
        {
            this.name = value;
        }

        public string GetDescription()
        {
            return this.description;
        }

        public void SetDescription(string value)
        {
            this.description = value;
        }

        public DateTime GetModifiedAt()
        {
            return this.modifiedAt;
        }

        public void SetModifiedAt(DateTime value)
        {
            this.modifiedAt = value;
        }

        public int GetLevel()
        {
            return this.level;
        }

        public void SetLevel(int value)
        {
            this.level = value;
        }

        public List<NoteEntry> GetNotes()
        {
            return this.notes;
        }

        public void SetNotes(List<NoteEntry> value)
        {
            this.notes = value;
        }

        private string name = StringTable.GetString31();

        private string description = StringTable.GetString31();

        private DateTime modifiedAt = DateTime.Now;

        private int level;

        /// <summary>
        /// Starts as an empty list rather than null, but SetNotes can replace it with null.
        /// </summary>
        private List<NoteEntry> notes = new List<NoteEntry>();
    }
}
