/*
 * Exposes a text file as a sequence of T records once T has been checked to carry exactly one
 * RecordAttribute. StructuredFileEnumerator parses the records from the reader that this class
 * opens and owns. Only one enumerator is ever created, on first request, and every later request
 * gets that same object, so one instance walks the file a single time.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;

#pragma warning disable 618

namespace Valvovio.IO 
{
	[Obsolete("Use classes from Valvovio.Data.Csv instead.")]
	public class StructuredFileReader<T> : IDisposable, IEnumerable<T> where T : new()
	{
		private bool _disposed;
		
		TextReader _reader;
		
		IEnumerator<T> _enumerator;
		
		public StructuredFileReader(string fileName) : this(fileName, Encoding.Default) 
		{
		}
		
		public StructuredFileReader(string fileName, Encoding encoding)
		{
			if (String.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException("fileName");
			}
			if (encoding == null)
			{
				throw new ArgumentNullException("encoding");
			}
			
			// Runs before the file is opened, so a T with no RecordAttribute throws without
			// leaving a reader open.
			CheckForRecordAttribute();
			
			// The true argument lets a byte order mark in the file override the given encoding.
			_reader = new StreamReader(fileName, encoding, true);
		}
		
		private void CheckForRecordAttribute()
		{
			object[] attributes = typeof(T).GetCustomAttributes(typeof(RecordAttribute), true);
			if (attributes.Length != 1)
			{
				throw new InvalidOperationException();
			}
		}
		
		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{	
			// Every caller gets the same enumerator and so shares its position in the file.
			if (_enumerator == null)
			{
				_enumerator = new StructuredFileEnumerator<T>(_reader);
			}
				
			return _enumerator;
		}
				
		IEnumerator IEnumerable.GetEnumerator()
		{
			if (_enumerator == null)
			{
				_enumerator = new StructuredFileEnumerator<T>(_reader);
			}
			
			return _enumerator;
		}
		
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// The enumerator is disposed before the reader it reads from.
					if (_enumerator != null)
					{
						_enumerator.Dispose();
					}
					if (_reader != null)
					{
						_reader.Dispose();
					}
				}
			}
			_disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
