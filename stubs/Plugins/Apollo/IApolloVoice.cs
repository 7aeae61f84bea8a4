// Stand-in for the Apollo real-time voice SDK's IApolloVoice interface (the members the game calls),
// and the voice-chat-disabled implementation: this build has no voice service, so no room can be
// joined and both join results answer "not joined" (4, the value the game itself uses when no voice
// engine exists).
public interface IApolloVoice
{
    int _GetJoinRoomResult();
    int _GetJoinRoomBigResult();
}

public class ApolloVoiceDisabled : IApolloVoice
{
    public const int NOT_JOINED = 4;

    public int _GetJoinRoomResult() { return NOT_JOINED; }
    public int _GetJoinRoomBigResult() { return NOT_JOINED; }
}
