/*
 * Drives StreamManager the way MainForm does, on a card with two 4 s records (baskets 1 and 2) and
 * 10 s between them. At turns seconds after the card start into a stream time, so record 2 spans
 * 14 s to 18 s. Decoding and the clock run on worker threads, so tests read the shared time under
 * its lock and poll with timeouts through WaitUntil. Viewer copies pictures from each camera as
 * the panels do, and its Copy result tells whether a new picture came. Every test releases its
 * manager in finally, so threads and decoders do not outlive the test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ExpertM4.Recorder;
using Xunit;

namespace ExpertM4.Tests
{
    /// <summary>
    /// Воспроизведение декодирует четыре камеры и идёт по часам: не параллельно с другими тестами,
    /// которые тоже меряют время.
    /// </summary>
    [CollectionDefinition("Playback", DisableParallelization = true)]
    public class PlaybackCollection
    {
    }

    /// <summary>
    /// Воспроизведение через StreamManager, как его подключает MainForm, на
    /// карте заглушки регистратора: 8 с = две записи по 4 с (корзины 1 и 2) с разрывом 10 с.
    /// </summary>
    [Collection("Playback")]
    public class PlaybackTests : IClassFixture<PlaybackTests.Card>
    {
        // Начало записи карты: 2024-05-01 10:00:00 UTC
        private const uint startSec = 1714557600;
        /// <summary>
        /// Handed to CardWriter; end of data is then at cardSeconds + 10 = 18 s on the At scale.
        /// </summary>
        private const int cardSeconds = 8;
        /// <summary>
        /// The frame interval, 200000 µs, so every camera gives five frames per second.
        /// </summary>
        private const int stepUsec = 200000;

        /// <summary>
        /// Карта пишется один раз на все тесты класса.
        /// </summary>
        public class Card : IDisposable
        {
            public readonly string dir;
            public readonly List<string> fileNames = new List<string>();
            public readonly List<Records.FileIDX> filesIDX = new List<Records.FileIDX>();

            public Card()
            {
                // Written once for the class; no test changes it.
                dir = Path.Combine(Path.GetTempPath(), "PlaybackTests_" + Guid.NewGuid().ToString("N"));
                CardWriter.Write(dir, cardSeconds);
                // корзины по возрастанию bid идут по времени
                foreach (string bkt in Directory.GetFiles(dir, "*.bkt").OrderBy(n => n))
                {
                    fileNames.Add(bkt);
                    // filesIDX[i] is the index of fileNames[i].
                    filesIDX.Add(Records.LoadIdxFile(Path.ChangeExtension(bkt, ".idx")));
                }
            }

            public void Dispose()
            {
                Directory.Delete(dir, true);
            }
        }

        private readonly Card card;

        public PlaybackTests(Card card)
        {
            this.card = card;
        }

        /// <summary>
        /// Как MainForm после открытия каталога.
        /// </summary>
        private StreamManager Open()
        {
            // Loads both baskets and sets the start: list entry 0, file position 0, with no time
            // and no per-camera key frame maps.
            StreamManager sm = new StreamManager();
            sm.LoadFiles(card.fileNames);
            sm.SetPosition(0, 0, null, null, null);
            return sm;
        }

        /// <summary>
        /// For example, 2.4 gives whole 2 and Round(0.4 × 1000000) = 400000 µs; the rounding stops
        /// a floating-point 0.39999… from becoming 399999.
        /// </summary>
        private static Common.DateTimeMicrosecond At(double sec)
        {
            uint whole = (uint)Math.Floor(sec);
            return new Common.DateTimeMicrosecond(startSec + whole, (uint)Math.Round((sec - whole) * 1000000));
        }

        private static Common.DateTimeMicrosecond Now(StreamManager sm)
        {
            // Takes the same lock the playback worker holds while it changes the time, so the read
            // value is consistent.
            lock (sm.dtmSync.synch)
            {
                return sm.dtmSync.value;
            }
        }

        /// <summary>
        /// Checks the condition every 10 ms, returning true as soon as it holds and false once more
        /// than timeoutMsec has passed.
        /// </summary>
        private static bool WaitUntil(Func<bool> condition, int timeoutMsec)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > timeoutMsec)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// What a camera panel holds: it copies the picture the way ViewPanel's timer does.
        /// </summary>
        private class Viewer
        {
            public Bitmap frame;
            public byte[] frameYUV;
            public Common.DateTimeMicrosecond timeStamp = new Common.DateTimeMicrosecond();
            public MapGeo.OneCoord coord;
            public int width, height;

            public bool Copy(Camera cam)
            {
                // Returns true only when the camera gave a picture newer than the last copy, which
                // the tests use to see which cameras showed something.
                return cam.CopyFrameNoResize(ref frame, ref frameYUV, ref timeStamp, ref coord, ref width, ref height, true);
            }
        }

        private static Dictionary<int, Viewer> Viewers()
        {
            // One viewer for each of cameras 0 to 3.
            return Enumerable.Range(0, 4).ToDictionary(ch => ch, ch => new Viewer());
        }

        private static List<int> CopyAll(StreamManager sm, Dictionary<int, Viewer> viewers)
        {
            // Copies from each camera of the first video thread and returns the channels that gave
            // a new picture.
            return viewers.Where(v => v.Value.Copy(sm.videoThreads[0].cams[v.Key])).Select(v => v.Key).ToList();
        }

        private void SeekTo(StreamManager sm, Common.DateTimeMicrosecond time, bool withKeyFrames = true)
        {
            // Builds a fresh record map from the card on every seek, as the search dialog gets
            // one.
            MapRecords mapRecords = new MapRecords();
            // буфер рисования шкалы создаётся при изменении размера
            mapRecords.Size = new Size(800, 100);
            mapRecords.Assign(Records.ComputeRecordList(card.filesIDX, card.dir), card.filesIDX);
            int fn = -1;
            long fp = -1;
            Dictionary<int, int> camFN = new Dictionary<int, int>();
            Dictionary<int, long> camFP = new Dictionary<int, long>();
            // Fills in the list entry and file position for the time, plus per-camera list entries
            // and positions.
            Assert.True(mapRecords.FindPositionFromTime(time, ref fn, ref fp, ref camFN, ref camFP));
            // Without the per-camera maps, the H.264 camera gets no key frame to start from, which
            // one of the tests relies on.
            if (withKeyFrames)
                sm.SetPosition(fn, fp, time, camFN, camFP);
            else
                sm.SetPosition(fn, fp, time, null, null);
        }

        private static byte[] Pixels(Bitmap b)
        {
            // Locking as 24-bit RGB copies whole rows, including any stride padding, so two
            // bitmaps compare equal only at the same size.
            BitmapData d = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte[] px = new byte[d.Stride * b.Height];
            Marshal.Copy(d.Scan0, px, 0, px.Length);
            b.UnlockBits(d);
            return px;
        }

        [Fact]
        public void PlayShowsEveryCameraPauseStepsOneFrameStopReturns()
        {
            StreamManager sm = Open();
            try
            {
                // The starting position is kept so that it can be compared after Stop.
                Assert.True(Now(sm) == At(0));
                int fn0 = 0;
                long fp0 = 0, fs0 = 0;
                sm.GetCurrentPos(ref fn0, ref fp0, ref fs0);

                Dictionary<int, Viewer> viewers = Viewers();
                sm.Play();
                // Waits up to 4 s of real time for each camera to show a picture at least 1 s into
                // the card.
                Assert.True(WaitUntil(() =>
                {
                    CopyAll(sm, viewers);
                    return viewers.Values.All(v => v.timeStamp >= At(1));
                }, 4000), "не все камеры (MJPEG 0-2, H.264 3) показали кадры за 1 с");
                Assert.True(Now(sm) >= At(1));
                foreach (Viewer v in viewers.Values)
                {
                    Assert.Equal(640, v.width);
                    Assert.Equal(Basket.gnss_state_modeEnum.Coord3D, v.coord.mode);
                    Assert.Equal(60, v.coord.speed);
                    Assert.Equal(45, v.coord.track);
                    // The track moves from 55.75, 37.61, so a later fix lies north and east of it.
                    Assert.True(v.coord.latitude > 55.7500 && v.coord.longitude > 37.6100, "координата не сдвинулась");
                }

                // The first CopyAll after the pause takes any picture that was still pending, so
                // the later empty result shows that no new frames came.
                sm.Pause();
                CopyAll(sm, viewers);
                Common.DateTimeMicrosecond paused = Now(sm);
                Thread.Sleep(300);
                Assert.Empty(CopyAll(sm, viewers));
                Assert.True(Now(sm) == paused);

                int fn1 = 0, fn2 = 0;
                long fp1 = 0, fp2 = 0, fs = 0;
                sm.GetCurrentPos(ref fn1, ref fp1, ref fs);
                // One step must give exactly one camera a new picture and move the read position
                // forward.
                sm.StepOneFrame();
                sm.GetCurrentPos(ref fn2, ref fp2, ref fs);
                Assert.Single(CopyAll(sm, viewers));
                Assert.True(fn2 > fn1 || fp2 > fp1);
                TimeSpan stepped = Now(sm) - paused;
                // The time either stays where it was or moves by one frame interval of 200 ms.
                Assert.True(stepped == TimeSpan.Zero || stepped == TimeSpan.FromMilliseconds(stepUsec / 1000), "шаг: " + stepped);

                // Stop returns both the time and the read position to the start; fs3 is the size
                // of basket 1.
                sm.Stop();
                Assert.True(Now(sm) == At(0));
                int fn3 = 0;
                long fp3 = 0, fs3 = 0;
                sm.GetCurrentPos(ref fn3, ref fp3, ref fs3);
                Assert.Equal(fn0, fn3);
                Assert.Equal(fp0, fp3);
                Assert.Equal(new FileInfo(card.fileNames[0]).Length, fs3);
            }
            finally
            {
                sm.Release();
            }
        }

        [Fact]
        public void EndOfDataStopsAndRaisesStopEventOnce()
        {
            StreamManager sm = Open();
            try
            {
                int stops = 0;
                // Increments atomically, so a raise on any thread is counted.
                sm.stopEvent += (s, e) => Interlocked.Increment(ref stops);
                // 8 + 10 - 0.5 = 17.5 s, half a second before end of data in record 2.
                SeekTo(sm, At(cardSeconds + 10 - 0.5));
                sm.Play();
                Assert.True(WaitUntil(() => stops > 0, 3000), "нет stopEvent в конце данных");
                // Waits a further 300 ms, so a second raise would be caught by the count below.
                Thread.Sleep(300);
                Assert.Equal(1, stops);
                // последний кадр записи 2: 14 + 3.8 с
                Assert.True(Now(sm) == At(17.8));

                // шаг в конце данных тоже ничего не показывает и не сообщает повторно
                sm.StepOneFrame();
                Assert.Equal(1, stops);
            }
            finally
            {
                sm.Release();
            }
        }

        [Fact]
        public void GapBetweenRecordsDoesNotHoldPlayback()
        {
            StreamManager sm = Open();
            try
            {
                // 3.5 s is near the end of record 1, which ends at 4 s.
                SeekTo(sm, At(3.5));
                sm.Play();
                // разрыв 10 с между записями проходит без ожидания
                Assert.True(WaitUntil(() => Now(sm) >= At(14), 3000), "воспроизведение ждёт разрыв записей");
            }
            finally
            {
                sm.Release();
            }
        }

        [Fact]
        public void SeekIntoGopShowsWholePicturesOfNewTimeAtOnce()
        {
            StreamManager sm = Open();
            // A second manager played from the start gives camera 3's picture decoded without a
            // seek.
            StreamManager reference = Open();
            try
            {
                Dictionary<int, Viewer> viewers = Viewers();
                // Takes the pictures loaded at open, so the next CopyAll reports only what the
                // seek produced.
                CopyAll(sm, viewers);

                // ключевые кадры H.264 каждую секунду: 2.5 с - середина GOP
                SeekTo(sm, At(2.5));
                // 2.5 s falls between frames, and the time settles on the frame at 2.4 s before
                // it.
                Assert.True(Now(sm) == At(2.4));
                // Camera 3 shows a picture too, because the key frame maps let it decode from its
                // key frame at 2 s.
                Assert.Equal(new List<int> { 0, 1, 2, 3 }, CopyAll(sm, viewers));
                foreach (Viewer v in viewers.Values)
                    Assert.True(v.timeStamp == At(2.4), "время кадра " + v.timeStamp);

                // тот же кадр камеры 3 при проигрывании с начала, кадр за кадром
                Viewer whole = new Viewer();
                Camera cam3 = reference.videoThreads[0].cams[3];
                // Paused stepping moves the reference frame by frame until camera 3 reaches 2.4 s.
                reference.Pause();
                Assert.True(WaitUntil(() =>
                {
                    reference.StepOneFrame();
                    whole.Copy(cam3);
                    return whole.timeStamp >= At(2.4);
                }, 5000));
                Assert.True(whole.timeStamp == At(2.4));
                // The picture decoded after the seek must match, byte for byte, the one decoded
                // from the start.
                Assert.Equal(Pixels(whole.frame), Pixels(viewers[3].frame));
            }
            finally
            {
                sm.Release();
                reference.Release();
            }
        }

        [Fact]
        public void SeekWithoutKeyFramesLeavesH264CameraWaitingForKeyFrame()
        {
            StreamManager sm = Open();
            try
            {
                Dictionary<int, Viewer> viewers = Viewers();
                CopyAll(sm, viewers);

                // Seeks to the same time without the per-camera key frame maps.
                SeekTo(sm, At(2.5), false);
                Assert.True(Now(sm) == At(2.4));
                // The MJPEG cameras 0 to 2 show pictures at once, while camera 3 has none.
                Assert.Equal(new List<int> { 0, 1, 2 }, CopyAll(sm, viewers));

                sm.Pause();
                // Steps until camera 3 gives its first picture.
                Assert.True(WaitUntil(() =>
                {
                    sm.StepOneFrame();
                    return viewers[3].Copy(sm.videoThreads[0].cams[3]);
                }, 3000));
                // Camera 3's first picture is its next key frame, at 3 s.
                Assert.True(viewers[3].timeStamp == At(3));
            }
            finally
            {
                sm.Release();
            }
        }

        [Fact]
        public void DisabledCamerasStopDecodingUntilEnabled()
        {
            StreamManager sm = Open();
            try
            {
                Dictionary<int, Viewer> viewers = Viewers();
                CopyAll(sm, viewers);

                // двойной клик на камеру 3 при "декодировать только видимые камеры"
                sm.DecodeOnlyVisibleCams = true;
                // With the option on, cameras 0 to 2 skip decoding from now on.
                sm.DisableDecodeCams(new List<int> { 0, 1, 2 });
                sm.Play();
                Assert.True(WaitUntil(() => Now(sm) >= At(0.6), 2000));
                // By 0.6 s only camera 3 has given a picture since the drain.
                Assert.Equal(new List<int> { 3 }, CopyAll(sm, viewers));

                sm.EnableDecodeCams(new List<int> { 0, 1, 2 });
                Assert.True(WaitUntil(() =>
                {
                    CopyAll(sm, viewers);
                    // Every camera must show a frame later than 0.6 s, so all of them decode
                    // again.
                    return viewers.Values.All(v => v.timeStamp > At(0.6));
                }, 2000), "камеры не вернулись к декодированию");
            }
            finally
            {
                sm.Release();
            }
        }

        [Fact]
        public void EnabledH264CameraResumesAtItsNextKeyFrame()
        {
            StreamManager sm = Open();
            try
            {
                Dictionary<int, Viewer> viewers = Viewers();
                CopyAll(sm, viewers);
                Camera cam3 = sm.videoThreads[0].cams[3];

                sm.DecodeOnlyVisibleCams = true;
                // Camera 3 is disabled while the others step forward to 0.4 s.
                sm.DisableDecodeCams(new List<int> { 3 });
                sm.Pause();
                while (Now(sm) < At(0.4))
                    sm.StepOneFrame();
                // The disabled camera gave no picture during those steps.
                Assert.False(viewers[3].Copy(cam3));

                sm.EnableDecodeCams(new List<int> { 3 });
                Assert.True(WaitUntil(() =>
                {
                    sm.StepOneFrame();
                    return viewers[3].Copy(cam3);
                }, 3000));
                // Enabled in the middle of a GOP, camera 3 waits for and shows the key frame at 1
                // s.
                Assert.True(viewers[3].timeStamp == At(1));
                Assert.True(cam3.isKeyFramesI == true);
            }
            finally
            {
                sm.Release();
            }
        }

        [Fact]
        public void DisableListIsIgnoredWhenOptionOff()
        {
            StreamManager sm = Open();
            try
            {
                Dictionary<int, Viewer> viewers = Viewers();
                CopyAll(sm, viewers);
                // With the option off, the disable list has no effect.
                sm.DecodeOnlyVisibleCams = false;
                sm.DisableDecodeCams(new List<int> { 0 });
                sm.Pause();
                sm.StepOneFrame();
                // The single step gives camera 0 a picture even though it is on the disable list.
                Assert.Equal(new List<int> { 0 }, CopyAll(sm, viewers));
            }
            finally
            {
                sm.Release();
            }
        }

        /// <summary>
        /// Plays, then holds the shared time lock for 600 ms, so the worker stalls and the next
        /// frames are three frame intervals late. Returns the lost frames of all cameras.
        /// </summary>
        private int LostFramesAfterStall(bool omitFrames)
        {
            StreamManager sm = Open();
            try
            {
                sm.OmitFrames = omitFrames;
                sm.Play();
                Assert.True(WaitUntil(() => Now(sm) >= At(0.4), 2000));
                // Holding the time lock blocks the worker. 600 ms is three frame intervals of 200
                // ms.
                lock (sm.dtmSync.synch)
                {
                    Thread.Sleep(600);
                }
                // Playback has to go on past the stall to 1.4 s before the lost frames are
                // counted.
                Assert.True(WaitUntil(() => Now(sm) >= At(1.4), 2000));
                sm.Pause();
                // Adds up the lost-frame counters of all four cameras.
                return sm.videoThreads[0].cams.Values.Sum(c => c.debugLostFrameCount2);
            }
            finally
            {
                sm.Release();
            }
        }

        [Fact]
        public void OmitFramesDropsLateFrames()
        {
            // With the option on, late frames are dropped; with it off, no frame is dropped.
            Assert.True(LostFramesAfterStall(true) > 0);
            Assert.Equal(0, LostFramesAfterStall(false));
        }

        private static void Ffmpeg(string args)
        {
            // ffmpeg is run from PATH. -y lets it overwrite the empty temp files, and -loglevel
            // error keeps the output to errors.
            ProcessStartInfo psi = new ProcessStartInfo("ffmpeg", "-hide_banner -loglevel error -y " + args);
            psi.UseShellExecute = false;
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        /// <summary>
        /// At 200x120 the decoder pads the rows of its planes past the width: the picture must
        /// still come out as ffmpeg itself shows it, by the own converter and by swscale.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void H264PictureWithPaddedDecoderRowsIsNotSkewed(bool swscale)
        {
            string h264 = Path.GetTempFileName(), bgr = Path.GetTempFileName();
            // A camera on channel 3 with FFmpeg's H.264 decoder, built without a stream manager.
            Camera cam = new Camera(3, SharpFFmpeg.FFmpeg.avcodec_find_decoder(SharpFFmpeg.FFmpeg.AVCodecID.AV_CODEC_ID_H264));
            try
            {
                // Encodes one 200x120 test pattern frame as a raw baseline H.264 stream in 4:2:0.
                Ffmpeg("-f lavfi -i testsrc=size=200x120 -frames:v 1 -c:v libx264 -profile:v baseline -pix_fmt yuv420p -f h264 " + h264);
                // ffmpeg's own decode of the same stream, as BGR bytes, is the reference picture.
                Ffmpeg("-f h264 -i " + h264 + " -f rawvideo -pix_fmt bgr24 " + bgr);
                byte[] data = File.ReadAllBytes(h264);
                double msec = -1;
                // The stream is decoded as a single I-frame, and Swap comes between Decode and the
                // copy.
                cam.Decode(data, data.Length, At(0), ref msec, Basket.frametype_enum.FT_IFRAME, swscale);
                cam.Swap();
                Viewer v = new Viewer();
                Assert.True(v.Copy(cam));
                // Each row is 200 × 3 = 600 bytes, a multiple of 4, so the bitmap has no row
                // padding. Both sides are then 600 × 120 = 72000 bytes.
                byte[] expected = File.ReadAllBytes(bgr), shown = Pixels(v.frame);
                Assert.Equal(expected.Length, shown.Length);
                double diff = expected.Select((b, i) => Math.Abs(b - shown[i])).Average();
                // A mean byte difference below 8 allows for rounding between converters, while a
                // skewed picture would differ far more.
                Assert.True(diff < 8, "среднее отличие от ffmpeg: " + diff);
            }
            finally
            {
                cam.Release();
                File.Delete(h264);
                File.Delete(bgr);
            }
        }

        [Fact]
        public void YuvToRgbGivesYellowOfTheH264Picture()
        {
            // жёлтый BT.601: Y 210, U 16, V 146 -> RGB 255, 255, 0 (в байтах B, G, R)
            byte[] yuv = { 210, 210, 210, 210, 16, 146 };
            // A 2x2 picture in 4:2:0 has four Y bytes and one U and one V byte for all of it; the
            // output has 2 × 2 × 3 = 12 BGR bytes.
            byte[] bgr = new byte[2 * 2 * 3];
            Common.YUV420_To_Rgb_3(yuv, 2, 2, bgr);
            // Blue must be at most 5 and green and red at least 250, which allows for rounding.
            Assert.True(bgr[0] <= 5 && bgr[1] >= 250 && bgr[2] >= 250, string.Join(",", bgr));
        }
    }
}
