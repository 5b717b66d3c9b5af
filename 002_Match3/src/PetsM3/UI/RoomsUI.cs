using UnityEngine;

namespace PetsM3.UI
{
    /// <summary>
    /// The rooms' overlay that RoomsManager puts on the canvas; it holds only what its prefab shows.
    /// </summary>
    public class RoomsUI : MonoBehaviour
    {
    }
}
