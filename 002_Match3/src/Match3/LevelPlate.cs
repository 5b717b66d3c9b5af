/*
 * Plate component on a cell, holding the object referenced by onBreak.
 */
using UnityEngine;

namespace Match3
{
	public class LevelPlate : MonoBehaviour2D
	{
		public GameObject onBreak;
	}
}
