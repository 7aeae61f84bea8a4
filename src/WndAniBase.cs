/*
 * Base for table-driven interface animations. Subclasses override Load to read a table row's
 * settings and OnPlay to apply the animation at a given time. CheckFrame decides whether a time
 * falls inside the animation window. The static helpers read table cells, where a value written as
 * '@n' is taken from the nth entry of the caller's parameter array.
 */
using System;
using System.Globalization;
using UnityEngine;

// 动画编辑器库
public class WndAniBase
{
    public UnityEngine.GameObject go;
    public float fBeginTime;
    public float fEndTime;
    /// <summary>
    /// Set once the end frame has been played, so later times past the end do nothing until the
    /// time goes back before fEndTime.
    /// </summary>
    protected bool bPlayEnd;

    public enum XE_ANIMATION_TYPE
    {
        emANI_ANCHOR_MOVE = 0,
        emANI_MOVE = 1,
        emANI_ABSOLUTE_MOVE = 2,		// 直接输入位置的移动
        emANI_ALPHA = 3,
        emANI_SCALC = 4,
        emANI_ROTATION = 5,
        emANI_FILL = 6,
        emANI_COMMAND = 7,
    }

    /// <summary>
    /// Check That whether it is need to play.
    /// </summary>
    /// <param name="fTime"></param>
    /// <returns></returns>
    public virtual bool CheckFrame(ref float fTime)
    {
        // Example with fBeginTime 1 and fEndTime 2: time 0.5 returns false and 1.5 returns true.
        // Time 2.5 the first time is clamped to 2 and returns true, so the end value is applied
        // once, while 2.5 again returns false. Any time below 2 clears the flag and allows a
        // replay.
        if (fTime < fEndTime)
        {
            bPlayEnd = false;
        }
        if (fTime < fBeginTime || bPlayEnd)
        {
            return false;
        }
        if (fTime > fEndTime && bPlayEnd == false)
        {
            fTime = fEndTime;
            bPlayEnd = true;
        }
        return true;
    }

    public virtual bool OnPlay(float fTime)
    {
        return false;
    }

    public virtual bool Load(TabFile TbFile, int nLine, WndCom pWnd, object[] objParam)
    {
        return false;
    }

    public static string GetStringFromSetting(TabFile TbFile, int nLine, string szColumn, object[] objParam)
    {
        int nIndex = 0;// 参数序号
        string szValue = string.Empty;
        szValue = TbFile.GetCell(nLine, szColumn);
        // "@2" returns the second parameter as a string, or null if it is not a string. An index
        // outside 1 to the array length leaves the cell text unchanged.
        if (!string.IsNullOrEmpty(szValue)
            && szValue[0] == '@'
            && int.TryParse(szValue.Substring(1), out nIndex)
            && nIndex > 0
            && nIndex <= objParam.Length)
        {
            szValue = objParam[nIndex - 1] as string;
        }
        return szValue;
    }

    public static float GetFloatFromSetting(TabFile TbFile, int nLine, string szColumn, object[] objParam)
    {
        int nIndex = 0;
        float fValue = 0;
        string szValue = string.Empty;
        szValue = TbFile.GetCell(nLine, szColumn);

        // Returns 0 when the cell is empty or cannot be parsed, or when an '@' index is out of
        // range. '@n' parses the text form of the nth parameter.
        if (!string.IsNullOrEmpty(szValue) && szValue[0] == '@')
        {
            if (int.TryParse(szValue.Substring(1), out nIndex)
                && nIndex > 0
                && nIndex <= objParam.Length)
            {
                float.TryParse(objParam[nIndex - 1].ToString(), out fValue);
            }
        }
        else
        {
            float.TryParse(szValue, NumberStyles.Float, CultureInfo.InvariantCulture, out fValue);
        }
        return fValue;
    }

    /// <summary>
    /// 是否可以从字符串获取一个正常的Vector
    /// </summary>
    /// <param name="szPos"></param>
    /// <param name="Pos"></param>
    /// <returns></returns>
    public static bool GetVectorFormString(string szPos, out Vector3 Pos)
    {
        int nLength = szPos.Length;
        Pos = Vector3.zero;
        // Accepts '{x,y,z}', so '{1,2.5,0}' gives (1, 2.5, 0) and extra components are ignored.
        // Fewer than three components, missing braces or a number that cannot be parsed give
        // false, with Pos left at zero.
        if (nLength > 0
            && szPos[0] == '{'
            && szPos[nLength - 1] == '}')
        {
            szPos = szPos.Substring(1, nLength - 2);
            string[] strArray = szPos.Split(',');
            if (strArray.Length < 3)
            {
                return false;
            }

            float x, y, z;
            if (false == float.TryParse(strArray[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                || false == float.TryParse(strArray[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                || false == float.TryParse(strArray[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
            {
                return false;
            }

            Pos.x = x;
            Pos.y = y;
            Pos.z = z;
            return true;
        }
        return false;
    }
}
