using VelvaZo.MWCommunication;
using VelvaZo.ScreenCapture;
using VelvaZo.TextCapture;
using VelvaZo.WindowHandler;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VelvaZo
{
    /// <summary>
    /// Always-on-top toolbar that starts image and text captures. It hides itself while a capture
    /// is in progress and shows itself again when the capture ends.
    /// </summary>
    public class Capture : Form
    {
        public Capture()
        {
            InitializeComponent();
            // The designer left AutoScaleMode at Font. Switching it off before the Font is
            // replaced stops the form from rescaling its layout to the new font.
            AutoScaleMode = AutoScaleMode.None;
            this.Font = new System.Drawing.Font("Arial", 14, FontStyle.Bold, GraphicsUnit.Pixel);
            // label2 is AutoSize, so its width follows the translated text. The branch name is
            // placed right after it, e.g. X 7 + width 56 gives X 63.
            var labelLocation = label2.Location;
            labelLocation.X = labelLocation.X + label2.Width;
            lblbranchname.Location = labelLocation;
            commclass = new CommClass(this);

            Rectangle workingArea = Screen.GetWorkingArea(this);
            // -1 in either coordinate means no position has been saved. The toolbar then goes to
            // the bottom-right corner of the working area.
            if(Properties.Settings.Default.ToolbarPosX == -1 ||
               Properties.Settings.Default.ToolbarPosY == -1)
            { 
                // Example: a working area ending at 1920,1040 and a form of 196x124 give the
                // location 1724,916.
                Location = new Point(workingArea.Right - Size.Width, workingArea.Bottom - Size.Height);
            }
            else
            {
                Location = new Point(Properties.Settings.Default.ToolbarPosX, Properties.Settings.Default.ToolbarPosY);
            }
            FlashWindowHelper.Flash(this.Handle, 2);

            // SetFocus runs on a worker thread, so InvokeRequired is true there. The 3 s wait
            // happens off the UI thread, and only Activate is marshalled back.
            System.Threading.Thread setFocus = new System.Threading.Thread(SetFocus);
            setFocus.Start();
        }

        delegate void SetFocusCallBack();

        private void SetFocus()
        {
            if (InvokeRequired)
            {
                System.Threading.Thread.Sleep(3000);
                SetFocusCallBack d = new SetFocusCallBack(SetFocus);
                try
                {
                    // Invoke can throw if the form is closed during the wait. The exception is
                    // ignored and no focus change happens.
                    this.Invoke(d);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                Activate();
            }
        }

        private void capturePicture_Click(object sender, EventArgs e)
        {
            // Each screen gets its own overlay, and each overlay reports back through
            // OnCaptureDone.
            foreach (var screen in Screen.AllScreens)
            {
                ScreenOverlay overlay = new ScreenOverlay(this);
                overlay.SetLocation(screen);
                overlay.Show();
                overlays.Add(overlay);
            }
            Hide();

        }

        List<ScreenOverlay> overlays = new List<ScreenOverlay>();
        /// <summary>
        /// Every overlay except the sender is closed here, so closing the sender is left to the
        /// overlay itself. The toolbar is shown again for both OK and cancel.
        /// </summary>
        public void OnCaptureDone(DialogResult result, ScreenOverlay sender)
        {
            foreach (var overlay in overlays)
            {
                if (sender != overlay)
                {
                    overlay.Close();
                }
            }

            if (result == DialogResult.OK)
            {
                ScreenCaptureData data = sender.data;
                PreviewWindow preview = new PreviewWindow();
                Show();
                preview.Preview(data, commclass);
            }
            else
            {
                Show();
            }
        }

        /// <summary>
        /// The toolbar stays hidden until OnTextCaptureClose runs when the text form closes.
        /// </summary>
        private void captureTextbtn_Click(object sender, EventArgs e)
        {
            CopyTextForm copy = new CopyTextForm(this.Location);
            Hide();
            copy.FormClosed += new FormClosedEventHandler(OnTextCaptureClose);
        }

        private void OnTextCaptureClose(object sender, EventArgs e)
        {
            if ((sender as CopyTextForm).DialogResult == DialogResult.OK)
            {
                PreviewWindow preview = new PreviewWindow();
                preview.Preview((sender as CopyTextForm).pointer, commclass);
                Show();
            }
            else
            {
                Show();
            }
        }

        private void Toolbar_MouseEnter(object sender, EventArgs e)
        {
            SendKeyEvents.SimulateKeyStroke('c', true, false, false);
        }

        /// <summary>
        /// May be called from any thread. Invoke blocks until UpdateInfo has run on the UI thread.
        /// A null argument leaves that part of the display unchanged, and document is not used.
        /// </summary>
        public void UpdateInfos(bool? enabled, string branch = null, string document = null)
        {
            var update = new SetTextCallback(UpdateInfo);
            this.Invoke(update, new object[] { enabled, branch, document });
        }

        delegate void SetTextCallback(bool? enabled, string branch = null, string document = null);

        private void UpdateInfo(bool? enabled, string branch = null, string document = null)
        {
            if (enabled != null)
            {
                captureTextbtn.Enabled = enabled.Value;
                capturePicture.Enabled = enabled.Value;
            }
            if (branch != null)
            {
                lblbranchname.Text = branch;
            }

        }

        private void OnFormClosing(object sender, EventArgs e)
        {
            Properties.Settings.Default.ToolbarPosY = this.Location.Y;
            Properties.Settings.Default.ToolbarPosX = this.Location.X;
            Properties.Settings.Default.Save();
            commclass.ToolbarClosing();
            commclass.StopServer();
        }

        public void CloseApplication() {
            Properties.Settings.Default.ToolbarPosY = this.Location.Y;
            Properties.Settings.Default.ToolbarPosX = this.Location.X;
            Properties.Settings.Default.Save();
            commclass.StopServer();
            Application.Exit();
        }

        private void Capture_MouseEnter(object sender, EventArgs e)
        {
            Activate();
        }

        private void toolStrip1_MouseEnter(object sender, EventArgs e)
        {
            Activate();
        }

        /// <summary>
        /// The position is saved first so that it is kept even if the notification or server
        /// shutdown throws.
        /// </summary>
        private void Capture_FormClosing(object sender, FormClosingEventArgs e)
        {
            Properties.Settings.Default.ToolbarPosY = this.Location.Y;
            Properties.Settings.Default.ToolbarPosX = this.Location.X;
            Properties.Settings.Default.Save();
            commclass.ToolbarClosing();
            commclass.StopServer();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Capture));
            this.capturePicture = new System.Windows.Forms.ToolStripButton();
            this.captureTextbtn = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.label2 = new System.Windows.Forms.Label();
            this.lblbranchname = new Label();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // capturePicture
            // 
            this.capturePicture.AccessibleName = TranslatedStrings.Capture_Image_Title;
            this.capturePicture.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.capturePicture.Image = ((System.Drawing.Image)(resources.GetObject("capturePicture.Image")));
            this.capturePicture.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.capturePicture.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.capturePicture.Name = "capturePicture";
            this.capturePicture.Size = new System.Drawing.Size(72, 36);
            this.capturePicture.Text = TranslatedStrings.Image;
            this.capturePicture.Click += new System.EventHandler(this.capturePicture_Click);
            // 
            // captureTextbtn
            // 
            this.captureTextbtn.AccessibleName = TranslatedStrings.Capture_Text_Title;
            this.captureTextbtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.captureTextbtn.Image = ((System.Drawing.Image)(resources.GetObject("captureTextbtn.Image")));
            this.captureTextbtn.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.captureTextbtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.captureTextbtn.Name = "captureTextbtn";
            this.captureTextbtn.Size = new System.Drawing.Size(64, 36);
            this.captureTextbtn.Text = TranslatedStrings.Text;
            this.captureTextbtn.Click += new System.EventHandler(this.captureTextbtn_Click);
            
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.capturePicture,
            this.captureTextbtn});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(5, 10, 1, 10);
            this.toolStrip1.Size = new System.Drawing.Size(180, 59);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.TabStop = true;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.MouseEnter += new System.EventHandler(this.toolStrip1_MouseEnter);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new System.Drawing.Point(7, 59);
            this.label2.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.label2.Name = "label2";
            this.label2.TabIndex = 2;
            this.label2.Text = TranslatedStrings.To_Branch;
            // 
            // lblbranchname
            // 
            this.lblbranchname.AutoSize = true;
            this.lblbranchname.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.lblbranchname.Location = new System.Drawing.Point(63, 59);
            this.lblbranchname.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.lblbranchname.Name = "lblbranchname";
            this.lblbranchname.Size = new System.Drawing.Size(0, 13);
            this.lblbranchname.TabIndex = 4;
            this.lblbranchname.Text = "";
            this.lblbranchname.AutoEllipsis = true;
            this.lblbranchname.MaximumSize = new System.Drawing.Size(100, 0);
            // 
            // Capture
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(180, 85);
            this.Controls.Add(lblbranchname);
            this.Controls.Add(label2);
            this.Controls.Add(toolStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = TranslatedStrings.Capture;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = TranslatedStrings.Capture;
            this.TopMost = true;
            this.FormClosing += new FormClosingEventHandler(Capture_FormClosing);
            this.MouseEnter += new System.EventHandler(this.Capture_MouseEnter);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.MouseEnter += new System.EventHandler(this.Toolbar_MouseEnter);
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        private CommClass commclass;

        #endregion
        private System.ComponentModel.IContainer components;
        private ToolStripButton capturePicture;
        private ToolStripButton captureTextbtn;
        private ToolStrip toolStrip1;
        private Label label2;
        private Label lblbranchname;
    }
}
