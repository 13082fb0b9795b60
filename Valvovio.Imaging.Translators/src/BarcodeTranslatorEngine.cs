/*
 * Decodes a PDF stream at 300 dpi through a PdfDecoder that is registered globally only for this
 * call. It hands the first page image and then the last to an IBarcodeTranslator, and stops once
 * FindBarcode returns true. Failures surface as TranslatorException, and the decoder is
 * unregistered and disposed on both success and failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.Codec.Pdf;

namespace Valvovio.Imaging.Translators
{
	public sealed class BarcodeTranslatorEngine
	{
		public void Translate(Stream pdfStream, IBarcodeTranslator translator)
		{
			if (pdfStream == null) throw new ArgumentNullException("pdfStream");
			if (translator == null) throw new ArgumentNullException("translator");

			var dec = new PdfDecoder() { Resolution = 300 };
			RegisteredDecoders.Decoders.Add(dec);

			try
			{
				pdfStream.Seek(0, SeekOrigin.Begin);

				int totalFrames = dec.GetFrameCount(pdfStream);

				for (int i = 0; i < totalFrames; i++)
				{
					// With 4 frames only i = 0 and i = 3 are decoded; a one-frame PDF is decoded
					// once.
					if (i > 0 && i < totalFrames - 1)
						continue;

					pdfStream.Seek(0, SeekOrigin.Begin);

					using (AtalaImage img = new AtalaImage(pdfStream, i, null))
						if (translator.FindBarcode(i, img))
							break;
				}
			}
			catch (Exception ex)
			{
				throw new TranslatorException(ex.Message, ex);
			}
			finally
			{
				RegisteredDecoders.Decoders.Remove(dec);
				dec.Dispose();
			}
		}
	}
}
