/*
 * Fills a pop-up with an achievement stage's name and bonus; calling Hide destroys the pop-up's
 * game object after hideTime seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pop-up of a newly reached achievement stage ("NewAchievementThumbnail" prefab).
/// </summary>
public class NewAchievementThumbnail : MonoBehaviour
{
    public Text nameText;
    public Text bonusText;
    public float hideTime = 0.5f;

    internal void Show(NewAchievement achievement)
    {
        // Stages are zero-based, so stage 0 is shown as the name followed by 1.
        nameText.text = achievement.achievement.GetName() + " " + (achievement.stage + 1);
        bonusText.text = "+" + achievement.achievement.stages[achievement.stage].bonus;
    }

    public void Hide()
    {
        StartCoroutine(HideCo());
    }

    IEnumerator HideCo()
    {
        yield return new WaitForSeconds(hideTime);
        Destroy(gameObject);
    }
}
