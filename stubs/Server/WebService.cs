// Stand-in for the far side's SOAP web service (http://ws.cs.alvenix.com/): the operations the proxy calls, served from ServerState.
using System;
using System.Linq;
using System.ServiceModel;
using System.Text.Json;
using DorlaRix.Backend;
using Microsoft.AspNetCore.Http;

namespace Server
{
    internal class WebService : IAlveNixService
    {
        private readonly ServerState state;
        private readonly IHttpContextAccessor http;

        public WebService(ServerState state, IHttpContextAccessor http)
        {
            this.state = state;
            this.http = http;
        }

        // Logs the request and refuses it unless its sessionId header is an accepted console session.
        private void Check(string operation, string arguments = "")
        {
            string session = http.HttpContext.Request.Headers["sessionId"];
            Console.WriteLine("ws {0} session={1} {2}", operation, session, arguments);
            if (string.IsNullOrEmpty(session) || !state.sessions.Contains(session, StringComparer.OrdinalIgnoreCase))
            {
                throw new FaultException("Invalid session: " + session);
            }
        }

        private static T Copy<T>(T value)
        {
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, ServerState.Json), ServerState.Json);
        }

        public profileDto[] getProfileList()
        {
            Check("getProfileList");
            lock (state)
            {
                return state.profiles.ToArray();
            }
        }

        public searchResultDto search(string type, variableDto[] variables)
        {
            string query = variables?.FirstOrDefault(v => v.name == "query")?.value ?? string.Empty;
            bool offline = !string.Equals(variables?.FirstOrDefault(v => v.name == "offline")?.value, "False", StringComparison.OrdinalIgnoreCase);
            Check("search", string.Format("type={0} query={1} offline={2}", type, query, offline));
            Func<deviceDto[], deviceDto[]> filter = devices => (devices ?? new deviceDto[0]).Where(d =>
                ((d.hostname ?? string.Empty).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0
                    || (d.description ?? string.Empty).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                && (offline || !string.IsNullOrEmpty(d.sessionId))).ToArray();
            lock (state)
            {
                return new searchResultDto
                {
                    profiles = state.profiles
                        .Select(p => new profileDto { name = p.name, uid = p.uid, favourites = filter(p.favourites), devices = filter(p.devices) })
                        .Where(p => p.favourites.Length + p.devices.Length > 0).ToArray()
                };
            }
        }

        public monitorAlertDto[] getMonitorAlerts()
        {
            Check("getMonitorAlerts");
            lock (state)
            {
                return state.alerts.Where(a => !a.resolved).Select(a => Copy<monitorAlertDto>(a)).ToArray();
            }
        }

        public bool getIsMonitorAlertResolved(string alertUid)
        {
            Check("getIsMonitorAlertResolved", "alert=" + alertUid);
            lock (state)
            {
                StoredAlert alert = state.alerts.FirstOrDefault(a => a.uid == alertUid);
                if (alert == null)
                {
                    throw new FaultException("Unknown alert: " + alertUid);
                }

                return alert.resolved;
            }
        }

        public componentDto[] getFavouriteComponentList()
        {
            Check("getFavouriteComponentList");
            lock (state)
            {
                return state.components.ToArray();
            }
        }

        public string setFavouriteForDevice(long deviceId, bool option, bool favourite)
        {
            Check("setFavouriteForDevice", string.Format("device={0} option={1} favourite={2}", deviceId, option, favourite));
            lock (state)
            {
                foreach (profileDto profile in state.profiles)
                {
                    deviceDto device = (profile.favourites ?? new deviceDto[0]).Concat(profile.devices ?? new deviceDto[0]).FirstOrDefault(d => d.id == deviceId);
                    if (device != null)
                    {
                        profile.favourites = (profile.favourites ?? new deviceDto[0]).Where(d => d != device).Concat(favourite ? new[] { device } : new deviceDto[0]).ToArray();
                        profile.devices = (profile.devices ?? new deviceDto[0]).Where(d => d != device).Concat(favourite ? new deviceDto[0] : new[] { device }).ToArray();
                        return string.Format("{0} {1} the favourites of {2}", device.hostname, favourite ? "added to" : "removed from", profile.name);
                    }
                }
            }

            throw new FaultException("Unknown device: " + deviceId);
        }

        public string runQuickJobOnDevice(string componentUid, long deviceId, jobVariableDto[] variables)
        {
            Check("runQuickJobOnDevice", string.Format("component={0} device={1} variables={2}", componentUid, deviceId,
                string.Join(",", (variables ?? new jobVariableDto[0]).Select(v => v.name + "=" + v.value))));
            lock (state)
            {
                if (!state.components.Any(c => c.uid == componentUid) || !state.AllDevices().Any(d => d.id == deviceId))
                {
                    throw new FaultException(string.Format("Unknown component {0} or device {1}", componentUid, deviceId));
                }

                var job = new QuickJob { jobUid = Guid.NewGuid().ToString(), componentUid = componentUid, deviceId = deviceId, variables = variables ?? new jobVariableDto[0] };
                state.quickJobs.Add(job);
                return job.jobUid;
            }
        }

        public void updateLocation(double latitude, double longitude)
        {
            string deviceUid = http.HttpContext.Request.Headers["deviceUid"];
            Console.WriteLine("ws updateLocation deviceUid={0} latitude={1} longitude={2}", deviceUid, latitude, longitude);
            if (string.IsNullOrEmpty(deviceUid))
            {
                throw new FaultException("No deviceUid");
            }

            lock (state)
            {
                state.locations.Add(new Location { deviceUid = deviceUid, latitude = latitude, longitude = longitude });
            }
        }

        public globalSetting[] getSettings()
        {
            Check("getSettings");
            lock (state)
            {
                return state.settings.ToArray();
            }
        }

        public variableDto[] getVariables()
        {
            Check("getVariables");
            lock (state)
            {
                return state.variables.ToArray();
            }
        }

        public tunnelResponseDto getTunnel(tunnelRequestDto request)
        {
            Check("getTunnel", string.Format("deviceSession={0} protocol={1}", request?.deviceSessionId, request?.protocolHeader));
            lock (state)
            {
                if (request == null || !state.AllDevices().Any(d => d.sessionId != null && Guid.Parse(d.sessionId) == request.deviceSessionId))
                {
                    throw new FaultException("Device not online: " + request?.deviceSessionId);
                }

                var tunnel = new Tunnel { deviceSessionId = request.deviceSessionId, sessionId = Guid.NewGuid().ToString() };
                state.tunnels.Add(tunnel);
                return new tunnelResponseDto { secureTunnelAddress = state.secureTunnelAddress, sessionId = tunnel.sessionId };
            }
        }
    }
}
