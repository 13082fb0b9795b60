using System;
using System.IO;
using Valvovio.ExtensionMethods;

namespace Valvovio
{
	/// <summary>
	/// Provides static methods for .NET ConsoleApplications specificly.
	/// </summary>
	public static class Console
	{
		private static string _usage;

		/// <summary>
		/// Gets or sets usage text that will be shown when <see cref="Valvovio.Console.WriteException(System.Exception)"/> is called with <see cref="CommandLineException"/>.
		/// </summary>
		public static string Usage { get { return _usage; } set { _usage = value; } }

		/// <summary>
		/// Writes console application copyright string sets to provided <see cref="System.IO.TextWriter"/>.
		/// </summary>
		/// <param name="writer">Console outputs writer.</param>
		[Obsolete("Use WriteInfo() instead.", true)]
		public static void WriteInfo(TextWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
		}

		/// <summary>
		/// Writes application information to standard output.
		/// </summary>
		public static void WriteInfo()
		{
			System.Console.WriteLine();
			System.Console.WriteLine("{0} v{1}", Application.Description, Application.Version.ToString(3));
			System.Console.WriteLine(Application.Copyright);
			System.Console.WriteLine();
		}

		/// <summary>
		/// Writes exception information into provided <see cref="System.IO.TextWriter"/>.
		/// </summary>
		/// <param name="writer">Console outputs writer.</param>
		/// <param name="ex">Exception to handle.</param>
		/// <param name="stackTrace">Whether stack trace is returned or not.</param>
		[Obsolete("Use WriteException(System.IO.TextWriter, Exception) instead.", true)]
		public static void WriteException(TextWriter writer, Exception ex, bool stackTrace)
		{
		}

		/// <summary>
		/// Writes exception information into provided <see cref="System.IO.TextWriter"/>.
		/// </summary>
		/// <param name="writer">Console outputs writer.</param>
		/// <param name="ex">Exception to handle.</param>
		[Obsolete("Use WriteException(Exception) instead.", true)]
		public static void WriteException(TextWriter writer, Exception ex)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (ex == null)
				throw new ArgumentNullException("ex");
		}

		/// <summary>
		/// Writes exception information into standard output.
		/// </summary>
		/// <param name="ex">Exception to handle.</param>
		public static void WriteException(Exception ex)
		{
			if (ex == null)
				throw new ArgumentNullException("ex");
			// Only the exact CommandLineException type takes this branch; derived exceptions fall
			// to the full ToString output.
			if (ex.GetType() == typeof(CommandLineException))
			{
				System.Console.WriteLine();
				// When Usage is set it replaces the exception message entirely.
				if (!String.IsNullOrEmpty(_usage))
				{
					System.Console.WriteLine(_usage);
					return;
				}
				System.Console.WriteLine(ex.Message);
			}
			else
			{
				System.Console.WriteLine();
				// ToString includes the type, message and stack trace.
				System.Console.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Applies text to the beginning of line.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">Text was null.</exception>
		public static void ApplyRow(string text)
		{
			if (text == null) throw new ArgumentNullException("text");
			// Moving the cursor to column zero lets the same row be rewritten in place, for
			// progress output.
			System.Console.CursorLeft = 0;
			// PadRight takes a total width: the row is padded to the last column but one, so a
			// longer previous row is cleared and the cursor stays on this row; longer text is
			// written as is.
			System.Console.Write(text.PadRight(System.Console.WindowWidth - 1, ' '));
			// Leaving the cursor right after the text lets the next write continue on this row; text
			// wider than the buffer ends on a later row.
			System.Console.CursorLeft = text.Length % System.Console.BufferWidth;
		}
	}
}
