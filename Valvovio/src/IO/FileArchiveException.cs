/*
 * The base type of the archive engine's exceptions; the allocate, commit and cancel exceptions
 * derive from it, so one catch of this type covers them all.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Valvovio.IO
{
	[Serializable]
	public class FileArchiveException : Exception
	{
		public FileArchiveException()
		{
		}
		
		public FileArchiveException(string message) : base(message)
		{
		}
		
		public FileArchiveException(string message, Exception innerException) : base(message, innerException)
		{
		}
		
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter=true)]
		protected FileArchiveException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
