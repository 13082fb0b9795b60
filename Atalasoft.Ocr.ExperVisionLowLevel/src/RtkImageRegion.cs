using System.Drawing;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkImageRegion.
	/// </summary>
	public class RtkImageRegion : RtkRegion
	{
		/// <summary>
		/// Always of kind Image.
		/// </summary>
		public RtkImageRegion ( Rectangle bounds ) : base (bounds, RtkRegionKind.Image )
		{
		}
		
	}
}
