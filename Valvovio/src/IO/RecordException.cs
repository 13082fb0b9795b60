/*
 * An exception marked obsolete that passes a message, an inner exception or serialized state to
 * Exception and adds no state.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Valvovio.IO
{
	[Serializable]
	[Obsolete("Use classes from Valvovio.Data.Csv instead.")]
	public class RecordException : Exception
	{
		public RecordException()
		{
		}
		
		public RecordException(string message) : base(message)
		{
		}
		
		public RecordException(string message, Exception innerException) : base(message, innerException)
		{
		}
		
		/// <summary>
		/// Used when an instance is deserialized.
		/// </summary>
		protected RecordException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
