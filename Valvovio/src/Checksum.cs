using System;
using System.Globalization;
using Valvovio.ExtensionMethods;

namespace Valvovio
{
	/// <summary>
	/// Conains methods of different checksums.
	/// </summary>
	public static class Checksum
	{
		#region LuhnModule10

		/// <summary>
		/// Determines wether integer specified is valid LuhnModule-10
		/// </summary>
		/// <param name="value">A string of numeric characters whos digits will be added including the checksum digit.</param>
		/// <returns>True if check sum is valid.</returns>
		public static bool IsValidLuhnModule10(string value)
		{
			// Length at least two and no leading zero are required: one payload digit plus the
			// check digit.
			if (value.IsNullOrEmpty()) return false;
			if (value.IsMatch(@"^[1-9]\d+$") == false) return false;
			int checksum = int.Parse((value[value.Length - 1]).ToString(), CultureInfo.InvariantCulture);
			// The last digit is the check digit; it is compared against the value computed over
			// the rest.
			return checksum == CalculateLuhnModule10(value.Left(value.Length - 1));
		}

		/// <summary>
		/// Calculates a digit number for LuhnModule10
		/// </summary>
		/// <param name="value">String containing numeric charactes whos digits will be added together for the check sum.</param>
		/// <returns>Check sum returned as an int.</returns>
		public static int CalculateLuhnModule10(string value)
		{
			// Validate arguments
			if (value.IsNullOrEmpty()) throw new ArgumentNullException("value");
			// A leading zero is rejected, so "0123" throws even though its digits would give a
			// sum.
			if (value.IsMatch(@"^[1-9]\d*$") == false) throw new ArgumentException("Invalid input", "value");

			// Walk through digits in reverse order
			int weight = 1;
			int p;
			int sum = 0;
			for (int i = value.Length - 1; i >= 0; i--)
			{
				// Apply the positions (1|2):
				if (weight == 1) weight = 2;
				else if (weight == 2) weight = 1;

				// Multiply and add
				p = weight * int.Parse((value[i]).ToString(), CultureInfo.InvariantCulture);
				// A doubled digit over 9 has its digits summed: 8*2=16 becomes 7.
				if (p > 9) p -= 9;
				sum += p;
			}

			// A sum that is a multiple of 10 gives 0, not 10, so the result is always 0 to 9.
			if ((10 - sum % 10) != 10) return 10 - (sum % 10);
			return 0;
		}
		#endregion

		#region Modulus137
		/// <summary>
		/// Determines wether integer specified is valid mod-137 check sum.
		/// </summary>
		/// <param name="value">A string of numeric characters whos digits will be added including the checksum digit.</param>
		/// <returns>True if check sum is valid.</returns>
		public static bool IsValidModulus137(string value)
		{
			if (value.IsNullOrEmpty()) return false;
			if (value.IsMatch(@"^[1-9]\d+$") == false) return false;
			int checksum = int.Parse((value[value.Length - 1]).ToString(), CultureInfo.InvariantCulture);
			return checksum == CalculateModulus137(value.Left(value.Length - 1));
		}

		/// <summary>
		/// Calculates a digit number for mod-137.
		/// </summary>
		/// <param name="value">String containing numeric charactes whos digits will be added together for the check sum.</param>
		/// <returns>Check sum returned as an int.</returns>
		public static int CalculateModulus137(string value)
		{
			// Validate arguments
			if (value.IsNullOrEmpty()) throw new ArgumentNullException("value");
			if (value.IsMatch(@"^[1-9]\d*$") == false) throw new ArgumentException("Invalid input", "value");

			// Walk through digits in reverse order
			int weight = 1;
			int sum = 0;
			for (int i = value.Length - 1; i >= 0; i--)
			{
				// Apply the positions (1|3|7):
				if (weight == 1) weight = 7;
				else if (weight == 3) weight = 1;
				else if (weight == 7) weight = 3;

				// Multiply and add
				sum += int.Parse((value[i]).ToString(), CultureInfo.InvariantCulture) * weight;
			}

			if ((10 - sum % 10) != 10) return 10 - (sum % 10);
			return 0;
		}
		#endregion
	}
}
