/*
 * Declares the callback that searches one page's OCR text regions; true ends
 * VirtualBarcodeOcrTranslatorEngine.Translate.
 */
using Atalasoft.Ocr;

namespace Valvovio.Imaging.Translators
{
	public interface IVirtualBarcodeTranslator : ITranslator
	{
		bool DoOcrVirtualBarCode(int frameIndex, OcrTextRegion[] regions);
	}
}
