// Stand-in for the Expera server: a small HTTP server on a loopback prefix that takes the letters
// MIPS posts, checks their header and body, stores the decoded files in an inbox folder and answers
// with the number of invoices it took, or refuses the letter.
//
//   mono Expera.exe http://localhost:8088/expera/ /tmp/expera-inbox
//
// A letter: <kirje><otsake><vastaanottaja>Expera</vastaanottaja><lahettaja>…</lahettaja>
// <sovellus>VerkkoLaskuSiirto|SkannattuLaskuSiirto</sovellus></otsake><runko>…</runko></kirje>,
// the body <lasku><tiedosto>(Finvoice, base64)</tiedosto>[<kuva>(pdf, base64)</kuva>]</lasku> or
// <skannattu><kuva>(pdf, base64)</kuva>[<viivakoodi>54 digits</viivakoodi>]</skannattu>.
// Answer 200 <vastaus><dokumentteja>N</dokumentteja></vastaus>, or 400 <virhe>why</virhe>.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Expera
{
    public sealed class ExperaServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string inbox;

        public ExperaServer(string prefix, string inbox)
        {
            Uri uri = new Uri(prefix);
            if (!uri.IsLoopback)
                throw new ArgumentException("The stand-in listens on this machine only.", "prefix");
            this.inbox = inbox;
            Directory.CreateDirectory(inbox);
            listener.Prefixes.Add(prefix);
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Expera.exe <http://localhost:port/path/> <inbox folder>");
                return 2;
            }
            using (new ExperaServer(args[0], args[1]))
            {
                Console.WriteLine("Expera stand-in listening on {0}, inbox {1}", args[0], args[1]);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            return 0;
        }

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnContext, null);
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                return;
            }

            int status = 200;
            string answer;
            try
            {
                if (context.Request.HttpMethod != "POST")
                    throw new FormatException("Only POST is taken.");
                var letter = new XmlDocument();
                letter.Load(context.Request.InputStream);
                answer = "<vastaus><dokumentteja>" + Take(letter).ToString(CultureInfo.InvariantCulture) + "</dokumentteja></vastaus>";
            }
            catch (Exception ex) when (ex is FormatException || ex is XmlException)
            {
                status = 400;
                answer = "<virhe>" + SecurityElement.Escape(ex.Message) + "</virhe>";
            }

            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>Checks a letter and stores its files; returns the number of invoices taken.</summary>
        private int Take(XmlDocument letter)
        {
            if (Text(letter, "/kirje/otsake/vastaanottaja") != "Expera")
                throw new FormatException("The letter is not for Expera.");
            if (Text(letter, "/kirje/otsake/lahettaja").Length == 0)
                throw new FormatException("The letter has no sender.");
            string application = Text(letter, "/kirje/otsake/sovellus");
            string name = DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

            if (application == "VerkkoLaskuSiirto")
            {
                byte[] finvoice = Base64(letter, "/kirje/runko/lasku/tiedosto");
                if (finvoice == null)
                    throw new FormatException("The invoice letter has no Finvoice file.");
                string text = Encoding.GetEncoding("iso-8859-15").GetString(finvoice);
                if (!text.TrimStart().StartsWith("<SOAP-ENV:Envelope", StringComparison.Ordinal) || !Regex.IsMatch(text, "<eb:To>\\s*<eb:PartyId>[^<]+</eb:PartyId>"))
                    throw new FormatException("The Finvoice file has no SOAP frame with a receiver.");
                int invoices = Regex.Matches(text, "<Finvoice[\\s>]").Count;
                if (invoices == 0)
                    throw new FormatException("The Finvoice file holds no invoice.");
                byte[] pdf = Base64(letter, "/kirje/runko/lasku/kuva");
                if (pdf != null)
                    File.WriteAllBytes(Path.Combine(inbox, name + ".pdf"), CheckPdf(pdf));
                File.WriteAllBytes(Path.Combine(inbox, name + ".xml"), finvoice);
                return invoices;
            }
            if (application == "SkannattuLaskuSiirto")
            {
                byte[] pdf = Base64(letter, "/kirje/runko/skannattu/kuva");
                if (pdf == null)
                    throw new FormatException("The scanned letter has no pdf.");
                string barcode = Text(letter, "/kirje/runko/skannattu/viivakoodi");
                if (barcode.Length > 0 && !Regex.IsMatch(barcode, "^\\d{54}$"))
                    throw new FormatException("The barcode is not 54 digits.");
                File.WriteAllBytes(Path.Combine(inbox, name + ".pdf"), CheckPdf(pdf));
                if (barcode.Length > 0)
                    File.WriteAllText(Path.Combine(inbox, name + ".barcode"), barcode);
                return 1;
            }
            throw new FormatException("Unknown application '" + application + "'.");
        }

        private static byte[] CheckPdf(byte[] pdf)
        {
            if (pdf.Length < 5 || Encoding.ASCII.GetString(pdf, 0, 5) != "%PDF-")
                throw new FormatException("The pdf is not a PDF file.");
            return pdf;
        }

        private static string Text(XmlDocument letter, string path)
        {
            XmlNode node = letter.SelectSingleNode(path);
            return node == null ? string.Empty : node.InnerText.Trim();
        }

        private static byte[] Base64(XmlDocument letter, string path)
        {
            XmlNode node = letter.SelectSingleNode(path);
            return node == null ? null : Convert.FromBase64String(node.InnerText);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
