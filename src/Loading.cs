/*
 * Drives a loading screen with two panels, an update panel and a loading panel, chosen by
 * SetIsUpdate. Each frame Update advances the active progress bar, either from the updater's
 * downloaded size or by easing a shown percent toward a target percent that callers set. A
 * two-button message box keeps one-shot callbacks for its buttons.
 */
using UnityEngine;
using LuaInterface;

public class Loading : MonoBehaviour {

	//constructors
	#region CONSTRUCTORS
	//
	public Loading()
	{
	}
	#endregion


	//public variables
	#region PUBLIC_VARIABLES
	public Transform m_Loading = null;
	public UIProgressBar m_Percent = null;
	public UILabel loadingTips = null;
	public UILabel version = null;
	public Transform m_Update = null;
	public UILabel m_UpdateInfo = null;
	public UIProgressBar m_UpdateProgress = null;

	/// <summary>
	/// Shown percent and target percent, both on a 0 to 100 scale; bars get them divided by 100.
	/// </summary>
	public float m_fCurPercent = 0f;
	public float m_fRealPercent = 0f;
	#endregion	

	

	//private variables
	#region PRIVATE_VARIABLES
	bool m_bIsUpdate = true;

	/// <summary>
	/// Frame time gathered since the last download label refresh.
	/// </summary>
	float m_fDeltaTime = 0f;
	/// <summary>
	/// Set by ShowProgress as opposites, so at most one of the two update-panel bar modes runs.
	/// </summary>
	bool m_bUpdaterDownload = false;
	bool m_bUpdateCommon = false;
	#endregion	

	// Use this for initialization
	void Start () 
	{
		// Starts the loading bar just above empty.
		m_Percent.value = 0.01f;
		UIEventListener.Get(m_BtnOK.gameObject).onClick = OnBtnOK;
		UIEventListener.Get(m_BtnCanel.gameObject).onClick = OnBtnCanel;

		NGUITools.SetActive(m_MsgBox.gameObject, false);  
	}

	// Update is called once per frame
	void Update ()
	{
		if(m_bIsUpdate) {
			UpdateActive();
			UpdateCommon();
		} else {
			LoadingActive();
		}
	}

	public void SetIsUpdate(bool bIsUpdate)
	{
		m_bIsUpdate = bIsUpdate;
		// Only the target is reset here, so the shown percent can stay ahead until ResetProgress
		// runs.
		m_fRealPercent = 0;

		NGUITools.SetActive(m_Update.gameObject, bIsUpdate);
		NGUITools.SetActive(m_Loading.gameObject, (!bIsUpdate));
		NGUITools.SetActive(m_UpdateProgress.gameObject, false);
	}

	#region public function
	void LoadingActive()
	{
		if(m_fCurPercent < m_fRealPercent)
		{
			// Eases by 2 points per frame without passing the target, e.g. shown 10 and target 15
			// give 12, 14, then 15.
			m_fCurPercent = Mathf.Min(m_fCurPercent + 2, m_fRealPercent);
			m_Percent.value = m_fCurPercent / 100f;
		}
	}

	public void SetLoadingTips(string szTips)
	{
		loadingTips.text = szTips;
	}

	public void SetVersion(long nVersion)
	{
		// Splits the number at five digits, e.g. 123456 gives head 1 and tail 23456, shown as
		// v1.1.23456.
		int nVerHead = (int)nVersion / 100000;
		int nVerTail = (int)nVersion % 100000;

		version.text = string.Format("v1.{0}.{1}", nVerHead, nVerTail);
	}


    public void UpdateActive()
    {
        if (!m_bUpdaterDownload)
            return;

        m_fDeltaTime += Time.deltaTime;
        // Refreshes at most every 0.05 seconds instead of every frame.
        if (m_fDeltaTime < 0.05)
            return;

        double fDownSize = Updater.GetDownloadSize();

        m_UpdateInfo.text = string.Format("Đang cập nhật...({0:0.00}M/{1:0.00}M)", fDownSize, Updater.nSizeNeedDownload);

        // Bar fill is the downloaded size over the total size the updater needs.
        m_UpdateProgress.value = (float)(fDownSize / Updater.nSizeNeedDownload);

        m_fDeltaTime = 0f;
    }

	public void UpdateCommon()
	{
		if(!m_bUpdateCommon)
			return;
	
		if(m_fCurPercent < m_fRealPercent)
		{
			// Moves 1 point per frame, half the loading panel's step.
			m_fCurPercent = Mathf.Min(m_fCurPercent + 1, m_fRealPercent);
			m_UpdateProgress.value = m_fCurPercent / 100f;
		}
	}

	public void ResetProgress()
	{
		m_fRealPercent = 0;
		m_fCurPercent = 0;
		m_UpdateProgress.value = 0;
	}

	public void ShowProgress(bool bDownload = true)
	{
		m_bUpdaterDownload = bDownload;
		m_bUpdateCommon = !bDownload;
		// The target is not reset here; callers set m_fRealPercent for the bar to move toward.
		m_fCurPercent = 0;

		NGUITools.SetActive(m_UpdateProgress.gameObject, true);
	}

	public void SetUpdateInfo(string szMsg)
	{
		m_UpdateInfo.text = szMsg;
		// Stops download refresh so the next frame does not overwrite this message.
		m_bUpdaterDownload = false;
	}
	#endregion

	#region MsgBox
	public Transform m_MsgBox = null;
	public Transform m_BtnCanel = null;
	public Transform m_BtnOK = null;

	public UILabel m_BtnOkInfo = null;
	public UILabel m_BtnCanelInfo = null;
	public UILabel m_MsgInfo = null;

	UIEventListener.VoidDelegate m_OnBtnOK = null;
	UIEventListener.VoidDelegate m_OnBtnCanel = null;

	public void OnBtnOK(GameObject go)
	{
		NGUITools.SetActive(m_MsgBox.gameObject, false);  

		if(m_OnBtnOK == null)
			return;
		// The callback is cleared before it runs, so a callback that opens a new message box keeps
		// its new callbacks, and each callback fires at most once.
		UIEventListener.VoidDelegate on = m_OnBtnOK;
		m_OnBtnOK = null;
		on(go);
	}

	public void OnBtnCanel(GameObject go)
	{
		NGUITools.SetActive(m_MsgBox.gameObject, false);  

		if(m_OnBtnCanel == null)
			return;
		UIEventListener.VoidDelegate on = m_OnBtnCanel;
		m_OnBtnCanel = null;
		on(go);
	}

	public void ShowMsg(string szMsg,
	                    string szBtnOK, 
	                    string szBtnCanel,
	                    UIEventListener.VoidDelegate onOK,
	                    UIEventListener.VoidDelegate onCanel
	                    )
	{
		// Replaces any callbacks still pending from an earlier message.
		m_OnBtnOK = onOK;
		m_OnBtnCanel = onCanel;

		m_MsgInfo.text = szMsg;
		m_BtnOkInfo.text = szBtnOK;
		m_BtnCanelInfo.text = szBtnCanel;
		NGUITools.SetActive(m_MsgBox.gameObject, true);  
	}
	#endregion
}
