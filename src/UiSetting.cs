/*
 * One window's row of Setting/Ui/Load.tab (UiLoadSetting.LoadUiLoadSetting), read by UiManager:
 * whether it is created at start, its prefab path, layer and depth, whether it dims the screen,
 * hides in fights, stays loaded, closes with the back button, its open/close animations and sounds.
 * Fields, because the loader fills some of them through out parameters.
 */
public class UiSetting
{
    public int nIsPreLoad;
    public string szPath;
    public int nLayer;
    public int nDepth;
    public bool bBlackBg;
    public bool bAutoHideInFight;
    public bool bIsStay;
    public bool bCloseByGoBackBtn;
    public string szOpenAni;
    public string szCloseAni;
    public int nOpenSoundID;
    public int nCloseSoundID;
}
