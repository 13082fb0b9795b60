// Stand-in for Atalasoft DotImage's codecs. PdfDecoder hands on to Debian's poppler-utils:
// pdfinfo counts the frames and pdftoppm renders one frame at the decoder's Resolution.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Atalasoft.Imaging.Codec
{
	/// <summary>Reads one image format.</summary>
	public abstract class ImageDecoder : IDisposable
	{
		public abstract bool IsValidFormat(Stream stream);
		/// <summary>
		/// In this stub, Read gives a System.Drawing Bitmap, unlike DotImage, whose decoders give
		/// an AtalaImage from Read.
		/// </summary>
		public abstract Bitmap Read(Stream stream, int frameIndex);

		public virtual void Dispose()
		{
		}
	}

	/// <summary>The decoders <see cref="AtalaImage"/> asks, in order.</summary>
	public static class RegisteredDecoders
	{
		private static readonly DecoderCollection _decoders = new DecoderCollection();

		public static DecoderCollection Decoders
		{
			get { return _decoders; }
		}
	}

	/// <summary>A thread-safe list of decoders.</summary>
	public sealed class DecoderCollection : IEnumerable<ImageDecoder>
	{
		private readonly List<ImageDecoder> _list = new List<ImageDecoder>();

		public void Add(ImageDecoder decoder)
		{
			lock (_list) _list.Add(decoder);
		}

		public void Remove(ImageDecoder decoder)
		{
			lock (_list) _list.Remove(decoder);
		}

		public IEnumerator<ImageDecoder> GetEnumerator()
		{
			lock (_list) return new List<ImageDecoder>(_list).GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

namespace Atalasoft.Imaging.Codec.Pdf
{
	using Atalasoft.Imaging.Codec;

	public sealed class PdfDecoder : ImageDecoder
	{
		public PdfDecoder()
		{
			Resolution = 96;
		}

		/// <summary>Dots per inch of a rendered frame.</summary>
		public int Resolution { get; set; }

		public override bool IsValidFormat(Stream stream)
		{
			var head = new byte[5];
			int read = stream.Read(head, 0, head.Length);
			return read == 5 && System.Text.Encoding.ASCII.GetString(head) == "%PDF-";
		}

		public int GetFrameCount(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			return WithFile(stream, (dir, pdf) =>
			{
				string info = Run("pdfinfo", Quote(pdf));
				Match m = Regex.Match(info, @"^Pages:\s+(\d+)", RegexOptions.Multiline);
				if (!m.Success) throw new ImageException("pdfinfo gave no page count.");
				return int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
			});
		}

		public override Bitmap Read(Stream stream, int frameIndex)
		{
			return WithFile(stream, (dir, pdf) =>
			{
				string page = (frameIndex + 1).ToString(CultureInfo.InvariantCulture);
				string prefix = Path.Combine(dir, "frame");
				Run("pdftoppm", string.Format(CultureInfo.InvariantCulture, "-r {0} -f {1} -l {1} -singlefile -png {2} {3}", Resolution, page, Quote(pdf), Quote(prefix)));
				using (var image = Image.FromFile(prefix + ".png"))
					return new Bitmap(image);
			});
		}

		/// <summary>Copies the stream from its current position into a PDF file of a new folder.</summary>
		private static T WithFile<T>(Stream stream, Func<string, string, T> work)
		{
			string dir = Path.Combine(Path.GetTempPath(), "pdfdecoder-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string pdf = Path.Combine(dir, "input.pdf");
				using (var file = File.Create(pdf))
					stream.CopyTo(file);
				return work(dir, pdf);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		private static string Quote(string path)
		{
			return "\"" + path + "\"";
		}

		private static string Run(string program, string arguments)
		{
			var info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process process = Process.Start(info))
			{
				var error = process.StandardError.ReadToEndAsync();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new ImageException(program + " failed: " + error.Result.Trim());
				return output;
			}
		}
	}
}
