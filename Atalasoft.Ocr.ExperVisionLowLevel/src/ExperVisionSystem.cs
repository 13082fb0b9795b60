/*
 * Owns one native engine system handle. The static constructor checks the native library version
 * before first use, the instance constructor allocates and initializes the handle, and RtkTerm
 * shuts it down. The two path setters each keep one unmanaged string copy and free the old copy
 * before storing a new one.
 */
using System;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Wraps the ExperVision Routine System interface.
	/// </summary>
	public partial class ExperVisionSystem
	{
		unsafe private sbyte* m_path ;
		unsafe private sbyte* m_programPath ;
		private bool m_initialized ;
		unsafe private NativeHandle* m_system ;

		unsafe private void setSavePath ( string path )
		{
			// Get rid of current path, if any
			sbyte* current = m_path ;
			if ( current != null )
				_rtk.FreeSbytes ( current ) ;
			// Install the new path
			m_path = _rtk.ToInternalCString ( path ) ;
		}
		
		unsafe private void setWorkPath ( string path )
		{
			// Get rid of current path, if any
			sbyte* current = m_programPath ;
			if ( current != null )
				_rtk.FreeSbytes ( current ) ;
			// Install the new path
			m_programPath = _rtk.ToInternalCString ( path ) ;
		}
		// ctor, dtor
		unsafe static ExperVisionSystem ()
		{
			RtkDllLoader.CheckDllVersion () ;
		}
		
		unsafe public ExperVisionSystem () 
		{
			m_programPath = null ;
			m_path = null ;
			bool success = false ;
			// A four-byte buffer is passed to Initialize. If Initialize throws, success stays
			// false and the finally block frees the buffer; after a normal return it is kept. A
			// null allocation leaves m_system null without raising an error.
			NativeHandle* handle = (NativeHandle*) _rtk.Allocate ( 4 ) ;
			try {
				if ( handle != null ) {
					NativeHandle* system = _rtk.Initialize ( handle, true ) ;
					success = true ;
					m_system = system ;
				} else {
					m_system = null ;
					success = true ;
				}
			} finally {
				if ( ! success )
					_rtk.FreeSbytes ( (sbyte*) handle ) ;
			}
		}
		
		
		unsafe public RtkError RtkTerm()
		{
			int err;			
			// TerminationError is returned without a native call unless the object is marked
			// initialized and holds a non-null handle. m_initialized is cleared only when
			// Terminate reports 0.
			if ( m_initialized == true && m_system == null )
				return RtkError.TerminationError;
			else if ( m_initialized != true )
				return RtkError.TerminationError;
			else
				err = _rtk.Terminate ( m_system ) ;
			if ( err == 0 )
			{
				m_initialized = false;
			}
			return (RtkError) err ;
		}
		
		public void Dispose()
		{
			GC.SuppressFinalize(this) ;
			ReleaseResources();
		}
	}
}
