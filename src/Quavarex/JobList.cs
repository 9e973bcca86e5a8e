namespace Quavarex
{
    /// <summary>A row of the job menu: its title and its index in OverlayForm.UserJobLists.</summary>
    public class JobList
    {
        public string Title;
        public int No;
    }
}
