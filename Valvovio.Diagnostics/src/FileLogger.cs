/*
 * Appends entries to a per-day text file named from the logger name and the current date, and
 * deletes older files of that name on request. Each write reopens the file in append mode with
 * UTF-16 encoding and closes it again, so no handle is held between entries.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace Valvovio.Diagnostics {
	public class FileLogger : IFileLogger {
		string _name;
		string _path;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		LogLevels _logLevel;

		public FileLogger(string name, string path) {
			if(string.IsNullOrEmpty(name)) {
				throw new ArgumentNullException("name");
			}
			if(string.IsNullOrEmpty(path)) {
				throw new ArgumentNullException("path");
			}
			_name = name;
			_path = path;
			_logLevel = LogLevels.Any;
		}

		public LogLevels LogLevels {
			[DebuggerStepThrough]
			get {
				return _logLevel;
			}
			[DebuggerStepThrough]
			set {
				_logLevel = value;
			}
		}

		public void WriteEntry(string message, LogLevels level) {
			if((_logLevel & level) == level) {
				using(StreamWriter sw = CreateWriter()) {
					// Each embedded newline is followed by 16 spaces, so continuation lines stand
					// indented under the entry.
					sw.WriteLine("{0}: {1}", DateTime.Now.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo), message.Replace(Environment.NewLine, Environment.NewLine + new string(' ', 16)));
					sw.Flush();
				}
			}
		}

		StreamWriter CreateWriter() {
			// For name "app" the file is app_yyyyMMdd.log, so entries after midnight go to a new
			// file.
			string file = _name + "_" + DateTime.Now.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo) + ".log";

			// Creates the directory when missing and does nothing when it exists.
			Directory.CreateDirectory(_path);
			file = Path.Combine(_path, file);

			return new StreamWriter(file, true, Encoding.Unicode);
		}

		public void DeleteLogFiles(DateTime timeLimit) {
			// Age is judged by file creation time, not by the date in the file name.
			string fileExp = _name + "_*.log";
			string[] logFiles = Directory.GetFiles(_path, fileExp);
			foreach(string file in logFiles) {
				FileInfo fi = new FileInfo(file);
				if(fi.CreationTime < timeLimit) {
					fi.Delete();
				}
			}
		}
	}
}
