/*
 * Holds four document metadata strings: title, subject, author and keywords. The parameterless
 * constructor sets all four to empty strings. Each property setter throws ArgumentNullException
 * for null and ArgumentOutOfRangeException for more than 254 characters, and both exceptions name
 * the parameter "value".
 */
using System;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	public class RtkDocInfo
	{
		private string m_title;				// document's title
		private string m_subject;			// document's subject
		private string m_author;			// author
		private string m_keywords;			// keywords
		
		public RtkDocInfo()
		{
			m_title = "";
			m_subject = "";
			m_author = "";
			m_keywords = "";
		}
		/// <summary>
		/// Fields are assigned before the null checks, which run in parameter order, so the
		/// exception names the first null argument. No length limit applies here, so a
		/// 300-character title is accepted by this constructor but rejected by the Title setter.
		/// </summary>
		public RtkDocInfo ( string title, string subject, string author, string keywords )
		{
			m_title = title;
			m_subject = subject;
			m_author = author;
			m_keywords = keywords;
			if ( title == null )
				throw new ArgumentNullException ( "title" ) ;
			if ( subject == null )
				throw new ArgumentNullException ( "subject" ) ;
			if ( author == null )
				throw new ArgumentNullException ( "author" ) ;
			if ( keywords == null )
				throw new ArgumentNullException ( "keywords" ) ;
			
		}

		public string Title {
			get { return m_title; }
			set { 
				string paramName = "value";
				if ( value == null )
					throw new ArgumentNullException ( paramName ) ;
				// 254 characters pass and 255 throw.
				if ( value.Length > 254 )
					throw new ArgumentOutOfRangeException ( paramName, 
						"string length cannot exceed 254" ) ;
				m_title = value; 
			}
		}
		
		public string Subject {
			get { return m_subject; }
			set { 
				string paramName = "value";
				if ( value == null )
					throw new ArgumentNullException ( paramName ) ;
				if ( value.Length > 254 )
					throw new ArgumentOutOfRangeException ( paramName, 
						"string length cannot exceed 254" ) ;
				m_subject = value; 
			}
		}
		
		public string Author {
			get { return m_author; }
			set { 
				string paramName = "value";
				if ( value == null )
					throw new ArgumentNullException ( paramName ) ;
				if ( value.Length > 254 )
					throw new ArgumentOutOfRangeException ( paramName, 
						"string length cannot exceed 254" ) ;
				m_author = value; 
			}
		}
		
		public string Keywords {
			get { return m_keywords; }
			set { 
				string paramName = "value";
				if ( value == null )
					throw new ArgumentNullException ( paramName ) ;
				if ( value.Length > 254 )
					throw new ArgumentOutOfRangeException ( paramName, 
						"string length cannot exceed 254" ) ;
				m_keywords = value; 
			}
		}
		
		/// <summary>
		/// Applies the same null and length checks as the setters, but reports the parameter name
		/// it is given.
		/// </summary>
		private void checkStringParameter ( string s, string paramName )
		{
			if ( s == null )
				throw new ArgumentNullException ( paramName ) ;
			if ( s.Length > 254 )
				throw new ArgumentOutOfRangeException ( paramName, 
					"string length cannot exceed 254" ) ;
		}
	}
}
