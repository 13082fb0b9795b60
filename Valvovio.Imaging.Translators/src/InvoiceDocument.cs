using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Atalasoft.Barcoding;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec.Pdf;
using Atalasoft.Ocr;

namespace Valvovio.Imaging.Translators
{
	/// <summary>
	/// Collects payment data from one invoice; each property is set at most once by its own search,
	/// and Barcode may also be taken from the virtual barcode.
	/// </summary>
	public sealed class InvoiceDocument : IOcrTranslator, IBarcodeTranslator, IVirtualBarcodeTranslator
	{
		/// <summary>
		/// OCR recognized reference number.
		/// </summary>
		public FinBankReferenceNumber BankReferenceNumber
		{
			get;
			private set;
		}

		public bool DoOcr(int frameIndex, OcrTextRegion[] regions)
		{
			if (regions == null) throw new ArgumentNullException("regions");

			var l = new List<FinBankReferenceNumber>();

			foreach (OcrTextRegion region in regions)
			{
				// Duplicate reference numbers are counted only once, so the same number printed
				// twice still counts as a single match.
				foreach (FinBankReferenceNumber num in FindNumbersFromRegion(region))
				{
					if (l.Contains(num) == false)
						l.Add(num);
				}
			}

			//direct assignment of BankReferenceNumber fails (always) if more than one reference number is found
			if (l.Count == 1)
				BankReferenceNumber = l[0];

			// Returns true also when BankReferenceNumber was set by an earlier frame.
			return BankReferenceNumber != null;
		}

		/// <summary>
		/// Both are fixed at 1, matching the engines that read only the first and last frame.
		/// </summary>
		public int FramesFromStart { [DebuggerStepThrough] get { return 1; } }
		public int FramesFromEnd { [DebuggerStepThrough] get { return 1; } }

		/// <summary>
		/// Virtual barcode image https://pankki.op.fi/download/1221175229771/vb_electronic.pdf
		/// </summary>
		public string VirtualBarcode
		{
			get;
			private set;
		}

		public bool DoOcrVirtualBarCode(int frameIndex, OcrTextRegion[] regions)
		{
			if (regions == null) throw new ArgumentNullException("regions");

			string s = null;
			foreach (OcrTextRegion region in regions)
			{
				foreach (OcrLine oSentence in region.Lines)
				{
					// Only lines longer than 54 characters can hold a label, a colon and 54
					// digits.
					if (oSentence.Text.Length > 54)
					{
						string vBarcode = FindVirtualbarcodeString(oSentence.Text);
						if (vBarcode != null)
						{
							s = vBarcode;
							break;
						}
					}
				}
				if (s != null)
					break;
			}

			// Accepts only 54 digits starting with 1, 2, 4 or 5; any other leading digit is
			// rejected.
			if (s != null
					&& s.Length == 54
					&& "1245".IndexOf(s[0]) > -1
					&& VirtualBarcode == null //support for one virtual barcode per document (first one always taken)
			   )
			{
				VirtualBarcode = s;

				// The virtual barcode also fills Barcode when no printed barcode was read, so
				// Barcode holds whichever was found first.
				if (Barcode == null) Barcode = s;
			}

			return VirtualBarcode != null;
		}

		/// <summary>
		/// Processes a string from the whole virtual barcode sentence to get the barcode.
		/// </summary>
		/// <param name="text">The whole virtual barcode sentence from OCR execution</param>
		/// <returns>Virtual barcode string of 54 digits or null</returns>
		private string FindVirtualbarcodeString(string text)
		{
			var vBarcode = String.Empty;
			string[] parts;
			try
			{
				// Takes the text after the first colon; a line with no colon throws on parts[1]
				// and ends up as null.
				parts = text.Split(':');
				vBarcode = parts[1].Trim();
			}
			catch
			{
				vBarcode = String.Empty;
			}
			finally
			{
				// Runs even after the catch; anything other than exactly 54 digits becomes null,
				// e.g. a 53-digit read or one containing an O.
				if (vBarcode.Length == 54)
				{
					var iDigit = new Regex("^[0-9]{54}$");
					if (!iDigit.IsMatch(vBarcode))
						vBarcode = null;
				}
				else
				{
					vBarcode = null;
				}
			}

			return vBarcode;
		}

		/// <summary>
		/// Finds all valid Finnish bank reference numbers from specified OCR region.
		/// </summary>
		/// <param name="region">Region which lines are processed for bank reference numbers.</param>
		/// <returns>Array of bank reference number strings or empty array.</returns>
		private static FinBankReferenceNumber[] FindNumbersFromRegion(OcrTextRegion region)
		{
			if (region == null) throw new ArgumentNullException("region");

			List<FinBankReferenceNumber> l = new List<FinBankReferenceNumber>();
			foreach (OcrLine line in region.Lines)
				l.AddRange(FinBankReferenceNumber.Find(line.Text, 5));

			return l.ToArray();
		}

		/// <summary>
		/// Barcode found from InvoiceDocument.
		/// </summary>
		public string Barcode
		{
			get;
			private set;
		}

		/// <summary>
		/// Finds barcode from specified image.
		/// </summary>
		/// <param name="image">Image on which to find barcode.</param>
		/// <returns>True if barcode found or false otherwise.</returns>
		public bool FindBarcode(int frameIndex, AtalaImage image)
		{
			if (image == null) throw new ArgumentNullException("image");

			string[] codes = ReadCode128Barcodes(image);

			foreach (string code in codes)
			{
				// Same 54-digit, leading 1/2/4/5 rule as the virtual barcode.
				if (code != null && code.Length == 54 && "1245".IndexOf(code[0]) > -1)
				{
					if (Barcode == null)
						Barcode = code;
					else if (Barcode != code)
					{
						// Two distinct qualifying barcodes clear Barcode and return false, even if
						// one was set from an earlier frame or the virtual barcode.
						Barcode = null; //only one barcode search is supported
						break;
					}
				}
			}

			return Barcode != null;
		}

		/// <summary>
		/// Reads code128 barcodes from specified image.
		/// </summary>
		/// <param name="image">Image from which to find barcodes.</param>
		/// <returns>Array of strings where each string represents a barcode found from image.</returns>
		private static string[] ReadCode128Barcodes(AtalaImage image)
		{
			if (image == null) throw new ArgumentNullException("image");

			List<string> l = new List<string>();

			ReadOpts opts = new ReadOpts();
			// Scans left-to-right and top-to-bottom only; barcodes printed upside down or rotated
			// the other way are not read.
			opts.Direction = Directions.East | Directions.South;
			opts.Symbology = Symbologies.Code128;
			opts.ScanInterval = 1;

			BarReader reader = new BarReader(image);
			BarCode[] barcs = reader.ReadBars(opts);

			foreach (BarCode barc in barcs)
			{
				// Only 54-character results are kept and duplicates are dropped, so a barcode read
				// on several scan lines counts once.
				if (barc.DataString.Length == 54 && l.Contains(barc.DataString) == false)
					l.Add(barc.DataString);
			}

			return l.ToArray();
		}
	}
}
