using UnityEngine;
using UnityEngine.UI;

namespace PetsM3.UI
{
    /// <summary>
    /// The list of homes: RoomsManager puts one RoomItemUI per room into container.
    /// </summary>
    public class HomesPanel : MonoBehaviour
    {
        public Transform container;
        public Button closeButton;

        /// <summary>
        /// Starts hidden; RoomsManager.Show opens it.
        /// </summary>
        public void Init()
        {
            closeButton.onClick.AddListener(Hide);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Refreshes every entry, since stars and opened rooms change while playing.
        /// </summary>
        public void Show()
        {
            foreach (var ui in Main.rooms.roomsUIs.Values)
            {
                ui.Init();
            }
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
