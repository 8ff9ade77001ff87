/*
 * Prompts the user to select text in another program and copies that selection. The constructor
 * shows the form at the given point. When the mouse enters the form, the current foreground window
 * is stored in pointer and sent Ctrl+C. The buttons close the form with OK or Cancel for the
 * caller to read.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VelvaZo.WindowHandler;

namespace VelvaZo.TextCapture
{
    /*
     * Asks the user to select text in another program. When the mouse comes onto this form,
     * that program's window is kept and its selection copied to the clipboard.
     */
    public class CopyTextForm : Form
    {
        /// <summary>
        /// The window the text was copied from. It stays IntPtr.Zero until a copy has been
        /// triggered.
        /// </summary>
        public IntPtr pointer;

        public CopyTextForm(Point location)
        {
            InitializeComponent();
            Location = location;
            Show();
        }

        private void CopyTextForm_MouseEnter(object sender, EventArgs e)
        {
            IntPtr foreground = FindWindow.GetForegroundWindow();
            // When this form itself is in the foreground, nothing is copied and pointer keeps its
            // earlier value.
            if (foreground != Handle)
            {
                pointer = foreground;
                // The keystroke goes to the foreground window, which is the other program here.
                SendKeyEvents.SimulateKeyStroke('c', true, false, false);
            }
        }

        private void captureTextbtn_Click(object sender, EventArgs e)
        {
            // DialogResult remains readable after Close, so the caller can tell which button ended
            // the form.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancelbtn_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void InitializeComponent()
        {
            this.label = new Label();
            this.captureTextbtn = new Button();
            this.cancelbtn = new Button();
            this.SuspendLayout();
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Location = new Point(10, 10);
            this.label.Name = "label";
            this.label.Text = TranslatedStrings.Select_the_text_you_want_to_capture;
            // 
            // captureTextbtn
            // 
            this.captureTextbtn.Location = new Point(10, 50);
            this.captureTextbtn.Name = "captureTextbtn";
            this.captureTextbtn.Size = new Size(100, 25);
            this.captureTextbtn.Text = TranslatedStrings.Capture_Text_btn;
            this.captureTextbtn.Click += new EventHandler(this.captureTextbtn_Click);
            // 
            // cancelbtn
            // 
            this.cancelbtn.Location = new Point(120, 50);
            this.cancelbtn.Name = "cancelbtn";
            this.cancelbtn.Size = new Size(80, 25);
            this.cancelbtn.Text = TranslatedStrings.Cancel;
            this.cancelbtn.Click += new EventHandler(this.cancelbtn_Click);
            // 
            // CopyTextForm
            // 
            this.ClientSize = new Size(210, 85);
            this.Controls.Add(this.label);
            this.Controls.Add(this.captureTextbtn);
            this.Controls.Add(this.cancelbtn);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = TranslatedStrings.Capture_Text_Title;
            this.TopMost = true;
            this.MouseEnter += new EventHandler(this.CopyTextForm_MouseEnter);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Label label;
        private Button captureTextbtn;
        private Button cancelbtn;
    }
}
