/*
 * Sub-animation that sends the row's Value1 string to the window as a command, once, when its
 * frame window is reached.
 */
using UnityEngine;

public class UiCommanderAni : WndAniBase {
    public string szCommander;
    WndCom      mWnd;
    bool        bExecuted;

    public override bool Load(TabFile TbFile, int nLine, WndCom pWnd, object[] objParam)
    {
        float fStartFrame              = GetFloatFromSetting(TbFile, nLine, "StartFrame", objParam);
        // Frames become seconds by dividing by 45: a StartFrame of 90 gives 2.0.
        fBeginTime  = fStartFrame / 45.0f;
        float fEndFrame                = GetFloatFromSetting(TbFile, nLine, "EndFrame", objParam);
        fEndTime                     = fEndFrame / 45.0f;
        go                      = pWnd.gameObject;
        mWnd                    = pWnd;
        szCommander = GetStringFromSetting(TbFile, nLine, "Value1", objParam);
        return true;
    }

    public override bool OnPlay(float fTime)
    {
        if (!CheckFrame(ref fTime))
            return false;
        // bExecuted is never reset, so under a looping control the command fires only on the first
        // pass.
        if (!bExecuted)
        {
            mWnd.OnAniCommander(szCommander);
            bExecuted = true;
        }
        bPlayEnd = true;
        return true;
    }
}
