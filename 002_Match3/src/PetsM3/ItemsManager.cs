/*
 * Loads every ItemData asset under a Resources path and keeps the enabled ones in a dictionary
 * keyed by model id. Dictionary.Add throws if two enabled assets share an id.
 */
using System.Collections.Generic;
using UnityEngine;
using PetsM3.Data;
using PetsM3.Core;

namespace PetsM3
{
    public class ItemsManager
    {
        public Dictionary<int, ItemData> data;

        public ItemsManager()
        {
        }

        public void Init(string path)
        {
            data = new Dictionary<int, ItemData>();
            var items = Resources.LoadAll<ItemData>(path);
            foreach (var item in items)
            {
                if (item.enabled)
                    data.Add(item.model.id, item);
            }
        }

        /// <summary>
        /// Takes 20% of the cost and rounds up to a multiple of 5. For example, cost 130 gives 26,
        /// 26/5 = 5.2, the ceiling is 6, so the result is 30.
        /// </summary>
        public static int CalcGlory(int cost)
        {
            float glory = cost * 0.2f;
            int result = Mathf.CeilToInt(glory/5);
            return result * 5;
        }
    }
}
