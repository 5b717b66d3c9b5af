using UnityEngine;
using UnityEngine.UI;

namespace Match3
{
	/// <summary>
	/// Result row for one level target. Init shows the target's name, or its failure text when
	/// failed is true, and shows the final counter only on failure. For gem targets, the icon is
	/// copied from the sprite of the matching level object.
	/// </summary>
	public class LevelTargetItem : MonoBehaviour
	{
		public LevelTarget levelTarget;

		public Image levelTargetIcon;
		public Text levelTargetName;
		public Text totalCounter;

		public void Init(bool failed)
		{
			totalCounter.gameObject.SetActive(failed);
			totalCounter.text = levelTarget.GetFinalCounter();
			levelTargetName.text = failed ? levelTarget.GetLevelTargetFailedText() : levelTarget.GetLevelTargetName();
			if (levelTarget is LevelTargetGems)
			{
				levelTargetIcon.sprite = Level.instance.levelObjects[
					(levelTarget as LevelTargetGems).data.levelObjectId].GetComponentInChildren<SpriteRenderer>().sprite;
			}
		}
	}
}
