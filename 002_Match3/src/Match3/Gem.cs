/*
 * On a hit, a gem either spawns the level object indexed by replaceTo or starts Destroying after
 * the hit delay, keeping its cell locked for that long. When isDestroyByNearMatch is set, an
 * adjacent match hits it if neither the gem nor its cell is locked.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Match3
{
	public class Gem : LevelObject
	{
		[FormerlySerializedAs("isDestroyByNearHit")] 
		public bool isDestroyByNearMatch = false;

		public Color color1;
		public Color color2;

		private float _delayDestroy;

		protected override void OnLevelObjectHit(bool isMatch, float delay) {
			base.OnLevelObjectHit(isMatch, delay);

			if (replaceTo > 0) {
				SetState(LevelObjectState.Destroying);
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
			if (!cell.hasLockerOrLockedByTime && !locker && isDestroyByNearMatch) OnLevelObjectHit(false, 0);
		}

		protected override void UpdateDestroying()
		{
			// The base destroy logic is held back until the hit delay has been counted down by
			// frame time.
			if (_delayDestroy > 0)
			{
				_delayDestroy -= Time.deltaTime;
			}
			else
				base.UpdateDestroying();
		}
	}
}
