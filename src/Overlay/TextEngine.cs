namespace Overlay
{
    /// <summary>The type of the main window's textEngine field, which nothing calls into.</summary>
    public class TextEngine
    {
    }
}
