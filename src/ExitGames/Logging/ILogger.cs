/*
 * Declares the logging contract the code writes through. Debug, warn and error each have an
 * enabled flag, a method that takes any object as the message, and two composite-format overloads,
 * one of which takes an IFormatProvider. Only error also has an overload that carries an
 * exception.
 */
using System;

namespace ExitGames.Logging
{
    /// <summary>
    /// A logger with debug, warn and error levels, each of which can be off.
    /// </summary>
    public interface ILogger
    {
        bool IsDebugEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }

        void Debug(object message);
        void DebugFormat(string format, params object[] args);
        void DebugFormat(IFormatProvider provider, string format, params object[] args);

        void Warn(object message);
        void WarnFormat(string format, params object[] args);
        void WarnFormat(IFormatProvider provider, string format, params object[] args);

        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormat(string format, params object[] args);
        void ErrorFormat(IFormatProvider provider, string format, params object[] args);
    }
}
