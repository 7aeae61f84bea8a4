/*
 * Ids of UI notifications (EventAgent.UiNotify). 56: a model's body is ready (NpcRepresent sends
 * it with the NPC id, NpcViewMgr with the preview node id).
 */
public enum EventRepID
{
    rep_feature_finish = 56,
}
