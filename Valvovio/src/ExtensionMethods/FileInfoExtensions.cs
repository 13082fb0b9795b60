/*
 * Extension methods that copy a file's contents either into a caller-supplied stream or to a URI.
 * Each opens the file for reading, hands the open FileStream to a Stream Copy extension, and
 * disposes it when that call returns. The two public URI overloads differ only in credentials: one
 * passes null, the other wraps a user name and password in a NetworkCredential, and both lead into
 * the private overload.
 */
using System;
using System.IO;
using System.Net;

using Valvovio.IO;

namespace Valvovio.ExtensionMethods {
    public static class FileInfoExtensions {

        public static void Copy(this FileInfo fileInfo, Stream output) {

            if (fileInfo == null) {
                throw new ArgumentNullException("fileInfo");
            }
            if (output == null) {
                throw new ArgumentNullException("output");
            }
            // The output stream is not disposed here and stays owned by the caller.
            using (FileStream s = fileInfo.OpenRead()) {
                s.Copy(output);
            }

        }

        public static void Copy(this FileInfo fileInfo, Uri uri) {

            if (fileInfo == null) {
                throw new ArgumentNullException("fileInfo");
            }
            if (uri == null) {
                throw new ArgumentNullException("uri");
            }
            // The null literal binds to the private NetworkCredential overload, since it is the
            // only one taking three parameters.
            Copy(fileInfo, uri, null);

        }

        public static void Copy(this FileInfo fileInfo, Uri uri, String userName, String password) {

            if (fileInfo == null) {
                throw new ArgumentNullException("fileInfo");
            }
            if (uri == null) {
                throw new ArgumentNullException("uri");
            }
            Copy(fileInfo, uri, new NetworkCredential(userName, password));

        }

        /// <summary>
        /// This is the shared end point for both URI overloads; it repeats their null checks so
        /// that it holds on its own.
        /// </summary>
        private static void Copy(this FileInfo fileInfo, Uri uri, NetworkCredential credentials) {

            if (fileInfo == null) {
                throw new ArgumentNullException("fileInfo");
            }
            if (uri == null) {
                throw new ArgumentNullException("uri");
            }
            using (FileStream s = fileInfo.OpenRead()) {
                s.Copy(uri, credentials);
            }

        }

    }

}
