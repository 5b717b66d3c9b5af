using PetsM3.Data;

/// <summary>
/// An item or pet placed in the room, a child of RoomItemManager. A pet lists its PetAnimator in
/// components; an item has a Renderer on its own object.
/// </summary>
public class RoomItem : BelroRel.EBehaviour
{
    public ItemData data;
    /// <summary>
    /// Matches the ApartmentItemInfo of this item for the session.
    /// </summary>
    public int uid;
    public string guid;
    public bool mirror;
    /// <summary>
    /// Scale for the item's depth, set by RoomItemManager.SetScale.
    /// </summary>
    public float scale = 1f;
}
