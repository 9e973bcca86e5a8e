/*
 * Holds settings for a level indicator and turns a level number into display text. Both lookups
 * use the same rule: a number from 1 to the table's last index picks a name from a fixed table,
 * and anything else becomes a prefix string followed by the number.
 */
using App.Strings;

namespace Overlay
{
    public class LevelProgress
    {
        public string Title { get; set; } = StringTable.GetString31();

        public string Subtitle { get; set; } = StringTable.GetString31();

        public string Caption { get; set; } = StringTable.GetString31();

        public string Footer { get; set; } = StringTable.GetString31();

        public int Level { get; set; } = 1;

        public int Step { get; set; } = 1;

        public int MaxLevel { get; set; } = 10;

        public int Offset { get; set; }

        public bool IsEnabled { get; set; }

        public string DescribeLevel() => Level >= 1 && Level < levelNames.Length ? levelNames[Level] : $"{StringTable.kzd()}{Level}";

        /// <summary>
        /// Index 0 is never chosen; with eleven entries, 0 or 11 takes the fallback, while 10 picks
        /// the last name.
        /// </summary>
        public static string LevelNameOf(int a) => a >= 1 && a < levelNames.Length ? levelNames[a] : $"{StringTable.kzd()}{a}";

        private static readonly string[] levelNames = [
            StringTable.kze(),
            StringTable.kzf(),
            StringTable.kzg(),
            StringTable.kzh(),
            StringTable.kzi(),
            StringTable.kzj(),
            StringTable.kzk(),
            StringTable.kzl(),
            StringTable.kzm(),
            StringTable.kzn(),
            StringTable.kzo()
        ];
    }
}
