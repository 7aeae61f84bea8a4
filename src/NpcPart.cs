/*
 * Wraps one visual piece of an NPC: a main GameObject with its Animation and renderers, plus an
 * optional secondary "Ext" object with its own renderers. Each object keeps its bind slot and its
 * original scale. Init and SetGameObjExt capture objects and reset cached tint state, and ClearObj
 * destroys both and restores defaults. SetColor, SetBright and SetAlpha change material properties
 * relative to the last value they applied, so their cached offsets must stay in step with the
 * materials. ChangeResAttrib scales from the captured size and sends per-renderer shader colors
 * through SetRendersResAttrib, while PlayAnimation and Update drive the Animation component.
 */
using UnityEngine;
using System;

//角色部分信息
public class NpcPart
{
	/// <summary>
	/// Starts with an empty resource and neutral tint state; objects are attached later through
	/// Init and SetGameObjExt.
	/// </summary>
	public NpcPart(NpcFeature npcFeature)
	{
		m_Res			= new NpcPartRes();
		m_NpcFeature	= npcFeature;
		m_bVisible		= true;
	
		m_LastColor		= new Color(1.0f ,1.0f  , 1.0f , 1.0f);
		m_LastColorExt  = new Color(1.0f ,1.0f  , 1.0f , 1.0f);
		m_fBright		= 0.0f;
		m_fBrightExt	= 0.0f;
		m_fAlpha		= 0.0f;
		m_fAlphaExt  	= 0.0f;
		m_fHeight       = 0.0f;
        m_nNpcResAttribID  = 0;
        m_nNpcResAttribIDExt = 0;
        m_veOrgSize        = new Vector3(1, 1, 1);
        m_veOrgSizeExt     = new Vector3(1, 1, 1);
	}

    public NpcPartRes m_Res;

	public GameObject m_GameObject;
    /// <summary>
    /// Slot name from the last BindGameObjSlot; NpcFeature's rebind methods read it back.
    /// </summary>
    public string m_szSlot;
	public Animation  m_Animation;
	public AnimationState m_AnimationState;
	/// <summary>
	/// When false, Update drives the clip time by hand instead of letting the clip advance on its
	/// own.
	/// </summary>
	public bool m_bAutoPlay;

    public GameObject m_GameObjectExt;
    public string m_szSlotExt;

    public Renderer[] m_Renders;
	public Renderer[] m_RendersExt;

	public NpcFeature m_NpcFeature;
	/// <summary>
	/// Last tint multiplied into _Color of the main renderers. SetColor divides it out before
	/// applying a new one, and white means no tint.
	/// </summary>
	private Color     m_LastColor;
	private Color     m_LastColorExt;
	/// <summary>
	/// Offsets last added to _Bright and _AlphaValue; the setters subtract them before adding new
	/// ones.
	/// </summary>
	private float     m_fBright;
	private float     m_fBrightExt;
	private float     m_fAlpha;
	private float     m_fAlphaExt;
	public  bool      m_bVisible;
	/// <summary>
	/// Cached result of GetMeshHeight; 0 means not computed yet.
	/// </summary>
	private float     m_fHeight;
    public int        m_nNpcResAttribID;
    public int        m_nNpcResAttribIDExt;
    /// <summary>
    /// Scale captured when the object was attached, the base that ChangeResAttrib multiplies.
    /// </summary>
    private Vector3   m_veOrgSize;
    private Vector3   m_veOrgSizeExt;

    public void Clear(bool bRecycle = false)
    {
        m_Res           = new NpcPartRes();
        ClearObj(bRecycle);
    }

    /// <summary>
    /// The flag is stored even with no objects attached, so Init and SetGameObjExt apply it to
    /// objects attached later.
    /// </summary>
    public void SetVisible(bool bVisible)
    {
        m_bVisible = bVisible;
        if (m_GameObject)
        {
            m_GameObject.SetActive(m_bVisible);
        }
        if (m_GameObjectExt)
        {
            m_GameObjectExt.SetActive(m_bVisible);
        }
    }

