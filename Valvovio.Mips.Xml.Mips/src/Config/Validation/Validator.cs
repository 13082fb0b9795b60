/*
 * Checks every HTTP transfer of the loaded settings once, inside the constructor, and records each
 * finding as one line in a log that getChangesLog exposes. The constructor changes the settings it
 * is given. A transfer whose server URL is not an absolute http or https address is disabled. A
 * missing directory is created when the validator settings allow it. Dispose empties that same
 * list, so read getChangesLog before disposing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Valvovio.Mips.Xml.Config.Transfers;

namespace Valvovio.Mips.Xml.Config.Validation
{
    /// <summary>
    /// Checks the loaded settings, changes what its settings allow, and lists what it found or changed.
    /// </summary>
    public sealed class Validator : IDisposable
    {
        private List<string> changesLog = new List<string>();

        public Validator(MipsXml settings)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            // Without ValidatorSettings, a freshly constructed default instance decides whether
            // missing directories are created.
            var validatorSettings = settings.ValidatorSettings ?? new ValidatorSettings();
            var titles = new HashSet<string>();
            foreach (var transfer in settings.GetHttpTransferBase())
            {
                // The duplicate check runs before the Enabled check, so duplicates among disabled
                // transfers are logged too. A null title counts as empty, so two untitled
                // transfers collide.
                if (!titles.Add(transfer.Title ?? string.Empty))
                    Log("Transfer '{0}' has the same title as another one.", transfer.Title);
                if (!transfer.Enabled)
                    continue;

                Uri url;
                if (!Uri.TryCreate(transfer.ServerUrl, UriKind.Absolute, out url) || (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps))
                {
                    transfer.Enabled = false;
                    Log("Transfer '{0}' disabled: server url '{1}' is not an http address.", transfer.Title, transfer.ServerUrl);
                    continue;
                }

                if (string.IsNullOrEmpty(transfer.Directory) || !Directory.Exists(transfer.Directory))
                {
                    if (validatorSettings.CreateMissingDirectories && !string.IsNullOrEmpty(transfer.Directory))
                    {
                        // An exception from CreateDirectory, such as a denied path, leaves the
                        // constructor, and no Validator is made.
                        Directory.CreateDirectory(transfer.Directory);
                        Log("Transfer '{0}': created directory '{1}'.", transfer.Title, transfer.Directory);
                    }
                    else
                    {
                        Log("Transfer '{0}': directory '{1}' does not exist.", transfer.Title, transfer.Directory);
                    }
                }

                var finvoice = transfer as FinvoiceXmlTransfer;
                if (finvoice != null && string.IsNullOrEmpty(finvoice.FinvoiceIdentifier))
                    Log("Transfer '{0}' has no FinvoiceIdentifier: Finvoice files without a SOAP frame are refused.", transfer.Title);
            }
        }

        /// <summary>
        /// What the validator found or changed, one entry each.
        /// </summary>
        public IEnumerable<string> getChangesLog
        {
            get { return changesLog; }
        }

        private void Log(string format, params object[] args)
        {
            changesLog.Add("Validator: " + string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public void Dispose()
        {
            changesLog.Clear();
        }
    }
}
