/*
 * Asset tying a room model to its scene name, RoomSettings prefab and details prefab.
 */
using PetsM3.Core;
using UnityEngine;

namespace PetsM3.Data
{
    [CreateAssetMenu()]
    public class RoomData : ScriptableObject
    {
        public Room model;
        public string scene;
        public RoomSettings prefab;
        public GameObject roomDetailsPrefab;
    }
}
