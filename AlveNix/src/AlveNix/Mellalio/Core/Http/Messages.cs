namespace AlveNix.Mellalio.Core.Http {
	/// <summary>
	/// Shared string constants; the other side must use the same values, so rename none lightly.
	/// </summary>
	internal static class Messages {
		public const string VersionString = "1.0";
		public const string MessageId = "MessageId";
		public const string DeviceId = "DeviceId";
	}
}
