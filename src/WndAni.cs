/*
 * Concrete table-driven animations built on WndAniBase. Load converts the row's start and end
 * frames to times, finds the target child in the window, and reads Value1 and Value2. OnPlay is
 * called with the current time; it checks the window with CheckFrame and then interpolates
 * linearly between the two values by the fraction of the window that has elapsed. Subclasses apply
 * the result to an anchor offset, local position, scale, Euler rotation, sprite fill or alpha. A
 * Value1 of "null" makes the start the target's current value when the animation first plays.
 */
using UnityEngine;

/// <summary>
/// 位移(锚点方式)
/// </summary>
public class UiMoveAnchorAni : UiMoveAni
{
    /// <summary>
    /// Looked up from the target on the first play and kept.
    /// </summary>
    UIAnchor mAnchor;

    public override bool OnPlay(float fTime)
    {
        if(mAnchor == null)
        {
            mAnchor = go.GetComponent<UIAnchor>();
        }
        if(mAnchor == null)
        {
            return false;
        }
        // Outside the window the anchor is set to stop after its next update. Inside the window it
        // is enabled and kept running, so each new pixelOffset is applied.
        if (false == CheckFrame(ref fTime))
        {
            mAnchor.runOnlyOnce = true;
            return false;
        }

        // With a "null" start, the first played frame takes the anchor's current pixel offset.
        if (bBeginFromNoVector)
        {
            Begin = new Vector3(mAnchor.pixelOffset.x, mAnchor.pixelOffset.y, 0);
            bBeginFromNoVector = false;
        }

        float fLocalCurrentTime = fTime - fBeginTime;// 当前距离fBeginTime的时间片
        float fTotalTime = fEndTime - fBeginTime;//		总共的时间片
        if (fTotalTime == 0f) fLocalCurrentTime = fTotalTime = 1f;  // a zero-length row lands on its end value
        
        // Example: Begin x 0, End x 100 and a window from 1 to 3 give x 50 at time 2.
        mAnchor.pixelOffset = new Vector2(Begin.x + (End.x - Begin.x) * fLocalCurrentTime / fTotalTime,
            Begin.y + (End.y - Begin.y) * fLocalCurrentTime / fTotalTime);

        mAnchor.enabled = true;
        mAnchor.runOnlyOnce = false;

        return true;
    }
}

/// <summary>
/// 仅位移
/// </summary>
public class UiMoveAni : WndAniBase
{
    /// <summary>
    /// Start and end values, which subclasses read as position, scale, Euler angles or, for fill,
    /// only x.
    /// </summary>
    public Vector3 Begin;
    public Vector3 End;

    // 开始点是否为空
    protected bool bBeginFromNoVector;

    public override bool Load(TabFile TbFile, int nLine, WndCom pWnd, object[] objParam)
    {
        // Table frames are divided by 45 to give the times that CheckFrame compares against, so
        // StartFrame 90 gives 2.
        float fFrame = GetFloatFromSetting(TbFile, nLine, "StartFrame", objParam);
        fBeginTime = fFrame / 45.0f;
        fFrame = GetFloatFromSetting(TbFile, nLine, "EndFrame", objParam);
        fEndTime = fFrame / 45.0f;

        // 对象
        string szTarget = GetStringFromSetting(TbFile, nLine, "Target", objParam);
        // The Target cell names a child of the window, and a missing child fails the load.
        Transform trTarget = pWnd.FindChildTransform(szTarget);
        if (trTarget == null)
        {
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "Loading Value2 is not a Vector!");
            return false;
        }
        go = trTarget.gameObject;

        // 起始点
        string szBegin = GetStringFromSetting(TbFile, nLine, "Value1", objParam);
        // The literal text "null" defers the start to the target's own value when the animation
        // first plays.
        if (szBegin == "null")
        {
            bBeginFromNoVector = true;
        }
        else if (!GetVectorFormString(szBegin, out Begin))
        {
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "Loading Vector Failed!! " + szBegin);
            return false;
        }

        // 终点
        string szEnd = GetStringFromSetting(TbFile, nLine, "Value2", objParam);
        // The end must always be a '{x,y,z}' vector.
        if (!GetVectorFormString(szEnd, out End))
        {
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "Loading Value2 is not a Vector!");
            return false;
        }
        return true;
    }

    public override bool OnPlay(float fTime)
    {
        if (false == CheckFrame(ref fTime))
        {
            return false;
        }

        // 仅有终点, 起始点为当前位置
        if (bBeginFromNoVector)
        {
            // Captured on the first played frame rather than at load, so earlier animations on the
            // same object have already been applied.
            Begin = go.transform.localPosition;
            bBeginFromNoVector = false;
        }

        float fLocalCurrentTime = fTime - fBeginTime;// 当前距离fBeginTime的时间片
        float fTotalTime = fEndTime - fBeginTime;//		总共的时间片
        if (fTotalTime == 0f) fLocalCurrentTime = fTotalTime = 1f;  // a zero-length row lands on its end value

        // At the clamped end time the fraction is 1, so the object lands exactly on End.
        go.transform.localPosition = new Vector3(
            Begin.x + (End.x - Begin.x) * fLocalCurrentTime / fTotalTime,
            Begin.y + (End.y - Begin.y) * fLocalCurrentTime / fTotalTime,
            Begin.z + (End.z - Begin.z) * fLocalCurrentTime / fTotalTime);

        return true;
    }
}

