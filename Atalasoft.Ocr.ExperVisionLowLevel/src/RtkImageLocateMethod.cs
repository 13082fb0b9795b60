namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkImageLocateMethod.
	/// </summary>
	public enum RtkImageLocateMethod
	{
		/// <summary>
		/// Sent to the engine as ushort.
		/// </summary>
		TextAndImage = 6,
		Text = 5
	}
}
