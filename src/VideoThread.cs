using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using static ExpertM4.Common;

namespace ExpertM4
{
    /// <summary>
    /// Plays the video frames of the loaded .bkt files: one worker thread reads the files in list
    /// order, frame after frame, and hands every video frame to the Camera of its channel at the
    /// pace the frames were recorded. Every command from the UI thread takes the same lock as the
    /// worker's handling of one frame, so a command never sees a half-handled frame.
    /// </summary>
    public class VideoThread
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        // Разрыв времени между кадрами (обрыв записей, кольцо корзин), после которого отсчёт начинается заново
        private const double maxJumpSec = 5;
        // Окно подсчёта FPS, мсек
        private const long frameRateWindowMsec = 1000;
        // Предел ожидания воркера между проверками, мсек
        private const int maxWaitMsec = 100;

        private static readonly int fileHeaderSize = Marshal.SizeOf(typeof(Basket.FileHeaderBKT));
        private static readonly int specifyHeaderAudioSize = Marshal.SizeOf(typeof(Basket.SpecifyHeaderAudioBKT));

        public Dictionary<int, Camera> cams;

        //Опции минимизации потребления ресурсов на МИ
        public volatile bool omitFrames;
        public volatile bool decodeOnlyVisibleCams;
        public volatile bool imageDecodeYUV2RGBfromSWSCale;

        public event EventHandler stopEvent;

        private DateTimeMicrosecondSunc dtmSync;

        private object synch;
        private Thread thread;
        private volatile bool exitThread;
        // Воркер работает, пока установлен; Pause, Stop и конец данных его сбрасывают
        private ManualResetEvent runEvent;
        // Будит воркер, ждущий времени кадра, при любой команде
        private AutoResetEvent wakeEvent;

        // Всё ниже меняется только под lock (synch)
        private bool playing;
        private bool endReached;

        private List<string> fileNames;
        private FileStream file;
        private int fileIndex;

        // Позиция чтения: файл в списке и смещение следующего кадра
        private int curFile;
        private long curPos;

        // Последний прочитанный заголовок видеокадра (PeekFrame)
        private Basket.StreamHeaderBKT sh;
        private Basket.SpecifyHeaderVideoBKT shv;
        private Basket.FileHeaderBKT fileHeader;
        private long dataPos;
        private long nextPos;

        // Последняя заданная позиция, к ней возвращает Stop
        private int setFile;
        private long setPos;
        private Dictionary<int, int> setCamFN;
        private Dictionary<int, long> setCamFP;

        // Часы воспроизведения: время кадра baseTs показывается в момент старта swPlay
        private Stopwatch swPlay;
        private DateTimeMicrosecond baseTs;
        private DateTimeMicrosecond lastTs;
        private double frameIntervalMsec;

        private Stopwatch swRate;
        private Dictionary<int, Queue<long>> shownTimes;
        private Dictionary<int, DateTimeMicrosecond> lastCamTs;
        // Камера ждёт ключевой кадр (после сброса, пропуска кадра или отключения)
        private Dictionary<int, bool> needKey;
        private HashSet<int> disabledCams;

        public VideoThread(List<int> camNums, DateTimeMicrosecondSunc dtmSync)
        {
            this.dtmSync = dtmSync;
            synch = new object();

            IntPtr pAVCodec = SharpFFmpeg.FFmpeg.avcodec_find_decoder(SharpFFmpeg.FFmpeg.AVCodecID.AV_CODEC_ID_H264);
            if (pAVCodec == IntPtr.Zero)
                logger.Error("Не найден декодер H.264");

            cams = new Dictionary<int, Camera>();
            shownTimes = new Dictionary<int, Queue<long>>();
            lastCamTs = new Dictionary<int, DateTimeMicrosecond>();
            needKey = new Dictionary<int, bool>();
            foreach (int camNum in camNums)
            {
                cams.Add(camNum, new Camera(camNum, pAVCodec));
                shownTimes.Add(camNum, new Queue<long>());
                lastCamTs.Add(camNum, null);
                needKey.Add(camNum, true);
            }
            disabledCams = new HashSet<int>();

            sh = new Basket.StreamHeaderBKT();
            shv = new Basket.SpecifyHeaderVideoBKT();
            fileHeader = new Basket.FileHeaderBKT();

            fileNames = null;
            file = null;
            fileIndex = -1;

            swPlay = new Stopwatch();
            swRate = Stopwatch.StartNew();

            runEvent = new ManualResetEvent(false);
            wakeEvent = new AutoResetEvent(false);
            thread = new Thread(ThreadProc);
            thread.Name = "VideoThread";
            thread.IsBackground = true;
            thread.Start();

            logger.Debug("VideoThread create - OK");
        }

