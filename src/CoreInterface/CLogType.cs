/*
 * Log levels handed to the native core's LogExt through CoreDll.Log; marshalled as an int, from
 * the most detailed level to the most severe.
 */
namespace CoreInterface
{
    public enum CLogType
    {
        eLogDebug = 0,
        eLogInfo = 1,
        eLogWarning = 2,
        eLogError = 3,
    }
}
