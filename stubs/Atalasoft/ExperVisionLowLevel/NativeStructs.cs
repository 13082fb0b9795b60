// Stand-in for the ExperVision native OCR engine's data: the unmanaged structures that the
// Atalasoft.Ocr.ExperVisionLowLevel wrappers read. The names are the engine's own.
namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>A box in pixels.</summary>
	public struct atalabar
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	/// <summary>The handle of a system or of a client: 4 bytes, 1 once the system is initialized.</summary>
	public struct atalabao
	{
		public int state;
	}

	/// <summary>One recognized letter of a word.</summary>
	public unsafe struct atalabbd
	{
		public atalabbd* next;
		public ushort letter;
		public byte fontStyle;
		public int confidence;
		public atalabar box;
	}

	/// <summary>One recognized word of a line; text is a UTF-16 C string.</summary>
	public unsafe struct atalabbb
	{
		public atalabbb* next;
		public char* text;
		public int fontSize;
		public int fontId;
		public byte fontStyle;
		public atalabar box;
		public atalabbd* letters;
	}

	/// <summary>One recognized line: its words, its box and the text block it belongs to.</summary>
	public unsafe struct atalabba
	{
		public atalabba* next;
		public int block;
		public atalabar box;
		public atalabbb* words;
	}

	/// <summary>A client session: its options, its pages' image files and their recognized lines.</summary>
	public unsafe struct atalabdd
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
		public atalabba** documents;
	}
}
