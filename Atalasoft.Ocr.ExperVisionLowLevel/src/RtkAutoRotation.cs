namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkAutoRotation.
	/// </summary>
	public enum RtkAutoRotation
	{
		/// <summary>
		/// Bit values, with 1 used for InProgress.
		/// </summary>
		Rotation270 = 32,
		Rotation180 = 16,
		Rotation90 = 8,
		Rotation0 = 4,
		InProgress = 1,
		None = 0
	}
}
