/*
 * Writes entries to a single current file, mips.log, whose first line holds the day it was started
 * as dd.MM.yyyy. When a write finds a stamp from an earlier day, the whole file is copied into
 * name_yyyyMMdd.log for that day and mips.log is started over. The level argument is ignored.
 * DeleteLogFiles removes the archived copies by creation time.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace Valvovio.Diagnostics {
	public sealed class FileLogger2 : IFileLogger {
		private string name;
		private string path;

		[DebuggerStepThrough]
		public FileLogger2(string name, string path) {
			this.name = name;
			this.path = path;
		}
		public void WriteEntry(string message, LogLevels level) {
			using(StreamWriter sw = CreateWriter()) {
				sw.WriteLine("{0}: {1}", DateTime.Now.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo), message.Replace(Environment.NewLine, Environment.NewLine + new string(' ', 16)));
				sw.Flush();
			}
		}

		private StreamWriter CreateWriter() {
			Directory.CreateDirectory(path);
			String file = Path.Combine(path, "mips.log");
			bool createNew = false;
			if(File.Exists(file)) {
				String date = null;
				bool exception = false;
				try { using(StreamReader sr = new StreamReader(file)) { date = sr.ReadLine(); } }
				catch { exception = true; }
				DateTime logDay;
				// If the file cannot be read, or its first line is not a date in that form, the
				// file is appended to and never rolled over.
				if(!exception && DateTime.TryParseExact(date, "dd.MM.yyyy", null, DateTimeStyles.None, out logDay)) {
					if(logDay.Date < DateTime.Now.Date) {
						String newFile = Path.Combine(path, name + "_" + logDay.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo) + ".log");
						using(StreamReader sr = new StreamReader(file)) {
							// Appending means a second rollover for the same day adds to that
							// day's archive instead of overwriting it.
							using(StreamWriter swn = new StreamWriter(newFile, true, Encoding.Unicode)) {
								String tmp;
								while((tmp = sr.ReadLine()) != null) { swn.WriteLine(tmp); }
							}
						}
						createNew = true;
					}
				}
			} else {
				createNew = true;
			}

			StreamWriter sw;
			if(createNew) {
				// Overwrites the file and starts it with today's stamp, the line the next call
				// parses.
				sw = new StreamWriter(file, false, Encoding.Unicode);
				sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy"));
			} else {
				sw = new StreamWriter(file, true, Encoding.Unicode);
			}
			return sw;
		}

		public void DeleteLogFiles(DateTime timeLimit) {
			string fileExp = name + "_*.log";
			string[] logFiles = Directory.GetFiles(path, fileExp);
			foreach(string file in logFiles) {
				FileInfo fi = new FileInfo(file);
				if(fi.CreationTime < timeLimit) {
					fi.Delete();
				}
			}
		}
	}
}
