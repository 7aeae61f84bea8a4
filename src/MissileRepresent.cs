/*
 * Represents one missile. UpdateRepData copies its state from an unmanaged buffer that
 * CreatedRepDataPtr allocates and RemoveRepDataPtr frees. UpdatePos turns that state's grid
 * coordinates into a smoothed world target, and Update applies the target through a frame buffer
 * while easing rotation toward the destination. Visuals load asynchronously by resource ID and are
 * parented under this object once loading finishes.
 */
using UnityEngine;
using System.Runtime.InteropServices;

[AddComponentMenu("")]
public class MissileRepresent : MonoBehaviour
{
	/// <summary>
	/// Key that the load callback uses to find this missile again through RepresentMgr.
	/// </summary>
	[HideInInspector]
	public int m_nMissileID = 0;
	
	/// <summary>
	/// UpdatePos writes target positions into it, and Update copies its m_fX, m_fY and m_fZ to the
	/// transform each frame.
	/// </summary>
	XPositionFrameBuffer m_PosFrame;
	
	public MissileRepresentData m_RepData;
	public System.IntPtr m_RepDataPtr = System.IntPtr.Zero;
	public Transform m_Transform;
	Vector3 m_vePos;
	public bool m_bNoChangeDir;
	public int m_nLaunchNpcID;
	
	public GameObject m_RepObj;
	
	/// <summary>
	/// Last accepted ground height; a value of 0 or below means none has been recorded yet.
	/// </summary>
	float m_fLastHeight = 0;
	
	#region rotate
	public float m_fDirRotaSpeed;
	Quaternion m_quatRotate;
	Quaternion m_quatDstRotate;
	/// <summary>
	/// Destination used by the last ChangeDir; when m_RepData's destination differs, a new turn
	/// starts.
	/// </summary>
	int m_nDstX;
	int m_nDstY;
	#endregion
	
	public void Init()
	{
        m_Transform = gameObject.transform;
		m_RepObj = null;
		m_nLaunchNpcID = 0;
		m_bNoChangeDir = false;
		m_PosFrame = new XPositionFrameBuffer();
		m_RepData = new MissileRepresentData();
		// Survives scene loads; Update skips work while a scene is loading.
		DontDestroyOnLoad(gameObject);
		m_RepDataPtr = System.IntPtr.Zero;
		m_fLastHeight = 0;
		m_fDirRotaSpeed = 0;
		m_nDstX = 0;
		m_nDstY = 0;
		m_quatRotate = new Quaternion();
		m_quatDstRotate = new Quaternion();
	}
	
	
	public void LoadRes()
	{
	}
	
	/// <summary>
	/// A static callback that looks the missile up by the ID in param[0], so nothing happens if the
	/// missile was removed before the load completed.
	/// </summary>
	static void OnFinishMissileRes( System.Object obj , System.Object param )
	{
		if( obj == null )
		{
			Debug.LogError("Error Obj Is Null");
			return ;
		}
		
		object[] DataArray = (object[])param;
		
		int nMissileID = (int)DataArray[0];
		
		MissileRepresent rep = RepresentMgr.GetMissileRepresent(nMissileID);
		if( rep == null )
		{
			return ;
		}
		
		// The new visual takes the old one's active state, so a hidden missile stays hidden; the
		// old visual is recycled.
		bool bAct = true;
		if( rep.m_RepObj != null )
		{
			bAct = rep.m_RepObj.activeSelf;
			PreloadResource.RecycleGameObject(rep.m_RepObj);
			rep.m_RepObj = null;
		}

		GameObject objClone = (GameObject)Object.Instantiate((GameObject)obj);
		objClone.transform.parent = rep.transform;
		objClone.transform.localPosition = new Vector3(0.0f,0.0f,0.0f);
		objClone.transform.localRotation = Quaternion.identity;
		rep.m_RepObj = objClone;
		rep.m_RepObj.SetActive(bAct);
		// Moves the visual onto the launching NPC's layer.
		NpcRepresent OwnerRepresent = RepresentMgr.GetNpcRepresent(rep.m_nLaunchNpcID);
		if( OwnerRepresent != null )
		{
			OwnerRepresent.ChangeObjToSelfLayer(rep.m_RepObj);
		}
	}
	
