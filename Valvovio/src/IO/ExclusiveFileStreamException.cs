/*
 * An exception that passes a message, an inner exception or serialized state straight to the base
 * Exception and adds no state of its own.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Valvovio.IO
{
	[Serializable]
	public class ExclusiveFileStreamException : Exception
	{
		public ExclusiveFileStreamException()
		{
		}
		
		public ExclusiveFileStreamException(string message) : base(message)
		{
		}
		
		public ExclusiveFileStreamException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Used when an instance is deserialized; base Exception restores the message and inner
		/// exception.
		/// </summary>
		protected ExclusiveFileStreamException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
