using System.Windows.Forms;

namespace App.Common
{
    /// <summary>
    /// Base of the program's windows. Subclasses lay their controls out in the content area,
    /// which is the form's own client area.
    /// </summary>
    public class BaseForm : Form
    {
        /// <summary>The control whose client area holds the window's content.</summary>
        public Control ContentPanel => this;
    }
}
