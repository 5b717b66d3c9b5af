using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Content of the achievements window: each achievement with its reached stages and counter, and
/// a button that receives the bonuses of the earned stages.
/// </summary>
public class AchievementsContent : MonoBehaviour
{
    public Text listText;
    public Button receiveButton;

    void Start()
    {
        receiveButton.onClick.AddListener(OnReceiveClick);
        Refresh();
    }

    void Refresh()
    {
        var builder = new StringBuilder();
        foreach (Achievement achievement in AchievementData.instance.achievements)
        {
            int stage = 0;
            while (stage < achievement.stages.Count && achievement.IsStageCompleted(stage))
            {
                stage++;
            }

            // For example "Levels 1/4: 12/20": one stage of four reached, 12 of the next 20.
            builder.Append(achievement.GetName() + " " + stage + "/" + achievement.stages.Count + ": " + GameData.instance.GetCounterValue(achievement.counter));
            if (stage < achievement.stages.Count)
            {
                builder.Append("/" + achievement.stages[stage].count);
            }
            builder.AppendLine();
        }

        listText.text = builder.ToString();
        receiveButton.interactable = AchievementData.GetCountNotReceivedBonuses() > 0;
    }

    void OnReceiveClick()
    {
        AchievementData.ReceiveBonuses();
        Refresh();
    }
}
