using System;
using System.IO;
using System.Net;
using System.Xml;

namespace Valvovio.ExtensionMethods {

    public static class StreamExtensions {

        private const Int32 BUFFER_SIZE = 4096;

        /// <summary>
        /// Copies the stream from its current position to its end into the output; both stay open.
        /// </summary>
        public static void Copy(this Stream input, Stream output) {

            if (input == null) {
                throw new ArgumentNullException("input");
            }
            if (output == null) {
                throw new ArgumentNullException("output");
            }
            input.CopyTo(output, BUFFER_SIZE);

        }

        /// <summary>
        /// Writes the stream from its current position to its end into the writer as base64 text.
        /// </summary>
        public static void Copy(this Stream input, XmlWriter writer) {

            if (input == null) {
                throw new ArgumentNullException("input");
            }
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }
            Byte[] buffer = new Byte[BUFFER_SIZE];
            Int32 bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0) {
                writer.WriteBase64(buffer, 0, bytesRead);
            }

        }

        /// <summary>
        /// Writes the stream as one element of base64 text, marked with the datatypes attribute
        /// the same way as <see cref="Valvovio.IO.File.Copy(String, XmlWriter, String)"/>.
        /// </summary>
        public static void Copy(this Stream input, XmlWriter writer, String elementName) {

            if (input == null) {
                throw new ArgumentNullException("input");
            }
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }
            if (String.IsNullOrEmpty(elementName)) {
                throw new ArgumentNullException("elementName");
            }
            writer.WriteStartElement(elementName);
            writer.WriteAttributeString("dt", "dt", "urn:schemas-microsoft-com:datatypes", "bin.base64");
            input.Copy(writer);
            writer.WriteEndElement();

        }

        /// <summary>
        /// Sends the stream to the uri: written to a file:// uri, posted to any other.
        /// </summary>
        public static void Copy(this Stream input, Uri uri, NetworkCredential credentials) {

            if (input == null) {
                throw new ArgumentNullException("input");
            }
            if (uri == null) {
                throw new ArgumentNullException("uri");
            }
            WebRequest request = WebRequest.Create(uri);
            request.Credentials = credentials;
            request.Method = uri.IsFile ? WebRequestMethods.File.UploadFile : "POST";
            using (Stream output = request.GetRequestStream()) {
                input.Copy(output);
            }
            request.GetResponse().Close();

        }

    }

}