        public void Release()
        {
            logger.Debug("VideoThread release...");

            if (thread != null)
            {
                exitThread = true;
                runEvent.Set();
                wakeEvent.Set();
                thread.Join();
                thread = null;
            }

            lock (synch)
            {
                CloseFile();
                foreach (Camera cam in cams.Values) cam.Release();
            }

            logger.Debug("VideoThread release - OK");
        }

        public void LoadFiles(List<string> fileNames)
        {
            lock (synch)
            {
                playing = false;
                runEvent.Reset();
                CloseFile();
                this.fileNames = new List<string>(fileNames);
                curFile = 0;
                curPos = 0;
                setFile = 0;
                setPos = 0;
                setCamFN = null;
                setCamFP = null;
                ResetCams();
            }
            wakeEvent.Set();
            logger.Debug("VideoThread: загружено файлов {0}", fileNames.Count);
        }

        public void Play()
        {
            lock (synch)
            {
                if (fileNames == null || fileNames.Count == 0)
                    return;
                playing = true;
                // Пауза и смена позиции держат часы; после шагов они начнутся заново с первого кадра
                if (baseTs != null)
                    swPlay.Start();
                runEvent.Set();
            }
            wakeEvent.Set();
        }

        public void Pause()
        {
            lock (synch)
            {
                playing = false;
                runEvent.Reset();
                swPlay.Stop();
            }
            wakeEvent.Set();
        }

        public void Stop()
        {
            lock (synch)
            {
                playing = false;
                runEvent.Reset();
                swPlay.Reset();
                if (fileNames != null && fileNames.Count > 0)
                    Seek(setFile, setPos, setCamFN, setCamFP);
            }
            wakeEvent.Set();
        }

        /// <summary>
        /// Decodes and shows the next video frame that a camera can show; audio frames and frames
        /// of cameras that are off or wait for a key frame are passed over.
        /// </summary>
        public void StepOneFrame()
        {
            bool raiseStop = false;
            lock (synch)
            {
                if (fileNames == null || fileNames.Count == 0)
                    return;
                // часы начнутся заново при следующем Play
                baseTs = null;
                while (true)
                {
                    if (!PeekFrame())
                    {
                        raiseStop = !endReached;
                        endReached = true;
                        break;
                    }
                    lastTs = new DateTimeMicrosecond(sh.ts);
                    if (HandleVideoFrame(0, false))
                        break;
                }
            }
            if (raiseStop)
            {
                logger.Info("VideoThread: достигнут конец данных");
                OnStop();
            }
        }

        public void GetCurrentPos(ref int fileNumInList, ref long filePos, ref long fileSize)
        {
            lock (synch)
            {
                fileNumInList = curFile;
                filePos = curPos;
                fileSize = 0;
                if (file != null && fileIndex == curFile)
                    fileSize = file.Length;
                else if (fileNames != null && curFile < fileNames.Count && File.Exists(fileNames[curFile]))
                    fileSize = new FileInfo(fileNames[curFile]).Length;
            }
        }

        /// <summary>
        /// Moves playback to filePos of file fileNumInList (an offset inside the file header means
        /// the first frame) and shows the pictures of that time at once. With camFN/camFP each
        /// camera starts from its own key frame there, decoding without showing up to the new time.
        /// </summary>
        public void SetPosition(long filePos, int fileNumInList, Dictionary<int, int> camFN, Dictionary<int, long> camFP)
        {
            lock (synch)
            {
                if (fileNames == null || fileNumInList < 0 || fileNumInList >= fileNames.Count)
                {
                    logger.Warn("SetPosition: Неверный номер файла [{0}]", fileNumInList);
                    return;
                }
                setFile = fileNumInList;
                setPos = filePos;
                setCamFN = (camFN != null && camFP != null) ? new Dictionary<int, int>(camFN) : null;
                setCamFP = (camFN != null && camFP != null) ? new Dictionary<int, long>(camFP) : null;
                Seek(setFile, setPos, setCamFN, setCamFP);
            }
            wakeEvent.Set();
        }

        public void DisableDecodeCams(List<int> camNums)
        {
            lock (synch)
            {
                foreach (int camNum in camNums) disabledCams.Add(camNum);
            }
        }

