/*
 * Describes one suspect character by its position, an illegible flag and a confidence level, all
 * read-only after construction. The bool is marshalled as a single byte, both as a constructor
 * argument and as the getter's result.
 */
using System.Runtime.InteropServices;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkSuspect.
	/// </summary>
	public class RtkSuspect
	{
		int m_position;
		bool m_illegible;
		RtkConfidence m_confidence;

		public RtkSuspect ( int position, [MarshalAs(UnmanagedType.U1)] bool illegible, RtkConfidence confidence)
		{
			m_position = position;
			m_illegible = illegible;
			m_confidence = confidence;
		}
		public int Position {
			get { return m_position;}
		}
		public bool Illegible {
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_illegible ; }
		}
		
		public RtkConfidence Confidence {
			get { return m_confidence; }
		}
	}
}
