using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Valvovio.ExtensionMethods
{
	/// <summary>
	/// Provides extension methods for <see cref="System.Type"/>.
	/// </summary>
	public static class TypeExtensions
	{
		/// <summary>
		/// Gets <see cref="System.Attribute"/>'s of type T for provided <see cref="System.Type"/>.
		/// </summary>
		/// <typeparam name="T">Attribute type.</typeparam>
		/// <param name="value">Instance of this type.</param>
		/// <returns>Array of <typeparamref name="T"/>.</returns>
		public static T[] GetAttribute<T>(this Type value) where T : Attribute
		{
			if (value == null) throw new ArgumentNullException("value");
			// Inherited attributes are included; the cast holds because GetCustomAttributes with a
			// type returns an array of that type.
			return (T[])value.GetCustomAttributes(typeof(T), true);
		}

		/// <summary>
		/// Deserializes provided <see cref="System.IO.Stream"/> using <see cref="System.Xml.Serialization.XmlSerializer"/>.
		/// </summary>
		/// <typeparam name="T">Type of object.</typeparam>
		/// <param name="type">Instance of this type.</param>
		/// <param name="stream">Source stream.</param>
		/// <returns>Deserialized <typeparamref name="T"/>.</returns>
		public static T XmlDeserialize<T>(this Type type, Stream stream)
		{
			// Each call builds a new XmlSerializer for T.
			if (stream == null) throw new ArgumentNullException("stream");

			// The type parameter T decides what is read; the Type receiver is never used and may
			// be null.
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
			return (T)xmlSerializer.Deserialize(stream);
		}

		/// <summary>
		/// Deserializes provided <see cref="System.Xml.XmlReader"/> using <see cref="System.Xml.Serialization.XmlSerializer"/>.
		/// </summary>
		/// <typeparam name="T">Type of object.</typeparam>
		/// <param name="type">Instance of this type.</param>
		/// <param name="reader">Source stream.</param>
		/// <returns>Deserialized <typeparamref name="T"/>.</returns>
		public static T XmlDeserialize<T>(this Type type, XmlReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");

			XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
			return (T)xmlSerializer.Deserialize(reader);
		}
	}
}
