/*
 * Sets every renderer and trail material under this object to a render queue taken from the parent
 * widget's draw call, so effects sort against their panel; Update rechecks each frame and rewrites
 * the hierarchy on change.
 */
using UnityEngine;

public class EffectRenderQueue : MonoBehaviour {

    public UIWidget ParentWidget;
    public int nRenderQueue;
    public int nAddQueue;

	// Use this for initialization
	void Start () {
    }

    static void UpdateRQ(Transform transform, int nRQ)
    {
        // Trails are updated only when this object's renderer has a shared material, but children
        // are always visited.
        if (transform.GetComponent<Renderer>() != null && transform.GetComponent<Renderer>().sharedMaterial != null)
        {
            for (int i = 0; i < transform.GetComponent<Renderer>().materials.Length; ++i)
                transform.GetComponent<Renderer>().materials[i].renderQueue = nRQ;

            TrailRenderer tr = transform.GetComponent<TrailRenderer>();
            if (tr && tr.materials != null)
            {
                for (int i = 0; i < tr.materials.Length; ++i)
                    tr.materials[i].renderQueue = nRQ;
            }
        }
        foreach (Transform trans in transform)
        {
            UpdateRQ(trans, nRQ);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (ParentWidget != null && ParentWidget.drawCall!=null && nRenderQueue != ParentWidget.drawCall.renderQueue + nAddQueue)
        {
            // For example, a draw call queue of 3000 with nAddQueue 2 gives 3002.
            nRenderQueue = ParentWidget.drawCall.renderQueue + nAddQueue;
            UpdateRQ(transform, nRenderQueue);
        }
    }
}
