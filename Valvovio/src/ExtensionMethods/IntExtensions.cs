using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Valvovio.ExtensionMethods
{
	/// <summary>
	/// Provides useful methods for computing with integers.
	/// </summary>
	public static class IntExtensions
	{
		/// <summary>
		/// Calculates integer sequence average.
		/// </summary>
		/// <param name="values">
		/// The integer sequence.
		/// </param>
		/// <returns>
		/// The average.
		/// </returns>
		public static Double Average(this int[] values)
		{
			// Empty array divides zero by zero and yields NaN; a null array throws. The total is
			// a long, so large sums do not overflow.
			long total = 0;
			foreach (int value in values)
			{
				total += value;
			}
			return (double)total / values.Length;
		}

		/// <summary>
		/// Joins the specified collection.
		/// </summary>
		/// <param name="collection">
		/// The collection object.
		/// </param>
		/// <returns>
		/// A joined <see cref="System.String"/>.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">
		/// When collection object is null.
		/// </exception>
		public static string Join(this IEnumerable<int> collection)
		{
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}
			return Join(collection, ", ");
		}

		/// <summary>
		/// Joins the specified collection.
		/// </summary>
		/// <param name="collection">
		/// The collection object.
		/// </param>
		/// <param name="separator">
		/// The separator.
		/// </param>
		/// <returns>
		/// A joined <see cref="System.String"/>.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">
		/// When collection or separator object is null.
		/// </exception>
		public static string Join(this IEnumerable<int> collection, string separator)
		{
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}
			if (separator == null)
			{
				throw new ArgumentNullException("separator");
			}

			StringBuilder builder = new StringBuilder();
			foreach (int value in collection)
			{
				// The separator goes before every item but the first, so nothing trails; for {1,
				// 2, 3} the result is "1, 2, 3".
				if (builder.Length > 0)
				{
					builder.Append(separator);
				}
				// Invariant format keeps the digits free of culture-specific signs.
				builder.Append(value.ToString(NumberFormatInfo.InvariantInfo));
			}
			return builder.ToString();
		}

		/// <summary>
		/// Returns the length of the value. Minus counts as a multiplication to positive number after length
		/// calculation.
		/// </summary>
		/// <param name="value">
		/// The value.
		/// </param>
		/// <returns>
		/// The length.
		/// </returns>
		public static int Length(this int value)
		{
			if (value < 0)
			{
				// Counts the minus sign as one character, so -42 gives 3. int.MinValue cannot be
				// negated and stays negative, so its result differs from the other negatives.
				return ((value * -1)
					.ToString(NumberFormatInfo.InvariantInfo)
					.Length) + 1;
			}
			return value.ToString(NumberFormatInfo.InvariantInfo).Length;
		}
	}
}
