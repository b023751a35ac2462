using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using LenovoAppStore;
using Squirrel;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace WallDreamer
{
    public partial class MainWindow : Window
    {
        private string _baseUrl = Environment.GetEnvironmentVariable("WALLDREAMER_URL") ?? "https://web.example/";
        public MainWindow()
        {
            InitializeComponent();
        }

        private async void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
#if !DEBUG
            try
            {
                using (var mgr = new UpdateManager("https://updates.example/walldreamer/"))
                {
                    var update = await mgr.UpdateApp();
                    if (update != null && MessageBox.Show("已为您准备好新版本，是否重新启动应用以使用新版本？\r\n重新启动应用可能导致当前进度丢失，请保存数据后再重新启动。", "小猴智画", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        UpdateManager.RestartApp();
                    }
                }
            }
            catch
            {
                // ignored
            }
#else
            new SdkDebugWindow { Owner = this }.Show();
#endif
        }

        private async void MainWindow_OnContentRendered(object sender, EventArgs e)
        {
            var basePath = AppDomain.CurrentDomain.BaseDirectory;
            var appDir = AppData.Instance.Path;
            var resourcesPath = Path.Combine(basePath, "WebView2");
            var userDataPath = Path.Combine(appDir, "WebView2");
            var webViewEnv = await CoreWebView2Environment.CreateAsync(resourcesPath, userDataPath);
            var htmlPath = Path.Combine(basePath, "html");

            await this.MainWebView.EnsureCoreWebView2Async(webViewEnv);
            this.MainWebView.CoreWebView2.AddHostObjectToScript("wallDreamInteroperate", new WebviewInteroperate(this, MainWebView));
            this.MainWebView.CoreWebView2.SetVirtualHostNameToFolderMapping("walldreamer", htmlPath, CoreWebView2HostResourceAccessKind.Allow);

            this.MainWebView.CoreWebView2.ContextMenuRequested += CoreWebView2OnContextMenuRequested;
            this.MainWebView.CoreWebView2.DocumentTitleChanged += CoreWebView2OnDocumentTitleChanged;

            this.MainWebView.CoreWebView2.Navigate(_baseUrl);
        }

        private void CoreWebView2OnDocumentTitleChanged(object sender, object e)
        {
            this.Title = this.MainWebView.CoreWebView2.DocumentTitle;
        }

        private void CoreWebView2OnContextMenuRequested(object sender, CoreWebView2ContextMenuRequestedEventArgs args)
        {
            var menuItems = args.MenuItems;
            var removeMenuNames = new[]
            {
                "openLinkInNewWindow",
                "saveLinkAs",
                "copyImage",
                "saveImageAs",
                "copyLinkLocation",
                "copyImageLocation",
                "webSelect",
                "webCapture",
                "print",
                "createQrCode",
                "share",
                "inspectElement",
                "saveAs"
            };
            for (var i = menuItems.Count - 1; i >= 0; i--)
            {
                if (removeMenuNames.Contains(menuItems[i].Name)) menuItems.RemoveAt(i);
            }
            CoreWebView2ContextMenuItemKind? nextKind = null;
            for (var i = menuItems.Count - 1; i >= 0; i--)
            {
                var kind = menuItems[i].Kind;
                if (nextKind == null && kind == CoreWebView2ContextMenuItemKind.Separator)
                {
                    menuItems.RemoveAt(i);
                }
                else if (kind == CoreWebView2ContextMenuItemKind.Separator &&
                         nextKind == CoreWebView2ContextMenuItemKind.Separator)
                {
                    menuItems.RemoveAt(i);
                }

                nextKind = kind;
            }
        }

        private void MainWebView_OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            var baseUri = new Uri(_baseUrl);
            var targetUri = new Uri(e.Uri);
            if (baseUri.Port == targetUri.Port && baseUri.Host == targetUri.Host && baseUri.Scheme == targetUri.Scheme)
                return;
            e.Cancel = true;
            switch (targetUri.Scheme)
            {
                case "http":
                case "https":
                    // link
                    var psi = new ProcessStartInfo
                    {
                        FileName = e.Uri,
                        UseShellExecute = true
                    };
                    Process.Start(psi);
                    break;
                default:
                    MessageBox.Show("无法打开地址：" + e.Uri, "WallDreamer", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
            }
        }
    }

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class WebviewInteroperate
    {
        private MainWindow _mainWindow;
        private WebView2 _webview;
        public delegate void LoginEventHandler(string json);

        public delegate void LogoutEventHandler(int code);

        [DllImport("user32.dll")]
        public static extern int SendMessage(nint hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [ComVisible(false)]
        private static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;
        public const int SPI_SETDESKWALLPAPER = 0x0014;
        public const int SPIF_UPDATEINIFILE = 0x01;
        public const int SPIF_SENDCHANGE = 0x02;

        public event LoginEventHandler LoginEvent;
        public event LogoutEventHandler LogoutEvent;

        private readonly Dictionary<string, CoreWebView2SharedBuffer> _sharedBuffers =
            new Dictionary<string, CoreWebView2SharedBuffer>();

        private nint _hwnd;
        private string _loginCallbackName;
        private string _logoutCallbackName;

        public WebviewInteroperate(MainWindow mainWindow, WebView2 webview)
        {
            _mainWindow = mainWindow;
            _webview = webview;
            _hwnd = new WindowInteropHelper(_mainWindow).Handle;
            AppStoreNative.Instance.LoginEvent += AppStoreNativeOnLoginEvent;
            AppStoreNative.Instance.LogoutEvent += AppStoreNativeOnLogoutEvent;
        }

        public bool Ping()
        {
            return true;
        }

        public void MinimizeWindow()
        {
            _mainWindow.WindowState = WindowState.Minimized;
        }

        public void CloseWindow()
        {
            _mainWindow.Close();
        }

        public void ResizeWindow(int width, int height)
        {
            _mainWindow.Width = width;
            _mainWindow.Height = height;
        }

        public void MoveWindowTo(int x, int y)
        {
            _mainWindow.Top = y;
            _mainWindow.Left = x;
        }

        public string GetScreenSize()
        {
            return ReturnJson(() =>
            {
                return new JsonObject
                {
                    { "width", SystemParameters.PrimaryScreenWidth },
                    { "height", SystemParameters.PrimaryScreenHeight }
                };
            });
        }

        public void SetLenovoLoginCallback(string callbackName)
        {
            _loginCallbackName = callbackName;
        }

        public void SetLenovoLogoutCallback(string callbackName)
        {
            _logoutCallbackName = callbackName;
        }

        public string LenovoInit(string appId, string mchId, string appKey)
        {
            var info = new AppStoreNative.AppInfo()
            {
                AppID = appId,
                MchID = mchId,
                AppKey = appKey
            };
            return ReturnJson(() => { AppStoreNative.Instance.Init(info); });
        }

        private void AppStoreNativeOnLogoutEvent(object sender, AppStoreNative.LogoutEventArgs e)
        {
            LogoutEvent?.Invoke(e.Code);
            if (!string.IsNullOrEmpty(_logoutCallbackName))
                _webview.CoreWebView2.ExecuteScriptAsync($";{_logoutCallbackName}({e.Code})");
        }

        [ComVisible(false)]
        private void AppStoreNativeOnLoginEvent(object sender, AppStoreNative.LoginEventArgs e)
        {
            var info = JsonSerializer.Serialize(e.Info);
            LoginEvent?.Invoke(info);
            if (!string.IsNullOrEmpty(_loginCallbackName))
                _webview.CoreWebView2.ExecuteScriptAsync(";" + _loginCallbackName + "(" +
                                                         JsonSerializer.Serialize(info) + ")");
        }

        public string LenovoGetState()
        {
            return ReturnJson(() => { return AppStoreNative.Instance.GetLoginStatus(); });
        }

        public string LenovoLogin()
        {
            return ReturnJson(() => { AppStoreNative.Instance.Login(_hwnd); });
        }

        public string LenovoLogout()
        {
            return ReturnJson(() => { AppStoreNative.Instance.Logout(); });
        }

        public void OpenDevTools()
        {
            _webview.CoreWebView2.OpenDevToolsWindow();
        }

        public void StartDrag()
        {
            ReleaseCapture();
            SendMessage(_hwnd, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
        }

        [ComVisible(false)]
        private static string ReturnJson(Delegate action)
        {
            try
            {
                return SuccessJson(action?.DynamicInvoke());
            }
            catch (Exception ex)
            {
                return ExceptionJson(ex);
            }
        }

        private static string SuccessJson<T>(T result)
        {
            return JsonSerializer.Serialize(new JsonObject()
            {
                { "success", true },
                { "data", JsonSerializer.SerializeToNode(result) }
            });
        }

        private static string ErrorJson(int code, string message)
        {
            return JsonSerializer.Serialize(new JsonObject()
            {
                { "success", false },
                { "error", code },
                { "message", message }
            });
        }

        private static string ExceptionJson(Exception ex)
        {
            var json = new JsonObject()
            {
                { "success", false },
                { "message", ex.InnerException == null ? ex.Message : ex.InnerException.Message }
            };
            if (ex.InnerException is AppStoreNative.SdkException innerSdkException)
                json.Add("error", innerSdkException.ErrorCode);
            else if (ex is AppStoreNative.SdkException sdkException)
                json.Add("error", sdkException.ErrorCode);
            else json.Add("error", 500);
            return JsonSerializer.Serialize(json);
        }

        public bool RequestSharedBuffer(string id, ulong size)
        {
            if (_sharedBuffers.ContainsKey(id))
                return false;
            var buffer = _webview.CoreWebView2.Environment.CreateSharedBuffer(size);
            _sharedBuffers[id] = buffer;
            var json = new JsonObject
            {
                { "id", id }
            };
            _webview.CoreWebView2.PostSharedBufferToScript(buffer, CoreWebView2SharedBufferAccess.ReadWrite,
                JsonSerializer.Serialize(json));
            return true;
        }

        public bool ReleaseSharedBuffer(string id)
        {
            if (!_sharedBuffers.ContainsKey(id))
                return false;
            _sharedBuffers[id].Dispose();
            _sharedBuffers.Remove(id);
            return true;
        }

        public async Task<string> DownloadFile(string url, string filename)
        {
            return await DownloadFileToDirectory(url, filename,
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
        }

        public async Task<string> DownloadAppFile(string url, string filename)
        {
            return await DownloadFileToDirectory(url, filename, AppData.Instance.Path);
        }

        public async Task<string> DownloadFileToUserSelectedDirectory(string url, string filename)
        {
            var ext = Path.GetExtension(filename);
            var sfd = new SaveFileDialog()
            {
                FileName = Path.GetFileNameWithoutExtension(filename),
                DefaultExt = ext,
                Filter = $"Saved Files|*{ext}"
            };
            if (sfd.ShowDialog() == true)
                return await DownloadFileToDisk(url, sfd.FileName);
            return ErrorJson(499, "user cancelled");
        }

        [ComVisible(false)]
        private static async Task<string> DownloadFileToDirectory(string url, string filename, string directory)
        {
            var baseDir = Path.GetFullPath(directory);
            var fullPath = Path.GetFullPath(Path.Combine(baseDir, filename));
            var relative = Path.GetRelativePath(baseDir, fullPath);
            if (relative == "." || relative == ".." ||
                relative.StartsWith(".." + Path.DirectorySeparatorChar) ||
                relative.StartsWith(".." + Path.AltDirectorySeparatorChar) ||
                Path.IsPathRooted(relative))
                return ErrorJson(400, "invalid filename");
            return await DownloadFileToDisk(url, fullPath);
        }

        [ComVisible(false)]
        private static async Task<string> DownloadFileToDisk(string url, string path)
        {
            try
            {
                using var client = new WebClient();
                await client.DownloadFileTaskAsync(url, path);
                return SuccessJson(path);
            }
            catch (Exception e)
            {
                return ExceptionJson(e);
            }
        }

        public string SetWallpaper(string file, string style, string tile)
        {
            return ReturnJson(() =>
            {
                var key = Registry.CurrentUser.OpenSubKey("Control Panel\\Desktop", true);
                if (key != null)
                {
                    key.SetValue(@"WallpaperStyle", style);
                    key.SetValue(@"TileWallpaper", tile);
                }

                return SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, file, SPIF_SENDCHANGE | SPIF_UPDATEINIFILE);
            });
        }

        public string GetVersion()
        {
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return version?.ToString() ?? "";
        }
    }
}