        public void EnableDecodeCams(List<int> camNums)
        {
            lock (synch)
            {
                foreach (int camNum in camNums)
                {
                    if (disabledCams.Remove(camNum) && cams.ContainsKey(camNum))
                    {
                        // камера продолжит со следующего ключевого кадра
                        cams[camNum].ResetState();
                        needKey[camNum] = true;
                    }
                }
            }
        }

        private void OnStop()
        {
            EventHandler handler = stopEvent;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void ThreadProc()
        {
            while (true)
            {
                runEvent.WaitOne();
                if (exitThread)
                    break;

                int waitMsec = 0;
                bool end = false;
                lock (synch)
                {
                    if (!playing)
                        continue;
                    try
                    {
                        waitMsec = PlayOneFrame();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "VideoThread: Сбой воспроизведения. Файл [{0}], позиция [{1}]", curFile, curPos);
                        waitMsec = -1;
                    }
                    if (waitMsec < 0)
                    {
                        playing = false;
                        runEvent.Reset();
                        swPlay.Stop();
                        endReached = true;
                        end = true;
                    }
                }

                if (end)
                {
                    logger.Info("VideoThread: достигнут конец данных");
                    OnStop();
                }
                else if (waitMsec > 0)
                {
                    wakeEvent.WaitOne(Math.Min(waitMsec, maxWaitMsec));
                }
            }
        }

        /// <summary>
        /// Handles the next video frame when it is due. Returns 0 when a frame was handled, the
        /// milliseconds left until it is due, or -1 at the end of the data.
        /// </summary>
        private int PlayOneFrame()
        {
            if (!PeekFrame())
                return -1;

            DateTimeMicrosecond ts = new DateTimeMicrosecond(sh.ts);
            double stepMsec = lastTs != null ? (ts - lastTs).TotalMilliseconds : 0;
            if (Math.Abs(stepMsec) > maxJumpSec * 1000)
            {
                logger.Debug("VideoThread: разрыв времени кадров {0} -> {1}, отсчёт заново", lastTs.ToString(), ts.ToString());
                // кадр после разрыва показывается через интервал кадров после предыдущего
                baseTs = new DateTimeMicrosecond(ts.GetDateTime().AddMilliseconds(-frameIntervalMsec));
                swPlay.Restart();
                lastTs = ts;
            }
            else if (stepMsec > 0)
                frameIntervalMsec = stepMsec;
            if (baseTs == null)
            {
                baseTs = ts;
                swPlay.Restart();
            }

            double lateMsec = swPlay.Elapsed.TotalMilliseconds - (ts - baseTs).TotalMilliseconds;
            if (lateMsec < 0)
                return (int)Math.Ceiling(-lateMsec);

            lastTs = ts;
            HandleVideoFrame(lateMsec, true);
            return 0;
        }

        /// <summary>
        /// Handles the video frame read by PeekFrame and moves past it. Returns true if a picture
        /// was shown.
        /// </summary>
        private bool HandleVideoFrame(double lateMsec, bool playback)
        {
            int ch = (int)sh.ch;
            DateTimeMicrosecond ts = new DateTimeMicrosecond(sh.ts);
            Camera cam;
            if (!cams.TryGetValue(ch, out cam))
            {
                curPos = nextPos;
                return false;
            }

            DateTimeMicrosecond prevCamTs = lastCamTs[ch];
            lastCamTs[ch] = ts;

            if (!CanDecode(ch))
            {
                curPos = nextPos;
                return false;
            }

            if (playback && omitFrames && prevCamTs != null)
            {
                double intervalMsec = (ts - prevCamTs).TotalMilliseconds;
                if (intervalMsec > 0 && intervalMsec <= maxJumpSec * 1000 && lateMsec > intervalMsec)
                {
                    // кадр опоздал больше чем на интервал кадров - не декодируем
                    cam.debugLostFrameCount2++;
                    needKey[ch] = true;
                    curPos = nextPos;
                    return false;
                }
            }

            return ShowFrame(cam, playback);
        }

        /// <summary>
        /// A camera decodes unless it is switched off, and after a reset or a skipped frame it
        /// starts again only at a key frame.
        /// </summary>
        private bool CanDecode(int ch)
        {
            if (decodeOnlyVisibleCams && disabledCams.Contains(ch))
            {
                needKey[ch] = true;
                return false;
            }
            if (needKey[ch] && sh.frametype != Basket.frametype_enum.FT_IFRAME)
                return false;
            return true;
        }

