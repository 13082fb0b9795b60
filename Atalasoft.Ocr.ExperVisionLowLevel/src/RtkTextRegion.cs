using System.Collections;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkTextRegion.
	/// </summary>
	public partial class RtkTextRegion : RtkRegion
	{
		/// <summary>
		/// A list of the region's lines.
		/// </summary>
		ArrayList m_lines;

		public ArrayList Lines {
			get { return m_lines ; }
		}
	}
}
