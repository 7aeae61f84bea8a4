/*
 * Drives the on-screen body of one game NPC from logic data. Activity reads the logic snapshot in
 * m_RepData, which UpdateRepData can refresh from an unmanaged block, and turns action ids,
 * frames, positions, directions, HP and doing states into animation, position and UI updates;
 * Unity's Update then advances the animation and position buffers and eases rotation, size and the
 * effect root every rendered frame. Init has to run first, because it builds the child roots,
 * frame buffers, collider and collections that every other method uses. Body, horse, part, clip,
 * shadow and effect resources load asynchronously, and each static callback finds the NPC again by
 * m_nNpcID through RepresentMgr and drops results whose resource no longer matches.
 * m_NpcFeature.m_nLoadPartCount counts pending part loads, and OnLoadPartFinish raises the
 * feature-finished events when it returns to zero.
 */
using CoreInterface;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// An empty menu path keeps this component out of Unity's Add Component menu.
/// </summary>
[AddComponentMenu("")]
public class NpcRepresent : MonoBehaviour
{
    /// <summary>
    /// Identity of this NPC. Every async load callback carries it and looks the NPC up again
    /// through RepresentMgr.GetNpcRepresent, so a callback for an NPC that is gone just returns.
    /// SetName also writes it into the GameObject name.
    /// </summary>
    [HideInInspector]
    public int m_nNpcID;
    /// <summary>
    /// Child of the root that UpdateTransformPos moves down by the current jump height each frame,
    /// so objects hung under it, such as the blob shadow, stay at ground level while the root
    /// rises.
    /// </summary>
    public Transform m_NotHeightTransform;

    //表现数据
    private XPositionFrameBuffer m_PosFrame;
    /// <summary>
    /// Snapshot of the logic state read by Activity and its helpers. When m_RepDataPtr is set,
    /// UpdateRepData replaces the whole object, so edits made here directly by SetNpcLookCamera,
    /// ModifyNpcDirection or MoveRepresent last only until the next copy.
    /// </summary>
    public NpcRepresentData m_RepData;
    /// <summary>
    /// Unmanaged block sized for NpcRepresentData and owned by this object. CreatedRepDataPtr
    /// allocates it once, RemoveRepDataPtr (also reached from ClearRep) frees it and sets it back
    /// to zero, and zero makes UpdateRepData do nothing.
    /// </summary>
    public IntPtr m_RepDataPtr;
    /// <summary>
    /// Animation time buffer: UpdateAnimation gives it a target time when the action or logic frame
    /// changes, and Update advances it every rendered frame and feeds its value to the feature's
    /// main animation.
    /// </summary>
    private XSimpleFrameBuffer m_AniFrame;
    public float m_fTimeScale = 1.0f;
    // 动作
    private byte m_byActId = 0;
    private string m_strName;
    private string m_strKinTitle;
    private string m_szHonorTitle;
    /// <summary>
    /// Logic frame last mapped into animation time. UpdateAnimation sets it to -1 after choosing a
    /// new action so the frame check that follows sees a change and seeks the new clip in the same
    /// pass.
    /// </summary>
    private int m_nActFrame = 0;
    /// <summary>
    /// One-shot turning speed override: ChangeDir uses it instead of its own speed argument when it
    /// is positive, then sets it back to -1.
    /// </summary>
    public float m_fChangerDirSpeed = -1.0f;
    /// <summary>
    /// Facing in steps, 64 to a full turn; degrees are nDir / 64 * 360, so 16 is 90 degrees and 32
    /// is 180.
    /// </summary>
    private int m_nDir = 0;
    private int m_nCurHP;
    private int m_nMaxHP;
    public Transform m_Transform;
    public Vector3 m_vePos;
    private AvatarHead m_headUi;
    private AvatarHeadInfo m_headInfoUi;
    private HUDText m_hudText;
    /// <summary>
    /// Length in seconds of the main clip now playing, read after each successful PlayAnimation. It
    /// maps logic frames to clip time and is also the countdown used by ForcePlayAnimation.
    /// </summary>
    private float m_fCurAniTime;
    public float m_fNpcBodyHeight;
    public float m_fNpcBodyWidth;
    /// <summary>
    /// Directed turning speed in degrees per second. ChangeDir only raises it, UpdateAttrib
    /// multiplies it while running, and UpdateRotate sets it to 0 once the target yaw is reached.
    /// </summary>
    public float m_fDirRotaSpeed;
    /// <summary>
    /// Euler angles applied to the root; only Y changes, and Y may leave 0..360 because turn
    /// targets are built relative to it.
    /// </summary>
    private Vector3 m_veRotate;
    /// <summary>
    /// Yaw that UpdateRotate eases toward. ChangeDir sets it to the current yaw plus the shortest
    /// signed turn, so it may be below 0 or above 360.
    /// </summary>
    private float m_fDstRotate;
    public GameObject m_directionEffect;
    public LabelShowInfo m_TitleTxt;
    public SpriteShowInfo m_TitleSprite;
    private int m_nNameColorId;
    public bool m_bIsPlayer;
    /// <summary>
    /// Blood type last applied to the head style; UpdateAttrib rebuilds the style when the logic
    /// value differs.
    /// </summary>
    private byte m_byCurBloodType;
    private GameObject m_HeadUiPoint;
    /// <summary>
    /// Effects keyed by effect resource id, so one id has at most one entry. PlayNpcEffect inserts
    /// the entry before its async load, and the load callback fills m_EffectPlay and m_EffectPlay2.
    /// </summary>
    public Dictionary<int, NpcEffectInfo> m_NpcEffect;
    public NpcFeature m_NpcFeature;
    private CapsuleCollider m_Capsule;
    public NpcResTemplate m_NpcResTemplate;
    /// <summary>
    /// One-shot cross-fade: when positive, the next PlayAnimation uses it instead of its argument
    /// and sets it back to -1.
    /// </summary>
    public float m_fCurCrossFade = -1.0f;
    /// <summary>
    /// Doing state last handled by UpdateDoing, which only acts when the logic value differs from
    /// this.
    /// </summary>
    public byte m_byDoing = 0;
    /// <summary>
    /// Continuous spin in degrees per second. While above 0.0001, UpdateRotate spins by it and
    /// ignores the directed target; UpdateDoing sets it on entering the charged idle state and
    /// hands it over to a directed turn on leaving.
    /// </summary>
    public float m_fAutoRotateY = 0;
    /// <summary>
    /// Home layer of the NPC. ChangeObjToSelfLayer leaves loaded objects alone while the NPC is on
    /// it, and InitNpcRepByData switches it to the Player layer for player kinds.
    /// </summary>
    public int m_nOrgLayer;
    /// <summary>
    /// Uniform scale applied to the root. UpdateSize moves it toward m_fDstSize at m_fSizeSpeed per
    /// second, and newly loaded parts and bound effects are multiplied by it.
    /// </summary>
    public float m_fCurSize = 1.0f;
    private float m_fDstSize = 1.0f;
    private float m_fSizeSpeed = 0;
    /// <summary>
    /// Effects registered as following this NPC; ClearRep and RemoveFollowEffect set their
    /// m_nFollowNpc to 0 when dropping them.
    /// </summary>
    private HashSet<EffectPlay> m_FollowEffect;
    /// <summary>
    /// Parent for model effects, which UpdateModelEffectRootPos lifts above the root by a height
    /// taken from the body bone or m_fCurModeEffectHeight. Parts also bind to it while the body has
    /// no object.
    /// </summary>
    public Transform m_ModeEffectRoot;
    /// <summary>
    /// Default parent for bound effects. It and m_ModeEffectRoot are shown or hidden together with
    /// the model in SetNpcRepVisible.
    /// </summary>
    public Transform m_EffectRoot;
    /// <summary>
    /// Created on demand by CheckFollowRoot for effects with locked rotation. It has no parent, so
    /// the NPC's turning does not reach those effects through the hierarchy; ClearRep destroys it.
    /// </summary>
    public GameObject m_FollowRoot;
    /// <summary>
    /// Whether the model is meant to be shown. While false, PlaySound and SetFeatureVisible do
    /// nothing, non-looping effects are not played, ClearRep skips the shown-NPC count, and Update
    /// stops driving the animation buffer.
    /// </summary>
    public bool m_bNpcRepresent = true;
    /// <summary>
    /// Whether this NPC may load feature resources; ModifyFeatureBody and ModifyFeaturePart put
    /// their loads off while it is false. SetNpcRepVisible ties it to visibility when
    /// RepresentMgr.m_bShowNpcClearRes is set.
    /// </summary>
    public bool m_bRepLoadRes = true;
    /// <summary>
    /// Result of UpdateValidFeatureRes. False puts feature loads off and lets SetNpcRepVisible hide
    /// the model unless another rule forces it visible.
    /// </summary>
    public bool m_bValidFeatureRes = true;
    /// <summary>
    /// Set by ModifyFeatureBody when a body change was requested but put off, so SetNpcRepVisible
    /// knows to ask for the resources again once loads are allowed.
    /// </summary>
    public bool m_bHaveLoadFeature = false;
    /// <summary>
    /// Height subtracted from the body bone's height above the root when placing the model effect
    /// root; LoadPartBodyFinish sets it to a fraction of the body mesh height.
    /// </summary>
    public float m_fMinModeEffectY;
    /// <summary>
    /// Fixed height of the model effect root above the NPC when positive. UpdateBodySize sets 0.25
    /// while riding and -1 otherwise, and any value of 0 or below makes the height come from the
    /// body bone.
    /// </summary>
    public float m_fCurModeEffectHeight;
    /// <summary>
    /// Transform the model effect height is measured from: the body's split slot when
    /// LoadPartBodyFinish finds one, otherwise the NPC's own transform.
    /// </summary>
    public Transform m_BodyRootTrans;
    public Transform m_ShadowTrans;
    /// <summary>
    /// Position the shadow tilt was last measured from. OnLeaveMap sets it to zero so the first
    /// sample on a new map counts as a jump and re-centres instead of tilting toward the old map.
    /// </summary>
    private Vector3 m_veLastAnglePos;
    private float m_fCurBright;
    /// <summary>
    /// Summed brightness and alpha offsets; ChangeBright and ChangeAlpha add deltas and push the
    /// totals to the feature.
    /// </summary>
    private float m_fCurAlpha;
    /// <summary>
    /// Brightness added by SetBrigthTime and not yet taken back; negative means none is pending.
    /// </summary>
    private float m_fTimeBrightValue = -1.0f;
    /// <summary>
    /// Tick count after which UpdateBright takes the timed brightness back; 0 makes it do so on the
    /// next Activity.
    /// </summary>
    private long m_lBrightRetTickCount;
    /// <summary>
    /// Tint pushed to the feature. ChangeColor adds to its RGB, and UpdateShadeAttribute reapplies
    /// it to freshly loaded parts while it differs from white.
    /// </summary>
    private Color m_CurColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    private int m_nFightMode;
    /// <summary>
    /// Turning speed UpdatePos hands to ChangeDir; SetFightMode switches it between the normal and
    /// fight values from settings.
    /// </summary>
    private float m_fDefRotateSpeed;
    /// <summary>
    /// Set by RetsetPos; the next UpdatePos resets the position buffer before giving it a new
    /// position, then clears the flag.
    /// </summary>
    private bool m_bResetPos;
    //传入移动的目标点数据
    private float m_TargetPosX;
    private float m_TargetPosY;

    //表现闲聊
    private List<string> m_ListSpecialWorld = new List<string>();

    /// <summary>
    /// Real time of the last bubble; UpdateTalk waits m_nTalkInterval seconds from it before trying
    /// ambient chatter.
    /// </summary>
    private float m_fLastTalkTime = 0;
    /// <summary>
    /// Real time at which the current bubble is hidden; 0 or below means no bubble is pending.
    /// </summary>
    private float m_fTalkHideTime = -1.0f;
    /// <summary>
    /// Ambient chatter interval in seconds from the talk settings; 0 or below turns ambient chatter
    /// off.
    /// </summary>
    private int m_nTalkInterval = 0;
    /// <summary>
    /// Distance within which the local player hears ambient chatter; it is squared and compared
    /// against the squared distance.
    /// </summary>
    private int m_nTalkDistance = 0;
    private int m_nCamp = 0;
    /// <summary>
    /// Lines ambient chatter picks from at random; InitTalk fills it, and UpdateTalk reads it
    /// whenever the interval is positive.
    /// </summary>
    private List<TalkContent> m_talkList = null;
    /// <summary>
    /// Whether the head UI should be shown. ShowHeadUI sets it, and UpdateDoing, AttachHeadUi and
    /// SetVisible consult it when bringing the head back.
    /// </summary>
    private bool m_bHeadUIFlag = true;
    /// <summary>
    /// Whether model effects are shown now; UpdateDoing hides them while sitting or stalling and
    /// uses this to bring them back.
    /// </summary>
    private bool m_bShowModelEffect = true;
    /// <summary>
    /// Requested shadow state; the blob shadow is shown only when this is true and real-time
    /// shadows are off.
    /// </summary>
    private bool m_bShadowActive = true;
    /// <summary>
    /// Head word cached so ResetHeadUI can reapply it to a head UI attached later.
    /// </summary>
    private string m_strHeadWord = string.Empty;
    private bool m_bShowBlood = true;
    //实时阴影
    public bool m_bRealShadow = false;
    public int m_nMasterNpcID = 0;
    public int m_nSeries = 0;
    public int m_nKind = 0;
    public int m_nBloodStyle = 0;
    /// <summary>
    /// Weapon state applied to the whole object and again to each part or body as it finishes
    /// loading.
    /// </summary>
    private byte m_byWeaponState = 0;
    /// <summary>
    /// Logic frame stamped at the end of each Activity; UpdateAnimation compares it with
    /// GameWorld.m_nLogicFrame to tell whether logic frames passed while the action frame stood
    /// still.
    /// </summary>
    public long m_nLoopFrame = 0;
    /// <summary>
    /// While true, Update advances the animation buffer and drives the main animation.
    /// UpdateAnimation clears it to freeze a stalled animation and sets it again when an action
    /// replays.
    /// </summary>
    private bool m_bFeatureAnimation = true;
    //延时显示人物飘字 依赖于setting里的两个参数接连飘字的时间间隔
    public float m_fCreateFlyCharTime = 0.0f;
    public float m_fDelayFlyCharTime = 0.0f;
    /// <summary>
    /// Reads the chatter settings for this NPC template on this map; a positive interval turns on
    /// ambient chatter in UpdateTalk, which then picks from m_talkList.
    /// </summary>
    public void InitTalk(int nNpcTemplateId, int nMapTemplateId)
    {
        m_nTalkInterval = RepresentSetting.GetTalkInterval(nMapTemplateId, nNpcTemplateId);
        m_nTalkDistance = RepresentSetting.GetTalkDistance(nMapTemplateId, nNpcTemplateId);
        m_talkList = RepresentSetting.GetTalkList(nMapTemplateId, nNpcTemplateId);
    }

