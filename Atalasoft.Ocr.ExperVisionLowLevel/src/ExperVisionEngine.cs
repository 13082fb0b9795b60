/*
 * Recognizes an image by saving it as a temporary PNG, adding it to the client session as a page,
 * recognizing that page and deleting it again, then copying the engine's regions and lines into an
 * OcrPage. Initialize must run before Recognize: it starts the system, opens the client and sets
 * the client's language from the culture. Check turns any engine error code into an
 * InvalidOperationException. ShutDown closes the session and terminates the system, and Dispose
 * disposes both objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using Atalasoft.Imaging;
using Atalasoft.Ocr.ExperVisionLowLevel;

namespace Atalasoft.Ocr.ExperVision
{
	/// <summary>
	/// Recognizes the text of an image with the ExperVision engine, through one system and one
	/// open client session.
	/// </summary>
	public class ExperVisionEngine : IDisposable
	{
		ExperVisionSystem m_system ;
		RtkClient m_client ;
		CultureInfo m_culture = new CultureInfo ( "en" ) ;
		/// <summary>
		/// With ToBilevel on by default, Recognize thresholds the image before it is saved unless a
		/// caller turns it off.
		/// </summary>
		OcrPreprocessingOptions m_options = new OcrPreprocessingOptions { ToBilevel = true } ;

		/// <summary>
		/// Starts the engine and opens its session.
		/// </summary>
		public void Initialize ()
		{
			// Once a client exists, another call returns at once, so the system is started only
			// once.
			if ( m_client != null )
				return ;
			m_system = new ExperVisionSystem () ;
			Check ( m_system.RtkInit ( null, Path.GetTempPath () ) ) ;
			m_client = new RtkClient () ;
			Check ( m_client.Open () ) ;
			m_client.Language = ToLanguage ( m_culture ) ;
		}

		/// <summary>
		/// The language of the text; Finnish is known, any other reads as English.
		/// </summary>
		public CultureInfo RecognitionCulture {
			get { return m_culture ; }
			set {
				if ( value == null )
					throw new ArgumentNullException ( "value" ) ;
				m_culture = value ;
				// Before Initialize there is no client, and Initialize applies the stored culture
				// later.
				if ( m_client != null )
					m_client.Language = ToLanguage ( value ) ;
			}
		}

		public OcrPreprocessingOptions PreprocessingOptions {
			get { return m_options ; }
		}

		/// <summary>
		/// Recognizes the image into a page of text regions and their lines.
		/// </summary>
		public OcrPage Recognize ( AtalaImage image )
		{
			if ( image == null )
				throw new ArgumentNullException ( "image" ) ;
			if ( m_client == null || ! m_client.IsOpen )
				throw new InvalidOperationException ( "The engine is not initialized." ) ;
			string file = Path.Combine ( Path.GetTempPath (), "ocr-" + Guid.NewGuid ().ToString ( "N" ) + ".png" ) ;
			// The thresholded image is a new image, so the finally block disposes it but leaves
			// the caller's image alone.
			AtalaImage source = m_options.ToBilevel ? new Atalasoft.Imaging.ImageProcessing.Document.AdaptiveThresholdCommand ( 40 ).Apply ( image ).Image : image ;
			try
			{
				using ( Bitmap bitmap = source.ToBitmap () )
					bitmap.Save ( file, ImageFormat.Png ) ;
				Check ( m_client.AddPage ( file ) ) ;
				// AddPage appends the page, so it is the last one: in an empty session its index
				// is 0.
				int page = m_client.PageCount - 1 ;
				ArrayList rtkRegions ;
				RtkError err = m_client.Recognize ( page, out rtkRegions ) ;
				// The page is deleted before Check throws, so a failed recognition does not leave
				// the page in the session.
				m_client.DeletePage ( page ) ;
				Check ( err ) ;
				var regions = new List<OcrRegion> () ;
				foreach ( RtkTextRegion region in rtkRegions )
				{
					var lines = new List<OcrLine> () ;
					foreach ( RtkLine line in region.Lines )
						lines.Add ( new OcrLine ( line.Text ) ) ;
					regions.Add ( new OcrTextRegion ( lines ) ) ;
				}
				return new OcrPage ( regions ) ;
			}
			finally
			{
				if ( source != image )
					source.Dispose () ;
				// The temporary file is deleted whether recognition succeeded or threw.
				File.Delete ( file ) ;
			}
		}

		/// <summary>
		/// Closes the session and stops the engine.
		/// </summary>
		public void ShutDown ()
		{
			if ( m_client != null )
				m_client.Close () ;
			if ( m_system != null && m_system.Initialized )
				Check ( m_system.RtkTerm () ) ;
		}

		public void Dispose ()
		{
			if ( m_client != null )
				m_client.Dispose () ;
			if ( m_system != null )
				m_system.Dispose () ;
			m_client = null ;
			m_system = null ;
			GC.SuppressFinalize ( this ) ;
		}

		static RtkLanguage ToLanguage ( CultureInfo culture )
		{
			// Only "fi" maps to Finnish, so a culture such as "sv" is recognized as English.
			switch ( culture.TwoLetterISOLanguageName )
			{
				case "fi" : return RtkLanguage.Finnish ;
				default : return RtkLanguage.English ;
			}
		}

		static void Check ( RtkError err )
		{
			if ( err != RtkError.NoError )
				throw new InvalidOperationException ( "ExperVision engine error: " + err ) ;
		}
	}
}
