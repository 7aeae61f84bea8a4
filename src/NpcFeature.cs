/*
 * Holds an NPC's visual parts in a grid of NpcPart objects, two layers by four parts (body, head,
 * weapon, horse), and applies bulk operations across them. Most visibility, animation and
 * per-frame work touches only the body and horse of layer 0. Head and weapon objects hang off the
 * body by slot name, and the body hangs off the horse when one exists. Unbind and ResetBind
 * methods detach and reattach those links, and the rebind methods reapply the stored visibility at
 * the end. NpcPartRes, declared below, holds a part's resource id, file names and attribute ids,
 * built directly or read from one tab-file row.
 */
using UnityEngine;
using System;
using Object	= UnityEngine.Object;

//角色外形绑定
public class NpcFeature 
{
    /// <summary>
    /// Layer is the first array index; only layer 0 is addressed by name, while layer 1 is reached
    /// only by loops that run to LAYER_COUNT.
    /// </summary>
    private const int LAYER_BODY  = 0;
    private const int LAYER_COUNT = 2;
    /// <summary>
    /// Part indices are the second array index. Loops that start at 1 skip PART_BODY, and those
    /// that also skip PART_HORSE act only on head and weapon.
    /// </summary>
    private const int PART_BODY   = 0;
    private const int PART_HEAD   = 1;
    private const int PART_WEAPON = 2;
    private const int PART_HORSE  = 3;
    private const int PART_COUNT  = 4;

	public NpcFeature()
	{
        // Every cell is filled here and m_NpcPart is never reassigned, so GetLayerPart returns
        // null only for out-of-range indices.
        m_NpcPart = new NpcPart[LAYER_COUNT, PART_COUNT];
		for (int nLayer = 0; nLayer < LAYER_COUNT; nLayer++)
		{
			for (int nPart = 0; nPart < PART_COUNT; nPart++)
			{
				m_NpcPart[nLayer, nPart] = new NpcPart(this);
			}
		}
        m_bSingleNpc = true;
        m_nLoadPartCount = 0;
		m_bVisible		= true;
		m_strCurAni		= string.Empty;
		m_fCurCrossFade = 0.0f;
		m_wrCurWrapMode	= WrapMode.Default;
		m_fCurSpeed		= 1.0f;
	}

    /// <summary>
    /// Feature-wide visibility: SetVisible combines it with each part's own flag, and UpdateMain
    /// does nothing while it is false.
    /// </summary>
    public bool m_bVisible;
    public bool m_bSingleNpc;
    private NpcPart[,] m_NpcPart;
    public int m_nLoadPartCount;
    public NpcRepresent m_NpcRep;
//---播放动作用的参数
    public String m_strCurAni;
	/// <summary>
	/// Together with m_strCurAni, these are the last arguments given to PlayMainAnimation. The
	/// constructor's empty name means a replay before any play call runs the default clip.
	/// </summary>
	public float m_fCurCrossFade;
	public WrapMode m_wrCurWrapMode;
    public float m_fCurSpeed;

