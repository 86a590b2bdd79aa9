/*
 * Plays one audio channel through an OpenAL source fed from a fixed pool of buffers. Decode takes
 * a free buffer, uploads a block of PCM into it, queues it on the source and starts the source
 * again if it has stopped. Execute moves buffers the source has finished with back to the free
 * list and publishes counts of queued buffers and of underruns. Decode also tracks how block
 * durations line up with their timestamps. Reset stops the source, reclaims every queued buffer
 * and clears the timing, so the next Decode starts a new timeline.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static ExpertM4.Common;
using OpenTK.Audio.OpenAL;

namespace ExpertM4
{
    public class Sound
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Size of the buffer pool made in the constructor. No buffers are added later, so at most
        /// this many blocks are queued at once; at 45 ms per block that is about 2.9 s of audio.
        /// </summary>
        private const Int32 AUDIOBUF_COUNT = 64;
        public Int32 soundChannel;

        /// <summary>
        /// Guards both lists together with the source's queue and unqueue calls, so the order of
        /// bufferPlay keeps matching the source's own queue order.
        /// </summary>
        private object bufListLock;
        /// <summary>
        /// Buffers queued on the source, oldest first; the head is reclaimed first because OpenAL
        /// finishes buffers in queue order.
        /// </summary>
        private List<Int32> bufferPlay;
        /// <summary>
        /// Free buffers waiting for data; Decode takes from the front and Execute and Reset append
        /// at the back.
        /// </summary>
        private List<Int32> bufferNeedFilling;

        private Int32 sourceAudio;

        /// <summary>
        /// Used both for the frame size in Decode's duration math and for BufferData, so a change
        /// affects only blocks decoded after it.
        /// </summary>
        public volatile ALFormat soundFormat;

        private volatile Int32 soundActiveBufCount;
        private object soundActiveBufCount_SynchObj;

        private volatile Int32 soundEmptyBufCount;
        private object soundEmptyBufCount_SynchObj;

        /// <summary>
        /// Timestamps of the current and previous block; a null timeStamp marks the first block
        /// after construction or Reset.
        /// </summary>
        public Common.DateTimeMicrosecond timeStamp;
        public Common.DateTimeMicrosecond timeStampLast;
        public UInt32 timeBlockFactUSecLast;
        /// <summary>
        /// Computed duration of the previous block minus the timestamp gap to the current one, in
        /// microseconds; positive means audio arrives faster than it plays.
        /// </summary>
        public volatile Int32 timeUnsyncBetwenSmpleAndReal;
        private DateTimeMicrosecond timeFirstBlock;
        /// <summary>
        /// Milliseconds from the first block's timestamp to the current one.
        /// </summary>
        public volatile Int32 timeBetwenFirstBlok;

        /// <summary>
        /// Running total of decoded audio in milliseconds, truncated per block, so it can fall
        /// behind the microsecond figure.
        /// </summary>
        public volatile Int32 timeAddSamples;

        public Int32 SoundActiveBufCount // аудио буфера в активном состоянии - которые сейчас играют
        {
            get
            {
                lock (soundActiveBufCount_SynchObj) return soundActiveBufCount;
            }
        }

        /// <summary>
        /// Counts the times Execute, after reclaiming buffers, found the source stopped; only Reset
        /// clears it.
        /// </summary>
        public Int32 SoundEmptyBufCount
        {
            get
            {
                lock(soundEmptyBufCount_SynchObj) return soundEmptyBufCount;
            }
        }

        public Sound(Int32 soundChannel)
        {
            this.soundChannel = soundChannel;

            sourceAudio = AL.GenSource();
            logger.Debug("Создание источника звука[{0}] для канала [{1}]", sourceAudio, soundChannel);

            bufListLock = new object();
            bufferPlay = new List<int>();
            bufferNeedFilling = new List<int>();
            for (Int32 i = 0; i < AUDIOBUF_COUNT; i++)
            {
                Int32 bufferAudio = AL.GenBuffer();
                logger.Debug("Создание аудиобуфера [{0}] для канала [{1}]", bufferAudio, soundChannel);
                bufferNeedFilling.Add(bufferAudio);
            }

            soundFormat = ALFormat.Stereo16;

            soundActiveBufCount = 0;
            soundActiveBufCount_SynchObj = new object();
            
            soundEmptyBufCount = 0;
            soundEmptyBufCount_SynchObj = new object();

            timeUnsyncBetwenSmpleAndReal = 0;

            timeFirstBlock = null;
            timeBetwenFirstBlok = 0;

            timeAddSamples = 0;
        }

        public void Release()
        {
            AL.SourceStop(sourceAudio);
            AL.DeleteSource(sourceAudio);

            foreach (Int32 i in bufferNeedFilling) AL.DeleteBuffer(i);
            bufferNeedFilling.Clear();

            foreach (Int32 i in bufferPlay) AL.DeleteBuffer(i);
            bufferPlay.Clear();
        }

        /// <summary>
        /// The caller supplies ptrData, unmanaged memory of at least sizeData bytes; the block is
        /// staged there for BufferData, and sizeData must fit in Int32.
        /// </summary>
        public void Decode(Byte[] data, IntPtr ptrData, Int64 sizeData, Int32 frequrency, Common.DateTimeMicrosecond timeStamp)
        {
            // On the first block the previous timestamp equals the current one and the previous
            // duration is 0, so the gap is zero.
            if (this.timeStamp == null) 
            { 
                this.timeStamp = timeStamp;
                timeBlockFactUSecLast = 0;
            }
            this.timeStampLast = this.timeStamp;
            this.timeStamp = timeStamp;

            Common.DateTimeMicrosecond d = timeStamp.Minus(this.timeStampLast);
            // Example: previous block 45351 µs, timestamps 40000 µs apart, giving 5351.
            timeUnsyncBetwenSmpleAndReal = (Int32)((Double)timeBlockFactUSecLast - (Double)d.Usec);

            // Microseconds from sample frames over rate: a frame is 4 bytes in 16-bit stereo, 2 in
            // 16-bit mono or 8-bit stereo, 1 in 8-bit mono and G.711, e.g. 8000 bytes of 16-bit
            // stereo at 44100 give 45351.
            Int32 frameSize = soundFormat == ALFormat.Stereo16 ? 4 : (soundFormat == ALFormat.Mono16 || soundFormat == ALFormat.Stereo8) ? 2 : 1;
            timeBlockFactUSecLast = (UInt32)(sizeData / frameSize / (Double)frequrency * 1000000.0);

            if (timeFirstBlock == null) timeFirstBlock = timeStamp;

            timeBetwenFirstBlok = (Int32)(timeStamp - timeFirstBlock).TotalMilliseconds;

            // 8000 bytes of 16-bit stereo at 44100 adds 45.
            timeAddSamples += (Int32)(sizeData / frameSize / (Double)frequrency * 1000);

            Int32 bufferAudio = -1;

            // The timing fields above are already updated even when no buffer is free and the
            // block is dropped.
            lock (bufListLock)
            {
                if (this.bufferNeedFilling.Count > 0)
                {
                    bufferAudio = bufferNeedFilling[0];
                    bufferNeedFilling.RemoveAt(0);
                }
            }
            
            if (bufferAudio < 0) return;

            Marshal.Copy(data, 0, ptrData, (Int32)sizeData);

            AL.BufferData(bufferAudio, soundFormat, ptrData, (Int32)sizeData, frequrency);

            lock (bufListLock)
            {
                AL.SourceQueueBuffer(sourceAudio, bufferAudio);
                
                bufferPlay.Add(bufferAudio);
            }

            // A source with an empty queue stops, so after an underrun, or right after
            // construction, this starts playback again.
            ALSourceState source_state = AL.GetSourceState(sourceAudio);
            
            if (source_state == ALSourceState.Stopped) AL.SourcePlay(sourceAudio);
        }

        /// <summary>
        /// OpenAL reports processed buffers as the oldest in its queue, so the first
        /// BufferCountProcessed entries of bufferPlay are the ones to unqueue and return to the
        /// free list.
        /// </summary>
        public void Execute()
        {
            Int32 BufferCountProcessed = 0;
            Int32 BufferCountQueued = 0;

            lock (bufListLock)
            {
                AL.GetSource(sourceAudio, ALGetSourcei.BuffersProcessed, out BufferCountProcessed);
                AL.GetSource(sourceAudio, ALGetSourcei.BuffersQueued, out BufferCountQueued);

                if (BufferCountProcessed > 0)
                {
                    for (Int32 i = 0; i < BufferCountProcessed; i++)
                    {
                        this.bufferNeedFilling.Add(this.bufferPlay[i]);
                        AL.SourceUnqueueBuffer(this.sourceAudio);
                    }

                    this.bufferPlay.RemoveRange(0, BufferCountProcessed);

                    lock (soundEmptyBufCount_SynchObj)
                    {
                        // A source still stopped after its finished buffers were taken back has
                        // run dry, so an underrun is counted.
                        if (AL.GetSourceState(sourceAudio) == ALSourceState.Stopped) soundEmptyBufCount++;
                    }
                }

                AL.GetSource(sourceAudio, ALGetSourcei.BuffersProcessed, out BufferCountProcessed);

                AL.GetSource(sourceAudio, ALGetSourcei.BuffersQueued, out BufferCountQueued);

                lock (soundActiveBufCount_SynchObj)
                {
                    // Includes buffers still playing and any already processed since the query
                    // above.
                    soundActiveBufCount = BufferCountQueued;
                }
            }
        }

        public void Play()
        {
            AL.SourcePlay(sourceAudio);
        }

        public void Pause()
        {
            AL.SourcePause(sourceAudio);
        }
        public void Stop()
        {
            AL.SourceStop(sourceAudio);
        }
        public void Reset()
        {
            // Stopping first marks every queued buffer as processed, which lets all of them be
            // unqueued.
            AL.SourceStop(sourceAudio);

            Int32 BufferCountQueued = 0;
            lock (bufListLock)
            {
                AL.GetSource(sourceAudio, ALGetSourcei.BuffersQueued, out BufferCountQueued);

                // Under bufListLock, as in Decode and Execute, which change both lists on another
                // thread.
                for (Int32 i = 0; i < BufferCountQueued; i++)
                {
                    this.bufferNeedFilling.Add(this.bufferPlay[i]);
                    AL.SourceUnqueueBuffer(this.sourceAudio);
                }

                this.bufferPlay.RemoveRange(0, BufferCountQueued);
            }

            lock (soundActiveBufCount_SynchObj)
            {
                soundActiveBufCount = 0;
            }

            lock (soundEmptyBufCount_SynchObj)
            {
                soundEmptyBufCount = 0;
            }

            // Playing with an empty queue leaves the source stopped, so Decode's check restarts it
            // on the next block.
            AL.SourcePlay(this.sourceAudio);

            // A null timeStamp makes the next Decode treat its block as the first again.
            this.timeStamp = null;
            this.timeFirstBlock = null;
            this.timeBetwenFirstBlok = 0;
            this.timeAddSamples = 0;
        }

        
    }
}
