/*
 * Covers one screen with a frozen, dimmed snapshot and lets the user drag out a rectangle to
 * capture. SetLocation must run before the form is shown, since OnPaint draws the snapshot it
 * takes. Mouse down, move and up track the drag, and paint shows the selected area undimmed with a
 * red border. Releasing over a non-empty area crops the snapshot into data. Finish then closes the
 * form and reports OK or Cancel to Capture.OnCaptureDone; Escape or an empty selection cancels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VelvaZo.ScreenCapture
{
    /*
     * Covers one screen with a dimmed picture of it; the user drags the rectangle to capture.
     */
    public class ScreenOverlay : Form
    {
        /// <summary>
        /// Set only when the result is OK; otherwise it stays null.
        /// </summary>
        public ScreenCaptureData data;

        private Capture capture;
        private Bitmap screenshot;
        private Point start;
        private Rectangle selection;
        private bool dragging;

        public ScreenOverlay(Capture capture)
        {
            this.capture = capture;
            this.FormBorderStyle = FormBorderStyle.None;
            // With a manual start position, the Bounds set in SetLocation decide where the form
            // appears.
            this.StartPosition = FormStartPosition.Manual;
            this.TopMost = true;
            this.ShowInTaskbar = false;
            this.DoubleBuffered = true;
            this.Cursor = Cursors.Cross;
            this.Text = TranslatedStrings.Capture_Image_Title;
        }

        // Takes the screen as it looks before the overlay covers it.
        public void SetLocation(Screen screen)
        {
            Bounds = screen.Bounds;
            screenshot = new Bitmap(Bounds.Width, Bounds.Height);
            using (Graphics g = Graphics.FromImage(screenshot))
            {
                // Copies from the screen's top-left corner to the bitmap origin, so snapshot pixel
                // (x,y) matches client point (x,y).
                g.CopyFromScreen(Bounds.Location, Point.Empty, Bounds.Size);
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Activating takes keyboard focus, so Escape reaches OnKeyDown.
            Activate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(screenshot, 0, 0);
            // Black at alpha 110 of 255 darkens the snapshot while leaving it visible.
            using (Brush dim = new SolidBrush(Color.FromArgb(110, Color.Black)))
            {
                e.Graphics.FillRectangle(dim, ClientRectangle);
            }
            e.Graphics.DrawString(TranslatedStrings.Capture_Image_Description, Font, Brushes.White, 10, 10);
            if (dragging)
            {
                // Source and destination are the same rectangle because the snapshot and the
                // client area share coordinates.
                e.Graphics.DrawImage(screenshot, selection, selection, GraphicsUnit.Pixel);
                e.Graphics.DrawRectangle(Pens.Red, selection);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                dragging = true;
                start = e.Location;
                selection = Rectangle.Empty;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragging)
            {
                // Normalised whatever the drag direction and clipped to the form. For example,
                // start (200,150) and mouse (50,300) give x 50, y 150, width 150, height 150.
                selection = Rectangle.Intersect(ClientRectangle, Rectangle.FromLTRB(
                    Math.Min(start.X, e.X), Math.Min(start.Y, e.Y), Math.Max(start.X, e.X), Math.Max(start.Y, e.Y)));
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!dragging)
            {
                return;
            }
            // Applies the release point, so the selection includes the final mouse position.
            OnMouseMove(e);
            dragging = false;
            // A click without movement gives zero width or height, which counts as a cancel.
            if (selection.Width == 0 || selection.Height == 0)
            {
                Finish(DialogResult.Cancel);
                return;
            }
            data = new ScreenCaptureData();
            data.image = screenshot.Clone(selection, screenshot.PixelFormat);
            data.rectangle = selection;
            // Bounds locates the screen, since rectangle is relative to that screen.
            data.bounds = Bounds;
            Finish(DialogResult.OK);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Finish(DialogResult.Cancel);
            }
        }

        private void Finish(DialogResult result)
        {
            // Closes before the callback, so the overlay is off the screen by the time Capture
            // handles the result.
            Close();
            capture.OnCaptureDone(result, this);
        }
    }
}
