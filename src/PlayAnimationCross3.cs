/*
 * At start, queues up to four animation clips, each repeated its loop count of times at its own
 * playback speed, with no fade time between them.
 */
using UnityEngine;

public class PlayAnimationCross3 : MonoBehaviour
{
    public string clipname1 = string.Empty;
    public int loop1 = 1;
    public float mspeed1 = 1;
    public string clipname2 = string.Empty;
    public int loop2 = 1;
    public float mspeed2 = 1;
    public string clipname3 = string.Empty;
    public int loop3 = 1;
    public float mspeed3 = 1;
    public string clipname4 = string.Empty;
    public int loop4 = 1;
    public float mspeed4 = 1;
    void Start()
    {
        // A loop count of zero or less queues none of that clip, and a clip the animation lacks
        // is skipped.
        if (GetComponent<Animation>()[clipname1] != null)
        {
            for (int i = 0; i < loop1; i++)
            {
                // Only the first clip waits for the other clips to complete; the later clips use
                // the default queue mode.
                GetComponent<Animation>().CrossFadeQueued(clipname1, 0, QueueMode.CompleteOthers).speed = mspeed1;
            }
        }

        if (GetComponent<Animation>()[clipname2] != null)
        {
            for (int i = 0; i < loop2; i++)
            {
                GetComponent<Animation>().CrossFadeQueued(clipname2, 0).speed = mspeed2;
            }
        }
        if (GetComponent<Animation>()[clipname3] != null)
        {
            for (int i = 0; i < loop3; i++)
            {
                GetComponent<Animation>().CrossFadeQueued(clipname3, 0).speed = mspeed3;
            }
        }
        if (GetComponent<Animation>()[clipname4] != null)
        {
            for (int i = 0; i < loop4; i++)
            {
                GetComponent<Animation>().CrossFadeQueued(clipname4, 0).speed = mspeed4;
            }
        }
    }
}
