/*
 * An out-box for coroutines: the caller passes one in, yields on the coroutine, then reads
 * objResult (e.g. the bytes read, or true/false for success).
 */
public class Result
{
    public object objResult;
}
