using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ExpertM4.Recorder;
using GMap.NET.WindowsForms;
using Xunit;

namespace ExpertM4.Tests
{
    /// <summary>
    /// Карта: трек из карты памяти, записанной заглушкой регистратора, и автомобиль на нём.
    /// </summary>
    public class MapGeoTests : IDisposable
    {
        // Начало записи карты: 2024-05-01 10:00:00 UTC
        private const uint startSec = 1714557600;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and card.
        /// </summary>
        private readonly string dir;
        private readonly List<string> fileNames = new List<string>();
        private readonly List<Records.FileIDX> filesIDX = new List<Records.FileIDX>();

        public MapGeoTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "MapGeoTests_" + Guid.NewGuid().ToString("N"));
            CardWriter.Write(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Zero-padded names sort by bid, so fileNames[i] is the bkt of filesIDX[i]. The lists are
        /// appended to, so the method is called only once per test.
        /// </summary>
        private void LoadIdx()
        {
            foreach (string idxName in Directory.GetFiles(dir, "*.idx").OrderBy(n => n))
            {
                filesIDX.Add(Records.LoadIdxFile(idxName));
                fileNames.Add(Path.ChangeExtension(idxName, ".bkt"));
            }
        }

        /// <summary>
        /// Collects the markers of all overlays of the single map control inside MapGeo.
        /// </summary>
        private static IEnumerable<GMapMarker> Markers(MapGeo map)
        {
            return map.Controls.OfType<GMapControl>().Single().Overlays.SelectMany(o => o.Markers);
        }

        /// <summary>
        /// For example, Time(3, 100000) is startSec + 3 s and 100000 µs, which is 10:00:03.1 UTC.
        /// </summary>
        private static DateTime Time(uint sec, uint usec)
        {
            return new Common.DateTimeMicrosecond(startSec + sec, usec).GetDateTime();
        }

        [Fact]
        public void LoadsTrackAndMovesCarWithTime()
        {
            LoadIdx();
            MapGeo map = new MapGeo();

            map.LoadCoords(fileNames, filesIDX, dir);

            // There is one coordinate for each index entry of all files.
            Assert.Equal(filesIDX.Sum(f => f.indexs.Count), map.Coordinates.Count);
            // Times must never decrease, including across the boundary from one file to the next.
            for (int i = 1; i < map.Coordinates.Count; i++)
                Assert.True(map.Coordinates[i - 1].time <= map.Coordinates[i].time);
            MapGeo.OneCoord first = map.Coordinates[0];
            Assert.Equal(Basket.gnss_state_modeEnum.Coord3D, first.mode);
            // The position is compared to 7 decimal places.
            Assert.Equal(55.75, first.latitude, 7);
            Assert.Equal(37.61, first.longitude, 7);
            Assert.Equal(60, first.speed);
            Assert.Equal(45, first.track);
            Assert.Equal(Time(0, 0), first.time);

            // 3.1 с: последний ключевой кадр - 3.0 с, координата +0.0003 градуса
            map.UpdateTime(Time(3, 100000));

            // Exactly one marker, the car, is placed at the time of the last key frame.
            GMapMarker car = Markers(map).Single();
            Assert.Equal(55.7503, car.Position.Lat, 7);
            Assert.Equal(37.6103, car.Position.Lng, 7);
        }

        [Fact]
        public void UpdateTimeBeforeLoadOrOutsideTrackDoesNothing()
        {
            LoadIdx();
            MapGeo map = new MapGeo();

            // This call comes before any track is loaded and uses a default time.
            map.UpdateTime(new Common.DateTimeMicrosecond().GetDateTime());
            map.LoadCoords(fileNames, filesIDX, dir);
            // One second before the first fix and an hour after it, both of them outside the
            // track.
            map.UpdateTime(Time(0, 0).AddSeconds(-1));
            map.UpdateTime(Time(3600, 0));

            // None of the three calls placed a marker.
            Assert.Empty(Markers(map));
        }

        [Fact]
        public void FixWithoutCoordinatesIsLeftOut()
        {
            // первый ключевой кадр первой корзины - без координат
            string bkt = Path.Combine(dir, "00000001.bkt");
            // The index is read before the patch, so the file position of the first entry is
            // known.
            Records.FileIDX idx = Records.LoadIdxFile(Path.ChangeExtension(bkt, ".idx"));
            using (FileStream fs = new FileStream(bkt, FileMode.Open, FileAccess.Write))
            {
                // Seeks to the first entry's position plus the offset of gnss_state in
                // StreamHeaderBKT. This relies on the stream header starting at that position with
                // the struct's layout.
                fs.Seek(idx.indexs[0].fpos + (long)Marshal.OffsetOf(typeof(Basket.StreamHeaderBKT), "gnss_state"), SeekOrigin.Begin);
                // Overwrites the four bytes of the state with NoCoord, as a little-endian uint.
                fs.Write(BitConverter.GetBytes((uint)Basket.gnss_state_modeEnum.NoCoord), 0, 4);
            }
            // Reloads the indexes; the idx files were not touched, so only the bkt header has
            // changed.
            LoadIdx();
            MapGeo map = new MapGeo();

            map.LoadCoords(fileNames, filesIDX, dir);

            // Exactly that one fix is dropped, and every remaining fix is 3D.
            Assert.Equal(filesIDX.Sum(f => f.indexs.Count) - 1, map.Coordinates.Count);
            Assert.All(map.Coordinates, c => Assert.Equal(Basket.gnss_state_modeEnum.Coord3D, c.mode));
        }
    }
}
