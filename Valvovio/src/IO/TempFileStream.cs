using System;
using System.IO;

namespace Valvovio.IO {

    /// <summary>
    /// A read and write stream on a new temporary file, which is deleted when the stream closes.
    /// </summary>
    public sealed class TempFileStream : FileStream {

        public TempFileStream()
            : base(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose) {
        }

    }

}
