namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkImportType.
	/// </summary>
	public enum RtkImportType
	{
		/// <summary>
		/// Native import format codes.
		/// </summary>
		Bitmap = 4,
		Dcx = 3,
		Pcx = 2,
		Tiff = 1
	}
}
