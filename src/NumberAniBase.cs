/*
 * Rolls one digit like an odometer. ChangeNumber sets the final digit on this widget, adds up to
 * three clones as children and tweens the whole strip one cell per step toward its resting
 * position. Update tracks distance travelled and calls UpdatePos at each cell boundary. UpdatePos
 * moves whichever clone has scrolled past to the next needed slot and relabels it. When the roll
 * ends, ResetState restores the position and destroys the clones.
 */
using System.Collections.Generic;
using UnityEngine;

public class NumberAniBase : MonoBehaviour
{
    public bool IsVeitical = true;

    private float m_fCurPos
    {
        get { return IsVeitical ? transform.position.y : transform.position.x; }
    }

    private int m_nCurNum = 0;

    private List<GameObject> m_lstObj = new List<GameObject>();

    private TweenPosition m_tweener;

    private UILabel m_label;
    private UISprite m_sprite;

    private Vector3 m_PosCache;

    /// <summary>
    /// Pixel size of one digit cell along the rolling axis, taken from the widget; stays 1 if there
    /// is no label or sprite.
    /// </summary>
    private int m_nLength = 1;

    private float m_fLastTime = 0.0f;

    private float m_fCostTime = 0.0f;

    private float m_fSpeed = 0.0f;

    private int m_nChange;

    private int m_nSign;

    public float MaxSpeed = 1.8f;

	void Awake ()
    {
        m_tweener = gameObject.GetComponent<TweenPosition>();
        if (m_tweener == null)
        {
            m_tweener = gameObject.AddComponent<TweenPosition>();
            m_tweener.enabled = false;
        }

        m_label = gameObject.GetComponent<UILabel>();
        m_sprite = gameObject.GetComponent<UISprite>();

        m_PosCache = transform.localPosition;

        if (m_label && IsVeitical)
        {
            m_nLength = m_label.height;
        }
        else if (m_label)
        {
            m_nLength = m_label.width;
        }
        else if (m_sprite && IsVeitical)
        {
            m_nLength = m_sprite.height;
        }
        else if (m_sprite)
        {
            m_nLength = m_sprite.width;
        }

        SetNumber(0);
    }

    // Use this for initialization
    void Start () {

    }
	
	// Update is called once per frame
	void Update () {

        if (m_fSpeed > 0)
        {
            float fLastPos = m_fCostTime * m_fSpeed;
            // The cast applies to fLastPos before the integer division, so this counts whole cells
            // already passed.
            int nLastGrid = (int)fLastPos / m_nLength;

            float fDeltaPos = Time.deltaTime * m_fSpeed;
            int nCurGrid = (int)(fDeltaPos + fLastPos) / m_nLength;

            if (nCurGrid != nLastGrid)
            {
                UpdatePos();
            }

            m_fCostTime += Time.deltaTime;

            // Finishing zeroes m_fSpeed, which stops this block on later frames.
            if (nCurGrid >= m_nChange)
            {
                ResetState(false);
            }
        }
    }

    /// <summary>
    /// With true, the clones are kept so the next roll can reuse them.
    /// </summary>
    public void ResetState(bool bNotDestroyObj = false)
    {
        transform.localPosition = m_PosCache;
        m_tweener.enabled = false;
        if (!bNotDestroyObj)
        {
            for (int i = 0; i < m_lstObj.Count; i++)
            {
                Destroy(m_lstObj[i]);
            }
            m_lstObj.Clear();
        }
        m_fSpeed = 0.0f;
        m_fCostTime = 0.0f;
    }

    public void SetNumber(int nNumber)
    {
        // Only the last digit is kept, and negatives are wrapped: -7 % 10 is -7, which becomes 3.
        m_nCurNum = nNumber % 10;
        if (m_nCurNum < 0)
        {
            m_nCurNum = m_nCurNum +10;
        }
        if (m_label)
        {
            m_label.text = m_nCurNum.ToString();
        }
        else if (m_sprite)
        {
            m_sprite.spriteName = m_nCurNum.ToString();
        }
    }