/// <summary>
/// 直接输入位置的动画
/// </summary>
public class UiMoveAbsoluteAni : UiMoveAni
{
    /// <summary>
    /// Matches UiMoveAni.Load except that End is read as a world position.
    /// </summary>
    public override bool Load(TabFile TbFile, int nLine, WndCom pWnd, object[] objParam)
    {
        float fFrame;
        fFrame = GetFloatFromSetting(TbFile, nLine, "StartFrame", objParam);
        fBeginTime = fFrame / 45.0f;
        fFrame = GetFloatFromSetting(TbFile, nLine, "EndFrame", objParam);
        fEndTime = fFrame / 45.0f;

        // 对象
        string szTarget = GetStringFromSetting(TbFile, nLine, "Target", objParam);
        Transform trTarget = pWnd.FindChildTransform(szTarget);
        if (trTarget == null)
        {
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "Loading Value2 is not a Vector!");
            return false;
        }
        go = trTarget.gameObject;

        // 起始点
        string szBegin = GetStringFromSetting(TbFile, nLine, "Value1", objParam);
        if (szBegin == "null")
        {
            bBeginFromNoVector = true;
        }
        else if (!GetVectorFormString(szBegin, out Begin))
        {
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "Loading Vector Failed!! " + szBegin);
            return false;
        }

        // 终点
        string szEnd = GetStringFromSetting(TbFile, nLine, "Value2", objParam);
        if (!GetVectorFormString(szEnd, out End))
        {
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "Loading Value2 is not a Vector!");
            return false;
        }

        // 坐标系转变
        End = go.transform.parent.InverseTransformPoint(End);
        return true;
    }
}

/// <summary>
/// 缩放动画
/// </summary>
public class UiScalcAni : UiMoveAni
{
    // 暂时认为就是位移动画
    public override bool OnPlay(float fTime)
    {
        if (false == CheckFrame(ref fTime))
        {
            return false;
        }

        // 仅有终点, 起始点为当前
        if (bBeginFromNoVector)
        {
            // Value1 and Value2 are read as local scales.
            Begin = go.transform.localScale;
            bBeginFromNoVector = false;
        }

        float fLocalCurrentTime = fTime - fBeginTime;// 当前距离fBeginTime的时间片
        float fTotalTime = fEndTime - fBeginTime;//		总共的时间片
        if (fTotalTime == 0f) fLocalCurrentTime = fTotalTime = 1f;  // a zero-length row lands on its end value

        go.transform.localScale = new Vector3(Begin.x + (End.x - Begin.x) * fLocalCurrentTime / fTotalTime,
            Begin.y + (End.y - Begin.y) * fLocalCurrentTime / fTotalTime,
            Begin.z + (End.z - Begin.z) * fLocalCurrentTime / fTotalTime);

        return true;
    }
}

/// <summary>
/// 旋转动画
/// </summary>
public class UiRotationAni : UiMoveAni
{
    public override bool OnPlay(float fTime)
    {
        if (false == CheckFrame(ref fTime))
        {
            return false;
        }

        // 仅有终点, 起始点为当前
        if (bBeginFromNoVector)
        {
            // A "null" start takes the current rotation as Euler angles, each between 0 and 360.
            Begin = go.transform.localRotation.eulerAngles;
            bBeginFromNoVector = false;
        }

        float fLocalCurrentTime = fTime - fBeginTime;// 当前距离fBeginTime的时间片
        float fTotalTime = fEndTime - fBeginTime;//		总共的时间片
        if (fTotalTime == 0f) fLocalCurrentTime = fTotalTime = 1f;  // a zero-length row lands on its end value

        // Euler angles are interpolated one component at a time, so going from 350 to 10 turns
        // back through 180 rather than across 0.
        Quaternion qRotation = new Quaternion();
        qRotation.eulerAngles = new Vector3(Begin.x + (End.x - Begin.x) * fLocalCurrentTime / fTotalTime,
            Begin.y + (End.y - Begin.y) * fLocalCurrentTime / fTotalTime,
            Begin.z + (End.z - Begin.z) * fLocalCurrentTime / fTotalTime);
        go.transform.localRotation = qRotation;
        return true;
    }
}

