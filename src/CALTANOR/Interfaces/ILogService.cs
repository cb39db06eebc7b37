/*
 * Logging abstraction with two parts. A manager hands out loggers keyed by caller, and each logger
 * offers six severity levels. Every level comes in two forms, a plain message with format
 * arguments and an overload that also takes an exception.
 */
using System;
using System.Runtime.CompilerServices;

namespace CALTANOR.Interfaces
{
    public interface ILogManager
    {
        /// <summary>
        /// With CallerFilePath, a call with no argument gets the calling source file's path filled
        /// in at compile time. Passing a value explicitly overrides it.
        /// </summary>
        ILogger GetLogger([CallerFilePath] string callerFilePath = "");
    }

    public interface ILogger
    {
        void Trace(string text, params object[] args);
        void Debug(string text, params object[] args);
        void Info(string text, params object[] args);
        void Warn(string text, params object[] args);
        void Error(string text, params object[] args);
        void Fatal(string text, params object[] args);

        /// <summary>
        /// These overloads mirror the six above, with an exception as the first argument.
        /// </summary>
        void Trace(Exception x, string text, params object[] args);
        void Debug(Exception x, string text, params object[] args);
        void Info(Exception x, string text, params object[] args);
        void Warn(Exception x, string text, params object[] args);
        void Error(Exception x, string text, params object[] args);
        void Fatal(Exception x, string text, params object[] args);
    }
}
