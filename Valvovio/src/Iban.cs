using System;
using Valvovio.ExtensionMethods;

namespace Valvovio
{
	/// <summary>
	/// Represents a single instance of an IBAN code (http://en.wikipedia.org/wiki/International_Bank_Account_Number).
	/// </summary>
	[Obsolete("Not implemented.", true)]
	public class Iban
	{
		private string _iban;
		
		/// <summary>
		/// Initializes an instance of <see cref="Valvovio.Iban"/> type.
		/// </summary>
		/// <param name="value">Iban</param>
		/// <exception cref="System.ArgumentNullException">value was null.</exception>
		/// <exception cref="System.ArgumentException">value wasnt valid.</exception>
		public Iban(string value)
		{
			if (value.IsNullOrEmpty())
			{
				throw new ArgumentNullException("value");
			}
			if (IsValid(value) == false)
			{
				throw new ArgumentException("Provided string is not valid IBAN code.", "value");
			}
			_iban = value;
		}

		/// <summary>
		/// Checks whether provided string is valid IBAN code.
		/// </summary>
		public static bool IsValid(string value)
		{
			if (string.IsNullOrEmpty(value)) return false;
			// Spaces are removed before the pattern test, so grouped input like "FI21 1234..." can
			// pass; lowercase letters never match.
			value = value.Replace(" ", "");

			// 2 letters (country code) + 2 digit checksum + 6-30 characters alphanumeric invidual account idenfitier
			if (value.IsMatch("^[A-Z]{2}\\d{2}[0-9A-Z]{6,30}$") == false) return false;

			string countryCode = value.Left(2);
			string checkNumber = value.Substring(2, 2);
			// Any string matching the shape returns true; the two check digits are read but not
			// verified.
			return true;
		}

		private static int CharToCode(char c)
		{
			// Maps 'A' to 10 and 'Z' to 35, since 'A' is 65.
			return c - 55;
		}

		/// <summary>
		/// Returns this IBAN code as a string.
		/// </summary>
		public override string ToString()
		{
			return _iban;
		}
	}
}