    /// <summary>
    /// Builds what every other method relies on, so it runs before any of them: the NotHeight,
    /// ModeEffectRoot, EffectRoot and HeadUiPoint children, the frame buffers, the feature, the
    /// trigger capsule, the effect collections and the starting value of each piece of per-NPC
    /// state.
    /// </summary>
    public void Init()
    {
        m_Transform = this.gameObject.transform;

        GameObject notHeightObject = new GameObject();
        notHeightObject.name = "NotHeight";
        m_NotHeightTransform = notHeightObject.transform;
        m_NotHeightTransform.parent = m_Transform;
        m_NotHeightTransform.localPosition = new Vector3();
        m_NotHeightTransform.localRotation = new Quaternion();

        // Until a body with a split slot loads, the model effect root is measured from the NPC's
        // own transform.
        m_BodyRootTrans = m_Transform;

        m_fMinModeEffectY = 0;
        m_fCurModeEffectHeight = 0;

        GameObject GameObj = new GameObject();
        GameObj.name = "ModeEffectRoot";
        m_ModeEffectRoot = GameObj.transform;
        m_ModeEffectRoot.parent = m_Transform;
        m_ModeEffectRoot.localPosition = new Vector3();
        m_ModeEffectRoot.localRotation = new Quaternion();

        GameObj = new GameObject();
        GameObj.name = "EffectRoot";
        m_EffectRoot = GameObj.transform;
        m_EffectRoot.parent = m_Transform;
        m_EffectRoot.localPosition = new Vector3();
        m_EffectRoot.localRotation = new Quaternion();

        m_FollowRoot = null;

        m_bNpcRepresent = true;
        m_bRepLoadRes = true;
        m_bValidFeatureRes = true;
        m_bHaveLoadFeature = false;

        //动作缓冲帧
        m_AniFrame = new XSimpleFrameBuffer();
        //位置缓冲帧
        m_PosFrame = new XPositionFrameBuffer();
        //Npc外型
        m_NpcFeature = new NpcFeature();
        //默认的表现数据
        m_byActId = 0;
        m_nActFrame = 0;
        // A fresh logic snapshot; m_RepDataPtr stays zero so UpdateRepData keeps this object until
        // CreatedRepDataPtr allocates a block.
        m_RepData = new NpcRepresentData();
        m_RepData.m_byActId = m_byActId;
        //全局的表现数据结构指针
        m_RepDataPtr = IntPtr.Zero;

        m_directionEffect = null;

        m_bIsPlayer = false;

        m_NpcResTemplate = new NpcResTemplate();

        // Starting facing of 42 steps: ChangeDir records it and sets a turn target, and the lines
        // below set the yaw directly to 42 / 64 * 360 = 236.25 degrees.
        m_nDir = 42;
        m_veRotate = new Vector3();
        ChangeDir(m_nDir);
        m_veRotate.y = (m_nDir / (float)64) * 360;
        m_Transform.eulerAngles = m_veRotate;

        m_HeadUiPoint = new GameObject();
        m_HeadUiPoint.name = "HeadUiPoint";
        m_HeadUiPoint.transform.parent = m_Transform;
        // The head UI anchor sits at body height plus the configured head offset; SetBodySize
        // moves it whenever the body size changes.
        m_HeadUiPoint.transform.localPosition = new Vector3(0, m_fNpcBodyHeight + RepresentSetting.m_NpcRepSet.m_fNpcHeightHead, 0);

        m_nOrgLayer = LayerMask.NameToLayer("Npc");
        gameObject.layer = m_nOrgLayer;
        // The NPC survives scene loads; Update returns early while SceneMgr reports that a scene
        // is loading.
        UnityEngine.Object.DontDestroyOnLoad(gameObject);

        // Trigger capsule covering the body, centred at half the height so it spans up from the
        // feet: a body 2 high and 1 wide gives centre y 1, height 2 and radius 0.5. SetBodySize
        // resizes it and InitNpcRepByData turns it off for some kinds.
        m_Capsule = gameObject.AddComponent<CapsuleCollider>();
        m_Capsule.center = new Vector3(0, m_fNpcBodyHeight * 0.5f, 0);
        m_Capsule.height = m_fNpcBodyHeight;
        m_Capsule.radius = m_fNpcBodyWidth * 0.5f;
        m_Capsule.isTrigger = true;

        m_NpcEffect = new Dictionary<int, NpcEffectInfo>();

        m_fCurCrossFade = -1.0f;
        m_fTimeScale = 1.0f;
        m_byDoing = 0;
        m_fAutoRotateY = 0.0f;
        m_fCurSize = 1.0f;
        m_fDstSize = 1.0f;
        m_fSizeSpeed = 0;

        m_FollowEffect = new HashSet<EffectPlay>();

        m_fCurBright = 0.0f;
        m_fCurAlpha = 0.0f;
        m_fTimeBrightValue = -1.0f;
        m_lBrightRetTickCount = 0;
        m_CurColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        m_ShadowTrans = null;

        m_nFightMode = 0;
        // Turning speed starts at the normal value until SetFightMode changes it.
        m_fDefRotateSpeed = RepresentSetting.m_NpcRepSet.m_fRoateSpeed;

        m_bResetPos = false;

        m_szHonorTitle = string.Empty;
        m_strKinTitle = string.Empty;

        m_veLastAnglePos = new Vector3();

        m_TitleTxt = new LabelShowInfo();
        m_TitleSprite = new SpriteShowInfo();
        m_ListSpecialWorld = new List<string>();

        //表现闲聊
        m_nTalkInterval = 0;
        m_nTalkDistance = 0;
        m_fLastTalkTime = 0;
        m_fTalkHideTime = -1.0f;
        m_talkList = null;
        m_bHeadUIFlag = true;
        m_bShowModelEffect = true;
        m_bShadowActive = true;
        m_bShowBlood = true;
        m_strHeadWord = string.Empty;
        m_nCamp = 0;
        m_nNameColorId = 0;
        m_bRealShadow = false;
        m_nMasterNpcID = 0;
        m_nKind = 0;
        m_nBloodStyle = 0;
        m_nLoopFrame = 0;
        m_bFeatureAnimation = true;

        // The feature keeps a back reference to this NPC.
        m_NpcFeature.m_NpcRep = this;

        m_nSeries = 0;
        m_fCreateFlyCharTime = 0.0f;
        m_fDelayFlyCharTime = 0.0f;
    }

    public void SetHonorTitle(string szHonorTitle)
    {
        // The title is cached before the null check so ResetHeadUI can apply it to a head UI
        // attached later; most head UI setters below follow the same pattern.
        m_szHonorTitle = szHonorTitle;
        if (m_headUi == null)
            return;
        m_headUi.SetHonorTitle(szHonorTitle);
    }

    public void SetCamp(int nCamp)
    {
        // The camp is stored and pushed to the head UI; the head style is rebuilt as well only
        // while a kin title is set.
        m_nCamp = nCamp;
        if (m_headUi == null)
            return;
        m_headUi.SetCamp(m_nCamp);
        if (m_strKinTitle != string.Empty)
            m_headUi.InitHeadStyle(m_nNameColorId, m_byCurBloodType, m_nBloodStyle, (NpcKind)m_nKind, m_bIsPlayer, m_strName);
    }

    public void AddFollowEffect(EffectPlay effectPlay)
    {
        // Adding an effect that is already present leaves the set unchanged.
        m_FollowEffect.Add(effectPlay);
    }

    public void RemoveFollowEffect(EffectPlay effectPlay)
    {
        // An effect not registered here is left untouched; a registered one has its follow id
        // cleared before it is dropped.
        if (m_FollowEffect.Contains(effectPlay))
        {
            effectPlay.m_nFollowNpc = 0;
            m_FollowEffect.Remove(effectPlay);
        }
    }

    public void SetFightMode(int nMode)
    {
        // Any positive mode picks the fight turning speed; it takes effect on the next direction
        // change that UpdatePos starts.
        m_nFightMode = nMode;
        if (m_nFightMode > 0)
        {
            m_fDefRotateSpeed = RepresentSetting.m_NpcRepSet.m_fFightRoateSpeed;
        }
        else
        {
            m_fDefRotateSpeed = RepresentSetting.m_NpcRepSet.m_fRoateSpeed;
        }
    }

    public void SetIsPlayer(bool bIsPlayer)
    {
        // The local player gets a Rigidbody with gravity off and all position and rotation frozen,
        // so physics does not move it. For any other NPC an existing Rigidbody is removed at once
        // with DestroyImmediate.
        m_bIsPlayer = bIsPlayer;
        if (m_bIsPlayer)
        {
            Rigidbody body = gameObject.GetComponent<Rigidbody>();
            if (body == null)
            {
                body = gameObject.AddComponent<Rigidbody>();
            }
            body.useGravity = false;
            body.useConeFriction = false;
            body.isKinematic = false;
            body.freezeRotation = true;
            body.constraints = RigidbodyConstraints.FreezeAll;
        }
        else
        {
            Rigidbody body = gameObject.GetComponent<Rigidbody>();
            if (body)
            {
                GameObject.DestroyImmediate(body);
            }
        }
    }

    public void LoadRes()
    {
        // Registers this NPC with the head UI and fly text managers and starts the async shadow
        // load; the shadow callback needs m_NotHeightTransform, so Init must have run first.
        AvatarHeadMgr.AddHeadUi(this);
        AvatarFlyCharMgr.AddFlyChar(this);
        AddShadow();
    }

    public void OnLeaveMap()
    {
        // A zero last position makes the next UpdateShadowAngle, for any destination at least 2
        // from the origin, treat the move as a jump and re-centre; the shadow's rotation is reset
        // as well.
        m_veLastAnglePos = new Vector3();
        if (m_ShadowTrans != null)
        {
            m_ShadowTrans.rotation = new Quaternion();
        }
    }

    public void SetNpcRes(int nResId)
    {
        // Nothing changes when the id is already current or the settings have no template for it;
        // otherwise the template is swapped and the body size recomputed from it.
        if (m_NpcResTemplate.m_nResId == nResId)
        {
            return;
        }
        NpcResTemplate npcres = RepresentSetting.GetNpcRes(nResId);
        if (npcres == null)
        {
            return;
        }
        m_NpcResTemplate = npcres;

        UpdateBodySize();
    }

    public void UpdateBodySize()
    {
        // Riding takes the template's ride height and width and puts the model effect root at a
        // fixed 0.25; on foot the -1 lets UpdateModelEffectRootPos measure the height from the
        // body bone.
        if (m_NpcResTemplate == null)
        {
            return;
        }
        float fHeight = m_NpcResTemplate.m_fHeight;
        float fWidth = m_NpcResTemplate.m_fWidth;
        if (m_NpcFeature.IsRide())
        {
            fHeight = m_NpcResTemplate.m_fRideHeight;
            fWidth = m_NpcResTemplate.m_fRideWidth;
        }
        SetBodySize(fHeight, fWidth);
        if (m_NpcFeature.IsRide())
        {
            m_fCurModeEffectHeight = 0.25f;
        }
        else
        {
            m_fCurModeEffectHeight = -1.0f;
        }
    }

    public void PlaySound(int nSoundID)
    {
        // Sounds start only while the model is shown; StopSound below has no such check, so a
        // sound started earlier can still be stopped after the NPC is hidden.
        if (!m_bNpcRepresent)
        {
            return;
        }
        SoundManager.PlayOtherSound(nSoundID);
    }

    public void StopSound(int nSoundID)
    {
        SoundManager.StopOtherSound(nSoundID);
    }

    public void SetBodySize(float fBodyHeight, float fBodyWidth)
    {
        // Besides storing the size, this moves the head UI anchor, resizes the capsule as Init
        // does, and puts every loaded head effect at the new body height.
        m_fNpcBodyHeight = fBodyHeight;
        m_fNpcBodyWidth = fBodyWidth;

        m_HeadUiPoint.transform.localPosition = new Vector3(0, m_fNpcBodyHeight + RepresentSetting.m_NpcRepSet.m_fNpcHeightHead, 0);

        m_Capsule.center = new Vector3(0, m_fNpcBodyHeight * 0.5f, 0);
        m_Capsule.height = m_fNpcBodyHeight;
        m_Capsule.radius = m_fNpcBodyWidth * 0.5f;

        foreach (NpcEffectInfo effPlayInfo in m_NpcEffect.Values)
        {
            if (effPlayInfo.m_bHead && effPlayInfo.m_EffectPlay)
                effPlayInfo.m_EffectPlay.gameObject.transform.localPosition = new Vector3(0, m_fNpcBodyHeight, 0);
        }
    }

    public void AttachHeadUi(AvatarHead HeadUi)
    {
        // ResetHeadUI forces the head UI visible and sets m_bHeadUIFlag to true, so the caller's
        // earlier flag is saved, used to set the real visibility, and restored. If the NPC object
        // is inactive the head UI is hidden too.
        m_headUi = HeadUi;
        bool bHeadUIFlag = m_bHeadUIFlag;
        ResetHeadUI();
        SetAvatarHeadVisable(bHeadUIFlag);
        if (!gameObject.activeSelf)
        {
            m_headUi.gameObject.SetActive(false);
        }
        m_bHeadUIFlag = bHeadUIFlag;
    }

    public void ResetHeadUI()
    {
        // Points the head UI at the anchor and pushes every cached value onto it: style, series,
        // name, titles, HP, camp, blood bar, special words and head word. It needs m_headUi set
        // and carrying a UIFollowTarget, and turning following back on undoes SetHeadUiHeight.
        UIFollowTarget UiFol = m_headUi.GetComponent<UIFollowTarget>();
        UiFol.target = m_HeadUiPoint.transform;
        UiFol.uiCamera = CameraMgr.GetUiCamera();
        UiFol.enabled = true;

        SetAvatarHeadVisable(true);
        UiFol.UpdatePos();

        m_headUi.InitHeadStyle(m_nNameColorId, m_byCurBloodType, m_nBloodStyle, (NpcKind)m_nKind, m_bIsPlayer, m_strName);
        m_headUi.SetSeries(m_nSeries, (NpcKind)m_nKind);
        m_headUi.SetName(m_strName);
        m_headUi.SetKinTitle(m_strKinTitle);
        m_headUi.SetHp(m_RepData.m_nCurHP, m_RepData.m_nMaxHP, m_bIsPlayer);
        m_headUi.SetHonorTitle(m_szHonorTitle);
        m_headUi.SetNpcTitleActive(false);
        m_headUi.SetNpcTitleTxt(m_TitleTxt);
        m_headUi.SetNpcTitleSprite(m_TitleSprite);
        m_headUi.SetCamp(m_nCamp);
        m_headUi.SetBloodVisable(m_bShowBlood);

        // A bubble still pending keeps its talk UI; otherwise the talk UI is hidden.
        if (m_fTalkHideTime <= 0.0f)
        {
            m_headUi.HideTalkUi();
        }
        UpdateSpecialWorld();
        m_headUi.SetHeadWord(m_strHeadWord);
        m_bHeadUIFlag = true;
    }

    void SetAvatarHeadVisable(bool bShow)
    {
        // While RepresentMgr.m_bShowAllObj is false, head UI visibility is left as it is.
        if (m_headUi == null)
            return;
        if (!RepresentMgr.m_bShowAllObj)
            return;
        m_headUi.gameObject.SetActive(bShow);
    }

    public void SetBloodVisable(bool bShow)
    {
        m_bShowBlood = bShow;
        if (m_headUi == null)
            return;
        m_headUi.SetBloodVisable(bShow);
    }

    public void AttachFlyChar(HUDText flyText)
    {
        // The fly text follows the head UI anchor and starts active only if the NPC object is.
        m_hudText = flyText;
        UIFollowTarget UiFol = flyText.GetComponent<UIFollowTarget>();
        UiFol.enabled = true;
        UiFol.target = m_HeadUiPoint.transform;
        UiFol.uiCamera = CameraMgr.GetUiCamera();
        UiFol.enabled = true;
        flyText.gameObject.SetActive(gameObject.activeSelf);
    }

    public void AttachHeadInfoUi(AvatarHeadInfo HeadUi)
    {
        // The info panel follows the same anchor and shows the cached name until SetHeadUiInfo
        // overwrites it.
        m_headInfoUi = HeadUi;
        UIFollowTarget UiFol = HeadUi.gameObject.GetComponent<UIFollowTarget>();
        UiFol.enabled = true;
        UiFol.target = m_HeadUiPoint.transform;
        UiFol.uiCamera = CameraMgr.GetUiCamera();
        UiFol.enabled = true;
        m_headInfoUi.SetName(m_strName);
    }

    public void SetLoginRoleHead()
    {
        if (m_headUi)
        {
            m_headUi.SetLoginRoleHead(m_strName);
        }
    }

    public void SetHeadInfoUiVisible(bool bShow)
    {
        // Showing the panel also turns following back on, which undoes a fixed height set by
        // SetHeadInfoUiHeight.
        if (m_headInfoUi)
        {
            m_headInfoUi.gameObject.SetActive(bShow);
            if (bShow)
            {
                UIFollowTarget UiFol = m_headInfoUi.gameObject.GetComponent<UIFollowTarget>();
                UiFol.enabled = true;
            }
        }
    }

    public void SetHeadInfoUiHeight(float y)
    {
        // Following is turned off so the panel stays at the given local y, keeping its current x
        // and z.
        if (m_headInfoUi)
        {
            UIFollowTarget UiFol = m_headInfoUi.gameObject.GetComponent<UIFollowTarget>();
            UiFol.enabled = false;
            m_headInfoUi.transform.localPosition = new Vector3(m_headInfoUi.transform.localPosition.x, y, m_headInfoUi.transform.localPosition.z);
        }
    }

    public void SetHeadUiHeight(float y)
    {
        // Same as SetHeadInfoUiHeight for the head UI; ResetHeadUI turns following back on.
        if (m_headUi)
        {
            UIFollowTarget UiFol = m_headUi.GetComponent<UIFollowTarget>();
            UiFol.enabled = false;
            m_headUi.transform.localPosition = new Vector3(m_headUi.transform.localPosition.x, y, m_headUi.transform.localPosition.z);
        }
    }

    public void SetHeadUiInfo(string szName, string szFaction, string Level, string icon)
    {
        if (m_headInfoUi)
        {
            m_headInfoUi.SetName(szName);
            m_headInfoUi.SetFaction(szFaction);
            m_headInfoUi.SetLevel(Level);
            m_headInfoUi.SetIcon(icon);
        }
    }

    public void SetNameColorId(int nColorId)
    {
        // Only stored; it reaches the head UI the next time the head style is rebuilt.
        m_nNameColorId = nColorId;
    }

