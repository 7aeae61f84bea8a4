/*
 * Drives a reusable visual effect. It finds the child animators, particle systems, trails and
 * Delay components once, and PlayAnimation restarts them all together. Each frame it can follow a
 * target transform and checks whether everything has finished. When play ends, or when a collision
 * effect is hidden by RepresentMgr's show-all flag, it calls the registered end callback with the
 * stored parameter. ClearEffectPlay detaches the effect from the NPC it follows and, when asked to
 * reset, restores the defaults so the effect can be played again.
 */
using UnityEngine;

public class EffectPlay : MonoBehaviour
{
	Animator[] m_EffectAni;
	ParticleSystem[] m_AllParticleSystem;
	MeleeWeaponTrail[] m_MeleeTrail;
	Delay[] m_Delay;
	
	/// <summary>
	/// Slot 0 holds the end callback and slot 1 its parameter; a non-null array also marks InitInfo
	/// as done.
	/// </summary>
	object[] m_OnEndEvent;
	
	/// <summary>
	/// Frames since the last play; UpdateEnd checks for completion only on even frames after the
	/// second.
	/// </summary>
	int m_nCount = 0;
	/// <summary>
	/// Summed particle time from the previous completion check, used to detect when playback time
	/// stops advancing.
	/// </summary>
	public float m_fParticleTime = 0;
	public Transform m_Target = null;
	public int m_nFollowNpc = 0;
	public Vector3 m_VeExtPos;
	public bool m_bCollEffect = false;
	public Vector3 m_veOrgSize;
	public float m_fCurSpeed = 1.0f;
	/// <summary>
	/// Factor already applied to particle start sizes, kept so a rescale can divide it back out.
	/// </summary>
	float m_fScaleSize = 1.0f;
	
	void Awake()
	{
		InitInfo();
	}
	
	public void InitInfo()
	{
		// Awake and PlayAnimation both call this, so the lookups and defaults run only once.
		if(m_OnEndEvent != null)
		{
			return;
		}
		m_OnEndEvent = new object[2];
		m_Target = null;
		m_nFollowNpc = 0;
		m_nCount = 0;
		m_bCollEffect = false;
		m_veOrgSize = transform.localScale;
		m_fScaleSize = 1.0f;
		EffectDelayDelete[]  delayDeletes = gameObject.GetComponentsInChildren<EffectDelayDelete>(true);
		// Effects that destroy themselves through EffectDelayDelete are not tracked: this
		// component disables itself and its arrays stay null.
		if(delayDeletes != null && delayDeletes.Length > 0)
		{
			enabled = false;
			return;
		}
		
		// Passing includeInactive as true also finds children that a Delay has hidden.
		m_AllParticleSystem = gameObject.GetComponentsInChildren<ParticleSystem>(true);
		m_EffectAni = gameObject.GetComponentsInChildren<Animator>(true);
		m_MeleeTrail = gameObject.GetComponentsInChildren<MeleeWeaponTrail>(true);
		m_Delay = gameObject.GetComponentsInChildren<Delay>(true);
	}
	
	public void ResetParticleScaleSize( float fScale )
	{
		if( ToolFunction.ValueEqual(fScale,m_fScaleSize) )
		{
			return;
		}
		if( m_AllParticleSystem == null )
		{
			return ;
		}
		// The clamp keeps the stored factor above zero, because the next call divides by it.
		fScale = Mathf.Max(0.001f,fScale);
 
		int nPartCount = m_AllParticleSystem.Length;
		for( int i = 0; i < nPartCount; ++i )
		{
			ParticleSystem part = m_AllParticleSystem[i];
			if( part != null )
			{
				// Divide out the old factor and apply the new one; for example, size 3 at factor
				// 1.5 rescaled to 2 gives 3/1.5*2 = 4.
				part.startSize = part.startSize/m_fScaleSize*fScale;
			}
		}
		m_fScaleSize = fScale;
	}
	
	/// <summary>
	/// Only a positive ID that has a live NpcRepresent is followed; the representative records this
	/// effect so ClearEffectPlay can unlink it later.
	/// </summary>
	public void FollowNpc( int nNpcID )
	{
		if( nNpcID <= 0 )
		{
			return ;
		}
		NpcRepresent rep = RepresentMgr.GetNpcRepresent(nNpcID);
		if( rep == null )
		{
			return ;
		}
		
		m_nFollowNpc = nNpcID;
		m_Target = rep.m_ModeEffectRoot;
		rep.AddFollowEffect(this);
	}
	
	void Update()
	{
		if(m_Target)
		{
			transform.position = m_Target.position+m_VeExtPos;
		}
		UpdateEnd();
	}
	
	public void ClearEffectPlay( bool bReset = false )
	{
		if( m_nFollowNpc > 0 )
		{
			NpcRepresent rep = RepresentMgr.GetNpcRepresent(m_nFollowNpc);
			if( rep != null )
			{
				rep.RemoveFollowEffect(this);
			}
			m_nFollowNpc = 0 ;
		}
		
		// A reset returns the fields to their Awake-time values for reuse; the fresh array also
		// drops any registered callback, so it must be registered again.
		if( bReset )
		{
			m_Target = null;
			m_nFollowNpc = 0 ;
			m_nCount = 0;
			m_bCollEffect = false;
			m_fCurSpeed = 1.0f;
			m_fParticleTime = 0.0f;
			m_VeExtPos = new Vector3(0f,0f,0f);
			m_OnEndEvent = new object[2];
			transform.localScale = m_veOrgSize;
		}
	}
	