	/// <summary>
	/// Destroys both objects if present and returns tint, brightness, alpha, attribute ids and base
	/// sizes to their constructor values. Visibility, slot names and m_Res are kept; Clear replaces
	/// m_Res.
	/// </summary>
	public void ClearObj(bool bRecycle = false)
	{
		if(m_GameObject)
		{
            UnityEngine.Object.Destroy(m_GameObject);
		}

		if (m_GameObjectExt)
        {
            UnityEngine.Object.Destroy(m_GameObjectExt);
		}

		m_GameObject	= null;
		m_AnimationState = null;
		m_Animation 	= null;
		m_GameObjectExt = null;
		m_Renders		= null;
		m_RendersExt	= null;
		m_LastColor		= new Color(1.0f ,1.0f  , 1.0f , 1.0f);
		m_LastColorExt  = new Color(1.0f ,1.0f  , 1.0f , 1.0f);
		m_fBright		= 0.0f;
		m_fBrightExt	= 0.0f;
		m_fAlpha		= 0.0f;
		m_fAlphaExt  	= 0.0f;
	    m_nNpcResAttribID   = 0;
	    m_nNpcResAttribIDExt = 0;
	    m_veOrgSize        = new Vector3(1, 1, 1);
        m_veOrgSizeExt     = new Vector3(1, 1, 1);
	}

	/// <summary>
	/// Attaches GameObj as the main object. It looks for Animation on the root first and then in
	/// children, and gathers all renderers, inactive ones included. It resets tint, brightness,
	/// alpha, height cache and attribute id, and records the current localScale as the base size.
	/// Ext state is left alone.
	/// </summary>
	public void Init(GameObject GameObj , bool bAutoPlay = true)
	{
		m_GameObject 	 = GameObj;
		m_AnimationState = null;
		m_Animation  	 = m_GameObject.GetComponent<Animation>();
        if (m_Animation == null)
        {
            m_Animation = m_GameObject.GetComponentInChildren<Animation>();    
	    }
        m_bAutoPlay      = bAutoPlay;
		m_Renders	     = GameObj.GetComponentsInChildren<Renderer>(true);
		m_LastColor      = new Color(1.0f ,1.0f  , 1.0f , 1.0f);
		m_fBright        = 0.0f;
		m_fAlpha         = 0.0f;
		m_GameObject.SetActive(m_bVisible);
		m_fHeight        = 0.0f;
        m_nNpcResAttribID   = 0;
        m_veOrgSize      = GameObj.transform.localScale;
	}

    public void ChangeResAttrib(int nNpcResAttribID , bool bClear = false)
    {
        m_nNpcResAttribID = nNpcResAttribID;
        // The id is stored first, so it is kept even when it is 0 or negative, or when there is no
        // object to apply it to.
        if (m_nNpcResAttribID <= 0 || m_GameObject == null)
        {
            return;
        }
        NpcResAttrib CurResAttrib = RepresentSetting.GetNpcResAttrib(nNpcResAttribID);
        if (CurResAttrib == null)
        {
            return;
        }

        // Each call multiplies the size saved at Init by the attribute's factor, so applying the
        // same ID twice does not compound it. For example, with a factor of 1.2, one call gives
        // 1.2 and so does a second. Pass bClear to skip the scaling and reset the shader values.
        if (bClear == false)
        {
            Vector3 veOldScale = m_veOrgSize;
            Vector3 veNewScale = new Vector3();
            veNewScale.x = veOldScale.x * CurResAttrib.m_SizeScale.x;
            veNewScale.y = veOldScale.y * CurResAttrib.m_SizeScale.y;
            veNewScale.z = veOldScale.z * CurResAttrib.m_SizeScale.z;
            m_GameObject.transform.localScale = veNewScale;
        }

	    SetRendersResAttrib( m_Renders,CurResAttrib,bClear );
    }
    
