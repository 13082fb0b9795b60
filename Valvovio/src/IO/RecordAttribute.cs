using System;
using System.Diagnostics;

namespace Valvovio.IO {

    /// <summary>
    /// Marks a class as a record of a delimited file; Delimiter separates its fields.
    /// </summary>
    [Obsolete("Use classes from Valvovio.Data.Csv instead.")]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class RecordAttribute : Attribute {

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _delimiter;

        public RecordAttribute(String delimiter) {

            if (String.IsNullOrEmpty(delimiter)) {
                throw new ArgumentNullException("delimiter");
            }
            _delimiter = delimiter;

        }

        public String Delimiter {
            [DebuggerStepThrough]
            get {
                return _delimiter;
            }
        }

    }

}
