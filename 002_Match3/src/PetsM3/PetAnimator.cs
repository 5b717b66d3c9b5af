/*
 * On Start, places this object at positionOffset in its parent's space; holds the pet's Animator.
 */
using UnityEngine;

namespace PetsM3
{
	public class PetAnimator : MonoBehaviour
	{
		public Animator animator;

		public ColliderController colliderController;

		public Vector3 positionOffset;

		private void Start()
		{
			base.transform.localPosition = this.positionOffset;
		}
	}
}
