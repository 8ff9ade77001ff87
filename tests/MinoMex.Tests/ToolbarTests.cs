using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VelvaZo;
using VelvaZo.MWCommunication;
using VelvaZo.Properties;
using VelvaZo.WindowHandler;
using Xunit;

namespace MinoMex.Tests
{
    public class ToolbarTests : UiTest
    {
        [Fact]
        public void Start_ShowsTranslatedToolbarAtSavedPlace_WithRulesFromXml()
        {
            string rules = Ui.RulesFile("<data type=\"TextEditor\"><value>StartEditor:wm_gettext</value></data>");
            Settings.Default.ToolbarPosX = 100;
            Settings.Default.ToolbarPosY = 120;
            // Main is private and static. It runs on its own thread, with its own message loop, as
            // a real start would.
            MethodInfo main = typeof(Capture).Assembly.GetType("VelvaZo.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // The arguments are the culture name and the path of the rules file.
            Thread program = new Thread(() => main.Invoke(null, new object[] { new[] { "en-GB", rules } }));
            program.Start();
            Ui.PumpUntil(() => Ui.Open<Capture>() != null && Ui.Open<Capture>().Visible, "the toolbar");
            Capture capture = Ui.Open<Capture>();

            Assert.Equal("Image", Ui.Button(capture, "capturePicture").Text);
            Assert.Equal("Text", Ui.Button(capture, "captureTextbtn").Text);
            Assert.Equal("To branch:", Ui.Find<Label>(capture, "label2").Text);
            Assert.Equal(new Point(100, 120), capture.Location);
            using (Xterm editor = new Xterm("StartEditor", "notes"))
            {
                Assert.Equal(WindowType.TextEditor, new Winfo(editor.handle).type);
            }

            // The toolbar belongs to the program thread, so it is closed through Invoke.
            capture.Invoke(new MethodInvoker(capture.Close));
            // Main must return within 15 seconds of the toolbar closing.
            Assert.True(program.Join(15000));
        }

        [Fact]
        public void MainProgram_SetsBranch_DisablesButtons_AndClosesToolbar()
        {
            Capture capture = Ui.StartToolbar();
            using (MainProgram main = new MainProgram(capture))
            {
                main.Send("branch Ideas");
                Label branch = Ui.Find<Label>(capture, "lblbranchname");
                Ui.PumpUntil(() => branch.Text == "Ideas", "the branch name");
                // The label must grow to fit the branch name.
                Assert.True(branch.Height >= branch.PreferredHeight, "the branch name fits its label");
                main.Send("disable");
                Ui.PumpUntil(() => !Ui.Button(capture, "capturePicture").Enabled && !Ui.Button(capture, "captureTextbtn").Enabled, "disabled buttons");
                // An unknown line is ignored, and the line after it is still handled.
                main.Send("unknown line");
                main.Send("enable");
                Ui.PumpUntil(() => Ui.Button(capture, "capturePicture").Enabled && Ui.Button(capture, "captureTextbtn").Enabled, "enabled buttons");

                main.Send("close");
                Assert.Equal("closing", main.Receive());
                Ui.PumpUntil(() => !capture.Visible, "the toolbar to close");
                // After "closing" the server shuts the connection, so ReadLine returns null.
                Assert.Null(main.Receive());
            }
        }

        [Fact]
        public void Close_SavesPlace_TellsMainProgram_AndNextStartOpensThere()
        {
            // -1 means no saved place, which puts the toolbar at the bottom right.
            Settings.Default.ToolbarPosX = -1;
            Settings.Default.ToolbarPosY = -1;
            Capture capture = Ui.StartToolbar();
            Rectangle workingArea = Screen.GetWorkingArea(capture);
            Assert.True(capture.Right > workingArea.Right - 20 && capture.Bottom > workingArea.Bottom - 20, "at the bottom right");

            // A connection that drops must not stop the server from accepting the next one.
            new MainProgram(capture).Dispose();
            using (MainProgram main = new MainProgram(capture))
            {
                capture.Location = new Point(200, 150);
                capture.Close();
                Assert.Equal("closing", main.Receive());
            }
            // Once the toolbar is closed, nothing listens on the port any more.
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, CommClass.Port));

            // The new toolbar opens where the last one was closed.
            capture = Ui.StartToolbar();
            Assert.Equal(new Point(200, 150), capture.Location);
        }
    }
}
