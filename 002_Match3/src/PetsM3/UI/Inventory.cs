using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using PetsM3.Data;

namespace PetsM3.UI
{
    /// <summary>
    /// The shop's "Store" tab: the bought items that stand in no room. A click puts one into the
    /// current room.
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
                entry.GetComponent<Button>().onClick.AddListener(() => PlaceItem(info, data));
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

        void PlaceItem(ApartmentItemInfo info, ItemData data)
        {
            bool isPet = data.itemType == ItemType.Pet;
            if (isPet ? !RoomItemManager.instance.CanAddPetToRoom() : !RoomItemManager.instance.CanAddFurnitureToRoom())
            {
                Window.ShowMessage(ScriptLocalization.Get("[WarningHeader]"), ScriptLocalization.Get(isPet ? "[CatsLimitInRoomMessage]" : "[ItemsLimitInRoomMessage]"));
                return;
            }
            var item = RoomItemManager.instance.AddItem(data, true);
            item.uid = info.uid = Main.GetUID();
            item.guid = info.guid;
            info.roomId = GameData.instance.currentRoomId;
            GameData.instance.UpdateApItem(item);
            GameData.instance.Save();
            GetComponentInParent<Window>().Close();
        }
    }
}
