// Stand-in for the outside WPF control DAP.Adorners.CroppingAdorner, written from its callers:
// a crop rectangle over an element, resized by dragging its corners, with the area outside it
// shaded by Fill. CropChanged is raised while the rectangle changes. Presses inside the
// rectangle go through to the element, whose handlers move the frame.
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace DAP.Adorners
{
    public class CroppingAdorner : Adorner
    {
        public static readonly RoutedEvent CropChangedEvent = EventManager.RegisterRoutedEvent(
            "CropChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CroppingAdorner));

        private const double HandleSize = 8;
        private Rect m_rcClip;
        private Brush m_brFill = new SolidColorBrush(Color.FromArgb(110, 0, 0, 0));
        // The corner being dragged (0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left), -1
        // for none.
        private int m_nDrag = -1;

        public CroppingAdorner(UIElement adornedElement, Rect rcInit) : base(adornedElement)
        {
            m_rcClip = rcInit;
        }

        public event RoutedEventHandler CropChanged
        {
            add { AddHandler(CropChangedEvent, value); }
            remove { RemoveHandler(CropChangedEvent, value); }
        }

        public Rect ClippingRectangle
        {
            get { return m_rcClip; }
        }

        public Brush Fill
        {
            get { return m_brFill; }
            set { m_brFill = value; InvalidateVisual(); }
        }

        private Point[] Corners()
        {
            return new[] { m_rcClip.TopLeft, m_rcClip.TopRight, m_rcClip.BottomRight, m_rcClip.BottomLeft };
        }

        protected override void OnRender(DrawingContext dc)
        {
            Rect rcAll = new Rect(AdornedElement.RenderSize);
            Geometry outside = new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(rcAll), new RectangleGeometry(m_rcClip));
            Pen pen = new Pen(Brushes.White, 1);
            dc.DrawGeometry(m_brFill, null, outside);
            dc.DrawRectangle(null, pen, m_rcClip);
            foreach (Point pt in Corners())
                dc.DrawRectangle(Brushes.White, pen, new Rect(pt.X - HandleSize / 2, pt.Y - HandleSize / 2, HandleSize, HandleSize));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(this);
            Point[] corners = Corners();
            m_nDrag = -1;
            for (int i = 0; i < corners.Length; i++)
                if ((corners[i] - pt).Length <= HandleSize) m_nDrag = i;
            if (m_nDrag >= 0)
            {
                CaptureMouse();
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (m_nDrag < 0) return;
            Point pt = e.GetPosition(this);
            Size size = AdornedElement.RenderSize;
            pt = new Point(Math.Max(0, Math.Min(size.Width, pt.X)), Math.Max(0, Math.Min(size.Height, pt.Y)));
            // The corner opposite the dragged one stays where it is; the dragged one may cross it.
            m_rcClip = new Rect(Corners()[(m_nDrag + 2) % 4], pt);
            Point[] corners = Corners();
            for (int i = 0; i < 4; i++)
                if ((corners[i] - pt).Length < 0.001) m_nDrag = i;
            InvalidateVisual();
            RaiseEvent(new RoutedEventArgs(CropChangedEvent, this));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (m_nDrag < 0) return;
            m_nDrag = -1;
            ReleaseMouseCapture();
        }
    }
}
