/*
 * A tab-separated table. Rows and columns count from 1; row 1 is the first line and serves as
 * the header: its cells name the columns for the lookups by column name (tables with a header
 * keep their data from row 2, header-less lists from row 1). Missing cells read as "".
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class TabFile
{
    private List<string[]> m_lstRows = new List<string[]>();
    private Dictionary<string, int> m_dicColumn = new Dictionary<string, int>();

    /// <summary>Number of rows, the header row included.</summary>
    public int nRowCount { get { return m_lstRows.Count; } }

    /// <summary>
    /// Loads the table at a path relative to the resources (pack, then persistent data, then
    /// streaming assets, as ResourceLoader.LoadText looks). False when it is missing or empty.
    /// </summary>
    public bool LoadFile(string szPath)
    {
        string szText = ResourceLoader.LoadText(szPath);
        return LoadFileFromText(szPath, szText);
    }

    /// <summary>
    /// Parses text already read; replaces what was loaded before. False when the text is null
    /// or empty (the table is then empty). Empty lines at the end are not rows.
    /// </summary>
    public bool LoadFileFromText(string szName, string szText)
    {
        m_lstRows.Clear();
        m_dicColumn.Clear();
        if (string.IsNullOrEmpty(szText))
        {
            return false;
        }
        if (szText[0] == '\uFEFF')
        {
            szText = szText.Substring(1);
        }

        string[] lines = szText.Split('\n');
        int nLast = lines.Length - 1;
        while (nLast >= 0 && lines[nLast].TrimEnd('\r').Length == 0)
        {
            nLast--;
        }
        for (int i = 0; i <= nLast; i++)
        {
            m_lstRows.Add(lines[i].TrimEnd('\r').Split('\t'));
        }
        if (m_lstRows.Count == 0)
        {
            return false;
        }

        string[] header = m_lstRows[0];
        for (int nCol = 0; nCol < header.Length; nCol++)
        {
            string szColName = header[nCol].Trim();
            if (szColName.Length > 0 && !m_dicColumn.ContainsKey(szColName))
            {
                m_dicColumn[szColName] = nCol + 1;
            }
        }
        return true;
    }

    /// <summary>The column number of a header name, or 0 when there is no such column.</summary>
    private int GetColumnIndex(string szColName)
    {
        int nCol;
        if (szColName == null || !m_dicColumn.TryGetValue(szColName, out nCol))
        {
            return 0;
        }
        return nCol;
    }

    public string GetCell(int nRow, int nCol)
    {
        if (nRow < 1 || nRow > m_lstRows.Count)
        {
            return string.Empty;
        }
        string[] row = m_lstRows[nRow - 1];
        if (nCol < 1 || nCol > row.Length)
        {
            return string.Empty;
        }
        return row[nCol - 1];
    }

    public string GetCell(int nRow, string szColName)
    {
        return GetCell(nRow, GetColumnIndex(szColName));
    }

    /// <summary>
    /// The cell as an integer. When it is missing or not an integer, nValue gets the default
    /// (0 when none is given) and the result is false.
    /// </summary>
    private static bool ParseInteger(string szCell, int nDefault, out int nValue)
    {
        if (int.TryParse(szCell.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue))
        {
            return true;
        }
        nValue = nDefault;
        return false;
    }

    public bool GetInteger(int nRow, int nCol, out int nValue)
    {
        return ParseInteger(GetCell(nRow, nCol), 0, out nValue);
    }

    public bool GetInteger(int nRow, string szColName, int nDefault, out int nValue)
    {
        return ParseInteger(GetCell(nRow, szColName), nDefault, out nValue);
    }

    public bool GetInteger(int nRow, string szColName, out int nValue)
    {
        return ParseInteger(GetCell(nRow, szColName), 0, out nValue);
    }

    /// <summary>
    /// The cell as a number. When it is missing or not a number, fValue gets the default (0 when
    /// none is given) and the result is false.
    /// </summary>
    private static bool ParseFloat(string szCell, float fDefault, out float fValue)
    {
        if (float.TryParse(szCell.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out fValue))
        {
            return true;
        }
        fValue = fDefault;
        return false;
    }

    public bool GetFloat(int nRow, string szColName, float fDefault, out float fValue)
    {
        return ParseFloat(GetCell(nRow, szColName), fDefault, out fValue);
    }

    public bool GetFloat(int nRow, string szColName, out float fValue)
    {
        return ParseFloat(GetCell(nRow, szColName), 0f, out fValue);
    }
}
