/*
 * Animates a progress bar over several levels. PlayAni turns the start and end into one continuous
 * value whose integer part counts levels gained. Update raises it by a fixed step each frame and
 * writes the level, the percent and the bar fill.
 */
using UnityEngine;

public class ProgressBarAni : MonoBehaviour
{
    public UILabel m_Level;
    public UILabel m_Percent;

    private int m_nBeginLevel = 0;

    private float m_fBeginPercent = 0.0f;

    private float m_fEndPercent = 0.0f;

    private float m_fCurPercent = 0.0f;

    private bool m_bProgress = false;

	// Update is called once per frame
	void Update ()
    {
        if (!m_bProgress)
        {
            return;
        }

        m_fCurPercent += 0.01f;
        if (m_fCurPercent >= m_fEndPercent)
        {
            m_bProgress = false;
        }

        int nCurLevel = (int)Mathf.Floor(m_fCurPercent);

        if (m_Level)
        {
            m_Level.text = (nCurLevel + m_nBeginLevel).ToString();
        }
        
        float fShowPercent = m_fCurPercent - nCurLevel;
        if (m_Percent)
        {
            m_Percent.text = Mathf.Floor(fShowPercent * 100) + "%";
        }

        UIProgressBar bar = gameObject.GetComponent<UIProgressBar>();
        bar.value = fShowPercent;
    }

    public void PlayAni(int nBegin, int nEnd, float fBeginPercent, float fEndPercent)
    {
        m_nBeginLevel = nBegin;
        m_fBeginPercent = fBeginPercent;
        // Example: level 3 at 0.5 to level 5 at 0.2 gives 2.2, so the value runs from 0.5 to 2.2
        // and the level label ends at 5.
        m_fEndPercent = (nEnd - nBegin) + fEndPercent;
        if (m_fEndPercent > m_fBeginPercent)
        {
            m_fCurPercent = m_fBeginPercent;
            m_bProgress = true;
        }
    }
}