	/// <summary>
	/// Reparents head and weapon objects, main and Ext, of both layers under GameObj, taking them
	/// off the body. Setting transform.parent keeps their world placement, and their saved slot
	/// names stay intact for ResetBindPartFromBody.
	/// </summary>
	public void UnbindPartFromBody(GameObject GameObj)
	{
		for (int nLayer = 0; nLayer < LAYER_COUNT; nLayer++)
		{
			for (int nPart = 1; nPart < PART_COUNT; nPart++)
			{
                if (nPart == PART_HORSE)
				{
					continue;
				}
                NpcPart CurPart = GetLayerPart(nPart, nLayer);
				if (CurPart == null)
				{
					continue;
				}
                if (CurPart.m_GameObject != null)
                {
                    CurPart.m_GameObject.transform.parent = GameObj.transform;
                }
                if (CurPart.m_GameObjectExt != null)
                {
                    CurPart.m_GameObjectExt.transform.parent = GameObj.transform;
                }
			}
		}
	}
    /// <summary>
    /// Returns early when there is no body object. Otherwise it reattaches head and weapon parts of
    /// both layers to the current body. It reuses m_szSlot and m_szSlotExt from the previous bind,
    /// and BindSubGameObjSlot skips parts that have no object.
    /// </summary>
    public void ResetBindPartFromBody()
    {
        GameObject GameObj = GetBodyGameObj();
        if (GameObj == null)
        {
            return;
        }

        for (int nLayer = 0; nLayer < LAYER_COUNT; nLayer++)
        {
            for (int nPart = 1; nPart < PART_COUNT; nPart++)
            {
                if (nPart == PART_HORSE)
                {
                    continue;
                }
                NpcPart CurPart = GetLayerPart(nPart, nLayer);
                if (CurPart == null)
                {
                    continue;
                }

                CurPart.BindGameObjSlot(GameObj, CurPart.m_szSlot);
                CurPart.BindGameObjExtSlot(GameObj, CurPart.m_szSlotExt);
            }
        }
        SetVisible(m_bVisible);
    }
	/// <summary>
	/// Moves the body under GameObj at zero local position and identity local rotation. This is the
	/// counterpart of ResetBindPartFromHorse.
	/// </summary>
	public void UnbindPartFromHorse(GameObject GameObj)
	{
		GameObject BodyGameObj = GetBodyGameObj();
		if(BodyGameObj != null)
		{
			BodyGameObj.transform.parent	 = GameObj.transform;
			BodyGameObj.transform.localPosition = new Vector3();
			BodyGameObj.transform.localRotation = Quaternion.identity;
		}
	}
    /// <summary>
    /// Without a horse object it returns early and the body keeps its current parent. Visibility is
    /// reapplied only when the bind takes place.
    /// </summary>
    public void ResetBindPartFromHorse()
    {
        GameObject HorseGameObj = GetHorseGameObj();
        if (HorseGameObj == null)
        {
            return;
        }

        NpcPart BodyPart = GetBodyPart();
        if (BodyPart != null)
        {
            BodyPart.BindGameObjSlot(HorseGameObj, BodyPart.m_szSlot);

            SetVisible(m_bVisible);
        }
    }
	public bool	ResetPlayMainAnimation()
	{
		return PlayMainAnimation(m_strCurAni , m_fCurCrossFade , m_wrCurWrapMode , m_fCurSpeed);
	}
	/// <summary>
	/// The arguments are stored before anything plays, so ResetPlayMainAnimation repeats them even
	/// if this call fails. The body plays first; if that fails, false is returned and the horse is
	/// untouched. The horse plays only when it has an object, so an NPC on foot succeeds on the
	/// body alone.
	/// </summary>
	public bool PlayMainAnimation(String stAni , float fCrossFade = 0.1f , WrapMode wrapMode = WrapMode.Loop , float fSpeed = 1.0f)
	{
		m_strCurAni		= stAni;
		m_fCurCrossFade = fCrossFade;
		m_wrCurWrapMode	= wrapMode;
		m_fCurSpeed		= fSpeed;

		NpcPart BodyPart = GetBodyPart();
        bool bRet = BodyPart.PlayAnimation(stAni, fCrossFade, wrapMode, fSpeed);
		if(bRet == false)
		{
			return bRet;
		}

		NpcPart RidePart = GetHorsePart();
		if(RidePart.m_GameObject != null)
		{
			bRet = RidePart.PlayAnimation(stAni , fCrossFade , wrapMode , fSpeed);
			if(bRet == false)
			{
				return bRet;
			}
		}

		return true;
	}
	/// <summary>
	/// Pushes fTime to body and horse, but NpcPart.Update uses it only for parts set with bAutoPlay
	/// false that have a current AnimationState.
	/// </summary>
	public void UpdateMain( float fTime )
	{
        if (m_bVisible == false)
        {
            return;
        }
        NpcPart BodyPart = GetBodyPart();
		BodyPart.Update( fTime );
		NpcPart RidePart = GetHorsePart();
		RidePart.Update( fTime );
	}

	/// <summary>
	/// Returns the longer clip length of body and horse, or 0 when neither has a current state. For
	/// example, a 1.2 s body clip and a 1.5 s horse clip give 1.5.
	/// </summary>
	public float  GetMainAniTime()
	{
		NpcPart BodyPart = GetBodyPart();

		float fTotalTime = 0.0f;
		if(BodyPart.m_AnimationState != null)
		{
			fTotalTime = BodyPart.m_AnimationState.clip.length;
		}

		NpcPart RidePart = GetHorsePart();
		if(RidePart.m_AnimationState != null 
			&& RidePart.m_AnimationState.clip.length > fTotalTime)
		{
			fTotalTime = RidePart.m_AnimationState.clip.length;
		}
		
		return fTotalTime;
	}

