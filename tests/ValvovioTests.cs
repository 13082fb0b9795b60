/*
 * Unit tests for the Valvovio library. They cover checksums and Finnish bank account and reference
 * numbers, invoice barcodes, region-bound Money, IniSerializer, the thread-safe Cache, Console
 * error output, extension methods, file helpers, FileArchiveEngine and semicolon-delimited record
 * files. Tests that depend on the current culture set fi-FI and restore the previous culture in
 * finally. TestFiles supplies shared helpers used by all the test classes: the binary folder, data
 * file paths, a polling WaitFor and fresh temporary folders. Warning 618 (use of obsolete members)
 * is turned off for the whole file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Valvovio;
using Valvovio.ExtensionMethods;
using Valvovio.Ini;
using Valvovio.IO;
using Xunit;

#pragma warning disable 618

namespace Valvovio.Tests
{
    public class ValvovioTests
    {
        /// <summary>
        /// Shared with MipsServiceTests, which expects the service to find exactly this text in
        /// invoice.pdf. FinInvoiceBarcodeGivesItsParts asserts the parts it breaks into.
        /// </summary>
        internal const string Barcode = "112345600000785000123450000000000000000123227013100009";

        [Fact]
        public void ChecksumCalculatesAndValidates()
        {
            // The calculated check digit 5, appended to the 13 digits, gives "12345600000785",
            // which validates. Changing that last digit to 6 fails.
            Assert.Equal(5, Checksum.CalculateLuhnModule10("1234560000078"));
            Assert.True(Checksum.IsValidLuhnModule10("12345600000785"));
            Assert.False(Checksum.IsValidLuhnModule10("12345600000786"));
            // Weights 7, 3, 1 from the right give 3·7 + 2·3 + 1·1 = 28, and 30 − 28 = 2, so "1232"
            // is valid. A leading zero fails validation, and calculating over "0123" throws.
            Assert.Equal(2, Checksum.CalculateModulus137("123"));
            Assert.True(Checksum.IsValidModulus137("1232"));
            Assert.False(Checksum.IsValidModulus137("1233"));
            Assert.False(Checksum.IsValidModulus137("01232"));
            Assert.Throws<ArgumentException>(() => Checksum.CalculateModulus137("0123"));
        }

        [Fact]
        public void FinBankAccountNumberNormalizesAndFormats()
        {
            // The short form is padded with zeros to 14 digits: "123456" + "00000" + "785". Format
            // "H" gives back the short form with its hyphen.
            var account = new FinBankAccountNumber("123456-785");
            Assert.Equal("12345600000785", account.ToString());
            Assert.Equal("12345600000785", account.ToString("N"));
            Assert.Equal("123456-785", account.ToString("H"));
            var savings = new FinBankAccountNumber("423456-781");
            // For this account the first digit after the hyphen stays next to the first six, and
            // the zeros come after it: "423456" + "7" + "00000" + "81". "H" reverses that from
            // either form.
            Assert.Equal("42345670000081", savings.ToString());
            Assert.Equal("423456-781", savings.ToString("H"));
            Assert.Equal("423456-781", new FinBankAccountNumber("42345670000081").ToString("H"));
            Assert.False(FinBankAccountNumber.IsValid("123456-786"));
            // An account starting with 0 is invalid even though its digits otherwise match the
            // valid one.
            Assert.False(FinBankAccountNumber.IsValid("023456-785"));
            var ex = Assert.Throws<ArgumentException>(() => new FinBankAccountNumber("123456-786"));
            Assert.Contains("123456-786", ex.Message);
            // An unknown format letter throws FormatException; only "N" and "H" are shown to work.
            Assert.Throws<FormatException>(() => account.ToString("x"));
        }

        [Fact]
        public void FinBankReferenceNumberValidatesAndFinds()
        {
            Assert.True(FinBankReferenceNumber.IsValid("1232"));
            // Leading zeros up to 20 digits still validate, and equality ignores them, so
            // "0001232" equals "1232".
            Assert.True(FinBankReferenceNumber.IsValid("00000000000000001232"));
            Assert.False(FinBankReferenceNumber.IsValid("1233"));
            Assert.False(FinBankReferenceNumber.IsValid("12a2"));
            Assert.Equal(new FinBankReferenceNumber("0001232"), new FinBankReferenceNumber("1232"));
            // Digits split by spaces ("12345 6780") are joined into one candidate. "1233" fails
            // its check digit. With 5 as the second argument, even the valid four-digit "1232" is
            // not found, and null text gives an empty result.
            var found = FinBankReferenceNumber.Find("Viitenumero 12345 6780 erapaiva 1.2.2027, tili 1233", 5);
            Assert.Equal(new[] { "123456780" }, found.Select(r => r.ToString()).ToArray());
            Assert.Empty(FinBankReferenceNumber.Find("Viite 1232", 5));
            Assert.Empty(FinBankReferenceNumber.Find(null, 5));
        }

        [Fact]
        public void FinInvoiceBarcodeGivesItsParts()
        {
            var barcode = new FinInvoiceBarcode(Barcode);
            Assert.Equal(1, barcode.Version);
            Assert.Equal("12345600000785", barcode.BankAccountNumber.ToString());
            Assert.Equal(123.45m, barcode.Amount);
            Assert.Equal("1232", barcode.Reference.ToString());
            Assert.Equal(new DateTime(2027, 1, 31), barcode.DueDate);
            Assert.Equal(Barcode, barcode.ToString());
            // Changing the final check digit invalidates the barcode. A leading 3 throws
            // ArgumentException, and an empty string throws ArgumentNullException.
            Assert.False(FinInvoiceBarcode.IsValid(Barcode.Substring(0, 53) + "8"));
            Assert.Throws<ArgumentException>(() => new FinInvoiceBarcode("3" + Barcode.Substring(1)));
            Assert.Throws<ArgumentNullException>(() => new FinInvoiceBarcode(""));
            // Zeros in the due date field: no due date.
            string noDueDate = Barcode.Substring(0, 43) + "0000000000";
            // The first 43 digits are kept and the next ten replaced with zeros. The last digit is
            // then recomputed with Modulus137 over those 53, so the barcode stays valid and only
            // the due-date field changes.
            noDueDate += Checksum.CalculateModulus137(noDueDate);
            Assert.Equal(DateTime.MinValue, new FinInvoiceBarcode(noDueDate).DueDate);
        }

        [Fact]
        public void MoneyComputesWithinOneRegion()
        {
            var fi = new CultureInfo("fi-FI");
            // Money.Empty takes the current culture, which must name a region.
            System.Threading.Thread.CurrentThread.CurrentCulture = fi;
            var a = new Money(10.5m, fi);
            var b = new Money(2m, fi);
            Assert.Equal(12.5m, (a + b).Value);
            Assert.Equal(8.5m, (a - b).Value);
            // Multiplying and dividing two Money values works on their Value, so 10.5 × 2 = 21 and
            // 10.5 / 2 = 5.25.
            Assert.Equal(21m, (a * b).Value);
            Assert.Equal(5.25m, (a / b).Value);
            Assert.Equal(14.5m, Money.Sum(new[] { a, b, b }).Value);
            Assert.True(a >= b);
            Assert.Equal(10.5m.ToString("C", fi.NumberFormat), a.ToString());
            var us = new Money(1m, new CultureInfo("en-US"));
            // Adding or summing amounts from different regions throws RegionMismatchException. A
            // neutral culture such as "en" names no region and is refused.
            Assert.Throws<RegionMismatchException>(() => a + us);
            Assert.Throws<RegionMismatchException>(() => Money.Sum(new[] { a, us }));
            Assert.Throws<ArgumentException>(() => new Money(1m, new CultureInfo("en")));
            var sv = new Money(10.5m, new CultureInfo("sv-FI"));
            // fi-FI and sv-FI share a region, so equality and hash code follow the region rather
            // than the culture name.
            Assert.Equal(a, sv);
            Assert.Equal(a.GetHashCode(), sv.GetHashCode());
            // Built from a RegionInfo, Money picks a culture for that region; for "AR" it is
            // es-AR.
            Assert.Equal("es-AR", new Money(1m, new RegionInfo("AR")).Culture.Name);
        }

        public enum Color { Red, Green }

        public class IniSettings
        {
            public IniSettings() { Servers = new List<IniServer>(); }
            [IniSection("General")] public IniGeneral General { get; set; }
            /// <summary>
            /// IsCollection writes each list item as its own [Server] section, and reading fills
            /// the list back in file order.
            /// </summary>
            [IniSection("Server", typeof(IniServer), IsCollection = true)] public List<IniServer> Servers { get; set; }
        }

        public class IniGeneral
        {
            [IniProperty] public Guid Id { get; set; }
            /// <summary>
            /// The key is written as "Farbe" instead of the property name, as the test's Contains
            /// check shows.
            /// </summary>
            [IniProperty("Farbe")] public Color Color { get; set; }
            [IniProperty] public int Count { get; set; }
            [IniProperty] public double Rate { get; set; }
        }

        public class IniServer
        {
            [IniProperty] public Uri Url { get; set; }
        }

        [Fact]
        public void IniSerializerWritesAndReadsBack()
        {
            var item = new IniSettings { General = new IniGeneral { Id = Guid.NewGuid(), Color = Color.Green, Count = 42, Rate = 1.5 } };
            item.Servers.Add(new IniServer { Url = new Uri("http://localhost/a?x=1") });
            item.Servers.Add(new IniServer { Url = new Uri("http://localhost/b") });
            var writer = new StringWriter();
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The file is written under fi-FI, whose decimal separator is a comma, and read under
            // the original culture. Getting Rate back as 1.5 shows the value survives the culture
            // switch.
            CultureInfo.CurrentCulture = new CultureInfo("fi-FI");
            try
            {
                new IniSerializer(typeof(IniSettings)).Serialize(writer, item);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Contains("Farbe = Green", writer.ToString());
            var empty = new StringWriter();
            new IniSerializer(typeof(IniSettings)).Serialize(empty, new IniSettings());
            // A default IniSettings (General null, Servers empty) writes nothing at all.
            Assert.Equal("", empty.ToString());

            var read = (IniSettings)new IniSerializer(typeof(IniSettings)).Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(item.General.Id, read.General.Id);
            Assert.Equal(Color.Green, read.General.Color);
            Assert.Equal(42, read.General.Count);
            Assert.Equal(1.5, read.General.Rate);
            Assert.Equal(new[] { "http://localhost/a?x=1", "http://localhost/b" }, read.Servers.Select(s => s.Url.ToString()).ToArray());

            // Row 3 counts the comment line and the section line, so rows start at 1. The failed
            // int conversion of "many" is kept as a FormatException inner exception.
            var ex = Assert.Throws<IniException>(() => new IniSerializer(typeof(IniSettings)).Deserialize(new StringReader("; settings\n[General]\nCount = many\n")));
            Assert.Equal(3, ex.Row);
            Assert.IsType<FormatException>(ex.InnerException);
        }

        private sealed class NumberCache : Cache<string, int>
        {
        }

        [Fact]
        public void CacheAddsReplacesAndDisposes()
        {
            var cache = new NumberCache();
            // SetItem returns true when it adds a key and false when it replaces one; GetItem then
            // sees the new value.
            Assert.True(cache.SetItem("a", 1));
            Assert.False(cache.SetItem("a", 2));
            Assert.Equal(2, cache.GetItem("a"));
            int value = 0;
            Assert.True(cache.TryGetItem("a", ref value));
            Assert.Equal(2, value);
            Assert.False(cache.TryGetItem("b", ref value));
            // A miss in TryGetItem resets the ref value to default (0), not leaving the earlier 2.
            Assert.Equal(0, value);
            Assert.Throws<KeyNotFoundException>(() => cache.GetItem("b"));
            cache.Dispose();
            // Any access after Dispose throws ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => cache.GetItem("a"));

            // Threads that set the same new keys at once: each key is added by one of them.
            var shared = new NumberCache();
            var faults = new List<Exception>();
            int added = 0;
            // The four-party barrier lines all threads up before each key, so they race to set the
            // same key i together. A total of 1000 means exactly one thread's SetItem returned
            // true for each key, with no exceptions.
            var barrier = new System.Threading.Barrier(4);
            var threads = Enumerable.Range(0, 4).Select(t => new System.Threading.Thread(() =>
            {
                for (int i = 0; i < 1000; i++)
                {
                    barrier.SignalAndWait();
                    try
                    {
                        if (shared.SetItem(i.ToString(CultureInfo.InvariantCulture), t))
                            System.Threading.Interlocked.Increment(ref added);
                    }
                    catch (Exception e)
                    {
                        lock (faults) faults.Add(e);
                    }
                }
            })).ToList();
            threads.ForEach(thread => thread.Start());
            threads.ForEach(thread => thread.Join());
            Assert.Empty(faults);
            Assert.Equal(1000, added);
        }

        [Fact]
        public void ConsoleWritesExceptions()
        {
            var output = new StringWriter();
            var original = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                // With Usage null, only the message is printed. With Usage set, a
                // CommandLineException is followed by the usage line. Other exceptions are printed
                // starting with their type name and message.
                Valvovio.Console.Usage = null;
                Valvovio.Console.WriteException(new CommandLineException("bad switch"));
                Valvovio.Console.Usage = "usage: mips [--install]";
                Valvovio.Console.WriteException(new CommandLineException("bad switch"));
                Valvovio.Console.WriteException(new InvalidOperationException("broken"));
            }
            finally
            {
                // Usage is static, so it is reset here in case other code reads it.
                Valvovio.Console.Usage = null;
                System.Console.SetOut(original);
            }
            var lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("bad switch", lines[0]);
            Assert.Equal("usage: mips [--install]", lines[1]);
            Assert.StartsWith("System.InvalidOperationException: broken", lines[2]);
        }

        public class Letter
        {
            public string To { get; set; }
        }

        [Fact]
        public void ExtensionMethodsWork()
        {
            Assert.True("a@b.fi".IsEmail());
            Assert.True("123".IsNumber());
            Assert.Equal("ab", "abc".Left(2));
            Assert.Equal("bc", "abc".Right(2));
            Assert.Equal(2, "two words".WordCount());
            Assert.Equal(7, "7".ToType<int>());
            // An empty string converts to the type's default, 0.
            Assert.Equal(0, "".ToType<int>());
            // A unique container name per run. Encrypt changes the text and Decrypt with the same
            // name gives it back.
            string container = "valvovio-test-" + Guid.NewGuid().ToString("N");
            string secret = "salasana".Encrypt(container);
            Assert.NotEqual("salasana", secret);
            Assert.Equal("salasana", secret.Decrypt(container));

            Assert.Equal("0F", ((byte)15).ToHex());
            Assert.Equal("AQI=", new byte[] { 1, 2 }.ToBase64());
            Assert.Equal('Ä', 'ä'.ToUpper());
            // The first date is a Saturday and the second a Monday.
            Assert.True(new DateTime(2026, 12, 12).IsWeekend());
            Assert.False(new DateTime(2026, 12, 14).IsWeekend());
            var dictionary = new Dictionary<string, int>();
            dictionary.SetValue("a", 1);
            dictionary.SetValue("a", 2);
            Assert.Equal(2, dictionary.GetValue("a"));
            Assert.Equal(5, dictionary.GetValue("b", 5));
            Assert.Throws<KeyNotFoundException>(() => dictionary.GetValue("b"));
            // IsBetween includes its upper bound: 5 lies between 1 and 5.
            Assert.True(5.IsBetween(1, 5));
            Assert.True("b".In("a", "b"));
            Assert.Equal(2.0, new[] { 1, 2, 3 }.Average());
            Assert.Equal("1, 2, 3", new[] { 1, 2, 3 }.Join());
            // The minus sign counts, so -42 has length 3.
            Assert.Equal(3, (-42).Length());
            // GetAttribute works on an instance and on a Type alike, and finds Payment's single
            // Record attribute with its ";" delimiter.
            Assert.Equal(";", new Payment().GetAttribute<RecordAttribute>().Single().Delimiter);
            Assert.Single(typeof(Payment).GetAttribute<RecordAttribute>());

            var xml = new MemoryStream(Encoding.UTF8.GetBytes("<Letter><To>Expera</To></Letter>"));
            Assert.Equal("Expera", typeof(Letter).XmlDeserialize<Letter>(xml).To);
        }

        [Fact]
        public void FileHelpersCopyCompareAndLock()
        {
            string dir = TestFiles.NewFolder();
            string a = Path.Combine(dir, "a.txt"), b = Path.Combine(dir, "b.txt");
            System.IO.File.WriteAllText(a, "first\nsecond\nthird\n");
            System.IO.File.WriteAllText(b, "first\nsecond\nthird\n");
            Assert.True(Valvovio.IO.File.IsContentSame(a, b));
            // "first\n" (6) + "second\n" (7) + "third\n" (6) = 19 bytes.
            Assert.Equal(19, Valvovio.IO.File.Length(a));
            Assert.True(Valvovio.IO.File.GetLatestTime(a) >= System.IO.File.GetLastWriteTime(a));

            var copy = new MemoryStream();
            Valvovio.IO.File.Copy(a, copy);
            Assert.Equal("first\nsecond\nthird\n", Encoding.UTF8.GetString(copy.ToArray()));
            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
                Valvovio.IO.File.Copy(a, writer, "tiedosto");
            Assert.Contains(">Zmlyc3QKc2Vjb25kCnRoaXJkCg==</tiedosto>", xml.ToString());

            using (ExclusiveFileStream.Open(a))
                Assert.Throws<ExclusiveFileStreamException>(() => ExclusiveFileStream.Open(a));

            using (var reader = new EnumerableStreamReader(a))
                Assert.Equal(new[] { "first", "second", "third" }, reader.ToArray());
            using (var reader = new StreamReader(a))
            {
                // SkipLines(2) passes over "first" and "second", so the next ReadLine returns
                // "third".
                reader.SkipLines(2);
                Assert.Equal("third", reader.ReadLine());
            }

            string tempName;
            using (var temp = new TempFileStream())
            {
                tempName = temp.Name;
                new MemoryStream(new byte[] { 1, 2, 3 }).Copy(temp);
                Assert.Equal(3, temp.Length);
            }
            // Disposing the TempFileStream deletes its file.
            Assert.False(System.IO.File.Exists(tempName));
            System.IO.File.AppendAllText(b, "x");
            Assert.False(Valvovio.IO.File.IsContentSame(a, b));
        }

        [Fact]
        public void FileArchiveEngineAllocatesCommitsCancelsAndPurges()
        {
            string dir = TestFiles.NewFolder();
            string archive = Path.Combine(dir, "sent");
            string a = Path.Combine(dir, "lasku.xml"), b = Path.Combine(dir, "other", "lasku.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(b));
            System.IO.File.WriteAllText(a, "a");
            System.IO.File.WriteAllText(b, "b");
            using (var engine = new FileArchiveEngine(archive))
            {
                // Allocate reserves an archive name. The second "lasku.xml", from another folder,
                // gets "lasku_1.xml", and allocating the same source twice throws.
                engine.Allocate(a, true).Close();
                engine.Allocate(b, true).Close();
                Assert.Throws<FileArchiveAllocateException>(() => engine.Allocate(a, true));
                // Commit(a) moves a into the archive. Cancel(b) removes b's reserved copy and
                // leaves b in place.
                engine.Commit(a);
                Assert.False(System.IO.File.Exists(a));
                Assert.Equal("a", System.IO.File.ReadAllText(Path.Combine(archive, "lasku.xml")));
                Assert.Equal("b", System.IO.File.ReadAllText(Path.Combine(archive, "lasku_1.xml")));
                engine.Cancel(b);
                Assert.True(System.IO.File.Exists(b));
                Assert.False(System.IO.File.Exists(Path.Combine(archive, "lasku_1.xml")));

                System.IO.File.WriteAllText(a, "again");
                // The archive already holds "lasku.xml", so this allocation gets "lasku_1.xml",
                // freed by the cancel. Commit() with no argument commits it.
                engine.Allocate(a, true).Close();
                engine.Commit();
                Assert.True(System.IO.File.Exists(Path.Combine(archive, "lasku_1.xml")));
                System.IO.File.WriteAllText(a, "third");
                // With false as the second argument, allocating a again throws
                // FileArchiveAllocateException.
                Assert.Throws<FileArchiveAllocateException>(() => engine.Allocate(a, false));

                // A one-day age limit removes nothing, since both files are new. A negative limit
                // removes both, and GetPurgedFiles lists the two files.
                engine.Purge(TimeSpan.FromDays(1));
                Assert.Empty(engine.GetPurgedFiles());
                engine.Purge(TimeSpan.FromDays(-1));
                Assert.Equal(2, engine.GetPurgedFiles().Count);
                Assert.Empty(Directory.GetFiles(archive));
            }
        }

        [Record(";")]
        public class Payment
        {
            [Field(1)] public string Payer { get; set; }
            /// <summary>
            /// Dates are written and read as yyyyMMdd.
            /// </summary>
            [Field(2)] [FieldConverter(ConverterKind.Date, "yyyyMMdd")] public DateTime Date { get; set; }
            [Field(3)] public decimal Amount { get; set; }
        }

        [Fact]
        public void StructuredFileWritesAndReadsRecords()
        {
            string file = Path.Combine(TestFiles.NewFolder(), "payments.txt");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under fi-FI the amount is written with a comma, as "150,75".
            CultureInfo.CurrentCulture = new CultureInfo("fi-FI");
            try
            {
                using (var writer = new StructuredFileWriter<Payment>(file, false))
                {
                    writer.Write(new[] { new Payment { Payer = "Oy Ab", Date = new DateTime(2027, 1, 31), Amount = 150.75m }, new Payment { Payer = "Ky", Date = new DateTime(2026, 12, 1), Amount = 5 } });
                    // A null Payer is written as an empty first field.
                    writer.Write(new Payment { Date = new DateTime(2027, 2, 1), Amount = 1 });
                }
                Assert.Equal("Oy Ab;20270131;150,75", System.IO.File.ReadAllLines(file)[0]);
                Assert.Equal(";20270201;1", System.IO.File.ReadAllLines(file)[2]);
                using (var reader = new StructuredFileReader<Payment>(file))
                {
                    var read = reader.ToList();
                    Assert.Equal(3, read.Count);
                    Assert.Equal(new DateTime(2027, 1, 31), read[0].Date);
                    Assert.Equal(150.75m, read[0].Amount);
                    Assert.Equal("Ky", read[1].Payer);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // Letter has no Record attribute, so a writer for it is refused with
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new StructuredFileWriter<Letter>(file, true));
        }

        [Fact]
        public void FileInfoCopiesToStreamAndUri()
        {
            string dir = TestFiles.NewFolder();
            var source = new FileInfo(Path.Combine(dir, "a.pdf"));
            System.IO.File.WriteAllBytes(source.FullName, new byte[] { 37, 80, 68, 70 });
            var copy = new MemoryStream();
            source.Copy(copy);
            Assert.Equal(4, copy.Length);
            string target = Path.Combine(dir, "b.pdf");
            // Copying to a file Uri writes the same four bytes to the target path.
            source.Copy(new Uri(target));
            Assert.Equal(new byte[] { 37, 80, 68, 70 }, System.IO.File.ReadAllBytes(target));
        }
    }

    internal static class TestFiles
    {
        /// <summary>The folder of the test assembly (its code base: the runner may shadow-copy it).</summary>
        public static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(TestFiles).Assembly.CodeBase).LocalPath);

        /// <summary>The path of a file in tests/data.</summary>
        public static string Data(string name)
        {
            return Path.Combine(Bin, "data", name);
        }

        /// <summary>Waits until the condition holds, at most the given seconds; gives its last value.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 60)
        {
            // Checks four times a second, so seconds × 4 tries. For example, 5 seconds gives 20
            // checks 250 ms apart, then one final check whose result is returned.
            for (int i = 0; i < seconds * 4; i++)
            {
                if (condition())
                    return true;
                System.Threading.Thread.Sleep(250);
            }
            return condition();
        }

        public static string NewFolder()
        {
            // Each call makes a new GUID-named folder under valvovio-tests in the system temp
            // folder. These folders are not deleted here.
            string dir = Path.Combine(Path.GetTempPath(), "valvovio-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
