// Stand-in for the NGUI UI library's UILabel and NGUIText: text with a font size, colour, gradient
// and outline settings. Text is measured with a plain monospaced model (NGUIText): an ASCII
// character is half the font size wide, any other character the full font size, lines wrap at the
// rectangle width and are fontSize + spacingY high; colour markup such as [ff0000] or [-] takes no
// room when encoding is on.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline, Outline8 }
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 16;
    [SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
    [SerializeField] Effect mEffectStyle = Effect.None;
    [SerializeField] Color mEffectColor = Color.black;
    [SerializeField] bool mApplyGradient = false;
    [SerializeField] Color mGradientTop = Color.white;
    [SerializeField] Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);
    [SerializeField] bool mEncoding = true;
    [SerializeField] int mMaxLineCount = 0;

    public int spacingX = 0;
    public int spacingY = 0;

    [NonSerialized] Vector2 mPrintedSize;
    [NonSerialized] bool mShouldBeProcessed = true;

    public string text
    {
        get { return mText; }
        set
        {
            if (value == null) value = "";
            if (mText == value) return;
            mText = value;
            MarkAsChanged();
            ProcessText();
        }
    }

    public int fontSize
    {
        get { return mFontSize; }
        set { if (mFontSize != value) { mFontSize = Mathf.Max(1, value); MarkAsChanged(); ProcessText(); } }
    }

    public Overflow overflowMethod
    {
        get { return mOverflow; }
        set { if (mOverflow != value) { mOverflow = value; MarkAsChanged(); ProcessText(); } }
    }

    public Effect effectStyle
    {
        get { return mEffectStyle; }
        set { if (mEffectStyle != value) { mEffectStyle = value; MarkAsChanged(); } }
    }

    public Color effectColor
    {
        get { return mEffectColor; }
        set { if (mEffectColor != value) { mEffectColor = value; MarkAsChanged(); } }
    }

    public bool applyGradient
    {
        get { return mApplyGradient; }
        set { if (mApplyGradient != value) { mApplyGradient = value; MarkAsChanged(); } }
    }

    public Color gradientTop
    {
        get { return mGradientTop; }
        set { if (mGradientTop != value) { mGradientTop = value; MarkAsChanged(); } }
    }

    public Color gradientBottom
    {
        get { return mGradientBottom; }
        set { if (mGradientBottom != value) { mGradientBottom = value; MarkAsChanged(); } }
    }

    /// <summary>Whether [rrggbb] / [-] style markup is read as markup instead of text.</summary>
    public bool supportEncoding
    {
        get { return mEncoding; }
        set { if (mEncoding != value) { mEncoding = value; MarkAsChanged(); ProcessText(); } }
    }

    /// <summary>Maximum number of lines (0 = no limit).</summary>
    public int maxLineCount
    {
        get { return mMaxLineCount; }
        set { if (mMaxLineCount != value) { mMaxLineCount = Mathf.Max(0, value); MarkAsChanged(); ProcessText(); } }
    }

    public override int width
    {
        get { return base.width; }
        set { base.width = value; ProcessText(); }
    }

    public override int height
    {
        get { return base.height; }
        set { base.height = value; ProcessText(); }
    }

    /// <summary>Size the current text takes when printed with the label's settings.</summary>
    public Vector2 printedSize
    {
        get
        {
            if (mShouldBeProcessed) ProcessText();
            return mPrintedSize;
        }
    }

    /// <summary>The text as it is printed: wrapped at the label width, markup left in.</summary>
    public string processedText
    {
        get
        {
            UpdateNGUIText();
            if (mOverflow == Overflow.ResizeFreely) NGUIText.rectWidth = 1000000;
            return NGUIText.WrapText(mText);
        }
    }

    /// <summary>Copies this label's settings into NGUIText, which measures text for it.</summary>
    public void UpdateNGUIText()
    {
        NGUIText.fontSize = mFontSize;
        NGUIText.spacingX = spacingX;
        NGUIText.spacingY = spacingY;
        NGUIText.rectWidth = mWidth;
        NGUIText.rectHeight = mHeight;
        NGUIText.maxLines = mMaxLineCount;
        NGUIText.encoding = mEncoding;
        NGUIText.Update();
    }

    /// <summary>Measures the text; labels that resize to fit take the printed size as their own.</summary>
    void ProcessText()
    {
        mShouldBeProcessed = false;
        UpdateNGUIText();
        if (mOverflow == Overflow.ResizeFreely) NGUIText.rectWidth = 1000000;
        mPrintedSize = NGUIText.CalculatePrintedSize(mText);
        if (mOverflow == Overflow.ResizeFreely)
        {
            mWidth = Mathf.Max(2, Mathf.RoundToInt(mPrintedSize.x));
            mHeight = Mathf.Max(2, Mathf.RoundToInt(mPrintedSize.y));
        }
        else if (mOverflow == Overflow.ResizeHeight)
        {
            mHeight = Mathf.Max(2, Mathf.RoundToInt(mPrintedSize.y));
        }
        if (autoResizeBoxCollider) ResizeCollider();
    }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        ProcessText();
        mWidth = Mathf.Max(2, Mathf.RoundToInt(mPrintedSize.x));
        mHeight = Mathf.Max(2, Mathf.RoundToInt(mPrintedSize.y));
    }
}

