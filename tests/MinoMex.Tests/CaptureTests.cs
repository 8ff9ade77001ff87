using System;
using System.Drawing;
using System.Windows.Forms;
using VelvaZo;
using VelvaZo.ScreenCapture;
using VelvaZo.TextCapture;
using VelvaZo.WindowHandler;
using Xunit;

namespace MinoMex.Tests
{
    public class CaptureTests : UiTest
    {
        /// <summary>
        /// The toolbar hides itself while the overlay is up.
        /// </summary>
        public static ScreenOverlay StartImageCapture(Capture capture)
        {
            Ui.Button(capture, "capturePicture").PerformClick();
            Ui.PumpUntil(() => Ui.Open<ScreenOverlay>() != null && Ui.Open<ScreenOverlay>().Visible, "the overlay");
            Assert.False(capture.Visible);
            return Ui.Open<ScreenOverlay>();
        }

        public static void Drag(ScreenOverlay overlay, Point from, Point to)
        {
            // This is one press, one move and one release. The drag may run in any direction.
            Ui.Raise(overlay, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
            Ui.Raise(overlay, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
            Ui.Raise(overlay, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
        }

        public static CopyTextForm CaptureTextFrom(Capture capture, IntPtr window)
        {
            // Text capture takes the window in the foreground, so that window is brought to the
            // front before the button is clicked.
            FindWindow.SetForegroundWindow(window);
            Ui.Button(capture, "captureTextbtn").PerformClick();
            CopyTextForm form = Ui.Open<CopyTextForm>();
            Assert.False(capture.Visible);
            Ui.Raise(form, "OnMouseEnter", EventArgs.Empty);
            return form;
        }

        [Fact]
        public void ImageCapture_DragOnOverlay_TakesThatArea_AndOpensPreview()
        {
            Capture capture = Ui.StartToolbar();
            ScreenOverlay overlay = StartImageCapture(capture);

            // This drag runs up and left. From (130,90) to (30,40) it gives a 100x50 area at
            // (30,40).
            Drag(overlay, new Point(130, 90), new Point(30, 40));

            Assert.Equal(new Size(100, 50), overlay.data.image.Size);
            Assert.Equal(new Rectangle(30, 40, 100, 50), overlay.data.rectangle);
            Assert.Equal(Screen.PrimaryScreen.Bounds, overlay.data.bounds);
            Assert.True(overlay.IsDisposed);
            Assert.True(capture.Visible);
            PreviewWindow preview = Ui.Open<PreviewWindow>();
            Assert.NotNull(preview);
            preview.Close();
        }

        [Fact]
        public void ImageCapture_EscapeOrEmptyDrag_Cancels()
        {
            Capture capture = Ui.StartToolbar();
            ScreenOverlay overlay = StartImageCapture(capture);
            Ui.Raise(overlay, "OnKeyDown", new KeyEventArgs(Keys.Escape));
            Assert.True(overlay.IsDisposed);
            Assert.True(capture.Visible);

            overlay = StartImageCapture(capture);
            // A drag with no width counts as empty, so there is no data and no preview.
            Drag(overlay, new Point(50, 50), new Point(50, 80));
            Assert.Null(overlay.data);
            Assert.True(overlay.IsDisposed);
            Assert.True(capture.Visible);
            Assert.Null(Ui.Open<PreviewWindow>());
        }

        [Fact]
        public void TextCapture_KeepsTheOtherWindow_OrCancels()
        {
            Capture capture = Ui.StartToolbar();
            using (Xterm editor = new Xterm("TextSource", "source"))
            {
                CopyTextForm form = CaptureTextFrom(capture, editor.handle);
                // The form keeps the window that was in front when capture started, not its own
                // handle.
                Assert.Equal(editor.handle, form.pointer);
                Ui.Find<Button>(form, "captureTextbtn").PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.True(capture.Visible);
                PreviewWindow preview = Ui.Open<PreviewWindow>();
                Assert.NotNull(preview);
                preview.Close();

                form = CaptureTextFrom(capture, editor.handle);
                Ui.Find<Button>(form, "cancelbtn").PerformClick();
                Assert.Equal(DialogResult.Cancel, form.DialogResult);
                Assert.True(capture.Visible);
                Assert.Null(Ui.Open<PreviewWindow>());
            }
        }
    }
}
