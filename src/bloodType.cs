/*
 * Blood (rank) type of an NPC (NpcRepresentData.m_byBloodType). AvatarHead styles types 0-1 as
 * plain NPCs, 2 enemy, 3 elite and 4 leader; the top rank is the boss ("mozart", the demon king),
 * which stays visible even while its features are not valid (NpcRepresent.SetNpcRepVisible).
 */
public enum bloodType
{
    mozart = 4,
}
