/*
 * Animates a dropped item, then hands off to a follow object. In normal mode the object starts 0.4
 * above its spawn point, rises to 1.0 above it in 0.07 s, falls back to the spawn point in 0.1 s,
 * and rests for m_fLeaveTime while OnGUI draws szTitle above it. It then asks
 * ItemObjMgr.CreateFllowObj for an object at its spot and destroys itself. With m_bIsFllow set, it
 * instead moves toward CameraMgr.s_TargetObj with growing speed and is destroyed once close or
 * when the target is gone. Both paths write m_CurPosition, which Update copies to the transform.
 */
using UnityEngine;

public class ItemObjBehaviour :MonoBehaviour
{
    private float m_fStartHeight = 0.4f;
    private float m_fHeight = 1f;
    private float m_fUpTime = 0.07f;
    private float m_fDropTime = 0.1f;
    public float m_fLeaveTime = 2f;
    private float m_fCurTotalTime;
    private AniState m_eState;
    private Vector3 m_Position = Vector3.zero;
    private Vector3 m_CurPosition = Vector3.zero;
    public Color color;

    private float m_fAfterSpeed = 3;
    private float m_fAcceleration = 5;
    private float m_fFloatHeight = 1;

    public bool m_bIsFllow;
    private bool m_bDelete;

    private Vector2 m_TitlePos = Vector2.zero;
    public string szTitle = string.Empty;
    /// <summary>
    /// Shared by every item and loaded once. Until the asynchronous load finishes, each new item's
    /// Awake starts another load request, and OnGUI draws nothing.
    /// </summary>
    private static Font m_Font;
    
    enum AniState
    {
        em_none,
        em_up,
        em_drop,
        em_static
    }

    void Awake()
    {
        m_eState = AniState.em_none;
        m_fCurTotalTime = 0;
        // Stores the ground point in m_Position while raising the transform by m_fStartHeight, the
        // height the up phase starts from, so the first frame does not jump.
        m_Position = gameObject.transform.position;
        m_CurPosition = m_Position;
        gameObject.transform.position = new Vector3(m_Position.x, m_Position.y + m_fStartHeight, m_Position.z);        
        if (m_Font == null)
        {
            ResourceLoader.OnFinishEventHandler onFinish = new ResourceLoader.OnFinishEventHandler(LoadFinishFont);
            ResourceLoader.LoadResourceAsync("UI/Fonts/lthj.TTF", onFinish, 1);
        }
    }

    private static void LoadFinishFont(System.Object obj, System.Object param)
    {
        // A result that is not a Font leaves m_Font null, so the next Awake tries the load again.
        m_Font = obj as Font;
    }

    void Update()
    {
        if (m_bIsFllow)
        {
            FollowObjUpdate();
        }
        else
        {
            NormalObjUpdate();
        }

        // If any component is NaN, the write is skipped and the last valid position is kept.
        if (!(float.IsNaN(m_CurPosition.x) || float.IsNaN(m_CurPosition.y) || float.IsNaN(m_CurPosition.z)))
        {
            gameObject.transform.position = m_CurPosition;
        }
    }

