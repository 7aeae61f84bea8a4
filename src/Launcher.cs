/*
 * Fades the splash texture in over StartTime, holds it for ShowTime, and fades it out over
 * EndTime. It then activates MainObj and destroys itself. All durations are counted in Update
 * calls, not seconds.
 */
using UnityEngine;
using ProtoBuf;
using ProtoBuf.Meta;

public class Launcher : MonoBehaviour
{
    public GameObject MainObj;
    public float StartTime;
    public float ShowTime;
    public float EndTime;
    public UITexture mTexture;
    private float fBeginTime;
    private float fEndTime;
    private int nCurFrame;

    // Use this for initialization
    void Start()
    {
        fBeginTime = 0;
        fEndTime = fBeginTime + StartTime + ShowTime + EndTime;
    }

    // Update is called once per frame
    void Update()
    {
        float fAlpha = 0;
        // For example, with 30, 60 and 30: alpha is frame/30 for frames 0 to 29, 1 for frames 30
        // to 89, and fades out over frames 90 to 119. Frame 120 gives 0, and at frame 121 control
        // hands over.
        float fFrame = nCurFrame;
        if (fEndTime < fFrame)
        {
            MainObj.SetActive(true);
            GameObject.Destroy(gameObject);
        }
        else if (fFrame < fBeginTime + StartTime)
        {
            fAlpha = (fFrame - fBeginTime) / StartTime;
        }
        else if (fFrame < fBeginTime + StartTime + ShowTime)
        {
            fAlpha = 1;
        }
        else if (fFrame < fBeginTime + StartTime + ShowTime + EndTime)
        {
            fAlpha = (1 - (fFrame - (fBeginTime + StartTime + ShowTime)) / EndTime);
        }

        nCurFrame++;
        mTexture.alpha = fAlpha;
    }
}
