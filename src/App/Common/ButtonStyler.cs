using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace App.Common
{
    /// <summary>
    /// Marks a button as held while the work it started runs (a mini-game's start button): the
    /// button keeps a darkened colour, and ButtonEffects leaves a marked button alone.
    /// </summary>
    public static class ButtonStyler
    {
        private static readonly ConditionalWeakTable<Button, object> marked = new ConditionalWeakTable<Button, object>();

        public static bool IsMarked(Button btn)
        {
            return marked.TryGetValue(btn, out _);
        }

        public static void MarkButton(Button btn)
        {
            if (IsMarked(btn))
                return;
            // The colour before marking is kept so that UnmarkButton can restore it.
            marked.Add(btn, btn.BackColor);
            btn.BackColor = ControlPaint.Dark(btn.BackColor, 0.1f);
        }

        public static void UnmarkButton(Button btn)
        {
            if (!marked.TryGetValue(btn, out object color))
                return;
            marked.Remove(btn);
            btn.BackColor = (Color) color;
        }
    }
}
