/*
 * Drives the main menu play button. The label shows the current level counting from 1. A click
 * first checks lives, then checks that the level's info asset exists. It then hides the menu,
 * waits 1.5 seconds, loads the level JSON into Match3.Level's static fields and switches to the
 * "play" scene. F8 offers to reset progress to the first level.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PlayButtonController : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it refers to the most recently awakened button.
	/// </summary>
	static PlayButtonController instance = null;
	public static PlayButtonController Instance
	{
		get
		{
			return instance;
		}
	}

	public Text levelNumberText;


	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		instance = null;
	}

	void Start () 
	{
		if (levelNumberText == null)
		{
			levelNumberText = GetComponentInChildren<Text>();
		}

		UpdateLevelText();

		GetComponent<Button>().onClick.AddListener(OnClick);
	}

	void UpdateLevelText()
	{
		// currentLevel counts from 0, so level 0 is shown as "1".
		levelNumberText.text = (GameData.instance.currentLevel + 1).ToString();
	}

	public void OnClick()
	{
		int lifesCount = GameData.instance.GetLifesCount();

		// With no lives left, this opens the hearts offer instead. If no MainMenuController
		// instance exists, it proceeds to load anyway.
		if (lifesCount <= 0 && MainMenuController.instance)
		{
			MainMenuController.instance.OnPlusHeartsButtonClick();
			return;
		}

		int levelNumber = GameData.instance.currentLevel;

		// The path is zero-padded, so level 7 becomes "Levels/0007_info".
		TextAsset levelInfoTextAsset = Resources.Load<TextAsset>("Levels/" + levelNumber.ToString("0000")+"_info");
		if (levelInfoTextAsset != null)
		{
			StartCoroutine(LoadLevelCoroutine());
		}
		else
		{	
			// A missing level numbered 104 or higher is reported as the end of the levels. Lower
			// numbers get a "not found" error that shows the level counting from 1.
			if (levelNumber >= 104)
			{
				Window.ShowMessage(I2.Loc.ScriptLocalization.Get("[NoMoreLevelsHeader]"), 
				                   I2.Loc.ScriptLocalization.Get("[NoMoreLevelsMessage]"));
			}
			else
			{
			   
				System.Text.StringBuilder builder = new System.Text.StringBuilder ();
				builder.Append (I2.Loc.ScriptLocalization.Get ("[Level]"));
				builder.Append (" ");
				builder.Append (levelNumber + 1);
				builder.Append (" ");
				builder.Append (I2.Loc.ScriptLocalization.Get ("[NotFound]"));
		
				SimpleMessageBox.Create (I2.Loc.ScriptLocalization.Get ("[ErrorHeader]"),
				                         builder.ToString (),
				                         I2.Loc.ScriptLocalization.Get ("[OK]"),
				                         (x) => {
					x.Close();
				});
			}
		}
	}

	IEnumerator LoadLevelCoroutine()
	{
		FindObjectOfType<MainMenuController>().SendMessage("HideMenu");

		yield return new WaitForSeconds(1.5f);

		LoadLevel();

		yield break;
	}

	void LoadLevel()
	{
		int levelNumber = GameData.instance.currentLevel;

		TextAsset levelInfoTextAsset = Resources.Load<TextAsset>("Levels/" + levelNumber.ToString("0000")+"_info");
		if (levelInfoTextAsset != null)
		{
			// The level layout comes from the same path without the "_info" suffix. Both decoded
			// objects are stored in the static Match3.Level fields before LoadScene runs.
			System.Collections.Hashtable lvlData = (System.Collections.Hashtable)JSON.JsonDecode(Resources.Load<TextAsset>("Levels/" + GameData.instance.currentLevel.ToString("0000")).text);
			Match3.LevelData levelData = new Match3.LevelData();	
			JSONExtender.LoadInto(lvlData, levelData);
			
			Match3.Level.levelDataToLoad = levelData;
			Match3.Level.levelName = (levelNumber+1).ToString();
			Match3.Level.sceneNameToReturn = "main_menu";
			
			
			ServerLevelInfo levelInfo = new ServerLevelInfo();
			JSONExtender.LoadInto((System.Collections.Hashtable)JSON.JsonDecode(levelInfoTextAsset.text), levelInfo);
			Match3.Level.levelInfo = levelInfo;		
			
			SceneManager.LoadScene("play");
		}
		else
		{
			Debug.Log("Уровень "+(levelNumber+1)+" не найден");
		}
	}

	public void ResetLevelNumber()
	{
		// Saves immediately and refreshes the label so the reset is visible.
		GameData.instance.currentLevel = 0;

		GameData.instance.Save();

		UpdateLevelText();
	}

	public void Update()
	{
		if (Input.GetKeyDown(KeyCode.F8))
		{
			SimpleMessageBox.Create(I2.Loc.ScriptLocalization.Get("[ResetHeader]"),
			                        I2.Loc.ScriptLocalization.Get("[ResetLevelMsg]"), 
			                        I2.Loc.ScriptLocalization.Get("[Yes]"),
			                        (msg) =>{ ResetLevelNumber(); msg.Close ();}, 
			                        I2.Loc.ScriptLocalization.Get("[No]"),
			                        (msg) =>{ msg.Close ();});
		}
	}
}
