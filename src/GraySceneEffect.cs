/*
 * A full-screen image effect that renders the camera image through a gray-scene shader, tinted by
 * m_Color and weighted by m_fGrayScale. Start builds the material and disables the component when
 * image effects or the shader are unsupported.
 */
using UnityEngine;

public class GraySceneEffect : MonoBehaviour
{
	private Material m_Material;
	
	public Color m_Color = new Color(1.0f, 1.0f, 1.0f);
	public float m_fGrayScale = 1.0f;
	
	void Start()
	{
		if (!SystemInfo.supportsImageEffects) 
		{
			enabled = false;
			return;
		}
		if (m_Material == null)
		{
			Shader shader = Shader.Find("DraleZo/GrayScene");
			m_Material = new Material(shader);
			m_Material.hideFlags = HideFlags.HideAndDontSave;
		}
		if( m_Material.shader == null || !m_Material.shader.isSupported)
		{
			enabled = false;
			return ;
		}
		
		// Parameters are set only here, so later changes to the fields do not reach the material.
		m_Material.SetColor("_Color", m_Color);
		m_Material.SetFloat("_GrayScale", m_fGrayScale );
	}

	void OnRenderImage(RenderTexture RenderSrc, RenderTexture RenderDest)
	{
		if (m_Material != null)
			Graphics.Blit(RenderSrc, RenderDest, m_Material);
		else
			Graphics.Blit(RenderSrc, RenderDest);
	}
	
	void OnDestroy()
	{
		if( Main.m_bQuit )
		{
			return ;
		}
		if (m_Material != null)
		{
			DestroyImmediate(m_Material);
		}
	}
}
