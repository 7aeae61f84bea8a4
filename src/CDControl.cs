/*
 * Drives a cooldown overlay. SetCDControl starts a countdown on a UISprite. Each frame, Update
 * sets the sprite's fill to the fraction of time left and the optional label to the whole seconds
 * left. When time runs out, it hides both and clears the state.
 */
using UnityEngine;

public class CDControl : MonoBehaviour {

	public UILabel	m_Label;
    /// <summary>
    /// Inverts the fill so it grows from empty to full instead of shrinking.
    /// </summary>
    public bool m_bInvert = false;

    private UISprite m_Sprite;
	private float m_fEndTime = 0f;
	private float m_fTotalTime = 0f;
	
	/// <summary>
	/// Passing a left time of 0 or less, a total of 0 or less, or no sprite hides the overlay (the
	/// given sprite, if any, and the label) and resets its state.
	/// </summary>
	public void SetCDControl(UISprite Sprite, float fLeftTime, float fTotalTime)
	{
        m_Sprite = Sprite;
		m_fEndTime = Time.time + fLeftTime;
		m_fTotalTime = fTotalTime;



        if (m_Sprite != null && m_fTotalTime > 0 && m_fEndTime > Time.time)
        {
            NGUITools.SetActive(m_Sprite.gameObject, true);
            if (m_Label)
                NGUITools.SetActive(m_Label.gameObject, true);

        }
        else
        {
            if (m_Sprite != null)
                NGUITools.SetActive(m_Sprite.gameObject, false);
            if (m_Label)
                NGUITools.SetActive(m_Label.gameObject, false);
            m_Sprite = null;
            m_fEndTime = 0f;
            m_fTotalTime = 0f;
        }
	}

	void Update()
	{
       
        if (m_Sprite != null && m_fTotalTime > 0 && m_fEndTime > Time.time)
		{
            // For a 10 second total with 2.5 seconds left this is 0.25, giving a fill of 0.25, or
            // 0.75 when inverted.
            float fLeftRate = (m_fEndTime - Time.time) / m_fTotalTime;
            
            if( m_bInvert )
                m_Sprite.fillAmount = 1f - fLeftRate;
            else
                m_Sprite.fillAmount = fLeftRate;



            if(m_Label)
			{
                // Rounds down and adds one, so 2.5 seconds left shows 3 and the last second shows
                // 1 rather than 0.
                int nShow = (int)(m_fEndTime - Time.time) + 1;
                m_Label.text = nShow.ToString();
                
            }
		}
        else if (m_Sprite)
        {
            NGUITools.SetActive(m_Sprite.gameObject, false);
            m_Sprite = null;
            m_fEndTime = 0f;
            m_fTotalTime = 0f;
            if (m_Label)
                NGUITools.SetActive(m_Label.gameObject, false);
        }
	}
}
