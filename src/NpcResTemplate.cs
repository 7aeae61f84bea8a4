/*
 * Holds one row of a character resource table: id, model file, size and per-action animation
 * cross-fade times, plus riding and BQ values that later calls load from other rows. Each
 * cross-fade column name is an action's name from RepresentSetting joined with "_cross". Values at
 * or below 1E-05 are never stored, so a lookup for them falls back to zero. GetCrossFade reads the
 * BQ table when byResType is 1, and otherwise the riding or normal table as bRide says.
 */
using System.Collections.Generic;
using UnityEngine;

public class NpcResTemplate
{
	public readonly int m_nResId;

	public readonly string m_szResFile;

	public readonly float m_fHeight;

	public readonly float m_fWidth;

	public readonly int m_nResAttribID;

	/// <summary>
	/// Filled only by LoadRideInfo; they stay 0 on a template that never had riding data loaded.
	/// </summary>
	public float m_fRideHeight;

	public float m_fRideWidth;

	/// <summary>
	/// Each of these maps an action id to its cross-fade time; an id with no entry means no
	/// cross-fade.
	/// </summary>
	private Dictionary<byte, float> m_ActionCrossFade;

	private Dictionary<byte, float> m_RideCrossFade;

	private Dictionary<byte, float> m_BQCrossFade;

	private Dictionary<byte, int> m_BQHideWeapon;

	public NpcResTemplate(TabFile TbFile, int nLine)
	{
		this.m_ActionCrossFade = new Dictionary<byte, float>();
		this.m_RideCrossFade = new Dictionary<byte, float>();
		this.m_BQCrossFade = new Dictionary<byte, float>();
		this.m_BQHideWeapon = new Dictionary<byte, int>();
		TbFile.GetInteger(nLine, "NpcResId", 0, out this.m_nResId);
		this.m_szResFile = TbFile.GetCell(nLine, "NpcResFile");
		foreach (ActionInfo actionInfo in RepresentSetting.m_DicAction.Values)
		{
			float fCrossFade = 0f;
			TbFile.GetFloat(nLine, actionInfo.m_strName + "_cross", 0f, out fCrossFade);
			// A tiny or zero value such as 0.000001 is skipped, and GetCrossFade then returns 0
			// for that action.
			if (fCrossFade > 1E-05f)
			{
				this.m_ActionCrossFade[actionInfo.m_byId] = fCrossFade;
			}
		}
		TbFile.GetFloat(nLine, "Height", 0f, out this.m_fHeight);
		TbFile.GetFloat(nLine, "Width", 0f, out this.m_fWidth);
		TbFile.GetInteger(nLine, "ResAttribID", 0, out this.m_nResAttribID);
	}

	/// <summary>
	/// A resource id of -1 marks a template that was not read from a table row.
	/// </summary>
	public NpcResTemplate()
	{
		this.m_ActionCrossFade = new Dictionary<byte, float>();
		this.m_RideCrossFade = new Dictionary<byte, float>();
		this.m_BQCrossFade = new Dictionary<byte, float>();
		this.m_BQHideWeapon = new Dictionary<byte, int>();
		this.m_nResId = -1;
	}

	public void LoadRideInfo(TabFile TbFile, int nLine)
	{
		// Each call builds a new table, so a second call drops every entry taken from the earlier
		// row.
		this.m_RideCrossFade = new Dictionary<byte, float>();
		TbFile.GetFloat(nLine, "Height", 0f, out this.m_fRideHeight);
		TbFile.GetFloat(nLine, "Width", 0f, out this.m_fRideWidth);
		foreach (ActionInfo actionInfo in RepresentSetting.m_DicAction.Values)
		{
			// Actions with no riding name have no riding column to read and are skipped.
			if (actionInfo.m_strRide != string.Empty)
			{
				float fCrossFade = 0f;
				TbFile.GetFloat(nLine, actionInfo.m_strRide + "_cross", 0f, out fCrossFade);
				if (fCrossFade > 1E-05f)
				{
					this.m_RideCrossFade[actionInfo.m_byId] = fCrossFade;
				}
			}
		}
	}

	public void LoadBQInfo(TabFile TbFile, int nLine)
	{
		this.m_BQCrossFade = new Dictionary<byte, float>();
		this.m_BQHideWeapon = new Dictionary<byte, int>();
		foreach (OtherActionInfo otherActionInfo in RepresentSetting.m_DicBQAction.Values)
		{
			if (otherActionInfo.m_strName != string.Empty)
			{
				float fCrossFade = 0f;
				TbFile.GetFloat(nLine, otherActionInfo.m_strName + "_cross", 0f, out fCrossFade);
				if (fCrossFade > 1E-05f)
				{
					this.m_BQCrossFade[otherActionInfo.m_byId] = fCrossFade;
				}
				int nHideWeapon = 0;
				TbFile.GetInteger(nLine, otherActionInfo.m_strName + "_hideweapon", 0, out nHideWeapon);
				// Only nonzero values are stored; GetBQHideWeapon gives 0 for the rest.
				if (nHideWeapon != 0)
				{
					this.m_BQHideWeapon[otherActionInfo.m_byId] = nHideWeapon;
				}
			}
		}
	}

	public int GetBQHideWeapon(byte byActId)
	{
		int nHideWeapon = 0;
		if (this.m_BQHideWeapon != null && !this.m_BQHideWeapon.TryGetValue(byActId, out nHideWeapon))
		{
			nHideWeapon = 0;
		}
		return nHideWeapon;
	}

	public float GetCrossFade(byte byActId, bool bRide = false, byte byResType = 0)
	{
		float fCrossFade = 0f;
		// A byResType of 1 wins over bRide, so a riding character still gets the BQ time.
		if (byResType == 1)
		{
			if (this.m_BQCrossFade != null)
			{
				this.m_BQCrossFade.TryGetValue(byActId, out fCrossFade);
			}
		}
		else if (!bRide)
		{
			if (this.m_ActionCrossFade != null)
			{
				this.m_ActionCrossFade.TryGetValue(byActId, out fCrossFade);
			}
		}
		else if (this.m_RideCrossFade != null)
		{
			this.m_RideCrossFade.TryGetValue(byActId, out fCrossFade);
		}
		return fCrossFade;
	}
}
