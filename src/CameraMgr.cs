/*
 * Keeps one static set of state for the current scene camera and drives it each frame through
 * Activate. InitSceneCamera finds the scene camera by name, disables most other cameras and calls
 * ResetMainCamera, which turns the ini distance, look-down angle and field of view into a rotation
 * and an offset from the followed point. Activate places the camera at that offset plus the target
 * or fixed point, blended by a CameraCross when one exists, and adds shake. It also advances a yaw
 * sweep from MoveCameraByTarget, an Animator controller from PlayCameraAnimation, or an
 * IGameObjAni from MoveCameraTo, and these report completion through OnPlayCameraAnimationFinish,
 * which calls into Lua. Other helpers render the scene camera into a shared RenderTexture for a UI
 * texture, add a child camera for the SceneRep layer and attach a gray plane in front of the lens.
 */
using System;
using UnityEngine;

public class CameraMgr
{
    /// <summary>
    /// Rotation saved when an animation or yaw sweep starts. Vector3.zero means nothing is saved,
    /// so EnterCameraAnimationState records only once and RestoreCameraRotation restores only when
    /// something was stored.
    /// </summary>
    private static Vector3 s_LastCameraRotation = Vector3.zero;

	private const string UI_CAMERA_NAME = "Camera";
	/// <summary>
	/// Filled by GetUiCamera on its first successful lookup by name.
	/// </summary>
	private static Camera s_UICamera = null;

	/// <summary>
	/// Set by MoveCameraTo and cleared by ResetMainCamera and the finish handlers.
	/// PlayCameraAnimation refuses to start while it is true.
	/// </summary>
	private static bool s_bIsMove = false;
    /// <summary>
    /// Remaining seconds of a move or yaw sweep. Any value above zero makes MoveCameraTo and
    /// MoveCameraByTarget refuse to start.
    /// </summary>
    private static float s_fLeftTime = 0.0f;
	private static float s_FTotalTime = 0.0f;
	/// <summary>
	/// 9999 is the idle marker for the yaw sweep. DoMoveByTarget treats any value above 9990 here
	/// or in s_FYSpeed as no sweep running.
	/// </summary>
	private static float s_FYStartRotation = 9999.0f;
	private static float s_FYSpeed = 9999.0f;
	/// <summary>
	/// Loaded from the ini by LoadCameraSetting and replaced by ChangeCameraSetting. The angle is
	/// in degrees.
	/// </summary>
	public static float s_fCameraDistance;
	public static float s_fCameraLookDownAngle;
	public static float s_fCameraFieldOfView;
    public static NpcRepresent s_TargetObj { get; set; }
    /// <summary>
    /// Offset from the followed point to the camera, rebuilt by ResetMainCamera from the current
    /// yaw and the settings.
    /// </summary>
    private static Vector3 s_vCameraOffset { get; set; }
    public static Camera s_CurSceneCamera { get; set; }
    public static Camera s_TmpCamera { get; set; }
    /// <summary>
    /// InitSceneCamera matches this against camera object names to choose the scene camera.
    /// </summary>
    public static string s_CurSceneCameraName { get; set; }
	/// <summary>
	/// Passed to ResetMainCamera by InitSceneCamera and then set back to true, so setting it false
	/// skips the transform reset for the next initialisation only.
	/// </summary>
	public static bool s_bMapCamera = true;
	/// <summary>
	/// Countdown of Activate calls while the scene camera renders into m_RT. UpdateCameraTexture
	/// sets 3, so the values run 2, 1, 0 and the texture is released on the third call.
	/// </summary>
	public static int s_nTextureUpdate = 0;
    /// <summary>
    /// While true, Activate stops placing the camera and adding shake, leaving the transform to the
    /// Animator or IGameObjAni.
    /// </summary>
    private static bool s_bIsInCameraAnimation { get; set; }
    public static Camera s_ScenePepCamera = null;
    public static GameObject s_CameraGray = null;
	public static bool s_bOpenGray = false;
    public static ShakePosInfo s_ShakePos;//相机镜头震动
	public static IGameObjAni s_GameObjAni = null;
    public static Vector3 s_CameraFixPos;
    public static bool s_bUseFixPos;
    /// <summary>
    /// Blend toward the followed point. Activate drops it once GetCrossPos returns the live point
    /// unchanged.
    /// </summary>
    public static CameraCross s_Cross;
    /// <summary>
    /// Followed point used on the last frame. CreateCross starts its blend from here.
    /// </summary>
    public static Vector3 s_LastFramePos;
    /// <summary>
    /// Shared 667 by 375 target with a 16-bit depth buffer. UpdateCameraTexture points both the
    /// scene camera and the UI texture at it.
    /// </summary>
    public static RenderTexture m_RT=null;
    /// <summary>
    /// Needs to run before the texture and temporary-camera helpers. It creates the shake holder,
    /// loads the settings, allocates m_RT and looks up the temporary camera at a fixed hierarchy
    /// path.
    /// </summary>
    public static void Init()
    {
        s_ShakePos = new ShakePosInfo();
        s_bUseFixPos = false;
        LoadCameraSetting();

        m_RT = RenderTexture.GetTemporary(667, 375);
        m_RT.depth = 16;

        // When found, the temporary camera is toggled opposite to the scene camera by
        // SetMainCameraActive, Activate, UpdateCameraTexture and CloseCameraTexture.
        GameObject goTmpCamera = GameObject.Find("/MainObj/__TmpCamera");
        if (goTmpCamera!=null)
	        s_TmpCamera = goTmpCamera.GetComponent<Camera>();
    }