    /// <summary>
    /// Ext counterpart, using m_veOrgSizeExt and m_RendersExt captured by SetGameObjExt.
    /// </summary>
    public void ChangeResAttribExt(int nNpcResAttribID, bool bClear = false)
    {
        m_nNpcResAttribIDExt = nNpcResAttribID;
        if (m_nNpcResAttribIDExt <= 0 || m_GameObjectExt == null)
        {
            return;
        }
        NpcResAttrib CurResAttrib = RepresentSetting.GetNpcResAttrib(nNpcResAttribID);
        if (CurResAttrib == null)
        {
            return;
        }

        if (bClear == false)
        {
            Vector3 veOldScale = m_veOrgSizeExt;
            Vector3 veNewScale = new Vector3();
            veNewScale.x = veOldScale.x * CurResAttrib.m_SizeScale.x;
            veNewScale.y = veOldScale.y * CurResAttrib.m_SizeScale.y;
            veNewScale.z = veOldScale.z * CurResAttrib.m_SizeScale.z;
            m_GameObjectExt.transform.localScale = veNewScale;
        }

        SetRendersResAttrib(m_RendersExt, CurResAttrib,bClear);
    }

    /// <summary>
    /// When RepresentMgr.m_bGameObjectTrueName is set and szName matches the main or Ext root's
    /// name, the last "(Clone)" that Unity appends on instantiation is cut off. For example,
    /// "Body(Clone)" becomes "Body". Child names, and names where "(Clone)" is at position 0, come
    /// back unchanged.
    /// </summary>
    public string GetGameObjectTrueName(string szName)
    {
        if (RepresentMgr.m_bGameObjectTrueName == false)
        {
            return szName;
        }
        if (m_GameObject != null && m_GameObject.name == szName)
        {
            string NewName = szName;
            int nPos = NewName.LastIndexOf("(Clone)");
            if (nPos > 0)
            {
                NewName = NewName.Substring(0, nPos);
            }

            return NewName;
        }

        if (m_GameObjectExt != null && m_GameObjectExt.name == szName)
        {
            string NewName = szName;
            int nPos = NewName.LastIndexOf("(Clone)");
            if (nPos > 0)
            {
                NewName = NewName.Substring(0, nPos);
            }

            return NewName;
        }

        return szName;
    }
    /// <summary>
    /// Returns early if the attribute has no slot colors. For each renderer whose clone-stripped
    /// object name has a slot entry and that has exactly one material, it writes _GrayValue,
    /// _MinCastValue and the numbered cast properties, each only if the shader has it. With
    /// bClearColor the entry's values become gray 0, minimum cast 0.1, white and light 0.
    /// </summary>
    public void SetRendersResAttrib(Renderer[] ArryRenders, NpcResAttrib CurResAttrib, bool bClearColor = false)
    {
        if (CurResAttrib == null)
        {
            return;
        }
        if (false == CurResAttrib.HaveSlotColor())
        {
            return;
        }
        
        int nRenderCount  = ArryRenders.Length;

        for (int i = 0; i < nRenderCount; i++)
        {
            Renderer CurRender	   = ArryRenders[i];
            if (CurRender == null)
            {
                continue;
            }
            if (CurRender.gameObject == null)
            {
                continue;
            }
            string szGameObjectName = GetGameObjectTrueName(CurRender.gameObject.name);
            
            SlotColourInfo Info;
            bool bSlotHave = CurResAttrib.GetSlotColor(szGameObjectName, out Info);
            if (bSlotHave == false)
            {
                continue;
            }
            if (Info == null)
            {
                continue;
            }

            // Reading Renderer.materials gives this renderer its own material instances, so later
            // writes don't reach other objects that share the asset.
            if (CurRender.materials == null || CurRender.materials.Length != 1)
            {	
                continue;
            }
            if (CurRender.materials[0] == null)
            {
                continue;
            }

            LightCastColor[] ArryCastColor = Info.m_ArryCastColor;

            float fGrayValue = Info.m_fGrayValue;
            if (bClearColor == true)
            {
                fGrayValue = 0.0f;
            }
            if (CurRender.materials[0].HasProperty("_GrayValue"))
            {
                CurRender.materials[0].SetFloat("_GrayValue", fGrayValue);
            }

            float fMinCastValue = Info.m_fMinCastValue;
            if (bClearColor == true)
            {
                fMinCastValue = 0.1f;
            }
            if (CurRender.materials[0].HasProperty("_MinCastValue"))
            {
                CurRender.materials[0].SetFloat("_MinCastValue", fMinCastValue);
            }

            int nColorCount = ArryCastColor.Length;

            // Property names are 1-based: array element 0 feeds _CastColor1 and _CastLight1, so an
            // array of three touches suffixes 1 to 3.
            for (int nColorIndex = 1; nColorIndex <= nColorCount; nColorIndex++)
            {
                string stColorName = "_CastColor" + nColorIndex.ToString();
                if (CurRender.materials[0].HasProperty(stColorName))
                {
                    Color CastColor = ArryCastColor[nColorIndex - 1].m_Color;
                    if (bClearColor == true)
                    {
                        CastColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                    }
                    CurRender.materials[0].SetColor(stColorName, CastColor);
                }
                            
                stColorName = "_CastLight" + nColorIndex.ToString();
                if (CurRender.materials[0].HasProperty(stColorName))
                {
                    float fCastLight = ArryCastColor[nColorIndex - 1].m_Light;
                    if (bClearColor == true)
                    {
                        fCastLight = 0.0f;
                    }

                    CurRender.materials[0].SetFloat(stColorName, fCastLight);
                }
            }
        }
    }

