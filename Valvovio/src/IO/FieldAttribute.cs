/*
 * Obsolete property attribute describing one field of a record: a position starting at 1, a length
 * and a RecordAlign value. The shorter constructors chain to the full one, so all checks run in
 * one place; FieldAttribute(3) becomes position 3, length 0 and RecordAlign.None. The values are
 * set only in the constructor and are read through getters.
 */
using System;
using System.Diagnostics;

namespace Valvovio.IO {

    [Obsolete("Use classes from Valvovio.Data.Csv instead.")]
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class FieldAttribute : Attribute {

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 _position;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 _length;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RecordAlign _align;

        public FieldAttribute(Int32 position)
            : this(position, 0) {
        }

        public FieldAttribute(Int32 position, Int32 length)
            : this(position, length, RecordAlign.None) {
        }

        public FieldAttribute(Int32 position, Int32 length, RecordAlign align) {

            // A position of 0 or below throws ArgumentOutOfRangeException, so 1 is the lowest
            // accepted value.
            if (position < 1) {
                throw new ArgumentOutOfRangeException("position", "");
            }
            // A length of 0 is accepted, and it is what the shorter constructors supply; only
            // negative lengths throw.
            if (length < 0) {
                throw new ArgumentOutOfRangeException("length", "");
            }
            _position = position;
            _length = length;
            _align = align;

        }

        public Int32 Position {
            [DebuggerStepThrough]
            get {
                return _position;
            }
        }

        public Int32 Length {
            [DebuggerStepThrough]
            get {
                return _length;
            }
        }

        public RecordAlign Align {
            [DebuggerStepThrough]
            get {
                return _align;
            }
        }

    }

}
