/*
 * A timed animation that CameraMgr drives on a transform (PlayGameObjAni starts it, its Update runs
 * each frame until it returns true). GameObjAniBase implements it.
 */
using UnityEngine;

public interface IGameObjAni
{
    void Start(float fTotalTime);

    bool Update(Transform transform);
}
