/*
 * Rows of Setting/EffectRes.tab that the code asks for by name (RepresentMgr): the target position
 * arrow, the green circle under a selected character and the player's direction ring.
 */
public enum EToEffect
{
    TargetPosition = 1,
    TargetPeopleCircleGreen = 2,
    PlayerDirectionEffect = 3,
}
