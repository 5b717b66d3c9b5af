using System.Linq;
using UnityEngine;
using PetsM3;
using PetsM3.Data;
using PetsM3.UI;

/// <summary>
/// Holds the current room's items and pets as its children. The floor runs in depth from
/// minDistance (front, at maxHeight) to maxDistance (back, at minHeight).
/// </summary>
public class RoomItemManager : MonoBehaviour
{
    public static RoomItemManager instance;

    public float minDistance;
    public float maxDistance;
    public float minHeight;
    public float maxHeight;
    /// <summary>
    /// Item scale at the back (maxDistance) and at the front (minDistance) of the floor.
    /// </summary>
    public float minScale = 0.8f;
    public float maxScale = 1f;
    public int maxPets = 3;
    /// <summary>
    /// Room enough to earn every star: the biggest room's 6000 glory takes 50 of the dearest item.
    /// </summary>
    public int maxFurniture = 50;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Places the saved items of the current room where they were left.
    /// </summary>
    void Start()
    {
        if (!GameData.instance.initialized)
        {
            return;
        }
        foreach (var info in GameData.instance.GetApartmentItems(GameData.instance.GetCurrentRoom().id))
        {
            ItemData data;
            if (!Main.items.data.TryGetValue(info.id, out data))
            {
                Debug.LogWarning("Item is not found! id: " + info.id);
                continue;
            }
            RoomItem item = AddItem(data, false);
            item.uid = info.uid = Main.GetUID();
            item.guid = info.guid;
            item.mirror = info.mirror;
            item.transform.position = info.position;
            SetScale(item);
        }
    }

    /// <summary>
    /// Creates the item under this object. A new item (isNew) is put on a random spot of the floor;
    /// otherwise the caller places it. A pet gets its PetAI.
    /// </summary>
    public RoomItem AddItem(ItemData data, bool isNew)
    {
        RoomItem item = Instantiate(data.prefab, transform);
        item.data = data;
        PetAnimator anim = item.GetCom<PetAnimator>();
        if (anim)
        {
            PetAI ai = anim.GetComponent<PetAI>();
            if (!ai)
            {
                ai = anim.gameObject.AddComponent<PetAI>();
            }
            ai.item = item;
        }
        if (isNew)
        {
            RoomSettings room = FindObjectOfType<RoomSettings>();
            float x = Random.Range(room.leftCorner.position.x, room.rightCorner.position.x);
            item.transform.position = GetFloorPosition(x, Random.Range(0f, 1f));
            SetScale(item);
        }
        return item;
    }

    /// <summary>
    /// A point of the floor: depth 0 is the back (maxDistance), 1 the front (minDistance).
    /// </summary>
    public Vector3 GetFloorPosition(float x, float depth)
    {
        return new Vector3(x, Mathf.Lerp(minHeight, maxHeight, depth), Mathf.Lerp(maxDistance, minDistance, depth));
    }

    /// <summary>
    /// Items nearer the front are bigger; a mirrored item is flipped on x.
    /// </summary>
    public void SetScale(RoomItem item)
    {
        float depth = Mathf.Clamp01((item.transform.position.z - maxDistance) / (minDistance - maxDistance));
        item.scale = Mathf.Lerp(minScale, maxScale, depth);
        item.transform.localScale = new Vector3(item.mirror ? -item.scale : item.scale, item.scale, item.scale);
    }

    /// <summary>
    /// Pets in the current room with the given item id; 0 counts every pet.
    /// </summary>
    public int GetPetAmount(int petId)
    {
        return CountItems(ItemType.Pet, petId);
    }

    public bool CanAddPetToRoom()
    {
        return GetPetAmount(0) < maxPets;
    }

    public bool CanAddFurnitureToRoom()
    {
        return CountItems(ItemType.Furniture, 0) < maxFurniture;
    }

    int CountItems(ItemType type, int id)
    {
        return GameData.instance.GetApartmentItems(GameData.instance.currentRoomId)
            .Count(t => (id == 0 || t.id == id) && Main.items.data.ContainsKey(t.id) && Main.items.data[t.id].itemType == type);
    }
}
