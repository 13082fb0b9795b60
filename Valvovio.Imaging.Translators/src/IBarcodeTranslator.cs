/*
 * Declares the per-page barcode callback; returning true stops BarcodeTranslatorEngine from
 * decoding further pages.
 */
using Atalasoft.Imaging;

namespace Valvovio.Imaging.Translators
{
	public interface IBarcodeTranslator : ITranslator
	{
		bool FindBarcode(int frameIndex, AtalaImage image);
	}
}
