/*
 * Load state of a sound bank in SoundManager: not requested, loading asynchronously, loaded.
 */
public enum SoundDataState
{
    none = 0,
    loading = 1,
    finish = 2,
}
