using System;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Starts and releases the ExperVision Routine System.
	/// </summary>
	public partial class ExperVisionSystem
	{
		/// <summary>
		/// Starts the engine with its program folder and the folder it saves to; either may be null.
		/// </summary>
		unsafe public RtkError RtkInit ( string workPath, string savePath )
		{
			if ( m_system == null )
				return RtkError.InitializationError ;
			setWorkPath ( workPath ) ;
			setSavePath ( savePath ) ;
			int err = _rtk.InitSystem ( m_system, m_programPath, m_path ) ;
			if ( err == 0 )
				m_initialized = true ;
			return (RtkError) err ;
		}

		public bool Initialized {
			get { return m_initialized ; }
		}

		~ExperVisionSystem ()
		{
			ReleaseResources () ;
		}

		unsafe private void ReleaseResources ()
		{
			if ( m_initialized )
				RtkTerm () ;
			_rtk.FreeSbytes ( m_path ) ;
			_rtk.FreeSbytes ( m_programPath ) ;
			_rtk.FreeSbytes ( (sbyte*) m_system ) ;
			m_path = null ;
			m_programPath = null ;
			m_system = null ;
		}
	}
}
