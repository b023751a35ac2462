// Stand-in for Clowd.Squirrel 2.x, which no registry here serves: only the members WallDreamer calls,
// each handed on to Velopack, which does the same install and update work.
global using SemanticVersion = Velopack.SemanticVersion;
global using ShortcutLocation = Velopack.Windows.ShortcutLocation;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Velopack;
using Velopack.Locators;
using Velopack.Windows;

namespace Squirrel
{
    public interface IAppTools
    {
        void SetProcessAppUserModelId();
    }

    public static class SquirrelAwareApp
    {
        private class AppTools : IAppTools
        {
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            private static extern int SetCurrentProcessExplicitAppUserModelID(string appId);

            public void SetProcessAppUserModelId()
            {
                SetCurrentProcessExplicitAppUserModelID(VelopackLocator.Current.AppUserModelId);
            }
        }

        public static void HandleEvents(Action<SemanticVersion, IAppTools> onInitialInstall,
            Action<SemanticVersion, IAppTools> onAppUninstall, Action<SemanticVersion, IAppTools, bool> onEveryRun)
        {
            var tools = new AppTools();
            var firstRun = false;
            VelopackApp.Build()
                .OnAfterInstallFastCallback(version => onInitialInstall(version, tools))
                .OnBeforeUninstallFastCallback(version => onAppUninstall(version, tools))
                .OnFirstRun(version => firstRun = true)
                .Run();
            onEveryRun(VelopackLocator.Current.CurrentlyInstalledVersion, tools, firstRun);
        }
    }

    public static class EasyModeMixin
    {
        public static void CreateShortcutForThisExe(this IAppTools tools, ShortcutLocation locations)
        {
            new Shortcuts(VelopackLocator.Current).CreateShortcutForThisExe(locations);
        }

        public static void RemoveShortcutForThisExe(this IAppTools tools, ShortcutLocation locations)
        {
            new Shortcuts(VelopackLocator.Current).RemoveShortcutForThisExe(locations);
        }
    }

    public class UpdateManager : IDisposable
    {
        private static Velopack.UpdateManager _downloadedBy;
        private static VelopackAsset _downloaded;
        private readonly Velopack.UpdateManager _manager;

        public UpdateManager(string urlOrPath)
        {
            _manager = new Velopack.UpdateManager(urlOrPath);
        }

        /// <summary>
        /// Unlike Squirrel, whose UpdateApp also applies the release it downloads, this stub only
        /// downloads it and leaves applying to RestartApp.
        /// </summary>
        public async Task<VelopackAsset> UpdateApp()
        {
            var update = await _manager.CheckForUpdatesAsync();
            if (update == null)
                return null;
            await _manager.DownloadUpdatesAsync(update);
            _downloadedBy = _manager;
            _downloaded = update.TargetFullRelease;
            return _downloaded;
        }

        public static void RestartApp()
        {
            // Unlike Squirrel's RestartApp, which only relaunches the app, this applies the
            // release stored by an earlier UpdateApp that found one.
            _downloadedBy.ApplyUpdatesAndRestart(_downloaded);
        }

        public void Dispose()
        {
        }
    }
}
