/*
 * Common contract for every sink: write one message tagged with a level.
 */
namespace Valvovio.Diagnostics {
	public interface ILogger {
		void WriteEntry(string message, LogLevels level);
	}
}
