/*
 * Holds one recognized character as built from a native letter: its code, box, style flags, font
 * id, font size and confidence. Only Bounds can be changed after construction.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkChar.
	/// </summary>
	public class RtkChar
	{
		char m_value;
		Rectangle m_bounds;
		int m_fontID;
		RtkFontStyle m_fontStyle;
		int m_confidence;
		int m_fontSize;

		/// <summary>
		/// The char is marshalled as a two-byte unsigned value, which matches the ushort letter
		/// code it is cast from.
		/// </summary>
		public RtkChar ( [MarshalAs (UnmanagedType.U2)]  char c, Rectangle bounds, RtkFontStyle style, int fontID, int confidence, int size)
		{
			m_value = c;
			m_bounds = bounds;
			m_fontID = fontID;
			m_fontStyle = style;
			m_confidence = confidence;
			m_fontSize = size;
		}

		public Rectangle Bounds {
			get { return m_bounds ; }
			set { m_bounds = value ; }
		}
		
		public int FontID {
			get { return m_fontID ; }
		}

		public RtkFontStyle FontStyle {
			get { return m_fontStyle ; }
		}

		public int Confidence {
			get { return m_confidence ; }
		}

		public int Size {
			get { return m_fontSize ; }
		}

		public char Char {
			get { return m_value; }
		}
	}
}
