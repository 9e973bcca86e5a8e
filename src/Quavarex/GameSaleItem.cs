namespace Quavarex
{
    /// <summary>An item on sale in the shop grid (OverlayForm.GameSaleItems).</summary>
    public class GameSaleItem : GameItem
    {
        public int order;
        public long saleNo;
        public long salePoint;
        public long salePrice;
        public int count;
        public int code;
    }
}
