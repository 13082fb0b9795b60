using System;
using System.Diagnostics;
using System.Globalization;

namespace Valvovio.ServiceProcess
{
    /// <summary>
    /// Values match the Win32 service state codes (1 stopped, 2 start pending, 3 stop pending, 4
    /// running, 5 continue pending, 6 pause pending, 7 paused), so a value can be compared with the
    /// state the SCM reports.
    /// </summary>
    public enum ServiceStatus : int
    {
        /// <summary>
        /// This service is in it's startup process.
        /// </summary>
        Starting = 2,

        /// <summary>
        /// This service is running.
        /// </summary>
        Running = 4,

        /// <summary>
        /// This service is being paused.
        /// </summary>
        Pausing = 6,

        /// <summary>
        /// This service is paused.
        /// </summary>
        Paused = 7,

        /// <summary>
        /// This service is resuming.
        /// </summary>
        Resuming = 5,

        /// <summary>
        /// This service is not running.
        /// </summary>
        Stopped = 1,

        /// <summary>
        /// This service is in it's stopping (shutdown) process.
        /// </summary>
        Stopping = 3
    }

    /// <summary>
    /// Provides a simple base for implementing a windows service with focus on code simplicity 
    /// and better exception handling.
    /// </summary>
    /// <remarks>
    /// Basically every execution of code contained within the service will be implemented 
    /// as inherited code of <see cref="ServiceBase"/> using <c>Service*</c>-methods and 
    /// will then be invoked by it's framework version counterparts.
    /// 
    /// As an example: when inheriting our base, you can still override the <see cref="OnContinue"/>-methods,
    /// but you shall not. All your related code should be within <see cref="ServiceContinue"/>-method.
    /// 
    /// This class also adds patterns and the ability to emmit log-entries with an instance's ServiceName member.
    /// </remarks>
    /// <seealso cref="System.ServiceProcess.ServiceBase"/>
    public abstract class ServiceBase : System.ServiceProcess.ServiceBase
    {
        #region Fields

