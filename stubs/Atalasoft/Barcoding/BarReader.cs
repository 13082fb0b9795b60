// Stand-in for Atalasoft DotImage's barcode reader: reading hands on to ZXing.Net.
using System;
using System.Collections.Generic;
using System.Drawing;
using ZXing;

namespace Atalasoft.Barcoding
{
	[Flags]
	public enum Directions
	{
		None = 0,
		East = 1,
		South = 2
	}

	[Flags]
	public enum Symbologies
	{
		None = 0,
		Code128 = 1
	}

	public class ReadOpts
	{
		public Directions Direction { get; set; }
		public Symbologies Symbology { get; set; }
		public int ScanInterval { get; set; }
	}

	public class BarCode
	{
		public BarCode(string dataString)
		{
			DataString = dataString;
		}

		public string DataString { get; private set; }
	}

	public class BarReader
	{
		private readonly Atalasoft.Imaging.AtalaImage _image;

		public BarReader(Atalasoft.Imaging.AtalaImage image)
		{
			if (image == null) throw new ArgumentNullException("image");
			_image = image;
		}

		/// <summary>Reads every barcode of the wanted symbologies; East and South read the image as it is.</summary>
		public BarCode[] ReadBars(ReadOpts options)
		{
			if (options == null) throw new ArgumentNullException("options");
			var formats = new List<BarcodeFormat>();
			if ((options.Symbology & Symbologies.Code128) != 0)
				formats.Add(BarcodeFormat.CODE_128);
			var reader = new BarcodeReader { AutoRotate = false, TryInverted = false };
			reader.Options.PossibleFormats = formats;
			reader.Options.TryHarder = true;
			var result = new List<BarCode>();
			using (Bitmap bitmap = _image.ToBitmap())
			{
				// This stub decodes the bitmap once as it stands for East or South and ignores
				// ScanInterval, unlike DotImage, which scans in each requested direction at that
				// interval.
				if ((options.Direction & (Directions.East | Directions.South)) != 0)
					Add(result, reader.DecodeMultiple(bitmap));
			}
			return result.ToArray();
		}

		private static void Add(List<BarCode> list, Result[] results)
		{
			if (results == null)
				return;
			foreach (Result r in results)
				list.Add(new BarCode(r.Text));
		}
	}
}
