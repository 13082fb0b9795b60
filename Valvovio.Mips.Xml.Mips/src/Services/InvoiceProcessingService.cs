/*
 * Watches configured folders for invoice files, sends them through InvoiceLetterWrapper and
 * commits them to a "sent" archive folder. ServiceStart loads mips.xml, builds a FileSystemWatcher
 * for each enabled transfer and registers it with the base service. Watcher events (ItemChanged)
 * and periodic directory scans (Execute) both push (file path, transfer) pairs onto a work queue.
 * OnDoWork drains that queue, skips files still in quarantine, and routes scanned PDFs to
 * ProcessPdf and Finvoice XML to ProcessXml, which may pair the XML with a same-named PDF. The
 * queue and quarantine are created in ServiceStart and nulled in ServiceStop, and the scan, change
 * and work callbacks return early once they are null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Valvovio.Mips.Xml.Config;
using Valvovio.Mips.Xml.Config.Settings;
using Valvovio.Mips.Xml.Config.Transfers;
using Valvovio.Mips.Xml.Config.Validation;
using Valvovio.Mips.Xml.Mips.Invoice;
using Valvovio.Mips.Xml.Mips.Properties;
using Valvovio.Diagnostics;
using Valvovio.Threading;
using Valvovio.ServiceProcess;
using Valvovio.Imaging.Translators;
using Valvovio.IO;
using Valvovio.Net.Expera;

namespace Valvovio.Mips.Xml.Mips.Services
{
    /// <summary>
    /// Each registered watcher is paired with its transfer settings; the base class enumerates
    /// those pairs in Execute and passes one of them to ItemChanged.
    /// </summary>
    public sealed class InvoiceProcessingService : FileSystemWatcherService<HttpTransferBase>
    {
        #region Fields

        /// <summary>
        /// Holds timestamped error texts appended by addOfflineException, capped at 200 entries;
        /// SendOfflineExceptions writes them to the log and empties the list before each send
        /// attempt.
        /// </summary>
        readonly private List<string> offlineExceptions = new List<string>(200);

        /// <summary>
        /// Each item is a full file path paired with the transfer that found it; a path can be
        /// queued several times, since both scans and change events enqueue it.
        /// </summary>
        private   WorkQueue<KeyValuePair<string, HttpTransferBase>> workQueue;
        /// <summary>
        /// Maps a file path to the local time it was quarantined; OnDoWork releases an entry once
        /// settings_quarantineTime has elapsed.
        /// </summary>
        private   Dictionary<string, DateTime>                      quarantine;
        
        private MipsXml xmlFile;
        /// <summary>
        /// Reassigned for each enabled transfer in ServiceStart, so after startup it refers to the
        /// last watcher created; every watcher created is also handed to Add.
        /// </summary>
        private FileSystemWatcher fsw = null;

        #region Settings
        
        /// <summary>
        /// Minimum time a failed file stays in quarantine; the parameterless constructor leaves it
        /// at zero, so a quarantined file is released at its next check.
        /// </summary>
        private TimeSpan settings_quarantineTime;
        private TimeSpan settings_quarantineTime_original;

        /// <summary>
        /// Minimum age in seconds, measured from the file's latest timestamp, before isFileOkToSend
        /// accepts a file; the same value is passed to the base constructor.
        /// </summary>
        private int      settings_delayingProcessingForSeconds;
        /// <summary>
        /// Age limit in days handed to FileArchiveEngine.Purge after every send attempt.
        /// </summary>
        private int      settings_purgeFileArchiveInDays;
        #endregion
        #endregion

        #region Ctor
        /// <summary>
        /// Passes 45 to the base where the other constructor passes ProcessDelaySeconds, and leaves
        /// every settings field at its default, so the age check in isFileOkToSend uses 0 seconds.
        /// </summary>
        public InvoiceProcessingService()
            : base("MIPS", 45) { }

        /// <summary>
        /// Errors while reading the settings are buffered as offline exceptions rather than thrown,
        /// so construction completes with whatever fields were set before the failure.
        /// </summary>
        public InvoiceProcessingService(ProcessingSettings settings)
            : base("MIPS", settings.ProcessDelaySeconds)
        {
            try
            {
                // Example: 1 hour and 30 minutes gives a 90-minute quarantine.
                settings_quarantineTime = new TimeSpan(settings.QuarantineTimeHours,settings.QuarantineTimeMinutes, 0);
                settings_quarantineTime_original = new TimeSpan(settings.QuarantineTimeHours, settings.QuarantineTimeMinutes, 0);
                settings_delayingProcessingForSeconds = settings.ProcessDelaySeconds;
                settings_purgeFileArchiveInDays = settings.ArchivingDays;
            }
            catch (Exception ex)
            {
                this.addOfflineException(ex.ToString());
            }
        }
        #endregion
        #region OnStart

        /// <summary>
        /// Reads mips.xml from the application folder, logs each change the validator reports and
        /// attaches an e-mail logger when enabled. Failures are logged and swallowed; if Load
        /// itself throws, xmlFile is not assigned, and the transfer loop in ServiceStart then
        /// fails, which that method rethrows.
        /// </summary>
        void LoadXml()
        {
            try
            {
                this.xmlFile = MipsXml.Load(Path.Combine(Application.Path, "mips.xml"));

                if (this.xmlFile.ValidatorSettings != null)
                {
                    // Only the validator's change log is used; the validator is disposed right
                    // after reading it.
                    using (var xmlvalidator = new Validator(this.xmlFile))
                    {
                        foreach (var logEntry in xmlvalidator.getChangesLog)
                        {
                            LoggerManager.WriteEntry(logEntry);
                        }
                    }
                }
                if (this.xmlFile.EmailSettings.Enabled)
                {
                    LoggerManager.Attach(this.xmlFile.GetEmailLogger());
                }
            }
            catch (Exception ex)
            {
                LoggerManager.WriteEntry("LoadXml: " + ex.ToString());
            }
        }

        /// <summary>
        /// Order matters: configuration is loaded before the queue and quarantine exist, watchers
        /// are registered before base.ServiceStart runs, and any exception is rethrown so the
        /// service does not run half-started.
        /// </summary>
        protected override void ServiceStart(string[] args)
        {
            try
            {
                if (args == null)
                {
                    args = new string[] { };
                }

                // Any startup argument triggers a 20-second pause; requesting 20000 ms of extra
                // start time first keeps the service control manager from treating the sleep as a
                // hung start.
                if (args.Length > 0)
                {
                    this.RequestAdditionalTime(20000);
                    System.Threading.Thread.Sleep(20000);
                }

                // With a debugger attached, execution breaks here and quarantine is shortened to
                // two minutes so retries can be observed quickly.
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    Debugger.Break();
                    this.settings_quarantineTime = new System.TimeSpan(0, 2, 0);
                }


                //
                // LOAD
                //

                LoadXml();



                //
                // INITIALISATION
                //

                this.workQueue = new WorkQueue<KeyValuePair<string, HttpTransferBase>>(
                    OnDoWork,
                    OnWorkException);

                // Created fresh on each start, so quarantine entries do not survive a stop and
                // restart.
                this.quarantine = new Dictionary<string, DateTime>();

                LoggerManager.WriteEntry(Resources.ServiceStarting, this.ServiceName);

                LoggerManager.WriteEntry(Resources.LoadingSettings, this.ServiceName);

                // Save settings to local field
                // -One xmldocument can contain several http base / xml transfer settings
                // -When doing this, an xmldocument is always returned
                // -Iterate if more than one

                var loadedSettings = 0;
                
                // Each transfer in the configuration yields one settings object; disabled ones are
                // logged and skipped, and each enabled one gets a watcher on its Directory unless
                // creating it throws, which is logged per transfer.
                foreach (var transfer in this.xmlFile.GetHttpTransferBase())

                {
                    
                    if (!transfer.Enabled)
                    {
                        LoggerManager.WriteEntry(Resources.SettingDisabledNotLoaded, this.ServiceName, transfer.Title);
                        continue;
                    }

                    // Counted before the watcher is built, so a transfer whose watcher fails to
                    // create still counts as loaded.
                    loadedSettings++;

                    try
                    {
                        fsw = new FileSystemWatcher(transfer.Directory);
                        // Only these three timestamp kinds raise events; Execute rescans the
                        // directory on its own, so files are still found when no event fires.
                        fsw.NotifyFilter 
                            = NotifyFilters.LastWrite
                            | NotifyFilters.LastAccess
                            | NotifyFilters.CreationTime;

                        // The filter decides which files both change events and Execute's scan
                        // consider; any other TransferType leaves the watcher's default filter in
                        // place.
                        switch (transfer.TransferType)
                        {
                            
                            
                            case TransferType.FinvoiceXml:
                                fsw.Filter = "*.xml";
                                break;

                            case TransferType.ScannedPdf:
                                fsw.Filter = "*.pdf";
                                break;
                        }

                        // Registers the watcher and transfer pair with the base class, which later
                        // supplies it to Execute and ItemChanged.
                        this.Add(fsw, transfer);

                        LoggerManager.WriteEntry(Resources.SettingLoaded, this.ServiceName, transfer.Title);
                    }
                    catch (Exception ex)
                    {
                        LoggerManager.WriteEntry(Resources.SettingLoadError, this.ServiceName, transfer.Title, ex);
                    }
                }
                
                // Zero enabled transfers is not fatal: the service still starts, and a message
                // naming the configuration file is buffered for the next flush.
                if(loadedSettings < 1)
                {
                    this.addOfflineException(Resources.AllSettingAreDisabled + this.xmlFile.Filename);
                }

                LoggerManager.WriteEntry(Resources.SettingsLoaded, this.ServiceName);


                base.ServiceStart(args);

                LoggerManager.WriteEntry(Resources.ServiceStarted, this.ServiceName);

            }
            catch (Exception ex)
            {
                LoggerManager.WriteEntry(ex.ToString());

                // Always throw exception, to force stopping of the
                // service if startup error.
                throw;
            }
        }

        #endregion

      #region OnStop
        /// <summary>
        /// Disposes the queue and drops both collections before the base stop, so callbacks
        /// arriving during shutdown see null and return.
        /// </summary>
        protected override void ServiceStop()
        {
            LoggerManager.WriteEntry(Resources.ServiceStopping, this.ServiceName);

            if (this.workQueue != null)
                this.workQueue.Dispose();

            if (this.quarantine != null)
                this.quarantine.Clear();

            this.workQueue = null;
            this.quarantine = null;

            base.ServiceStop();

            LoggerManager.WriteEntry(Resources.ServiceStopped, this.ServiceName);
        }
        #endregion
        #region Execute

        /// <summary>
        /// Rescans every registered directory with its watcher's filter and enqueues every match,
        /// including files already queued or quarantined; OnDoWork and isFileOkToSend decide what
        /// is actually sent.
        /// </summary>
        protected override void Execute()
        {
            if (this.workQueue == null)
                return;

            foreach (var item in this)
            {
                foreach (string fileName in Directory.GetFiles(item.Key.Path, item.Key.Filter))
                {
                    // Get all files in specified directory according to filter criteria. 
                    // Enqueue them; quarantined files are skipped when processed.
                    var setting = new KeyValuePair<string, HttpTransferBase>(fileName, item.Value);

                    this.workQueue.Enqueue(setting);
                }
            }
        }
        #endregion

        #region ItemChanged
        /// <summary>
        /// A change event only enqueues the full path with its transfer; no filtering happens here.
        /// </summary>
        protected override void ItemChanged(KeyValuePair<FileSystemWatcher, HttpTransferBase> sender, FileSystemEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e"); 

            if (this.workQueue == null)
                return;

            var setting   = sender.Value;
            var argument  = new KeyValuePair<string, HttpTransferBase>(e.FullPath, setting);

            // Item could be added to queue, even it it's in quarantine, but it
            // won't be processed unless it's no longer in qurantine mode.

            this.workQueue.Enqueue(argument);
        }
        #endregion
        #region OnDoWork

        /// <summary>
        /// Handles one queued item: a quarantined file is dropped until its time expires, and the
        /// item is dispatched only when both the runtime type and the TransferType agree, otherwise
        /// nothing happens. Exceptions are logged here and not rethrown.
        /// </summary>
        void OnDoWork(KeyValuePair<string, HttpTransferBase> e)
        {
            try
            {
                if (this.quarantine == null)
                    return;
                
                #region Quarantine
                if (this.quarantine.ContainsKey(e.Key))
                {
                    // Example: quarantined at 10:00 with a 30-minute quarantine, an item at 10:20
                    // is dropped because 20 is less than 30; an item at 10:31 clears the entry and
                    // goes on to processing.
                    if ((DateTime.Now - this.quarantine[e.Key]) >= this.settings_quarantineTime)
                    {
                        this.quarantine.Remove(e.Key);
                    }
                    else
                    {
                        // filename is in quarantine and shall not be processed
                        return;
                    }
                }
                #endregion


                #region Debugger

                if (System.Diagnostics.Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                #endregion

                #region Scanned
                // Buffered offline messages are flushed to the log just before the file is
                // processed.
                if(e.Value is ScannedPdfTransfer
                    && e.Value.TransferType == TransferType.ScannedPdf
                    )
                {
                    if(this.hasInternetConnection(e.Value.ServerUrl))
                    {
                        this.SendOfflineExceptions();
                        ProcessPdf(e.Key,  (ScannedPdfTransfer) e.Value);
                    }
                    else
                    {
                        return;
                    }
                }
                #endregion

                #region Finv

                else if (e.Value is FinvoiceXmlTransfer
                    && e.Value.TransferType == TransferType.FinvoiceXml)
                {
                    if (this.hasInternetConnection(e.Value.ServerUrl))
                    {
                        this.SendOfflineExceptions();
                        ProcessXml(e.Key, (FinvoiceXmlTransfer)e.Value);
                    }
                    else
                    {
                        return;
                    }
                }

                #endregion

            }
            catch (Exception ex)
            {
                LoggerManager.WriteEntry("OnDoWork: " + ex.ToString());
            }
        }
        /// <summary>
        /// Reads a barcode from the PDF into an InvoiceDocument, sends the file together with it,
        /// and commits the file to the archive only when the send does not throw. A failure
        /// quarantines the file and logs the error once for that quarantine. The archive purge runs
        /// whatever the outcome.
        /// </summary>
        public void ProcessPdf(string pdfFileName, ScannedPdfTransfer transfer)
        {
            // Thrown for a null or empty name; the catch in OnDoWork logs it.
            if (string.IsNullOrEmpty(pdfFileName))
                throw new ArgumentNullException("fileName");

            // Files that are missing, too recent or empty are left untouched for a later scan or
            // event.
            if (!this.isFileOkToSend(pdfFileName, transfer.ServerUrl))
            {
                return;
            }

            LoggerManager.WriteEntry(Resources.StartingToProcessFile, this.ServiceName, pdfFileName);
            
            // Example: C:\in\scan.pdf archives into C:\in\sent.
            string archiveDirectory = ArchiveDirectory(pdfFileName);

            using (FileArchiveEngine archiveEngine = new FileArchiveEngine(archiveDirectory))
            {
                Stream stream = null;

                try
                {
                    // Do not use locking mechanisms on the file, just allocated it.
                    stream = archiveEngine.Allocate(pdfFileName, true);

                    InvoiceDocument invoice = new InvoiceDocument();

                    BarcodeTranslatorEngine translator = new BarcodeTranslatorEngine();
                    // A missing barcode is only logged; the file is still sent.
                    translator.Translate(stream, invoice);

                    #region Success conditions

                    if (!string.IsNullOrEmpty(invoice.Barcode))
                    {
                        LoggerManager.WriteEntry(Resources.FoundBarcode, this.ServiceName, invoice.Barcode);
                    }
                    else
                    {
                        LoggerManager.WriteEntry(Resources.FoundBarcodeNo, this.ServiceName);
                    }

                    int documentCount = InvoiceLetterWrapper.Send(transfer, stream, invoice);

                    LoggerManager.WriteEntry(Resources.FileSentSuccesfully, this.ServiceName, documentCount);

                    // Reached only when Send returns without throwing, so a failed file is never
                    // committed.
                    archiveEngine.Commit(pdfFileName);

                    #endregion
                }
                #region Failure conditions

                catch (ResponseException exception)
                {
                    // setInQuarantine returns true only for a file that exists and was not already
                    // quarantined, so the error is written once per quarantine period.
                    if (this.setInQuarantine(pdfFileName, exception.ToString()))
                    { // write exception
                        this.writeException(transfer.ServerUrl, pdfFileName, exception.ToString());
                    }
                }
                catch (Exception exception)
                {
                    if (this.setInQuarantine(pdfFileName, exception.ToString()))
                    {// write exception
                        this.writeException(transfer.ServerUrl, pdfFileName, exception.ToString());
                    }
                }

                #endregion

                finally
                {
                    // Disposed before Purge runs, so the stream is not held open during archive
                    // cleanup.
                    if (stream != null)
                        stream.Dispose();
                }



                // Runs after every attempt, success or failure, removing archive entries older
                // than settings_purgeFileArchiveInDays.
                archiveEngine.Purge(this.settings_purgeFileArchiveInDays);

                foreach (string fileName in archiveEngine.GetPurgedFiles())
                {
                    LoggerManager.WriteEntry(Resources.ArchiveDaysDeleteFile, this.settings_purgeFileArchiveInDays, fileName);
                }
            }
        }
        /// <summary>
        /// Sends a Finvoice XML file on its own, or hands off to ProcessXmlAndPdf when the transfer
        /// requires a PDF; commit, quarantine and purge follow the same pattern as ProcessPdf.
        /// </summary>
        public void ProcessXml(string xmlFileName, FinvoiceXmlTransfer transfer)
        {

            if (!this.isFileOkToSend(xmlFileName, transfer.ServerUrl))
            {
                return;
            }
            
            var archiveDirectory = ArchiveDirectory(xmlFileName);

            #region Attempt to find corresponding PDF? - Move along if so

            // With RequirePdf set the XML waits: if the same-named PDF is missing, too new or
            // empty, nothing is sent and the XML is retried on a later scan or event. Example:
            // C:\in\inv01.xml looks for C:\in\inv01.pdf.
            if (transfer.RequirePdf)
            {
                // Attempt to find the pdf file and load it.
                // Failing this, move on to test next pdf file
                var fileName = Path.ChangeExtension(xmlFileName, ".pdf");

                if (this.isFileOkToSend(fileName, transfer.ServerUrl))
                {
                    this.ProcessXmlAndPdf(xmlFileName, fileName, transfer);
                    return;
                }

                return;
            }

            #endregion

            LoggerManager.WriteEntry(Resources.SendingFile, this.ServiceName, xmlFileName);

            int documentCount = 0;

            using (FileArchiveEngine archiveEngine = new FileArchiveEngine(archiveDirectory))
            {
                Stream xmlFileStream = null;

                try
                {
                    // Do not use locking mechanisms on the file, just allocated it.
                    xmlFileStream = archiveEngine.Allocate(xmlFileName, true);

                    // No PDF stream is passed on this path.
                    documentCount = InvoiceLetterWrapper.Send(xmlFileStream, null, transfer);

                    LoggerManager.WriteEntry(Resources.FileSentSuccesfully, this.ServiceName, documentCount);

                    archiveEngine.Commit(xmlFileName);
                }
                catch (ResponseException exception)
                {
                    if (this.setInQuarantine(xmlFileName, exception.ToString()))
                    { // write exception
                        this.writeException(transfer.ServerUrl, xmlFileName, exception.ToString());
                    }
                }
                catch (Exception exception)
                {
                    if (this.setInQuarantine(xmlFileName, exception.ToString()))
                    {// write exception
                        this.writeException(transfer.ServerUrl, xmlFileName, exception.ToString());
                    }
                }
                finally
                {
                    if (xmlFileStream != null)
                        xmlFileStream.Dispose();
                }

                // Purge archive:
                archiveEngine.Purge(this.settings_purgeFileArchiveInDays);

                foreach (string fileName in archiveEngine.GetPurgedFiles())
                {
                    LoggerManager.WriteEntry(Resources.ArchiveDaysDeleteFile, this.settings_purgeFileArchiveInDays, fileName);
                }
            }
        }

        /// <summary>
        /// Sends the XML and its matching PDF together and commits both only after a successful
        /// send; on failure each file is quarantined and logged on its own. The archive directory
        /// comes from the XML, which shares the PDF's folder because only the extension differs.
        /// </summary>
        private void ProcessXmlAndPdf(string xmlFileName, string pdfFileName, FinvoiceXmlTransfer transfer)
        {
            var archiveDirectory = ArchiveDirectory(xmlFileName);

            int documentCount = 0;

            LoggerManager.WriteEntry(Resources.SendingFileWithFile
               , this.ServiceName
               , xmlFileName
               , pdfFileName
               );

            if (!string.IsNullOrEmpty(transfer.FinvoiceIdentifier))
                LoggerManager.WriteEntry(Resources.UsingFinvoiceIdentifier,
                    this.ServiceName, transfer.FinvoiceIdentifier);

            using (FileArchiveEngine archiveEngine = new FileArchiveEngine(archiveDirectory))
            {

                Stream xmlFileStream = null;
                Stream pdfFileStream = null;

                try
                {
                    // Do not use locking mechanisms on the file, just allocated it.
                    xmlFileStream = archiveEngine.Allocate(xmlFileName, true);
                    // If this allocation throws, the XML stream opened above is still disposed in
                    // finally and both files go to the catches below.
                    pdfFileStream = archiveEngine.Allocate(pdfFileName, true);

                    documentCount = InvoiceLetterWrapper.Send(xmlFileStream, pdfFileStream, transfer);

                    LoggerManager.WriteEntry(Resources.FileSentSuccesfully, this.ServiceName, documentCount);



                    // commit both xml and pdf.
                    archiveEngine.Commit(xmlFileName);
                    // An exception from either commit reaches the catches below just like a send
                    // failure.
                    archiveEngine.Commit(pdfFileName);
                }
                catch (ResponseException exception)
                {
                    if (this.setInQuarantine(xmlFileName, exception.ToString()))
                    { // write exception
                        this.writeException(transfer.ServerUrl, xmlFileName, exception.ToString());
                    }

                    if (this.setInQuarantine(pdfFileName, exception.ToString()))
                    { // write exception
                        this.writeException(transfer.ServerUrl, pdfFileName, exception.ToString());
                    }
                }
                catch (Exception exception)
                {

                    if (this.setInQuarantine(xmlFileName, exception.ToString()))
                    {// write exception
                        this.writeException(transfer.ServerUrl, xmlFileName, exception.ToString());
                    }

                    if (this.setInQuarantine(pdfFileName, exception.ToString()))
                    {// write exception
                        this.writeException(transfer.ServerUrl, pdfFileName, exception.ToString());
                    }
                }
                finally
                {
                    if (xmlFileStream != null)
                        xmlFileStream.Dispose();
                    if (pdfFileStream != null)
                        pdfFileStream.Dispose();
                }

                // Purge archive:
                archiveEngine.Purge(this.settings_purgeFileArchiveInDays);

                foreach (string fileName in archiveEngine.GetPurgedFiles())
                {
                    LoggerManager.WriteEntry(Resources.ArchiveDaysDeleteFile, this.settings_purgeFileArchiveInDays, fileName);
                }
            }
        }
        #endregion
        #region Utilities
        /// <summary>
        /// Accepts a file only if it exists, is at least settings_delayingProcessingForSeconds old
        /// by its latest timestamp, and is not empty; any exception counts as not ready. Example:
        /// with a 45-second delay, a file touched 30 seconds ago is rejected and one touched 50
        /// seconds ago with content is accepted.
        /// </summary>
        [DebuggerStepThrough]
        private bool isFileOkToSend(string testfileName, string serverurl)
        {
            var isOk = true;
            try
            {
                if (!System.IO.File.Exists(testfileName))
                {
                    isOk = false;
                }
                else
                {
                    double latestSeconds 
                        = (DateTime.Now - Valvovio.IO.File.GetLatestTime(testfileName)).TotalSeconds;
                    


                    if (latestSeconds < this.settings_delayingProcessingForSeconds)
                    {
                        isOk = false;
                    }

                    else
                    {
                        if (Valvovio.IO.File.Length(testfileName) == 0)
                        {
                            isOk = false;
                        }

                        if (Valvovio.IO.File.Length(testfileName) <= 0)
                        {
                            isOk = false;
                        }
                    }

                    // files older than three hours are logged
                    if (latestSeconds > 10800
                        && this.hasInternetConnection(serverurl))
                    {
                        try
                        {
                            // Example: 11000 seconds becomes 03:03:20 in the debug entry; this
                            // logging happens whether or not the file is accepted, and its errors
                            // are swallowed.
                            var ts = new System.TimeSpan(0, 0, (int)latestSeconds);

                            if (!string.IsNullOrEmpty(testfileName))
                                LoggerManager.WriteEntry(LogLevels.Debug,
                                    Resources.FileTooOldException,
                                    DateTime.Now, testfileName, ts);
                        }
                        catch (Exception)
                        { }
                    }
                }
            }
            catch
            {
                isOk = false;
            }
            return isOk;
        }

        /// <summary>
        /// With a connection the error goes straight to the debug log; otherwise it is buffered as
        /// an offline exception for the next flush.
        /// </summary>
        private void writeException(string url, string file, string ex)
        {
            if (this.hasInternetConnection(url))
            {
                LoggerManager.WriteEntry(LogLevels.Debug, file + Environment.NewLine + ex);
            }
            else
            {
                this.addOfflineException(file + Environment.NewLine + ex);
            }
        }

        /// <summary>
        /// Example: C:\in\a.xml gives C:\in\sent; the "sent" folder always sits beside the
        /// processed file.
        /// </summary>
        [DebuggerStepThrough]
        private static string ArchiveDirectory(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fileName), "sent");
        }
        #endregion
        #region OnWorkException
        /// <summary>
        /// Exception callback handed to the work queue alongside OnDoWork. It quarantines the
        /// item's path if not already there, even when the file no longer exists, then logs the
        /// exception; when quarantine is null, the NullReferenceException thrown below lands in
        /// this method's own catch, which still logs the original error.
        /// </summary>
        void OnWorkException(KeyValuePair<string, HttpTransferBase> e, Exception ex)
        {
            string internetExceptionMessage;
            string exceptionMessage;
            try
            {
                if (this.quarantine != null && !this.quarantine.ContainsKey(e.Key))
                {
                    this.quarantine.Add(e.Key, DateTime.Now);

                    LoggerManager.WriteEntry(Resources.FileQuarantined,
                        this.ServiceName, e.Key, this.settings_quarantineTime.TotalMinutes);
                }
                else if (this.quarantine == null)
                {
                    throw new NullReferenceException(Resources.QuarantineIsNotAvailable);
                }

                if (this.hasInternetConnection(e.Value.ServerUrl))
                {
                    LoggerManager.WriteEntry(LogLevels.Debug, "{0}: {1}", this.ServiceName, ex.ToString());
                }
                else
                {
                    internetExceptionMessage = string.Format("{0}: {1}"
                        , this.ServiceName
                        , ex.ToString());

                    LoggerManager.WriteEntry(internetExceptionMessage);
                    this.addOfflineException(internetExceptionMessage);
                }

            }
            catch (Exception)
            {
                if (this.hasInternetConnection(e.Value.ServerUrl))
                {
                    LoggerManager.WriteEntry(LogLevels.Debug, "{0}: {1}", this.ServiceName, ex);
                }
                else
                {
                    exceptionMessage = string.Format("{0}: {1}"
                    , this.ServiceName
                    , ex);
                    
                    LoggerManager.WriteEntry(exceptionMessage);
                    this.addOfflineException(exceptionMessage);
                }
            }
        }

        /// <summary>
        /// Adds an existing, not yet quarantined file with the current time and logs the error plus
        /// a quarantine notice, returning true only in that case. A missing or already quarantined
        /// file returns false with nothing logged, and any failure is buffered as an offline
        /// exception instead of thrown.
        /// </summary>
        private bool setInQuarantine(string filename, string error)
        {
            bool didSetInQuarantine = false;
            try
            {
                if (System.IO.File.Exists(filename))
                {
                    if (this.quarantine != null && !this.quarantine.ContainsKey(filename))
                    {
                        this.quarantine.Add(filename, DateTime.Now);
                        didSetInQuarantine = true;

                        LoggerManager.WriteEntry(error);

                        LoggerManager.WriteEntry(Resources.FileQuarantined,
                            this.ServiceName, filename, this.settings_quarantineTime.TotalMinutes);
                    }
                    else if (this.quarantine == null)
                    {
                        throw new NullReferenceException(Resources.QuarantineIsNotAvailable);
                    }
                }
            }
            catch (Exception x)
            {
                this.addOfflineException(x.ToString());
            }
            return didSetInQuarantine;
        }
        #endregion

        #region private bool hasInternetConnection(string experaUrl)
        private bool hasInternetConnection(string experaUrl)
        {
            return true;
        }
        #endregion

        #region Save connection checks offline
        /// <summary>
        /// Entries beyond 200 are dropped, not rotated, until SendOfflineExceptions empties the
        /// list; each entry is prefixed with the local time.
        /// </summary>
        void addOfflineException(string err)
        {
            if (this.offlineExceptions.Count < 200)
            {
                this.offlineExceptions.Add(DateTime.Now + " : " + err);
            }
        }

        /// <summary>
        /// A failing write stops the loop and is swallowed, and the finally still clears the list,
        /// so the entries after the failure are discarded rather than retried.
        /// </summary>
        void SendOfflineExceptions()
        {
            try
            {
                try
                {
                    foreach (var err in this.offlineExceptions)
                    {
                        LoggerManager.WriteEntry(LogLevels.Debug, err);
                    }
                }
                catch
                {
                }
            }
            finally
            {
                this.offlineExceptions.Clear();
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Disposes the work queue if ServiceStop has not already nulled it, and calls the base
        /// Dispose even if that disposal throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (this.workQueue != null)
                    this.workQueue.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
