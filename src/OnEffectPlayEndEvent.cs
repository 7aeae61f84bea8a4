/*
 * Called by EffectPlay when an effect has finished playing, with the param given to
 * EffectPlay.RegisterEndCallback.
 */
public delegate void OnEffectPlayEndEvent(EffectPlay effPlay, object param);
