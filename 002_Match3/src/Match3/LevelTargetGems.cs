/*
 * Counts gems collected toward the total held in data. AddOne flies an effect to the counter's
 * centre and decrements the remaining count when it lands. HasActions stays true until every
 * effect has arrived. The counter icon is taken from the target gem's prefab sprite.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Match3
{
	public class LevelTargetGems : LevelTarget
	{
		public Image gemImgage;
		public Text counterText;
		
		private int _countTotal;
		private int _countLeft;
		private int _effectsCount;
		
		[FormerlySerializedAs("counterErrect")]
		public GameObject counterEffect;

		private Animator _animator;
		private readonly List<LevelCell> _cellsWithPlates = new List<LevelCell>();

		public LevelTargetData data;

		protected override void Start() {
			base.Start();
			_animator = GetComponent<Animator>();
			// data must be assigned before Start runs, because the icon sprite and the total are
			// read from it here.
			_animator.playbackTime = 1.0f;
			gemImgage.sprite = Level.instance.levelObjects[data.levelObjectId].GetComponentInChildren<SpriteRenderer>().sprite;
			_countTotal = data.count;
			_countLeft = _countTotal;

			UpdateTarget();
		}

		public override bool IsCurrentLevelTarget(Level level) {
			return level.levelData.levelTargets.Count(t => t.type == LevelTargetType.Gems) > 0;
		}

		public override string GetLevelTargetName() {
			return I2.Loc.ScriptLocalization.Get("LevelTargets/[LevelTargetGemsTargetName]");
		}

		public override string GetLevelTargetFailedText() {
			return I2.Loc.ScriptLocalization.Get("LevelTargets/[LevelTargetGemsFailedText]");
		}

		public override void AddOne(object levelObject) {
			LevelObject lo = (LevelObject) levelObject;
			
			var corners = new Vector3[4];
			GetComponentInChildren<RectTransform>().GetWorldCorners(corners);
			var center = (corners[0] + corners[2]) * 0.5f;

			_effectsCount++;
			FlyEffect.CreateFlyEffect(counterEffect, lo._transform.position, center, () =>
			{
				_effectsCount--;
				// This count is not clamped, so extra hits can push it below zero. IsCompleted
				// still holds, and GetFinalCounter caps the display.
				_countLeft--;

				if (_countLeft >= 0)
				{
					_animator.CrossFade("LevelTargetCounterText", 0.1f);
				}

				UpdateTarget();
			});

			UpdateTarget();
		}

		public override void UpdateTarget() {
			counterText.text = GetFinalCounter();
		}

		public override bool IsCompleted { get { return _countLeft <= 0; } }
		public override bool HasActions { get { return _effectsCount > 0; } }

		public override string GetFinalCounter() {
			// Min caps the collected value at the total: with a total of 5 and -2 left, 7 becomes
			// 5, giving "5 / 5".
			return Mathf.Min(_countTotal - _countLeft, _countTotal) + " / " + _countTotal;
		}
	}
}
