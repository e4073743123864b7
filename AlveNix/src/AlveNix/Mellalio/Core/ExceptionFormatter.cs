using System;

namespace AlveNix.Mellalio.Core
{
	public static class ExceptionFormatter
	{
		/// <summary>
		/// Follows the inner exceptions down to the last one; an exception without inner is its
		/// own deepest.
		/// </summary>
		public static Exception GetDeepestException (Exception ex)
		{
			while (ex != null && ex.InnerException != null) {
				ex = ex.InnerException;
			}
			return ex;
		}
	}
}