    /// <summary>
    /// Returns the cached value once it exceeds 0.0001. Otherwise it keeps the largest absolute
    /// value of local bounds x size times the object's y scale over skinned renderers only. For
    /// example, 0.9 and scale 2 give 1.8. With no skinned renderer or all sizes zero it caches 1.7.
    /// A missing object or renderer list returns 0 without caching.
    /// </summary>
    public float GetMeshHeight()
    {
        if (m_fHeight > 0.0001f)
        {
            return m_fHeight;
        }
        if (m_Renders == null || m_GameObject == null)
        {
            return 0.0f;
        }

        int nRenderCount = m_Renders.Length;

        float fRet = -1.0f;
        for (int i = 0; i < nRenderCount; i++)
        {
            SkinnedMeshRenderer CurRender = m_Renders[i] as SkinnedMeshRenderer;
            if (CurRender == null)
            {
                continue;
            }
            float fCurHeight = Mathf.Abs(CurRender.localBounds.size.x * m_GameObject.transform.localScale.y);
            if (fRet > fCurHeight)
            {
                continue;
            }
            fRet = fCurHeight;
        }

        if (fRet <= 0)
        {
            fRet = 1.7f;
        }

        m_fHeight = fRet;
        return m_fHeight;
    }

    /// <summary>
    /// bMain and bExt choose which renderer sets change; receiving shadows is turned off whatever
    /// bOpen is.
    /// </summary>
    public void OpenRealShadow(bool bOpen, bool bMain = true, bool bExt = true)
    {
        if (m_Renders != null && bMain)
        {
            int nRenderCount = m_Renders.Length;
            for (int i = 0; i < nRenderCount; i++)
            {
                if (m_Renders[i] == null)
                {
                    continue;
                }
                m_Renders[i].castShadows    = bOpen;
                m_Renders[i].receiveShadows = false;
            }
        }
        if (m_RendersExt != null && bExt)
        {
            int nRenderCountExt = m_RendersExt.Length;
            for (int i = 0; i < nRenderCountExt; i++)
            {
                if (m_RendersExt[i] == null)
                {
                    continue;
                }
                m_RendersExt[i].castShadows    = bOpen;
                m_RendersExt[i].receiveShadows = false;
            }
        }
    }

    /// <summary>
    /// Ext counterpart of Init without the animation lookup: it gathers all renderers, resets Ext
    /// tint and attribute state, applies stored visibility and records the base scale.
    /// </summary>
    public void SetGameObjExt(GameObject GameObj)
	{
		m_GameObjectExt	= GameObj;
        m_RendersExt	= GameObj.GetComponentsInChildren<Renderer>(true);
		m_LastColorExt	= new Color(1.0f ,1.0f  , 1.0f , 1.0f);
		m_fAlphaExt		= 0.0f;
		m_fBrightExt  	= 0.0f;
        m_nNpcResAttribIDExt = 0;
		m_GameObjectExt.SetActive(m_bVisible);

        m_veOrgSizeExt = GameObj.transform.localScale;
	}

