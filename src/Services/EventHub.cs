using System;
using System.Windows.Forms;
using Dialogs;

namespace Services
{
    /// <summary>Asks the user a yes/no question from the server and hands the answer on.</summary>
    public static class EventHub
    {
        public static void AskConsent(string a, string b, Action<bool> c)
        {
            c(MessageDialog.ShowConfirm(a, b) == DialogResult.Yes);
        }
    }
}
