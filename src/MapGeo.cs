using GMap.NET;
using GMap.NET.MapProviders;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ExpertM4
{
    /// <summary>
    /// Панель карты: трек, загруженный из файлов корзин, и положение автомобиля в текущий момент
    /// воспроизведения.
    /// </summary>
    public class MapGeo : UserControl
    {
        static private readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Координата одного момента времени.
        /// </summary>
        public class OneCoord
        {
            public Basket.gnss_state_modeEnum mode;
            public double latitude;
            public double longitude;
            public int speed;
            public int track;
            /// <summary>
            /// Время кадра, UTC (как DateTimeMicrosecond.GetDateTime).
            /// </summary>
            public DateTime time;
        }

        private MapSmooth mapSmooth;

        /// <summary>
        /// Трек (только 2D и 3D координаты) по возрастанию времени; null, пока не загружен.
        /// </summary>
        public List<OneCoord> Coordinates { get; private set; }

        public MapGeo()
        {
            mapSmooth = new MapSmooth();
            mapSmooth.Dock = DockStyle.Fill;
            Controls.Add(mapSmooth);
            Coordinates = null;
        }

        public GMapProvider MapProvider
        {
            get { return mapSmooth.MapProvider; }
            set { mapSmooth.MapProvider = value; }
        }

        /// <summary>
        /// Начальный вид карты: Москва.
        /// </summary>
        public void InitMap()
        {
            mapSmooth.Zoom = 10;
            mapSmooth.NeedPosition = new PointLatLng(55.75, 37.62);
        }

        public void Release()
        {
            Reset();
            mapSmooth.Dispose();
        }

        /// <summary>
        /// Открыты новые данные: трек и маркеры удаляются.
        /// </summary>
        public void Reset()
        {
            mapSmooth.ClearMarkers();
            mapSmooth.ClearPoints();
            Coordinates = null;
        }

        /// <summary>
        /// Читает координаты из заголовков потока всех ключевых кадров (fileNames[i] - файл корзины
        /// индекса filesIDX[i]), строит по ним трек и показывает его. pathDir не нужен: пути в fileNames полные.
        /// </summary>
        public void LoadCoords(List<string> fileNames, List<Records.FileIDX> filesIDX, string pathDir)
        {
            logger.Debug("Загрузка координат из {0} файлов", fileNames.Count);
            Cursor.Current = Cursors.WaitCursor;

            List<OneCoord> coords = new List<OneCoord>();
            for (int i = 0; i < fileNames.Count && i < filesIDX.Count; i++)
            {
                FileStream fs;
                try
                {
                    fs = new FileStream(fileNames[i], FileMode.Open, FileAccess.Read);
                }
                catch (IOException exc)
                {
                    logger.Error("LoadCoords: Не удалось открыть файл [{0}]. Exception[{1}]", fileNames[i], exc.Message);
                    continue;
                }

                foreach (Basket.IndexData idx in filesIDX[i].indexs)
                {
                    long fpos = idx.fpos;
                    Basket.StreamHeaderBKT header = new Basket.StreamHeaderBKT();
                    if (!Basket.ReadStreamHeaderBKT(fs, ref fpos, ref header))
                    {
                        logger.Warn("LoadCoords: Не удалось прочесть заголовок потока [{0}] fpos[{1}]", fileNames[i], idx.fpos);
                        continue;
                    }

                    Basket.gnss_state state = new Basket.gnss_state((int)header.gnss_state);
                    if (state.mode != Basket.gnss_state_modeEnum.Coord2D && state.mode != Basket.gnss_state_modeEnum.Coord3D)
                        continue;

                    coords.Add(new OneCoord()
                    {
                        mode = state.mode,
                        latitude = Common.CoorIntConvertCoordDouble(header.gnss_lat),
                        longitude = Common.CoorIntConvertCoordDouble(header.gnss_lon),
                        speed = state.speed,
                        track = state.track,
                        time = new Common.DateTimeMicrosecond(header.ts).GetDateTime()
                    });
                }
                fs.Close();
            }

            // OrderBy устойчива: кадры разных камер с одним временем остаются в порядке файла.
            Coordinates = coords.OrderBy(c => c.time).ToList();

            foreach (OneCoord c in Coordinates)
                mapSmooth.AddPoint(c.latitude, c.longitude);
            mapSmooth.RefreshRoute();

            if (Coordinates.Count > 0)
            {
                double minLat = Coordinates.Min(c => c.latitude);
                double maxLat = Coordinates.Max(c => c.latitude);
                double minLng = Coordinates.Min(c => c.longitude);
                double maxLng = Coordinates.Max(c => c.longitude);
                mapSmooth.SetZoomToFitRect(new RectLatLng(maxLat, minLng, maxLng - minLng, maxLat - minLat));
            }

            Cursor.Current = Cursors.Default;
            logger.Debug("Загрузка координат - OK, координат {0}", Coordinates.Count);
        }

        /// <summary>
        /// Ставит автомобиль на последнюю координату не позже time (UTC) и держит его на виду.
        /// Без трека и вне его времени ничего не делает.
        /// </summary>
        public void UpdateTime(DateTime time)
        {
            if (Coordinates == null || Coordinates.Count == 0)
                return;
            if (time < Coordinates[0].time || time > Coordinates[Coordinates.Count - 1].time)
                return;

            // Бинарный поиск последней координаты с временем <= time.
            int lo = 0, hi = Coordinates.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (Coordinates[mid].time <= time)
                    lo = mid;
                else
                    hi = mid - 1;
            }

            PointLatLng pos = new PointLatLng(Coordinates[lo].latitude, Coordinates[lo].longitude);
            mapSmooth.CurPositionCar = pos;

            GPoint local = mapSmooth.FromLatLngToLocal(pos);
            if (local.X < 0 || local.Y < 0 || local.X >= mapSmooth.Width || local.Y >= mapSmooth.Height)
                mapSmooth.NeedPosition = pos;
        }
    }
}
