using System;

namespace Valvovio.ExtensionMethods
{
	/// <summary>
	/// Provides extension methods for <see cref="System.DateTime"/>.
	/// </summary>
	public static class DateTimeExtensions
	{
		/// <summary>
		/// Checks wether given DateTime-struct is in weekend or not.
		/// </summary>
		public static bool IsWeekend(this DateTime value)
		{
			// Uses the day of week only; the Kind and time zone of the value are not considered.
			return value.DayOfWeek == DayOfWeek.Saturday || value.DayOfWeek == DayOfWeek.Sunday;
		}
	}
}
