/*
 * Lets the user review a capture and send it to the main program. The two public Preview overloads
 * prepare either an image or clipboard text and hide the controls that don't apply; both then call
 * the private Preview. It shows the form and starts a background thread running
 * Winfo.UpdateTitleAndKeywords, which reports back through SetTitleText, SetKeywordsText and
 * EnableSavebtn, and these marshal onto the UI thread. Save chooses image or text by whether data
 * is set, sends through CommClass, then closes.
 */
using VelvaZo.MWCommunication;
using VelvaZo.Properties;
using VelvaZo.ScreenCapture;
using VelvaZo.WindowHandler;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace VelvaZo
{
    /*
     * Shows a capture with the title, url and keywords of the window it came from,
     * and sends it to the main program's branch on Save.
     */
    public class PreviewWindow : Form
    {
        private Winfo winfo;
        private CommClass commclass;
        /// <summary>
        /// Null when previewing text. savebtn_Click uses this to choose what to send.
        /// </summary>
        private ScreenCaptureData data;

        public PreviewWindow()
        {
            InitializeComponent();
        }

        public void Preview(ScreenCaptureData data, CommClass commclass)
        {
            this.data = data;
            picture.Image = data.image;
            textbox.Visible = false;
            // Winfo gets the selection relative to its screen together with that screen's bounds.
            Preview(new Winfo(data.rectangle, data.bounds), commclass);
        }

        public void Preview(IntPtr pointer, CommClass commclass)
        {
            // Takes the clipboard text as it is now, or an empty string when it holds none.
            textbox.Text = Clipboard.GetText();
            picture.Visible = false;
            pictureradio.Visible = false;
            attachmentradio.Visible = false;
            Preview(new Winfo(pointer), commclass);
        }

        private void Preview(Winfo winfo, CommClass commclass)
        {
            this.winfo = winfo;
            this.commclass = commclass;
            // Set before the update thread starts, so its callbacks have a form to report to.
            winfo.previewwindow = this;
            if (winfo.type != WindowType.Unknown)
            {
                urlbox.Text = winfo.url;
            }
            // Showing first creates the window handle. Without one, InvokeRequired is false and
            // the callbacks would touch controls from the update thread.
            Show();
            Thread update = new Thread(winfo.UpdateTitleAndKeywords);
            update.IsBackground = true;
            update.Start();
        }

        public void SetTitleText(string text)
        {
            OnUiThread(delegate { titlebox.Text = text; });
        }

        public void SetKeywordsText(string text)
        {
            OnUiThread(delegate { keywordsbox.Text = text; });
        }

        public void EnableSavebtn()
        {
            // Save stays disabled until the fetch ends or is stopped. After that, Stop has nothing
            // left to do.
            OnUiThread(delegate
            {
                savebtn.Enabled = true;
                stopbtn.Enabled = false;
            });
        }

        private void OnUiThread(MethodInvoker action)
        {
            if (!InvokeRequired)
            {
                action();
                return;
            }
            try
            {
                BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // The preview was closed meanwhile.
            }
        }

        private void savebtn_Click(object sender, EventArgs e)
        {
            if (data != null)
            {
                // The counter is saved at once, so file names keep counting up across runs. For
                // example, a stored 5 yields the translated name with "XX" replaced by "6", plus
                // ".png".
                int count = ++Settings.Default.CaptureCount;
                Settings.Default.Save();
                string name = TranslatedStrings.Captured_image_XX.Replace("XX", count.ToString()) + ".png";
                string path = Path.Combine(Path.GetTempPath(), name);
                data.image.Save(path, ImageFormat.Png);
                // Sends "picture" when pictureradio is checked, otherwise "attachment".
                commclass.SendImage(pictureradio.Checked, path, titlebox.Text, urlbox.Text, keywordsbox.Text);
            }
            else
            {
                commclass.SendText(textbox.Text, titlebox.Text, urlbox.Text);
            }
            // Closes even if no client is connected, in which case CommClass drops the message.
            Close();
        }

        private void stopbtn_Click(object sender, EventArgs e)
        {
            // After aborting, Save is enabled so whatever title and keywords were already filled
            // can be sent.
            winfo.AbortFetch();
            EnableSavebtn();
        }

        private void cancelbtn_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void AddLabel(string text, int y)
        {
            Label label = new Label();
            label.AutoSize = true;
            // The 3-pixel offset lines the label's text up with the text box placed at the same y.
            label.Location = new Point(10, y + 3);
            label.Text = text;
            Controls.Add(label);
        }

        private void InitializeComponent()
        {
            this.picture = new PictureBox();
            this.textbox = new TextBox();
            this.titlebox = new TextBox();
            this.urlbox = new TextBox();
            this.keywordsbox = new TextBox();
            this.pictureradio = new RadioButton();
            this.attachmentradio = new RadioButton();
            this.savebtn = new Button();
            this.stopbtn = new Button();
            this.cancelbtn = new Button();
            this.SuspendLayout();
            // 
            // picture, textbox: the capture
            // 
            this.picture.Location = new Point(10, 10);
            this.picture.Name = "picture";
            this.picture.Size = new Size(380, 200);
            this.picture.SizeMode = PictureBoxSizeMode.Zoom;
            this.textbox.Location = new Point(10, 10);
            this.textbox.Multiline = true;
            this.textbox.Name = "textbox";
            this.textbox.ScrollBars = ScrollBars.Vertical;
            this.textbox.Size = new Size(380, 200);
            // 
            // titlebox, urlbox, keywordsbox
            // 
            AddLabel(TranslatedStrings.Title, 220);
            AddLabel(TranslatedStrings.Url, 250);
            AddLabel(TranslatedStrings.Keywords, 280);
            this.titlebox.Location = new Point(90, 220);
            this.titlebox.Name = "titlebox";
            this.titlebox.Size = new Size(300, 20);
            this.urlbox.Location = new Point(90, 250);
            this.urlbox.Name = "urlbox";
            this.urlbox.Size = new Size(300, 20);
            this.keywordsbox.Location = new Point(90, 280);
            this.keywordsbox.Name = "keywordsbox";
            this.keywordsbox.Size = new Size(300, 20);
            // 
            // pictureradio, attachmentradio
            // 
            this.pictureradio.AutoSize = true;
            this.pictureradio.Checked = true;
            this.pictureradio.Location = new Point(10, 310);
            this.pictureradio.Name = "pictureradio";
            this.pictureradio.Text = TranslatedStrings.Set_as_branch_picture;
            this.attachmentradio.AutoSize = true;
            this.attachmentradio.Location = new Point(200, 310);
            this.attachmentradio.Name = "attachmentradio";
            this.attachmentradio.Text = TranslatedStrings.Set_as_branch_attachment;
            // 
            // savebtn, stopbtn, cancelbtn
            // 
            this.savebtn.Enabled = false;
            this.savebtn.Location = new Point(150, 345);
            this.savebtn.Name = "savebtn";
            this.savebtn.Size = new Size(75, 25);
            this.savebtn.Text = TranslatedStrings.Save;
            this.savebtn.Click += new EventHandler(this.savebtn_Click);
            this.stopbtn.Location = new Point(232, 345);
            this.stopbtn.Name = "stopbtn";
            this.stopbtn.Size = new Size(75, 25);
            this.stopbtn.Text = TranslatedStrings.Stop;
            this.stopbtn.Click += new EventHandler(this.stopbtn_Click);
            this.cancelbtn.Location = new Point(315, 345);
            this.cancelbtn.Name = "cancelbtn";
            this.cancelbtn.Size = new Size(75, 25);
            this.cancelbtn.Text = TranslatedStrings.Cancel;
            this.cancelbtn.Click += new EventHandler(this.cancelbtn_Click);
            // 
            // PreviewWindow
            // 
            this.ClientSize = new Size(400, 380);
            this.Controls.AddRange(new Control[] { picture, textbox, titlebox, urlbox, keywordsbox,
                pictureradio, attachmentradio, savebtn, stopbtn, cancelbtn });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Text = TranslatedStrings.Preview;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private PictureBox picture;
        private TextBox textbox;
        private TextBox titlebox;
        private TextBox urlbox;
        private TextBox keywordsbox;
        private RadioButton pictureradio;
        private RadioButton attachmentradio;
        private Button savebtn;
        private Button stopbtn;
        private Button cancelbtn;
    }
}
