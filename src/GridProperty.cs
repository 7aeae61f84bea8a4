/*
 * Stores one flag byte per grid cell plus trap names, dynamic-obstacle names and per-class spawn
 * points, all allocated by Init before any write.
 */
using UnityEngine;
using System.Collections.Generic;

 /// <summary>
 /// As a struct, copies share the same array and lists, since those fields are references.
 /// </summary>
 public struct GridProperty
 {
    public byte[] m_propertyArray;

    public List<string> m_trapNameList;
    public List<string> m_DynamicObsNameList;

    public List<NpcPointClass> m_NpcClassPointList;

    public struct NpcPointClass
    {
        public string szClassName;
        public List<SceneProperty.Point> points;

        public NpcPointClass(string szName)
        {
            szClassName = szName;
            points = new List<SceneProperty.Point>();
        }
    }

    public const int MAX_TRIP_NAME_COUNT = 99;

    public void Init(int nCount)
    {
        m_propertyArray = new byte[nCount];

        m_trapNameList = new List<string>();
        // The placeholder occupies index 0, so the first real name lands at index 1.
        m_trapNameList.Add("null");

        m_DynamicObsNameList = new List<string>();
        m_DynamicObsNameList.Add("null");

        m_NpcClassPointList = new List<NpcPointClass>();
    }

    public void SetGridData(int nPos, byte data)
    {
        // Out-of-range positions are silently ignored; calling before Init throws, because the
        // array is still null.
        if (nPos >= m_propertyArray.Length || nPos < 0)
        {
            return;
        }
        m_propertyArray[nPos] = data;
    }
}
