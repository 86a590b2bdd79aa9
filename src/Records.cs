/*
 * Reads and rebuilds the bookkeeping files of a folder of numbered .bkt data files: bktmgr.udf
 * with its list of basket entries, bkt_rec_info.udf with one header, and one .idx key-frame index
 * per basket. Each loader opens its file read-only and passes a running position fpos through the
 * Basket read helpers. It closes the stream on every return path after opening. ComputeRecordList
 * takes loaded indexes in list order and cuts their key-frame timestamps into continuous
 * recordings wherever neighbouring frames differ by more than brokenRecordsTimeSec or a file has
 * no frames. RecoveryAllDataFromBkt rewrites all three kinds of file from the .bkt files alone,
 * using RecoveryIdxFromBkt to scan each one for I-frames.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;

namespace ExpertM4
{
    using Logger = NLog.Logger;
    using System.Runtime.InteropServices;

    static public class Records
    {
        private static readonly Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Largest gap, in seconds, between neighbouring key frames that still counts as one
        /// recording; a larger gap in either direction starts a new one.
        /// </summary>
        private const double brokenRecordsTimeSec = 5; 

        /// <summary>
        /// One loaded .idx file: its header and its key-frame entries in file order.
        /// </summary>
        public class FileIDX
        {
            public Basket.FileHeaderIDX fileHeader;
            public List<Basket.IndexData> indexs;

            public FileIDX()
            {
                fileHeader = new Basket.FileHeaderIDX();
                indexs = new List<Basket.IndexData>();
            }
        }

        /// <summary>
        /// One continuous recording. The NumFileInList fields index the FileIDX list given to
        /// ComputeRecordList, and the PositionIndex fields index that file's indexs list; both ends
        /// are inclusive.
        /// </summary>
        public class Record
        {
            public Common.DateTimeMicrosecond startTime;
            public Common.DateTimeMicrosecond endTime;
            public TimeSpan duration;

            public int startIndexNumFileInList;
            public int startIndexPositionIndex;
            public int endIndexNumFileInList;
            public int endIndexPositionIndex;

            /// <summary>
            /// Set to -1 on every path in ComputeRecordList.
            /// </summary>
            public long endFilePosition;  

            public Record()
            {
            }
        }

        /// <summary>
        /// Only IOException, which includes a file that does not exist, becomes false here; other
        /// open errors propagate. records is cleared only once the header reads, so a bad header
        /// leaves the caller's list untouched, while a bad entry leaves it partly filled and
        /// returns false.
        /// </summary>
        public static bool LoadBktMgrUdfFile(string fileName, ref Basket.FileHeaderBktmgrUDF fileHeader, ref List<Basket.DataBktmgrUDF> records)
        {

            FileStream fs;
            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                
            }
            catch (System.IO.IOException exc)
            {
                logger.Error("LoadBktMgrUdfFile: Не удалось открыть файл [{0}]. Exception[{1}]", fileName, exc.Message);
                return false;
            }


            long fpos = 0;
            if (!Basket.ReadFileHeaderBktmgrUDF(fs, ref fpos, ref fileHeader))
            {
                logger.Warn("LoadBktMgrUdfFile: Не удалось прочесть заголовок bktmgr.udf [{0}]", fpos);
                fs.Close();
                return false;
            }

            records.Clear();
            uint count = fileHeader.bkt_count;
            // Post-decrement runs the body exactly bkt_count times: for 3 the body sees count 2,
            // 1, 0. The logged count is therefore the number of entries still left after the
            // failing one.
            while (count-- > 0)
            {
                Basket.DataBktmgrUDF record = new Basket.DataBktmgrUDF();
                if (!Basket.ReadDataBktmgrUDF(fs, ref fpos, ref record))
                {
                    logger.Warn("LoadBktMgrUdfFile: Не удалось прочесть очередную запись bktmgr.udf. filePos[{0}], (bkt_count--)[{1}]", fpos, count);
                    fs.Close();
                    return false;
                }
                records.Add(record);
            }

            fs.Close();

            logger.Debug("LoadBktMgrUdfFile - OK, записей {0}", records.Count);
            return true;
        }


        /// <summary>
        /// Reads only the header; any bytes after it are ignored.
        /// </summary>
        public static bool LoadBktRecInfoUdfFile(string fileName, ref Basket.FileHeaderBktrecinfoUDF fileHeader)
        {
            FileStream fs;
            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);

            }
            catch (System.IO.IOException exc)
            {
                logger.Error("LoadBktRecInfoUdfFile: Не удалось открыть файл [{0}]. Exception[{1}]", fileName, exc.Message);
                return false;
            }

            long fpos = 0;
            if (!Basket.ReadFileHeaderBktrecinfoUDF(fs, ref fpos, ref fileHeader))
            {
                logger.Warn("LoadBktRecInfoUdfFile: Не удалось прочесть заголовок bkt_rec_info.udf [{0}]", fpos);
                fs.Close();
                return false;
            }

            fs.Close();

            return true;
        }


        /// <summary>
        /// Returns null when the file cannot be opened, the header fails, or an entry fails before
        /// the end of the file.
        /// </summary>
        public static FileIDX LoadIdxFile(string fileName)
        {
            FileStream fs;
            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
    
            }
            catch (System.IO.IOException exc)
            {
                logger.Error("LoadIdxFile: Не удалось открыть файл [{0}]. Exception[{1}]", fileName, exc.Message);
                return null;
            }

            FileIDX fileIDX = new FileIDX();

            long fpos = 0;
            if (!Basket.ReadFileHeaderIDX(fs, ref fpos, ref fileIDX.fileHeader))
            {
                logger.Warn("LoadIdxFile: Не удалось прочесть заголовок [{0}]", fpos);
                fs.Close();
                return null;
            }

            // The header's unsigned count is cast to int; a value above int.MaxValue turns
            // negative and no entries are read.
            int count = (int)fileIDX.fileHeader.count;

            while (count-- > 0)
            {
                Basket.IndexData idx = new Basket.IndexData();
                if (!Basket.ReadIndexDataIDX(fs, ref fpos, ref idx))
                {
                    // A failed read at or past the end of the stream means the header promised
                    // more entries than the file holds; the entries read so far are kept and
                    // returned.
                    if (fpos >= fs.Length)
                    {
                        break;
                    }
                    logger.Warn("LoadIdxFile: Не удалось прочесть очередную запись. filePos[{0}]", fpos);
                    fs.Close();
                    return null;
                }

                fileIDX.indexs.Add(idx);
            }

            fs.Close();

            logger.Debug("LoadIdxFile - OK, записей {0}", fileIDX.indexs.Count);
            return fileIDX;
        }


        private static void CorrectEndPosition(ref List<FileIDX> filesIdx, string pathDir)
        {
        }


        /// <summary>
        /// Returns null when the list or its first file is empty. The walk keeps (fileI, frameI) on
        /// the frame being tested and (prevFileI, prevFrameI, prevTime) on the last frame accepted
        /// into the open record. Each record closes at that last accepted frame.
        /// </summary>
        public static List<Record> ComputeRecordList(List<FileIDX> filesIdx, string pathDir)
        {
            logger.Debug("Формирование списка записей");



            if ((filesIdx.Count == 0) || (filesIdx[0].indexs.Count == 0))
            {
                logger.Warn("ComputeRecordList: Списки ключевых кадров пусты");
                return null;
            }

            List<Record> records = new List<Record>();

            Record record = null;
            int fileI = 0;
            int frameI = 0;
            Common.DateTimeMicrosecond prevTime = null;
            int prevFileI = 0;
            int prevFrameI = 0;

            // Each pass opens a record if none is open, then either closes it or accepts the frame
            // and advances. Frames at 10, 11, 12, 20 and 21 s in one file give a record from 10 to
            // 12 (frames 0 to 2). At frame 3 the 8 s gap closes it without advancing, so the next
            // pass opens a record from 20 to 21 at that same frame.
            while (true) {
                // формируем запись
                if (record == null)
                {
                    record = new Record();
                    // Reading the frame here relies on fileI pointing at a file with frames; the
                    // empty-file branch below moves past empty files before a new record is
                    // opened.
                    record.startTime = new Common.DateTimeMicrosecond(filesIdx[fileI].indexs[frameI].ts);
                    record.startIndexNumFileInList = fileI;
                    record.startIndexPositionIndex = frameI;

                    // сохраняем предыдущие данные
                    prevTime = record.startTime;
                    prevFileI = fileI;
                    prevFrameI = frameI;

                    logger.Trace("Новая запись: {0} fileI[{1}] frameI[{2}]", record.startTime.ToString(), fileI, frameI);
                }


                // An empty file closes the open record on the last good frame, and the walk goes on
                // at the next file that has frames.
                if (filesIdx[fileI].indexs.Count == 0)
                {
                    // An empty file splits the recording even when the frames on either side of it
                    // are close in time.
                    record.endTime = prevTime;
                    record.endIndexNumFileInList = prevFileI;
                    record.endIndexPositionIndex = prevFrameI;
                    record.endFilePosition = -1;
                    record.duration = record.endTime - record.startTime;

                    logger.Trace("Новая запись (пустой индексный файл ключевых кадров): {0} - {1} fileI[{2}] frameI[{3}]", record.startTime.ToString(), record.endTime.ToString(), prevFileI, prevFrameI);
                    records.Add(record);
                    record = null;

                    // Also skips every empty file that follows; if no file with frames remains,
                    // the loop ends with all records already added.
                    do
                    {
                        fileI++;
                    }
                    while (fileI < filesIdx.Count && filesIdx[fileI].indexs.Count == 0);
                    frameI = 0;
                    if (fileI >= filesIdx.Count) break;
                    continue;
                }

                Common.DateTimeMicrosecond frameTime = new Common.DateTimeMicrosecond(filesIdx[fileI].indexs[frameI].ts);

                // новая запись после обрыва
                if (Math.Abs((frameTime - prevTime).TotalSeconds) > brokenRecordsTimeSec)
                {
                    // Math.Abs makes a backward jump in time split the record too. The frame is
                    // not advanced, so it opens the next record on the following pass.
                    record.endTime = prevTime;
                    record.endIndexNumFileInList = prevFileI;
                    record.endIndexPositionIndex = prevFrameI;
                    record.endFilePosition = -1;
                    record.duration = record.endTime - record.startTime;

                    logger.Trace("Новая запись (разрыв времени кадров): {0} - {1} fileI[{2}] frameI[{3}]", record.startTime.ToString(), record.endTime.ToString(), prevFileI, prevFrameI);
                    records.Add(record);
                    record = null;
                }
                else
                {
                    // Accepting the frame moves the record's provisional end onto it.
                    prevTime = frameTime;
                    prevFileI = fileI;
                    prevFrameI = frameI;


                    // это ПОСЛЕДНИЙ кадр (записи)
                    if ((fileI == filesIdx.Count - 1) && (frameI == filesIdx[fileI].indexs.Count - 1)) {

                        // The final frame of the final file closes the last record; a record
                        // holding only one frame gets zero duration.
                        record.endTime = new Common.DateTimeMicrosecond(filesIdx[fileI].indexs[frameI].ts);
                        record.endIndexNumFileInList = fileI;
                        record.endIndexPositionIndex = frameI;
                        record.endFilePosition = -1;
                        record.duration = record.endTime - record.startTime;
                        logger.Trace("Новая запись (конец списка кадров): {0} - {1} fileI[{2}] frameI[{3}]", record.startTime.ToString(), record.endTime.ToString(), fileI, frameI);

                        records.Add(record);
                        record = null;
                        break;
                    }

                    frameI++;
                    // When a file runs out, the walk moves to frame 0 of the next file; an empty
                    // next file is passed over by the check above.
                    if (frameI >= filesIdx[fileI].indexs.Count)
                    {
                        fileI++;
                        frameI = 0;
                    }
                }

            }



            CorrectEndPosition(ref filesIdx, pathDir);

            logger.Debug("Формирование списка записей - OK, записей {0}", records.Count);
            return records;
        }


        /// <summary>
        /// Rebuilds key-frame entries by walking a .bkt file frame by frame. Each frame has a
        /// stream header, then a specific header for video or audio, then framesize bytes, and the
        /// next frame starts right after those bytes. Returns null if the file cannot be opened or
        /// its header fails; otherwise it returns the entries found so far, also when the walk
        /// stops early.
        /// </summary>
        public static List<Basket.IndexData> RecoveryIdxFromBkt(string fileName)
        {
            FileStream fs;
            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);

            }
            catch (System.IO.IOException exc)
            {
                logger.Error("RecoveryIdxFromBkt: Не удалось открыть файл [{0}]. Exception[{1}]", fileName, exc.Message);
                return null;
            }

            List<Basket.IndexData> indexs = new List<Basket.IndexData>();

            long fpos = 0;
            Basket.FileHeaderBKT fileHeader = new Basket.FileHeaderBKT();
            if (!Basket.ReadFileHeaderBKT(fs, ref fpos, ref fileHeader))
            {
                logger.Warn("RecoveryIdxFromBkt: Не удалось прочесть заголовок [{0}]", fpos);
                fs.Close();
                return null;
            }

            long? nextPos = null;
            Basket.StreamHeaderBKT sh = new Basket.StreamHeaderBKT();
            Basket.SpecifyHeaderVideoBKT shv = new Basket.SpecifyHeaderVideoBKT();
            Basket.SpecifyHeaderAudioBKT sha = new Basket.SpecifyHeaderAudioBKT();


            do
            {
                if (nextPos != null)
                {
                    fpos = (long)nextPos;
                }

                // Start of this frame's stream header; stored as the entry's fpos, so the index
                // points at the header rather than at the payload.
                long lastFPos = fpos;
                if (!Basket.ReadStreamHeaderBKT(fs, ref fpos, ref sh))
                {
                    // данные в конце файла не читаются как заголовок кадра - завершаем разбор
                    break;
                }

                // Ids other than video and audio read no specific header and are passed over by
                // framesize alone.
                switch (sh.id)
                {
                    case Basket.EnumStreamHeaderBKT.video:
                        if (!Basket.ReadSpecifyHeaderVideoBKT(fs, ref fpos, ref shv))
                        {
                            // иначе рассинхронизация потоков
                            MessageBox.Show("Не удалось прочесть уточняющий заголовок видео потока.\nСмотрите лог", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            // A failed specific header shows a warning box and stops the scan,
                            // returning the I-frames already collected.
                            fs.Close();
                            return indexs;
                        }
                        if (sh.frametype == Basket.frametype_enum.FT_IFRAME)
                        {
                            Basket.IndexData idx = new Basket.IndexData();
                            idx.id = 0;
                            idx.ts = sh.ts;
                            // The cast to uint keeps only the low 32 bits of offsets in files
                            // larger than 4 GiB.
                            idx.fpos = (uint)lastFPos;
                            idx.ch = sh.ch;
                            idx.width = shv.width;
                            idx.height = shv.height;
                            idx.capMode = shv.capMode;

                            indexs.Add(idx);
                        }
                        break;

                    case Basket.EnumStreamHeaderBKT.audio:
                        if (!Basket.ReadSpecifyHeaderAudioBKT(fs, ref fpos, ref sha))
                        {
                            // иначе рассинхронизация потоков
                            MessageBox.Show("Не удалось прочесть уточняющий заголовок аудио потока.\nСмотрите лог", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            fs.Close();
                            return indexs;
                        }
                        break;
                }

                // For example, headers ending at 1000 with framesize 500 put the next frame at
                // 1500. A value equal to the file length still passes, and the next header read
                // then fails and ends the loop.
                nextPos = fpos + sh.framesize;

                // A frame that runs past the end stops the walk; an I-frame entry already added
                // for it stays in the list.
                if (nextPos > fs.Length)
                {
                    // последний фрейм неполный
                    nextPos = null;
                }

            }
            while (nextPos != null);

            fs.Close();
            return indexs;
        }

        /// <summary>
        /// Rebuilds bktmgr.udf, bkt_rec_info.udf and every .idx in dir from the .bkt files found
        /// there, overwriting existing ones. Each structure is written by marshalling it into
        /// unmanaged memory of Marshal.SizeOf bytes and copying those bytes to the file.
        /// </summary>
        public static void RecoveryAllDataFromBkt(string dir)
        {
            List<string> bktFiles = Directory.EnumerateFiles(dir, "*.bkt").ToList();
            List<int> lbid = new List<int>();
            foreach (string bktFile in bktFiles)
            {
                string sbid = Path.GetFileNameWithoutExtension(bktFile);
                // Every .bkt name must be a decimal number; any other name makes Convert.ToInt32
                // throw before anything is written.
                int ibid = Convert.ToInt32(sbid);
                lbid.Add(ibid);
            }
            // Ascending ids set the entry order in bktmgr.udf and put the highest id last.
            lbid.Sort();

            // заголовок
            {
                Basket.FileHeaderBktmgrUDF fileHeader = new Basket.FileHeaderBktmgrUDF();
                // The header and entry ids are written as the loaders expect them.
                fileHeader.id = Basket.UDF_HEADER_ID;
                // The entry count equals the number of .bkt files found.
                fileHeader.bkt_count = (uint)lbid.Count;
                int szFileHeader = Marshal.SizeOf(fileHeader);
                IntPtr headerP = Marshal.AllocHGlobal(szFileHeader);
                byte[] headerBuf = new byte[szFileHeader];
                Marshal.StructureToPtr(fileHeader, headerP, true);
                Marshal.Copy(headerP, headerBuf, 0, szFileHeader);

                using (System.IO.FileStream fs = new System.IO.FileStream(dir + @"\bktmgr.udf", System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    fs.Write(headerBuf, 0, szFileHeader);
                    Basket.DataBktmgrUDF record = new Basket.DataBktmgrUDF();
                    int szRecord = Marshal.SizeOf(record);
                    // One unmanaged buffer and one byte array are reused for every entry; only bid
                    // changes between writes.
                    IntPtr recordP = Marshal.AllocHGlobal(szRecord);
                    byte[] recordBuf = new byte[szRecord];
                    foreach (int bid in lbid)
                    {
                        record.id = Basket.UDF_DATAHEADER_ID;
                        record.bid = (uint)bid;
                        record.save_flag = Basket.save_flag_enum.SF_FULL;
                        Marshal.StructureToPtr(record, recordP, true);
                        Marshal.Copy(recordP, recordBuf, 0, szRecord);
                        fs.Write(recordBuf, 0, szRecord);
                    }
                    recordBuf = null;
                    Marshal.FreeHGlobal(recordP);
                    fs.Close();
                }

                headerBuf = null;
                Marshal.FreeHGlobal(headerP);
            }

            // заголовок
            {
                Basket.FileHeaderBktrecinfoUDF fileHeader = new Basket.FileHeaderBktrecinfoUDF();
                // Marked SF_FULL, the same flag written for every entry in bktmgr.udf.
                fileHeader.save_flag = Basket.save_flag_enum.SF_FULL;
                // Takes the highest id as the current basket. An empty folder makes the list empty
                // and this index throws.
                fileHeader.bid = (uint)lbid[lbid.Count - 1];
                int szFileHeader = Marshal.SizeOf(fileHeader);
                IntPtr headerP = Marshal.AllocHGlobal(szFileHeader);
                byte[] headerBuf = new byte[szFileHeader];
                Marshal.StructureToPtr(fileHeader, headerP, true);
                Marshal.Copy(headerP, headerBuf, 0, szFileHeader);

                using (System.IO.FileStream fs = new System.IO.FileStream(dir + @"\bkt_rec_info.udf", System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    fs.Write(headerBuf, 0, szFileHeader);
                    fs.Close();
                }

                headerBuf = null;
                Marshal.FreeHGlobal(headerP);
            }

            // кадры
            foreach (int bid in lbid)
            {
                // Names are rebuilt with eight zero-padded digits, so id 42 gives 00000042.bkt. A
                // .bkt named with fewer digits, such as 42.bkt, is then not found and its .idx
                // gets no entries.
                string bktName = string.Format(@"{0}\{1:00000000}.bkt", dir, bid);
                string idxName = string.Format(@"{0}\{1:00000000}.idx", dir, bid);

                // open & read bkt file, make and fill idx file; one that cannot be read gets an empty idx
                List<Basket.IndexData> indexs = RecoveryIdxFromBkt(bktName) ?? new List<Basket.IndexData>();

                // кол-во записей в файле индексов
                Basket.FileHeaderIDX idxFileHeader = new Basket.FileHeaderIDX();
                idxFileHeader.id = Basket.IDX_HEADER_ID;
                idxFileHeader.bid = (uint)bid;
                // Number of I-frames found; zero when the scan returned nothing.
                idxFileHeader.count = (uint)indexs.Count;

                // writing file
                using (System.IO.FileStream fs = new System.IO.FileStream(idxName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    int szidxFileHeader = System.Runtime.InteropServices.Marshal.SizeOf(idxFileHeader);
                    IntPtr idxFileHeaderP = System.Runtime.InteropServices.Marshal.AllocHGlobal(szidxFileHeader);
                    byte[] idxFileHeaderBuf = new byte[szidxFileHeader];
                    System.Runtime.InteropServices.Marshal.StructureToPtr(idxFileHeader, idxFileHeaderP, true);
                    System.Runtime.InteropServices.Marshal.Copy(idxFileHeaderP, idxFileHeaderBuf, 0, szidxFileHeader);
                    fs.Write(idxFileHeaderBuf, 0, szidxFileHeader);
                    idxFileHeaderBuf = null;
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(idxFileHeaderP);

                    // The size comes from the type, so the buffer exists even when indexs is empty
                    // and only the header gets written.
                    int szIndex = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Basket.IndexData));
                    IntPtr idxIndexP = System.Runtime.InteropServices.Marshal.AllocHGlobal(szIndex);
                    byte[] idxIndexBuf = new byte[szIndex];
                    foreach (Basket.IndexData index in indexs)
                    {
                        System.Runtime.InteropServices.Marshal.StructureToPtr(index, idxIndexP, true);
                        System.Runtime.InteropServices.Marshal.Copy(idxIndexP, idxIndexBuf, 0, szIndex);
                        fs.Write(idxIndexBuf, 0, szIndex);
                    }
                    idxIndexBuf = null;
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(idxIndexP);
                }
            }

        }
    }
}
