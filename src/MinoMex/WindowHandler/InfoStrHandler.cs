using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;

using System.Xml;
using System.Xml.Linq;

using VelvaZo.Properties;
using System.IO;
using VelvaZo.MWCommunication;

namespace VelvaZo.WindowHandler
{
    /// <summary>
    /// An info string is a colon-separated script. The first field is a window class name, and the
    /// remaining fields are commands that ParseInfoString runs in order.
    /// </summary>
    public class InfoStrHandler{

        public static string xmldatapath { get; set; }
        private static List<InfoStrData> infostrings = new List<InfoStrData>();

#region Singleton
        private InfoStrHandler()
        {
        }

        private static InfoStrHandler _instance   = null;
        public static InfoStrHandler instance
        {
            get{
                if(_instance == null)
                {
                    _instance = new InfoStrHandler();
                }
                return _instance;
            }
        }

#endregion
        /// <summary>
        /// Built-in entries, lowercased to match the lowercased class names they are compared
        /// against.
        /// </summary>
        public static void AddStrings()
        {
            infostrings = new List<InfoStrData>();
            // MOZILLA
            infostrings.Add(new InfoStrData(WindowType.Browser, "MozillaWindowClass:setforeground:sendkey[^L]:clearclipboard:SENDKEY[^C]:clipboard".ToLower()));

            // CHROME
            infostrings.Add(new InfoStrData(WindowType.Browser, "Chrome_RenderWidgetHostHWND:setforeground:SENDKEY[^L]:clearclipboard:SENDKEY[^C]:clipboard".ToLower()));

            // CHROME (newer window class)
            infostrings.Add(new InfoStrData(WindowType.Browser, "chrome_widgetwin_1:setforeground:SENDKEY[^L]:clearclipboard:SENDKEY[^C]:clipboard".ToLower()));

            // IE
            infostrings.Add(new InfoStrData(WindowType.BrowserExplorer, "IEFrame:GETFIRST:child[WorkerW]:child[ReBarWindow32]:child[Address Band Root]:child[Edit]:WM_GETTEXT".ToLower()));
        
            // MS WORD
            infostrings.Add(new InfoStrData(WindowType.TextEditor, "_WwB:WM_GETTEXT".ToLower()));
        
            // Notepad
            infostrings.Add(new InfoStrData(WindowType.TextEditor, "Notepad:WM_GETTEXT".ToLower()));

            // Windows
            infostrings.Add(new InfoStrData(WindowType.TextEditor, "HwndWrapper:WM_GETTEXT".ToLower()));
        }

        /// <summary>
        /// Expects root/data elements with a type attribute naming a WindowType (case-sensitive)
        /// and a value element. xmldatapath must be set first.
        /// </summary>
        public static void LoadInfostringFromXML()
        {
            lock (infostrings)
            {
                // The list is cleared before parsing. A bad element, missing attribute or unknown
                // type throws and leaves the list empty or partly filled.
                infostrings.Clear();
                // DTDs are skipped, and without a resolver no external resources are fetched while
                // reading.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                XDocument doc;
                using (var reader = XmlReader.Create(xmldatapath, settings))
                {
                    doc = XDocument.Load(reader);
                }
                var collection = doc.Element("root").Elements("data");

                foreach (var item in collection)
                {
                    var t = item.Attribute("type").Value; 
                    WindowType type = (WindowType)Enum.Parse(typeof(WindowType), t);
                    var str = item.Element("value").Value;
                    
                    infostrings.Add(new InfoStrData(type, str.ToLower()));
                }
            }
        }
        

        // Sets the datatype of the valid infostring found.
        public void SetInfoStrAndType(IntPtr pointer, Winfo winfo)
        {
            lock (infostrings)
            {
                string str = GetWindowClassName(pointer).ToLower();
                // The loop does not stop at the first hit, so the last matching entry wins. With
                // no match, winfo is left unchanged.
                for (int i = 0; i < infostrings.Count; i++)
                {
                    if (StartsMatch(str, infostrings[i].infostring))
                    {
                        winfo.type = infostrings[i].type;
                        winfo.infostr = infostrings[i].infostring;
                    }
                }
            }
        }

        /*
         * Gets the class name of the window behind the pointer, in lower case.
         */

        public static int infostrlength = 1024;

        private string GetWindowClassName(IntPtr pointer)
        {
            StringBuilder classname = new StringBuilder(infostrlength);
            FindWindow.GetClassName(pointer, classname, infostrlength);
            return classname.ToString().ToLower();
        }

