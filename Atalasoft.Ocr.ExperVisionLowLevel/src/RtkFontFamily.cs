namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkFontFamily.
	/// </summary>
	public enum RtkFontFamily
	{
		/// <summary>
		/// Numeric values are used by the engine.
		/// </summary>
		SansSerif = 2,
		Serif = 1,
		Monospace = 3
	}
}
