/*
 * Runs OCR over PDF pages and passes the text regions to an IVirtualBarcodeTranslator through
 * DoOcrVirtualBarCode. The constructor registers a 300 dpi PdfDecoder globally for the engine's
 * lifetime, and Dispose unregisters it. A single ExperVision engine is created lazily by
 * InitEngine and shared by all recognition calls. Pages are thresholded, dust-removed and
 * converted to 8 bpp indexed before recognition. Translate looks only at the first and last pages
 * and stops once the translator succeeds, and Dispose waits out the first 30 seconds after engine
 * start before shutting it down.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.Codec.Pdf;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging.ImageProcessing.Document;
using Atalasoft.Imaging.ImageProcessing.Filters;
using Atalasoft.Ocr;
using Atalasoft.Ocr.ExperVision;

namespace Valvovio.Imaging.Translators
{
	/// <summary>
	/// Provides services for translating images using OCR (huom. kopio suorasta OcrTranslatorEngine luokasta).
	/// </summary>
	public sealed class VirtualBarcodeOcrTranslatorEngine : IDisposable
	{
		/// <summary>
		/// Null until first use by InitEngine, and reset to null by Dispose.
		/// </summary>
		private ExperVisionEngine _engine;
		/// <summary>
		/// Engine start time, from which Dispose measures the rest of the 30 second wait.
		/// </summary>
		private DateTime _initTime;
		private PdfDecoder _decoder;

		/// <summary>
		/// Registers a 300 dpi PDF decoder globally for the lifetime of this engine; Dispose removes
		/// it again.
		/// </summary>
		public VirtualBarcodeOcrTranslatorEngine()
		{
			_decoder = new PdfDecoder() { Resolution = 300 };
			RegisteredDecoders.Decoders.Add(_decoder);
		}

		/// <summary>
		/// Translates the specified PDF stream using the specified translator.
		/// </summary>
		/// <param name="pdfStream">Stream on which to perform OCR.</param>
		/// <param name="translator">Translator for performing OCR or null to only get OCR text.</param>
		public void Translate(Stream pdfStream, IVirtualBarcodeTranslator translator)
		{
			if (pdfStream == null) throw new ArgumentNullException("pdfStream");
			if (translator == null) throw new ArgumentNullException("translator");

			int totalFrames;

			// Counts frames with a throwaway decoder; frames are decoded later through the
			// registered decoders.
			using (var dec = new PdfDecoder())
			{
				pdfStream.Seek(0, SeekOrigin.Begin);
				totalFrames = dec.GetFrameCount(pdfStream);
			}

			bool translationFinished = false;

			// Outside the try, so an initialization failure keeps its own TranslatorException
			// message.
			InitEngine();

			try
			{
				for (int i = 0; i < totalFrames; i++)
				{
					// Only frame 0 and the last frame are searched; with 5 frames, i = 1 to 3 are
					// skipped.
					if (i > 0 && i < totalFrames - 1)
						continue;

					// Each frame decode begins from the start of the stream.
					pdfStream.Seek(0, SeekOrigin.Begin);

					using (var img = new AtalaImage(pdfStream, i, null))
					{
						OcrTextRegion[] regions = GetTextRegions(img);
						translationFinished = Translate(regions, i, translator);
						if (translationFinished)
							break;
					}
				}
			}
			catch (Exception ex)
			{
				throw new TranslatorException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Private, so callers go through the stream overload; exceptions from the translator come
		/// back as TranslatorException.
		/// </summary>
		private bool Translate(OcrTextRegion[] regions, int frameIndex, IVirtualBarcodeTranslator translator)
		{
			if (regions == null) throw new ArgumentNullException("regions");
			if (translator == null) throw new ArgumentNullException("translator");

			try
			{
				return translator.DoOcrVirtualBarCode(frameIndex, regions);
			}
			catch (Exception ex)
			{
				throw new TranslatorException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Returns a new image owned by the caller without touching the input, disposing each
		/// intermediate result along the way.
		/// </summary>
		public static AtalaImage ProcessImageForOcr(AtalaImage image)
		{
			if (image == null) throw new ArgumentNullException("image");

			ImageCommand thresholding = new AdaptiveThresholdCommand(40);
			AtalaImage result = thresholding.Apply(image).Image;

			ImageCommand dustRemoval = new DustAndScratchRemovalCommand(1, 2, 12.2);
			using (AtalaImage thresholded = result)
				result = dustRemoval.Apply(thresholded).Image;

			// The pixel format is changed only when needed; otherwise the dust-removal output is
			// returned directly.
			if (result.PixelFormat != PixelFormat.Pixel8bppIndexed)
				using (AtalaImage despeckled = result)
					result = despeckled.GetChangedPixelFormat(PixelFormat.Pixel8bppIndexed);

			return result;
		}

		/// <summary>
		/// OCRs all frames, not just the first and last, and joins their regions in page order.
		/// </summary>
		public OcrTextRegion[] GetTextRegions(Stream pdfStream)
		{
			if (pdfStream == null) throw new ArgumentNullException("pdfStream");

			int totalFrames;

			List<OcrTextRegion> l = new List<OcrTextRegion>();

			using (var dec = new PdfDecoder())
				totalFrames = dec.GetFrameCount(pdfStream);

			try
			{
				for (int i = 0; i < totalFrames; i++)
				{
					pdfStream.Seek(0, SeekOrigin.Begin);
					using (AtalaImage img = new AtalaImage(pdfStream, i, null))
						l.AddRange(GetTextRegions(img));
				}

				return l.ToArray();
			}
			catch (Exception ex)
			{
				throw new TranslatorException(ex.Message, ex);
			}
		}

		/// <summary>
		/// OCRs one frame; finally disposes the decoded image even when recognition throws.
		/// </summary>
		public OcrTextRegion[] GetTextRegions(Stream pdfStream, int frameIndex)
		{
			if (pdfStream == null) throw new ArgumentNullException("pdfStream");

			try
			{
				AtalaImage img = null;

				try
				{
					img = new AtalaImage(pdfStream, frameIndex, null);
					if (img != null)
						return GetTextRegions(img);
				}
				finally
				{
					if (img != null)
						img.Dispose();
				}

				return new OcrTextRegion[0];
			}
			catch (Exception ex)
			{
				throw new TranslatorException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Runs recognition on a preprocessed copy and keeps text regions only, so a page with no
		/// text returns an empty array.
		/// </summary>
		public OcrTextRegion[] GetTextRegions(AtalaImage image)
		{
			if (image == null) throw new ArgumentNullException("image");

			OcrPage page;
			List<OcrTextRegion> l = new List<OcrTextRegion>();
			// Does nothing once the engine exists.
			InitEngine();

			try
			{
				// The preprocessed image is disposed once the engine has read it.
				using (AtalaImage processed = ProcessImageForOcr(image))
					page = _engine.Recognize(processed);

				foreach (OcrRegion r in page.Regions)
				{
					var txtr = r as OcrTextRegion;
					if (txtr != null)
						l.Add(txtr);
				}

				return l.ToArray();
			}
			catch (Exception ex)
			{
				throw new TranslatorException(ex.Message, ex);
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Builds the engine at most once, with Finnish culture and its bilevel preprocessing
		/// turned off; thresholding is done earlier by ProcessImageForOcr.
		/// </summary>
		private void InitEngine()
		{
			try
			{
				if (_engine == null)
				{
					_engine = new ExperVisionEngine();
					_engine.Initialize();
					_engine.RecognitionCulture = new CultureInfo("fi");
					_engine.PreprocessingOptions.ToBilevel = false;
					_initTime = DateTime.Now;
				}
			}
			catch (Exception ex)
			{
				throw new TranslatorException("Ocr engine initialization failure: " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Waits for whatever is left of 30 seconds since engine start; after 5 s that is 25 s, and
		/// after 40 s there is no wait.
		/// </summary>
		public void Dispose()
		{
			if (_engine != null)
			{
				var shutDownTime = new TimeSpan(0, 0, 30) - (DateTime.Now - _initTime);
				// TotalMilliseconds is the whole remaining time; 12.5 s remaining gives 12500 ms of
				// sleep.
				if (shutDownTime.TotalMilliseconds > 0)
					Thread.Sleep(shutDownTime);

				_engine.ShutDown();
				_engine.Dispose();
				_engine = null;
			}

			// Always runs, because the decoder is registered in the constructor whether or not the
			// engine was started.
			RegisteredDecoders.Decoders.Remove(_decoder);
			_decoder.Dispose();
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
