namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkIllegibles.
	/// </summary>
	public enum RtkIllegibles
	{
		/// <summary>
		/// Passed to the engine as sbyte.
		/// </summary>
		Undefined = 109,
		Asterisk = 108,
		Pound = 107,
		Caret = 106,
		At = 105,
		Tilde = 104
	}
}
