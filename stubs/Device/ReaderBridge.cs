// Stands in for the kiosk's local reader bridge device (barcode/QR scanner, finger-vein reader,
// RFID card reader behind one WebSocket on 127.0.0.1:8080), which this machine lacks.
// Wire format follows the app's src/CALTANOR/Services/DeviceService.cs and
// src/CALTANOR/Utilities/WebSocketHelper.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Device
{
    /// <summary>
    /// Runs a Kestrel server on the loopback port that accepts WebSocket connections on any path.
    /// It records every text message the app sends and keeps fingerprint templates by user_id from
    /// FINGERPRINT_ADD, FINGERPRINT_DELETE and FINGERPRINT_DELETE_ALL, plus the enrolment target
    /// from FINGERPRINT_ENABLE_ENROLL. Only the latest connection is the current client. Typed
    /// commands go through Execute, which builds event frames; Send checks each frame against the
    /// known names and writes it to that client one at a time. Identification and enrolment run
    /// their timed steps on the caller's thread with one-second sleeps, and Execute returns false
    /// only for a command it does not recognise.
    /// </summary>
    public sealed class ReaderBridge : IDisposable
    {
        // Names the app can deserialize (DeviceResponseType, DeviceResponseErrorType,
        // DeviceResponseFeedback). Only these may go on the wire: an unknown name ends the app's
        // receive loop.
        private static readonly HashSet<string> EventTypes = new HashSet<string>
            { "ERROR", "ON_BARCODE_SCAN", "ON_FINGERPRINT_IDENTIFY", "ON_FINGERPRINT_ENROLL", "ON_NFC_CARD_READ" };
        private static readonly HashSet<string> ErrorTypes = new HashSet<string>
            { "NO_TEMPLATE_MATCH_FOUND", "FINGERPRINT_IDENTIFY_FAILED", "FINGERPRINT_ENROLLMENT_FAILED" };
        private static readonly HashSet<string> Feedbacks = new HashSet<string>
            { "FINGER_OK", "REMOVE_FINGER", "ENROLL_OK" };

        private const int EnrollStepDelayMs = 1000;
        private static readonly TimeSpan SendTimeout = TimeSpan.FromSeconds(10);

        private readonly int _port;
        private readonly TextWriter _log;
        private readonly object _gate = new object();
        private readonly List<string> _received = new List<string>();
        private readonly Dictionary<string, string> _templates = new Dictionary<string, string>();
        private readonly HashSet<WebSocket> _sockets = new HashSet<WebSocket>();
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private WebSocket _current;
        private string _enrollTarget;
        private WebApplication _app;
        private CancellationTokenSource _cts;

        public ReaderBridge(int port = 8080, TextWriter log = null)
        {
            _port = port;
            _log = log ?? Console.Out;
        }

        public IReadOnlyList<string> Received { get { lock (_gate) return _received.ToArray(); } }

        public IReadOnlyDictionary<string, string> Templates
        {
            get { lock (_gate) return new Dictionary<string, string>(_templates); }
        }

        public bool Connected
        {
            get { lock (_gate) return _current != null && _current.State == WebSocketState.Open; }
        }

        public void Start()
        {
            if (_app != null) return;
            _cts = new CancellationTokenSource();
            var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
            builder.WebHost.UseKestrelCore().ConfigureKestrel(o => o.Listen(IPAddress.Loopback, _port));
            var app = builder.Build();
            app.UseWebSockets();
            app.Run(HandleAsync); // any path
            try { app.StartAsync().GetAwaiter().GetResult(); }
            catch { ((IDisposable)app).Dispose(); throw; } // e.g. port already in use
            _app = app;
            Log($"listening on ws://127.0.0.1:{_port}");
        }

        public void Stop()
        {
            var app = _app;
            if (app == null) return;
            _app = null;
            _cts.Cancel();
            WebSocket[] sockets;
            lock (_gate) { sockets = _sockets.ToArray(); _sockets.Clear(); _current = null; }
            foreach (var s in sockets) s.Abort(); // drops TCP; no close frame is ever sent
            try { app.StopAsync().Wait(TimeSpan.FromSeconds(5)); } catch (Exception) { }
            ((IDisposable)app).Dispose();
            Log("stopped");
        }

        public void Dispose() => Stop();

        // ---------------------------------------------------------------- server side

        private async Task HandleAsync(HttpContext ctx)
        {
            if (!ctx.WebSockets.IsWebSocketRequest)
            {
                ctx.Response.StatusCode = 400;
                await ctx.Response.WriteAsync("reader bridge stand-in: WebSocket only\n");
                return;
            }
            WebSocket ws = await ctx.WebSockets.AcceptWebSocketAsync(); // no sub-protocol
            lock (_gate) { _sockets.Add(ws); _current = ws; }
            Log($"app connected from {ctx.Connection.RemoteIpAddress}:{ctx.Connection.RemotePort} (now the current client)");
            try
            {
                var buffer = new byte[4096];
                var message = new MemoryStream();
                while (true)
                {
                    WebSocketReceiveResult r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), _cts.Token);
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    message.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    if (r.MessageType == WebSocketMessageType.Text)
                        OnRequest(Encoding.UTF8.GetString(message.ToArray()));
                    else
                        Log($"ignored a binary frame of {message.Length} bytes");
                    message.SetLength(0);
                }
            }
            catch (Exception ex) when (ex is WebSocketException || ex is OperationCanceledException || ex is IOException) { }
            bool wasCurrent;
            lock (_gate) { _sockets.Remove(ws); wasCurrent = ReferenceEquals(_current, ws); if (wasCurrent) _current = null; }
            if (!_cts.IsCancellationRequested)
                Log(wasCurrent ? "app disconnected" : "an earlier app connection ended");
        }

        private void OnRequest(string text)
        {
            lock (_gate) _received.Add(text);
            Log("<- " + text);
            JObject req;
            try { req = JObject.Parse(text); }
            catch (JsonException) { Log("   (not a JSON object; ignored)"); return; }

            string type = (string)(req["type"] as JValue);
            JObject data = req["data"] as JObject;
            string userId = Str(data, "user_id");
            switch (type)
            {
                case "FINGERPRINT_ADD":
                    string template = Str(data, "template_data");
                    if (userId == null || template == null) { Log("   FINGERPRINT_ADD without user_id/template_data; ignored"); break; }
                    lock (_gate) _templates[userId] = template;
                    Log($"   stored template for {userId}");
                    break;
                case "FINGERPRINT_DELETE":
                    bool removed;
                    lock (_gate) removed = userId != null && _templates.Remove(userId);
                    Log(removed ? $"   deleted template of {userId}" : $"   no template for {userId ?? "(null)"}");
                    break;
                case "FINGERPRINT_DELETE_ALL":
                    lock (_gate) _templates.Clear();
                    Log("   cleared all templates");
                    break;
                case "FINGERPRINT_ENABLE_ENROLL":
                    lock (_gate) _enrollTarget = userId;
                    Log($"   enrolment target = {userId ?? "(none)"}");
                    break;
            }
            // Never acknowledge: the app's receive loop dies on some echoed types.
        }

        private static string Str(JObject o, string key) =>
            o?[key] is JValue v && v.Type != JTokenType.Null ? v.ToString(CultureInvariant) : null;

        private static readonly IFormatProvider CultureInvariant = System.Globalization.CultureInfo.InvariantCulture;

        // ---------------------------------------------------------------- typed commands

        public bool Execute(string commandLine)
        {
            string line = (commandLine ?? "").Trim();
            int sp = line.IndexOfAny(new[] { ' ', '\t' });
            string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
            string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();

            switch (cmd)
            {
                case "qr":
                    if (rest.Length == 0) return Usage("qr <json>   e.g. qr {\"id\":\"<guid>\",\"firstname\":\"Ana\",\"lastname\":\"Diaz\",\"companies\":[{\"id\":\"42\",\"name\":\"Acme\"}]}");
                    try { JToken.Parse(rest); }
                    catch (JsonException) { Log("note: the qr text is not valid JSON; the app will show \"Invalid QR Code\""); }
                    return Emit(Event("ON_BARCODE_SCAN", ("text", rest)));
                case "qr-bad":
                    return Emit(Event("ON_BARCODE_SCAN", ("text", "not-json")));
                case "finger":
                {
                    if (rest.Length == 0) return Usage("finger <template-or-userId>");
                    string userId;
                    // Matching is exact string equality between the typed text and a stored
                    // template. With no match, the typed text itself is sent as the userId, so
                    // "finger 7" identifies user 7 without any template.
                    lock (_gate) userId = _templates.FirstOrDefault(kv => kv.Value == rest).Key;
                    if (userId != null) Log($"template matches user {userId}");
                    return Identify(Event("ON_FINGERPRINT_IDENTIFY", ("userId", userId ?? rest)));
                }
                case "nomatch":
                    return Identify(Error("NO_TEMPLATE_MATCH_FOUND", rest.Length > 0 ? rest : "No match found."));
                case "identify-fail":
                    return Identify(Error("FINGERPRINT_IDENTIFY_FAILED", rest.Length > 0 ? rest : "Finger could not be identified."));
                case "enroll-fail":
                    return Emit(Error("FINGERPRINT_ENROLLMENT_FAILED", rest.Length > 0 ? rest : "Enrolment failed."));
                case "card":
                    return Card(rest);
                case "enroll":
                    return Enroll(rest.Length > 0 ? rest : Guid.NewGuid().ToString("N"));
                default:
                    return false;
            }
        }

        private bool Usage(string usage) { Log("usage: " + usage); return true; }

        private bool Card(string args)
        {
            const string usage = "card <fc> <tag> [rtas|rtk]   (rtas: 0<fc<4096, 0<tag<2^20; rtk: 0<fc<2^22, 0<tag<2^23)";
            string[] a = args.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length < 2 || a.Length > 3) return Usage(usage);
            string kind = a.Length == 3 ? a[2].ToLowerInvariant() : "rtas";
            if (kind != "rtas" && kind != "rtk") { Log($"card refused: unknown card kind '{a[2]}'; " + usage); return true; }
            bool rtk = kind == "rtk";
            if (!ulong.TryParse(a[0], out ulong fc) || !ulong.TryParse(a[1], out ulong tag))
            { Log("card refused: fc and tag must be non-negative integers; " + usage); return true; }
            ulong fcMax = rtk ? 1UL << 22 : 1UL << 12, tagMax = rtk ? 1UL << 23 : 1UL << 20;
            if (fc == 0 || tag == 0) { Log("card refused: the app drops cards whose fc or tag is 0"); return true; }
            if (fc >= fcMax || tag >= tagMax)
            { Log($"card refused: {kind} needs fc < {fcMax} and tag < {tagMax}"); return true; }

            // RTAS: 40-bit container, FC at bits 2..13, Tag at 14..33 (MSB first).
            // RTK:  48-bit container, FC at bits 2..23, Tag at 24..46.
            ulong n = rtk ? fc << 24 | tag << 1 : fc << 26 | tag << 6;
            int bytes = rtk ? 6 : 5;
            var sb = new StringBuilder(new string('.', 99));
            for (int i = bytes - 1; i >= 0; i--) sb.Append("0x").Append(((n >> (8 * i)) & 0xFF).ToString("X2")).Append(' ');
            string text = sb.ToString();
            if (text.Length != (rtk ? 129 : 124)) { Log("card refused: internal encoding error"); return true; }
            return Emit(Event("ON_NFC_CARD_READ", ("text", text)));
        }

        // A finger on the reader: its image first, then, a moment later, the identification result.
        private bool Identify(JObject result)
        {
            if (!Connected) { Log("no app connected"); return true; }
            // Each identification sends the same fixed image field and then, one second later, the
            // result, rather than anything read from a finger.
            if (Send(Event("ON_FINGERPRINT_IDENTIFY", ("image", "AAAA"))))
            {
                Thread.Sleep(EnrollStepDelayMs);
                Send(result);
            }
            return true;
        }

        private bool Enroll(string template)
        {
            if (!Connected) { Log("no app connected"); return true; }
            for (int step = 0; step < 3; step++)
            {
                if (!Send(Event("ON_FINGERPRINT_ENROLL", ("image", "AAAA"), ("feedback", "FINGER_OK")))) return true;
                Thread.Sleep(EnrollStepDelayMs);
                if (!Send(Event("ON_FINGERPRINT_ENROLL", ("feedback", "REMOVE_FINGER")))) return true;
                Thread.Sleep(EnrollStepDelayMs);
            }
            if (!Send(Event("ON_FINGERPRINT_ENROLL", ("feedback", "ENROLL_OK"), ("templateEnroll", template)))) return true;
            string target;
            lock (_gate)
            {
                target = _enrollTarget;
                if (target != null) _templates[target] = template;
            }
            Log(target != null ? $"stored template {template} for {target}"
                               : $"template {template} not stored: no FINGERPRINT_ENABLE_ENROLL user_id received");
            return true;
        }

        // ---------------------------------------------------------------- sending

        private static JObject Event(string type, params (string Key, string Value)[] fields)
        {
            var data = new JObject();
            foreach (var (k, v) in fields)
                if (v != null) data[k] = v; // omit rather than null
            return new JObject { ["type"] = type, ["data"] = data };
        }

        private static JObject Error(string errorType, string message) =>
            Event("ERROR", ("errorType", errorType), ("message", message));

        private bool Emit(JObject frame)
        {
            if (!Connected) { Log("no app connected"); return true; }
            Send(frame);
            return true;
        }

        // Sends one text frame to the current client; returns false (and logs) when it could not.
        private bool Send(JObject frame)
        {
            string problem = Check(frame);
            if (problem != null) { Log("refused to send: " + problem); return false; }
            string json = frame.ToString(Formatting.None);
            WebSocket ws;
            lock (_gate) ws = _current;
            if (ws == null || ws.State != WebSocketState.Open) { Log("no app connected"); return false; }
            _sendLock.Wait();
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                using var timeout = new CancellationTokenSource(SendTimeout);
                ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, timeout.Token).GetAwaiter().GetResult();
                Log("-> " + json);
                return true;
            }
            catch (Exception ex) { Log($"send failed ({ex.GetType().Name}: {ex.Message})"); return false; }
            finally { _sendLock.Release(); }
        }

        // Guard rails (device.md §9.6): data is an object, names are ones the app knows, no nulls.
        private static string Check(JObject frame)
        {
            string type = (frame["type"] as JValue)?.Value as string;
            if (type == null || !EventTypes.Contains(type)) return $"unknown type '{type}'";
            if (!(frame["data"] is JObject data)) return "data must be an object";
            foreach (var p in data.Properties())
                if (p.Value.Type != JTokenType.String) return $"field '{p.Name}' must be a string";
            string err = (string)data["errorType"], fb = (string)data["feedback"];
            if (type == "ERROR" && (err == null || !ErrorTypes.Contains(err))) return $"unknown errorType '{err}'";
            if (data["feedback"] != null && !Feedbacks.Contains(fb)) return $"unknown feedback '{fb}'";
            if (type == "ON_FINGERPRINT_ENROLL" && fb == null) return "ON_FINGERPRINT_ENROLL needs a feedback";
            return null;
        }

        private void Log(string line)
        {
            lock (_log) _log.WriteLine("[device] " + line);
        }
    }
}
