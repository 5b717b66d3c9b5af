/*
 * Builds one RoomItemUI per apartment in GameData and keeps a RoomSettings per apartment id, then
 * switches rooms on request. When changeRoomByLoadNewScene is true, a switch stores the new
 * current room id and asks MainMenuController to load it. Otherwise each room prefab is
 * instantiated and stacked 20 units apart vertically. In that mode Update scrolls the main camera
 * to the chosen room and only then marks it current. Init depends on Main.controller, Main.items
 * and GameData.instance already being set up.
 */
using PetsM3.Core;
using PetsM3.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PetsM3.Data;

namespace PetsM3
{
    public class RoomsManager : MonoBehaviour
    {
        /// <summary>
        /// Both dictionaries are keyed by apartment id, the same id that indexes Main.items.data.
        /// </summary>
        public Dictionary<int, RoomItemUI> roomsUIs;
        public Dictionary<int, RoomSettings> rooms;
        public RoomsUI roomsUI;
        public RoomItemUI roomUIPrefab;
        public GameObject unlockHomeEffect;

        Window window;

        /// <summary>
        /// While true, Update moves the camera toward changeRoomTarget; nextRoom becomes current
        /// when the camera arrives.
        /// </summary>
        bool changeRoom;
        Vector3 changeRoomTarget;
        int nextRoom;
        float speed = 20f;
        bool changeRoomByLoadNewScene = true;

        public void Init()
        {
            rooms = new Dictionary<int, RoomSettings>();
            roomsUIs = new Dictionary<int, RoomItemUI>();
            // Replaces the prefab reference with the clone, so a second Init would copy that
            // clone.
            roomsUI = Instantiate(roomsUI);
            roomsUI.transform.SetParent(Main.controller.canvas.transform, false);
            Debug.Log(GameData.instance.apartmentsInfo.Count + "=============");
            foreach (var i in GameData.instance.apartmentsData)
            {
                // A repeated apartment id is skipped, so only its first entry gets a UI.
                if (roomsUIs.ContainsKey(i.id))
                    continue;
                RoomItemUI ui = Instantiate(roomUIPrefab);
                // The result is null when no apartmentsInfo entry has this id.
                var info = GameData.instance.apartmentsInfo.FirstOrDefault(_i => _i.id == i.id);
                ui.info = info;
                // Throws if the id has no enabled ItemData, so items must be loaded before this
                // runs.
                ui.data = Main.items.data[i.id];
                ui.transform.SetParent(Main.controller.homesPanel.container, false);
                ui.Init();
                roomsUIs.Add(i.id, ui);
                RoomData roomData = ui.data.GetCom<RoomData>();
                if (changeRoomByLoadNewScene == false)
                {
                    RoomSettings room = Instantiate(roomData.prefab);
                    // For id 2003 the index is 3, so the room sits at y = 0.86 + 3 × 20 = 60.86.
                    room.transform.position = new Vector3(0, 0.86f + GetRoomIndex(i.id) * 20f, 10);
                    rooms.Add(i.id, room);
                }
                else
                    rooms.Add(i.id, roomData.prefab);
            }
        }

        public void Show()
        {
            Main.controller.homesPanel.Show();
        }

        public void ChangeRoom(RoomItemUI ui)
        {
            if (changeRoomByLoadNewScene)
            {
                // Choosing the room that is already current does nothing.
                if (GameData.instance.currentRoomId != ui.info.id)
                {
                    GameData.instance.currentRoomId = ui.info.id;
                    MainMenuController.instance.LoadRoom();
                }
            }
            else
            {
                changeRoomTarget = rooms[ui.info.id].transform.position;
                nextRoom = ui.info.id;
                changeRoom = true;
            }
        }
        int GetRoomIndex(int id)
        {
            return id - 2000;
        }

        void Update()
        {
            if (changeRoom)
            {
                var up = changeRoomTarget.y - Camera.main.transform.position.y;
                var absUp = Mathf.Abs(up);
                if (Mathf.Abs(absUp) > 0.1f)
                {
                    // Each frame's step is speed × deltaTime × the room-id distance, capped at the
                    // remaining gap, so longer jumps move faster. For example, going from 2000 to
                    // 2003 at 60 fps moves about 20 × 0.0167 × 3 ≈ 1 unit per frame.
                    Camera.main.transform.position += Vector3.up * Mathf.Sign(up) * Mathf.Min(absUp, speed * Time.deltaTime * Mathf.Abs(GameData.instance.currentRoomId - nextRoom));
                }
                else
                {
                    // Only x is snapped to the target; y is left within 0.1 of it.
                    Camera.main.transform.position = new Vector3(changeRoomTarget.x, Camera.main.transform.position.y, Camera.main.transform.position.z);
                    changeRoom = false;
                    InitRoom(nextRoom);
                }
            }
        }

        void InitRoom(int id)
        {
            GameData.instance.currentRoomId = id;
            Debug.Log("Init room: " + id);
        }
    }
}
