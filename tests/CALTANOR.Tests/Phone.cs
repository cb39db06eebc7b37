using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Stubs.Device;
using Stubs.Host;
using Stubs.Server;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CALTANOR.Tests
{
    /// <summary>
    /// A phone as the Host plays it: the Server (on a copy of its data file) and the reader Device
    /// stand-ins, and the app launched through the Android stand-in with its own files folder.
    /// Screen lines are read in order: each wait moves past what it matched.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        readonly string _dir = Directory.CreateTempSubdirectory("caltanor-").FullName;
        readonly List<string> _screen = new List<string>();
        readonly StringWriter _log = new StringWriter();
        int _read;
        AppProcess _app;

        public Phone()
        {
            DataFile = Path.Combine(_dir, "data.json");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data.json"), DataFile);
            Server = new BackendServer(DataFile, 0, null, TextWriter.Synchronized(_log));
            Server.Start();
            Device = new ReaderBridge(8080, TextWriter.Synchronized(_log));
            Device.Start();
        }

        public string DataFile { get; }
        public BackendServer Server { get; }
        public ReaderBridge Device { get; }

        public Phone Launch()
        {
            _app?.Dispose();
            _app = new AppProcess(Path.Combine(_dir, "app"), Server.Url, Add, line => { lock (_log) _log.WriteLine(line); });
            return this;
        }

        void Add(string line)
        {
            lock (_screen)
            {
                _screen.Add(line);
                Monitor.PulseAll(_screen);
            }
        }

        /// <summary>Types a line on the text screen.</summary>
        public void Do(string line) => _app.Send(line);

        /// <summary>Types the PIN (and the e-mail of a personal PIN) on the PIN page and validates it.</summary>
        public void Activate(string pin, string email = null)
        {
            WaitForPage("PinPage");
            if (email != null)
                Do("type textUserName " + email);
            Do("type textPinCode " + pin);
            Do("tap buttonValidatePin");
        }

        /// <summary>Waits for the next screen line containing <paramref name="text"/>.</summary>
        public string WaitFor(string text, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            lock (_screen)
            {
                while (true)
                {
                    for (; _read < _screen.Count; _read++)
                        if (_screen[_read].Contains(text))
                            return _screen[_read++];
                    var left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(_screen, left))
                        throw new TimeoutException($"'{text}' not shown. Screen:\n{string.Join("\n", _screen.TakeLast(60))}\nLog:\n{Tail(_log.ToString())}");
                }
            }
        }

        /// <summary>Waits for the page to be shown and returns its named elements.</summary>
        public string WaitForPage(string page, int seconds = 30)
        {
            WaitFor("== " + page, seconds);
            var block = new List<string>();
            while (true)
            {
                var line = WaitFor("", seconds);
                if (line.Length == 0)
                    return string.Join("\n", block);
                block.Add(line);
            }
        }

        /// <summary>The current page's elements, shown again.</summary>
        public string Show(string page)
        {
            Do("show");
            return WaitForPage(page);
        }

        /// <summary>Shows the page again until it holds <paramref name="text"/>, for changes that come
        /// without a page change.</summary>
        public string ShowUntil(string page, string text, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var block = Show(page);
                if (block.Contains(text))
                    return block;
                if (DateTime.UtcNow > until)
                    throw new TimeoutException($"'{text}' not on {page}:\n{block}\nLog:\n{Tail(_log.ToString())}");
                Thread.Sleep(500);
            }
        }

        static string Tail(string text) => string.Join("\n", text.Split('\n').TakeLast(80));

        public void Dispose()
        {
            _app?.Dispose();
            Device.Dispose();
            Server.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }
    }
}
