/*
 * Counts food objects that reach their goal. AddOne launches an effect that flies from the object
 * to the centre of the counter UI, and only its arrival callback decrements the remaining count.
 * _effectsCount keeps HasActions true while any effect is in flight. The count never goes below
 * zero, and IsCompleted becomes true at zero.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Match3
{
	public class LevelTargetFood : LevelTarget
	{
		public Text counterText;
		
		private int _countTotal;
		private int _countLeft;
		private int _effectsCount;
		
		public GameObject counterEffect;

		private Animator _animator;
		private readonly List<LevelCell> _cellsWithPlates = new List<LevelCell>();

		internal LevelTargetData data;

		protected override void Start() {
			base.Start();
			_animator = GetComponent<Animator>();
			// First throws when the level data has no Food target, so this component expects
			// IsCurrentLevelTarget to hold.
			var levelObjectTarget = _level.levelData.levelTargets.First(t => t.type == LevelTargetType.Food);
			_countTotal = levelObjectTarget.count;
			_countLeft = _countTotal;
			
			UpdateTarget();
		}

		public override bool IsCurrentLevelTarget(Level level) {
			return level.levelData.levelTargets.Any(t => t.type == LevelTargetType.Food);
		}

		public override string GetLevelTargetName() {
			return I2.Loc.ScriptLocalization.Get("LevelTargets/[LevelTargetFoodTargetName]");
		}

		public override string GetLevelTargetFailedText() {
			return I2.Loc.ScriptLocalization.Get("LevelTargets/[LevelTargetFoodFailedText]");
		}

		public override void AddOne(object levelObject) {
			LevelObject lo = (LevelObject) levelObject;
			
			var corners = new Vector3[4];
			GetComponentInChildren<RectTransform>().GetWorldCorners(corners);
			// Corners 0 and 2 of GetWorldCorners are opposite corners, so their midpoint is the
			// rect's centre.
			var center = (corners[0] + corners[2]) * 0.5f;

			_effectsCount++;
			var spriteRenderer = FlyEffect.CreateFlyEffect(counterEffect, lo._transform.position, center, () => {
				_effectsCount--;
				_countLeft--;
				// The pulse animation plays only while the count is still valid; an extra arrival
				// clamps the count back to 0.
				if (_countLeft >= 0) _animator.CrossFade("LevelTargetCounterText", 0.1f);
				else _countLeft = 0;

				UpdateTarget();
			}, 1f, (ef, t) => {
				// Scales the flying sprite by the effect's progress value t.
				ef.transform.FindChild("sprite").localScale = new Vector3(t, t, t);
			}).transform.FindChild("sprite").GetComponent<SpriteRenderer>();
			// The flying sprite copies the collected object's own sprite.
			spriteRenderer.sprite = lo.GetComponentInChildren<SpriteRenderer>().sprite;
			UpdateTarget();
		}

		public override void UpdateTarget() {
			counterText.text = GetFinalCounter();
		}

		public override bool IsCompleted { get { return _countLeft <= 0; } }
		public override bool HasActions { get { return _effectsCount > 0; } }
		
		public override string GetFinalCounter() {
			// With a total of 10 and 3 left, this shows "7 / 10".
			return (_countTotal - _countLeft) + " / " + _countTotal;
		}
	}
}
