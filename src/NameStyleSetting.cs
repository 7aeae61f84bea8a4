/*
 * One row of Setting/Ui/NameStyle.tab (UiLoadSetting.LoadNameSetting): how AvatarHead draws a
 * name label: a colour name from ColorDefine.tab, the effect ("None", "Outline" or "Shadow") and
 * its colour name, whether the colour is a gradient, and the font size.
 */
public class NameStyleSetting
{
    public string szColorName;
    public string szEffect;
    public string szEffectColor;
    public bool bGradient;
    public int nFontSize;
}
