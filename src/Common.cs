/*
 * Converts planar YUV 4:2:0 video frames into packed 24-bit pixels stored blue, green, red, and
 * handles Unix-epoch timestamps with microsecond precision. The frame converters come in two
 * groups: managed loops that read one byte array holding the Y plane followed by the U and V
 * planes, and imports from ColorConvert.dll that take either one packed buffer or three separate
 * plane pointers. Every managed converter writes rows tightly packed at width*3 bytes per row.
 * DateTimeMicrosecond keeps whole seconds and microseconds and rebuilds a cached UTC DateTime
 * whenever either part changes; comparisons work on the raw parts, while subtraction into a
 * TimeSpan works on the cached DateTime.
 */
using OpenTK.Graphics;
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;


namespace ExpertM4
{
    /// <summary>
    /// Static holder for the native imports, the time helpers and the two nested timestamp classes;
    /// it keeps no state between calls.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Поиск dll библиотек
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Reads back the directory set through SetDllDirectory into lpPathName, up to
        /// nBufferLength characters; the uint result is the length reported by kernel32, and
        /// SetLastError lets Marshal.GetLastWin32Error report a failure. A DllImport library is
        /// located on its first call, so a directory set beforehand decides where ColorConvert.dll
        /// is loaded from.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern uint GetDllDirectory(uint nBufferLength, StringBuilder lpPathName);

        /// <summary>
        /// Native counterpart of the managed YUV420_To_Rgb signature: one source array holding all
        /// three planes and one destination array. Byte arrays are blittable, so they are pinned
        /// for the call, and both must be sized for the full frame before the call.
        /// </summary>
        [DllImport("ColorConvert.dll", EntryPoint = "_YUV420_To_Rgb", CallingConvention = CallingConvention.Cdecl)]
        public static extern void YUV420_To_Rgb_DLL(byte[] pSrc, int dwWidth, int dwHeight, byte[] pDst);

