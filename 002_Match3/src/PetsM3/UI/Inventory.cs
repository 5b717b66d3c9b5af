using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PetsM3.Data;

namespace PetsM3.UI
{
    /// <summary>
    /// The shop's "Store" tab: lists the bought items that stand in no room.
    /// </summary>
    public class Inventory : MonoBehaviour
    {
        public static Inventory instance;

        public Transform container;
        /// <summary>
        /// One entry: a Button with the item's icon as its Image.
        /// </summary>
        public GameObject itemPrefab;

        List<GameObject> entries = new List<GameObject>();

        public void Init()
        {
            instance = this;
        }

        /// <summary>
        /// Returns the number of items shown.
        /// </summary>
        public int Show()
        {
            Hide();
            foreach (var info in GameData.instance.GetInventoryItems())
            {
                ItemData data;
                if (!Main.items.data.TryGetValue(info.id, out data))
                {
                    continue;
                }
                var entry = Instantiate(itemPrefab);
                entry.name = data.model.name;
                entry.transform.SetParent(container, false);
                entry.GetComponent<Image>().sprite = data.icon;
                entries.Add(entry);
            }
            return entries.Count;
        }

        public void Hide()
        {
            foreach (var entry in entries)
            {
                Destroy(entry);
            }
            entries.Clear();
        }
    }
}
