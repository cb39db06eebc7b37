// Plays the phone: starts the back-end Server and the reader Device stand-ins, launches the app,
// and reads typed commands. Device commands (qr, finger, card, enroll, ...) go to the reader,
// `server off|on` takes the back-end down or up (PIN management stays up), `restart` relaunches
// the app, `quit` ends; everything else goes to the app's text screen (show, type, tap, toggle,
// select, refresh, answer, broadcast, gps, network).
// Settings: APP_DATA (app files folder), SERVER_DATA (the Server's data file), SERVER_PORT.
using System;
using System.IO;
using Stubs.Device;
using Stubs.Server;

namespace Stubs.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--app-process")
                return Android.App.ActivityThread.Main(typeof(CALTANOR.Shared.App).Assembly, args[1], Console.Out, Console.In);

            var dataDir = Environment.GetEnvironmentVariable("APP_DATA")
                          ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "caltanor-kiosk");
            Directory.CreateDirectory(dataDir);
            var port = int.Parse(Environment.GetEnvironmentVariable("SERVER_PORT") ?? "5080");
            var screen = Console.Out;

            using var device = new ReaderBridge(8080, screen);
            using var server = new BackendServer(Environment.GetEnvironmentVariable("SERVER_DATA") ?? FindDataFile(), port,
                Path.Combine(dataDir, "server-state.json"), screen);
            device.Start();
            server.Start();
            screen.WriteLine($"[host] app data {dataDir}; server {server.Url}; reader ws://127.0.0.1:8080");

            AppProcess Launch() => new AppProcess(dataDir, server.Url, screen.WriteLine, Console.Error.WriteLine);
            var app = Launch();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "quit")
                    break;
                if (line == "restart")
                {
                    app.Dispose();
                    app = Launch();
                }
                else if (line == "server off" || line == "server on")
                    server.BackEndDown = line == "server off";
                else if (!device.Execute(line))
                    app.Send(line);
            }
            app.Dispose();
            return 0;
        }

        static string FindDataFile()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var file = Path.Combine(dir.FullName, "stubs", "Server", "data.json");
                if (File.Exists(file))
                    return file;
            }
            throw new FileNotFoundException("stubs/Server/data.json not found; set SERVER_DATA");
        }
    }
}
