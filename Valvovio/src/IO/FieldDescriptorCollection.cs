/*
 * Obsolete read-only list of FieldDescriptor items, plus a flag telling whether there is a header
 * row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Valvovio.IO {

    [Obsolete("Use classes from Valvovio.Data.Csv instead.")]
    public sealed class FieldDescriptorCollection : ReadOnlyCollection<FieldDescriptor> {

        private Boolean _headerRow;

        public FieldDescriptorCollection(Boolean headerRow, IList<FieldDescriptor> fields)
            : base(fields) {
            _headerRow = headerRow;
        }

        public Boolean HeaderRow {
            get {
                return _headerRow;
            }
        }

    }

}
