/*
 * Base for time-driven transform animations: Start records the begin time and enters the running
 * state, and each Update call passes the elapsed time to OnUpdate until the total time has passed.
 */
using UnityEngine;

public class GameObjAniBase:IGameObjAni
{
    protected GameObjAniState m_eState;
    protected float m_fBeginTime;
    protected float m_fTotalTime;

    public GameObjAniBase()
    {

    }
    public void Start(float fTotalTime)
    {
        m_fBeginTime = Time.time;
        m_fTotalTime = fTotalTime;
        m_eState = GameObjAniState.Ani_Run;
    }

    /// <summary>
    /// Returns true once finished; the last running call still invokes OnUpdate with an elapsed
    /// time at or past the total, so subclasses can land exactly on the end.
    /// </summary>
    public bool Update(Transform transform)
    {
        bool ret = false;
        switch (m_eState)
        {
            case GameObjAniState.Ani_Finish:
                ret = true;
                break;
            case GameObjAniState.Ani_Run:
                float fPassTime = Time.time - m_fBeginTime;
                if (fPassTime >= m_fTotalTime)
                {
                    ret = true;
                    m_eState = GameObjAniState.Ani_Finish;
                }
                OnUpdate(transform, fPassTime);
                break;
            default:
                Debug.LogError("[GameObjAni] Update m_eState ERR !!! m_eState = " + m_eState.ToString());
                ret = false;
                break;
        }
        return ret;
    }

    protected virtual void OnUpdate(Transform transform, float fPassTime)
    {

    }

    public GameObjAniState GetState()
    {
        return m_eState;
    }
}
