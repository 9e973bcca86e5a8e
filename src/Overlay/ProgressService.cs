using System.Collections.Generic;
using App.Strings;

namespace Overlay
{
    /// <summary>Tells the server, every 30 seconds, which map the player is on.</summary>
    public static class ProgressService
    {
        public static void Report(string a, long b)
        {
            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(new Dictionary<string, string>
            {
                { StringTable.GetString426(), StringTable.ProgressReportType() },
                { StringTable.ProgressMapKey(), a },
                { StringTable.GetString428(), b.ToString() }
            }));
        }
    }
}
