/*
 * Supplies loggers through the Xamarin.Forms dependency service, backed by NLog. The static
 * constructor sets up one NLog configuration before NLogManager is first used. Lines from Info
 * upward go to the console, and lines from Debug upward go to caltanor.log in the files folder, so
 * Trace lines go nowhere. GetLogger names each logger after the calling source file, and
 * NLogLogger passes every call straight to that NLog logger, with its args as the message
 * arguments.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using CALTANOR.Interfaces;
using NLog;
using NLog.Config;
using NLog.Targets;

[assembly: Xamarin.Forms.Dependency(typeof(CALTANOR.AndroidApp.Managers.NLogManager))]
namespace CALTANOR.AndroidApp.Managers
{
    /// <summary>
    /// Loggers on NLog, each named after the caller's file; lines go to the console and to a log
    /// file in the app's files folder.
    /// </summary>
    public class NLogManager : ILogManager
    {
        static NLogManager()
        {
            const string layout = "${longdate} ${level:uppercase=true} ${logger} ${message} ${exception:format=tostring}";
            var config = new LoggingConfiguration();
            config.AddRule(LogLevel.Info, LogLevel.Fatal, new ConsoleTarget("console") { Layout = layout });
            // The file rule starts one level lower than the console rule, so Debug lines reach
            // only the file.
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, new FileTarget("file")
            {
                FileName = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "caltanor.log"),
                Layout = layout
            });
            LogManager.Configuration = config;
        }

        public CALTANOR.Interfaces.ILogger GetLogger([CallerFilePath] string callerFilePath = "")
        {
            // The compiler fills callerFilePath with the caller's source path at build time.
            // Turning backslashes into slashes lets Path.GetFileName split a path built on Windows
            // when the app runs on Android.
            var name = Path.GetFileName(callerFilePath.Replace('\\', '/'));
            // The name is cut at its first dot, so "Views\LoginPage.xaml.cs" gives "LoginPage". A
            // name with no dot is kept whole, and the empty default gives an empty logger name.
            return new NLogLogger(LogManager.GetLogger(name.Substring(0, name.IndexOf('.') < 0 ? name.Length : name.IndexOf('.'))));
        }
    }

    public class NLogLogger : CALTANOR.Interfaces.ILogger
    {
        private readonly Logger _log;

        public NLogLogger(Logger log)
        {
            _log = log;
        }

        public void Trace(string text, params object[] args) => _log.Trace(text, args);
        public void Debug(string text, params object[] args) => _log.Debug(text, args);
        public void Info(string text, params object[] args) => _log.Info(text, args);
        public void Warn(string text, params object[] args) => _log.Warn(text, args);
        public void Error(string text, params object[] args) => _log.Error(text, args);
        public void Fatal(string text, params object[] args) => _log.Fatal(text, args);

        public void Trace(Exception x, string text, params object[] args) => _log.Trace(x, text, args);
        public void Debug(Exception x, string text, params object[] args) => _log.Debug(x, text, args);
        public void Info(Exception x, string text, params object[] args) => _log.Info(x, text, args);
        public void Warn(Exception x, string text, params object[] args) => _log.Warn(x, text, args);
        public void Error(Exception x, string text, params object[] args) => _log.Error(x, text, args);
        public void Fatal(Exception x, string text, params object[] args) => _log.Fatal(x, text, args);
    }
}
