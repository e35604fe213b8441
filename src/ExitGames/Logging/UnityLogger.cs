/*
 * Routes ILogger calls to both the Unity console and GameLoggingManager.LogEvent, tagging each
 * event with the LogType that matches the Unity call. Three public flags gate the methods: debug
 * and info calls check IsDebugEnabled, warn calls check IsWarnEnabled, and error calls check
 * IsErrorEnabled. A false flag makes the call do nothing. The constructor sets all three flags to
 * true, so every level is written until a caller switches one off.
 */
using System;
using UnityEngine;

namespace ExitGames.Logging
{
    /// <summary>
    /// A Unity Logger implementation for client.
    /// </summary>
    public class UnityLogger : ExitGames.Logging.ILogger
    {
        public UnityLogger()
        {
            IsErrorEnabled = IsWarnEnabled = IsDebugEnabled = true;
        }

        /// <summary>
        /// Setting this to false silences Debug, DebugFormat and InfoFormat, because all of them
        /// check it.
        /// </summary>
        public bool IsDebugEnabled { get; set; }
        public bool IsWarnEnabled { get; set; }
        public bool IsErrorEnabled { get; set; }

        public void Debug(object message)
        {
            if (IsDebugEnabled)
            {
                UnityEngine.Debug.Log(message);

                // A null message makes message.ToString() throw NullReferenceException.
                GameLoggingManager.LogEvent(message.ToString(), LogType.Log);
            }
        }

        public void Debug(object message, Exception exception)
        {
            if (IsDebugEnabled)
            {
                // Only the exception is written to both sinks, as LogType.Exception; the message
                // argument is not logged.
                UnityEngine.Debug.LogException(exception);
                GameLoggingManager.LogEvent(exception.ToString(), LogType.Exception);
            }
        }

        public void DebugFormat(string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                // String.Format runs once per sink. A format string that does not match args
                // throws FormatException on the first call, so neither sink receives anything.
                UnityEngine.Debug.Log(String.Format(format, args));
                GameLoggingManager.LogEvent(String.Format(format, args), LogType.Log);
            }
        }

        public void InfoFormat(string format, params object[] args)
        {
            // Info output shares the debug flag, because the class has no separate info switch,
            // and it is logged as LogType.Log.
            if (IsDebugEnabled)
            {
                UnityEngine.Debug.Log(String.Format(format, args));
                GameLoggingManager.LogEvent(String.Format(format, args), LogType.Log);
            }
        }

        public void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                // The provider controls culture-specific formatting, such as numbers and dates, in
                // both output strings.
                UnityEngine.Debug.Log(String.Format(provider, format, args));
                GameLoggingManager.LogEvent(String.Format(provider, format, args), LogType.Log);
            }
        }

        public void Warn(object message)
        {
            if (IsWarnEnabled)
            {
                UnityEngine.Debug.LogWarning(message);
                GameLoggingManager.LogEvent(message.ToString(), LogType.Warning);
            }
        }

        public void Warn(object message, Exception exception)
        {
            if (IsWarnEnabled)
            {
                // As in Debug, only the exception is logged, and it goes out as LogType.Exception
                // rather than as a warning.
                UnityEngine.Debug.LogException(exception);
                GameLoggingManager.LogEvent(exception.ToString(), LogType.Exception);
            }
        }

        public void WarnFormat(string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                UnityEngine.Debug.LogWarning(String.Format(format, args));
                GameLoggingManager.LogEvent(String.Format(format, args), LogType.Warning);
            }
        }

        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                UnityEngine.Debug.LogWarning(String.Format(provider, format, args));
                GameLoggingManager.LogEvent(String.Format(provider, format, args), LogType.Warning);
            }
        }

        public void Error(object message)
        {
            if (IsErrorEnabled)
            {
                UnityEngine.Debug.LogError(message);
                GameLoggingManager.LogEvent(message.ToString(), LogType.Error);
            }
        }

        public void Error(object message, Exception exception)
        {
            if (IsErrorEnabled)
            {
                // This overload writes only to the Unity console. The message is passed as the
                // context object when it is a UnityEngine.Object; otherwise the cast gives null,
                // so a plain string message appears nowhere.
                UnityEngine.Debug.LogException(exception, message as UnityEngine.Object);
            }
        }

        public void ErrorFormat(string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                UnityEngine.Debug.LogError(String.Format(format, args));
                GameLoggingManager.LogEvent(String.Format(format, args), LogType.Error);
            }
        }


        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                UnityEngine.Debug.LogError(String.Format(provider, format, args));
                GameLoggingManager.LogEvent(String.Format(provider, format, args), LogType.Error);
            }
        }
    }
}
