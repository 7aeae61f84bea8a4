using UnityEngine;

public class EffectDelayDelete : MonoBehaviour
{
    public float m_fDeadTime;
	// Use this for initialization
	void Start ()
	{
		// Runs once on start; an object that carries this is destroyed on a timer and is never
		// reported through EffectPlay's end callback.
		Destroy(gameObject,m_fDeadTime);
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