        /// <summary>
        /// Decodes the frame and shows it with Camera.Swap at once, so the picture and its time
        /// change together.
        /// </summary>
        private bool ShowFrame(Camera cam, bool playback)
        {
            int ch = cam.camNum;
            DateTimeMicrosecond ts = new DateTimeMicrosecond(sh.ts);
            byte[] data;
            if (!ReadFrameData(out data))
                return false;

            double elapsedMsec = -1;
            cam.Decode(data, data.Length, ts, ref elapsedMsec, sh.frametype, imageDecodeYUV2RGBfromSWSCale, false);
            needKey[ch] = false;
            // H.264: декодер ещё не выдал изображение
            if (elapsedMsec < 0)
                return false;

            Basket.gnss_state gnss = new Basket.gnss_state((int)sh.gnss_state);
            MapGeo.OneCoord coord = new MapGeo.OneCoord();
            coord.mode = gnss.mode;
            coord.track = gnss.track;
            coord.speed = gnss.speed;
            coord.latitude = CoorIntConvertCoordDouble(sh.gnss_lat);
            coord.longitude = CoorIntConvertCoordDouble(sh.gnss_lon);
            coord.time = ts.GetDateTime();

            long now = swRate.ElapsedMilliseconds;
            Queue<long> shown = shownTimes[ch];
            shown.Enqueue(now);
            while (shown.Peek() <= now - frameRateWindowMsec) shown.Dequeue();

            cam.isKeyFramesI = sh.frametype == Basket.frametype_enum.FT_IFRAME;
            cam.coord = coord;
            cam.debugTimeComputeFrame = (int)elapsedMsec;
            cam.debugTimeDesynch = playback ? (int)(swPlay.Elapsed.TotalMilliseconds - (ts - baseTs).TotalMilliseconds) : 0;
            cam.debugComputeFrameRate = shown.Count;
            cam.Swap();

            lock (dtmSync.synch)
            {
                dtmSync.value = ts;
            }
            return true;
        }

        /// <summary>
        /// Decodes a frame without showing it, so that the H.264 decoder gets its references.
        /// </summary>
        private void IdleFrame(Camera cam)
        {
            byte[] data;
            if (!ReadFrameData(out data))
                return;
            double elapsedMsec = 0;
            cam.Decode(data, data.Length, new DateTimeMicrosecond(sh.ts), ref elapsedMsec, sh.frametype, imageDecodeYUV2RGBfromSWSCale, true);
            needKey[cam.camNum] = false;
        }

