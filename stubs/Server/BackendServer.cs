// Stand-in for the app's PIN-management service and back-end servers, which can't be had here.
// One Kestrel host on 127.0.0.1 answers both base URLs of the app: API_PM (PIN management) and
// API_ENDPOINT (token, user, kiosk and badge routes), as the app's callers under
// src/CALTANOR/Services use them. Answers are computed from the data file (re-read
// when it changes) and from runtime state (pairings, tokens, created workers, SyncIds, Received),
// which is kept in memory and, when a state file is given, saved after every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Server
{
    /// <summary>The app's back end on one local port. Both API_PM and API_ENDPOINT point at
    /// <see cref="Url"/>.</summary>
    public sealed class BackendServer : IDisposable
    {
        // No naming policy: keys are the C# property names, which is what the app's
        // case-sensitive RestSharp.SimpleJson parsing needs.
        static readonly JsonSerializerSettings JsonOut = new JsonSerializerSettings
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Include,
        };

        static readonly JsonSerializerSettings JsonIn = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            FloatParseHandling = FloatParseHandling.Decimal,
        };

        const string SignInPage =
            "<!DOCTYPE html><html><head><title>Sign in to your account</title></head>" +
            "<body><h1>Sign in to your account</h1><p>Access for this kiosk has been revoked.</p></body></html>";

        readonly string _dataFile;
        readonly string _stateFile;
        readonly int _port;
        readonly TextWriter _log;
        readonly object _life = new object();    // Start/Stop/Dispose
        readonly object _gate = new object();    // data and state
        readonly object _logGate = new object();
        readonly List<Route> _routes = new List<Route>();

        WebApplication _app;
        volatile string _url;
        int _lastPort;
        bool _disposed;

        DataFile _data;
        DateTime _dataStamp;
        long _dataLength = -1;
        string _rejectedVersion;
        bool _missingReported;
        State _state = new State();
        readonly List<Received> _received = new List<Received>();

        /// <param name="dataFile">The tester-edited JSON file (see data.json beside this source).</param>
        /// <param name="port">0 picks any free port.</param>
        /// <param name="stateFile">Where runtime state is loaded at Start and saved after each
        /// change; null keeps it in memory only.</param>
        /// <param name="log">Where kept items and pairings are printed; Console.Out by default.</param>
        public BackendServer(string dataFile, int port = 0, string stateFile = null, TextWriter log = null)
        {
            if (string.IsNullOrWhiteSpace(dataFile))
                throw new ArgumentException("A data file is required.", nameof(dataFile));
            if (port < 0 || port > 65535)
                throw new ArgumentOutOfRangeException(nameof(port));
            _dataFile = Path.GetFullPath(dataFile);
            _stateFile = string.IsNullOrWhiteSpace(stateFile) ? null : Path.GetFullPath(stateFile);
            _port = port;
            _log = log ?? Console.Out;
            RegisterRoutes();
        }

        /// <summary>The back-end is down while the PIN-management service still answers: back-end
        /// calls have their connection dropped.</summary>
        public bool BackEndDown { get; set; }

        /// <summary>"http://127.0.0.1:&lt;port&gt;/" once started (null before the first Start).</summary>
        public string Url => _url;

        /// <summary>Snapshot of everything kept so far, oldest first.</summary>
        public IReadOnlyList<Received> Received
        {
            get { lock (_gate) return _received.ToArray(); }
        }

        public void Start()
        {
            lock (_life)
            {
                if (_disposed)
                    throw new ObjectDisposedException(nameof(BackendServer));
                if (_app != null)
                    return;
                lock (_gate)
                {
                    LoadState();
                    RefreshData(startup: true);
                }
                int wanted = _port != 0 ? _port : _lastPort;
                WebApplication app;
                try
                {
                    app = Launch(wanted);
                }
                catch (Exception) when (_port == 0 && wanted != 0)
                {
                    app = Launch(0); // the previous port was taken meanwhile
                }
                var address = app.Services.GetRequiredService<IServer>().Features
                    .Get<IServerAddressesFeature>().Addresses.First();
                _lastPort = new Uri(address).Port;
                _url = "http://127.0.0.1:" + _lastPort + "/";
                _app = app;
            }
        }

        public void Stop()
        {
            lock (_life)
            {
                var app = _app;
                if (app == null)
                    return;
                _app = null;
                try
                {
                    using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
                        Task.Run(() => app.StopAsync(cts.Token)).GetAwaiter().GetResult();
                }
                finally
                {
                    Task.Run(async () => await app.DisposeAsync()).GetAwaiter().GetResult();
                }
            }
        }

        public void Dispose()
        {
            lock (_life)
            {
                Stop();
                _disposed = true;
            }
        }

        WebApplication Launch(int port)
        {
            var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(BackendServer).Assembly.GetName().Name,
            });
            builder.WebHost.UseKestrelCore();
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
            var app = builder.Build();
            app.Run(Dispatch);
            try
            {
                Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
            }
            catch
            {
                Task.Run(async () => await app.DisposeAsync()).GetAwaiter().GetResult();
                throw;
            }
            return app;
        }

        // ---- routing --------------------------------------------------------------------

        sealed class Route
        {
            public string Method;
            public string[] Segments;
            public Func<Call, Reply> Handler;
        }

        sealed class Call
        {
            public HttpContext Http;
            public Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public IFormCollection Form;
            public string Body;

            public string this[string name] => Values.TryGetValue(name, out var v) ? v : "";

            public string Field(string name) =>
                Form != null && Form.TryGetValue(name, out var v) ? v.ToString() : "";

            public StringValues Fields(string name) =>
                Form != null && Form.TryGetValue(name, out var v) ? v : StringValues.Empty;
        }

        sealed class Reply
        {
            public int Status = 200;
            public string ContentType = "application/json; charset=utf-8";
            public string Body;
        }

        void On(string method, string template, Func<Call, Reply> handler) =>
            _routes.Add(new Route { Method = method, Segments = template.Split('/'), Handler = handler });

        void RegisterRoutes()
        {
            // PIN management (API_PM): camelCase, errorMessage always present.
            On("GET", "api/PinManagement/{pin}", PinLookup);

            // Status, pairing and tokens (no Authorization).
            On("GET", "api/status", c => Ok(null));
            On("GET", "api/token/pair/{pin}/{deviceid}/{email}", PairUser);
            On("GET", "api/kiosk/token/pair/{pin}/{deviceid}", PairKiosk);
            On("GET", "api/token/{deviceid}", TokenForDevice);
            On("GET", "api/kiosk/token/{deviceid}", TokenForDevice);

            // Personal app.
            On("GET", "api/users/username", UserName);
            On("GET", "api/users/profile", UserProfile);
            On("GET", "api/Users/geoAccess", GeoAccess);
            On("GET", "api/Users/GetVacsAgreementText/{organizationId}", OrganizationAgreement);
            On("POST", "api/Users/SaveAgreedmentText", SaveAgreement);
            On("POST", "api/Users/GetWorkerLocations", WorkerLocations);

            // Kiosk: literal actions first, then the one-segment profile lookup.
            On("POST", "api/WorkerKiosk/Create", CreateWorker);
            On("POST", "api/WorkerKiosk/GetConfigKiosk/{deviceId}", KioskConfigFor);
            On("GET", "api/WorkerKiosk/SyncProfiles/{kioskId}/{lastSyncId}", SyncProfiles);
            On("POST", "api/WorkerKiosk/DeletedWorkers", DeletedWorkers);
            On("GET", "api/WorkerKiosk/GetKioskWorkersCompanys/{profileId}", WorkerCompanies);
            On("POST", "api/WorkerKiosk/saveLog", SaveLog);
            On("GET", "api/WorkerKiosk/GetAgreementText/{Id}", KioskAgreement);
            On("GET", "api/WorkerKiosk/{profileManageId}", WorkerByProfile);

            // Badge uploads: the app checks for HTTP 200 here.
            On("POST", "api/badge/activity", Activities);
            On("POST", "api/badgekiosk/in", c => KioskBadge(c, "kiosk-in"));
            On("POST", "api/badgekiosk/out", c => KioskBadge(c, "kiosk-out"));
        }

        async Task Dispatch(HttpContext http)
        {
            var request = http.Request;
            var path = request.Path.Value ?? "";
            // Kestrel has already decoded the path, so %7BId%7D arrives as {Id}. Empty segments
            // are kept so that an empty last placeholder (e.g. no e-mail) still matches.
            var segments = (path.StartsWith("/") ? path.Substring(1) : path).Split('/');
            var call = new Call { Http = http };
            var route = _routes.FirstOrDefault(r =>
                string.Equals(r.Method, request.Method, StringComparison.OrdinalIgnoreCase) && Match(r, segments, call));
            Reply reply;
            if (BackEndDown && route?.Handler != (Func<Call, Reply>)PinLookup)
            {
                http.Abort();
                return;
            }
            if (route == null)
            {
                Print("no route for " + request.Method + " " + path);
                reply = Fail("No such route.", status: 404);
            }
            else
            {
                try
                {
                    if (request.HasFormContentType)
                        call.Form = await request.ReadFormAsync();
                    else
                        using (var reader = new StreamReader(request.Body, Encoding.UTF8))
                            call.Body = await reader.ReadToEndAsync();
                    lock (_gate)
                    {
                        RefreshData(startup: false);
                        reply = route.Handler(call);
                    }
                }
                catch (Exception ex)
                {
                    Print("error in " + request.Method + " " + path + ": " + ex.Message);
                    reply = Fail("Server error: " + ex.Message, status: 500);
                }
            }
            http.Response.StatusCode = reply.Status;
            http.Response.ContentType = reply.ContentType;
            await http.Response.WriteAsync(reply.Body ?? "");
        }

        static bool Match(Route route, string[] segments, Call call)
        {
            if (route.Segments.Length != segments.Length)
                return false;
            call.Values.Clear();
            for (int i = 0; i < segments.Length; i++)
            {
                var t = route.Segments[i];
                if (t.StartsWith("{") && t.EndsWith("}"))
                    call.Values[t.Substring(1, t.Length - 2)] = segments[i];
                else if (!string.Equals(t, segments[i], StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }

        // ---- replies ----------------------------------------------------------------------

        static Reply Json(object body, int status = 200) =>
            new Reply { Status = status, Body = JsonConvert.SerializeObject(body, JsonOut) };

        static Reply Ok(object data) =>
            Json(new { Success = true, Data = data, ErrorMessages = new object[0] });

        static object Error(string field, string value, string message) =>
            new { FieldName = field, CurrentValue = value, Message = message };

        static Reply Fail(string message, string field = null, string value = null, int status = 200) =>
            Fails(new[] { Error(field, value, message) }, status);

        static Reply Fails(IEnumerable<object> errors, int status = 200) =>
            Json(new { Success = false, Data = (object)null, ErrorMessages = errors.ToArray() }, status);

        // ---- authentication ---------------------------------------------------------------

        Pairing FromToken(Call c)
        {
            string header = c.Http.Request.Headers.Authorization;
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return null;
            var token = header.Substring(7).Trim();
            return token.Length == 0 ? null : _state.Devices.FirstOrDefault(d => d.Token == token);
        }

        /// <summary>The user of the bearer token. Fails for unknown tokens, kiosk tokens and users
        /// removed from the data file.</summary>
        bool AuthUser(Call c, out UserData user, out Reply fail, int status = 200)
        {
            user = null;
            var p = FromToken(c);
            if (p == null || p.Kind != "user")
                fail = Fail("Unauthorized.", status: status);
            else if ((user = FindUser(p.UserId)) == null)
                fail = Fail("The user no longer exists.", status: status);
            else
                fail = null;
            return fail == null;
        }

        /// <summary>The kiosk of the bearer token. Fails for unknown tokens, user tokens and kiosks
        /// that were removed or disabled (access revoked).</summary>
        bool AuthKiosk(Call c, out KioskData kiosk, out Reply fail, int status = 200)
        {
            kiosk = null;
            var p = FromToken(c);
            if (p == null || p.Kind != "kiosk")
                fail = Fail("Unauthorized.", status: status);
            else if ((kiosk = FindKiosk(p.KioskPin)) == null || !kiosk.Enabled)
                fail = Fail("Access for this kiosk has been revoked.", status: status);
            else
                fail = null;
            return fail == null;
        }

        /// <summary>Either kind; gives the field that names the sender in Received.</summary>
        bool AuthAny(Call c, out KeyValuePair<string, string> sender, out Reply fail, int status = 200)
        {
            sender = default;
            var p = FromToken(c);
            if (p != null && p.Kind == "user")
            {
                var ok = AuthUser(c, out var user, out fail, status);
                if (ok)
                    sender = Pair("Email", user.Email);
                return ok;
            }
            var okKiosk = AuthKiosk(c, out var kiosk, out fail, status);
            if (okKiosk)
                sender = Pair("KioskPin", kiosk.Pin);
            return okKiosk;
        }

        // ---- PIN management and pairing ---------------------------------------------------

        Reply PinLookup(Call c)
        {
            var pin = c["pin"].Trim();
            bool known = pin.Length > 0 && (FindKiosk(pin) != null || FindUserByPin(pin) != null);
            if (!known)
                return Json(new { data = (object)null, errorMessage = "PIN not found" });
            var server = "http://127.0.0.1:" + c.Http.Connection.LocalPort + "/";
            return Json(new { data = new { server }, errorMessage = (string)null });
        }

        Reply PairUser(Call c)
        {
            var pin = c["pin"].Trim();
            var deviceId = c["deviceid"].Trim();
            var email = c["email"].Trim();
            var user = pin.Length > 8 ? FindUserByPin(pin) : null;
            if (user == null)
                return Fail("The PIN is invalid.", "pin", pin);
            if (!string.Equals((user.Email ?? "").Trim(), email, StringComparison.OrdinalIgnoreCase))
                return Fail("User name or password is wrong.", "email", email);
            if (deviceId.Length == 0)
                return Fail("A device id is required.", "deviceid", deviceId);
            var token = PairDevice(new Pairing { DeviceId = deviceId, Kind = "user", UserId = user.Id });
            Print("paired user " + pin + " (" + user.Email + ") device " + deviceId);
            return Ok(token);
        }

        Reply PairKiosk(Call c)
        {
            var pin = c["pin"].Trim();
            var deviceId = c["deviceid"].Trim();
            var kiosk = pin.Length > 0 && pin.Length <= 8 ? FindKiosk(pin) : null;
            if (kiosk == null || !kiosk.Enabled)
                return Fail("The PIN is invalid.", "pin", pin);
            if (deviceId.Length == 0)
                return Fail("A device id is required.", "deviceid", deviceId);
            var token = PairDevice(new Pairing { DeviceId = deviceId, Kind = "kiosk", KioskPin = kiosk.Pin });
            Print("paired kiosk " + pin + " device " + deviceId);
            return Ok(token);
        }

        string PairDevice(Pairing pairing)
        {
            _state.Devices.RemoveAll(d => string.Equals(d.DeviceId, pairing.DeviceId, StringComparison.OrdinalIgnoreCase));
            pairing.Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            pairing.PairedUtc = DateTime.UtcNow;
            _state.Devices.Add(pairing);
            SaveState();
            return pairing.Token;
        }

        /// <summary>A4 and A5: the current token of a paired device, whichever kind it is.</summary>
        Reply TokenForDevice(Call c)
        {
            var deviceId = c["deviceid"].Trim();
            var p = _state.Devices.FirstOrDefault(d => string.Equals(d.DeviceId, deviceId, StringComparison.OrdinalIgnoreCase));
            return p == null ? Fail("This device is not paired.", "deviceid", deviceId) : Ok(p.Token);
        }

        // ---- personal app -----------------------------------------------------------------

        Reply UserName(Call c) =>
            AuthUser(c, out var user, out var fail) ? Ok(user.Name) : fail;

        Reply UserProfile(Call c)
        {
            if (!AuthUser(c, out var user, out var fail))
                return fail;
            string crewName = user.WorkerTag == 20 ? user.Name + " crew" : null;
            var crew = (user.Crew ?? new List<Guid>())
                .Select(FindUser).Where(u => u != null)
                .Select(u => UserInfo(u, crewName, hasMobileAccess: !string.IsNullOrEmpty(u.Pin), crew: new object[0]))
                .ToArray();
            if (crewName == null)
                crewName = _data.Users.Where(f => f.Crew != null && f.Crew.Contains(user.Id))
                    .Select(f => f.Name + " crew").FirstOrDefault();
            return Ok(UserInfo(user, crewName, hasMobileAccess: true, crew: crew));
        }

        static object UserInfo(UserData u, string foremanCrewName, bool hasMobileAccess, object[] crew) => new
        {
            Id = u.Id.ToString("D"),
            TrackWorkerId = u.Id.ToString("D"),
            u.FirstName,
            u.LastName,
            Name = u.Name,
            u.OrganizationId,
            u.WorkerTag,
            HasMobileAccess = hasMobileAccess,
            ForemanCrewName = foremanCrewName,
            u.Email,
            CrewWorkers = crew,
            IsSynchronized = true,
            ProfileManageId = u.Id.ToString("D"),
        };

        Reply GeoAccess(Call c)
        {
            var p = FromToken(c);
            if (p == null || p.Kind != "user")
                return Fail("Unauthorized.");
            var user = FindUser(p.UserId);
            int value = user?.LocationPolicy ?? 0;
            string text = user == null ? "User not found" : value == 100 ? "Mandatory" : value == 300 ? "Optional" : "Not required";
            return Ok(new { value, text });
        }

        Reply OrganizationAgreement(Call c)
        {
            if (!AuthUser(c, out _, out var fail))
                return fail;
            var idText = c["organizationId"];
            var org = long.TryParse(idText, out var id) ? FindOrganization(id) : null;
            return org == null ? Fail("Unknown organization.", "organizationId", idText) : Ok(org.AgreementText ?? "");
        }

        Reply SaveAgreement(Call c)
        {
            if (!AuthUser(c, out var user, out var fail))
                return fail;
            Keep("agreement",
                Pair("IsUserAgreed", c.Field("IsUserAgreed")),
                Pair("AgreedDateTime", c.Field("AgreedDateTime")),
                Pair("AgreedTextHTML", c.Field("AgreedTextHTML")),
                Pair("Email", user.Email));
            return Ok(null);
        }

        Reply WorkerLocations(Call c)
        {
            if (!AuthUser(c, out _, out var fail))
                return fail;
            return Ok(_data.Locations.Select(l => new { l.id, l.name }).ToArray());
        }

        // ---- kiosk ------------------------------------------------------------------------

        Reply CreateWorker(Call c)
        {
            if (!AuthKiosk(c, out var kiosk, out var fail))
                return fail;
            string first = c.Field("FirstName").Trim(), last = c.Field("LastName").Trim();
            string profile = c.Field("ProfileManageId").Trim(), orgText = c.Field("OrganizationId").Trim();
            string fpText = c.Field("FacilityCode").Trim(), rfidText = c.Field("Rfid").Trim();
            var errors = new List<object>();
            if (first.Length == 0)
                errors.Add(Error("FirstName", first, "FirstName is required."));
            if (profile.Length == 0)
                errors.Add(Error("ProfileManageId", profile, "ProfileManageId is required."));
            else if (!Guid.TryParse(profile, out _))
                errors.Add(Error("ProfileManageId", profile, "ProfileManageId must be a GUID."));
            else if (FindWorker(profile) != null)
                errors.Add(Error("ProfileManageId", profile, "A worker with this ProfileManageId already exists."));
            if (!long.TryParse(orgText, out var orgId))
                errors.Add(Error("OrganizationId", orgText, "OrganizationId must be a number."));
            long facility = 0, rfid = 0;
            if (fpText.Length > 0 && !long.TryParse(fpText, out facility))
                errors.Add(Error("FacilityCode", fpText, "FacilityCode must be a number."));
            if (rfidText.Length > 0 && !long.TryParse(rfidText, out rfid))
                errors.Add(Error("Rfid", rfidText, "Rfid must be a number."));
            if (errors.Count > 0)
                return Fails(errors);

            var worker = new WorkerData
            {
                Id = Guid.Parse(profile).ToString("D"),
                FirstName = first,
                LastName = last,
                Rfid = rfid,
                FacilityCode = facility,
                FingerPrintIdentity = c.Field("FingerPrintIdentity"),
                Active = true,
                Message = null,
                Organizations = new List<long> { orgId },
            };
            _state.CreatedWorkers.Add(worker);
            UpdateSyncIds();
            Keep("worker",
                Pair("ProfileManageId", worker.Id),
                Pair("FirstName", first),
                Pair("LastName", last),
                Pair("OrganizationId", orgText),
                Pair("FingerPrintIdentity", c.Field("FingerPrintIdentity")),
                Pair("FacilityCode", fpText),
                Pair("Rfid", rfidText),
                Pair("IsUserAgreed", c.Field("IsUserAgreed")),
                Pair("AgreedDateTime", c.Field("AgreedDateTime")),
                Pair("AgreedTextHTML", c.Field("AgreedTextHTML")),
                Pair("WorkerImageLength", c.Field("WorkerImage").Length.ToString()),
                Pair("KioskPin", kiosk.Pin));
            return Ok(worker.Id);
        }

        Reply KioskConfigFor(Call c)
        {
            var p = FromToken(c);
            var kiosk = p != null && p.Kind == "kiosk" ? FindKiosk(p.KioskPin) : null;
            if (kiosk != null && !kiosk.Enabled)
                return new Reply { ContentType = "text/html; charset=utf-8", Body = SignInPage };
            return AuthKiosk(c, out kiosk, out var fail) ? Ok(kiosk.Config) : fail;
        }

        Reply SyncProfiles(Call c)
        {
            if (!AuthKiosk(c, out _, out var fail))
                return fail;
            var text = c["lastSyncId"];
            if (!long.TryParse(text, out var last))
                return Fail("lastSyncId must be a number.", "lastSyncId", text);
            var changed = CurrentWorkers()
                .Select(w => new { Worker = w, SyncId = _state.Sync.TryGetValue(w.Id, out var e) ? e.SyncId : 0 })
                .Where(x => x.SyncId > last)
                .OrderBy(x => x.SyncId)
                .Select(x => new
                {
                    x.Worker.Id,
                    x.Worker.FirstName,
                    x.Worker.LastName,
                    x.Worker.Rfid,
                    x.Worker.FacilityCode,
                    x.Worker.FingerPrintIdentity,
                    x.SyncId,
                    x.Worker.Active,
                    x.Worker.Message,
                    Organizations = (x.Worker.Organizations ?? new List<long>())
                        .Select(o => new { id = o, OrganizationId = o, Name = OrganizationName(o) }).ToArray(),
                })
                .ToArray();
            return Ok(changed);
        }

        Reply DeletedWorkers(Call c)
        {
            if (!AuthKiosk(c, out _, out var fail))
                return fail;
            var gone = c.Fields("workers").Where(id => id != null && FindWorker(id) == null).ToArray();
            return Ok(new { workers = gone });
        }

        Reply WorkerCompanies(Call c)
        {
            if (!AuthKiosk(c, out _, out var fail))
                return fail;
            var worker = FindWorker(c["profileId"]);
            var companies = (worker?.Organizations ?? new List<long>())
                .Select(o => new { id = o, Name = OrganizationName(o), kioskErrorMessages = new object[0] })
                .ToArray();
            return Ok(companies);
        }

        Reply SaveLog(Call c)
        {
            if (!AuthAny(c, out var sender, out var fail))
                return fail;
            foreach (var line in c.Fields("log"))
                Keep("log", Pair("Message", line ?? ""), sender);
            return Ok(null);
        }

        Reply KioskAgreement(Call c) =>
            AuthKiosk(c, out var kiosk, out var fail) ? Ok(kiosk.AgreementText ?? "") : fail;

        /// <summary>K9. The app sends "Bearer CALTANOR.Entities.Token" here, so the header is
        /// not checked.</summary>
        Reply WorkerByProfile(Call c)
        {
            var id = c["profileManageId"];
            var w = FindWorker(id);
            if (w == null)
                return Fail("Worker not found.", "profileManageId", id);
            var first = (w.Organizations ?? new List<long>()).Select(o => (int)o).FirstOrDefault();
            return Ok(new
            {
                w.Id,
                TrackWorkerId = w.Id,
                w.FirstName,
                w.LastName,
                Name = ((w.FirstName ?? "") + " " + (w.LastName ?? "")).Trim(),
                OrganizationId = first,
                WorkerTag = 10,
                HasMobileAccess = false,
                ForemanCrewName = (string)null,
                Email = (string)null,
                CrewWorkers = new object[0],
                IsSynchronized = true,
                ProfileManageId = w.Id,
            });
        }

        // ---- badge uploads ------------------------------------------------------------------

        Reply Activities(Call c)
        {
            if (!AuthAny(c, out var sender, out var fail, status: 401))
                return fail;
            JArray items;
            try
            {
                items = JsonConvert.DeserializeObject<JToken>(c.Body ?? "", JsonIn) as JArray;
            }
            catch (JsonException)
            {
                items = null;
            }
            if (items == null)
                return Fail("The body must be a JSON array of activities.", status: 400);
            foreach (var item in items.OfType<JObject>())
                Keep("activity",
                    Pair("Id", Raw(item["Id"])),
                    Pair("UserId", Raw(item["UserId"])),
                    Pair("Time", Raw(item["Time"])),
                    Pair("Event", Raw(item["Event"])),
                    Pair("Longitude", Raw(item["Longitude"])),
                    Pair("Latitude", Raw(item["Latitude"])),
                    sender);
            return Ok(null);
        }

        Reply KioskBadge(Call c, string kind)
        {
            if (!AuthAny(c, out var sender, out var fail, status: 401))
                return fail;
            Keep(kind,
                Pair("ProfileManageId", c.Field("ProfileManageId")),
                Pair("OrganizationId", c.Field("OrganizationId")),
                Pair("Time", c.Field("Time")),
                Pair("Event", c.Field("Event")),
                Pair("Synchronized", c.Field("Synchronized")),
                Pair("Longitude", c.Field("Longitude")),
                Pair("Latitude", c.Field("Latitude")),
                Pair("kioskid", c.Field("kioskid")),
                sender);
            return Ok(null);
        }

        static string Raw(JToken token) =>
            token == null || token.Type == JTokenType.Null ? "" :
            token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);

        static KeyValuePair<string, string> Pair(string key, string value) =>
            new KeyValuePair<string, string>(key, value ?? "");

        // ---- lookups ------------------------------------------------------------------------

        KioskData FindKiosk(string pin) =>
            pin == null ? null : _data.Kiosks.FirstOrDefault(k => k.Pin != null && k.Pin.Trim() == pin);

        UserData FindUserByPin(string pin) =>
            _data.Users.FirstOrDefault(u => !string.IsNullOrEmpty(u.Pin) && u.Pin.Trim() == pin);

        UserData FindUser(Guid id) => _data.Users.FirstOrDefault(u => u.Id == id);

        OrganizationData FindOrganization(long id) => _data.Organizations.FirstOrDefault(o => o.Id == id);

        string OrganizationName(long id) => FindOrganization(id)?.Name ?? "Organization " + id;

        /// <summary>Data-file workers, then app-created ones whose id the data file doesn't use.</summary>
        IEnumerable<WorkerData> CurrentWorkers()
        {
            var ids = new HashSet<string>(_data.Workers.Select(w => w.Id));
            return _data.Workers.Concat(_state.CreatedWorkers.Where(w => !ids.Contains(w.Id)));
        }

        WorkerData FindWorker(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                return null;
            var key = Guid.TryParse(id.Trim(), out var g) ? g.ToString("D") : id.Trim();
            return CurrentWorkers().FirstOrDefault(w => string.Equals(w.Id, key, StringComparison.OrdinalIgnoreCase));
        }

        // ---- state ------------------------------------------------------------------------

        void Keep(string kind, params KeyValuePair<string, string>[] fields)
        {
            var item = new Received(kind, fields);
            _received.Add(item);
            SaveState();
            Print(item.ToString());
        }

        /// <summary>Gives each current worker a SyncId when first seen and a new, higher one when
        /// its content changes; forgets workers that are gone, so that one coming back is new.</summary>
        bool UpdateSyncIds()
        {
            bool changed = false;
            var seen = new HashSet<string>();
            foreach (var w in CurrentWorkers())
            {
                seen.Add(w.Id);
                var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(w, JsonOut))));
                if (!_state.Sync.TryGetValue(w.Id, out var entry) || entry.Hash != hash)
                {
                    _state.Sync[w.Id] = new SyncEntry { SyncId = ++_state.LastSyncId, Hash = hash };
                    changed = true;
                }
            }
            foreach (var id in _state.Sync.Keys.Where(k => !seen.Contains(k)).ToList())
            {
                _state.Sync.Remove(id);
                changed = true;
            }
            return changed;
        }

        /// <summary>Re-reads the data file when its time stamp or size changed. At startup a
        /// missing or broken file throws; later the previous data is kept and one line printed.</summary>
        void RefreshData(bool startup)
        {
            var info = new FileInfo(_dataFile);
            if (!info.Exists)
            {
                if (startup)
                    throw new FileNotFoundException("Data file not found.", _dataFile);
                if (!_missingReported)
                    Print("data file " + _dataFile + " is missing; keeping the previous data");
                _missingReported = true;
                return;
            }
            _missingReported = false;
            var version = info.LastWriteTimeUtc.Ticks + ":" + info.Length;
            if (!startup && _data != null && info.LastWriteTimeUtc == _dataStamp && info.Length == _dataLength)
                return;
            if (!startup && version == _rejectedVersion)
                return;
            DataFile data;
            try
            {
                data = ParseData(File.ReadAllText(_dataFile), out var warnings);
                foreach (var warning in warnings)
                    Print("data file: " + warning);
            }
            catch (Exception ex) when (!startup)
            {
                if (!(ex is IOException))
                    _rejectedVersion = version; // a broken edit is reported once, not per request
                Print("data file not loaded, keeping the previous data: " + ex.Message);
                return;
            }
            catch (Exception ex) when (startup && (ex is JsonException || ex is InvalidDataException))
            {
                throw new InvalidDataException("Data file " + _dataFile + " is not valid: " + ex.Message, ex);
            }
            if (!startup)
                Print("data file reloaded");
            _data = data;
            _dataStamp = info.LastWriteTimeUtc;
            _dataLength = info.Length;
            _rejectedVersion = null;
            if (UpdateSyncIds())
                SaveState();
        }

        static DataFile ParseData(string text, out List<string> warnings)
        {
            var data = JsonConvert.DeserializeObject<DataFile>(text, JsonIn)
                ?? throw new InvalidDataException("The file is empty.");
            data.Kiosks = (data.Kiosks ?? new List<KioskData>()).Where(k => k != null).ToList();
            data.Users = (data.Users ?? new List<UserData>()).Where(u => u != null).ToList();
            data.Organizations = (data.Organizations ?? new List<OrganizationData>()).Where(o => o != null).ToList();
            data.Workers = (data.Workers ?? new List<WorkerData>()).Where(w => w != null).ToList();
            data.Locations = (data.Locations ?? new List<LocationData>()).Where(l => l != null).ToList();
            warnings = new List<string>();
            foreach (var w in data.Workers)
            {
                if (!Guid.TryParse(w.Id, out var id))
                    throw new InvalidDataException("Worker Id '" + w.Id + "' is not a GUID.");
                w.Id = id.ToString("D"); // the app compares ids as lower-case GUID text
                w.Organizations = w.Organizations ?? new List<long>();
            }
            foreach (var dup in data.Workers.GroupBy(w => w.Id).Where(g => g.Count() > 1))
                warnings.Add("worker Id " + dup.Key + " appears " + dup.Count() + " times; only the first is used");
            data.Workers = data.Workers.GroupBy(w => w.Id).Select(g => g.First()).ToList();
            foreach (var k in data.Kiosks)
            {
                k.Pin = k.Pin?.Trim();
                if (string.IsNullOrEmpty(k.Pin) || k.Pin.Length > 8)
                    warnings.Add("kiosk PIN '" + k.Pin + "' must have 1 to 8 characters; the app sends longer PINs as personal PINs");
            }
            foreach (var u in data.Users.Where(u => !string.IsNullOrEmpty(u.Pin)))
            {
                u.Pin = u.Pin.Trim();
                if (u.Pin.Length <= 8)
                    warnings.Add("user PIN '" + u.Pin + "' must have more than 8 characters; the app sends shorter PINs as kiosk PINs");
            }
            return data;
        }

        void LoadState()
        {
            if (_stateFile == null || !File.Exists(_stateFile))
                return;
            State state;
            try
            {
                state = JsonConvert.DeserializeObject<State>(File.ReadAllText(_stateFile), JsonIn) ?? new State();
            }
            catch (JsonException ex)
            {
                throw new InvalidDataException("State file " + _stateFile + " is not valid: " + ex.Message, ex);
            }
            state.Devices = state.Devices ?? new List<Pairing>();
            state.CreatedWorkers = state.CreatedWorkers ?? new List<WorkerData>();
            state.Sync = new Dictionary<string, SyncEntry>(state.Sync ?? new Dictionary<string, SyncEntry>());
            _received.Clear();
            foreach (var r in state.Received ?? new List<ReceivedRecord>())
                _received.Add(new Received(r.Kind, r.Fields ?? new List<KeyValuePair<string, string>>()));
            state.Received = null;
            _state = state;
        }

        void SaveState()
        {
            if (_stateFile == null)
                return;
            _state.Received = _received
                .Select(r => new ReceivedRecord { Kind = r.Kind, Fields = r.Ordered.ToList() })
                .ToList();
            var text = JsonConvert.SerializeObject(_state, Formatting.Indented);
            _state.Received = null;
            var dir = Path.GetDirectoryName(_stateFile);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            var temp = _stateFile + ".tmp";
            File.WriteAllText(temp, text);
            File.Move(temp, _stateFile, overwrite: true);
        }

        void Print(string line)
        {
            lock (_logGate)
            {
                _log.WriteLine("[server] " + line);
                _log.Flush();
            }
        }
    }
}
