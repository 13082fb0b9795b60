namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkConfidence.
	/// </summary>
	public enum RtkConfidence
	{
		/// <summary>
		/// The numeric values are not ordered by strictness.
		/// </summary>
		Normal = 2,
		Stringent = 1,
		Lenient = 3,
		Illegible = 4
	}
}
