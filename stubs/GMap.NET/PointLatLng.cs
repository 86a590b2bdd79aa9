// Stand-in for the GMap.NET map control library (no package registry here serves it):
// the coordinate types and the wheel zoom mode, only as far as ExpertM4 uses them.

namespace GMap.NET
{
    /// <summary>
    /// Географическая точка: широта и долгота в градусах.
    /// </summary>
    public struct PointLatLng
    {
        public double Lat { get; set; }
        public double Lng { get; set; }

        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }
    }

    /// <summary>
    /// Точка на экране (в пикселях элемента управления).
    /// </summary>
    public struct GPoint
    {
        public long X { get; set; }
        public long Y { get; set; }

        public GPoint(long x, long y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Прямоугольная область: Lat, Lng - верхний левый угол, WidthLng и HeightLat - размеры в градусах.
    /// </summary>
    public struct RectLatLng
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
        public double WidthLng { get; set; }
        public double HeightLat { get; set; }

        public RectLatLng(double lat, double lng, double widthLng, double heightLat)
        {
            Lat = lat;
            Lng = lng;
            WidthLng = widthLng;
            HeightLat = heightLat;
        }
    }

    /// <summary>
    /// Как колесо мыши меняет масштаб.
    /// </summary>
    public enum MouseWheelZoomType
    {
        /// <summary>
        /// Точка под курсором остаётся на месте (заглушка меняет масштаб относительно центра).
        /// </summary>
        MousePositionWithoutCenter,
    }
}
