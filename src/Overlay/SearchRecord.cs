/*
 * Holds one int and three strings, each behind a pair of Get and Set methods that store and return
 * values without any checks.
 */
using System.Windows.Forms;
using App.Strings;

namespace Overlay
{
    public class SearchRecord
    {
        /// <summary>
        /// Returned by GetPosition and replaced by SetPosition, and it starts at zero.
        /// </summary>
        private int m_nLastSearchType;

        public int GetPosition()
        {
            return m_nLastSearchType;
        }

        public void SetPosition(int value)
        {
            m_nLastSearchType = value;
        }

        public string GetTitle()
        {
            return m_strLastQuery;
        }

        public void SetTitle(string value)
        {
            m_strLastQuery = value;
        }

        public string GetDescription()
        {
            return m_strLastWindow;
        }

        public void SetDescription(string value)
        {
            m_strLastWindow = value;
        }

        public string GetNotes()
        {
            return m_strLastUser;
        }

        public void SetNotes(string value)
        {
            m_strLastUser = value;
        }

        /// <summary>
        /// All three strings start from the same StringTable entry. GetTitle/SetTitle use
        /// m_strLastQuery, GetDescription/SetDescription use m_strLastWindow, and GetNotes/SetNotes
        /// use m_strLastUser.
        /// </summary>
        private string m_strLastQuery = StringTable.GetString31();
        private string m_strLastWindow = StringTable.GetString31();
        private string m_strLastUser = StringTable.GetString31();
    }
}
