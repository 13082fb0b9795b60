using Valvovio.Net.Expera;
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Valvovio.Mips.Xml.Mips.Invoice.Letters {

    /// <summary>
    /// An Expera letter: a "kirje" element holding the header ("otsake") and the body ("runko")
    /// that a derived payload writes.
    /// </summary>
    internal abstract class LetterBasePayload : IDisposable {

        /// <summary>
        /// Writes the whole letter as UTF-8 XML.
        /// </summary>
        /// <param name="target">Stream where the letter is written.</param>
        public void Write(Stream target) {
            if (target == null) {
                throw new ArgumentNullException("target");
            }

            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false };
            using (XmlWriter writer = XmlWriter.Create(target, settings)) {
                Header header = this.CreateHeader();

                writer.WriteStartDocument();
                writer.WriteStartElement("kirje");
                writer.WriteStartElement("otsake");
                writer.WriteElementString("vastaanottaja", header.Receiver);
                writer.WriteElementString("lahettaja", header.Sender);
                writer.WriteElementString("sovellus", header.Application);
                writer.WriteEndElement();
                writer.WriteStartElement("runko");
                this.CreateBody(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Creates Expera protocol message header instance.
        /// </summary>
        protected abstract Header CreateHeader();

        /// <summary>
        /// Creates the body section of the message.
        /// </summary>
        protected abstract void CreateBody(XmlWriter writer);

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing) {
        }
    }
}
