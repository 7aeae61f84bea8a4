/*
 * Which eviction list a recycled object's pool goes on (PreloadResource.RecycleGameObject); the
 * value indexes PreloadResource's three lists. PreloadResource.Activity trims list 0 every
 * 2 seconds of logic frames, list 1 every 15 seconds and list 2 twice a second.
 */
public enum RecycleResType
{
    recycle_type_normal = 0,
    recycle_type_slow = 1,
    recycle_type_fast = 2,
}
