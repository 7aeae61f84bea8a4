/*
 * The data half of Gb2312toUnicodeDictinary (declared in Gb2312toUnicodeDictinary.cs and
 * PreloadResource.cs): its static constructor fills gb2312toUnicode and Count. Keys are GB2312
 * row/column codes (the EUC-CN bytes minus 0x8080, e.g. B0 A1 -> 0x3021), values the UTF-16
 * code unit; they are taken from .NET's code page 936, which holds GB2312.
 */
using System.Collections.Generic;
using System.Text;

static partial class Gb2312toUnicodeDictinary
{
    static Gb2312toUnicodeDictinary()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Encoding gbk = Encoding.GetEncoding(936, EncoderFallback.ReplacementFallback, new DecoderReplacementFallback("\uFFFD"));
        Dictionary<ushort, ushort> table = new Dictionary<ushort, ushort>();
        byte[] code = new byte[2];
        for (int nHigh = 0xA1; nHigh <= 0xF7; nHigh++)
        {
            for (int nLow = 0xA1; nLow <= 0xFE; nLow++)
            {
                code[0] = (byte)nHigh;
                code[1] = (byte)nLow;
                string szChar = gbk.GetString(code);
                // Codes GB2312 leaves free decode to nothing, to a replacement or to the private
                // use area.
                if (szChar.Length != 1 || szChar[0] == '\uFFFD' || (szChar[0] >= '\uE000' && szChar[0] <= '\uF8FF'))
                {
                    continue;
                }
                table[(ushort)(((nHigh << 8) | nLow) - 0x8080)] = szChar[0];
            }
        }
        gb2312toUnicode = table;
        Count = table.Count;
    }
}
