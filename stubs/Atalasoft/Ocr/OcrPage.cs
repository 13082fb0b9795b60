// Stand-in for Atalasoft DotImage's OCR results and preprocessing options.
using System.Collections.Generic;

namespace Atalasoft.Ocr
{
	public class OcrPage
	{
		public OcrPage(IList<OcrRegion> regions)
		{
			Regions = new List<OcrRegion>(regions);
		}

		public IList<OcrRegion> Regions { get; private set; }
	}

	public abstract class OcrRegion
	{
	}

	public class OcrTextRegion : OcrRegion
	{
		public OcrTextRegion(IList<OcrLine> lines)
		{
			Lines = new List<OcrLine>(lines);
		}

		public IList<OcrLine> Lines { get; private set; }
	}

	public class OcrLine
	{
		public OcrLine(string text)
		{
			Text = text;
		}

		public string Text { get; private set; }
	}

	/// <summary>What the engine does to an image before recognition.</summary>
	public class OcrPreprocessingOptions
	{
		/// <summary>Whether the engine makes the image black and white first.</summary>
		public bool ToBilevel { get; set; }
	}
}
