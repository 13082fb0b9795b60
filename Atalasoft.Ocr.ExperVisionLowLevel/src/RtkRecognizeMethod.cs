namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkRecognizeMethod.
	/// </summary>
	public enum RtkRecognizeMethod
	{
		/// <summary>
		/// Combinable with Normal, for example 3|64 = 67.
		/// </summary>
		Nondegraded = 64,
		Degraded = 128,
		Dqdm = 4,
		Normal = 3
	}
}
