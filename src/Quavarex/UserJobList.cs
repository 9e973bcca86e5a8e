namespace Quavarex
{
    /// <summary>One of the player's jobs as the server lists it (OverlayForm.UserJobLists).</summary>
    public class UserJobList
    {
        public int WorkId;
        public int Exp;
        public int ExpMax;
        public int Level;
    }
}
