// Stand-in for the far side's data: what its web service serves (loaded from a JSON file) and what it was sent (kept in memory).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Server
{
    public class StoredAlert : monitorAlertDto
    {
        public bool resolved;
    }

    public class QuickJob
    {
        public string jobUid;
        public string componentUid;
        public long deviceId;
        public jobVariableDto[] variables;
    }

    public class Location
    {
        public string deviceUid;
        public double latitude;
        public double longitude;
    }

    public class Tunnel
    {
        public Guid deviceSessionId;
        public string sessionId;
    }

    public class ServerState
    {
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public List<string> sessions = new List<string>();
        public List<string> accounts = new List<string>();
        public List<profileDto> profiles = new List<profileDto>();
        public List<StoredAlert> alerts = new List<StoredAlert>();
        public List<componentDto> components = new List<componentDto>();
        public List<globalSetting> settings = new List<globalSetting>();
        public List<variableDto> variables = new List<variableDto>();
        public string secureTunnelAddress;

        public List<QuickJob> quickJobs = new List<QuickJob>();
        public List<Location> locations = new List<Location>();
        public List<Dictionary<string, string>> pushRegistrations = new List<Dictionary<string, string>>();
        public List<Tunnel> tunnels = new List<Tunnel>();
        public List<Hashtable> logins = new List<Hashtable>();
        public List<Hashtable> audits = new List<Hashtable>();

        public static ServerState Load(string path)
        {
            return JsonSerializer.Deserialize<ServerState>(File.ReadAllText(path), Json);
        }

        public IEnumerable<deviceDto> AllDevices()
        {
            return profiles.SelectMany(p => (p.favourites ?? new deviceDto[0]).Concat(p.devices ?? new deviceDto[0]));
        }

        // What GET /state shows: the favourites per profile and everything recorded.
        public object Recorded()
        {
            return new
            {
                favourites = profiles.ToDictionary(p => p.uid, p => (p.favourites ?? new deviceDto[0]).Select(d => d.id).ToArray()),
                resolvedAlerts = alerts.Where(a => a.resolved).Select(a => a.uid).ToArray(),
                quickJobs,
                locations,
                pushRegistrations,
                tunnels,
                logins,
                audits,
            };
        }
    }
}
