/*
 * Declares the callback that receives one page's OCR text regions; true ends
 * OcrTranslatorEngine.Translate.
 */
using Atalasoft.Ocr;

namespace Valvovio.Imaging.Translators
{
	public interface IOcrTranslator : ITranslator
	{
		bool DoOcr(int frameIndex, OcrTextRegion[] regions);
	}
}
