/*
 * Plays an attention animation timed to finish as a countdown ends, and hides the object once
 * AnimationEnded is called.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class AttentionStartController : MonoBehaviour
{
	public AnimationClip clip;
	internal bool ended = false;

	public void AnimationEnded()
	{
		ended = true;
		Animator animator = GetComponent<Animator>();
		animator.StopPlayback();
		gameObject.SetActive(false);
	}

	public void Init(float timer)
	{
		// The wait is the timer minus the clip length, floored at zero: a 5-second timer with a
		// 2-second clip restarts the clip after 3 seconds.
		StartCoroutine(DoEffect(Mathf.Max(timer - clip.length, 0f)));
	}

	IEnumerator DoEffect(float timer)
	{
		Animator animator = GetComponent<Animator>();
		animator.Play(clip.name, 0, 0f);
		animator.StopPlayback();
		yield return new WaitForSeconds(timer);
		animator.Play(clip.name, 0, 0f);
	}
}
