/*
 * Shows the customer-facing window on a named secondary monitor. It places the window inside that
 * monitor's working area before maximizing it, so the maximized window opens on that screen and
 * stays owned by the main window.
 */
using SymeVik.Views;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace SymeVik.Helper
{
    public static class CustomerScreenHelper
    {
        public static void DisplayCustomerScreen(Window parent, CustomerDisplay customerDisplay, string deviceName)
        {
            // If the name matches no screen, or matches the primary screen, the window is never
            // shown and nothing is reported.
            var screen = Screen.AllScreens.FirstOrDefault(s => !s.Primary && s.DeviceName == deviceName);
            if (screen != null)
            {
                var area = screen.WorkingArea;
                customerDisplay.Left = area.Left - 50;
                customerDisplay.Top = area.Top - 50;
                customerDisplay.Width = area.Width - 50;
                customerDisplay.Height = area.Height - 50;
                customerDisplay.Show();
                // Maximizing happens after Show, while the window already sits on the chosen
                // monitor, so it fills that monitor and not the primary one.
                customerDisplay.WindowState = WindowState.Maximized;
                customerDisplay.Owner = parent;
            }
        }
    }
}
