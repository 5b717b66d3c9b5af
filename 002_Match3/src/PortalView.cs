/*
 * Edits one portal in the level editor. Its two cell coordinates are shown as single cell indexes
 * in input fields and are parsed back into coordinates when editing ends. Each field turns red
 * when its coordinates are outside the level or point to a null cell. Deleting removes the portal
 * from the level's portal list and destroys this row.
 */
using Match3;
using UnityEngine;
using UnityEngine.UI;

public class PortalView : MonoBehaviour
{
	public InputField fromID;
	public InputField toID;
	public Button deleteButton;

	/// <summary>
	/// The same object held in the level's portal list, so edits write straight into the level data
	/// and OnDelete removes it by reference.
	/// </summary>
	public LevelPortalData portalData;

	void Start()
	{
		deleteButton.onClick.AddListener(OnDelete);
		fromID.text = LevelData.CoordsToIndex(portalData.fromX, portalData.fromY).ToString().Trim();
		toID.text = LevelData.CoordsToIndex(portalData.toX, portalData.toY).ToString().Trim();
		fromID.onEndEdit.AddListener(OnEndEdit);
		toID.onEndEdit.AddListener(OnEndEdit);

		UpdateView();
	}

	void OnEndEdit(string arg0)
	{
		int index = 0, resultX = 0, resultY = 0;
		// Text that fails to parse yields index 0, because TryParse sets its output to 0 on
		// failure.
		int.TryParse(fromID.text, out index);
		LevelData.IndexToCoords(index, out resultX, out resultY);
		portalData.fromX = resultX;
		portalData.fromY = resultY;

		index = 0;
		int.TryParse(toID.text, out index);
		LevelData.IndexToCoords(index, out resultX, out resultY);
		portalData.toX = resultX;
		portalData.toY = resultY;

		UpdateView();
	}

	void UpdateView()
	{
		fromID.GetComponent<Image>().color = Color.white;
		toID.GetComponent<Image>().color = Color.white;

		// The bounds check comes first so an out-of-range index never reaches the cells array.
		LevelCell fromCell = Level.IsValidCoords(portalData.fromX, portalData.fromY) ? LevelEditor.instance.level.cells[portalData.fromX, portalData.fromY] : null;
		LevelCell toCell = Level.IsValidCoords(portalData.toX, portalData.toY) ? LevelEditor.instance.level.cells[portalData.toX, portalData.toY] : null;
		if (fromCell == null)
		{
			fromID.GetComponent<Image>().color = Color.red;
		}
		if (toCell == null)
		{
			toID.GetComponent<Image>().color = Color.red;
		}

		// Spawner visibility is switched on after every update, including the first one in Start.
		LevelEditor.instance.level.ToggleSpawnersVisibility(true);
	}

	void OnDelete()
	{
		LevelEditor.instance.level.levelData.portals.Remove(portalData);
		Destroy(this.gameObject);
	}
}