        /*
         * Uses up to the shortest string and checks every character to make sure they are the same.
         * If one character isn't the same the str is not in the string.
         * If str1 ends first, the class name in str2 must end there too.
         */
        private bool StartsMatch(string str1, string str2)
        {
            // A class name that begins with the entry's class field also matches. For example,
            // "hwndwrapper[x]" matches "hwndwrapper:wm_gettext", but "note" does not match
            // "notepad:wm_gettext".
            for (int i = 0; i < str1.Length && i < str2.Length; i++)
            {
                if(str1[i] == ':' || str2[i] == ':')
                {
                    return true;
                }

                if (str1[i] != str2[i])
                {
                    return false;
                }
            }
            return str1.Length >= str2.Length || str2[str1.Length] == ':';
        }

        // Attempts to copy ctrl+c, the first time or two doesnt work for some reason.
        private IDataObject GetClipboardData(int count)
        {
            // Up to count attempts, each after 100 ms. ExternalException, thrown while another
            // process holds the clipboard, just triggers a retry. Returns null if every attempt
            // fails.
            IDataObject idata = null;
            for (int i = 0; i < count; i++)
            {
                if (idata != null) break;
                Thread.Sleep(100);

                try
                {
                    idata = Clipboard.GetDataObject();
                }
                catch (ExternalException)
                {
                }
            }
            return idata;
        }

        /// <summary>
        /// Field 0 is the class name and is skipped. clipboard and wm_gettext end the script with a
        /// result, and null means neither was reached. An unknown command name makes Enum.Parse
        /// throw.
        /// </summary>
        public string ParseInfoString(string infostring, IntPtr pointer)
        {
            string[] strings = infostring.Split(':');

            for (int i = 1; i < strings.Length; i++)
            {
                string[] commandparam = GetCommandAndParam(strings[i]);
                InfostrCommands command;
                command = (InfostrCommands)Enum.Parse(typeof(InfostrCommands), commandparam[0], true);

                switch (command)
                {
                    case InfostrCommands.clipboard:
                        // Together with GetClipboardData(10), this waits about 1.1 s at most.
                        Thread.Sleep(100);
                        IDataObject d = GetClipboardData(10);
                        if (d == null)
                            return "";

                        if (d.GetDataPresent(DataFormats.Text))
                        {
                            var url = d.GetData(DataFormats.Text);

                            if (url == null)
                            {
                                return "";
                            }
                            return url.ToString();
                        }
                        else
                        {
                            return "";
                        }

                    case InfostrCommands.sendkey:
                        SendKeys.SendWait(commandparam[1]);
                        break;

                    case InfostrCommands.setforeground:
                        FindWindow.SetForegroundWindow(pointer);
                        break;

                    case InfostrCommands.clearclipboard:
                        Clipboard.Clear();
                        break;

                    case InfostrCommands.wm_gettext:
                        StringBuilder lpString = new StringBuilder(1024);
                        // The 1024-character buffer cuts longer text.
                        FindWindow.SendMessage(pointer, FindWindow.WM_GETTEXT, new IntPtr(1024), lpString);
                        return lpString.ToString();

                    case InfostrCommands.child:
                        // Takes the first child of that class. If none exists, pointer becomes
                        // IntPtr.Zero and later steps act on it.
                        pointer = FindWindow.FindWindowEx(pointer, IntPtr.Zero, commandparam[1], IntPtr.Zero);
                        break;

                    case InfostrCommands.getfirst:
                        // Climbs to the top-level window so that child lookups start from the
                        // frame.
                        pointer = GetTopAncestor(pointer);
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// Recursion depth equals the number of ancestors above the window.
        /// </summary>
        private IntPtr GetTopAncestor(IntPtr pointer)
        {
            IntPtr parent = FindWindow.GetParent(pointer);

            if (parent == IntPtr.Zero)
            {
                return pointer;
            }

            return GetTopAncestor(parent);
        }

        /*
         * Used to split the string by character
         * example:
         *      command[param]
         *      Returns string array with 2 strings in
         *      [0] = command
         *      [1] = param
         */
        private string[] GetCommandAndParam(string str)
        {
            // Example: "child[address band root]" gives ["child", "address band root"]. Text
            // without brackets gives [str, null]. Parameters cannot contain ':' because the script
            // was already split on it.
            int start = -1;
            string[] commandparam = new string[2];
            commandparam[0] = str;
            for (int i = 0; i < str.Length; i++){
                if (str[i].Equals('[')){
                    commandparam[0] = str.Substring(0, i);
                    start = i + 1;
                }
                else if (str[i].Equals(']')){
                    commandparam[1] = str.Substring(start, i - start);
                }
            }
            return commandparam;
        }

    }
}
