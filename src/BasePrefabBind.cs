// Base Prefab Settings
//
using System.Collections.Generic;
using System.IO;

using UnityEngine;

/// <summary>
/// Marks a UI node to be swapped for the base prefab at "UI/BasePrefabs/" plus PrefabName when
/// RebulidBasePrefab.ReBulid walks its hierarchy.
/// </summary>
public class BasePrefabBind : MonoBehaviour
{
    public string PrefabName;
    /// <summary>
    /// When true, ReBulid also calls WndCom.UpdateChildPanelDepth on the replacement with the depth
    /// copied from the old widget.
    /// </summary>
    public bool   bUpdateChildDepth = true;


    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}

[ExecuteInEditMode]
public class RebulidBasePrefab
{
    /// <summary>
    /// Recursively collects every .prefab below dir as a path from its "Resources\UI\" folder, with no
    /// extension and with forward slashes, for example "...\Resources\UI\Prefabs\Bag.prefab"
    /// becomes "UI/Prefabs/Bag". The returned ArrayList is always empty; the results go into
    /// prefabList.
    /// </summary>
    public static System.Collections.ArrayList GetAll(DirectoryInfo dir, List<string> prefabList)
    {
        System.Collections.ArrayList alFiles = new System.Collections.ArrayList();
        FileInfo[] fis = dir.GetFiles();

        foreach (FileInfo fi in fis)
        {
            if (fi.Extension == ".prefab")
            {
                string path = fi.FullName;
                // Keeps the part from "UI\" onward, dropping the Resources folder because
                // Resources.Load takes paths relative to it.
                path = path.Substring(path.IndexOf("\\Resources\\UI\\") + "\\Resources\\".Length);
                path = path.Substring(0, path.LastIndexOf("."));
                path = path.Replace("\\", "/");
                prefabList.Add(path);
            }
        }

        DirectoryInfo[] dis = dir.GetDirectories();
        foreach (DirectoryInfo di in dis)
        {
            GetAll(di, prefabList);
        }
        return alFiles;
    }

    public static List<string> GetFilePath()
    {
        List<string> prefabList = new List<string>();

        // The path is relative to the process's current directory, so prefabs are found only when
        // that directory is the project folder.
        DirectoryInfo dir = new DirectoryInfo(".\\Assets\\Resources\\UI\\Prefabs");
        GetAll(dir, prefabList);

        return prefabList;
    }

    /// <summary>
    /// Receives the rebuilt instance and the prefab asset it was made from; Run ignores the return
    /// value.
    /// </summary>
    public delegate GameObject fnReplacePrefab(GameObject go, UnityEngine.Object targetPrefab);
    public static void Run( fnReplacePrefab fnReplace )
    {
        List<string> prefabList = GetFilePath();

        Debug.Log("Start" + System.Environment.CurrentDirectory);
        foreach (string path in prefabList)
        {
            UnityEngine.Object obj = Resources.Load(path, typeof(GameObject));

            if (obj)
            {
                GameObject go = Object.Instantiate(obj) as GameObject;
                if (go)
                {
                    // Naming the instance after its path lets ReBulid's log messages show which
                    // prefab is being processed.
                    go.name = path;
                    bool bChange = false;
                    bool bSuccess = ReBulid(go.transform, ref bChange, go.name, true);

                    // The replacement callback runs only when the whole walk succeeded and at
                    // least one node was replaced; the temporary instance is destroyed either way.
                    if (bSuccess && bChange)
                    {
                        Debug.Log("Change prefab " + go.name);
                        fnReplace(go, obj);
                    }

                    UnityEngine.Object.DestroyImmediate(go);
                }
            }
            else
            {
                Debug.LogError(path + " Load Fail!!");
            }
        }
        Debug.Log("END");
    }

    /// <summary>
    /// bChange is shared by every level of the recursion and becomes true once any node is
    /// replaced; szWndPath only feeds log messages.
    /// </summary>
    public static bool ReBulid( Transform tf, ref bool bChange, string szWndPath, bool bDestroyOld = true )
    {
        GameObject go = tf.gameObject;

        // Children are copied into a list first because replacing a child destroys it and adds a
        // new object under the same parent, which would disturb iteration over the live transform.
        List<Transform> children = new List<Transform>();
        foreach (Transform child in tf)
        {
            children.Add(child);
        }

        foreach (Transform child in children)
        {
            // Children are rebuilt before their parent; the first missing base prefab stops the
            // whole walk and returns false up to Run.
            if (!ReBulid(child, ref bChange, szWndPath + "/" + go.name))
                return false;
        }

        BasePrefabBind bind = go.GetComponent<BasePrefabBind>();
        if (bind != null)
        {
            string path = "UI/BasePrefabs/" + bind.PrefabName;
            UnityEngine.Object obj = Resources.Load(path);
            if (!obj)
            {
                Debug.Log("Rebuild GameObject Failed:" + szWndPath + "/" + go.name + " BasePrefabs is unexist!!! " + path);
                return false;
            }

            GameObject goBind = Object.Instantiate(obj) as GameObject;
            Debug.Log("Rebuild GameObject :" + szWndPath + "/" + go.name);
            // The new object takes over the old node's parent, local position, scale, rotation and
            // name, so it sits where the old node was.
            goBind.transform.parent = go.transform.parent;
            goBind.transform.localPosition = go.transform.localPosition;
            goBind.transform.localScale = go.transform.localScale;
            goBind.transform.localRotation = go.transform.localRotation;
            goBind.name = go.name;
            UIWidget oldWidget = go.GetComponent<UIWidget>(), newWidget = goBind.GetComponent<UIWidget>();

            // Depth is copied only when both the old and the new object have a UIWidget.
            if (newWidget != null && oldWidget != null)
            {
                newWidget.depth = oldWidget.depth;
                if (bind.bUpdateChildDepth)
                {
                    WndCom.UpdateChildPanelDepth(newWidget.transform, newWidget.depth);
                }
            }
            if (bDestroyOld)
                Object.DestroyImmediate(go);
            bChange = true;

        }

        return true;

    }

}
