/*
 * Represents one remote device for the UI by wrapping its deviceDto and, once connected, driving
 * it over a tunnelled control connection. Connect starts BeginConnect, which reads settings, a
 * tunnel address and variables from the web service, builds the connection, wires its events, logs
 * in and then runs Audit to fill the OS and hardware properties. Screenshot, shell, VNC, ping,
 * process and summary calls all go through the shared connection field and address the device by
 * its session GUID, so they need a completed connect. Favourite and quick-job calls use a fresh
 * AlveNixService each time and need no connection. Each property setter stores its value and then
 * calls PublishMethod with that property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AlveNix.Mellalio.Core;
using AlveNix.Mellalio.Core.Agent;
using AlveNix.Mellalio.Core.Messaging;
using AlveNix.Mellalio.Core.Util;
using DorlaRixBackend.Portable;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Plugins.Messenger;

namespace DorlaRix.Backend
{
    /// <summary>
    /// Equality and hashing use only Id, so two instances built from different DTOs for the same
    /// device id compare equal and hash alike.
    /// </summary>
    public class Device : MvxMainThreadDispatchingObject, IDevice, IEquatable<Device>
    {
        /// <summary>
        /// Source DTO for host name, description, id, privacy and session; Session writes straight
        /// back into it, and Online is derived from its sessionId.
        /// </summary>
        private deviceDto device;
        private string error;
        private IMellalioConnection connection;
        private ILoginSession loginSession;
        private ISettings settings;
        /// <summary>
        /// True for the whole of BeginConnect, which makes IsConnecting true even before a
        /// connection object exists.
        /// </summary>
        private bool busyWithUserRequest;
        /// <summary>
        /// Guards Audit against overlapping runs and backs IsAuditing.
        /// </summary>
        private bool busyAuditing;

        /// <summary>
        /// Audited text fields start as a single space and keep it until an audit item replaces
        /// them.
        /// </summary>
        private string osName = " ";
        private string version = " ";
        private string servicePack = " ";
        private string manufacturer = " ";
        private string model = " ";
        private string processor = " ";
        private string ipAddress = " ";
        private string agentVersion = " ";
        private string serialNumber = " ";
        private string memory = " ";
        /// <summary>
        /// Last screenshot from either size; TakeScreenShot and a successful large screenshot both
        /// overwrite it through the ScreenShot setter.
        /// </summary>
        private byte[] screenShot;
        private string oSArchitecture = " ";
        private string externalIP = " ";
        private bool isFavourite;
        /// <summary>
        /// Rolling shell output, appended and trimmed only on the main thread in
        /// ReceivedShellCommand.
        /// </summary>
        private List<string> shellLines = new List<string>();

        /// <summary>
        /// In-flight medium screenshot request shared by all callers; a continuation sets it back
        /// to null once the task finishes, so the next request starts a new capture.
        /// </summary>
        private Task<byte[]> largeScreenShot;
        /// <summary>
        /// Component uids consulted by QuickJobActive and QuickJobBusy.
        /// </summary>
        private HashSet<string> currentQuickJobs = new HashSet<string>();

        /// <summary>
        /// Stores the collaborators only; nothing connects until Connect is called.
        /// </summary>
        public Device(deviceDto deviceModel, bool isFavourite, ILoginSession loginSession, ISettings settings)
        {
            device = deviceModel;
            this.isFavourite = isFavourite;
            this.loginSession = loginSession;
            this.settings = settings;
        }

        /// <summary>
        /// A null argument gives false; otherwise devices match on Id alone.
        /// </summary>
        public bool Equals(Device other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            return Id.Equals(other.Id);
        }

        public override bool Equals(object obj)
        {
            return (Equals(obj as Device));
        }

        /// <summary>
        /// Hashes Id so it stays consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (Id.GetHashCode());
        }

        /// <summary>
        /// Starts a connect only for a device with a session that is neither connecting nor
        /// connected. A second call while the first is still running is ignored because
        /// busyWithUserRequest is already set.
        /// </summary>
        public void Connect()
        {
            if (Online && !IsConnecting && !IsConnected)
            {
                BeginConnect();
            }
        }

        /// <summary>
        /// Disconnects and drops the connection; the same field is also cleared by
        /// connection_Disconnected when the remote side goes away.
        /// </summary>
        public void Disconnect()
        {
            if (!ReferenceEquals(connection, null))
            {
                connection.Disconnect();
                connection = null;
            }
        }

        /// <summary>
        /// True while the connection reports connecting, or while BeginConnect is still running
        /// before or after the connection object is created.
        /// </summary>
        public bool IsConnecting { get { return (!ReferenceEquals(connection, null) && connection.IsConnecting) || busyWithUserRequest; } }
        public bool IsConnected { get { return (connection != null && connection.IsConnected); } }

        /// <summary>
        /// Gets an indicator if this device is in the process of auditing.
        /// </summary>
        public bool IsAuditing { get { return busyAuditing; } }

        /// <summary>
        /// Declared async void, so no caller can await it or see its exceptions. Every failure is
        /// caught here and surfaces only through Error, and busyWithUserRequest is cleared in
        /// finally whether the connect succeeds or fails.
        /// </summary>
        private async void BeginConnect()
        {
            try
            {
                // Set before the first await, so a Connect call made on the same thread during the
                // await already sees IsConnecting as true.
                busyWithUserRequest = true;

                // Get the proxy address.
                globalSetting[] globalSettings = new AlveNixService(this.settings.WebServiceDNS, loginSession.Id, string.Empty).getSettings();
                // Uses the value of the global setting named "Proxy.WebServiceAddress" when
                // present, otherwise the configured web service address.
                string proxyHostName = globalSettings.Where(s => string.CompareOrdinal(s.name, "Proxy.WebServiceAddress") == 0).Select(s => s.value).FirstOrDefault() ?? this.settings.WebServiceDNS;
                // Port 0 is passed to MellalioConnection together with the proxy host name.
                int port = 0;

                // Get the tunnel address.
                tunnelRequestDto tunnelRequest = new tunnelRequestDto { deviceSessionId = new Guid(Session), protocolHeader = "xml_version_1.0.0" };
                // Session is parsed as a GUID here; Connect only reaches this point when Session
                // is non-empty.
                tunnelResponseDto tunnelResponse = await new AlveNixService(this.settings.WebServiceDNS, loginSession.Id, string.Empty).beginGetTunnelAsync(tunnelRequest);
                Uri tunnelUri;
                if (!Uri.TryCreate("https://" + tunnelResponse.secureTunnelAddress, UriKind.Absolute, out tunnelUri) || tunnelUri.DnsSafeHost.Equals(new Uri("https://127.0.0.1").DnsSafeHost))
                {
                    // The web service address must be an absolute URI here, or this constructor
                    // throws and the connect ends in the catch block.
                    tunnelUri = new Uri(this.settings.WebServiceDNS, UriKind.Absolute);
                }

                // Get VNC password.
                variableDto[] vars = new AlveNixService(this.settings.WebServiceDNS, loginSession.Id, string.Empty).getVariables();

                // Create the connection.
                connection = new MellalioConnection(proxyHostName, port, tunnelUri.DnsSafeHost, tunnelUri.Port, 1, loginSession, settings).CreateConnection();
                // Events are attached before Login so that shell output, pings and a drop during
                // login all reach this device.
                connection.Name = device.description;
                connection.Disconnected += connection_Disconnected;
                connection.ShellReceived += ReceivedShellCommand;
                connection.PingReceived += HandlePing;

                // The variable lookups match names ordinally and case-sensitively; a missing
                // variable only leaves the matching connection property unset.
                variableDto tsAddressVar = vars.FirstOrDefault(vDto => string.CompareOrdinal(vDto.name, "ts.address") == 0);
                if(tsAddressVar != null)
                {
                    connection.VncTunnelDns = tsAddressVar.value;
                    Mvx.Trace("Setting ts.address: " + connection.VncTunnelDns);
                }
                else
                {
                    Mvx.Trace("Remote Support tunnel DNS could not be determined , so not setting it on the connection.");
                }

                variableDto vncPasswordVar = vars.FirstOrDefault(vDto => string.CompareOrdinal(vDto.name, "devicepass") == 0);
                if (vncPasswordVar != null)
                {
                    connection.VncPassword = vncPasswordVar.value;
                    Mvx.Trace("Setting VNC Password.");
                }
                else
                {
                    Mvx.Trace("VNC Password could not be determined, so not setting it on the connection.");
                }

                
                //Log in.
                await connection.Login(
                    new DnsEndPoint(tunnelUri.DnsSafeHost, tunnelUri.Port),
                    GetSessionId(tunnelResponse));

                // The audit runs only after a successful login, and an audit failure ends up in
                // the same catch block as a connect failure.
                await Audit();
            }
            catch (Exception ex)
            {
                Mvx.Trace("Problem connecting.");
                // Reports the innermost exception's message, falling back to the outer one when
                // none is found.
                Exception innerEx = ExceptionFormatter.GetDeepestException(ex);
                string message = (innerEx == null) ? ex.Message : innerEx.Message;
                // A certificate authentication failure is replaced by a fixed, readable message.
                if (innerEx is System.Security.Authentication.AuthenticationException)
                {
                    message = "Device connection failed: the remote device certificate is not valid.";
                }

                Error = message;
            }
            finally
            {
                // Cleared here instead of at the end of try, so a failed connect does not leave
                // the device stuck as connecting.
                busyWithUserRequest = false;
            }
        }

        private List<string> ShellLinesCollection
        {
            get
            {
                return (this.shellLines);
            }
        }

        public IEnumerable<string> ShellLines
        {
            get { return (ShellLinesCollection); }
        }

        /// <summary>
        /// Fire-and-forget write; any output the device sends back arrives later through
        /// ReceivedShellCommand, not as a result of this call.
        /// </summary>
        public async Task WriteShellCommand(string command)
        {
            Guid requestGuid = new Guid(device.sessionId);
            XmlRpcOutgoingControlMessage request = new XmlRpcOutgoingControlMessage(XmlRpcMethod.CmdShellWrite, new object[] { command }, requestGuid, true);
            await connection.SendMessageNoWait(request);
        }

        /// <summary>
        /// Returns true only when the first response value is "OK". Any other status is stored in
        /// Error and gives false, and a reply that is not an XML-RPC message gives false without
        /// setting Error.
        /// </summary>
        public async Task<bool> InitializeRemoteVnc()
        {
            bool established = false;
            Guid requestGuid = new Guid(device.sessionId);
            XmlRpcOutgoingControlMessage request = new XmlRpcOutgoingControlMessage(XmlRpcMethod.Vnc, new object[] { string.Empty }, requestGuid, true);

            IControlMessage message = await connection.SendMessageWait(request);
            XmlRpcIncomingControlMessage response = message as XmlRpcIncomingControlMessage;        // Returns null if ResponseMessage is received on the object.

            if (response != null)
            {
                object[] valuePair = (object[])response.GetResponse.retVal;

                Mvx.Trace("Init VNC Response = " + valuePair[0]);

                // Equals on the boxed value compares it with the string "OK", so a non-string
                // status never matches.
                if (valuePair[0].Equals("OK"))
                {
                    established = true;
                }
                else
                {
                    Error = valuePair[0].ToString();
                }
            }

            return (established);
        }

        /// <summary>
        /// Passes straight through to the connection and needs a live connection.
        /// </summary>
        public int CreateRelayChannel()
        {
            return connection.CreateRelayChannel();
        }

        /// <summary>
        /// Sends the Ready control message without waiting for a reply.
        /// </summary>
        public async Task SignalReady()
        {
            Guid requestGuid = new Guid(device.sessionId);
            XmlRpcOutgoingControlMessage request = new XmlRpcOutgoingControlMessage(XmlRpcMethod.Ready, new object[] { string.Empty }, requestGuid, true);

            await connection.SendMessageNoWait(request);
        }

        public async Task AcceptClientForRelaying()
        {
            await connection.AcceptClientForRelaying();
        }

        /// <summary>
        /// Requests the small size code and stores the result in ScreenShot even when it is null.
        /// </summary>
        public async Task<byte[]> TakeScreenShot()
        {
            this.ScreenShot = await DoScreenShot("S");
            return (this.ScreenShot);
        }

        /// <summary>
        /// Starts or joins the medium capture and publishes LargeScreenShot when a new request
        /// begins. The continuation runs on the calling synchronization context, so ScreenShot is
        /// updated on that thread.
        /// </summary>
        public Task<byte[]> TakeLargeScreenShot()
        {
            return (TakeLargeScreenShotInternal(true).ContinueWith(t => UpdateScreenShotFromLarge(t),
                    TaskScheduler.FromCurrentSynchronizationContext()));
        }

        /// <summary>
        /// A faulted capture leaves ScreenShot unchanged, and reading Result on it rethrows the
        /// task's exception wrapped in an AggregateException.
        /// </summary>
        private byte[] UpdateScreenShotFromLarge(Task<byte[]> screenShot)
        {
            if (!screenShot.IsFaulted)
            {
                this.ScreenShot = screenShot.Result;
            }
            return (screenShot.Result);
        }

        /// <summary>
        /// Each read returns a new continuation over the shared in-flight request. It passes false,
        /// so reading the property never publishes it again.
        /// </summary>
        public Task<byte[]> LargeScreenShot
        {
            get
            {
                return (TakeLargeScreenShotInternal(false).ContinueWith(t => UpdateScreenShotFromLarge(t),
                    TaskScheduler.FromCurrentSynchronizationContext()));
            }
        }

        /// <summary>
        /// Only the first caller creates the request; later callers get the same task until its
        /// cleanup continuation has run.
        /// </summary>
        private Task<byte[]> TakeLargeScreenShotInternal(bool fireEvent)
        {
            if (largeScreenShot == null)
            {
                largeScreenShot = DoScreenShot("M");
                // The reset runs on the current synchronization context, so both the field write
                // and the null check happen on that thread.
                largeScreenShot.ContinueWith(t => { largeScreenShot = null; }, TaskScheduler.FromCurrentSynchronizationContext());

                // Publishing after the field is set means a subscriber reading LargeScreenShot
                // joins this request instead of starting another.
                if (fireEvent)
                {
                    this.PublishMethod<Device, Task<byte[]>>(() => this.LargeScreenShot);
                }
                return (largeScreenShot);
            }
            return (largeScreenShot);
        }

        /// <summary>
        /// Exact, case-sensitive membership test on the tracked component uids.
        /// </summary>
        public bool QuickJobActive(string componentUid)
        {
            return (currentQuickJobs.Contains(componentUid));
        }

        /// <summary>
        /// Sends the inverted favourite flag to the web service and flips the local value only
        /// after the call succeeds. Failures are only traced, so IsFavourite keeps its old value.
        /// Being async void, it cannot be awaited.
        /// </summary>
        public async void ToggleFavouriteStatus()
        {
            var mellalioService = new AlveNixService(settings.WebServiceDNS, loginSession.Id, string.Empty);
            try
            {
                // Wraps the Begin/End pair into a Task, passing Id, true and the new favourite
                // state.
                await Task.Factory.FromAsync<long, bool, bool, string>(
                    mellalioService.BeginsetFavouriteForDevice,
                    mellalioService.EndsetFavouriteForDevice,
                    Id,
                    true,
                    !isFavourite,
                    null);

                this.IsFavourite = !isFavourite;
            }
            catch (Exception ex)
            {
                Mvx.Trace("ToggleFavouriteStatus " + ex.Message);
            }
        }

        /// <summary>
        /// Sends each input variable as a name/value jobVariableDto. An empty dictionary sends an
        /// empty array, and a null one makes Select throw ArgumentNullException.
        /// </summary>
        public async Task RunQuickJob(string componentUid, Dictionary<string, string> inputVariables)
        {
            AlveNixService mellalioService = new AlveNixService(this.settings.WebServiceDNS, loginSession.Id, string.Empty);
            // Exceptions from the web service call propagate to the awaiting caller.
            await Task.Factory.FromAsync<string, long, jobVariableDto[], string>(
                mellalioService.BeginrunQuickJobOnDevice,
                mellalioService.EndrunQuickJobOnDevice,
                componentUid,
                Id,
                inputVariables.Select(kvp => new jobVariableDto { name = kvp.Key, value = kvp.Value }).ToArray(),
                null);
        }

        public async Task KillProcess(TaskManagerProcess process)
        {
            // The process id is wrapped in a one-element array inside the argument array.
            XmlRpcOutgoingControlMessage request = new XmlRpcOutgoingControlMessage(
                XmlRpcMethod.KillProcesses,
                new object[] { new[] { process.ProcessID } },
                new Guid(device.sessionId),
                true);

            // A reply that is not an XML-RPC message ends the call quietly, as if it had
            // succeeded.
            IControlMessage message = await connection.SendMessageWait(request);
            XmlRpcIncomingControlMessage response = message as XmlRpcIncomingControlMessage;        // Returns null if ResponseMessage is received on the object.

            if (response != null)
            {
                object[] valuePair = (object[])response.GetResponse.retVal;

                string status = valuePair[0].ToString();
                // Any status other than "OK" is thrown as an ApplicationException whose message is
                // that status.
                if (status != "OK")
                {
                    throw new ApplicationException(status);
                }
            }
        }

        /// <summary>
        /// Splits incoming text on CRLF and CR and drops empty entries, so "a\r\n\r\nb\r" yields
        /// "a" and "b"; a bare LF is not a separator.
        /// </summary>
        internal void ReceivedShellCommand(string command)
        {
            string[] commands = command.Split(new[] { "\r\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
            // The list and its publication are touched only on the main thread, since the event
            // can arrive on a connection thread.
            InvokeOnMainThread(() => {
                shellLines.AddRange(commands);
                // Trims once the list passes 200 entries, down to the newest 199. For example, 205
                // lines lose the oldest 6, while exactly 200 lines are kept as they are.
                if (shellLines.Count > 200)
                {
                    shellLines.RemoveRange(0, shellLines.Count - 199);
                }
                this.PublishMethod<Device, IEnumerable<string>>(() => this.ShellLines);
            });
        }

        /// <summary>
        /// Answers a ping from the device with an empty control message.
        /// </summary>
        internal void HandlePing(Guid messageId)
        {
            Guid requestGuid = new Guid(device.sessionId);
            XmlRpcOutgoingControlMessage request = new XmlRpcOutgoingControlMessage(XmlRpcMethod.Empty, new object[] { string.Empty }, requestGuid, false);
            // Reuses the incoming message id so the device can pair the reply with its ping.
            request.MessageId = messageId;
            // Fire-and-forget; send failures are swallowed.
            connection.SendMessageNoWait(request).IgnoreExceptions();
        }

        /// <summary>
        /// Gives null when the connection answers with a different message type.
        /// </summary>
        public async Task<LiveSummaryResponse> GetLiveSummary()
        {
            return await connection.SendMessageWait(new LiveSummaryRequest()) as LiveSummaryResponse;
        }

        public async Task<TaskManagerResponse> GetTaskManager()
        {
            return await connection.SendMessageWait(new TaskManagerRequest()) as TaskManagerResponse;
        }

        /// <summary>
        /// Login uses the session id issued with the tunnel, not the device's own sessionId.
        /// </summary>
        private string GetSessionId(tunnelResponseDto tunnelResponse)
        {
            return tunnelResponse.sessionId;
        }

        /// <summary>
        /// Raised by the connection when it drops; clearing the field makes IsConnected false and
        /// later remote calls need a new Connect.
        /// </summary>
        private void connection_Disconnected(object sender, EventArgs e)
        {
            connection = null;
            this.PublishMethod<Device, bool>(() => this.IsConnected);
        }

        /// <summary>
        /// Requests device info and maps the returned audit table onto the published properties.
        /// IsAuditing is published on entry and again from finally, so observers see it drop even
        /// if parsing throws.
        /// </summary>
        private async Task Audit()
        {
            // A call made while an audit is running returns at once without auditing.
            if (!busyAuditing)
            {
                busyAuditing = true;
                this.PublishMethod<Device, bool>(() => this.IsAuditing);
                try
                {
                    Guid requestGuid = new Guid(device.sessionId);
                    XmlRpcOutgoingControlMessage request = new XmlRpcOutgoingControlMessage(XmlRpcMethod.GetDeviceInfo, new object[] { string.Empty }, requestGuid, true);
                    IControlMessage message = await connection.SendMessageWait(request);
                    XmlRpcIncomingControlMessage response = message as XmlRpcIncomingControlMessage;        // Returns null if ResponseMessage is received on the object.
                    // A reply of another message type ends the audit without values.
                    if (response == null)
                    {
                        return;
                    }

                    // The first return value must be a Hashtable whose entries are Hashtables with
                    // keys "i", "n", "o", "f" and "v". A missing key makes ToString throw a
                    // NullReferenceException, which aborts the whole audit.
                    Hashtable auditData = (Hashtable)((object[])response.GetResponse.retVal)[0];
                    List<AuditFieldValue> auditItems = new List<AuditFieldValue>();
                    // Hashtable enumeration order is unspecified, so when several items set the
                    // same property, the last one enumerated wins.
                    foreach (DictionaryEntry entry in auditData)
                    {
                        AuditFieldValue item = new AuditFieldValue
                        {
                            InstanceName = ((Hashtable)entry.Value)["i"].ToString(),
                            Namespace = ((Hashtable)entry.Value)["n"].ToString(),
                            ObjectName = ((Hashtable)entry.Value)["o"].ToString(),
                            PropertyName = ((Hashtable)entry.Value)["f"].ToString(),
                            Value = ((Hashtable)entry.Value)["v"].ToString()
                        };
                        auditItems.Add(item);
                    }

                    // Object names are compared case-sensitively against this prefix plus a
                    // lowercase class name.
                    string wmiPrefix = "Win32_";
                    foreach (AuditFieldValue item in auditItems)
                    {
                        if (item.ObjectName == wmiPrefix + "operatingsystem")
                        {
                            // Every operating-system item sets OSName from its instance name cut
                            // at the first '|', so "A|B" gives "A" and a name without '|' is used
                            // whole.
                            int oSNameBreak = item.InstanceName.IndexOf('|');
                            if (oSNameBreak > -1)
                            {
                                this.OSName = item.InstanceName.Remove(oSNameBreak);
                            }
                            else
                            {
                                this.OSName = item.InstanceName;
                            }
                            // Version and service pack come from the property name, independently
                            // of the OSName update above.
                            if (item.PropertyName == "version")
                            {
                                this.Version = item.Value;
                            }
                            if (item.PropertyName == "servicepackmajorversion")
                            {
                                this.ServicePack = item.Value;
                            }
                        }

                        // Matched by property name in any object or namespace.
                        if (item.PropertyName == "64BitOs")
                        {
                            // Any capitalisation of "true" gives "64 bit", and every other value
                            // gives "32 bit".
                            this.OSArchitecture = (string.CompareOrdinal(item.Value.ToUpper(), "TRUE") == 0) ? "64 bit" : "32 bit";
                        }

                        if (item.ObjectName == wmiPrefix + "processor")
                        {
                            // Deletes each pair of spaces, so four spaces between words vanish
                            // completely and three leave one.
                            this.Processor = item.InstanceName.Replace("  ", string.Empty);
                        }

                        if (item.ObjectName == wmiPrefix + "computersystem")
                        {
                            if (item.PropertyName == "totalphysicalmemory")
                            {
                                // long.Parse throws on a non-numeric value, which ends the audit
                                // and is reported through Error when the audit was started by
                                // BeginConnect.
                                this.Memory = string.Format(new ByteFormatter(), "{0:K}", long.Parse(item.Value));
                            }
                            if (item.PropertyName == "manufacturer")
                            {
                                this.Manufacturer = item.Value;
                            }
                            if (item.PropertyName == "model")
                            {
                                this.Model = item.Value;
                            }
                        }

                        if (item.ObjectName == wmiPrefix + "bios")
                        {
                            if (item.PropertyName == "serialnumber")
                            {
                                this.SerialNumber = item.Value;
                            }
                        }

                        // Agent-specific values come from a namespace match instead of the object
                        // name.
                        if (item.Namespace == "MellalioCustom")
                        {
                            if (item.PropertyName == "LocalIPEndPoint")
                            {
                                this.IpAddress = item.Value;
                            }
                            if (item.PropertyName == "MellalioVersion")
                            {
                                this.AgentVersion = item.Value;
                            }
                        }
                    }
                }
                finally
                {
                    // Resets the guard even after an exception, so a failed audit does not block
                    // later ones.
                    busyAuditing = false;
                    this.PublishMethod<Device, bool>(() => this.IsAuditing);
                }
            }
        }

        #region IDevice members

        public string HostName
        {
            get { return (device.hostname ?? string.Empty); }
        }

        public string Description
        {
            get { return (device.description ?? string.Empty); }
        }

        public string LastUser
        {
            get { return (device.lastUser ?? string.Empty); }
        }

        public long Id
        {
            get { return (device.id); }
        }

        /// <summary>
        /// A device counts as online whenever its DTO carries a non-empty session id; this gates
        /// Connect.
        /// </summary>
        public bool Online
        {
            get { return (!string.IsNullOrEmpty(device.sessionId)); }
        }

        /// <summary>
        /// The setter writes into the shared DTO, which changes Online and the GUID used by every
        /// later control message.
        /// </summary>
        public string Session
        {
            get { return (device.sessionId); }
            set { device.sessionId = value; }
        }
        
        /// <summary>
        /// The private setter publishes each new message; errors come from connecting, VNC setup,
        /// and audits started by BeginConnect.
        /// </summary>
        public string Error
        {
            get { return (error); }
            private set
            {
                error = value;
                this.PublishMethod<Device, string>(() => this.Error);
            }
        }

        /// <summary>
        /// Clears the field directly without going through the setter, so no change is published.
        /// </summary>
        public void ResetError ()
        {
            this.error = null;
        }

        public string OSName
        {
            get { return (osName); }
            private set
            {
                osName = value;
                this.PublishMethod<Device, string>(() => this.OSName);
            }
        }

        public string Version
        {
            get { return (version); }
            private set
            {
                version = value;
                this.PublishMethod<Device, string>(() => this.Version);
            }
        }

        public string ServicePack
        {
            get { return (servicePack); }
            private set
            {
                servicePack = value;
                this.PublishMethod<Device, string>(() => this.ServicePack);
            }
        }

        public string Manufacturer
        {
            get { return (manufacturer); }
            private set
            {
                manufacturer = value;
                this.PublishMethod<Device, string>(() => this.Manufacturer);
            }
        }

        public string Model
        {
            get { return (model); }
            private set
            {
                model = value;
                this.PublishMethod<Device, string>(() => this.Model);
            }
        }

        public string Processor
        {
            get { return (this.processor); }
            private set
            {
                this.processor = value;
                this.PublishMethod<Device, string>(() => this.Processor);
            }
        }

        public string IpAddress
        {
            get { return (ipAddress); }
            private set
            {
                ipAddress = value;
                this.PublishMethod<Device, string>(() => this.IpAddress);
            }
        }

        public string AgentVersion
        {
            get { return (agentVersion); }
            private set
            {
                agentVersion = value;
                this.PublishMethod<Device, string>(() => this.AgentVersion);
            }
        }

        public string SerialNumber
        {
            get { return (serialNumber); }
            private set
            {
                serialNumber = value;
                this.PublishMethod<Device, string>(() => this.SerialNumber);
            }
        }

        public string Memory
        {
            get { return (memory); }
            private set
            {
                memory = value;
                this.PublishMethod<Device, string>(() => this.Memory);
            }
        }

        public bool IsFavourite
        {
            get { return (isFavourite); }
            private set
            {
                isFavourite = value;
                this.PublishMethod<Device, bool>(() => this.IsFavourite);
            }
        }

        public bool Privacy
        {
            get { return (device.privacyOn);  }
        }

        /// <summary>
        /// Public setter that publishes every assignment, including null from a failed capture.
        /// </summary>
        public byte[] ScreenShot
        {
            get { return (screenShot); }
            set
            {
                screenShot = value;
                this.PublishMethod<Device, byte[]>(() => this.ScreenShot);
            }
        }

        public string OSArchitecture
        {
            get { return (oSArchitecture); }
            set
            {
                this.oSArchitecture = value;
                this.PublishMethod<Device, string>(() => this.OSArchitecture);
            }
        }

        public string ExternalIP
        {
            get { return (externalIP); }
            set
            {
                this.externalIP = value;
                this.PublishMethod<Device, string>(() => this.ExternalIP);
            }
        }

        /// <summary>
        /// True whenever at least one component uid is tracked.
        /// </summary>
        public bool QuickJobBusy
        {
            get { return (currentQuickJobs.Count > 0); }
        }

        internal DateTime RecentlyUsed
        {
            get;
            set;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sends the size code and returns the image bytes only when the reply status is "OK". Any
        /// other status, or a non-XML-RPC reply, gives null.
        /// </summary>
        private async Task<byte[]> DoScreenShot(string size)
        {
            XmlRpcOutgoingControlMessage request = new XmlRpcOutgoingControlMessage(XmlRpcMethod.ScreenShot, new object[] { size }, new Guid(device.sessionId), true);

            IControlMessage message = await connection.SendMessageWait(request);
            XmlRpcIncomingControlMessage response = message as XmlRpcIncomingControlMessage;        // Returns null if ResponseMessage is received on the object.

            if (response != null)
            {
                // The reply array holds the status at index 0 and the image bytes at index 1.
                string status = ((object[])response.GetResponse.retVal)[0].ToString();
                if (status == "OK")
                {
                    return ((byte[])((object[])response.GetResponse.retVal)[1]);
                }
            }

            return (null);
        }

        #endregion
    }
}
