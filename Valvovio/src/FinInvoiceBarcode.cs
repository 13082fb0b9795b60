using System;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Valvovio
{
	/// <summary>
	/// Represents a finnish invoice barcode.
	/// </summary>
	[DebuggerDisplay("{ToString()}")]
	public sealed class FinInvoiceBarcode
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const string _codePattern = "^[12]\\d{53}$";

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const string _partsPattern = "^([12])(\\d{14})(\\d{8})(\\d{20})(\\d{6})\\d{4}(\\d)$";

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _rawCode;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _version;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private FinBankAccountNumber _bankAccount;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private decimal _amount;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private FinBankReferenceNumber _reference;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DateTime _dueDate;

		/// <summary>
		/// Initializes a new instance of the <see cref="FinInvoiceBarcode"/> class.
		/// </summary>
		/// <param name="code">
		/// The barcode number.
		/// </param>
		/// <exception cref="System.ArgumentNullException">
		/// When code is null or empty.
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// When code is not a valid barcode number.
		/// </exception>
		public FinInvoiceBarcode(string code)
		{
			if (string.IsNullOrEmpty(code))
			{
				throw new ArgumentNullException("code");
			}
			if (!IsValid(code))
			{
				throw new ArgumentException(
					string.Format(
						CultureInfo.InvariantCulture,
						"Input string '{0}' is not valid finnish invoice barcode number.",
						code),
					"code");
			}

			_rawCode = code;
			// Regex.Split on a full-string match with groups returns an empty string, then each
			// group in order, then an empty string, so the groups start at index 1.
			string[] parts = Regex.Split(code, _partsPattern);
			_version = int.Parse(parts[1], NumberFormatInfo.InvariantInfo);
			_bankAccount = new FinBankAccountNumber(parts[2]);
			// Amount is stored in cents; "00012345" becomes 123.45.
			_amount = decimal.Parse(parts[3], NumberFormatInfo.InvariantInfo) / 100M;
			_reference = new FinBankReferenceNumber(parts[4]);
			// IsValid does not check the date field; six digits that are not a real date, such as
			// 000000 for no due date, leave DueDate at DateTime.MinValue.
			DateTime.TryParseExact(parts[5], "yyMMdd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out _dueDate);
		}

		/// <summary>
		/// Determines whether the specified code is a valid barcode number.
		/// </summary>
		/// <param name="code">
		/// The barcode number.
		/// </param>
		/// <returns>
		/// <c>true</c> if the code is valid; otherwise <c>false</c>.
		/// </returns>
		public static bool IsValid(string code)
		{
			if (string.IsNullOrEmpty(code))
			{
				return false;
			}
			if (!Regex.IsMatch(code, _codePattern))
			{
				return false;
			}
			// The cheap format check runs first, so the checksum only sees 54-digit input and
			// Split is sure to match.
			if (!Checksum.IsValidModulus137(code))
			{
				return false;
			}

			// Account and reference are checked here so the constructor can build them without
			// throwing for a bad account or reference.
			string[] parts = Regex.Split(code, _partsPattern);
			if (!FinBankAccountNumber.IsValid(parts[2]))
			{
				return false;
			}
			if (!FinBankReferenceNumber.IsValid(parts[4]))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets the barcode version.
		/// </summary>
		public int Version
		{
			[DebuggerStepThrough]
			get { return _version; }
		}

		/// <summary>
		/// Gets the bank account number.
		/// </summary>
		public FinBankAccountNumber BankAccountNumber
		{
			[DebuggerStepThrough]
			get { return _bankAccount; }
		}

		/// <summary>
		/// Gets the amount.
		/// </summary>
		public decimal Amount
		{
			[DebuggerStepThrough]
			get { return _amount; }
		}

		/// <summary>
		/// Gets the reference number.
		/// </summary>
		public FinBankReferenceNumber Reference
		{
			[DebuggerStepThrough]
			get { return _reference; }
		}

		/// <summary>
		/// Gets the due date.
		/// </summary>
		public DateTime DueDate
		{
			[DebuggerStepThrough]
			get { return _dueDate; }
		}

		/// <summary>
		/// Returns the barcode number.
		/// </summary>
		/// <returns>
		/// The barcode number.
		/// </returns>
		[DebuggerStepThrough]
		public override string ToString()
		{
			return _rawCode;
		}
	}
}
