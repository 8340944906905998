/*
 * Formats an amount as grouped whole digits, e.g. 1234567 becomes "1,234,567".
 */
using System;
using System.Globalization;

namespace ixteria
{
	public class FormatMoney
	{
		public static string convert(object money) {
			return Convert.ToInt64(money).ToString("N0", CultureInfo.InvariantCulture);
		}
	}
}
