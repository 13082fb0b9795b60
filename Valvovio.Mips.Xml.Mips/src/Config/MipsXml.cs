using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Valvovio.Diagnostics;
using Valvovio.ExtensionMethods;
using Valvovio.Mips.Xml.Config.Settings;
using Valvovio.Mips.Xml.Config.Transfers;

namespace Valvovio.Mips.Xml.Config
{
    /// <summary>
    /// The settings file mips.xml.
    /// </summary>
    [XmlRoot("Mips")]
    public class MipsXml
    {
        public MipsXml()
        {
            ProcessingSettings = new ProcessingSettings();
            EmailSettings = new EmailSettings();
            Transfers = new List<HttpTransferBase>();
        }

        /// <summary>
        /// Reads the settings file.
        /// </summary>
        public static MipsXml Load(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            using (var stream = System.IO.File.OpenRead(path))
            {
                var result = typeof(MipsXml).XmlDeserialize<MipsXml>(stream);
                result.Filename = path;
                return result;
            }
        }

        /// <summary>
        /// The file the settings were read from.
        /// </summary>
        [XmlIgnore]
        public string Filename { get; set; }

        public ProcessingSettings ProcessingSettings { get; set; }
        public ValidatorSettings ValidatorSettings { get; set; }
        public EmailSettings EmailSettings { get; set; }

        [XmlArrayItem("FinvoiceXml", typeof(FinvoiceXmlTransfer))]
        [XmlArrayItem("ScannedPdf", typeof(ScannedPdfTransfer))]
        public List<HttpTransferBase> Transfers { get; set; }

        public IEnumerable<HttpTransferBase> GetHttpTransferBase()
        {
            return Transfers;
        }

        /// <summary>
        /// A logger that mails the entries of the levels the email settings name.
        /// </summary>
        public EmailLogger GetEmailLogger()
        {
            return new EmailLogger(EmailSettings.Sender, EmailSettings.Subject, EmailSettings.Server, EmailSettings.Recipients.ToArray())
            {
                LogLevels = EmailSettings.LogLevels
            };
        }
    }

    /// <summary>
    /// Where and to whom log entries are mailed.
    /// </summary>
    public class EmailSettings
    {
        public EmailSettings()
        {
            Recipients = new List<string>();
            LogLevels = LogLevels.Error;
        }

        public bool Enabled { get; set; }
        public string Sender { get; set; }
        public string Subject { get; set; }
        public string Server { get; set; }
        public LogLevels LogLevels { get; set; }

        [XmlArrayItem("Recipient")]
        public List<string> Recipients { get; set; }
    }

    /// <summary>
    /// What the validator may change in the loaded settings.
    /// </summary>
    public class ValidatorSettings
    {
        /// <summary>
        /// Creates the folder of an enabled transfer that does not exist.
        /// </summary>
        public bool CreateMissingDirectories { get; set; }
    }
}
