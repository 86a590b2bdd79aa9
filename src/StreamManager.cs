/*
 * Runs playback by passing each call on to lists of video and audio threads, which the constructor
 * fills with one video thread and one audio thread, both over channels 0 to 3. Queries such as
 * position and the option getters read from the first thread in a list, while setters and commands
 * go to every thread. The constructor also links each Sound to the camera with the same channel
 * number and relays the video threads' stop events through its own stopEvent.
 */
using System;
using System.Collections.Generic;
using static ExpertM4.Common;

namespace ExpertM4
{
    public class StreamManager
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public List<VideoThread> videoThreads;
        private List<AudioThread> audioThreads;
        private volatile DateTimeMicrosecond timeRacing;
        private object racingSynchObj;

        /// <summary>
        /// Shared with the video thread built in the constructor.
        /// </summary>
        public DateTimeMicrosecondSunc dtmSync;

        //Опции минимизации потребления ресурсов на МИ
        public bool OmitFrames
        {
            // Getters read the first thread only; setters write all of them.
            get { return videoThreads[0].omitFrames; }
            set { foreach (VideoThread vt in videoThreads) vt.omitFrames = value; }
        }

        public bool DecodeOnlyVisibleCams
        {
            get { return videoThreads[0].decodeOnlyVisibleCams; }
            set { foreach (VideoThread vt in videoThreads) vt.decodeOnlyVisibleCams = value; }
        }
        //Опции минимизации потребления ресурсов на МИ

        public bool ImageDecodeYUV2RGBfromSWSCale
        {
            get { return videoThreads[0].imageDecodeYUV2RGBfromSWSCale; }
            set { foreach (VideoThread vt in videoThreads) vt.imageDecodeYUV2RGBfromSWSCale = value; }
        }

        public OpenTK.Audio.OpenAL.ALFormat SoundFormat
        {
            get { return audioThreads[0].SoundFormat; }
            // Applied to every audio thread, read back from the first.
            set { foreach (AudioThread at in audioThreads) at.SoundFormat = value; }
        }

        public StreamManager()
        {
            // Codecs are registered once, before any thread that decodes is created.
            SharpFFmpeg.FFmpeg.avcodec_register_all();
            dtmSync = new DateTimeMicrosecondSunc();

            videoThreads = new List<VideoThread>();
            videoThreads.Add( new VideoThread(new List<Int32>() { 0, 1, 2, 3 }, dtmSync) );
            
            audioThreads = new List<AudioThread>();
            audioThreads.Add( new AudioThread(new List<Int32>() { 0, 1, 2, 3 }) );
            
            // Has to come after both lists are filled, since it walks their contents.
            AssignAudioVideo();
            
            foreach( VideoThread vt in videoThreads ) vt.stopEvent += new EventHandler(OnStop);

            racingSynchObj = new object();

            logger.Debug("StreamManager create - OK");
        }

        /// <summary>
        /// Video threads are released before audio threads, and both lists end empty.
        /// </summary>
        public void Release()
        {
            logger.Debug("StreamManager release...");
            
            foreach (VideoThread vt in videoThreads) vt.Release();
            videoThreads.Clear();
            
            foreach (AudioThread at in audioThreads) at.Release();
            audioThreads.Clear();

            logger.Debug("StreamManager release - OK");
        }

        public void LoadFiles(List<String> fileNames)
        {
            foreach(VideoThread vt in videoThreads) vt.LoadFiles(fileNames);
            foreach(AudioThread at in audioThreads) at.LoadFiles(fileNames);
        }

        public event EventHandler stopEvent;

        /// <summary>
        /// Re-raised with this manager as sender, so subscribers never see the individual thread.
        /// </summary>
        private void OnStop(object sender, EventArgs e)
        {
            if (stopEvent != null) stopEvent(this, EventArgs.Empty);
        }

        public void Play()
        {
            foreach (VideoThread vt in videoThreads) vt.Play();
            foreach (AudioThread at in audioThreads) at.Play();
        }

        public void Pause()
        {
            foreach (VideoThread vt in videoThreads) vt.Pause();
            foreach (AudioThread at in audioThreads) at.Pause();
        }

        public void Stop()
        {
            foreach (VideoThread vt in videoThreads) vt.Stop();
            foreach (AudioThread at in audioThreads) at.Stop();
        }

        /// <summary>
        /// Video moves one frame first, then audio jumps to where the first video thread landed so
        /// sound follows the stepped picture; the file size is not used.
        /// </summary>
        public void StepOneFrame()
        {
            foreach (VideoThread vt in videoThreads) vt.StepOneFrame();

            int fn = 0;
            Int64 fp = 0, fs = 0;
            videoThreads[0].GetCurrentPos(ref fn, ref fp, ref fs);
            foreach (AudioThread at in audioThreads) at.SetPosition(fp, fn);
        }

        public void GetCurrentPos(ref Int32 fileNumInList, ref Int64 filePos, ref Int64 fileSize)
        {
            videoThreads[0].GetCurrentPos(ref fileNumInList, ref filePos, ref fileSize);
        }
        
        /// <summary>
        /// Video threads get the per-camera file numbers and positions; audio threads get only the
        /// shared position, passed position first.
        /// </summary>
        public void SetPosition(Int32 fileNumInList, Int64 filePos, DateTimeMicrosecond time, 
            Dictionary<Int32, Int32> camFN, Dictionary<Int32, Int64> camFP)
        {
            foreach (VideoThread vt in videoThreads) vt.SetPosition(filePos, fileNumInList, camFN, camFP);
            foreach(AudioThread at in audioThreads) at.SetPosition(filePos, fileNumInList);
        }

        public void DisableDecodeCams(List<Int32> cams)
        {
            foreach (VideoThread vt in videoThreads) vt.DisableDecodeCams(cams);
        }

        public void EnableDecodeCams(List<Int32> cams)
        {
            foreach (VideoThread vt in videoThreads) vt.EnableDecodeCams(cams);
        }

        public void DisableDecodeSounds(List<Int32> channels)
        {
            foreach (AudioThread at in audioThreads) at.DisableDecodeSounds(channels);
        }

        public void EnableDecodeSounds(List<Int32> channels)
        {
            foreach (AudioThread at in audioThreads) at.EnableDecodeSounds(channels);
        }

        public void SetSoundVolume(Single volume)
        {
            foreach (AudioThread a in audioThreads) a.SetSoundVolume(volume);
        }

        /// <summary>
        /// True only when every audio thread reports audioInit, and also true when there are none.
        /// </summary>
        public Boolean AudioInit()
        {
            foreach (AudioThread at in audioThreads) if (!at.audioInit) return false;
            return true;
        }

        /// <summary>
        /// Example: a Sound on channel 2 becomes cams[2].assignSound in each video thread that has
        /// a camera 2; a Sound whose channel has no camera stays unlinked.
        /// </summary>
        private void AssignAudioVideo()
        {
            foreach (VideoThread vt in videoThreads)
                foreach (AudioThread at in audioThreads)
                    foreach (Sound s in at.sounds.Values)
                        if (vt.cams.ContainsKey(s.soundChannel))
                            vt.cams[s.soundChannel].assignSound = s;
        }
    }
}
