/*
 * Passes representation notifications to the Lua UI: an event id (EventRepID) and one number,
 * e.g. 56 with the NPC id or preview node id when a model's body is ready. It goes through the
 * UI script's generic entry from C#, "Ui:OnCallFromUnity", named "UiNotify".
 */
public static class EventAgent
{
    public static void UiNotify(int nEventId, int nParam)
    {
        LuaManager.Call("Ui:OnCallFromUnity", "UiNotify", nEventId, nParam);
    }
}
