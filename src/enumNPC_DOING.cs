/*
 * What an NPC is doing (NpcRepresentData.m_byDoing, written by the native core). 0 is the plain
 * state with no special doing, which a fresh data block holds.
 */
public enum enumNPC_DOING
{
    do_run = 1,
    do_charge = 2,
    do_charged_idle = 3,
    do_sit = 4,
    do_stall = 5,
}
