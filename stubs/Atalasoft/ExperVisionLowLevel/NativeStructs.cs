// Stand-in for the ExperVision native OCR engine's data: the unmanaged structures that the
// Atalasoft.Ocr.ExperVisionLowLevel wrappers read.
namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>A box in pixels.</summary>
	public struct NativeBox
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	/// <summary>The handle of a system or of a client: 4 bytes, 1 once the system is initialized.</summary>
	public struct NativeHandle
	{
		public int state;
	}

	/// <summary>One recognized letter of a word.</summary>
	public unsafe struct NativeLetter
	{
		public NativeLetter* next;
		public ushort letter;
		public byte fontStyle;
		public int confidence;
		public NativeBox box;
	}

	/// <summary>One recognized word of a line; text is a UTF-16 C string.</summary>
	public unsafe struct NativeWord
	{
		public NativeWord* next;
		public char* text;
		public int fontSize;
		public int fontId;
		public byte fontStyle;
		public NativeBox box;
		public NativeLetter* letters;
	}

	/// <summary>One recognized line: its words, its box and the text block it belongs to.</summary>
	public unsafe struct NativeLine
	{
		public NativeLine* next;
		public int block;
		public NativeBox box;
		public NativeWord* words;
	}

	/// <summary>A client session: its options, its pages' image files and their recognized lines.</summary>
	public unsafe struct NativeSession
	{
		public ushort language;
		public ushort codePage;
		public sbyte illegibleSymbol;
		public ushort locateOption;
		public ushort imageLocateOption;
		public ushort imageExportOption;
		public int removeTextInImages;
		public ushort splitOption;
		public ushort recognizeOption;
		public sbyte* userDictionary;
		public int pageCount;
		public int capacity;
		public sbyte** pages;
		public NativeLine** documents;
	}
}
