/*
 * Per-GameObject sound bookkeeping added by SoundManager.CheckSoundObj. m_SoundEvent holds plays
 * queued by async ID while a bank loads, and m_PlaySound holds the sound IDs already posted.
 * OnDestroy uses both: it withdraws the queued plays and stops the posted ones.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundObj : MonoBehaviour 
{
    public Dictionary<int, SoundTemplate> m_SoundEvent;
    HashSet<int> m_PlaySound;

    public void Init()
    {
        m_SoundEvent = new Dictionary<int, SoundTemplate>();
        m_PlaySound = new HashSet<int>();
    }

    public void AddPlaySound(int nSoundID)
    {
        m_PlaySound.Add(nSoundID);
    }

    public void RemoveSound(int nSoundID)
    {
        if (!m_PlaySound.Contains(nSoundID))
        {
            return;
        }

        m_PlaySound.Remove(nSoundID);
    }

    void OnDestroy ()
    {
        if (Main.m_bQuit)
        {
            return;
        }

        List<int> DelId = new List<int>(m_SoundEvent.Keys);
        int Count = DelId.Count;
        for (int i = 0; i < Count; ++i)
        {
            int nId = DelId[i];
            SoundTemplate SoundTemp = m_SoundEvent[nId];
            SoundManager.RemoveAsyncObj(SoundTemp.m_szBank, nId);
        }

        foreach (int nSoundID in m_PlaySound)
        {
            // bRemoveSelf is false so StopSound does not change m_PlaySound while it is being
            // enumerated.
            SoundManager.StopSound(nSoundID, gameObject, 1, false);
        }

        m_PlaySound.Clear();
        m_SoundEvent.Clear();
    }
}
