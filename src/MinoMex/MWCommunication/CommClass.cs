/*
 * Runs a loopback TCP server for the main program and relays its commands to Capture. The
 * constructor binds the port and starts a background thread that accepts one client, reads its
 * lines until it disconnects, then waits for the next client. That thread and the public Send
 * methods share client and writer under the sync lock. When no client is connected, sends do
 * nothing. StopServer stops the listener, which ends the thread's accept loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace VelvaZo.MWCommunication
{
    /*
     * The toolbar's link with the main program: a server on the loopback address that the
     * main program connects to. One connection at a time, one UTF-8 line a message.
     * In:  enable | disable | branch NAME | close
     * Out: closing | picture, attachment (path, title, url, keywords) | text (text, title, url),
     *      the fields separated by tabs.
     */
    public class CommClass
    {
        /// <summary>
        /// Fixed port. If another process holds it, listener.Start throws from the constructor.
        /// </summary>
        public const int Port = 48730;

        private Capture capture;
        private TcpListener listener;
        private TcpClient client;
        private StreamWriter writer;
        /// <summary>
        /// Guards client and writer. Serve replaces them while Send and StopServer may run on other
        /// threads.
        /// </summary>
        private readonly object sync = new object();

        public CommClass(Capture capture)
        {
            this.capture = capture;
            listener = new TcpListener(IPAddress.Loopback, Port);
            // Binding here rather than in Serve makes a failure to bind surface to whoever
            // constructs the class.
            listener.Start();
            Thread server = new Thread(Serve);
            // A background thread does not keep the process alive after the forms close.
            server.IsBackground = true;
            server.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // Blocks until a connection arrives. The next one is only accepted after this
                    // one ends, so at most one client is served at a time.
                    TcpClient accepted = listener.AcceptTcpClient();
                    lock (sync)
                    {
                        client = accepted;
                        // UTF8Encoding(false) writes no byte-order mark, so the peer's first line
                        // starts with the message itself.
                        writer = new StreamWriter(accepted.GetStream(), new UTF8Encoding(false));
                        // Lines end with a bare "\n" rather than the platform's "\r\n".
                        writer.NewLine = "\n";
                        // Without AutoFlush, a message could sit in the buffer and not reach the
                        // peer.
                        writer.AutoFlush = true;
                    }
                    try
                    {
                        StreamReader reader = new StreamReader(accepted.GetStream(), Encoding.UTF8);
                        string line;
                        // ReadLine returns null when the peer closes the connection. A read error
                        // is caught below and treated the same way.
                        while ((line = reader.ReadLine()) != null)
                        {
                            Execute(line);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // With writer cleared, Send stays a no-op until the next client connects.
                    lock (sync)
                    {
                        accepted.Close();
                        writer = null;
                        client = null;
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Execute(string line)
        {
            if (line == "enable")
            {
                capture.UpdateInfos(true);
            }
            else if (line == "disable")
            {
                capture.UpdateInfos(false);
            }
            else if (line.StartsWith("branch "))
            {
                // The branch name is everything after the first space, so "branch My notes" gives
                // "My notes" and "branch " gives an empty name. Matching is exact and
                // case-sensitive, and unknown lines are ignored.
                capture.UpdateInfos(null, line.Substring("branch ".Length));
            }
            else if (line == "close")
            {
                // Answer before the toolbar stops the server on its way out.
                ToolbarClosing();
                // BeginInvoke queues CloseApplication on capture's UI thread and returns at once,
                // so the server thread is not blocked by the shutdown.
                capture.BeginInvoke(new MethodInvoker(capture.CloseApplication));
            }
        }

        private static string Escape(string field)
        {
            // Backslashes are doubled first, so the ones added for tab and newline are not doubled
            // again. For example, "a\tb" becomes "a\\tb". A null field is sent as empty.
            return (field ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
        }

        /// <summary>
        /// Fields are escaped and joined by tabs. For example, Send("text", "hi", null) writes
        /// "text\thi\t" and a newline. Write errors are swallowed.
        /// </summary>
        private void Send(params string[] fields)
        {
            lock (sync)
            {
                if (writer == null)
                {
                    return;
                }
                try
                {
                    writer.WriteLine(string.Join("\t", Array.ConvertAll(fields, Escape)));
                }
                catch (Exception)
                {
                }
            }
        }

        public void ToolbarClosing()
        {
            Send("closing");
        }

        public void SendImage(bool asBranchPicture, string path, string title, string url, string keywords)
        {
            Send(asBranchPicture ? "picture" : "attachment", path, title, url, keywords);
        }

        public void SendText(string text, string title, string url)
        {
            Send("text", text, title, url);
        }

        public void StopServer()
        {
            // Stopping the listener makes AcceptTcpClient throw, which ends Serve. Closing the
            // client makes a pending ReadLine fail, so both threads wind down.
            listener.Stop();
            lock (sync)
            {
                if (client != null)
                {
                    client.Close();
                }
                writer = null;
                client = null;
            }
        }
    }
}
