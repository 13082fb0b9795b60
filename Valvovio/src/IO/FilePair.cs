/*
 * Holds a primary and a secondary file name, both set only in the constructor and read through
 * virtual getters that subclasses may override.
 */
using System;
using System.Diagnostics;

namespace Valvovio.IO {
    public class FilePair {

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _primaryFileName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _secondaryFileName;

        [DebuggerStepThrough]
        public FilePair(String primaryFileName, String secondaryFileName) {

            // The primary name must be non-empty, but the secondary only has to be non-null, so an
            // empty string is accepted for it.
            if (String.IsNullOrEmpty(primaryFileName)) {
                throw new ArgumentNullException("primaryFileName");
            }
            if (secondaryFileName == null) {
                throw new ArgumentNullException("secondaryFileName");
            }
            _primaryFileName = primaryFileName;
            _secondaryFileName = secondaryFileName;

        }

        public virtual String PrimaryFileName {
            [DebuggerStepThrough]
            get {
                return _primaryFileName;
            }
        }

        public virtual String SecondaryFileName {
            [DebuggerStepThrough]
            get {
                return _secondaryFileName;
            }
        }

    }

}
