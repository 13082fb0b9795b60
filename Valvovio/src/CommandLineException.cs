using System;
using System.Runtime.Serialization;

namespace Valvovio
{
	/// <summary>
	/// Thrown on a bad command line; <see cref="Console.WriteException"/> shows its message or the usage text.
	/// </summary>
	[Serializable]
	public class CommandLineException : Exception
	{
		public CommandLineException()
		{
		}

		public CommandLineException(string message) : base(message)
		{
		}

		public CommandLineException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected CommandLineException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
