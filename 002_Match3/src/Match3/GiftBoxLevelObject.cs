/*
 * Hit like a gem, except that a hit with replaceTo set only spawns the replacement and does not
 * move the box into Destroying.
 */
using UnityEngine;

namespace Match3
{
	public class GiftBoxLevelObject : LevelObject 
	{ 
		private float _delayDestroy;

		protected override void OnLevelObjectHit(bool isMatch, float delay) {
			base.OnLevelObjectHit(isMatch, delay);
			if (replaceTo > 0) {
				var replacement = cell.CreateLevelObject(level.levelObjects[replaceTo].gameObject);
				replacement.PlayAnimation("appear_instantiate", 0);
			}
			else {
				SetState(LevelObjectState.Destroying);
				cell.lockTimer = delay;
				_delayDestroy = delay;
			}
		}

		public override void OnNearMatch() {
			base.OnNearMatch();
			// Any adjacent match breaks an unlocked box; unlike a gem, no flag is needed.
			if (!cell.hasLockerOrLockedByTime && !locker) OnLevelObjectHit(false, 0);
		}

		protected override void UpdateDestroying()
		{
			if (_delayDestroy > 0)
			{
				_delayDestroy -= Time.deltaTime;
			}
			else
				base.UpdateDestroying();
		}
	}
}
