using App.Strings;

namespace Overlay
{
    /// <summary>
    /// One group chat of the chat window's Groups tab: id, name, description, member count, unread
    /// count, last message preview, last message time and whether the user owns it. Each setter is
    /// told apart from its namesake by its parameter type; the getters follow the same field order.
    /// </summary>
    public class Note
    {
        public int gee()
        {
            return this.id;
        }

        public void gee(int value)
        {
            this.id = value;
        }

        public string gef()
        {
            return this.name;
        }

        public void gee(string value)
        {
            this.name = value;
        }

        public void gef(string value)
        {
            this.description = value;
        }

        public int geh()
        {
            return this.memberCount;
        }

        public void gef(int value)
        {
            this.memberCount = value;
        }

        public int gei()
        {
            return this.unread;
        }

        public void geg(int value)
        {
            this.unread = value;
        }

        public string gej()
        {
            return this.preview;
        }

        public void geg(string value)
        {
            this.preview = value;
        }

        /// <summary>
        /// The time stays the text it arrived as; the list sorts groups by this text.
        /// </summary>
        public string gek()
        {
            return this.timeText;
        }

        public void geh(string value)
        {
            this.timeText = value;
        }

        public bool gel()
        {
            return this.isOwner;
        }

        public void gee(bool value)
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
