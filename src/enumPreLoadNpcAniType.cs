/*
 * Preloading of animation clips (NpcRepresent.PreLoadNpcAniClip).
 * enumPreLoadNpcAniType: the group of clips, the key in the PreType column of
 * Setting/Npc/Res/Animation/PreLoadAni.tab (a blank cell reads as 0, which is no group).
 * enumNpcLoadType: the part that receives the clips, so its values are part indices
 * (body 0, horse 3, as NpcPartType).
 */
public enum enumPreLoadNpcAniType
{
    def_load_npc = 1,
    def_load_player = 2,
    def_load_npc_ride = 3,
}

public enum enumNpcLoadType
{
    load_npc_info_body = NpcPartType.def_part_body,
    load_npc_info_ride = NpcPartType.def_part_horse,
}