    /// <summary>
    /// Maps slot id ranges to layer-0 parts: 0–49 body, 50–99 weapon, 100–150 head, 151–200 horse.
    /// Anything else, including negatives, returns null. The ranges don't overlap, so branch order
    /// is irrelevant; for example 150 maps to head and 151 to horse.
    /// </summary>
    public NpcPart GetPartBySlot(int nSlotID)
	{
		NpcPart CurPart = null;

		if(nSlotID >= 0 && nSlotID <= 49)
		{
            CurPart = GetLayerPart(PART_BODY, LAYER_BODY);
		}
		else if(nSlotID >= 100 && nSlotID <= 150)
		{
            CurPart = GetLayerPart(PART_HEAD, LAYER_BODY);
		}
		else if(nSlotID >= 50 && nSlotID <= 99)
		{
            CurPart = GetLayerPart(PART_WEAPON, LAYER_BODY);
		}
		else if(nSlotID >= 151 && nSlotID <= 200)
		{
            CurPart = GetLayerPart(PART_HORSE, LAYER_BODY);
		}

		return CurPart;
	}

	public GameObject GetBodyGameObj()
	{
		NpcPart BodyPart = GetBodyPart();
		return BodyPart.m_GameObject;
	}

    /// <summary>
    /// True when the body already has an object, or when its resource has a nonzero id. Clear
    /// resets m_Res to id 0, so a cleared body reports false.
    /// </summary>
    public bool HaveFeature()
    {
        NpcPart BodyPart = GetBodyPart();
        if (BodyPart == null)
        {
            return false;
        }
        if (BodyPart.m_GameObject != null)
        {
            return true;
        }
        if (BodyPart.m_Res == null)
        {
            return false;
        }
        if (BodyPart.m_Res.m_nID == 0)
        {
            return false;
        }
        return true;
        
    }

	public GameObject GetHorseGameObj()
	{
		NpcPart HorsePart = GetHorsePart();
		return HorsePart.m_GameObject;
	}

	/// <summary>
	/// Riding is defined only by the horse part having an object.
	/// </summary>
	public bool IsRide()
	{
		NpcPart HorsePart = GetHorsePart();
		return (HorsePart.m_GameObject != null);
	}

	public NpcPart GetBodyPart()
	{
		return GetLayerPart(PART_BODY, LAYER_BODY);
	}
	public NpcPart GetHorsePart()
	{
		return GetLayerPart(PART_HORSE, LAYER_BODY);
	}

	/// <summary>
	/// Clears all eight parts, destroying their objects and resetting their resources, and passes
	/// bRecycle on to NpcPart.Clear.
	/// </summary>
	public void ClearAllPart(bool bRecycle = false)
	{
		for (int nPart = 0; nPart < PART_COUNT; nPart++)
		{
			for (int nLayer = 0; nLayer < LAYER_COUNT; nLayer++)
			{
				NpcPart CurPart = GetLayerPart(nPart, nLayer);
				if (CurPart == null)
				{
					continue;
				}
				CurPart.Clear(bRecycle);
			}
		}
	}

	/// <summary>
	/// Only layer-0 parts are tinted. Each part rescales relative to its previous tint, as
	/// NpcPart.SetColor explains.
	/// </summary>
	public void SetAllPartColor(Color NewColor)
	{
        for (int nPart = 0; nPart < PART_COUNT; nPart++)
		{
			NpcPart CurPart = GetLayerPart(nPart, LAYER_BODY);
			if (CurPart == null)
			{
				continue;
			}

			CurPart.SetColor(NewColor);
		}
	}

    /// <summary>
    /// Affects layer-0 parts only, with both main and Ext renderers of each.
    /// </summary>
    public void OpenRealShadow(bool bRealShadow)
    {
        for (int nPart = 0; nPart < PART_COUNT; nPart++)
        {
            NpcPart CurPart = GetLayerPart(nPart, LAYER_BODY);
            if (CurPart == null)
            {
                continue;
            }

            CurPart.OpenRealShadow(bRealShadow);
        }
    }

	/// <summary>
	/// Layer 0 only. Each part swaps its previous brightness offset for fBright.
	/// </summary>
	public void SetAllPartBright(float fBright)
	{
		for (int nPart = 0; nPart < PART_COUNT; nPart++)
		{
            NpcPart CurPart = GetLayerPart(nPart, LAYER_BODY);
			if (CurPart == null)
			{
				continue;
			}

			CurPart.SetBright(fBright);
		}
	}

