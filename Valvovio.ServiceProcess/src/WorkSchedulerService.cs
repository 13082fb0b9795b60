/*
 * Runs ExecuteWork on a schedule given by NextOccurence, replacing the inherited polling loop.
 * ServiceStart attaches and arms a one-shot timer. Each elapse starts a fresh worker thread, and
 * that thread re-arms the timer once the work ends. ServiceStart and ServiceStop do not call the
 * base versions, so the loop thread of EndlessLoopService is never created and the sealed, empty
 * Execute never runs.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using Valvovio.ServiceProcess;

namespace Valvovio.ServiceProcess
{
    /// <summary>
    /// Immediate runs the first job about one second after start; AfterDelay waits until the first
    /// NextOccurence.
    /// </summary>
    public enum ExecuteMode
    {
        Immediate,
        AfterDelay
    }
    
    [CLSCompliant(false)]
    public abstract class WorkSchedulerService : EndlessLoopService
    {
        #region Fields
        private bool _isFirstRun = true;
        
        private System.Timers.Timer _timer = null;
        private Thread _workerThread = null;
        private ExecuteMode _startMode;
        #endregion

        #region Constructor
        protected WorkSchedulerService(string serviceName, ExecuteMode startMode)
            : base(serviceName, 300)
        {
            _startMode = startMode;
            this._timer = new System.Timers.Timer();
            // With AutoReset off, each Start fires the timer once; SetNextRuntime re-arms it after
            // every run.
            this._timer.AutoReset = false;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Must return a time later than now, because the difference becomes the timer interval in
        /// milliseconds and the timer accepts only positive values.
        /// </summary>
        protected abstract DateTime NextOccurence();
        protected abstract void ExecuteWork();
        #endregion

        #region EndlessLoopService implementation

        protected override void ServiceStart(string[] args)
        {
            this._timer.Elapsed += new ElapsedEventHandler(StartTaskWorker);
            SetNextRuntime();
        }

        protected override void ServiceStop()
        {
            this._timer.Stop();
            // Removing a newly built delegate works because delegate equality compares target and
            // method; this keeps handlers from piling up across restarts.
            this._timer.Elapsed -= new ElapsedEventHandler(StartTaskWorker);

            if (this._workerThread != null && this._workerThread.IsAlive)
            {
                // Waits for any work in progress; its closing SetNextRuntime call sees the
                // Stopping status and leaves the timer stopped.
                this._workerThread.Join();
            }
        }

        [Conditional("DEBUG")]
        private void DebugWait(bool requestAdditionalTime)
        {
            if (requestAdditionalTime)
            {
                RequestAdditionalTime(15000);
            }

            Thread.Sleep(15000);

            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        #endregion

        #region Private Methods

        private void StartTaskWorker(object sender, ElapsedEventArgs e)
        {
            // Cleared before the worker starts, so the worker's reschedule uses NextOccurence.
            _isFirstRun = false;

            this._workerThread = new Thread(TaskThreadProc);
            this._workerThread.Start();
        }

        private void TaskThreadProc()
        {
            // A failed run is logged like a failed Execute of the loop service, and the next run
            // is still scheduled.
            try
            {
                this.ExecuteWork();
            }
            catch (Exception e)
            {
                LogMessage(EventLogEntryType.Error, "{0}", e.ToString());
            }
            SetNextRuntime();
        }

        private void SetNextRuntime()
        {
            // During OnStart the status is still Starting, which is why Starting also arms the
            // timer.
            if (this.ServiceStatus == ServiceStatus.Running || this.ServiceStatus == ServiceStatus.Starting)
            {
                this._timer.Stop();

                if (_isFirstRun && _startMode == ExecuteMode.Immediate)
                {
                    this._timer.Interval = 1000;
                }
                else
                {
                    // Example: a next run at 02:00 with the time now at 01:30 gives 1,800,000 ms.
                    this._timer.Interval = (this.NextOccurence() - DateTime.Now).TotalMilliseconds;
                }

                this._timer.Start();
            }
        }

        protected sealed override void Execute()
        {
        }

        #endregion
        #region Dispose
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (this._timer != null)
                {
                    this._timer.Dispose();
                }
                if (this._workerThread != null && this._workerThread.IsAlive)
                {
                    this._workerThread.Join();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
