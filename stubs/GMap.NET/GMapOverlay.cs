// Stand-in for the GMap.NET map control library (no package registry here serves it):
// the overlay of a map control and the route and marker it holds.

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace GMap.NET.WindowsForms
{
    /// <summary>
    /// Слой карты с маршрутами и маркерами.
    /// </summary>
    public class GMapOverlay
    {
        public ObservableCollection<GMapRoute> Routes { get; private set; }
        public ObservableCollection<GMapMarker> Markers { get; private set; }

        /// <summary>
        /// id заглушкой не используется.
        /// </summary>
        public GMapOverlay(GMapControl control, string id)
        {
            Routes = new ObservableCollection<GMapRoute>();
            Routes.CollectionChanged += (s, e) => control.Invalidate();
            Markers = new ObservableCollection<GMapMarker>();
            Markers.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                {
                    foreach (GMapMarker m in e.NewItems)
                    {
                        m.Control = control;
                        control.UpdateMarkerLocalPosition(m);
                    }
                }
                control.Invalidate();
            };
        }
    }

    /// <summary>
    /// Маршрут: ломаная по Points. LocalPoints - экранные координаты, их считает
    /// GMapControl.UpdateRouteLocalPosition (и сама карта при смене центра, масштаба или размера).
    /// </summary>
    public class GMapRoute
    {
        public List<PointLatLng> Points { get; private set; }
        public List<GPoint> LocalPoints { get; private set; }
        public Pen Stroke { get; private set; }

        /// <summary>
        /// name заглушкой не используется.
        /// </summary>
        public GMapRoute(List<PointLatLng> points, string name)
        {
            Points = points;
            LocalPoints = new List<GPoint>();
            Stroke = new Pen(Color.Blue);
        }
    }

    /// <summary>
    /// Маркер: наследник рисует себя в OnRender по LocalPosition.
    /// </summary>
    public abstract class GMapMarker
    {
        private PointLatLng position;

        internal GMapControl Control;

        public Point LocalPosition { get; internal set; }

        protected GMapMarker(PointLatLng pos)
        {
            position = pos;
        }

        public PointLatLng Position
        {
            get { return position; }
            set
            {
                position = value;
                if (Control != null)
                    Control.UpdateMarkerLocalPosition(this);
            }
        }

        public abstract void OnRender(Graphics g);
    }
}
