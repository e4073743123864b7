/*
 * Value converter that negates booleans for bindings, such as hiding a view while a flag is true.
 */
using System;

namespace AlveNix.Core
{
	public class InverseBoolConverter : MvvmCross.Platform.Converters.MvxValueConverter
	{

        public InverseBoolConverter ()
		{
		}

		public override object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Values that are not bool, null included, pass through unchanged.
			if (!(value is bool)){
				return value;
			}
			
			return !((bool)value);
		}
	}
}
