/*
 * Lists server levels newest first by level_id and lets the user play, edit or create a level.
 * Start disables creation for users without edit rights, waits for the first list load, then wires
 * the reload button. Clicking an entry offers edit and play, with the edit action active only when
 * a rights check passes. Playing and editing fetch the level data first and hand it to the next
 * scene through static fields on Level and LevelEditor before loading that scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Match3;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SelectLevelPanel : MonoBehaviour
{
	public Transform levelsListRoot;
	public GameObject levelViewPrefab;
	public GameObject levelParameterPrefab;
    public Button reloadListButton;
    public Button createLevelButton;

	/// <summary>
	/// Static, so the last loaded list survives scene reloads. Each successful fetch replaces it
	/// wholesale.
	/// </summary>
	static List<ServerLevelInfo> levels = new List<ServerLevelInfo>();

	IEnumerator Start()
	{
        if(ServerDataAPI.user.can_edit != 0)
            createLevelButton.onClick.AddListener(OnCreateLevelClick);
        else
            createLevelButton.interactable = false;
            
        // The reload listener is attached only after the first load finishes.
        yield return RefreshLevelsList();
        reloadListButton.onClick.AddListener(()=>{
            RefreshLevelsList();
        });
    }

    void OnCreateLevelClick()
    {
        // After confirmation, a freshly initialised LevelData is serialized and sent to the
        // server. The answer's response fills a new ServerLevelInfo for the editor.
        SimpleMessageBox.Create("Уровень", "Создать уровень?", "Да", (msg)=>{
            LevelData levelData = new LevelData();
            levelData.Init();
        
		    StartCoroutine(ServerDataAPI.CreateLevel(levelData.Serialize(), delegate(Hashtable answer)
		    {
			    if (answer != null && answer.ContainsKey("response"))
			    {
				    LevelEditor.serverLevel = new ServerLevelInfo();
				    answer.GetHashtable("response").LoadInto(LevelEditor.serverLevel);
                    LevelEditor.savedlevelData = null;
    				
				    SceneManager.LoadScene("editor");
			    }
			    else if (answer != null)
			    {
				    // Error answers are logged, while a null answer is ignored.
				    Debug.Log(answer.ToJSON(true));
			    }
		    }));
        }, "Нет");     
    }

	Coroutine RefreshLevelsList()
	{
		return StartCoroutine(ServerDataAPI.GetLevels(delegate(Hashtable answer)
		{
			if (answer != null && answer.ContainsKey("response"))
			{
				// A failed or error answer leaves the previous list and its entries untouched.
				levels = answer.GetArray("response").ToList<ServerLevelInfo>();
				UpdateList();
			}
		}));
	}

	void UpdateList()
	{
		// Detaching before Destroy is required because Destroy runs at the end of the frame;
		// without it childCount would never drop and this loop would not end.
		while (levelsListRoot.childCount > 0)
		{
			Transform child = levelsListRoot.GetChild(0);
			child.SetParent(null);
			Destroy(child.gameObject);
		}

		foreach (ServerLevelInfo serverLevel in from t in levels
			orderby t.level_id descending
			select t)
		{
			// The click handlers below capture this local.
			ServerLevelInfo serverLevel1 = serverLevel;
			LevelView levelView = Instantiate<GameObject>(levelViewPrefab).GetComponent<LevelView>();
			levelView.transform.SetParent(levelsListRoot, false);
			levelView.serverLevelInfo = serverLevel;
			levelView.GetComponent<Button>().onClick.AddListener(delegate
			{
                LevelEditor.serverLevel = null;
                // Own levels need can_edit and other authors' levels need can_edit_other. For
                // example, user 5 with can_edit=1 and can_edit_other=0 gets edit for a level with
                // author_id 5 but not for one with author_id 7.
                if((ServerDataAPI.user.can_edit != 0 && serverLevel1.author_id == ServerDataAPI.user.id) || (serverLevel1.author_id != ServerDataAPI.user.id && ServerDataAPI.user.can_edit_other != 0))
                {
				    SimpleMessageBox.Create("Уровень", "Выберите действие", 
					    "Редактировать", delegate(SimpleMessageBox msg)
					    {
						    EditLevel(serverLevel1);
					    }, 
					    "Играть", delegate(SimpleMessageBox msg)
					    {
						    PlayLevel(serverLevel1);
					    },
					    "Отмена");
                }
                else
                {
                    // The edit choice gets an empty handler here and button1 is made
                    // non-interactable.
                    SimpleMessageBox msgbox = SimpleMessageBox.Create("Уровень", "Выберите действие", 
					    "Редактировать", delegate(SimpleMessageBox msg)
					    {
					    }, 
					    "Играть", delegate(SimpleMessageBox msg)
					    {
						    PlayLevel(serverLevel1);
					    },
					    "Отмена");
                    msgbox.button1.interactable = false;
                }
			});
		}
	}

	void PlayLevel(ServerLevelInfo serverLevel)
	{
		// The response is merged into the same ServerLevelInfo instance, whose json_data is then
		// parsed into a new LevelData for the play scene.
		StartCoroutine(ServerDataAPI.GetLevelData(serverLevel.level_id, 
			delegate(Hashtable answer)
			{
				// A failed request or an error answer leaves the list as it is.
				if (answer == null || !answer.ContainsKey("response"))
					return;
				answer.GetHashtable("response").LoadInto(serverLevel);
				Level.levelDataToLoad = new LevelData();
				// If parsing fails, the exception is swallowed and play continues with whatever
				// the new LevelData holds, which Init still prepares.
				try
				{
					((Hashtable) JSON.JsonDecode(serverLevel.json_data)).LoadInto(Level.levelDataToLoad);
				}
				catch
				{
				}
				Level.levelDataToLoad.Init();
				Level.levelInfo = serverLevel;
				// Tells the play scene to return to the startup scene afterwards.
				Level.sceneNameToReturn = "startup";
				SceneManager.LoadScene("play");
			}));
	}

	void EditLevel(ServerLevelInfo serverLevel)
	{
        // Cleared before the request, so a failed answer leaves both fields null and stays in this
        // scene.
        LevelEditor.serverLevel = null;
        LevelEditor.savedlevelData = null;
		StartCoroutine(ServerDataAPI.GetLevelData(serverLevel.level_id, delegate(Hashtable answer)
		{
			if (answer == null || !answer.ContainsKey("response"))
				return;
			answer.GetHashtable("response").LoadInto(serverLevel);
			LevelEditor.serverLevel = serverLevel;
			SceneManager.LoadScene("editor");
		}));
	}
}
