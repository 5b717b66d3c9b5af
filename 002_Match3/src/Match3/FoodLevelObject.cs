/*
 * When a food object becomes Idle on row 0, it switches straight to Destroying and locks its cell
 * for lockTime seconds.
 */
using UnityEngine;

namespace Match3
{
	public class FoodLevelObject : LevelObject
	{
		public float lockTime = .5f;

		protected override void OnStateChange(LevelObjectState newState, LevelObjectState oldState)
		{
			base.OnStateChange(newState, oldState);
			switch (newState)
			{
				case Match3.LevelObject.LevelObjectState.Idle:
					if (cell.y == 0)
					{
						SetState(LevelObjectState.Destroying);
						cell.lockTimer = lockTime;
					}
					break;
			}
		}

	}
}
