/*
 * Plain data holders. One records an effect id, up to two EffectPlay references, binding flags and
 * scale, rotation and position vectors. The others hold label text styling and sprite lookup
 * strings. The label and sprite constructors call Clear, so a new instance matches a cleared one.
 */
using UnityEngine;

public class NpcEffectInfo
{
    public int m_nEffectId;
    public EffectPlay m_EffectPlay = null;
    public EffectPlay m_EffectPlay2 = null;
    public bool m_bUnbind;
    public bool m_bHead;
    public bool m_bModelEffect;
    public Vector3 m_vecScale;
    public Vector3 m_vecRotate;
    public Vector3 m_vecPosition;
    public bool m_bLockRotate;

    /// <summary>
    /// Only the flags are set here. The vectors stay at zero and both EffectPlay fields stay null,
    /// so an unset scale is zero rather than one.
    /// </summary>
    public NpcEffectInfo()
    {
        m_bUnbind = false;
        m_bHead = false;
        m_bModelEffect = false;
    }
}

public class LabelShowInfo
{
    public string m_szTxt;
    public Color m_ColorTint;
    public bool m_bGradient;
    public Color m_GTopColor;
    public Color m_GBottomColor;
    public Color m_OutlineColor;

    public LabelShowInfo()
    {
        Clear();
    }

    public void Clear()
    {
        // Text resets to empty, not null.
        m_szTxt = string.Empty;
        m_ColorTint = Color.white;
        m_bGradient = false;
        m_GTopColor = Color.white;
        m_GBottomColor = Color.white;
        m_OutlineColor = Color.black;
    }
}

public class SpriteShowInfo
{
    public string m_szAltas;
    public string m_szSpriteName;
    public string m_szSpritePrefix;

    public SpriteShowInfo()
    {
        Clear();
    }

    public void Clear()
    {
        // All three strings reset to empty, never null.
        m_szAltas = string.Empty;
        m_szSpriteName = string.Empty;
        m_szSpritePrefix = string.Empty;
    }
}
