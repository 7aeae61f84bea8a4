/*
 * Keeps a smoothed logical frame timestamp and plays back values recorded against it with a fixed
 * delay. UpdateFrameInterval advances m_slfFrameTickCount from the game's logic tick time.
 * XPositionFrameBuffer and XSimpleFrameBuffer stamp each recorded value with that timestamp in a
 * 16-slot ring, and on Update they interpolate between the two records that bracket the current
 * tick minus m_fDelayTick. Both buffers therefore depend on UpdateFrameInterval being called as
 * frames arrive.
 */
using UnityEngine;

public static class FrameInterpolation
{
    /// <summary>
    /// Timestamp that recorded samples are tagged with; UpdateFrameInterval only ever moves it
    /// forward.
    /// </summary>
    public static double m_slfFrameTickCount = 0;

    /// <summary>
    /// Weight kept by the old interval in the smoothing average; each new elapsed time contributes
    /// 1 - 0.95 = 0.05.
    /// </summary>
    private static float m_lfK = 0.95f;
    private static float m_fDiffInter = 2.0f;
    private static float m_fFixFrameInterval = 66;
    private static double m_lfFrameInterval = 66;

    public static int m_nFPS = 15;
    public static float m_fDelayTick = 80; //80ms
    /// <summary>
    /// Scale applied to stored values and removed again on Update; W shares the Z factor.
    /// </summary>
    public static float m_fRationX = 32;
    public static float m_fRationY = 28;
    public static float m_fRationZ = 16;
    public static float m_fScaleDeltaFrame = 0.9f;

    public static void Init(int nFPS)
    {
        m_lfFrameInterval = 1000.0f / nFPS;
        m_slfFrameTickCount = 0;
        m_fFixFrameInterval = 1000.0f / nFPS;
        m_nFPS = nFPS;
    }

    public static double GetTickCount()
    {
        return GameWorld.m_nLogicTickTime;
    }

    /// <summary>
    /// Advances the timestamp by one interval per call when the logic clock is roughly on schedule,
    /// and snaps it to the clock when the clock has drifted by more than an interval.
    /// </summary>
    public static void UpdateFrameInterval()
    {
        double lfCount = GetTickCount();
        double lfElapsed = lfCount - m_slfFrameTickCount;
        double lfDeltaFrame = lfElapsed - m_lfFrameInterval;

        // Example with an interval of 66.67 and an elapsed time of 70: 66.67 * 0.95 + 70 * 0.05 =
        // 66.83, which is within 2 of the fixed interval and is taken; a value 2 or more away is
        // ignored.
        double lfValue = m_lfFrameInterval * m_lfK + lfElapsed  * (1.0 - m_lfK);
        if (System.Math.Abs(lfValue - m_fFixFrameInterval) < m_fDiffInter)
        {
            m_lfFrameInterval = lfValue;
        }

        int nMax = 30;
        double lfNewCount;
        do
        {
            if (System.Math.Abs(lfDeltaFrame) > m_lfFrameInterval)
            {
                // An elapsed time below zero or above two intervals snaps the stamp to the clock.
                lfNewCount = lfCount;
            }
            else
            {
                // Otherwise the candidate is the previous stamp plus the interval from before this
                // call's smoothing; for example, a previous stamp of 1000 and a clock of 1070 give
                // 1066.67.
                lfNewCount = lfCount - lfDeltaFrame;
            }
            // A candidate at or behind the current stamp is refused; after 30 shrinking retries
            // with no forward candidate the stamp stays unchanged, so it never moves backward.
            if (lfNewCount > m_slfFrameTickCount)
            {
                m_slfFrameTickCount = lfNewCount;
                return;
            }

            lfDeltaFrame *= m_fScaleDeltaFrame;
            nMax -= 1;
        } while (nMax > 0);
    }
}



/// <summary>
/// Ring of the last 16 position samples with their timestamps; SetPosition records them and Update
/// writes the delayed, interpolated result into m_fX to m_fW.
/// </summary>
public class XPositionFrameBuffer
{
    private XPositionFrameData[] m_FrameData;
    /// <summary>
    /// Count of records ever written; this count modulo the array length is the next slot to fill.
    /// </summary>
    private int m_nLastRecord;

	private int m_nRecordCount;

	public XPositionFrameBuffer()
	{
        m_FrameData = new XPositionFrameData[16];

		m_FrameData[0].m_lfTickCount = 0;
		m_FrameData[0].m_fX = 0.0f;
		m_FrameData[0].m_fY = 0.0f;
		m_FrameData[0].m_fZ = 0.0f;
        m_FrameData[0].m_fW = 0.0f;

		m_nLastRecord = 0;
		m_nRecordCount = 0;

		m_fX = 0;
		m_fY = 0;
		m_fZ = 0;
        m_fW = 0;
	}

