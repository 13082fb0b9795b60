/*
 * Output formats for RtkClient.Export, which passes the value to the engine as a short; Unknown
 * goes through as -1.
 */
namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkExportType.
	/// </summary>
	public enum RtkExportType
	{
		PdfHiddenText = 18,
		PdfImages = 17,
		Pdf = 16,
		Html = 15,
		WordPerfect51 = 11,
		WordPerfect50 = 10,
		Word = 9,
		AsciiTab = 14,
		AsciiSmart = 8,
		Rtf = 1,
		NativeText = 13,
		Excelv2 = 7,
		AsciiCommas = 6,
		AsciiLineBreak = 3,
		Ascii = 2,
		AmiPro = 5,
		Lotus123v2 = 4,
		Native = 12,
		Unknown = -1
	}
}
