using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MoireMaker;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MoireMaker.Tests
{
    /// <summary>
    /// Drives the real mainWindow as a user does; its members are private, so they are reached by
    /// reflection.
    /// </summary>
    internal static unsafe class Driver
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public static mainWindow Open()
        {
            mainWindow window = new mainWindow();
            window.Show();
            Application.DoEvents();
            return window;
        }

        public static T Get<T>(mainWindow window, string name)
        {
            return (T)typeof(mainWindow).GetField(name, Private).GetValue(window);
        }

        public static void Call(mainWindow window, string name, params object[] arguments)
        {
            typeof(mainWindow).GetMethod(name, Private).Invoke(window, arguments);
        }

        /// <summary>
        /// Reads a pointer field through a small IL reader, since Mono's FieldInfo.GetValue fails on
        /// pointer fields.
        /// </summary>
        public static void* PointerField(mainWindow window, string name)
        {
            System.Reflection.Emit.DynamicMethod reader = new System.Reflection.Emit.DynamicMethod(name,
                typeof(IntPtr), new[] { typeof(mainWindow) }, typeof(mainWindow), true);
            System.Reflection.Emit.ILGenerator il = reader.GetILGenerator();
            il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
            il.Emit(System.Reflection.Emit.OpCodes.Ldfld, typeof(mainWindow).GetField(name, Private));
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            return (void*)(IntPtr)reader.Invoke(null, new object[] { window });
        }

        public static _IplImage* Image(mainWindow window, string name)
        {
            return (_IplImage*)PointerField(window, name);
        }

        public static void Set(mainWindow window, string box, decimal value)
        {
            Get<NumericUpDown>(window, box).Value = value;
        }

        /// <summary>
        /// Clicks a button and runs the window's events until the render thread has ended.
        /// </summary>
        public static void Run(mainWindow window, string button)
        {
            Get<Button>(window, button).PerformClick();
            WaitForRender(window);
        }

        public static void WaitForRender(mainWindow window)
        {
            Button render = Get<Button>(window, "renderBTN");
            DateTime deadline = DateTime.Now.AddSeconds(30);
            while (!render.Enabled)
            {
                Assert.True(DateTime.Now < deadline, "the render did not end");
                Application.DoEvents();
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Runs action while a timer answers the first modal dialog with its accept button, or
        /// closes it; returns that dialog's title, or null when none opened.
        /// </summary>
        public static string AnswerDialog(Action action)
        {
            string title = null;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 200;
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form.Modal && title == null)
                        {
                            title = form.Text;
                            if (form.AcceptButton != null)
                                form.AcceptButton.PerformClick();
                            else
                                form.Close();
                            break;
                        }
                    }
                };
                timer.Start();
                action();
            }
            return title;
        }

        /// <summary>
        /// The pixel at row, column as blue, green, red, fourth channel.
        /// </summary>
        public static byte[] Pixel(_IplImage* image, int row, int column)
        {
            byte* pixel = image->imageData + row * image->widthStep + column * 4;
            return new byte[] { pixel[0], pixel[1], pixel[2], pixel[3] };
        }

        public static readonly Func<double, double, double>[] Functions = {
            (x, y) => x * x + y * y,
            (x, y) => x * x - y * y,
            (x, y) => x * x * x + y * y * y,
            (x, y) => x * x * x * x + y * y * y * y,
            (x, y) => x * 1.5 * y + x * x + y * y,
            (x, y) => x * x * x + y * y * x };

        /// <summary>
        /// The colour that the chosen parameters give at row, column of an image of the given size:
        /// the function at that sample, wrapped into 0..255 and looked up in the window's colormap.
        /// </summary>
        public static byte[] Expected(mainWindow window, int function, string aditive, string multiplicative,
            int width, int height, int row, int column)
        {
            double xMin = (double)Get<NumericUpDown>(window, "xMinTB").Value;
            double xMax = (double)Get<NumericUpDown>(window, "xMaxTB").Value;
            double yMin = (double)Get<NumericUpDown>(window, "yMinTB").Value;
            double yMax = (double)Get<NumericUpDown>(window, "yMaxTB").Value;
            double re = xMin;
            for (int step = 0; step <= column; step++)
                re = (xMax - xMin) / width + re;
            double ia = yMin;
            for (int step = 0; step < row; step++)
                ia = (yMax - yMin) / height + ia;

            int color = (int)Functions[function](re, ia);
            color = (int)((double)Get<NumericUpDown>(window, aditive).Value + color);
            color = (int)((double)Get<NumericUpDown>(window, multiplicative).Value * color) & 0xFF;
            Call(window, "setActualPixel", color, Get<ComboBox>(window, "colorPaleteCombo").SelectedIndex);
            CvScalar* colour = (CvScalar*)PointerField(window, "actualPixel");
            return new byte[] { (byte)colour->val[0], (byte)colour->val[1], (byte)colour->val[2], (byte)colour->val[3] };
        }

        public static readonly int[][] Samples = {
            new[] { 0, 0 }, new[] { 0, 639 }, new[] { 123, 321 }, new[] { 240, 17 }, new[] { 479, 0 }, new[] { 479, 639 } };
    }
}
