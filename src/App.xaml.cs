using System.Windows;
using Squirrel;

namespace WallDreamer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
#if !DEBUG
            SquirrelAwareApp.HandleEvents(OnInitialInstall, onAppUninstall: OnAppUninstall, onEveryRun: OnEveryRun);
#endif
        }

        private void OnEveryRun(SemanticVersion version, IAppTools tools, bool firstrun)
        {
            tools.SetProcessAppUserModelId();
        }

        private void OnAppUninstall(SemanticVersion version, IAppTools tools)
        {
            EasyModeMixin.RemoveShortcutForThisExe(tools, ShortcutLocation.StartMenu | ShortcutLocation.Desktop);
        }

        private void OnInitialInstall(SemanticVersion version, IAppTools tools)
        {
            EasyModeMixin.CreateShortcutForThisExe(tools, ShortcutLocation.StartMenu | ShortcutLocation.Desktop);
        }
    }
}
