namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkRegionKind.
	/// </summary>
	public enum RtkRegionKind
	{
		/// <summary>
		/// Numeric kind codes as stored by RtkRegion.
		/// </summary>
		Text = 17,
		Numeric = 18,
		Image = 32
	}
}
