/*
 * Base for sprite-based objects. Awake caches the transform, the animator and all child sprite
 * renderers, inactive ones included. The setters apply alpha, sorting order, sorting layer or
 * uniform scale to that cached set. Subclasses that override Awake must call the base version
 * first, since the setters rely on these caches.
 */
using UnityEngine;

public class MonoBehaviour2D : MonoBehaviour
{
	internal Transform _transform;
	internal Animator _animator;
	internal SpriteRenderer[] _sprites;

	public virtual void Awake()
	{
		_transform = transform;
		_animator = GetComponent<Animator>();
		_sprites = GetComponentsInChildren<SpriteRenderer>(true);
	}

	public virtual void SetAlpha(float alpha)
	{
		// Out-of-range alpha is clamped into 0..1.
		alpha = Mathf.Clamp01(alpha);
		for (int i = 0; i < _sprites.Length; i++)
		{
			var color = _sprites[i].color;
			color.a = alpha;
			_sprites[i].color = color;
		}
	}

	public virtual void SetOrder(int order)
	{
		for (int i = 0; i < _sprites.Length; i++)
		{
			_sprites[i].sortingOrder = order;
		}
	}

	public virtual void SetLayer(int layerID)
	{
		for (int i = 0; i < _sprites.Length; i++)
		{
			_sprites[i].sortingLayerID = layerID;
		}
	}

	public virtual void SetScale(float scale)
	{
		_transform.localScale = new Vector3(scale, scale, scale);
	}
}
