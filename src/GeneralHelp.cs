/*
 * A click sends HelpKey to the Lua function Ui:OnHelpClicked.
 */
using UnityEngine;

public class GeneralHelp : MonoBehaviour
{
	public string HelpKey;
	void OnClick()
	{
		LuaManager.Call("Ui:OnHelpClicked", HelpKey);
	}
}
