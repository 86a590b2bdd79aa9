// Stand-in for the GMap.NET map control library (no package registry here serves it, and map tile
// servers can't be reached): the map control. It draws the routes and markers of its overlays,
// projected with Web Mercator around Position at Zoom, on a blank background where tiles would be.

using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using GMap.NET.MapProviders;

namespace GMap.NET.WindowsForms
{
    /// <summary>
    /// Общие настройки библиотеки.
    /// </summary>
    public static class Manager
    {
        /// <summary>
        /// Отключает отправку статистики использования. Заглушка ничего не отправляет.
        /// </summary>
        public static bool DisableCodeplexAnalyticsPing { get; set; }
    }

    /// <summary>
    /// Карта: слои с маршрутами и маркерами поверх пустого фона (тайлы недоступны).
    /// </summary>
    public class GMapControl : UserControl
    {
        private const int TileSize = 256;
        private const int MinZoom = 1;
        private const int MaxZoom = 18;
        // Web Mercator не определена у полюсов.
        private const double MaxLat = 85.05112878;

        private PointLatLng position;
        private double zoom = MinZoom;
        private GMapProvider mapProvider = GMapProviders.OpenStreetMap;

        public ObservableCollection<GMapOverlay> Overlays { get; private set; }

        public MouseWheelZoomType MouseWheelZoomType { get; set; }

        public GMapControl()
        {
            Overlays = new ObservableCollection<GMapOverlay>();
            Overlays.CollectionChanged += (s, e) => Invalidate();
            DoubleBuffered = true;
            BackColor = Color.WhiteSmoke;
        }

        /// <summary>
        /// Центр карты.
        /// </summary>
        public PointLatLng Position
        {
            get { return position; }
            set { position = value; UpdateLocalPositions(); }
        }

        public double Zoom
        {
            get { return zoom; }
            set { zoom = Math.Max(MinZoom, Math.Min(MaxZoom, value)); UpdateLocalPositions(); }
        }

        public GMapProvider MapProvider
        {
            get { return mapProvider; }
            set { mapProvider = value; Invalidate(); }
        }

        /// <summary>
        /// Пересчитывает экранные координаты точек маршрута.
        /// </summary>
        public void UpdateRouteLocalPosition(GMapRoute route)
        {
            route.LocalPoints.Clear();
            foreach (PointLatLng p in route.Points)
                route.LocalPoints.Add(FromLatLngToLocal(p));
            Invalidate();
        }

        /// <summary>
        /// Географическая точка -> пиксель элемента управления.
        /// </summary>
        public GPoint FromLatLngToLocal(PointLatLng point)
        {
            double x, y, cx, cy;
            ToWorld(point, out x, out y);
            ToWorld(position, out cx, out cy);
            return new GPoint((long)Math.Round(x - cx + Width / 2.0), (long)Math.Round(y - cy + Height / 2.0));
        }

        /// <summary>
        /// Выбирает наибольший масштаб, при котором область видна целиком, и ставит её в центр.
        /// </summary>
        public void SetZoomToFitRect(RectLatLng rect)
        {
            PointLatLng topLeft = new PointLatLng(rect.Lat, rect.Lng);
            PointLatLng bottomRight = new PointLatLng(rect.Lat - rect.HeightLat, rect.Lng + rect.WidthLng);
            int z = MaxZoom;
            for (; z > MinZoom; z--)
            {
                double x1, y1, x2, y2;
                ToWorld(topLeft, z, out x1, out y1);
                ToWorld(bottomRight, z, out x2, out y2);
                if (x2 - x1 <= Width && y2 - y1 <= Height)
                    break;
            }
            zoom = z;
            Position = new PointLatLng(rect.Lat - rect.HeightLat / 2, rect.Lng + rect.WidthLng / 2);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            UpdateLocalPositions();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            Zoom = zoom + Math.Sign(e.Delta);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            // На месте тайлов - пустой фон и надпись.
            g.DrawString(String.Format("{0}: тайлы карты недоступны", mapProvider != null ? mapProvider.Name : ""),
                Font, Brushes.Gray, 2, 2);

            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (GMapOverlay overlay in Overlays)
            {
                foreach (GMapRoute route in overlay.Routes)
                {
                    if (route.LocalPoints.Count < 2)
                        continue;
                    Point[] points = new Point[route.LocalPoints.Count];
                    for (int i = 0; i < points.Length; i++)
                        points[i] = new Point((int)route.LocalPoints[i].X, (int)route.LocalPoints[i].Y);
                    g.DrawLines(route.Stroke, points);
                }
            }
            foreach (GMapOverlay overlay in Overlays)
            {
                foreach (GMapMarker marker in overlay.Markers)
                    marker.OnRender(g);
            }

            base.OnPaint(e);
        }

        internal void UpdateMarkerLocalPosition(GMapMarker marker)
        {
            GPoint p = FromLatLngToLocal(marker.Position);
            marker.LocalPosition = new Point((int)p.X, (int)p.Y);
            Invalidate();
        }

        private void UpdateLocalPositions()
        {
            foreach (GMapOverlay overlay in Overlays)
            {
                foreach (GMapRoute route in overlay.Routes)
                    UpdateRouteLocalPosition(route);
                foreach (GMapMarker marker in overlay.Markers)
                    UpdateMarkerLocalPosition(marker);
            }
            Invalidate();
        }

        private void ToWorld(PointLatLng p, out double x, out double y)
        {
            ToWorld(p, zoom, out x, out y);
        }

        /// <summary>
        /// Web Mercator: пиксели всего мира при масштабе z (мир - квадрат 256 * 2^z).
        /// </summary>
        private static void ToWorld(PointLatLng p, double z, out double x, out double y)
        {
            double size = TileSize * Math.Pow(2, z);
            double lat = Math.Max(-MaxLat, Math.Min(MaxLat, p.Lat));
            double sin = Math.Sin(lat * Math.PI / 180);
            x = (p.Lng + 180) / 360 * size;
            y = (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * size;
        }
    }
}
