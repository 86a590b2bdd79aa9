// Stand-in for the recorder device: writes a memory-card folder (NNNNNNNN.bkt baskets, their .idx files,
// bktmgr.udf and bkt_rec_info.udf) in the layouts of src/Basket.cs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ExpertM4.Recorder
{
    /// <summary>
    /// Пишет каталог карты памяти четырёхкамерного видеорегистратора
    /// </summary>
    public static class CardWriter
    {
        /// <summary>
        /// 2024-05-01 10:00:00 UTC
        /// </summary>
        private const uint startSec = 1714557600;
        private const int fps = 5;
        private const long tickUsec = 1000000 / fps;
        private const int ticksPerBasket = 4 * fps;
        private const long gapUsec = 10 * 1000000L;
        private const int width = 640;
        private const int height = 480;
        private const int audioBlock = 8000 / fps;
        private static readonly int[] toneHz = { 440, 880 };

        /// <summary>
        /// mode 3D | track 45 | speed 60 | 8 satellites, as Basket.gnss_state reads it
        /// </summary>
        private const uint gnssState = 3 | (45 << 2) | (60 << 11) | (8 << 19);

        /// <summary>
        /// Пишет карту: две записи по seconds/2 с разрывом 10 с, корзины по 4 с.
        /// leaveOutIdx - не писать .idx корзины 2.
        /// </summary>
        public static void Write(string dir, int seconds = 12, bool leaveOutIdx = false)
        {
            if (seconds < 1)
                throw new ArgumentOutOfRangeException(nameof(seconds));
            Directory.CreateDirectory(dir);

            // время каждого такта от начала, мкс
            int stretchTicks = seconds * fps / 2;
            var ticks = new List<long>();
            for (int k = 0; k < 2 * stretchTicks; k++)
                ticks.Add(k / stretchTicks * (stretchTicks * tickUsec + gapUsec) + k % stretchTicks * tickUsec);

            List<KeyValuePair<byte[], bool>> h264 = SplitAccessUnits(MakeH264(ticks.Count));

            int count = (ticks.Count + ticksPerBasket - 1) / ticksPerBasket;
            for (int b = 0; b < count; b++)
            {
                uint bid = (uint)(b + 1);
                bool current = b == count - 1;
                int first = b * ticksPerBasket;
                int last = Math.Min(first + ticksPerBasket, ticks.Count);
                var indexs = new List<Basket.IndexData>();

                using (var fs = new FileStream(Path.Combine(dir, string.Format("{0:00000000}.bkt", bid)), FileMode.Create, FileAccess.Write))
                {
                    var fileHeader = new Basket.FileHeaderBKT();
                    fileHeader.id = Basket.BKT_HEADER_ID;
                    fileHeader.bid = bid;
                    fileHeader.ts = TsName(ticks[first]);
                    fileHeader.save_flag = current ? Basket.save_flag_enum.SF_USYNG : Basket.save_flag_enum.SF_FULL;
                    fileHeader.totalframecount = (uint)((last - first) * 6);
                    WriteStruct(fs, fileHeader);

                    for (int k = first; k < last; k++)
                    {
                        for (uint ch = 0; ch < 4; ch++)
                        {
                            byte[] payload;
                            bool key = true;
                            if (ch < 3)
                            {
                                payload = MakeJpeg(ch, ticks[k]);
                            }
                            else
                            {
                                var au = h264[k % h264.Count];
                                payload = au.Key;
                                key = au.Value;
                            }

                            var sh = MakeStreamHeader(Basket.EnumStreamHeaderBKT.video, ch, payload.Length, ticks[k],
                                key ? Basket.frametype_enum.FT_IFRAME : Basket.frametype_enum.FT_PFRAME);
                            var shv = new Basket.SpecifyHeaderVideoBKT();
                            shv.audioONOFF = true;
                            shv.framerate = Basket.framerate_enum.fr8; // 5 кадр/с в перечислении нет, fr8 - самая низкая
                            shv.width = width;
                            shv.height = height;
                            shv.camName = "CAM" + (ch + 1);
                            shv.capMode = Basket.capMode_enum.C4_D1;

                            if (key)
                            {
                                var idx = new Basket.IndexData();
                                idx.id = 0;
                                idx.ts = sh.ts;
                                idx.fpos = (uint)fs.Position;
                                idx.ch = ch;
                                idx.width = shv.width;
                                idx.height = shv.height;
                                idx.capMode = shv.capMode;
                                indexs.Add(idx);
                            }

                            WriteStruct(fs, sh);
                            WriteStruct(fs, shv);
                            fs.Write(payload, 0, payload.Length);
                        }

                        for (uint ch = 0; ch < 2; ch++)
                        {
                            byte[] payload = new byte[audioBlock];
                            for (int i = 0; i < audioBlock; i++)
                            {
                                long n = (long)k * audioBlock + i;
                                payload[i] = MuLaw((short)(0.5 * 32767 * Math.Sin(2 * Math.PI * toneHz[ch] * n / 8000.0)));
                            }

                            var sha = new Basket.SpecifyHeaderAudioBKT();
                            sha.samplingrate = 8000;
                            sha.bitspersample = 8;
                            sha.achannel = 1;
                            sha.codec = 0;

                            WriteStruct(fs, MakeStreamHeader(Basket.EnumStreamHeaderBKT.audio, ch, payload.Length, ticks[k], Basket.frametype_enum.FT_AUDIO));
                            WriteStruct(fs, sha);
                            fs.Write(payload, 0, payload.Length);
                        }
                    }
                }

                string idxName = Path.Combine(dir, string.Format("{0:00000000}.idx", bid));
                if (leaveOutIdx && bid == 2)
                {
                    File.Delete(idxName);
                    continue;
                }

                using (var fs = new FileStream(idxName, FileMode.Create, FileAccess.Write))
                {
                    var idxHeader = new Basket.FileHeaderIDX();
                    idxHeader.id = Basket.IDX_HEADER_ID;
                    idxHeader.bid = bid;
                    idxHeader.count = (uint)indexs.Count;
                    idxHeader.ts = TsName(ticks[first]);
                    WriteStruct(fs, idxHeader);
                    foreach (var idx in indexs)
                        WriteStruct(fs, idx);
                }
            }

            // кольцо корзин: текущая (последняя) не в конце файла, например 3,4,1,2
            using (var fs = new FileStream(Path.Combine(dir, "bktmgr.udf"), FileMode.Create, FileAccess.Write))
            {
                var header = new Basket.FileHeaderBktmgrUDF();
                header.id = Basket.UDF_HEADER_ID;
                header.bkt_count = (uint)count;
                WriteStruct(fs, header);

                int shift = count >= 3 ? count - 2 : count - 1;
                for (int i = 0; i < count; i++)
                {
                    int b = (i + shift) % count;
                    var record = new Basket.DataBktmgrUDF();
                    record.id = Basket.UDF_DATAHEADER_ID;
                    record.bid = (uint)(b + 1);
                    record.ts = TsName(ticks[b * ticksPerBasket]);
                    record.save_flag = b == count - 1 ? Basket.save_flag_enum.SF_USYNG : Basket.save_flag_enum.SF_FULL;
                    WriteStruct(fs, record);
                }
            }

            using (var fs = new FileStream(Path.Combine(dir, "bkt_rec_info.udf"), FileMode.Create, FileAccess.Write))
            {
                var recInfo = new Basket.FileHeaderBktrecinfoUDF();
                recInfo.save_flag = Basket.save_flag_enum.SF_USYNG;
                recInfo.bid = (uint)count;
                WriteStruct(fs, recInfo);
            }
        }

        /// <summary>
        /// Пишет структуру в файл так же, как Records.RecoveryAllDataFromBkt
        /// </summary>
        private static void WriteStruct<T>(Stream fs, T value) where T : class
        {
            int size = Marshal.SizeOf(value);
            IntPtr p = Marshal.AllocHGlobal(size);
            byte[] buf = new byte[size];
            try
            {
                Marshal.StructureToPtr(value, p, false);
                Marshal.Copy(p, buf, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
            fs.Write(buf, 0, size);
        }

        private static Basket.StreamHeaderBKT MakeStreamHeader(Basket.EnumStreamHeaderBKT id, uint ch, int size, long usec, Basket.frametype_enum frametype)
        {
            var sh = new Basket.StreamHeaderBKT();
            sh.id = id;
            sh.ch = ch;
            sh.framesize = (uint)size;
            sh.ts.sec = startSec + (uint)(usec / 1000000);
            sh.ts.usec = (uint)(usec % 1000000);
            sh.frametype = frametype;
            sh.prevFpos = 0;
            sh.gnss_state = gnssState;
            // +0.0001 градуса в секунду = 1 единица (1e-7 градуса) в миллисекунду
            sh.gnss_lat = 557500000 + (int)(usec / 1000);
            sh.gnss_lon = 376100000 + (int)(usec / 1000);
            return sh;
        }

        /// <summary>
        /// Время строкой вида 2024_05_01_10_00_00 в 128 байтах
        /// </summary>
        private static byte[] TsName(long usec)
        {
            byte[] ts = new byte[128];
            string name = Time(usec).ToString("yyyy_MM_dd_HH_mm_ss");
            Encoding.ASCII.GetBytes(name, 0, name.Length, ts, 0);
            return ts;
        }

        private static DateTime Time(long usec)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(startSec).AddTicks(usec * 10);
        }

        /// <summary>
        /// Кадр MJPEG: номер камеры и время кадра
        /// </summary>
        private static byte[] MakeJpeg(uint ch, long usec)
        {
            using (var bmp = new Bitmap(width, height))
            using (var g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, 56, FontStyle.Bold, GraphicsUnit.Pixel))
            using (var ms = new MemoryStream())
            {
                Color[] colors = { Color.DarkBlue, Color.DarkGreen, Color.DarkRed };
                g.Clear(colors[ch]);
                g.DrawString("Кам." + (ch + 1), font, Brushes.White, 40, 120);
                g.DrawString(Time(usec).ToString("HH:mm:ss.fff"), font, Brushes.Yellow, 40, 260);
                bmp.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// H.264 640x480 baseline, ключевой кадр каждую секунду, поток Annex-B от ffmpeg
        /// </summary>
        private static byte[] MakeH264(int frames)
        {
            string tmp = Path.Combine(Path.GetTempPath(), "recorder_" + Guid.NewGuid().ToString("N") + ".h264");
            try
            {
                var psi = new ProcessStartInfo("ffmpeg",
                    "-hide_banner -loglevel error -y -f lavfi -i testsrc=size=" + width + "x" + height + ":rate=" + fps +
                    " -frames:v " + frames + " -c:v libx264 -profile:v baseline -g " + fps + " -keyint_min " + fps +
                    " -sc_threshold 0 -bf 0 -pix_fmt yuv420p -x264-params aud=1 -f h264 \"" + tmp + "\"");
                psi.UseShellExecute = false;
                using (var p = Process.Start(psi))
                {
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                        throw new Exception("ffmpeg завершился с кодом " + p.ExitCode);
                }
                return File.ReadAllBytes(tmp);
            }
            finally
            {
                File.Delete(tmp);
            }
        }

        /// <summary>
        /// Делит поток Annex-B на access unit по NAL AUD (тип 9); ключ - true, если в нём есть срез IDR (тип 5).
        /// SPS/PPS идут после AUD и остаются с кадром IDR.
        /// </summary>
        private static List<KeyValuePair<byte[], bool>> SplitAccessUnits(byte[] d)
        {
            var units = new List<KeyValuePair<byte[], bool>>();
            int start = -1;
            bool key = false;
            for (int i = 0; i + 3 < d.Length; i++)
            {
                if (d[i] != 0 || d[i + 1] != 0 || d[i + 2] != 1)
                    continue;
                int type = d[i + 3] & 0x1F;
                if (type == 9)
                {
                    int begin = (i > 0 && d[i - 1] == 0) ? i - 1 : i;
                    if (start >= 0)
                        units.Add(new KeyValuePair<byte[], bool>(Slice(d, start, begin), key));
                    start = begin;
                    key = false;
                }
                else if (type == 5)
                {
                    key = true;
                }
                i += 2;
            }
            if (start >= 0)
                units.Add(new KeyValuePair<byte[], bool>(Slice(d, start, d.Length), key));
            if (units.Count == 0)
                throw new Exception("В потоке H.264 нет NAL AUD");
            return units;
        }

        private static byte[] Slice(byte[] d, int from, int to)
        {
            byte[] r = new byte[to - from];
            Array.Copy(d, from, r, 0, r.Length);
            return r;
        }

        /// <summary>
        /// G.711 mu-law: 16-битный отсчёт в байт
        /// </summary>
        private static byte MuLaw(short pcm)
        {
            const int bias = 0x84;
            const int clip = 32635;
            int sign = (pcm >> 8) & 0x80;
            int s = sign != 0 ? -pcm : pcm;
            if (s > clip)
                s = clip;
            s += bias;
            int exponent = 7;
            for (int mask = 0x4000; (s & mask) == 0 && exponent > 0; mask >>= 1)
                exponent--;
            int mantissa = (s >> (exponent + 3)) & 0x0F;
            return (byte)~(sign | (exponent << 4) | mantissa);
        }
    }
}