	/// <summary>
	/// Returns false when there is no Animation component or no clip with that name. An empty or
	/// null name plays the default clip with Loop, ignores the other arguments and leaves
	/// m_AnimationState unchanged.
	/// </summary>
	public bool PlayAnimation(String stAni = "", float fCrossFade = 0.1f, WrapMode wrapMode = WrapMode.Loop, float fSpeed = 1.0f)
	{
		if(m_Animation == null)
		{
			return false;
		}

		if(stAni == string.Empty || stAni == null)
		{
			m_Animation.Play();
			m_Animation.wrapMode = WrapMode.Loop;
			return true;
		}

		AnimationClip AniClip = m_Animation.GetClip(stAni);
		if(AniClip == null)
		{
			return false;
		}

		//如果上次的动作播放模式为单次且上次动作时间不等于0,则将当前动作排队在上次动作之后
		if(m_AnimationState && m_AnimationState.wrapMode == WrapMode.Once && m_AnimationState.time != 0)
		{
		    // CompleteOthers starts this clip only after the others finish; wrap mode and speed go
		    // on the returned state.
		    m_AnimationState = m_Animation.CrossFadeQueued(stAni, fCrossFade, QueueMode.CompleteOthers);
		    m_AnimationState.wrapMode = wrapMode;
		    m_AnimationState.speed    = fSpeed;
		    return true;
		}

		// Otherwise the clip cross-fades in at once and stops all others, and speed and wrap mode
		// are set on its state.
		m_AnimationState = m_Animation[stAni];
		if(m_AnimationState == null)
        {
		    return false;
        }
        m_Animation.CrossFade(stAni, fCrossFade, PlayMode.StopAll);
		m_AnimationState.speed    = fSpeed;
		m_AnimationState.wrapMode = wrapMode;
        return true;
	}

    /// <summary>
    /// Scrubs the current clip to fTime, but only for parts attached with bAutoPlay false.
    /// </summary>
    public void Update( float fTime )
    {
        if ( m_AnimationState == null )
        {
            return;
        }

        if ( m_bAutoPlay == true )
        {
            return;
        }

        m_AnimationState.time = fTime;
    }

    /// <summary>
    /// Parents SubGameObj under the child that RepresentMgr.FindChild finds by szSlot, or under
    /// ParentGameObj itself when szSlot is empty or not found. Local position is then zeroed. A
    /// null object on either side does nothing.
    /// </summary>
    private void    BindSubGameObjSlot(GameObject SubGameObj ,  GameObject ParentGameObj , string szSlot = "")
{
		if (SubGameObj == null || ParentGameObj == null)
	{
			return;
	}

	    GameObject BindGameObj = null;
    if ( szSlot != string.Empty )
    {
        BindGameObj = RepresentMgr.FindChild( ParentGameObj , szSlot );
    }
    if (BindGameObj == null)
    {
        BindGameObj = ParentGameObj;
    }

    SubGameObj.transform.parent			= BindGameObj.transform;
    SubGameObj.transform.localPosition	= new Vector3();
    SubGameObj.transform.rotation		= new Quaternion();
}

    /// <summary>
    /// The slot is saved even when there is no main object, so NpcFeature's later rebind reuses it.
    /// </summary>
    public void      BindGameObjSlot(GameObject ParentGameObj , string szSlot = "")
{
        m_szSlot = szSlot;
        BindSubGameObjSlot(m_GameObject, ParentGameObj, szSlot);
}
    public void      BindGameObjExtSlot(GameObject ParentGameObj, string szSlot = "")
    {
        m_szSlotExt = szSlot;
        BindSubGameObjSlot(m_GameObjectExt, ParentGameObj, szSlot);
    }
    /// <summary>
    /// Looks up a named child of the main object; returns null when none is attached.
    /// </summary>
    public GameObject      GetSlot(string szSlot)
    {
        if (m_GameObject == null)
    {
        return null;
    }

        return RepresentMgr.FindChild(m_GameObject, szSlot);
    }

    public GameObject      GetSlotExt(string szSlot)
    {
        if (m_GameObjectExt == null)
        {
            return null;
        }

        return RepresentMgr.FindChild(m_GameObjectExt, szSlot);
    }

