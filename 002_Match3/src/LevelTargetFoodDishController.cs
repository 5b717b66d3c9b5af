/*
 * Parks a dish sprite below the board and, once play starts, eases it under the cell of the
 * level's lowest food object. The Start coroutine sets y to -3, waits one frame, looks up the food
 * level target, and then waits for the GamePlay state. In editor mode, Update instead snaps the
 * dish to y 0 or -3, depending on whether the level data lists a Food target. In all modes, each
 * frame ends by easing the position toward _targetPosition.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class LevelTargetFoodDishController : MonoBehaviour
{
	private Match3.Level _level;
	private SpriteRenderer _sprite;
	private Vector3 _targetPosition;
	private Transform _transform;
	private Match3.LevelTargetFood _levelTarget;

	private Vector3 speed;

	private IEnumerator Start()
	{
		_sprite = GetComponent<SpriteRenderer>();
		_level = GetComponentInParent<Match3.Level>();
		_transform = transform;
		_transform.position = new Vector3(_transform.position.x, -3, _transform.position.z);
		_targetPosition = _transform.position;
		// Waits one frame before reading _currentLevelTargets. FirstOrDefault leaves _levelTarget
		// null when there is no food target, and GetNextTargetPosition then returns the parked
		// point (0, -3, 0).
		yield return null;
		_levelTarget = _level._currentLevelTargets.OfType<Match3.LevelTargetFood>().FirstOrDefault();

		while (_level._state != Match3.Level.LevelState.GamePlay) yield return null;
		_targetPosition = GetNextTargetPosition();
	}

	private Vector3 GetNextTargetPosition()
	{
		if (_levelTarget)
		{
			if (_level._lowestFood && _level._lowestFood.cell)
			{
				// Cell x becomes world x and cell y becomes world z, with the height fixed at 0.
				// When no lowest food cell exists, the dish keeps its previous target.
				return new Vector3(_level._lowestFood.cell.x, 0f, _level._lowestFood.cell.y);
			}
			else
				return _targetPosition;
		}

		return new Vector3(0f, -3f, 0f);
	}

	private void Update()
	{
		if (_level.isEditorMode)
		{
			if (_level.levelData.levelTargets.Any(t => t.type == Match3.LevelTargetType.Food))
			{
				_transform.position = new Vector3(_transform.position.x, 0f, _transform.position.z);
				_targetPosition = _transform.position;
			}
			else
			{
				_transform.position = new Vector3(_transform.position.x, -3f, _transform.position.z);
				_targetPosition = _transform.position;
			}
		}
		else
		{
			_targetPosition = GetNextTargetPosition();
			// While the dish is still below y -1, x and z jump straight to the target and only y
			// is eased, so the dish rises vertically into place.
			if (_transform.position.y < -1)
			{
				_transform.position = new Vector3(_targetPosition.x, _transform.position.y, _targetPosition.z);
			}
		}



		// speed carries the SmoothDamp velocity from frame to frame, and the smoothing time is 0.1
		// seconds.
		_transform.position = Vector3.SmoothDamp(_transform.position, _targetPosition, ref speed, 0.1f);
	}
}
