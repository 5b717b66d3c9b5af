/*
 * Waits for game data to initialize, then shows the current apartment's icon as the background,
 * adds its optional detail prefab, and moves the room's corner markers to the background's bottom
 * edge.
 */
using UnityEngine;
using System.Collections;
using PetsM3.Data;
using PetsM3.UI;

public class NewRoomController : MonoBehaviour{

	public SpriteRenderer background;
	// Use this for initialization
	void Awake(){
		StartCoroutine (Init ());
	}

	IEnumerator Init(){
		// Checked once per frame until game data is ready.
		while (GameData.instance == null || !GameData.instance.initialized) {
			yield return null;
		}
		ApartmentInfo info = GameData.instance.GetCurrentRoom ();
		ItemData data = Main.items.data [info.GetApartmentData().id];
		background.sprite = data.icon;
		RoomData roomData = data.GetCom<RoomData> ();
		if (roomData != null) {
			if (roomData.roomDetailsPrefab != null) {
				GameObject room = Instantiate (roomData.roomDetailsPrefab, background.transform);
				room.transform.localPosition = roomData.roomDetailsPrefab.transform.position;
			}
		}
		BoxCollider col = background.gameObject.AddComponent<BoxCollider> ();
		RoomSettings setting1 = background.GetComponent<RoomSettings>();
		// Extents are half the collider size: extents (4, 3) put the corners at (-4, -3) and (4,
		// -3).
		setting1.leftCorner.localPosition = new Vector3(-col.bounds.extents.x, -col.bounds.extents.y, 0f);
		setting1.rightCorner.localPosition = new Vector3(col.bounds.extents.x, -col.bounds.extents.y, 0f);
	}
}