    private void NormalObjUpdate()
    {
        m_fCurTotalTime += Time.deltaTime;
        // The em_none case only resets the timer, and control falls into the up branch in the same
        // frame. Each later phase works the same way, so an ending phase starts the next at time 0
        // without waiting a frame.
        if (m_eState == AniState.em_none)
        {
            m_eState = AniState.em_up;
            m_fCurTotalTime = 0;
        }

        if (m_eState == AniState.em_up)
        {
            if (m_fCurTotalTime < m_fUpTime && m_fUpTime > 0)
            {
                // Rises linearly from 0.4 to 1.0 above the ground. With the defaults, at 0.035 s
                // the offset is 0.4 + 0.6 * 0.5 = 0.7. The m_fUpTime > 0 test sends a zero
                // duration straight to the drop phase instead of dividing by zero.
                m_CurPosition.y = m_Position.y + m_fStartHeight + (m_fHeight - m_fStartHeight) * m_fCurTotalTime / m_fUpTime;
            }
            else
            {
                m_eState = AniState.em_drop;
                m_fCurTotalTime = 0;
            }
        }

        if (m_eState == AniState.em_drop)
        {
            if (m_fCurTotalTime < m_fDropTime && m_fDropTime > 0)
            {
                // Falls linearly from m_fHeight to the ground: at 0.05 s of 0.1 s, the offset is 1
                // * (0.1 - 0.05) / 0.1 = 0.5.
                m_CurPosition.y = m_Position.y + m_fHeight * (m_fDropTime - m_fCurTotalTime) / m_fDropTime;
            }
            else
            {
                m_eState = AniState.em_static;
                m_fCurTotalTime = 0;
                // Snaps both the stored and the actual position to the ground point, so any
                // overshoot from the last frame is removed.
                m_CurPosition = m_Position;
                gameObject.transform.position = m_Position;
            }
        }

        if (m_eState == AniState.em_static)
        {
            if (m_fCurTotalTime < m_fLeaveTime)
            {
                // Anchors the title 0.8 above the ground point. WorldToScreenPoint measures y from
                // the bottom of the screen and GUI measures it from the top, which is why y is
                // flipped on the next line.
                m_TitlePos = CameraMgr.s_CurSceneCamera.WorldToScreenPoint(new Vector3(m_Position.x, m_Position.y + 0.8f, m_Position.z));
                m_TitlePos.y = Screen.height - m_TitlePos.y;
            }
            else
            {
                // The follow object is requested before this one is destroyed, using the resting x
                // and z.
                ItemObjMgr.CreateFllowObj(gameObject.transform.position.x, gameObject.transform.position.z, -1);
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
        }
    }

    private void FollowObjUpdate()
    {
        if (!m_bDelete && CameraMgr.s_TargetObj != null)
        {

            Vector3 TargetPos = CameraMgr.s_TargetObj.transform.position;
            Vector3 CurPos = gameObject.transform.position;
            float fDeltaX = TargetPos.x - CurPos.x;
            // Aims m_fFloatHeight above the target. Within 0.5 the item is removed on the next
            // frame.
            float fDeltaY = TargetPos.y - CurPos.y + m_fFloatHeight;
            float fDeltaZ = TargetPos.z - CurPos.z;
            float fDistance = Mathf.Sqrt(fDeltaX * fDeltaX + fDeltaY * fDeltaY + fDeltaZ * fDeltaZ);
            if (fDistance < 0.5)
            {
                // This frame keeps the previous m_CurPosition, so Update leaves the object where
                // it was.
                m_bDelete = true;
            }
            else
            {
                // Moves along the unit direction at m_fAfterSpeed, which grows by 5 per second.
                // fDistance is at least 0.5 here, so the division is never by zero.
                m_CurPosition.x = CurPos.x + fDeltaX * Time.deltaTime * m_fAfterSpeed / fDistance;
                m_CurPosition.y = CurPos.y + fDeltaY * Time.deltaTime * m_fAfterSpeed / fDistance;
                m_CurPosition.z = CurPos.z + fDeltaZ * Time.deltaTime * m_fAfterSpeed / fDistance;

                m_fAfterSpeed = m_fAfterSpeed + Time.deltaTime * m_fAcceleration;
            }
        }
        else
        {
            // Reached when deletion was flagged or when the target is null or destroyed, because
            // Unity's == null is true for destroyed objects.
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    }

    void OnGUI()
    {        
        // Only normal-mode items with the font loaded draw a label. The label is centred
        // horizontally on m_TitlePos with its bottom edge there, sized by the shared skin's label.
        // Assigning GUI.skin.font also changes the font for later GUI calls that use that skin.
        if (!m_bIsFllow && m_Font != null)
        {
            GUIStyle style = new GUIStyle();
            style.fontSize = 14;
            style.normal.textColor = color;
            GUI.skin.font = m_Font;
            Vector2 size = GUI.skin.label.CalcSize(new GUIContent(szTitle));
            GUI.Label(new Rect(m_TitlePos.x - size.x / 2, m_TitlePos.y - size.y, size.x, size.y), szTitle, style);
        }
    }
}