        /// <summary>
        /// Underlying backing field for property <see cref="ServiceStatus"/>.
        /// </summary>
        private ServiceStatus _serviceStatus;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceBase"/> class.
        /// 
        /// This constructor also sets <see cref="ServiceStatus"/> to <see cref="ServiceStatus.Stopped"/> per default.
        /// </summary>
        /// <exception cref="ArgumentNullException"><c>name</c> is <c>null</c> or empty</exception>
        protected ServiceBase(string name)
        {
            // Null and empty names are both rejected with ArgumentNullException. The name becomes
            // ServiceName, which the SCM matches against the installed service and which every log
            // message prints.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            ServiceName = name;
            // The status only moves when one of the sealed On* handlers below runs; Stopped is the
            // state before the first start.
            _serviceStatus = ServiceStatus.Stopped;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Emittes log-entries to current <see cref="EventLogEntryType"/> <em>(value of parameter is prepended)</em>.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="message">The message.</param>
        /// <param name="args">The args.</param>
        /// <exception cref="ArgumentNullException"><c>message</c> or <c>args</c> is null.</exception>
        protected virtual void LogMessage(EventLogEntryType type, string message, params object[] args)
        {
            // message is a composite format string, so literal braces in it must be doubled or
            // string.Format throws FormatException. An empty args array is fine when the message
            // has no placeholders.
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            // Invariant culture keeps numbers and dates in one format whatever the machine locale.
            // EventLog belongs to the framework base and writes with the service's name as source.
            base.EventLog.WriteEntry(string.Format(CultureInfo.InvariantCulture, message, args), type);
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets the current state of the service.
        /// </summary>
        protected ServiceStatus ServiceStatus
        {
            // Read-only to derived classes; only the sealed handlers below change it, so derived
            // code can rely on it reflecting the last control command handled.
            get { return _serviceStatus; }
        }

        #endregion

        #region Service Start / Stop / Pause / Continue

        /// <summary>
        /// Executes when a Start command is sent to the service by the Service Control Manager (SCM) or when the operating system starts (for a service that starts automatically).
        /// </summary>
        /// <remarks>
        /// Just like the Framework's <see cref="System.ServiceProcess.ServiceBase"/> this method is sealed.
        /// Please use <see cref="ServiceStart"/> method for implementing service logic on startup.
        /// </remarks>
        /// <param name="args">An array of arguments passed from the process.</param>
        /// <exception cref="ArgumentNullException">Argument is null.</exception>
        protected sealed override void OnStart(string[] args)
        {
            // The SCM passes an empty array when there are no arguments, so null only comes from a
            // direct caller.
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            try
            {
                // Starting is set before ServiceStart runs, so work scheduled from inside
                // ServiceStart sees Starting, not Running.
                _serviceStatus = ServiceStatus.Starting;
                this.LogMessage(EventLogEntryType.Information, "Service {0} is starting.", ServiceName);
                ServiceStart(args);

                // Running is only reached after ServiceStart returns without throwing.
                _serviceStatus = ServiceStatus.Running;
                this.LogMessage(EventLogEntryType.Information, "Service {0} started succesfully.", ServiceName);
            }
            catch (Exception e)
            {
                // On failure the status stays Starting. The exception is logged first and then
                // rethrown so the framework reports the failed start to the SCM; swallowing it
                // would let the start count as successful.
                LogMessage(EventLogEntryType.Error, "Exception occured while starting service {0}:\n\n{1}", ServiceName, e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Executes when a Start command is sent to the service by the Service Control Manager (SCM) or when the operating system starts (for a service that starts automatically).
        /// </summary>
        /// <param name="args">Data passed by the start command.</param>
        protected virtual void ServiceStart(string[] args)
        {
        }

        /// <summary>
        /// Executes when a Pause command is sent to the service by the Service Control Manager (SCM).
        /// </summary>
        /// <remarks>
        /// Just like the Framework's <see cref="System.ServiceProcess.ServiceBase"/> this method is sealed.
        /// Please use <see cref="ServicePause"/> method for implementing service logic when service should be paused.
        /// </remarks>
        protected sealed override void OnPause()
        {
            try
            {
                // Same pattern as start: Pausing while ServicePause runs, and Paused only after it
                // returns. On an exception the status stays Pausing.
                _serviceStatus = ServiceStatus.Pausing;
                this.LogMessage(EventLogEntryType.Information, "Service {0} is pausing.", ServiceName);
                ServicePause();

                _serviceStatus = ServiceStatus.Paused;
                this.LogMessage(EventLogEntryType.Information, "Service {0} paused succesfully.", ServiceName);
            }
            catch (Exception e)
            {
                LogMessage(EventLogEntryType.Error, "Exception occured while pausing service {0}:\n\n{1}", ServiceName, e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Executes when a Pause command is sent to the service by the Service Control Manager (SCM).
        /// </summary>
        protected virtual void ServicePause()
        {
        }

        /// <summary>
        /// Executes when a Continue command is sent to the service by the Service Control Manager (SCM). 
        /// </summary>
        /// <remarks>
        /// Just like the Framework's <see cref="System.ServiceProcess.ServiceBase"/> this method is sealed.
        /// Please use <see cref="ServiceContinue"/> method for implementing service logic when resuming the service from paused mode.
        /// </remarks>
        protected sealed override void OnContinue()
        {
            try
            {
                // Resuming while ServiceContinue runs; Running only after it returns without
                // throwing.
                _serviceStatus = ServiceStatus.Resuming;
                this.LogMessage(EventLogEntryType.Information, "Service {0} is resuming.", ServiceName);
                ServiceContinue();

                _serviceStatus = ServiceStatus.Running;
                this.LogMessage(EventLogEntryType.Information, "Service {0} resumed succesfully.", ServiceName);
            }
            catch (Exception e)
            {
                LogMessage(EventLogEntryType.Error, "Exception occured while resuming service {0}:\n\n{1}", ServiceName, e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Executes when a Continue command is sent to the service by the Service Control Manager (SCM). 
        /// </summary>
        protected virtual void ServiceContinue()
        {
        }

        /// <summary>
        /// Executes when a Stop command is sent to the service by the Service Control Manager (SCM).
        /// </summary>
        /// <remarks>
        /// Just like the Framework's <see cref="System.ServiceProcess.ServiceBase"/> this method is sealed.
        /// Please use <see cref="ServiceStop"/> method for implementing service logic when stopping the service.
        /// </remarks>
        protected sealed override void OnStop()
        {
            try
            {
                // Stopping is set before ServiceStop runs, so loops that check for Running stop
                // doing work; Stopped only after ServiceStop returns.
                _serviceStatus = ServiceStatus.Stopping;
                this.LogMessage(EventLogEntryType.Information, "Service {0} is stopping.", ServiceName);
                ServiceStop();

                _serviceStatus = ServiceStatus.Stopped;
                this.LogMessage(EventLogEntryType.Information, "Service {0} stopped succesfully.", ServiceName);
            }
            catch (Exception e)
            {
                LogMessage(EventLogEntryType.Error, "Exception occured while stopping service {0}:\n\n{1}", ServiceName, e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Executes when a Stop command is sent to the service by the Service Control Manager (SCM).
        /// </summary>
        protected virtual void ServiceStop()
        {
        }

        /// <summary>
        /// Executes when the system is shutting down. Specifies what should occur immediately prior to the system shutting down.
        /// </summary>
        /// <remarks>
        /// Just like the Framework's <see cref="System.ServiceProcess.ServiceBase"/> this method is sealed.
        /// Please use <see cref="ServiceShutdown"/> method for implementing service logic when the system should shut down.
        /// 
        /// You can also ask for additional time ONLY in this method by using <see cref="RequestAdditionalTime"/>-method.
        /// </remarks>
        protected sealed override void OnShutdown()
        {
            try
            {
                // Shutdown leaves ServiceStatus unchanged; only the log entries mark it. Derived
                // code that tests for Running still sees Running here.
                this.LogMessage(EventLogEntryType.Information, "Service {0} is shutting down.", ServiceName);
                ServiceShutdown();
                this.LogMessage(EventLogEntryType.Information, "Service {0} shutted down succesfully.", ServiceName);
            }
            catch (Exception e)
            {
                LogMessage(EventLogEntryType.Error, "Exception occured while shutting down service {0}:\n\n{1}", ServiceName, e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Executes when the system is shutting down. Specifies what should occur immediately prior to the system shutting down.
        /// </summary>
        protected virtual void ServiceShutdown()
        {
        }

        /// <summary>
        /// Executes when the computer's power status has changed.
        /// </summary>
        /// <remarks>
        /// Just like the Framework's <see cref="System.ServiceProcess.ServiceBase"/> this method is sealed.
        /// Please use <see cref="ServicePowerEvent"/> method for implementing service logic on power events.
        /// </remarks>
        /// <param name="powerStatus">The power status notified by the system.</param>
        /// <returns>The value returned by <see cref="ServicePowerEvent"/>.</returns>
        protected sealed override bool OnPowerEvent(System.ServiceProcess.PowerBroadcastStatus powerStatus)
        {
            try
            {
                // The cast relies on this library's PowerBroadcastStatus using the same numbers as
                // the framework enum; a value not declared there passes through unchanged as a
                // number.
                return ServicePowerEvent((PowerBroadcastStatus)powerStatus);
            }
            catch (Exception e)
            {
                LogMessage(EventLogEntryType.Error, "Exception occured while handling power event on service {0}:\n\n{1}", ServiceName, e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Executes when the computer's power status has changed.
        /// </summary>
        /// <param name="powerStatus">The power status notified by the system.</param>
        /// <returns><c>true</c> per default.</returns>
        protected virtual bool ServicePowerEvent(PowerBroadcastStatus powerStatus)
        {
            // The returned value goes back to the system as the answer to the power event; for
            // QuerySuspend, true grants the suspend.
            return true;
        }

        /// <summary>
        /// Executes when a change event is received from a Terminal Server session.
        /// </summary>
        /// <remarks>
        /// Just like the Framework's <see cref="System.ServiceProcess.ServiceBase"/> this method is sealed.
        /// Please use <see cref="ServiceSessionChange"/> method for implementing service logic on session changes.
        /// </remarks>
        /// <param name="changeDescription">Describes the session change.</param>
        protected sealed override void OnSessionChange(System.ServiceProcess.SessionChangeDescription changeDescription)
        {
            try
            {
                // Copies reason and session id into this library's own struct; the cast relies on
                // SessionChangeReason sharing the framework's numbers.
                ServiceSessionChange(new SessionChangeDescription((SessionChangeReason)changeDescription.Reason, changeDescription.SessionId));
            }
            catch (Exception e)
            {
                LogMessage(EventLogEntryType.Error, "Exception occured while handling session change event on service {0}:\n\n{1}", ServiceName, e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Executes when a change event is received from a Terminal Server session.
        /// </summary>
        /// <param name="changeDescription">Describes the session change.</param>
        protected virtual void ServiceSessionChange(SessionChangeDescription changeDescription)
        {
        }

        /// <summary>
        /// Executes when the Service Control Manager (SCM) passes a custom command to the service. Specifies actions to take when a command with the specified parameter value is received.
        /// </summary>
        /// <param name="command">The command message sent to the service.</param>
        protected sealed override void OnCustomCommand(int command)
        {
            try
            {
                // Command values come from ServiceController.ExecuteCommand; the SCM only accepts
                // 128 to 255 for custom commands.
                ServiceCustomCommand(command);
            }
            catch (Exception e)
            {
                LogMessage(EventLogEntryType.Error, "Exception occured while handling custom command on service {0}:\n\n{1}", ServiceName, e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Executes when the Service Control Manager (SCM) passes a custom command to the service. Specifies actions to take when a command with the specified parameter value is received.
        /// 
        /// A custom command can be issued to the service using the method ExecuteCommand of a ServiceController instance.
        /// </summary>
        /// <param name="command">The command message sent to the service.</param>
        protected virtual void ServiceCustomCommand(int command)
        {
        }

        #endregion
    }
}
