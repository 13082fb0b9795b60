/*
 * Holds one recognized word with its text, box, font id, style, size and character list. Only
 * Bounds can change after construction.
 */
using System.Drawing;
using System.Collections;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkWord.
	/// </summary>
	public class RtkWord
	{
		string m_text;
		Rectangle m_bounds;
		int m_fontID;
		RtkFontStyle m_fontStyle;
		int m_fontSize;
		ArrayList m_chars;

		unsafe public RtkWord ( char * text, Rectangle bounds, RtkFontStyle style, int fontID, int fontSize, ArrayList theChars)
		{
			m_bounds = bounds;
			m_fontID = fontID;
			m_fontStyle = style;
			m_fontSize = fontSize;
			m_chars = theChars;
			// Copies the null-terminated UTF-16 text into a managed string, so the caller may free
			// the buffer once the constructor returns. The character list is kept as given.
			m_text  = new string ( text )  ;
		}

		public string Text {
			get { return m_text ; }
		}
		public Rectangle Bounds {
			get { return m_bounds ; }
			set { m_bounds = value ; }
		}
		
		public ArrayList Chars {
			get { return m_chars ; }
		}

		public int FontID {
			get { return m_fontID ; }
		}

		public RtkFontStyle FontStyle {
			get { return m_fontStyle ; }
		}

		public int FontSize {
			get { return m_fontSize ; }
		}
	}
}
