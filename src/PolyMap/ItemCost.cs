namespace PolyMap
{
    [System.Serializable]
    public class ItemCost
    {
        public int itemID;
        public int cost;
    }
}
