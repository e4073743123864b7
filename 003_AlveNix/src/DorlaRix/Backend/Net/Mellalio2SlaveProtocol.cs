namespace DorlaRix.Backend.Net
{
	/// <summary>
	/// Member names of the structs exchanged when logging in to the control channel.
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
	}
}
