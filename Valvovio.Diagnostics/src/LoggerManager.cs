/*
 * Holds one process-wide list of loggers and fans each message out to all of them, using static
 * methods over a private singleton. Formatted overloads run string.Format with a shared format
 * provider, invariant by default, then pass the text on to the plain overloads. Attach, Release,
 * DeleteLogFiles and the write loops all lock the same list, so a logger's WriteEntry runs while
 * that lock is held.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace Valvovio.Diagnostics {
	public sealed class LoggerManager {
		static readonly LoggerManager _instance = new LoggerManager();

		List<ILogger> _loggers = new List<ILogger>();
		/// <summary>
		/// Invariant by default, so numbers and dates in formatted messages don't depend on the
		/// thread culture.
		/// </summary>
		IFormatProvider _formatProvider = CultureInfo.InvariantCulture;

		LoggerManager() {
		}

		static LoggerManager Instance {
			get {
				return _instance;
			}
		}

		List<ILogger> Loggers {
			get {
				return _loggers;
			}
		}

		public static void Attach(ILogger logger) {
			List<ILogger> loggers = Instance.Loggers;
			lock(loggers) {
				// Attaching the same instance twice keeps one entry, so it receives each message
				// once.
				if(!Instance.Loggers.Contains(logger)) {
					Instance.Loggers.Add(logger);
				}
			}
		}

		public static void Release(ILogger logger) {
			List<ILogger> loggers = Instance.Loggers;
			lock(loggers) {
				Instance.Loggers.Remove(logger);
			}
		}

		public static IFormatProvider FormatProvider {
			get {
				return Instance.InstanceFormatProvider;
			}
			set {
				if(value == null) {
					throw new ArgumentNullException("value");
				}
				Instance.InstanceFormatProvider = value;
			}
		}

		IFormatProvider InstanceFormatProvider {
			get {
				return _formatProvider;
			}
			set {
				if(value == null) {
					throw new ArgumentNullException("value");
				}
				_formatProvider = value;
			}
		}

		public static void DeleteLogFiles(DateTime timeLimit) {
			List<ILogger> loggers = Instance.Loggers;
			lock(loggers) {
				foreach(ILogger logger in Instance.Loggers) {
					IFileLogger fileLogger = logger as IFileLogger;
					if(fileLogger != null) {
						fileLogger.DeleteLogFiles(timeLimit);
					}
				}
			}
		}

		/// <summary>
		/// Calls to either WriteDebug are dropped at compile time unless the calling code defines
		/// DEBUG; the entries go out at Information level, not Debug.
		/// </summary>
		[Conditional("DEBUG")]
		public static void WriteDebug(string message, params object[] args) {
			if(string.IsNullOrEmpty(message)) {
				return;
			}
			// This count check runs outside the lock and only skips formatting when nothing is
			// attached.
			if(Instance.Loggers.Count == 0) {
				return;
			}
			if(args == null) args = new string[0];
			// With one string argument this resolves to the non-params overload, not back to
			// itself.
			WriteDebug(string.Format(Instance.InstanceFormatProvider, message, args));
		}

		[Conditional("DEBUG")]
		public static void WriteDebug(string message) {
			if(string.IsNullOrEmpty(message)) {
				return;
			}
			if(Instance.Loggers.Count == 0) {
				return;
			}
			List<ILogger> loggers = Instance.Loggers;
			lock(loggers) {
				foreach(ILogger logger in Instance.Loggers) {
					logger.WriteEntry(message, LogLevels.Information);
				}
			}
		}

		[DebuggerStepThrough]
		public static void WriteEntry(string message, params object[] args) {
			if(string.IsNullOrEmpty(message)) {
				return;
			}
			if(args == null) args = new string[0];
			// Unlike the level overloads, this one formats even when no logger is attached.
			WriteEntry(string.Format(Instance.InstanceFormatProvider, message, args));
		}

		[DebuggerStepThrough]
		public static void WriteEntry(string message) {
			if(string.IsNullOrEmpty(message)) {
				return;
			}
			// Messages without a level default to Information.
			WriteEntry(LogLevels.Information, message);
		}

		public static void WriteEntry(LogLevels level, string message, params object[] args) {
			if(string.IsNullOrEmpty(message)) {
				return;
			}
			if(Instance.Loggers.Count == 0) {
				return;
			}
			if(args == null) args = new string[0];
			WriteEntry(level, string.Format(Instance.InstanceFormatProvider, message, args));
		}

		public static void WriteEntry(LogLevels level, string message) {
			if(string.IsNullOrEmpty(message)) {
				return;
			}
			if(Instance.Loggers.Count == 0) {
				return;
			}
			List<ILogger> loggers = Instance.Loggers;
			lock(loggers) {
				// Each logger applies its own level filter; an exception from one ends the loop,
				// so the loggers after it miss that message.
				foreach(ILogger logger in Instance.Loggers) {
					logger.WriteEntry(message, level);
				}
			}
		}
	}
}