    /// <summary>
    /// Called from Init and InitSceneCamera, so values set through ChangeCameraSetting last only
    /// until the next scene camera initialisation.
    /// </summary>
    public static void LoadCameraSetting()
    {
		IniFile iniFile = new IniFile();
		iniFile.Load("Setting/Map/CameraSetting.ini", true);

		iniFile.GetFloat("Setting", "Distance", out s_fCameraDistance);
		iniFile.GetFloat("Setting", "LookDownAngle", out s_fCameraLookDownAngle);
		iniFile.GetFloat("Setting", "FieldOfView", out s_fCameraFieldOfView);
    }

    /// <summary>
    /// The temporary camera ends up active exactly when there is no scene camera or the scene
    /// camera is being hidden. For example, false hides the scene camera and shows the temporary
    /// one.
    /// </summary>
    public static void SetMainCameraActive(bool bActive)
    {
        if (s_CurSceneCamera)
        {
            s_CurSceneCamera.gameObject.SetActive(bActive);
        }

        if (s_TmpCamera!=null)
            s_TmpCamera.gameObject.SetActive(s_CurSceneCamera==null||!bActive);
    }

	/// <summary>
	/// Per-frame driver. The yaw sweep runs first because it rebuilds s_vCameraOffset, which the
	/// follow step below relies on. Then come the texture countdown, follow and shake, the Animator
	/// check, and the IGameObjAni step.
	/// </summary>
	public static void Activate() 
	{
		DoMoveByTarget();

		// When the countdown reaches zero, rendering goes back to the screen, the scene camera
		// object is deactivated and the temporary camera is shown.
		if (s_CurSceneCamera && s_CurSceneCamera.targetTexture)
		{
			s_nTextureUpdate--;
			if(s_nTextureUpdate <= 0)
			{
				s_CurSceneCamera.targetTexture = null;

                s_CurSceneCamera.gameObject.SetActive(false);
                if (s_TmpCamera != null)
                    s_TmpCamera.gameObject.SetActive(true);
				s_CurSceneCamera.renderingPath = RenderingPath.UsePlayerSettings;
			}
		}
        // Following and shake apply only outside animation, and following only when a target is
        // set.
        if (s_CurSceneCamera != null&&!s_bIsInCameraAnimation)
        {
            if (s_TargetObj != null)
            {
                // Starts from the bare offset. The followed point is added below, so the position
                // is rebuilt every frame instead of being accumulated.
                s_CurSceneCamera.transform.position = s_vCameraOffset;
                Vector3 pos;
                if (s_bUseFixPos)
                {
                    pos = s_CameraFixPos;
                }
                else
                {
                    pos = s_TargetObj.m_Transform.position;
                }

                // Without a cross, the point is used directly. With one, GetCrossPos gives a point
                // blended by the current time.
                if (s_Cross == null)
                    s_LastFramePos = pos;
                else
                {
                    s_LastFramePos = s_Cross.GetCrossPos(Time.time, pos);

                    if (s_LastFramePos == pos)
                        s_Cross = null;
                }

                // The camera sits at s_vCameraOffset relative to the followed point, so adding the
                // point here turns that offset into a world position; ResetMainCamera recomputes
                // s_vCameraOffset as an offset, not a world position.
                s_CurSceneCamera.transform.position += s_LastFramePos;

            }

            //shake
            if (s_ShakePos != null)
            {
                // When a target is set, the position was rebuilt from the offset above, so this
                // shake offset does not build up across frames.
                s_CurSceneCamera.transform.position += s_ShakePos.m_Pos;
            }
        }
		// Ends an Animator clip that has finished playing.
		CheckCameraAnimation();

		if(s_GameObjAni != null)
		{
			if(s_CurSceneCamera == null)
			{
				s_GameObjAni = null;
			}
			else
			{
				// Update returning true means the animation is done. The finish handler runs and
				// the reference is dropped so Activate stops updating it.
				if(s_GameObjAni.Update(s_CurSceneCamera.transform))
				{
					OnGameObjAniFinish(s_GameObjAni);
					s_GameObjAni = null;
				}
			}
		}
    }
	/// <summary>
	/// Points the scene camera at m_RT for three Activate calls, but only when it is not already
	/// rendering to a texture. On the texture's first use, it is also resized. Example: 400x300 on
	/// a 1920x1080 screen gives height 400*1080/1920 = 225, then width 225*400/300 = 300, using
	/// integer division.
	/// </summary>
	public static void UpdateCameraTexture(UITexture Texture)
	{
		if(s_CurSceneCamera && s_CurSceneCamera.targetTexture == null)
		{
			s_CurSceneCamera.targetTexture = m_RT;
			// Activate decrements this each frame and releases the texture at zero.
			s_nTextureUpdate = 3;
			if (Texture.mainTexture == null)
			{
				Texture.mainTexture = m_RT;

				int nOldHeight = Texture.height;
				Texture.height = Texture.width * Screen.height / Screen.width;
                Texture.width = Texture.height * Texture.width / nOldHeight;
            }

			// Shows the temporary camera while the scene camera draws into the texture.
			if(s_TmpCamera != null)
			{
				s_TmpCamera.gameObject.SetActive(true);
			}
		}
	}
    /// <summary>
    /// Ends texture rendering at once instead of waiting for the countdown, and puts the scene
    /// camera back on screen.
    /// </summary>
    public static void CloseCameraTexture()
    {
        if (s_CurSceneCamera)
        {
            s_CurSceneCamera.gameObject.SetActive(true);
            s_CurSceneCamera.targetTexture = null;
            s_nTextureUpdate = 0;
            if (s_TmpCamera != null)
            {
                s_TmpCamera.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// While bUse is true, Activate follows vPos instead of the target's position, and only while a
    /// target is set.
    /// </summary>
    public static void SetCameraFixPos(bool bUse, Vector3 vPos)
    {
        s_bUseFixPos = bUse;
        s_CameraFixPos = vPos;
    }
    /// <summary>
    /// Always clears the animation and move flags. With bSetTrans, it keeps the current yaw, resets
    /// pitch and field of view to the settings, and rebuilds the offset. Example: a camera facing
    /// +Z gives -forward (0,0,-1), an offset of (0,h,-d) and a yaw of -atan2(0,d) = 0. A camera
    /// facing +X gives (-d,h,0) and a yaw of -atan2(-d,0) = 90 degrees.
    /// </summary>
    public static void ResetMainCamera(bool bSetTrans)
    {
        s_bIsInCameraAnimation = false;
        s_bIsMove = false;

        if (bSetTrans && s_CurSceneCamera != null)
        {
            float YRotation = 0.0f;
            // Only the horizontal heading of -forward matters, because CalculatePosition replaces
            // its height.
            s_vCameraOffset = CalculatePosition(-s_CurSceneCamera.transform.forward);
            YRotation = -Mathf.Atan2(s_vCameraOffset.x, -s_vCameraOffset.z) * Mathf.Rad2Deg;

            Quaternion qRotation = new Quaternion();
            qRotation.eulerAngles = new Vector3(s_fCameraLookDownAngle, YRotation, 0.0f);
            s_CurSceneCamera.transform.rotation = qRotation;

            s_CurSceneCamera.fieldOfView = s_fCameraFieldOfView;
            // The followed point implied by the camera's current position, used as the start point
            // for a later CreateCross.
            s_LastFramePos = s_CurSceneCamera.transform.position - s_vCameraOffset;
        }
    }

    /// <summary>
    /// Returns true only if a camera named s_CurSceneCameraName was found. The array is sized by
    /// Camera.allCamerasCount, which counts enabled cameras.
    /// </summary>
    public static bool InitSceneCamera()
    {
        bool bRet = false;
        Camera[] sceneCameras = new Camera[Camera.allCamerasCount];
		Camera.GetAllCameras(sceneCameras);

		LoadCameraSetting();
		s_LastCameraRotation = Vector3.zero;

		s_bIsInCameraAnimation = false;
		s_bIsMove = false;

		// A matching camera becomes the main camera. The UI, model and temporary cameras are left
		// alone, and every other camera is disabled.
		foreach (Camera camera in sceneCameras){
            if (camera.name == s_CurSceneCameraName)
            {
                s_CurSceneCamera = camera;
                s_CurSceneCamera.enabled = true;
                s_CurSceneCamera.tag = "MainCamera";
                if (s_TmpCamera != null)
                    s_TmpCamera.gameObject.SetActive(false);
                // Uses s_bMapCamera for this one call, then restores the default of true.
                ResetMainCamera(s_bMapCamera);
                s_bMapCamera = true;

                s_CurSceneCamera.clearFlags = CameraClearFlags.SolidColor;
                // Depth -50 draws before higher-depth cameras such as the SceneRep child at -10.
                s_CurSceneCamera.depth = -50.0f;
                // These three layers are removed from the scene camera. CreateSceneRepCamera gives
                // the SceneRep layer its own child camera.
                s_CurSceneCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("UI"));
                s_CurSceneCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("SceneRep"));
                s_CurSceneCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("UiModel"));
                s_ScenePepCamera = null;
                bRet = true;

                //创建音效播放器
                AudioListener AudioPlayer = s_CurSceneCamera.gameObject.GetComponent<AudioListener>();
                if (AudioPlayer == null)
                {
                    AudioPlayer = s_CurSceneCamera.gameObject.AddComponent<AudioListener>();
                }

                if (AudioPlayer != null)
                {
                    AudioPlayer.enabled = true;
                }
            }
            else if (camera.name != UI_CAMERA_NAME && camera.name != NpcViewMgr.szModelCamera&& camera.name != "__TmpCamera")
            {
                camera.enabled = false;
            }

            // Disables the listeners on every non-matching camera, leaving the scene camera's
            // listener as the enabled one among those visited.
            if (camera.name != s_CurSceneCameraName)
            {
                AudioListener AudioPlayer = camera.gameObject.GetComponent<AudioListener>();
                if (AudioPlayer != null)
                {
                    AudioPlayer.enabled = false;
                }
            }
		}

        // Drops the old gray plane reference, so LoadCameraGray searches again under the new
        // camera.
        s_CameraGray = null;
        s_bOpenGray = false;
        return bRet;
    }

