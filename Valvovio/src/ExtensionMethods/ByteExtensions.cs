using System;
using System.Globalization;
using System.Xml;

namespace Valvovio.ExtensionMethods
{
	/// <summary>
	/// Provides extension methods for <see cref="System.Byte"/> type.
	/// </summary>
	public static class ByteExtensions
	{
		/// <summary>
		/// Converts byte to HEX-number. Number is returned in string.
		/// </summary>
		/// <param name="value">Byte to convert to HEX.</param>
		public static string ToHex(this byte value)
		{
			// X2 always gives two uppercase digits, so a byte of 10 gives "0A" and a byte of 255
			// gives "FF".
			return string.Format(CultureInfo.InvariantCulture, "{0:X2}", value);
		}

		/// <summary>
		/// Converts byte[] to base64 type of string.
		/// </summary>
		/// <param name="value">byte[] that should be converted to a string.</param>
		/// <returns>String made of byte[].</returns>
		/// <exception cref="System.ArgumentNullException">Value was null.</exception>
		public static string ToBase64(this byte[] value)
		{
			if (value == null) throw new ArgumentNullException("value");
			return Convert.ToBase64String(value);
		}

		/// <summary>
		/// Writes bytes as a base64 encoded Xml element.
		/// </summary>
		/// <param name="value">Original bytes.</param>
		/// <param name="writer"><see cref="System.Xml.XmlWriter"/> to write bytes to.</param>
		/// <param name="elementName">Xml element name used in exported file.</param>
		public static void Copy(this byte[] value, XmlWriter writer, string elementName)
		{
			if (value == null) throw new ArgumentNullException("value");
			if (writer == null) throw new ArgumentNullException("writer");
			// An empty name is reported as ArgumentNullException too, because an element needs a
			// non-empty name.
			if (String.IsNullOrEmpty(elementName)) throw new ArgumentNullException("elementName");

			writer.WriteStartElement(elementName);
			// This attribute marks the element content as base64 binary for readers using that
			// datatypes namespace; it is written before the content, as attributes must come right
			// after the start element.
			writer.WriteAttributeString("dt", "dt", "urn:schemas-microsoft-com:datatypes", "bin.base64");
			writer.WriteBase64(value, 0, value.Length);
			writer.WriteEndElement();
		}
	}
}