    /// <summary>
    /// Each channel is clamped to at least 0.001 so it can be divided by on the next call. For each
    /// material with _Color, the current color is divided by m_LastColor and multiplied by
    /// NewColor, so tints replace each other instead of stacking. For example, base 0.8 with last
    /// tint 0.5 is stored as 0.4, and tint 1 then gives 0.4/0.5×1 = 0.8. Alpha stays unchanged.
    /// </summary>
    public void SetColor(Color NewColor)
	{
        NewColor.r = Mathf.Max(NewColor.r, 0.001f);
        NewColor.g = Mathf.Max(NewColor.g, 0.001f);
        NewColor.b = Mathf.Max(NewColor.b, 0.001f);

		if(m_Renders != null)
		{
		    int nRenderCount = m_Renders.Length;
		    bool bChanged	    = false;
		
			for (int nRender = 0; nRender < nRenderCount; nRender++)
			{
                if ((m_Renders[nRender] == null || m_Renders[nRender].materials == null || m_Renders[nRender].materials.Length <= 0))
                {
                    continue;
                }

		        int nMaterialCount	= m_Renders[nRender].materials.Length;
		    	for (int n = 0; n < nMaterialCount; n++)
		    	{
                    Material CurMaterial = m_Renders[nRender].materials[n];
                    if (CurMaterial == null || CurMaterial.HasProperty("_Color") == false)
                    {
                        continue;
                    }
			        Color OldColor		 = CurMaterial.GetColor("_Color");
			        Color Ratio			 = new Color( OldColor.r / m_LastColor.r , OldColor.g / m_LastColor.g
					    ,OldColor.b / m_LastColor.b , 1.0f);

			        OldColor.r	= Ratio.r * NewColor.r;
			        OldColor.g	= Ratio.g * NewColor.g;
			        OldColor.b	= Ratio.b * NewColor.b;
                    CurMaterial.SetColor("_Color", OldColor);
			        bChanged		= true;
                }
			}

			// The cached tint changes only if some material was written, keeping it matched to
			// what the materials hold.
			if(bChanged == true)
			{
				m_LastColor = NewColor;
			}
		}

		// Ext renderers follow the same rule, tracked separately in m_LastColorExt.
		if(m_RendersExt != null)
		{
		    int nRenderCountExt = m_RendersExt.Length;
		    bool bChanged		   = false;
	
		    for (int nRender = 0; nRender < nRenderCountExt; nRender++)
		    {
                if ((m_RendersExt[nRender] == null || m_RendersExt[nRender].materials == null || m_RendersExt[nRender].materials.Length <= 0))
                {
                    continue;
                }
                int nMaterialCountExt = m_RendersExt[nRender].materials.Length;

		    	for (int n = 0 ; n < nMaterialCountExt ; n++)
		    	{
			        Material CurMaterial = m_RendersExt[nRender].materials[n];
                    if (CurMaterial == null || CurMaterial.HasProperty("_Color") == false)
                    {
                        continue;
                    }
                    Color	 OldColor	 = CurMaterial.GetColor("_Color");
                    Color    Ratio       = new Color(OldColor.r / m_LastColorExt.r, OldColor.g / m_LastColorExt.g
                        , OldColor.b / m_LastColorExt.b, 1.0f);

                    OldColor.r	= Ratio.r * NewColor.r;
                    OldColor.g	= Ratio.g * NewColor.g;
                    OldColor.b	= Ratio.b * NewColor.b;
			        CurMaterial.SetColor("_Color" , OldColor);

			        bChanged		= true;
		    	}
		    }

            if (bChanged == true)
            {
                m_LastColorExt = NewColor;
            }
		}

	}

