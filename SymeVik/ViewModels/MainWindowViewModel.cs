/*
 * Supplies the main window's title from the software name and version, its starting size from the
 * app settings, and the logged-in user's info. When the avatar path is not an existing file, it is
 * replaced with a packaged default image path on the shared login object.
 */
using SymeVik.Model;
using Prism.Mvvm;
using System.IO;

namespace SymeVik.ViewModels
{
    public class MainWindowViewModel : BindableBase
    {
        public string Title { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
        public LoginInfo UserInfo { get; set; }

        public MainWindowViewModel()
        {
            Title = $"{App.SoftwareName} (Ver {App.CurrentVersion})";
            Width = App.AppSetting.WindowWidth;
            Height = App.AppSetting.WindowHeight;

            UserInfo = App.loginInfo;
            if (!File.Exists(UserInfo.Avatar))
            {
                UserInfo.Avatar = "/WelnoZo;component/Resources/default-avatar.jpg";
            }
        }
    }
}
