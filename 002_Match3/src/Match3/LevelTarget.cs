/*
 * Base for a level goal. Subclasses say whether a level uses them, supply display and failure
 * text, a counter string, completion, and whether effects are pending, and count progress through
 * AddOne. Start caches Level.instance.
 */
using UnityEngine;

namespace Match3
{
	public abstract class LevelTarget : MonoBehaviour
	{
		protected Level _level;
		public GameObject targetScreenItemPrefab;

		public abstract bool IsCurrentLevelTarget(Level level);

		protected virtual void Start() {
			_level = Level.instance;
		}

		public abstract string GetLevelTargetName();

		public abstract void UpdateTarget();

		public abstract bool IsCompleted { get; }
		public abstract bool HasActions { get; }

		public abstract string GetFinalCounter();

		public abstract string GetLevelTargetFailedText();

		public abstract void AddOne(object context);
	}
}
