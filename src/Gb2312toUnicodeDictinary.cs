/*
 * Holds shared static state: a count and a 16-bit code lookup table.
 */
using System;
using System.Collections.Generic;

static partial class Gb2312toUnicodeDictinary  {

    /// <summary>
    /// Static readonly, so only static initialization can assign it.
    /// </summary>
    public static readonly int Count;

    /// <summary>
    /// Public and not readonly, so any caller can replace the table.
    /// </summary>
    public static Dictionary<UInt16, UInt16> gb2312toUnicode;

}