    public float m_fX;
    public float m_fY;
    public float m_fZ;
    public float m_fW;

	public void Reset()
	{
		m_FrameData[0].m_lfTickCount = 0;
		m_FrameData[0].m_fX = 0.0f;
		m_FrameData[0].m_fY = 0.0f;
		m_FrameData[0].m_fZ = 0.0f;
        m_FrameData[0].m_fW = 0.0f;

		m_nLastRecord = 0;
		m_nRecordCount = 0;
	}

	public void SetPosition(float fX, float fY, float fZ, float fW = 0.0f)
	{
		if (m_nRecordCount < m_FrameData.Length)
		{
			m_nRecordCount++;
		}

		int nMaxRecord = m_FrameData.Length;
		int nCurIndex = m_nLastRecord % nMaxRecord;

		m_FrameData[nCurIndex].m_lfTickCount = FrameInterpolation.m_slfFrameTickCount;
		m_FrameData[nCurIndex].m_fX = fX * FrameInterpolation.m_fRationX;
		m_FrameData[nCurIndex].m_fY = fY * FrameInterpolation.m_fRationY;
        m_FrameData[nCurIndex].m_fZ = fZ * FrameInterpolation.m_fRationZ;
        m_FrameData[nCurIndex].m_fW = fW * FrameInterpolation.m_fRationZ;
        m_nLastRecord++;
	}

	public void Update()
	{
		int nFrameIndex;
		int nUseIndex = 0;
		int nNextUseIndex = 0;
		double lfTickCount = FrameInterpolation.GetTickCount() - FrameInterpolation.m_fDelayTick;

		int nMaxRecord = m_FrameData.Length;

		if(m_nRecordCount == 0)
		{
			 m_fX = 0;
			 m_fY = 0;
			 m_fZ = 0;
			 m_fW = 0;
			return;
		}

		/// find index
		nFrameIndex = m_nLastRecord - m_nRecordCount;
		// Logical indices run from the oldest kept record to the newest, m_nLastRecord - 1; after
		// 20 writes that is 4 to 19, stored in slots 4 to 15 and then 0 to 3.
		int nMaxUseFrame = m_nLastRecord - 1;

		int i = nFrameIndex;
		// Looks for consecutive records whose timestamps bracket the playback time; if no pair
		// does, i ends at the newest index.
		for(; i < nMaxUseFrame; ++i)
		{
			nUseIndex = i % nMaxRecord;
			nNextUseIndex = (i + 1) % nMaxRecord;
			if(lfTickCount >= m_FrameData[nUseIndex].m_lfTickCount && lfTickCount < m_FrameData[nNextUseIndex].m_lfTickCount)
			{
				break;
			}
		}

		// When i stopped early a bracket was found and the value is interpolated linearly; for
		// example, halfway between x values of 10 and 20 gives 15.
		if(i != m_nLastRecord - 1)
		{
			double lfCurTime = lfTickCount - m_FrameData[nUseIndex].m_lfTickCount;
			double lfTotalTime = m_FrameData[nNextUseIndex].m_lfTickCount - m_FrameData[nUseIndex].m_lfTickCount;
            if (lfTotalTime >= 0.001f)
            {
                m_fX = (float)(lfCurTime * (m_FrameData[nNextUseIndex].m_fX - m_FrameData[nUseIndex].m_fX) / lfTotalTime + m_FrameData[nUseIndex].m_fX);
                m_fY = (float)(lfCurTime * (m_FrameData[nNextUseIndex].m_fY - m_FrameData[nUseIndex].m_fY) / lfTotalTime + m_FrameData[nUseIndex].m_fY);
                m_fZ = (float)(lfCurTime * (m_FrameData[nNextUseIndex].m_fZ - m_FrameData[nUseIndex].m_fZ) / lfTotalTime + m_FrameData[nUseIndex].m_fZ);
                m_fW = (float)(lfCurTime * (m_FrameData[nNextUseIndex].m_fW - m_FrameData[nUseIndex].m_fW) / lfTotalTime + m_FrameData[nUseIndex].m_fW);
            }
            else
            {
                m_fX = m_FrameData[nNextUseIndex].m_fX;
                m_fY = m_FrameData[nNextUseIndex].m_fY;
                m_fZ = m_FrameData[nNextUseIndex].m_fZ;
                m_fW = m_FrameData[nNextUseIndex].m_fW;
            }
		}
		else
		{
			nUseIndex = nFrameIndex % nMaxRecord;
			// Without a bracket, the oldest record is held when the playback time lies before it
			// and the newest is held otherwise; a single record always lands here.
			if(lfTickCount < m_FrameData[nUseIndex].m_lfTickCount)
			{
				m_fX = m_FrameData[nUseIndex].m_fX;
                m_fY = m_FrameData[nUseIndex].m_fY;
                m_fZ = m_FrameData[nUseIndex].m_fZ;
                m_fW = m_FrameData[nUseIndex].m_fW;
			}
			else
			{
                nUseIndex = nMaxUseFrame % nMaxRecord;
				m_fX = m_FrameData[nUseIndex].m_fX;
                m_fY = m_FrameData[nUseIndex].m_fY;
                m_fZ = m_FrameData[nUseIndex].m_fZ;
                m_fW = m_FrameData[nUseIndex].m_fW;
			}
        }

        // Divides out the scale applied in SetPosition, so results come back in the caller's units
        // as long as the ratios are unchanged.
        m_fX = m_fX / FrameInterpolation.m_fRationX;
        m_fY = m_fY / FrameInterpolation.m_fRationY;
        m_fZ = m_fZ / FrameInterpolation.m_fRationZ;
        m_fW = m_fW/FrameInterpolation.m_fRationZ;
    }
}


