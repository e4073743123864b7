using System;
using System.Globalization;

namespace AlveNix.Mellalio.Core
{
	/// <summary>
	/// Formats a byte count with "K" as a size in the largest binary unit below 1024 of it, for
	/// example 1536 as "1.5 KB"; other formats are left to the value itself.
	/// </summary>
	public class ByteFormatter : IFormatProvider, ICustomFormatter
	{
		private static readonly string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };

		public object GetFormat (Type formatType)
		{
			return formatType == typeof(ICustomFormatter) ? this : null;
		}

		public string Format (string format, object arg, IFormatProvider formatProvider)
		{
			if (format != "K" || !(arg is IConvertible)) {
				var formattable = arg as IFormattable;
				return formattable != null ? formattable.ToString (format, CultureInfo.CurrentCulture) : Convert.ToString (arg);
			}

			double size = Convert.ToDouble (arg);
			int unit = 0;
			while (Math.Abs (size) >= 1024 && unit < units.Length - 1) {
				size /= 1024;
				unit++;
			}
			return size.ToString ("0.##", CultureInfo.CurrentCulture) + " " + units[unit];
		}
	}
}
