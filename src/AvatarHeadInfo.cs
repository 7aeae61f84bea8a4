/*
 * Fills a simple portrait panel: each setter writes one value straight into its label or into the
 * icon sprite, with no checks or formatting.
 */
using UnityEngine;

public class AvatarHeadInfo : MonoBehaviour 
{
    public UILabel Name;
    public UILabel Level;
    public UILabel Faction;
    public UISprite Icon;

    /// <summary>
    /// 设置名称
    /// </summary>
    public void SetName(string szName)
    {
        Name.text = szName;
    }

    /// <summary>
    /// 设置等级
    /// </summary>
    public void SetLevel(string szLevel)
    {
        Level.text = szLevel;
    }

    /// <summary>
    /// 设置门派
    /// </summary>
    public void SetFaction(string szFaction)
    {
        Faction.text = szFaction;
    }

    /// <summary>
    /// 设置头像
    /// </summary>
    public void SetIcon(string icon)
    {
        // The icon name is used as a sprite name in the icon's current atlas.
        Icon.spriteName = icon;
    }

    /// <summary>
    /// 设置显示/隐藏状态
    /// </summary>
    /// <param name="bActive">true表示显示</param>
    public void SetActive(bool bActive)
    {
        // Toggles the whole panel object, with all its labels and its icon.
        gameObject.SetActive(bActive);
    }
}
