using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Valvovio
{
	/// <summary>
	/// Type for working with finnish bank reference numbers.
	/// </summary>
	[DebuggerDisplay("{ToString()}")]
	public sealed class FinBankReferenceNumber : IEquatable<FinBankReferenceNumber>
	{
		/// <summary>
		/// Digits in groups separated by single spaces, as reference numbers are printed.
		/// </summary>
		const string _patternGrouped = @"\d+(?: \d+)*";

		/// <summary>
		/// Without leading zeros a reference number has 4 to 20 digits, check digit included.
		/// </summary>
		const int _minLength = 4;
		const int _maxLength = 20;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _normalized;

		/// <summary>
		/// Initializes an instance of <see cref="Valvovio.FinBankReferenceNumber"/> class.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">value was null.</exception>
		/// <exception cref="System.ArgumentException">value is invalid.</exception>
		public FinBankReferenceNumber(string value)
		{
			if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");
			if (IsValid(value) == false) throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid Finnish bank reference number: {0}", value), "value");
			_normalized = Normalize(value);
		}

		/// <summary>
		/// Validates Finnish bank reference number: digits, spaces between groups and leading
		/// zeros allowed, the last digit a mod-137 check digit.
		/// </summary>
		public static bool IsValid(string value)
		{
			if (string.IsNullOrEmpty(value)) return false;
			if (Regex.IsMatch(value, "^" + _patternGrouped + "$") == false) return false;
			string normalized = Normalize(value);
			if (normalized.Length < _minLength || normalized.Length > _maxLength) return false;
			return Checksum.IsValidModulus137(normalized);
		}

		/// <summary>
		/// Finds the valid reference numbers printed in a text.
		/// </summary>
		/// <param name="text">Text to search.</param>
		/// <param name="minLength">Least count of digits a reference number must have.</param>
		public static FinBankReferenceNumber[] Find(string text, int minLength)
		{
			List<FinBankReferenceNumber> l = new List<FinBankReferenceNumber>();
			if (string.IsNullOrEmpty(text)) return l.ToArray();
			foreach (Match m in Regex.Matches(text, _patternGrouped))
			{
				if (Normalize(m.Value).Length >= minLength && IsValid(m.Value))
				{
					FinBankReferenceNumber number = new FinBankReferenceNumber(m.Value);
					if (l.Contains(number) == false) l.Add(number);
				}
			}
			return l.ToArray();
		}

		/// <summary>
		/// Removes the spaces and the leading zeros.
		/// </summary>
		private static string Normalize(string value)
		{
			return value.Replace(" ", string.Empty).TrimStart('0');
		}

		public bool Equals(FinBankReferenceNumber other)
		{
			return other != null && other._normalized == _normalized;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as FinBankReferenceNumber);
		}

		public override int GetHashCode()
		{
			return _normalized.GetHashCode();
		}

		/// <summary>
		/// Returns the reference number without spaces and leading zeros.
		/// </summary>
		public override string ToString()
		{
			return _normalized;
		}
	}
}
