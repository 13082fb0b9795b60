/*
 * Opens an existing file for reading and writing with no sharing, so other opens of it fail while
 * this stream is held; the private constructor leaves Open as the only way to create one.
 */
using System;
using System.IO;

namespace Valvovio.IO {

    public sealed class ExclusiveFileStream : FileStream {

        private ExclusiveFileStream(String fileName)
            : base(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None) {
        }

        public static ExclusiveFileStream Open(String fileName) {

            if (String.IsNullOrEmpty(fileName)) {
                throw new ArgumentNullException("fileName");
            }
            try {
                return new ExclusiveFileStream(fileName);
            } catch (Exception e) {
                throw new ExclusiveFileStreamException(e.Message, e);
            }

        }

    }

}
