/*
 * Shared helpers: the millisecond tick, the writable data root, text-file reading, device
 * queries, decompressing downloaded ".CP" files, MD5 checks, and float/vector comparisons.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using CoreInterface;

public static class ToolFunction
{
    /// <summary>Tolerance of ValueEqual and Vec3Equal.</summary>
    public const float EPSILON = 0.0001f;

    /// <summary>
    /// Milliseconds from a monotonic clock. Only differences are meaningful; the native core
    /// takes its logic time from it (GameWorld.GetTickCount).
    /// </summary>
    public static long GetTickCount()
    {
        return Environment.TickCount64;
    }

    /// <summary>
    /// The writable root of the game's files, without a trailing slash ("/Res/", "/voice/" ...
    /// are appended to it).
    /// </summary>
    public static string LibarayPath
    {
        get
        {
            return Application.persistentDataPath.TrimEnd('/', '\\');
        }
    }

    /// <summary>
    /// The whole file as text; a byte-order mark picks its own encoding, otherwise enc is used
    /// (Encoding.Default when null). A missing file gives an empty string.
    /// </summary>
    public static string ReadTxtFile(string szPath, Encoding enc = null)
    {
        if (!File.Exists(szPath))
        {
            return string.Empty;
        }
        return File.ReadAllText(szPath, enc ?? Encoding.Default);
    }

    public static string GetPhoneModel()
    {
        return SystemInfo.deviceModel;
    }

    /// <summary>
    /// 0: no network, 1: wifi/local network, 3: mobile data network.
    /// </summary>
    public static int GetNetWorkType()
    {
        switch (Application.internetReachability)
        {
            case NetworkReachability.ReachableViaLocalAreaNetwork:
                return 1;
            case NetworkReachability.ReachableViaCarrierDataNetwork:
                return 3;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Inflates a compressed (".CP") buffer into the file szDstPath through the native core.
    /// Throws when that fails, so writers that only catch exceptions notice it.
    /// </summary>
    public static void DeCompressToFile(byte[] byData, string szDstPath)
    {
        if (byData == null)
        {
            throw new ArgumentNullException("byData");
        }
        if (!CoreDll.DecommpressToFile(byData, szDstPath))
        {
            throw new IOException("DeCompressToFile fail: " + szDstPath);
        }
    }

    /// <summary>
    /// True when the file's MD5 equals szMd5 (hex digits, any case, surrounding blanks ignored).
    /// Throws when the file cannot be read.
    /// </summary>
    public static bool CheckFileMd5(string szMd5, string szFilePath)
    {
        byte[] hash;
        using (FileStream fs = new FileStream(szFilePath, FileMode.Open, FileAccess.Read))
        using (MD5 md5 = MD5.Create())
        {
            hash = md5.ComputeHash(fs);
        }
        string szFileMd5 = Convert.ToHexString(hash);
        return string.Equals(szFileMd5, (szMd5 ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
    }

    public static bool ValueEqual(float fA, float fB)
    {
        return Math.Abs(fA - fB) < EPSILON;
    }

    public static bool Vec3Equal(ref Vector3 vA, ref Vector3 vB)
    {
        return ValueEqual(vA.x, vB.x) && ValueEqual(vA.y, vB.y) && ValueEqual(vA.z, vB.z);
    }

    /// <summary>Squared distance between two points (compare it with a squared length).</summary>
    public static float GetDistSquare(ref Vector3 vA, ref Vector3 vB)
    {
        float fX = vA.x - vB.x;
        float fY = vA.y - vB.y;
        float fZ = vA.z - vB.z;
        return fX * fX + fY * fY + fZ * fZ;
    }

    /// <summary>
    /// Moves fCur toward fDst by at most fStep, without passing it.
    /// </summary>
    public static float MoveToValue(float fCur, float fDst, float fStep)
    {
        if (Math.Abs(fDst - fCur) <= fStep)
        {
            return fDst;
        }
        return fDst > fCur ? fCur + fStep : fCur - fStep;
    }
}
