/*
 * Stores the object's layer when Init runs and, on destruction when Main.m_bQuit is not set,
 * removes the object from RepresentMgr.
 */
using UnityEngine;

[AddComponentMenu("")]
public class LayerObj : MonoBehaviour
{
	public int m_nLastLayer;
	public int m_nOrgLayer;
	
	public void Init()
	{
		m_nOrgLayer = gameObject.layer;
	}
	
	void OnDestroy()
	{
		if( Main.m_bQuit )
		{
			return ;
		}
		RepresentMgr.RemoveLayerObj(gameObject);
	}
}
