/*
 * A super bonus destroys every gem of one match id on the board. Boom picks the match id, sending
 * a random one from GetCountByMatchId when given a value below 1. It launches a fly effect to each
 * eligible cell, and on arrival the effect marks that cell hit or matched by distance. Boom runs
 * on click or when a swap puts the bonus into ChangingStay. A match that merely includes the bonus
 * does not destroy it; any other hit does.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;


namespace Match3
{
	public class SuperBonus : Bonus
	{
		public AudioClip effectSound;
		public GameObject effectPrefab;

		protected override void OnLevelObjectHit(bool isMatch, float delay) {
			base.OnLevelObjectHit(isMatch, delay);
			if (isMatch)
				return;
			SetState(LevelObjectState.Destroying);
		}

		public void Boom(int matchId) {
			if (!cell) return;
			if (!level.levelCompleted) Level.stats.super_bonuses_exploded++;
			// A value below 1 means no colour was given, as from OnClick, so one is chosen at
			// random from the colours now on the board.
			if (matchId < 1) {
				var countByColor = level.GetCountByMatchId();
				List<int> ids = countByColor.Select(t => t.Key).ToList();
				matchId = ids[UnityEngine.Random.Range(0, ids.Count)];
			}
			if (effectSound) level.PlaySound(effectSound);
			for (var x = 0; x < Level.width; x++) for (var y = 0; y < Level.height; y++) {
				LevelCell actionCell = level.cells[x, y];
				LevelCellActionInfo ai = level.cellsActions[x, y];
				if (!actionCell) continue;
				if (!actionCell.levelObject) continue;
				if (actionCell.levelObject.matchId != matchId) continue;
				// Cells with a first locker or a busy object are skipped and are left untouched by
				// this boom.
				if (actionCell.firstLocker) continue;
				if (actionCell.levelObject.IsBusy) continue;
				// Distance from the bonus to the target cell, for example 3 across and 4 up gives
				// 5. It is passed to the hit or match mark.
				float distance = new Vector2(x - cell.x, y - cell.y).magnitude;
				// The cell is locked now, and every effect update resets the lock to 1, so it
				// stays locked until the effect lands.
				actionCell.lockTimer = 1;
				var fe = FlyEffect.CreateFlyEffect(Resources.Load<GameObject>("Effects/AddSuperBonusFlyEffect"), 
					_transform.position, actionCell._transform.position, () => {
						// A locked cell or locked object is only hit; anything else is marked as
						// matched. Either way the action is locked for 1 second.
						if (actionCell.hasLocker) ai.MarkHited(distance);
						else if (actionCell.levelObject && actionCell.levelObject.locker) ai.MarkHited(distance);
						else ai.MarkMatched(distance);
						ai.lockTime = 1;
					}, 0.25f, (ef, t) => { 
						actionCell.lockTimer = 1;
					}
				);
				// Random acceleration between 5 and 20 staggers the arrival times of the effects.
				fe.acceleration = UnityEngine.Random.Range(5, 20);
				fe.startSpeed = 5;
				fe.destroyDelay = 2;
				fe.onEnd = effectPrefab;
			}
			SetState(LevelObjectState.Destroying);
		}

		public override bool OnClick() {
			Boom(-1);
			return true;
		}

		public override void Reset()
		{
			base.Reset();
		}

		protected override void OnStateChange(LevelObjectState newState, LevelObjectState oldState) {
			base.OnStateChange(newState, oldState);
			if (newState == LevelObjectState.ChangingStay) {
				// A double super bonus skips this boom. Otherwise the bonus explodes with the
				// larger of the two swapped match ids.
				if (action.isDoubleSuperBonus) return;
				var mId = Mathf.Max(action.fromMatchId, action.toMatchId);
				Boom(mId);
			}
		}
	}
}
