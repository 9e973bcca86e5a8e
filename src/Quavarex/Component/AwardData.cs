/*
 * A plain settable data holder. The string properties start from StringTable.GetString31(), Max
 * and Tier start at 1, and the other numbers and flags start at zero or false.
 */
using App.Strings;

namespace Quavarex.Component;

public class AwardData
{
    public string Id { get; set; } = StringTable.GetString31();

    public string Img { get; set; } = StringTable.GetString31();

    public string Title { get; set; } = StringTable.GetString31();

    public string Description { get; set; } = StringTable.GetString31();

    public int Hit { get; set; }

    public int Max { get; set; } = 1;

    public bool ShowProgress { get; set; }

    public int Order { get; set; }

    public bool Hidden { get; set; }

    public string GroupId { get; set; } = StringTable.GetString31();

    public int Tier { get; set; } = 1;

    public int NextMax { get; set; }

    public string NextTitle { get; set; } = StringTable.GetString31();
}
