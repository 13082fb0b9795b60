/*
 * Obsolete holder pairing a field's data object with a Type, both of which must be non-null. The
 * constructor does not check that the data is an instance of that type.
 */
using System;

namespace Valvovio.IO {

    [Obsolete("Use classes from Valvovio.Data.Csv instead.")]
    public sealed class FieldDescriptor {

        private Object _data;
        private Type _type;

        public FieldDescriptor(Object data, Type type) {

            if (data == null) {
                throw new ArgumentNullException("data");
            }
            if (type == null) {
                throw new ArgumentNullException("type");
            }
            _data = data;
            _type = type;

        }

        public Object Data {
            get {
                return _data;
            }
        }

        public Type DataType {
            get {
                return _type;
            }
        }

        /// <summary>
        /// Marked obsolete as an error, so any code that reads Type fails to compile; DataType
        /// returns the same field.
        /// </summary>
        [Obsolete("Use DataType instead.", true)]
        public Type Type {
            get {
                return _type;
            }
        }

    }

}
