// Stand-in for the OpenCV C API wrapper that mainWindow.cs uses (OpenCV, _IplImage, CvScalar,
// CvSize): a small P/Invoke layer onto Debian's OpenCV 4.6 (libopencv_core.so.406 and
// libopencv_imgproc.so.406), with OpenCV's own C function names and argument orders.
using System.Runtime.InteropServices;

/// <summary>
/// The native IplImage header, field for field (144 bytes on 64-bit, as cvCreateImage fills
/// nSize).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct _IplImage
{
    public int nSize;
    public int ID;
    public int nChannels;
    public int alphaChannel;
    public int depth;
    public fixed byte colorModel[4];
    public fixed byte channelSeq[4];
    public int dataOrder;
    public int origin;
    public int align;
    public int width;
    public int height;
    public System.IntPtr roi;
    public System.IntPtr maskROI;
    public System.IntPtr imageId;
    public System.IntPtr tileInfo;
    public int imageSize;
    public byte* imageData;
    public int widthStep;
    public fixed int BorderMode[4];
    public fixed int BorderConst[4];
    public byte* imageDataOrigin;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct CvScalar
{
    public fixed double val[4];
}

[StructLayout(LayoutKind.Sequential)]
public struct CvSize
{
    public int width;
    public int height;

    public CvSize(int width, int height)
    {
        this.width = width;
        this.height = height;
    }
}

public static unsafe class OpenCV
{
    private const string core = "libopencv_core.so.406";
    private const string imgproc = "libopencv_imgproc.so.406";

    [DllImport(core)]
    public static extern _IplImage* cvCreateImage(CvSize size, int depth, int channels);

    [DllImport(core)]
    public static extern void cvReleaseImage(_IplImage** image);

    [DllImport(core)]
    public static extern void cvSet(_IplImage* arr, CvScalar value, _IplImage* mask);

    [DllImport(core)]
    public static extern void cvSet2D(_IplImage* arr, int idx0, int idx1, CvScalar value);

    [DllImport(core)]
    public static extern void cvAddWeighted(_IplImage* src1, double alpha, _IplImage* src2, double beta,
        double gamma, _IplImage* dst);

    [DllImport(imgproc)]
    public static extern void cvResize(_IplImage* src, _IplImage* dst, int interpolation);
}
