/*
 * Names ten log categories, from events and alarms through sockets, judging, exceptions, timing
 * and buttons.
 */
namespace ObvoRo.CommonDefine
{
    /// <summary>
    /// Log種類，UtLog.Add依此寫出Log類別名稱
    /// </summary>
    public enum LogType
    {
        LogEvent,
        LogAlarm,
        LogDebug,
        LogFlow,
        LogSocket,
        LogPPCSocket,
        LogJudge,
        LogException,
        LogTime,
        LogButton
    }
}
