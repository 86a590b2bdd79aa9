// Stand-in for the SharpFFmpeg binding, which no package registry serves. It declares only the
// members that the player calls and hands the work to Debian's FFmpeg 5.1 libraries
// (libavcodec.so.59, libavutil.so.57, libswscale.so.6). The old calls that FFmpeg 5.1 no longer
// has are mapped onto their successors.
using System;
using System.Runtime.InteropServices;

namespace SharpFFmpeg
{
    public static class FFmpeg
    {
        private const string AVCODEC = "libavcodec.so.59";
        private const string AVUTIL = "libavutil.so.57";
        private const string SWSCALE = "libswscale.so.6";

        // AVERROR(EAGAIN) on Linux
        private const int AVERROR_EAGAIN = -11;

        public enum AVCodecID
        {
            AV_CODEC_ID_H264 = 27,
        }

        public enum AVPixelFormat_Custom
        {
            AV_PIX_FMT_YUV420P = 0,
            AV_PIX_FMT_BGR24 = 3,
        }

        /// <summary>
        /// AVPacket of libavcodec 59, whole, because av_init_packet writes all of it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct AVPacket2
        {
            public IntPtr buf;
            public long pts;
            public long dts;
            public IntPtr data;
            public int size;
            public int stream_index;
            public int flags;
            public IntPtr side_data;
            public int side_data_elems;
            public long duration;
            public long pos;
            public IntPtr opaque;
            public IntPtr opaque_ref;
            public int time_base_num;
            public int time_base_den;
        }

        /// <summary>
        /// The leading fields of AVFrame of libavutil 57.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct AVFrame2
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public IntPtr[] data;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public int[] linesize;
            public IntPtr extended_data;
            public int width;
            public int height;
        }

        /// <summary>
        /// Codecs register themselves in FFmpeg 5.
        /// </summary>
        public static void avcodec_register_all()
        {
        }

        [DllImport(AVCODEC)]
        public static extern IntPtr avcodec_find_decoder(AVCodecID id);

        [DllImport(AVCODEC)]
        public static extern IntPtr avcodec_alloc_context3(IntPtr codec);

        [DllImport(AVCODEC)]
        public static extern int avcodec_open2(IntPtr avctx, IntPtr codec, IntPtr options);

        [DllImport(AVCODEC)]
        public static extern int avcodec_close(IntPtr avctx);

        [DllImport(AVCODEC)]
        public static extern void avcodec_free_context(ref IntPtr avctx);

        [DllImport(AVCODEC)]
        public static extern void av_init_packet(IntPtr pkt);

        [DllImport(AVCODEC)]
        private static extern int avcodec_send_packet(IntPtr avctx, IntPtr avpkt);

        [DllImport(AVCODEC)]
        private static extern int avcodec_receive_frame(IntPtr avctx, IntPtr frame);

        [DllImport(AVUTIL)]
        private static extern IntPtr av_frame_alloc();

        [DllImport(AVUTIL)]
        private static extern void av_frame_free(ref IntPtr frame);

        public static IntPtr avcodec_alloc_frame()
        {
            return av_frame_alloc();
        }

        public static void avcodec_free_frame(ref IntPtr frame)
        {
            av_frame_free(ref frame);
        }

        /// <summary>
        /// Sends the packet and takes a picture if one is ready: got_picture is 1 then. Returns
        /// the bytes used, or a negative error code.
        /// </summary>
        public static int avcodec_decode_video2(IntPtr avctx, IntPtr picture, ref int got_picture, IntPtr avpkt)
        {
            got_picture = 0;
            int ret = avcodec_send_packet(avctx, avpkt);
            if (ret < 0 && ret != AVERROR_EAGAIN)
                return ret;

            int r = avcodec_receive_frame(avctx, picture);
            if (r == 0)
                got_picture = 1;
            else if (r != AVERROR_EAGAIN)
                return r;

            return ((AVPacket2)Marshal.PtrToStructure(avpkt, typeof(AVPacket2))).size;
        }

        [DllImport(SWSCALE)]
        public static extern IntPtr sws_getContext(int srcW, int srcH, AVPixelFormat_Custom srcFormat,
            int dstW, int dstH, AVPixelFormat_Custom dstFormat, int flags,
            IntPtr srcFilter, IntPtr dstFilter, ref double param);

        [DllImport(SWSCALE)]
        public static extern int sws_scale(IntPtr c, IntPtr[] srcSlice, int[] srcStride, int srcSliceY, int srcSliceH,
            IntPtr[] dst, int[] dstStride);

        [DllImport(SWSCALE)]
        public static extern void sws_freeContext(IntPtr swsContext);
    }
}
