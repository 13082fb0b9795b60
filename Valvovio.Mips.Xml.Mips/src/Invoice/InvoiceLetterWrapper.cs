/*
 * Builds an Expera letter payload from an invoice, posts it over HTTP to the transfer's server URL
 * and returns the document count the server reports. Both public Send overloads only build a
 * payload and hand it to Post. Post writes the payload to a temporary file, sends it as a UTF-8
 * XML POST and reads the XML answer. A success body is read for the count. An HTTP error status
 * becomes a ResponseException carrying the status code and any message the server gave.
 */
using Valvovio.ExtensionMethods;
using Valvovio.Imaging.Translators;
using Valvovio.IO;
using Valvovio.Mips.Xml.Config.Transfers;
using Valvovio.Mips.Xml.Mips.Invoice.Letters;
using Valvovio.Net.Expera;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;

namespace Valvovio.Mips.Xml.Mips.Invoice {

    /// <summary>
    /// Posts invoices as Expera letters to a transfer's server. The server answers a letter it took
    /// with "vastaus/dokumentteja", the number of documents, and refuses one with "virhe".
    /// </summary>
    public static class InvoiceLetterWrapper {

        /// <summary>
        /// Sends a Finvoice xml, with its pdf when one is given. Both streams are closed.
        /// </summary>
        /// <returns>The number of documents the server took.</returns>
        public static int Send(Stream xml, Stream pdf, FinvoiceXmlTransfer transfer) {
            if (transfer == null) {
                throw new ArgumentNullException("transfer");
            }

            // The payload is disposed by the using block whether Post returns or throws.
            using (var payload = new LetterXmlPayload(xml, pdf) { FinvoiceIdentifierReceiverPartyId = transfer.FinvoiceIdentifier }) {
                return Post(transfer.ServerUrl, payload);
            }
        }

        /// <summary>
        /// Sends a scanned pdf with the barcode read from it. The stream is closed.
        /// </summary>
        /// <returns>The number of documents the server took.</returns>
        public static int Send(ScannedPdfTransfer transfer, Stream pdfStream, InvoiceDocument invoice) {
            if (transfer == null) {
                throw new ArgumentNullException("transfer");
            }
            if (invoice == null) {
                throw new ArgumentNullException("invoice");
            }

            using (var payload = new LetterScannedPdfPayload(pdfStream, invoice.Barcode)) {
                return Post(transfer.ServerUrl, payload);
            }
        }

        private static int Post(string serverUrl, LetterBasePayload payload) {
            // The letter is written to a temporary file first so that its full length is known for
            // ContentLength before any byte is sent.
            using (var letter = new TempFileStream()) {
                payload.Write(letter);
                // Writing leaves the position at the end, so the letter is rewound before it is
                // copied into the request.
                letter.Seek(0, SeekOrigin.Begin);

                var request = (HttpWebRequest)WebRequest.Create(serverUrl);
                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-8";
                request.ContentLength = letter.Length;
                using (Stream output = request.GetRequestStream()) {
                    letter.Copy(output);
                }

                try {
                    using (var response = (HttpWebResponse)request.GetResponse()) {
                        return ReadCount(response);
                    }
                }
                catch (WebException ex) {
                    // A WebException without an HTTP response, such as a failed connection or a
                    // timeout, has no body to read and is rethrown unchanged.
                    var response = ex.Response as HttpWebResponse;
                    if (response == null) {
                        throw;
                    }
                    // The error response is disposed only after ReadError has read its body into
                    // the message.
                    using (response) {
                        throw new ResponseException(ReadError(response), ex);
                    }
                }
            }
        }

        private static int ReadCount(HttpWebResponse response) {
            var answer = Read(response);
            XmlNode count = answer.SelectSingleNode("/vastaus/dokumentteja");
            int documents;
            // NumberStyles.None accepts only plain digits. "3" gives 3, while " 3", "+3" or "-1"
            // fail just like a missing element and throw.
            if (count == null || !int.TryParse(count.InnerText, NumberStyles.None, CultureInfo.InvariantCulture, out documents)) {
                throw new ResponseException("The server gave no document count.");
            }
            return documents;
        }

        private static string ReadError(HttpWebResponse response) {
            // Only XmlException is caught, so a body that is not XML falls back to the status-only
            // message. For status 500 with a virhe element of "Unknown receiver", the result is
            // "The server refused the letter (500): Unknown receiver".
            try {
                XmlNode error = Read(response).SelectSingleNode("/virhe");
                if (error != null) {
                    return string.Format(CultureInfo.InvariantCulture, "The server refused the letter ({0}): {1}", (int)response.StatusCode, error.InnerText);
                }
            }
            catch (XmlException) {
            }
            return string.Format(CultureInfo.InvariantCulture, "The server refused the letter ({0}).", (int)response.StatusCode);
        }

        /// <summary>
        /// Loads the whole body. Malformed XML throws XmlException, which ReadError catches but
        /// which ReadCount lets leave Send.
        /// </summary>
        private static XmlDocument Read(HttpWebResponse response) {
            var document = new XmlDocument();
            using (Stream stream = response.GetResponseStream()) {
                document.Load(stream);
            }
            return document;
        }
    }
}
