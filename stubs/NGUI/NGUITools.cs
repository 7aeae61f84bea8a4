// Stand-in for the NGUI UI library's NGUITools: activation, child creation and parent lookups.
using UnityEngine;

public static class NGUITools
{
    /// <summary>Activates or deactivates the object (its children follow as part of its hierarchy).</summary>
    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    public static bool GetActive(GameObject go)
    {
        return go != null && go.activeInHierarchy;
    }

    public static bool GetActive(Behaviour mb)
    {
        return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
    }

    /// <summary>A new empty object under parent, at its origin, on the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent)
    {
        GameObject go = new GameObject();
        if (parent != null)
        {
            PlaceUnder(go, parent);
        }
        return go;
    }

    /// <summary>A copy of prefab under parent, at its origin, on the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = (GameObject)Object.Instantiate(prefab);
        if (go != null && parent != null)
        {
            PlaceUnder(go, parent);
        }
        return go;
    }

    // At the parent's origin, unrotated, unscaled, on the parent's layer.
    static void PlaceUnder(GameObject go, GameObject parent)
    {
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
    }

    /// <summary>A new child object named after T, carrying a new T.</summary>
    public static T AddChild<T>(GameObject parent) where T : Component
    {
        GameObject go = AddChild(parent);
        go.name = typeof(T).Name;
        return go.AddComponent<T>();
    }

    /// <summary>The first T on go or on one of its parents.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        return go != null ? FindInParents<T>(go.transform) : null;
    }

    public static T FindInParents<T>(Transform trans) where T : Component
    {
        for (Transform t = trans; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    /// <summary>The camera that draws the layer: a UI camera's first, else any enabled camera.</summary>
    public static Camera FindCameraForLayer(int layer)
    {
        UICamera uc = UICamera.FindCameraForLayer(layer);
        if (uc != null) return uc.cachedCamera;
        foreach (Camera cam in Camera.allCameras)
            if (cam != null && (cam.cullingMask & (1 << layer)) != 0) return cam;
        return null;
    }
}
