using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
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

        /// <summary>Types a command as on the Host: a reader command goes to the Device, the rest to the
        /// app's text screen.</summary>
        public void Do(string line)
        {
            if (!Device.Execute(line))
                _app.Send(line);
        }

        /// <summary>Changes the Server's data file, as a tester edits it.</summary>
        public void EditData(Action<JObject> edit)
        {
            var data = JObject.Parse(File.ReadAllText(DataFile));
            edit(data);
            File.WriteAllText(DataFile, data.ToString());
            File.SetLastWriteTimeUtc(DataFile, DateTime.UtcNow.AddSeconds(1));
        }

        /// <summary>Waits until the condition holds, e.g. until the kiosk's worker sync reached the reader.</summary>
        public void WaitUntil(Func<bool> condition, string what, int seconds = 120)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException($"{what} did not happen. Screen:\n{string.Join("\n", _screen.TakeLast(40))}\nLog:\n{Tail(Log)}");
                Thread.Sleep(250);
            }
        }

        /// <summary>Activates the kiosk PIN and waits for the scan screen.</summary>
        public string ActivateKiosk()
        {
            Activate("1234");
            return WaitForPage("KioskScanScreen");
        }

        /// <summary>Activates a personal PIN and agrees to the organization's agreement.</summary>
        public void ActivatePersonal(string pin, string email)
        {
            Activate(pin, email);
            WaitForPage("AgreementPage");
            Do("toggle checkAgree");
            Do("tap buttonAgree");
        }

        /// <summary>Waits until the kiosk's worker sync gave the reader this worker's template, and
        /// the worker is stored.</summary>
        public void WaitForWorker(string id)
        {
            WaitUntil(() => Device.Templates.ContainsKey(id), "the sync of worker " + id);
            Thread.Sleep(1000);
        }

        /// <summary>Types the PIN (and the e-mail of a personal PIN) on the PIN page and validates it.</summary>
        public void Activate(string pin, string email = null)
        {
            WaitForPage("PinPage");
            if (email != null)
                Do("type textUserName " + email);
            Do("type textPinCode " + pin);
            Do("tap buttonValidatePin");
        }

        /// <summary>The Server's, the Device's and the app's log so far.</summary>
        public string Log => _log.ToString();

        /// <summary>Waits for the next screen line containing <paramref name="text"/>.</summary>
        public string WaitFor(string text, int seconds = 30) => WaitForFirst(new[] { text }, seconds);

        /// <summary>Waits for the next screen line containing one of <paramref name="texts"/>.</summary>
        public string WaitForFirst(string[] texts, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            lock (_screen)
            {
                while (true)
                {
                    for (; _read < _screen.Count; _read++)
                        if (texts.Any(_screen[_read].Contains))
                            return _screen[_read++];
                    var left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(_screen, left))
                        throw new TimeoutException($"'{string.Join("' or '", texts)}' not shown. Screen:\n{string.Join("\n", _screen.TakeLast(60))}\nLog:\n{Tail(Log)}");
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
                    throw new TimeoutException($"'{text}' not on {page}:\n{block}\nLog:\n{Tail(Log)}");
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
