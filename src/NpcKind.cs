/*
 * The kind of an NPC (NpcRepresent.m_nKind, set by the native core with event 54). Two enums read
 * the same number: NpcKind for the head UI (AvatarHead) and enumKIND for the logic checks in
 * NpcRepresent, so both use one numbering; player and partner are the same number in each.
 * 0 is the ordinary NPC (the value a new NpcRepresent starts with), and 2 is the kind
 * RepresentMgr.CreateModelNpcRepresent gives a display-only model monster (a silencer: named,
 * with no blood bar).
 */
public enum NpcKind
{
    npc_kind_generic = 0,
    npc_kind_player = 1,
    npc_kind_silencer = 2,
    npc_kind_dialoger = 3,
    npc_kind_partner = 4,
    npc_kind_call = 5,
    npc_kind_silencer_nonename = 6,
    npc_kind_god = 7,
}

public enum enumKIND
{
    KIND_PLAYER = NpcKind.npc_kind_player,
    KIND_PARTNER = NpcKind.npc_kind_partner,
    KIND_MOUNTER = 8,
    KIND_TRAP = 9,
}