/// <summary>
/// 输入比例动画 目前仅支持param为End,或者为一常值（即开始与结束在对象本身物理位置）
/// </summary>
public class UiFillAni : UiMoveAni
{
    public override bool OnPlay(float fTime)
    {
        if (false == CheckFrame(ref fTime))
        {
            return false;
        }

        // The target must carry a UISprite, which is looked up on every frame; without one nothing
        // is applied.
        UISprite sprite = go.GetComponent<UISprite>();
        if (sprite == null)
        {
            return false;
        }

        // 仅有终点, 起始点为当前
        if (bBeginFromNoVector)
        {
            // Only x is used. A "null" start takes the current fillAmount, and Value2's x is the
            // final fill, so '{1,0,0}' fills completely.
            Begin = new Vector3(sprite.fillAmount, 0f, 0f);
            bBeginFromNoVector = false;
        }

        float fTotalTime = fEndTime - fBeginTime;		// 总共的时间片
        // A window of zero length sets the final fill at once.
        if (fTotalTime == 0f)
        {
            sprite.fillAmount = End.x;
        }
        else
        {
            float fLocalCurrentTime = fTime - fBeginTime;// 当前距离fBeginTime的时间片
            sprite.fillAmount = Begin.x + (End.x - Begin.x) * fLocalCurrentTime / fTotalTime;
        }
        return true;
    }
}

/// <summary>
/// 透明度后续动画
/// </summary>
public class UiAlpha : WndAniBase
{
    public float fBeginAlpha;			// 开始透明度
    public float fEndAlpha;			// 结束透明度

    /// <summary>
    /// Panel alpha takes precedence, so a target with both a UIPanel and a UIWidget only has its
    /// panel faded.
    /// </summary>
    UIPanel mPanel;
    UIWidget mWidget;

    public override bool Load(TabFile TbFile, int nLine, WndCom pWnd, object[] objParam)
    {
        float fFrame;
        fFrame = GetFloatFromSetting(TbFile, nLine, "StartFrame", objParam);
        fBeginTime = fFrame / 45.0f;
        fFrame = GetFloatFromSetting(TbFile, nLine, "EndFrame", objParam);
        fEndTime = fFrame / 45.0f;

        // 对象
        string szTarget = GetStringFromSetting(TbFile, nLine, "Target", objParam);
        Transform trTarget = pWnd.FindChildTransform(szTarget);
        if (trTarget == null)
        {
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "Loading Value2 is not a Vector!");
            return false;
        }
        go = trTarget.gameObject;
        mPanel = go.GetComponent<UIPanel>();
        mWidget = go.GetComponent<UIWidget>();
        if (mPanel == null && mWidget == null)
        {
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "Alpha Animation must be a UIPanel!!");
            return false;
        }

        // Value1 and Value2 are plain numbers or '@n' parameters rather than vectors, and a value
        // that cannot be parsed reads as 0.
        fBeginAlpha = GetFloatFromSetting(TbFile, nLine, "Value1", objParam);

        fEndAlpha = GetFloatFromSetting(TbFile, nLine, "Value2", objParam);

        return true;
    }

    public override bool OnPlay(float fTime)
    {
        if (false == CheckFrame(ref fTime))
        {
            return false;
        }
        float fLocalCurrentTime = fTime - fBeginTime;// 当前距离fBeginTime的时间片
        float fTotalTime = fEndTime - fBeginTime;//		总共的时间片
        if (fTotalTime == 0f) fLocalCurrentTime = fTotalTime = 1f;  // a zero-length row lands on its end value
        if (mPanel)
        {
            mPanel.alpha = fBeginAlpha + (fEndAlpha - fBeginAlpha) * fLocalCurrentTime / fTotalTime;
        }
        else if (mWidget)
        {
            mWidget.alpha = fBeginAlpha + (fEndAlpha - fBeginAlpha) * fLocalCurrentTime / fTotalTime;
        }
        return true;
    }
}
