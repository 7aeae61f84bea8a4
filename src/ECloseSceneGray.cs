/*
 * Why a gray scene is closed, passed as the self-gray argument of ReprentEvent.CloseSceneGray by
 * RepresentMgr's delayed close. It is above 0, so the close also ends the NPC's own highlight (the
 * scene-rep camera and layer).
 */
public enum ECloseSceneGray
{
    EM_CellBoxAnimationFinish = 1,
}
