using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using VelvaZo;
using VelvaZo.Properties;
using VelvaZo.TextCapture;
using VelvaZo.WindowHandler;
using Xunit;

namespace MinoMex.Tests
{
    // A web page on this machine; with no html it never answers.
    class Page : IDisposable
    {
        private HttpListener listener = new HttpListener();
        public string url;
        public bool requested;

        public Page(string html, string charset = "utf-8")
        {
            // Port 0 makes the system pick a free port. The listener is stopped so HttpListener
            // can take that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = "http://localhost:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            // Only the first request is answered.
            listener.BeginGetContext(result =>
            {
                HttpListenerContext context = listener.EndGetContext(result);
                requested = true;
                // With no html the request is left open, so the client waits.
                if (html == null) return;
                byte[] body = Encoding.UTF8.GetBytes(html);
                // The header names the given charset, but the body is always UTF-8.
                context.Response.ContentType = "text/html; charset=" + charset;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }, null);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    public class PreviewTests : UiTest
    {
        /// <summary>
        /// Windows of X class FakeBrowser count as browsers. wm_gettext reads the xterm's title,
        /// which each test sets to the page's url.
        /// </summary>
        const string BrowserRule = "<data type=\"Browser\"><value>FakeBrowser:wm_gettext</value></data>";

        static PreviewWindow CaptureImage(Capture capture)
        {
            // A drag from (20,20) to (80,60) gives a 60x40 picture inside the xterm at the top
            // left.
            CaptureTests.Drag(CaptureTests.StartImageCapture(capture), new Point(20, 20), new Point(80, 60));
            return Ui.Open<PreviewWindow>();
        }

        static string Field(PreviewWindow preview, string name)
        {
            return Ui.Find<TextBox>(preview, name).Text;
        }

        static Button Save(PreviewWindow preview)
        {
            return Ui.Find<Button>(preview, "savebtn");
        }

        [Fact]
        public void ImageOfBrowser_TakesTitleAndKeywordsFromPage_AndSavesPicture()
        {
            Capture capture = Ui.StartToolbar();
            Ui.LoadRules(BrowserRule);
            using (Page page = new Page("<html><head><title>Mind maps</title><meta name=\"keywords\" content=\"maps, ideas\"></head></html>"))
            using (Xterm browser = new Xterm("FakeBrowser", page.url))
            using (MainProgram main = new MainProgram(capture))
            {
                PreviewWindow preview = CaptureImage(capture);
                // Save is enabled only once the page has been fetched.
                Ui.PumpUntil(() => Save(preview).Enabled, "the page");
                Assert.Equal("Mind maps", Field(preview, "titlebox"));
                Assert.Equal(page.url, Field(preview, "urlbox"));
                Assert.Equal("maps, ideas", Field(preview, "keywordsbox"));

                // The file is numbered with the next capture count and written to the temp folder.
                int count = Settings.Default.CaptureCount + 1;
                Save(preview).PerformClick();
                string path = Path.Combine(Path.GetTempPath(), "Captured_image_" + count + ".png");
                // The fields are kind, path, title, url and keywords, separated by tabs.
                Assert.Equal("picture\t" + path + "\tMind maps\t" + page.url + "\tmaps, ideas", main.Receive());
                using (Bitmap saved = new Bitmap(path))
                {
                    Assert.Equal(new Size(60, 40), saved.Size);
                    // The xterm as it looks, not dimmed by the overlay.
                    Assert.Equal(Color.White.ToArgb(), saved.GetPixel(30, 20).ToArgb());
                }
                Assert.True(preview.IsDisposed);
            }
        }

        [Fact]
        public void BuiltInBrowserRule_TakesUrlFromAddressBar()
        {
            InfoStrHandler.AddStrings();
            using (Form browser = new Form())
            {
                TextBox address = new TextBox { Text = "http://localhost/maps" };
                browser.Controls.Add(address);
                browser.Show();
                address.SelectAll();
                // A window whose class can't be read matches no rule.
                Assert.Equal(WindowType.Unknown, new Winfo(browser.Handle).type);
                IntPtr top = browser.Handle;
                while (FindWindow.GetParent(top) != IntPtr.Zero) top = FindWindow.GetParent(top);
                // The class is set on the top-level window, because rules are matched against the
                // top ancestor.
                Process.Start("xdotool", "set_window --class Chrome_WidgetWin_1 " + top).WaitForExit();

                Assert.Equal("http://localhost/maps", new Winfo(browser.Handle).url);
            }
        }

        [Fact]
        public void PageWithUnknownCharset_StillGivesItsTitle()
        {
            Capture capture = Ui.StartToolbar();
            Ui.LoadRules(BrowserRule);
            using (Page page = new Page("<title>Mind maps</title>", "x-unknown"))
            using (Xterm browser = new Xterm("FakeBrowser", page.url))
            {
                PreviewWindow preview = CaptureImage(capture);
                Ui.PumpUntil(() => Save(preview).Enabled, "the page");
                Assert.Equal("Mind maps", Field(preview, "titlebox"));
            }
        }

        [Fact]
        public void TextFromWindowWithoutRule_SendsTextAndWindowTitle_InOneLine()
        {
            Capture capture = Ui.StartToolbar();
            Ui.LoadRules(BrowserRule);
            using (Xterm editor = new Xterm("Notes", "notes.txt"))
            using (MainProgram main = new MainProgram(capture))
            {
                CopyTextForm form = CaptureTests.CaptureTextFrom(capture, editor.handle);
                // The text holds a tab, a newline and a backslash, so the escaping of each is
                // tested.
                Clipboard.SetText("one\ttwo\nthree\\");
                Ui.Find<Button>(form, "captureTextbtn").PerformClick();
                PreviewWindow preview = Ui.Open<PreviewWindow>();
                Ui.PumpUntil(() => Save(preview).Enabled, "the window info");
                Assert.Equal("", Field(preview, "urlbox"));

                Save(preview).PerformClick();
                // \t, \n and \\ are escaped so the message stays on one line and splits cleanly on
                // tabs. A window without a rule gives an empty url, which leaves a trailing tab.
                Assert.Equal("text\tone\\ttwo\\nthree\\\\\tnotes.txt\t", main.Receive());
            }
        }

        [Fact]
        public void PageThatCannotBeFetched_FallsBackToWindowTitle()
        {
            Capture capture = Ui.StartToolbar();
            Ui.LoadRules(BrowserRule);
            string url;
            // The page is closed before use, so its url points at a port nobody serves.
            using (Page gone = new Page(null))
            {
                url = gone.url;
            }
            using (Xterm browser = new Xterm("FakeBrowser", url))
            {
                PreviewWindow preview = CaptureImage(capture);
                Ui.PumpUntil(() => Save(preview).Enabled, "the fallback");
                // The window title is the xterm's title, which here is the url.
                Assert.Equal(url, Field(preview, "titlebox"));
                Assert.Equal("", Field(preview, "keywordsbox"));
            }
        }

        [Fact]
        public void Stop_EnablesSave_AndCancelSendsNothing()
        {
            Capture capture = Ui.StartToolbar();
            Ui.LoadRules(BrowserRule);
            using (Page slow = new Page(null))
            using (Xterm browser = new Xterm("FakeBrowser", slow.url))
            using (MainProgram main = new MainProgram(capture))
            {
                PreviewWindow preview = CaptureImage(capture);
                // Once the request has arrived the fetch is under way, and Save stays disabled.
                Ui.PumpUntil(() => slow.requested, "the page request");
                Assert.False(Save(preview).Enabled);
                Ui.Find<Button>(preview, "stopbtn").PerformClick();
                Assert.True(Save(preview).Enabled);

                Ui.Find<Button>(preview, "cancelbtn").PerformClick();
                Assert.True(preview.IsDisposed);
                // Cancel sent nothing, so the first line received is the one sent on close.
                capture.Close();
                Assert.Equal("closing", main.Receive());
            }
        }
    }
}
