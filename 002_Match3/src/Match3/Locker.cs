/*
 * Blocker that is destroyed after a delay. OnDestroyLocker marks it destroyed and records the
 * delay only on the first call; later calls are ignored. Each UpdateLocker call counts the delay
 * down by the level's delta time. Once the delay drops below zero, it removes the object with its
 * break effect and asks the level to recheck matches. Reset clears both fields.
 */
using UnityEngine;

namespace Match3
{
	public class Locker : MonoBehaviour2D, ICacheable
	{
		public GameObject prefabSource {get;set;}
		public GameObject onBreak;      // эффект при разрушнении замка
		public GameObject replaceTo;    // при разрушении заменяется на...
		public AudioClip destroySound;
		
		internal bool destroyed;
		internal float destroyDelay;    // если разрушено с задержкой, например с помощью бомбы
	
		public override void Awake()
		{
			base.Awake();
		}
		
		public void OnDestroyLocker(float delay)
		{
			if (!destroyed)
			{
				destroyed = true;
				destroyDelay = delay;
			}
		}

		public void Reset()
		{
			destroyed = false;
			destroyDelay = 0;
		}
		
		public virtual void UpdateLocker()
		{
			if (!destroyed)
				return;

			destroyDelay -= Level.instance.deltaTime;
			// The test is strictly below zero, so a delay of 0 fires on the first update with a
			// positive delta time.
			if (destroyDelay < 0)
			{
				DestroyLocker(true);
				Level.instance._updateMatches = true;
			}
		}

		protected virtual void DestroyLocker(bool effect = false)
		{
			// The sound plays only when a break effect prefab is set.
			if (effect && onBreak)
			{
				if (destroySound)
					Level.instance.PlaySound(destroySound, 1);
				Instantiate(onBreak, transform.position, Quaternion.identity);
			}
			Destroy(gameObject);
		}

	}
}
