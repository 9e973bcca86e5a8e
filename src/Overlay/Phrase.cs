/*
 * Holds a phrase's text and two flags, active and favorite, which the picker reads to draw each
 * row and flips when a star is clicked. ToString returns Text so a list control displays the text
 * itself.
 */
namespace Overlay
{
    public class Phrase
    {
        private string text;
        private bool isActive;
        private bool isFavorite;
        
        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                this.text = value;
            }
        }
        public bool IsActive
        {
            get
            {
                return this.isActive;
            }
            set
            {
                this.isActive = value;
            }
        }
        public bool IsFavorite
        {
            get
            {
                return this.isFavorite;
            }
            set
            {
                this.isFavorite = value;
            }
        }
        /// <summary>
        /// isFavorite is optional and defaults to false.
        /// </summary>
        public Phrase(string text, bool isActive, bool isFavorite = false)
        {
            this.Text = text;
            this.IsActive = isActive;
            this.IsFavorite = isFavorite;
        }
        public override string ToString()
        {
            return this.Text;
        }
    }
}
