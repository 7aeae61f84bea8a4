/*
 * A System.Text.Encoding for GBK (code page 936), the encoding of the shipped ini and version
 * files. It hands every call to .NET's code-page provider.
 */
using System.Text;

/// <summary>
/// Wraps one shared GBK (code page 936) instance made on first use of the class; the base class
/// holds only the code page number, and both names and conversions come from the shared instance.
/// </summary>
public class GBKEncoding : Encoding
{
    private static readonly Encoding s_Gbk = CreateGbk();

    private static Encoding CreateGbk()
    {
        // .NET Core and later have no code page 936 until this provider is registered, so
        // GetEncoding would throw without this line.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        return Encoding.GetEncoding(936);
    }

    /// <summary>
    /// Passing 936 makes CodePage report GBK; the base class does no conversion itself here.
    /// </summary>
    public GBKEncoding() : base(936)
    {
    }

    public override string WebName { get { return s_Gbk.WebName; } }

    public override string EncodingName { get { return s_Gbk.EncodingName; } }

    public override int GetByteCount(char[] chars, int index, int count)
    {
        return s_Gbk.GetByteCount(chars, index, count);
    }

    public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
    {
        return s_Gbk.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
    }

    public override int GetCharCount(byte[] bytes, int index, int count)
    {
        return s_Gbk.GetCharCount(bytes, index, count);
    }

    public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
    {
        return s_Gbk.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
    }

    public override string GetString(byte[] bytes, int index, int count)
    {
        return s_Gbk.GetString(bytes, index, count);
    }

    public override int GetMaxByteCount(int charCount)
    {
        return s_Gbk.GetMaxByteCount(charCount);
    }

    public override int GetMaxCharCount(int byteCount)
    {
        return s_Gbk.GetMaxCharCount(byteCount);
    }

    /// <summary>
    /// The decoder keeps state between calls, so a two-byte character split across two buffers
    /// still decodes as one character.
    /// </summary>
    public override Decoder GetDecoder()
    {
        return s_Gbk.GetDecoder();
    }

    public override Encoder GetEncoder()
    {
        return s_Gbk.GetEncoder();
    }
}
