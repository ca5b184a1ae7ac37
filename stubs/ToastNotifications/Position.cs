// Stand-in for the ToastNotifications package, which no registry serves: where App.ToastMessage
// places its messages (a corner of the parent window).
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ToastNotifications.Position
{
    public enum Corner
    {
        TopLeft,
        TopCenter,
        TopRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }

    /// <summary>
    /// Places messages inside the client area of the parent window, at the given corner, offsetX
    /// from its left or right edge (centred corners are centred) and offsetY from its top or
    /// bottom edge. Without a shown parent window the screen's work area is used.
    /// </summary>
    public class WindowPositionProvider
    {
        private readonly Window _parentWindow;
        private readonly Corner _corner;
        private readonly double _offsetX;
        private readonly double _offsetY;

        public WindowPositionProvider(Window parentWindow, Corner corner, double offsetX, double offsetY)
        {
            _parentWindow = parentWindow;
            _corner = corner;
            _offsetX = offsetX;
            _offsetY = offsetY;
        }

        /// <summary>
        /// Sets the popup's placement for a message of the given size, pushed away from the
        /// corner by the height of the messages already shown.
        /// </summary>
        internal void Place(Popup popup, Size size, double stacked)
        {
            Rect area;
            UIElement target = ClientArea();
            if (target != null)
            {
                area = new Rect(0, 0, target.RenderSize.Width, target.RenderSize.Height);
                popup.PlacementTarget = target;
                popup.Placement = PlacementMode.Relative;
            }
            else
            {
                area = SystemParameters.WorkArea;
                popup.PlacementTarget = null;
                popup.Placement = PlacementMode.Absolute;
            }

            double x;
            switch (_corner)
            {
                case Corner.TopLeft:
                case Corner.BottomLeft:
                    x = area.Left + _offsetX;
                    break;
                case Corner.TopRight:
                case Corner.BottomRight:
                    x = area.Right - size.Width - _offsetX;
                    break;
                default:
                    x = area.Left + (area.Width - size.Width) / 2;
                    break;
            }

            double y;
            switch (_corner)
            {
                case Corner.BottomLeft:
                case Corner.BottomCenter:
                case Corner.BottomRight:
                    y = area.Bottom - size.Height - _offsetY - stacked;
                    break;
                default:
                    y = area.Top + _offsetY + stacked;
                    break;
            }

            popup.HorizontalOffset = x;
            popup.VerticalOffset = y;
        }

        /// <summary>
        /// The root element of the parent window, which fills its client area; null when the
        /// window is missing, hidden or minimized.
        /// </summary>
        private UIElement ClientArea()
        {
            if (_parentWindow == null || !_parentWindow.IsVisible || _parentWindow.WindowState == WindowState.Minimized)
                return null;
            if (PresentationSource.FromVisual(_parentWindow) == null || VisualTreeHelper.GetChildrenCount(_parentWindow) == 0)
                return null;
            return VisualTreeHelper.GetChild(_parentWindow, 0) as UIElement;
        }
    }
}
