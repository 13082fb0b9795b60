/*
 * The exception that FileArchiveEngine.Allocate wraps every failure in, derived from
 * FileArchiveException so a caller can catch all archive failures through that base type.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Valvovio.IO
{
	[Serializable]
	public class FileArchiveAllocateException : FileArchiveException
	{
		public FileArchiveAllocateException()
		{
		}
		
		public FileArchiveAllocateException(String message) : base(message)
		{
		}
		
		public FileArchiveAllocateException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// The serialization constructor demands serialization-formatter permission from its
		/// callers.
		/// </summary>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter=true)]
		protected FileArchiveAllocateException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
