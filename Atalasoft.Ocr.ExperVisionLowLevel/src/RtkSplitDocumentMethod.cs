namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkSplitDocumentMethod.
	/// </summary>
	public enum RtkSplitDocumentMethod
	{
		/// <summary>
		/// Sent to the engine as ushort.
		/// </summary>
		OnePagePerFile = 104,
		OnBlankPage = 103,
		None = 102
	}
}
