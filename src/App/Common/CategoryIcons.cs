using System.Drawing;
using System.Windows.Forms;
using App.Strings;

namespace App.Common
{
    /// <summary>
    /// Gives a window the icon of its category, found by the window's title: the item, settings
    /// and skill windows each carry their category's image.
    /// </summary>
    public static class CategoryIcons
    {
        public static void ApplyIconByTitle(Form form)
        {
            Image image = null;
            if (form.Text == StringTable.GetString103())
                image = Quavarex.Properties.Resources.Icon_item;
            else if (form.Text == StringTable.GetString1532() || form.Text == StringTable.SettingsWindowTitle() || form.Text == StringTable.nhq())
                image = Quavarex.Properties.Resources.Icon_settings;
            else if (form.Text == StringTable.jyd())
                image = Quavarex.Properties.Resources.Icon_skill;
            // Windows of no known category keep the icon they have.
            if (image == null)
                return;
            try
            {
                form.Icon = IconFactory.ToSizedIcon(image, 32);
            }
            catch { }
        }
    }
}
