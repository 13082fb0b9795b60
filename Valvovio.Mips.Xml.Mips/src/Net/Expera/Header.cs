using System;
using System.Runtime.Serialization;

namespace Valvovio.Net.Expera
{
    /// <summary>
    /// The header of an Expera letter: who it is for, who sends it and the application that takes it.
    /// </summary>
    public class Header
    {
        public string Receiver { get; set; }
        public string Sender { get; set; }
        public string Application { get; set; }
    }

    /// <summary>
    /// The Expera server refused a letter or gave an answer that cannot be read.
    /// </summary>
    [Serializable]
    public class ResponseException : Exception
    {
        public ResponseException(string message) : base(message)
        {
        }

        public ResponseException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ResponseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