    /// <summary>
    /// Local Euler angles in degrees. Needs a scene camera.
    /// </summary>
    public static Vector3 GetCameraDirAngle()
	{
        return s_CurSceneCamera.transform.localRotation.eulerAngles;
	}

	/// <summary>
	/// Converts logic grid coordinates to world space using the cell size and map origin. It places
	/// the point at the target's height and returns destination minus target in camera space. The
	/// return converts Vector3 to Vector2, dropping z, so the result is the on-screen direction.
	/// </summary>
	public static Vector2 GetScreenDirection(float nX,float nZ)
	{
        nX = nX * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.x;
        nZ = nZ * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.z;
        Vector3 ObjPosInView = s_CurSceneCamera.worldToCameraMatrix.MultiplyPoint3x4(s_TargetObj.transform.position);
        Vector3 DestPosInView = s_CurSceneCamera.worldToCameraMatrix.MultiplyPoint3x4(new Vector3(nX,s_TargetObj.transform.position.y,nZ));

        DestPosInView=DestPosInView - ObjPosInView;

		return DestPosInView;
	}

	/// <summary>
	/// Builds a camera offset from the settings. The height is sin(pitch)*distance + 1, and the
	/// horizontal length cos(pitch)*distance runs along the input's XZ heading. Example: pitch 30
	/// and distance 10 give a height of 6 and a horizontal length of 8.66, so input (0,0,-1) yields
	/// (0,6,-8.66). The input's own Y is ignored.
	/// </summary>
	private static Vector3 CalculatePosition(Vector3 vOrgPosition)
	{
		float nHeight = 1.0f;
         float nCameraHeight = Mathf.Sin(s_fCameraLookDownAngle / 180.0f * Mathf.PI) * s_fCameraDistance + nHeight;  // compute the camera height
         float nDistance = Mathf.Cos(s_fCameraLookDownAngle / 180.0f * Mathf.PI) * s_fCameraDistance; // compute the distance from camre to the player
         // A direction with zero X and Z (straight up or down) makes fXZLength zero and the division
         // yields NaN or infinity.
         float fXZLength = Mathf.Sqrt(vOrgPosition.x * vOrgPosition.x + vOrgPosition.z * vOrgPosition.z);	// Compute the direction vector XZ
         float x = vOrgPosition.x * Mathf.Abs(nDistance / fXZLength);
         float z = vOrgPosition.z * Mathf.Abs(nDistance / fXZLength);
         return new Vector3(x, nCameraHeight, z);
	}

