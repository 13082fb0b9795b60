/*
 * File helpers for copying a file's bytes to a stream or into an XmlWriter, reading a file's
 * length with a retry, finding its latest timestamp and comparing two files byte by byte. The
 * class shares its name with System.IO.File, so calls to the framework class are written in full.
 * Each method opens its files inside using blocks for the length of the call and keeps no state
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Valvovio.ExtensionMethods;

namespace Valvovio.IO {

    public static class File {

        public static void Copy(String fileName, Stream stream) {

            if (String.IsNullOrEmpty(fileName)) {
                throw new ArgumentNullException("fileName");
            }
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }
            // The file is read in 4096-byte chunks; a 10000-byte file takes reads of 4096, 4096,
            // 1808 and 0.
            const Int32 BUFFER_SIZE = 4096;
            Byte[] buffer = new Byte[BUFFER_SIZE];
            Int32 bytesRead;
            using (FileStream source = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
                // Each pass writes exactly the count just read, and the loop stops after the read
                // that returns 0, whose write has zero bytes.
                do {
                    bytesRead = source.Read(buffer, 0, buffer.Length);
                    stream.Write(buffer, 0, bytesRead);
                }
                while (bytesRead > 0);
            }

        }

        public static void Copy(String fileName, XmlWriter writer, String elementName) {

            if (String.IsNullOrEmpty(fileName)) {
                throw new ArgumentNullException("fileName");
            }
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }
            if (String.IsNullOrEmpty(elementName)) {
                throw new ArgumentNullException("elementName");
            }
            // The element carries the dt:dt attribute "bin.base64" in the
            // urn:schemas-microsoft-com:datatypes namespace, which declares its content as base64
            // binary data; the element is closed after the file content is written into it.
            writer.WriteStartElement(elementName);
            writer.WriteAttributeString("dt", "dt", "urn:schemas-microsoft-com:datatypes", "bin.base64");
            Copy(fileName, writer);
            writer.WriteEndElement();

        }

        public static void Copy(String fileName, XmlWriter writer) {

            if (String.IsNullOrEmpty(fileName)) {
                throw new ArgumentNullException("fileName");
            }
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }
            // Flushing before and after the copy pushes the writer's buffered output to its
            // underlying target on each side of the file content.
            writer.Flush();
            using (FileStream s = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
                s.Copy(writer);
            }
            writer.Flush();
        }

        public static Int64 Length(String path) {

            if (String.IsNullOrEmpty(path)) {
                throw new ArgumentNullException("path");
            }
            // At most two opens, with a 3 second pause after each IOException, then a bare
            // IOException.
            Int32 attempts = 0;
            while (attempts < 2) {
                attempts++;
                try {
                    using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
                        return stream.Length;
                    }
                } catch (IOException) {
                    // The pause also follows the second failure, so a path that never opens takes
                    // about six seconds before the throw.
                    System.Threading.Thread.Sleep(3000);
                }
            }
            // This exception carries no message and no inner exception from the failed opens.
            throw new IOException();

        }

        public static DateTime GetLatestTime(FileSystemInfo file) {

            if (file == null) {
                throw new ArgumentNullException("file");
            }
            return GetLatestTime(file.FullName);

        }

        public static DateTime GetLatestTime(String path) {

            if (String.IsNullOrEmpty(path)) {
                throw new ArgumentNullException("path");
            }
            // Sorting the creation, last-write and last-access times and taking the last gives the
            // largest one; for example, times of 09:00, 10:30 and 10:15 yield 10:30.
            List<DateTime> fileTimes = new List<DateTime>();
            // The framework File is named in full because otherwise this class's own name would be
            // found first.
            fileTimes.Add(System.IO.File.GetCreationTime(path));
            fileTimes.Add(System.IO.File.GetLastWriteTime(path));
            fileTimes.Add(System.IO.File.GetLastAccessTime(path));
            fileTimes.Sort();
            return fileTimes[fileTimes.Count - 1];

        }

        public static Boolean IsContentSame(String fileName1, String fileName2) {

            if (String.IsNullOrEmpty(fileName1)) {
                throw new ArgumentNullException("fileName1");
            }
            if (String.IsNullOrEmpty(fileName2)) {
                throw new ArgumentNullException("fileName2");
            }
            using (FileStream file1 = new FileStream(fileName1, FileMode.Open, FileAccess.Read)) {
                // If the second file cannot be opened, the first one is still closed by its using
                // block.
                using (FileStream file2 = new FileStream(fileName2, FileMode.Open, FileAccess.Read)) {
                    // Different lengths settle the answer without reading any bytes.
                    if (file1.Length != file2.Length) {
                        return false;
                    }
                    Int32 file1Byte, file2Byte;
                    // Because the lengths match, both streams return -1 on the same pass. For two
                    // 3-byte files, the fourth pass reads -1 from each, the values compare equal
                    // and the loop ends with true; two empty files end on the first pass.
                    do {
                        file1Byte = file1.ReadByte();
                        file2Byte = file2.ReadByte();
                        if (file1Byte != file2Byte) {
                            return false;
                        }
                    } while (file1Byte > -1 && file2Byte > -1);
                }
            }
            return true;

        }

    }

}
