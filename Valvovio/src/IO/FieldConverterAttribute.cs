/*
 * Obsolete property attribute naming how a field's value is converted, in one of two exclusive
 * ways: by a TypeConverter type, or by a ConverterKind with a format string. Whichever constructor
 * is used, the other form's members keep their defaults. TypeConverter is therefore null in the
 * kind form, and Format is null in the type form.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Valvovio.IO {

    [Obsolete("Use classes from Valvovio.Data.Csv instead.")]
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class FieldConverterAttribute : Attribute {

        private Type _typeConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ConverterKind _kind;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _format;

        public FieldConverterAttribute(Type typeConverter) {

            if (typeConverter == null) {
                throw new ArgumentNullException("typeConverter");
            }
            // IsAssignableFrom accepts TypeConverter itself or any class derived from it; any
            // other type throws ArgumentException.
            if (!typeof(TypeConverter).IsAssignableFrom(typeConverter)) {
                throw new ArgumentException("converterType must be derived from TypeConverter", "typeConverter");
            }
            _typeConverter = typeConverter;

        }

        public FieldConverterAttribute(ConverterKind kind, String format) {

            // An empty format is refused along with null.
            if (String.IsNullOrEmpty(format)) {
                throw new ArgumentNullException("format");
            }
            _kind = kind;
            _format = format;

        }

        public Type TypeConverter {
            get {
                return _typeConverter;
            }
        }

        public ConverterKind Kind {
            [DebuggerStepThrough]
            get {
                return _kind;
            }
        }

        public String Format {
            [DebuggerStepThrough]
            get {
                return _format;
            }
        }

    }

}
