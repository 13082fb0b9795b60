// Stand-in for the ExperVision native OCR engine's entry points. Sessions, pages and results are
// kept in unmanaged memory the way the wrappers read them; recognition hands on to Debian's
// tesseract-ocr (its TSV output gives words, boxes, lines and confidences).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Keeps system handles, sessions, page lists and recognized results in unmanaged memory from
	/// Marshal.AllocHGlobal, zero-filled by Allocate and released through FreeSbytes, and reports
	/// failures as RtkError codes rather than exceptions. InitSystem only checks that the given
	/// folders exist and sets the handle's state to 1. A session holds parallel arrays of image
	/// paths and line lists, which grow by doubling plus four. RecognizePage runs the tesseract
	/// program on the page's file with TSV output and turns its level-5 rows into a linked list of
	/// lines, words and letters. Letters split their word's box evenly. The session keeps that list
	/// until the page is recognized again, deleted or closed.
	/// </summary>
	internal static unsafe class _rtk
	{
		private const ushort NoError = (ushort)RtkError.NoError;
		private const ushort BadClient = (ushort)RtkError.BadClient;
		private const ushort BadPage = (ushort)RtkError.BadPage;
		private const ushort BadPath = (ushort)RtkError.BadPath;
		private const ushort ExportError = (ushort)RtkError.ExportError;
		private const ushort FileNotFound = (ushort)RtkError.FileNotFound;
		private const ushort InitializationError = (ushort)RtkError.InitializationError;
		private const ushort ImageLoadError = (ushort)RtkError.ImageLoadError;
		private const ushort TerminationError = (ushort)RtkError.TerminationError;
		private const ushort BadExportOption = (ushort)RtkError.BadExportOption;

		#region Memory and strings

		public static void* Allocate(int size)
		{
			IntPtr p = Marshal.AllocHGlobal(size);
			for (int i = 0; i < size; i++)
				((byte*)p)[i] = 0;
			return (void*)p;
		}

		public static void FreeSbytes(sbyte* p)
		{
			if (p != null)
				Marshal.FreeHGlobal((IntPtr)p);
		}

		/// <summary>A new UTF-8 C string; null for null.</summary>
		public static sbyte* ToInternalCString(string value)
		{
			if (value == null)
				return null;
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			sbyte* p = (sbyte*)Allocate(bytes.Length + 1);
			Marshal.Copy(bytes, 0, (IntPtr)p, bytes.Length);
			return p;
		}

		private static string FromCString(sbyte* p)
		{
			if (p == null)
				return null;
			int length = 0;
			while (p[length] != 0)
				length++;
			return Encoding.UTF8.GetString((byte*)p, length);
		}

		private static char* ToWideCString(string value)
		{
			char* p = (char*)Allocate((value.Length + 1) * 2);
			for (int i = 0; i < value.Length; i++)
				p[i] = value[i];
			return p;
		}

		/// <summary>A new copy of the word's text. The text is kept in 16 bits whatever the language.</summary>
		public static char* FromInternalCString(NativeWord* word, bool doubleByte)
		{
			return ToWideCString(word->text == null ? "" : new string(word->text));
		}

		public static Rectangle RectangleFromBox(NativeBox* box)
		{
			return Rectangle.FromLTRB(box->left, box->top, box->right, box->bottom);
		}

		/// <summary>Style bits of a word: 1 bold, 2 italic, 64 underline.</summary>
		public static RtkFontStyle GetStyle(NativeWord* word)
		{
			RtkFontStyle style = 0;
			if ((word->fontStyle & 1) != 0) style |= RtkFontStyle.Bold;
			if ((word->fontStyle & 2) != 0) style |= RtkFontStyle.Italic;
			if ((word->fontStyle & 64) != 0) style |= RtkFontStyle.Underline;
			return style;
		}

		#endregion

		#region System

		/// <summary>Readies a handle; clear empties it first.</summary>
		public static NativeHandle* Initialize(NativeHandle* handle, bool clear)
		{
			if (clear)
				handle->state = 0;
			return handle;
		}

		/// <summary>Starts the engine with its program and save folders, which must exist when given.</summary>
		public static int InitSystem(NativeHandle* system, sbyte* programPath, sbyte* savePath)
		{
			if (system == null)
				return InitializationError;
			foreach (string path in new[] { FromCString(programPath), FromCString(savePath) })
				if (path != null && !Directory.Exists(path))
					return BadPath;
			system->state = 1;
			return NoError;
		}

		public static int Terminate(NativeHandle* system)
		{
			if (system == null || system->state != 1)
				return TerminationError;
			system->state = 0;
			return NoError;
		}

		#endregion

		#region Sessions and options

		public static ushort OpenSession(NativeHandle* owner, NativeSession** session)
		{
			if (owner == null)
				return BadClient;
			NativeSession* s = (NativeSession*)Allocate(sizeof(NativeSession));
			s->language = (ushort)RtkLanguage.English;
			s->codePage = 1;
			s->illegibleSymbol = (sbyte)RtkIllegibles.Tilde;
			s->locateOption = (ushort)RtkLocateMethod.Normal;
			s->imageLocateOption = (ushort)RtkImageLocateMethod.TextAndImage;
			s->imageExportOption = (ushort)RtkImageExportMethod.File;
			s->splitOption = (ushort)RtkSplitDocumentMethod.None;
			s->recognizeOption = (ushort)(RtkRecognizeMethod.Normal | RtkRecognizeMethod.Nondegraded);
			*session = s;
			return NoError;
		}

		public static ushort CloseSession(NativeHandle* owner, NativeSession* session)
		{
			if (owner == null || session == null)
				return BadClient;
			while (session->pageCount > 0)
				DeletePage(owner, session, 0);
			FreeSbytes((sbyte*)session->pages);
			FreeSbytes((sbyte*)session->documents);
			FreeSbytes(session->userDictionary);
			FreeSbytes((sbyte*)session);
			return NoError;
		}

		public static ushort GetLanguage(NativeHandle* owner, NativeSession* session) { return session->language; }
		public static void SetLanguage(NativeHandle* owner, NativeSession* session, ushort value) { session->language = value; }
		public static ushort GetCodePage(NativeHandle* owner, NativeSession* session) { return session->codePage; }
		public static void SetCodePage(NativeHandle* owner, NativeSession* session, ushort value) { session->codePage = value; }
		public static sbyte GetIllegibleSymbol(NativeHandle* owner, NativeSession* session) { return session->illegibleSymbol; }
		public static void SetIllegibleSymbol(NativeHandle* owner, NativeSession* session, sbyte value) { session->illegibleSymbol = value; }
		public static ushort GetLocateOption(NativeHandle* owner, NativeSession* session) { return session->locateOption; }
		public static void SetLocateOption(NativeHandle* owner, NativeSession* session, ushort value) { session->locateOption = value; }
		public static ushort GetImageLocateOption(NativeHandle* owner, NativeSession* session) { return session->imageLocateOption; }
		public static void SetImageLocateOption(NativeHandle* owner, NativeSession* session, ushort value) { session->imageLocateOption = value; }
		public static ushort GetImageExportOption(NativeHandle* owner, NativeSession* session) { return session->imageExportOption; }
		public static void SetImageExportOption(NativeHandle* owner, NativeSession* session, ushort value) { session->imageExportOption = value; }
		public static int GetRemoveTextInImages(NativeHandle* owner, NativeSession* session) { return session->removeTextInImages; }
		public static void SetRemoveTextInImages(NativeHandle* owner, NativeSession* session, int value) { session->removeTextInImages = value; }
		public static ushort GetSplitOption(NativeHandle* owner, NativeSession* session) { return session->splitOption; }
		public static void SetSplitOption(NativeHandle* owner, NativeSession* session, ushort value) { session->splitOption = value; }
		public static ushort GetRecognizeOption(NativeHandle* owner, NativeSession* session) { return session->recognizeOption; }
		public static void SetRecognizeOption(NativeHandle* owner, NativeSession* session, ushort value) { session->recognizeOption = value; }

		/// <summary>Keeps a copy of the word list file; a closed session keeps nothing.</summary>
		public static void SetUserDictionary(NativeHandle* owner, NativeSession* session, sbyte* file)
		{
			if (session == null)
				return;
			FreeSbytes(session->userDictionary);
			session->userDictionary = ToInternalCString(FromCString(file));
		}

		#endregion

		#region Pages

		public static int GetPageCount(NativeHandle* owner, NativeSession* session)
		{
			return session->pageCount;
		}

		public static ushort AddPage(NativeHandle* owner, NativeSession* session, sbyte* imageFile)
		{
			string file = FromCString(imageFile);
			if (file == null || !File.Exists(file))
				return FileNotFound;
			if (session->pageCount == session->capacity)
			{
				int capacity = session->capacity * 2 + 4;
				sbyte** pages = (sbyte**)Allocate(capacity * sizeof(sbyte*));
				NativeLine** documents = (NativeLine**)Allocate(capacity * sizeof(NativeLine*));
				for (int i = 0; i < session->pageCount; i++)
				{
					pages[i] = session->pages[i];
					documents[i] = session->documents[i];
				}
				FreeSbytes((sbyte*)session->pages);
				FreeSbytes((sbyte*)session->documents);
				session->pages = pages;
				session->documents = documents;
				session->capacity = capacity;
			}
			session->pages[session->pageCount] = ToInternalCString(file);
			session->documents[session->pageCount] = null;
			session->pageCount++;
			return NoError;
		}

		public static ushort DeletePage(NativeHandle* owner, NativeSession* session, ushort page)
		{
			if (page >= session->pageCount)
				return BadPage;
			FreeSbytes(session->pages[page]);
			FreeDocument(session->documents[page]);
			for (int i = page; i < session->pageCount - 1; i++)
			{
				session->pages[i] = session->pages[i + 1];
				session->documents[i] = session->documents[i + 1];
			}
			session->pageCount--;
			return NoError;
		}

		public static ushort MovePage(NativeHandle* owner, NativeSession* session, ushort fromPage, ushort toPage)
		{
			if (fromPage >= session->pageCount || toPage >= session->pageCount)
				return BadPage;
			sbyte* path = session->pages[fromPage];
			NativeLine* doc = session->documents[fromPage];
			int step = toPage > fromPage ? 1 : -1;
			for (int i = fromPage; i != toPage; i += step)
			{
				session->pages[i] = session->pages[i + step];
				session->documents[i] = session->documents[i + step];
			}
			session->pages[toPage] = path;
			session->documents[toPage] = doc;
			return NoError;
		}

		#endregion

		#region Recognition and export

		/// <summary>Recognizes a page; its lines stay owned by the session.</summary>
		public static ushort RecognizePage(NativeHandle* owner, NativeSession* session, ushort page, NativeLine** lines)
		{
			if (page >= session->pageCount)
				return BadPage;
			string tsv;
			try
			{
				tsv = RunTesseract(FromCString(session->pages[page]), Languages(session->language), FromCString(session->userDictionary));
			}
			catch (InvalidOperationException)
			{
				return ImageLoadError;
			}
			FreeDocument(session->documents[page]);
			session->documents[page] = ParseTsv(tsv);
			*lines = session->documents[page];
			return NoError;
		}

		/// <summary>Writes the text of every recognized page, a line of text a line, pages apart by a form feed.</summary>
		public static ushort Export(NativeHandle* owner, NativeSession* session, short type, sbyte* file)
		{
			if (type != (short)RtkExportType.Ascii && type != (short)RtkExportType.AsciiLineBreak && type != (short)RtkExportType.NativeText)
				return BadExportOption;
			var text = new StringBuilder();
			for (int p = 0; p < session->pageCount; p++)
			{
				if (p > 0)
					text.Append('\f');
				for (NativeLine* line = session->documents[p]; line != null; line = line->next)
				{
					var words = new List<string>();
					for (NativeWord* word = line->words; word != null; word = word->next)
						words.Add(new string(word->text));
					text.AppendLine(string.Join(" ", words));
				}
			}
			try
			{
				File.WriteAllText(FromCString(file), text.ToString(), Encoding.UTF8);
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
			{
				return ExportError;
			}
			return NoError;
		}

		private static string Languages(ushort language)
		{
			var names = new List<string>();
			if ((language & (ushort)RtkLanguage.Finnish) != 0) names.Add("fin");
			if ((language & (ushort)RtkLanguage.English) != 0 || names.Count == 0) names.Add("eng");
			return string.Join("+", names);
		}

		private static string RunTesseract(string image, string languages, string userWords)
		{
			string arguments = string.Format(CultureInfo.InvariantCulture, "\"{0}\" stdout -l {1} --psm 3{2} tsv", image, languages, userWords == null ? "" : " --user-words \"" + userWords + "\"");
			var info = new ProcessStartInfo("tesseract", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8 };
			info.EnvironmentVariables["OMP_THREAD_LIMIT"] = "1";
			using (Process process = Process.Start(info))
			{
				var error = process.StandardError.ReadToEndAsync();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new InvalidOperationException(error.Result);
				return output;
			}
		}

		/// <summary>Builds the lines of the words in tesseract's TSV (level 5 rows).</summary>
		private static NativeLine* ParseTsv(string tsv)
		{
			NativeLine* first = null;
			NativeLine* last = null;
			NativeWord* lastWord = null;
			string lineKey = null;
			foreach (string row in tsv.Split('\n'))
			{
				string[] c = row.TrimEnd('\r').Split('\t');
				if (c.Length < 12 || c[0] != "5" || c[11].Trim().Length == 0)
					continue;
				string key = c[2] + "/" + c[3] + "/" + c[4];
				int left = int.Parse(c[6], CultureInfo.InvariantCulture), top = int.Parse(c[7], CultureInfo.InvariantCulture);
				int width = int.Parse(c[8], CultureInfo.InvariantCulture), height = int.Parse(c[9], CultureInfo.InvariantCulture);
				int confidence = (int)Math.Max(0, double.Parse(c[10], CultureInfo.InvariantCulture));
				NativeBox box = Box(left, top, left + width, top + height);
				if (key != lineKey)
				{
					NativeLine* line = (NativeLine*)Allocate(sizeof(NativeLine));
					line->block = int.Parse(c[2], CultureInfo.InvariantCulture);
					line->box = box;
					if (last == null) first = line; else last->next = line;
					last = line;
					lastWord = null;
					lineKey = key;
				}
				NativeWord* word = NewWord(c[11].Trim(), box, height, confidence);
				if (lastWord == null) last->words = word; else lastWord->next = word;
				lastWord = word;
				last->box = Box(Math.Min(last->box.left, box.left), Math.Min(last->box.top, box.top), Math.Max(last->box.right, box.right), Math.Max(last->box.bottom, box.bottom));
			}
			return first;
		}

		/// <summary>A word whose letters share its box evenly and its confidence.</summary>
		private static NativeWord* NewWord(string text, NativeBox box, int height, int confidence)
		{
			NativeWord* word = (NativeWord*)Allocate(sizeof(NativeWord));
			word->text = ToWideCString(text);
			word->fontSize = height;
			word->box = box;
			NativeLetter* lastLetter = null;
			int width = box.right - box.left;
			for (int i = 0; i < text.Length; i++)
			{
				NativeLetter* letter = (NativeLetter*)Allocate(sizeof(NativeLetter));
				letter->letter = text[i];
				letter->confidence = confidence;
				letter->box = Box(box.left + width * i / text.Length, box.top, box.left + width * (i + 1) / text.Length, box.bottom);
				if (lastLetter == null) word->letters = letter; else lastLetter->next = letter;
				lastLetter = letter;
			}
			return word;
		}

		private static NativeBox Box(int left, int top, int right, int bottom)
		{
			return new NativeBox { left = left, top = top, right = right, bottom = bottom };
		}

		private static void FreeDocument(NativeLine* line)
		{
			while (line != null)
			{
				NativeLine* nextLine = line->next;
				NativeWord* word = line->words;
				while (word != null)
				{
					NativeWord* nextWord = word->next;
					NativeLetter* letter = word->letters;
					while (letter != null)
					{
						NativeLetter* nextLetter = letter->next;
						FreeSbytes((sbyte*)letter);
						letter = nextLetter;
					}
					FreeSbytes((sbyte*)word->text);
					FreeSbytes((sbyte*)word);
					word = nextWord;
				}
				FreeSbytes((sbyte*)line);
				line = nextLine;
			}
		}

		#endregion
	}
}