	/// <summary>
	/// Returns the cached camera while it is still alive. Otherwise it scans by name, and when
	/// nothing is found the cache stays null and the next call scans again.
	/// </summary>
	public static Camera GetUiCamera()
	{
		if(s_UICamera != null)
			return s_UICamera;

        Camera[] sceneCameras = new Camera[Camera.allCamerasCount];
		Camera.GetAllCameras(sceneCameras);

		foreach (Camera camera in sceneCameras){
            if (camera.name == UI_CAMERA_NAME)
            {
                s_UICamera = camera;
                break;
            }
		}

		return s_UICamera;
	}

	/// <summary>
	/// The int is cast straight to CameraClearFlags. SolidColor also forces a black background, and
	/// other flags are set as given.
	/// </summary>
	public static void SetUiCameraClearFlag(int iFlag)
	{
        CameraClearFlags flag = (CameraClearFlags)iFlag;

		var cam = GetUiCamera();
		if(cam)
		{
			if(flag == CameraClearFlags.SolidColor)
			{
				cam.clearFlags = CameraClearFlags.SolidColor;
				cam.backgroundColor = Color.black;
			}
			else
			{
				cam.clearFlags = flag;
			}
		}
	}

	/// <summary>
	/// Makes sure the scene camera has an enabled Animator. It refuses while a controller is
	/// already assigned or a MoveCameraTo is running, and otherwise loads the controller
	/// asynchronously. Without a scene camera, the finish callback runs at once, so Lua is still
	/// notified.
	/// </summary>
	public static void PlayCameraAnimation(string szPath)
	{
        if (s_CurSceneCamera == null)
		{
			OnPlayCameraAnimationFinish();
            Debug.LogError("CameraMgr.PlayCameraAnimation s_CurSceneCamera is null !!");
			return;
		}

        Animator CameraAnimator = s_CurSceneCamera.GetComponent<Animator>();
		if(CameraAnimator == null)
		{
            CameraAnimator =s_CurSceneCamera.gameObject.AddComponent<Animator>();
		}
        CameraAnimator.enabled = true;
        if (CameraAnimator.runtimeAnimatorController != null || s_bIsMove)
		{
            Debug.LogError("CameraMgr.PlayCameraAnimation fail !! has another animation is play !!");
			return;
		}

		ResourceLoader.LoadResourceAsync(szPath, OnLoadCameraAnimationFinish, szPath);
	}

	/// <summary>
	/// Enters animation state before any checks, so every failure path below still leaves it
	/// through OnPlayCameraAnimationFinish.
	/// </summary>
	public static void OnLoadCameraAnimationFinish(System.Object o, object param)
	{
		EnterCameraAnimationState();

        if (o == null || !(o is RuntimeAnimatorController))
		{
			OnPlayCameraAnimationFinish();
            Debug.LogError("load camera animation fail !!" + param.ToString());
			return;
		}
        if (s_CurSceneCamera == null)
		{
			OnPlayCameraAnimationFinish();
			return;
		}

        Animator Animator = s_CurSceneCamera.GetComponent<Animator>();
		if(Animator == null)
		{
			OnPlayCameraAnimationFinish();
			return;
		}


		Animator.runtimeAnimatorController = null;
        Animator.runtimeAnimatorController = o as RuntimeAnimatorController;
	}

