using System;
using System.Collections;
using System.Drawing;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Opens and closes the client's session, adds pages and recognizes them.
	/// </summary>
	public partial class RtkClient
	{
		unsafe public RtkError Open ()
		{
			if ( m_isopen )
				return RtkError.NoError ;
			NativeSession* session = null ;
			ushort err = _rtk.OpenSession ( m_owner, &session ) ;
			if ( err == 0 )
			{
				m_session = session ;
				m_isopen = true ;
			}
			return (RtkError) err ;
		}

		unsafe public RtkError Close ()
		{
			if ( ! m_isopen )
				return RtkError.BadClient ;
			ushort err = _rtk.CloseSession ( m_owner, m_session ) ;
			m_session = null ;
			m_isopen = false ;
			return (RtkError) err ;
		}

		public bool IsOpen {
			get { return m_isopen ; }
		}

		/// <summary>
		/// Adds the image file as the last page.
		/// </summary>
		unsafe public RtkError AddPage ( string imageFile )
		{
			if ( ! m_isopen )
				return RtkError.BadClient ;
			sbyte* cfile = _rtk.ToInternalCString ( imageFile ) ;
			ushort err = _rtk.AddPage ( m_owner, m_session, cfile ) ;
			_rtk.FreeSbytes ( cfile ) ;
			return (RtkError) err ;
		}

		/// <summary>
		/// Recognizes a page into text regions, one for each block of lines.
		/// </summary>
		unsafe public RtkError Recognize ( int pageNo, out ArrayList regions )
		{
			regions = new ArrayList () ;
			if ( ! m_isopen )
				return RtkError.BadClient ;
			NativeLine* doc = null ;
			ushort err = _rtk.RecognizePage ( m_owner, m_session, (ushort) pageNo, &doc ) ;
			if ( err != 0 )
				return (RtkError) err ;
			ArrayList lines = new ArrayList () ;
			Rectangle bounds = Rectangle.Empty ;
			for ( NativeLine* line = doc ; line != null ; line = line->next )
			{
				Rectangle box = _rtk.RectangleFromBox ( &line->box ) ;
				ArrayList words = RtkWordsFromDocument ( line ) ;
				lines.Add ( new RtkLine ( RtkWordsToString ( words ), box, words ) ) ;
				bounds = lines.Count == 1 ? box : Rectangle.Union ( bounds, box ) ;
				// A region ends with the last line of its block.
				if ( line->next == null || line->next->block != line->block )
				{
					regions.Add ( new RtkTextRegion ( bounds, lines ) ) ;
					lines = new ArrayList () ;
				}
			}
			return RtkError.NoError ;
		}

		~RtkClient ()
		{
			ReleaseResources () ;
		}

		unsafe private void ReleaseResources ()
		{
			if ( m_isopen )
				Close () ;
			_rtk.FreeSbytes ( (sbyte*) m_owner ) ;
			m_owner = null ;
		}
	}
}
