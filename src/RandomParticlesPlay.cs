/*
 * Replays a particle effect at random intervals. Start plays it once and registers EffectEnd,
 * which hides the effect node and clears the playing flag when the effect finishes. Update plays
 * it again once the random due time has passed and the previous play has ended.
 */
using UnityEngine;
using System;

public class RandomParticlesPlay : MonoBehaviour
{
    public GameObject m_goParticles;    //播放的特效节点
    public int m_nRandomMaximumTime;    //随机时间的最大值
    float m_fRandomTime;                //间隔时间
    bool m_bPlay;
    EffectPlay m_scEffectPlay;

    void Start()
    {
        if (m_goParticles == null)
        {
            enabled = false;
            Debug.LogError("RandomParticlesPlay Is Null");
            return;
        }

        int nRandTime = UnityEngine.Random.Range(0, m_nRandomMaximumTime);
        // Integer Random.Range excludes its maximum, so the wait is a whole number of seconds from
        // 0 to m_nRandomMaximumTime - 1.
        m_fRandomTime = Time.realtimeSinceStartup + nRandTime;
        m_scEffectPlay = m_goParticles.AddComponent<EffectPlay>();
        m_scEffectPlay.PlayAnimation(1.0f);
        m_scEffectPlay.RegisterEndCallback(EffectEnd, this);
        m_bPlay = true;
    }

    void Update()
    {
        if (Time.realtimeSinceStartup > m_fRandomTime && !m_bPlay)
        {
            m_goParticles.SetActive(true);
            m_scEffectPlay.PlayAnimation(1.0f);
            m_bPlay = true;
            int nRandTime = UnityEngine.Random.Range(0, m_nRandomMaximumTime);
            m_fRandomTime = Time.realtimeSinceStartup + nRandTime;
        }
    }

    static void EffectEnd(EffectPlay EffPlay, object Param)
    {
        RandomParticlesPlay RandomParticlesPlayObj = (RandomParticlesPlay)Param;
        RandomParticlesPlayObj.m_bPlay = false;
        EffPlay.gameObject.SetActive(false);
    }
}
