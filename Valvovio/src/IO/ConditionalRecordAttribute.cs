/*
 * Obsolete class attribute pairing a RecordCondition with a string value; a class may carry
 * several of them, and subclasses inherit them.
 */
using System;
using System.Diagnostics;

namespace Valvovio.IO {

    [Obsolete("Use classes from Valvovio.Data.Csv instead.")]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ConditionalRecordAttribute : Attribute {

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RecordCondition _condition;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _value;

        public ConditionalRecordAttribute(RecordCondition condition, String value) {

            // An empty value is refused as well as null, and both throw ArgumentNullException.
            if (String.IsNullOrEmpty(value)) {
                throw new ArgumentNullException("value");
            }
            _condition = condition;
            _value = value;

        }

        public RecordCondition Condition {
            [DebuggerStepThrough]
            get {
                return _condition;
            }
        }

        public String Value {
            [DebuggerStepThrough]
            get {
                return _value;
            }
        }

    }

}