/// <summary>
/// Same delayed ring buffer as XPositionFrameBuffer, but for one scalar scaled by m_fRationX.
/// </summary>
public class XSimpleFrameBuffer
{
    private XSimpleFrameData[] m_FrameData;
    private int m_nLastRecord;

    private int m_nRecordCount;

    public XSimpleFrameBuffer()
    {
        m_FrameData = new XSimpleFrameData[16];

        m_FrameData[0].m_lfTickCount = 0;
        m_FrameData[0].m_fValue = 0.0f;

        m_nLastRecord = 0;
        m_nRecordCount = 0;

        m_fValue = 0;
    }

    public float m_fValue;
    public void Reset()
    {
        m_FrameData[0].m_lfTickCount = 0;
        m_FrameData[0].m_fValue = 0.0f;

        m_nLastRecord = 0;
        m_nRecordCount = 0;
    }

    public void SetValue(float fValue)
    {
        if (m_nRecordCount < m_FrameData.Length)
        {
            m_nRecordCount++;
        }

        int nMaxRecord = m_FrameData.Length;
        int nCurIndex = m_nLastRecord % nMaxRecord;

        m_FrameData[nCurIndex].m_lfTickCount = FrameInterpolation.m_slfFrameTickCount;
        m_FrameData[nCurIndex].m_fValue = fValue * FrameInterpolation.m_fRationX;
        m_nLastRecord++;
    }

    public void Update()
    {
        int nFrameIndex;
        int nUseIndex = 0;
        int nNextUseIndex = 0;
        double lfTickCount = FrameInterpolation.GetTickCount() - FrameInterpolation.m_fDelayTick;

        int nMaxRecord = m_FrameData.Length;

        if (m_nRecordCount == 0)
        {
            m_fValue = 0;
            return;
        }

        /// find index
        nFrameIndex = m_nLastRecord - m_nRecordCount;
        int nMaxUseFrame = m_nLastRecord - 1;

        int i = nFrameIndex;
        for (; i < nMaxUseFrame; ++i)
        {
            nUseIndex = i % nMaxRecord;
            nNextUseIndex = (i + 1) % nMaxRecord;
            if (lfTickCount >= m_FrameData[nUseIndex].m_lfTickCount && lfTickCount < m_FrameData[nNextUseIndex].m_lfTickCount)
            {
                break;
            }
        }

        if (i != m_nLastRecord - 1)
        {
            double lfCurTime = lfTickCount - m_FrameData[nUseIndex].m_lfTickCount;
            double lfTotalTime = m_FrameData[nNextUseIndex].m_lfTickCount - m_FrameData[nUseIndex].m_lfTickCount;
            if (lfTotalTime >= 0.001f)
            {
                m_fValue = (float)(lfCurTime * (m_FrameData[nNextUseIndex].m_fValue - m_FrameData[nUseIndex].m_fValue) / lfTotalTime + m_FrameData[nUseIndex].m_fValue);
            }
            else
            {
                m_fValue = m_FrameData[nNextUseIndex].m_fValue;
            }
        }
        else
        {
            nUseIndex = nFrameIndex % nMaxRecord;
            if (lfTickCount < m_FrameData[nUseIndex].m_lfTickCount)
            {
                m_fValue = m_FrameData[nUseIndex].m_fValue;
            }
            else
            {
                nUseIndex = nMaxUseFrame % nMaxRecord;
                m_fValue = m_FrameData[nUseIndex].m_fValue;
            }
        }

        m_fValue = m_fValue / FrameInterpolation.m_fRationX;
    }
}
