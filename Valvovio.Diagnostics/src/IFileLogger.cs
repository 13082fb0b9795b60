/*
 * Extends a logger with removal of its log files older than a time limit.
 */
using System;

namespace Valvovio.Diagnostics {
	public interface IFileLogger : ILogger {
		void DeleteLogFiles(DateTime timeLimit);
	}
}