    /// <summary>
    /// Treats _Bright as base plus offset: it subtracts the offset applied last and adds fBright.
    /// For example, a stored 0.3 with last offset 0.1 and new value 0.5 gives 0.7. The cached
    /// offset updates only when some material has _Bright.
    /// </summary>
    public void    SetBright(float fBright)
	{
		if(m_Renders != null)
		{
		    int nRenderCount = m_Renders.Length;
		    bool bChanged	    = false;

            for (int nRender = 0; nRender < nRenderCount; nRender++)
            {
                if ((m_Renders[nRender] == null || m_Renders[nRender].materials == null || m_Renders[nRender].materials.Length <= 0))
                {
                    continue;
                }

                int nMaterialCount = m_Renders[nRender].materials.Length;
                for (int n = 0; n < nMaterialCount; n++)
			    	{
                    if (m_Renders[nRender].materials[n] == null || m_Renders[nRender].materials[n].HasProperty("_Bright") == false)
                    {
                        continue;
                    }
                    float fOldBright = m_Renders[nRender].materials[n].GetFloat("_Bright");
			        fOldBright		-= m_fBright;
			        fOldBright		+= fBright;
                    m_Renders[nRender].materials[n].SetFloat("_Bright", fOldBright);
			        bChanged			= true;
			    }
		    }

		    if(bChanged == true)
		    {
			    m_fBright = fBright;
		    }
		}

		if(m_RendersExt != null)
		{
		    int nRenderCountExt = m_RendersExt.Length;
		    bool bChanged		   = false;

            for (int nRender = 0; nRender < nRenderCountExt; nRender++)
            {
                if ((m_RendersExt[nRender] == null || m_RendersExt[nRender].materials == null || m_RendersExt[nRender].materials.Length <= 0))
                {
                    continue;
                }
                int nMaterialCountExt = m_RendersExt[nRender].materials.Length;
                for (int n = 0; n < nMaterialCountExt; n++)
                {
                    if (m_RendersExt[nRender].materials[n] == null || m_RendersExt[nRender].materials[n].HasProperty("_Bright") == false)
                    {
                        continue;
                    }
                    float fOldBright = m_RendersExt[nRender].materials[n].GetFloat("_Bright");
                    fOldBright		-= m_fBrightExt;
                    fOldBright		+= fBright;
                    m_RendersExt[nRender].materials[n].SetFloat("_Bright", fOldBright);
			        bChanged			= true;
		    	}
		    }

		    if(bChanged == true)
		    {
		    	m_fBrightExt = fBright;
		    }
		}
	}

    /// <summary>
    /// Same scheme on _AlphaValue. The starting offset is 0, so the first call adds fAlpha to the
    /// material's own value.
    /// </summary>
    public void    SetAlpha(float fAlpha)
	{
		if(m_Renders != null)
		{
		    int nRenderCount = m_Renders.Length;
		    bool bChanged = false;
		    for (int nRender = 0; nRender < nRenderCount; nRender++)
		    {
                if ((m_Renders[nRender] == null || m_Renders[nRender].materials == null || m_Renders[nRender].materials.Length <= 0))
                {
                    continue;
                }
                int nMaterialCount = m_Renders[nRender].materials.Length;

                for (int n = 0; n < nMaterialCount; n++)
                {
                    if (m_Renders[nRender].materials[n] == null || m_Renders[nRender].materials[n].HasProperty("_AlphaValue") == false)
                    {
                        continue;
                    }
                    float fOldAlpha = m_Renders[nRender].materials[n].GetFloat("_AlphaValue");
                    fOldAlpha		-= m_fAlpha;
                    fOldAlpha		+= fAlpha;
                    m_Renders[nRender].materials[n].SetFloat("_AlphaValue", fOldAlpha);
                    bChanged			= true;
		    	}
		    }

		    if(bChanged == true)
		    {
			    m_fAlpha = fAlpha;
		    }
		}

		if(m_RendersExt != null)
		{
		    int nRenderCountExt = m_RendersExt.Length;
		    bool bChanged		   = false;
            for (int nRender = 0; nRender < nRenderCountExt; nRender++)
            {
                if ((m_RendersExt[nRender] == null || m_RendersExt[nRender].materials == null || m_RendersExt[nRender].materials.Length <= 0))
                {
                    continue;
                }
                int nMaterialCountExt = m_RendersExt[nRender].materials.Length;
                for (int n = 0; n < nMaterialCountExt; n++)
                {
                    if (m_RendersExt[nRender].materials[n] == null || m_RendersExt[nRender].materials[n].HasProperty("_AlphaValue") == false)
                    {
                        continue;
                    }
                    float fOldAlpha = m_RendersExt[nRender].materials[n].GetFloat("_AlphaValue");
                    fOldAlpha		-= m_fAlphaExt;
                    fOldAlpha		+= fAlpha;
                    m_RendersExt[nRender].materials[n].SetFloat("_AlphaValue", fOldAlpha);
			        bChanged			= true;
		    	}
		    }

		    if(bChanged == true)
		    {
		    	m_fAlphaExt = fAlpha;
		    }
		}
	}
}