    public void SetName(string strName)
    {
        // The GameObject is renamed with the name and id, for example Npc:Guard_Id:17, and the
        // name is cached for style rebuilds and ResetHeadUI.
        gameObject.name = "Npc:" + strName + "_Id:" + m_nNpcID;
        m_strName = strName;
        if (m_headUi)
        {
            m_headUi.SetName(strName);
        }
    }

    public void SetKinTitle(string strKinTitle)
    {
        // The head style is rebuilt when either the old or the new title is non-empty: going from
        // empty to empty skips it, while adding, changing or clearing a title restyles the head.
        bool bUpdateCampHead = false;
        if (m_strKinTitle != string.Empty || strKinTitle != string.Empty)
            bUpdateCampHead = true;
        m_strKinTitle = strKinTitle;
        if (m_headUi == null)
            return;
        m_headUi.SetKinTitle(strKinTitle);
        if (bUpdateCampHead)
            m_headUi.InitHeadStyle(m_nNameColorId, m_byCurBloodType, m_nBloodStyle, (NpcKind)m_nKind, m_bIsPlayer, m_strName);
    }

    public void SetHP(int nCurHP, int nMaxHP)
    {
        // Only pushes to the head UI; UpdateAttrib keeps the cached pair that decides when this is
        // called.
        if (m_headUi)
        {
            m_headUi.SetHp(nCurHP, nMaxHP, m_bIsPlayer);
        }
    }

    public void DoFlyChar(int nType, int nValue)
    {
        if (m_hudText)
        {
            // Fly texts arriving less than the configured interval after the previous one get a
            // growing delay. With an interval of 0.3 and a step of 0.1, hits at 0, 0.1 and 0.2
            // seconds get delays 0, 0.1 and 0.2, and a gap of 0.3 or more sets the delay back to
            // 0. Without settings no delay is added.
            float fCurTime = Time.realtimeSinceStartup;

            float fDirflyCharTime = fCurTime - m_fCreateFlyCharTime;

            float fDelayTime = 0.0f;

            if (RepresentSetting.m_NpcRepSet != null)
            {
                if (fDirflyCharTime < RepresentSetting.m_NpcRepSet.m_fFlyCharIntervalTime)
                {
                    fDelayTime = m_fDelayFlyCharTime + RepresentSetting.m_NpcRepSet.m_fFlyCharDelayTime;
                    m_fDelayFlyCharTime = fDelayTime;
                }
                else
                {
                    m_fDelayFlyCharTime = 0.0f;
                }
            }            

            m_hudText.Add(nType, nValue, fDelayTime);

            m_fCreateFlyCharTime = fCurTime;
        }
    }

    public void PlayAnimation(string stAni, float fCrossFade = 0.1f, WrapMode wrapMode = WrapMode.Loop, float fSpeed = 1.0f)
    {
        // A pending one-shot cross-fade replaces the argument.
        if (m_fCurCrossFade > 0.0f)
        {
            fCrossFade = m_fCurCrossFade;
            m_fCurCrossFade = -1.0f;
        }
        // When the feature cannot play the clip, PlayAnimationFaild starts loading it for the body
        // and horse, and the load callback zeroes m_byActId so UpdateAnimation tries the action
        // again.
        bool bSetSuccess = m_NpcFeature.PlayMainAnimation(stAni, fCrossFade, wrapMode, fSpeed);
        if (!bSetSuccess)
        {
            PlayAnimationFaild(stAni);
            return;
        }
        // On success the animation buffer restarts and the new clip length is read, which
        // UpdateAnimation then uses to map logic frames into time.
        m_AniFrame.Reset();

        m_fCurAniTime = m_NpcFeature.GetMainAniTime();
    }

    public bool HavePartAniClip(int nPart, string stAni)
    {
        // True only when the default-layer part has an Animation, a resource and a clip with this
        // name.
        NpcPart npcPart = m_NpcFeature.GetLayerPart(nPart, (int)NpcPartLayer.def_layer_default);
        if (npcPart.m_Animation == null || npcPart.m_Res == null)
        {
            return false;
        }
        AnimationClip curAniClip = npcPart.m_Animation.GetClip(stAni);
        if (curAniClip == null)
        {
            return false;
        }
        return true;
    }

    public void LoadPartAniClip(int nPart, string stAni, bool bResetAni)
    {
        // Loads one missing clip for one part. It returns early when the part has no Animation or
        // resource, already has the clip, has no prefab path, or the prefab has no animation table
        // or no path for this clip name.
        NpcPart npcPart = m_NpcFeature.GetLayerPart(nPart, (int)NpcPartLayer.def_layer_default);
        if (npcPart.m_Animation == null || npcPart.m_Res == null)
        {
            return;
        }

        AnimationClip curAniClip = npcPart.m_Animation.GetClip(stAni);
        if (curAniClip != null)
        {
            return;
        }

        string szPrefab = npcPart.m_Res.m_ResFile;
        if (szPrefab == null || szPrefab == string.Empty)
        {
            return;
        }

        NpcResAnimation AniRes = RepresentSetting.GetNpcAniResByPrefab(szPrefab);
        if (AniRes == null)
        {
            return;
        }

        string szAniPath = AniRes.GetAniClipPath(stAni);
        if (szAniPath == null || szAniPath == string.Empty)
        {
            return;
        }
        // The NPC id, resource id and prefab travel with the request so the callback can check
        // that the part still shows the same resource before adding the clip.
        ResourceLoader.OnFinishEventHandler handle = new ResourceLoader.OnFinishEventHandler(LoadPartAniClipFinish);
        ResourceLoader.LoadResourceAsync(szAniPath, handle, new object[] { m_nNpcID, npcPart.m_Res.m_nID, szPrefab, stAni, nPart, bResetAni });
    }

    static void LoadPartAniClipFinish(object obj, object param)
    {
        // Clip load callback. The clip is dropped if the NPC is gone, the part lost its Animation
        // or changed resource or prefab, another load already added the clip, or the loaded object
        // is not an AnimationClip.
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }

        object[] LoadParam = (object[])param;
        int nNpcID = (int)LoadParam[0];
        int nLoadResId = (int)LoadParam[1];
        string szPrefab = (string)LoadParam[2];
        string stAni = (string)LoadParam[3];
        int nPart = (int)LoadParam[4];
        bool bResetAni = (bool)LoadParam[5];

