using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using ExpertM4;
using ExpertM4.Recorder;
using OpenTK.Audio.OpenAL;
using Xunit;

// Every StreamManager of the run opens the one sound card stand-in below, and its WAV file is what
// the audio tests read, so tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    // net48 lacks this attribute; the compiler only needs its name.
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace ExpertM4.Tests
{
    /// <summary>
    /// The sound card stand-in for the whole test run: OpenAL Soft's wave driver, writing a mono
    /// WAV file into a temp folder. OpenAL Soft reads ALSOFT_CONF once per process, at the first
    /// AudioContext, so it is set when this assembly loads, before any test can open audio.
    /// </summary>
    internal static class SoundCard
    {
        public static string dir;
        public static string wavPath;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            dir = Path.Combine(Path.GetTempPath(), "expertm4-tests-sound-" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(dir);
            wavPath = Path.Combine(dir, "sound.wav");
            string conf = Path.Combine(dir, "alsoft.conf");
            File.WriteAllText(conf, "[general]\ndrivers=wave\nchannels=mono\n[wave]\nfile=" + wavPath + "\n");
            Environment.SetEnvironmentVariable("ALSOFT_CONF", conf);
            // not on DomainUnload: a test's own AppDomain unloads while the run goes on
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { if (Directory.Exists(dir)) Directory.Delete(dir, true); };
        }

        /// <summary>
        /// Samples of the WAV file the wave driver wrote (16-bit integer or 32-bit float, mono)
        /// and its rate.
        /// </summary>
        public static float[] ReadWav(out int rate)
        {
            byte[] b = File.ReadAllBytes(wavPath);
            int bits = 0;
            rate = 0;
            for (int p = 12; p + 8 <= b.Length; )
            {
                string id = System.Text.Encoding.ASCII.GetString(b, p, 4);
                int size = BitConverter.ToInt32(b, p + 4);
                if (id == "fmt ")
                {
                    rate = BitConverter.ToInt32(b, p + 12);
                    bits = BitConverter.ToInt16(b, p + 22);
                }
                else if (id == "data")
                {
                    int len = (size <= 0 || p + 8 + size > b.Length) ? b.Length - p - 8 : size;
                    int step = bits / 8;
                    float[] s = new float[len / step];
                    for (int i = 0; i < s.Length; i++)
                        s[i] = bits == 32 ? BitConverter.ToSingle(b, p + 8 + i * 4) : BitConverter.ToInt16(b, p + 8 + i * 2) / 32768f;
                    return s;
                }
                p += 8 + size;
            }
            return new float[0];
        }
    }

    /// <summary>
    /// Sound: AudioThread through StreamManager as MainForm joins it, and the time
    /// difference the debug overlay shows.
    /// </summary>
    public class AudioTests : IDisposable
    {
        private readonly string card = Path.Combine(Path.GetTempPath(), "AudioTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(card)) Directory.Delete(card, true);
        }

        [Fact]
        public void PlayWritesRecordedToneIntoWav()
        {
            // two records of 1 s each, 10 s apart: 2 s of tone, 440 Hz + 880 Hz at 0.5 each
            CardWriter.Write(card, 2);
            List<string> files = Directory.GetFiles(card, "*.bkt").OrderBy(f => f).ToList();

            StreamManager sm = new StreamManager();
            Assert.True(sm.AudioInit(), "no sound device: OpenAL was opened in this process before ALSOFT_CONF was set");
            sm.SoundFormat = ALFormat.MonoMuLawExt;
            sm.SetSoundVolume(1.0f);
            sm.LoadFiles(files);
            sm.SetPosition(0, 0, null, null, null);
            sm.Play();
            Thread.Sleep(3000);
            sm.Stop();
            sm.Release();

            int rate;
            float[] s = SoundCard.ReadWav(out rate);
            Assert.True(rate > 0 && s.Length > rate, "WAV file too short");
            // 10 ms windows holding sound
            int w = rate / 100;
            List<int> loud = Enumerable.Range(0, s.Length / w).Where(i => Enumerable.Range(i * w, w).Max(j => Math.Abs(s[j])) > 0.05).ToList();
            Assert.NotEmpty(loud);
            double seconds = (loud.Last() - loud.First() + 1) * w / (double)rate;
            // the recorded length, the 10 s between the records not waited
            Assert.InRange(seconds, 1.85, 2.15);
            Assert.InRange(loud.Count * w / (double)rate, 1.85, 2.15);
            float[] tone = s.Skip(loud.First() * w).Take((loud.Last() - loud.First() + 1) * w).ToArray();
            double rms = Math.Sqrt(tone.Average(x => (double)x * x));
            // two tones of amplitude 0.5: RMS 0.5
            Assert.InRange(rms, 0.4, 0.6);
        }

        [Fact]
        public void WithoutSoundDeviceAudioIsOffAndPlaybackGoesOn()
        {
            // the wave driver cannot create its file where a folder stands, so no device opens
            if (File.Exists(SoundCard.wavPath)) File.Delete(SoundCard.wavPath);
            Directory.CreateDirectory(SoundCard.wavPath);
            try
            {
                AudioThread at = new AudioThread(new List<int>() { 0, 1, 2, 3 });
                Assert.False(at.audioInit);
                Assert.Empty(at.sounds);

                at.SoundFormat = ALFormat.MonoMuLawExt;
                at.SetSoundVolume(0.25f);
                at.LoadFiles(new List<string>() { Path.Combine(card, "00000001.bkt") });
                at.SetPosition(0, 0);
                at.Play();
                at.Pause();
                at.DisableDecodeSounds(new List<int>() { 0 });
                at.EnableDecodeSounds(new List<int>() { 0 });
                at.Stop();
                at.Release();
            }
            finally
            {
                Directory.Delete(SoundCard.wavPath);
            }
        }

        [Fact]
        public void DecodeTimesBlocksBySampleFrames()
        {
            AudioThread at = new AudioThread(new List<int>() { 1 });
            try
            {
                Sound sound = at.sounds[1];
                // 0.2 s of 16-bit stereo, the default format, at 8000 Hz, blocks stamped 0.2 s apart
                byte[] block = new byte[6400];
                IntPtr ptr = Marshal.AllocHGlobal(block.Length);
                sound.Decode(block, ptr, block.Length, 8000, new Common.DateTimeMicrosecond(1000, 0));
                sound.Decode(block, ptr, block.Length, 8000, new Common.DateTimeMicrosecond(1000, 200000));
                Marshal.FreeHGlobal(ptr);

                Assert.Equal(200000u, sound.timeBlockFactUSecLast);
                Assert.Equal(0, sound.timeUnsyncBetwenSmpleAndReal);
                Assert.Equal(400, sound.timeAddSamples);
            }
            finally
            {
                at.Release();
            }
        }

        [Fact]
        public void ResetWaitsForBufferListLock()
        {
            AudioThread at = new AudioThread(new List<int>() { 1 });
            try
            {
                Sound sound = at.sounds[1];
                // the lock that Decode and Execute hold while they move buffers between the lists
                object bufListLock = typeof(Sound).GetField("bufListLock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sound);
                Thread reset = new Thread(sound.Reset);
                lock (bufListLock)
                {
                    reset.Start();
                    Assert.False(reset.Join(300), "Reset moved buffers while another thread held the list lock");
                }
                Assert.True(reset.Join(5000));
            }
            finally
            {
                at.Release();
            }
        }

        [Fact]
        public void MinusBorrowsSecond()
        {
            Common.DateTimeMicrosecond d = new Common.DateTimeMicrosecond(5, 200000).Minus(new Common.DateTimeMicrosecond(3, 700000));

            Assert.Equal(1u, d.Sec);
            Assert.Equal(500000u, d.Usec);
        }
    }
}
