namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkOrientation.
	/// </summary>
	public enum RtkOrientation
	{
		/// <summary>
		/// Upper two bits hold the orientation.
		/// </summary>
		LandscapeFlipped = 192,
		PortaitFlipped = 128,
		Landscape = 64,
		Portrait = 0
	}
}