        NpcRepresent npcRepresent = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npcRepresent == null)
        {
            return;
        }
        NpcPart npcPart = npcRepresent.m_NpcFeature.GetLayerPart(nPart, (int)NpcPartLayer.def_layer_default);

        if (npcPart == null)
        {
            return;
        }

        if (npcPart.m_Animation == null || npcPart.m_Res == null)
        {
            return;
        }

        if (npcPart.m_Res.m_nID != nLoadResId || npcPart.m_Res.m_ResFile != szPrefab)
        {
            return;
        }

        AnimationClip curAniClip = npcPart.m_Animation.GetClip(stAni);
        if (curAniClip != null)
        {
            return;
        }

        curAniClip = obj as AnimationClip;
        if (curAniClip == null)
        {
            return;
        }
        //追加资源
        npcPart.m_Animation.AddClip(curAniClip, stAni);
        // When a reset was asked for and this clip is the current animation, zeroing the action id
        // makes the next UpdateAnimation play it now that it exists.
        if (bResetAni && stAni == npcRepresent.m_NpcFeature.m_strCurAni)
        {
            npcRepresent.m_byActId = 0;
        }
    }

    public void PlayAnimationFaild(string stAni)
    {
        // Requests the clip for both the body and the horse with reset on; a part with nothing to
        // load into returns early.
        LoadPartAniClip((int)NpcPartType.def_part_body, stAni, true);
        LoadPartAniClip((int)NpcPartType.def_part_horse, stAni, true);
    }

    void CheckForceAnimation()
    {
        // Counts a forced animation down each rendered frame; when it runs out, body auto-play is
        // turned off and the action id zeroed so the logic action takes over again.
        if (m_fForceAniTime <= 0.0f)
        {
            return;
        }
        m_fForceAniTime -= Time.deltaTime;
        if (m_fForceAniTime <= 0.0f)
        {
            m_NpcFeature.GetBodyPart().m_bAutoPlay = false;
            m_byActId = 0;
        }
    }

    /// <summary>
    /// Seconds left on a forced animation; 0 or below means none is running.
    /// </summary>
    private float m_fForceAniTime = 0.0f;
    public float ForcePlayAnimation(string stAni, float fCrossFade = 0f, int nWrap = 0, float fSpeed = 0f)
    {
        // Turns on body auto-play, plays the clip through PlayAnimation with its cross-fade
        // handling, and arms the countdown with the clip length, which is also returned. nWrap is
        // cast straight to WrapMode.
        m_NpcFeature.GetBodyPart().m_bAutoPlay = true;
        PlayAnimation(stAni, fCrossFade, (WrapMode)nWrap, fSpeed);
        m_fForceAniTime = m_fCurAniTime;
        return m_fCurAniTime;
    }
    
    public void SetNpcLookCamera()
    {
        // Sets the logic direction so the NPC turns toward the camera. Atan2 of the x and z
        // offsets is the yaw of the camera-to-NPC line in -pi..pi, adding pi reverses it, and the
        // result maps onto 0..64: an NPC straight ahead of the camera along +z gives direction 32,
        // yaw 180, facing back along -z.
        if (CameraMgr.s_CurSceneCamera == null)
        {
            return;
        }
        Vector3 veCameraPos = CameraMgr.s_CurSceneCamera.transform.position;
        double dAngle = System.Math.Atan2(m_Transform.position.x - veCameraPos.x, m_Transform.position.z - veCameraPos.z);
        m_RepData.m_nDir = (int)((dAngle + System.Math.PI) / (2 * System.Math.PI) * 64);
    }

    public void ModifyNpcDirection(int nDir, bool bSet = false)
    {
        // Works only while the body's animation state loops. The direction is set or offset, then
        // wrapped so above 64 becomes 0 and below 0 becomes 64 (62 + 5 gives 0, 2 - 5 gives 64),
        // and the turn uses ChangeDir's default speed.
        NpcPart bodyPart = m_NpcFeature.GetBodyPart();
        if (bodyPart == null)
            return;
        if (bodyPart.m_AnimationState.wrapMode != WrapMode.Loop)
            return;
        if (bSet)
        {
            m_RepData.m_nDir = nDir;
        }
        else
        {
            m_RepData.m_nDir = m_RepData.m_nDir + nDir;
        }

        if (m_RepData.m_nDir > 64)
        {
            m_RepData.m_nDir = 0;
        }
        else if (m_RepData.m_nDir < 0)
        {
            m_RepData.m_nDir = 64;
        }
        ChangeDir(m_RepData.m_nDir);
    }

    void UpdateAnimation()
    {
        // A new animation is chosen when the logic action id changes, when the same action's frame
        // goes backwards, or when the animation was frozen and the frame has moved again.
        if (m_byActId != m_RepData.m_byActId || (m_byActId == m_RepData.m_byActId && m_nActFrame > m_RepData.m_nActFrame) || ((!m_bFeatureAnimation) && m_nActFrame != m_RepData.m_nActFrame))
        {
            //人物冲锋特效
            if (m_directionEffect != null)
            {
                bool bActive = (m_RepData.m_byDoing == (byte)enumNPC_DOING.do_charge);
                if (bActive != m_directionEffect.activeSelf)
                {
                    m_directionEffect.SetActive(bActive);
                }
            }

            float fCrossFade = 0.0f;
            string stAni = string.Empty;
            bool bHideWeapon = false;
            // Action resource type 1 takes its clip name and weapon hiding from the
            // GetActionBQInfo table, where the template can also force the weapon hidden; other
            // types use the action table and switch to the ride clip and ride weapon rule while
            // mounted.
            if (m_RepData.m_byActResType == 1)
            {
                OtherActionInfo bqInfo = RepresentSetting.GetActionBQInfo(m_RepData.m_byActId);
                if (bqInfo != null)
                {
                    fCrossFade = m_NpcResTemplate.GetCrossFade(m_RepData.m_byActId, false, m_RepData.m_byActResType);
                    stAni = bqInfo.m_strName;
                    bHideWeapon = bqInfo.m_bHideWeapon;
                    int nActHas = m_NpcResTemplate.GetBQHideWeapon(m_RepData.m_byActId);
                    if (nActHas == 1)
                    {
                        bHideWeapon = true;
                    }
                }
            }
            else
            {
                bool bRide = m_NpcFeature.IsRide();
                ActionInfo actInfo = RepresentSetting.GetActionInfo(m_RepData.m_byActId);
                if (actInfo != null)
                {
                    fCrossFade = m_NpcResTemplate.GetCrossFade(m_RepData.m_byActId, bRide);
                    stAni = actInfo.m_strName;
                    bHideWeapon = actInfo.m_bHideWeapon;
                    if (bRide)
                    {
                        stAni = actInfo.m_strRide;
                        bHideWeapon = actInfo.m_bRideHideWeapon;
                    }
                }
            }
            // An action with no clip name still updates the cached state below, so it is not
            // retried every Activity.
            if (stAni != null && stAni != string.Empty)
            {
                PlayAnimation(stAni, fCrossFade);
                //要先计算出动作时间再处理武器，否则重新挂接到骨骼上会导致动作时间变0，破坏旧的动作缓冲帧
                m_NpcFeature.SetPartVisible((int)NpcPartType.def_part_barb, !bHideWeapon);
            }

            m_bFeatureAnimation = true;
            // -1 makes the frame check below see a change for any non-negative logic frame, so the
            // new clip is seeked at once.
            m_nActFrame = -1;
            m_byActId = m_RepData.m_byActId;
        }

        if (m_nActFrame != m_RepData.m_nActFrame)
        {
            // Maps the logic frame to clip time: 20 total frames, frame 5 and a 2 second clip give
            // 0.5 seconds. Max(1, total) keeps a zero frame count from dividing by zero.
            float fTotalFrame = Mathf.Max(1, (float)m_RepData.m_nTotalFrame);
            float fAniTime = (m_RepData.m_nActFrame / fTotalFrame) * m_fCurAniTime;
            m_AniFrame.SetValue(fAniTime);
            m_nActFrame = m_RepData.m_nActFrame;
        }
        else if (m_bFeatureAnimation && m_nActFrame > 0 && m_nLoopFrame != GameWorld.m_nLogicFrame)
        {
            // Past frame 0, the frame stood still while logic frames moved on since the previous
            // Activity, so the animation is stopped and Update stops advancing it until the frame
            // moves again.
            m_NpcFeature.StopAnimation();
            m_bFeatureAnimation = false;
        }
    }

    public void UpdatePos()
    {
        // A pending reset clears the position buffer before the new target goes in.
        if (m_bResetPos)
        {
            m_PosFrame.Reset();
            m_bResetPos = false;
        }
        // Logic coordinates become a map position. The jump height, in logic units times
        // LOGIC_POS_CELL, is added to the ground y and also passed on its own so
        // UpdateTransformPos can pull the NotHeight child back down by it.
        Vector3 logicPos = SceneMgr.LogicPos2MapPos(m_RepData.m_nX, m_RepData.m_nY, m_RepData.m_byIgnoreObstacleJump > 0);
        float fHeight = m_RepData.m_nHeight * GameDataDef.LOGIC_POS_CELL;
        float fCurY = logicPos.y + fHeight;
        // A new logic direction starts a turn at the normal or fight speed; the shadow tilt is
        // then sampled at ground level, without the jump height.
        if (m_nDir != m_RepData.m_nDir)
        {
            ChangeDir(m_RepData.m_nDir, m_fDefRotateSpeed);
        }
        m_PosFrame.SetPosition(logicPos.x, fCurY, logicPos.z, fHeight);
        UpdateShadowAngle(logicPos);
    }

    public void InitMoveRepresent()
    {
        // Seeds the float target from the logic position. MoveRepresent then adds steps and
        // truncates: from 100, three steps of 0.4 give 100.4, 100.8 and 101.2, written as 100, 100
        // and 101.
        m_TargetPosX = m_RepData.m_nX;
        m_TargetPosY = m_RepData.m_nY;
    }

    public void MoveRepresent(float x, float y)
    {
        m_TargetPosX += x;
        m_TargetPosY += y;
        m_RepData.m_nX = (int)m_TargetPosX;
        m_RepData.m_nY = (int)m_TargetPosY;
    }

    public void RetsetPos()
    {
        // Deferred: the reset happens at the start of the next UpdatePos.
        m_bResetPos = true;
    }

    public void ChangeDir(int nDir, float fSpeed = 999999.9f)
    {
        // A pending one-shot speed replaces the argument.
        if (m_fChangerDirSpeed > 0.0f)
        {
            fSpeed = m_fChangerDirSpeed;
            m_fChangerDirSpeed = -1.0f;
        }
        // Converts steps to degrees and brings the current yaw into (0, 360]; C# % keeps the sign,
        // so a negative yaw is lifted by the loop and 0 becomes 360.
        float fDir = nDir / (float)64 * 360;
        m_veRotate.y = m_veRotate.y % 360;
        float fCurDir = m_veRotate.y;

        //负角度修正下
        while (fCurDir < 0.0001f)
        {
            fCurDir += 360;
        }

        // Shortest signed turn: from 350 degrees to direction 8 (45 degrees) the raw difference is
        // -305, which becomes +55, giving a target of 405 measured from the unnormalised yaw.
        float fDis = fDir - fCurDir;

        if (fDis >= 180)
        {
            fDis -= 360;
        }
        if (fDis <= -180)
        {
            fDis += 360;
        }
        fDis = fDis % 181;
        m_fDstRotate = m_veRotate.y + fDis;
        // Two speed candidates: the turn angle times the render rate over 3 (55 degrees at 30 fps
        // gives 550) and the given speed times the turn in steps (55 degrees is about 9.8 steps).
        // Turns under 90 degrees take the second; larger ones take whichever is higher.
        float fTempSpeed = Math.Abs(fDis) * Mathf.Max(20.0f, Main.m_nRenderFPS) / 3;
        float fTempSpeed2 = fSpeed * ((Math.Abs(fDis) / 360) * 64);
        if (Math.Abs(fDis) < 90 || fTempSpeed2 > fTempSpeed)
        {
            fTempSpeed = fTempSpeed2;
        }

        // The speed is only raised, so a slower request does not slow a turn already running;
        // UpdateRotate clears it when the target is reached.
        if (fTempSpeed > m_fDirRotaSpeed)
        {
            m_fDirRotaSpeed = fTempSpeed;
        }
        m_nDir = nDir;
    }

    public float GetHeight(float fX, float fY)
    {
        // Ground height at map x and z, used for shadow tilt and for scene-height effects.
        return SceneMgr.GetMapHeight(fX, fY, false);
    }

    public void ClearRep()
    {
        // Releases what this NPC holds outside its own hierarchy: the follow root, unbound effects
        // (which have no parent and are recycled one by one), following effects, its share of the
        // shown-NPC count, the unmanaged snapshot, and the head, fly text and info UIs.
        if ( m_FollowRoot != null)
        {
            Destroy(m_FollowRoot);
        }

        foreach(NpcEffectInfo effPlayInfo in m_NpcEffect.Values)
        {
            if (effPlayInfo.m_bUnbind)
            {
                if (effPlayInfo.m_EffectPlay)
                {
                    PreloadResource.RecycleGameObject(effPlayInfo.m_EffectPlay.gameObject, RecycleResType.recycle_type_normal, null);
                }
                if (effPlayInfo.m_EffectPlay2)
                {
                    PreloadResource.RecycleGameObject(effPlayInfo.m_EffectPlay2.gameObject, RecycleResType.recycle_type_normal, null);
                }
            }            
        }
        // Bound effects are children of this object and are only dropped from the table here.
        m_NpcEffect.Clear();

        foreach (EffectPlay effectPlay in m_FollowEffect)
        {
            if (effectPlay != null)
            {
                effectPlay.m_nFollowNpc = 0;
                PreloadResource.RecycleGameObject(effectPlay.gameObject, RecycleResType.recycle_type_normal, null);
            }
        }
        m_FollowEffect.Clear();

        // Shown characters of other players were counted in RepresentMgr.m_nUpdateShowNpcCount;
        // the count is taken back and, if it goes negative, logged and held at 0.
        if (m_bNpcRepresent && IsShowActivityKind())
        {
            RepresentMgr.m_nUpdateShowNpcCount--;
            if (RepresentMgr.m_nUpdateShowNpcCount < 0)
            {
                Debug.Log("Error RepresentMgr UpdateShowNpcCount :" + RepresentMgr.m_nUpdateShowNpcCount);
                RepresentMgr.m_nUpdateShowNpcCount = Math.Max(0, RepresentMgr.m_nUpdateShowNpcCount);
            }
        }        

        RemoveRepDataPtr();

        if (m_headUi)
        {
            AvatarHeadMgr.Delete(m_headUi);
        }

        if (m_hudText)
        {
            AvatarFlyCharMgr.Delete(m_hudText);
        }

        if (m_headInfoUi)
        {
            AvatarHeadInfoMgr.Delete(m_headInfoUi);
        }
    }

    void OnDestroy()
    {
    }

    public void ChangeAllLayer(int nLayer)
    {
        // Unbound effects are not children, so they need their own pass after the hierarchy.
        RepresentMgr.ChangeAllChildLayer(gameObject, nLayer);
        foreach (NpcEffectInfo effPlayInfo in m_NpcEffect.Values)
        {
            if (effPlayInfo.m_bUnbind)
            {
                if (effPlayInfo.m_EffectPlay)
                {
                    RepresentMgr.ChangeAllChildLayer(effPlayInfo.m_EffectPlay.gameObject, nLayer);
                }
                if (effPlayInfo.m_EffectPlay2)
                {
                    RepresentMgr.ChangeAllChildLayer(effPlayInfo.m_EffectPlay2.gameObject, nLayer);
                }
            } 
        }
    }

    public void UpdateRepData()
    {
        // Copies the struct out of unmanaged memory into a new m_RepData; the block must already
        // hold a valid NpcRepresentData.
        if (m_RepDataPtr != IntPtr.Zero)
        {
            m_RepData = (NpcRepresentData)Marshal.PtrToStructure(m_RepDataPtr, typeof(NpcRepresentData));
        }
    }
    public void Activity()
    {
        // Per logic step, skipped while the object is inactive. Animation runs before position,
        // and m_nLoopFrame is stamped last so UpdateAnimation compares against the logic frame of
        // the previous Activity.
        if (!gameObject.activeSelf)
        {
            return;
        }
        UpdateAnimation();
        UpdatePos();
        UpdateAttrib();
        UpdateDoing();
        UpdateTargetArrowState();
        UpdateBright();
        UpdateTalk();
        m_nLoopFrame = GameWorld.m_nLogicFrame;
    }

    public void InitNpcRepByData()
    {
        // Partners, mounts and traps get no collider; traps also lose their shadow.
        if (m_nKind == (int)enumKIND.KIND_PARTNER || m_nKind == (int)enumKIND.KIND_MOUNTER || m_nKind == (int)enumKIND.KIND_TRAP)
        {
            m_Capsule.enabled = false;
        }
        else
        {
            m_Capsule.enabled = true;
        }
        if (m_nKind == (int)enumKIND.KIND_TRAP)
        {
            SetShadowActive(false);
        }
        if (m_nKind == (int)enumKIND.KIND_PLAYER)
        {
            //玩家移动到地图外面了就给移动层，不然会看到一个看不见的2D矩形体块在地图外面
            m_nOrgLayer = LayerMask.NameToLayer("Player");
            gameObject.layer = m_nOrgLayer;
        }
    }

    public void OpenRealShaow(bool bOpen)
    {
        // Re-applying the stored shadow flag hides the blob shadow while real-time shadows are on;
        // the feature then gets the same choice.
        m_bRealShadow = bOpen;
        SetShadowActive(m_bShadowActive);
        m_NpcFeature.OpenRealShadow(m_bRealShadow);
    }

    public void BubbleTalk(string szContent, int nDuration)
    {
        // Without a head UI nothing happens. The bubble hides nDuration seconds later, and the
        // ambient chatter timer restarts from now.
        if (m_headUi == null)
        {
            return;
        }
        m_headUi.Talk(szContent);
        m_fTalkHideTime = Time.realtimeSinceStartup + nDuration;
        m_fLastTalkTime = Time.realtimeSinceStartup;
    }

    public void UpdateTalk()
    {
        // Hides an expired bubble and marks none pending.
        if (m_fTalkHideTime > 0.0f)
        {
            if (Time.realtimeSinceStartup > m_fTalkHideTime)
            {
                m_headUi.HideTalkUi();
                m_fTalkHideTime = -1.0f;
            }
        }

        // Ambient chatter stays off unless InitTalk found a positive interval.
        if (m_nTalkInterval <= 0)
        {
            return;
        }

        float fTimeInterval = Time.realtimeSinceStartup - m_fLastTalkTime;
        // Once the interval has passed, the local player's squared distance is compared with the
        // squared talk distance: with distance 5, a player 4 away (16 < 25) hears a random line.
        // The timer restarts whether or not a line was shown, so a far player waits another full
        // interval.
        if (fTimeInterval > m_nTalkInterval)
        {
            //离你近, 且随机选择闲聊后, 防止每次相同
            if (RepresentMgr.m_Player)
            {
                float fDist = ToolFunction.GetDistSquare(ref m_vePos, ref RepresentMgr.m_Player.m_vePos);
                if (fDist < m_nTalkDistance * m_nTalkDistance)
                {
                    // Random.Range with ints excludes its maximum, so every index of the list can
                    // come up; the list must hold at least one line.
                    int nIndex = UnityEngine.Random.Range(0, m_talkList.Count);
                    TalkContent talkInfo = this.m_talkList[nIndex];

                    m_headUi.Talk(talkInfo.szContent);

                    // A positive action id also tells the logic to have the NPC perform that
                    // action.
                    if (talkInfo.nActID > 0)
                    {
                        ReprentEvent.OnLogicReptEvent(LogicRepEventDef.logic_rep_npc_do_common, m_nNpcID, talkInfo.nActID, 0, 0);
                    }
                    m_fTalkHideTime = Time.realtimeSinceStartup + talkInfo.nDuration;
                }
            }
            m_fLastTalkTime = Time.realtimeSinceStartup;
        }

    }

    public void CreatedRepDataPtr()
    {
        // Allocates once, sized from the current snapshot; later calls keep the existing block.
        if (m_RepDataPtr == IntPtr.Zero)
        {
            m_RepDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(m_RepData));
        }
    }

    public void RemoveRepDataPtr()
    {
        // A second call finds zero and does nothing.
        if (m_RepDataPtr != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(m_RepDataPtr);
            m_RepDataPtr = IntPtr.Zero;
        }
    }

    void UpdateTargetArrowState()
    {
        // For the local player only, and not while charging: the shared target arrow hides once
        // the player is within 1 unit of it on the ground plane, that is, a squared x and z
        // distance below 1.
        if (m_bIsPlayer == false)
        {
            return;
        }
        if (m_RepData.m_byDoing != (int)enumNPC_DOING.do_charge)
        {
            if (RepresentMgr.m_targetPositionArrow != null)
            {
                Vector3 targetPos = RepresentMgr.m_targetPositionArrow.transform.position;
                float fDist = (targetPos.x - m_vePos.x) * (targetPos.x - m_vePos.x) + (targetPos.z - m_vePos.z) * (targetPos.z - m_vePos.z);
                if (fDist < 1.0f)
                {
                    RepresentMgr.m_targetPositionArrow.SetActive(false);
                }
            }
        }
    }

    void UpdateAttrib()
    {
        // A new blood type rebuilds the head style, then re-sends HP so the new style shows it.
        if (!m_byCurBloodType.Equals(m_RepData.m_byBloodType))
        {
            m_byCurBloodType = m_RepData.m_byBloodType;
            if (m_headUi)
            {
                m_headUi.InitHeadStyle(m_nNameColorId, m_byCurBloodType, m_nBloodStyle, (NpcKind)m_nKind, m_bIsPlayer, m_strName);
                SetHP(m_RepData.m_nCurHP, m_RepData.m_nMaxHP);
            }
        }

        // HP reaches the head UI only when the current or maximum value differs from the cached
        // pair.
        if (!m_nCurHP.Equals(m_RepData.m_nCurHP) || !m_nMaxHP.Equals(m_RepData.m_nMaxHP))
        {
            SetHP(m_RepData.m_nCurHP, m_RepData.m_nMaxHP);
            m_nCurHP = m_RepData.m_nCurHP;
            m_nMaxHP = m_RepData.m_nMaxHP;
        }

        // While running, a turn in progress speeds up by half each Activity, 100 becoming 150 and
        // then 225, until UpdateRotate reaches the target and sets the speed to 0.
        if (m_RepData.m_byDoing == (byte)(enumNPC_DOING.do_run) && m_fDirRotaSpeed > 0.0f)
        {
            m_fDirRotaSpeed = m_fDirRotaSpeed * 1.5f;
        }
        
    }

    void UpdateDoing()
    {
        // Acts only when the doing state changes.
        if (m_RepData.m_byDoing == m_byDoing)
        {
            return;
        }
        // Entering charged idle starts a spin whose speed is the configured per-frame rate times
        // the render frame rate.
        if (m_RepData.m_byDoing == (byte)(enumNPC_DOING.do_charged_idle))
        {
            m_fAutoRotateY = RepresentSetting.m_NpcRepSet.m_fFloatRotateSpeed * Main.m_nRenderFPS;
        }
        // Leaving charged idle turns the spin into a directed turn toward the logic facing, placed
        // ahead of the current yaw so it keeps turning the same way: at 300 degrees and direction
        // 42 (236.25) the target is 596.25, reached at the spin speed.
        if (m_byDoing == (byte)(enumNPC_DOING.do_charged_idle))
        {
            float fDir = m_nDir / (float)64 * 360;
            m_veRotate.y = m_veRotate.y % 360;
            if (m_veRotate.y > fDir)
                fDir += 360;
            m_fDstRotate = fDir;
            m_fDirRotaSpeed = m_fAutoRotateY;
            m_fAutoRotateY = 0.0f;
        }

        // Sitting or stalling hides the head UI of a non-player NPC that wants it shown, and hides
        // model effects; any other state brings both back when they are missing.
        if (m_RepData.m_byDoing == (byte)(enumNPC_DOING.do_sit) || m_RepData.m_byDoing == (byte)(enumNPC_DOING.do_stall))
        {
            if (m_bHeadUIFlag && !m_bIsPlayer)
            {
                SetAvatarHeadVisable(false);
            }
            if (m_bShowModelEffect)
            {
                ShowModelEffect(false);
            }
        }
        else
        {
            if (m_bHeadUIFlag && m_headUi != null && !m_headUi.gameObject.activeSelf)
            {
                ResetHeadUI();
            }
            if (!m_bShowModelEffect)
            {
                ShowModelEffect(true);
            }
        }
        m_byDoing = m_RepData.m_byDoing;
    }

    //是否显示头顶UI
    public void ShowHeadUI(bool bShow)
    {
        // The wish is recorded even without a head UI so AttachHeadUi can honour it; with one, it
        // acts only when visibility would change, showing through a full ResetHeadUI.
        m_bHeadUIFlag = bShow;
        if (m_headUi != null)
        {
            if (m_headUi.gameObject.activeSelf == bShow)
            {
                return;
            }
            if (bShow)
            {
                ResetHeadUI();
            }
            else
            {
                SetAvatarHeadVisable(false);
            }
        }
    }

    public void SetWeaponState(int nWeaponState)
    {
        // Stored so parts that finish loading later also get it.
        m_byWeaponState = (byte)nWeaponState;
        RepresentMgr.ChangeWeaponState(gameObject, m_byWeaponState);
    }

    void Update()
    {
        // Per rendered frame, skipped during scene loading. The animation buffer advances only
        // while the model is shown and not frozen; position, size, rotation and the model effect
        // root always update, and a forced animation counts down.
        if (SceneMgr.s_bOnLoadingScene)
        {
            return;
        }
        if (m_bNpcRepresent && m_bFeatureAnimation)
        {
            m_AniFrame.Update();
            m_NpcFeature.UpdateMain(m_AniFrame.m_fValue);
        }
        UpdateRepresentPos();
        CheckForceAnimation();
    }

    void UpdateTransformPos()
    {
        // m_vePos is the rendered position; the chatter distance and target arrow checks read it.
        m_PosFrame.Update();
        m_vePos.x = m_PosFrame.m_fX;
        m_vePos.z = m_PosFrame.m_fZ;
        m_vePos.y = m_PosFrame.m_fY;
        m_Transform.position = m_vePos;
        //修改阴影面高于地表没有高度逻辑时的跳动问题
        m_NotHeightTransform.localPosition = new Vector3(0, -m_PosFrame.m_fW, 0);
    }

    void UpdateRepresentPos()
    {
        // Position comes first because UpdateModelEffectRootPos reads the root's position.
        UpdateTransformPos();
        UpdateSize();
        UpdateRotate();
        UpdateModelEffectRootPos();
    }

    void UpdateShadowAngle(Vector3 veDstPos)
    {
        // Tilts the local player's shadow to follow the ground: four heights are sampled around
        // the last position at a radius equal to the distance moved, held to 0.001..1, and the
        // shadow looks from the last position toward the highest sample that is at least as high
        // as the destination.
        if (!m_bIsPlayer)
        {
            return;
        }
        if (m_ShadowTrans == null)
        {
            return;
        }
        if (!ToolFunction.Vec3Equal(ref m_veLastAnglePos, ref veDstPos))
        {
            Vector2 veCurPosXZ = new Vector2(veDstPos.x, veDstPos.z);
            Vector2 veLastPosXZ = new Vector2(m_veLastAnglePos.x, m_veLastAnglePos.z);
            float fDist = Vector2.Distance(veCurPosXZ, veLastPosXZ);
            float fPosX = m_veLastAnglePos.x;
            float fPosZ = m_veLastAnglePos.z;
            Vector3 veDst = veDstPos;
            float fBuffer = 0.0f;

            // A jump of 2 or more, or almost no movement, re-centres the samples on the
            // destination instead.
            if (fDist >= 2.0f || fDist <= 1e-5)
            {
                fPosX = veDstPos.x;
                fPosZ = veDstPos.z;
                m_veLastAnglePos = veDstPos;
            }

            fDist = Mathf.Min(fDist, 1.0f);
            fDist = Mathf.Max(fDist, 0.001f);

            int nCheckCount = 4;
            float fOffsetAngle = (360.0f / nCheckCount);
            // Samples go at 0, 90, 180 and 270 degrees, x from sine and z from cosine: after
            // moving 0.5 from the origin they fall at (0, 0.5), (0.5, 0), (0, -0.5) and (-0.5, 0).
            // Each later sample must beat the one already chosen.
            for (int i = 0; i < nCheckCount; ++i)
            {
                float fCheckPosX = fPosX + Mathf.Sin((fBuffer + fOffsetAngle * i) * Mathf.Deg2Rad) * fDist;
                float fCheckPosZ = fPosZ + Mathf.Cos((fBuffer + fOffsetAngle * i) * Mathf.Deg2Rad) * fDist;
                float fHeight = GetHeight(fCheckPosX, fCheckPosZ);
                if (fHeight > veDst.y - 1.0e-4)
                {
                    veDst = new Vector3(fCheckPosX, fHeight, fCheckPosZ);
                }
            }

            // With no sample above the destination, the shadow looks at the destination itself;
            // after a re-centre with nothing higher the two points match and the rotation stays as
            // it is.
            if (!ToolFunction.Vec3Equal(ref m_veLastAnglePos, ref veDst))
            {
                Vector3 veDistDir = new Vector3(veDst.x - m_veLastAnglePos.x, veDst.y - m_veLastAnglePos.y, veDst.z - m_veLastAnglePos.z);
                m_ShadowTrans.rotation = Quaternion.LookRotation(veDistDir);
            }
            m_veLastAnglePos = veDstPos;
        }
    }

    void UpdateBright()
    {
        // Takes a timed brightness back once its tick count has passed; a tick count of 0 takes it
        // back on the first check.
        if (m_fTimeBrightValue < 0.0f)
        {
            return;
        }
        if (m_lBrightRetTickCount > 0 && m_lBrightRetTickCount > ToolFunction.GetTickCount())
        {
            return;
        }
        float fBrightValue = m_fTimeBrightValue;
        m_fTimeBrightValue = -1.0f;
        m_lBrightRetTickCount = 0;
        ChangeBright(-fBrightValue);
    }

    public void SetBrigthTime(float fValue, int nTickCount)
    {
        // Negative values are ignored. A timed brightness still running is taken back first so two
        // do not stack: from 0, setting 0.5 and then 0.3 leaves 0.3, which UpdateBright removes
        // after nTickCount ticks.
        if (fValue < 0.0f)
        {
            return;
        }
        if (m_fTimeBrightValue > 0.0f)
        {
            ChangeBright(-m_fTimeBrightValue);
        }
        m_fTimeBrightValue = fValue;
        m_lBrightRetTickCount = ToolFunction.GetTickCount() + nTickCount;
        ChangeBright(m_fTimeBrightValue);
    }

    void UpdateModelEffectRootPos()
    {
        // With effect root type 1 and a body whose object has not loaded, the root just sits at
        // the NPC position.
        if (RepresentMgr.m_nEffectRootPosType == 1)
        {
            NpcPart bodyPart = m_NpcFeature.GetBodyPart();
            if (bodyPart == null)
            {
                return;
            }
            if (bodyPart.m_GameObject == null)
            {
                if (m_ModeEffectRoot != null && m_Transform != null)
                {
                    m_ModeEffectRoot.position = m_Transform.position;
                }
                return;
            }
        }
        // A lost body bone falls back to the NPC transform; placement resumes on the next frame.
        if (m_BodyRootTrans == null)
        {
            m_BodyRootTrans = m_Transform;
            m_fMinModeEffectY = 0.0f;
            return;
        }
        // A positive fixed height is used as it is; otherwise the height is the body bone above
        // the root minus m_fMinModeEffectY, not below 0. Root at y 10, bone at 11.5 and minimum
        // 1.2 give 0.3.
        float fBodyModeEffectHeight = m_fCurModeEffectHeight;
        if (fBodyModeEffectHeight <= 0.0)
        {
            fBodyModeEffectHeight = m_BodyRootTrans.position.y - m_Transform.position.y - m_fMinModeEffectY;
            fBodyModeEffectHeight = Mathf.Max(0.0f, fBodyModeEffectHeight);
        }
        Vector3 ModeEffPos = m_Transform.position;
        ModeEffPos.y = m_Transform.position.y + fBodyModeEffectHeight;
        m_ModeEffectRoot.position = ModeEffPos;
    }

    void UpdateSize()
    {
        // Eases the scale toward the target by m_fSizeSpeed times the frame time and stops once
        // the values match.
        if (m_fSizeSpeed > 0.001f)
        {
            if (!ToolFunction.ValueEqual(m_fCurSize, m_fDstSize))
            {
                m_fCurSize = ToolFunction.MoveToValue(m_fCurSize, m_fDstSize, m_fSizeSpeed * Time.deltaTime);
                m_Transform.localScale = new Vector3(m_fCurSize, m_fCurSize, m_fCurSize);
            }
            else
            {
                m_fSizeSpeed = 0;
            }
        }
    }

    public void ChangeSize(float fSize, float fSpeed = 999999f)
    {
        // The speed is scaled by RepresentMgr.Logic2RenderPer; bound effects rescale their
        // particles to the target size at once rather than easing.
        m_fDstSize = fSize;
        m_fSizeSpeed = fSpeed * RepresentMgr.Logic2RenderPer();

        UpdateEffectParticleScaleSize(m_fDstSize);
    }

    public void ChangeColor(Color NewColor)
    {
        // Adds to the stored tint's red, green and blue and pushes it to the feature; alpha is
        // untouched. From white, (-0.5, 0, 0) gives (0.5, 1, 1), and passing (0.5, 0, 0) later
        // brings back white.
        m_CurColor.r = m_CurColor.r + NewColor.r;
        m_CurColor.g = m_CurColor.g + NewColor.g;
        m_CurColor.b = m_CurColor.b + NewColor.b;
        m_NpcFeature.SetAllPartColor(m_CurColor);
    }

    public void ChangeBright(float fBright)
    {
        // Deltas add up, so each change is taken back by applying its negative, as UpdateBright
        // does.
        m_fCurBright = m_fCurBright + fBright;
        m_NpcFeature.SetAllPartBright(m_fCurBright);
    }

    public void ChangeAlpha(float fAlpha)
    {
        m_fCurAlpha = m_fCurAlpha + fAlpha;
        m_NpcFeature.SetAllPartAlpha(m_fCurAlpha);
    }

    void UpdateShadeAttribute(bool bForce)
    {
        // Reapplies the stored tint, brightness and alpha to parts after loads; without bForce
        // only values that differ from neutral (white tint, 0 brightness, 0 alpha offset) are
        // pushed.
        if (bForce || !ToolFunction.ValueEqual(m_CurColor.r, 1.0f) || !ToolFunction.ValueEqual(m_CurColor.g, 1.0f) || !ToolFunction.ValueEqual(m_CurColor.b, 1.0f) || !ToolFunction.ValueEqual(m_CurColor.a, 1.0f))
        {
            m_NpcFeature.SetAllPartColor(m_CurColor);
        }

        if (bForce || !ToolFunction.ValueEqual(m_fCurBright, 0.0f))
        {
            m_NpcFeature.SetAllPartBright(m_fCurBright);
        }

        if (bForce || !ToolFunction.ValueEqual(m_fCurAlpha, 0.0f))
        {
            m_NpcFeature.SetAllPartAlpha(m_fCurAlpha);
        }
    }

    void UpdateRotate()
    {
        // Continuous spin wins over a directed turn, and the spin yaw is kept within 360 degrees.
        if (m_fAutoRotateY > 0.0001f)
        {
            m_veRotate.y += Time.deltaTime * m_fAutoRotateY;
            m_veRotate.y = m_veRotate.y % 360;
            m_Transform.eulerAngles = m_veRotate;
        }
        else if (m_fDirRotaSpeed > 0.0001f)
        {
            // Directed turns ease toward the target and switch themselves off once it is reached.
            if (!ToolFunction.ValueEqual(m_veRotate.y, m_fDstRotate))
            {
                m_veRotate.y = ToolFunction.MoveToValue(m_veRotate.y, m_fDstRotate, m_fDirRotaSpeed * Time.deltaTime);
                m_Transform.eulerAngles = m_veRotate;
            }
            else
            {
                m_fDirRotaSpeed = 0.0f;
            }
        }
    }

    //加载Obj
    static void LoadNpcShadowFinish(System.Object obj, System.Object param)
    {
        // Shadow load callback: the shadow is created under the NotHeight child so jumps do not
        // lift it, kept as m_ShadowTrans for tilting, and shown according to the stored shadow
        // flags.
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }
        object[] LoadParam = (object[])param;
        int nNpcID = (int)LoadParam[0];
        NpcRepresent npcRepresent = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npcRepresent == null)
        {
            return;
        }
        GameObject CurObj = UnityEngine.GameObject.Instantiate((GameObject)obj);
        CurObj.transform.parent = npcRepresent.m_NotHeightTransform;
        CurObj.transform.localPosition = new Vector3();
        CurObj.transform.localRotation = new Quaternion();
        npcRepresent.m_ShadowTrans = CurObj.transform;
        npcRepresent.m_ShadowTrans.gameObject.SetActive(npcRepresent.m_bShadowActive && (!npcRepresent.m_bRealShadow));
    }

    public void SetShadowActive(bool bActive)
    {
        // The flag is kept even before the shadow loads, so the load callback applies it.
        m_bShadowActive = bActive;
        if (m_ShadowTrans == null)
        {
            return;
        }
        m_ShadowTrans.gameObject.SetActive(m_bShadowActive && (!m_bRealShadow));
    }

    public void AddShadow()
    {
        // The local player and other NPCs use different shadow prefabs; an empty path loads
        // nothing.
        string szPrefab = RepresentSetting.m_NpcRepSet.m_strOtherShadow;
        if (m_bIsPlayer)
        {
            szPrefab = RepresentSetting.m_NpcRepSet.m_strShadowImage;
        }
        if (szPrefab.Length <= 0)
        {
            return;
        }
        ResourceLoader.OnFinishEventHandler handle = new ResourceLoader.OnFinishEventHandler(LoadNpcShadowFinish);
        ResourceLoader.LoadResourceAsync(szPrefab, handle, new System.Object[] { m_nNpcID });
    }

    public void SetSelectedEffect(bool bSelected, bool bCanAttack = false)
    {
        // A single shared selection circle is used: it is cleared from any previous target and,
        // when selecting, moved under this NPC at its feet and shown.
        if (RepresentMgr.m_targetPeopleCircleGreen == null)
        {
            return;
        }
        RepresentMgr.ClearTargetPeopleFlag();
        if (!bSelected)
            return;

        GameObject goCircle = RepresentMgr.m_targetPeopleCircleGreen;
        goCircle.transform.parent = gameObject.transform;
        goCircle.transform.localPosition = new Vector3(0, 0, 0);
        goCircle.SetActive(true);
    }

    //-------------------- 播放npc特效相关
    // 特效播放完毕后回调
    static void EffectEnd(EffectPlay EffPlay, System.Object Param)
    {
        // End-of-play callback: looping effects replay at their current speed; others drop their
        // entry through ClearPlayNpcEffect, or are recycled directly when the NPC is gone.
        object[] LoadParam = (object[])Param;
        bool bLoop = (bool)LoadParam[0];
        int nNpcID = (int)LoadParam[1];
        int nEffectResID = (int)LoadParam[2];

        if (bLoop)
        {
            EffPlay.PlayAnimation(EffPlay.m_fCurSpeed);
        }
        else
        {
            NpcRepresent npcRepresent = RepresentMgr.GetNpcRepresent(nNpcID);
            if (npcRepresent == null)
            {
                PreloadResource.RecycleGameObject(EffPlay.gameObject, RecycleResType.recycle_type_normal);
                return;
            }
            //停播清空特效插入位
            npcRepresent.ClearPlayNpcEffect(nEffectResID);
        }
    }

    public void UpdateEffectParticleScaleSize(float fScale)
    {
        // Only bound effects follow the NPC's size; unbound ones keep their own.
        foreach (NpcEffectInfo effPlayInfo in m_NpcEffect.Values)
        {
            if (!effPlayInfo.m_bUnbind)
            {
                if (effPlayInfo.m_EffectPlay)
                {
                    effPlayInfo.m_EffectPlay.ResetParticleScaleSize(fScale);
                }
                if (effPlayInfo.m_EffectPlay2)
                {
                    effPlayInfo.m_EffectPlay2.ResetParticleScaleSize(fScale);
                }
            }
        }
    }
    //加载Obj
    static void LoadPlayNpcEffectFinish(System.Object obj, System.Object param)
    {
        // Effect load callback. It drops the object when the NPC or its entry is gone or the entry
        // already holds objects; otherwise it builds a main copy under the effect root, model
        // effect root or slot bone, and a second copy when the slot part has an extension slot.
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }

        object[] LoadParam = (object[])param;
        int nNpcID = (int)LoadParam[0];
        float fSpeed = (float)LoadParam[1];
        bool bLoop = (bool)LoadParam[2];
        int nEffectResID = (int)LoadParam[3];
        int nSlotID = (int)LoadParam[4];
        bool bSceneHeight = (bool)LoadParam[5];

        NpcRepresent npcRepresent = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npcRepresent == null)
        {
            return;
        }
        NpcEffectInfo effPlayInfo = npcRepresent.GetNpcEffectInfo(nEffectResID);
        if (effPlayInfo == null)
        {
            return;
        }

        // When PlayNpcEffect runs twice for one id before loading ends, both callbacks find the
        // newer entry; the first to finish fills it and the other returns here.
        if (effPlayInfo.m_EffectPlay != null || effPlayInfo.m_EffectPlay2 != null)
        {
            return;
        }

        Transform parentTrans = npcRepresent.m_EffectRoot;
        if (effPlayInfo.m_bModelEffect)
        {
            parentTrans = npcRepresent.m_ModeEffectRoot;
        }
        Transform parentTrans2 = null;
        // A positive slot id moves the main parent to the named slot on the part that owns it and
        // looks up the extension slot for the second copy; a missing slot leaves the main copy on
        // its root.
        if (nSlotID > 0)
        {
            NpcPart npcPart = npcRepresent.m_NpcFeature.GetPartBySlot(nSlotID);
            if (npcPart != null)
            {
                string szSlot = RepresentSetting.GetSlotName(nSlotID);
                GameObject gameObjSlot = npcPart.GetSlot(szSlot);
                if (gameObjSlot != null)
                {
                    parentTrans = gameObjSlot.transform;
                }
                gameObjSlot = npcPart.GetSlotExt(szSlot);
                if (gameObjSlot != null)
                {
                    parentTrans2 = gameObjSlot.transform;
                }
            }
        }
        if (parentTrans != null)
        {
            GameObject CurObj = UnityEngine.GameObject.Instantiate((GameObject)obj);
            EffectPlay effectPlay = CurObj.GetComponent<EffectPlay>();
            if (effectPlay == null)
            {
                effectPlay = CurObj.AddComponent<EffectPlay>();
                effectPlay.InitInfo();
            }
            // Effects without locked rotation take the NPC's current scale on the transform and
            // its target size on the particles.
            if (!effPlayInfo.m_bLockRotate)
            {
                CurObj.transform.localScale = CurObj.transform.localScale * npcRepresent.m_fCurSize;
                effectPlay.ResetParticleScaleSize(npcRepresent.m_fDstSize);
            }
            // Locked-rotation effects hang under the follow root with their stored rotation;
            // others take the chosen parent with no local rotation.
            if (effPlayInfo.m_bLockRotate)
            {
                npcRepresent.CheckFollowRoot();
                CurObj.transform.parent = npcRepresent.m_FollowRoot.transform;
                CurObj.transform.localRotation = Quaternion.Euler(effPlayInfo.m_vecRotate);
            }
            else
            {
                CurObj.transform.parent = parentTrans;
                CurObj.transform.localRotation = Quaternion.identity;
            }            
            // Placement: the parent's origin, raised to body height for head effects, plus any
            // stored offset, after the stored scale is multiplied in.
            CurObj.transform.localPosition = new Vector3();
            Vector3 tempScale = CurObj.transform.localScale;
            tempScale.x = tempScale.x * effPlayInfo.m_vecScale.x;
            tempScale.y = tempScale.y * effPlayInfo.m_vecScale.y;
            tempScale.z = tempScale.z * effPlayInfo.m_vecScale.z;
            CurObj.transform.localScale = tempScale;
            if (effPlayInfo.m_bHead)
            {
                CurObj.transform.localPosition = new Vector3(0, npcRepresent.m_fNpcBodyHeight, 0);
            }
            if (!effPlayInfo.m_vecPosition.Equals(Vector3.zero))
            {
                CurObj.transform.localPosition += effPlayInfo.m_vecPosition;
            }

            // Scene-height effects have their y snapped to the ground under their world x and z.
            if (bSceneHeight)
            {
                float fPosX = CurObj.transform.position.x;
                float fPosZ = CurObj.transform.position.z;
                float fPosY = npcRepresent.GetHeight(fPosX, fPosZ);
                CurObj.transform.position = new Vector3(fPosX, fPosY, fPosZ);
            }

            // Unbound effects are detached, keeping their world position, and start active only if
            // the NPC is.
            if (effPlayInfo.m_bUnbind)
            {
                CurObj.transform.parent = null;
                CurObj.SetActive(npcRepresent.gameObject.activeSelf);
            }            
            effectPlay.PlayAnimation(fSpeed);

            effPlayInfo.m_EffectPlay = effectPlay;

            //检测层级是否符合，不符合重新更改            
            npcRepresent.ChangeObjToSelfLayer(CurObj);

            effectPlay.RegisterEndCallback(new OnEffectPlayEndEvent(EffectEnd), new object[] { bLoop, nNpcID, nEffectResID });
        }

        // The extension copy goes through the same steps under the extension slot, without the
        // head-height and scene-height placement.
        if (parentTrans2 != null)
        {
            GameObject CurObj = UnityEngine.GameObject.Instantiate((GameObject)obj);
            EffectPlay effectPlay = CurObj.GetComponent<EffectPlay>();
            if (effectPlay == null)
            {
                effectPlay = CurObj.AddComponent<EffectPlay>();
                effectPlay.InitInfo();
            }

            if (!effPlayInfo.m_bLockRotate)
            {
                CurObj.transform.localScale = CurObj.transform.localScale * npcRepresent.m_fCurSize;
                effectPlay.ResetParticleScaleSize(npcRepresent.m_fDstSize);
            }

            if (effPlayInfo.m_bLockRotate)
            {
                npcRepresent.CheckFollowRoot();
                CurObj.transform.parent = npcRepresent.m_FollowRoot.transform;
                CurObj.transform.localRotation = Quaternion.Euler(effPlayInfo.m_vecRotate);
            }
            else
            {
                CurObj.transform.parent = parentTrans2;
                CurObj.transform.localRotation = Quaternion.identity;
            }

            CurObj.transform.localPosition = new Vector3();
            Vector3 tempScale = CurObj.transform.localScale;
            tempScale.x = tempScale.x * effPlayInfo.m_vecScale.x;
            tempScale.y = tempScale.y * effPlayInfo.m_vecScale.y;
            tempScale.z = tempScale.z * effPlayInfo.m_vecScale.z;
            CurObj.transform.localScale = tempScale;
            if (!effPlayInfo.m_vecPosition.Equals(Vector3.zero))
            {
                CurObj.transform.localPosition += effPlayInfo.m_vecPosition;
            }

            if (effPlayInfo.m_bUnbind)
            {
                CurObj.transform.parent = null;
                CurObj.SetActive(npcRepresent.gameObject.activeSelf);
            }
            effectPlay.PlayAnimation(fSpeed);

            effPlayInfo.m_EffectPlay2 = effectPlay;

            //检测层级是否符合，不符合重新更改
            npcRepresent.ChangeObjToSelfLayer(CurObj);
            effectPlay.RegisterEndCallback(new OnEffectPlayEndEvent(EffectEnd), new object[] { bLoop, nNpcID, nEffectResID });
        }
    }

    /// <summary>
    /// 播放npc特效（池版）
    /// </summary>
    /// <param name="nEffectResID">特效ID</param>
    /// <param name="fSpeed">播放速度（比如0.25表示播放一遍的时间为源特效的4倍）</param>
    /// <param name="bLoop">是否循环</param>
    /// <param name="nSlotID">插在哪个骨骼上，0（默认）将直接插入模型根节点上</param>
    /// <param name="bHeadEffect">优先于nSlotID</param>
    /// <param name="bUnbind">模型移动后，该值为true的特效需要单独手动的更新节点信息</param>
    /// <param name="bSceneHeight">for引导箭头</param>
    public void PlayNpcEffect(int nEffectResID, float fSpeed, bool bLoop, int nSlotID = 0, bool bHeadEffect = false, bool bUnbind = false, bool bSceneHeight = false, bool bModelEffect = false)
    {
        //此处需要判断是否调用低配模型特效资源
        bool bLowResNpc = RepresentMgr.IsUseLowResNpc(this);
        // The prefab may be a low-resolution variant when RepresentMgr says this NPC uses
        // low-resolution resources; an unknown id logs an error and plays nothing.
        string szPrefab = RepresentSetting.GetEffectRes(nEffectResID, bLowResNpc);
        if (szPrefab == null)
        {
            Debug.LogError("No Effect Res" + nEffectResID);
            return;
        }
        //特效ID对应的特效插入位在插入播放之前先清空
        ClearPlayNpcEffect(nEffectResID);
        //NPC处于不允许显示状态下，不可播放非循环特效
        if (m_bNpcRepresent == false && bLoop == false)
        {
            return;
        }
        //立即插入特效信息主键，延时异步加载，主键已存在后续重复调用将不再加载特效
        NpcEffectInfo effPlayInfo = new NpcEffectInfo();
        effPlayInfo.m_nEffectId = nEffectResID;
        effPlayInfo.m_EffectPlay = null;
        effPlayInfo.m_EffectPlay2 = null;
        effPlayInfo.m_bHead = bHeadEffect;
        effPlayInfo.m_bUnbind = bUnbind;
        effPlayInfo.m_bModelEffect = bModelEffect;
        effPlayInfo.m_vecScale = new Vector3(1, 1, 1);
        effPlayInfo.m_vecRotate = Vector3.zero;
        effPlayInfo.m_vecPosition = Vector3.zero;
        effPlayInfo.m_bLockRotate = false;

        // The old effect for this id is cleared before the visibility check, so a hidden NPC still
        // loses it. The new entry starts with unit scale, no rotation or offset and unlocked
        // rotation, and SetEffect calls made before loading ends change what the callback applies.
        m_NpcEffect[nEffectResID] = effPlayInfo;

        ResourceLoader.OnFinishEventHandler handle = new ResourceLoader.OnFinishEventHandler(LoadPlayNpcEffectFinish);
        ResourceLoader.LoadResourceAsync(szPrefab, handle, new System.Object[] { m_nNpcID, fSpeed, bLoop, nEffectResID, nSlotID, bSceneHeight });
    }

    public void ShowModelEffect(bool bShow)
    {
        // Only entries flagged as model effects are shown or hidden; the stored flag tells
        // UpdateDoing their state.
        m_bShowModelEffect = bShow;
        foreach (NpcEffectInfo effPlayInfo in m_NpcEffect.Values)
        {
            if (effPlayInfo.m_bModelEffect)
            {
                if (effPlayInfo.m_EffectPlay)
                {
                    effPlayInfo.m_EffectPlay.gameObject.SetActive(bShow);
                }
                if (effPlayInfo.m_EffectPlay2)
                {
                    effPlayInfo.m_EffectPlay2.gameObject.SetActive(bShow);
                }
            }
        }
    }

    public NpcEffectInfo GetNpcEffectInfo(int nEffectResID)
    {
        NpcEffectInfo effPlayInfo = null;
        m_NpcEffect.TryGetValue(nEffectResID, out effPlayInfo);
        return effPlayInfo;
    }

    public void ClearPlayNpcEffect(int nEffectResID)
    {
        // Recycles both copies of the effect and removes its entry; an unknown id does nothing.
        NpcEffectInfo effPlayInfo = GetNpcEffectInfo(nEffectResID);
        if (effPlayInfo == null)
        {
            return;
        }
        if (effPlayInfo.m_EffectPlay != null)
        {
            PreloadResource.RecycleGameObject(effPlayInfo.m_EffectPlay.gameObject, RecycleResType.recycle_type_normal);
        }
        if (effPlayInfo.m_EffectPlay2 != null)
        {
            PreloadResource.RecycleGameObject(effPlayInfo.m_EffectPlay2.gameObject, RecycleResType.recycle_type_normal);
        }

        m_NpcEffect.Remove(nEffectResID);
    }
    //------------------------ 特效部分

    //-------------------- 武器特效相关
    //检查插入的obj和Gameobj是不是同一个层级 不是则修正到一致的层级
    public void ChangeObjToSelfLayer(GameObject GameObj)
    {
        // Objects are moved only while the NPC sits on a layer other than its home layer, and only
        // when their layer differs from the NPC's.
        if (GameObj.layer == gameObject.layer || gameObject.layer == m_nOrgLayer)
        {
            return;
        }
        RepresentMgr.ChangeAllChildLayer(GameObj, gameObject.layer);
    }

    public void InitFeaturePart(GameObject CurObj)
    {
        //创建镜像，计算最大镜像层级
        CreateMaterialMask(CurObj);
        //检查插入的obj和Gameobj是不是同一个层级 不是则修正到一致的层级
        ChangeObjToSelfLayer(CurObj);
    }

    static void LoadPartHorseFinish(System.Object obj, System.Object param)
    {
        // Horse load callback; a result for a horse replaced since the request is dropped.
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }

        object[] LoadParam = (object[])param;
        int nNpcID = (int)LoadParam[0];
        int nResID = (int)LoadParam[1];
        int nResAttribID = (int)LoadParam[2];

        NpcRepresent npcRepresent = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npcRepresent == null)
        {
            return;
        }
        NpcPart npcPart = npcRepresent.m_NpcFeature.GetHorsePart();
        if (npcPart.m_Res.m_nID != nResID)
        {
            return;
        }
        //解绑脚底的坐骑
        npcRepresent.m_NpcFeature.UnbindPartFromHorse(npcRepresent.gameObject);
        //清空上次的部件
        npcPart.ClearObj(!npcRepresent.m_bIsPlayer);

        // The new horse object is set up like a body: resource attributes, real shadow, mask and
        // layer, current scale, and placed at the NPC root with zero position.
        GameObject CurObj = UnityEngine.GameObject.Instantiate((GameObject)obj);
        npcPart.Init(CurObj, false);
        npcPart.ChangeResAttrib(nResAttribID, false);
        npcPart.OpenRealShadow(npcRepresent.m_bRealShadow, true, true);
        npcRepresent.InitFeaturePart(CurObj);
        CurObj.transform.localScale = CurObj.transform.localScale * npcRepresent.m_fCurSize;
        CurObj.transform.parent = npcRepresent.m_Transform;
        CurObj.transform.localPosition = new Vector3();
        CurObj.transform.localRotation = new Quaternion();
        //绑回脚底
        npcRepresent.m_NpcFeature.ResetBindPartFromHorse();
        //重置状态 在动作播放前解绑是为了获取正确的骨架高度信息
        npcRepresent.m_byActId = 0;
        //在加载好坐骑后根据基础坐骑大小改变人物
        npcRepresent.UpdateBodySize();
        npcRepresent.OnLoadPartFinish((int)NpcPartType.def_part_horse);

        //坐骑马的动画 强制加载
        npcRepresent.PreLoadNpcAniClip((int)enumPreLoadNpcAniType.def_load_npc_ride, (int)enumNpcLoadType.load_npc_info_ride);
    }

    //预加载NPC动作
    public void PreLoadNpcAniClip(int nPreType, int nPart)
    {
        // Requests every clip in the preload list for one part without resetting the action; clips
        // the part already has are skipped by LoadPartAniClip.
        HashSet<string> aniList = RepresentSetting.GetPreLoadNpcAni(nPreType);
        if (aniList == null)
        {
            return;
        }
        foreach (string aniName in aniList)
        {
            LoadPartAniClip(nPart, aniName, false);
        }
    }

    bool ChangeNpcHorse(int nResID)
    {
        // Returns true only when a horse load was started, which the caller uses to keep its
        // pending-load count. Id 0 dismounts: parts riding the horse are unbound, the horse
        // cleared, the action replayed and the body size recomputed.
        NpcPart npcPart = m_NpcFeature.GetHorsePart();
        if (npcPart.m_Res.m_nID == nResID)
        {
            return false;
        }
        //解除坐骑
        if (nResID == 0)
        {
            m_NpcFeature.UnbindPartFromHorse(gameObject);
            npcPart.Clear(!m_bIsPlayer);
            //刷新动作ID 下次动作变更会重新播放动作
            m_byActId = 0;
            UpdateBodySize();
            return false;
        }
        // An unknown or empty resource leaves the current horse in place.
        NpcPartRes res = RepresentSetting.GetPartRes((int)NpcPartType.def_part_horse, nResID);
        if (res == null || res.IsEmptyRes())
        {
            return false;
        }
        // The resource is recorded before the load so the callback can recognise a stale result by
        // id.
        npcPart.m_Res = res;
        ResourceLoader.OnFinishEventHandler handle = new ResourceLoader.OnFinishEventHandler(LoadPartHorseFinish);
        ResourceLoader.LoadResourceAsync(res.m_ResFile, handle, new System.Object[] { m_nNpcID, nResID, res.m_ResAttribID });

        return true;
    }
    //加载Obj
    static void LoadNpcPartFinish(System.Object obj, System.Object param)
    {
        // Part load callback, called once per resource file; results for an NPC or part that is
        // gone, or a part now showing another resource, are dropped.
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }
        object[] LoadParam = (object[])param;
        int nNpcID = (int)LoadParam[0];
        int nPart = (int)LoadParam[1];
        int nResID = (int)LoadParam[2];
        int nChangeObjIndex = (int)LoadParam[3];        //改变部件的部件索引1或2
        int nLayer = (int)LoadParam[4];
        int nResAttribID = (int)LoadParam[5];

        NpcRepresent npcRepresent = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npcRepresent == null)
        {
            return;
        }
        NpcPart npcPart = npcRepresent.m_NpcFeature.GetLayerPart(nPart, nLayer);
        if (npcPart == null)
        {
            return;
        }
        if (npcPart.m_Res.m_nID != nResID)
        {
            return;
        }

        GameObject CurObj = UnityEngine.GameObject.Instantiate((GameObject)obj);
        string szSlot = string.Empty;
        NpcPart bodyPart = npcRepresent.m_NpcFeature.GetBodyPart();
        // Weapons bind to slot 3. Barb parts swap the index: a request with index 1 binds as the
        // extension object to slot 2, any other as the main object to slot 1.
        if (nPart == (int)NpcPartType.def_part_weapon)
        {
            szSlot = RepresentSetting.GetSlotName(3);
        }
        else if (nPart == (int)NpcPartType.def_part_barb)
        {
            if (nChangeObjIndex == 1)
            {
                szSlot = RepresentSetting.GetSlotName(2);
                nChangeObjIndex = 2;
            }
            else
            {
                szSlot = RepresentSetting.GetSlotName(1);
                nChangeObjIndex = 1;
            }
        }

        // Parts bind to the body object, or to the model effect root while no body is loaded.
        GameObject parentObj = bodyPart.m_GameObject;
        if (parentObj == null)
        {
            parentObj = npcRepresent.m_ModeEffectRoot.gameObject;
        }
        // Index 1 sets up the part's main object and plays its default loop; other indexes set the
        // extension object. Real shadows go only to default-layer parts.
        if (nChangeObjIndex == 1)
        {
            npcPart.Init(CurObj, true);
            npcPart.ChangeResAttrib(nResAttribID, false);
            npcPart.OpenRealShadow(npcRepresent.m_bRealShadow && nLayer == (int)NpcPartLayer.def_layer_default, true, false);
            npcRepresent.InitFeaturePart(CurObj);
            CurObj.transform.localScale = CurObj.transform.localScale * npcRepresent.m_fCurSize;
            npcPart.BindGameObjSlot(parentObj, szSlot);
            npcPart.PlayAnimation(string.Empty, 0.1f, WrapMode.Loop, 1f);
        }
        else
        {
            npcPart.SetGameObjExt(CurObj);
            npcPart.ChangeResAttribExt(nResAttribID, false);
            npcPart.OpenRealShadow(npcRepresent.m_bRealShadow && nLayer == (int)NpcPartLayer.def_layer_default, false, true);
            npcRepresent.InitFeaturePart(CurObj);
            CurObj.transform.localScale = CurObj.transform.localScale * npcRepresent.m_fCurSize;
            npcPart.BindGameObjExtSlot(parentObj, szSlot);
        }
        
        //手持武器响应收刀
        RepresentMgr.ChangeWeaponState(CurObj, npcRepresent.m_byWeaponState);
        npcRepresent.OnLoadPartFinish(nPart);
    }

    bool ChangeNpcPart(int nPartID, int nResID, int nLayer)
    {
        // Body and horse have their own paths and are refused here. Id 0 hides the part and
        // returns false; true means the new resource was taken.
        if (nPartID == (int)NpcPartType.def_part_body || nPartID == (int)NpcPartType.def_part_horse)
        {
            Debug.LogError("ChangeNpcPart " + nPartID + " , ResId" + nResID);
            return false;
        }
        NpcPart npcPart = m_NpcFeature.GetLayerPart(nPartID, nLayer);
        if (npcPart == null)
        {
            Debug.LogError("ChangeNpcPart " + nPartID + " , ResId" + nResID);
            return false;
        }
        if (npcPart.m_Res.m_nID == nResID)
        {
            return false;
        }
        //隐藏部位
        if (nResID == 0)
        {
            npcPart.Clear(!m_bIsPlayer);
            return false;
        }
        NpcPartRes res = RepresentSetting.GetPartRes(nPartID, nResID, nLayer);
        if (res == null || res.IsEmptyRes())
        {
            return false;
        }

        npcPart.Clear(!m_bIsPlayer);
        npcPart.m_Res = res;
        // The caller counted one load; a resource with two files adds one more because each file's
        // callback calls OnLoadPartFinish.
        if (res.m_ResFile != string.Empty && res.m_ResFile != null && res.m_ResFile2 != string.Empty && res.m_ResFile2 != null)
        {
            m_NpcFeature.m_nLoadPartCount++;
        }
        if (res.m_ResFile != string.Empty && res.m_ResFile != null)
        {
            ResourceLoader.OnFinishEventHandler handle = new ResourceLoader.OnFinishEventHandler(LoadNpcPartFinish);
            ResourceLoader.LoadResourceAsync(res.m_ResFile, handle, new System.Object[] { m_nNpcID, nPartID, nResID, (int)enumPartChangeType.change_type_part_obj_one, nLayer, res.m_ResAttribID });
        }

        if (res.m_ResFile2 != string.Empty && res.m_ResFile2 != null)
        {
            ResourceLoader.OnFinishEventHandler handle = new ResourceLoader.OnFinishEventHandler(LoadNpcPartFinish);
            ResourceLoader.LoadResourceAsync(res.m_ResFile2, handle, new System.Object[] { m_nNpcID, nPartID, nResID, (int)enumPartChangeType.change_type_part_obj_two, nLayer, res.m_ResAttribID2 });
        }
        return true;
    }

    public void OnLoadPartFinish(int nPartID)
    {
        // Called once per finished part file. At 0 the stored tint, brightness and alpha go onto
        // the new parts, the transform snaps to the buffered position, and logic and UI hear the
        // feature is complete; a body plus a two-file weapon counts 3 and fires after the third
        // callback.
        m_NpcFeature.m_nLoadPartCount--;
        if (m_NpcFeature.m_nLoadPartCount != 0)
        {
            return;
        }
        
        UpdateShadeAttribute(false);
        UpdateTransformPos();
        ReprentEvent.OnLogicReptEvent(LogicRepEventDef.logic_rep_feature_finish, m_nNpcID, 0, 0, 0);
        EventAgent.UiNotify((int)EventRepID.rep_feature_finish, m_nNpcID);
    }

    //加载Obj
    static void LoadPartBodyFinish(System.Object obj, System.Object param)
    {
        // Body load callback; a result is dropped if the body resource or the single-model flag
        // changed since the request.
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }
        object[] LoadParam = (object[])param;
        int nNpcID = (int)LoadParam[0];
        int nResID = (int)LoadParam[1];
        bool bSingleNpc = (bool)LoadParam[2];
        int nResAttribID = (int)LoadParam[3];

        NpcRepresent npcRepresent = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npcRepresent == null)
        {
            return;
        }
        NpcPart npcPart = npcRepresent.m_NpcFeature.GetLayerPart((int)NpcPartType.def_part_body, (int)NpcPartLayer.def_layer_default);
        if (npcPart.m_Res.m_nID != nResID || npcRepresent.m_NpcFeature.m_bSingleNpc != bSingleNpc)
        {
            return;
        }

        //解绑头顶武器
        npcRepresent.m_NpcFeature.UnbindPartFromBody(npcRepresent.gameObject);
        //清空上次的部件
        npcPart.ClearObj(!npcRepresent.m_bIsPlayer);

        GameObject CurObj = UnityEngine.GameObject.Instantiate((GameObject)obj);
        npcPart.Init(CurObj, false);
        npcPart.ChangeResAttrib(nResAttribID, false);
        npcPart.OpenRealShadow(npcRepresent.m_bRealShadow, true, true);
        npcRepresent.InitFeaturePart(CurObj);
        CurObj.transform.localScale = CurObj.transform.localScale * npcRepresent.m_fCurSize;
        CurObj.transform.parent = npcRepresent.m_Transform;
        CurObj.transform.localPosition = new Vector3();
        CurObj.transform.localRotation = new Quaternion();
        //获取身体的逻辑高度
        float fMeshHeight = npcPart.GetMeshHeight();
        string szHorseSlot = RepresentSetting.GetSlotName((int)NpcSlot.slot_body_supper_0);
        // 如果身体部分有坐骑插槽　则设置为身体绑定目标
        NpcPart horsePart = npcRepresent.m_NpcFeature.GetHorsePart();
        npcPart.BindGameObjSlot(horsePart.m_GameObject, szHorseSlot);
        //计算逻辑的模型高度
        GameObject goSplitSlot = null;
        // The first split slot found from split_0 to split_1 becomes the bone the model effect
        // height is measured from.
        for (int i = (int)NpcSlot.slot_body_split_0; i <= (int)NpcSlot.slot_body_split_1; i++)
        {
            string szSlot = RepresentSetting.GetSlotName(i);
            goSplitSlot = npcPart.GetSlot(szSlot);
            if (goSplitSlot != null)
            {
                break;
            }
        }
        // A configured fraction above 0.1 sets m_fMinModeEffectY; otherwise 0.68 is used, so a
        // mesh 2 high gives 1.36.
        if (RepresentSetting.m_NpcRepSet != null && RepresentSetting.m_NpcRepSet.m_fMinModeHight > 0.1f)
        {
            npcRepresent.m_fMinModeEffectY = fMeshHeight * RepresentSetting.m_NpcRepSet.m_fMinModeHight;
        }
        else
        {
            npcRepresent.m_fMinModeEffectY = fMeshHeight * 0.68f;
        }
        if (goSplitSlot)
        {
            npcRepresent.m_BodyRootTrans = goSplitSlot.transform;
        }
        else
        {
            npcRepresent.m_BodyRootTrans = npcRepresent.m_Transform;
        }
        npcRepresent.m_NpcFeature.ResetBindPartFromBody();
        //重置状态 在动作播放前解绑是为了获取正确的骨架高度信息
        npcRepresent.m_byActId = 0;
        //在加载好坐骑后根据基础坐骑大小改变人物
        npcRepresent.UpdateBodySize();

        // The pending count drops before weapon state and preloading, so the finish event can fire
        // from here.
        npcRepresent.OnLoadPartFinish((int)NpcPartType.def_part_body);

        RepresentMgr.ChangeWeaponState(CurObj, npcRepresent.m_byWeaponState);

        // Players and other NPCs preload different clip lists for the body.
        int nPreLoadType = (int)enumPreLoadNpcAniType.def_load_npc;
        if (npcRepresent.m_bIsPlayer)
        {
            nPreLoadType = (int)enumPreLoadNpcAniType.def_load_player;
        }

        //body的动画信息 强制加载
        npcRepresent.PreLoadNpcAniClip(nPreLoadType, (int)enumNpcLoadType.load_npc_info_body);
    }
    //创建模型 没有操作的地方都使用原来的
    bool CheckMaterialMask(Renderer CurRender)
    {
        // Only mesh and skinned mesh renderers qualify. A renderer is refused if any material
        // already uses the mask shader, which stops a second mask, or sits at or after the
        // Geometry queue plus 20, which is 2020 for a Geometry queue of 2000.
        MeshRenderer meshRenderer = CurRender as MeshRenderer;
        SkinnedMeshRenderer skinnedMeshRenderer = CurRender as SkinnedMeshRenderer;
        if (meshRenderer == null && skinnedMeshRenderer == null)
        {
            return false;
        }

        //剔除不参与镜像的特殊模型
        int nTransQueue = RepresentSetting.GetRenderQueue("Geometry") + 20;

        //遍历材质球
        Material[] matArr = RepresentMgr.GetMaterialsByRender(CurRender);
        for (int i = 0, j = matArr.Length; i < j; i++)
        {
            int nMaterialQueue = RepresentSetting.GetMaterialQueue(matArr[i]);
            if (matArr[i].shader && matArr[i].shader.name == DefRepresentInfo.m_szMaskShader)
            {
                return false;
            }
            if (nMaterialQueue >= nTransQueue)
            {
                return false;
            }
        }

        return true;
    }
    //注意各种插槽模型层级的切换需要用下面这个接口
    public void CreateMaterialMask(GameObject GameObj)
    {
        // Local player only: each qualifying renderer gets the mask material put first, so [A, B]
        // becomes [Mask, A, B]. Reading and setting Renderer.materials gives that renderer its own
        // material instances.
        if (!m_bIsPlayer || GameObj == null)
        {
            return;
        }
        Renderer[] CurRenderArr = GameObj.GetComponentsInChildren<Renderer>(true);
        if (CurRenderArr == null || CurRenderArr.Length <= 0)
        {
            return;
        }

        Material CurMaterial = DefRepresentInfo.GetNpcMask();
        if (CurMaterial == null)
        {
            return;
        }

        for (int nIndex = 0; nIndex < CurRenderArr.Length; nIndex++)
        {
            Renderer CurRender = CurRenderArr[nIndex];
            bool bValid = CheckMaterialMask(CurRender);
            if (!bValid)
            {
                continue;
            }

            Material[] curMaterialArr = CurRender.materials;
            int nLength = curMaterialArr.Length;
            Material[] tempMaterialArr = new Material[nLength + 1];

            tempMaterialArr[0] = CurMaterial;
            for (int i = 1; i <= nLength; i++)
            {
                tempMaterialArr[i] = curMaterialArr[i - 1];
            }
            CurRender.materials = tempMaterialArr;
        }
        CoreDll.Log(CLogType.eLogInfo, new object[] { "CreateMaterialMask", m_nNpcID });
    }

    public void SetSceneMaskColor(Color MaskColor)
    {
        //现在不处理了 我们只处理人物mask
        if (!m_bIsPlayer)
        {
            return;
        }
    }

    //<验证当前资源的有效性
    public void UpdateValidFeatureRes(int nNpcResID, int nBodyID, int nFaction, int nForce)
    {
        // Decides whether this NPC may load its body. It stays valid when there is no body or
        // faction, when resource limits are off, when loading is disabled, when the body is
        // unknown, or when its path is already allowed for the faction.
        m_bValidFeatureRes = true;
        if (nBodyID <= 0 || nFaction < 0)
        {
            return;
        }
        //关闭资源数量限制最后判断
        if (!RepresentMgr.m_bOpenCanLoadResPath)
        {
            return;
        }
        if (!m_bRepLoadRes)
        {
            return;
        }
        NpcPartRes res = RepresentSetting.GetPartRes((int)NpcPartType.def_part_body, nBodyID);
        if (res == null)
        {
            return;
        }
        if (RepresentMgr.IsCanLoadResPath(nFaction, res.m_ResFile))
        {
            return;
        }
        //显示距离检验
        if (m_nKind == (int)enumKIND.KIND_PLAYER && !m_bIsPlayer && !RepresentMgr.IsShowRepNpc(m_nNpcID))
        {
            // Another player's character outside the forced-shown set is valid only while its
            // faction has fewer allowed paths than RepresentMgr.m_nCanLoadResPath; nForce 1 below
            // overrides either way.
            m_bValidFeatureRes = false;
            int nFactionCount = RepresentMgr.CanLoadResPathCount(nFaction);
            if (nFactionCount < RepresentMgr.m_nCanLoadResPath)
            {
                m_bValidFeatureRes = true;
            }
        }

        if (nForce == 1)
        {
            m_bValidFeatureRes = true;
        }

        // A valid body registers its path for the faction; an invalid one hides a shown model.
        if (m_bValidFeatureRes)
        {
            RepresentMgr.AddCanLoadResPath(nFaction, res.m_ResFile);
        }
        else if (m_bNpcRepresent)
        {
            SetNpcRepVisible(false);
        }
    }

    //<更改NPC的主体资源
    public void ModifyFeatureBody(int nNpcResID, int nBodyID)
    {
        //设置npc个性属性
        SetNpcRes(nNpcResID);
        // The flag stays set when loading is put off, so SetNpcRepVisible can ask for the
        // resources once loading is allowed again.
        m_bHaveLoadFeature = true;
        if (!m_bValidFeatureRes || !m_bRepLoadRes)
        {
            //记住需要等资源数量不限制了再更换
            return;
        }
        m_bHaveLoadFeature = false;

        // A positive body id loads from the body part table; otherwise the template's own model
        // loads as a single NPC.
        int nChangeResID = nNpcResID;
        if (nBodyID > 0)
        {
            nChangeResID = nBodyID;
        }

        //记数必须先加后减
        m_NpcFeature.m_nLoadPartCount = 0;
        // Counting restarts at 0 for the new body, and the up-front count is taken back if
        // ChangePartBody starts no load.
        if (nChangeResID > 0)
        {
            m_NpcFeature.m_nLoadPartCount++;
        }
        bool bRet = ChangePartBody(nChangeResID, (nBodyID <= 0));
        if (!bRet && nChangeResID > 0)
        {
            m_NpcFeature.m_nLoadPartCount--;
        }
    }

    //<更改NPC的部件资源
    public void ModifyFeaturePart(int nPartID, int nResID, int nLayer = 0)
    {
        // Put off while loads are not allowed. Default-layer horses go to ChangeNpcHorse and other
        // parts except the body to ChangeNpcPart; the body and horses on other layers start
        // nothing and their count is taken back.
        if (!m_bValidFeatureRes || !m_bRepLoadRes)
        {
            //记住需要等资源数量不限制了再更换
            return;
        }

        //记数必须先加后减
        if (nResID > 0)
        {
            m_NpcFeature.m_nLoadPartCount++;
        }
        bool bRet = false;
        if (nPartID == (int)NpcPartType.def_part_horse && nLayer == (int)NpcPartLayer.def_layer_default)
        {
            bRet = ChangeNpcHorse(nResID);
        }
        else if (nPartID != (int)NpcPartType.def_part_horse && nPartID != (int)NpcPartType.def_part_body)
        {
            bRet = ChangeNpcPart(nPartID, nResID, nLayer);
        }
        if (!bRet && nResID > 0)
        {
            m_NpcFeature.m_nLoadPartCount--;
        }
    }

    bool ChangePartBody(int nResID, bool bSingleNpc = false)
    {
        // Nothing to do when the same resource is shown in the same single or part mode. Id 0
        // unbinds and clears the body and measures effects from the root again.
        NpcPart npcPart = m_NpcFeature.GetLayerPart((int)NpcPartType.def_part_body, (int)NpcPartLayer.def_layer_default);
        if (m_NpcFeature.m_bSingleNpc == bSingleNpc && npcPart.m_Res.m_nID == nResID)
        {
            return false;
        }
        //直接解除身体
        if (nResID == 0)
        {
            m_NpcFeature.UnbindPartFromBody(gameObject);
            npcPart.Clear(!m_bIsPlayer);
            m_BodyRootTrans = m_Transform;
            return false;
        }

        NpcPartRes res = null;
        int nAttribResID = 0;
        // Single mode uses the NPC template's own model file and attribute id; part mode looks the
        // id up in the body part table.
        if (bSingleNpc)
        {
            SetNpcRes(nResID);
            string szPrefab = m_NpcResTemplate.m_szResFile;
            if (szPrefab == null || szPrefab == string.Empty)
            {
                return false;
            }
            res = new NpcPartRes(nResID, szPrefab);
            nAttribResID = m_NpcResTemplate.m_nResAttribID;
        }
        else
        {
            res = RepresentSetting.GetPartRes((int)NpcPartType.def_part_body, nResID);
            if (res != null)
            {
                nAttribResID = res.m_ResAttribID;
            }
        }
        if (res == null || res.IsEmptyRes())
        {
            return false;
        }
        // The resource and mode are recorded before the load so the callback can reject stale
        // results.
        npcPart.m_Res = res;
        m_NpcFeature.m_bSingleNpc = bSingleNpc;
        ResourceLoader.OnFinishEventHandler handle = new ResourceLoader.OnFinishEventHandler(LoadPartBodyFinish);
        ResourceLoader.LoadResourceAsync(res.m_ResFile, handle, new System.Object[] { m_nNpcID, nResID, bSingleNpc, nAttribResID });
        return true;
    }

    //------------------ Npc模型的显隐是否正式设置
    public void SetNpcRepVisible(bool bShowVisible)
    {
        // Works out the final visibility: an invalid feature hides the model unless its blood type
        // is mozart or RepresentMgr.m_bUpdateLoadResPath is set, and a forced-shown NPC ends up
        // visible in every case.
        bool bVisible = bShowVisible;
        int nBlood = m_byCurBloodType;
        if (!m_bValidFeatureRes && (nBlood != (int)bloodType.mozart) && !RepresentMgr.m_bUpdateLoadResPath)
        {
            //不是魔王的同时也保证特性是有效的
            bVisible = false;
        }

        if (RepresentMgr.IsShowRepNpc(m_nNpcID))
        {
            bVisible = true;
        }

        // Each call that ends visible adds to RepresentMgr.m_nUpdateShowNpcCount, even when
        // nothing else changes.
        if (bVisible)
        {
            RepresentMgr.m_nUpdateShowNpcCount++;
        }

        if (m_bNpcRepresent == bVisible)
        {
            return;
        }
        // m_bNpcRepresent is set true for a moment so SetFeatureVisible, which does nothing while
        // it is false, applies the new state both ways.
        m_bNpcRepresent = true;
        SetFeatureVisible(bVisible);

        // With clear-on-hide on, load permission follows visibility. Type 1 frees all parts when
        // hiding and asks the logic to restore resources when showing; other types ask for a
        // restore only when showing with no feature loaded or a body change put off.
        if (RepresentMgr.m_bShowNpcClearRes)
        {
            m_bRepLoadRes = bVisible;

            if (RepresentMgr.m_nShowNpcClearType == 1)
            {
                //旧处理
                if (!bVisible)
                {
                    // 释放Npc的所有部件
                    m_NpcFeature.ClearAllPart(!m_bIsPlayer);
                    //恢复Npc身体绑定
                    m_BodyRootTrans = m_Transform;
                }
                else
                {
                    ReprentEvent.OnLogicReptEvent(LogicRepEventDef.logic_rep_npc_restore_res, m_nNpcID, 0, 0, 0);
                }
            }
            else
            {
                //一起刷下资源
                if (m_bRepLoadRes)
                {
                    if (!m_NpcFeature.HaveFeature() || m_bHaveLoadFeature)
                    {
                        ReprentEvent.OnLogicReptEvent(LogicRepEventDef.logic_rep_npc_restore_res, m_nNpcID, 0, 0, 0);
                    }
                }
            }
        }

        // 设定Npc的表现根节点（如特效）
        m_EffectRoot.gameObject.SetActive(bVisible);
        m_ModeEffectRoot.gameObject.SetActive(bVisible);

        m_bNpcRepresent = bVisible;
        // Showing again zeroes the cached action and frame so the current action replays.
        if (bVisible)
        {
            ResetRepData();
        }
    }

    //设置Obj是否在视野中
    public void SetVisible(bool bVisible)
    {
        // Acts only when the object's active state would change; the head UI comes back only if
        // wanted, and goes away with the object.
        if (gameObject.activeSelf == bVisible)
        {
            return;
        }
        SetObjVisible(bVisible);
        SetHudTextVisible(bVisible);
        if (bVisible)
        {
            SetAvatarHeadVisable(m_bHeadUIFlag);
        }
        else if (m_headUi != null)
        {
            m_headUi.gameObject.SetActive(bVisible);
        }
    }

    public void SetObjVisible(bool bVisible)
    {
        // Nothing happens while RepresentMgr.m_bShowAllObj is false. Showing zeroes the cached
        // action first, and unbound effects follow along since they are not children.
        if (!RepresentMgr.m_bShowAllObj)
            return;

        if (bVisible)
        {
            ResetRepData();
        }

        gameObject.SetActive(bVisible);

        foreach (NpcEffectInfo effPlayInfo in m_NpcEffect.Values)
        {
            if (effPlayInfo.m_bUnbind)
            {
                if (effPlayInfo.m_EffectPlay)
                {
                    effPlayInfo.m_EffectPlay.gameObject.SetActive(bVisible);
                }
                if (effPlayInfo.m_EffectPlay2)
                {
                    effPlayInfo.m_EffectPlay2.gameObject.SetActive(bVisible);
                }
            }  
        }
    }

    public void SetHudTextVisible(bool bVisible)
    {
        if (m_hudText == null || !RepresentMgr.m_bShowAllObj)
        {
            return;
        }
        m_hudText.gameObject.SetActive(bVisible);
    }

    //< 更新缓存的动作数据
    public void ResetRepData()
    {
        // Zeroed action and frame make UpdateAnimation replay and seek the current logic action.
        m_byActId = 0;
        m_nActFrame = 0;
    }

    public void SetFeatureVisible(bool bVisible)
    {
        if (!m_bNpcRepresent)
        {
            return;
        }
        m_NpcFeature.SetVisible(bVisible);
    }

    public void SetNpcTitleTxt(string szTxt, int nColorID, int nGTopColorId, int nGBottomColor, int nOutLineColor)
    {
        // Colours come from the colour table by id. A gradient is used only when both gradient ids
        // are positive, and the outline stays black unless a positive outline id is given.
        m_TitleTxt.m_szTxt = szTxt;
        Color tempColor = RepresentSetting.GetColorSet(nColorID);
        m_TitleTxt.m_ColorTint = tempColor;
        m_TitleTxt.m_bGradient = false;
        m_TitleTxt.m_GTopColor = Color.white;
        m_TitleTxt.m_GBottomColor = Color.white;
        m_TitleTxt.m_OutlineColor = Color.black;
        if (nGTopColorId > 0 && nGBottomColor > 0)
        {
            m_TitleTxt.m_bGradient = true;
            tempColor = RepresentSetting.GetColorSet(nGTopColorId);
            m_TitleTxt.m_GTopColor = tempColor;
            tempColor = RepresentSetting.GetColorSet(nGBottomColor);
            m_TitleTxt.m_GBottomColor = tempColor;
        }
        if (nOutLineColor > 0)
        {
            tempColor = RepresentSetting.GetColorSet(nOutLineColor);
            m_TitleTxt.m_OutlineColor = tempColor;
        }
        if (m_headUi == null)
            return;
        m_headUi.SetNpcTitleTxt(m_TitleTxt);
    }
    //设置NPC图片称号
    public void SetNpcTitleImg(string szImgAltlas, string szImgPrefix)
    {
        // The sprite name is cleared, leaving only the atlas and prefix.
        m_TitleSprite.m_szAltas = szImgAltlas;
        m_TitleSprite.m_szSpritePrefix = szImgPrefix;
        m_TitleSprite.m_szSpriteName = string.Empty;
        if (m_headUi == null)
            return;
        m_headUi.SetNpcTitleSprite(m_TitleSprite);
    }

    public void SetNpcClearTitle()
    {
        // Clears both stored titles and hides the title on the head UI.
        m_TitleSprite.Clear();
        m_TitleTxt.Clear();
        if (m_headUi == null)
            return;
        m_headUi.SetNpcTitleActive(false);
    }

    public void AddSpecialWorld(string szWorld)
    {
        // Duplicates are kept; RemoveSpecialWorld removes one occurrence per call.
        m_ListSpecialWorld.Add(szWorld);
        UpdateSpecialWorld();
    }

    public void RemoveSpecialWorld(string szWorld)
    {
        m_ListSpecialWorld.Remove(szWorld);
        UpdateSpecialWorld();
    }

    public void UpdateSpecialWorld()
    {
        // Joins the texts without separators and wraps them in parentheses: [A, B] shows (AB), and
        // an empty list shows an empty string.
        string szSpecialWorld = string.Empty;
        int nLen = m_ListSpecialWorld.Count;
        for (int i = 0; i < nLen; i++)
        {
            szSpecialWorld += m_ListSpecialWorld[i];
        }
        if (nLen > 0)
        {
            szSpecialWorld = "(" + szSpecialWorld + ")";
        }
        if (m_headUi != null)
        {
            m_headUi.SetSpecialWorld(szSpecialWorld);
        }
    }

    public void SetHeadWord(string szHeadWord)
    {
        m_strHeadWord = szHeadWord;
        if (m_headUi != null)
        {
            m_headUi.SetHeadWord(szHeadWord);
        }
    }

    public bool IsShowActivityKind()
    {
        // True only for another player's character; such NPCs are counted in
        // RepresentMgr.m_nUpdateShowNpcCount.
        if (m_bIsPlayer)
        {
            return false;
        }
        if (m_nKind == (int)enumKIND.KIND_PLAYER)
        {
            return true;
        }

        return false;
    }

    /////////////////////////////////////////
    //////    特效相关（锁定旋转和不绑定）
    /////////////////////////////////////////

    void CheckFollowRoot()
    {
        // Creates the follow root once: a parentless object whose FollowTarget tracks this NPC
        // with no offset and which survives scene loads; ClearRep destroys it.
        if (m_FollowRoot != null)
        {
            return;
        }

        m_FollowRoot = new GameObject();
        m_FollowRoot.name = "FollowRoot";
        m_FollowRoot.transform.parent = null;
        m_FollowRoot.transform.localPosition = Vector3.zero;
        m_FollowRoot.transform.localRotation = Quaternion.identity;
        FollowTarget followTarget = m_FollowRoot.AddComponent<FollowTarget>();
        followTarget.target = m_Transform;
        followTarget.vecOffset = Vector3.zero;
        followTarget.UpdatePos();
        Object.DontDestroyOnLoad(m_FollowRoot);
    }

    //下列为附加特效相关

    //设置缩放
    public bool SetEffectScale(int nEffectResId, float fScaleX = 1, float fScaleY = 1, float fScaleZ = 1)
    {
        // Stores the scale for a copy still loading and writes it straight in as the local scale
        // of any loaded copy; an unknown id returns false.
        NpcEffectInfo PlayEffectInfo = GetNpcEffectInfo(nEffectResId);
        if (PlayEffectInfo == null)
        {
            return false;
        }

        PlayEffectInfo.m_vecScale.x = fScaleX;
        PlayEffectInfo.m_vecScale.y = fScaleY;
        PlayEffectInfo.m_vecScale.z = fScaleZ;

        if (PlayEffectInfo.m_EffectPlay != null)
        {
            PlayEffectInfo.m_EffectPlay.gameObject.transform.localScale = PlayEffectInfo.m_vecScale;
        }
        if (PlayEffectInfo.m_EffectPlay2 != null)
        {
            PlayEffectInfo.m_EffectPlay2.gameObject.transform.localScale = PlayEffectInfo.m_vecScale;
        }
        return true;
    }

    //设置旋转
    public bool SetEffectRotate(int nEffectResId, float fRotateX = 0, float fRotateY = 0, float fRotateZ = 0)
    {
        // Locks the effect's rotation: loaded copies move under the follow root with the given
        // Euler angles, and a copy still loading picks them up in its callback.
        NpcEffectInfo PlayEffectInfo = GetNpcEffectInfo(nEffectResId);
        if (PlayEffectInfo == null)
        {
            return false;
        }
        PlayEffectInfo.m_bLockRotate = true;
        PlayEffectInfo.m_vecRotate.x = fRotateX;
        PlayEffectInfo.m_vecRotate.y = fRotateY;
        PlayEffectInfo.m_vecRotate.z = fRotateZ;
        if (PlayEffectInfo.m_EffectPlay != null)
        {
            CheckFollowRoot();
            PlayEffectInfo.m_EffectPlay.gameObject.transform.parent = m_FollowRoot.transform;
            PlayEffectInfo.m_EffectPlay.gameObject.transform.localRotation = Quaternion.Euler(PlayEffectInfo.m_vecRotate);
        }
        if (PlayEffectInfo.m_EffectPlay2 != null)
        {
            CheckFollowRoot();
            PlayEffectInfo.m_EffectPlay2.gameObject.transform.parent = m_FollowRoot.transform;
            PlayEffectInfo.m_EffectPlay2.gameObject.transform.localRotation = Quaternion.Euler(PlayEffectInfo.m_vecRotate);
        }
        return true;
    }
    //设置朝向
    public bool SetEffectDir(int nEffectResId, int nDir)
    {
        // Negative directions are refused; otherwise the direction becomes a yaw, so 16 gives 90
        // degrees.
        if (nDir < 0)
        {
            return false;
        }
        return SetEffectRotate(nEffectResId, 0, nDir / (float)(64) * 360, 0);
    }


    //设置位置
    public bool SetEffectPosition(int nEffectResId, float fX = 0, float fY = 0, float fZ = 0)
    {
        // Stores the offset and applies it: a loaded main copy of a head effect sits at body
        // height plus the offset, other main copies at the offset, and the extension copy takes
        // the offset as it is.
        NpcEffectInfo PlayEffectInfo = GetNpcEffectInfo(nEffectResId);
        if (PlayEffectInfo == null)
        {
            return false;
        }
        PlayEffectInfo.m_vecPosition.x = fX;
        PlayEffectInfo.m_vecPosition.y = fY;
        PlayEffectInfo.m_vecPosition.z = fZ;
        if (PlayEffectInfo.m_EffectPlay != null)
        {
            if (PlayEffectInfo.m_bHead)
            {
                PlayEffectInfo.m_EffectPlay.gameObject.transform.localPosition = new Vector3(0, m_fNpcBodyHeight, 0);
                PlayEffectInfo.m_EffectPlay.gameObject.transform.localPosition += PlayEffectInfo.m_vecPosition;
            }
            else
            {
                PlayEffectInfo.m_EffectPlay.gameObject.transform.localPosition = PlayEffectInfo.m_vecPosition;
            }
        }
        if (PlayEffectInfo.m_EffectPlay2 != null)
        {
            PlayEffectInfo.m_EffectPlay2.gameObject.transform.localPosition = PlayEffectInfo.m_vecPosition;
        }
        return true;
    }
    //按世界坐标设置位置
    public bool SetEffectWorldPosition(int nEffectResId, float fX = 0, float fY = 0)
    {
        // Turns a logic x and y into a local offset. The parent is the main copy's, else the
        // extension copy's, else the follow root for locked effects, else the NPC root; only x and
        // z of the converted point are kept, with y 0.
        NpcEffectInfo PlayEffectInfo = GetNpcEffectInfo(nEffectResId);
        if (PlayEffectInfo == null)
        {
            return false;
        }
        Vector3 veEffectPos = Vector3.zero;
        Transform parent = m_Transform;
        if (PlayEffectInfo.m_EffectPlay != null)
        {
            parent = PlayEffectInfo.m_EffectPlay.gameObject.transform.parent;
        }
        else if (PlayEffectInfo.m_EffectPlay2 != null)
        {
            parent = PlayEffectInfo.m_EffectPlay2.gameObject.transform.parent;
        }
        else if (PlayEffectInfo.m_bLockRotate && m_FollowRoot != null)
        {
            parent = m_FollowRoot.transform;
        }
        // The point is taken relative to the transform the effect hangs on (an unbound effect has
        // none, so its local position is the world point).
        veEffectPos = SceneMgr.LogicPos2MapPos(fX, fY, false);
        if (parent != null)
        {
            veEffectPos = parent.InverseTransformPoint(veEffectPos);
        }
        return SetEffectPosition(nEffectResId, veEffectPos.x, 0, veEffectPos.z);
    }
    ////获取配置的特效位置
    public Vector3 GetEffectPosition(int nEffectResId)
    {
        // World position of the main copy, else of the extension copy; zero when the id is unknown
        // or nothing has loaded.
        NpcEffectInfo PlayEffectInfo = GetNpcEffectInfo(nEffectResId);
        if (PlayEffectInfo == null)
        {
            return Vector3.zero;
        }
        if (PlayEffectInfo.m_EffectPlay != null)
        {
            return PlayEffectInfo.m_EffectPlay.gameObject.transform.position;
        }
        if (PlayEffectInfo.m_EffectPlay2 != null)
        {
            return PlayEffectInfo.m_EffectPlay2.gameObject.transform.position;
        }
        return Vector3.zero;
    }
}
