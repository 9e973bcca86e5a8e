using App.Strings;

namespace App.Common
{
    /// <summary>
    /// One entry of a profile (the management window's LoadProfile), shown as a card on its second
    /// tab.
    /// </summary>
    public class EntryRecord
    {
        private int id;
        private string key = StringTable.GetString31();
        private string title = StringTable.GetString31();
        private long previous;
        private long latest;
        private int rank;
        private int level;
        private int count;
        private int stage;
        private long score;
        private double ratio;
        private int hours;
        private string category = StringTable.GetString31();
        private int streak;
        private string note = StringTable.GetString31();

        public int Id { get => id; set => id = value; }
        public string Key { get => key; set => key = value; }
        public string Title { get => title; set => title = value; }
        public long Previous { get => previous; set => previous = value; }
        public long Latest { get => latest; set => latest = value; }
        public int Rank { get => rank; set => rank = value; }
        public int Level { get => level; set => level = value; }
        public int Count { get => count; set => count = value; }
        public int Stage { get => stage; set => stage = value; }
        public long Score { get => score; set => score = value; }
        public double Ratio { get => ratio; set => ratio = value; }
        public int Hours { get => hours; set => hours = value; }
        public string Category { get => category; set => category = value; }
        public int Streak { get => streak; set => streak = value; }
        public string Note { get => note; set => note = value; }

        // The entry card's details (LeaderboardView.Tabs.cs) read the entry by these names.
        public string Name() => Title;
        public long StartValue() => Previous;
        public long Value() => Latest;
        public int FirstStat() => Rank;
        public int SecondStat() => Count;
        public int Limit() => Stage;
        public double Rate() => Ratio;
        public string LinkName() => Category;
        public int LinkCount() => Streak;
    }
}
