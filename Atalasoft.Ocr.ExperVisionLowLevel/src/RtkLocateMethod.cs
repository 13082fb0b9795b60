using System;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkLocateMethod.
	/// </summary>
	public enum RtkLocateMethod
	{
		/// <summary>
		/// Sent to the engine as ushort.
		/// </summary>
		Normal = 1,
		Single = 2
	}
}
