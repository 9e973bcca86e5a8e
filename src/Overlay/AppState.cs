using System.Collections.Generic;
using App.Strings;

namespace Overlay
{
    /// <summary>
    /// A command waiting to be sent once loading has finished: its type, argument and option.
    /// ExecuteCommand sends it and clears it, so it runs once.
    /// </summary>
    public static class AppState
    {
        public static string PendingCommand;
        public static string PendingArgument;
        public static string PendingOption;

        public static void ExecuteCommand(string a, string b, string c)
        {
            PendingCommand = null;
            PendingArgument = null;
            PendingOption = null;
            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(new Dictionary<string, string>
            {
                { StringTable.GetString426(), a },
                { StringTable.GetString428(), b },
                { StringTable.CommandOptionKey(), c }
            }));
        }
    }
}
