using System;
using System.Diagnostics;
using System.Threading;

namespace Valvovio.ServiceProcess
{
    /// <summary>
    /// Provides a simple implementation of a service that will invoke <see cref="Execute"/> <see cref="Interval"/> times in an endless loop.
    /// </summary>
    public abstract class EndlessLoopService : ServiceBase
    {
        #region Fields

        /// <summary>
        /// The loop thread; null before the first start, after a stop and after a pause.
        /// </summary>
        private Thread _thread;
        private AutoResetEvent _event;

        private int _interval;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EndlessLoopService"/> class.
        /// </summary>
        /// <param name="name">The name of the service.</param>
        /// <param name="interval">The interval that sets the time between invoking <see cref="Execute"/> request.</param>
        protected EndlessLoopService(string name, int interval) : base(name)
        {
            // WaitOne rejects timeouts below Timeout.Infinite (-1) with ArgumentOutOfRangeException,
            // so anything lower is clamped to it. With Timeout.Infinite the loop only waits for the
            // signal and Execute never runs.
            if (interval < Timeout.Infinite)
            {
                _interval = Timeout.Infinite;
            }
            else
            {
                _interval = interval;
            }

            // Created non-signaled; a Set wakes the loop and ends it.
            _event = new AutoResetEvent(false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the interval that sets the time between invoking <see cref="Execute"/> request.
        /// <see cref="Interval"/> has to be between <paramref>-1</paramref> (<see cref="Timeout.Infinite"/>) and <see cref="Int32.MaxValue"/>.
        /// <seealso cref="Int32.MaxValue"/>
        /// <seealso cref="Timeout.Infinite"/>
        /// </summary>
        protected int Interval
        {
            get { return _interval; }
            set
            {
                // Same clamping as in the constructor. A new value takes effect on the next wait,
                // not the one in progress.
                if (value < Timeout.Infinite)
                {
                    _interval = Timeout.Infinite;
                }
                else
                {
                    _interval = value;
                }
            }
        }

        #endregion

        #region Endless-loop event
        
        /// <summary>
        /// Executes the job, the service is assigned to per <see cref="Interval"/> time length.
        /// 
        /// Whenever any exception is thrown from this method, underlying thread will exit immediately. 
        /// In order to gracefully exit this method's execution, invoke <see cref="Signal"/>.
        /// </summary>
        /// <example>
        /// If <see cref="Interval"/> is <c>60000</c> and the service has been running since <c>45</c> seconds,
        /// this method will be executed in <c>15</c> seconds.
        /// 
        /// If service is paused, this method won't be executed until it runs again (aka resumed).
        /// </example>
        protected abstract void Execute();
        
        #endregion

        #region Service Events used for controlling thread execution

        protected override void ServiceStart(string[] args)
        {
            CreateThread();
        }


        protected override void ServiceStop()
        {
            // Set before Join so a waiting loop wakes and exits; Join then waits for an Execute
            // already in progress. _thread is null when the service stops while paused.
            _event.Set();
            if (_thread != null)
            {
                _thread.Join();
            }

            _thread = null;
        }

        protected override void ServicePause()
        {
            _event.Set();
            _thread.Join();

            _thread = null;
        }

        protected override void ServiceContinue()
        {
            CreateThread();
        }

        #endregion

        #region Private Methods
        
        private void Endlessloop()
        {
            // WaitOne returns true when signaled, which ends the loop, and false when the interval
            // elapsed. Example: interval 60000 with Execute taking 5 s gives one call about every
            // 65 s.
            while (!_event.WaitOne(_interval, true))
            {
                // watch our status each time
                if (ServiceStatus != ServiceStatus.Running)
                {
                    // Any status other than Running ends the thread, so work only happens between
                    // a completed start or resume and the next pause or stop.
                    return;
                }

                try
                {
                    Execute();
                }
                catch (Exception e)
                {
                    LogMessage(System.Diagnostics.EventLogEntryType.Error, "{0}", e.ToString());
                    // Logged and rethrown on this worker thread, where nothing catches it; in .NET
                    // an unhandled thread exception ends the process.
                    throw;
                }
            }
        }

        #endregion

        #region Protected Methods
        
        /// <summary>
        /// Sets the signal for our endless thread.
        /// 
        /// As soon as any exception is thrown from <see cref="EndlessLoopService.Execute"/> it will exit.
        /// In order to gracefully exit it's procedure, invoke <see cref="Signal"/> before throwing any exception.
        /// </summary>
        protected virtual void Signal()
        {
            _event.Set();
        }

        #endregion

        #region Thread-control
    
        private void CreateThread()
        {
            // A new thread on every start and resume; pause and stop join it and drop the
            // reference. A signal left over from the previous stop or pause is cleared before the
            // thread starts, so a stop that comes at once is kept and the new thread does not see
            // the old one.
            _event.Reset();
            _thread = new Thread(Endlessloop);
            _thread.Start();
        }

        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            try
            {
                // A loop still waiting is signaled and joined before the event is closed.
                if (_thread != null && _thread.IsAlive)
                {
                    _event.Set();
                    _thread.Join();
                }

                if (_event != null)
                {
                    _event.Close();
                }
            }
            finally
            {
                // base.Dispose runs in finally so framework cleanup happens even if closing the
                // event or joining throws.
                base.Dispose(disposing);   
            }
        }

        #endregion
    }
}
