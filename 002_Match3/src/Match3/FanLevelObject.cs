/*
 * A fan object that, when InitWork is called, shifts the contents of its neighbouring cells one
 * place around a ring. InitWork walks a fixed ring of eight offsets, locks each usable neighbour
 * through FansController, and pairs each locked cell with the next one in a closed cycle.
 * LateUpdate eases the spin speed and air sprite toward the working state and slides the contents
 * over about one second. It then reassigns the cell contents in two passes, unlocks each
 * destination cell and flags the level to recheck matches. A step-count label is created in Awake,
 * placed on the FansController canvas, and follows the fan through viewport anchors.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Match3
{
	public class FanLevelObject : LevelObject
	{
		public Text text; 
		private RectTransform textRect; 
		public CanvasGroup textGroup; 

		public float idleSpeed = 60;
		public float rotateSpeed = 360;

		public float currentSpeed = 60;
		private float _rotateVelocity;

		public Transform fanSprite;
		public Transform fanAirSprite;
		public SpriteRenderer fanAirSpriteRenderer;

		private float _fanAlpha;
		private float _fanTextAlpha;

		int _steps;

		internal bool isWorks;
		private float _workPhase;
		public float currentT;
		private float _tVelocity;

		/// <summary>
		/// One transfer from a source cell to a destination cell. The to* fields buffer the
		/// source's contents so that every source is read before any destination is written.
		/// </summary>
		internal class Movement {
			public LevelCell from;
			public LevelCell to;
			
			internal CellLocker toFirstLocker;
			internal CellLocker toSecondLocker;
			internal LevelObject toLevelObject;
			internal int toCountPlates;
			internal LevelPlate toPlate;
		}

		/// <summary>
		/// Offsets of the eight neighbours in ring order, so each entry is adjacent to the next and
		/// the last is adjacent to the first.
		/// </summary>
		int[][] cllesCycle = new [] {
			new [] { -1, 1 }, new [] { +0, 1 }, new [] { +1, 1 }, new [] { +1, 0 }, 
			new [] { +1, -1 }, new [] { +0, -1 }, new [] { -1, -1 }, new [] { -1, 0 }, 
		};
		List<Movement> movements = new List<Movement>();
		List<LevelCell> cellsToMove = new List<LevelCell>(8);

		Camera cam;
		RectTransform canvas;

		public override void Awake()
		{
			base.Awake();
			// The label is instanced from Resources and parented to the shared canvas rather than
			// to the fan, which is why OnDestroy destroys it explicitly.
			text = Instantiate(Resources.Load<GameObject>("LevelObjects/Helpers/FanText")).GetComponent<Text>();
			textGroup = text.GetComponent<CanvasGroup>();
			cam = Camera.main;

			textRect = text.rectTransform;
			canvas = FansController.instance.GetCanvas().GetComponent<RectTransform>();
			textRect.SetParent(canvas, false);
			fanAirSpriteRenderer = fanAirSprite.GetComponent<SpriteRenderer>();
			SetTextPos();
		}
		
		private void OnDestroy() {
			if (text) Destroy(text.gameObject);
		}

		public override void AfterInit()
		{
			base.AfterInit();
			FansController.instance.fans.Add(this);
		}
		
		public void LateUpdate() {
			// The label fades in or out at 5 per second, a full fade taking 0.2 seconds. It is
			// visible only while _steps > 0 and is scaled by the fan's own alpha.
			if (_steps > 0) _fanTextAlpha = Mathf.Clamp01(_fanTextAlpha + Time.deltaTime * 5);
			else _fanTextAlpha = Mathf.Clamp01(_fanTextAlpha - Time.deltaTime * 5);
			var textAlpha = _fanAlpha * _fanTextAlpha;
			if (textGroup) textGroup.alpha = textAlpha;

			// currentT eases toward 1 while working and toward 0 otherwise, with 0.3 seconds of
			// smoothing. With the defaults of 60 and 360, currentT 0.5 gives 210 degrees per
			// second, and the air sprite turns at 25 to 35 percent of that.
			currentT = Mathf.SmoothDamp(currentT, isWorks ? 1 : 0, ref _tVelocity, 0.3f);
			currentSpeed = Mathf.Lerp(idleSpeed, rotateSpeed, currentT);
			fanSprite.Rotate(0, 0, currentSpeed * level.deltaTime);
			fanAirSprite.Rotate(0, 0, currentSpeed * level.deltaTime * Mathf.Lerp(0.25f, 0.35f, currentT));
			fanAirSpriteRenderer.color = new Color(1, 1, 1, Mathf.Lerp(0.3f, 0.8f, currentT) * _fanAlpha);
			SetTextPos();
			
			if(isWorks)
			{
				// The phase grows by 1 per second, so the slide takes about one second. SmoothStep
				// eases it at both ends.
				_workPhase += Time.deltaTime * 1;

				for (int i = 0; i < movements.Count;i++) {
					var m = movements[i];
					// Every piece of the source cell (object, its locker, plate, first and second
					// lockers) is drawn at the same interpolated point.
					Vector3 pos = Vector3.Lerp(m.from._transform.position, m.to._transform.position, Mathf.SmoothStep(0, 1, _workPhase));
					
					if (m.from.levelObject) {
						m.from.levelObject._transform.position = pos;
						if (m.from.levelObject.locker) m.from.levelObject.locker._transform.position = pos;
					}
					if (m.from.plate) m.from.plate._transform.position = pos;
					if (m.from.firstLocker) m.from.firstLocker._transform.position = pos;
					if (m.from.secondLocker) m.from.secondLocker._transform.position = pos;
				}

				if (_workPhase >= 1) {
					isWorks = false;
					// The cells form a ring, so each one is both a source and a destination.
					// Copying into the buffers first stops a cell from being overwritten before
					// its own contents are moved on.
					for (int i = 0; i < movements.Count;i++) {
						var m = movements[i];
						m.toCountPlates = m.from.countPlates;
						m.toPlate = m.from.plate;
						m.toLevelObject = m.from.levelObject;
						m.toFirstLocker = m.from.firstLocker;
						m.toSecondLocker = m.from.secondLocker;
					}
					for (var i = 0; i < movements.Count;i++) {
						var m = movements[i];
						m.to.plate = m.toPlate;
						m.to.countPlates = m.toCountPlates;
						m.to.levelObject = m.toLevelObject;
						m.to.firstLocker = m.toFirstLocker;
						m.to.secondLocker = m.toSecondLocker;

						Vector3 pos = m.to._transform.position;
						if (m.to.levelObject) {
							m.to.levelObject._transform.position = pos;
							if (m.to.levelObject.locker) m.to.levelObject.locker._transform.position = pos;
						}
						if (m.to.plate) m.to.plate._transform.position = pos;
						if (m.to.firstLocker) m.to.firstLocker._transform.position = pos;
						if (m.to.secondLocker) m.to.secondLocker._transform.position = pos;

						// Records the object's old cell in previousCell and points it at its new
						// cell.
						if (m.to.levelObject) {
							m.to.levelObject.previousCell = m.to.levelObject.cell;
							m.to.levelObject.cell = m.to;
						}
						
						FansController.instance.UnlockCell(m.to);
					}
					
					// Raising this flag asks the level to look for matches created by the shuffle.
					Level.instance._updateMatches = true;
				}
			}
		}

		private void SetTextPos() {
			Vector3 pos = _transform.position;
			// The viewport point, 0 to 1 on each axis, is used as both anchors, so the label sits
			// over the fan at any canvas size.
			var p = cam.WorldToViewportPoint(pos);
			
			textRect.anchorMin = p;
			textRect.anchorMax = p;
		}

		internal void SetSteps(int steps) {
			if (text) text.text = steps.ToString();
			_steps = steps;
		}

		internal void InitWork() {
			isWorks = true;
			_workPhase = 0;
			movements.Clear();
			cellsToMove.Clear();
			for (int i = 0; i < cllesCycle.Length; i++) {
				// The sign of idleSpeed picks the walk direction. A negative value walks the ring
				// forward; otherwise the index runs backward, so i 0 reads entry 7.
				int x = cllesCycle[idleSpeed < 0 ? i : +cllesCycle.Length - i - 1][0] + cell.x;
				int y = cllesCycle[idleSpeed < 0 ? i : +cllesCycle.Length - i - 1][1] + cell.y;
				// Offsets outside the board, empty cells and cells that LockCell refuses are left
				// out of the ring.
				if (!Level.IsValidCoords(x, y)) continue;
				var other = Level.instance.cells[x, y];
				if (!other) continue;
				if (!FansController.instance.LockCell(other)) continue;

				cellsToMove.Add(other);
			}
			// A cycle needs at least two cells, and the last cell wraps to the first: A, B and C
			// give A→B, B→C and C→A. With fewer cells, the single locked cell is released and no
			// movements are made.
			if (cellsToMove.Count > 1) {
				for (int i = 0; i < cellsToMove.Count; i++) {
					var m = new Movement();
					m.from = cellsToMove[i];
					m.to = cellsToMove[i + 1 < cellsToMove.Count ? i + 1 : 0];
					movements.Add(m);
				}
			} else {
				for (int i = 0; i < cellsToMove.Count; i++) {
					FansController.instance.UnlockCell(cellsToMove[i]);
				}
			}
		}

		public override void SetAlpha(float alpha) {
			base.SetAlpha(alpha);
			_fanAlpha = alpha;
		}

		/// <summary>
		/// Left empty, so the base sorting order is not applied to the fan.
		/// </summary>
		public override void SetOrder(int order) {
		}
	}
}
