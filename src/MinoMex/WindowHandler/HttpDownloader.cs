using System;
using System.Linq;
using System.Text;

namespace VelvaZo.WindowHandler
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Net;
    using System.IO;
    using System.IO.Compression;
    using HtmlAgilityPack;
    using System.Web;

    /// <summary>
    /// Downloads a page and decompresses it. Text is decoded with the charset from the HTTP header,
    /// then re-decoded if a meta tag declares a different charset.
    /// </summary>
    public class HttpDownloader
    {

        private readonly string _referer;
        private readonly string _userAgent;
        private HttpWebRequest request;

        public Encoding Encoding { get; set; }
        public WebHeaderCollection Headers { get; set; }
        public Uri Url { get; set; }

        public HttpDownloader(string url, string referer, string userAgent)
        {
            this.Url = new Uri(url);
            this._userAgent = userAgent;
            this._referer = referer;
        }

        public string GetPage()
        {
            // Each call creates a new request. Abort acts on the latest one and needs GetPage to
            // have been called first.
            request = (HttpWebRequest)WebRequest.Create(this.Url);
            if (!string.IsNullOrEmpty(this._referer)) request.Referer = this._referer;
            if (!string.IsNullOrEmpty(this._userAgent)) request.UserAgent = this._userAgent;
            // Compression is only advertised, not decoded automatically; ProcessContent unwraps
            // gzip and deflate itself.
            request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip,deflate");

            using (var response = (HttpWebResponse)(request.GetResponse()))
            {
                Headers = response.Headers;
                // After redirects, Url holds the final address rather than the one passed to the
                // constructor.
                Url = response.ResponseUri;

                return ProcessContent(response);
            }
        }

        public void Abort()
        {
            request.Abort();
        }

        private string ProcessContent(HttpWebResponse response)
        {
            SetEncodingFromHeader(response);
            Stream stream = response.GetResponseStream();

            if (response.ContentEncoding.ToLower().Contains("gzip"))
                stream = new GZipStream(stream, CompressionMode.Decompress);
            else if (response.ContentEncoding.ToLower().Contains("deflate"))
                stream = new DeflateStream(stream, CompressionMode.Decompress);

            // The whole body is buffered so it can be decoded a second time with the meta charset.
            MemoryStream memStream = new MemoryStream();

            int bytesRead;
            byte[] buffer = new byte[0x1000];
            bytesRead = stream.Read(buffer, 0, buffer.Length);
            while (bytesRead > 0)
            {
                memStream.Write(buffer, 0, bytesRead);
                bytesRead = stream.Read(buffer, 0, buffer.Length);
            }
            stream.Close();
            memStream.Position = 0;

            string html;
            // Falls back to UTF-8 when neither the header nor an earlier call set an Encoding.
            using (var sr = new StreamReader(memStream, this.Encoding ?? Encoding.UTF8))
            {
                html = sr.ReadToEnd().Trim();
                // Must run while the reader is still open, because it rewinds and re-reads the
                // same memory stream.
                html = CheckMetaCharSetAndReEncode(memStream, html);
            }
            return html;
        }

        private void SetEncodingFromHeader(HttpWebResponse response)
        {
            string charset = null;

            if (string.IsNullOrEmpty(response.CharacterSet))
            {
                // Example: "text/html; charset=\"utf-8\"" yields utf-8 once the surrounding quotes
                // are trimmed.
                Match m = Regex.Match(response.ContentType, @";\s*charset\s*=\s*(?<charset>.*)", RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    charset = m.Groups["charset"].Value.Trim(new char[] { '\'', '"' });
                }
            }
            else
            {
                charset = response.CharacterSet;
            }

            if (!string.IsNullOrEmpty(charset))
            {
                try
                {
                    // An unknown charset name throws ArgumentException. The exception is ignored,
                    // and Encoding keeps its previous value.
                    this.Encoding = Encoding.GetEncoding(charset);
                }
                catch (ArgumentException) { }
            }
        }

        private string GetCharset(string content)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(content);

            HtmlNodeCollection nodes = doc.DocumentNode.SelectNodes("//meta");
            // HtmlAgilityPack returns null rather than an empty collection when nothing matches.
            if (nodes == null) return null;
            foreach (var node in nodes)
            {
                // The first meta tag carrying charset= wins. This covers both the charset="x" form
                // and the content="...; charset=x" form.
                Match contentTypeMatch = new Regex("<meta\\s+.*?charset\\s*=\\s*(?<charset>[A-Za-z0-9_-]+)", RegexOptions.Singleline | RegexOptions.IgnoreCase)
                    .Match(node.OuterHtml);
                if (contentTypeMatch.Success)
                {
                    return contentTypeMatch.Groups["charset"].Value.ToLower() ?? "iso-8859-1";
                }
            }
            return null;
        }

        private string CheckMetaCharSetAndReEncode(Stream memStream, string html)
        {
            string charset = GetCharset(html);
            if(charset == null) return html;

            // A meta declaring unicode or utf-16 is re-read as UTF-8 instead.
            if (charset == "unicode" || charset == "utf-16") charset = "utf-8";
            try
            {
                Encoding metaEncoding = Encoding.GetEncoding(charset);

                if (this.Encoding != metaEncoding)
                {
                    // Re-decoding starts from the beginning of the buffered bytes, not from where
                    // the first read stopped.
                    memStream.Position = 0;
                    StreamReader sr = new StreamReader(memStream, metaEncoding);
                    html = sr.ReadToEnd().Trim();
                    sr.Close();
                }

            }
            catch (ArgumentException) { }

            return html;
        }
    }
}
