/*
 * Exercises the Valvovio.Diagnostics loggers through their public members: LoggerManager passing
 * entries to the file loggers attached to it until they are released, level filtering through
 * LogLevels, the archiving and pruning of log files, EventLogLogger's mapping of levels to event
 * log entry types, and EmailLogger sending mail to an in-process SMTP listener. The helpers send
 * the event log into a temporary folder and record the SMTP conversation, so each test can read
 * back what a logger produced. Parallel test runs are turned off for the whole assembly because
 * these tests share process-wide things: an environment variable, the static LoggerManager calls
 * and a fixed TCP port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Valvovio.Diagnostics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valvovio.Tests
{
    public class DiagnosticsTests
    {
        /// <summary>
        /// On Mono, a MONO_EVENTLOG_TYPE value of the form local:&lt;folder&gt; makes
        /// System.Diagnostics.EventLog keep its entries as files under that folder, so no system
        /// event log is needed. The variable holds for the whole process, and the folder is a fixed
        /// path under the temp folder.
        /// </summary>
        internal static string UseLocalEventLog()
        {
            string dir = Path.Combine(Path.GetTempPath(), "valvovio-tests", "eventlog");
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
            return dir;
        }

        /// <summary>
        /// Formats each Application log entry written by the given source as "EntryType: Message",
        /// using the EventLogEntryType name; an Information entry with the text info reads
        /// "Information: info". Entries keep the order the log returns them in, and the tests
        /// compare that order against the order of the writes.
        /// </summary>
        internal static string[] EventLogMessages(string source)
        {
            using (var log = new EventLog("Application"))
                return log.Entries.Cast<EventLogEntry>().Where(e => e.Source == source).Select(e => e.EntryType + ": " + e.Message).ToArray();
        }

        /// <summary>
        /// The app logger takes only Information and Error, while the mips logger takes every
        /// level. Both are attached for the three writes only, so the write made after release must
        /// reach neither.
        /// </summary>
        [Fact]
        public void LoggerManagerWritesToFileLoggers()
        {
            string dir = TestFiles.NewFolder();
            // FileLogger names its file app_ plus the day as yyyyMMdd, so the expected file name
            // is built from the same clock.
            string today = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            var fileLogger = new FileLogger("app", dir) { LogLevels = LogLevels.Information | LogLevels.Error };
            var mipsLogger = new FileLogger2("mips", dir);
            string yesterday = DateTime.Now.AddDays(-1).ToString("dd.MM.yyyy");
            // Seeds mips.log as FileLogger2 would have left it the day before: a first line
            // holding the day as dd.MM.yyyy, then an entry, all in UTF-16. The test expects the
            // first new write to move this file to mips_<yesterday as yyyyMMdd>.log and to start a
            // fresh mips.log that begins with today's date line.
            File.WriteAllText(Path.Combine(dir, "mips.log"), yesterday + Environment.NewLine + "old line" + Environment.NewLine, Encoding.Unicode);
            LoggerManager.Attach(fileLogger);
            LoggerManager.Attach(mipsLogger);
            try
            {
                // The two overloads without a level must pass the Information|Error filter,
                // because their text has to reach the app file. The Warning entry is filtered out
                // there but still has to reach the mips log.
                LoggerManager.WriteEntry("plain");
                LoggerManager.WriteEntry("formatted {0}", 42);
                LoggerManager.WriteEntry(LogLevels.Warning, "warned {0}", "x");
            }
            finally
            {
                // Releasing in finally keeps a failed write from leaving these loggers attached to
                // the shared LoggerManager for later tests.
                LoggerManager.Release(fileLogger);
                LoggerManager.Release(mipsLogger);
            }
            // This entry is written after both releases. The exact three-line comparison of the
            // mips log below shows that it reached neither logger.
            LoggerManager.WriteEntry("after release");

            string app = File.ReadAllText(Path.Combine(dir, "app_" + today + ".log"));
            Assert.Contains(": plain", app);
            Assert.Contains(": formatted 42", app);
            Assert.DoesNotContain("warned", app);

            string[] mips = File.ReadAllLines(Path.Combine(dir, "mips.log"));
            Assert.Equal(DateTime.Now.ToString("dd.MM.yyyy"), mips[0]);
            // Every entry line starts with a 19-character prefix ahead of the message, which
            // Substring(19) strips. The messages must appear exactly in write order, with no
            // after-release entry.
            Assert.Equal(new[] { "plain", "formatted 42", "warned x" }, mips.Skip(1).Select(l => l.Substring(19)).ToArray());
            string archived = Path.Combine(dir, "mips_" + DateTime.Now.AddDays(-1).ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
            Assert.Contains("old line", File.ReadAllText(archived));

            // A cutoff one minute ahead covers the app file that was just written, so it is
            // deleted. The mips archive stays, which shows that each logger deletes only its own
            // files.
            fileLogger.DeleteLogFiles(DateTime.Now.AddMinutes(1));
            Assert.False(File.Exists(Path.Combine(dir, "app_" + today + ".log")));
            Assert.True(File.Exists(archived));
            // The archive's name carries yesterday's date, yet a cutoff one minute in the past
            // keeps it. So its age is judged by the file's own timestamps, which come from this
            // run, and not by the date in its name. Only a cutoff in the future removes it, and
            // even then the live mips.log is kept.
            mipsLogger.DeleteLogFiles(DateTime.Now.AddMinutes(-1));
            Assert.True(File.Exists(archived));
            mipsLogger.DeleteLogFiles(DateTime.Now.AddMinutes(1));
            Assert.False(File.Exists(archived));
            Assert.True(File.Exists(Path.Combine(dir, "mips.log")));
        }

        /// <summary>
        /// Each single LogLevels flag maps to an EventLogEntryType: AuditSuccess becomes
        /// SuccessAudit and AuditFailure becomes FailureAudit. LogLevels.Any writes no entry at
        /// all, and an empty message throws ArgumentNullException. The source gets a random suffix
        /// because the local log folder is a fixed path that stays after the run, so entries from
        /// earlier runs must not match.
        /// </summary>
        [Fact]
        public void EventLogLoggerWritesSingleLevels()
        {
            UseLocalEventLog();
            string source = "ValvovioTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var logger = new EventLogLogger(source);
            logger.WriteEntry("info", LogLevels.Information);
            logger.WriteEntry("success", LogLevels.AuditSuccess);
            logger.WriteEntry("warning", LogLevels.Warning);
            logger.WriteEntry("failure", LogLevels.AuditFailure);
            logger.WriteEntry("error", LogLevels.Error);
            logger.WriteEntry("any", LogLevels.Any);
            Assert.Equal(new[] { "Information: info", "SuccessAudit: success", "Warning: warning", "FailureAudit: failure", "Error: error" }, EventLogMessages(source));
            Assert.Throws<ArgumentNullException>(() => logger.WriteEntry("", LogLevels.Error));
        }

        [Fact]
        public void EmailLoggerSendsToEveryRecipient()
        {
            // The listener must be up before the logger writes. Port 52525 on the loopback is
            // fixed, so only one test can hold it at a time.
            var server = new SmtpListener(52525);
            // The arguments are sender, subject, server host and then any number of recipients.
            // With LogLevels limited to Error, the Information entry below must send no mail.
            var logger = new EmailLogger("mips@localhost", "MIPS error", "localhost", "a@localhost", "b@localhost") { LogLevels = LogLevels.Error };
            logger.WriteEntry("invoice quarantined", LogLevels.Error);
            logger.WriteEntry("only information", LogLevels.Information);
            // Stop ends the server thread before the record is read, so the logger's conversation
            // is complete, or else the five-second wait has run out.
            string mail = server.Stop();
            // One RCPT TO line must appear for each recipient. The subject and the message arrive
            // in the DATA section, which the listener records line by line like any command.
            Assert.Contains("MAIL FROM:<mips@localhost>", mail);
            Assert.Contains("RCPT TO:<a@localhost>", mail);
            Assert.Contains("RCPT TO:<b@localhost>", mail);
            Assert.Contains("Subject: MIPS error", mail);
            Assert.Contains("invoice quarantined", mail);
            Assert.DoesNotContain("only information", mail);
        }

        /// <summary>A minimal SMTP server on the loopback that records what the client says.</summary>
        public sealed class SmtpListener
        {
            private readonly TcpListener _listener;
            /// <summary>
            /// Holds every line the client sends, commands and message body alike. It is locked on
            /// every access because the server thread appends to it while the test thread reads it.
            /// </summary>
            private readonly StringBuilder _log = new StringBuilder();
            private readonly Thread _thread;

            /// <summary>
            /// Binds to the loopback only and starts serving at once. The thread is a background
            /// thread, so one left running cannot keep the test process alive.
            /// </summary>
            public SmtpListener(int port)
            {
                _listener = new TcpListener(IPAddress.Loopback, port);
                _listener.Start();
                _thread = new Thread(Serve) { IsBackground = true };
                _thread.Start();
            }

            /// <summary>
            /// Serves one client at a time. It greets with 220, answers 354 to DATA and then takes
            /// every line as message body until a lone ".", answers 221 to QUIT and hangs up, and
            /// answers 250 to anything else. For example, EHLO, MAIL FROM, RCPT TO, DATA, body
            /// lines, ".", QUIT get 250, 250, 250, 354, no reply, 250, 221. Body lines are only
            /// recorded, so a body line that starts with QUIT ends nothing.
            /// </summary>
            private void Serve()
            {
                // The loop ends only through an exception: Stop closes the listening socket, the
                // blocked AcceptTcpClient then throws, and the catches below end the thread
                // quietly.
                try
                {
                    while (true)
                    {
                        using (var client = _listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        using (var reader = new StreamReader(stream, Encoding.ASCII))
                        using (var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                        {
                            writer.WriteLine("220 localhost");
                            string line;
                            bool data = false;
                            // ReadLine gives null when the client closes the connection without
                            // QUIT, and that also ends the session.
                            while ((line = reader.ReadLine()) != null)
                            {
                                lock (_log) _log.AppendLine(line);
                                if (data)
                                {
                                    if (line == ".") { data = false; writer.WriteLine("250 OK"); }
                                }
                                else if (line.StartsWith("DATA")) { data = true; writer.WriteLine("354 go on"); }
                                else if (line.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                                else writer.WriteLine("250 OK");
                            }
                        }
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
            }

            /// <summary>
            /// Reads the record so far without stopping the server.
            /// </summary>
            public string Text
            {
                get { lock (_log) return _log.ToString(); }
            }

            /// <summary>
            /// Stopping the listener does not close a client connection that is already open. If a
            /// session is still waiting in ReadLine, Join gives up after five seconds and the
            /// record is returned as it stands.
            /// </summary>
            public string Stop()
            {
                _listener.Stop();
                _thread.Join(5000);
                lock (_log) return _log.ToString();
            }
        }
    }
}
