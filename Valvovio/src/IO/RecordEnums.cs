using System;

namespace Valvovio.IO {

    /// <summary>
    /// Alignment of a fixed-width field.
    /// </summary>
    [Obsolete("Use classes from Valvovio.Data.Csv instead.")]
    public enum RecordAlign {
        None
    }

    /// <summary>
    /// How a field's value is converted; None leaves it to ToString.
    /// </summary>
    [Obsolete("Use classes from Valvovio.Data.Csv instead.")]
    public enum ConverterKind {
        None,
        Date
    }

    /// <summary>
    /// How a <see cref="ConditionalRecordAttribute"/> compares its value with a line.
    /// </summary>
    [Obsolete("Use classes from Valvovio.Data.Csv instead.")]
    public enum RecordCondition {
        None
    }

}
