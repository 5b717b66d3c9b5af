/*
 * Item asset holding a load flag, dock and item types, a shop model, sort order, icon, room prefab
 * and size rect.
 */
using PetsM3.Core;
using UnityEngine;

namespace PetsM3.Data
{
    [CreateAssetMenu()]
    public class ItemData : BelroRel.EScript
    {
        public bool enabled = true;
        public DockType dockType;
        public ItemType itemType;
        public Item model;
        public int order;
        public Sprite icon;
        public RoomItem prefab;
        public Rect size;
    }
}
