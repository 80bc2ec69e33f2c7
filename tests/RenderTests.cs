/*
 * Tests rendering in a mainWindow against the pixel values Driver.Expected computes for a function
 * index, a pair of coefficient controls and an image size. AssertPattern scales the shared sample
 * points from a 640×480 grid onto whatever image it reads, so the same samples cover both the full
 * render and the smaller preview. Other tests cover the ten colormaps, the panel's switch from
 * preview to render, blending two functions by the slider, and stopping a render part-way.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace MoireMaker.Tests
{
    public unsafe class RenderTests
    {
        /// <summary>
        /// Compares each sampled pixel of the named image with Driver.Expected, given the function
        /// index and the names of the additive and multiplicative controls whose values apply.
        /// </summary>
        private static void AssertPattern(mainWindow window, string image, int function, string aditive,
            string multiplicative)
        {
            _IplImage* pic = Driver.Image(window, image);
            foreach (int[] sample in Driver.Samples)
            {
                // Samples are row and column positions on a 640×480 grid, and integer scaling maps
                // them onto the actual image. For example, row 240 on a 120-high preview becomes
                // 240*120/480 = 60.
                int row = sample[0] * pic->height / 480;
                int column = sample[1] * pic->width / 640;
                Assert.Equal(Driver.Expected(window, function, aditive, multiplicative, pic->width, pic->height,
                    row, column), Driver.Pixel(pic, row, column));
            }
        }

        [Fact]
        public void RenderDrawsEachFunctionThroughCornersAndCoefficients()
        {
            using (mainWindow window = Driver.Open())
            {
                Driver.Set(window, "xMinTB", -30);
                Driver.Set(window, "xMaxTB", 50);
                Driver.Set(window, "yMinTB", -20);
                Driver.Set(window, "yMaxTB", 10);
                Driver.Set(window, "aditiveCoef", 12.5m);
                Driver.Set(window, "multiplicativeCoef", -1.75m);
                Driver.Get<ComboBox>(window, "colorPaleteCombo").SelectedIndex = 1;
                // Function indices 0 to 5 are rendered in turn under the same corners and
                // coefficients, including a negative multiplier.
                for (int function = 0; function < 6; function++)
                {
                    Driver.Get<ComboBox>(window, "functionCombo").SelectedIndex = function;
                    Driver.Run(window, "renderBTN");
                    AssertPattern(window, "mainImage", function, "aditiveCoef", "multiplicativeCoef");
                }
                // After a completed render the controls return to idle: preview is enabled, stop
                // is disabled and the progress bar is back at 0.
                Assert.True(Driver.Get<Button>(window, "previewBtn").Enabled);
                Assert.False(Driver.Get<Button>(window, "stopBtn").Enabled);
                Assert.Equal(0, Driver.Get<ProgressBar>(window, "progressBar").Value);
            }
        }

        [Fact]
        public void EachColormapGivesItsOwnColours()
        {
            using (mainWindow window = Driver.Open())
            {
                HashSet<string> seen = new HashSet<string>();
                // Colormap indices 0 to 9 are each checked against the expected pattern and for a
                // row of colours unlike every other map's.
                for (int map = 0; map < 10; map++)
                {
                    Driver.Get<ComboBox>(window, "colorPaleteCombo").SelectedIndex = map;
                    Driver.Run(window, "renderBTN");
                    AssertPattern(window, "mainImage", 0, "aditiveCoef", "multiplicativeCoef");
                    foreach (int[] sample in Driver.Samples)
                    {
                        // Blue is bluer than red everywhere, Gold the other way round.
                        byte[] pixel = Driver.Pixel(Driver.Image(window, "mainImage"), sample[0], sample[1]);
                        // Bytes run blue, green, red, and the condition holds trivially for maps
                        // above 1. Map 0 needs blue at least equal to red, while map 1 needs red
                        // strictly above blue.
                        Assert.True(map > 1 || (map == 0) == (pixel[0] >= pixel[2]));
                    }
                    // Forty pixels along row 240, taken every 16th column, form a signature
                    // string. HashSet.Add returns false if two maps produced the same signature.
                    string colours = "";
                    for (int column = 0; column < 640; column += 16)
                        colours += string.Join(",", Driver.Pixel(Driver.Image(window, "mainImage"), 240, column)) + ";";
                    Assert.True(seen.Add(colours), "colormap " + map + " repeats another");
                }
            }
        }

        [Fact]
        public void PreviewRendersTheSmallImageAndShowsItUntilRender()
        {
            using (mainWindow window = Driver.Open())
            {
                DrawPanel panel = Driver.Get<DrawPanel>(window, "displayPanel");
                Driver.Get<ComboBox>(window, "functionCombo").SelectedIndex = 4;
                Driver.Run(window, "previewBtn");
                AssertPattern(window, "previewImage", 4, "aditiveCoef", "multiplicativeCoef");
                // A preview alone leaves the full image untouched, so its first pixel is still
                // white.
                Assert.Equal(new byte[] { 255, 255, 255, 255 }, Driver.Pixel(Driver.Image(window, "mainImage"), 0, 0));
                panel.Refresh();
                // While only the preview exists, the panel's scroll area matches its 160×120 size;
                // after a full render it becomes 640×480.
                Assert.Equal(new Size(160, 120), panel.AutoScrollMinSize);

                Driver.Run(window, "renderBTN");
                panel.Refresh();
                Assert.Equal(new Size(640, 480), panel.AutoScrollMinSize);
            }
        }

        [Fact]
        public void MultiImageBlendsTheTwoFunctionsBySlider()
        {
            using (mainWindow window = Driver.Open())
            {
                // Checking functionCB is what enables the second function's combo box.
                Driver.Get<CheckBox>(window, "functionCB").Checked = true;
                Assert.True(Driver.Get<ComboBox>(window, "function2Combo").Enabled);
                Driver.Get<ComboBox>(window, "function2Combo").SelectedIndex = 1;
                Driver.Set(window, "aditive2", 3);
                Driver.Set(window, "multiplicative2", 2);
                // A slider value of 25 weights the second image by 0.25 and the first by 0.75, as
                // the blend check below expects.
                Driver.Get<TrackBar>(window, "functionTB").Value = 25;
                Driver.Run(window, "renderBTN");

                AssertPattern(window, "firstImage", 0, "aditiveCoef", "multiplicativeCoef");
                AssertPattern(window, "secondImage", 1, "aditive2", "multiplicative2");
                foreach (int[] sample in Driver.Samples)
                {
                    byte[] first = Driver.Pixel(Driver.Image(window, "firstImage"), sample[0], sample[1]);
                    byte[] second = Driver.Pixel(Driver.Image(window, "secondImage"), sample[0], sample[1]);
                    byte[] blend = Driver.Pixel(Driver.Image(window, "mainImage"), sample[0], sample[1]);
                    for (int channel = 0; channel < 4; channel++)
                        Assert.InRange(blend[channel] - (0.75 * first[channel] + 0.25 * second[channel]), -0.51, 0.51);
                }
            }
        }

        [Fact]
        public void StopEndsTheRenderEarly()
        {
            using (mainWindow window = Driver.Open())
            {
                // Render is clicked and stop is clicked straight after, then the test waits, so
                // the render ends before it completes.
                Driver.Get<Button>(window, "renderBTN").PerformClick();
                Driver.Get<Button>(window, "stopBtn").PerformClick();
                Driver.WaitForRender(window);

                // The bottom-left pixel, row 479, is still white, showing that the render stopped
                // before reaching it.
                Assert.Equal(new byte[] { 255, 255, 255, 255 }, Driver.Pixel(Driver.Image(window, "mainImage"), 479, 0));
                Assert.True(Driver.Get<Button>(window, "previewBtn").Enabled);
                Assert.False(Driver.Get<Button>(window, "stopBtn").Enabled);
                Assert.Equal(0, Driver.Get<ProgressBar>(window, "progressBar").Value);

                // A full render after the stop must still draw the whole pattern, so stopping
                // leaves nothing that spoils the next run.
                Driver.Run(window, "renderBTN");
                AssertPattern(window, "mainImage", 0, "aditiveCoef", "multiplicativeCoef");
            }
        }
    }
}
