using UnityEngine;

namespace RewardSystem
{
    /// <summary>
    /// A prize shown in a reward chest: Item names what it gives ("extralife", "unlimlife" for
    /// Count hours, a skill id part such as "MagicWand" for Count charges, or "matchelement" for the
    /// element ElementID). Prizes with a lower Drop are dealt into the chests first.
    /// </summary>
    public class ItemReward : MonoBehaviour
    {
        public string Item;

        public int Count;

        public int ElementID;

        public int Drop;
    }
}
