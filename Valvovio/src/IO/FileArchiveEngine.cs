/*
 * Copies files into an archive directory and keeps each copy's write stream open until the caller
 * settles it. Allocate makes the copy and hands back the opened source file; Commit then deletes
 * the source and closes the copy, while Cancel closes and deletes the copy and leaves the source
 * alone. The dictionary of open archive streams, keyed by the source path as given, is the state
 * these calls share, guarded by one lock object. Purge deletes archive files older than a given
 * age and records their paths. Disposing cancels whatever is still allocated.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Valvovio.ExtensionMethods;

namespace Valvovio.IO
{
	public class FileArchiveEngine : IDisposable
	{
		bool _disposed;
		
		object _syncLock = new object();
		
		DirectoryInfo _directory;
		
		/// <summary>
		/// Source path as passed to Allocate, mapped to the open write stream on its archive copy.
		/// </summary>
		Dictionary<string, FileStream> _streams = new Dictionary<string, FileStream>();
			
		/// <summary>
		/// Full paths removed by Purge, kept across calls and returned by GetPurgedFiles.
		/// </summary>
		List<string> _deleted = new List<string>();
		
		public FileArchiveEngine(string directory)
		{
			if (String.IsNullOrEmpty(directory))
			{
				throw new ArgumentNullException("directory");
			}
			_directory = new DirectoryInfo(directory);
		}
		
		public FileStream Allocate(string fileName, bool allowRename)
		{
			if (String.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException("fileName");
			}
			// A source path can be allocated once; it becomes free again after Commit or Cancel
			// removes it.
			if (_streams.ContainsKey(fileName))
			{
				throw new FileArchiveAllocateException("File '" + fileName + "' is already allocated to archive.");
			}

			string destination;
			int increment = 0;

			lock (_syncLock)
			{
				try
				{
					if (!_directory.Exists)
					{
						_directory.Create();
					}
					// For "report.txt" with allowRename, tries report.txt, then report_1.txt,
					// report_2.txt and so on until a name is free. Without allowRename the loop
					// runs once, and CreateNew below throws if the plain name exists.
					do
					{
						if (increment > 0)
						{
							destination = Path.Combine(_directory.FullName, Path.GetFileNameWithoutExtension(fileName) + "_" + increment + Path.GetExtension(fileName));
						}
						else
						{
							destination = Path.Combine(_directory.FullName, Path.GetFileName(fileName));
						}
						increment++;
					}
					while (System.IO.File.Exists(destination) && allowRename != false);
			
					_streams.Add(
						fileName,
						new FileStream(
							destination, 
							FileMode.CreateNew, 
							FileAccess.Write,
							FileShare.Read,
							1024,
							FileOptions.WriteThrough
						)
					);
					// FileShare.None keeps any other opener out of the source while the caller
					// holds it.
					FileStream source = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
					try
					{
						source.Copy(_streams[fileName]);
						_streams[fileName].Flush();
					}
					catch
					{
						// A failed copy releases the source, which the caller never gets.
						source.Dispose();
						throw;
					}
					// Rewound so the caller starts reading at the beginning, wherever the copy
					// left the position.
					source.Seek(0, SeekOrigin.Begin);
					return source;
				}
				catch (Exception ex)
				{
					// Every failure inside the lock reaches the caller as a
					// FileArchiveAllocateException, with the original exception as its inner
					// exception.
					throw new FileArchiveAllocateException(ex.Message, ex);
				}	
			}
		}
		
		public void Commit()
		{
			lock (_syncLock)
			{
				// Iterates a copy of the keys because Commit(key) removes entries, and changing a
				// dictionary while enumerating it throws.
				foreach (string key in new List<string>(_streams.Keys))
				{
					Commit(key);
				}
			}
		}
		
		public void Commit(string sourceFileName)
		{
			if (String.IsNullOrEmpty(sourceFileName))
			{
				throw new ArgumentNullException("sourceFileName");
			}
			if (!_streams.ContainsKey(sourceFileName))
			{
				// An unknown path throws here, outside the try, so it is not wrapped.
				throw new InvalidOperationException();
			}
			try
			{
				lock (_syncLock)
				{
					// The source is deleted first; if that throws, the archive stream stays open
					// and registered, so Commit can be called again.
					System.IO.File.Delete(sourceFileName);
					_streams[sourceFileName].Close();
					_streams.Remove(sourceFileName);
				}
			}
			catch (Exception ex)
			{
				throw new FileArchiveCommitException(ex.Message, ex);
			}
		}
		
		public void Cancel()
		{
			Cancel(false);
		}

		public void Cancel(bool ignoreErrors)
		{
			lock (_syncLock)
			{
				foreach (string key in new List<string>(_streams.Keys))
				{
					Cancel(key, ignoreErrors);
				}
			}
		}
		
		public void Cancel(string sourceFileName)
		{
			Cancel(sourceFileName, false);
		}
		
		public void Cancel(string sourceFileName, bool ignoreErrors)
		{
			if (String.IsNullOrEmpty(sourceFileName))
			{
				throw new ArgumentNullException("sourceFileName");
			}
			try
			{
				string fileName;
				lock (_syncLock)
				{
					// Name holds the archive file's full path, read before the stream is disposed.
					// An unknown source path throws KeyNotFoundException here, which is wrapped or
					// swallowed below.
					fileName = _streams[sourceFileName].Name;
					_streams[sourceFileName].Dispose();
					_streams.Remove(sourceFileName);
					System.IO.File.Delete(fileName);
				}
			}
			catch (Exception ex)
			{
				// With ignoreErrors set, any failure is swallowed and the method returns normally.
				if (!ignoreErrors)
				{
					throw new FileArchiveCancelException(ex.Message, ex);
				}
			}
		}
		
		public virtual void Purge(int days)
		{
			Purge(new TimeSpan(days, 0, 0, 0));
		}
		
		public virtual void Purge(TimeSpan age)
		{
			// Exists is cached from the first look, so a folder that Allocate created is seen only
			// after a refresh.
			_directory.Refresh();
			if (!_directory.Exists)
			{
				return;
			}
			
			lock (_syncLock)
			{
				FileInfo[] files = _directory.GetFiles();
				foreach (FileInfo file in files)
				{
					// Uses local time. With an age of 7 days, a file created 8 days ago is deleted
					// and one created 6 days ago is kept.
					if ((file.CreationTime + age) < DateTime.Now)
					{
						_deleted.Add(file.FullName);
						file.Delete();
					}
				}
			}
		}

		/// <summary>
		/// Returns the live list rather than a copy; after Dispose it is null.
		/// </summary>
		public List<string> GetPurgedFiles()
		{
			return _deleted;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// Still-allocated copies are closed and deleted, and their sources are left in
					// place.
					Cancel();
					_deleted.Clear();
					_deleted = null;
				}
				_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
