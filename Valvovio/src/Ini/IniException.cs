using System;
using System.Globalization;

namespace Valvovio.Ini
{
    /// <summary>An error in reading an ini file, with the row on which it occurred.</summary>
    [Serializable]
    public class IniException : Exception
    {
        private readonly int _row;

        /// <summary>Initializes a new instance of the <see cref="IniException"/> class.</summary>
        /// <param name="row">The number of the last row read.</param>
        /// <param name="innerException">The error that occurred on the row.</param>
        public IniException(int row, Exception innerException)
            : base(string.Format(CultureInfo.InvariantCulture, "Error in row {0}: {1}", row, innerException == null ? null : innerException.Message), innerException)
        {
            _row = row;
        }

        /// <summary>Gets the number of the row on which the error occurred.</summary>
        public int Row { get { return _row; } }
    }
}
