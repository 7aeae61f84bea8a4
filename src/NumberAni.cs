/*
 * A rolling multi-digit number: put on the parent of one digit widget per place, each with a
 * NumberAniBase (the rightmost digit is the ones place). SetNumberDirect shows a value at once;
 * SetNumber rolls every place like an odometer over AnimationTime seconds, the ones place passing
 * through every value in between. With bHideZero the leading zero places are hidden (the ones
 * place always shows). Lua reads AnimationTime to wait for the roll and nNumber for the value.
 */
using System.Collections.Generic;
using UnityEngine;

public class NumberAni : MonoBehaviour
{
    /// <summary>Length of a roll in seconds.</summary>
    public float AnimationTime = 1.0f;

    /// <summary>The value shown (or being rolled to).</summary>
    public int nNumber = 0;

    // Digit places, ones first; found once among the direct children, before any roll adds copies.
    private List<NumberAniBase> m_Digits;
    private bool m_bHideZero = false;
    // Time when a roll ends and the leading places it kept visible may hide.
    private float m_fRollEndTime = -1.0f;

    List<NumberAniBase> GetDigits()
    {
        if (m_Digits == null)
        {
            m_Digits = new List<NumberAniBase>();
            foreach (Transform child in transform)
            {
                NumberAniBase digit = child.GetComponent<NumberAniBase>();
                if (digit != null)
                    m_Digits.Add(digit);
            }
            m_Digits.Sort((a, b) => b.transform.localPosition.x.CompareTo(a.transform.localPosition.x));
        }
        return m_Digits;
    }

    void Update()
    {
        if (m_fRollEndTime >= 0 && Time.time >= m_fRollEndTime)
        {
            m_fRollEndTime = -1.0f;
            ShowPlaces(nNumber);
        }
    }

    public void SetNumberDirect(int nValue, bool bHideZero)
    {
        m_bHideZero = bHideZero;
        m_fRollEndTime = -1.0f;
        nNumber = nValue;
        ShowPlaces(nValue);
        List<NumberAniBase> digits = GetDigits();
        int nRest = System.Math.Abs(nValue);
        for (int i = 0; i < digits.Count; i++)
        {
            if (digits[i].gameObject.activeInHierarchy)
                digits[i].ResetState(false);
            digits[i].SetNumber(nRest % 10);
            nRest /= 10;
        }
    }

    public void SetNumber(int nValue, bool bHideZero)
    {
        m_bHideZero = bHideZero;
        int nOld = System.Math.Abs(nNumber);
        int nNew = System.Math.Abs(nValue);
        nNumber = nValue;
        // While rolling, every place either value needs stays visible.
        ShowPlaces(System.Math.Max(nOld, nNew));
        List<NumberAniBase> digits = GetDigits();
        bool bIsAdd = nNew > nOld;
        int nPlace = 1;
        for (int i = 0; i < digits.Count; i++)
        {
            // A place rolls once for each change of the number above it, e.g. 19 -> 23 rolls the
            // ones place 4 steps and the tens place 1 step.
            int nChange = System.Math.Abs(nNew / nPlace - nOld / nPlace);
            if (digits[i].gameObject.activeInHierarchy && AnimationTime > 0)
                digits[i].ChangeNumber(nChange, AnimationTime, bIsAdd);
            else
                digits[i].SetNumber(nNew / nPlace % 10);
            if (nPlace > int.MaxValue / 10)
                break;
            nPlace *= 10;
        }
        m_fRollEndTime = Time.time + AnimationTime;
    }

    // Shows the places nValue needs (all of them without bHideZero).
    void ShowPlaces(int nValue)
    {
        List<NumberAniBase> digits = GetDigits();
        int nRest = System.Math.Abs(nValue);
        for (int i = 0; i < digits.Count; i++)
        {
            bool bShow = !m_bHideZero || i == 0 || nRest > 0;
            if (digits[i].gameObject.activeSelf != bShow)
                digits[i].gameObject.SetActive(bShow);
            nRest /= 10;
        }
    }
}
