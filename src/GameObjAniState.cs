/*
 * State of a GameObjAniBase. No member is 0: an animation whose Start was never called is in no
 * valid state, so its Update reports the error instead of running.
 */
public enum GameObjAniState
{
    Ani_Run = 1,
    Ani_Finish = 2,
}
