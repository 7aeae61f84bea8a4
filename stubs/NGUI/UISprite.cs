// Stand-in for the NGUI UI library's UISprite, UISpriteData, UIAtlas, UISpriteAnimation and
// UITexture, with the game's additions: UISprite.nVersion (a load counter the game bumps before each
// async atlas swap) and UIAtlas.GetGrayAtlas / GetOrgAtlas (a gray copy of an atlas kept on the
// owner object, and the way back to the coloured original).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>One sprite's rectangle inside an atlas texture, in pixels.</summary>
[Serializable]
public class UISpriteData
{
    public string name = "Sprite";
    public int x, y, width, height;
    public int borderLeft, borderRight, borderTop, borderBottom;
    public int paddingLeft, paddingRight, paddingTop, paddingBottom;

    public UISpriteData() { }
    public UISpriteData(string name, int width, int height) { this.name = name; this.width = width; this.height = height; }

    public void CopyFrom(UISpriteData sd)
    {
        name = sd.name; x = sd.x; y = sd.y; width = sd.width; height = sd.height;
        borderLeft = sd.borderLeft; borderRight = sd.borderRight; borderTop = sd.borderTop; borderBottom = sd.borderBottom;
        paddingLeft = sd.paddingLeft; paddingRight = sd.paddingRight; paddingTop = sd.paddingTop; paddingBottom = sd.paddingBottom;
    }
}

/// <summary>A texture holding many sprites, with the list of their rectangles.</summary>
public class UIAtlas : MonoBehaviour
{
    [SerializeField] Material material;
    [SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();
    [SerializeField] bool mIsGray;
    [SerializeField] UIAtlas mOrgAtlas;

    public Material spriteMaterial
    {
        get { return material; }
        set { material = value; }
    }

    public List<UISpriteData> spriteList
    {
        get { return mSprites; }
        set { mSprites = value ?? new List<UISpriteData>(); }
    }

    /// <summary>True for a gray copy made by GetGrayAtlas.</summary>
    public bool isGray { get { return mIsGray; } }

    public UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        foreach (UISpriteData s in mSprites)
            if (s != null && s.name == name) return s;
        return null;
    }

    /// <summary>The gray copy of this atlas, kept as a UIAtlas component on owner and enabled. One
    /// copy per owner: it is rebuilt when it was made from another atlas, or when force is set.</summary>
    public UIAtlas GetGrayAtlas(GameObject owner, bool force)
    {
        if (mIsGray) return this;
        if (owner == null) return this;
        UIAtlas gray = null;
        foreach (UIAtlas a in owner.GetComponents<UIAtlas>())
            if (a != this && a.mIsGray) { gray = a; break; }
        if (gray == null)
        {
            gray = owner.AddComponent<UIAtlas>();
            force = true;
        }
        if (force || gray.mOrgAtlas != this)
        {
            gray.mIsGray = true;
            gray.mOrgAtlas = this;
            gray.mSprites = new List<UISpriteData>();
            foreach (UISpriteData s in mSprites)
            {
                if (s == null) continue;
                UISpriteData copy = new UISpriteData();
                copy.CopyFrom(s);
                gray.mSprites.Add(copy);
            }
            gray.material = material != null ? new Material(material) : null;
            if (gray.material != null) gray.material.name = material.name + " (Gray)";
        }
        gray.enabled = true;
        return gray;
    }

    public UIAtlas GetGrayAtlas(GameObject owner) { return GetGrayAtlas(owner, false); }

    /// <summary>The coloured atlas a gray copy was made from (this atlas when it is not a copy).</summary>
    public UIAtlas GetOrgAtlas()
    {
        return mIsGray && mOrgAtlas != null ? mOrgAtlas : this;
    }
}

