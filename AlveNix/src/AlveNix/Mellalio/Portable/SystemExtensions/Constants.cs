namespace AlveNix.Mellalio.Portable.SystemExtensions
{
	/// <summary>
	/// Time spans in milliseconds, as socket timeouts take them.
	/// </summary>
	public static class Constants
	{
		public const int SECOND = 1000;
		public const int MINUTE = 60 * SECOND;
	}
}
