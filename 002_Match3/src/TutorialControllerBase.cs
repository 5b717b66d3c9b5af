using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows queued tutorials one at a time with the fade, the arrow and the character, and hides
/// them when done. A subclass fills tutorials in OnAwakeBegin and hooks its events in OnAwakeEnd.
/// </summary>
public class TutorialControllerBase : MonoBehaviour
{
    /// <summary>
    /// True while a tutorial is on screen.
    /// </summary>
    public static bool Active;

    [SerializeField]
    protected Transform tutorialCharacterPrefab;
    [SerializeField]
    protected Canvas uiCanvas;
    [SerializeField]
    protected GameObject arrow;
    [SerializeField]
    protected GameObject fade;

    protected List<TutorialBase> tutorials = new List<TutorialBase>();
    protected List<TutorialBase> tutorialsQueue = new List<TutorialBase>();
    protected TutorialBase currentTutorial;
    protected TutorialState tutorialState = TutorialState.None;
    protected GameObject characterGO;
    protected Animator characterAnimator;

    void Awake()
    {
        OnAwakeBegin();
        if (tutorialCharacterPrefab != null)
        {
            characterGO = Instantiate(tutorialCharacterPrefab.gameObject);
            characterAnimator = characterGO.GetComponent<Animator>();
            characterGO.SetActive(false);
        }
        arrow.SetActive(false);
        fade.SetActive(false);
        OnAwakeEnd();
    }

    protected virtual void OnAwakeBegin()
    {
        // Subclasses fill tutorials here.
    }

    protected virtual void OnAwakeEnd()
    {
        // Subclasses register their events here.
    }

    protected virtual void OnDestroy()
    {
        Active = false;
        if (characterGO)
        {
            Destroy(characterGO);
        }
    }

    protected virtual void Update()
    {
        if (currentTutorial == null)
        {
            if (tutorialsQueue.Count > 0)
            {
                ShowTutorial();
            }
        }
        // A message tutorial ends with a tap.
        else if (tutorialState == TutorialState.Shown && currentTutorial.target == TutorialTarget.CloseMessage && Input.GetMouseButtonDown(0))
        {
            StartCoroutine(Hide(true, 0f));
        }
    }

    void ShowTutorial()
    {
        currentTutorial = tutorialsQueue[0];
        tutorialsQueue.RemoveAt(0);
        tutorialState = TutorialState.Shown;
        Active = true;

        currentTutorial.StartTutorial();
        fade.SetActive(true);
        currentTutorial.ShowFadedElements(true);
        arrow.SetActive(true);
        currentTutorial.SetArrowPosition(arrow);
        ShowCharacter();
    }

    protected virtual void ShowCharacter()
    {
        // Subclasses place the character and show the tutorial's message.
    }

    /// <summary>
    /// Queues the tutorial unless it is unknown, completed, current or already queued; returns
    /// the queued tutorial or null.
    /// </summary>
    protected virtual TutorialBase AddTutorialToQueue(TutorialID id, bool toTheEnd = true)
    {
        TutorialBase tutorial = GetTutorialByID(id);
        if (tutorial == null || IsAllTutorialsCompleted() || IsTutorialCompleted(tutorial) || tutorial == currentTutorial || tutorialsQueue.Contains(tutorial))
        {
            return null;
        }

        if (toTheEnd)
        {
            tutorialsQueue.Add(tutorial);
        }
        else
        {
            tutorialsQueue.Insert(0, tutorial);
        }

        return tutorial;
    }

    protected virtual bool IsAllTutorialsCompleted()
    {
        return tutorials.TrueForAll(t => t.IsTutorialCompleted());
    }

    /// <summary>
    /// Hides the current tutorial after delay seconds; completed marks it as done for good.
    /// </summary>
    protected IEnumerator Hide(bool completed, float delay)
    {
        if (currentTutorial == null || tutorialState == TutorialState.Hiding)
        {
            yield break;
        }

        tutorialState = TutorialState.Hiding;
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        currentTutorial.ShowFadedElements(false);
        currentTutorial.EndTutorial(completed);
        arrow.SetActive(false);
        fade.SetActive(false);
        if (characterGO)
        {
            characterAnimator.SetBool("Show", false);
            characterGO.SetActive(false);
        }

        currentTutorial = null;
        tutorialState = TutorialState.None;
        Active = false;
    }

    protected TutorialBase GetTutorialByID(TutorialID id)
    {
        return tutorials.Find(t => t.id == id);
    }

    protected bool IsTutorialCompleted(TutorialBase tutorial)
    {
        return tutorial.IsTutorialCompleted();
    }
}