	/// <summary>
	/// Layer 0 only. Each part swaps its previous alpha offset for fAlpha.
	/// </summary>
	public void SetAllPartAlpha(float fAlpha)
	{
		for (int nPart = 0; nPart < PART_COUNT; nPart++)
		{
            NpcPart CurPart = GetLayerPart(nPart, LAYER_BODY);
			if (CurPart == null)
			{
				continue;
			}

			CurPart.SetAlpha(fAlpha);
		}
	}

    /// <summary>
    /// A body or horse object is active only when both this flag and the part's own flag are true.
    /// Head and weapon aren't toggled here; Unity hides anything parented under an inactive object.
    /// </summary>
    public void SetVisible(bool bVisible)
    {
        m_bVisible = bVisible;
        NpcPart BodyPart = GetBodyPart();
        if (BodyPart.m_GameObject != null)
        {
            BodyPart.m_GameObject.SetActive(bVisible && BodyPart.m_bVisible);
        }
        NpcPart HorsePart = GetHorsePart();
        if (HorsePart.m_GameObject != null)
        {
            HorsePart.m_GameObject.SetActive(bVisible && HorsePart.m_bVisible);
        }
        
    }

    //停止所有动作
	public void StopAnimation()
	{
		// Stops only the body's and horse's Animation components, and only if they are playing.
		Animation pAnimation = GetBodyPart().m_Animation;
        if (pAnimation != null && pAnimation.isPlaying == true)
		{
			pAnimation.Stop();
		}

		pAnimation = GetHorsePart().m_Animation;
        if (pAnimation != null && pAnimation.isPlaying == true)
		{
			pAnimation.Stop();
		}
	}

    /// <summary>
    /// Arguments come part first, then layer, the reverse of the array's index order. Out-of-range
    /// values return null.
    /// </summary>
    public NpcPart GetLayerPart(int nPart, int nLayer = LAYER_BODY)
	{
		if (nLayer < 0 || nLayer >= LAYER_COUNT)
		{
			return null;
		}
		if (nPart < 0 || nPart >= PART_COUNT)
		{
			return null;
		}
        return m_NpcPart[nLayer, nPart];
	}

    /// <summary>
    /// Applies to both layers. Parts already in the requested state are skipped, and an
    /// out-of-range nPart makes every lookup null, so nothing changes.
    /// </summary>
    public void SetPartVisible(int nPart, bool bVisible)
    {
        for (int nLayer = 0; nLayer < LAYER_COUNT; nLayer++)
        {
            NpcPart CurPart = GetLayerPart(nPart, nLayer);
            if (CurPart == null)
            {
                continue;
            }

            if (CurPart.m_bVisible == bVisible)
            {
                continue;
            }

            CurPart.SetVisible(bVisible);
        }
    }
}

public class NpcPartRes
{
    public readonly int m_nID;
    public readonly string m_ResFile;
    public readonly string m_ResFile2;
    public readonly int m_ResAttribID;
    public readonly int m_ResAttribID2;
    /// <summary>
    /// Defaults give id 0 and an empty file, the state that HaveFeature and IsEmptyRes treat as no
    /// resource.
    /// </summary>
    public NpcPartRes(int nID = 0, string szResFile = "")
    {
        m_nID   = nID;
        m_ResFile   = szResFile;
        m_ResFile2  = string.Empty;
        m_ResAttribID   = 0;
        m_ResAttribID2  = 0;
    }
    /// <summary>
    /// Reads columns ResId, ResFile, ResFile2, ResAttribID and ResAttribID2 from row nLine of the
    /// tab file.
    /// </summary>
    public NpcPartRes(TabFile TbFile, int nLine)
    {
        TbFile.GetInteger(nLine, "ResId" , 0 , out m_nID);
        m_ResFile    = TbFile.GetCell(nLine, "ResFile");
        m_ResFile2   = TbFile.GetCell(nLine, "ResFile2");
        TbFile.GetInteger(nLine, "ResAttribID" , 0 , out m_ResAttribID);
        TbFile.GetInteger(nLine, "ResAttribID2", 0 , out m_ResAttribID2);
    }
    /// <summary>
    /// Empty only when both file names are null or empty; the id is not considered.
    /// </summary>
    public bool IsEmptyRes()
    {
        if (m_ResFile != string.Empty && m_ResFile != null)
        {
            return false;
        }
        if (m_ResFile2 != string.Empty && m_ResFile2 != null)
        {
            return false;
        }
        return true;
    }
}
