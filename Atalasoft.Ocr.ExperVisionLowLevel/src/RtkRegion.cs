/*
 * Abstract base for page regions that fixes a kind and a bounding box at construction. Subclasses
 * such as RtkImageRegion supply their own kind.
 */
using System.Drawing;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkRegion.
	/// </summary>
	public abstract class RtkRegion
	{
		RtkRegionKind m_kind;
		Rectangle m_bounds;
		protected RtkRegion ( Rectangle bounds, RtkRegionKind kind )
		{
			m_kind = kind;
			m_bounds = bounds;
		}
		
		public RtkRegionKind Kind {
			get { return m_kind ; }
		}
		public Rectangle Bounds {
			get { return m_bounds ; }
		}
	}
}
