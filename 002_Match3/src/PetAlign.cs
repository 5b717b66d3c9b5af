/*
 * Keeps this object at its parent's origin, with its up axis on alignVector and its forward along
 * the parent's forward flattened onto the plane normal to alignVector, and re-aligns only when the
 * parent's forward changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PetAlign : MonoBehaviour
{
	public Vector3 alignVector = Vector3.up;

	private Vector3 lastParentForward = Vector3.zero;

	private void Awake()
	{
		this.Align();
	}

	private void Update()
	{
		if (this.lastParentForward != base.transform.parent.forward)
		{
			this.Align();
		}
	}

	private void Align()
	{
		base.transform.localPosition = Vector3.zero;
		Vector3 side = Vector3.Cross(base.transform.parent.forward, this.alignVector);
		base.transform.rotation = Quaternion.LookRotation(Vector3.Cross(this.alignVector, side), this.alignVector);
		this.lastParentForward = base.transform.parent.forward;
	}
}
