/*
 * A post-processing component that draws every rendered frame through a colour-tint material; Init
 * must run first to build that material, and SetMainColor changes the tint later.
 */
using UnityEngine;

[AddComponentMenu("DraleZo/SceneColorEffect")]
public class SceneColorEffect : MonoBehaviour
{
	public Material m_Material;

	public Color m_MainColor = new Color(0.8f, 0.8f, 0.8f, 1f);

	public string m_szShaderName = "DraleZo/SceneColor";

	public void Init(Shader MatShader = null)
	{
		if (!SystemInfo.supportsImageEffects)
		{
			base.enabled = false;
		}
		else
		{
			// A shader passed by the caller is used before the material set in the inspector;
			// otherwise the shader is looked up by the name in m_szShaderName.
			if (MatShader != null)
			{
				this.m_Material = new Material(MatShader);
				this.m_Material.hideFlags = HideFlags.HideAndDontSave;
			}
			if (this.m_Material == null)
			{
				Shader shader = Shader.Find(this.m_szShaderName);
				this.m_Material = new Material(shader);
				this.m_Material.hideFlags = HideFlags.HideAndDontSave;
			}
			// The component turns itself off when the shader is missing or the hardware can't run
			// it, so OnRenderImage then stops being called.
			if (this.m_Material.shader == null || !this.m_Material.shader.isSupported)
			{
				base.enabled = false;
			}
			else
			{
				this.m_Material.SetColor("_Color", this.m_MainColor);
			}
		}
	}

	public void SetMainColor(Color MainColor)
	{
		this.m_MainColor = MainColor;
		this.m_Material.SetColor("_Color", this.m_MainColor);
	}

	private void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if (this.m_Material != null)
		{
			// Without a material the frame is copied unchanged, so the screen never stays blank.
			Graphics.Blit(source, destination, this.m_Material);
		}
		else
		{
			Graphics.Blit(source, destination);
		}
	}

	private void OnDestroy()
	{
		// Skipped while the game is quitting.
		if (Main.m_bQuit)
		{
			return;
		}
		// Only the material Init built is destroyed; one set in the inspector is a shared asset.
		if (this.m_Material != null && this.m_Material.hideFlags == HideFlags.HideAndDontSave)
		{
			Object.DestroyImmediate(this.m_Material);
		}
	}
}
