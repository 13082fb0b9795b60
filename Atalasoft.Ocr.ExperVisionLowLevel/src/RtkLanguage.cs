namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkLanguage.
	/// </summary>
	public enum RtkLanguage
	{
		/// <summary>
		/// Single-bit values. The two highest select double-byte text handling.
		/// </summary>
		ChineseTraditional = 32768,
		ChineseSimplified = 16384,
		Polynesian = 8192,
		Hungarian = 4096,
		Polish = 2048,
		Finnish = 1024,
		Norwegian = 256,
		Swedish = 512,
		Dutch = 128,
		Danish = 64,
		Portuguese = 32,
		Spanish = 16,
		Italian = 8,
		German = 4,
		French = 2,
		English = 1
	}
}
