/*
 * Tests the main window's start-up state, zoom, resize layout and exit behaviour through the
 * Driver helper. The zoom and resize tests read the display panel's sizes after a Refresh or
 * DoEvents. The exit test shows that closing is refused during a render and allowed once the
 * render ends.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace MoireMaker.Tests
{
    public unsafe class WindowTests
    {
        [Fact]
        public void StartOpensWhiteCanvasWithControlsInsideTheWindow()
        {
            using (mainWindow window = Driver.Open())
            {
                _IplImage* image = Driver.Image(window, "mainImage");
                Assert.Equal(new[] { 640, 480 }, new[] { image->width, image->height });
                // All four bytes of the last pixel, row 479 and column 639, are 255, so the canvas
                // starts white right to its far corner.
                Assert.Equal(new byte[] { 255, 255, 255, 255 }, Driver.Pixel(image, 479, 639));
                Assert.Equal("100 %", Driver.Get<ComboBox>(window, "zoomTB").Text);
                Assert.False(Driver.Get<Button>(window, "stopBtn").Enabled);
                Assert.False(Driver.Get<ComboBox>(window, "function2Combo").Enabled);
                Assert.False(Driver.Get<TrackBar>(window, "functionTB").Enabled);
                Assert.True(Driver.Get<ProgressBar>(window, "progressBar").Bottom <= window.ClientSize.Height);
                Assert.True(Driver.Get<DrawPanel>(window, "displayPanel").Right <= window.ClientSize.Width);
            }
        }

        [Fact]
        public void ZoomRedrawsTheCanvasAtThatScale()
        {
            using (mainWindow window = Driver.Open())
            {
                DrawPanel panel = Driver.Get<DrawPanel>(window, "displayPanel");
                Driver.Get<ComboBox>(window, "zoomTB").SelectedItem = "200 %";
                panel.Refresh();
                // At 200 % the 640×480 canvas needs 1280×960 of scroll space, more than the panel
                // shows, so a horizontal scrollbar appears.
                Assert.Equal(new Size(1280, 960), panel.AutoScrollMinSize);
                Assert.True(panel.HorizontalScroll.Visible);

                Driver.Get<ComboBox>(window, "zoomTB").SelectedItem = "50 %";
                panel.Refresh();
                Assert.Equal(new Size(320, 240), panel.AutoScrollMinSize);

                // Typed text without a percent sign also counts as a zoom: 150 gives 640*1.5 = 960
                // by 480*1.5 = 720.
                Driver.Get<ComboBox>(window, "zoomTB").Text = "150";
                panel.Refresh();
                Assert.Equal(new Size(960, 720), panel.AutoScrollMinSize);
            }
        }

        [Fact]
        public void ResizeKeepsThePanelFillingAndTheButtonsBelowIt()
        {
            using (mainWindow window = Driver.Open())
            {
                window.Size = new Size(1000, 750);
                // DoEvents lets the resize handling run before the layout is read.
                Application.DoEvents();
                DrawPanel panel = Driver.Get<DrawPanel>(window, "displayPanel");
                // The panel keeps a 20-pixel right margin and 76 pixels below it. The render
                // button sits 69 pixels above the bottom edge, and the progress bar is 370 pixels
                // narrower than the window.
                Assert.Equal(1000 - panel.Left - 20, panel.Width);
                Assert.Equal(750 - panel.Top - 76, panel.Height);
                Assert.Equal(750 - 69, Driver.Get<Button>(window, "renderBTN").Top);
                Assert.Equal(1000 - 370, Driver.Get<ProgressBar>(window, "progressBar").Width);
            }
        }

        [Fact]
        public void ExitIsRefusedWhileRenderingAndEndsTheWindowAfter()
        {
            mainWindow window = Driver.Open();
            Driver.Get<Button>(window, "renderBTN").PerformClick();
            // Closing mid-render shows the exit error and leaves the window undisposed.
            Assert.Equal("Error during exit!", Driver.AnswerDialog(window.Close));
            Assert.False(window.IsDisposed);

            Driver.WaitForRender(window);
            // The window is not in a using block because this Exit click, made after the render
            // ends, disposes it.
            Driver.Get<ToolStripMenuItem>(window, "exitMBtn").PerformClick();
            Assert.True(window.IsDisposed);
        }
    }
}
