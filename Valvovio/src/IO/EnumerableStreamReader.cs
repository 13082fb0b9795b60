/*
 * A StreamReader that can also be enumerated line by line with foreach, and each constructor
 * passes its arguments unchanged to the matching StreamReader constructor. Enumeration reads
 * lazily from the reader's current position, one line per step, and consumes that input. A second
 * foreach therefore continues where the first stopped instead of starting again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Valvovio.IO {

    public class EnumerableStreamReader : StreamReader, IEnumerable<String> {

        public EnumerableStreamReader(Stream stream)
            : base(stream) {
        }

        public EnumerableStreamReader(String path)
            : base(path) {
        }

        public EnumerableStreamReader(Stream stream, Boolean detectEncodingFromByteOrderMarks)
            : base(stream, detectEncodingFromByteOrderMarks) {
        }

        public EnumerableStreamReader(Stream stream, Encoding encoding)
            : base(stream, encoding) {
        }

        public EnumerableStreamReader(String path, Boolean detectEncodingFromByteOrderMarks)
            : base(path, detectEncodingFromByteOrderMarks) {
        }

        public EnumerableStreamReader(String path, Encoding encoding)
            : base(path, encoding) {
        }

        public EnumerableStreamReader(Stream stream, Encoding encoding, Boolean detectEncodingFromByteOrderMarks)
            : base(stream, encoding, detectEncodingFromByteOrderMarks) {
        }

        public EnumerableStreamReader(String path, Encoding encoding, Boolean detectEncodingFromByteOrderMarks)
            : base(path, encoding, detectEncodingFromByteOrderMarks) {
        }

        public EnumerableStreamReader(Stream stream, Encoding encoding, Boolean detectEncodingFromByteOrderMarks, Int32 bufferSize)
            : base(stream, encoding, detectEncodingFromByteOrderMarks, bufferSize) {
        }

        public EnumerableStreamReader(String path, Encoding encoding, Boolean detectEncodingFromByteOrderMarks, Int32 bufferSize)
            : base(path, encoding, detectEncodingFromByteOrderMarks, bufferSize) {
        }

        /// <summary>
        /// This method is virtual, so a subclass can change how lines are produced.
        /// </summary>
        public virtual IEnumerator<String> GetEnumerator() {
            // Because Peek is checked before ReadLine, a final line ending in a newline yields no
            // extra empty string: "a\nb\n" gives "a" and "b", while "a\n\n" gives "a" and "".
            while (Peek() != -1) {
                yield return ReadLine();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

    }

}
