/*
 * Forwards log events to one NetworkLogging sink that can be set only once; an event logged while
 * no sink is set is silently dropped.
 */
using Quavolia.Common;
using UnityEngine;

internal static class GameLoggingManager
{
    private static NetworkLogging _networkLogging;

    public static NetworkLogging NetworkLogging
    {
        set
        {
            // Once a non-null sink is stored, any further assignment throws
            // InvalidOperationException.
            if (_networkLogging != null)
                throw new System.InvalidOperationException();

            _networkLogging = value;
        }
    }

    internal static void LogEvent(string message, LogType logType)
    {
        if (_networkLogging == null)
            return;

        _networkLogging.LogEvent(message, logType);
    }
}
