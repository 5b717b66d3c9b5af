/*
 * Defines the tutorial enums and the abstract step whose completion flag lives in PlayerPrefs
 * under a key built from its id. Subclasses place the arrow and toggle the faded elements, and
 * type reports Cell only for a TutorialTargetCell. IsTutorialCompleted reads the flag that
 * EndTutorial writes.
 */
using UnityEngine;

public enum TutorialID
{
    None,
    Swap,
    Bomb,
    Plate
}

public enum TutorialType
{
    UI,
    Cell
}

/// <summary>
/// What the player must do to end the tutorial.
/// </summary>
public enum TutorialTarget
{
    Swap,
    DoubleTouch,
    CloseMessage
}

public enum TutorialState
{
    None,
    Shown,
    Hiding
}

public enum TutorialArrowAlignment
{
    Left,
    Right,
    Bottom,
    Top
}

public enum TutorialCharacterAlignment
{
    LeftTop,
    CenterTop,
    RightTop,
    CenterLeft,
    CenterCenter,
    CenterRight,
    LeftBottom,
    CenterBottom,
    RightBottom
}

/// <summary>
/// One tutorial step: its message, where the arrow points and what ends it. Completion is kept in
/// PlayerPrefs.
/// </summary>
[System.Serializable]
public abstract class TutorialBase
{
    public TutorialID id;
    public TutorialTarget target;
    public string message;
    public TutorialArrowAlignment arrowAlignment;
    public TutorialCharacterAlignment characterAlignment;

    public TutorialType type
    {
        get { return this is TutorialTargetCell ? TutorialType.Cell : TutorialType.UI; }
    }

    string CompletedKey
    {
        // The key uses the enum member's name, such as "TutorialCompleted_Bomb", so renaming a
        // TutorialID member loses that saved progress.
        get { return "TutorialCompleted_" + id; }
    }

    public bool IsTutorialCompleted()
    {
        return PlayerPrefs.GetInt(CompletedKey, 0) == 1;
    }

    public abstract void SetArrowPosition(GameObject arrow);

    public abstract void ShowFadedElements(bool show);

    public virtual void StartTutorial()
    {
        Debug.Log("[Tutorial] Start " + id);
    }

    public virtual void EndTutorial(bool completed = false)
    {
        // Without completed the flag stays unset, so the same step can be queued and shown again
        // later.
        if (completed)
        {
            PlayerPrefs.SetInt(CompletedKey, 1);
        }
    }
}
