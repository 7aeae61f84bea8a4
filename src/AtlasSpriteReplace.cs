/*
 * Swaps sprites across every interface prefab under Assets/Resources/UI/Prefabs, either one named
 * sprite or every sprite of a whole atlas. Run stores the source and target atlas and sprite names
 * in static fields, and CheckInput and the matching code read those fields during the scan.
 * FindInPath loads and instantiates each prefab in turn. ReBulid walks the copy and rewrites each
 * matching UISprite. Changed copies go to the caller's save callback and are then destroyed.
 */
using System.IO;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;
using Object = UnityEngine.Object;

[ExecuteInEditMode]
public class AtlasSpriteReplace
{
	/// <summary>
	/// Set only by Run and read during the scan, so Run must come before any direct call to
	/// FindInPath or ReBulid.
	/// </summary>
	static string m_szOrgSprite;
	static string m_szTarSprite;
	static UIAtlas m_OrgAtlas;
	static UIAtlas m_TarAtlas;

	/// <summary>
	/// Receives the edited instance and the loaded source prefab; it must finish saving before it
	/// returns, because the instance is destroyed right after.
	/// </summary>
	public delegate GameObject fnReplacePrefab( GameObject go, Object targetPrefab );

	public static void Run( UIAtlas pOrgAtlas, UIAtlas pTarAtlas, string szOrgSprite, string szTarSprite, fnReplacePrefab fnReplace )
	{
		m_OrgAtlas = pOrgAtlas;
		m_TarAtlas = pTarAtlas;

		m_szOrgSprite = szOrgSprite;
		m_szTarSprite = szTarSprite;

		// The scan starts only when both atlases are set and the sprite names are both empty or
		// both given.
		if ( CheckInput() )
		{
            FindInPath(fnReplace);

            Debug.Log("End!");
		}
		else
		{
            Debug.LogError("AtlasSpriteRepace Exit!");
		}
	}

	/// <summary>
	/// Recursively collects prefab files as Resources.Load paths into prefabList. For example,
	/// ...\Assets\Resources\UI\Prefabs\Login\RoleData.prefab is cut after the first "\Resources\" and
	/// loses its extension, giving UI/Prefabs/Login/RoleData.
	/// </summary>
	public static ArrayList GetAllFilePath(DirectoryInfo dir, List<string> prefabList)
	{
		ArrayList alFiles = new ArrayList();

		FileInfo[] fil = dir.GetFiles();

		foreach ( FileInfo fi in fil )
		{
			if( fi.Extension == ".prefab" )
			{
				string fileName	= fi.FullName.Substring( fi.FullName.IndexOf("\\Resources\\UI\\") + "\\Resources\\".Length );

				fileName = fileName.Substring(0, fileName.LastIndexOf("."));
				fileName = fileName.Replace("\\", "/");
                prefabList.Add(fileName);
			}
		}
		DirectoryInfo[] subdi = dir.GetDirectories();
		
		foreach( DirectoryInfo di in subdi )
		{
			GetAllFilePath( di, prefabList );
		}

		return alFiles;
	}

	public static List<string> GetFilePath()
	{
        List<string> prefabList = new List<string>();
		DirectoryInfo	 dir	= new DirectoryInfo(".\\Assets\\Resources\\UI\\Prefabs");

		GetAllFilePath( dir, prefabList );

		return prefabList;
	}

	public static void FindInPath(fnReplacePrefab fnReplace)
	{
        List<string> prefabList = GetFilePath();
        
		Debug.Log("Start" + Environment.CurrentDirectory);
		foreach ( string prefabName in prefabList )
		{
            Object loadPrefab = Resources.Load(prefabName);

			if (loadPrefab != null)
			{
				GameObject goTemp = Object.Instantiate(loadPrefab) as GameObject;

				if ( goTemp )
				{
                    goTemp.name = prefabName;
					bool bChange = false;

					// The whole hierarchy is checked first; the callback runs only if at least one
					// sprite matched.
					bool bSuccess = ReBulid(goTemp.transform, ref bChange, goTemp.name);
					if ( bSuccess )
					{
						if( bChange )
						{
							Debug.Log("Change prefab " + goTemp.name);

                            fnReplace( goTemp, loadPrefab );
						}
					}

					Object.DestroyImmediate(goTemp);
				}
			}
			else
			{
                Debug.LogError(prefabName + " Load Fail!!");
			}
		}
	}

