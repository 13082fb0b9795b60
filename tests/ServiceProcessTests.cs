/*
 * Tests the Valvovio.ServiceProcess base classes in-process, with no service host. Small nested
 * subclasses expose the protected OnStart, OnPause, OnContinue and OnStop calls and record what
 * the overridden hooks see. ServiceBase is checked for its status moves and event-log messages.
 * EndlessLoopService is checked for repeating Execute until paused. FileSystemWatcherService is
 * checked as a dictionary of watchers whose events are forwarded only while running.
 * WorkSchedulerService is checked for running work at each NextOccurence and surviving a failed
 * run. ServiceInstaller is checked for the installers it builds. Each service gets a random name
 * so its event-log entries stay separate.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Valvovio.ServiceProcess;
using Xunit;

namespace Valvovio.Tests
{
    public class ServiceProcessTests
    {
        /// <summary>
        /// Each hook records ServiceStatus at entry, which shows the in-between state the base
        /// class sets before calling it.
        /// </summary>
        private sealed class PlainService : Valvovio.ServiceProcess.ServiceBase
        {
            public readonly List<string> Calls = new List<string>();
            public bool FailStart;

            public PlainService(string name) : base(name) { }
            /// <summary>
            /// Exposes the protected ServiceStatus so tests can assert status between calls.
            /// </summary>
            public ServiceStatus Status { get { return ServiceStatus; } }
            public void Start() { OnStart(new string[0]); }
            public void Pause() { OnPause(); }
            public void Continue() { OnContinue(); }
            public void Stop() { OnStop(); }
            /// <summary>
            /// When FailStart is set, the start hook throws after recording, which tests how the
            /// base class handles a failed start.
            /// </summary>
            protected override void ServiceStart(string[] args) { Calls.Add("start " + ServiceStatus); if (FailStart) throw new InvalidOperationException("no start"); }
            protected override void ServicePause() { Calls.Add("pause " + ServiceStatus); }
            protected override void ServiceContinue() { Calls.Add("continue " + ServiceStatus); }
            protected override void ServiceStop() { Calls.Add("stop " + ServiceStatus); }
        }

        private static string NewServiceName()
        {
            // Eight hex characters from a GUID make each service name, and so its event-log
            // source, unique per test.
            return "ValvovioService" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        [Fact]
        public void ServiceBaseMovesStatusAndLogs()
        {
            DiagnosticsTests.UseLocalEventLog();
            var service = new PlainService(NewServiceName());
            Assert.Equal(ServiceStatus.Stopped, service.Status);
            service.Start();
            Assert.Equal(ServiceStatus.Running, service.Status);
            service.Pause();
            Assert.Equal(ServiceStatus.Paused, service.Status);
            service.Continue();
            Assert.Equal(ServiceStatus.Running, service.Status);
            service.Stop();
            Assert.Equal(ServiceStatus.Stopped, service.Status);
            // Each hook sees the transitional status: Starting, Pausing, Resuming, Stopping.
            // Afterwards the status has moved to Running, Paused, Running and Stopped.
            Assert.Equal(new[] { "start Starting", "pause Pausing", "continue Resuming", "stop Stopping" }, service.Calls);
            var messages = DiagnosticsTests.EventLogMessages(service.ServiceName);
            Assert.Equal("Information: Service " + service.ServiceName + " is starting.", messages.First());
            Assert.Equal("Information: Service " + service.ServiceName + " stopped succesfully.", messages.Last());
            // The four transitions write exactly eight entries, starting with the "is starting"
            // message and ending with the stop message. The message text is matched as written.
            Assert.Equal(8, messages.Length);
            // Equals against an object of another type returns false rather than throwing.
            Assert.False(default(Valvovio.ServiceProcess.SessionChangeDescription).Equals("x"));

            var failing = new PlainService(NewServiceName()) { FailStart = true };
            // The hook's exception reaches the caller and the status stays Starting instead of
            // moving to Running, with an Error entry logged.
            Assert.Throws<InvalidOperationException>(() => failing.Start());
            Assert.Equal(ServiceStatus.Starting, failing.Status);
            Assert.StartsWith("Error: Exception occured while starting service", DiagnosticsTests.EventLogMessages(failing.ServiceName).Last());
        }

        private sealed class LoopService : EndlessLoopService
        {
            public int Count;
            public LoopService() : base(NewServiceName(), 20) { CanPauseAndContinue = true; }
            public void Start() { OnStart(new string[0]); }
            public void Pause() { OnPause(); }
            public void Stop() { OnStop(); }
            /// <summary>
            /// Interlocked is used because Execute runs on the loop's thread while the test reads
            /// Count.
            /// </summary>
            protected override void Execute() { Interlocked.Increment(ref Count); }
        }

        [Fact]
        public void EndlessLoopServiceExecutesWhileRunning()
        {
            var service = new LoopService();
            service.Start();
            Thread.Sleep(300);
            service.Pause();
            int paused = service.Count;
            // After 300 ms of running there must be at least three runs. Pause then halts further
            // runs: Count is unchanged 100 ms later and after Stop.
            Assert.True(paused > 2, "executed " + paused);
            Thread.Sleep(100);
            Assert.Equal(paused, service.Count);
            service.Stop();
            Assert.Equal(paused, service.Count);
        }

        private sealed class WatcherService : FileSystemWatcherService<string>
        {
            public readonly List<string> Events = new List<string>();
            /// <summary>
            /// The 2 passed here comes back as Interval 2000, as asserted below.
            /// </summary>
            public WatcherService() : base(NewServiceName(), 2) { }
            public int LoopInterval { get { return Interval; } }
            public void Start() { OnStart(new string[0]); }
            public void Stop() { OnStop(); }
            protected override void Execute() { }
            protected override void ItemChanged(KeyValuePair<FileSystemWatcher, string> sender, FileSystemEventArgs e)
            {
                // Watcher events arrive on other threads, so both handlers lock Events.
                lock (Events) Events.Add(sender.Value + " " + e.ChangeType + " " + e.Name);
            }
            protected override void ItemRenamed(KeyValuePair<FileSystemWatcher, string> sender, RenamedEventArgs e)
            {
                lock (Events) Events.Add(sender.Value + " renamed " + e.OldName + " " + e.Name);
            }
            /// <summary>
            /// Distinct hides duplicate reports of one change, so tests check which events
            /// happened, not how often.
            /// </summary>
            public string[] Seen() { lock (Events) return Events.Distinct().ToArray(); }
        }

        [Fact]
        public void FileSystemWatcherServiceRaisesWhileRunning()
        {
            string dir = TestFiles.NewFolder();
            var service = new WatcherService();
            Assert.Equal(2000, service.LoopInterval);
            var watcher = new FileSystemWatcher(dir, "*.xml");
            service.Add(watcher, "inbox");
            // A second watcher on the same directory and filter is refused with an
            // ArgumentException. The message text is asserted word for word.
            var ex = Assert.Throws<ArgumentException>(() => service.Add(new FileSystemWatcher(dir, "*.xml"), "again"));
            Assert.Equal("Could not add directory '" + dir + "' with filter '*.xml' to list of watched objects because is it is already monitored.", ex.Message);
            var pdf = new FileSystemWatcher(dir, "*.pdf");
            service.Add(pdf, "pdf");
            // Two entries means the refused watcher was not added.
            Assert.Equal(2, service.Count);
            Assert.Equal("inbox", service[watcher]);
            string value;
            Assert.True(service.TryGetValue(watcher, out value));
            // A null key makes TryGetValue return false rather than throw.
            Assert.False(service.TryGetValue(null, out value));
            // Contains matches on the watcher key alone: the pair's value "other" differs from
            // "inbox", yet the pair is found.
            Assert.True(service.Contains(new KeyValuePair<FileSystemWatcher, string>(watcher, "other")));
            Assert.Throws<NotSupportedException>(() => service.CopyTo(new KeyValuePair<FileSystemWatcher, string>[2], 0));

            // Watchers added before Start forward nothing, so this file creates no events.
            File.WriteAllText(Path.Combine(dir, "before.xml"), "x");
            Thread.Sleep(300);
            Assert.Empty(service.Seen());

            service.Start();
            File.WriteAllText(Path.Combine(dir, "a.xml"), "x");
            TestFiles.WaitFor(() => service.Seen().Contains("inbox Created a.xml"), 5);
            File.Move(Path.Combine(dir, "a.xml"), Path.Combine(dir, "b.xml"));
            // Mono's watcher may report a rename as the new name created and the old one deleted.
            Func<bool> renamed = () => service.Seen().Contains("inbox renamed a.xml b.xml") || service.Seen().Contains("inbox Created b.xml");
            TestFiles.WaitFor(renamed, 5);
            Assert.Contains("inbox Created a.xml", service.Seen());
            Assert.True(renamed());
            Assert.DoesNotContain(service.Seen(), e => e.StartsWith("pdf"));
            // A watcher removed and added again raises each event once.
            service.Remove(pdf);
            service.Add(pdf, "pdf again");
            File.WriteAllText(Path.Combine(dir, "d.pdf"), "x");
            TestFiles.WaitFor(() => service.Seen().Contains("pdf again Created d.pdf"), 5);
            Thread.Sleep(300);
            // Exactly one entry proves the earlier handler was unhooked on Remove and was not
            // hooked twice.
            lock (service.Events) Assert.Single(service.Events, e => e == "pdf again Created d.pdf");

            service.Stop();
            // Stop removes every watcher, so Count is 0 and a later file creates no events.
            Assert.Equal(0, service.Count);
            int seen = service.Seen().Length;
            File.WriteAllText(Path.Combine(dir, "c.xml"), "x");
            Thread.Sleep(300);
            Assert.Equal(seen, service.Seen().Length);
        }

        private sealed class SchedulerService : WorkSchedulerService
        {
            public readonly List<DateTime> Runs = new List<DateTime>();
            public bool Finished;
            public bool FailFirst;
            public SchedulerService() : this(NewServiceName()) { }
            /// <summary>
            /// Every schedule asks for the next run 300 ms after the moment NextOccurence is
            /// called.
            /// </summary>
            public SchedulerService(string name) : base(name, ExecuteMode.Immediate) { }
            // The test host swallows a finalizer's exception that would end a real process.
            public static readonly List<Exception> DisposeFaults = new List<Exception>();
            protected override void Dispose(bool disposing)
            {
                try { base.Dispose(disposing); }
                catch (Exception e) { lock (DisposeFaults) DisposeFaults.Add(e); }
            }
            public void Start() { OnStart(new string[0]); }
            public void Stop() { OnStop(); }
            protected override DateTime NextOccurence() { return DateTime.Now.AddMilliseconds(300); }
            protected override void ExecuteWork()
            {
                lock (Runs) Runs.Add(DateTime.Now);
                // Only the first run throws when FailFirst is set, so later runs show the
                // scheduler carries on.
                if (FailFirst && Runs.Count == 1)
                    throw new InvalidOperationException("failed run");
                // Finished is false during the 200 ms of work. Asserting it true right after Stop
                // shows Stop waits for a running job to finish.
                Finished = false;
                Thread.Sleep(200);
                Finished = true;
            }
        }

        [Fact]
        public void WorkSchedulerServiceRunsAtEachOccurence()
        {
            var service = new SchedulerService();
            DateTime started = DateTime.Now;
            service.Start();
            Thread.Sleep(700);
            // No run happens within 700 ms of Start. The first falls 900–1500 ms after Start, and
            // the next 450–900 ms after that.
            lock (service.Runs) Assert.Empty(service.Runs);
            TestFiles.WaitFor(() => { lock (service.Runs) return service.Runs.Count >= 2; }, 5);
            service.Stop();
            Assert.True(service.Finished);
            lock (service.Runs)
            {
                Assert.InRange((service.Runs[0] - started).TotalMilliseconds, 900, 1500);
                Assert.InRange((service.Runs[1] - service.Runs[0]).TotalMilliseconds, 450, 900);
            }

            // A refused name leaves a half-built service whose finalizer must not throw.
            var refused = new Thread(() => Assert.Throws<ArgumentNullException>(() => new SchedulerService("")));
            refused.Start();
            refused.Join();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            lock (SchedulerService.DisposeFaults) Assert.Empty(SchedulerService.DisposeFaults);

            // A failed run is logged and the next one still comes.
            DiagnosticsTests.UseLocalEventLog();
            var failing = new SchedulerService { FailFirst = true };
            failing.Start();
            // A second run after the failed first one shows the failure did not stop the
            // scheduler.
            Assert.True(TestFiles.WaitFor(() => { lock (failing.Runs) return failing.Runs.Count >= 2; }, 5));
            failing.Stop();
            // The failed run's exception is logged as an Error entry that starts with its type and
            // message.
            Assert.Contains(DiagnosticsTests.EventLogMessages(failing.ServiceName), m => m.StartsWith("Error: System.InvalidOperationException: failed run"));
        }

        private sealed class MipsLikeInstaller : Valvovio.ServiceProcess.ServiceInstaller
        {
            /// <summary>
            /// The base class puts a ServiceProcessInstaller at index 0. AddServiceInstaller adds a
            /// System.ServiceProcess.ServiceInstaller carrying the given name and start mode.
            /// </summary>
            public MipsLikeInstaller() : base(ServiceAccount.LocalSystem)
            {
                AddServiceInstaller("Mips", "MIPS", "Sends invoices", ServiceStartMode.Automatic);
            }
        }

        [Fact]
        public void ServiceInstallerAddsItsInstallers()
        {
            var installer = new MipsLikeInstaller();
            Assert.IsType<ServiceProcessInstaller>(installer.Installers[0]);
            var service = Assert.IsType<System.ServiceProcess.ServiceInstaller>(installer.Installers[1]);
            Assert.Equal("Mips", service.ServiceName);
            Assert.Equal(ServiceStartMode.Automatic, service.StartType);
            // Mono does not implement ManagedInstallerClass, so both report failure.
            Assert.False(Valvovio.ServiceProcess.ServiceInstaller.InstallService(typeof(MipsLikeInstaller).Assembly));
            Assert.False(Valvovio.ServiceProcess.ServiceInstaller.UninstallService(typeof(MipsLikeInstaller).Assembly));
        }
    }
}
