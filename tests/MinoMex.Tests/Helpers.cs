using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using VelvaZo;
using VelvaZo.MWCommunication;
using VelvaZo.WindowHandler;
using Xunit;

namespace MinoMex.Tests
{
    // Closes whatever a test left open, so that the next one starts the toolbar's server anew.
    public class UiTest : IDisposable
    {
        public void Dispose()
        {
            // The list is copied because closing a form changes Application.OpenForms. Invoke is
            // used because a form may belong to another thread's message loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                form.Invoke(new MethodInvoker(form.Close));
            }
            // This lets the closes be processed before the next test starts.
            Application.DoEvents();
        }
    }

    static class Ui
    {
        // Runs the message loop until the condition holds.
        public static void PumpUntil(Func<bool> condition, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // After 15 seconds the test fails instead of hanging.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15), "timed out waiting for " + what);
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static Capture StartToolbar()
        {
            // Rule strings and translations are loaded before the toolbar is created.
            InfoStrHandler.AddStrings();
            TranslatedStrings.LoadTranslations();
            Capture capture = new Capture();
            capture.Show();
            PumpUntil(() => capture.Visible, "the toolbar");
            return capture;
        }

        public static ToolStripItem Button(Capture capture, string name)
        {
            return ((ToolStrip)capture.Controls["toolStrip1"]).Items[name];
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static T Open<T>() where T : Form
        {
            // This gives the most recently opened form of that type, or null.
            return Application.OpenForms.OfType<T>().LastOrDefault();
        }

        // Raises a protected On... event method, as a user's mouse or key would.
        public static void Raise(Control control, string method, EventArgs e)
        {
            // The method is looked up by name on the runtime type. Invoke throws if no such method
            // exists.
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        public static string RulesFile(string rules)
        {
            string path = Path.GetTempFileName();
            // The wrapping root element lets several data elements form one XML document.
            File.WriteAllText(path, "<root>" + rules + "</root>");
            return path;
        }

        public static void LoadRules(string rules)
        {
            InfoStrHandler.xmldatapath = RulesFile(rules);
            InfoStrHandler.LoadInfostringFromXML();
        }
    }

    // Another program's window: an xterm with the X class and title given, at the top left of the screen.
    class Xterm : IDisposable
    {
        private Process process;
        public IntPtr handle;

        public Xterm(string className, string title)
        {
            // -hold keeps the window after "true" exits. The geometry puts it at the top left, so
            // the point (50,50) lies inside it.
            process = Process.Start("xterm", "-hold -geometry 40x10+0+0 -class " + className + " -T " + title + " -e true");
            // The wait lasts until the window at (50,50) has this class, so a window left there
            // earlier is not taken.
            Ui.PumpUntil(() => (handle = FindWindow.WindowFromPoint(new Point(50, 50))) != IntPtr.Zero
                && ClassName(handle) == className, "the xterm");
        }

        private static string ClassName(IntPtr window)
        {
            StringBuilder name = new StringBuilder(256);
            FindWindow.GetClassName(window, name, 256);
            return name.ToString();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    // The main program's stand-in: a connection to the toolbar's server.
    class MainProgram : IDisposable
    {
        private TcpClient client = new TcpClient();
        private StreamReader reader;
        private StreamWriter writer;

        public MainProgram(Capture capture)
        {
            client.Connect(IPAddress.Loopback, CommClass.Port);
            client.ReceiveTimeout = 15000;
            reader = new StreamReader(client.GetStream(), Encoding.UTF8);
            // No byte-order mark, which would otherwise come before the first line.
            writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
            writer.AutoFlush = true;
            // The local endpoint differs per connection. Using it as the branch name makes the
            // wait confirm this connection is served.
            string name = client.Client.LocalEndPoint.ToString();
            Send("branch " + name);
            Ui.PumpUntil(() => Ui.Find<Label>(capture, "lblbranchname").Text == name, "the connection");
        }

        public void Send(string line)
        {
            // Lines end with "\n" alone, whatever the platform's newline is.
            writer.Write(line + "\n");
        }

        public string Receive()
        {
            return reader.ReadLine();
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
