/*
 * Draws interference patterns: each pixel of a rectangle in the plane is run through a chosen
 * function, shifted and scaled, wrapped into 0..255 and coloured from a colormap into OpenCV
 * images. The Preview and Render buttons start computePattern on a worker thread. It reads the
 * control values on the UI thread through the delegate fields, then fills the small preview image
 * or the full 640x480 image row by row, requesting a repaint after each row. onPaintPanel wraps
 * whichever image previewMode selects in a Bitmap and draws it scaled by the zoom box. The shared
 * state is the six image pointers, the actualPixel scratch scalar, the corner doubles that the
 * ValueChanged handlers keep current, and the stopRender flag. Parameters round-trip through a
 * thirteen-line text file, and the full image can be exported as BMP.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;


namespace MoireMaker
{
    public partial class mainWindow : System.Windows.Forms.Form
    {
        private MenuStrip menuPanel;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem exitMBtn;
        private OpenFileDialog openFileDialog;
        private ToolStripMenuItem exportBitmapToolStripMenuItem;
        private ToolStripMenuItem saveParamsToolStripMenuItem;
        private ToolStripMenuItem loadParamsToolStripMenuItem;
        private ToolStripMenuItem aboutMoireMakerToolStripMenuItem;
        private DrawPanel displayPanel;
        private Container components = null;
        private string mainImageFileName;
        /// <summary>
        /// Full-size render target, 640x480 with four 8-bit channels; exportBitmap saves it, and
        /// onPaintPanel draws it when previewMode is false.
        /// </summary>
        private unsafe _IplImage* mainImage;
        /// <summary>
        /// Per-function layers for multi-image mode, blended into mainImage with the trackbar
        /// weight; firstpImage and secondpImage play the same role for the 160x120 preview.
        /// </summary>
        private unsafe _IplImage* firstImage;
        private unsafe _IplImage* secondImage;
        private unsafe _IplImage* previewImage;
        private unsafe _IplImage* firstpImage;
        private unsafe _IplImage* secondpImage;
        private bool mainImageLoaded = false;
        private bool mainImageUnsaved = false;
        private Thread renderThread;
        private MessageBox messageBox;
        /// <summary>
        /// Unmanaged scalar with all four channels at 255, used once in the constructor to clear
        /// the six images.
        /// </summary>
        private unsafe CvScalar* whitePixel;
        /// <summary>
        /// Scratch colour that setActualPixel writes and cvSet2D reads; during a render only the
        /// worker thread writes it.
        /// </summary>
        private unsafe CvScalar* actualPixel;
        private int zoomSize;
        private NumericUpDown xMinTB;
        private NumericUpDown xMaxTB;
        private NumericUpDown yMinTB;
        private NumericUpDown yMaxTB;
        private NumericUpDown multiplicativeCoef;
        private NumericUpDown aditiveCoef;
        private NumericUpDown aditive2;
        private NumericUpDown multiplicative2;
        private Button renderBTN;
        private ComboBox functionCombo;
        private CheckBox functionCB;
        private ComboBox colorPaleteCombo;
        private ComboBox zoomTB;
        private ComboBox function2Combo;
        private TrackBar functionTB;
        private Label label1;
        private Label label5;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label6;
        private Label label7;
        private Label label9;
        private Label label8;
        private Label label10;
        private ProgressBar progressBar;
        private Button stopBtn;
        private SaveFileDialog saveFileDialog;
        private SaveFileDialog saveFileDialog2;
        /// <summary>
        /// Set by the Stop button on the UI thread and polled by the worker once per row; the
        /// worker clears it when it finishes.
        /// </summary>
        private bool stopRender = false;
        private bool renderRunning = false;
        /// <summary>
        /// Chooses both which image set computePattern fills and which image onPaintPanel draws;
        /// the button handlers set it before starting the thread.
        /// </summary>
        private bool previewMode;
        private Button previewBtn;
        /// <summary>
        /// Plane coordinates of the corners, copied from the up-down controls by their ValueChanged
        /// handlers so the worker can read them without Invoke.
        /// </summary>
        private double xMin;
        private double xMax;
        private double yMin;
        private double yMax;
        private string tempSystemString;
        /// <summary>
        /// The worker passes these delegates to Invoke, so every control read and write in a render
        /// runs on the UI thread.
        /// </summary>
        private delegate void SetProgress(int count);
        private SetProgress setProgressDelegate;
        private delegate int Function1();
        private Function1 function1Delegate;
        private delegate int Function2();
        private Function2 function2Delegate;
        private delegate Decimal GetAditive1();
        private GetAditive1 getAditive1Delegate;
        private delegate Decimal GetAditive2();
        private GetAditive2 getAditive2Delegate;
        private delegate Decimal GetMultiplicative1();
        private GetMultiplicative1 getMultiplicative1Delegate;
        private delegate Decimal GetMultiplicative2();
        private GetMultiplicative2 getMultiplicative2Delegate;
        private delegate bool GetFunctionCB();
        private GetFunctionCB getFunctionCBDelegate;
        private delegate int GetFunctionTB();
        private GetFunctionTB getFunctionTBDelegate;
        private delegate int GetColorMap();
        private GetColorMap getColorMapDelegate;
        private delegate void EnableRenderButton();
        private EnableRenderButton enableRenderButtonDelegate;
        /// <summary>
        /// Created once and reshown as a modal dialog on each Help click.
        /// </summary>
        private aboutWindow aboutW;

        /// <summary>
        /// Windows Forms and its common file dialogs need a single-threaded apartment on the main
        /// thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new mainWindow());
        }

        public unsafe mainWindow()
        {
            InitializeComponent();

            // Depth 8 and 4 channels give 32 bits per pixel, which is the layout IplToBitmap
            // assumes.
            mainImage = OpenCV.cvCreateImage(new CvSize(640, 480), 8, 4);
            firstImage = OpenCV.cvCreateImage(new CvSize(640, 480), 8, 4);
            secondImage = OpenCV.cvCreateImage(new CvSize(640, 480), 8, 4);
            previewImage = OpenCV.cvCreateImage(new CvSize(160, 120), 8, 4);
            firstpImage = OpenCV.cvCreateImage(new CvSize(160, 120), 8, 4);
            secondpImage = OpenCV.cvCreateImage(new CvSize(160, 120), 8, 4);

            // The fourth channel is 255 too, since the 32-bit Bitmap over the image data is blended
            // with it under Mono.
            whitePixel = (CvScalar*)System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(CvScalar));
            actualPixel = (CvScalar*)System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(CvScalar));
            for (int channel = 0; channel < 4; channel++)
                whitePixel->val[channel] = 255;
            // Every image starts white, so the first paint shows a blank canvas.
            OpenCV.cvSet(mainImage, *whitePixel, null);
            OpenCV.cvSet(firstImage, *whitePixel, null);
            OpenCV.cvSet(secondImage, *whitePixel, null);
            OpenCV.cvSet(previewImage, *whitePixel, null);
            OpenCV.cvSet(firstpImage, *whitePixel, null);
            OpenCV.cvSet(secondpImage, *whitePixel, null);

            // The delegates are built once, and computePattern reuses them on every render.
            setProgressDelegate = new SetProgress(setProgress);
            function1Delegate = new Function1(getFunction1);
            function2Delegate = new Function2(getFunction2);
            getAditive1Delegate = new GetAditive1(getAditive1);
            getAditive2Delegate = new GetAditive2(getAditive2);
            getMultiplicative1Delegate = new GetMultiplicative1(getMultiplicative1);
            getMultiplicative2Delegate = new GetMultiplicative2(getMultiplicative2);
            getFunctionCBDelegate = new GetFunctionCB(getFunctionCB);
            getFunctionTBDelegate = new GetFunctionTB(getFunctionTB);
            getColorMapDelegate = new GetColorMap(getColorMap);
            enableRenderButtonDelegate = new EnableRenderButton(enableRenderButton);
            aboutW = new aboutWindow();

            // "100 %" is one of the list items, so the zoom text parses to 100 on the first paint.
            zoomTB.SelectedItem = "100 %";
            colorPaleteCombo.SelectedIndex = 0;
            functionCombo.SelectedIndex = 0;
            function2Combo.SelectedIndex = 0;
            stopBtn.Enabled = false;
            // The checkbox starts unchecked and no event fires at start-up, so the call disables
            // the second-function controls to match.
            functionCB_CheckedChanged(this, EventArgs.Empty);
            // The ValueChanged handlers run only on a change, so the corners are read once here.
            xMinTB_ValueChanged(this, EventArgs.Empty);
            xMaxTB_ValueChanged(this, EventArgs.Empty);
            yMinTB_ValueChanged(this, EventArgs.Empty);
            yMaxTB_ValueChanged(this, EventArgs.Empty);
            // Fits the panel, buttons and progress bar to the starting form size.
            onResize(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds the controls. Each Decimal(int[]) holds the value in its first element and the
        /// sign in the high bit of its fourth, so the corners start at -100 and 100 within ±65535.
        /// The additive coefficients range over ±255, and the multiplicative coefficients range
        /// over ±20 and start at 1.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuPanel = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.loadParamsToolStripMenuItem = new ToolStripMenuItem();
            this.saveParamsToolStripMenuItem = new ToolStripMenuItem();
            this.exportBitmapToolStripMenuItem = new ToolStripMenuItem();
            this.exitMBtn = new ToolStripMenuItem();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.aboutMoireMakerToolStripMenuItem = new ToolStripMenuItem();
            this.openFileDialog = new OpenFileDialog();
            this.displayPanel = new DrawPanel();
            this.label8 = new Label();
            this.xMinTB = new NumericUpDown();
            this.xMaxTB = new NumericUpDown();
            this.yMinTB = new NumericUpDown();
            this.yMaxTB = new NumericUpDown();
            this.renderBTN = new Button();
            this.colorPaleteCombo = new ComboBox();
            this.functionCombo = new ComboBox();
            this.function2Combo = new ComboBox();
            this.functionCB = new CheckBox();
            this.functionTB = new TrackBar();
            this.label1 = new Label();
            this.label2 = new Label();
            this.aditiveCoef = new NumericUpDown();
            this.multiplicativeCoef = new NumericUpDown();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.multiplicative2 = new NumericUpDown();
            this.label7 = new Label();
            this.label9 = new Label();
            this.aditive2 = new NumericUpDown();
            this.label10 = new Label();
            this.zoomTB = new ComboBox();
            this.progressBar = new ProgressBar();
            this.stopBtn = new Button();
            this.previewBtn = new Button();
            this.saveFileDialog = new SaveFileDialog();
            this.saveFileDialog2 = new SaveFileDialog();
            this.menuPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.xMinTB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xMaxTB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.yMinTB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.yMaxTB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.functionTB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.aditiveCoef)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.multiplicativeCoef)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.multiplicative2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.aditive2)).BeginInit();
            this.SuspendLayout();
            // 
            // menuPanel
            // 
            this.menuPanel.Items.AddRange(new ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuPanel.Location = new System.Drawing.Point(0, 0);
            this.menuPanel.Name = "menuPanel";
            this.menuPanel.Size = new System.Drawing.Size(792, 24);
            this.menuPanel.TabIndex = 0;
            this.menuPanel.Text = "menuPanel";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.loadParamsToolStripMenuItem,
            this.saveParamsToolStripMenuItem,
            this.exportBitmapToolStripMenuItem,
            this.exitMBtn});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // loadParamsToolStripMenuItem
            // 
            this.loadParamsToolStripMenuItem.Name = "loadParamsToolStripMenuItem";
            this.loadParamsToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.O)));
            this.loadParamsToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.loadParamsToolStripMenuItem.Text = "Load params";
            this.loadParamsToolStripMenuItem.Click += new System.EventHandler(this.loadParamsToolStripMenuItem_Click);
            // 
            // saveParamsToolStripMenuItem
            // 
            this.saveParamsToolStripMenuItem.Name = "saveParamsToolStripMenuItem";
            this.saveParamsToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.S)));
            this.saveParamsToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.saveParamsToolStripMenuItem.Text = "Save params";
            this.saveParamsToolStripMenuItem.Click += new System.EventHandler(this.saveParamsToolStripMenuItem_Click);
            // 
            // exportBitmapToolStripMenuItem
            // 
            this.exportBitmapToolStripMenuItem.Name = "exportBitmapToolStripMenuItem";
            this.exportBitmapToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.E)));
            this.exportBitmapToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.exportBitmapToolStripMenuItem.Text = "Export bitmap";
            this.exportBitmapToolStripMenuItem.Click += new System.EventHandler(this.exportBitmapToolStripMenuItem_Click);
            // 
            // exitMBtn
            // 
            this.exitMBtn.Name = "exitMBtn";
            this.exitMBtn.ShortcutKeys = ((Keys)((Keys.Alt | Keys.X)));
            this.exitMBtn.Size = new System.Drawing.Size(190, 22);
            this.exitMBtn.Text = "Exit";
            this.exitMBtn.Click += new System.EventHandler(this.exitMBtn_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.aboutMoireMakerToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutMoireMakerToolStripMenuItem
            // 
            this.aboutMoireMakerToolStripMenuItem.Name = "aboutMoireMakerToolStripMenuItem";
            this.aboutMoireMakerToolStripMenuItem.ShortcutKeys = ((Keys)(Keys.F1));
            this.aboutMoireMakerToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
            this.aboutMoireMakerToolStripMenuItem.Text = "About MoireMaker";
            this.aboutMoireMakerToolStripMenuItem.Click += new System.EventHandler(this.aboutMoireMakerToolStripMenuItem_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.DereferenceLinks = false;
            this.openFileDialog.Filter = "MoireMaker Files (*.mmr)| *.MMR;*.mmr";
            this.openFileDialog.Title = "Open MoireMaker Parameters File";
            // 
            // displayPanel
            // 
            this.displayPanel.AutoScroll = true;
            this.displayPanel.BorderStyle = BorderStyle.Fixed3D;
            this.displayPanel.Cursor = Cursors.Default;
            this.displayPanel.Location = new System.Drawing.Point(152, 38);
            this.displayPanel.Name = "displayPanel";
            this.displayPanel.Size = new System.Drawing.Size(640, 480);
            this.displayPanel.TabIndex = 1;
            this.displayPanel.Paint += new PaintEventHandler(this.onPaintPanel);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label8.Location = new System.Drawing.Point(12, 29);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(71, 13);
            this.label8.TabIndex = 26;
            this.label8.Text = "View zoom:";
            // 
            // xMinTB
            // 
            this.xMinTB.Location = new System.Drawing.Point(10, 111);
            this.xMinTB.Maximum = new Decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.xMinTB.Minimum = new Decimal(new int[] {
            65535,
            0,
            0,
            -2147483648});
            this.xMinTB.Name = "xMinTB";
            this.xMinTB.Size = new System.Drawing.Size(120, 20);
            this.xMinTB.TabIndex = 3;
            this.xMinTB.Value = new Decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
            this.xMinTB.ValueChanged += new System.EventHandler(this.xMinTB_ValueChanged);
            // 
            // xMaxTB
            // 
            this.xMaxTB.Location = new System.Drawing.Point(10, 176);
            this.xMaxTB.Maximum = new Decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.xMaxTB.Minimum = new Decimal(new int[] {
            65535,
            0,
            0,
            -2147483648});
            this.xMaxTB.Name = "xMaxTB";
            this.xMaxTB.Size = new System.Drawing.Size(120, 20);
            this.xMaxTB.TabIndex = 5;
            this.xMaxTB.Value = new Decimal(new int[] {
            100,
            0,
            0,
            0});
            this.xMaxTB.ValueChanged += new System.EventHandler(this.xMaxTB_ValueChanged);
            // 
            // yMinTB
            // 
            this.yMinTB.Location = new System.Drawing.Point(10, 85);
            this.yMinTB.Maximum = new Decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.yMinTB.Minimum = new Decimal(new int[] {
            65535,
            0,
            0,
            -2147483648});
            this.yMinTB.Name = "yMinTB";
            this.yMinTB.Size = new System.Drawing.Size(120, 20);
            this.yMinTB.TabIndex = 2;
            this.yMinTB.Value = new Decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
            this.yMinTB.ValueChanged += new System.EventHandler(this.yMinTB_ValueChanged);
            // 
            // yMaxTB
            // 
            this.yMaxTB.Location = new System.Drawing.Point(10, 150);
            this.yMaxTB.Maximum = new Decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.yMaxTB.Minimum = new Decimal(new int[] {
            65535,
            0,
            0,
            -2147483648});
            this.yMaxTB.Name = "yMaxTB";
            this.yMaxTB.Size = new System.Drawing.Size(120, 20);
            this.yMaxTB.TabIndex = 4;
            this.yMaxTB.Value = new Decimal(new int[] {
            100,
            0,
            0,
            0});
            this.yMaxTB.ValueChanged += new System.EventHandler(this.yMaxTB_ValueChanged);
            // 
            // renderBTN
            // 
            this.renderBTN.Location = new System.Drawing.Point(218, 531);
            this.renderBTN.Name = "renderBTN";
            this.renderBTN.Size = new System.Drawing.Size(60, 23);
            this.renderBTN.TabIndex = 16;
            this.renderBTN.Text = "Render";
            this.renderBTN.UseVisualStyleBackColor = true;
            this.renderBTN.Click += new System.EventHandler(this.renderBTN_Click);
            // 
            // colorPaleteCombo
            // 
            this.colorPaleteCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.colorPaleteCombo.FormattingEnabled = true;
            this.colorPaleteCombo.Items.AddRange(new object[] {
            "Blue",
            "Gold",
            "Green",
            "Ice",
            "Juteblue",
            "Jutemap",
            "Jutes",
            "Mandmap",
            "Phong",
            "Rose"});
            this.colorPaleteCombo.Location = new System.Drawing.Point(10, 215);
            this.colorPaleteCombo.Name = "colorPaleteCombo";
            this.colorPaleteCombo.Size = new System.Drawing.Size(121, 21);
            this.colorPaleteCombo.TabIndex = 6;
            // 
            // functionCombo
            // 
            this.functionCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.functionCombo.FormattingEnabled = true;
            this.functionCombo.Items.AddRange(new object[] {
            "Circle",
            "Anticircle",
            "X3Y3",
            "X4Y4",
            "FUN",
            "FUN2"});
            this.functionCombo.Location = new System.Drawing.Point(10, 255);
            this.functionCombo.Name = "functionCombo";
            this.functionCombo.Size = new System.Drawing.Size(121, 21);
            this.functionCombo.TabIndex = 7;
            // 
            // function2Combo
            // 
            this.function2Combo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.function2Combo.FormattingEnabled = true;
            this.function2Combo.Items.AddRange(new object[] {
            "Circle",
            "Anticircle",
            "X3Y3",
            "X4Y4",
            "FUN",
            "FUN2"});
            this.function2Combo.Location = new System.Drawing.Point(10, 428);
            this.function2Combo.Name = "function2Combo";
            this.function2Combo.Size = new System.Drawing.Size(121, 21);
            this.function2Combo.TabIndex = 12;
            // 
            // functionCB
            // 
            this.functionCB.AutoSize = true;
            this.functionCB.Location = new System.Drawing.Point(15, 360);
            this.functionCB.Name = "functionCB";
            this.functionCB.Size = new System.Drawing.Size(79, 17);
            this.functionCB.TabIndex = 10;
            this.functionCB.Text = "Multi-image";
            this.functionCB.UseVisualStyleBackColor = true;
            this.functionCB.CheckedChanged += new System.EventHandler(this.functionCB_CheckedChanged);
            // 
            // functionTB
            // 
            this.functionTB.AutoSize = false;
            this.functionTB.Location = new System.Drawing.Point(10, 383);
            this.functionTB.Maximum = 100;
            this.functionTB.Name = "functionTB";
            this.functionTB.Size = new System.Drawing.Size(120, 26);
            this.functionTB.TabIndex = 11;
            this.functionTB.TickStyle = TickStyle.None;
            this.functionTB.Scroll += new System.EventHandler(this.functionTB_Scroll);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label1.Location = new System.Drawing.Point(12, 69);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(95, 13);
            this.label1.TabIndex = 39;
            this.label1.Text = "Top left corner:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label2.Location = new System.Drawing.Point(12, 134);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(119, 13);
            this.label2.TabIndex = 40;
            this.label2.Text = "Bottom right corner:";
            // 
            // aditiveCoef
            // 
            this.aditiveCoef.DecimalPlaces = 3;
            this.aditiveCoef.Location = new System.Drawing.Point(10, 295);
            this.aditiveCoef.Maximum = new Decimal(new int[] {
            255,
            0,
            0,
            0});
            this.aditiveCoef.Minimum = new Decimal(new int[] {
            255,
            0,
            0,
            -2147483648});
            this.aditiveCoef.Name = "aditiveCoef";
            this.aditiveCoef.Size = new System.Drawing.Size(120, 20);
            this.aditiveCoef.TabIndex = 8;
            // 
            // multiplicativeCoef
            // 
            this.multiplicativeCoef.DecimalPlaces = 3;
            this.multiplicativeCoef.Location = new System.Drawing.Point(10, 334);
            this.multiplicativeCoef.Maximum = new Decimal(new int[] {
            20,
            0,
            0,
            0});
            this.multiplicativeCoef.Minimum = new Decimal(new int[] {
            20,
            0,
            0,
            -2147483648});
            this.multiplicativeCoef.Name = "multiplicativeCoef";
            this.multiplicativeCoef.Size = new System.Drawing.Size(120, 20);
            this.multiplicativeCoef.TabIndex = 9;
            this.multiplicativeCoef.Value = new Decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label3.Location = new System.Drawing.Point(12, 279);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(79, 13);
            this.label3.TabIndex = 43;
            this.label3.Text = "Aditive coef:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label4.Location = new System.Drawing.Point(12, 318);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(115, 13);
            this.label4.TabIndex = 44;
            this.label4.Text = "Multiplicative coef:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label5.Location = new System.Drawing.Point(12, 199);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(63, 13);
            this.label5.TabIndex = 41;
            this.label5.Text = "Colormap:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label6.Location = new System.Drawing.Point(12, 239);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(60, 13);
            this.label6.TabIndex = 42;
            this.label6.Text = "Function:";
            // 
            // multiplicative2
            // 
            this.multiplicative2.DecimalPlaces = 3;
            this.multiplicative2.Location = new System.Drawing.Point(10, 507);
            this.multiplicative2.Maximum = new Decimal(new int[] {
            20,
            0,
            0,
            0});
            this.multiplicative2.Minimum = new Decimal(new int[] {
            20,
            0,
            0,
            -2147483648});
            this.multiplicative2.Name = "multiplicative2";
            this.multiplicative2.Size = new System.Drawing.Size(120, 20);
            this.multiplicative2.TabIndex = 14;
            this.multiplicative2.Value = new Decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label7.Location = new System.Drawing.Point(15, 491);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(115, 13);
            this.label7.TabIndex = 48;
            this.label7.Text = "Multiplicative coef:";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label9.Location = new System.Drawing.Point(15, 452);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(79, 13);
            this.label9.TabIndex = 47;
            this.label9.Text = "Aditive coef:";
            // 
            // aditive2
            // 
            this.aditive2.DecimalPlaces = 3;
            this.aditive2.Location = new System.Drawing.Point(10, 468);
            this.aditive2.Maximum = new Decimal(new int[] {
            255,
            0,
            0,
            0});
            this.aditive2.Minimum = new Decimal(new int[] {
            255,
            0,
            0,
            -2147483648});
            this.aditive2.Name = "aditive2";
            this.aditive2.Size = new System.Drawing.Size(120, 20);
            this.aditive2.TabIndex = 13;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label10.Location = new System.Drawing.Point(12, 412);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(60, 13);
            this.label10.TabIndex = 49;
            this.label10.Text = "Function:";
            // 
            // zoomTB
            // 
            this.zoomTB.FormattingEnabled = true;
            this.zoomTB.Items.AddRange(new object[] {
            "10 %",
            "25 %",
            "33 %",
            "50 %",
            "75 %",
            "100 %",
            "200 %",
            "300 %",
            "400 %",
            "500 %"});
            this.zoomTB.Location = new System.Drawing.Point(10, 45);
            this.zoomTB.Name = "zoomTB";
            this.zoomTB.Size = new System.Drawing.Size(120, 21);
            this.zoomTB.TabIndex = 1;
            this.zoomTB.SelectedIndexChanged += new System.EventHandler(this.zoomTB_SelectedIndexChanged);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(350, 531);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(430, 23);
            this.progressBar.TabIndex = 51;
            // 
            // stopBtn
            // 
            this.stopBtn.Location = new System.Drawing.Point(284, 531);
            this.stopBtn.Name = "stopBtn";
            this.stopBtn.Size = new System.Drawing.Size(60, 23);
            this.stopBtn.TabIndex = 17;
            this.stopBtn.Text = "Stop";
            this.stopBtn.UseVisualStyleBackColor = true;
            this.stopBtn.Click += new System.EventHandler(this.stopBtn_Click);
            // 
            // previewBtn
            // 
            this.previewBtn.Location = new System.Drawing.Point(152, 531);
            this.previewBtn.Name = "previewBtn";
            this.previewBtn.Size = new System.Drawing.Size(60, 23);
            this.previewBtn.TabIndex = 15;
            this.previewBtn.Text = "Preview";
            this.previewBtn.UseVisualStyleBackColor = true;
            this.previewBtn.Click += new System.EventHandler(this.previewBtn_Click);
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.Filter = "MoireMaker Files (*.mmr)| *.mmr;*.MMR";
            this.saveFileDialog.Title = "Save MoireMaker Parameters File";
            // 
            // saveFileDialog2
            // 
            this.saveFileDialog2.Filter = "Windows Bitmap Files (*.bmp)| *.bmp;*.BMP";
            this.saveFileDialog2.Title = "Save bitmap as...";
            // 
            // mainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(792, 566);
            this.Controls.Add(this.xMinTB);
            this.Controls.Add(this.previewBtn);
            this.Controls.Add(this.yMinTB);
            this.Controls.Add(this.stopBtn);
            this.Controls.Add(this.yMaxTB);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.zoomTB);
            this.Controls.Add(this.renderBTN);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.multiplicative2);
            this.Controls.Add(this.functionTB);
            this.Controls.Add(this.aditive2);
            this.Controls.Add(this.multiplicativeCoef);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.functionCB);
            this.Controls.Add(this.function2Combo);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.aditiveCoef);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.displayPanel);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.xMaxTB);
            this.Controls.Add(this.functionCombo);
            this.Controls.Add(this.menuPanel);
            this.Controls.Add(this.colorPaleteCombo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.MainMenuStrip = this.menuPanel;
            this.MinimumSize = new System.Drawing.Size(800, 600);
            this.Name = "mainWindow";
            this.Text = "MoireMaker";
            this.FormClosing += new FormClosingEventHandler(this.windowCloseClick);
            this.Resize += new System.EventHandler(this.onResize);
            this.menuPanel.ResumeLayout(false);
            this.menuPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.xMinTB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xMaxTB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.yMinTB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.yMaxTB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.functionTB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.aditiveCoef)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.multiplicativeCoef)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.multiplicative2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.aditive2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Repaints the panel from previewMode's image, scaled by the zoom text. The preview's
        /// 160x120 image at 100 % fills only a corner of the panel.
        /// </summary>
        private unsafe void onPaintPanel(object sender, PaintEventArgs e)
        {
            Bitmap bitmap;
            if (previewMode)
                bitmap = IplToBitmap(previewImage);
            else
                bitmap = IplToBitmap(mainImage);

            // The zoom box is editable, so its text is a number with or without " %"; text that is
            // no number draws at 100 %. "250 %" on a 640-pixel image draws it 1600 pixels wide.
            int index = zoomTB.Text.IndexOf(" %");
            
            double zoom;
            if (!double.TryParse(index < 0 ? zoomTB.Text : zoomTB.Text.Substring(0, index), out zoom))
                zoom = 100;

            // AutoScrollPosition is zero or negative, so drawing at it shifts the image to the
            // scrolled part.
            e.Graphics.DrawImage(bitmap, displayPanel.AutoScrollPosition.X,
                displayPanel.AutoScrollPosition.Y, (int)(bitmap.Width * zoom / 100),
                (int)(bitmap.Height * zoom / 100));

            // Resetting the scroll extent on every paint keeps the scrollbars matched to the
            // current zoom.
            displayPanel.AutoScrollMinSize = new Size((int)(bitmap.Width * zoom / 100), (int)(bitmap.Height * zoom / 100));
            // Disposes only the wrapper; the pixel buffer still belongs to the IplImage.
            bitmap.Dispose();
        }

        private unsafe Bitmap IplToBitmap(_IplImage* ipl)
        {
            // The Bitmap uses imageData without copying, so it is only valid while the IplImage is
            // alive. The 32-bit format with widthStep as the stride matches four 8-bit channels
            // per pixel; the fourth is kept at 255, since libgdiplus blends with it.
            return new Bitmap(ipl->width, ipl->height, ipl->widthStep,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb, (IntPtr)ipl->imageData);
        }

        /// <summary>
        /// Close raises FormClosing, so windowCloseClick can still refuse while a render runs.
        /// </summary>
        private void exitMBtn_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void saveParamsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A cancelled dialog writes nothing.
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
                saveParams(saveFileDialog.FileName);
        }

        /// <summary>
        /// Writes one value per line, in the panel's tab order, numbers in the invariant culture.
        /// </summary>
        private void saveParams(string fileName)
        {
            System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;
            // The line order is the file format: loadParams reads by index, so the two methods
            // must change together. Booleans are written as True or False, which bool.Parse
            // accepts.
            File.WriteAllLines(fileName, new string[] {
                yMinTB.Value.ToString(invariant),
                xMinTB.Value.ToString(invariant),
                yMaxTB.Value.ToString(invariant),
                xMaxTB.Value.ToString(invariant),
                colorPaleteCombo.SelectedIndex.ToString(invariant),
                functionCombo.SelectedIndex.ToString(invariant),
                aditiveCoef.Value.ToString(invariant),
                multiplicativeCoef.Value.ToString(invariant),
                functionCB.Checked.ToString(invariant),
                functionTB.Value.ToString(invariant),
                function2Combo.SelectedIndex.ToString(invariant),
                aditive2.Value.ToString(invariant),
                multiplicative2.Value.ToString(invariant)});
        }

        private void loadParamsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A cancelled dialog leaves the controls unchanged.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
                loadParams(openFileDialog.FileName);
        }

        /// <summary>
        /// Reads a file written by saveParams into the controls, whose own handlers then update
        /// the corners and the second-function controls.
        /// </summary>
        private void loadParams(string fileName)
        {
            System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
                // With fewer than thirteen lines, the indexing throws IndexOutOfRangeException.
                // Values are assigned one at a time, so controls set before a failing line keep
                // their new values.
                string[] lines = File.ReadAllLines(fileName);
                // A value outside a control's Minimum..Maximum, or an index outside a combo's
                // items, throws ArgumentOutOfRangeException. A value that does change fires
                // ValueChanged, which updates the matching corner field.
                yMinTB.Value = Decimal.Parse(lines[0], invariant);
                xMinTB.Value = Decimal.Parse(lines[1], invariant);
                yMaxTB.Value = Decimal.Parse(lines[2], invariant);
                xMaxTB.Value = Decimal.Parse(lines[3], invariant);
                colorPaleteCombo.SelectedIndex = int.Parse(lines[4], invariant);
                functionCombo.SelectedIndex = int.Parse(lines[5], invariant);
                aditiveCoef.Value = Decimal.Parse(lines[6], invariant);
                multiplicativeCoef.Value = Decimal.Parse(lines[7], invariant);
                // Setting Checked to a new value fires functionCB_CheckedChanged, which enables or
                // disables the second-function controls.
                functionCB.Checked = bool.Parse(lines[8]);
                functionTB.Value = int.Parse(lines[9], invariant);
                function2Combo.SelectedIndex = int.Parse(lines[10], invariant);
                aditive2.Value = Decimal.Parse(lines[11], invariant);
                multiplicative2.Value = Decimal.Parse(lines[12], invariant);
            }
            catch (Exception ex) when (ex is IndexOutOfRangeException || ex is FormatException
                || ex is OverflowException || ex is ArgumentOutOfRangeException)
            {
                // Only the four filtered exception types land here; errors opening or reading the
                // file pass up to the caller.
                MessageBox.Show("This is not a MoireMaker params file!",
                    "Error during loading!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void exportBitmapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A cancelled dialog writes nothing.
            if (saveFileDialog2.ShowDialog() == DialogResult.OK)
                exportBitmap(saveFileDialog2.FileName);
        }

        /// <summary>
        /// Saves the full-size render, whatever the panel shows.
        /// </summary>
        private unsafe void exportBitmap(string fileName)
        {
            // Wraps mainImage's current pixels, so the saved BMP is the 640x480 render even in
            // preview mode.
            using (Bitmap bitmap = IplToBitmap(mainImage))
            {
                bitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Bmp);
            }
        }

        /// <summary>
        /// While a render thread runs, renderBTN is disabled, so its Enabled state decides whether
        /// closing may proceed.
        /// </summary>
        private unsafe void windowCloseClick(object sender, FormClosingEventArgs e)
        {
            
            if (!renderBTN.Enabled)
            {
                // Cancelling keeps the form and the images alive until the user stops the render.
                e.Cancel = true;
                MessageBox.Show("You must stop rendering for exit!",
                    "Error during exit!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                // Frees the OpenCV images only when the close goes ahead.
                releaseIpl(mainImage);
                releaseIpl(firstImage);
                releaseIpl(secondImage);
                releaseIpl(previewImage);
                releaseIpl(firstpImage);
                releaseIpl(secondpImage);
            }
        }

        private unsafe void releaseIpl(_IplImage* ipl)
        {
            // cvReleaseImage takes the address of an image pointer and frees the header and pixel
            // data it points to.
            OpenCV.cvReleaseImage(&ipl);
        }

        /// <summary>
        /// Stretches the panel to the form's right and bottom edges and keeps the button row 69
        /// pixels above the bottom. For an 800x600 form, the panel at (152, 38) becomes 628x486,
        /// and the 430-pixel progress bar sits at y 531.
        /// </summary>
        private void onResize(object sender, EventArgs e)
        {
            displayPanel.SetBounds(displayPanel.Location.X, displayPanel.Location.Y, Size.Width - displayPanel.Location.X - 20,
                Size.Height - displayPanel.Location.Y - 76);

            
            previewBtn.SetBounds(152, 
                Size.Height - 69, 60, 23);
            renderBTN.SetBounds(218, Size.Height - 69, 60, 23);
            stopBtn.SetBounds(284, Size.Height - 69, 60, 23);
            // The progress bar takes all the width to the right of the Stop button, less a
            // 20-pixel margin.
            progressBar.SetBounds(350, Size.Height - 69, Size.Width - 370, 23);
            
        }

        /// <summary>
        /// Runs on the render thread. It reads every control once through Invoke, so edits made
        /// during a render take effect only on the next one, while the corner fields are read as
        /// they stand.
        /// </summary>
        private unsafe void computePattern()
        {
            int function1 = (int)Invoke(function1Delegate);
            int function2 = (int)Invoke(function2Delegate);
            int colorMap = (int)Invoke(getColorMapDelegate);
            Decimal aditive1C = (Decimal)Invoke(getAditive1Delegate);
            Decimal aditive2C = (Decimal)Invoke(getAditive2Delegate);
            Decimal mult1C = (Decimal)Invoke(getMultiplicative1Delegate);
            Decimal mult2C = (Decimal)Invoke(getMultiplicative2Delegate);
            Boolean multi = (Boolean)Invoke(getFunctionCBDelegate);
            int mix = (int)Invoke(getFunctionTBDelegate);
            int color = 0;
            double ia = yMin;
            double re;
            // The trackbar's 0..100 becomes the second layer's weight, 0.0..1.0.
            double mixc = mix / 100.0;
            _IplImage* pic;
            _IplImage* first;
            _IplImage* second;
            int i = 0;
            int percent = 0;

            if (previewMode == true)
            {
                // Linear interpolation shrinks the current full image into the preview as its
                // starting picture; rows then overwrite it as they are rendered.
                OpenCV.cvResize(mainImage, previewImage, 1);
                pic = previewImage;
                first = firstpImage;
                second = secondpImage;
            }
            else
            {
                pic = mainImage;
                first = firstImage;
                second = secondImage;
            }

            // stopRender is checked only between rows, so Stop takes effect after the current row
            // is complete.
            while (i < pic->height && stopRender == false)
            {
                int j = 0;
                re = xMin;
                while (j < pic->width)
                {
                    // The step is (xMax - xMin) / width, added before evaluating, so column j uses
                    // xMin + (j + 1) * step. For -100..100 over 640 columns, the step is 0.3125
                    // and column 0 is -99.6875.
                    re = (xMax - xMin) / pic->width + re;
                    // Cases follow the order of functionCombo's items.
                    switch (function1)
                    {
                        case 0:
                            color = (int)circle(re, ia);
                            break;
                        case 1:
                            color = (int)anticircle(re, ia);
                            break;
                        case 2:
                            color = (int)x3y3(re, ia);
                            break;
                        case 3:
                            color = (int)x4y4(re, ia);
                            break;
                        case 4:
                            color = (int)xyfun(re, ia);
                            break;
                        case 5:
                            color = (int)xyfun2(re, ia);
                            break;
                    }

                    // Shift, then scale, then keep the low eight bits, which wrap the value into
                    // 0..255. For example, 300 with additive 10 and multiplier 1 gives 310 & 255 =
                    // 54, and -1 gives 255.
                    color = (int)(Decimal.ToDouble(aditive1C) + color);
                    color = (int)(Decimal.ToDouble(mult1C) * color) & 0xFF;
                    // Fills the shared scratch scalar; cvSet2D then copies its value into the
                    // image.
                    setActualPixel(color, colorMap);
                    if (multi == false)
                    {
                        OpenCV.cvSet2D(pic, i, j, (*actualPixel));
                    }
                    else
                    {
                        // In multi-image mode, the first function's colour goes to its own layer,
                        // and the second function is evaluated at the same point with its own
                        // coefficients.
                        OpenCV.cvSet2D(first, i, j, (*actualPixel));
                        switch (function2)
                        {
                            case 0:
                                color = (int)circle(re, ia);
                                break;
                            case 1:
                                color = (int)anticircle(re, ia);
                                break;
                            case 2:
                                color = (int)x3y3(re, ia);
                                break;
                            case 3:
                                color = (int)x4y4(re, ia);
                                break;
                            case 4:
                                color = (int)xyfun(re, ia);
                                break;
                            case 5:
                                color = (int)xyfun2(re, ia);
                                break;
                        }

                        color = (int)(Decimal.ToDouble(aditive2C) + color);
                        color = (int)(Decimal.ToDouble(mult2C) * color) & 0xFF;
                        setActualPixel(color, colorMap);

                        OpenCV.cvSet2D(second, i, j, (*actualPixel));
                  }

                    j++;
                }

                // Blends the whole layers into pic after each row: pic = first * (1 - mixc) +
                // second * mixc. A mix of 25 weights them 0.75 and 0.25.
                if(multi == true)
                    OpenCV.cvAddWeighted(first, 1.0 - mixc, second, mixc, 0.0, pic);

                // percent is 100 times the rows finished before this one, so integer division
                // gives a 0..100 value; at 480 rows, row 240 (index 239) reports 23900 / 480 = 49.
                Invoke(setProgressDelegate, percent / pic->height);
                // Mono's Invalidate is not safe off the UI thread, so it runs there too.
                Invoke(new MethodInvoker(displayPanel.Invalidate));

                // Row i is drawn at yMin + i * (yMax - yMin) / height; from -100 to 100 over 480
                // rows, the step is about 0.4167.
                ia = (yMax - yMin) / (pic->height) + ia;
                i++;
                percent = percent + 100;
            }

            // Resets the bar, clears the stop flag before the buttons come back, and re-enables
            // them on the UI thread.
            Invoke(setProgressDelegate, 0);
            stopRender = false;
            Invoke(enableRenderButtonDelegate);
        }

        /// <summary>
        /// Level sets are circles around the origin, so the wrapped values form concentric rings.
        /// </summary>
        private double circle(double x, double y)
        {
            return (x * x + y * y);
        }

        /// <summary>
        /// Level sets are hyperbolas whose asymptotes are the diagonals.
        /// </summary>
        private double anticircle(double x, double y)
        {
            return (x * x - y * y);
        }

        /// <summary>
        /// A quadratic form whose cross term tilts and stretches the rings into ellipses.
        /// </summary>
        private double xyfun(double x, double y)
        {
            return (x * 1.5 * y + x * x + y * y);
        }

        /// <summary>
        /// Equals x * (x² + y²), so the sign follows x and the magnitude grows with distance.
        /// </summary>
        private double xyfun2(double x, double y)
        {
            return (x * x * x + y * y * x);
        }

        /// <summary>
        /// A sum of cubes, so values are negative toward the lower-left of the plane.
        /// </summary>
        private double x3y3(double x, double y)
        {
            return (x * x * x + y * y * y);
        }

        /// <summary>
        /// Fourth powers are never negative, giving rounded-square rings that grow faster than
        /// circle's.
        /// </summary>
        private double x4y4(double x, double y)
        {
            return (x * x * x * x + y * y * y * y);
        }

        /// <summary>
        /// Colour stops of the ten colormaps in colorPaleteCombo's order, as red, green, blue
        /// triples spread evenly over 0..255.
        /// </summary>
        private static readonly int[][] colorMaps = {
            new int[] { 0, 0, 0, 0, 0, 128, 0, 96, 255, 200, 230, 255 },
            new int[] { 40, 20, 0, 160, 100, 0, 255, 200, 40, 255, 250, 200 },
            new int[] { 0, 20, 0, 0, 120, 30, 80, 220, 60, 220, 255, 200 },
            new int[] { 20, 40, 80, 90, 170, 220, 190, 240, 255, 255, 255, 255 },
            new int[] { 30, 20, 10, 150, 110, 60, 220, 190, 140, 60, 90, 180 },
            new int[] { 60, 40, 20, 180, 140, 80, 240, 220, 170, 120, 70, 30 },
            new int[] { 70, 45, 20, 210, 170, 110, 70, 45, 20, 210, 170, 110, 250, 235, 200 },
            new int[] { 0, 0, 80, 200, 0, 120, 255, 200, 0, 0, 180, 80, 255, 255, 255 },
            new int[] { 0, 0, 0, 90, 30, 30, 200, 80, 60, 255, 255, 255 },
            new int[] { 60, 0, 20, 200, 50, 100, 255, 150, 190, 255, 230, 240 }};

        /// <summary>
        /// Writes the colour of color (0..255) in the given colormap into actualPixel, in OpenCV's
        /// blue, green, red order, with 255 in the fourth channel.
        /// </summary>
        private unsafe void setActualPixel(int color, int colorMap)
        {
            // The stops split 0..255 into equal segments. Map 0 has four stops and three segments,
            // so color 170 gives position 2.0, stop 2 and fraction 0, which is exactly the third
            // stop. Color 255 gives position 3.0, which is clamped to stop 2 with fraction 1.0,
            // the last stop.
            int[] stops = colorMaps[colorMap];
            int segments = stops.Length / 3 - 1;
            double position = color * segments / 255.0;
            // The clamp keeps stop + 1 inside the array when color is 255.
            int stop = Math.Min((int)position, segments - 1);
            double fraction = position - stop;

            for (int channel = 0; channel < 3; channel++)
            {
                int from = stops[stop * 3 + channel];
                int to = stops[stop * 3 + 3 + channel];
                // Channel 0 of a stop is red, and OpenCV stores red in index 2, so the channels
                // are written in reverse.
                actualPixel->val[2 - channel] = Math.Round(from + (to - from) * fraction);
            }
            // The fourth channel stays 255, as IplToBitmap requires.
            actualPixel->val[3] = 255;
        }

        private void xMinTB_ValueChanged(object sender, EventArgs e)
        {
            // Kept in a double so the worker thread reads the corner without touching the control.
            xMin = Decimal.ToDouble(xMinTB.Value);
        }

        private void xMaxTB_ValueChanged(object sender, EventArgs e)
        {
            xMax = Decimal.ToDouble(xMaxTB.Value);
        }

        private void yMinTB_ValueChanged(object sender, EventArgs e)
        {
            yMin = Decimal.ToDouble(yMinTB.Value);
        }

        private void yMaxTB_ValueChanged(object sender, EventArgs e)
        {
            yMax = Decimal.ToDouble(yMaxTB.Value);
        }

        /// <summary>
        /// Starts a full-size render. Disabling Render and Preview keeps a second render thread
        /// from starting until enableRenderButton runs.
        /// </summary>
        private void renderBTN_Click(object sender, EventArgs e)
        {
            this.previewMode = false;
            this.renderRunning = true;
            this.renderBTN.Enabled = false;
            this.previewBtn.Enabled = false;
            this.stopBtn.Enabled = true;

            // A new thread is started for every render; computePattern re-enables the buttons when
            // it ends.
            renderThread = new Thread(computePattern);
            renderThread.Start();
        }

        /// <summary>
        /// Same as Render, but with previewMode true, so the 160x120 images are filled and drawn.
        /// </summary>
        private void previewBtn_Click(object sender, EventArgs e)
        {
            this.previewMode = true;
            this.renderRunning = true;
            this.renderBTN.Enabled = false;
            this.previewBtn.Enabled = false;
            this.stopBtn.Enabled = true;

            renderThread = new Thread(computePattern);
            renderThread.Start();
        }

        private void setProgress(int count)
        {
            // The 0..100 values from computePattern fit the ProgressBar's default Maximum of 100.
            progressBar.Value = count;
            progressBar.Invalidate();

        }

        /// <summary>
        /// Like the other getters below, this is called from computePattern through Invoke, so the
        /// control is read on the UI thread.
        /// </summary>
        private int getFunction1()
        {
            return functionCombo.SelectedIndex;
        }

        private int getFunction2()
        {
            return function2Combo.SelectedIndex;
        }

        private Decimal getAditive1()
        {
            return aditiveCoef.Value;
        }

        private Decimal getAditive2()
        {
            return aditive2.Value;
        }

        private Decimal getMultiplicative1()
        {
            return multiplicativeCoef.Value;
        }

        private Decimal getMultiplicative2()
        {
            return multiplicative2.Value;
        }

        private bool getFunctionCB()
        {
            return functionCB.Checked;
        }

        private int getFunctionTB()
        {
            return functionTB.Value;
        }

        private int getColorMap()
        {
            return colorPaleteCombo.SelectedIndex;
        }

        /// <summary>
        /// Called through Invoke at the end of computePattern, including after a stop.
        /// </summary>
        private void enableRenderButton()
        {
            renderBTN.Enabled = true;
            previewBtn.Enabled = true;
            stopBtn.Enabled = false;
        }

        private void functionTB_Scroll(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// The second function, its coefficients and the mix trackbar are used only in multi-image
        /// mode, so they are enabled only while the box is checked.
        /// </summary>
        private void functionCB_CheckedChanged(object sender, EventArgs e)
        {
            if (functionCB.Checked == true)
            {
                functionTB.Enabled = true;
                function2Combo.Enabled = true;
                aditive2.Enabled = true;
                multiplicative2.Enabled = true;
            }
            else
            {
                functionTB.Enabled = false;
                function2Combo.Enabled = false;
                aditive2.Enabled = false;
                multiplicative2.Enabled = false;
            }
        }

        private void stopBtn_Click(object sender, EventArgs e)
        {
            // The worker notices the flag at the next row boundary.
            stopRender = true;
        }

        private void zoomTB_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only selecting a list item repaints at once; typed zoom text is used at the next
            // paint.
            displayPanel.Invalidate();
        }

        private void aboutMoireMakerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            aboutW.ShowDialog();
        }

        /// <summary>
        /// Disposes the designer components when any exist; the OpenCV images are freed in
        /// windowCloseClick instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            
            base.Dispose(disposing);
        }
    }
}