        /// <summary>
        /// Reads the payload of the frame read by PeekFrame and moves past it. Each frame gets its
        /// own array, because a Bitmap made by the camera keeps using it.
        /// </summary>
        private bool ReadFrameData(out byte[] data)
        {
            data = new byte[sh.framesize];
            long pos = dataPos;
            curPos = nextPos;
            if (!Basket.ReadData(file, ref pos, sh.framesize, ref data))
            {
                logger.Warn("VideoThread: Не удалось прочесть данные кадра. Файл [{0}], позиция [{1}]", curFile, dataPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the headers of the next video frame at the reading position into sh, passing over
        /// the file header, audio frames and the ends of files. curPos stays at the frame; nextPos is
        /// past it. Returns false at the end of the data.
        /// </summary>
        private bool PeekFrame()
        {
            while (true)
            {
                if (OpenFile(curFile))
                {
                    if (curPos < fileHeaderSize)
                    {
                        long pos = 0;
                        if (Basket.ReadFileHeaderBKT(file, ref pos, ref fileHeader))
                            curPos = pos;
                        else
                        {
                            logger.Warn("VideoThread: Не удалось прочесть заголовок файла [{0}]", fileNames[curFile]);
                            curPos = file.Length;
                        }
                    }

                    if (curPos < file.Length)
                    {
                        long pos = curPos;
                        if (Basket.ReadStreamHeaderBKT(file, ref pos, ref sh))
                        {
                            if (sh.id == Basket.EnumStreamHeaderBKT.audio)
                            {
                                // звук играет AudioThread - пропускаем по размеру
                                long next = pos + specifyHeaderAudioSize + sh.framesize;
                                if (next <= file.Length)
                                {
                                    curPos = next;
                                    continue;
                                }
                            }
                            else if (Basket.ReadSpecifyHeaderVideoBKT(file, ref pos, ref shv))
                            {
                                long next = pos + sh.framesize;
                                if (next <= file.Length)
                                {
                                    dataPos = pos;
                                    nextPos = next;
                                    return true;
                                }
                            }
                        }
                        // данные в конце файла не читаются как кадр - файл закончен
                        logger.Debug("VideoThread: Конец данных файла [{0}] на позиции [{1}] из [{2}]", fileNames[curFile], curPos, file.Length);
                    }
                }

                if (fileNames == null || curFile + 1 >= fileNames.Count)
                    return false;
                curFile++;
                curPos = 0;
            }
        }

        private bool OpenFile(int index)
        {
            if (fileNames == null || index < 0 || index >= fileNames.Count)
                return false;
            if (file != null && fileIndex == index)
                return true;

            CloseFile();
            try
            {
                file = new FileStream(fileNames[index], FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                fileIndex = index;
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("VideoThread: Не удалось открыть файл [{0}]. Exception[{1}]", fileNames[index], ex.Message);
                return false;
            }
        }

        private void CloseFile()
        {
            if (file != null)
            {
                file.Close();
                file = null;
            }
            fileIndex = -1;
        }

        private void ResetCams()
        {
            foreach (Camera cam in cams.Values)
            {
                cam.ResetState();
                needKey[cam.camNum] = true;
                lastCamTs[cam.camNum] = null;
            }
            baseTs = null;
            lastTs = null;
            endReached = false;
        }

        private static bool Before(int file1, long pos1, int file2, long pos2)
        {
            return file1 < file2 || (file1 == file2 && pos1 < pos2);
        }

        /// <summary>
        /// Finds the time of the frame at the target, then reads from the earliest key frame of
        /// the cameras: a frame earlier than that time is decoded without showing (from its
        /// camera's key frame on), a frame of that time or later is shown, until a camera comes a
        /// second time. dtmSync then holds the target time.
        /// </summary>
        private void Seek(int targetFile, long targetPos, Dictionary<int, int> camFN, Dictionary<int, long> camFP)
        {
            ResetCams();

            curFile = targetFile;
            curPos = targetPos;
            if (!PeekFrame())
            {
                logger.Warn("VideoThread: Нет кадров после позиции [{0}] файла [{1}]", targetPos, targetFile);
                return;
            }
            DateTimeMicrosecond targetTs = new DateTimeMicrosecond(sh.ts);
            // позиция кадра, если цель попала в заголовок файла
            targetFile = curFile;
            targetPos = curPos;

            int startFile = targetFile;
            long startPos = targetPos;
            if (camFN != null)
            {
                foreach (KeyValuePair<int, int> kv in camFN)
                {
                    if (!cams.ContainsKey(kv.Key) || !camFP.ContainsKey(kv.Key))
                        continue;
                    if (Before(kv.Value, camFP[kv.Key], startFile, startPos))
                    {
                        startFile = kv.Value;
                        startPos = camFP[kv.Key];
                    }
                }
            }
            curFile = startFile;
            curPos = startPos;

            HashSet<int> seenCams = new HashSet<int>();
            while (PeekFrame())
            {
                int ch = (int)sh.ch;
                Camera cam;
                if (!cams.TryGetValue(ch, out cam))
                {
                    curPos = nextPos;
                    continue;
                }

                // камера начинает со своего ключевого кадра
                bool fromKey = camFN == null || !camFN.ContainsKey(ch) || !camFP.ContainsKey(ch) ||
                    !Before(curFile, curPos, camFN[ch], camFP[ch]);
                DateTimeMicrosecond ts = new DateTimeMicrosecond(sh.ts);
                if (ts < targetTs)
                {
                    if (fromKey && CanDecode(ch))
                        IdleFrame(cam);
                    else
                        curPos = nextPos;
                    lastCamTs[ch] = ts;
                    continue;
                }

                if (!seenCams.Add(ch))
                    break;
                if (fromKey && CanDecode(ch))
                    ShowFrame(cam, false);
                else
                    curPos = nextPos;
                lastCamTs[ch] = ts;
            }

            lock (dtmSync.synch)
            {
                dtmSync.value = targetTs;
            }
            // кадр позиции уже показан: часы Play отсчитываются от него
            baseTs = targetTs;
            lastTs = targetTs;
            swPlay.Reset();
            if (playing)
                swPlay.Start();
            logger.Debug("VideoThread: позиция {0}, файл [{1}], смещение [{2}]", targetTs.ToString(), targetFile, targetPos);
        }
    }
}