	/// <summary>
	/// Children are visited before their parent, and szWndPath grows by one name per level.
	/// </summary>
	public static bool ReBulid( Transform tf, ref bool bChange, string szWndPath, bool bDestroyOld = true )
	{
		GameObject goTemp = tf.gameObject;

		// The children are copied into a list first, so the loop does not depend on the transform
		// while it is walked.
		List<Transform> childList = new List<Transform>();
		foreach ( Transform child in tf )
			childList.Add(child);

		foreach ( Transform child in childList )
		{
			if ( !(ReBulid(child, ref bChange, szWndPath + "/" + goTemp.name )) )
				return false;
		}

		UISprite pSprite = goTemp.GetComponent<UISprite>();
		if (pSprite != null )
		{
			UIAtlas pAtlas = pSprite.atlas;

            if ( pAtlas != null && CheckFindTarget( pAtlas, pSprite.spriteName ) )
			{
				bChange = true;
                DoReplace(pSprite);
			}
		}

		return true;
	}

	/// <summary>
	/// When both atlases are the same, only the name changes. When the names are empty (a
	/// whole-atlas swap), each sprite keeps its name in the new atlas.
	/// </summary>
	private static bool DoReplace( UISprite sprite )
	{
		if ( m_OrgAtlas != m_TarAtlas )
			sprite.atlas = m_TarAtlas;

		if ( m_szTarSprite != string.Empty )
			sprite.spriteName = m_szTarSprite;

		return true;
	}

	/// <summary>
	/// Load-finished handler: param is an object array holding the sprite and a flag that asks for
	/// the sprite to be resized to pixel-perfect.
	/// </summary>
	public static void OnFinishLoadAtlas( System.Object obj, System.Object param )
	{
		object[] arrParam = ((object[])param);

		UISprite sprite = (UISprite)arrParam[0];
		bool bChangeSize = (bool)arrParam[1];

		GameObject goLoad = obj as GameObject;

		if (goLoad == null)
		{
			return;
		}
		
		UIAtlas uiAtlas = goLoad.GetComponent<UIAtlas>();

		if ( uiAtlas )
			sprite.atlas = uiAtlas;

		if ( bChangeSize )
			sprite.MakePixelPerfect();
	}

	/// <summary>
	/// A sprite matches when it uses the original atlas and, unless the original sprite name is
	/// empty, its name equals that name.
	/// </summary>
	private static bool CheckFindTarget( UIAtlas atlas, string szSprite )
	{
		bool bAtlasDone = false;
		bool bSpriteDone = false;

		if ( atlas == m_OrgAtlas )
			bAtlasDone = true;

		if ( m_szOrgSprite == string.Empty ) //if OrgSprite is empty, check all sprite in atlas
			bSpriteDone = true;
		else
			bSpriteDone = (m_szOrgSprite == szSprite);

		return ( bAtlasDone && bSpriteDone );
	}

	static bool CheckInput()
	{
		if ( m_OrgAtlas == null )
		{
            Debug.LogError("Origin Atlas can not null");
			return false;
		}

		if ( m_TarAtlas == null )
		{
            Debug.LogError("Target Atlas can not null");
			return false;
		}

		if ( ( m_szOrgSprite == string.Empty && m_szTarSprite != string.Empty ) ||
			( m_szOrgSprite != string.Empty && m_szTarSprite == string.Empty ) )
		{
            Debug.LogError("Sprites must be null or not null together");
			return false;
		}

		return true;
	}
}
