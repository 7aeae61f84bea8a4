// Camera jobs: follow, scripted moves, shake, snapshot, gray scene, image effects, fly-through,
// follow helper and viewport. Map "Town" and its camera come from SceneTest.
using System.IO;
using UnityEngine;
using Xunit;

public class CameraTests : SceneTest
{
    // CameraSetting.ini: distance 10, look-down 30 degrees; the camera sits behind and above its point.
    private static readonly Vector3 s_vOffset = new Vector3(0, 6, -10 * Mathf.Cos(30 * Mathf.Deg2Rad));

    /// <summary>
    /// Sets up a Lua Ui table whose finish callback counts completed camera animations in CamDone,
    /// loads map 5, adds NPC 7 at ground height 2 and raises the sub-world event naming 7; after
    /// that the camera follows this NPC. The closing step lets the camera place itself before any
    /// test reads it.
    /// </summary>
    private NpcRepresent LoadTownWithPlayer()
    {
        LuaManager.m_Lua.DoString("Ui = {} CamDone = 0 function Ui:OnPlayCameraAnimationFinish() CamDone = CamDone + 1 end");
        LoadTown(5);
        NpcRepresent npc = AddNpc(7, new Vector3(15, 2, 25));
        StubRaiseSubWorld(2, "", "", "", 7);
        Host.Step();
        return npc;
    }

    /// <summary>
    /// Lua numbers come back as double, hence the cast.
    /// </summary>
    private static double CamDone() { return (double)Lua("CamDone"); }

    private static Transform Cam() { return CameraMgr.s_CurSceneCamera.transform; }

    [Fact]
    public void Follow_TargetOrFixedPoint_AtTheSettingsOffset_CrossBlendsBetween()
    {
        NpcRepresent npc = LoadTownWithPlayer();
        // The 6 in the offset is 10·sin 30° = 5 plus 1. With NPC 7 at (15, 2, 25) the camera sits
        // at y 8, matching the scripted-move test, where the look point is the ground height plus
        // 1.
        AssertNear(npc.transform.position + s_vOffset, Cam().position);
        AssertNear(new Vector3(30, 0, 0), Cam().eulerAngles);
        Assert.Equal(45f, CameraMgr.s_CurSceneCamera.fieldOfView);
        npc.transform.position += new Vector3(1, 0, 0);
        Host.Step();
        AssertNear(npc.transform.position + s_vOffset, Cam().position);

        Assert.Equal(1, StubRaiseRepresentEvent(37, 1, 500, 600, 0, 0));   // fixed at logic (500, 600)
        Host.Step();
        // Logic (500, 600) maps to world (15, 26) by x = 10 + X/100 and z = 20 + Y/100, the same
        // conversion that puts logic (250, 400) at (12.5, 24) in the next test; y is the ground
        // height 2.
        Vector3 vFix = new Vector3(15, 2, 26);
        AssertNear(vFix + s_vOffset, Cam().position);

        NpcRepresent other = AddNpc(8, new Vector3(25, 2, 26));
        // The fixed point is released first, so the follow event that comes next blends from (15,
        // 2, 26) toward NPC 8 at (25, 2, 26).
        StubRaiseRepresentEvent(37, 0, 0, 0, 0, 0);
        StubRaiseRepresentEvent(46, 8, 1000, 0, 0, 0);   // follow npc 8, 1 s cross
        // Fifteen frames at 30 a second are half of the 1000 ms cross, and the blend is linear:
        // halfway from x 15 to x 25 gives x 20.
        Host.Step(15);
        AssertNear(new Vector3(20, 2, 26) + s_vOffset, Cam().position);
        // The cross object is dropped when the blend ends, and from then on the camera holds NPC
        // 8's plain offset.
        StepUntil(() => CameraMgr.s_Cross == null, 20);
        AssertNear(other.transform.position + s_vOffset, Cam().position);
    }

