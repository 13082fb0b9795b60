/*
 * Writes T objects as lines of delimited text. The delimiter comes from T's single
 * RecordAttribute; each line holds the properties marked with FieldAttribute, ordered by their
 * Position, and a FieldConverterAttribute of kind Date formats a date value with its format
 * string. The writer opened in the constructor is owned here and released by Dispose.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Globalization;

#pragma warning disable 618

namespace Valvovio.IO 
{
	[Obsolete("Use classes from Valvovio.Data.Csv instead.")]
	public class StructuredFileWriter<T> : IDisposable
	{
		bool _disposed;
		string _delimiter;
		TextWriter _writer;
		
		public StructuredFileWriter(string fileName, bool append) : this(fileName, append, Encoding.Default) 
		{
		}
		
		public StructuredFileWriter(string fileName, bool append, Encoding encoding)
		{
			if (String.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException("fileName");
			}
			if (encoding == null)
			{
				throw new ArgumentNullException("encoding");
			}
			
			CheckForRecordAttribute();
			
			// With append set, lines are added after any existing content; otherwise the file is
			// overwritten.
			_writer = new StreamWriter(fileName, append, encoding);
		}
		
		private void CheckForRecordAttribute()
		{
			object[] attributes = typeof(T).GetCustomAttributes(typeof(RecordAttribute), true);
			// T must carry exactly one RecordAttribute; none or several throws.
			if (attributes.Length == 1)
			{
				_delimiter = ((RecordAttribute)attributes[0]).Delimiter;
			}
			else
			{
				throw new InvalidOperationException();
			}
		}
		
		public void Write(IList<T> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}
			foreach (T item in items)
			{
				Write(item);
			}
		}
		
		public void Write(T item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			
			// The sorted dictionary puts the fields in Position order, and two properties with the
			// same Position make Add throw.
			SortedDictionary<int, PropertyInfo> props = new SortedDictionary<int, PropertyInfo>();
			// The reflection lookup is repeated on every call to Write.
			PropertyInfo[] itemProperties = typeof(T).GetProperties(BindingFlags.Public|BindingFlags.Instance|BindingFlags.GetProperty|BindingFlags.SetProperty);
			foreach (PropertyInfo prop in itemProperties)
			{
				FieldAttribute[] attrs = (FieldAttribute[])prop.GetCustomAttributes(typeof(FieldAttribute), true);
				// Properties without a FieldAttribute are not written.
				if (attrs.Length == 1)
				{
					props.Add(attrs[0].Position, prop);
				}
			}
			bool firstField = true;
			foreach (PropertyInfo prop in props.Values)
			{
				object value = prop.GetValue(item, null);
				FieldConverterAttribute[] attrs = (FieldConverterAttribute[])prop.GetCustomAttributes(typeof(FieldConverterAttribute), true);
				// The delimiter goes before every field but the first: with ";" and fields at
				// positions 1, 2 and 3 holding a, b and c, the line is "a;b;c".
				if (!firstField)
				{
					_writer.Write(_delimiter);
				}
				firstField = false;
				if (attrs.Length == 1)
				{
					ConverterKind kind = attrs[0].Kind;
					if (kind == ConverterKind.Date)
					{
						// Invariant date format info keeps the output independent of the machine's
						// culture settings.
						value = ((DateTime)value).ToString(attrs[0].Format, DateTimeFormatInfo.InvariantInfo);
					}
				}
				// A null field is written as an empty one.
				_writer.Write(Convert.ToString(value));
			}
			// Each record ends with the writer's newline.
			_writer.WriteLine();
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// Disposing the writer flushes buffered text and closes the file.
					_writer.Dispose();
				}
				_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
