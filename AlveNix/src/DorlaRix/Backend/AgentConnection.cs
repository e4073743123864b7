using System;
using System.Linq;
using System.Threading.Tasks;
using AlveNix.Mellalio.Core.Communications;
using AlveNix.Mellalio.Core.Messaging;
using AlveNix.Mellalio.Core.XmlRpc;
using DorlaRix.Backend.Net;
using DorlaRixBackend.Portable;

namespace DorlaRix.Backend
{
	/// <summary>
	/// The agent's control connection: logs this device in to the control channel that enrolment
	/// stored and sends its audit over it.
	/// </summary>
	internal class AgentConnection : CsConnection, IAudit
	{
		private readonly IPlatformInformation platformInformation;

		public AgentConnection (IDeviceHostName hostName, ISettings settings, IPlatformInformation platformInformation)
			: base (hostName, settings)
		{
			this.platformInformation = platformInformation;
		}

		protected override CommsTypeEnum CommsType {
			get { return CommsTypeEnum.control; }
		}

		protected override bool UseSSL {
			get { return true; }
		}

		public override async Task Connect ()
		{
			Host = settings.ControlChannelDNS;
			try {
				await base.Connect ();
			} finally {
				this.PublishMethod (CoreStatusType.CommunicationsStateChanged);
			}
		}

		public override void Disconnect ()
		{
			base.Disconnect ();
			this.PublishMethod (CoreStatusType.CommunicationsStateChanged);
		}

		protected override void BeforeLogin (XmlRpcStruct loginStruct)
		{
			loginStruct.Add (Mellalio2SlaveProtocol.KEY_DEVICE_UID, settings.DeviceUID);
			loginStruct.Add (Mellalio2SlaveProtocol.KEY_PROFILE_UID, settings.ProfileUID);
			loginStruct.Add (Mellalio2SlaveProtocol.KEY_HOSTNAME, HostName.GetHostName ());
			loginStruct.Add (Mellalio2SlaveProtocol.KEY_PUSH_TOKEN, settings.PushToken);
		}

		protected override void ReadHandshake ()
		{
			if (string.IsNullOrEmpty (Session)) {
				throw new Exception ("The login handshake gave no session");
			}
		}

		/// <summary>
		/// Answers the server's pings until the stream ends; other requests get a fault.
		/// </summary>
		protected override void BeginComms ()
		{
			while (IsConnected) {
				var request = XmlRpcMessage.Deserialize (stream) as XmlRpcRequest;
				var response = request != null && request.method == XmlRpcMethod.Ping
					? new XmlRpcResponse ((string)XmlRpcMethod.Pong)
					: XmlRpcResponse.FromFault (1, "Not supported");
				new XmlRpcMessage (response).Serialize (stream);
			}
		}

		/// <summary>
		/// Sends this device's facts as one request over the open connection and reads the reply.
		/// </summary>
		public Task ExecuteAudit ()
		{
			return Task.Run (() => {
				this.PublishMethod (CoreStatusType.AgentAuditStateChanged, true);
				try {
					new XmlRpcMessage (new XmlRpcRequest (Mellalio2SlaveProtocol.METHOD_AUDIT, new object[] { Facts () })).Serialize (stream);
					var response = XmlRpcMessage.Deserialize (stream) as XmlRpcResponse;
					if (response == null) {
						throw new Exception ("No response received");
					}
					if (response.IsFault) {
						throw new Exception ("audit failed:" + response.Fault.faultString);
					}
					settings.LastAudit = DateTime.UtcNow;
					settings.Save ().Wait ();
				} finally {
					this.PublishMethod (CoreStatusType.AgentAuditStateChanged, false);
				}
			});
		}

		private XmlRpcStruct Facts ()
		{
			var p = platformInformation;
			var facts = new XmlRpcStruct ();
			facts.Add (Mellalio2SlaveProtocol.KEY_DEVICE_UID, settings.DeviceUID);
			facts.Add ("osname", p.OSName);
			facts.Add ("osversion", p.OSVersion);
			facts.Add ("model", p.Model);
			facts.Add ("manufacturer", p.Manufacturer);
			facts.Add ("screenwidth", p.ScreenWidth);
			facts.Add ("screenheight", p.ScreenHeight);
			facts.Add ("screenname", p.ScreenName);
			facts.Add ("processor", p.Processor);
			facts.Add ("memory", p.Memory);
			facts.Add ("video", p.Video);
			facts.Add ("enclosure", p.Enclosure);
			facts.Add ("username", p.UserName);
			facts.Add ("storage", p.Storage);
			facts.Add ("operatorname", p.OperatorName);
			facts.Add ("batterylevel", (double)p.BatteryLevel);
			facts.Add ("telephonenumber", p.TelephoneNumber);
			facts.Add ("deviceid", p.DeviceID);
			facts.Add ("appdisplayversion", p.AppDisplayVersion);
			facts.Add ("appversion", p.AppVersion);
			facts.Add ("iccid", p.ICCID);
			facts.Add ("networkinterfaces", p.NetworkInterfaces.Select (n => Struct ("name", n.Name, "mac", n.Mac, "ipv4", n.Ipv4, "ipv6", n.Ipv6)).ToArray ());
			facts.Add ("diskdrives", p.DiskDrives.Select (d => Struct ("name", d.Name, "totalspace", d.TotalSpace, "freespace", d.FreeSpace)).ToArray ());
			facts.Add ("software", p.Software.Select (s => Struct ("name", s.Item1, "version", s.Item2)).ToArray ());
			return facts;
		}

		private static XmlRpcStruct Struct (params object[] namesAndValues)
		{
			var result = new XmlRpcStruct ();
			for (int i = 0; i < namesAndValues.Length; i += 2) {
				result.Add (namesAndValues [i], namesAndValues [i + 1] ?? string.Empty);
			}
			return result;
		}
	}
}
