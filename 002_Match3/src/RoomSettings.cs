using UnityEngine;

/// <summary>
/// On the room's background: the floor's front corners, between which pets walk and items stand.
/// </summary>
public class RoomSettings : MonoBehaviour
{
    public Transform leftCorner;
    public Transform rightCorner;
}