	public void ChangeRes(int nResID)
	{
		// Chooses the low-res effect when the launcher uses low-res NPCs; an unknown resource logs
		// an error and returns.
		bool bLowRes = RepresentMgr.IsUseLowResNpcByID(m_nLaunchNpcID);
		string szEffectRes = RepresentSetting.GetEffectRes(nResID,bLowRes);
		if( szEffectRes == null )
		{
			Debug.LogError("No ChangeRes Effect Res"+nResID);
			return ;
		}
		ResourceLoader.OnFinishEventHandler callback = new ResourceLoader.OnFinishEventHandler(OnFinishMissileRes);
		ResourceLoader.LoadResourceAsync(szEffectRes, callback, new object[]{ m_nMissileID } );
	}
	
	public void UpdatePos()
	{
		// Grid cells times LOGIC_POS_CELL plus the map origin; with a cell size of 0.5 and origin
		// 100, m_nX 10 gives 105.
		float fXVal = m_RepData.m_nX * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.x;
		float fZVal = m_RepData.m_nY * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.z;
		float fHeightVal = m_RepData.m_nHeight * GameDataDef.LOGIC_POS_CELL;
		float fYVal = GetHeight(fXVal,fZVal);
		// Smooths ground height. The first sample is accepted, a jump of 0.5 or more keeps the old
		// height, and a smaller change is accepted; for example, from 3.0 a sample of 3.7 stays at
		// 3.0 but 3.3 is taken.
		if( m_fLastHeight <= 0 )
		{
			m_fLastHeight = fYVal;
		}
		else if( Mathf.Abs(m_fLastHeight-fYVal) >= 0.5f )
		{
			fYVal = m_fLastHeight;
		}
		else
		{
			m_fLastHeight = fYVal;
		}
		
		// Flight height is added after smoothing, so only the ground part is filtered.
		m_PosFrame.SetPosition(fXVal,fYVal+fHeightVal,fZVal,0);
		
		//rota
		if( m_nDstX != m_RepData.m_nDstX || m_nDstY != m_RepData.m_nDstY )
		{
			// With direction changes turned off, m_nDstX and m_nDstY are never updated, so this
			// comparison stays true on later calls.
			if( !m_bNoChangeDir )
			{
				ChangeDir(m_RepData.m_nDstX,m_RepData.m_nDstY,RepresentSetting.m_NpcRepSet.m_fMissileRoateSpeed);
			}
		}
	}

		
	public void ChangeDir( int nDstX , int nDstY , float fRotateSpeed )
	{
		if (m_RepData.m_nX == m_RepData.m_nDstX && m_RepData.m_nY == m_RepData.m_nDstY)
		{
			// At the destination, face the stored direction, scaled from 0..MAX_DIR to degrees;
			// m_nDir equal to MAX_DIR/4 gives 90°.
			m_quatDstRotate = Quaternion.Euler(new Vector3(0, (float)m_RepData.m_nDir / GameDataDef.MAX_DIR * 360.0f, 0));
		}
		else
		{
			// Worked in grid units; the source carries the missile's height while the destination
			// sits at zero, so a raised missile looks downward.
			Vector3 vSrc = new Vector3(m_RepData.m_nX, m_RepData.m_nHeight, m_RepData.m_nY);
			Vector3 vDest = new Vector3(nDstX, 0.0f, nDstY);
			m_quatDstRotate = Quaternion.LookRotation(vDest - vSrc);
		}
		
		// Wrap the yaw difference into (-180, 180) and take its size; a target at 350° from 10°
		// gives 340, then -20, then 20.
		float fTurnAngle = m_quatDstRotate.eulerAngles.y - m_quatRotate.eulerAngles.y;
		if (fTurnAngle >= 180)
		{
			fTurnAngle -= 360;
		}
		if (fTurnAngle <= -180)
		{
			fTurnAngle += 360;
		}
		fTurnAngle %=181;
		fTurnAngle = Mathf.Abs(fTurnAngle);
		// Turns of 150° or more, or the first turn (no previous destination), snap at once.
		// Otherwise speed grows with the angle: 90° at rotate speed 2 gives MAX_DIR/2.
		if(fTurnAngle >= 150 || (m_nDstX==0&&m_nDstY==0))
		{
			m_fDirRotaSpeed = 0.0f;
			m_quatRotate = m_quatDstRotate;
			m_Transform.rotation = m_quatRotate;
		}
		else
		{
			m_fDirRotaSpeed = fRotateSpeed * Mathf.Abs(fTurnAngle) / 360.0f * GameDataDef.MAX_DIR;
		}
		
		m_nDstX = m_RepData.m_nDstX;
		m_nDstY = m_RepData.m_nDstY;
	}

	
	public void SetLaunchNpc( int nLaunchNpcID )
	{
		m_nLaunchNpcID = nLaunchNpcID;
		
		NpcRepresent OwnerRepresent = RepresentMgr.GetNpcRepresent(m_nLaunchNpcID);
		if( OwnerRepresent != null )
		{
			OwnerRepresent.ChangeObjToSelfLayer(gameObject);
		}
	}
	
