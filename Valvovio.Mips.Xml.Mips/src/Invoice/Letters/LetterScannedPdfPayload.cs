using Valvovio.ExtensionMethods;
using Valvovio.Net.Expera;
using System;
using System.IO;
using System.Xml;

namespace Valvovio.Mips.Xml.Mips.Invoice.Letters {

    /// <summary>
    /// Represents an Xml message composed of a scanned invoice pdf and the barcode read from it.
    /// </summary>
    internal sealed class LetterScannedPdfPayload : LetterBasePayload {

        private Stream pdfStream;
        private string barcode;

        /// <summary>
        /// Initializes a new instance of the <see cref="LetterScannedPdfPayload"/> class.
        /// </summary>
        /// <param name="pdfStream">Scanned invoice pdf data.</param>
        /// <param name="barcode">Payment barcode found in the pdf, or null.</param>
        public LetterScannedPdfPayload(Stream pdfStream, string barcode) {
            if (pdfStream == null) {
                throw new ArgumentNullException("pdfStream");
            }

            this.pdfStream = pdfStream;
            this.barcode = barcode;
        }

        /// <summary>
        /// Creates the body section of the message.
        /// </summary>
        /// <param name="writer">Represents a stream.</param>
        protected override void CreateBody(XmlWriter writer) {
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }

            // tell Expera that this message is a scanned invoice
            writer.WriteStartElement("skannattu");

            // The barcode reading moved the stream, so the whole pdf is copied from its start.
            this.pdfStream.Seek(0, SeekOrigin.Begin);
            this.pdfStream.Copy(writer, "kuva");

            // The barcode is written only when one was found.
            if (!string.IsNullOrEmpty(this.barcode)) {
                writer.WriteElementString("viivakoodi", this.barcode);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Creates Expera protocol message header instance.
        /// </summary>
        /// <returns>Expera protocol header instance.</returns>
        protected override Header CreateHeader() {
            return new Header {
                Receiver = "Expera",
                Sender = string.Format("{0} v{1}", Application.Description, Application.Version.ToString(4)),
                Application = "SkannattuLaskuSiirto"
            };
        }

        /// <summary>
        /// Releases the resources used by this instance of the <see cref="LetterScannedPdfPayload"/> class.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    this.pdfStream.Dispose();
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }
    }
}
