namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkImageExportMethod.
	/// </summary>
	public enum RtkImageExportMethod
	{
		/// <summary>
		/// Values sent to the engine as ushort.
		/// </summary>
		Embedded = 100,
		File = 101
	}
}