/// <summary>Text measuring shared by labels; UILabel.UpdateNGUIText fills these settings first.</summary>
public static class NGUIText
{
    public static int fontSize = 16;
    public static int spacingX = 0;
    public static int spacingY = 0;
    public static int rectWidth = 1000000;
    public static int rectHeight = 1000000;
    public static int maxLines = 0;
    public static bool encoding = true;
    /// <summary>Height of one printed line: fontSize + spacingY (set by Update).</summary>
    public static float finalLineHeight = 16f;

    static NGUIText()
    {
        Host.Resetting += () =>
        {
            fontSize = 16; spacingX = 0; spacingY = 0; rectWidth = 1000000; rectHeight = 1000000;
            maxLines = 0; encoding = true; finalLineHeight = 16f;
        };
    }

    /// <summary>Recomputes the derived values after the settings changed.</summary>
    public static void Update()
    {
        finalLineHeight = fontSize + spacingY;
    }

    /// <summary>Width of one character.</summary>
    public static float GetGlyphWidth(char ch)
    {
        if (ch == '\n' || ch == '\r') return 0f;
        return ch < 128 ? fontSize * 0.5f : fontSize;
    }

    /// <summary>Length of the markup starting at index (e.g. [ff0000], [-], [b], [/b]), or 0 when none.</summary>
    public static int ParseSymbol(string text, int index)
    {
        if (!encoding || index >= text.Length || text[index] != '[') return 0;
        int close = text.IndexOf(']', index + 1);
        if (close < 0) return 0;
        string inner = text.Substring(index + 1, close - index - 1);
        if (inner == "-" || inner.Length == 1 && char.IsLetter(inner[0])) return close - index + 1;
        if (inner.Length == 2 && inner[0] == '/' && char.IsLetter(inner[1])) return close - index + 1;
        if ((inner.Length == 6 || inner.Length == 8) && IsHex(inner)) return close - index + 1;
        return 0;
    }

    static bool IsHex(string s)
    {
        foreach (char c in s)
            if (!Uri.IsHexDigit(c)) return false;
        return true;
    }

    /// <summary>Splits text into printed lines: at each newline and wherever the next character would pass rectWidth.</summary>
    static List<float> MeasureLines(string text, List<int> breaks)
    {
        List<float> widths = new List<float>();
        float x = 0f;
        bool lineHasChars = false;
        for (int i = 0; i < text.Length; ++i)
        {
            char ch = text[i];
            int sym = ParseSymbol(text, i);
            if (sym > 0) { i += sym - 1; continue; }
            if (ch == '\n')
            {
                widths.Add(x);
                x = 0f;
                lineHasChars = false;
                continue;
            }
            float w = GetGlyphWidth(ch);
            float advance = lineHasChars ? spacingX + w : w;
            if (lineHasChars && x + advance > rectWidth)
            {
                widths.Add(x);
                if (breaks != null) breaks.Add(i);
                x = w;
            }
            else
            {
                x += advance;
            }
            lineHasChars = true;
        }
        widths.Add(x);
        if (maxLines > 0 && widths.Count > maxLines) widths.RemoveRange(maxLines, widths.Count - maxLines);
        return widths;
    }

    /// <summary>Printed size: the widest line by the number of lines times finalLineHeight.</summary>
    public static Vector2 CalculatePrintedSize(string text)
    {
        if (string.IsNullOrEmpty(text)) return Vector2.zero;
        List<float> lines = MeasureLines(text, null);
        float maxX = 0f;
        foreach (float w in lines) maxX = Mathf.Max(maxX, w);
        return new Vector2(maxX, lines.Count * finalLineHeight);
    }

    /// <summary>The text with a newline inserted at each place where it wraps.</summary>
    public static string WrapText(string text)
    {
        if (string.IsNullOrEmpty(text)) return "";
        List<int> breaks = new List<int>();
        MeasureLines(text, breaks);
        for (int i = breaks.Count - 1; i >= 0; --i) text = text.Insert(breaks[i], "\n");
        return text;
    }
}
