/// <summary>
/// Exposes the Apollo voice interface field read-only; SysInitial has an empty body.
/// </summary>
class CApolloVoiceSys
{
    private IApolloVoice m_CallApolloVoiceSDK;

    public IApolloVoice CallApolloVoiceSDK
    {
        get { return m_CallApolloVoiceSDK; }
    }
    
    public void SysInitial()
    {      
      
    }
}
