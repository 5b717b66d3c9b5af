/*
 * Tracks the gift boxes on the board. The total is counted from the live cells at Start, and each
 * AddOne effect decrements the remaining count when it reaches the counter's centre, clamped at
 * zero. The target is active when any cell in the level data references a GiftBoxLevelObject
 * prefab.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Match3
{
	public class LevelTargetGifts : LevelTarget
	{
		public Text counterText;
		
		private int _countTotal;
		private int _countLeft;
		private int _effectsCount;
		
		[FormerlySerializedAs("counterErrect")]
		public GameObject counterEffect;

		private Animator _animator;
		private readonly List<LevelCell> _cellsWithPlates = new List<LevelCell>();

		protected override void Start() {
			base.Start();
			_animator = GetComponent<Animator>();
			// Counts every cell whose current object is a gift box; the total is fixed from this
			// point on.
			for (var y = 0; y < Level.height; y++) 
				for (var x = 0; x < Level.width; x++)
				{
					if (_level.cells[x, y] != null && _level.cells[x, y].levelObject
						&& _level.cells[x, y].levelObject is GiftBoxLevelObject)
					{
						_countTotal++;
					}
				}
			_countLeft = _countTotal;

			UpdateTarget();
		}

		public override bool IsCurrentLevelTarget(Level level) {
			// Checks the level data rather than live cells. Entries with a negative levelObjectId
			// are skipped, and prefabs are looked up through Level.instance rather than the level
			// argument.
			return level.levelData.cells.Any(t => t != null && t.levelObjectId >= 0 && Level.instance.levelObjects[t.levelObjectId] is GiftBoxLevelObject);
		}

		public override string GetLevelTargetName() {
			return I2.Loc.ScriptLocalization.Get("LevelTargets/[LevelTargetGiftsTargetName]");
		}

		public override string GetLevelTargetFailedText() {
			return I2.Loc.ScriptLocalization.Get("LevelTargets/[LevelTargetGiftsFailedText]");
		}

		public override void AddOne(object cellObject) {
			LevelObject lo = (LevelObject) cellObject;
			
			var corners = new Vector3[4];
			GetComponentInChildren<RectTransform>().GetWorldCorners(corners);
			var center = (corners[0] + corners[2]) * 0.5f;

			_effectsCount++;
			FlyEffect.CreateFlyEffect(counterEffect, lo._transform.position, center, () =>
			{
				_effectsCount--;
				_countLeft--;

				if (_countLeft >= 0)
				{
					_animator.CrossFade("LevelTargetCounterText", 0.1f);
				}
				else
				{
					// Extra arrivals are clamped so the counter never shows more than the total.
					_countLeft = 0;
				}

				UpdateTarget();
			}, 1f, (ef, t) =>
			{
				// Scales the flying sprite by the effect's progress t.
				ef.transform.FindChild("sprite").localScale = new Vector3(t, t, t);
			});

			UpdateTarget();
		}

		public override void UpdateTarget() {
			counterText.text = GetFinalCounter();
		}

		public override bool IsCompleted { get { return _countLeft <= 0; } }
		public override bool HasActions { get { return _effectsCount > 0; } }

		public override string GetFinalCounter() {
			return (_countTotal - _countLeft) + " / " + _countTotal;
		}
	}
}