	/// <summary>
	/// Activate updates the animation with the camera transform every frame. Any animation already
	/// stored here is replaced without its finish handler running.
	/// </summary>
	public static void PlayGameObjAni(IGameObjAni ani, float fTotalTime)
	{
		s_GameObjAni = ani;
		ani.Start(fTotalTime);
	}

	/// <summary>
	/// Passes false, so s_bIsInCameraAnimation stays true and Activate keeps off the camera until
	/// ResetMainCamera or LeaveCameraAnimationState runs.
	/// </summary>
	public static void OnGameObjAniFinish(IGameObjAni ani)
	{
		OnPlayCameraAnimationFinish(false);
	}

	/// <summary>
	/// Refuses while a move or sweep is running, an Animator controller is active, or an
	/// IGameObjAni is set. A zero argument means keep the current local value, so exactly 0 cannot
	/// be requested. Example: (2, 0, 15, 0, 0, 0, 0) gives NormalLinearInterpolation the current x
	/// and z, y 15 and the current rotation over 2 seconds.
	/// </summary>
	public static void MoveCameraTo(float nTime, float X, float Y, float Z, float rX, float rY, float rZ)
	{
		if(s_CurSceneCamera == null)
		{
			return;
		}
        Animator Animator = s_CurSceneCamera.GetComponent<Animator>();
		if(s_fLeftTime > 0.0f || (Animator != null && Animator.isActiveAndEnabled && Animator.runtimeAnimatorController != null))
		{
            Debug.LogError("CameraMgr.MoveCameraTo fail !! has another animation is play !!");
			return;
		}
		if(s_GameObjAni != null)
		{
            Debug.LogError("CameraMgr.MoveCameraTo fail !! has another animation is play !!");
			return;
		}
        Transform trCamera = s_CurSceneCamera.GetComponent<Transform>();

		X = X == 0.0f ? trCamera.localPosition.x : X;
		Y = Y == 0.0f ? trCamera.localPosition.y : Y;
		Z = Z == 0.0f ? trCamera.localPosition.z : Z;

		rX = rX == 0.0f ? trCamera.localEulerAngles.x : rX;
		rY = rY == 0.0f ? trCamera.localEulerAngles.y : rY;
		rZ = rZ == 0.0f ? trCamera.localEulerAngles.z : rZ;

		NormalLinearInterpolation ani = new NormalLinearInterpolation();

		ani.Init(nTime, trCamera, new Vector3(X, Y, Z), new Vector3(rX, rY, rZ));

		PlayGameObjAni(ani, nTime);

		// Stops Activate from following the target while the interpolation owns the transform.
		EnterCameraAnimationState();

		// s_fLeftTime above zero marks a move in progress and blocks MoveCameraTo and
		// MoveCameraByTarget until OnPlayCameraAnimationFinish clears it.
		s_fLeftTime = nTime;
		s_bIsMove = true;
	}

	/// <summary>
	/// DiffX and DiffZ are the horizontal forward offset at the settings distance. A grid position
	/// above 0 picks the look-at point, otherwise the point ahead of the camera is used. The camera
	/// is then placed behind that point at (nDist + distance). Example: yaw 0, pitch 30, distance
	/// 10, nDist 5, ground 2 give z = nZ - 8.66*15/10 = nZ - 12.99 and height 2+1+0.5*15 = 10.5.
	/// </summary>
	public static void MoveCameraToPosition(float nTime, int nPosX, int nPosY, int nDist)
	{
        Vector3 vCamPos = s_CurSceneCamera.transform.position;
        Vector3 vCamAngles = s_CurSceneCamera.transform.eulerAngles;

		float nDistance = Mathf.Cos(vCamAngles.x / 180.0f * Mathf.PI) * s_fCameraDistance;

		float DiffX = Mathf.Sin(vCamAngles.y/180.0f*Mathf.PI)*nDistance;
		float DiffZ = Mathf.Cos(vCamAngles.y/180.0f*Mathf.PI)*nDistance;

        float nX = nPosX > 0 ? (nPosX * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.x) : (vCamPos.x + DiffX);
        float nZ = nPosY > 0 ? (nPosY * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.z) : (vCamPos.z + DiffZ);

        float fGroundHeight = SceneMgr.GetMapHeight(nX, nZ, false);

		float fDestX = nX - DiffX * (nDist + s_fCameraDistance) / s_fCameraDistance;
		float fDestZ = nZ - DiffZ * (nDist + s_fCameraDistance) / s_fCameraDistance;
        float nHeight = fGroundHeight + 1.0f + Mathf.Sin(vCamAngles.x / 180.0f * Mathf.PI) * (s_fCameraDistance + nDist);

        MoveCameraTo(nTime, fDestX, nHeight, fDestZ, 0.0f, 0.0f, 0.0f);
	}


