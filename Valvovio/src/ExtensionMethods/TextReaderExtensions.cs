/*
 * Skips a given number of lines in a text reader by reading and discarding them.
 */
using System;
using System.IO;

namespace Valvovio.ExtensionMethods {

    public static class TextReaderExtensions {

        public static void SkipLines(this TextReader reader, Int32 amount) {

            if (reader == null) {
                throw new ArgumentNullException("reader");
            }
            // A zero or negative amount reads nothing, and past the end ReadLine keeps returning
            // null, so the loop still finishes.
            for (Int32 i = 0; i < amount; i++) {
                reader.ReadLine();
            }

        }

    }

}
