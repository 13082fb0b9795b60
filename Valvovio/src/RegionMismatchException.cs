using System;
using System.Runtime.Serialization;

namespace Valvovio
{
	/// <summary>
	/// Thrown when two <see cref="Money"/> values of different regions meet, or a region has no culture.
	/// </summary>
	[Serializable]
	public class RegionMismatchException : Exception
	{
		public RegionMismatchException()
		{
		}

		public RegionMismatchException(string message) : base(message)
		{
		}

		public RegionMismatchException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected RegionMismatchException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
