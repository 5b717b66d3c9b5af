/*
 * Holds a dock's owning RoomItem, its dock type and its 2D collider area.
 */
using UnityEngine;

public class DockBehaviour : MonoBehaviour
{
    public RoomItem parent;
    public PetsM3.DockType dockType;
    public Collider2D area;
}
