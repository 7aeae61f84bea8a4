/*
 * Plays the configured scene sound through SoundManager whenever enabled, if its ID is positive.
 */
using UnityEngine;

public class PlayEffectSound : MonoBehaviour
{
    public int nSoundID;

	void Awake ()
    {
        this.enabled = false;
    }
	
    void OnEnable()
    {
        if (nSoundID > 0)
        {
            SoundManager.PlaySceneSound(nSoundID);
        }
    }
}
