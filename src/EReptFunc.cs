/*
 * Slots of ReprentEvent's numeric event table that C# raises itself through ReprentEvent.OnEevent.
 * 19 is OpenSceneGray(npcId, selfGray, ...).
 */
public enum EReptFunc
{
    GraySceneEffect = 19,
}