    [Fact]
    public void ScriptedMove_ToAPosition_StaysInAnimationStateUntilRestored()
    {
        NpcRepresent npc = LoadTownWithPlayer();
        Vector3 vStart = Cam().position;
        // Looks at logic (250, 400) (ground 2, plus 1) from distance 10 + 5 at the current angles.
        Vector3 vEnd = new Vector3(12.5f, 3 + 7.5f, 24 - 15 * Mathf.Cos(30 * Mathf.Deg2Rad));
        // The arguments are 1 second, logic point (250, 400), and 5 added to the setting distance.
        CameraMgr.MoveCameraToPosition(1f, 250, 400, 5);
        CameraMgr.MoveCameraTo(1f, 1, 1, 1, 0, 0, 0);   // refused while one runs
        Host.Step(15);
        // After 15 frames, half the 1 s move, the camera is halfway between start and end, so the
        // move interpolates position linearly.
        AssertNear((vStart + vEnd) * 0.5f, Cam().position);
        // The Ui finish callback runs once when the move ends, and the look-down angle stays at
        // 30.
        StepUntil(() => CamDone() == 1, 20);
        AssertNear(vEnd, Cam().position);
        AssertNear(new Vector3(30, 0, 0), Cam().eulerAngles);

        // While the scripted position holds, moving the target leaves the camera in place and
        // fires no further callback; only RestoreCameraRotation returns it to following.
        npc.transform.position += new Vector3(2, 0, 0);
        Host.Step(3);
        AssertNear(vEnd, Cam().position);
        Assert.Equal(1, CamDone());
        CameraMgr.RestoreCameraRotation();
        Host.Step();
        AssertNear(npc.transform.position + s_vOffset, Cam().position);
    }

