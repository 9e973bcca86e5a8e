using App.Strings;

namespace Overlay
{
    /// <summary>
    /// One group chat of the chat window's Groups tab: id, name, description, member count, unread
    /// count, last message preview, last message time and whether the user owns it.
    /// </summary>
    public class Note
    {
        public int GetId()
        {
            return this.id;
        }

        public void SetId(int value)
        {
            this.id = value;
        }

        public string GetName()
        {
            return this.name;
        }

        public void SetName(string value)
        {
            this.name = value;
        }

        public void SetDescription(string value)
        {
            this.description = value;
        }

        public int GetMemberCount()
        {
            return this.memberCount;
        }

        public void SetMemberCount(int value)
        {
            this.memberCount = value;
        }

        public int GetUnreadCount()
        {
            return this.unread;
        }

        public void SetUnreadCount(int value)
        {
            this.unread = value;
        }

        public string GetPreview()
        {
            return this.preview;
        }

        public void SetPreview(string value)
        {
            this.preview = value;
        }

        /// <summary>
        /// The time stays the text it arrived as; the list sorts groups by this text.
        /// </summary>
        public string GetTimeText()
        {
            return this.timeText;
        }

        public void SetTimeText(string value)
        {
            this.timeText = value;
        }

        public bool GetIsOwner()
        {
            return this.isOwner;
        }

        public void SetIsOwner(bool value)
        {
            this.isOwner = value;
        }

        private int id;

        private string name = StringTable.GetString31();

        private string description = StringTable.GetString31();

        private int memberCount;

        private int unread;

        private string preview = StringTable.GetString31();

        private string timeText = StringTable.GetString31();

        private bool isOwner;
    }
}
