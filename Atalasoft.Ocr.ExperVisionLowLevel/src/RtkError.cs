/*
 * Error codes from the native engine, obtained by casting its numeric results. NoError is 0, and
 * every other code lies between 61441 (BadClient) and 61522 (NoiseRemovalDoneError).
 */
namespace Atalasoft.Ocr.ExperVisionLowLevel
{
	/// <summary>
	/// Summary description for RtkError.
	/// </summary>
	public enum RtkError
	{
		
		/// <summary>
		/// Two pairs of names share a value: AtalasoftBadResolution and LocalBinarizeDoneError are
		/// both 61509, and MaxError and LocalBinarizeInProgError are both 61508. Comparisons treat
		/// each pair as equal, and formatting such a value may print either name.
		/// </summary>
		AtalasoftBadResolution = 61509,
		MaxError = 61508,
		NoiseRemovalDoneError = 61522,
		InvalidKeyError = 61521,
		UnsupportedChineseTranslator = 61520,
		ChineseContentMissing = 61513,
		ExpandDictionaryDeleteError = 61511,
		ExpandDictionaryInsertError = 61510,
		LocalBinarizeDoneError = 61509,
		LocalBinarizeInProgError = 61508,
		SpellcheckError = 61507,
		BadExportOption = 61504,
		WrongCustomerId = 61497,
		NoMemoryForPicture = 61493,
		Timeout = 61492,
		DiskFull = 61491,
		PageOffLimit = 61490,
		NoImageToDeskew = 61488,
		NoTextRegion = 61486,
		ImageHeightError = 61484,
		ImageWidthError = 61483,
		DictionaryNotFound = 61482,
		DatafileNotFound = 61481,
		ImageNotFound = 61480,
		PageLocked = 61479,
		ClientBusy = 61478,
		ImageDiscarded = 61477,
		PageNotLocked = 61476,
		ImageNotLocked = 61475,
		ImageLocked = 61474,
		ImageTooShort = 61473,
		ImageTooNarrow = 61472,
		ImageTooWide = 61471,
		ImageResolutionError = 61470,
		TerminationError = 61469,
		NoText = 61466,
		OutOfMemeory = 61465,
		NoImage = 61464,
		UserDictionaryLoadError = 61461,
		InitializationError = 61460,
		ImageLoadError = 61459,
		BadImageFormat = 61458,
		BadImageCompressType = 61457,
		BilevelImageError = 61456,
		FileNotFound = 61455,
		ExportError = 61454,
		BadType = 61453,
		BadRegion = 61452,
		BadRectangle = 61451,
		BadRecognitionOption = 61450,
		BadPath = 61449,
		BadParameter = 61448,
		BadPage = 61447,
		BadLocateOption = 61446,
		BadLine = 61445,
		BadIndex = 61444,
		BadImage = 61443,
		BadCodePage = 61442,
		BadClient = 61441,
		NoError = 0
	};
}
