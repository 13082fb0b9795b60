/*
 * Describes the font family, style and size of a run of text given by its start and length. It
 * also converts engine font values to System.Drawing types.
 */
using System.Drawing;
using System.Drawing.Text;

using Atalasoft.Ocr.ExperVisionLowLevel;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkTextAttribute.
	/// </summary>
	public class RtkTextAttribute
	{
		RtkFontFamily m_family;
		RtkFontStyle m_style;
		int m_size;
		int m_start;
		int m_length;

		public RtkTextAttribute ( RtkFontStyle style, RtkFontFamily family, int size, int start, int length )
		{
			m_family = family;
			m_style = style;
			m_size = size;
			m_start = start;
			m_length = length;
		}
		
		public RtkFontStyle Style {
			get { return m_style ; }
		}

		public RtkFontFamily Family {
			get { return m_family ; }
		}

		public int Size {
			get { return m_size ; }
		}

		public int First {
			get { return m_start ; }
		}

		public int Length {
			get { return m_length ; }
		}

		/// <summary>
		/// Gives the position one past the run's end: start 5 with length 3 gives 8.
		/// </summary>
		public int Last {
			get { return m_start + m_length ; }
		}
		
		public static GenericFontFamilies ToGenericFontFamily ( RtkFontFamily family )
		{
			// Serif, and any value other than SansSerif or Monospace, maps to Serif.
			return family == RtkFontFamily.SansSerif ? GenericFontFamilies.SansSerif : 
							( family == RtkFontFamily.Monospace ? GenericFontFamilies.Monospace : GenericFontFamilies.Serif ) ;
		}
		
		public static FontStyle ToFontStyle ( RtkFontStyle style )
		{
			// Bold, Italic and Underline carry over. Superscript and Subscript have no FontStyle
			// counterpart and are dropped, so Bold|Subscript gives just Bold.
			FontStyle fs = FontStyle.Regular ;
			if ( ( style & RtkFontStyle.Bold ) != 0 )
				fs = FontStyle.Bold ;
			if ( ( style & RtkFontStyle.Italic ) != 0 )
				fs |= FontStyle.Italic ;
			if ( ( style & RtkFontStyle.Underline ) != 0 )
				fs |= FontStyle.Underline ;
			return fs ;
		}
	}
}
