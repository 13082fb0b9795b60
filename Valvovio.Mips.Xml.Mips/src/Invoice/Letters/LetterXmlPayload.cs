using Valvovio.Diagnostics;
using Valvovio.ExtensionMethods;
using Valvovio.IO;
using Valvovio.Net.Expera;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Valvovio.Mips.Xml.Mips.Invoice.Letters {

    /// <summary>
    /// Represents an Xml message composed of invoice xml and invoice pdf streams.
    /// </summary>
    internal sealed class LetterXmlPayload : LetterBasePayload {

        private Stream xmlStream;
        private Stream pdfStream;

        /// <summary>
        /// Initializes a new instance of the <see cref="LetterXmlPayload"/> class.
        /// </summary>
        /// <param name="xmlStream">Finvoice xml data.</param>
        /// <param name="pdfStream">Invoice pdf data.</param>
        public LetterXmlPayload(Stream xmlStream, Stream pdfStream) {
            // Only the XML is required; the PDF stream may be null.
            if (xmlStream == null) {
                throw new ArgumentNullException("xmlStream");
            }

            this.xmlStream = xmlStream;
            this.pdfStream = pdfStream;
        }


        public string FinvoiceIdentifierReceiverPartyId { get; set; }

        /// <summary>
        /// Gets FinvoiceIdentifier:s ReceiverPartyId value when removing it instead of adding.
        /// </summary>
        /// <param name="soapframe">Full SOAP-frame text.</param>
        /// <param name="partyid">Receiver PartyId</param>
        /// <returns> Succeeded or not</returns>
        private bool getFinvoiceIndentifierFromSoapframe(string soapframe, out string partyid) {
            var retVal = false;
            partyid = string.Empty;
            try {
                // The receiver is read from the first eb:To element only. If a tag is missing,
                // IndexOf returns -1 and Substring throws, which the empty catch turns into a
                // false result.
                int start = soapframe.IndexOf("<eb:To>");
                int end = soapframe.IndexOf("</eb:To>");
                // Adds 7, the length of "<eb:To>", so the extracted text begins after the opening
                // tag; 12 below is the length of "<eb:PartyId>".
                start = start + 7;
                int length = end - start;
                string toRole = soapframe.Substring(start, length);

                if (toRole.Contains("<eb:Role>Receiver</eb:Role>")) {
                    int startpartyid = toRole.IndexOf("<eb:PartyId>");
                    int endpartyid = toRole.IndexOf("</eb:PartyId>");
                    startpartyid = startpartyid + 12;
                    int lengthpartyid = endpartyid - startpartyid;
                    string tempPartyId = toRole.Substring(startpartyid, lengthpartyid);
                    if (!string.IsNullOrEmpty(tempPartyId) && tempPartyId.Length > 0) {
                        partyid = tempPartyId;
                        retVal = true;
                    }                    
                }

            }
            catch { }

            return retVal;
        }
        /// <summary>
        /// Creates the body section of the message.
        /// </summary>
        /// <param name="writer">Represents a stream.</param>
        protected override void CreateBody(XmlWriter writer) {
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }

            // tell Expera that this message is an invoice
            writer.WriteStartElement("lasku");

            if (HasSoapEnvelope()) {
                // if field xml already has an soap envelope let's just copy the xml as is
                this.xmlStream.Copy(writer, "tiedosto");
            }
            else {
                // must add soap-envelope to Finvoice
                if (string.IsNullOrEmpty(this.FinvoiceIdentifierReceiverPartyId))
                {
                    throw new InvalidOperationException("Finvoice has no required SOAP-envelope and settings file is missing FinvoiceIdentifier value.");
                }

                LoggerManager.WriteEntry("SOAP-envelope from settings file FinvoiceIdentifier: '" + this.FinvoiceIdentifierReceiverPartyId + "'");

                // The envelope and the Finvoice XML are joined in a temporary stream, which is
                // rewound so the combined content is copied from its start as one "tiedosto"
                // element.
                using (TempFileStream temp = new TempFileStream()) {
                    this.WriteSoapEnvelope(temp);
                    this.xmlStream.Copy(temp);
                    temp.Seek(0, SeekOrigin.Begin);
                    temp.Copy(writer, "tiedosto");
                }
            }

            // The PDF image is optional and written only when a stream was supplied.
            if (this.pdfStream != null) {
                this.pdfStream.Copy(writer, "kuva");
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Checks if message body has SOAP envelope included.
        /// </summary>
        /// <returns>True if body includes SOAP envelope; otherwise false.</returns>
        private bool HasSoapEnvelope() {
            // The stream is only peeked: the position is saved here and restored before returning,
            // so CreateBody can copy the whole XML afterwards. The stream must therefore support
            // seeking.
            long orginPosition = this.xmlStream.Position;
            bool retVal;

            // assumes the "SOAP-ENV:Envelope" starts at position 0 with "up to" 1500 characters

            byte[] soapBuffer = new byte[1600];
            int length = this.xmlStream.Read(soapBuffer, 0, soapBuffer.Length);
            string soapHeader = Encoding.GetEncoding("iso-8859-15").GetString(soapBuffer, 0, length);

            // An envelope counts only when it begins at byte 0 and carries a Receiver PartyId
            // within the first 1600 bytes; any other result returns false and CreateBody adds a
            // new envelope from settings.
            retVal = soapHeader.StartsWith("<SOAP-ENV:Envelope", System.StringComparison.OrdinalIgnoreCase);
            var partyid = string.Empty;
            try {
                if (retVal) {

                    if (getFinvoiceIndentifierFromSoapframe(soapHeader, out partyid))
                    {
                        LoggerManager.WriteEntry("SOAP-envelope FinvoiceIdentifier: '" + partyid + "'");
                    }
                    else {
                        retVal = false;
                    }                    
                }

            }
            catch {

            }
            this.xmlStream.Position = orginPosition;
            return retVal;
        }

        /// <summary>
        /// Writes Finvoice SOAP envelope to stream.
        /// </summary>
        /// <param name="target">Stream where SOAP envelope is written.</param>
        private void WriteSoapEnvelope(Stream target) {
            if (target == null) {
                throw new ArgumentNullException("target");
            }

            StringBuilder soap = new StringBuilder(1578);
            Encoding encoding;

            using (StreamReader reader = new StreamReader(
                Assembly.GetExecutingAssembly().GetManifestResourceStream(
                    "Valvovio.Mips.Xml.Mips.Invoice.SOAP-ENV.xml"))) {

                // The resource text is used as a format string, so {0} receives the receiver
                // identifier. Any other literal braces in the resource must be doubled or
                // AppendFormat throws.
                soap.AppendFormat(reader.ReadToEnd(), this.FinvoiceIdentifierReceiverPartyId);
                // CurrentEncoding is read after ReadToEnd, once the reader has detected the
                // resource encoding, so the envelope bytes use the same encoding as the resource.
                encoding = reader.CurrentEncoding;
            }

            byte[] buffer = encoding.GetBytes(soap.ToString());
            target.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Creates Expera protocol message header instance.
        /// </summary>
        /// <returns>Expera protocol header instance.</returns>
        protected override Header CreateHeader() {
            return new Header {
                Receiver = "Expera",                // lähetetään aina Eksperaan
                Sender = string.Format("{0} v{1}", Application.Description, Application.Version.ToString(4)),
                Application = "VerkkoLaskuSiirto"
            };
        }

        /// <summary>
        /// Releases the resources used by this instance of the <see cref="LetterXmlPayload"/> class.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    // Both streams belong to this instance and are disposed with it.
                    this.xmlStream.Dispose();
                    if (this.pdfStream != null) {
                        this.pdfStream.Dispose();
                    }
                }
            }
            finally {
                // The base class is disposed even if disposing a stream throws.
                base.Dispose(disposing);
            }
        }
   }
}
