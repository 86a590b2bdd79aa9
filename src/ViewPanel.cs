/*
 * Shows up to four camera streams from a StreamManager in a 2x2 grid inside an owner control, or
 * one camera filling the whole control. A Windows Forms timer ticks every 40 ms and, for each
 * Camera of each VideoThread, copies the frame and statistics into the matching ViewCam. When a
 * new frame arrived, the tick repaints that camera's panel and redoes the layout if the frame size
 * or scale changed. Each panel's Paint handler converts the pending YUV420 buffer to RGB only at
 * draw time, stretches the bitmap to the panel and overlays time, position and optional debug
 * text. Double-clicking toggles single-camera mode and asks StreamManager to stop or resume
 * decoding of the hidden cameras; Load starts the timer and Release stops it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NLog;
using System.Threading;
using static ExpertM4.Basket;
namespace ExpertM4
{
	/// <summary>
	/// Панель видео просмотра.
	/// </summary>
	public class ViewPanel
	{
        /// <summary>
        /// Вид i-ой камеры.
        /// </summary>
        private class ViewCam
        {
            /// <summary>
            /// Конструктор.
            /// </summary>
            public ViewCam(int camNum)
            {
                // camNum is both the index of this object in ViewPanel.viewCams and, plus one, the
                // label in the overlay, so it is expected to be 0 to 3.
                this.camNum = camNum;
                ppVideo = new PaintPanel();
                // The panel's Tag points back to its ViewCam, so handlers that receive only the
                // panel as sender, such as ppVideo_DoubleClick, can recover the camera.
                ppVideo.Tag = this;
                ppVideo.Paint += new PaintEventHandler(pVideo_Paint);

                frame = null;
                frameYUV = null;
                timeStamp = new Common.DateTimeMicrosecond();
                debugTimeComputeFrame = 0;
                debugLostFrameCount = 0;
                debugLostFrameCountAll = 0;
                swDrawTime = new System.Diagnostics.Stopwatch();
                debugComputeFrameRate = 0;
                // Scale 1 is only a starting value: the refresh timer replaces it once a frame
                // exists, and the layout ignores scale while frame is null.
                scale = 1;
                highSpeedImageScaleQuality = false;
                showDebugInfo = false;
                soundActiveBufCount = 0;
                soundEmptyBufCount = 0;
                timeUnsyncBetwenSmpleAndReal = 0;
                timeUnsyncBetwenSmpleAndReal_All = 0;
                timeBetwenFirstBlok = 0;
                timeAddSamples = 0;
                // null makes the debug overlay print dashes on the key-frame line until the timer
                // copies camera.isKeyFramesI.
                isKeyFramesI = null;
                coord = new MapGeo.OneCoord();
                // NotUse keeps the position line in its dashed form until the timer copies in a 2D
                // or 3D fix.
                coord.mode = gnss_state_modeEnum.NotUse;
            }

            /// <summary>
            /// Прорисовка.
            /// </summary>
            void pVideo_Paint(object sender, PaintEventArgs e)
            {
                // The sender is this camera's own panel, and its size is both the stretch target
                // for the frame and the fill area when there is no frame.
                PaintPanel pp = (PaintPanel)sender;

                // With no frame yet, the panel is only filled with a flat colour and no overlay
                // text is drawn.
                if (frame == null)
                {
                    using (SolidBrush brush = new SolidBrush(Color.DarkOliveGreen))
                        e.Graphics.FillRectangle(brush, 0, 0, pp.Width, pp.Height);
                    return;
                }

                // Копирование YUV420 -> Rgb. Делается в конце, перед рисованием, для предотвращения потерь кадров.
                if (highSpeedImageScaleQuality)
                {
                    e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                    e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
                }
                else
                {
                    e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                }

                // The stopwatch spans the YUV conversion and the DrawImage call and is read below
                // in the debug lines, so the shown draw time belongs to this same paint.
                swDrawTime.Restart();

                // A non-null frameYUV means the timer delivered a new raw frame since the last
                // paint; it is converted into the bitmap's own pixels once and then cleared, so
                // repaints without a new frame only redraw the existing bitmap.
                if (frameYUV != null)
                {
                    System.Drawing.Imaging.BitmapData bitmapData = frame.LockBits(
                        new Rectangle(0, 0, frame.Width, frame.Height), 
                        System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    IntPtr pixel = bitmapData.Scan0;
                    // Three bytes per pixel for 24bpp RGB; for example, a 704x576 frame needs
                    // 704*576*3 = 1,216,512 bytes.
                    int len = frame.Width * frame.Height * 3;
                    byte[] arRgbBytes = new byte[len];
                    Common.YUV420_To_Rgb_3(frameYUV, frame.Width, frame.Height, arRgbBytes);
                    System.Runtime.InteropServices.Marshal.Copy(arRgbBytes, 0, pixel, len);
                    frame.UnlockBits(bitmapData);
                    frameYUV = null;
                }

                // The bitmap is stretched to the panel size; OwnerResize already sized the panel
                // to the camera's scale, so that is where the aspect ratio is kept.
                e.Graphics.DrawImage(frame, 0, 0, pp.Width, pp.Height);
                swDrawTime.Stop();
                // Each overlay line sits 13 pixels below the previous one, starting at y = 4;
                // LineCount is post-incremented, so the third line is drawn at 4 + 13*2 = 30.
                int LineCount = 0;
                String text;
                // Seconds become a date through Common.FromUnixTime, and microseconds are padded
                // to six digits, so Usec 5 shows as .000005; camNum + 1 makes the label one-based.
                text = String.Format("Кам.{0}  {1}.{2}", camNum + 1, Common.FromUnixTime(timeStamp.Sec).ToString("yyyy.MM.dd HH:mm:ss"), timeStamp.Usec.ToString("D6"));
                DrawText(e.Graphics, text, 2, 4 + 13 * LineCount++, new SolidBrush(Color.FromArgb(250, Color.Yellow)), new SolidBrush(Color.FromArgb(150, Color.Black)), pp.Font);
                // Coordinates are shown only for a 2D or 3D fix, and the hemisphere letters are
                // picked from the sign of latitude and longitude.
                if (coord.mode == gnss_state_modeEnum.Coord2D || coord.mode == gnss_state_modeEnum.Coord3D)
                {
                    text = String.Format("({0} {1:0.000000}, {2} {3:0.000000}), Скр.(км/ч): {4}, Курс: {5}", 
                        coord.latitude >= 0 ? "СШ" : "ЮШ", coord.latitude,
                        coord.longitude >= 0 ? "ВД" : "ЗД", coord.longitude,
                        coord.speed.ToString(), coord.track.ToString());
                }
                else
                {
                    text = String.Format("(-- -------, -- -------), Скр.(км/ч): --, Курс: --");
                }
                DrawText(e.Graphics, text, 2, 4 + 13 * LineCount++, new SolidBrush(Color.FromArgb(250, Color.Yellow)), new SolidBrush(Color.FromArgb(150, Color.Black)), pp.Font);
                // The debug block adds twelve more lines under the two fixed ones. Apart from the
                // draw time, all its values were copied from the Camera and its sound object by
                // the timer, not measured here.
                if (showDebugInfo)
                {
                    DrawText(e.Graphics, String.Format("Расчёт кадра (мсек): {0}", debugTimeComputeFrame), 2, 4 + 13 * LineCount++, new SolidBrush(Color.FromArgb(250, Color.GreenYellow)), new SolidBrush(Color.FromArgb(150, Color.Black)), pp.Font);
                    // The first number counts frames lost before the last copied frame; the
                    // bracketed one is the running total that Reset clears.
                    DrawText(e.Graphics, String.Format("Пропущено кадров: {0} ({1})", debugLostFrameCount, debugLostFrameCountAll), 2, 4 + 13 * LineCount++, new SolidBrush(Color.FromArgb(250, Color.GreenYellow)), new SolidBrush(Color.FromArgb(150, Color.Black)), pp.Font);
                    // Sign and magnitude are formatted separately: -42 prints as a space, a minus
                    // and 042, while 7 prints as +007.
                    DrawText(e.Graphics, String.Format("Рассинхронизация (мсек): {0}{1:000}", debugTimeDesynch >= 0 ? "+" : " -", Math.Abs(debugTimeDesynch)), 2, 4 + 13 * LineCount++, new SolidBrush(Color.FromArgb(250, Color.GreenYellow)), new SolidBrush(Color.FromArgb(150, Color.Black)), pp.Font);
                    DrawText(e.Graphics, String.Format("Расчитанное FPS: {0:00}", debugComputeFrameRate), 2, 4 + 13 * LineCount++, new SolidBrush(Color.FromArgb(250, Color.GreenYellow)), new SolidBrush(Color.FromArgb(150, Color.Black)), pp.Font);
                    DrawText(e.Graphics, String.Format("Время отрисовки (мсек): {0:00} ({1:00000000})", swDrawTime.ElapsedMilliseconds, swDrawTime.ElapsedTicks), 2, 4 + 13 * LineCount++, new SolidBrush(Color.FromArgb(250, Color.GreenYellow)), new SolidBrush(Color.FromArgb(150, Color.Black)), pp.Font);
                    DrawText(e.Graphics, String.Format("Размер кадра: {0}x{1}", frame.Width, frame.Height), 2, 4 + 13 * LineCount++, new SolidBrush(Color.FromArgb(250, Color.GreenYellow)), new SolidBrush(Color.FromArgb(150, Color.Black)), pp.Font);
                    // The key-frame line is drawn in two parts on one row: first the label without
                    // advancing LineCount, then the value offset by the label's measured width so
                    // it can have its own colour.
                    text = "Ключевой кадр: ";
                    float width = e.Graphics.MeasureString(text, pp.Font).Width;
                    DrawText(e.Graphics, text, 2, 4 + 13 * LineCount, new SolidBrush(Color.FromArgb(250, Color.GreenYellow)), new SolidBrush(Color.FromArgb(150, Color.Black)), pp.Font);
                    // The nested conditionals map null to dashes, true to Да in orange-red and
                    // false to Нет in the normal green, so key frames stand out.
                    DrawText(e.Graphics, isKeyFramesI.HasValue ? isKeyFramesI.Value ? "Да" : "Нет" : "---", 2 + (int)width, 4 + 13 * LineCount++, 
                        new SolidBrush(Color.FromArgb(250, isKeyFramesI.HasValue ? isKeyFramesI.Value ? Color.OrangeRed : Color.GreenYellow : Color.GreenYellow)), 
                        new SolidBrush(Color.FromArgb(150, Color.Black)), pp.Font);
                    DrawText(e.Graphics, String.Format("Заполненных аудиобуферов: {0:00} (пустых общее {1})", soundActiveBufCount, soundEmptyBufCount), 2, 4 + 13 * LineCount++, new SolidBrush(Color.FromArgb(250, Color.Orange)), new SolidBrush(Color.FromArgb(150, Color.Black)), pp.Font);
                    // Same sign-and-magnitude layout as the desync line, but with six digits for
                    // microseconds, so -1500 prints as a space, a minus and 001500.
                    DrawText(e.Graphics, String.Format("Т.аудио - Т.блока (мксек): {0}{1:000000}", timeUnsyncBetwenSmpleAndReal >= 0 ? "+" : " -", Math.Abs(timeUnsyncBetwenSmpleAndReal)), 2, 4 + 13 * LineCount++, new SolidBrush(Color.FromArgb(250, Color.Orange)), new SolidBrush(Color.FromArgb(150, Color.Black)), pp.Font);
                    // The two sound times are divided by 1000 and shown with three decimals, so
                    // 12345 shows as 12.345; the last line shows their difference on the same
                    // scale.
                    DrawText(e.Graphics, String.Format("Время с первого блока - Т1(сек,мксек): {0:0.000}", timeBetwenFirstBlok / 1000d), 2, 4 + 13 * LineCount++, new SolidBrush(Color.FromArgb(250, Color.Orange)), new SolidBrush(Color.FromArgb(150, Color.Black)), pp.Font);
                    DrawText(e.Graphics, String.Format("Время суммы звука - Т2(сек,мксек): {0:0.000}", timeAddSamples / 1000d), 2, 4 + 13 * LineCount++, new SolidBrush(Color.FromArgb(250, Color.Orange)), new SolidBrush(Color.FromArgb(150, Color.Black)), pp.Font);
                    DrawText(e.Graphics, String.Format("(Т2 - Т1) (сек,мксек): {0:0.000}", (timeAddSamples - timeBetwenFirstBlok) / 1000d), 2, 4 + 13 * LineCount++, new SolidBrush(Color.FromArgb(250, Color.Orange)), new SolidBrush(Color.FromArgb(150, Color.Black)), pp.Font);
                }
            }

            /// <summary>
            /// Прорисовываем текст с окантовкой определённым шрифтом.
            /// </summary>
            /// <param name="graphics">Окружение для рисования.</param>
            /// <param name="text">Текст.</param>
            /// <param name="x">Координата X.</param>
            /// <param name="y">Координата Y.</param>
            /// <param name="brush">Кисть переднего плана.</param>
            /// <param name="brushBG">Кисть заднего плана.</param>
            /// <param name="font">Шрифт.</param>
            private void DrawText(System.Drawing.Graphics graphics, string text, int x, int y, SolidBrush brush, SolidBrush brushBG, Font font = null)
            {
                // With no font given, a new 8-point generic serif font is used; the calls in this
                // class always pass the panel's font.
                if (font == null)
                {
                    font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSerif, 8);
                }

                // The background brush is drawn eight times, shifted one pixel in every direction
                // including the diagonals, and the foreground text is drawn last on top, leaving a
                // one-pixel outline that keeps the text readable over the video.
                graphics.DrawString(text, font, brushBG, x, y - 1);
                graphics.DrawString(text, font, brushBG, x, y + 1);
                graphics.DrawString(text, font, brushBG, x - 1, y);
                graphics.DrawString(text, font, brushBG, x + 1, y);
                graphics.DrawString(text, font, brushBG, x - 1, y - 1);
                graphics.DrawString(text, font, brushBG, x + 1, y - 1);
                graphics.DrawString(text, font, brushBG, x + 1, y + 1);
                graphics.DrawString(text, font, brushBG, x - 1, y + 1);
                graphics.DrawString(text, font, brush, x, y);
                // Callers pass new brushes for every line, so they are disposed here.
                brush.Dispose();
                brushBG.Dispose();
            }

            public int camNum;                                  // Порядковый номер камеры.
            public PaintPanel ppVideo;                          // Контроль камеры.
            public Bitmap frame;                                // Кадр.
            public byte[] frameYUV;                             // Кадр формата YUV420.
            public Common.DateTimeMicrosecond timeStamp;        // Время кадра.
            public int debugTimeComputeFrame;                   // Расчёт одного кадра (dll, конвертации), миллисекунд.
            public int debugLostFrameCount;                     // Сколько кадров с последнего сброса счётчика было пропущено.
            public int debugLostFrameCountAll;                  // Сколько кадров было пропущено.
            public int debugTimeDesynch;                        // Рассинхронизация видео с учётом задержки и ноля времени, миллисекунд.
            public int debugComputeFrameRate;                   // Расичтанный FPS.
            public System.Diagnostics.Stopwatch swDrawTime;     // Замер времени рисования кадра камеры.
            /// <summary>
            /// Height divided by width, as used by ComputeScaleImagePanel: 1280x720 gives 0.5625,
            /// while 704x576 is forced to 0.8 instead of about 0.818.
            /// </summary>
            public double scale;                                // Коэффициент трансформации кадра. Если 1, то квадрат. Вычисляется через кадр.
            /// <summary>
            /// Both flags are written through the ViewPanel properties and read in the Paint
            /// handler on every repaint.
            /// </summary>
            public volatile bool highSpeedImageScaleQuality;    // Режим масштабирования кадра: false - с высоким качеством, true - с высокой скоростью.
            public volatile bool showDebugInfo;                 // Отображать отладочную информацию.
            public int soundActiveBufCount;                     // Сколько заполнено аудио буферов.
            public int soundEmptyBufCount;                      // Сколько было пустых аудио буферов.
            public int timeUnsyncBetwenSmpleAndReal;            // Рассинхронизация: отсчёты - реальное время.
            public int timeUnsyncBetwenSmpleAndReal_All;        // Рассинхронизация: отсчёты - реальное время.
            public int timeBetwenFirstBlok;                     // Время ожидания между первым добавленным блоком и запросом сэмплов.
            public int timeAddSamples;                          // Время, когда добавлен последний сэмпл.
            public bool? isKeyFramesI;                          // null-неопред.кадр; true-ключевой кадр; false-неключевой кадр
            public MapGeo.OneCoord coord;                       // Координата.
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public ViewPanel(StreamManager streamManager, Control owner)
        {
            // The constructor wires the panels and events but does not start the timer; Load does
            // that and performs the first layout.
            this.streamManager = streamManager;
            this.owner = owner;
            timerRefresh = new System.Windows.Forms.Timer();
            // 40 ms gives about 25 polls per second; a Windows Forms timer fires on the UI thread,
            // so the tick handler can touch the panels directly.
            timerRefresh.Interval = 40;
            timerRefresh.Tick += new EventHandler(timerRefresh_Tick);
            viewCams = new List<ViewCam>();
            oneCamFullWindow = null;
            userFrameScale = null;

            // The four ViewCam objects sit in viewCams at the positions equal to their numbers,
            // which the timer and the layout rely on when indexing by camera number.
            viewCams.Add(new ViewCam(0));
            viewCams.Add(new ViewCam(1));
            viewCams.Add(new ViewCam(2));
            viewCams.Add(new ViewCam(3));

            // All four panels share one double-click handler, which finds the camera through the
            // panel's Tag.
            viewCams[0].ppVideo.DoubleClick += new EventHandler(ppVideo_DoubleClick);
            viewCams[1].ppVideo.DoubleClick += new EventHandler(ppVideo_DoubleClick);
            viewCams[2].ppVideo.DoubleClick += new EventHandler(ppVideo_DoubleClick);
            viewCams[3].ppVideo.DoubleClick += new EventHandler(ppVideo_DoubleClick);

            // !!! Компоновка для 4 камер !!!
            owner.Controls.Add(viewCams[0].ppVideo);
            owner.Controls.Add(viewCams[1].ppVideo);
            owner.Controls.Add(viewCams[2].ppVideo);
            owner.Controls.Add(viewCams[3].ppVideo);

            // Every resize of the owner recomputes the layout; OwnerResize is also called directly
            // after frame, scale or mode changes.
            owner.Resize += new EventHandler(OwnerResize);
        }

        /// <summary>
        /// Режим масштабирования кадра: false - с высоким качеством, true - с высокой скоростью.
        /// </summary>
        public bool HighSpeedImageScaleQuality
        {
            get
            {
                // The getter reads camera 0 only; the setter writes all four, so they agree as
                // long as the flag is changed only through this property.
                return viewCams[0].highSpeedImageScaleQuality;
            }
            set
            {
                foreach (ViewCam camera in viewCams)
                {
                    camera.highSpeedImageScaleQuality = value;
                }
            }
        }

        /// <summary>
        /// Отображать отладочную информацию.
        /// </summary>
        public bool ShowDebugInfo
        {
            get
            {
                // As with HighSpeedImageScaleQuality, camera 0 stands for all four.
                return viewCams[0].showDebugInfo;
            }
            set
            {
                foreach (ViewCam camera in viewCams)
                {
                    camera.showDebugInfo = value;
                }
            }
        }
        
        /// <summary>
        /// Задать пользовательский масштаб кадра камеры в панеле.
        /// </summary>
        public double? UserFrameScale
        {
            get
            {
                return userFrameScale;
            }
            set
            {
                // A new user scale takes effect on the layout at once: each ViewCam that has a
                // frame takes it, or its frame's own scale when it is null, as the timer does.
                userFrameScale = value;
                foreach (ViewCam camera in viewCams)
                {
                    if (camera.frame != null)
                        camera.scale = value ?? (camera.frame.Width == 704 && camera.frame.Height == 576 ? 0.8 : (double)camera.frame.Height / (double)camera.frame.Width);
                }
                // The layout is redone even when no camera has a frame; panels without frames then
                // keep their full region.
                OwnerResize(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Загрузка компонентов.
        /// </summary>
        public void Load()
        {
            // The timer starts before the first layout; until frames arrive, OwnerResize gives
            // every panel its full quadrant or the full window.
            timerRefresh.Start();
            OwnerResize(this, EventArgs.Empty);
        }

        /// <summary>
        /// Освобождение компонентов.
        /// </summary>
        public void Release()
        {
            // Stopping the timer halts frame copying and repaint requests; the panels stay in the
            // owner with their last bitmaps.
            timerRefresh.Stop();
        }

        /// <summary>
        /// Таймер для обновления данных.
        /// </summary>
        private void timerRefresh_Tick(object sender, EventArgs e)
        {
            // The previous size and scale are remembered so the code can decide after the copy
            // whether the layout must be redone.
            int lastFrameWidth;     // Размер последнего кадра.
            int lastFrameHeight;
            double lastScale;

            int frameWidth;         // Размер текущего сольинированного кадра.
            int frameHeight;

            bool frameCopied;

            // Для всех потоков захвата видео.
            foreach (VideoThread videoThread in streamManager.videoThreads)
            {
                // Для всех камер.
                foreach (Camera camera in videoThread.cams.Values)
                {
                    // -1 marks that there is no previous frame, so the first frame copied for a
                    // camera always differs and triggers a layout.
                    lastFrameWidth = -1;
                    lastFrameHeight = -1;
                    lastScale = -1;

                    // Копируем ранее скопированный кадр при слиянии кадров всех камер.
                    if (viewCams[camera.camNum].frame != null)
                    {
                        lastFrameWidth = viewCams[camera.camNum].frame.Width;
                        lastFrameHeight = viewCams[camera.camNum].frame.Height;
                        lastScale = viewCams[camera.camNum].scale;
                    }

                    // Zero before the call; CopyFrameNoResize fills these through ref, and they
                    // are then compared with the previous size and checked for the PAL size.
                    frameWidth = 0;
                    frameHeight = 0;

                    // Копируем кадр, если он уже получен.
                    frameCopied = camera.CopyFrameNoResize(ref viewCams[camera.camNum].frame, ref viewCams[camera.camNum].frameYUV, 
                        ref viewCams[camera.camNum].timeStamp, ref viewCams[camera.camNum].coord, ref frameWidth, ref frameHeight, true);

                    // Per-camera statistics are copied on every tick, whether or not a new frame
                    // arrived, so the overlay shows the latest values at the next paint.
                    viewCams[camera.camNum].debugTimeComputeFrame = camera.debugTimeComputeFrame;
                    viewCams[camera.camNum].debugTimeDesynch = camera.debugTimeDesynch;
                    viewCams[camera.camNum].debugComputeFrameRate = camera.debugComputeFrameRate;

                    // Sound statistics are copied only while the camera has an assigned sound
                    // object; otherwise the previous values remain on display.
                    if (camera.assignSound != null)
                    {
                        viewCams[camera.camNum].soundActiveBufCount = camera.assignSound.SoundActiveBufCount;
                        viewCams[camera.camNum].soundEmptyBufCount = camera.assignSound.SoundEmptyBufCount;
                        viewCams[camera.camNum].timeUnsyncBetwenSmpleAndReal = camera.assignSound.timeUnsyncBetwenSmpleAndReal;
                        // The _All value adds the latest value on every tick while sound is
                        // assigned, even without a new frame, until Reset sets it to zero.
                        viewCams[camera.camNum].timeUnsyncBetwenSmpleAndReal_All += viewCams[camera.camNum].timeUnsyncBetwenSmpleAndReal;
                        viewCams[camera.camNum].timeBetwenFirstBlok = camera.assignSound.timeBetwenFirstBlok;
                        viewCams[camera.camNum].timeAddSamples = camera.assignSound.timeAddSamples;
                    }

                    viewCams[camera.camNum].isKeyFramesI = camera.isKeyFramesI;

                    // Everything below runs only when a new frame was copied: lost frames are
                    // collected, the scale is recomputed, the panel is repainted and, if needed,
                    // the layout is redone.
                    if (frameCopied)
                    {
                        // The camera's lost-frame counter is read and reset in one call, so
                        // debugLostFrameCount holds the frames lost since the previous copied
                        // frame, while the total keeps growing until Reset.
                        viewCams[camera.camNum].debugLostFrameCount = camera.ResetLostFrameCount();
                        viewCams[camera.camNum].debugLostFrameCountAll += viewCams[camera.camNum].debugLostFrameCount;

                        if (!userFrameScale.HasValue)
                        {
                            // Специально для PAL-камер, т.к. кадры хорошо масштабируются в 800x600 при использовании не целочисленных режимов SmoothingMode и InterpolationMode.
                            if (frameWidth == 704 && frameHeight == 576)
                            {
                                viewCams[camera.camNum].scale = 0.8;
                            }
                            else
                            {
                                // For every other size the scale is the true height-to-width
                                // ratio; for example, 640x480 gives 0.75.
                                viewCams[camera.camNum].scale = (double)viewCams[camera.camNum].frame.Height / (double)viewCams[camera.camNum].frame.Width;
                            }
                        }
                        else
                        {
                            viewCams[camera.camNum].scale = userFrameScale.Value;
                        }
                        // Refresh repaints the panel at once, so the new frameYUV is converted and
                        // drawn within this tick.
                        viewCams[camera.camNum].ppVideo.Refresh();

                        // The layout is redone only when the frame size or scale changed, so a
                        // steady stream does not move the panels on every tick.
                        if (lastFrameWidth != frameWidth || lastFrameHeight != frameHeight || lastScale != viewCams[camera.camNum].scale)
                        {
                            OwnerResize(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Задача пропорций для ImagePanel.
        /// </summary>
        private void ComputeScaleImagePanel(double scale, int widthRegion, int heightRegion, int PaddingWidth, int PaddingHeight, int offsetX, int offsetY, out Point location, out Size size)
        {
            // The panel first takes the full region width and the height that scale implies; if
            // that is too tall, it takes the full height and the matching width instead. For a
            // 399x299 region and scale 0.8, a height of 319 is too tall, so the result is 299 high
            // and 373 wide (299 * 1.25 = 373.75, truncated).
            int height;
            int width = widthRegion;
            height = (int)(widthRegion * scale);
            if (height > heightRegion)
            {
                height = heightRegion;
                width = (int)(heightRegion * (1 / scale));
            }
            // The location is just the region's corner plus padding and does not depend on the
            // computed size; OwnerResize adds the centring offset itself.
            location = new Point(offsetX + PaddingWidth, offsetY + PaddingHeight);
            size = new Size(width, height);
        }

        /// <summary>
        /// Задача пропорций кадра при авто-размере и по центру ImagePanel.
        /// </summary>
        private void OwnerResize(object sender, EventArgs e)
        {
            // A one-pixel padding is kept around each panel.
            int PaddingWidth = 1;
            int PaddingHeight = 1;

            // Для 4 камер.
            if (oneCamFullWindow == null)
            {
                // The owner is cut into quadrants; an 802x602 owner gives offsets of 401 and 301
                // and a 399x299 region for each camera.
                int offsetX = owner.Width / 2;
                int offsetY = owner.Height / 2;
                int widthRegion = offsetX - PaddingWidth * 2;
                int heightRegion = offsetY - PaddingHeight * 2;

                // Камера 0.
                Point location00;
                Size size00;
                // A camera without a frame fills its whole region; a camera with a frame is fitted
                // to its scale by ComputeScaleImagePanel.
                if (viewCams[0].frame != null)
                {
                    ComputeScaleImagePanel(viewCams[0].scale, widthRegion, heightRegion, PaddingWidth, PaddingHeight, 0, 0, out location00, out size00);
                    viewCams[0].ppVideo.Size = size00;
                }
                else
                {
                    location00 = new Point(PaddingWidth, PaddingHeight);
                    viewCams[0].ppVideo.Size = new Size(widthRegion, heightRegion);
                }
                // Камера 1.
                Point location10;
                Size size10;
                if (viewCams[1].frame != null)
                {
                    ComputeScaleImagePanel(viewCams[1].scale, widthRegion, heightRegion, PaddingWidth, PaddingHeight, offsetX, 0, out location10, out size10);
                    viewCams[1].ppVideo.Size = size10;
                }
                else
                {
                    location10 = new Point(offsetX + PaddingWidth, PaddingHeight);
                    viewCams[1].ppVideo.Size = new Size(widthRegion, heightRegion);
                }
                // Камера 2.
                Point location20;
                Size size20;
                if (viewCams[2].frame != null)
                {
                    ComputeScaleImagePanel(viewCams[2].scale, widthRegion, heightRegion, PaddingWidth, PaddingHeight, 0, offsetY, out location20, out size20);
                    viewCams[2].ppVideo.Size = size20;
                }
                else
                {
                    location20 = new Point(PaddingWidth, offsetY + PaddingHeight);
                    viewCams[2].ppVideo.Size = new Size(widthRegion, heightRegion);
                }
                // Камера 3.
                Point location30;
                Size size30;
                if (viewCams[3].frame != null)
                {
                    ComputeScaleImagePanel(viewCams[3].scale, widthRegion, heightRegion, PaddingWidth, PaddingHeight, offsetX, offsetY, out location30, out size30);
                    viewCams[3].ppVideo.Size = size30;
                }
                else
                {
                    location30 = new Point(offsetX + PaddingWidth, offsetY + PaddingHeight);
                    viewCams[3].ppVideo.Size = new Size(widthRegion, heightRegion);
                }

                // Rather than staying at the quadrant borders, the second row is placed just below
                // the taller of cameras 0 and 1, and the second column just right of the wider of
                // cameras 0 and 2, each plus two paddings, so the grid is packed tightly.
                int vertMaxBottom0 = location00.Y + viewCams[0].ppVideo.Size.Height;
                int vertMaxBottom1 = location10.Y + viewCams[1].ppVideo.Size.Height;
                int vertMaxBottom = (vertMaxBottom0 >= vertMaxBottom1 ? vertMaxBottom0 : vertMaxBottom1) + PaddingHeight * 2;
                int vertMaxRight0 = location00.X + viewCams[0].ppVideo.Size.Width;
                int vertMaxRight1 = location20.X + viewCams[2].ppVideo.Size.Width;
                int vertMaxRight = (vertMaxRight0 >= vertMaxRight1 ? vertMaxRight0 : vertMaxRight1) + PaddingWidth * 2;
                // horDelta centres the top row horizontally: it is half the width left after
                // cameras 0 and 1 and four paddings. Two 373-wide panels in an 802-wide owner give
                // (802 - 750) / 2 = 26, and every panel is shifted by it.
                int horDelta = (owner.Width - (viewCams[0].ppVideo.Size.Width + viewCams[1].ppVideo.Size.Width + PaddingWidth * 4)) / 2;
                viewCams[0].ppVideo.Location = new Point(location00.X + horDelta, location00.Y);
                viewCams[1].ppVideo.Location = new Point(vertMaxRight + horDelta, location10.Y);
                viewCams[2].ppVideo.Location = new Point(location20.X + horDelta, vertMaxBottom);
                viewCams[3].ppVideo.Location = new Point(vertMaxRight + horDelta, vertMaxBottom);
            }
            else
            {
                // In single-camera mode the region is the whole owner minus padding; the chosen
                // panel is fitted, centred horizontally and kept at the top.
                int widthRegion = owner.Width - PaddingWidth * 2;
                int heightRegion = owner.Height - PaddingHeight * 2;
                // Одна камера в полной картинке.
                Point location;
                Size size;
                if (oneCamFullWindow.frame != null)
                {
                    ComputeScaleImagePanel(oneCamFullWindow.scale, widthRegion, heightRegion, PaddingWidth, PaddingHeight, 0, 0, out location, out size);
                    oneCamFullWindow.ppVideo.Size = size;
                    int horDelta = (owner.Width - (oneCamFullWindow.ppVideo.Size.Width + PaddingWidth * 2)) / 2;
                    oneCamFullWindow.ppVideo.Location = new Point(location.X + horDelta, location.Y);
                }
                else
                { // Одна камера развёрнута на весь экран.
                    // Without a frame, the single panel fills the whole region.
                    oneCamFullWindow.ppVideo.Location = new Point(PaddingWidth, PaddingHeight);
                    oneCamFullWindow.ppVideo.Size = new Size(widthRegion, heightRegion);
                }
            }
        }

        /// <summary>
        /// Двойной клик на камеру открывает её на весь экран или возвращает в исходное состояние.
        /// </summary>
        private void ppVideo_DoubleClick(object sender, EventArgs e)
        {
            // The first double-click enters single-camera mode for the clicked panel. While in
            // that mode only this panel is visible, so the next double-click can only come from it
            // and returns to the grid.
            if (oneCamFullWindow == null)
            {
                oneCamFullWindow = (ViewCam)((PaintPanel)sender).Tag;
                viewCams[0].ppVideo.Visible = false;
                viewCams[1].ppVideo.Visible = false;
                viewCams[2].ppVideo.Visible = false;
                viewCams[3].ppVideo.Visible = false;
                oneCamFullWindow.ppVideo.Visible = true;
                // The other three camera numbers go to StreamManager.DisableDecodeCams; returning
                // to the grid enables all four at once.
                List<int> disableCams = new List<int>(new int[] { 0, 1, 2, 3 });
                disableCams.Remove(oneCamFullWindow.camNum);
                streamManager.DisableDecodeCams(disableCams);
            }
            else
            {
                oneCamFullWindow = null;
                viewCams[0].ppVideo.Visible = true;
                viewCams[1].ppVideo.Visible = true;
                viewCams[2].ppVideo.Visible = true;
                viewCams[3].ppVideo.Visible = true;
                List<int> enableCams = new List<int>(new int[] { 0, 1, 2, 3 });
                streamManager.EnableDecodeCams(enableCams);
            }
            // The layout is recomputed in both directions because panel sizes differ between the
            // two modes.
            OwnerResize(this, EventArgs.Empty);
        }

        /// <summary>
        /// Сброс статистик.
        /// </summary>
        public void Reset()
        {
            // Only the running totals are cleared; the per-interval values are overwritten on the
            // next timer tick.
            foreach (ViewCam camera in viewCams)
            {
                camera.timeUnsyncBetwenSmpleAndReal_All = 0;
                camera.debugLostFrameCountAll = 0;
            }
        }

        /// <summary>
        /// Indexed by camera number 0 to 3, in the same order the panels were added to the owner.
        /// </summary>
        List<ViewCam> viewCams;         // Види 4-х камер (кадр и его контрол) для окна комплекса фиксации.
        /// <summary>
        /// null in grid mode; otherwise one of the entries of viewCams, set and cleared by
        /// ppVideo_DoubleClick.
        /// </summary>
        ViewCam oneCamFullWindow;       // Вид одной камеры на полное окно просмотра для окна комплекса фиксации.
        StreamManager streamManager;    // Потоки захвата видео.
        Control owner;                  // Владелец панели. Изменяет размер кадров камер.
        System.Windows.Forms.Timer timerRefresh;             // Таймер для обновления данных видео.
        /// <summary>
        /// Read by the timer on every new frame and by the UserFrameScale setter, so a user scale
        /// replaces both the PAL rule and the frame's own ratio.
        /// </summary>
        double? userFrameScale;         // Если есть значение, то используется пользовательский масштаб, в противном случае расчётный.
	}
}
