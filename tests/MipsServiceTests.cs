/*
 * Starts the MIPS service as a real mono-service process inside a private temporary folder and
 * checks its behaviour from outside. The fixture copies the binaries and patches the service
 * config so mail goes to an SMTP listener. It writes a mips.xml whose transfers point at
 * subfolders and at an Expera.ExperaServer on a free loopback port. All tests share that one
 * running service. They drop files into transfer folders and then poll the service log, the mail
 * text, the server inbox and each folder's sent/ archive until the expected result appears.
 * StopLastOrderer runs the stop test after all the others, and Dispose ends the service through
 * the pid in its lock file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Valvovio.Tests
{
    /// <summary>
    /// Runs the MIPS service from its real start under mono-service, with a mips.xml of its own,
    /// against the Expera stand-in on a loopback port.
    /// </summary>
    public sealed class MipsFixture : IDisposable
    {
        /// <summary>
        /// A new folder per fixture holds everything: binaries, transfer folders, inbox, lock file
        /// and event log, so separate runs share no files.
        /// </summary>
        public readonly string Root = TestFiles.NewFolder();
        /// <summary>
        /// The folder the Expera.ExperaServer is given, and the one InboxFiles reads. Tests find
        /// delivered documents here.
        /// </summary>
        public readonly string Inbox;
        public Expera.ExperaServer Server;
        public DiagnosticsTests.SmtpListener Mail;
        /// <summary>
        /// The service's own working folder, passed to mono-service with -d. It holds the copied
        /// binaries, the patched config, mips.xml and mips.log.
        /// </summary>
        private readonly string exe;
        /// <summary>
        /// Passed to mono-service with -l. Stop reads the service's pid from this file.
        /// </summary>
        private readonly string lockFile;

        public MipsFixture()
        {
            Inbox = Path.Combine(Root, "inbox");
            exe = Path.Combine(Root, "bin");
            lockFile = Path.Combine(Root, "mips.lock");
            Directory.CreateDirectory(exe);
            // Only .dll, .exe and .config files are copied, so the service runs from its own
            // folder and the test's bin folder is left untouched.
            foreach (string file in Directory.GetFiles(TestFiles.Bin).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config")))
                File.Copy(file, Path.Combine(exe, Path.GetFileName(file)));
            // The "missing" transfer gets no folder here, and StartLoadsTheSettings expects the
            // log to report that transfer as not loadable.
            foreach (string folder in new[] { "finvoice", "noid", "withpdf", "scanned", "disabled" })
                Directory.CreateDirectory(Folder(folder));

            // Every transfer gets this same url as its ServerUrl, so every send lands in the one
            // Inbox.
            string url = "http://localhost:" + FreePort() + "/expera/";
            Server = new Expera.ExperaServer(url, Inbox);
            int mailPort = FreePort();
            Mail = new DiagnosticsTests.SmtpListener(mailPort);
            // Inserts a system.net mailSettings section just before the closing configuration tag,
            // so the service's SMTP client sends to the listener's port. The Replace expects that
            // closing tag to appear in the config.
            string config = Path.Combine(exe, "Valvovio.Mips.Xml.Mips.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("</configuration>",
                "<system.net><mailSettings><smtp><network host=\"localhost\" port=\"" + mailPort + "\" /></smtp></mailSettings></system.net></configuration>"));

            // Builds one transfer element. The kind becomes the element name, the title both names
            // the transfer and picks its folder, and extra is raw XML added inside the element.
            Func<string, string, string, string> transfer = (kind, title, extra) =>
                "<" + kind + "><Title>" + title + "</Title><Directory>" + Folder(title) + "</Directory><ServerUrl>" + url + "</ServerUrl>" + extra + "</" + kind + ">";
            // The tests' timings rest on these settings. Quarantine lasts one minute, so a retry
            // needs the 100-second wait below. ProcessDelaySeconds is 1, so the 3–4 second sleeps
            // give several polling rounds. ArchivingDays is 2, so a 3-day-old archived file gets
            // purged.
            File.WriteAllText(Path.Combine(exe, "mips.xml"),
                "<Mips><ProcessingSettings><QuarantineTimeHours>0</QuarantineTimeHours><QuarantineTimeMinutes>1</QuarantineTimeMinutes>" +
                "<ProcessDelaySeconds>1</ProcessDelaySeconds><ArchivingDays>2</ArchivingDays></ProcessingSettings><ValidatorSettings />" +
                "<EmailSettings><Enabled>true</Enabled><Sender>mips@localhost</Sender><Subject>MIPS</Subject><Server>localhost</Server>" +
                "<LogLevels>Information</LogLevels><Recipients><Recipient>admin@localhost</Recipient></Recipients></EmailSettings>" +
                "<Transfers>" +
                transfer("FinvoiceXml", "finvoice", "<FinvoiceIdentifier>003712345678</FinvoiceIdentifier>") +
                transfer("FinvoiceXml", "noid", "") +
                transfer("FinvoiceXml", "withpdf", "<RequirePdf>true</RequirePdf><FinvoiceIdentifier>003712345678</FinvoiceIdentifier>") +
                transfer("ScannedPdf", "scanned", "") +
                transfer("ScannedPdf", "disabled", "<Enabled>false</Enabled>") +
                transfer("ScannedPdf", "missing", "") +
                "</Transfers></Mips>");

            // The launched process is waited for, but readiness is then judged only by the "MIPS:
            // started" log line.
            var start = new ProcessStartInfo("mono-service", "-l:" + lockFile + " -d:" + exe + " Valvovio.Mips.Xml.Mips.exe") { UseShellExecute = false };
            // Mono's local event log type sends the service's event-log writes into a folder under
            // Root.
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Root, "eventlog");
            using (Process process = Process.Start(start))
                process.WaitForExit();
            // Polls for up to the default 60 seconds. On failure the whole log is shown as the
            // message.
            Assert.True(TestFiles.WaitFor(() => Log().Contains("MIPS: started")), Log());
        }

        private static int FreePort()
        {
            // Binding to port 0 makes the OS choose a free port. The probe is stopped at once so
            // the caller can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public string Folder(string title)
        {
            return Path.Combine(Root, title);
        }

        public string Log()
        {
            // Returns an empty string before the log exists, so a Contains check just fails and
            // WaitFor keeps polling. FileShare.ReadWrite lets the test read while the service
            // holds the file open. The text is decoded as UTF-16 (Encoding.Unicode).
            string file = Path.Combine(exe, "mips.log");
            if (!File.Exists(file))
                return string.Empty;
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream, Encoding.Unicode))
                return reader.ReadToEnd();
        }

        public string[] InboxFiles(string extension)
        {
            // Returns file contents rather than names, so tests can assert that an exact document
            // arrived.
            return Directory.GetFiles(Inbox, "*" + extension).Select(File.ReadAllText).ToArray();
        }

        /// <summary>Sends SIGTERM to the service and waits for its process to end.</summary>
        public void Stop()
        {
            // Without a lock file there is no pid to signal, and Stop returns at once.
            if (!File.Exists(lockFile))
                return;
            // int.Parse throws if the lock file holds anything but a number once trimmed.
            int pid = int.Parse(File.ReadAllText(lockFile).Trim());
            using (Process kill = Process.Start("kill", "-TERM " + pid))
                kill.WaitForExit();
            // Waits up to 30 seconds for /proc/<pid> to vanish, which means the process has ended.
            // The result is not checked.
            TestFiles.WaitFor(() => !Directory.Exists("/proc/" + pid), 30);
        }

        public void Dispose()
        {
            // The service is stopped before the server and mail listener close, so it is not
            // sending to them while they shut down.
            Stop();
            Server.Dispose();
            Mail.Stop();
        }
    }

    /// <summary>Runs the stop test last, as it ends the service the others use.</summary>
    public sealed class StopLastOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            // The key is a bool and false sorts before true, so StopEndsTheService goes last.
            // OrderBy is stable, so the other tests keep their relative order.
            return testCases.OrderBy(t => t.TestMethod.Method.Name == "StopEndsTheService");
        }
    }

    /// <summary>
    /// The orderer is found by these type-name and assembly-name strings, so they must match
    /// StopLastOrderer's full name and assembly.
    /// </summary>
    [TestCaseOrderer("Valvovio.Tests.StopLastOrderer", "Valvovio.Tests")]
    public class MipsServiceTests : IClassFixture<MipsFixture>
    {
        /// <summary>
        /// A SOAP/ebXML frame whose {0} is the receiver's PartyId. Tests put it before a Finvoice
        /// to make a framed invoice, or send it alone as a file with no invoice.
        /// </summary>
        internal const string Envelope = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:eb=\"http://www.oasis-open.org/committees/ebxml-msg/schema/msg-header-2_0.xsd\"><SOAP-ENV:Header><eb:MessageHeader><eb:To><eb:PartyId>{0}</eb:PartyId><eb:Role>Receiver</eb:Role></eb:To></eb:MessageHeader></SOAP-ENV:Header><SOAP-ENV:Body/></SOAP-ENV:Envelope>\n";
        /// <summary>
        /// A minimal Finvoice whose {0} is the invoice number, so each test can recognise its own
        /// document in the shared inbox. It declares ISO-8859-15, which Drop uses when writing.
        /// </summary>
        internal const string Finvoice = "<?xml version=\"1.0\" encoding=\"ISO-8859-15\"?>\n<Finvoice Version=\"1.3\"><InvoiceDetails><InvoiceNumber>{0}</InvoiceNumber></InvoiceDetails></Finvoice>\n";

        private readonly MipsFixture mips;

        public MipsServiceTests(MipsFixture mips)
        {
            this.mips = mips;
        }

        private string Drop(string folder, string name, string content)
        {
            string file = Path.Combine(mips.Folder(folder), name);
            // Writes in ISO-8859-15 so the bytes match the Finvoice declaration.
            File.WriteAllText(file, content, Encoding.GetEncoding("iso-8859-15"));
            return file;
        }

        /// <summary>Whether the file has moved to sent/ beside it; the copy there exists from the start of a send.</summary>
        private static bool Sent(string file)
        {
            // Both conditions are needed: the sent/ copy exists from the start of a send, so only
            // the original's absence shows the move is finished.
            return !File.Exists(file) && File.Exists(Path.Combine(Path.GetDirectoryName(file), "sent", Path.GetFileName(file)));
        }

        [Fact]
        public void StartLoadsTheSettings()
        {
            // These messages come from loading the fixture's mips.xml: noid lacks an identifier,
            // disabled has Enabled false, and missing has no folder.
            string log = mips.Log();
            Assert.Contains("Validator: Transfer 'noid' has no FinvoiceIdentifier", log);
            Assert.Contains("MIPS: transfer 'finvoice' loaded", log);
            Assert.Contains("MIPS: transfer 'disabled' is disabled and not loaded", log);
            Assert.Contains("MIPS: transfer 'missing' could not be loaded", log);
            Assert.Contains("MIPS: transfer 'scanned' loaded", log);
            Assert.Contains("MIPS: settings loaded", log);
            // The start mail arrives asynchronously, so it is polled for. The RCPT line proves the
            // configured recipient was used.
            Assert.True(TestFiles.WaitFor(() => mips.Mail.Text.Contains("MIPS: started")), mips.Mail.Text);
            Assert.Contains("RCPT TO:<admin@localhost>", mips.Mail.Text);
        }

        [Fact]
        public void FinvoiceWithItsFrameIsSentAndArchived()
        {
            // An invoice that already has its frame is delivered unchanged, so the inbox must hold
            // exactly this text.
            string content = string.Format(Envelope, "FI123") + string.Format(Finvoice, "framed-1");
            string file = Drop("finvoice", "framed.xml", content);
            Assert.True(TestFiles.WaitFor(() => Sent(file)), mips.Log());
            Assert.Contains(content, mips.InboxFiles(".xml"));
            Assert.Contains("MIPS: file sent, the server took 1 document(s)", mips.Log());
        }

        [Fact]
        public void FinvoiceWithoutFrameGetsOneOrIsQuarantined()
        {
            // The finvoice transfer has identifier 003712345678, so the service wraps a bare
            // invoice in an envelope with that PartyId.
            string file = Drop("finvoice", "bare.xml", string.Format(Finvoice, "bare-1"));
            Assert.True(TestFiles.WaitFor(() => Sent(file)), mips.Log());
            Assert.Contains(mips.InboxFiles(".xml"), x => x.StartsWith("<SOAP-ENV:Envelope") && x.Contains("<eb:PartyId>003712345678</eb:PartyId>") && x.Contains("bare-1"));

            // The noid transfer has no identifier, so it cannot frame the file. The file is
            // quarantined and stays where it was dropped.
            string refused = Drop("noid", "bare.xml", string.Format(Finvoice, "bare-2"));
            // "1 minutes" comes from QuarantineTimeMinutes 1 with QuarantineTimeHours 0.
            string quarantined = "MIPS: file " + refused + " quarantined for 1 minutes";
            Assert.True(TestFiles.WaitFor(() => mips.Log().Contains(quarantined)), mips.Log());
            Assert.Contains("settings file is missing FinvoiceIdentifier", mips.Log());
            Assert.True(File.Exists(refused));
            // Tried again once the quarantine time has passed, and quarantined again.
            Assert.True(TestFiles.WaitFor(() => mips.Log().Split('\n').Count(l => l.Contains(quarantined)) >= 2, 100), mips.Log());
            Assert.True(File.Exists(refused));
        }

        [Fact]
        public void FinvoiceWaitsForItsPdf()
        {
            // The withpdf transfer has RequirePdf, so the XML waits for a PDF with the same base
            // name. After 4 seconds (several 1-second rounds) it has still not been sent.
            string xml = Drop("withpdf", "pair.xml", string.Format(Finvoice, "pair-1"));
            Thread.Sleep(4000);
            Assert.True(File.Exists(xml));
            string pdf = Path.Combine(mips.Folder("withpdf"), "pair.pdf");
            // Once pair.pdf exists, the pair is sent together, and both files move to sent/.
            File.Copy(TestFiles.Data("plain.pdf"), pdf);
            Assert.True(TestFiles.WaitFor(() => Sent(xml) && Sent(pdf)), mips.Log());
            Assert.Contains("MIPS: sending file " + xml + " with " + pdf, mips.Log());
            Assert.Contains("MIPS: using FinvoiceIdentifier 003712345678", mips.Log());
        }

        [Fact]
        public void RefusedFileIsQuarantinedAndOldArchiveIsPurged()
        {
            // A file in the finvoice archive dated three days back, older than ArchivingDays 2, so
            // the purge must delete it.
            string old = Path.Combine(mips.Folder("finvoice"), "sent", "old.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(old));
            File.WriteAllText(old, "old");
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-3));

            // An envelope with no Finvoice is refused with "holds no invoice" and quarantined in
            // place.
            string refused = Drop("finvoice", "empty.xml", string.Format(Envelope, "FI123"));
            // The archive is purged after the attempt, so after the quarantine has been logged.
            Assert.True(TestFiles.WaitFor(() => mips.Log().Contains("MIPS: file " + refused + " quarantined") && mips.Log().Contains("Archived file older than 2 days deleted: " + old)), mips.Log());
            Assert.Contains("The Finvoice file holds no invoice.", mips.Log());
            Assert.True(File.Exists(refused));
            Assert.False(File.Exists(old));
        }

        [Fact]
        public void ScannedPdfsAreSentWithTheirBarcode()
        {
            // Three inputs: invoice.pdf carries a barcode, plain.pdf has none but is still sent,
            // and "no pdf" is not a PDF and gets quarantined.
            string scan = Path.Combine(mips.Folder("scanned"), "scan.pdf");
            string plain = Path.Combine(mips.Folder("scanned"), "plain.pdf");
            string broken = Path.Combine(mips.Folder("scanned"), "broken.pdf");
            File.Copy(TestFiles.Data("invoice.pdf"), scan);
            File.Copy(TestFiles.Data("plain.pdf"), plain);
            File.WriteAllText(broken, "no pdf");
            Assert.True(TestFiles.WaitFor(() => Sent(scan) && Sent(plain) && mips.Log().Contains("MIPS: file " + broken + " quarantined")), mips.Log());
            Assert.Contains("MIPS: found barcode " + ValvovioTests.Barcode, mips.Log());
            Assert.Contains("MIPS: no barcode found", mips.Log());
            // The barcode found in the scan is delivered as its own .barcode document holding
            // exactly that text.
            Assert.Contains(ValvovioTests.Barcode, mips.InboxFiles(".barcode"));
            Assert.True(File.Exists(broken));
        }

        [Fact]
        public void StopEndsTheService()
        {
            // After Stop, a valid framed invoice dropped in the folder is left alone for 3
            // seconds, which is longer than several 1-second rounds.
            mips.Stop();
            Assert.Contains("MIPS: stopping", mips.Log());
            Assert.Contains("MIPS: stopped", mips.Log());
            string file = Drop("finvoice", "late.xml", string.Format(Envelope, "FI123") + string.Format(Finvoice, "late"));
            Thread.Sleep(3000);
            Assert.True(File.Exists(file));
        }
    }
}