	void OnDestroy()
	{
		if( Main.m_bQuit )
		{
			return ;
		}
		ClearEffectPlay(false);
		m_Target = null;
	}
	
	/// <summary>
	/// Writes into m_OnEndEvent, so it needs InitInfo to have run first.
	/// </summary>
	public void RegisterEndCallback(OnEffectPlayEndEvent Callback,object Param)
	{
		m_OnEndEvent[0] = Callback;
		m_OnEndEvent[1] = Param;
	}
	
	/// <summary>
	/// Restarts animators at normalized time 0 and restarts particles and delays; resetting
	/// m_fParticleTime and m_nCount restarts end detection.
	/// </summary>
	public void PlayAnimation(float fSpeed = 1.0f)
	{
		InitInfo();
		
		if (m_EffectAni != null)
		{
			int nCnt = m_EffectAni.Length;
			for (int i = 0; i < nCnt; ++i)
			{
				m_EffectAni[i].Play(0, -1, 0f);
				m_EffectAni[i].speed = fSpeed;
			}
		}
		if (m_AllParticleSystem != null)
		{
			int nCnt = m_AllParticleSystem.Length;
			for (int i = 0; i < nCnt; ++i)
			{
				m_AllParticleSystem[i].Play();
				m_AllParticleSystem[i].playbackSpeed = fSpeed;
			}
		}
		if (m_Delay != null)
		{
			int nCnt = m_Delay.Length;
			for (int i = 0; i < nCnt; ++i)
			{
				m_Delay[i].PlayDelay();
			}
		}
		m_fParticleTime = 0;
		m_fCurSpeed = fSpeed;
		m_nCount = 0;
	}
	
	/// <summary>
	/// The effect counts as ended only when no Delay is waiting, no animator is within its first
	/// loop, no trail is enabled, the particles are done, and this object is active.
	/// </summary>
	bool IsPlayEnd()
	{
		if (m_Delay != null)
		{
			for (int i = 0; i < m_Delay.Length; ++i)
			{
				Delay delay = m_Delay[i];
				if (delay.enabled)
				{
					return false;
				}
			}
		}
		if (m_EffectAni != null)
		{
			for (int i = 0; i < m_EffectAni.Length; ++i)
			{
				AnimatorStateInfo info = m_EffectAni[i].GetCurrentAnimatorStateInfo(0);
				// A normalized time in (0.0001, 1] means the clip is mid-play; a value past 1 or
				// near 0 counts as finished.
				if (info.normalizedTime > 0.0001f &&
					info.normalizedTime <= 1.0f)
				{
					return false;
				}
			}
		}
		if (m_MeleeTrail != null)
		{
			int nNum = m_MeleeTrail.Length;
			for (int i = 0; i < nNum; ++i)
			{
				MeleeWeaponTrail oTrail = m_MeleeTrail[i];
				if (oTrail.enabled)
				{
					return false;
				}
			}
		}
		bool bEnd = CheckParticlePlayEnd();
		if (!bEnd)
		{
			return false;
		}

		if( !gameObject.activeSelf )
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// With no systems, or none playing, the particles count as done. While live particles remain,
	/// or no time has been recorded yet, they count as unfinished. After that they are done once
	/// the summed time stops advancing.
	/// </summary>
	bool CheckParticlePlayEnd()
	{
		if ( m_AllParticleSystem == null)
		{
			return true;
		}
		float fParticleTime = 0;
		bool bParticlePlay = false;
		int nParticleCount = 0;
		int nParCount = m_AllParticleSystem.Length;
		if( nParCount <= 0 )
		{
			return true ;
		}
		for( int i = 0; i < m_AllParticleSystem.Length; ++i )
		{
			if( m_AllParticleSystem[i].isPlaying )
			{
				bParticlePlay = true;
			}
			fParticleTime += m_AllParticleSystem[i].time;
			nParticleCount += m_AllParticleSystem[i].particleCount;
		}
		if( !bParticlePlay )
		{
			return true ;
		}
		if( m_fParticleTime <= 0.0001f || nParticleCount > 0 )
		{
			m_fParticleTime = fParticleTime;
			return false ;
		}
		
		// For example, a stored 1.2 and a current 1.2 mean done, while a current 1.4 is stored and
		// the check waits; a drop in time, as on a loop restart, also counts as done.
		if( m_fParticleTime > fParticleTime ||
			ToolFunction.ValueEqual(m_fParticleTime , fParticleTime) )
		{
			return true ;
		}
		m_fParticleTime = fParticleTime ;
		return false ;
	}

	void UpdateEnd()
	{
		++m_nCount;
		bool bCallbackEnd = false;
		// The first full check can happen on frame 4, and only when a callback exists, because
		// IsPlayEnd queries every child component.
		if (m_nCount > 2 && (m_nCount % 2 == 0) && m_OnEndEvent[0] != null && IsPlayEnd() )
		{
			bCallbackEnd = true;
		}
		// A collision effect ends at once when show-all is off, whatever its play state.
		if( !bCallbackEnd && m_bCollEffect && !RepresentMgr.m_bShowAllObj )
		{
			bCallbackEnd = true;
		}
		
		if( bCallbackEnd && m_OnEndEvent[0] != null )
		{
			OnEffectPlayEndEvent callback = (OnEffectPlayEndEvent)m_OnEndEvent[0];
			if (callback != null)
			{
				callback(this,m_OnEndEvent[1]);
			}
		}
	}
}
