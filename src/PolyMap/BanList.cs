using System.Collections.Generic;

namespace PolyMap
{
    [System.Serializable]
    public class BanList
    {
        public string name;
        public List<int> bannedItemIDs;
    }
}
