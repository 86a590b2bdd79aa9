using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using static ExpertM4.Common;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace ExpertM4
{
	/// <summary>
	/// Camera - Класс, хранящий настройки и состояния одной камеры. Декодирует видеопоток.
	/// </summary>
	public class Camera
	{

        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        // Таймер декодирования
        Stopwatch swDecode = new Stopwatch();

        // Конструктор
        public Camera(int camNum, IntPtr pAVCodec)
		{
			this.camNum = camNum;

			frame = null;
			frame2 = null;
			frameYUV = null;

			debugLostFrameCount = 0;
			debugLostFrameCount2 = 0;

			frameStream = null;

            synchObj = new object();

			debugTimeComputeFrame = 0;
			debugComputeFrameRate = 0;

			isKeyFramesI = null;

			decoderFormat = DecoderFormat.None;


			this.pAVCodec = pAVCodec;
			if (pAVCodec != IntPtr.Zero)
			{
				pAVCodecContext = SharpFFmpeg.FFmpeg.avcodec_alloc_context3(pAVCodec);
				int r1 = SharpFFmpeg.FFmpeg.avcodec_open2(pAVCodecContext, pAVCodec, IntPtr.Zero);
				if (r1 < 0)
				{
					logger.Error("Could not open codec, result code[{0}], cam[{1}], pAVCodecContext[{2}]", r1, camNum, pAVCodecContext.ToString());
					if (pAVCodecContext != IntPtr.Zero)
					{
                        SharpFFmpeg.FFmpeg.avcodec_close(pAVCodecContext);
                        SharpFFmpeg.FFmpeg.avcodec_free_context(ref pAVCodecContext);
						pAVCodecContext = IntPtr.Zero;
					}
				}
			}
			else
			{
				pAVCodecContext = IntPtr.Zero;
			}

			swsContext = IntPtr.Zero;
			swsContextWidth = 0;
			swsContextHeight = 0;
		}


		// Освободить выделенные ресурсы
		public void Release()
		{
			if (pAVCodecContext != IntPtr.Zero)
			{
                SharpFFmpeg.FFmpeg.avcodec_close(pAVCodecContext);
                SharpFFmpeg.FFmpeg.avcodec_free_context(ref pAVCodecContext);
				pAVCodecContext = IntPtr.Zero;
			}

			if (swsContext != IntPtr.Zero)
			{
                SharpFFmpeg.FFmpeg.sws_freeContext(swsContext);
				swsContext = IntPtr.Zero;
			}
		}


		// Принять кадр
		public void Decode(byte[] data, long sizeData, DateTimeMicrosecond timeStamp, ref double elapsedMsec, Basket.frametype_enum frametype, bool imageDecodeYUV2RGBfromSWSCale, bool idling = false)
		{
			swDecode.Restart();

			if (decoderFormat == DecoderFormat.H264)
			{
                //
				// Стандартное декодирование H.264 через библиотеку FFmpeg
                //

                if (pAVCodecContext == IntPtr.Zero)
					return;

                IntPtr pAvFrame = SharpFFmpeg.FFmpeg.avcodec_alloc_frame();

				Int32 got_picture = 0;

				// The decoder gets 64 zeroed bytes past the packet data (AV_INPUT_BUFFER_PADDING_SIZE
				// of FFmpeg 5), as it may read past the end.
				IntPtr pData = Marshal.AllocHGlobal((Int32)sizeData + 64);
				int bufsize = (int)sizeData;
				Marshal.Copy(data, 0, pData, bufsize);
				Marshal.Copy(new byte[64], 0, pData + bufsize, 64);

                IntPtr paAvPacket = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SharpFFmpeg.FFmpeg.AVPacket2)));
				try
				{
                SharpFFmpeg.FFmpeg.av_init_packet(paAvPacket);
                // av_init_packet fills the defaults in native memory. The struct is read back,
                // given data, size and flags, then written back, so those defaults survive.
                SharpFFmpeg.FFmpeg.AVPacket2 avPacket = (SharpFFmpeg.FFmpeg.AVPacket2)Marshal.PtrToStructure(paAvPacket, typeof(SharpFFmpeg.FFmpeg.AVPacket2));
                avPacket.data = pData;
                avPacket.size = bufsize;
                // A flag of 1 marks the packet as a key frame. Every other frame type is sent as
                // 0.
                avPacket.flags = frametype == Basket.frametype_enum.FT_IFRAME ? 1 : 0;
                Marshal.StructureToPtr(avPacket, paAvPacket, false);


				int result = SharpFFmpeg.FFmpeg.avcodec_decode_video2(pAVCodecContext, pAvFrame, ref got_picture, paAvPacket);

				if (result < 0)
				{
					logger.Error("Could not decode frame, result code[{0}], cam[{1}], timestamp[{2}]", result, camNum, timeStamp.ToString());
					return;
				}

					if (!idling)
					{
                        SharpFFmpeg.FFmpeg.AVFrame2 targetAvFrame = (SharpFFmpeg.FFmpeg.AVFrame2)Marshal.PtrToStructure(pAvFrame, typeof(SharpFFmpeg.FFmpeg.AVFrame2));

						// A zero size means the decoder has no picture to show yet. A frame that
						// needs later packets is dropped this way.
						if (targetAvFrame.width == 0 || targetAvFrame.height == 0)
						{
							logger.Warn("width || height  = 0");
							return;
						}

						// наши габариты кадра
						int frameWidth = targetAvFrame.width;
						int frameHeight = targetAvFrame.height;


						Bitmap b;
						// The back buffer is reused as long as its size still matches. A new
						// bitmap is made only when the stream's resolution changes.
						b = frame2;

						// проверка требуемых габаритов если целевое изображение не создано, или оно новое, или отличается для потока, то (пере)создадим
						if (b == null || b.Width != frameWidth || b.Height != frameHeight)
						{
							b = new Bitmap(frameWidth, frameHeight, PixelFormat.Format24bppRgb);
						}

						// Получим указатель на память этого изображения
						BitmapData bmpData = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
						IntPtr ptrFrame = bmpData.Scan0;

						// если imageDecodeYUV2RGBfromSWSCale = false, то конвертируем YUV420 в RGB собственным кодом
						if (!imageDecodeYUV2RGBfromSWSCale)
						{
                            // The buffer holds all three planes of YUV420 packed back to back. For
                            // 640x480: Y is 307200 bytes, U and V are 76800 each, 460800 in all.
                            int frameSize = b.Width * b.Height;
                            int chromaSize = frameSize / 4;
                            int yuvSize = frameSize + chromaSize + chromaSize;
                            byte[] yuvData = new byte[yuvSize];

                            // The decoder may pad its rows past the width, so each plane is copied
                            // row by row, stepping by the plane's line size.
                            for (int y = 0; y < frameHeight; y++)
                                Marshal.Copy(targetAvFrame.data[0] + y * targetAvFrame.linesize[0], yuvData, y * frameWidth, frameWidth);
                            for (int y = 0; y < frameHeight / 2; y++)
                            {
                                Marshal.Copy(targetAvFrame.data[1] + y * targetAvFrame.linesize[1], yuvData, frameSize + y * (frameWidth / 2), frameWidth / 2);
                                Marshal.Copy(targetAvFrame.data[2] + y * targetAvFrame.linesize[2], yuvData, frameSize + chromaSize + y * (frameWidth / 2), frameWidth / 2);
                            }

							// Three bytes per pixel. The result is copied straight to Scan0, which
							// assumes the bitmap stride is exactly width * 3.
							byte[] rgbData = new byte[b.Width * b.Height * 3];
							Common.YUV420_To_Rgb_3(yuvData, frameWidth, frameHeight, rgbData);

							Marshal.Copy(rgbData, 0, ptrFrame, b.Width * b.Height * 3);
						}
						else
						{
							// Конвертация в BGR24 через libswscale

                            double unused = 0;

							// The conversion context depends on the frame size, so it is rebuilt
							// whenever the stream resolution changes; the old one is freed first
							// (sws_freeContext takes a null context too).
							if (swsContext == IntPtr.Zero || swsContextWidth != frameWidth || swsContextHeight != frameHeight)
							{
                                SharpFFmpeg.FFmpeg.sws_freeContext(swsContext);
                                swsContext = SharpFFmpeg.FFmpeg.sws_getContext(frameWidth, frameHeight, SharpFFmpeg.FFmpeg.AVPixelFormat_Custom.AV_PIX_FMT_YUV420P, frameWidth, frameHeight, SharpFFmpeg.FFmpeg.AVPixelFormat_Custom.AV_PIX_FMT_BGR24, 1, IntPtr.Zero, IntPtr.Zero, ref unused);
								swsContextWidth = frameWidth;
								swsContextHeight = frameHeight;
							}

							IntPtr[] planes = { targetAvFrame.data[0], targetAvFrame.data[1], targetAvFrame.data[2], IntPtr.Zero };
							// The input line sizes are the decoder's own, which may be padded past
							// the width.
							int[] lines = { targetAvFrame.linesize[0], targetAvFrame.linesize[1], targetAvFrame.linesize[2], 0 };
							IntPtr[] outScan0 = { ptrFrame, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero };
							int[] outStride = { frameWidth * 3, 0, 0, 0 };

							int r2 = SharpFFmpeg.FFmpeg.sws_scale(swsContext, planes, lines, 0, frameHeight, outScan0, outStride);
							// sws_scale returns the number of output rows written. Anything other
							// than the full height counts as a failure, and the context is rebuilt
							// on the next frame.
							if (r2 != frameHeight)
							{
								logger.Debug("sws_scale error r2 = {0}", r2);

								b.UnlockBits(bmpData);
                                SharpFFmpeg.FFmpeg.sws_freeContext(swsContext);
								swsContext = IntPtr.Zero;
								return;
							}
						}

						// Освободим память изображения
						b.UnlockBits(bmpData);

						frameYUV = null;

						// The new picture goes into the back buffer only. It becomes visible only
						// after Swap.
						frame2 = b;
					}
				}
				finally
				{
				Marshal.FreeHGlobal(pData);
                Marshal.FreeHGlobal(paAvPacket);

                SharpFFmpeg.FFmpeg.avcodec_free_frame(ref pAvFrame);
				}
			}
			else
			{
				// Стандартное декодирование MJPEG через библиотеку .NET

				if (frameStream != null)
				{
					// GDI+ needs the source stream to stay open for the whole life of a Bitmap
					// made from it. So the back buffer's stream is closed only now, when the next
					// frame replaces its bitmap; Swap keeps each stream with its bitmap.
					frameStream.Close();
				}

				frameStream = new MemoryStream(data, 0, (int)sizeData);

				try
				{
					frame2 = new Bitmap(frameStream);

					if (decoderFormat == DecoderFormat.None)
					{
						// The resolution of a fresh 24-bit bitmap, as its Graphics reports it
						// (under Mono the bitmap itself reports 0), is taken once, on the first
						// frame. MJPEG frames then carry the same DPI as the bitmaps built for
						// H.264, whatever their JPEG header says.
						using (Bitmap bmp = new Bitmap(16, 16, PixelFormat.Format24bppRgb))
						using (Graphics g = Graphics.FromImage(bmp))
						{
							dpi_x = g.DpiX;
							dpi_y = g.DpiY;
						}
					}

					frame2.SetResolution(dpi_x, dpi_y);

					if (decoderFormat == DecoderFormat.None)
						decoderFormat = DecoderFormat.MJPEG;
				}
				catch (ArgumentException ex)
				{

					// Only while the format is still unknown does a failure switch the camera to
					// H.264 and decode the same data again. The recursion runs once, because the
					// format is no longer None.
					if (decoderFormat == DecoderFormat.None)
					{
						// Формат не распознан как MJPEG, пробуем H.264
						frame2 = null;
						decoderFormat = DecoderFormat.H264;
						// The retry always passes idling as false, so this first frame is
						// converted even when the caller asked to idle.
						Decode(data, sizeData, timeStamp, ref elapsedMsec, frametype, imageDecodeYUV2RGBfromSWSCale, false);
						return;
					}
					else
					{
						frame2 = null;

						logger.Warn("Decode: Сбой во время декодирования изображения. Номер камеры [{0}], время кадра [{1}], размер потока [{2}], текущая позиция потока [{3}]. Текст ошибки: [{4}]",
							camNum, timeStamp.ToString(), sizeData, frameStream.Position, ex.Message);
					}
				}
			}

			// посчитаем время декодирования
			swDecode.Stop();


			// While idling, the decoder state still advances, but the frame's time and the decode
			// time are not reported.
			if (!idling)
			{
				// запомним время кадра и время декодирования
				this.timeStamp = timeStamp;
				elapsedMsec = swDecode.ElapsedMilliseconds;
			}
		}


		// Скопировать изображение из декодера в свой кадр. При resized пересоздать выходной кадр, если размеры изменились
		public bool CopyFrameNoResize(ref Bitmap frameOut, ref byte[] frameYUV, ref DateTimeMicrosecond timeStamp, ref MapGeo.OneCoord coord, ref int width, ref int height, bool resized)
		{
			lock (synchObj)
			{
				// An equal timestamp means no new frame has been decoded since the caller's last
				// copy.
				if (this.timeStamp == timeStamp)
				{
					return false;
				}


				if (frame == null)
				{
					return false;
				}

				else
				{
					width = frame.Width;
					height = frame.Height;


					if (frameOut == null)
					{
						// The output bitmap is created on first use. After that it is replaced
						// only when resized is true, so without resized a stale size is kept.
						frameOut = new Bitmap(frame.Width, frame.Height, PixelFormat.Format24bppRgb);
					}

					if (resized)
					{
						if (frameOut.Width != frame.Width || frameOut.Height != frame.Height)
						{
							frameOut = new Bitmap(frame.Width, frame.Height, PixelFormat.Format24bppRgb);
						}
					}

					// The frame is drawn unscaled under the lock, so Swap cannot exchange the
					// buffers in the middle of the copy.
					using (Graphics g = Graphics.FromImage(frameOut))
						g.DrawImageUnscaled(frame, 0, 0);

					frameYUV = this.frameYUV;
					timeStamp = this.timeStamp;
					coord = this.coord;

					return true;
				}


			}
		}


		// Своп буфферов изображения для проигрывания
		public void Swap()
		{
			lock (synchObj)
			{
				// The decoded back buffer becomes the display frame. The old display bitmap is
				// handed back to the decoder for reuse, each with the MJPEG stream it was made from.
				Bitmap swap = frame;
				frame = frame2;
				frame2 = swap;
				MemoryStream swapStream = frameStreamShown;
				frameStreamShown = frameStream;
				frameStream = swapStream;
			}
		}


		//Сброс счетчика потеренных кадров
		public int ResetLostFrameCount()
		{
			// This moves the accumulated count out and subtracts it from the running counter. For
			// example, 5 lost frames returns 5 and leaves 0, unless more are added in between.
			debugLostFrameCount = debugLostFrameCount2;
			debugLostFrameCount2 -= debugLostFrameCount;

			return debugLostFrameCount;
		}


		//Сброс состояния камеры
		public void ResetState()
		{
			// The next frame runs format detection again, starting with MJPEG.
			decoderFormat = DecoderFormat.None;
		}


		// Номер камеры
		public int camNum;

		// Объект синхронизации доступа к буферам кадров
		object synchObj;

		// Буфер кадра для отображения
		Bitmap frame;
		// Буфер кадра
		Bitmap frame2;
		// Буфер кадра YUV
		public volatile byte[] frameYUV;

		// Количество потеренных кадров
		int debugLostFrameCount;
		public int debugLostFrameCount2;

		// Буфер декодирования
		MemoryStream frameStream;
		// Буфер декодирования кадра для отображения
		MemoryStream frameStreamShown;

		// Таймштамп кадра
		DateTimeMicrosecond timeStamp;

		// Координата камеры
		public MapGeo.OneCoord coord;

		// Время вычисления кадра (отладка)
		public volatile int debugTimeComputeFrame;

		// Число миллисекунд, рассинхронизации кадров
		public volatile int debugTimeDesynch;

		// Скорость декодирования кадров (FPS)
		public volatile int debugComputeFrameRate;

		// Признак, что поток является потоком I кадров
		public bool? isKeyFramesI;

		// Звук, назначеный данному видеопотоку
		public Sound assignSound;

		// Признак формата декодируемых изображений
		enum DecoderFormat { None, MJPEG, H264 };
		/// <summary>
		/// The format stays None until the first frame decodes. After that it is fixed until
		/// ResetState is called.
		/// </summary>
		DecoderFormat decoderFormat;

		// Указатели на дескрипторы библиотеки декодирования
		IntPtr pAVCodec;
		/// <summary>
		/// This is zero when no codec was given or opening failed. H.264 frames are then skipped.
		/// </summary>
		IntPtr pAVCodecContext;
		IntPtr swsContext;

		// Параметры для дескриптора конвертации
		int swsContextWidth;
		int swsContextHeight;

		// DPI изображения (пока для формата MJPEG)
		float dpi_x;
		float dpi_y;

	}
}
