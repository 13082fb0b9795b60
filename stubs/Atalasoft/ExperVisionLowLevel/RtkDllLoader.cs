// Stand-in for the loader of the ExperVision native OCR engine: the engine here hands on to
// Debian's tesseract-ocr, which must answer before any system is made.
using System;
using System.Diagnostics;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	internal static class RtkDllLoader
	{
		/// <summary>Throws when tesseract cannot be run.</summary>
		public static void CheckDllVersion()
		{
			var info = new ProcessStartInfo("tesseract", "--version") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process process = Process.Start(info))
			{
				process.StandardOutput.ReadToEnd();
				process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new InvalidOperationException("The OCR engine (tesseract) does not run.");
			}
		}
	}
}
