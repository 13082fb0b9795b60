/*
 * Exposes PDF pages as a random-access Atalasoft image source. The constructor counts frames with
 * its own PdfDecoder, at 150 dpi unless a resolution is given, and registers that decoder
 * globally. Every acquire rewinds the shared stream and decodes the requested frame into a new
 * AtalaImage. Sequential access uses a cursor that starts at -1, is advanced by acquire-next and
 * skip, and goes back to -1 on reset. On dispose the stream is closed only when CloseInput is set,
 * and the decoder is unregistered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.Codec.Pdf;

namespace Valvovio.Imaging.Translators
{
	[Obsolete("Unstable")]
	public sealed class PdfImageSource : RandomAccessImageSource
	{
		private Stream _stream;
		private bool _closeInput;
		private int _frameCount;
		/// <summary>
		/// Index of the last frame acquired or skipped; -1 before the first.
		/// </summary>
		private int _index;
		private PdfDecoder _decoder;

		public PdfImageSource(Stream stream): this(stream, 150)
		{
		}

		public PdfImageSource(Stream stream, int resolution)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			_decoder = new PdfDecoder();
			_decoder.Resolution = resolution;
			stream.Seek(0, SeekOrigin.Begin);
			_frameCount = _decoder.GetFrameCount(stream);
			_stream = stream;
			_index = -1;
			RegisteredDecoders.Decoders.Add(_decoder);
		}

		public bool CloseInput
		{
			[DebuggerStepThrough] get { return _closeInput; }
			[DebuggerStepThrough] set { _closeInput = value; }
		}

		protected override ImageSourceNode LowLevelAcquireNextImage()
		{
			++_index;
			return LowLevelAcquire(_index);
		}

		protected override ImageSourceNode LowLevelAcquire(int index)
		{
			// The same stream serves every frame, so it is rewound before each decode.
			_stream.Seek(0, SeekOrigin.Begin);
			AtalaImage image = new AtalaImage(_stream, index, null);
			return new ImageSourceNode(image, null);
		}

		protected override void LowLevelDispose()
		{
			// Disposes the stream only when CloseInput is set, as Dispose does.
			if (_closeInput)
				_stream.Dispose();
		}

		protected override bool LowLevelFlushOnReset()
		{
			return false;
		}

		protected override bool LowLevelHasMoreImages()
		{
			// With 3 frames, more images remain while _index is -1, 0 or 1.
			return _index < LowLevelTotalImages() - 1;
		}

		protected override void LowLevelReset()
		{
			_index = -1;
		}

		protected override void LowLevelSkipNextImage()
		{
			++_index;
		}

		protected override int LowLevelTotalImages()
		{
			return _frameCount;
		}

		protected override bool LowLevelTotalImagesKnown()
		{
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (_closeInput)
					_stream.Dispose();

				_stream = null;

				RegisteredDecoders.Decoders.Remove(_decoder);
				_decoder.Dispose();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
