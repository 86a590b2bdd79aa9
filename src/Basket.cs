using NLog;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ExpertM4
{
    //
    #region Basket

    public static class Basket
    {
        //
        #region Logger
        /// <summary>
        /// Объект для логгирования
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        #endregion

        //
        #region methods
        #region BKT

        /// <summary>
        /// BKT файл корзины
        /// </summary>
        public const uint BKT_HEADER_ID = 0xC0000001;

        #region Read
        /// <summary>
        /// Считывает заголовок из файла корзины
        /// </summary>
        /// <param name="file">файл</param>
        /// <param name="filePos">Позиция в файле с которой начинается заголовок</param>
        /// <param name="fileHeader">Заголовок файла</param>
        /// <returns>false - ошибка (ошибки в логе)</returns>
        public static bool ReadFileHeaderBKT(FileStream file, ref long filePos, ref FileHeaderBKT fileHeader)
        {
            // Header readers ignore the incoming filePos and always start at offset 0. On return,
            // filePos is the offset just past the header, so later reads can continue from there.
            file.Seek(0, SeekOrigin.Begin);
            // Checking the length first means a short or empty file is reported as too small
            // rather than as a partial read. With Pack = 1 the size is 20 + 128 + 12 = 160 bytes.
            if (file.Length < Marshal.SizeOf(typeof(FileHeaderBKT)))
            {
                logger.Warn("ReadFileHeaderBKT: Размер файла[{0}] меньше размера заголовка[{1}]", file.Length, Marshal.SizeOf(typeof(FileHeaderBKT)));
                return false;
            }

            var buff = new byte[Marshal.SizeOf(typeof(FileHeaderBKT))];
            var readLen = file.Read(buff, 0, buff.Length);
            // filePos is updated before the length check, so even after a failed read it points to
            // where the stream actually stopped.
            filePos = file.Position;
            if (readLen != buff.Length)
            {
                logger.Warn("ReadFileHeaderBKT: Не удалось прочитать все данные. [{0}] из [{1}]", readLen, buff.Length);
                return false;
            }


            // запись в структуру
            var intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FileHeaderBKT)));
            Marshal.Copy(buff, 0, intPtr, buff.Length);
            // PtrToStructure fills the object it is given, so the caller must pass a non-null
            // FileHeaderBKT instance. The ref only lets the caller see the same object.
            Marshal.PtrToStructure(intPtr, fileHeader);
            // The unmanaged copy is needed only for the unmarshal and is freed at once. An
            // exception in Copy or PtrToStructure would skip this free.
            Marshal.FreeHGlobal(intPtr);

            // проверка идентификатора заголовка файла
            if (fileHeader.id != BKT_HEADER_ID)
            {
                logger.Warn("ReadFileHeaderBKT: Не верный идентификатор заголовка. [0x{0}]", fileHeader.id.ToString("X4"));
                return false;
            }

            return true;
        }


        /// <summary>
        /// Считывает заголовок потока
        /// </summary>
        /// <param name="file">файл</param>
        /// <param name="filePos">Позиция в файле с которой надо начать считывание</param>
        /// <param name="streamHeader">Заголовок потока</param>
        /// <returns>false - ошибка (ошибки в логе)</returns>
        public static bool ReadStreamHeaderBKT(FileStream file, ref long filePos, ref StreamHeaderBKT streamHeader)
        {
            // Seeks only when the stream is not already at filePos. Sequential calls that pass
            // back the returned filePos then avoid a seek.
            if (filePos != file.Position)
                file.Seek(filePos, SeekOrigin.Begin);

            // 44 bytes with Pack = 1: seven uint fields, the 8-byte T_TIMESTAMP, and two int
            // coordinates.
            var buff = new byte[Marshal.SizeOf(typeof(StreamHeaderBKT))];
            var readLen = file.Read(buff, 0, buff.Length);
            filePos = file.Position;
            if (readLen != buff.Length)
            {
                logger.Warn("ReadStreamHeaderBKT: Не удалось прочитать все данные. [{0}] из [{1}]", readLen, buff.Length);
                return false;
            }

            // запись в структуру
            var intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(StreamHeaderBKT)));
            Marshal.Copy(buff, 0, intPtr, buff.Length);
            Marshal.PtrToStructure(intPtr, streamHeader);
            Marshal.FreeHGlobal(intPtr);

            // проверка сигнатуры типа информации
            if ((streamHeader.id != EnumStreamHeaderBKT.video) && (streamHeader.id != EnumStreamHeaderBKT.audio))
            {
                logger.Warn("ReadStreamHeaderBKT: Не ожидаемая сигнатура заголовка[{0}].", streamHeader.id);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Считывает дополнительный видеозаголовок
        /// </summary>
        /// <param name="file">файл</param>
        /// <param name="filePos">Позиция в файле с которой надо начать считывание</param>
        /// <param name="specifyHeader">Видеодополнительнный заголовок</param>
        /// <returns>false - ошибка (ошибки в логе)</returns>
        public static bool ReadSpecifyHeaderVideoBKT(FileStream file, ref long filePos, ref SpecifyHeaderVideoBKT specifyHeader)
        {
            if (filePos != file.Position)
                file.Seek(filePos, SeekOrigin.Begin);

            // 40 bytes with Pack = 1. The VariantBool takes 2 bytes and camName takes 16
            // single-byte chars.
            var buff = new byte[Marshal.SizeOf(typeof(SpecifyHeaderVideoBKT))];
            var readLen = file.Read(buff, 0, buff.Length);
            filePos = file.Position;
            if (readLen != buff.Length)
            {
                logger.Warn("ReadSpecifyHeaderVideoBKT: Не удалось прочитать все данные. [{0}] из [{1}]", readLen, buff.Length);
                return false;
            }

            // запись в структуру
            var intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SpecifyHeaderVideoBKT)));
            Marshal.Copy(buff, 0, intPtr, buff.Length);
            Marshal.PtrToStructure(intPtr, specifyHeader);
            Marshal.FreeHGlobal(intPtr);

            // No signature check here. Any 40 bytes are accepted as a video header, so the caller
            // must position filePos correctly.
            return true;
        }


        /// <summary>
        /// Считывает дополнительный аудиозаголовок
        /// </summary>
        /// <param name="file">файл</param>
        /// <param name="filePos">Позиция в файле с которой надо начать считывание</param>
        /// <param name="specifyHeader">дополнительнный заголовок</param>
        /// <returns>false - ошибка (ошибки в логе)</returns>
        public static bool ReadSpecifyHeaderAudioBKT(FileStream file, ref long filePos, ref SpecifyHeaderAudioBKT specifyHeader)
        {
            if (filePos != file.Position)
                file.Seek(filePos, SeekOrigin.Begin);

            // 24 bytes: six uint fields.
            var buff = new byte[Marshal.SizeOf(typeof(SpecifyHeaderAudioBKT))];
            var readLen = file.Read(buff, 0, buff.Length);
            filePos = file.Position;
            if (readLen != buff.Length)
            {
                logger.Warn("ReadSpecifyHeaderAudioBKT: Не удалось прочитать все данные. [{0}] из [{1}]", readLen, buff.Length);
                return false;
            }

            // запись в структуру
            var intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SpecifyHeaderAudioBKT)));
            Marshal.Copy(buff, 0, intPtr, buff.Length);
            Marshal.PtrToStructure(intPtr, specifyHeader);
            Marshal.FreeHGlobal(intPtr);

            // Like the video header, the content is not validated, only the length read.
            return true;
        }


        /// <summary>
        /// Считывает данные из файла корзины
        /// </summary>
        /// <param name="file">файл</param>
        /// <param name="filePos">Позиция в файле с которой надо начать считывание</param>
        /// <param name="dataSize">Размер данных которые надо прочитать</param>
        /// <param name="data">Прочитанные данные</param>
        /// <returns>false - ошибка (ошибки в логе)</returns>
        public static bool ReadData(FileStream file, ref long filePos, uint dataSize, ref byte[] data)
        {
            if (filePos != file.Position)
                file.Seek(filePos, SeekOrigin.Begin);

            // This check keeps dataSize within int range before the cast below, because an array
            // length never exceeds int.MaxValue. A dataSize of 0 reads nothing and returns true.
            if (dataSize > data.Length)
            {
                logger.Warn("ReadData: Размер[{0}] больше чем может вместить буфер[{1}]", dataSize, data.Length);
                return false;
            }

            // Only the first dataSize bytes of data are overwritten. Bytes beyond that keep their
            // earlier contents.
            var readLen = file.Read(data, 0, (int)dataSize);
            filePos = file.Position;
            if (readLen != dataSize)
            {
                logger.Warn("ReadData: Не удалось прочитать все данные. [{0}] из [{1}]", readLen, dataSize);
                return false;
            }

            return true;
        }
        #endregion

        #endregion

        #region IDX

        /// <summary>
        /// IDX индексный файл
        /// </summary>
        public const uint IDX_HEADER_ID = 0xF0000001;

        #region Read
        /// <summary>
        /// Считывает заголовок индексного файла
        /// </summary>
        /// <param name="file">Файл</param>
        /// <param name="filePos">Позиция в файле с которой надо начать считывание</param>
        /// <param name="fileHeader">Заголовок</param>
        /// <returns>false - ошибка (ошибки в логе)</returns>
        public static bool ReadFileHeaderIDX(FileStream file, ref long filePos, ref FileHeaderIDX fileHeader)
        {
            // Always reads from offset 0. The header is 144 bytes: three uint fields, the 128-byte
            // ts array and the reserved uint.
            file.Seek(0, SeekOrigin.Begin);
            var len = Marshal.SizeOf(typeof(FileHeaderIDX));
            if (file.Length < len)
            {
                logger.Warn("ReadFileHeaderIDX: Размер файла[{0}] меньше размера заголовка[{1}]", file.Length, len);
                return false;
            }

            var buff = new byte[len];
            var readLen = file.Read(buff, 0, buff.Length);
            filePos = file.Position;
            if (readLen != buff.Length)
            {
                logger.Warn("ReadFileHeaderIDX: Не удалось прочитать все данные. [{0}] из [{1}]", readLen, buff.Length);
                return false;
            }

            // запись в структуру
            var intPtr = Marshal.AllocHGlobal(len);
            Marshal.Copy(buff, 0, intPtr, buff.Length);
            Marshal.PtrToStructure(intPtr, fileHeader);
            Marshal.FreeHGlobal(intPtr);

            // проверка идентификатора заголовка файла
            if (fileHeader.id != IDX_HEADER_ID)
            {
                logger.Warn("ReadFileHeaderIDX: Не верный идентификатор заголовка. [0x{0}]", fileHeader.id.ToString("X4"));
                return false;
            }

            return true;
        }


        /// <summary>
        /// Считывает данные индекса
        /// </summary>
        /// <param name="file">Файл</param>
        /// <param name="filePos">Позиция в файле с которой надо начать считывание</param>
        /// <param name="indexData">Считанные данные</param>
        /// <returns>false - ошибка (ошибки в логе)</returns>
        public static bool ReadIndexDataIDX(FileStream file, ref long filePos, ref IndexData indexData)
        {
            if (filePos != file.Position)
                file.Seek(filePos, SeekOrigin.Begin);

            // One index record is 44 bytes with Pack = 1. Records are read one after another by
            // passing back the returned filePos.
            var len = Marshal.SizeOf(typeof(IndexData));
            var buff = new byte[len];
            var readLen = file.Read(buff, 0, buff.Length);
            filePos = file.Position;
            if (readLen != buff.Length)
            {
                logger.Warn("ReadIndexDataIDX: Не удалось прочитать все данные. [{0}] из [{1}]", readLen, buff.Length);
                return false;
            }

            // запись в структуру
            var intPtr = Marshal.AllocHGlobal(len);
            Marshal.Copy(buff, 0, intPtr, buff.Length);
            Marshal.PtrToStructure(intPtr, indexData);
            Marshal.FreeHGlobal(intPtr);

            // The record id is not checked against the stream signatures here.
            return true;
        }
        #endregion
        #endregion

        #region UDF

        /// <summary>
        /// UDF файл корзин
        /// </summary>
        public const uint UDF_HEADER_ID = 0xB0000001;
        /// <summary>
        /// Данные
        /// </summary>
        public const uint UDF_DATAHEADER_ID = 0xB0000002;

        #region Read
        /// <summary>
        /// Считывает данные файла корзин
        /// </summary>
        /// <param name="file">Файл</param>
        /// <param name="filePos">Позиция в файле с которой надо начать считывание</param>
        /// <param name="fileHeader">Считанные данные</param>
        /// <returns>false - ошибка (ошибки в логе)</returns>
        public static bool ReadFileHeaderBktmgrUDF(FileStream file, ref long filePos, ref FileHeaderBktmgrUDF fileHeader)
        {
            // Always reads from offset 0. The header is six uint fields, 24 bytes.
            file.Seek(0, SeekOrigin.Begin);
            var len = Marshal.SizeOf(typeof(FileHeaderBktmgrUDF));
            if (file.Length < len)
            {
                logger.Warn("ReadFileHeaderBktmgrUDF: Размер файла[{0}] меньше размера заголовка[{1}]", file.Length, len);
                return false;
            }

            var buff = new byte[len];
            var readLen = file.Read(buff, 0, buff.Length);
            filePos = file.Position;
            if (readLen != buff.Length)
            {
                logger.Warn("ReadFileHeaderBktmgrUDF: Не удалось прочитать все данные. [{0}] из [{1}]", readLen, buff.Length);
                return false;
            }

            // запись в структуру
            var intPtr = Marshal.AllocHGlobal(len);
            Marshal.Copy(buff, 0, intPtr, buff.Length);
            Marshal.PtrToStructure(intPtr, fileHeader);
            Marshal.FreeHGlobal(intPtr);

            // проверка идентификатора заголовка файла
            if (fileHeader.id != UDF_HEADER_ID)
            {
                logger.Warn("ReadFileHeaderBktmgrUDF: Не верный идентификатор заголовка. [0x{0}]", fileHeader.id.ToString("X4"));
                return false;
            }

            return true;
        }


        /// <summary>
        /// Считывает запись данных файла корзин
        /// </summary>
        /// <param name="file">Файл</param>
        /// <param name="filePos">Позиция в файле с которой надо начать считывание</param>
        /// <param name="dataUDF">Считанные данные</param>
        /// <returns>false - ошибка (ошибки в логе)</returns>
        public static bool ReadDataBktmgrUDF(FileStream file, ref long filePos, ref DataBktmgrUDF dataUDF)
        {
            if (filePos != file.Position)
                file.Seek(filePos, SeekOrigin.Begin);

            // A record is 224 bytes: 4 + 4 + 64-byte path + 3 × 4 + 128-byte ts + 3 × 4.
            var len = Marshal.SizeOf(typeof(DataBktmgrUDF));
            var buff = new byte[len];
            var readLen = file.Read(buff, 0, buff.Length);
            filePos = file.Position;
            if (readLen != buff.Length)
            {
                logger.Warn("ReadDataBktmgrUDF: Не удалось прочитать все данные. [{0}] из [{1}]", readLen, buff.Length);
                return false;
            }

            // запись в структуру
            var intPtr = Marshal.AllocHGlobal(len);
            Marshal.Copy(buff, 0, intPtr, buff.Length);
            Marshal.PtrToStructure(intPtr, dataUDF);
            Marshal.FreeHGlobal(intPtr);


            // The record id is returned unchecked, so the caller decides whether it equals
            // UDF_DATAHEADER_ID.
            return true;
        }
        #endregion

        #region Write

        #endregion
        #endregion

        #region BKTRECINFO.UDF

        #region Read
        /// <summary>
        /// Считывает данные файла корзин
        /// </summary>
        /// <param name="file">Файл</param>
        /// <param name="filePos">Позиция в файле с которой надо начать считывание</param>
        /// <param name="fileHeader">Считанные данные</param>
        /// <returns>false - ошибка (ошибки в логе)</returns>
        public static bool ReadFileHeaderBktrecinfoUDF(FileStream file, ref long filePos, ref FileHeaderBktrecinfoUDF fileHeader)
        {
            // Always reads from offset 0. The header is 72 bytes: two uint fields and the 64-byte
            // path.
            file.Seek(0, SeekOrigin.Begin);
            var len = Marshal.SizeOf(typeof(FileHeaderBktrecinfoUDF));
            if (file.Length < len)
            {
                logger.Warn("ReadFileHeaderBktrecinfoUDF: Размер файла[{0}] меньше размера заголовка[{1}]", file.Length, len);
                return false;
            }

            var buff = new byte[len];
            var readLen = file.Read(buff, 0, buff.Length);
            filePos = file.Position;
            if (readLen != buff.Length)
            {
                logger.Warn("ReadFileHeaderBktrecinfoUDF: Не удалось прочитать все данные. [{0}] из [{1}]", readLen, buff.Length);
                return false;
            }


            // запись в структуру
            var intPtr = Marshal.AllocHGlobal(len);
            Marshal.Copy(buff, 0, intPtr, buff.Length);
            Marshal.PtrToStructure(intPtr, fileHeader);
            Marshal.FreeHGlobal(intPtr);

            // This header has no signature field, so only the length is validated.
            return true;
        }
        #endregion

        #region Write

        #endregion
        #endregion

        #endregion

        //
        #region Structures

        // ----------------------
        // Структуры заголовков
        // ----------------------

        /// <summary>
        /// Сигнатуры заголовков корзин по типу информации
        /// </summary>
        public enum EnumStreamHeaderBKT : uint
        {
            /// <summary>
            /// Видео
            /// </summary>
            video = 0xD0000001,

            /// <summary>
            /// Аудио
            /// </summary>
            audio = 0xE0000001,
        }

        /// <summary>
        /// Таймштамп
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct T_TIMESTAMP
        {
            /// <summary>
            /// Секунды
            /// </summary>
            public uint sec;

            /// <summary>
            /// Микросекунды
            /// </summary>
            public uint usec;
        }

        /// <summary>
        /// BKT. Заголовок корзины (файл)
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class FileHeaderBKT
        {
            /// <summary>
            /// Header Identifier = 0xc0000001 
            /// </summary>
            public uint id;

            /// <summary>
            /// Бакет ID
            /// </summary>
            public uint bid;

            /// <summary>
            /// Latest_update
            /// </summary>
            public uint latest_update;

            /// <summary>
            /// Приоритет
            /// </summary>
            public uint lPriority;

            /// <summary>
            /// Тип записи
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public s_type_enum s_type;


            /// <summary>
            /// Таймштамп, строкой
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] ts;


            /// <summary>
            /// save 상태 flag
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public save_flag_enum save_flag;

            /// <summary>
            /// total channel frame count
            /// </summary>
            public uint totalframecount;

            /// <summary>
            /// 확장 사용    0
            /// </summary>
            public uint reserved;
        }



        /// <summary>
        /// Сигнатура типов информации
        /// </summary>
        public enum s_type_enum : uint
        {
            /// <summary>
            /// Values as stored on disk in 4 bytes: ST_NONE = 0, ST_VIDEO = 1, ST_AUDIO = 2.
            /// Unlisted numbers still unmarshal and simply match no member.
            /// </summary>
            ST_NONE = 0,
            ST_VIDEO,
            ST_AUDIO,
        }


        /// <summary>
        /// save 상태 flag
        /// </summary>
        public enum save_flag_enum : uint
        {
            /// <summary>
            /// Implicit numbering: SF_EMPTY = 0, SF_USYNG = 1, SF_STOP = 2, SF_FULL = 3, SF_ERR =
            /// 4, SF_BACKUP = 5.
            /// </summary>
            SF_EMPTY = 0, SF_USYNG, SF_STOP, SF_FULL, SF_ERR, SF_BACKUP

        };

        /// <summary>
        /// BKT.  Заголовок потока
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class StreamHeaderBKT
        {
            /// <summary>
            /// Header Identifier
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public EnumStreamHeaderBKT id;

            /// <summary>
            /// 채널 (ch01,ch02,ch03,ch04)       # 0,1,2,3
            /// </summary>
            public uint ch;

            /// <summary>
            /// Размер фрейма (payload size)
            /// </summary>
            public uint framesize;

            /// <summary>
            /// Таймштамп фрейма, UTC
            /// </summary>
            public T_TIMESTAMP ts;

            /// <summary>
            /// Получить тип фрейма
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public frametype_enum frametype;

            /// <summary>
            /// Ссылка на предыдущий фрейм
            /// </summary>
            public uint prevFpos;

            /// <summary>
            /// GNSS состояние
            /// </summary>
            public uint gnss_state;

            /// <summary>
            /// GNSS широта
            /// </summary>
            public int gnss_lat;

            /// <summary>
            /// GNSS долгота
            /// </summary>
            public int gnss_lon;


            /// <summary>
            /// 확장 사용   0
            /// </summary>
            public uint reserved4;
        }


        /// <summary>
        /// Тип фрейма
        /// </summary>
        public enum frametype_enum : uint
        {
            /// <summary>
            /// 0 - P-frame (inter frame)
            /// </summary>
            FT_PFRAME = 0,

            /// <summary>
            /// 1 - I-frame (key frame)
            /// </summary>
            FT_IFRAME = 1,

            /// <summary>
            /// 2 - sync frame(Audio Frame)
            /// </summary>
            FT_AUDIO = 2,
        }

        /// <summary>
        /// GNSS state режим
        /// </summary>
        public enum gnss_state_modeEnum
        {
            /// <summary>
            /// 0 - not use (會議錄화 and 靜止화상카메라 using)
            /// </summary>
            NotUse = 0,

            /// <summary>
            /// 1 - no coordinates
            /// </summary>
            NoCoord = 1,

            /// <summary>
            /// 2 - 2D Coordinates (Altitude is omitted)
            /// </summary>
            Coord2D = 2,

            /// <summary>
            /// 3 - 3D Coordinates (Altitude included)
            /// </summary>
            Coord3D = 3,

        }

        /// <summary>
        /// Splits the packed 32-bit GNSS state word into its fields. Bit 0 is the least significant
        /// bit.
        /// </summary>
        public class gnss_state
        {
            // --hdop-- ----------sat_used--------- ----------------speed---------------- ------------------track----------------- mode
            public readonly gnss_state_modeEnum mode;
            /// <summary>
            /// track is bits 2–10, 9 bits, 0..511.
            /// </summary>
            public readonly int track;
            /// <summary>
            /// speed is bits 11–18, 8 bits, 0..255.
            /// </summary>
            public readonly int speed;
            /// <summary>
            /// sat_used is bits 19–24, 6 bits, 0..63.
            /// </summary>
            public readonly int sat_used;
            /// <summary>
            /// hdop is bits 25–31, 7 bits, 0..127.
            /// </summary>
            public readonly int hdop;

            /// <summary>
            /// The field order in the comment above runs from the high bits down to the low bits.
            /// Example: 3 | (90 &lt;&lt; 2) = 363 gives mode 3 and track 90, with the other fields
            /// 0.
            /// </summary>
            public gnss_state(int value)
            {
                // The two low bits always fit the enum range 0..3, so every value maps to a
                // defined mode.
                mode = (gnss_state_modeEnum)(value & 0b11);
                track = (value & 0b_111_1111_1100) >> 2;
                // Mask 0x7F800 shifted right by 11. Example: 60 << 11 = 122880 gives speed 60.
                speed = (value & 0b_1111_1111_0000_0000_000) >> 11;
                // Mask 0x1F80000 shifted right by 19. Bit 31 is never part of this mask, so the
                // sign of value cannot leak in.
                sat_used = (value & 0b_1_1111_1000_0000_0000_0000_0000) >> (16 + 3);
                // The mask literal does not fit int, so the AND is done in a wider type with a
                // non-negative result. The shift therefore yields 0..127 even when bit 31 of value
                // is set.
                hdop = (int)((value & 0b_1111_1110_0000_0000_0000_0000_0000_0000) >> (24 + 1)); // беззнаковый сдвиг для value & 0x80000000
            }
        }


        /// <summary>
        /// Видео заголовок
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class SpecifyHeaderVideoBKT
        {
            /// <summary>
            /// VariantBool 은 C++ 의 bool 을 위해 사용
            /// </summary>
            [MarshalAs(UnmanagedType.VariantBool)]
            public bool audioONOFF;

            /// <summary>
            /// 녹화된 framerate 정보., 30,25.. etc
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public framerate_enum framerate;

            /// <summary>
            /// 이벤트 타입
            /// </summary>
            public uint eventv;

            /// <summary>
            /// 해상도 와 프레임 가로
            /// </summary>
            public ushort width;

            /// <summary>
            /// 세로
            /// </summary>
            public ushort height;

            /// <summary>
            /// Наименование камеры, Строка и конец - 0
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string camName;

            /// <summary>
            /// enum capMode_t
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public capMode_enum capMode;

            /// <summary>
            /// 확장 사용    0
            /// </summary>
            public uint reserved1;

            /// <summary>
            /// 확장 사용    0
            /// </summary>
            public uint reserved2;
        }


        /// <summary>
        /// Recording frame rate
        /// </summary>
        public enum framerate_enum : ushort
        {
            /// <summary>
            /// Stored as 2 bytes. The number is an index, not a rate: fr30 = 0, fr28 = 1, up to fr8
            /// = 7.
            /// </summary>
            fr30 = 0,
            fr28,
            fr27,
            fr26,
            fr24,
            fr20,
            fr15,
            fr8
        }


        /// <summary>
        /// Режим захвата
        /// </summary>
        public enum capMode_enum : uint
        {
            /// <summary>
            /// Stored as 4 bytes, with implicit numbering from C2_D1 = 0 to C2_D1_and_C2_CIF = 4.
            /// </summary>
            C2_D1 = 0,
            C4_CIF,
            C8_CIF,
            C4_D1,
            C2_D1_and_C2_CIF
        }


        /// <summary>
        /// Аудио заголовок
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class SpecifyHeaderAudioBKT
        {
            /// <summary>
            /// 100h(44,100Hz)，FBh(48,000Hz)
            /// </summary>
            public uint samplingrate;

            /// <summary>
            /// 8
            /// </summary>
            public uint bitspersample;

            /// <summary>
            /// 1
            /// </summary>
            public uint achannel;

            /// <summary>
            /// 코덱 종류. adpcm = 1, G.711 = 0(.. 옛날 카메라에서는 코덱 타입이 안들어가는경우도 있으니 0으로 처리)
            /// </summary>
            public uint codec;

            /// <summary>
            /// 확장 사용   0
            /// </summary>
            public uint reserved1;

            /// <summary>
            /// 확장 사용   0
            /// </summary>
            public uint reserved2;
        }

        //
        #region IDX
        /// <summary>
        /// IDX. Index 파일 구조로 4096개의 기존의 index header file 를 관리한다.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class FileHeaderIDX
        {
            /// <summary>
            /// Асс 2단계에서는 4026531841 사용
            /// </summary>
            public uint id; //Header Identifier 

            /// <summary>
            /// Идентификатор корзины (bktxxxx.idx)
            /// </summary>
            public uint bid;

            /// <summary>
            /// Количество индексной записи
            /// </summary>
            public uint count;

            /// <summary>
            /// Текущий idx 파일명(ex. 2018_11_15_08_48_48.idx)
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] ts;

            /// <summary>
            /// 확장 사용   0
            /// </summary>
            public uint reserved;
        }

        /// <summary>
        /// Данные индекса
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class IndexData
        {
            /// <summary>
            /// Сигнатура типа информации
            /// </summary>
            public uint id;

            /// <summary>
            /// Таймштамп, UTC
            /// </summary>
            public T_TIMESTAMP ts;

            /// <summary>
            /// Указатель на данные
            /// </summary>
            public uint fpos;

            /// <summary>
            /// Канал видеофрейма DVR (일반영상 및 출입,사고영상)
            /// </summary>
            public uint ch;

            /// <summary>
            /// Идентификатор типа фрейма (1B - [I,P.. etc], mpeg4: 01 B0／01 B2 ／11／14／15 B6  h264: 6나 5 or  I 或 P 等)
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public s_type_enum s_type; // if s_type == "I" : iframe else pframe etc.

            /// <summary>
            /// Событие
            /// </summary>
            public uint eventv;

            /// <summary>
            /// 해상도와 프레임 가로
            /// </summary>
            public ushort width;

            /// <summary>
            /// 세로
            /// </summary>
            public ushort height;

            /// <summary>
            /// enum capMode_t
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public capMode_enum capMode;

            /// <summary>
            /// 확장 사용
            /// </summary>
            public uint reserved1;

            /// <summary>
            /// 확장 사용
            /// </summary>
            public uint reserved2;
        }
        #endregion

        //
        #region UDF
        /// <summary>
        /// UDF. Все файлы корзин, данные UDF 파일 구조의 Header
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class FileHeaderBktmgrUDF
        {
            /// <summary>
            /// Header Identifier = 0xb0000001 
            /// </summary>
            public uint id;

            /// <summary>
            /// Позже, нажав кнопку переиндексации, если нижеприведенная 날짜가 current_date 와 다르면 current_date 로 update 한다.
            /// </summary>
            public uint mgrid;

            /// <summary>
            /// Имя файла UDF. 만일 system date 가 latest date보다 작은값이면  재구축함
            /// </summary>
            public uint date;

            /// <summary>
            /// Latest_update - Обновление после восстановления
            /// </summary>
            public uint latest_update;

            /// <summary>
            /// Количество корзин для сохранения
            /// </summary>
            public uint bkt_count;

            /// <summary>
            /// Резерв
            /// </summary>
            public uint reserved;
        }


        /// <summary>
        /// Файл UDF
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class DataBktmgrUDF
        {
            /// <summary>
            /// Header Identifier = 0xb0000002
            /// </summary>
            public uint id;  //header: 0xb0000002

            /// <summary>
            /// Bucket ID => 보관함 и data file 이름의 bktnnnn 에서 사용됨.
            /// </summary>
            public uint bid;

            /// <summary>
            /// Hdd 경로명,  60 
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string path;

            /// <summary>
            /// Latest_update - timestamp, 마지막 파일 작성시각UTC (=os.path.get_mtime())
            /// </summary>
            public uint latest_update;

            /// <summary>
            /// Приоритет замены, 자동으로 Mux를 통해 부팅시마다 설정하고,  
            /// 사용자가 즉시 경통사(리눅스 tree 파일구조의 보관함 전송 프로그램)를 통해 값을 바꾸기도 함. 
            /// </summary>
            public uint lPriority;

            /// <summary>
            /// Тип записи. 보관함에 들어있는 타입이   존재하는 파일구조에서 어떤 타입인지 판단해서 설정함.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public s_type_enum s_type;

            /// <summary>
            /// Таймштамп. 파일 이름과 일치함. (ex. 2018_11_26_08_22_14.bkt)
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] ts;

            /// <summary>
            /// save 상태 flag
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public save_flag_enum save_flag;


            /// <summary>
            /// Счётчик перезаписи корзины（bktmgr 가 하나의 process 때 1 증가, mux 중 bucket 안에 여러 process 가 있을때 증가)
            /// </summary>
            public uint lRecycleCount;

            /// <summary>
            /// 확장 사용
            /// </summary>
            public uint reserved;
        }
        #endregion

        //
        #region UDF: BKTRECINFO.UDF
        /// <summary>
        /// UDF. Get all the buckets, memo. Data UDF 파일 구조의 Header'BKTRECINFO.UDF'.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class FileHeaderBktrecinfoUDF
        {
            /// <summary>
            /// save 상태 flag
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public save_flag_enum save_flag;

            /// <summary>
            /// bucket no. (ex. /mnt/bkt0000/bkt0000.idx 에서 0000) , idx header 에도 있음.
            /// </summary>
            public uint bid;

            /// <summary>
            /// Hdd 경로명,  60 
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string path;
        }
        #endregion

        #endregion
    }
    #endregion

}