	public void SetNoChangeDir( bool bNotChangeDir )
	{
		// A fixed direction matches the scene camera's yaw once; otherwise a huge speed makes the
		// next Lerp step exceed 1, which Quaternion.Lerp clamps, so the missile snaps to its
		// target.
		m_bNoChangeDir = bNotChangeDir;
		if( m_bNoChangeDir )
		{
			Camera cam = CameraMgr.s_CurSceneCamera;
			m_Transform.eulerAngles = new Vector3(0,cam.transform.eulerAngles.y,0);
		}
		if( !m_bNoChangeDir )
        {
            m_fDirRotaSpeed = 9999999f;
        }
	}
	
	public float GetHeight( float fX , float fY )
	{
		return SceneMgr.GetMapHeight(fX,fY,false);
	}

	public void Activity()
	{
		// Needs m_RepObj to be loaded; the visual is shown unless m_nMissileState is 1.
		if( !m_RepObj.activeSelf && m_RepData.m_nMissileState != 1 )
		{
			m_RepObj.SetActive(true);
		}
		UpdatePos();
	}

	#region rep data
	public void UpdateRepData()
	{
		if( m_RepDataPtr != System.IntPtr.Zero )
		{
			// Replaces m_RepData with a fresh copy unmarshaled from the buffer; it does nothing
			// while no buffer exists.
			m_RepData = (MissileRepresentData) Marshal.PtrToStructure( m_RepDataPtr , typeof(MissileRepresentData) );
		}
	}
	
	public void CreatedRepDataPtr()
	{
		if( m_RepDataPtr == System.IntPtr.Zero )
		{
			// Sized from m_RepData's marshaled layout and allocated only once, until
			// RemoveRepDataPtr frees it.
			m_RepDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(m_RepData)); 
		}
	}
	
	public void RemoveRepDataPtr()
	{
		if( m_RepDataPtr != System.IntPtr.Zero )
		{
			Marshal.FreeHGlobal(m_RepDataPtr); 
			// Clearing the pointer stops a second free and turns UpdateRepData into a no-op.
			m_RepDataPtr = System.IntPtr.Zero;
		}
	}
	#endregion
	
	void UpdateRotate()
    {
        //rotate
        if (m_fDirRotaSpeed > 0.01f)
        {
            // Each frame covers deltaTime*speed of the remaining angle; a speed of 10 at 0.02 s
            // covers 20%. The loop stops once the rotations compare equal.
            if (m_quatDstRotate == m_quatRotate)
            {
                m_fDirRotaSpeed = 0;
                return;
            }
            m_quatRotate = Quaternion.Lerp(m_quatRotate, m_quatDstRotate, Time.deltaTime * m_fDirRotaSpeed);
            m_Transform.rotation = m_quatRotate;
        }
    }
	
	void Update()
	{
		// No position or rotation is applied while a scene is loading.
		if( SceneMgr.s_bOnLoadingScene )
		{
			// If load scene, do not update
			return ;
		}
		m_PosFrame.Update();
		m_vePos.x = m_PosFrame.m_fX;
		m_vePos.z = m_PosFrame.m_fZ;
		m_vePos.y = m_PosFrame.m_fY;
		m_Transform.position = m_vePos;
		UpdateRotate();
	}
	
	public void ClearRep()
	{
		RemoveRepDataPtr();
	}
	
	void OnDestroy()
	{
	}
	
	
	public void PlaySound( int nSoundID )
	{
		SoundManager.PlayOtherSound(nSoundID);
	}
	
	public void StopSound( int nSoundID )
	{
		SoundManager.StopOtherSound(nSoundID);
	}
	
	public void SetVisible( bool bVisible )
	{
		if(gameObject.activeSelf == bVisible)
		{
			return;
		}
		gameObject.SetActive(bVisible );
	}
}
