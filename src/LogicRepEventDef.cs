/*
 * Events the representation sends back to the native logic (ReprentEvent.OnLogicReptEvent ->
 * RepresentDLL.OnLogicReptEvent, passed as a plain int): a map finished loading, an NPC's
 * features finished loading, an NPC got its resources back, an NPC does a common action (from a
 * talk bubble).
 */
public enum LogicRepEventDef
{
    logic_rep_load_map_finish = 0,
    logic_rep_feature_finish = 1,
    logic_rep_npc_restore_res = 2,
    logic_rep_npc_do_common = 3,
}