    public void ChangeNumber(int nChange, float fTime, bool bIsAdd)
    {
        if (nChange == 0)
        {
            return;
        }

        ResetState(true);

        m_nSign = bIsAdd ? 1 : -1;

        // The roll is capped at a multiple of ten cells, at least ten, so it still lands on the
        // correct digit. Example: MaxSpeed 1.8 and fTime 1 give a cap of 10. A change of 23 adds 3
        // to the current digit now and rolls 10 cells.
        if (nChange > Mathf.Max(1, (int)(MaxSpeed * fTime)) * 10)
        {
            m_nCurNum += (nChange % 10 * m_nSign);
            nChange = Mathf.Max(1, (int)(MaxSpeed * fTime)) * 10;
        }
        m_nChange = nChange;
        // The speed is in pixels per second, so the distance covered equals nChange cells in
        // fTime.
        m_fSpeed = (nChange * m_nLength / fTime);
        for (int i = 0; i < 3; i++)
        {

            GameObject goSource = gameObject;
            if (i > 0)
            {
                // Later clones are copied from the first clone, not from this object.
                goSource = m_lstObj[0];
            }
            if (m_lstObj.Count > i)
            {
                continue;
            }
            GameObject goClone = GameObject.Instantiate(goSource) as GameObject;
            goClone.transform.SetParent(transform);
            goClone.transform.localPosition = Vector3.zero;
            goClone.transform.localScale = transform.localScale;
            goClone.transform.localRotation = transform.localRotation;
            m_lstObj.Add(goClone);
        }

        Vector3 vFrom = transform.localPosition;

        if (IsVeitical)
        {
            // The tween runs from nChange cells back to the cached resting position. Example: a
            // 40-pixel cell, 10 cells and adding give a start 400 below.
            vFrom.y -= (nChange * m_nLength * m_nSign);
        }
        else
        {
            vFrom.x -= (nChange * m_nLength * m_nSign);
        }

        m_tweener.from = vFrom;
        m_tweener.to = transform.localPosition;
        m_tweener.duration = fTime;
        m_tweener.style = UITweener.Style.Once;
        m_tweener.ResetToBeginning();
        m_tweener.enabled = true;
        SetNumber(nChange * m_nSign + m_nCurNum);

        UpdatePos();
    }

    public void UpdatePos()
    {
        // Each clone i covers slots m_nChange - i, then that minus 3, and so on. nLap counts how
        // many clones have already moved on in the current cycle. Example: m_nChange 10 and one
        // cell passed put the clones at slots 7, 9 and 8.
        int nPos = (int)Mathf.Floor(m_fSpeed * m_fCostTime);
        int nGridNum = nPos / m_nLength;

        int nSelfGridNum = nGridNum / 3;
        int nLap = nGridNum % 3;

        for (int i = 0; i < 3; ++i)
        {
            if (m_lstObj.Count <= i)
            {
                continue;
            }
            Vector3 vPos = m_lstObj[i].transform.localPosition;  
            int nIndex = m_nChange - (nSelfGridNum + (nLap > i ? 1 : 0)) * 3 - i;
            // Slot 0 is this object itself, which already shows the final digit.
            if (nIndex <= 0)
            {
                m_lstObj[i].SetActive(false);
            }
            else
            {
                m_lstObj[i].SetActive(true);
                if (IsVeitical)
                {
                    vPos.y = nIndex * m_nLength * m_nSign;
                }
                else
                {
                    vPos.x = nIndex * m_nLength * m_nSign;
                }
                m_lstObj[i].transform.localPosition = vPos;
                // The digit at a slot is the final digit stepped back nIndex times. Example: final
                // 3, adding, slot 9 shows 4.
                int nShowNum = (m_nCurNum - (nIndex % 10 * m_nSign)) % 10;
                if (nShowNum < 0)
                {
                    nShowNum = nShowNum + 10;
                }

                if (m_label)
                {
                    UILabel label = m_lstObj[i].GetComponent<UILabel>();
                    label.text = nShowNum.ToString();
                }
                else if (m_sprite)
                {
                    UISprite sprite = m_lstObj[i].GetComponent<UISprite>();
                    sprite.spriteName = nShowNum.ToString();
                }
            }
        }
    }
}
