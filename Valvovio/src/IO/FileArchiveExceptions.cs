/*
 * The exceptions that Commit and Cancel on the archive engine wrap failures in, each keeping the
 * underlying exception's message and the exception itself as the inner exception.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Valvovio.IO
{
	/// <summary>
	/// Raised when deleting a source file or closing its archive stream fails during Commit.
	/// </summary>
	[Serializable]
	public class FileArchiveCommitException : FileArchiveException
	{
		public FileArchiveCommitException()
		{
		}
		
		public FileArchiveCommitException(string message) : base(message)
		{
		}
		
		public FileArchiveCommitException(string message, Exception innerException) : base(message, innerException)
		{
		}
		
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter=true)]
		protected FileArchiveCommitException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
	
	/// <summary>
	/// Raised only when Cancel runs without ignoreErrors, for example when the source path is not
	/// allocated or the archive file cannot be deleted.
	/// </summary>
	[Serializable]
	public class FileArchiveCancelException : FileArchiveException
	{
		public FileArchiveCancelException()
		{
		}
		
		public FileArchiveCancelException(string message) : base(message)
		{
		}
		
		public FileArchiveCancelException(string message, Exception innerException) : base(message, innerException)
		{
		}
		
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter=true)]
		protected FileArchiveCancelException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
