/*
 * Provides a manual test window whose buttons call the app-store SDK singleton directly: login
 * with this window's handle as owner, logout, and a status check shown in a message box.
 */
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using LenovoAppStore;

namespace WallDreamer
{
    /// <summary>
    /// SdkDebugWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SdkDebugWindow : Window
    {
        public SdkDebugWindow()
        {
            InitializeComponent();
        }

        private void SdkDebugWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void LoginButton_OnClick(object sender, RoutedEventArgs e)
        {
            AppStoreNative.Instance.Login(new WindowInteropHelper(this).Handle);
        }

        private void LogoutButton_OnClick(object sender, RoutedEventArgs e)
        {
            AppStoreNative.Instance.Logout();
        }

        private void GetStatusButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Serializes the returned status object to JSON text, so its raw shape can be
            // inspected as the SDK returns it.
            MessageBox.Show(JsonSerializer.Serialize(AppStoreNative.Instance.GetLoginStatus()));
        }
    }
}
