using System;
using System.Runtime.Serialization;

namespace Valvovio.Imaging.Translators
{
	/// <summary>
	/// A document could not be read or translated; the inner exception tells why.
	/// </summary>
	[Serializable]
	public class TranslatorException : Exception
	{
		public TranslatorException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected TranslatorException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
