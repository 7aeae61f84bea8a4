/*
 * Copies this component's enabled state onto the linked GraySceneEffect, so turning it on or off
 * toggles the gray screen effect.
 */
using UnityEngine;


public class GraySceneAnimation : MonoBehaviour
{
	public GraySceneEffect m_GrayScene;
    private void SetGrayEnable( bool bEnable )
    {
        if(m_GrayScene == null )
        {
            return ;
        }
        m_GrayScene.enabled = bEnable;
    }

	void OnDisable()
	{
		SetGrayEnable(false);
	}
	
	void OnEnable()
	{
		SetGrayEnable(true);
	}
}
