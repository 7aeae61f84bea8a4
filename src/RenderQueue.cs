/*
 * At start, adds each non-zero entry of the offset array to the current render queue of the
 * matching material, but only when the array and the material list have the same length.
 */
using UnityEngine;

[AddComponentMenu("DraleZo/RenderQueue")]
public class RenderQueue : MonoBehaviour
{
    public int[] m_nRenderQueue;
    void Start()
    {
        if (GetComponent<Renderer>() == null)
        {
            return;
        }
        if (GetComponent<Renderer>().materials == null || m_nRenderQueue == null)
        {
            return;
        }
        int iMatCount = GetComponent<Renderer>().materials.Length;
        int iQueueCount = m_nRenderQueue.Length;
        if (iMatCount != iQueueCount)
        {
            return;
        }
        for (int i = 0; i < iMatCount; ++i)
        {
            if (m_nRenderQueue[i] == 0)
            {
                continue;
            }
            // A material at queue 2000 with an offset of 5 ends at 2005.
            GetComponent<Renderer>().materials[i].renderQueue = GetComponent<Renderer>().materials[i].renderQueue + m_nRenderQueue[i];
        }
    }
}
