/*
 * Writes entries to the Windows event log under a named source, registering that source in the
 * given log (Application by default) during construction if it does not exist yet. Each level maps
 * to the matching event entry type; there is no level mask.
 */
using System;
using System.Diagnostics;

namespace Valvovio.Diagnostics {
	public class EventLogLogger : ILogger {
		string _source;

		public EventLogLogger(string source)
			: this(source, "Application") {
		}

		public EventLogLogger(string source, string logName) {
			if(string.IsNullOrEmpty(source)) {
				throw new ArgumentNullException("source");
			}
			if(string.IsNullOrEmpty(logName)) {
				throw new ArgumentNullException("logName");
			}
			// Registration happens only for a new source; an existing source keeps the log it was
			// first registered to, and logName then has no effect.
			if(!EventLog.SourceExists(source)) {
				EventLog.CreateEventSource(source, logName);
			}
			_source = source;
		}

		public void WriteEntry(string message, LogLevels level) {
			if(string.IsNullOrEmpty(message)) {
				throw new ArgumentNullException("message");
			}

			// Only single levels match: None, Any, Debug or a combination such as Warning | Error
			// write nothing.
			switch(level) {
				case LogLevels.Information:
					EventLog.WriteEntry(_source, message, EventLogEntryType.Information);
					break;
				case LogLevels.AuditSuccess:
					EventLog.WriteEntry(_source, message, EventLogEntryType.SuccessAudit);
					break;
				case LogLevels.Warning:
					EventLog.WriteEntry(_source, message, EventLogEntryType.Warning);
					break;
				case LogLevels.AuditFailure:
					EventLog.WriteEntry(_source, message, EventLogEntryType.FailureAudit);
					break;
				case LogLevels.Error:
					EventLog.WriteEntry(_source, message, EventLogEntryType.Error);
					break;
			}
		}
	}
}
