/*
 * Constructs a Text-kind region from the bounds and keeps the caller's line list itself, uncopied.
 */
using System.Collections;
using System.Drawing;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	public partial class RtkTextRegion
	{
		public RtkTextRegion ( Rectangle bounds, ArrayList lines ) : base ( bounds, RtkRegionKind.Text )
		{
			m_lines = lines ;
		}
	}
}
