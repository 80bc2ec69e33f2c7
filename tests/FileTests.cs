/*
 * Tests saving, loading and exporting in a mainWindow through the Driver helper, which reaches the
 * window's private controls, fields and methods by name. One test saves parameters under a German
 * culture and reloads them into a fresh window. Another feeds malformed parameter files and
 * expects the error box. A third exports the rendered image and compares it pixel by pixel with
 * the in-memory image, and the last opens the about dialog twice.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MoireMaker.Tests
{
    public unsafe class FileTests
    {
        [Fact]
        public void SavedParamsLoadBackIntoEveryControl()
        {
            string path = Path.GetTempFileName();
            using (mainWindow window = Driver.Open())
            {
                Driver.Set(window, "xMinTB", -12.5m);
                Driver.Set(window, "yMaxTB", 40);
                Driver.Set(window, "aditive2", 7.25m);
                Driver.Set(window, "multiplicativeCoef", 3);
                Driver.Get<ComboBox>(window, "colorPaleteCombo").SelectedIndex = 7;
                Driver.Get<ComboBox>(window, "functionCombo").SelectedIndex = 3;
                Driver.Get<ComboBox>(window, "function2Combo").SelectedIndex = 5;
                Driver.Get<CheckBox>(window, "functionCB").Checked = true;
                Driver.Get<TrackBar>(window, "functionTB").Value = 60;
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                // de-DE uses a comma as its decimal separator, so the "-12.5" check below shows
                // the file is written independently of culture; the previous culture is restored
                // straight after saving.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Driver.Call(window, "saveParams", path);
                Thread.CurrentThread.CurrentCulture = culture;
                // The parameter file has thirteen lines, and its second line carries the xMinTB
                // value.
                Assert.Equal(13, File.ReadAllLines(path).Length);
                Assert.Equal("-12.5", File.ReadAllLines(path)[1]);
            }
            // A new window shows that the values come from the file and not from the window that
            // saved them.
            using (mainWindow window = Driver.Open())
            {
                Driver.Call(window, "loadParams", path);

                Assert.Equal(-12.5m, Driver.Get<NumericUpDown>(window, "xMinTB").Value);
                // Loading must update both the NumericUpDown and the double field behind it; yMax
                // is checked the same way after being saved from the integer 40.
                Assert.Equal(-12.5, Driver.Get<double>(window, "xMin"));
                Assert.Equal(40.0, Driver.Get<double>(window, "yMax"));
                Assert.Equal(7.25m, Driver.Get<NumericUpDown>(window, "aditive2").Value);
                Assert.Equal(3m, Driver.Get<NumericUpDown>(window, "multiplicativeCoef").Value);
                Assert.Equal(7, Driver.Get<ComboBox>(window, "colorPaleteCombo").SelectedIndex);
                Assert.Equal(3, Driver.Get<ComboBox>(window, "functionCombo").SelectedIndex);
                Assert.Equal(5, Driver.Get<ComboBox>(window, "function2Combo").SelectedIndex);
                // Restoring functionCB as checked must also enable the second function's combo
                // box.
                Assert.True(Driver.Get<ComboBox>(window, "function2Combo").Enabled);
                Assert.Equal(60, Driver.Get<TrackBar>(window, "functionTB").Value);
            }
            File.Delete(path);
        }

        [Fact]
        public void BrokenParamsFileShowsTheErrorBox()
        {
            string path = Path.GetTempFileName();
            using (mainWindow window = Driver.Open())
            {
                // Each string is malformed in a different way: only two lines, a non-numeric
                // second line, and a fifth value of 10 where the well-formed string has 0.
                foreach (string broken in new[] { "-100\n-100\n", "-100\nleft\n100\n100\n0\n0\n0\n1\nFalse\n0\n0\n0\n1\n",
                    "-100\n-100\n100\n100\n10\n0\n0\n1\nFalse\n0\n0\n0\n1\n" })
                {
                    File.WriteAllText(path, broken);
                    Assert.Equal("Error during loading!", Driver.AnswerDialog(() => Driver.Call(window, "loadParams", path)));
                }
                // A rejected file must leave the colormap selection at its default of 0.
                Assert.Equal(0, Driver.Get<ComboBox>(window, "colorPaleteCombo").SelectedIndex);
            }
            File.Delete(path);
        }

        [Fact]
        public void ExportWritesTheRenderedImageAsBitmap()
        {
            string path = Path.GetTempFileName();
            using (mainWindow window = Driver.Open())
            {
                Driver.Get<ComboBox>(window, "colorPaleteCombo").SelectedIndex = 9;
                // Preview runs first, so the 640×480 size check below shows that the export takes
                // the full render rather than the 160×120 preview.
                Driver.Run(window, "previewBtn");
                Driver.Run(window, "renderBTN");
                Driver.Call(window, "exportBitmap", path);

                using (Bitmap bitmap = new Bitmap(path))
                {
                    Assert.Equal(new Size(640, 480), bitmap.Size);
                    foreach (int[] sample in Driver.Samples)
                    {
                        byte[] pixel = Driver.Pixel(Driver.Image(window, "mainImage"), sample[0], sample[1]);
                        // GetPixel takes (x, y) while Driver.Pixel takes (row, column), hence the
                        // swapped indices. The in-memory bytes run blue, green, red, so only the
                        // first three are compared.
                        Color color = bitmap.GetPixel(sample[1], sample[0]);
                        Assert.Equal(new byte[] { pixel[0], pixel[1], pixel[2] }, new[] { color.B, color.G, color.R });
                    }
                }
            }
            // Reads the file after the Bitmap is disposed; it must begin with the BMP signature.
            Assert.Equal("BM", File.ReadAllText(path).Substring(0, 2));
            File.Delete(path);
        }

        [Fact]
        public void AboutOpensFromItsMenuItemAndClosesWithOk()
        {
            using (mainWindow window = Driver.Open())
            {
                ToolStripMenuItem about = Driver.Get<ToolStripMenuItem>(window, "aboutMoireMakerToolStripMenuItem");
                // Opening a second time shows that OK closes the dialog cleanly and that the same
                // menu item can open it again.
                Assert.Equal("About MoireMaker", Driver.AnswerDialog(about.PerformClick));
                Assert.Equal("About MoireMaker", Driver.AnswerDialog(about.PerformClick));
            }
        }
    }
}
