/*
 * Wraps one native recognition session and turns its results into managed objects.
 * RtkWordsFromDocument walks the native word list of a line, RtkCharsFromWord walks each word's
 * letter list, and RtkWordsToString joins the words into text. Every session call passes both the
 * owner handle from the constructor and m_session. While m_isopen is false, methods return
 * BadClient, getters return fixed defaults and setters do nothing, except UserDictionary, which
 * still caches its value.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Text;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Wraps the ExperVision Routine Client interface.
	/// </summary>
	public partial class RtkClient
	{
		unsafe private NativeSession* m_session ;
		private bool m_isopen ;
		private string m_dictionary ;
		unsafe private NativeHandle* m_owner ;

		/// <summary>
		/// Returns an empty list when doc is null or has no words. The double-byte choice is
		/// re-read from the session language for every word, so Chinese text is read as double-byte
		/// only while the client is open.
		/// </summary>
		unsafe private ArrayList RtkWordsFromDocument ( NativeLine* doc )
		{
			ArrayList wordArrayList = new ArrayList();
			for ( NativeWord* word = ( doc != null ) ? doc->words : null ; word != null ; word = word->next )
			{
				RtkFontStyle wordStyle = _rtk.GetStyle ( word ) ;
				int wordFontSize = word->fontSize ;
				Rectangle box = _rtk.RectangleFromBox ( &word->box ) ;
				bool doubleByte = m_isopen && IsDoubleByte ( (RtkLanguage) _rtk.GetLanguage ( m_owner, m_session ) ) ;
				// The converted text is an unmanaged buffer. RtkWord copies it into a managed
				// string in its constructor, so the buffer is freed right after the word is built
				// and before the next word is read.
				char* wordText = _rtk.FromInternalCString ( word, doubleByte ) ;
				ArrayList chars = RtkCharsFromWord ( word ) ;
				RtkWord aword = new RtkWord ( 
					wordText, 
					box, 
					wordStyle, 
					word->fontId,
					wordFontSize,
					chars ) ;
				wordArrayList.Add ( aword ) ;
				_rtk.FreeSbytes ( (sbyte*) wordText );
			}
			return wordArrayList;
		}
		
		/// <summary>
		/// word must be non-null because its letters field is read at once. Font id and size are
		/// taken from the word for every letter; only the box, code and confidence come from the
		/// letter itself.
		/// </summary>
		unsafe private ArrayList RtkCharsFromWord ( NativeWord* word )
		{
			ArrayList charArrayList = new ArrayList();
			for ( NativeLetter* letter = word->letters ; letter != null ; letter = letter->next )
			{
				RtkFontStyle style = 0 ;
				// Native style bits are remapped: 1 gives Bold, 2 gives Italic and 64 gives
				// Underline, whose managed value is 4. Other bits are dropped, so fstyle 67
				// (64+2+1) yields Bold|Italic|Underline.
				byte fstyle = letter->fontStyle ;
				if ( ( fstyle & 1 ) != 0 )
					style |= RtkFontStyle.Bold ;
				if ( ( fstyle & 2 ) != 0 )
					style |= RtkFontStyle.Italic ;
				if ( ( fstyle & 64 ) != 0 )
					style |= RtkFontStyle.Underline ;
				Rectangle box = _rtk.RectangleFromBox ( &letter->box ) ;
				ushort charValue = letter->letter;
				RtkChar achar = new RtkChar (
					(char) charValue,
					box,
					style,
					word->fontId,
					letter->confidence,
					word->fontSize) ;
				charArrayList.Add ( achar ) ;
			}

			return charArrayList;
		}
		
		/// <summary>
		/// Puts one space between neighbouring word texts and none at the ends: words "a" and "b"
		/// give "a b", and an empty list gives an empty string.
		/// </summary>
		unsafe private string RtkWordsToString ( ArrayList wordArrayList )
		{
			System.Collections.IEnumerator words;
			bool hasWords;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			words = wordArrayList.GetEnumerator();
			hasWords = words.MoveNext();
			if ( hasWords )
			{
				RtkWord w = (RtkWord)words.Current;
				sb.Append ( w.Text );

				while ( words.MoveNext() )
				{
					sb.Append( ' ' );
					w = (RtkWord)words.Current;
					sb.Append ( w.Text );
				}

			}
			return sb.ToString();

		}
		
		/// <summary>
		/// Only the two Chinese values match. A combined value such as ChineseSimplified|English
		/// matches no case and returns false.
		/// </summary>
		unsafe static bool IsDoubleByte ( RtkLanguage from )
		{
			switch ( from )
			{
				case RtkLanguage.ChineseSimplified : 
				case RtkLanguage.ChineseTraditional : 
					return true ;
				default :
					return false ;
			}
		}
		/// <summary>
		/// Uses the same allocation pattern as the engine system: the four-byte owner buffer is
		/// freed only if Initialize throws, and a failed allocation leaves m_owner null.
		/// </summary>
		unsafe public RtkClient () 
		{
			bool success = false ;
			m_session = null ;
			m_dictionary = null;
			NativeHandle* owner = (NativeHandle*) _rtk.Allocate ( 4 ) ;
			try 
			{
				if ( owner != null ) 
				{
					m_owner = _rtk.Initialize ( owner, true ) ;
					success = true ;
				}
				else
				{
					m_owner = null ;
					success = true ;
				}
			} 
			finally 
			{
				if ( ! success )
					_rtk.FreeSbytes ( (sbyte*) owner ) ;
			}
			
		}
		/// <summary>
		/// The file name is converted to an unmanaged string for the call and freed before the
		/// native code is cast to RtkError. The type goes through as a short, so Unknown arrives as
		/// -1.
		/// </summary>
		unsafe public RtkError Export ( RtkExportType type, string file )
		{
			if ( ! m_isopen )
				return RtkError.BadClient ;
			sbyte* cfile = _rtk.ToInternalCString ( file ) ;
			ushort err = _rtk.Export ( m_owner, m_session, (short) type, cfile ) ;
			_rtk.FreeSbytes ( cfile ) ;
			return (RtkError) err ;
		}
		
		/// <summary>
		/// Page numbers are cast to ushort with no range check, so -1 arrives as 65535.
		/// </summary>
		unsafe public RtkError DeletePage ( int pageNo )
		{
			if ( ! m_isopen)
				return RtkError.BadClient ;
			return (RtkError) _rtk.DeletePage ( m_owner, m_session, (ushort) pageNo ) ;
		}
		
		unsafe public RtkError MovePage ( int fromPage, int toPage )
		{
			if ( ! m_isopen )
				return RtkError.BadClient ;
			return (RtkError) _rtk.MovePage ( m_owner, m_session, (ushort) fromPage, (ushort) toPage ) ;
		}
		
		/// <summary>
		/// Reports 0 pages while closed.
		/// </summary>
		unsafe public int PageCount {
			get { 
				if ( ! m_isopen )
					return 0 ;
				return _rtk.GetPageCount ( m_owner, m_session) ; 
				}
		}

		/// <summary>
		/// Nothing is cached here. Each read and write goes to the session, and an assigned value
		/// is cast to ushort.
		/// </summary>
		unsafe public int CodePage {
			get { 
				if ( ! m_isopen )
					return 1 ;
				return _rtk.GetCodePage ( m_owner, m_session) ; 
			}
			set { 
				if ( m_isopen ) 
					_rtk.SetCodePage ( m_owner, m_session, (ushort) value ) ; 
			}
		}
		
		unsafe public RtkIllegibles IllegibleSymbol {
			get { 
				if ( ! m_isopen )
					return RtkIllegibles.Tilde ;
				return (RtkIllegibles) _rtk.GetIllegibleSymbol ( m_owner, m_session) ; 
			}
			set { 
				if ( m_isopen ) 
					_rtk.SetIllegibleSymbol ( m_owner, m_session, (sbyte) value ) ; 
			}
		}
		
		unsafe public RtkLocateMethod LocateMethod {
			get { 
				if ( ! m_isopen )
					return RtkLocateMethod.Normal ;
				return (RtkLocateMethod) _rtk.GetLocateOption ( m_owner, m_session) ; 
			}
			set { 
				if ( m_isopen ) 
					_rtk.SetLocateOption ( m_owner, m_session, (ushort) value ) ; 
			}
		}
		
		unsafe public RtkImageLocateMethod ImageLocateMethod {
			get { 
				if ( ! m_isopen )
					return RtkImageLocateMethod.TextAndImage ;
				return (RtkImageLocateMethod) _rtk.GetImageLocateOption ( m_owner, m_session) ; 
			}
			set { 
				if ( m_isopen ) 
					_rtk.SetImageLocateOption ( m_owner, m_session, (ushort) value ) ; 
			}
		}
		
		unsafe public RtkImageExportMethod ImageExportMethod {
			get { 
				if ( ! m_isopen )
					return RtkImageExportMethod.File;
				return (RtkImageExportMethod) _rtk.GetImageExportOption ( m_owner, m_session) ; 
			}
			set { 
				if ( m_isopen ) 
					_rtk.SetImageExportOption ( m_owner, m_session, (ushort) value ) ; 
			}
		}

		/// <summary>
		/// The native flag is an integer: any nonzero value reads as true, and true is written as
		/// 1.
		/// </summary>
		unsafe public bool RemoveTextInImages {
			get { 
				if ( ! m_isopen )
					return false;
				return ( _rtk.GetRemoveTextInImages ( m_owner, m_session) != 0 ) ; 
			}
			set { 
				if ( m_isopen ) 
					_rtk.SetRemoveTextInImages( m_owner, m_session, value ? 1 : 0 ) ; 
			}
		}

		unsafe public RtkSplitDocumentMethod SplitDocumentMethod {
			get { 
				if ( ! m_isopen )
					return RtkSplitDocumentMethod.None ;
				return (RtkSplitDocumentMethod) _rtk.GetSplitOption ( m_owner, m_session) ; 
			}
			set { 
				if ( m_isopen ) 
					_rtk.SetSplitOption ( m_owner, m_session, (ushort) value ) ; 
			}
		}
		
		/// <summary>
		/// The closed default combines two flags: Normal (3) | Nondegraded (64) = 67.
		/// </summary>
		unsafe public RtkRecognizeMethod RecognizeMethod {
			get { 
				if ( ! m_isopen )
					return RtkRecognizeMethod.Normal | RtkRecognizeMethod.Nondegraded;
				return (RtkRecognizeMethod) _rtk.GetRecognizeOption ( m_owner, m_session) ; 
			}
			set { 
				if ( m_isopen ) 
					_rtk.SetRecognizeOption ( m_owner, m_session, (ushort) value ) ; 
			}
		}
		
		unsafe public RtkLanguage Language {
			get { 
				if ( ! m_isopen )
					return RtkLanguage.English ;
				return (RtkLanguage) _rtk.GetLanguage ( m_owner, m_session) ; 
			}
			set { 
				if ( m_isopen )
				{
					_rtk.SetLanguage ( m_owner, m_session, (ushort) value ) ; 
				}
			}
		}
		
		/// <summary>
		/// The getter returns the cached string and never queries the engine.
		/// </summary>
		unsafe public string UserDictionary {
			get { 
				return m_dictionary ; 
			}
			set { 
				// Reference comparison, so an equal but distinct string is still pushed to the
				// engine. Like the other setters it is not pushed while closed.
				if ( m_isopen && (object) value != (object) m_dictionary ) 
				{
					sbyte* newValue = _rtk.ToInternalCString ( value ) ;
					_rtk.SetUserDictionary ( m_owner, m_session, newValue ) ; 
					_rtk.FreeSbytes ( newValue ) ; 
				}
				// The value is cached even when nothing was pushed, so the getter reflects the
				// last assignment whether or not the session was open.
				m_dictionary = value ; 
			}
		}
		public void Dispose()
		{
			GC.SuppressFinalize(this) ;
			ReleaseResources();
		}
	}
}
