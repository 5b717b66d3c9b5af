/*
 * Level goal of clearing plates from cells. Start sums countPlates over every non-null cell into
 * the total to collect. Each AddOne call launches a fly effect from the cell to the counter. Only
 * when that effect ends is one plate taken off the remaining count and the counter animated.
 * IsCompleted is true once nothing remains, and HasActions stays true while any effect is still in
 * flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using I2.Loc;

namespace Match3
{
	public class LevelTargetPlates : LevelTarget
	{
		public Text counterText;
		
		private int _countTotal;       // сколько собрать
		private int _countLeft;        // осталось собрать
		readonly List<LevelCell> _cellsWithPlates = new List<LevelCell>();
		private int _effectsCount;

		[FormerlySerializedAs("counterErrect")] public GameObject counterEffect;

		private Animator _animator;

		protected override void Start()
		{
			base.Start();
			_animator = GetComponent<Animator>();
			for (int y = 0; y < Level.height; y++)
				for (int x = 0; x < Level.width; x++)
					if (_level.cells[x, y] != null && _level.cells[x, y].data.countPlates > 0)
					{
						_cellsWithPlates.Add(_level.cells[x, y]);
						_countTotal += _level.cells[x, y].data.countPlates;
					}

			_countLeft = _countTotal;
			UpdateTarget();
		}

		//проверяем, есть ли на текущем уровне цель "Тарелки";
		public override bool IsCurrentLevelTarget(Level level)
		{
			// Checks only the passed level's data cells, so it uses none of the state built in
			// Start.
			return level.levelData.cells.Any(t => t != null && t.countPlates > 0);
		}

		public override string GetLevelTargetName()
		{
			return ScriptLocalization.Get("LevelTargets/[LevelTargetPlatesTargetName]");
		}

		public override string GetLevelTargetFailedText()
		{
			return ScriptLocalization.Get("LevelTargets/[LevelTargetPlatesFailedText]");
		}
		
		public override void AddOne(object cellObject)
		{
			var levelCell = (LevelCell)cellObject;
			var item = Instantiate(counterEffect, levelCell._transform.position, Quaternion.identity).GetComponent<FlyEffect>();
			_effectsCount++;

			var corners = new Vector3[4];
			GetComponentInChildren<RectTransform>().GetWorldCorners(corners);
			// Corners 0 and 2 are opposite, so their midpoint is the centre of the counter's rect.
			var target = (corners[0] + corners[2]) * .5f;
			var middle = (target + levelCell._transform.position) * .5f;
			var direction = target - levelCell._transform.position;
			var distance = direction.magnitude;
			direction.Normalize();
			// The curve's middle is jittered by up to 20% of the distance, capped at 2 units; a
			// 5-unit flight shifts by at most 1 unit, a 15-unit flight by at most 2.
			middle += (Vector3)Random.insideUnitCircle*Mathf.Min(distance * .2f, 2f);
			var c1 = middle - direction * distance * .25f;
			var c2 = middle + direction * distance * .25f;
			// Samples the cubic Bezier at t = 1/6 through 6/6, so the last point is exactly the
			// target and the start point is not added.
			for (int k = 0; k < 6; k++)
				item.points.Add(FlyEffect.Bezier(levelCell._transform.position, c1, c2, target, (k + 1) / 6f));
			item.acceleration *= Random.Range(.9f, 1.1f);
			item.startSpeed *= Random.Range(.9f, 1.1f);
			item.onEndAction = () =>
			{
				_effectsCount--;
				// The decrement happens on arrival, so the shown count lags AddOne until the
				// effect lands.
				_countLeft--;
				_animator.CrossFade("LevelTargetCounterText", 0.1f, 0, 0f);
				UpdateTarget();
			};
			UpdateTarget();
		}

		public override void UpdateTarget()
		{
			counterText.text = GetFinalCounter();
		}

		public override bool IsCompleted
		{
			get { return _countLeft == 0; }
		}

		public override bool HasActions
		{
			get { return _effectsCount > 0; }
		}

		public override string GetFinalCounter()
		{
			// Shows collected over total; 8 plates with 3 left reads "5 / 8".
			return (_countTotal - _countLeft) + " / " + _countTotal;
		}
	}
}
