// The phone's app process: this program started again with --app-process, running the app
// through the Android stand-in (ActivityThread). Its standard output is the text screen, its
// standard input takes the screen's commands, its standard error is the log.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Stubs.Host
{
    public sealed class AppProcess : IDisposable
    {
        readonly Process _process;

        /// <summary>Launches the app with its files in <paramref name="dataDir"/> and the PIN-management
        /// setting API_PM; screen lines go to <paramref name="screen"/>, log lines to <paramref name="log"/>.</summary>
        public AppProcess(string dataDir, string apiPm, Action<string> screen, Action<string> log)
        {
            var dir = AppContext.BaseDirectory;
            var entry = Path.Combine(dir, "Host.dll");
            var name = File.Exists(Path.Combine(dir, "Host.runtimeconfig.json")) ? "Host"
                : Path.GetFileNameWithoutExtension(Directory.GetFiles(dir, "*.runtimeconfig.json").First()).Replace(".runtimeconfig", "");
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            foreach (var arg in new[] { "exec", "--runtimeconfig", Path.Combine(dir, name + ".runtimeconfig.json"),
                         "--depsfile", Path.Combine(dir, name + ".deps.json"), entry, "--app-process", dataDir })
                start.ArgumentList.Add(arg);
            start.Environment["API_PM"] = apiPm;
            _process = new Process { StartInfo = start, EnableRaisingEvents = true };
            _process.OutputDataReceived += (sender, e) => { if (e.Data != null) screen(e.Data); };
            _process.ErrorDataReceived += (sender, e) => { if (e.Data != null) log(e.Data); };
            _process.Exited += (sender, e) => screen("[android] app process ended (" + _process.ExitCode + ")");
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public bool HasExited => _process.HasExited;

        /// <summary>A line typed on the text screen.</summary>
        public void Send(string line)
        {
            if (!_process.HasExited)
                _process.StandardInput.WriteLine(line);
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill(true);
                _process.WaitForExit();
            }
            _process.Dispose();
        }
    }
}