	/// <summary>
	/// Same placement as MoveCameraToPosition, but for a new pitch fRX and a height base of
	/// fHeight. fRX is passed as the target pitch, with yaw and roll kept.
	/// </summary>
	public static void MoveCameraToPositionWhithRotation(float nTime, int nPosX, int nPosY, float fDist, float fHeight, float fRX)
	{
        Vector3 vCamPos = s_CurSceneCamera.transform.position;
        Vector3 vCamAngles = s_CurSceneCamera.transform.eulerAngles;

		float nDistance = Mathf.Cos(vCamAngles.x / 180.0f * Mathf.PI) * s_fCameraDistance;

		float DiffX = Mathf.Sin(vCamAngles.y/180.0f*Mathf.PI)*nDistance;
		float DiffZ = Mathf.Cos(vCamAngles.y/180.0f*Mathf.PI)*nDistance;

        float nX = nPosX > 0 ? (nPosX * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.x) : (vCamPos.x + DiffX);
        float nZ = nPosY > 0 ? (nPosY * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.z) : (vCamPos.z + DiffZ);

        float fGroundHeight = SceneMgr.GetMapHeight(nX, nZ, false);

		// Rescales horizontal distance for the new pitch fRX, since the offset was measured with
		// the current pitch vCamAngles.x.
		float nDistPer = Mathf.Cos(fRX / 180.0f * Mathf.PI) / Mathf.Cos(vCamAngles.x / 180.0f * Mathf.PI);

		// Example: a current pitch of 30 and fRX 45 give nDistPer = 0.707/0.866, about 0.816,
		// shrinking the horizontal offset.
		float fDestX = nX - DiffX * (fDist + s_fCameraDistance) / s_fCameraDistance * nDistPer;
		float fDestZ = nZ - DiffZ * (fDist + s_fCameraDistance) / s_fCameraDistance * nDistPer;
		float nHeight = fGroundHeight + fHeight + Mathf.Sin(fRX / 180.0f * Mathf.PI) * (s_fCameraDistance + fDist);

		MoveCameraTo(nTime, fDestX, nHeight, fDestZ, fRX, 0.0f, 0.0f);
	}

	/// <summary>
	/// Applies the new values at once through ResetMainCamera, keeping the current yaw.
	/// </summary>
	public static void ChangeCameraSetting(float fDistance, float fLookDownAngle, float fFieldOfView)
	{
		s_fCameraDistance = fDistance;
		s_fCameraLookDownAngle = fLookDownAngle;
		s_fCameraFieldOfView = fFieldOfView;

		ResetMainCamera(true);
	}

	/// <summary>
	/// Changes only the live camera. The next ResetMainCamera with bSetTrans puts the settings
	/// value back.
	/// </summary>
	public static void DirectChangeCameraFov(float fFieldOfView)
	{
		if (s_CurSceneCamera)
		{
			s_CurSceneCamera.fieldOfView = fFieldOfView;
		}
	}

	/// <summary>
	/// Sets up a yaw sweep that DoMoveByTarget plays out. A negative rY is wrapped once. The speed
	/// is in degrees per second without shortest-path wrapping. Example: current 30, rY -90 becomes
	/// 270, and nTime 2 gives a speed of 120. Following stays active during the sweep.
	/// </summary>
	public static void MoveCameraByTarget(float nTime, float rY)
	{
		if(s_CurSceneCamera == null || s_fLeftTime > 0.0f)
		{
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "CameraMgr.MoveCamerByTarget fal !! has another animation is play !!");
			return;
		}
        Transform transform = s_CurSceneCamera.GetComponent<Transform>();
		if(rY < 0)
		{
			rY += 360.0f;
		}

		s_FYStartRotation = transform.localEulerAngles.y;

