using System;
using System.Xml.Serialization;

namespace Valvovio.Mips.Xml.Config.Transfers
{
    /// <summary>
    /// The kinds of files a transfer sends.
    /// </summary>
    public enum TransferType
    {
        FinvoiceXml,
        ScannedPdf
    }

    /// <summary>
    /// A watched folder whose files are posted to an Expera server.
    /// </summary>
    [XmlInclude(typeof(FinvoiceXmlTransfer))]
    [XmlInclude(typeof(ScannedPdfTransfer))]
    public abstract class HttpTransferBase
    {
        protected HttpTransferBase()
        {
            Enabled = true;
        }

        public string Title { get; set; }
        public bool Enabled { get; set; }
        public string Directory { get; set; }
        public string ServerUrl { get; set; }

        [XmlIgnore]
        public abstract TransferType TransferType { get; }
    }

    /// <summary>
    /// Sends Finvoice XML files, alone or with the PDF of the same name.
    /// </summary>
    public class FinvoiceXmlTransfer : HttpTransferBase
    {
        public bool RequirePdf { get; set; }

        /// <summary>
        /// The receiver's party id for the SOAP frame of a Finvoice file that has none.
        /// </summary>
        public string FinvoiceIdentifier { get; set; }

        public override TransferType TransferType
        {
            get { return TransferType.FinvoiceXml; }
        }
    }

    /// <summary>
    /// Sends scanned PDF invoices with the payment barcode read from them.
    /// </summary>
    public class ScannedPdfTransfer : HttpTransferBase
    {
        public override TransferType TransferType
        {
            get { return TransferType.ScannedPdf; }
        }
    }
}