/// <summary>A widget showing one sprite of an atlas.</summary>
public class UISprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled, Advanced }

    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName;
    [SerializeField] Type mType = Type.Simple;
    [SerializeField] float mFillAmount = 1f;

    /// <summary>Game addition: bumped before each async atlas load so that stale results can be dropped.</summary>
    public int nVersion;

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set
        {
            if (mAtlas == value) return;
            mAtlas = value;
            // With no sprite chosen yet, the atlas's first sprite is taken.
            if (string.IsNullOrEmpty(mSpriteName) && mAtlas != null && mAtlas.spriteList.Count > 0)
                mSpriteName = mAtlas.spriteList[0].name;
            MarkAsChanged();
        }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set
        {
            if (mSpriteName == value) return;
            mSpriteName = value;
            MarkAsChanged();
        }
    }

    public Type type
    {
        get { return mType; }
        set { if (mType != value) { mType = value; MarkAsChanged(); } }
    }

    /// <summary>Visible part of a Filled sprite, 0 to 1.</summary>
    public float fillAmount
    {
        get { return mFillAmount; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mFillAmount != v) { mFillAmount = v; MarkAsChanged(); }
        }
    }

    /// <summary>The atlas entry of the current sprite name, or null.</summary>
    public UISpriteData GetAtlasSprite()
    {
        return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
    }

    public bool isValid { get { return GetAtlasSprite() != null; } }

    /// <summary>Sizes the widget to the sprite's pixel size (simple and filled sprites).</summary>
    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        UISpriteData sp = GetAtlasSprite();
        if (sp == null || !(mType == Type.Simple || mType == Type.Filled)) return;
        int w = sp.width + sp.paddingLeft + sp.paddingRight;
        int h = sp.height + sp.paddingTop + sp.paddingBottom;
        SetDimensions(Mathf.Max(2, w), Mathf.Max(2, h));
    }
}

/// <summary>Plays the atlas sprites whose names start with namePrefix on the UISprite, in name order.</summary>
public class UISpriteAnimation : MonoBehaviour
{
    [SerializeField] int mFPS = 30;
    [SerializeField] string mPrefix = "";
    [SerializeField] bool mLoop = true;
    [SerializeField] bool mSnap = true;

    [NonSerialized] UISprite mSprite;
    [NonSerialized] float mDelta;
    [NonSerialized] int mIndex;
    [NonSerialized] bool mActive = true;
    [NonSerialized] List<string> mSpriteNames = new List<string>();

    public int frames { get { return mSpriteNames.Count; } }

    public int framesPerSecond
    {
        get { return mFPS; }
        set { mFPS = value; }
    }

    /// <summary>Setting it reloads the frame list from the sprite's current atlas.</summary>
    public string namePrefix
    {
        get { return mPrefix; }
        set { mPrefix = value ?? ""; RebuildSpriteList(); }
    }

    public bool loop
    {
        get { return mLoop; }
        set { mLoop = value; }
    }

    public bool isPlaying { get { return mActive; } }

    void Start() { RebuildSpriteList(); }

    void Update()
    {
        if (!mActive || mSpriteNames.Count < 2 || mFPS <= 0) return;
        mDelta += Time.unscaledDeltaTime;
        float rate = 1f / mFPS;
        while (mActive && rate <= mDelta)
        {
            mDelta -= rate;
            if (++mIndex >= mSpriteNames.Count)
            {
                mIndex = 0;
                mActive = mLoop;
            }
            if (mActive) ShowFrame();
        }
    }

    void ShowFrame()
    {
        if (mSprite == null) return;
        mSprite.spriteName = mSpriteNames[mIndex];
        if (mSnap) mSprite.MakePixelPerfect();
    }

    public void RebuildSpriteList()
    {
        if (mSprite == null) mSprite = GetComponent<UISprite>();
        mSpriteNames.Clear();
        if (mSprite != null && mSprite.atlas != null)
        {
            foreach (UISpriteData sd in mSprite.atlas.spriteList)
                if (sd != null && (string.IsNullOrEmpty(mPrefix) || sd.name.StartsWith(mPrefix, StringComparison.Ordinal)))
                    mSpriteNames.Add(sd.name);
            mSpriteNames.Sort(StringComparer.Ordinal);
        }
        if (mIndex >= mSpriteNames.Count) mIndex = 0;
    }

    public void ResetToBeginning()
    {
        mActive = true;
        mIndex = 0;
        mDelta = 0f;
        if (mSpriteNames.Count > 0) ShowFrame();
    }
}

/// <summary>A widget showing a whole texture.</summary>
public class UITexture : UIWidget
{
    [SerializeField] Texture mTexture;

    public Texture mainTexture
    {
        get { return mTexture; }
        set { if (mTexture != value) { mTexture = value; MarkAsChanged(); } }
    }

    /// <summary>Sizes the widget to the texture's pixel size.</summary>
    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        if (mTexture != null) SetDimensions(Mathf.Max(2, mTexture.width), Mathf.Max(2, mTexture.height));
    }
}
