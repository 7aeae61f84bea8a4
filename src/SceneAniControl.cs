/*
 * Counts down a timer that SetFinishTime starts, then, once only, hides the object, tells the Lua
 * Ui:OnSceneAniFinish handler, or does both, passing the object and animation names.
 */
using UnityEngine;

public class SceneAniControl : MonoBehaviour
{
	private string m_szAniName = string.Empty;

	private float m_fFinishTime = -1f;

	private bool m_bFinishHide;

	private bool m_bCallback;

	private void Update()
	{
		// A value of zero or below means no timer is running; once it runs out, later frames
		// return here.
		if (this.m_fFinishTime <= 0f)
		{
			return;
		}
		this.m_fFinishTime -= Time.deltaTime;
		if (this.m_fFinishTime <= 0f)
		{
			if (this.m_bFinishHide)
			{
				base.gameObject.SetActive(false);
			}
			if (this.m_bCallback)
			{
				LuaManager.Call("Ui:OnSceneAniFinish", new object[] { this.gameObject.name, this.m_szAniName });
			}
		}
	}

	public void SetFinishTime(string szAniName, float fTime, bool bFinishHide = false, bool bCallback = false)
	{
		this.m_szAniName = szAniName;
		this.m_fFinishTime = fTime;
		this.m_bFinishHide = bFinishHide;
		this.m_bCallback = bCallback;
	}
}
