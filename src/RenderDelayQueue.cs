/*
 * Sets each material's render queue to the base queue for its shader's Queue tag, plus an optional
 * offset for that material, six frames after the component starts. Start loads the shared queue
 * table if it is missing and zeroes every material's queue. Update counts frames and applies the
 * values once, when the count reaches the delay. The offset array must have one entry per
 * material, or nothing changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("DraleZo/RenderDelayQueue")]
public class RenderDelayQueue : MonoBehaviour
{
    public int[] m_nRenderQueue;
    int m_nFrame;
    int m_nDelayFrame = 6;   //过6帧再刷新材质顺序，这样做的原因是：创建GameObject在work线程，然后还需要在主线程AddMaterialComponent,有几帧的延迟，等AddMaterial之后再进行操作

    //过几帧之后再设置以及特殊，透明渲染队列的刷新
    //有时会除非异常 渲染队列不稳定，最后改用设置材质的方法来改变
    void Start()
    {
        if (RepresentSetting.m_RenderQueueValue == null)
        {
            RepresentSetting.LoadRenderQueue();
        }
        m_nFrame = 0;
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
        int i = 0;
        for (i = 0; i < iMatCount; ++i)
        {
            GetComponent<Renderer>().materials[i].renderQueue = 0;
        }
    }

    private void Update()
    {
        //过几帧之后再设置以及特殊，透明渲染队列的刷新
        m_nFrame++;
        // The equality test fires only once; later frames keep counting but never apply the values
        // again.
        if (m_nFrame == m_nDelayFrame)
        {
            UpdateRenderQueue();
        }
    }

    private void UpdateRenderQueue()
    {
        if (GetComponent<Renderer>() == null || GetComponent<Renderer>().materials == null || m_nRenderQueue == null)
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
            string szQueueTag = GetComponent<Renderer>().materials[i].GetTag("Queue", true, "Geometry");
            int nBaseQueue = RepresentSetting.GetRenderQueueTag(szQueueTag);
            // With a base of 3000 and an offset of 2 the queue becomes 3002; an offset of 0 uses
            // the base alone.
            if (m_nRenderQueue[i] != 0 && nBaseQueue > 0)
            {
                GetComponent<Renderer>().materials[i].renderQueue = nBaseQueue + m_nRenderQueue[i];
            }
            else if (m_nRenderQueue[i] == 0 && nBaseQueue > 0)
            {
                GetComponent<Renderer>().materials[i].renderQueue = nBaseQueue;
            }
        }
    }
}