    [Fact]
    public void ScriptedMoves_TurnAroundTarget_AnimatorController_TimedInterpolation()
    {
        NpcRepresent npc = LoadTownWithPlayer();
        // Half a second turning -90 degrees around the target takes yaw 0 to 270. The camera stays
        // behind the target, so it moves from -z to +x: (10·cos 30°, 6, 0) from the NPC.
        CameraMgr.MoveCameraByTarget(0.5f, -90);
        StepUntil(() => CamDone() == 1, 30);
        Assert.Equal(270f, Cam().eulerAngles.y, 2);
        AssertNear(npc.transform.position + new Vector3(10 * Mathf.Cos(30 * Mathf.Deg2Rad), 6, 0), Cam().position);

        // This clip moves local x from 0 to 1 over 0.5 s and is served as a controller resource;
        // its end brings the second finish callback.
        AnimationClip clip = new AnimationClip();
        clip.SetCurve("", typeof(Transform), "localPosition.x", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1)));
        RuntimeAnimatorController ctrl = new RuntimeAnimatorController();
        ctrl.animationClips = new AnimationClip[] { clip };
        Host.PutResource("Camera/Intro.controller", ctrl);
        CameraMgr.PlayCameraAnimation("Camera/Intro.controller");
        StepUntil(() => CamDone() == 2, 40);
        // While the Animator holds the camera, target movement is ignored. Leaving the animation
        // state disables the Animator and returns to following, keeping the 270 yaw from the turn.
        Vector3 vHeld = Cam().position;
        npc.transform.position += new Vector3(2, 0, 0);
        Host.Step();
        AssertNear(vHeld, Cam().position);
        CameraMgr.LeaveCameraAnimationState();
        Host.Step();
        Assert.False(CameraMgr.s_CurSceneCamera.GetComponent<Animator>().enabled);
        AssertNear(npc.transform.position + new Vector3(10 * Mathf.Cos(30 * Mathf.Deg2Rad), 6, 0), Cam().position);

        // Orbit from npc to 5 east of it, distance 10 -> 20, look-down 30 -> 60.
        Vector3 vEndLook = npc.transform.position + new Vector3(5, 0, 0);
        SphericalCoordinatesLinearInterpolationAni orbit = new SphericalCoordinatesLinearInterpolationAni();
        orbit.Init(0.5f, npc.transform.position, vEndLook, 10, 20, 30, 60);
        CameraMgr.PlayGameObjAni(orbit, 0.5f);
        StepUntil(() => CamDone() == 3, 30);
        // End of the orbit: the camera is 20·sin 60° ≈ 17.32 above the end look point, at a
        // horizontal distance of 20·cos 60° = 10, and pitched at the end angle of 60.
        Vector3 vRel = Cam().position - vEndLook;
        Assert.Equal(20 * Mathf.Sin(60 * Mathf.Deg2Rad), vRel.y, 3);
        Assert.Equal(10f, new Vector2(vRel.x, vRel.z).magnitude, 3);
        Assert.Equal(60f, Cam().eulerAngles.x, 2);
    }

    [Fact]
    public void ScriptedMoves_WithoutASceneCamera_GiveUpWithoutThrowing()
    {
        LoadTownWithPlayer();
        // This animation is requested before the camera exists, and the sub-world event below
        // drops the scene camera before that load arrives.
        CameraMgr.PlayCameraAnimation("Camera/Late.controller");
        Assert.Equal(1, StubRaiseSubWorld(1, "Town", "SceneCamera", "Town", 5));   // camera dropped before it arrives
        // With no scene camera these calls return without throwing; across the dropped load and
        // these three calls, only one finish callback has run.
        CameraMgr.MoveCameraTo(1, 1, 2, 3, 0, 0, 0);
        CameraMgr.MoveCameraByTarget(1, 90);
        CameraMgr.PlayCameraAnimation("Camera/Late.controller");
        Assert.Equal(1, CamDone());
        // A game-object animation is not kept when there is no camera: s_GameObjAni stays null
        // after a frame, and a second finish callback still arrives within 10 frames.
        CameraMgr.PlayGameObjAni(new NormalLinearInterpolation(), 1);
        Host.Step();
        Assert.Null(CameraMgr.s_GameObjAni);
        StepUntil(() => CamDone() == 2, 10);
        // No exception from any of the calls above reached the host error log.
        Assert.DoesNotContain(Host.Errors, e => e.Contains("exception"));
    }

    [Fact]
    public void Shake_FromTheCore_LoopsItsPath_StopZeroesTheOffset()
    {
        NpcRepresent npc = LoadTownWithPlayer();
        Vector3 vBase = Cam().position;
        // Event values are in hundredths: 100 is one unit, and 3000 a speed of 30.
        StubRaiseRepresentEvent(9, 0, 100, 0, 3000, 0);   // (0, 1, 0) at 30 a second: one frame
        StubRaiseRepresentEvent(9, 0, -100, 0, 3000, 0);
        StubRaiseRepresentEvent(10, 15, 100, 0, 0, 0);    // 15 logic frames: 1 s
        // Expected y offset per frame: the path passes through 0 between its two points and is
        // back at +1 on the fifth frame, so it loops instead of ending after one pass.
        float[] vExpect = { 1, 0, -1, 0, 1 };
        foreach (float fY in vExpect)
        {
            Host.Step();
            AssertNear(vBase + new Vector3(0, fY, 0), Cam().position);
        }
        // Stopping puts the camera back at its base position on the next frame and zeroes the
        // stored shake offset.
        StubRaiseRepresentEvent(11, 0, 0, 0, 0, 0);
        Host.Step();
        AssertNear(vBase, Cam().position);
        Assert.Equal(Vector3.zero, CameraMgr.s_ShakePos.m_Pos);

        // Pushes one point directly and plays for 0.1 s, three frames at 30 a second: the camera
        // is up by 1 after one frame, and four frames later the animation has stopped with the
        // offset gone.
        CameraMgr.PushShakePos(0, 1, 0, 30);
        CameraMgr.PlayShake(0.1f);
        Host.Step();
        AssertNear(vBase + Vector3.up, Cam().position);
        Host.Step(4);
        Assert.False(CameraMgr.GetShakeAnimation().m_bPlay);
        AssertNear(vBase, Cam().position);
    }

    [Fact]
    public void Snapshot_ShowsTheSceneInATexture_ThenHandsOverToTheTemporaryCamera()
    {
        LoadTown(5);
        Camera cam = CameraMgr.s_CurSceneCamera;
        GameObject tmp = CameraMgr.s_TmpCamera.gameObject;
        Assert.False(tmp.activeSelf);
        UITexture tex = new GameObject("Shot").AddComponent<UITexture>();
        // The scene camera renders into m_RT, which the UITexture shows, and the temporary camera
        // turns on at once.
        CameraMgr.UpdateCameraTexture(tex);
        Assert.Same(CameraMgr.m_RT, cam.targetTexture);
        Assert.Same(CameraMgr.m_RT, tex.mainTexture);
        Assert.True(tmp.activeSelf);
        // The scene camera stays active for two more frames, then is turned off on the third with
        // its target texture cleared, leaving the temporary camera to carry the view.
        Host.Step(2);
        Assert.True(cam.gameObject.activeSelf);
        Host.Step();
        Assert.False(cam.gameObject.activeSelf);
        Assert.Null(cam.targetTexture);
        Assert.True(tmp.activeSelf);

        // Closing reverses this: the scene camera is back on and the temporary one is off.
        CameraMgr.CloseCameraTexture();
        Assert.True(cam.gameObject.activeSelf);
        Assert.False(tmp.activeSelf);
    }

    [Fact]
    public void GrayScene_PlaneInFrontOfTheCamera_AndTheSceneRepChildCamera()
    {
        // The gray-scene prefab path comes from NpcRepresent.ini in the temp folder, so the
        // settings are reloaded and the prefab registered before the map loads.
        Directory.CreateDirectory(m_szTempDir + "/Res/Setting/Npc");
        File.WriteAllText(m_szTempDir + "/Res/Setting/Npc/NpcRepresent.ini", "[Represent]\nSceneGray=Effect/SceneGray.prefab\n");
        RepresentSetting.LoadNpcRepresentSet();
        Host.PutResource("Effect/SceneGray.prefab", new GameObject("SceneGray"));
        LoadTown(5);
        Camera cam = CameraMgr.s_CurSceneCamera;

        CameraMgr.SetCameraGray(true);
        // The prefab loads asynchronously, so the plane exists only after some frames.
        StepUntil(() => CameraMgr.s_CameraGray != null, 10);
        GameObject plane = CameraMgr.s_CameraGray;
        Assert.Equal("CameraGrayPlane", plane.name);
        Assert.Same(cam.transform, plane.transform.parent);
        // The plane sits 0.01 beyond the near clip plane, inside the view, so it covers the scene
        // without being clipped away.
        Assert.Equal(cam.nearClipPlane + 0.01f, plane.transform.localPosition.z, 4);
        Assert.True(plane.activeSelf);
        // Turning gray off hides the same plane instead of removing it.
        CameraMgr.SetCameraGray(false);
        Assert.False(plane.activeSelf);

        CameraMgr.CreateSceneRepCamera();
        Camera rep = CameraMgr.s_ScenePepCamera;
        Assert.Equal("SceneRepCamera", rep.name);
        Assert.Same(cam.transform, rep.transform.parent);
        // The child camera renders only the SceneRep layer, at depth -10.
        Assert.Equal(1 << LayerMask.NameToLayer("SceneRep"), rep.cullingMask);
        Assert.Equal(-10f, rep.depth);
        // Closing deactivates the child camera, and creating it again reuses and reactivates that
        // same camera.
        CameraMgr.CloseSceneRepCamera();
        Assert.False(rep.gameObject.activeSelf);
        CameraMgr.CreateSceneRepCamera();
        Assert.Same(rep, CameraMgr.s_ScenePepCamera);
        Assert.True(rep.gameObject.activeSelf);
    }

    [Fact]
    public void ImageEffects_SetTheirMaterials_GrayAnimationTogglesTheEffect()
    {
        GameObject obj = new GameObject("Cam");
        obj.AddComponent<Camera>();
        SceneColorEffect color = obj.AddComponent<SceneColorEffect>();
        // Init without a shader picks DraleZo/SceneColor and starts _Color at 0.8 gray; Init with
        // a shader uses that shader instead.
        color.Init();
        Assert.Equal("DraleZo/SceneColor", color.m_Material.shader.name);
        Assert.Equal(new Color(0.8f, 0.8f, 0.8f, 1f), color.m_Material.GetColor("_Color"));
        color.SetMainColor(Color.red);
        Assert.Equal(Color.red, color.m_Material.GetColor("_Color"));
        SceneColorEffect custom = new GameObject("Cam2").AddComponent<SceneColorEffect>();
        custom.Init(Shader.Find("Custom"));
        Assert.Equal("Custom", custom.m_Material.shader.name);

        GraySceneEffect gray = obj.AddComponent<GraySceneEffect>();
        // The gray effect builds its material during a frame step. The field is private, so
        // reflection reads it to check the shader, the scale and the white default colour.
        gray.m_fGrayScale = 0.5f;
        Host.Step();
        Material mat = (Material)typeof(GraySceneEffect).GetField("m_Material", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(gray);
        Assert.Equal("DraleZo/GrayScene", mat.shader.name);
        Assert.Equal(0.5f, mat.GetFloat("_GrayScale"));
        Assert.Equal(Color.white, mat.GetColor("_Color"));

        GraySceneAnimation anim = Child(obj, "GrayAni").AddComponent<GraySceneAnimation>();
        anim.m_GrayScene = gray;
        // Deactivating the animation object disables the gray effect it points at, and
        // reactivating it enables the effect again.
        anim.gameObject.SetActive(false);
        Assert.False(gray.enabled);
        anim.gameObject.SetActive(true);
        Assert.True(gray.enabled);

        // With image effects unsupported, Init turns the colour effect off.
        SystemInfo.supportsImageEffects = false;
        SceneColorEffect off = new GameObject("Cam3").AddComponent<SceneColorEffect>();
        off.Init();
        Assert.False(off.enabled);
    }

    [Fact]
    public void FlyThrough_PassesEachWaypoint_ThenWrapsToTheFirst()
    {
        // The path root stays at the origin and P1 sits at z 20, and WaypointCam counts two
        // waypoints. The fly cam starts at z -10 with turn speed 10 and top speed 3; it must pass
        // P1, turn back and come within 3 of the origin, each step within 120 frames.
        GameObject path = new GameObject("Path");
        Child(path, "P1").transform.position = new Vector3(0, 0, 20);
        path.AddComponent<WaypointCam>();
        Assert.Equal(2, WaypointCam.waypoints.Length);
        FlyCam fly = new GameObject("Flyer").AddComponent<FlyCam>();
        fly.transform.position = new Vector3(0, 0, -10);
        fly.rotateSpeed = 10;
        fly.magnitudeMax = 3;
        StepUntil(() => fly.transform.position.z > 17, 120);
        StepUntil(() => fly.transform.position.z < 12, 120);   // turned back towards the first
        StepUntil(() => fly.transform.position.magnitude < 3, 120);
    }

    [Fact]
    public void FollowTarget_AndViewport_TrackTheirTransforms()
    {
        GameObject target = new GameObject("Target");
        target.transform.position = new Vector3(1, 2, 3);
        FollowTarget follow = new GameObject("FollowRoot").AddComponent<FollowTarget>();
        follow.target = target.transform;
        follow.vecOffset = new Vector3(0, 1, 0);
        Host.Step();
        // FollowTarget places itself at the target plus vecOffset each frame: (1, 2, 3) + (0, 1,
        // 0), then (4, 0, 0) + (0, 1, 0).
        AssertNear(new Vector3(1, 3, 3), follow.transform.position);
        target.transform.position = new Vector3(4, 0, 0);
        Host.Step();
        AssertNear(new Vector3(4, 1, 0), follow.transform.position);

        // A 1000 x 500 screen gives the orthographic source camera at the origin a half height of
        // 5 and a half width of 10. Top-left (-2, 3) maps to viewport (0.4, 0.8) and bottom-right
        // (4, -1) to (0.7, 0.4). The rect is therefore x 0.4, y 0.4, width 0.3, height 0.4, and
        // orthographicSize is fullSize 2 × height 0.4 = 0.8.
        Screen.SetResolution(1000, 500, false);
        Camera src = new GameObject("Src").AddComponent<Camera>();
        src.orthographic = true;
        src.orthographicSize = 5;
        UIViewport vp = new GameObject("View").AddComponent<Camera>().gameObject.AddComponent<UIViewport>();
        vp.sourceCamera = src;
        vp.fullSize = 2;
        vp.topLeft = Child(null, "TL").transform;
        vp.topLeft.position = new Vector3(-2, 3, 10);
        vp.bottomRight = Child(null, "BR").transform;
        vp.bottomRight.position = new Vector3(4, -1, 10);
        Host.Step();
        Camera view = vp.GetComponent<Camera>();
        Assert.Equal(0.4f, view.rect.x, 3);
        Assert.Equal(0.4f, view.rect.y, 3);
        Assert.Equal(0.3f, view.rect.width, 3);
        Assert.Equal(0.4f, view.rect.height, 3);
        Assert.Equal(0.8f, view.orthographicSize, 3);
    }
}
