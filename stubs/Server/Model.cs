// Stand-in for the app's PIN-management service and back-end servers, which can't be had here.
// This file holds the shapes of the tester-edited data file, of the saved runtime state, and
// Received, the record of what the app sent. Property names of the data-file classes are the JSON
// keys; KioskConfig is spelled exactly as the app's CALTANOR.Entities.ValueObjects.KioskConfig.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Stubs.Server
{
    /// <summary>One thing the app sent that the server keeps: an activity, a kiosk badge, a new
    /// worker, an agreement or a log line. Fields hold the values as the app sent them.</summary>
    public sealed class Received
    {
        readonly KeyValuePair<string, string>[] _ordered;

        internal Received(string kind, IEnumerable<KeyValuePair<string, string>> fields)
        {
            Kind = kind;
            _ordered = fields.ToArray();
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in _ordered)
                map[pair.Key] = pair.Value;
            Fields = new ReadOnlyDictionary<string, string>(map);
        }

        /// <summary>"activity", "kiosk-in", "kiosk-out", "worker", "agreement" or "log".</summary>
        public string Kind { get; }

        /// <summary>Field name to value (keys are matched case-insensitively).</summary>
        public IReadOnlyDictionary<string, string> Fields { get; }

        internal IEnumerable<KeyValuePair<string, string>> Ordered => _ordered;

        /// <summary>The one-line form the server prints, e.g. "kiosk-in ProfileManageId=… Time=…".
        /// Long values are shortened and line breaks flattened; Fields keep them whole.</summary>
        public override string ToString()
        {
            var line = new StringBuilder(Kind);
            foreach (var pair in _ordered)
                line.Append(' ').Append(pair.Key).Append('=').Append(Shorten(pair.Value));
            return line.ToString();
        }

        static string Shorten(string value)
        {
            if (value == null)
                return "";
            var flat = value.Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
            return flat.Length <= 80 ? flat : flat.Substring(0, 77) + "...(" + flat.Length + " chars)";
        }
    }

    // ---- data file (data.json) -------------------------------------------------------------

    sealed class DataFile
    {
        public List<KioskData> Kiosks { get; set; } = new List<KioskData>();
        public List<UserData> Users { get; set; } = new List<UserData>();
        public List<OrganizationData> Organizations { get; set; } = new List<OrganizationData>();
        public List<WorkerData> Workers { get; set; } = new List<WorkerData>();
        public List<LocationData> Locations { get; set; } = new List<LocationData>();
    }

    sealed class KioskData
    {
        public string Pin { get; set; }
        public bool Enabled { get; set; } = true;
        public KioskConfig Config { get; set; }
        public string AgreementText { get; set; }
    }

    /// <summary>Same names and types as the app's KioskConfig (the flags are strings).</summary>
    sealed class KioskConfig
    {
        public ScanTypeKiosAvaliable ScanTypes { get; set; }
        public string PrimaryScan { get; set; }
        public string KioskMode { get; set; }
        public string DefaultMode { get; set; }
        public string CompanyNetwork { get; set; }
    }

    sealed class ScanTypeKiosAvaliable
    {
        public string IsUsingFingerVein { get; set; }
        public string IsUsingPhotographOfFace { get; set; }
        public string IsUsingQrCode { get; set; }
        public string IsUsingRfid { get; set; }
        public string isOnboardingRfid { get; set; }
    }

    sealed class UserData
    {
        public string Pin { get; set; }
        public string Email { get; set; }
        public Guid Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int OrganizationId { get; set; }
        public int WorkerTag { get; set; }
        public int LocationPolicy { get; set; }
        public List<Guid> Crew { get; set; } = new List<Guid>();

        public string Name => (FirstName + " " + LastName).Trim();
    }

    sealed class OrganizationData
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string AgreementText { get; set; }
    }

    /// <summary>A kiosk worker, from the data file or created by the app (K1).</summary>
    sealed class WorkerData
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public long Rfid { get; set; }
        public long FacilityCode { get; set; }
        public string FingerPrintIdentity { get; set; }
        public bool Active { get; set; }
        public string Message { get; set; }
        public List<long> Organizations { get; set; } = new List<long>();
    }

    sealed class LocationData
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    // ---- runtime state (saved to stateFile) ------------------------------------------------

    sealed class State
    {
        public long LastSyncId { get; set; }
        public List<Pairing> Devices { get; set; } = new List<Pairing>();
        public List<WorkerData> CreatedWorkers { get; set; } = new List<WorkerData>();
        /// <summary>Worker id (lower-case GUID) to its current SyncId and content hash.</summary>
        public Dictionary<string, SyncEntry> Sync { get; set; } = new Dictionary<string, SyncEntry>();
        public List<ReceivedRecord> Received { get; set; } = new List<ReceivedRecord>();
    }

    /// <summary>A device paired with a kiosk (by PIN) or a user (by Id), and its token.</summary>
    sealed class Pairing
    {
        public string DeviceId { get; set; }
        public string Kind { get; set; } // "kiosk" or "user"
        public string KioskPin { get; set; }
        public Guid UserId { get; set; }
        public string Token { get; set; }
        public DateTime PairedUtc { get; set; }
    }

    sealed class SyncEntry
    {
        public long SyncId { get; set; }
        public string Hash { get; set; }
    }

    sealed class ReceivedRecord
    {
        public string Kind { get; set; }
        public List<KeyValuePair<string, string>> Fields { get; set; } = new List<KeyValuePair<string, string>>();
    }
}
