/*
 * Hides its object, then shows it again after delayTime seconds; enabled stays true while waiting,
 * and EffectPlay reads that as still playing.
 */
using UnityEngine;

public class Delay : MonoBehaviour {

	public float delayTime = 1;
	// Use this for initialization
	void Start () {
		PlayDelay();
	}

	public void PlayDelay()
	{
		if(IsInvoking("DelayFunc"))
		{
			CancelInvoke("DelayFunc");
		}
		gameObject.SetActive(false);
		Invoke("DelayFunc",delayTime);
		enabled = true;
	}

	void DelayFunc()
	{
		gameObject.SetActive(true);
		enabled = false;
	}
}
