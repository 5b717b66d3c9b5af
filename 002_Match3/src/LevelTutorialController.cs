/*
 * Runs the level's tutorials. On OnLevelStatePlay it queues the UI and cell tutorials whose
 * levelTarget equals the current level, and TutorialEvent messages queue further ones. Cell
 * tutorials are first fitted to the event's target cell. While a tutorial waits or shows, the
 * controller switches Match3.Level into WaitingTutorial, CellTutorial or UITutorial. It keeps the
 * state it replaced in prevLevelState and puts it back once nothing is current or queued.
 * OnChangeAction and OnBombClick hide Swap and DoubleTouch tutorials.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelTutorialController : TutorialControllerBase
{	
	/// <summary>
	/// Static, so once every tutorial reports completed, the result is shared by all instances and
	/// later checks skip the scan.
	/// </summary>
	static bool allTutorialsCompleted = false;
	/// <summary>
	/// Set after registration, so OnDestroy unregisters only what OnAwakeEnd registered.
	/// </summary>
	bool needUnregister = false;

	[SerializeField]
	public List<TutorialTargetLevelUI> uiTutorials = new List<TutorialTargetLevelUI>();
	[SerializeField]
	public List<TutorialTargetCell> cellTutorials = new List<TutorialTargetCell>();
	

	/// <summary>
	/// The level state the first tutorial state change replaced; None means nothing is saved.
	/// </summary>
	Match3.Level.LevelState prevLevelState = Match3.Level.LevelState.None;

	/// <summary>
	/// UI tutorials go into the base list before cell tutorials.
	/// </summary>
	protected override void OnAwakeBegin() 
	{
		// fill up tutorial list
		for (int k = 0; k < uiTutorials.Count; k++) {
			this.tutorials.Add (uiTutorials [k]);
		}
		for (int v = 0; v < cellTutorials.Count; v++) {
			this.tutorials.Add (cellTutorials [v]);
		}
	}

	protected override void OnAwakeEnd() 
	{
		SimpleEvents.RegisterEventReceiver("OnLevelStatePlay", this, OnLevelStatePlay);
		SimpleEvents.RegisterEventReceiver("TutorialEvent", this, OnTutorialEvent);
		SimpleEvents.RegisterEventReceiver("OnChangeAction", this, OnChangeAction);
		SimpleEvents.RegisterEventReceiver("OnBombClick", this, OnBombClick);
		needUnregister = true;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy ();
		if (needUnregister) {
			SimpleEvents.UnregisterEventReceiver ("OnLevelStatePlay", this);
			SimpleEvents.UnregisterEventReceiver ("TutorialEvent", this);
			SimpleEvents.UnregisterEventReceiver ("OnChangeAction", this);
			SimpleEvents.UnregisterEventReceiver ("OnBombClick", this);
		}
	}

	/// <summary>
	/// Restores the saved state once nothing is current or queued, but only while the level is
	/// still in a tutorial state. While a tutorial is current, it forces the level state to match
	/// the tutorial's type. It also hides the tutorial when the level has tutorials disabled.
	/// </summary>
	protected override void Update() 
	{
		base.Update ();
		if (this.currentTutorial == null && this.tutorialsQueue.Count == 0 && prevLevelState != Match3.Level.LevelState.None) {
			if (Match3.Level.instance._state == Match3.Level.LevelState.CellTutorial || Match3.Level.instance._state == Match3.Level.LevelState.UITutorial) {
				RestoreLevelState ();
			}
		}

		if (this.currentTutorial != null) {
			// && binds before || here. The check fires on a UI state with a non-UI tutorial, a
			// cell state with a non-cell tutorial, or any WaitingTutorial state.
			if ((Match3.Level.instance._state == Match3.Level.LevelState.UITutorial && this.currentTutorial.type != TutorialType.UI) ||
				(Match3.Level.instance._state == Match3.Level.LevelState.CellTutorial && this.currentTutorial.type != TutorialType.Cell ||
				Match3.Level.instance._state == Match3.Level.LevelState.WaitingTutorial)) {
				if (this.currentTutorial.type == TutorialType.Cell) {
					SetLevelState (Match3.Level.LevelState.CellTutorial);
				} else if (this.currentTutorial.type == TutorialType.UI) {
					SetLevelState (Match3.Level.LevelState.UITutorial);
				}
			}
			if (!Match3.Level.instance.TutorialEnabled) {
				// The Hiding check keeps a new Hide coroutine from starting every frame.
				if (this.tutorialState != TutorialState.Hiding) {
					this.StartCoroutine (Hide (false, 0f));
				}
			}
		}
	}

	protected override void ShowCharacter() 
	{
		if (this.currentTutorial == null) {
			return;
		}
		if (this.tutorialCharacterPrefab == null) {
			Debug.LogWarning ("[LevelTutorialController.ShowCharacter] Tutorial character is NULL!");
			return;
		}
		this.characterGO.transform.localScale = this.tutorialCharacterPrefab.localScale;
		this.characterGO.SetActive(true);
		this.characterAnimator.SetBool("Show", true);
		// worldPositionStays false keeps the local layout, and SetAsLastSibling draws the
		// character above the other canvas children.
		this.characterGO.transform.SetParent(this.uiCanvas.transform, false);
		this.characterGO.transform.SetAsLastSibling();

		// anchoredPosition moves a quarter of the canvas size in each chosen direction. On an 800
		// x 600 canvas, LeftTop gives (-200, 150).
		RectTransform canvasRT = this.uiCanvas.transform as RectTransform;
		float canvasWidth = canvasRT.rect.width;
		float canvasHeight = canvasRT.rect.height;
		Vector3 alignVector = Vector3.zero;
		switch (this.currentTutorial.characterAlignment) {
			case TutorialCharacterAlignment.LeftTop:
				alignVector.x = -canvasWidth / 4f;
				alignVector.y = canvasHeight / 4f;
				break;
			case TutorialCharacterAlignment.CenterTop:
				alignVector.y = canvasHeight / 4f;
				break;
			case TutorialCharacterAlignment.RightTop:
				alignVector.x = canvasWidth / 4f;
				alignVector.y = canvasHeight / 4f;
				break;
			case TutorialCharacterAlignment.CenterLeft:
				alignVector.x = -canvasWidth / 4f;
				break;
			case TutorialCharacterAlignment.CenterCenter:
				break;
			case TutorialCharacterAlignment.CenterRight:
				alignVector.x = canvasWidth / 4f;
				break;
			case TutorialCharacterAlignment.LeftBottom:
				alignVector.x = -canvasWidth / 4f;
				alignVector.y = -canvasHeight / 4f;
				break;
			case TutorialCharacterAlignment.CenterBottom:	
				alignVector.y = -canvasHeight / 4f;
				break;
			case TutorialCharacterAlignment.RightBottom:
				alignVector.x = canvasWidth / 4f;
				alignVector.y = -canvasHeight / 4f;
				break;
		}
		RectTransform characterRT = this.characterGO.transform as RectTransform;
		characterRT.anchoredPosition = alignVector;

		ITutorialCharacter character = this.characterGO.GetComponent<ITutorialCharacter> ();
		if (character != null) {
			character.ShowMessage(this.currentTutorial.message);
		}
	}

	/// <summary>
	/// Puts the level into WaitingTutorial as soon as something is queued but nothing is shown yet.
	/// </summary>
	protected override TutorialBase AddTutorialToQueue(TutorialID id, bool toTheEnd = true) 
	{
		TutorialBase retValue = base.AddTutorialToQueue (id, toTheEnd);
		if (this.tutorialsQueue.Count > 0 && this.currentTutorial == null) {
			SetLevelState (Match3.Level.LevelState.WaitingTutorial);
		}
		return retValue;
	}

	/// <summary>
	/// Stops at the first incomplete tutorial; with an empty list the flag stays false.
	/// </summary>
	protected override bool IsAllTutorialsCompleted() 
	{
		if (!LevelTutorialController.allTutorialsCompleted) {
			for (int i = 0; i < this.tutorials.Count; i++) {
				LevelTutorialController.allTutorialsCompleted = tutorials [i].IsTutorialCompleted();
				if (!LevelTutorialController.allTutorialsCompleted) {
					break;
				}
			}
		}
		return LevelTutorialController.allTutorialsCompleted;
	}

	/// <summary>
	/// UI tutorials are queued before cell tutorials.
	/// </summary>
	void OnLevelStatePlay(object obj) {
		for (int i = 0; i < this.uiTutorials.Count; i++) {
			if (uiTutorials [i].levelTarget == GameData.instance.currentLevel) {
				AddTutorialToQueue (uiTutorials [i].id);
			}
		}
		for (int i = 0; i < this.cellTutorials.Count; i++) {
			if (cellTutorials [i].levelTarget == GameData.instance.currentLevel) {
				AddTutorialToQueue (cellTutorials [i].id);
			}
		}
	}

	void OnTutorialEvent (object info)
	{
		if (info is TutorialEventInfo) {
			this.StartCoroutine (OnTutorialEventCo (info));
		}
	}

	/// <summary>
	/// Skips unknown or completed tutorials. For cell events it waits in 0.2-second steps until two
	/// checks in a row find the level idle. It gives up once timeWaiting, which grows by one
	/// frame's deltaTime per step, reaches 10. If fitting the tutorial to the cell then fails, the
	/// id is cleared and the saved state is restored instead of queuing.
	/// </summary>
	IEnumerator OnTutorialEventCo (object info)
	{
		TutorialEventInfo tutorialInfo = (TutorialEventInfo)info;
		TutorialBase tutorial = GetTutorialByID (tutorialInfo.id);
		TutorialTargetCell cellTutorial = null;
		if (tutorial == null || this.IsTutorialCompleted (tutorial)) {
			yield break;
		}
		if (info is TutorialEventCellInfo) {
			// wait while level is busy; cell tuturial should be activated when level is NOT busy, otherwise tutorial may be hidden for some time
			float timeWaiting = 0f;
			bool waitAfterBusy = true;
			if (this.currentTutorial == null) {
				SetLevelState (Match3.Level.LevelState.WaitingTutorial);
			}
			yield return new WaitForSeconds (0.2f);
			while (timeWaiting < 10f) {
				timeWaiting += Time.deltaTime;
				if (Match3.Level.instance.IsAnyAction) {
					waitAfterBusy = true;
					yield return new WaitForSeconds (0.2f);
				} else {
					if (waitAfterBusy) {
						yield return new WaitForSeconds (0.2f);
					} else {
						break;
					}
					waitAfterBusy = false;
				}
			}

			cellTutorial = GetTutorialByID (tutorialInfo.id) as TutorialTargetCell;
			if (!InitTutorialTargetCell (cellTutorial, (TutorialEventCellInfo)info)) {
				tutorialInfo.id = TutorialID.None;
			}
		}

		if (tutorialInfo.id != TutorialID.None) {
			AddTutorialToQueue (tutorialInfo.id);
		} else {
			RestoreLevelState ();
			Debug.LogWarning("[LevelTutorialController.OnTutorialEventCo] Couldn't initialized cell tutorial.");
		}
	}

	/// <summary>
	/// Starts Hide(true, 0.5f) when a Swap tutorial is showing.
	/// </summary>
	void OnChangeAction(object obj)
	{
		if (this.currentTutorial != null && this.currentTutorial.target == TutorialTarget.Swap) {
			base.StartCoroutine (Hide (true, 0.5f));
		}
	}

	void OnBombClick(object obj)
	{
		if (this.currentTutorial != null && this.currentTutorial.target == TutorialTarget.DoubleTouch) {
			base.StartCoroutine (Hide (true, 0.5f));
		}
	}

	/// <summary>
	/// Returns false if the tutorial, target object or its cell is missing, or if a Swap tutorial
	/// finds no partner cell. The character goes to the bottom when the target row is 4.5 or more,
	/// for example row 5, and to the top otherwise. Other target types keep their existing cell
	/// arrays.
	/// </summary>
	bool InitTutorialTargetCell(TutorialTargetCell tutorial, TutorialEventCellInfo info) 
	{
		bool retValue = false;
		if (tutorial != null && info.targetObject != null && info.targetObject.cell != null) {
			retValue = true;
			tutorial.arrowTargetCell = new Vector2 (info.targetObject.cell.x, info.targetObject.cell.y);
			if (tutorial.arrowTargetCell.y >= 4.5f) {
				tutorial.characterAlignment = TutorialCharacterAlignment.LeftBottom;
			} else {
				tutorial.characterAlignment = TutorialCharacterAlignment.LeftTop;
			}
			switch (tutorial.target) {
				case TutorialTarget.CloseMessage:
					tutorial.dontFadeCells = new Vector2[] { new Vector2(tutorial.arrowTargetCell.x, tutorial.arrowTargetCell.y) };
					break;
				case TutorialTarget.DoubleTouch:
					tutorial.activeCells = new Vector2[] { new Vector2(tutorial.arrowTargetCell.x, tutorial.arrowTargetCell.y) };
					tutorial.dontFadeCells = tutorial.activeCells;
					break;
				case TutorialTarget.Swap:
					// looking for cell which can be used to swap with cell in info
					Vector2[] offsets = new Vector2[] {
						new Vector2(tutorial.arrowTargetCell.x - 1f, tutorial.arrowTargetCell.y),
						new Vector2(tutorial.arrowTargetCell.x, tutorial.arrowTargetCell.y - 1f),
						new Vector2(tutorial.arrowTargetCell.x + 1f, tutorial.arrowTargetCell.y),
						new Vector2(tutorial.arrowTargetCell.x, tutorial.arrowTargetCell.y + 1f)
					};
					Match3.LevelCell swapCell = null;
					// Candidates are tried in the order (x-1, y), (x, y-1), (x+1, y), (x, y+1).
					// The first in-bounds cell holding a movable, draggable object is used.
					for (int i = 0; i < offsets.Length; i++) {
						if (offsets [i].x >= 0f && offsets [i].x < Match3.Level.width &&
							offsets [i].y >= 0f && offsets [i].y < Match3.Level.height) {
							swapCell = Match3.Level.instance.cells [(int)offsets [i].x, (int)offsets [i].y];
							if (swapCell != null && swapCell.levelObject != null && 
                                swapCell.levelObject.CanMove && 
                                swapCell.levelObject.draggable) {
								break;
							}
						}
						// Reached only for unsuitable or out-of-bounds candidates, so swapCell
						// ends up null unless the loop broke.
						swapCell = null;
					}
					if (swapCell != null) {
						tutorial.activeCells = new Vector2[] { 
							new Vector2 (tutorial.arrowTargetCell.x, tutorial.arrowTargetCell.y),
							new Vector2 (swapCell.x, swapCell.y) 
						};
						tutorial.dontFadeCells = tutorial.activeCells;
					} else {
						retValue = false;
						Debug.LogError ("[LevelTutorialController.InitTutorialTargetCell] Didn't find cell to swap for tutorial id: " + tutorial.id);
					}
					break;
			}
		}
		return retValue;
	}

	/// <summary>
	/// Saves only the first replaced state, so chained tutorial states still restore to the state
	/// from before any tutorial.
	/// </summary>
	void SetLevelState(Match3.Level.LevelState state) 
	{
		if (prevLevelState == Match3.Level.LevelState.None) {
			prevLevelState = Match3.Level.instance._state;
		}
		Match3.Level.instance.SetState (state);
	}

	/// <summary>
	/// Restores only from a tutorial state, so a state the game set meanwhile is kept and
	/// prevLevelState stays saved.
	/// </summary>
	void RestoreLevelState() 
	{
		if (prevLevelState == Match3.Level.LevelState.None) {
			return;
		}
		if (Match3.Level.instance._state == Match3.Level.LevelState.CellTutorial || Match3.Level.instance._state == Match3.Level.LevelState.UITutorial || Match3.Level.instance._state == Match3.Level.LevelState.WaitingTutorial) {
			Match3.Level.instance.SetState (prevLevelState);
			prevLevelState = Match3.Level.LevelState.None;
		}
	}
}
