/*
 * Holds an item's numeric id and title, and the title defaults to a string-table entry until it is
 * set.
 */
namespace Overlay;

public class ItemRecord
{
    private long itemId;
    
    public long ItemId
    {
        get { return itemId; }
        set { itemId = value; }
    }
    
    public string Title
    {
        get { return title; }
        set { title = value; }
    }
    
    private string title = App.Strings.StringTable.GetString31();
}
