/*
 * Converts dates to and from one fixed UTC text form with seven fractional-second digits in the
 * invariant culture, so a written string parses back.
 */
using System;
using System.Globalization;

// Round-trip UTC date strings for records and logs.
public static class FastDateTime
{
	const string FORMAT = "yyyy-MM-ddTHH:mm:ss.fffffffZ";

	public static string ToString(DateTime dateTime)
	{
		return dateTime.ToUniversalTime().ToString(FORMAT, CultureInfo.InvariantCulture);
	}

	public static DateTime Parse(string text)
	{
		// AssumeUniversal with AdjustToUniversal makes the parsed result's Kind Utc.
		return DateTime.ParseExact(text, FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
	}
}
