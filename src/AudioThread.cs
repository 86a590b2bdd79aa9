using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using static ExpertM4.Common;
using OpenTK.Audio;
using OpenTK.Audio.OpenAL;

namespace ExpertM4
{
    /// <summary>
    /// Reads the loaded baskets on its own file handles and feeds the sound blocks to one Sound per
    /// channel, each when it is due by the same clock VideoThread keeps, so sound stays in step
    /// with the pictures.
    /// </summary>
    public class AudioThread
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A jump between frames longer than this (a gap between records, the ring of baskets
        /// wrapping) restarts the clock at the next frame instead of waiting.
        /// </summary>
        private const Double MAX_JUMP_SEC = 5.0;

        /// <summary>
        /// Longest single wait, so played buffers are returned by Execute while nothing is due.
        /// </summary>
        private const Int32 WAIT_MSEC = 20;

        private enum PlayState { Stop, Play, Pause }

        public bool audioInit;
        public Dictionary<Int32, Sound> sounds;

        private AudioContext audioContext;
        private ALFormat soundFormat;

        private Thread thread;
        private volatile bool threadExit;
        // Guards everything below and every call into the Sounds.
        private object synchObj;

        private PlayState state;
        private List<String> fileNames;
        private List<Int32> disabledChannels;

        // Position set last; Stop returns to it.
        private Int32 setFileNumInList;
        private Int64 setFilePos;

        // Reader position: the next frame starts at filePos of fileNames[fileNumInList].
        private Int32 fileNumInList;
        private Int64 filePos;
        private FileStream file;
        private bool endOfFiles;

        // The frame read but not yet due.
        private bool frameReady;
        private Basket.StreamHeaderBKT sh;
        private Basket.SpecifyHeaderAudioBKT sha;
        private DateTimeMicrosecond frameTime;
        private Byte[] data;
        private IntPtr ptrData;
        private Int32 ptrDataSize;

        // The clock: a frame is due when its time from firstTime has run on the stopwatch since
        // firstElapsed. The stopwatch runs only while playing.
        private Stopwatch stopwatch;
        private DateTimeMicrosecond firstTime;
        private TimeSpan firstElapsed;
        private DateTimeMicrosecond lastTime;

        public ALFormat SoundFormat
        {
            get { return soundFormat; }
            set
            {
                lock (synchObj)
                {
                    soundFormat = value;
                    foreach (Sound s in sounds.Values) s.soundFormat = value;
                }
            }
        }

        public AudioThread(List<Int32> channels)
        {
            synchObj = new object();
            sounds = new Dictionary<Int32, Sound>();
            soundFormat = ALFormat.Stereo16;
            fileNames = new List<String>();
            disabledChannels = new List<Int32>();
            sh = new Basket.StreamHeaderBKT();
            sha = new Basket.SpecifyHeaderAudioBKT();
            data = new Byte[0];
            ptrData = IntPtr.Zero;
            ptrDataSize = 0;
            stopwatch = new Stopwatch();
            state = PlayState.Stop;

            try
            {
                audioContext = new AudioContext();
                audioInit = true;
            }
            catch (Exception exc)
            {
                // No sound device: the members below work on an empty set of sounds.
                logger.Error("Не удалось открыть аудиоустройство, звук будет недоступен. Exception[{0}: {1}]", exc.GetType().Name, exc.Message);
                audioContext = null;
                audioInit = false;
                return;
            }

            foreach (Int32 ch in channels) sounds.Add(ch, new Sound(ch));

            threadExit = false;
            thread = new Thread(ThreadProc);
            thread.Name = "AudioThread";
            thread.IsBackground = true;
            thread.Start();

            logger.Debug("AudioThread create - OK, каналов [{0}]", sounds.Count);
        }

        public void Release()
        {
            logger.Debug("AudioThread release...");

            if (thread != null)
            {
                threadExit = true;
                lock (synchObj) Monitor.PulseAll(synchObj);
                thread.Join();
                thread = null;
            }

            lock (synchObj)
            {
                CloseFile();

                foreach (Sound s in sounds.Values) s.Release();
                sounds.Clear();

                if (ptrData != IntPtr.Zero) Marshal.FreeHGlobal(ptrData);
                ptrData = IntPtr.Zero;
                ptrDataSize = 0;
            }

            if (audioContext != null) audioContext.Dispose();
            audioContext = null;

            logger.Debug("AudioThread release - OK");
        }

        public void LoadFiles(List<String> fileNames)
        {
            lock (synchObj)
            {
                this.fileNames = new List<String>(fileNames);
                MoveTo(0, 0);
                setFileNumInList = 0;
                setFilePos = 0;
            }
        }

        public void Play()
        {
            lock (synchObj)
            {
                state = PlayState.Play;
                stopwatch.Start();
                foreach (Sound s in sounds.Values) s.Play();
                Monitor.PulseAll(synchObj);
            }
        }

        public void Pause()
        {
            lock (synchObj)
            {
                state = PlayState.Pause;
                stopwatch.Stop();
                foreach (Sound s in sounds.Values) s.Pause();
            }
        }

        /// <summary>
        /// Stops the sources and returns to the position set last, so the next Play starts there.
        /// </summary>
        public void Stop()
        {
            lock (synchObj)
            {
                state = PlayState.Stop;
                stopwatch.Stop();
                foreach (Sound s in sounds.Values) s.Stop();
                MoveTo(setFileNumInList, setFilePos);
                foreach (Sound s in sounds.Values) s.Reset();
            }
        }

        /// <summary>
        /// The reader goes to filePos of the file fileNumInList; an offset inside the file header
        /// means the first frame. What the sources still hold is dropped.
        /// </summary>
        public void SetPosition(Int64 filePos, Int32 fileNumInList)
        {
            lock (synchObj)
            {
                setFileNumInList = fileNumInList;
                setFilePos = filePos;
                MoveTo(fileNumInList, filePos);
                foreach (Sound s in sounds.Values) s.Reset();
                Monitor.PulseAll(synchObj);
            }
        }

        public void DisableDecodeSounds(List<Int32> channels)
        {
            lock (synchObj)
            {
                foreach (Int32 ch in channels)
                    if (!disabledChannels.Contains(ch)) disabledChannels.Add(ch);
            }
        }

        public void EnableDecodeSounds(List<Int32> channels)
        {
            lock (synchObj)
            {
                foreach (Int32 ch in channels) disabledChannels.Remove(ch);
            }
        }

        /// <summary>
        /// The listener gain scales every source alike: 0.25 gives a quarter of the amplitude.
        /// </summary>
        public void SetSoundVolume(Single volume)
        {
            if (!audioInit) return;
            lock (synchObj) AL.Listener(ALListenerf.Gain, volume);
        }

        /// <summary>
        /// Moves the reader; the file is opened again at the next read and the clock restarts at
        /// the first frame read.
        /// </summary>
        private void MoveTo(Int32 fileNumInList, Int64 filePos)
        {
            CloseFile();
            this.fileNumInList = fileNumInList;
            this.filePos = filePos;
            endOfFiles = false;
            frameReady = false;
            firstTime = null;
            lastTime = null;
        }

        private void CloseFile()
        {
            if (file != null) file.Close();
            file = null;
        }

        private void NextFile()
        {
            CloseFile();
            fileNumInList++;
            filePos = 0;
        }

        /// <summary>
        /// Reads the next frame into sh (and for sound sha and data), going on to the next file in
        /// list order where one ends. False when the last file has ended.
        /// </summary>
        private bool ReadFrame()
        {
            while (true)
            {
                if (fileNumInList < 0 || fileNumInList >= fileNames.Count) return false;

                if (file == null)
                {
                    try
                    {
                        file = new FileStream(fileNames[fileNumInList], FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    }
                    catch (Exception exc)
                    {
                        logger.Error("ReadFrame: Не удалось открыть файл [{0}]. Exception[{1}]", fileNames[fileNumInList], exc.Message);
                        NextFile();
                        continue;
                    }

                    Int64 headerEnd = 0;
                    Basket.FileHeaderBKT fileHeader = new Basket.FileHeaderBKT();
                    if (!Basket.ReadFileHeaderBKT(file, ref headerEnd, ref fileHeader))
                    {
                        logger.Warn("ReadFrame: Не удалось прочесть заголовок файла [{0}]", fileNames[fileNumInList]);
                        NextFile();
                        continue;
                    }
                    if (filePos < headerEnd) filePos = headerEnd;
                }

                Int64 pos = filePos;
                if (!Basket.ReadStreamHeaderBKT(file, ref pos, ref sh))
                {
                    // данные в конце файла не читаются как заголовок кадра - следующий файл
                    NextFile();
                    continue;
                }

                if (sh.id == Basket.EnumStreamHeaderBKT.video)
                {
                    // Video frames are skipped by their size; VideoThread shows them.
                    pos += Marshal.SizeOf(typeof(Basket.SpecifyHeaderVideoBKT)) + sh.framesize;
                    if (pos > file.Length)
                    {
                        // последний фрейм неполный
                        NextFile();
                        continue;
                    }
                }
                else
                {
                    if (!Basket.ReadSpecifyHeaderAudioBKT(file, ref pos, ref sha))
                    {
                        NextFile();
                        continue;
                    }
                    if (pos + sh.framesize > file.Length)
                    {
                        NextFile();
                        continue;
                    }
                    if (data.Length < sh.framesize) data = new Byte[sh.framesize];
                    if (!Basket.ReadData(file, ref pos, sh.framesize, ref data))
                    {
                        NextFile();
                        continue;
                    }
                }

                filePos = pos;
                return true;
            }
        }

        /// <summary>
        /// Milliseconds until the read frame is due; zero or less means it is due now.
        /// </summary>
        private Double MsecUntilDue()
        {
            return (frameTime - firstTime).TotalMilliseconds - (stopwatch.Elapsed - firstElapsed).TotalMilliseconds;
        }

        private void ThreadProc()
        {
            logger.Debug("AudioThread: поток запущен");

            lock (synchObj)
            {
                while (!threadExit)
                {
                    // played buffers come back to the free lists
                    foreach (Sound s in sounds.Values) s.Execute();

                    if (state != PlayState.Play || endOfFiles)
                    {
                        Monitor.Wait(synchObj, WAIT_MSEC);
                        continue;
                    }

                    if (!frameReady)
                    {
                        if (!ReadFrame())
                        {
                            logger.Debug("AudioThread: достигнут конец последнего файла");
                            CloseFile();
                            endOfFiles = true;
                            continue;
                        }
                        frameReady = true;
                        frameTime = new DateTimeMicrosecond(sh.ts);

                        // The clock starts at the first frame played and starts again after a
                        // jump of more than MAX_JUMP_SEC, so the frame after the jump is due at once.
                        if (firstTime == null || Math.Abs((frameTime - lastTime).TotalSeconds) > MAX_JUMP_SEC)
                        {
                            firstTime = frameTime;
                            firstElapsed = stopwatch.Elapsed;
                        }
                        lastTime = frameTime;
                    }

                    Double wait = MsecUntilDue();
                    if (wait > 0)
                    {
                        Monitor.Wait(synchObj, (Int32)Math.Min(Math.Ceiling(wait), WAIT_MSEC));
                        continue;
                    }

                    frameReady = false;

                    if (sh.id != Basket.EnumStreamHeaderBKT.audio) continue;

                    Sound sound;
                    if (!sounds.TryGetValue((Int32)sh.ch, out sound)) continue;
                    if (disabledChannels.Contains((Int32)sh.ch)) continue;

                    if (ptrDataSize < sh.framesize)
                    {
                        if (ptrData != IntPtr.Zero) Marshal.FreeHGlobal(ptrData);
                        ptrData = Marshal.AllocHGlobal((Int32)sh.framesize);
                        ptrDataSize = (Int32)sh.framesize;
                    }

                    sound.Decode(data, ptrData, sh.framesize, (Int32)sha.samplingrate, frameTime);
                }
            }

            logger.Debug("AudioThread: поток завершён");
        }
    }
}
