using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace TouchWatch2
{
    // The Windows CE Imaging API (imaging.dll), as Form1 calls it through COM. Methods stand in
    // vtable order, with placeholder slots before the called ones and nothing after the last
    // called one. They return void, so that a failed HRESULT throws: InitApp and loadIcon rely
    // on that to leave a null entry when an icon cannot be loaded.

    public enum PixelFormatID : int
    {
        PixelFormat32bppARGB = 0x0026200A
    }

    public enum InterpolationHint : int
    {
        InterpolationHintDefault,
        InterpolationHintNearestNeighbor,
        InterpolationHintBilinear,
        InterpolationHintAveraging,
        InterpolationHintBicubic
    }

    [ComImport, Guid("327ABDA7-072B-11D3-9D7B-0000F81EF32E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImagingFactory
    {
        void CreateImageFromStream();
        void CreateImageFromFile([MarshalAs(UnmanagedType.LPWStr)] string filename, out IImage image);
        void CreateImageFromBuffer();
        void CreateNewBitmap();
        void CreateBitmapFromImage(IImage image, uint width, uint height, PixelFormatID pixelFormat, InterpolationHint hints, out IBitmapImage bitmap);
    }

    [ComImport, Guid("327ABDA9-072B-11D3-9D7B-0000F81EF32E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImage
    {
        void GetPhysicalDimension();
        void GetImageInfo();
        void SetImageFlags();
        /// <summary>
        /// dstRect is a Win32 RECT: X, Y, Width and Height hold left, top, right and bottom.
        /// </summary>
        void Draw(IntPtr hdc, ref Rectangle dstRect, IntPtr srcRect);
    }

    [ComImport, Guid("327ABDAA-072B-11D3-9D7B-0000F81EF32E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBitmapImage
    {
    }
}
