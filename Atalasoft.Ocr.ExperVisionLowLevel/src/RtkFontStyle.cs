using System;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkFontStyle.
	/// </summary>
	[Flags]
	public enum RtkFontStyle
	{
		/// <summary>
		/// Flags can be combined, for example Bold|Italic = 3.
		/// </summary>
		Superscript = 8,
		Subscript = 16,
		Underline = 4,
		Bold = 1,
		Italic = 2
	}
}
