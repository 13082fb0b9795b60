using System;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using Valvovio.ExtensionMethods;
using Valvovio.Properties;

namespace Valvovio
{
	/// <summary>
	/// Type for working withs finnish bank account numbers.
	/// </summary>
	[DebuggerDisplay("{ToString()}")]
	public sealed class FinBankAccountNumber
	{
		/// <summary>
		/// Dashed form: six digits, a dash, then two to eight digits, so the dashed form is 9 to 15
		/// chars. Normalized form: exactly fourteen digits, first not zero.
		/// </summary>
		const string _patternDashed = @"^[1-9]\d{5}-\d{2,8}$";
		const string _patternNormalized = @"^[1-9]\d{13}$";

		/// <summary>
		/// Initializes an instance of <see cref="Valvovio.FinBankAccountNumber"/> class.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">value was null.</exception>
		/// <exception cref="System.ArgumentException">value is invalid.</exception>
		public FinBankAccountNumber(string value)
		{
			if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");
			if (IsValid(value) == false) throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Resources.InvalidFinBankAccountNumber, value), "value");
			// _normalized always holds the fourteen-digit form, which ToString and Humanize rely
			// on.
			_normalized = IsNormalized(value) ? value : Normalize(value);
		}

		/// <summary>
		/// Validates Finnish bank account number.
		/// </summary>
		public static bool IsValid(string value)
		{
			if (string.IsNullOrEmpty(value)) return false;
			if (Regex.IsMatch(value, _patternDashed))
			{
				// The dashed form is expanded to fourteen digits first so the Luhn check runs over
				// the padded number.
				if (IsNormalized(value) == false) value = Normalize(value);
			}
			else if (Regex.IsMatch(value, _patternNormalized) == false) return false;	// There was no match to _patternDashed and it also doesn't match to _patternNormalized either.
			// All fourteen digits, last one as check digit, go through Luhn mod 10.
			return Checksum.IsValidLuhnModule10(value);
		}

		/// <summary>
		/// Checks wether provided value is normalized or not.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">value was null or empty.</exception>
		public static bool IsNormalized(string value)
		{
			if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");
			return Regex.IsMatch(value, _patternNormalized);
		}

		/// <summary>
		/// Normalizes finnish bank account number.
		/// </summary>
		/// <returns>Normalized</returns>
		/// <exception cref="System.ArgumentException">Input was not valid Finnish bank account number.</exception>
		public static string Normalize(string value)
		{
			if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");
			if (Regex.IsMatch(value, _patternDashed) == false) throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "String '{0}' is not valid non-normalized finnish bank account number", value), "value");

			switch (value[0])
			{
				// The dash is dropped and the tail is padded so the result has fourteen digits:
				// "123456-785" becomes "12345600000785".
				case '1': return value.Substring(0, 6) + value.Substring(7).PadLeft(8, '0');
				case '2': return value.Substring(0, 6) + value.Substring(7).PadLeft(8, '0');
				case '3': return value.Substring(0, 6) + value.Substring(7).PadLeft(8, '0');
				// For a leading 4 or 5 the first digit after the dash stays before the zeros, and
				// the rest is zero-padded to seven: "423456-781" becomes "42345670000081".
				case '4': return value.Substring(0, 6) + value.Substring(7, 1) + value.Substring(8).PadLeft(7, '0');
				case '5': return value.Substring(0, 6) + value.Substring(7, 1) + value.Substring(8).PadLeft(7, '0');
				case '6': return value.Substring(0, 6) + value.Substring(7).PadLeft(8, '0');
				case '7': return value.Substring(0, 6) + value.Substring(7).PadLeft(8, '0');
				case '8': return value.Substring(0, 6) + value.Substring(7).PadLeft(8, '0');
				case '9': return value.Substring(0, 6) + value.Substring(7).PadLeft(8, '0');
			}

			// Unreachable for input that passed the pattern, as the first char is always 1 to 9.
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Resources.InvalidFinBankAccountNumber, value), "value");
		}

		/// <summary>
		/// Displays bank account number as normalized.
		/// </summary>
		public override string ToString()
		{
			return ToString(string.Empty);
		}

		/// <summary>
		/// Displays bank account number in given format.
		/// </summary>
		public string ToString(string format)
		{
			// Null and empty both select the plain normalized form.
			if (string.IsNullOrEmpty(format)) format = string.Empty;
			switch (format)
			{
				case "": return _normalized;
				case "N": return _normalized;
				case "H": return this.Humanize();
			}
			// Any format other than "", "N" or "H" throws, including lowercase letters.
			throw new FormatException();
		}

		private string Humanize()
		{
			// The split points mirror Normalize: the dash goes after six digits, for 4 and 5 one
			// more digit stays before the tail, and leading zeros of the tail are dropped.
			switch (_normalized[0])
			{
				case '1': return _normalized.Substring(0, 6) + "-" + _normalized.Substring(6).TrimStart('0');
				case '2': return _normalized.Substring(0, 6) + "-" + _normalized.Substring(6).TrimStart('0');
				case '3': return _normalized.Substring(0, 6) + "-" + _normalized.Substring(6).TrimStart('0');
				case '4': return _normalized.Substring(0, 6) + "-" + _normalized.Substring(6, 1) + _normalized.Substring(7).TrimStart('0');
				case '5': return _normalized.Substring(0, 6) + "-" + _normalized.Substring(6, 1) + _normalized.Substring(7).TrimStart('0');
				case '6': return _normalized.Substring(0, 6) + "-" + _normalized.Substring(6).TrimStart('0');
				case '7': return _normalized.Substring(0, 6) + "-" + _normalized.Substring(6).TrimStart('0');
				case '8': return _normalized.Substring(0, 6) + "-" + _normalized.Substring(6).TrimStart('0');
				case '9': return _normalized.Substring(0, 6) + "-" + _normalized.Substring(6).TrimStart('0');
			}
			throw new InvalidOperationException();
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _normalized;
	}
}