		s_FYSpeed = (rY - transform.localEulerAngles.y) / nTime;
		s_fLeftTime = nTime;
		s_FTotalTime = nTime;
		// Saved so RestoreCameraRotation can return to the pre-sweep rotation.
		s_LastCameraRotation = transform.rotation.eulerAngles;
	}

	/// <summary>
	/// Runs at the start of each Activate. Yaw is start + speed*elapsed, while pitch and roll are
	/// kept. ResetMainCamera then rebuilds the offset from the new yaw so following continues
	/// around the target. Example: speed 120 with 0.5 of 2 seconds elapsed gives 30 + 60 = 90.
	/// </summary>
	public static void DoMoveByTarget()
	{
        if (s_CurSceneCamera == null || s_FTotalTime <= 0.0f || s_FYSpeed > 9990.0f || s_FYStartRotation > 9990.0f)
            return;

        Transform transform = s_CurSceneCamera.GetComponent<Transform>();
        // Time is used up, so the sweep is returned to idle and finished. This happens on the call
        // after the last step.
        if (s_fLeftTime <= 0.0f)
        {
            s_FYSpeed = 9999.0f;
            s_FYStartRotation = 9999.0f;
            s_FTotalTime = 0.0f;
            s_fLeftTime = 0.0f;
            ResetMainCamera(true);
            OnPlayCameraAnimationFinish();
            return;
        }

        // Clamping keeps the remaining time at or above zero, so the last step lands exactly on
        // the requested yaw.
        s_fLeftTime -= Mathf.Min(s_fLeftTime, Time.deltaTime);

        Vector3 v = new Vector3();
        v.x = transform.rotation.eulerAngles.x;
        v.y = s_FYSpeed * (s_FTotalTime - s_fLeftTime) + s_FYStartRotation;
        v.z = transform.rotation.eulerAngles.z;
        transform.localEulerAngles = v;

        ResetMainCamera(true);
	}

    /// <summary>
    /// A clip counts as finished when layer 0 has reached normalizedTime 1 and no transition is
    /// pending. Clearing the controller then lets PlayCameraAnimation and MoveCameraTo start again.
    /// </summary>
    public static void CheckCameraAnimation()
    {
        if (!s_bIsInCameraAnimation)
        {
            return;
        }
        if (s_CurSceneCamera == null)
        {
            return;
        }
        Animator Animator = s_CurSceneCamera.GetComponent<Animator>();
        if (Animator == null)
        {
            return;
        }

        AnimatorStateInfo animatorStateInfo = Animator.GetCurrentAnimatorStateInfo(0);
        AnimatorStateInfo nextAnimatorStateInfo = Animator.GetNextAnimatorStateInfo(0);

        if (animatorStateInfo.normalizedTime < 1.0f || nextAnimatorStateInfo.nameHash != 0)
        {
            return;
        }

        Animator.runtimeAnimatorController = null;

        OnPlayCameraAnimationFinish(false);
    }

	/// <summary>
	/// The default of true also leaves animation state, which resets the camera through
	/// ResetMainCamera. Lua is notified on every call.
	/// </summary>
	public static void OnPlayCameraAnimationFinish(bool bLeaveAnimationState = true)
	{
		if(bLeaveAnimationState)
			LeaveCameraAnimationState();

		s_fLeftTime = 0.0f;
		s_bIsMove = false;

		LuaManager.Call("Ui:OnPlayCameraAnimationFinish");
	}

	public static void EnterCameraAnimationState()
	{
		// Records the rotation only when none is saved, so nested starts keep the earliest one.
		if(s_LastCameraRotation == Vector3.zero && s_CurSceneCamera != null)
		{
			Transform localtransform = s_CurSceneCamera.GetComponent<Transform>();
			s_LastCameraRotation = localtransform.rotation.eulerAngles;
		}

		s_bIsInCameraAnimation= true;
	}

	/// <summary>
	/// Restores and forgets the saved rotation, then rebuilds the offset from the restored yaw.
	/// </summary>
	public static void RestoreCameraRotation()
	{
		if (s_CurSceneCamera != null && s_LastCameraRotation != Vector3.zero)
		{
			Transform localtransform = s_CurSceneCamera.GetComponent<Transform>();
			localtransform.rotation = Quaternion.Euler(s_LastCameraRotation);
			s_LastCameraRotation = Vector3.zero;
		}
        ResetMainCamera(true);
	}

	/// <summary>
	/// Disables the Animator and clears its controller. ResetMainCamera clears
	/// s_bIsInCameraAnimation, so Activate resumes following.
	/// </summary>
	public static void LeaveCameraAnimationState()
	{
		Animator Animator = s_CurSceneCamera != null ? s_CurSceneCamera.GetComponent<Animator>() : null;

		if (Animator != null  )
		{
            Animator.enabled = false;
            Animator.runtimeAnimatorController = null;
		}

		s_fLeftTime = 0.0f;
		s_bIsMove = false;
        ResetMainCamera(true);
	}

    /// <summary>
    /// Adds and initialises a PathAnimation on the scene camera once, then reuses it.
    /// </summary>
    public static PathAnimation GetShakeAnimation()
    {
        var cam = s_CurSceneCamera;
        if (cam == null)
            return null;

        PathAnimation ani = cam.GetComponent<PathAnimation>();
        if (ani == null)
        {
            ani = cam.gameObject.AddComponent<PathAnimation>();
            ani.Init();
        }

        return ani;
    }

    public static void PushShakePos(float fX, float fY, float fZ, float fSpeed)
    {
        PathAnimation ani = GetShakeAnimation();
        if (ani == null)
            return;

        ani.PushShakePos(fX, fY, fZ, fSpeed);
    }
    //开始抖动镜头
    public static void PlayShake(float fTime, float fSpeed = 1.0f)
    {
        PathAnimation ani = GetShakeAnimation();
        if (ani == null)
            return;

        // Plays into s_ShakePos, whose m_Pos Activate adds to the camera position.
        ani.Play(s_ShakePos, fTime, fSpeed, true);
    }
    //结束相机抖动
    public static void StopShake()
    {
        PathAnimation ani = GetShakeAnimation();
        if (ani == null)
            return;

        ani.Stop();
    }


    /// <summary>
    /// Reactivates the cached camera if there is one. Otherwise it reuses a child named
    /// SceneRepCamera or copies the scene camera. The result sits at the scene camera's origin,
    /// draws only the SceneRep layer without clearing, and at depth -10 renders after the scene
    /// camera at -50.
    /// </summary>
    public static void CreateSceneRepCamera()
    {
        if (s_ScenePepCamera != null)
        {
            s_ScenePepCamera.gameObject.SetActive(true);
            return;
        }
        else
        {
            if (s_CurSceneCamera == null)
                return;

            GameObject obj = RepresentMgr.FindChild(s_CurSceneCamera.gameObject, "SceneRepCamera");

            if (obj != null)
            {
                s_ScenePepCamera = obj.GetComponent<Camera>();
            }
            else
            {
                s_ScenePepCamera = CreateChildCamera();
            }

            s_ScenePepCamera.transform.parent = s_CurSceneCamera.transform;
            s_ScenePepCamera.transform.localPosition = new Vector3();
            s_ScenePepCamera.transform.localRotation = new Quaternion();

            s_ScenePepCamera.cullingMask = 1 << LayerMask.NameToLayer("SceneRep");
            s_ScenePepCamera.clearFlags = CameraClearFlags.Nothing;
            s_ScenePepCamera.name = "SceneRepCamera";
            s_ScenePepCamera.gameObject.SetActive(true);
            s_ScenePepCamera.depth = -10.0f;
            s_ScenePepCamera.enabled = true;
        }
    }

    /// <summary>
    /// Results that arrive while a scene is loading are ignored. The plane sits just past the near
    /// clip and is scaled by near + 1 + viewport width. Example: near 0.3 and width 1 give position
    /// z 0.31 and scale 2.3. Its active state follows s_bOpenGray at arrival.
    /// </summary>
    private static void LoadSceneGrayFinish(System.Object obj, object param)
    {
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return ;
        }
        if (SceneMgr.s_bOnLoadingScene)
            return ;
        s_CameraGray = GameObject.Instantiate((GameObject)obj);
        s_CameraGray.transform.parent = s_CurSceneCamera.gameObject.transform;
        s_CameraGray.transform.localPosition = new Vector3(0, 0, s_CurSceneCamera.nearClipPlane + 0.01f);
        s_CameraGray.transform.localRotation = new Quaternion();
        float Radius = s_CurSceneCamera.nearClipPlane + 1.0f + s_CurSceneCamera.rect.width;
        s_CameraGray.transform.localScale = new Vector3(Radius, Radius, Radius);
        s_CameraGray.name = "CameraGrayPlane";

        s_CameraGray.SetActive(s_bOpenGray);
    }

    /// <summary>
    /// Does nothing when a plane is already held, the path is empty or there is no scene camera. An
    /// existing child named CameraGrayPlane is reused with the same placement, and otherwise the
    /// plane is loaded asynchronously.
    /// </summary>
    public static void LoadCameraGray()
    {
        if (s_CameraGray != null)
            return;
        string Path = RepresentSetting.m_NpcRepSet.m_strSceneGray;
        if (Path == string.Empty || s_CurSceneCamera == null)
            return;
        GameObject gameObj = RepresentMgr.FindChild(s_CurSceneCamera.gameObject, "CameraGrayPlane");
        if(gameObj != null)
        {
            s_CameraGray = gameObj;
            s_CameraGray.transform.parent = s_CurSceneCamera.gameObject.transform;
            s_CameraGray.transform.localPosition = new Vector3(0, 0, s_CurSceneCamera.nearClipPlane + 0.01f);
            s_CameraGray.transform.localRotation = new Quaternion();
            float Radius = s_CurSceneCamera.nearClipPlane + 1.0f + s_CurSceneCamera.rect.width;
            s_CameraGray.transform.localScale = new Vector3(Radius, Radius, Radius);
            s_CameraGray.name = "CameraGrayPlane";
            return ;
        }
        ResourceLoader.LoadResourceAsync(Path, LoadSceneGrayFinish, 1);
    }

    /// <summary>
    /// Ignored during scene loading. The flag is stored before loading so the asynchronous callback
    /// applies it.
    /// </summary>
    public static void SetCameraGray(bool bOpen)
    {
        if (SceneMgr.s_bOnLoadingScene)
            return ;
	    s_bOpenGray = bOpen;
        LoadCameraGray();
        if (s_CameraGray != null)
        {
            s_CameraGray.SetActive(s_bOpenGray);
        }
    }

    /// <summary>
    /// Creates a camera parented to the scene camera at its origin, and removes an AudioListener or
    /// SceneColorEffect if one is present. CopyFrom then takes the scene camera's settings. Returns
    /// null without a scene camera.
    /// </summary>
    public static Camera CreateChildCamera()
    {
        if (s_CurSceneCamera == null)
        {
            return null;
        }

        GameObject obj = new GameObject();
        Camera cam = obj.AddComponent<Camera>();
        cam.transform.parent = s_CurSceneCamera.transform;
        cam.transform.localPosition = new Vector3();
        cam.transform.localRotation = new Quaternion();

        AudioListener AudioPlayer = cam.gameObject.GetComponent<AudioListener>();
        if (AudioPlayer != null)
        {
            UnityEngine.Object.DestroyImmediate(AudioPlayer);
        }

        SceneColorEffect sceneColor = cam.GetComponent<SceneColorEffect>();

        if(sceneColor!=null)
        {
            UnityEngine.Object.DestroyImmediate(sceneColor);
        }
        cam.CopyFrom(s_CurSceneCamera);
        return cam;
    }
    /// <summary>
    /// Only deactivates it. The reference is kept so CreateSceneRepCamera can reactivate it.
    /// </summary>
    public static void CloseSceneRepCamera()
    {
        if (s_ScenePepCamera == null)
            return;
        s_ScenePepCamera.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts a blend from last frame's followed point that runs from now over fCrossTime seconds.
    /// Activate drops it once it returns the live point.
    /// </summary>
    public static void CreateCross(float fCrossTime)
    {
        s_Cross = new CameraCross(Time.time, Time.time + fCrossTime, s_LastFramePos);
    }
}
