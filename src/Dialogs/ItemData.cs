using App.Strings;

namespace Dialogs
{
    /// <summary>
    /// One item of the management window's item list (LoadItems); Previous is the unit price that
    /// the selection totals multiply by the chosen quantity.
    /// </summary>
    public class ItemData
    {
        private int id;
        private string key = StringTable.GetString31();
        private string title = StringTable.GetString31();
        private string category = StringTable.GetString31();
        private long previous;
        private long current;
        private long target;
        private int priority;
        private int order;
        private int limit;
        private int hours;

        public int Id { get => id; set => id = value; }
        public string Key { get => key; set => key = value; }
        public string Title { get => title; set => title = value; }
        public string Category { get => category; set => category = value; }
        public long Previous { get => previous; set => previous = value; }
        public long Current { get => current; set => current = value; }
        public long Target { get => target; set => target = value; }
        public int Priority { get => priority; set => priority = value; }
        public int Order { get => order; set => order = value; }
        public int Limit { get => limit; set => limit = value; }
        public int Hours { get => hours; set => hours = value; }
    }
}
