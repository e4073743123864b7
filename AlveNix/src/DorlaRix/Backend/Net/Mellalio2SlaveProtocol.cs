namespace DorlaRix.Backend.Net
{
	/// <summary>
	/// Member names of the structs exchanged when logging in to the control channel and the device tunnel.
	/// </summary>
	internal static class Mellalio2SlaveProtocol
	{
		public const string METHOD_STARTLOGIN = "startlogin";
		public const string METHOD_LOGIN = "login";
		public const string KEY_SERVICE_COMM_TYPE = "servicecommtype";
		public const string KEY_DEVICE_TERMINAL_ID = "deviceterminalid";
		public const string KEY_CUSTOMER_PWORD = "customerpword";
		public const string KEY_USERAGENT = "useragent";
		public const string METHOD_AUDIT = "audit";
		public const string KEY_DEVICE_UID = "deviceuid";
		public const string KEY_PROFILE_UID = "profileuid";
		public const string KEY_HOSTNAME = "hostname";
		public const string KEY_PUSH_TOKEN = "pushtoken";
		public const string KEY_SESSION = "session";
		public const string KEY_WSADDRESS = "wsaddress";
		// The device tunnel's login: the console session, the ARC4 key, VNC settings; answered with
		// the device session and the address the tunnel sees.
		public const string KEY_CONSOLE_SESSION = "consolesession";
		public const string KEY_KEY = "key";
		public const string KEY_VNC_ADDRESS = "vncaddress";
		public const string KEY_VNC_PASSWORD = "vncpassword";
		public const string KEY_EXTERNAL_IP = "externalip";
	}
}
