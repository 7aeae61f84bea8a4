/*
 * An ini file: "[Section]" lines and "Key=Value" lines (blanks around both trimmed; lines starting
 * with ';', '#' or "//" are comments). Section and key names ignore case. Each load merges into
 * what is already held: a key loaded again takes the new value, the others stay.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class IniFile
{
    private Dictionary<string, Dictionary<string, string>> m_dicSection =
        new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Loads an ini file. With bResPath the path is relative to the resources (pack, then
    /// persistent data, then streaming assets, as ResourceLoader.LoadText looks); otherwise it is
    /// a full file path. False when the file is missing or empty.
    /// </summary>
    public bool Load(string szPath, bool bResPath)
    {
        string szText = bResPath ? ResourceLoader.LoadText(szPath) : ToolFunction.ReadTxtFile(szPath);
        return LoadFileFromText(szPath, szText);
    }

    /// <summary>Parses text already read (szName is only for the log). False when it is null or empty.</summary>
    public bool LoadFileFromText(string szName, string szText)
    {
        if (string.IsNullOrEmpty(szText))
        {
            return false;
        }

        Dictionary<string, string> section = GetSection(string.Empty, true);
        string[] lines = szText.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            string szLine = lines[i].Trim().TrimStart('\uFEFF');
            if (szLine.Length == 0 || szLine.StartsWith(";") || szLine.StartsWith("#") || szLine.StartsWith("//"))
            {
                continue;
            }
            if (szLine.StartsWith("[") && szLine.EndsWith("]"))
            {
                section = GetSection(szLine.Substring(1, szLine.Length - 2).Trim(), true);
                continue;
            }
            int nPos = szLine.IndexOf('=');
            if (nPos <= 0)
            {
                UnityEngine.Debug.LogWarning("IniFile " + szName + " line " + (i + 1) + " is not Key=Value: " + szLine);
                continue;
            }
            section[szLine.Substring(0, nPos).Trim()] = szLine.Substring(nPos + 1).Trim();
        }
        return true;
    }

    private Dictionary<string, string> GetSection(string szSection, bool bCreate)
    {
        Dictionary<string, string> section;
        if (!m_dicSection.TryGetValue(szSection ?? string.Empty, out section) && bCreate)
        {
            section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            m_dicSection[szSection ?? string.Empty] = section;
        }
        return section;
    }

    private bool TryGetValue(string szSection, string szKey, out string szValue)
    {
        szValue = null;
        Dictionary<string, string> section = GetSection(szSection, false);
        return section != null && szKey != null && section.TryGetValue(szKey, out szValue);
    }

    /// <summary>The value, or "" (and false) when the key is missing.</summary>
    public bool GetString(string szSection, string szKey, out string szValue)
    {
        if (TryGetValue(szSection, szKey, out szValue))
        {
            return true;
        }
        szValue = string.Empty;
        return false;
    }

    /// <summary>
    /// "true"/"false" (any case) or an integer (non-zero is true). Missing or anything else gives
    /// false, and the result is false.
    /// </summary>
    public bool GetBool(string szSection, string szKey, out bool bValue)
    {
        bValue = false;
        string szValue;
        if (!TryGetValue(szSection, szKey, out szValue))
        {
            return false;
        }
        if (bool.TryParse(szValue, out bValue))
        {
            return true;
        }
        int nValue;
        if (int.TryParse(szValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue))
        {
            bValue = nValue != 0;
            return true;
        }
        bValue = false;
        return false;
    }

    /// <summary>The value as an integer, or nDefault (and false) when missing or not an integer.</summary>
    public bool GetInteger(string szSection, string szKey, int nDefault, out int nValue)
    {
        string szValue;
        if (TryGetValue(szSection, szKey, out szValue) &&
            int.TryParse(szValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue))
        {
            return true;
        }
        nValue = nDefault;
        return false;
    }

    public bool GetInteger(string szSection, string szKey, out int nValue)
    {
        return GetInteger(szSection, szKey, 0, out nValue);
    }

    /// <summary>The value as a number, or fDefault (and false) when missing or not a number.</summary>
    public bool GetFloat(string szSection, string szKey, float fDefault, out float fValue)
    {
        string szValue;
        if (TryGetValue(szSection, szKey, out szValue) &&
            float.TryParse(szValue, NumberStyles.Float, CultureInfo.InvariantCulture, out fValue))
        {
            return true;
        }
        fValue = fDefault;
        return false;
    }

    public bool GetFloat(string szSection, string szKey, out float fValue)
    {
        return GetFloat(szSection, szKey, 0f, out fValue);
    }
}
