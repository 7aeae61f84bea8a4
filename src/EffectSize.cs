/*
 * Scales a particle system's start size, speed and rotation once, at start, to match the interface
 * root's scale.
 */
using UnityEngine;

public class EffectSize : MonoBehaviour 
{
    private ParticleSystem m_Particle;
	// Use this for initialization
	void Start () 
    {
        if (m_Particle == null)
        {
            m_Particle = GetComponent<ParticleSystem>();
            // fRatio is 1 at the fixed reference scale, so those values stay unchanged there.
            float fRatio = UIRoot.GetScale(gameObject).x / 0.0031657484f;
            m_Particle.startSize *= fRatio;
            m_Particle.startSpeed *= fRatio;
            m_Particle.startRotation *= fRatio;
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
	}
}
