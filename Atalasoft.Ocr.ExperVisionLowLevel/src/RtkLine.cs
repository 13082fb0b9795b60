/*
 * Holds one recognized line: its text, bounding box and the word list supplied by the caller,
 * which is stored as given rather than copied.
 */
using System;
using System.Drawing;
using System.Collections;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkLine.
	/// </summary>
	public class RtkLine
	{
		string m_text;
		Rectangle m_bounds;
		ArrayList m_words;
		
		public RtkLine ( string text, Rectangle bounds, ArrayList words )
		{
			m_bounds = bounds;
			m_words = words;
			m_text = text; 
		}
		
		/// <summary>
		/// The pointer is read as a null-terminated byte string and decoded with the system default
		/// code page.
		/// </summary>
		unsafe public RtkLine ( sbyte* text, Rectangle bounds, ArrayList words )
		{
			m_bounds = bounds;
			m_words = words;
			m_text = new String( text ); 
		}
		
		public string Text {
			get { return m_text; }
		}
		public Rectangle Bounds {
			get { return m_bounds; }
			set { m_bounds = value ; }
		}
		
		public ArrayList Words {
			get { return m_words; }
		}
		
	}
}
