/*
 * The game's state, set through GameWorld.ChanageGameState (called from Lua with a number). No
 * C# code names a state; none is the start value.
 */
public enum GameState
{
    none = 0,
}
