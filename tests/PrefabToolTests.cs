// Editor prefab tools, run as the editor runs them: from the project root, over the prefab files
// under .\Assets\Resources\UI\Prefabs (a Windows path: here one folder of that literal name, as is
// the nested MainUI\Login below it).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Each test runs with the working directory set to the temp folder, where the constructor lays out
/// the prefab files that the tools scan; the GameObjects behind them are registered with
/// Host.PutResource under the matching UI/Prefabs path.
/// </summary>
public class PrefabToolTests : EngineTest
{
    /// <summary>
    /// Set by the field initializer, which runs before the constructor body changes the directory,
    /// so Dispose can put back the directory the process had before; the current directory is
    /// process-wide and would otherwise leak into later tests.
    /// </summary>
    readonly string m_szOldDir = Environment.CurrentDirectory;

    public PrefabToolTests()
    {
        string szPrefabs = Path.Combine(m_szTempDir, ".\\Assets\\Resources\\UI\\Prefabs");
        Directory.CreateDirectory(Path.Combine(szPrefabs, "MainUI\\Login"));
        // The files are left empty; the tests supply the objects themselves. The .meta file beside
        // Bag.prefab gets no entry in any of the expected save lists.
        File.WriteAllText(Path.Combine(szPrefabs, "Bag.prefab"), "");
        File.WriteAllText(Path.Combine(szPrefabs, "Bag.prefab.meta"), "");
        File.WriteAllText(Path.Combine(szPrefabs, "MainUI\\Login", "Role.prefab"), "");
        // Changed only after all files exist, so the paths above resolve against the temp folder.
        Environment.CurrentDirectory = m_szTempDir;
    }

    public override void Dispose()
    {
        // Restored before base.Dispose runs.
        Environment.CurrentDirectory = m_szOldDir;
        base.Dispose();
    }

    static GameObject Child(GameObject parent, string szName)
    {
        GameObject go = new GameObject(szName);
        go.transform.parent = parent.transform;
        return go;
    }

    static UISprite Sprite(GameObject parent, string szName, UIAtlas atlas, string szSprite)
    {
        UISprite sp = Child(parent, szName).AddComponent<UISprite>();
        sp.atlas = atlas;
        sp.spriteName = szSprite;
        return sp;
    }

    [Fact]
    public void BasePrefabBind_RebuildsBoundPartsFromBasePrefab_KeepsPlaceNameAndDepth()
    {
        // The base prefab: a root sprite at depth 1 with a "Text" label at depth 2.
        GameObject button = new GameObject("Button");
        button.AddComponent<UISprite>().depth = 1;
        Child(button, "Text").AddComponent<UILabel>().depth = 2;
        Host.PutResource("UI/BasePrefabs/Button", button);

        GameObject bag = new GameObject("Bag");
        // The bound part keeps its own place (10, 20) and depth 5 in the rebuilt copy.
        GameObject btn = Child(bag, "BtnOk");
        btn.transform.localPosition = new Vector3(10, 20, 0);
        btn.AddComponent<UIWidget>().depth = 5;
        btn.AddComponent<BasePrefabBind>().PrefabName = "Button";
        Host.PutResource("UI/Prefabs/Bag", bag);
        Host.PutResource("UI/Prefabs/MainUI/Login/Role", new GameObject("Role"));

        List<string> saved = new List<string>();
        RebulidBasePrefab.Run((go, prefab) =>
        {
            Transform ok = go.transform.Find("BtnOk");
            saved.Add(go.name + " " + (prefab == bag) + " " + ok.GetComponent<UISprite>().depth + " " +
                ok.Find("Text").GetComponent<UILabel>().depth + " " + ok.localPosition.x + " " + bag.transform.childCount);
            return go;
        });

        Assert.Equal(new List<string> { "UI/Prefabs/Bag True 5 7 10 1" }, saved);
        Assert.Null(bag.transform.Find("BtnOk").GetComponent<UISprite>());
    }

    [Fact]
    public void AtlasSpriteReplace_SwapsOneSpriteOrWholeAtlas_HandsChangedCopiesToSave_ChecksInput()
    {
        UIAtlas org = new GameObject("Common").AddComponent<UIAtlas>();
        UIAtlas tar = new GameObject("Common2").AddComponent<UIAtlas>();
        UIAtlas other = new GameObject("Other").AddComponent<UIAtlas>();
        GameObject bag = new GameObject("Bag");
        Sprite(bag, "Icon", org, "bag");
        Sprite(Child(bag, "Frame"), "Bg", org, "bg");
        Sprite(bag, "Mark", other, "bag");
        Host.PutResource("UI/Prefabs/Bag", bag);
        GameObject role = new GameObject("Role");
        Sprite(role, "Head", org, "head");
        Host.PutResource("UI/Prefabs/MainUI/Login/Role", role);

        List<string> saved = new List<string>();
        AtlasSpriteReplace.fnReplacePrefab save = (go, prefab) =>
        {
            string s = go.name;
            // The true argument includes inactive children, so every sprite in the copy is listed.
            foreach (UISprite sp in go.GetComponentsInChildren<UISprite>(true))
                s += " " + sp.name + ":" + sp.atlas.name + "/" + sp.spriteName;
            saved.Add(s);
            return go;
        };

        // Named swap: only the "bag" sprite on Common moves to Common2 as bag_new; Mark also shows
        // "bag" but sits on another atlas. Role has no such sprite and is not saved.
        AtlasSpriteReplace.Run(org, tar, "bag", "bag_new", save);
        AtlasSpriteReplace.Run(org, tar, "", "", save);
        Assert.Equal(new List<string> {
            "UI/Prefabs/Bag Icon:Common2/bag_new Bg:Common/bg Mark:Other/bag",
            "UI/Prefabs/Bag Icon:Common2/bag Bg:Common2/bg Mark:Other/bag",
            "UI/Prefabs/MainUI/Login/Role Head:Common2/head" }, saved);
        Assert.Equal(org, bag.transform.Find("Icon").GetComponent<UISprite>().atlas);

        // One name without the other, and a null origin atlas, are each refused with a logged
        // error and save nothing, so the count stays at 3.
        AtlasSpriteReplace.Run(org, tar, "bag", "", save);
        AtlasSpriteReplace.Run(null, tar, "", "", save);
        Assert.Equal(3, saved.Count);
        Assert.Contains("Sprites must be null or not null together", Host.Errors);
        Assert.Contains("Origin Atlas can not null", Host.Errors);
    }
}
