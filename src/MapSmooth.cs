/*
 * A GMap.NET map control that draws two polyline tracks, a current one and an older one, on a
 * shared overlay, plus a dot for the car's current position and triangle marks on picked track
 * points. Callers add coordinates with AddPoint or AddPointOldTime. They then project them to
 * screen pixels, either per point through the refresh flag or once with RefreshRoute or
 * RefreshRouteOldTime. The area searches test those projected pixels, so they work on the
 * positions computed by the latest refresh. Picked points stay marked until ClearMarkers, which
 * also drops the position dot.
 */
using GMap.NET;
using GMap.NET.WindowsForms;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ExpertM4
{
    class MapSmooth : GMapControl
    {

        /// <summary>
        /// Last centre asked for through NeedPosition; it is not updated when the user pans the
        /// map.
        /// </summary>
        private PointLatLng needPosition;

        private List<PointLatLng> routePoints = null;
        private List<PointLatLng> routeOldTimePoints = null;
        private GMapRoute route = null;
        private GMapRoute routeOldTime = null;
        private GMapOverlay trackOverlay = null;

        /// <summary>
        /// A separate overlay for the single position dot, so it can be emptied apart from the
        /// track overlay.
        /// </summary>
        private GMapOverlay markerCurPos;
        /// <summary>
        /// Created by the first CurPositionCar set; null means no dot exists yet.
        /// </summary>
        private CircleMarker mCurPos;

        /// <summary>
        /// Holds the triangle marks added by the two area searches until ClearMarkers empties it.
        /// </summary>
        private GMapOverlay markers;

        /// <summary>
        /// These colours are copied into the route strokes only in the constructor, so later
        /// changes do not restyle the drawn tracks.
        /// </summary>
        public Color routeColor;
        public Color routeOldTimeColor;
        public Color routeJournalColor;

        public MapSmooth()
        {
            Manager.DisableCodeplexAnalyticsPing = true;

            trackOverlay = new GMapOverlay(this, "trackOverlay");
            Overlays.Add(trackOverlay);

            routeColor = Color.Red;
            routePoints = new List<PointLatLng>();
            route = new GMapRoute(routePoints, "route");
            // Alpha 200 of 255 with a 3-pixel pen; the older track below uses alpha 100 and a
            // 2-pixel pen.
            route.Stroke.Color = Color.FromArgb(200, routeColor);
            route.Stroke.Width = 3;
            trackOverlay.Routes.Add(route);


            routeOldTimeColor = Color.FromArgb(200, 128, 128);
            routeOldTimePoints = new List<PointLatLng>();
            routeOldTime = new GMapRoute(routeOldTimePoints, "routeOldTime");
            routeOldTime.Stroke.Color = Color.FromArgb(100, routeOldTimeColor);
            routeOldTime.Stroke.Width = 2;
            trackOverlay.Routes.Add(routeOldTime);

            routeJournalColor = Color.Green;

            markerCurPos = new GMapOverlay(this, "markerCurPos");
            Overlays.Add(markerCurPos);
            mCurPos = null;

            markers = new GMapOverlay(this, "markers");
            Overlays.Add(markers);

        }

        public PointLatLng NeedPosition
        {
            get { return needPosition; }
            // Setting also moves the map centre; the getter returns this stored value, not the
            // live Position.
            set { needPosition = value; Position = value; }
        }

        public PointLatLng CurPositionCar
        {
            // Write-only: the first value creates the dot and later values move it; after
            // ClearMarkers the next value creates a new one.
            set
            {
                if (mCurPos == null)
                {
                    mCurPos = new CircleMarker(value);
                    markerCurPos.Markers.Add(mCurPos);
                }
                else
                {
                    mCurPos.Position = value;
                }
            }
        }

        public void AddPoint(double latitude, double longitude, bool refresh = false)
        {
            route.Points.Add(new PointLatLng() { Lat = latitude, Lng = longitude });
            // Without refresh the route's pixel positions are not recomputed here, so a batch of
            // points can be added and projected once with RefreshRoute.
            if (refresh) this.UpdateRouteLocalPosition(route);
        }

        public void AddPointOldTime(double latitude, double longitude, bool refresh = false)
        {
            routeOldTime.Points.Add(new PointLatLng() { Lat = latitude, Lng = longitude });
            if (refresh) this.UpdateRouteLocalPosition(routeOldTime);
        }

        public void RefreshRoute()
        {
            this.UpdateRouteLocalPosition(route);
        }

        public void RefreshRouteOldTime()
        {
            this.UpdateRouteLocalPosition(routeOldTime);
        }

        public void ClearPoints()
        {
            // Both tracks are projected again after clearing so their pixel lists match the now
            // empty point lists.
            route.Points.Clear();
            routeOldTime.Points.Clear();
            this.UpdateRouteLocalPosition(route);
            this.UpdateRouteLocalPosition(routeOldTime);
        }

        public void RemoveRangeRoute(int index, int count)
        {
            // Only the coordinate list shrinks here; the pixel list read by GetPointsFromArea
            // changes on the next RefreshRoute.
            route.Points.RemoveRange(index, count);
        }

        public void ClearMarkers()
        {
            markers.Markers.Clear();

            // Nulling mCurPos makes the next CurPositionCar set build and add a fresh dot instead
            // of moving the removed one.
            mCurPos = null;
            markerCurPos.Markers.Clear();
        }


        /// <summary>
        /// Returns indices into route.Points whose projected pixel lies within radius pixels of p,
        /// and marks each hit with a triangle. Squared distances avoid a square root: with
        /// p=(100,100) and radius 5, pixel (103,104) gives 9+16=25&lt;=25, so it counts. Repeated
        /// calls add the marks again.
        /// </summary>
        public List<int> GetPointsFromArea(System.Drawing.Point p, double radius)
        {
            List<int> ret = new List<int>();

            double radius2 = radius * radius;

            for (int i = 0; i < route.LocalPoints.Count; i++)
            {
                GPoint t = route.LocalPoints[i];
                double dx = t.X - p.X;
                double dy = t.Y - p.Y;
                double distSquared = dx * dx + dy * dy;
                if (distSquared <= radius2)
                {
                    ret.Add(i);

                    markers.Markers.Add(new TriangleMarker(route.Points[i]));
                }
            }

            return ret;
        }

        /// <summary>
        /// Same test as GetPointsFromArea, run on the older track's pixels; the returned indices
        /// refer to routeOldTime.Points.
        /// </summary>
        public List<int> GetPointsOldTimeFromArea(System.Drawing.Point p, double radius)
        {
            List<int> ret = new List<int>();

            double radius2 = radius * radius;

            for (int i = 0; i < routeOldTime.LocalPoints.Count; i++)
            {
                GPoint t = routeOldTime.LocalPoints[i];
                double dx = t.X - p.X;
                double dy = t.Y - p.Y;
                double distSquared = dx * dx + dy * dy;
                if (distSquared <= radius2)
                {
                    ret.Add(i);

                    markers.Markers.Add(new TriangleMarker(routeOldTime.Points[i]));
                }
            }

            return ret;
        }


        #region Пользовательские маркеры

        public class CircleMarker : GMapMarker
        {
            public SolidBrush brush = new SolidBrush(Color.Green);
            public Pen pen = new Pen(Color.DarkGreen);

            public CircleMarker(PointLatLng pos) : base(pos) { }
            public override void OnRender(Graphics g)
            {
                // Offsets of 2 with a size of 5 roughly centre the small dot on the marker's
                // pixel.
                g.FillEllipse(brush, LocalPosition.X - 2, LocalPosition.Y - 2, 5, 5);
                g.DrawEllipse(pen, LocalPosition.X - 2, LocalPosition.Y - 2, 5, 5);
            }
        }

        public class TriangleMarker : GMapMarker
        {
            // One brush and pen serve every triangle, so the many marks hold no handles of their own.
            public static readonly SolidBrush brush = new SolidBrush(Color.GreenYellow);
            public static readonly Pen pen = new Pen(Color.Green);

            public TriangleMarker(PointLatLng pos) : base(pos) { }

            private Point[] points;
            public override void OnRender(Graphics g)
            {
                // Tip one pixel above the position and a 10-pixel base 16 pixels higher, so the
                // triangle points down at the spot.
                points = new Point[3];
                points[0] = new Point(LocalPosition.X, LocalPosition.Y - 1);
                points[1] = new Point(LocalPosition.X + 5, LocalPosition.Y - 16 - 1);
                points[2] = new Point(LocalPosition.X - 5, LocalPosition.Y - 16 - 1);

                g.FillPolygon(brush, points);
                g.DrawPolygon(pen, points);
            }

        }
        #endregion



        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MapSmooth
            // 
            this.MouseWheelZoomType = GMap.NET.MouseWheelZoomType.MousePositionWithoutCenter;
            this.Name = "MapSmooth";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MapSmooth_Paint);
            this.ResumeLayout(false);

        }

        private void MapSmooth_Paint(object sender, PaintEventArgs e)
        {

        }
    }

}
