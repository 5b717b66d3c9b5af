/*
 * Same UI arrow and fade behaviour as its base, plus a levelTarget field defaulting to -1.
 */
using UnityEngine;

[System.Serializable]
public class TutorialTargetLevelUI : TutorialTargetUI {

    public int levelTarget = -1;
}
