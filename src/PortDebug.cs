/*
 * Offers Unity-style Log, LogWarning and LogError calls, plain and formatted, but sends them all
 * to this class's ExitGames logger instead of Unity's console. Log maps to debug level, LogWarning
 * to warn, and LogError and LogException to error.
 */
using System;
using UnityEngine;

using ExitGames.Logging;


#pragma warning disable 168

public static class PortDebug
{
    private static ExitGames.Logging.ILogger m_loggerInstance = LogManager.GetCurrentClassLogger();

    //
    // Static Methods
    //
    public static void Log(object message)
    {
        m_loggerInstance.Debug(message);
    }

    /// <summary>
    /// The context object is ignored here and in the matching warning and error overloads, so
    /// nothing ties the entry to a scene object.
    /// </summary>
    public static void Log(object message, UnityEngine.Object context)
    {
        m_loggerInstance.Debug(message);
    }

    public static void LogFormat(string format, params object[] args)
    {
        m_loggerInstance.DebugFormat(format, args);
    }

    public static void LogFormat(IFormatProvider provider, string format, params object[] args)
    {
        m_loggerInstance.DebugFormat(provider, format, args);
    }
    public static void LogWarning(object message)
    {
        m_loggerInstance.Warn(message);
    }

    public static void LogWarning(object message, UnityEngine.Object context)
    {
        m_loggerInstance.Warn(message);
    }

    public static void LogWarningFormat(string format, params object[] args)
    {
        m_loggerInstance.WarnFormat(format, args);
    }

    public static void LogWarningFormat(IFormatProvider provider, string format, params object[] args)
    {
        m_loggerInstance.WarnFormat(provider, format, args);
    }


    public static void LogError(object message)
    {
        m_loggerInstance.Error(message);
    }

    public static void LogError(object message, UnityEngine.Object context)
    {
        m_loggerInstance.Error(message);
    }

    public static void LogErrorFormat(string format, params object[] args)
    {
        m_loggerInstance.ErrorFormat(format, args);
    }

    public static void LogErrorFormat(IFormatProvider provider, string format, params object[] args)
    {
        m_loggerInstance.ErrorFormat(provider, format, args);
    }

    /// <summary>
    /// The exception is passed alongside a fixed "Exception" message rather than used as the
    /// message itself.
    /// </summary>
    public static void LogException(Exception e)
    {
        m_loggerInstance.Error("Exception", e);
    }
};
