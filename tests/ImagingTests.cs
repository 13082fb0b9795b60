/*
 * Runs the Valvovio imaging translators and the Atalasoft OCR classes against PDF files from the
 * test data. The tests cover barcode reading from a document's pages, OCR of a bank reference
 * number and of a printed virtual barcode, and stepping through a PDF's frames as images. They
 * also cover the low-level ExperVision Rtk client from start-up to export, the rules of its
 * attribute and document-info types, and the image clean-up done before OCR. Each test opens its
 * own files and documents, except the virtual-barcode test, which passes one InvoiceDocument
 * through two engines. The OCR engine tests also measure how long each engine lived, Dispose
 * included.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using Atalasoft.Imaging;
using Atalasoft.Ocr;
using Atalasoft.Ocr.ExperVisionLowLevel;
using Valvovio.Imaging.Translators;
using Xunit;

#pragma warning disable 618

namespace Valvovio.Tests
{
    public class ImagingTests
    {
        /// <summary>
        /// Opens a file from the test data folder for reading. The caller owns the stream and must
        /// dispose it.
        /// </summary>
        internal static FileStream Pdf(string name)
        {
            return File.OpenRead(TestFiles.Data(name));
        }

        /// <summary>
        /// Uses a new engine and a new InvoiceDocument on every call, so Barcode is null whenever
        /// nothing was found in that file.
        /// </summary>
        private static InvoiceDocument ReadBarcode(string name)
        {
            var document = new InvoiceDocument();
            using (var pdf = Pdf(name))
                new BarcodeTranslatorEngine().Translate(pdf, document);
            return document;
        }

        /// <summary>
        /// invoice.pdf and last.pdf must both yield ValvovioTests.Barcode, while middle.pdf,
        /// two.pdf and plain.pdf must leave Barcode null rather than throw. The digits read from
        /// invoice.pdf must parse through FinInvoiceBarcode to an Amount of 123.45.
        /// </summary>
        [Fact]
        public void BarcodeTranslatorFindsTheBarcodeOnFirstOrLastPage()
        {
            var document = ReadBarcode("invoice.pdf");
            Assert.Equal(ValvovioTests.Barcode, document.Barcode);
            Assert.Equal(123.45m, new FinInvoiceBarcode(document.Barcode).Amount);
            Assert.Equal(ValvovioTests.Barcode, ReadBarcode("last.pdf").Barcode);
            Assert.Null(ReadBarcode("middle.pdf").Barcode);
            Assert.Null(ReadBarcode("two.pdf").Barcode);
            Assert.Null(ReadBarcode("plain.pdf").Barcode);
            // A six-byte stream that cannot be rendered must come out as exactly a
            // TranslatorException, with the underlying failure kept as InnerException.
            var ex = Assert.Throws<TranslatorException>(() => new BarcodeTranslatorEngine().Translate(new MemoryStream(new byte[] { 37, 80, 68, 70, 45, 49 }), new InvoiceDocument()));
            Assert.NotNull(ex.InnerException);
        }

        [Fact]
        public void OcrTranslatorFindsOneReferenceNumber()
        {
            // The watch starts before the engine is created, so the elapsed time covers the whole
            // using block, Dispose included.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            using (var engine = new OcrTranslatorEngine())
            {
                var document = new InvoiceDocument();
                using (var pdf = Pdf("invoice.pdf"))
                {
                    engine.Translate(pdf, document);
                    // The printed reference reads "12345 6780" with a space, as the OCR lines
                    // below show. BankReferenceNumber gives the digits without the grouping,
                    // 123456780.
                    Assert.Equal("123456780", document.BankReferenceNumber.ToString());
                    // Translate has read the stream, so it is rewound before GetTextRegions reads
                    // the same file again.
                    pdf.Seek(0, SeekOrigin.Begin);
                    var lines = engine.GetTextRegions(pdf).SelectMany(r => r.Lines).Select(l => l.Text).ToArray();
                    Assert.Contains("LASKU 1001", lines);
                    Assert.Contains("Viitenumero: 12345 6780", lines);
                }
                var two = new InvoiceDocument();
                using (var pdf = Pdf("two.pdf"))
                    engine.Translate(pdf, two);
                // The same engine handles a second file, and two.pdf must leave
                // BankReferenceNumber null.
                Assert.Null(two.BankReferenceNumber);
            }
            // Dispose shuts the engine down only 30 seconds after it started.
            Assert.True(watch.Elapsed.TotalSeconds >= 30, watch.Elapsed.ToString());
        }

        [Fact]
        public void VirtualBarcodeTranslatorReadsThePrintedCode()
        {
            // Timed like the OCR test, so the elapsed time spans the engine's Dispose.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            using (var engine = new VirtualBarcodeOcrTranslatorEngine())
            {
                var document = new InvoiceDocument();
                using (var pdf = Pdf("invoice.pdf"))
                    engine.Translate(pdf, document);
                // Translate must fill both VirtualBarcode and Barcode with the same value.
                Assert.Equal(ValvovioTests.Barcode, document.VirtualBarcode);
                Assert.Equal(ValvovioTests.Barcode, document.Barcode);
                // The printed barcode with the same digits confirms it.
                using (var pdf = Pdf("invoice.pdf"))
                    new BarcodeTranslatorEngine().Translate(pdf, document);
                Assert.Equal(ValvovioTests.Barcode, document.Barcode);
            }
            Assert.True(watch.Elapsed.TotalSeconds >= 30, watch.Elapsed.ToString());
        }

        [Fact]
        public void PdfImageSourceGivesFramesInOrder()
        {
            // The FileStream has no using of its own; CloseInput is set so the source is left to
            // close it.
            using (var source = new PdfImageSource(Pdf("middle.pdf")) { CloseInput = true })
            {
                Assert.Equal(3, source.TotalImages);
                var heights = new System.Collections.Generic.List<int>();
                // HasMoreImages and AcquireNext step through the frames in page order. Each
                // acquired image is disposed as soon as its height has been taken.
                while (source.HasMoreImages())
                    using (var image = source.AcquireNext())
                        heights.Add(image.Height);
                // Pages of 1754, 1000 and 800 pixels at the default 150 dpi.
                Assert.Equal(new[] { 1754, 1000, 800 }, heights);
                // After Reset, the next AcquireNext must start again at the first frame, 1754
                // pixels high.
                source.Reset();
                using (var image = source.AcquireNext())
                    Assert.Equal(heights[0], image.Height);
            }
        }

        [Fact]
        public void ExperVisionClientRecognizesAndExports()
        {
            string dir = TestFiles.NewFolder();
            string page = Path.Combine(dir, "page.png");
            using (var pdf = Pdf("invoice.pdf"))
            {
                // Renders frame 0 of invoice.pdf at 200 dpi into a PNG for the Rtk client. The
                // decoder is added to the process-wide RegisteredDecoders only for this read and
                // removed in finally, so later tests do not find it there.
                var decoder = new Atalasoft.Imaging.Codec.Pdf.PdfDecoder { Resolution = 200 };
                Atalasoft.Imaging.Codec.RegisteredDecoders.Decoders.Add(decoder);
                try
                {
                    using (var image = new AtalaImage(pdf, 0, null))
                    using (var bitmap = image.ToBitmap())
                        bitmap.Save(page, ImageFormat.Png);
                }
                finally
                {
                    Atalasoft.Imaging.Codec.RegisteredDecoders.Decoders.Remove(decoder);
                }
            }
            // An empty text file that AddPage must also accept as a page; DeletePage removes it
            // again below.
            File.WriteAllText(Path.Combine(dir, "other.txt"), "");

            var system = new ExperVisionSystem();
            try
            {
                // RtkTerm before any RtkInit reports TerminationError. RtkInit rejects a first
                // path that does not exist with BadPath, but it accepts null for that path.
                Assert.Equal(RtkError.TerminationError, system.RtkTerm());
                Assert.Equal(RtkError.BadPath, system.RtkInit(Path.Combine(dir, "missing"), dir));
                Assert.Equal(RtkError.NoError, system.RtkInit(null, dir));
                var client = new RtkClient();
                try
                {
                    // Before Open, the client refuses page and export calls with BadClient and
                    // reports no pages. Its language is English until it is changed after Open.
                    Assert.Equal(RtkError.BadClient, client.DeletePage(0));
                    Assert.Equal(RtkError.BadClient, client.Export(RtkExportType.Ascii, Path.Combine(dir, "x.txt")));
                    Assert.Equal(0, client.PageCount);
                    Assert.Equal(RtkLanguage.English, client.Language);
                    Assert.Equal(RtkError.NoError, client.Open());
                    client.Language = RtkLanguage.Finnish;
                    client.CodePage = 1252;
                    client.RecognizeMethod = RtkRecognizeMethod.Degraded;
                    Assert.Equal(RtkLanguage.Finnish, client.Language);
                    Assert.Equal(1252, client.CodePage);
                    Assert.Equal(RtkRecognizeMethod.Degraded, client.RecognizeMethod);
                    Assert.Equal(RtkIllegibles.Tilde, client.IllegibleSymbol);

                    // A missing file gives FileNotFound and adds no page, so the count below is 2,
                    // one for each file that exists.
                    Assert.Equal(RtkError.FileNotFound, client.AddPage(Path.Combine(dir, "missing.png")));
                    Assert.Equal(RtkError.NoError, client.AddPage(page));
                    Assert.Equal(RtkError.NoError, client.AddPage(Path.Combine(dir, "other.txt")));
                    Assert.Equal(2, client.PageCount);
                    // Trace: the pages are page.png then other.txt, and moving index 0 to 1 puts
                    // other.txt first. Moving to index 2 gives BadPage because only indexes 0 and
                    // 1 exist. DeletePage(0) then removes other.txt and leaves page.png at index 0
                    // for Recognize.
                    Assert.Equal(RtkError.NoError, client.MovePage(0, 1));
                    Assert.Equal(RtkError.BadPage, client.MovePage(0, 2));
                    Assert.Equal(RtkError.NoError, client.DeletePage(0));
                    Assert.Equal(1, client.PageCount);

                    ArrayList regions;
                    // Recognize returns its regions in an untyped ArrayList, and Lines, Words and
                    // Chars are untyped as well, which is why the casts are needed. Words split at
                    // spaces, so "Viitenumero: 12345 6780" yields "Viitenumero:", "12345" and
                    // "6780", and the first character of the second word is '1'.
                    Assert.Equal(RtkError.NoError, client.Recognize(0, out regions));
                    var lines = regions.Cast<RtkTextRegion>().SelectMany(r => r.Lines.Cast<RtkLine>()).ToArray();
                    var line = lines.Single(l => l.Text.StartsWith("Viitenumero"));
                    Assert.Equal("Viitenumero: 12345 6780", line.Text);
                    Assert.Equal(3, line.Words.Count);
                    Assert.Equal("12345", ((RtkWord)line.Words[1]).Text);
                    Assert.Equal('1', ((RtkChar)((RtkWord)line.Words[1]).Chars[0]).Char);

                    string export = Path.Combine(dir, "page.txt");
                    // Pdf export is refused with BadExportOption, while Ascii export writes the
                    // recognized text as lines of a file.
                    Assert.Equal(RtkError.BadExportOption, client.Export(RtkExportType.Pdf, export));
                    Assert.Equal(RtkError.NoError, client.Export(RtkExportType.Ascii, export));
                    Assert.Contains("Viitenumero: 12345 6780", File.ReadAllLines(export));
                    // A second Close gives BadClient, as calls made before Open do. After Close,
                    // RtkTerm succeeds and clears Initialized.
                    Assert.Equal(RtkError.NoError, client.Close());
                    Assert.Equal(RtkError.BadClient, client.Close());
                }
                finally
                {
                    client.Dispose();
                }
                Assert.Equal(RtkError.NoError, system.RtkTerm());
                Assert.False(system.Initialized);
            }
            finally
            {
                // Both objects are disposed in finally, so a failing assertion still releases the
                // client and the system.
                system.Dispose();
            }
        }

        [Fact]
        public void RtkAttributesAndDocInfoFollowTheirRules()
        {
            // Superscript has no FontStyle counterpart and is dropped, which leaves Bold |
            // Underline. Each RtkFontFamily maps to the GenericFontFamilies value of the same
            // name.
            Assert.Equal(FontStyle.Bold | FontStyle.Underline, RtkTextAttribute.ToFontStyle(RtkFontStyle.Bold | RtkFontStyle.Underline | RtkFontStyle.Superscript));
            Assert.Equal(FontStyle.Italic, RtkTextAttribute.ToFontStyle(RtkFontStyle.Italic));
            Assert.Equal(GenericFontFamilies.SansSerif, RtkTextAttribute.ToGenericFontFamily(RtkFontFamily.SansSerif));
            Assert.Equal(GenericFontFamilies.Monospace, RtkTextAttribute.ToGenericFontFamily(RtkFontFamily.Monospace));
            Assert.Equal(GenericFontFamilies.Serif, RtkTextAttribute.ToGenericFontFamily(RtkFontFamily.Serif));
            Assert.Equal(7, new RtkTextAttribute(RtkFontStyle.Bold, RtkFontFamily.Serif, 10, 3, 4).Last);

            // Title takes 254 characters, while Keywords refuses 255 with
            // ArgumentOutOfRangeException. Null is refused both for Author and as the
            // constructor's second argument.
            var info = new RtkDocInfo { Title = new string('a', 254) };
            Assert.Throws<ArgumentOutOfRangeException>(() => info.Keywords = new string('a', 255));
            Assert.Throws<ArgumentNullException>(() => info.Author = null);
            Assert.Throws<ArgumentNullException>(() => new RtkDocInfo("t", null, "a", "k"));
        }

        [Fact]
        public void ProcessImageForOcrGivesEightBitIndexed()
        {
            // The input is a 40x20 white 24-bit bitmap with a 10x10 black square covering (10,5)
            // to (19,14) and one black pixel at (35,2). After ProcessImageForOcr the result must
            // be 8-bit indexed, the inside of the square at (15,10) must stay black (R 0), the
            // lone pixel must be gone (R 255) and the background at (2,2) must stay white.
            using (var bitmap = new Bitmap(40, 20, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Black, 10, 5, 10, 10);
                }
                bitmap.SetPixel(35, 2, Color.Black);
                var result = OcrTranslatorEngine.ProcessImageForOcr(new AtalaImage(bitmap));
                Assert.Equal(Atalasoft.Imaging.PixelFormat.Pixel8bppIndexed, result.PixelFormat);
                using (var output = result.ToBitmap())
                {
                    Assert.Equal(0, output.GetPixel(15, 10).R);
                    Assert.Equal(255, output.GetPixel(35, 2).R);
                    Assert.Equal(255, output.GetPixel(2, 2).R);
                }
            }
        }
    }
}
