/*
 * Describes one on-screen window, found either from a handle or from the window under the centre
 * of a rectangle, and fills its details lazily on first read. Reading infostr hands the top-level
 * ancestor window and this object to InfoStrHandler; type reads infostr first, and url is parsed
 * from infostr together with the handle. For browser windows, title and keywords come from
 * downloading url and reading the page's HTML, then pushing the results into previewwindow.
 * Otherwise the title is the top-level window's caption text.
 */
using System;
using System.Text;
using System.Net;
using System.Drawing;
using System.Windows.Automation;

namespace VelvaZo.WindowHandler
{
    public enum InfostrCommands
    {
        setforeground,
        sendkey,
        clipboard,
        clearclipboard,
        wm_gettext,
        child,
        getfirst
    }

    public enum WindowType
    {
        Unknown,
        Browser,
        TextEditor,
        BrowserExplorer
    }

    public class Winfo
    {
        private IntPtr pointer;

        private String _infostr = null;
        public String infostr
        {
            get
            {
                // A null backing field means "not computed yet", so a handler that leaves it null
                // is asked again on every read.
                if (_infostr == null)
                {
                    InfoStrHandler.instance.SetInfoStrAndType(GetTopAncestor(pointer), this);
                }
                return _infostr;
            }
            set { _infostr = value; }
        }


        private WindowType _type;
        public WindowType type
        {
            get
            {
                // Reading infostr can already trigger the handler; if infostr is still null
                // afterwards, the handler is called a second time here.
                if (infostr == null)
                {
                    InfoStrHandler.instance.SetInfoStrAndType(GetTopAncestor(pointer), this);
                }
                return _type;
            }
            set { _type = value; }
        }

        private String _url = null;
        public String url
        {
            get
            {
                if (_url == null)
                {
                    _url = InfoStrHandler.instance.ParseInfoString(infostr, pointer);
                }
                return _url;
            }
            set { _url = value; }
        }
        public PreviewWindow previewwindow { get; set; }

        private String _title = null;
        public String title
        {
            get
            {
                if (_title == null)
                {
                    // Only Browser takes the download path here; BrowserExplorer falls to the
                    // caption, although UpdateTitleAndKeywords itself handles both.
                    if (type == WindowType.Browser)
                    {
                        UpdateTitleAndKeywords();
                    }
                    else
                    {
                        _title = GetWindowTitle(GetTopAncestor(pointer));
                    }

                }
                return _title;
            }
            set { _title = value; }
        }
        private String keywords;

        private HttpDownloader dloader;
        /// <summary>
        /// dloader is only assigned inside UpdateTitleAndKeywords, so this needs that method to
        /// have run first.
        /// </summary>
        public void AbortFetch()
        {
            dloader.Abort();
        }
        public Winfo(Rectangle rectangle, Rectangle Bounds)
        {
            type = WindowType.Unknown;
            // Centre of the rectangle, shifted by the Bounds origin; e.g. rectangle (10,20,100,50)
            // with Bounds at (1920,0) gives (10+1920+50, 20+0+25) = (1980,45).
            int x = rectangle.X + (Bounds.X + rectangle.Width / 2);
            int y = rectangle.Y + (Bounds.Y + rectangle.Height / 2);
            Point clickedPoint = new Point(x, y);
            this.pointer = FindWindow.WindowFromPoint(clickedPoint);
        }

        public Winfo(IntPtr pointer)
        {
            type = WindowType.Unknown;
            this.pointer = pointer;
        }

        string GetWindowTitle(IntPtr pointer)
        {
            // Captions longer than the 1024-character buffer come back cut short.
            StringBuilder title = new StringBuilder(1024);
            FindWindow.GetWindowText(pointer, title, 1024);
            return title.ToString();
        }

        IntPtr GetTopAncestor(IntPtr pointer)
        {
            // Walks up parent links until GetParent returns zero, so the result is the outermost
            // window containing the handle.
            IntPtr parent = FindWindow.GetParent(pointer);
            if (parent == System.IntPtr.Zero)
            {
                return pointer;
            }
            return GetTopAncestor(parent);

        }


        /// <summary>
        /// Requires previewwindow to be set, since every branch writes into it.
        /// </summary>
        public void UpdateTitleAndKeywords()
        {
            if (type == WindowType.Browser || type == WindowType.BrowserExplorer)
            {
                WebClient w = new WebClient();
                keywords = "";
                String parsedWebpage = "";
                // Any download failure is swallowed and leaves parsedWebpage empty, which then
                // takes the caption fallback below.
                try
                {
                    dloader = new HttpDownloader(url, null, null);
                    parsedWebpage = dloader.GetPage();
                }
                catch (Exception)
                {
                }
                if (parsedWebpage == null || parsedWebpage == "")
                {
                    title = GetWindowTitle(GetTopAncestor(pointer));
                    previewwindow.SetKeywordsText("");    
                    previewwindow.SetTitleText(title);
                    previewwindow.EnableSavebtn();
                    return;
                }

                // Entities are decoded before the title is cut out, so the title comes back as
                // readable text.
                parsedWebpage = System.Web.HttpUtility.HtmlDecode(parsedWebpage);

                title = GetHtmlTitle(parsedWebpage).Trim();
                keywords = GetHtmlKeywords(parsedWebpage);
                previewwindow.SetTitleText(title);
                previewwindow.SetKeywordsText(keywords);
            }
            else
            {
                // For non-browser types this reads title, which fills it from the window caption.
                previewwindow.SetTitleText(title);
            }
            previewwindow.EnableSavebtn();
        }

        public static String GetFirefoxUrl(IntPtr pointer)
        {
            AutomationElement aeDesktop = AutomationElement.FromHandle(pointer);
            if (aeDesktop == null)
            {
                return null;
            }
            // Takes the first Document control anywhere below the window and reads its
            // ValuePattern value; null when either lookup finds nothing.
            AutomationElement aeDocument = aeDesktop.FindFirst(TreeScope.Subtree, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Document));
            if (aeDocument == null)
            {
                return null;
            }
            return ((ValuePattern)aeDocument.GetCurrentPattern(ValuePattern.Pattern)).Current.Value;
        }

        String GetHtmlKeywords(string str)
        {
            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(str);
            var result = doc.DocumentNode.SelectNodes("//meta[@name='keywords']");
            String kw = "";
            if (result != null)
            {
                // When several keyword meta tags exist, the last one's content wins; none gives an
                // empty string.
                foreach (HtmlAgilityPack.HtmlNode node in result)
                {
                    kw = node.Attributes["content"].Value;
                }
            }
                return kw;
        }

        String GetHtmlTitle(string str)
        {
            int pos1 = str.IndexOf("<title>", StringComparison.InvariantCultureIgnoreCase);
            int pos2 = str.IndexOf("</title>", StringComparison.InvariantCultureIgnoreCase);

            // Matches only a bare "<title>" tag with no attributes; if either tag is missing, the
            // window caption is used instead.
            if (pos1 < 0 || pos2 < 0)
            {
                return GetWindowTitle(GetTopAncestor(pointer));
            }

            // 7 is the length of "<title>"; for "<title>Hi</title>", pos1=0 and pos2=9, giving
            // Substring(7, 2) = "Hi".
            return str.Substring(pos1 + 7, pos2 - pos1 - 7);
        }
    }
}