        /// <summary>
        /// Takes the Y, Cb and Cr planes as separate raw pointers, so the caller must keep each
        /// buffer pinned or unmanaged until the call returns. SuppressUnmanagedCodeSecurity skips
        /// the per-call security stack walk.
        /// </summary>
        [DllImport("ColorConvert.dll", EntryPoint = "_YUV420_To_Rgb2", CallingConvention = CallingConvention.Cdecl)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void YUV420_To_Rgb_DLL_2(
           IntPtr pSrcY, IntPtr pSrcCb, IntPtr pSrcCr,
           int dwWidth, int dwHeight,
           IntPtr pDst);


        /// <summary>
        /// Same parameter list and pointer rules as YUV420_To_Rgb_DLL_2, bound to a different entry
        /// point.
        /// </summary>
        [DllImport("ColorConvert.dll", EntryPoint = "_YUV420_To_Rgb3", CallingConvention = CallingConvention.Cdecl)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void YUV420_To_Rgb_DLL_3(
          IntPtr pSrcY, IntPtr pSrcCb, IntPtr pSrcCr,
          int dwWidth, int dwHeight,
          IntPtr pDst);


        /// <summary>
        /// Same parameter list and pointer rules as YUV420_To_Rgb_DLL_2, bound to a different entry
        /// point.
        /// </summary>
        [DllImport("ColorConvert.dll", EntryPoint = "_YUV420_To_Rgb4", CallingConvention = CallingConvention.Cdecl)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void YUV420_To_Rgb_DLL_4(
          IntPtr pSrcY, IntPtr pSrcCb, IntPtr pSrcCr,
          int dwWidth, int dwHeight,
          IntPtr pDst);


        /// <summary>
        /// Перевести Unix time в DateTime
        /// </summary>
        /// <param name="unixTime">Unix time</param>
        /// <returns>DateTime</returns>
        public static DateTime FromUnixTime(long unixTime)
        {
            // The epoch is built with DateTimeKind.Utc, so the result is marked UTC; for example,
            // 86400 gives 1970-01-02 00:00:00 UTC, and a negative input gives a time before 1970.
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddSeconds(unixTime);
        }


        /// <summary>
        /// Inverse of FromUnixTime, accurate to the whole second.
        /// </summary>
        public static long DateTimeToUnixTime(DateTime dateTime)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // DateTime subtraction compares ticks and ignores Kind, so a local-time input is
            // counted as if it were UTC. The cast truncates toward zero: 00:00:01.9 after the
            // epoch gives 1, and 0.9 s before it gives 0.
            return (long)(dateTime - epoch).TotalSeconds;
        }

        /// <summary>
        /// Стандартная функция Преобразование YUV 420 в Rgb
        /// </summary>
        /// <param name="pSrc"></param>
        /// <param name="dwWidth"></param>
        /// <param name="dwHeight"></param>
        /// <param name="pDst"></param>
        public static void YUV420_To_Rgb(byte[] pSrc, int dwWidth, int dwHeight, byte[] pDst)
        {
            int nOffsetY = 0;
            // Plane layout is Y (width*height bytes), then U, then V, each chroma plane a quarter
            // the size. For a 4x2 frame, Y fills 0..7, U 8..9 and V 10..11, so pSrc needs
            // width*height*3/2 bytes and pDst width*height*3.
            int nOffsetU = dwWidth * dwHeight;
            int nOffsetV = dwWidth * dwHeight + dwWidth * dwHeight / 4;

            int nHeight = dwHeight;

            for (int yy = 0; yy < nHeight; ++yy)
            {
                int tmpYY = yy * dwWidth;
                // Each chroma row serves two luma rows, so rows 0 and 1 both read chroma row 0.
                int tmpY1 = (yy / 2) * (dwWidth / 2);
                int tmpDest_Addr = yy * dwWidth * 3; //для 24-бит RGB

                // Walks every pixel one at a time, so unlike the 2x2 versions an odd width or
                // height still fills the last column and row.
                for (int xx = 0; xx < dwWidth; ++xx)
                {
                    double y = pSrc[nOffsetY + tmpYY + xx];
                    double u = pSrc[nOffsetU + tmpY1 + xx / 2];
                    // xx / 2 makes two neighbouring pixels share one U and V sample.
                    double v = pSrc[nOffsetV + tmpY1 + xx / 2];


                    double b = 0, g = 0, r = 0;

                    // Uses full-range luma, where Y goes straight in with no offset. With y = u =
                    // v = 128 all three channels come out 128; with y = 200 and v = 200, r = 200 +
                    // 1.402*72 = 300.9, which the clamp below cuts to 255.
                    b = (y + 1.772 * (u - 128));
                    g = y - 0.34414 * (u - 128) - 0.71414 * (v - 128);
                    r = (y + 1.402 * (v - 128));

                    // Clamping to 0..255 must come before the byte cast, because casting an
                    // out-of-range double to byte does not saturate. In range, the cast truncates,
                    // so 127.9 is stored as 127.
                    pDst[tmpDest_Addr + xx * 3] = (byte)(b < 0 ? 0 : (b > 255 ? 255 : b));//b
                    pDst[tmpDest_Addr + xx * 3 + 1] = (byte)(g < 0 ? 0 : (g > 255 ? 255 : g));//g
                    pDst[tmpDest_Addr + xx * 3 + 2] = (byte)(r < 0 ? 0 : (r > 255 ? 255 : r));//r
                }
            }
        }

        /// <summary>
        /// С цветовой матрицей
        /// </summary>
        /// <param name="pSrc"></param>
        /// <param name="dwWidth"></param>
        /// <param name="dwHeight"></param>
        /// <param name="pDst"></param>
        public static void YUV420_To_Rgb_2(byte[] pSrc, int dwWidth, int dwHeight, byte[] pDst)
        {
            // Processes the frame in 2x2 blocks that share one chroma sample, so only width/2 by
            // height/2 blocks are visited; with width 5 only columns 0..3 are written, and the
            // last column and row of an odd-sized frame keep whatever pDst already held.
            int nHeight_d = dwHeight / 2;
            int nwidth_d = dwWidth / 2;
            int nOffsetU = dwWidth * dwHeight;
            // The V plane starts after a U plane of (width/2)*(height/2) bytes; this equals
            // width*height/4 only when both sizes are even.
            int nOffsetV = nOffsetU + nwidth_d * nHeight_d;

            for (int i = 0; i < nHeight_d; i++)
            {
                // iY and iY_1 are the starts of the two luma rows in the current block; iXRGB and
                // iXRGB_1 are the matching destination rows, three bytes per pixel.
                int iY = i * 2 * dwWidth;
                int iY_1 = (i * 2 + 1) * dwWidth;
                int iUV = i * nwidth_d;
                int iXRGB = i * 2 * dwWidth * 3;
                int iXRGB_1 = (i * 2 + 1) * dwWidth * 3;

                //этот цикл пишет цвета в пиксели
                for (int m = 0; m < nwidth_d; m++)
                {
                    int iX = m * 2;

                    // The four luma samples of the block: top-left, top-right, bottom-left and
                    // bottom-right.
                    float fY00 = pSrc[iY + iX];
                    float fY01 = pSrc[iY + iX + 1];
                    float fY10 = pSrc[iY_1 + iX];
                    float fY11 = pSrc[iY_1 + iX + 1];

                    int iRGB00 = iXRGB + iX * 3;
                    int iRGB01 = iXRGB + (iX + 1) * 3;
                    int iRGB10 = iXRGB_1 + iX * 3;
                    int iRGB11 = iXRGB_1 + (iX + 1) * 3;

                    float fU = pSrc[nOffsetU + iUV + m];
                    float fV = pSrc[nOffsetV + iUV + m];

                    // The chroma terms depend only on U and V, so they are computed once per block
                    // and reused for all four pixels.
                    float fUBlue = 2.018f * (fU - 128f);
                    float fUVGreen = 0.813f * (fV - 128f) + 0.391f * (fU - 128f);
                    float fVRed = 1.596f * (fV - 128f);
                    float fLuma, fBlue, fGreen, fRed;

                    //RGB00
                    fLuma = 1.164f * (fY00 - 16f);
                    // Luma is first shifted by 16 and scaled by 1.164: Y = 16 gives 0, and Y = 235
                    // gives 1.164*219 = 254.9, which the cast stores as 254. With U = V = 128 all
                    // chroma terms are 0, so the pixel is grey.
                    fBlue = fLuma + fUBlue;
                    fGreen = fLuma - fUVGreen;
                    fRed = fLuma + fVRed;
                    // Clamp before casting, since a float outside 0..255 does not saturate when
                    // cast to byte.
                    if (fBlue < 0f) { fBlue = 0f; } else if (fBlue > 255f) { fBlue = 255f; }
                    if (fGreen < 0f) { fGreen = 0f; } else if (fGreen > 255f) { fGreen = 255f; }
                    if (fRed < 0f) { fRed = 0f; } else if (fRed > 255f) { fRed = 255f; }
                    pDst[iRGB00] = (byte)fBlue;
                    pDst[iRGB00 + 1] = (byte)fGreen;
                    pDst[iRGB00 + 2] = (byte)fRed;

                    //RGB01
                    fLuma = 1.164f * (fY01 - 16f);
                    fBlue = fLuma + fUBlue;
                    fGreen = fLuma - fUVGreen;
                    fRed = fLuma + fVRed;
                    if (fBlue < 0f) { fBlue = 0f; } else if (fBlue > 255f) { fBlue = 255f; }
                    if (fGreen < 0f) { fGreen = 0f; } else if (fGreen > 255f) { fGreen = 255f; }
                    if (fRed < 0f) { fRed = 0f; } else if (fRed > 255f) { fRed = 255f; }
                    // Same arithmetic as the first pixel; only the luma sample and the destination
                    // offset change.
                    pDst[iRGB01] = (byte)fBlue;
                    pDst[iRGB01 + 1] = (byte)fGreen;
                    pDst[iRGB01 + 2] = (byte)fRed;

                    //RGB10
                    fLuma = 1.164f * (fY10 - 16f);
                    fBlue = fLuma + fUBlue;
                    fGreen = fLuma - fUVGreen;
                    fRed = fLuma + fVRed;
                    if (fBlue < 0f) { fBlue = 0f; } else if (fBlue > 255f) { fBlue = 255f; }
                    if (fGreen < 0f) { fGreen = 0f; } else if (fGreen > 255f) { fGreen = 255f; }
                    if (fRed < 0f) { fRed = 0f; } else if (fRed > 255f) { fRed = 255f; }
                    pDst[iRGB10] = (byte)fBlue;
                    pDst[iRGB10 + 1] = (byte)fGreen;
                    pDst[iRGB10 + 2] = (byte)fRed;

                    //RGB11
                    fLuma = 1.164f * (fY11 - 16f);
                    fBlue = fLuma + fUBlue;
                    fGreen = fLuma - fUVGreen;
                    fRed = fLuma + fVRed;
                    if (fBlue < 0f) { fBlue = 0f; } else if (fBlue > 255f) { fBlue = 255f; }
                    if (fGreen < 0f) { fGreen = 0f; } else if (fGreen > 255f) { fGreen = 255f; }
                    if (fRed < 0f) { fRed = 0f; } else if (fRed > 255f) { fRed = 255f; }
                    pDst[iRGB11] = (byte)fBlue;
                    pDst[iRGB11 + 1] = (byte)fGreen;
                    pDst[iRGB11 + 2] = (byte)fRed;
                }
            }
        }



        // С цветовой матрицей
        public static void YUV420_To_Rgb_3(byte[] pSrc, int dwWidth, int dwHeight, byte[] pDst)
        {
            // Same block walk, layout and odd-size behaviour as YUV420_To_Rgb_2, but in double
            // precision.
            int nHeight_d = dwHeight / 2;
            int nwidth_d = dwWidth / 2;
            int nOffsetU = dwWidth * dwHeight;
            int nOffsetV = nOffsetU + nwidth_d * nHeight_d;

            for (int i = 0; i < nHeight_d; i++)
            {
                int iY = i * 2 * dwWidth;
                int iY_1 = (i * 2 + 1) * dwWidth;
                int iUV = i * nwidth_d;
                int iXRGB = i * 2 * dwWidth * 3;
                int iXRGB_1 = (i * 2 + 1) * dwWidth * 3;

                //этот цикл пишет цвета в пиксели
                for (int m = 0; m < nwidth_d; m++)
                {
                    int iX = m * 2;

                    double fY00 = pSrc[iY + iX];
                    double fY01 = pSrc[iY + iX + 1];
                    double fY10 = pSrc[iY_1 + iX];
                    double fY11 = pSrc[iY_1 + iX + 1];

                    int iRGB00 = iXRGB + iX * 3;
                    int iRGB01 = iXRGB + (iX + 1) * 3;
                    int iRGB10 = iXRGB_1 + iX * 3;
                    int iRGB11 = iXRGB_1 + (iX + 1) * 3;

                    // The 128 bias is removed once when U and V are read, so the three chroma
                    // terms below need no further subtraction.
                    double fU = pSrc[nOffsetU + iUV + m] - 128.0;
                    double fV = pSrc[nOffsetV + iUV + m] - 128.0;

                    double fUBlue = 2.018 * fU;
                    double fUVGreen = 0.813 * fV + 0.391 * fU;
                    double fVRed = 1.596 * fV;
                    double fLuma, fBlue, fGreen, fRed;

                    //RGB00
                    fLuma = 1.164 * (fY00 - 16.0);
                    // Same per-pixel rule as YUV420_To_Rgb_2: shifted and scaled luma plus the
                    // shared chroma terms, clamped, then truncated into blue, green, red order.
                    fBlue = fLuma + fUBlue;
                    fGreen = fLuma - fUVGreen;
                    fRed = fLuma + fVRed;
                    if (fBlue < 0) { fBlue = 0; } else if (fBlue > 255) { fBlue = 255; }
                    if (fGreen < 0) { fGreen = 0; } else if (fGreen > 255) { fGreen = 255; }
                    if (fRed < 0) { fRed = 0; } else if (fRed > 255) { fRed = 255; }
                    pDst[iRGB00] = (byte)fBlue;
                    pDst[iRGB00 + 1] = (byte)fGreen;
                    pDst[iRGB00 + 2] = (byte)fRed;

                    //RGB01
                    fLuma = 1.164 * (fY01 - 16.0);
                    fBlue = fLuma + fUBlue;
                    fGreen = fLuma - fUVGreen;
                    fRed = fLuma + fVRed;
                    if (fBlue < 0) { fBlue = 0; } else if (fBlue > 255) { fBlue = 255; }
                    if (fGreen < 0) { fGreen = 0; } else if (fGreen > 255) { fGreen = 255; }
                    if (fRed < 0) { fRed = 0; } else if (fRed > 255) { fRed = 255; }
                    pDst[iRGB01] = (byte)fBlue;
                    pDst[iRGB01 + 1] = (byte)fGreen;
                    pDst[iRGB01 + 2] = (byte)fRed;

                    //RGB10
                    fLuma = 1.164 * (fY10 - 16.0);
                    fBlue = fLuma + fUBlue;
                    fGreen = fLuma - fUVGreen;
                    fRed = fLuma + fVRed;
                    if (fBlue < 0) { fBlue = 0; } else if (fBlue > 255) { fBlue = 255; }
                    if (fGreen < 0) { fGreen = 0; } else if (fGreen > 255) { fGreen = 255; }
                    if (fRed < 0) { fRed = 0; } else if (fRed > 255) { fRed = 255; }
                    pDst[iRGB10] = (byte)fBlue;
                    pDst[iRGB10 + 1] = (byte)fGreen;
                    pDst[iRGB10 + 2] = (byte)fRed;

                    //RGB11
                    fLuma = 1.164 * (fY11 - 16.0);
                    fBlue = fLuma + fUBlue;
                    fGreen = fLuma - fUVGreen;
                    fRed = fLuma + fVRed;
                    if (fBlue < 0) { fBlue = 0; } else if (fBlue > 255) { fBlue = 255; }
                    if (fGreen < 0) { fGreen = 0; } else if (fGreen > 255) { fGreen = 255; }
                    if (fRed < 0) { fRed = 0; } else if (fRed > 255) { fRed = 255; }
                    pDst[iRGB11] = (byte)fBlue;
                    pDst[iRGB11 + 1] = (byte)fGreen;
                    pDst[iRGB11 + 2] = (byte)fRed;
                }
            }
        }


        // С цветовой матрицей
        public static void YUV420_To_Rgb_4(byte[] pSrc, int dwWidth, int dwHeight, byte[] pDst)
        {
            // Same block walk and arithmetic as YUV420_To_Rgb_3; every working variable is
            // declared once outside the loops and reassigned on each pass.
            int nHeight_d = dwHeight / 2;
            int nwidth_d = dwWidth / 2;
            int nOffsetU = dwWidth * dwHeight;
            int nOffsetV = nOffsetU + nwidth_d * nHeight_d;

            //YY
            int iY;
            int iY_1;
            int iX;
            int iY00, iY01, iY10, iY11;
            //UVUV
            int iUV;
            //RGBRGB
            int iXRGB;
            int iXRGB_1;
            int iRGB00, iRGB01, iRGB10, iRGB11;

            double fY00, fY01, fY10, fY11;
            double fU, fV;
            double fUBlue, fUVGreen, fVRed;
            double fLuma, fBlue, fGreen, fRed;

            //выполняется нужное число раз
            for (int i = 0; i < nHeight_d; i++)
            {
                //для перехода к следующей строке
                iY = i * 2 * dwWidth;
                //для перехода к следующей строке на 2 строки (в блоке 2х2)
                iY_1 = (i * 2 + 1) * dwWidth;
                iUV = i * nwidth_d;
                iXRGB = i * 2 * dwWidth * 3;
                iXRGB_1 = (i * 2 + 1) * dwWidth * 3;

                //итерация по ширине
                for (int m = 0; m < nwidth_d; m++)
                {
                    //расчет координат байт
                    iX = m * 2;
                    // Luma indexes of the block: iY01 and iY11 sit one byte right of iY00 and
                    // iY10, and iY10 is a full row below iY00.
                    iY00 = iY + iX;
                    iY01 = iY00 + 1;
                    iY10 = iY_1 + iX;
                    iY11 = iY10 + 1;

                    fY00 = pSrc[iY00];
                    fY01 = pSrc[iY01];
                    fY10 = pSrc[iY10];
                    fY11 = pSrc[iY11];

                    // Destination offsets for the same four pixels, at three bytes per pixel.
                    iRGB00 = iXRGB + iX * 3;
                    iRGB01 = iXRGB + (iX + 1) * 3;
                    iRGB10 = iXRGB_1 + iX * 3;
                    iRGB11 = iXRGB_1 + (iX + 1) * 3;

                    // chroma row i serves luma rows 2i and 2i+1, and column m serves luma columns
                    // 2m and 2m+1.
                    fU = pSrc[nOffsetU + iUV + m] - 128.0;
                    fV = pSrc[nOffsetV + iUV + m] - 128.0;

                    //расчет
                    fUBlue = 2.018 * fU;
                    fUVGreen = 0.813 * fV + 0.391 * fU;
                    fVRed = 1.596 * fV;

                    //RGB00
                    fLuma = 1.164 * (fY00 - 16.0);
                    fBlue = fLuma + fUBlue;
                    fGreen = fLuma - fUVGreen;
                    fRed = fLuma + fVRed;
                    // Testing the upper bound first gives the same result as YUV420_To_Rgb_3,
                    // since a value cannot exceed 255 and be below 0 at once.
                    if (fBlue > 255) { fBlue = 255; } else if (fBlue < 0) { fBlue = 0; }
                    if (fGreen > 255) { fGreen = 255; } else if (fGreen < 0) { fGreen = 0; }
                    if (fRed > 255) { fRed = 255; } else if (fRed < 0) { fRed = 0; }
                    pDst[iRGB00] = (byte)fBlue;
                    pDst[iRGB00 + 1] = (byte)fGreen;
                    pDst[iRGB00 + 2] = (byte)fRed;

                    //RGB01
                    fLuma = 1.164 * (fY01 - 16.0);
                    fBlue = fLuma + fUBlue;
                    fGreen = fLuma - fUVGreen;
                    fRed = fLuma + fVRed;
                    if (fBlue > 255) { fBlue = 255; } else if (fBlue < 0) { fBlue = 0; }
                    if (fGreen > 255) { fGreen = 255; } else if (fGreen < 0) { fGreen = 0; }
                    if (fRed > 255) { fRed = 255; } else if (fRed < 0) { fRed = 0; }
                    pDst[iRGB01] = (byte)fBlue;
                    pDst[iRGB01 + 1] = (byte)fGreen;
                    pDst[iRGB01 + 2] = (byte)fRed;

                    //RGB10
                    fLuma = 1.164 * (fY10 - 16.0);
                    fBlue = fLuma + fUBlue;
                    fGreen = fLuma - fUVGreen;
                    fRed = fLuma + fVRed;
                    if (fBlue > 255) { fBlue = 255; } else if (fBlue < 0) { fBlue = 0; }
                    if (fGreen > 255) { fGreen = 255; } else if (fGreen < 0) { fGreen = 0; }
                    if (fRed > 255) { fRed = 255; } else if (fRed < 0) { fRed = 0; }
                    pDst[iRGB10] = (byte)fBlue;
                    pDst[iRGB10 + 1] = (byte)fGreen;
                    pDst[iRGB10 + 2] = (byte)fRed;

                    //RGB11
                    fLuma = 1.164 * (fY11 - 16.0);
                    fBlue = fLuma + fUBlue;
                    fGreen = fLuma - fUVGreen;
                    fRed = fLuma + fVRed;
                    if (fBlue > 255) { fBlue = 255; } else if (fBlue < 0) { fBlue = 0; }
                    if (fGreen > 255) { fGreen = 255; } else if (fGreen < 0) { fGreen = 0; }
                    if (fRed > 255) { fRed = 255; } else if (fRed < 0) { fRed = 0; }
                    pDst[iRGB11] = (byte)fBlue;
                    pDst[iRGB11 + 1] = (byte)fGreen;
                    pDst[iRGB11 + 2] = (byte)fRed;
                }
            }
        }
        

        /// <summary>
        /// Produces greyscale only: each Y byte is copied into blue, green and red, and the U and V
        /// planes are never read, so pSrc needs just width*height bytes. Like the other 2x2
        /// versions, it leaves the last column and row of an odd-sized frame unwritten.
        /// </summary>
        public static void YUV420_To_Rgb_Y(byte[] pSrc, int dwWidth, int dwHeight, byte[] pDst)
        {
            for (int yy = 0; yy < dwHeight / 2; ++yy)
            {
                // Destination starts of the two output rows that hold the current 2x2 block.
                int tmpDest_Addr = yy * 2 * dwWidth * 3; //для 24-бит RGB
                int tmpDest_Addr_1 = yy * 2 * dwWidth * 3 + dwWidth * 3;

                // Source starts of the two luma rows; row 2*yy+1 begins one full width after row
                // 2*yy.
                int tmpYY = yy * 2 * dwWidth;
                int tmpYY1 = yy * 2 * dwWidth + dwWidth;

                for (int xx = 0; xx < dwWidth / 2; ++xx)
                {
                    Byte y00 = pSrc[tmpYY + xx * 2];
                    pDst[tmpDest_Addr + xx * 2 * 3] = y00;//B
                    pDst[tmpDest_Addr + xx * 2 * 3 + 1] = y00;//G
                    pDst[tmpDest_Addr + xx * 2 * 3 + 2] = y00;//R

                    Byte y10 = pSrc[tmpYY1 + xx * 2];
                    pDst[tmpDest_Addr_1 + xx * 2 * 3] = y10;//B
                    pDst[tmpDest_Addr_1 + xx * 2 * 3 + 1] = y10;//G
                    pDst[tmpDest_Addr_1 + xx * 2 * 3 + 2] = y10;//R

                    Byte y01 = pSrc[tmpYY + xx * 2 + 1];
                    pDst[tmpDest_Addr + (xx * 2 + 1) * 3] = y01;//B
                    pDst[tmpDest_Addr + (xx * 2 + 1) * 3 + 1] = y01;//G
                    pDst[tmpDest_Addr + (xx * 2 + 1) * 3 + 2] = y01;//R

                    Byte y11 = pSrc[tmpYY1 + xx * 2 + 1];
                    pDst[tmpDest_Addr_1 + (xx * 2 + 1) * 3] = y11;//B
                    pDst[tmpDest_Addr_1 + (xx * 2 + 1) * 3 + 1] = y11;//G
                    pDst[tmpDest_Addr_1 + (xx * 2 + 1) * 3 + 2] = y11;//R
                }
            }


        }


        /// <summary>
        /// преобразование шкалы долготы и широты типа int в double
        /// </summary>
        public static double CoorIntConvertCoordDouble(int value)
        {
            // Divides by ten million; for example, 557558000 becomes 55.7558.
            return value / 1e+7;
        }

        /// <summary>
        /// Pairs a DateTimeMicrosecond with its own lock object. The class never locks synch
        /// itself, so any mutual exclusion depends on callers locking on it before they touch
        /// value.
        /// </summary>
        public class DateTimeMicrosecondSunc
        {
            /// <summary>
            /// A new object is created per instance, so two wrappers never share a lock.
            /// </summary>
            public object synch;

            /// <summary>
            /// The parameterless constructor starts this at 0 s and 0 µs, which is the Unix epoch.
            /// </summary>
            public DateTimeMicrosecond value;

            public DateTimeMicrosecondSunc()
            {
                synch = new object();
                value = new DateTimeMicrosecond();
            }

            public DateTimeMicrosecondSunc(DateTimeMicrosecond value)
            {
                this.synch = new object();
                this.value = value;
            }

        }

        /// <summary>
        /// Timestamp held as whole Unix seconds plus microseconds. Every path that changes sec or
        /// usec ends in UpdateValue, so the cached dateTime always matches the two fields.
        /// </summary>
        public class DateTimeMicrosecond
        {
            private uint sec;
            /// <summary>
            /// Setting either part recomputes dateTime at once; usec is not checked, so a value of
            /// one million or more is accepted.
            /// </summary>
            public uint Sec { get { return sec; } set { sec = value; UpdateValue(); } }
            private uint usec;
            public uint Usec { get { return usec; } set { usec = value; UpdateValue(); } }
            private DateTime dateTime;
            public DateTime GetDateTime() { return dateTime; }

            /// <summary>
            /// Builds the cached value as UTC seconds plus ticks. A tick is 100 ns, so microseconds
            /// are multiplied by 10; for example, usec 250000 adds 2500000 ticks, which is 0.25 s.
            /// </summary>
            private void UpdateValue()
            {
                long usecTicks = usec * 10;
                dateTime = FromUnixTime(sec).AddTicks(usecTicks);
                
            }

            /// <summary>
            /// Defaults to the epoch: 1970-01-01 00:00:00.000000 UTC.
            /// </summary>
            public DateTimeMicrosecond()
            {
                sec = 0;
                usec = 0;
                UpdateValue();
            }

            public DateTimeMicrosecond(uint sec, uint usec)
            {
                this.sec = sec;
                this.usec = usec;
                UpdateValue();
            }

            /// <summary>
            /// Copies the seconds and microseconds fields straight from the timestamp, with no
            /// range check.
            /// </summary>
            public DateTimeMicrosecond(Basket.T_TIMESTAMP time)
            {
                sec = time.sec;
                usec = time.usec;
                UpdateValue();
            }

            public DateTimeMicrosecond(DateTime time)
            {
                // Only whole seconds and milliseconds survive: 12:00:00.1234567 gives usec 123000,
                // and the sub-millisecond part is dropped. Kind is ignored, as in
                // DateTimeToUnixTime.
                sec = (uint)(DateTimeToUnixTime(time));
                usec = (uint)(time.Millisecond) * 1000;
                UpdateValue();
            }

            public override string ToString()
            {
                // Pads microseconds to six digits, so sec 0 with usec 5 prints as 1970.01.01
                // 00:00:00.000005. D6 only sets a minimum width, so a usec of one million or more
                // prints with extra digits.
                return string.Format("{0}.{1}",
                    dateTime.ToString("yyyy.MM.dd HH:mm:ss"),
                    usec.ToString("D6"));
            }

            /// <summary>
            /// Same date and time text as ToString, without the microsecond suffix.
            /// </summary>
            public string ToStringWOUsec()
            {
                return dateTime.ToString("yyyy.MM.dd HH:mm:ss");
            }


            /// <summary>
            /// Returns the difference as another sec/usec pair rather than a TimeSpan, so its
            /// GetDateTime is that duration counted from the epoch. The arithmetic is unsigned, so
            /// it expects this to be no earlier than b and both usec values to be below one
            /// million.
            /// </summary>
            public DateTimeMicrosecond Minus(DateTimeMicrosecond b)
            {
                // Seconds are subtracted first; a borrow from the microseconds below then takes
                // one more second away.
                uint resultSec = (uint)(this.sec - b.sec);
                uint resultUSec;
                if (this.usec < b.usec)
                {
                    resultSec--;
                    // The borrowed case yields 1000000 plus this.usec minus b.usec;
                    // for this = 5.200000 and b = 3.700000 the seconds become 1 and the
                    // microseconds 500000, i.e. 1.500000.
                    resultUSec = 1000000 + this.usec - b.usec;
                }
                else
                {
                    resultUSec = this.usec - b.usec;
                }
                return new DateTimeMicrosecond(resultSec, resultUSec);
            }


            /// <summary>
            /// Compares the stored seconds and microseconds, not dateTime, so (1 s, 1000000 µs) and
            /// (2 s, 0 µs) are unequal even though they name the same instant. Two nulls are equal;
            /// one null against a value is unequal.
            /// </summary>
            public static bool operator ==(DateTimeMicrosecond a, DateTimeMicrosecond b)
            {
                // If both are null, or both are same instance, return true.
                if (System.Object.ReferenceEquals(a, null) || System.Object.ReferenceEquals(b, null))
                {
                    return System.Object.ReferenceEquals(a, b);
                }
                return (a.sec == b.sec) && (a.usec == b.usec);
            }

            public static bool operator !=(DateTimeMicrosecond a, DateTimeMicrosecond b)
            {
                // Defined through == so that the two always give opposite answers, null cases
                // included.
                return !(a == b);
            }

            public static bool operator >(DateTimeMicrosecond a, DateTimeMicrosecond b)
            {
                // Seconds decide first and microseconds break ties; unlike ==, there is no null
                // check here, so both arguments must be non-null.
                if (a.sec > b.sec)
                {
                    return true;
                }
                else
                {
                    return (a.sec == b.sec) && (a.usec > b.usec);
                }
            }

            public static bool operator >=(DateTimeMicrosecond a, DateTimeMicrosecond b)
            {
                // Same ordering as >, with microseconds allowed to be equal when the seconds
                // match.
                if (a.sec > b.sec)
                {
                    return true;
                }
                else
                {
                    return (a.sec == b.sec) && (a.usec >= b.usec);
                }
            }

            public static bool operator <(DateTimeMicrosecond a, DateTimeMicrosecond b)
            {
                // Same seconds-then-microseconds ordering as >, reversed.
                if (a.sec < b.sec)
                {
                    return true;
                }
                else
                {
                    return (a.sec == b.sec) && (a.usec < b.usec);
                }
            }

            public static bool operator <=(DateTimeMicrosecond a, DateTimeMicrosecond b)
            {
                // Same ordering as <, with microseconds allowed to be equal when the seconds
                // match.
                if (a.sec < b.sec)
                {
                    return true;
                }
                else
                {
                    return (a.sec == b.sec) && (a.usec <= b.usec);
                }
            }

            /// <summary>
            /// Works on the cached DateTime values, so the result can be negative, unlike Minus,
            /// and is accurate to the 100 ns tick.
            /// </summary>
            public static TimeSpan operator -(DateTimeMicrosecond a, DateTimeMicrosecond b)
            {
                return a.dateTime - b.dateTime;
            }
        }

    }
}
