/*
 * Lazily builds one mask material from the named shader, tints it with the player mask color from
 * settings, and returns that same instance on every later call.
 */
using UnityEngine;

public class DefRepresentInfo
{
	public static string m_szMaskShader = "DraleZo/CharacterMask";

	private static Material m_NpcMask;

	public static Material GetNpcMask()
	{
		if (m_NpcMask == null)
		{
			m_NpcMask = new Material(Shader.Find(m_szMaskShader));
			m_NpcMask.hideFlags = HideFlags.HideAndDontSave;
			Color colorSet = RepresentSetting.GetColorSet(RepresentSetting.m_NpcRepSet.m_nPlayerMaskColorID);
			m_NpcMask.SetColor("_MaskColor", colorSet);
		}
		return m_NpcMask;
	}
}
