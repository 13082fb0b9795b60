// Stand-in for Atalasoft DotImage's AtalaImage: an image held as a System.Drawing bitmap (libgdiplus).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Atalasoft.Imaging.Codec;

namespace Atalasoft.Imaging
{
	/// <summary>Pixel formats of an <see cref="AtalaImage"/>.</summary>
	public enum PixelFormat
	{
		Undefined,
		Pixel1bppIndexed,
		Pixel8bppIndexed,
		Pixel24bppBgr,
		Pixel32bppBgra
	}

	public class AtalaImage : IDisposable
	{
		private Bitmap _bitmap;

		/// <summary>Reads one frame of the stream with the first registered decoder that knows its format.</summary>
		public AtalaImage(Stream stream, int frame, EventHandler progress)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			foreach (ImageDecoder decoder in RegisteredDecoders.Decoders)
			{
				long position = stream.Position;
				bool valid = decoder.IsValidFormat(stream);
				stream.Position = position;
				if (valid)
				{
					_bitmap = decoder.Read(stream, frame);
					return;
				}
			}
			throw new ImageException("No registered decoder reads this image.");
		}

		public AtalaImage(Bitmap bitmap)
		{
			if (bitmap == null) throw new ArgumentNullException("bitmap");
			_bitmap = bitmap;
		}

		public int Width { get { return _bitmap.Width; } }
		public int Height { get { return _bitmap.Height; } }

		public PixelFormat PixelFormat
		{
			get
			{
				switch (_bitmap.PixelFormat)
				{
					case System.Drawing.Imaging.PixelFormat.Format1bppIndexed: return PixelFormat.Pixel1bppIndexed;
					case System.Drawing.Imaging.PixelFormat.Format8bppIndexed: return PixelFormat.Pixel8bppIndexed;
					case System.Drawing.Imaging.PixelFormat.Format24bppRgb: return PixelFormat.Pixel24bppBgr;
					case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
					case System.Drawing.Imaging.PixelFormat.Format32bppRgb: return PixelFormat.Pixel32bppBgra;
					default: return PixelFormat.Undefined;
				}
			}
		}

		/// <summary>A copy of the image as a bitmap.</summary>
		public Bitmap ToBitmap()
		{
			return (Bitmap)_bitmap.Clone();
		}

		/// <summary>A new image of the same pixels as 8-bit indexed with a gray palette.</summary>
		public AtalaImage GetChangedPixelFormat(PixelFormat format)
		{
			byte[] gray = GetGray();
			// Only Pixel8bppIndexed is produced here, always as a gray palette built from
			// luminance, and every other format throws ImageException. DotImage's
			// GetChangedPixelFormat converts to its other pixel formats as well.
			switch (format)
			{
				case PixelFormat.Pixel8bppIndexed:
					var indexed = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
					ColorPalette palette = indexed.Palette;
					for (int i = 0; i < 256; i++)
						palette.Entries[i] = Color.FromArgb(i, i, i);
					indexed.Palette = palette;
					WritePixels(indexed, gray, 1);
					return new AtalaImage(indexed);
				default:
					throw new ImageException("Pixel format " + format + " is not supported.");
			}
		}

		/// <summary>The luminance of every pixel, row by row.</summary>
		internal byte[] GetGray()
		{
			using (var rgb = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
			{
				using (Graphics g = Graphics.FromImage(rgb))
					g.DrawImage(_bitmap, 0, 0, Width, Height);
				var data = rgb.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, rgb.PixelFormat);
				var row = new byte[data.Stride];
				var gray = new byte[Width * Height];
				for (int y = 0; y < Height; y++)
				{
					Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
					for (int x = 0; x < Width; x++)
						gray[y * Width + x] = (byte)((row[x * 3] * 29 + row[x * 3 + 1] * 150 + row[x * 3 + 2] * 77) >> 8);
				}
				rgb.UnlockBits(data);
				return gray;
			}
		}

		/// <summary>A 24-bit image whose pixels are the given luminances.</summary>
		internal static AtalaImage FromGray(byte[] gray, int width, int height)
		{
			var rgb = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			WritePixels(rgb, gray, 3);
			return new AtalaImage(rgb);
		}

		private static void WritePixels(Bitmap bitmap, byte[] gray, int bytesPerPixel)
		{
			int width = bitmap.Width;
			var data = bitmap.LockBits(new Rectangle(0, 0, width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
			var row = new byte[data.Stride];
			for (int y = 0; y < bitmap.Height; y++)
			{
				for (int x = 0; x < width; x++)
					for (int c = 0; c < bytesPerPixel; c++)
						row[x * bytesPerPixel + c] = gray[y * width + x];
				Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
			}
			bitmap.UnlockBits(data);
		}

		public void Dispose()
		{
			if (_bitmap != null)
				_bitmap.Dispose();
			_bitmap = null;
		}
	}

	/// <summary>An image could not be read or changed.</summary>
	[Serializable]
	public class ImageException : Exception
	{
		public ImageException(string message) : base(message)
		{
		}
	}
}
