/*
 * Reads a text reader line by line and turns each line into a new T. The delimiter comes from T's
 * RecordAttribute, and the properties marked with FieldAttribute, sorted by Position, take the
 * split fields in order. Each field is converted by a date format, by a named TypeConverter or by
 * the property type's default converter. The enumerator cannot be reset and does not dispose the
 * reader.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Globalization;

#pragma warning disable 618

namespace Valvovio.IO 
{
	/// <summary>
	/// Reads each delimited line that <see cref="StructuredFileWriter&lt;T>"/> writes back into a T:
	/// fields in ascending FieldAttribute.Position order, dates by their FieldConverterAttribute format.
	/// </summary>
	[Obsolete("Use classes from Valvovio.Data.Csv instead.")]
	public class StructuredFileEnumerator<T> : IEnumerator<T> where T : new()
	{
		TextReader _reader;
		string _delimiter;
		List<PropertyInfo> _properties;
		T _current;
		
		public StructuredFileEnumerator(TextReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			_reader = reader;
			// When T has no RecordAttribute, the empty attribute array makes this index throw
			// IndexOutOfRangeException.
			_delimiter = ((RecordAttribute)typeof(T).GetCustomAttributes(typeof(RecordAttribute), true)[0]).Delimiter;
			
			SortedDictionary<int, PropertyInfo> props = new SortedDictionary<int, PropertyInfo>();
			foreach (PropertyInfo prop in typeof(T).GetProperties(BindingFlags.Public|BindingFlags.Instance))
			{
				FieldAttribute[] attrs = (FieldAttribute[])prop.GetCustomAttributes(typeof(FieldAttribute), true);
				if (attrs.Length == 1)
				{
					// Two properties with the same Position make Add throw ArgumentException. Gaps
					// are allowed: positions 1, 5 and 9 take fields 0, 1 and 2.
					props.Add(attrs[0].Position, prop);
				}
			}
			_properties = new List<PropertyInfo>(props.Values);
		}
		
		public T Current
		{
			// Holds default(T) before the first successful MoveNext and keeps the last item after
			// the end is reached.
			get { return _current; }
		}
		
		object IEnumerator.Current
		{
			get { return _current; }
		}
		
		public bool MoveNext()
		{
			string line = _reader.ReadLine();
			if (line == null)
			{
				return false;
			}
			// StringSplitOptions.None keeps empty fields, so "a;;c" is three fields and a trailing
			// delimiter adds an empty last one.
			string[] fields = line.Split(new string[] { _delimiter }, StringSplitOptions.None);
			if (fields.Length != _properties.Count)
			{
				throw new RecordException(String.Format(CultureInfo.InvariantCulture, "Expected {0} fields but found {1}.", _properties.Count, fields.Length));
			}
			T item = new T();
			for (int i = 0; i < fields.Length; i++)
			{
				_properties[i].SetValue(item, ConvertField(_properties[i], fields[i]), null);
			}
			_current = item;
			return true;
		}
		
		private static object ConvertField(PropertyInfo prop, string value)
		{
			FieldConverterAttribute[] attrs = (FieldConverterAttribute[])prop.GetCustomAttributes(typeof(FieldConverterAttribute), true);
			// Date is checked before TypeConverter on the same attribute. ParseExact throws
			// FormatException when the text does not match Format exactly.
			if (attrs.Length == 1 && attrs[0].Kind == ConverterKind.Date)
			{
				return DateTime.ParseExact(value, attrs[0].Format, DateTimeFormatInfo.InvariantInfo);
			}
			if (attrs.Length == 1 && attrs[0].TypeConverter != null)
			{
				return ((TypeConverter)Activator.CreateInstance(attrs[0].TypeConverter)).ConvertFromString(value);
			}
			return TypeDescriptor.GetConverter(prop.PropertyType).ConvertFromString(value);
		}
		
		public void Reset()
		{
			throw new NotSupportedException();
		}
		
		public void Dispose()
		{
		}
	}
}
