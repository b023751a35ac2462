// Stand-in for the Lenovo app store SDK, a sign-in service that can't be had here: only the members WallDreamer calls.
// Nobody can sign in through it: GetLoginStatus answers not signed in, Login signs nobody in and raises no LoginEvent,
// Logout raises LogoutEvent with code 0. It throws nothing.
using System;

namespace LenovoAppStore
{
    public class AppStoreNative
    {
        private static readonly Lazy<AppStoreNative> _lazy = new(() => new AppStoreNative());

        public class AppInfo
        {
            public string AppID { get; set; }
            public string MchID { get; set; }
            public string AppKey { get; set; }
        }

        public class LoginEventArgs : EventArgs
        {
            public object Info { get; set; }
        }

        public class LogoutEventArgs : EventArgs
        {
            public int Code { get; set; }
        }

        public class SdkException : Exception
        {
            public int ErrorCode { get; set; }
        }

        public event EventHandler<LoginEventArgs> LoginEvent;
        public event EventHandler<LogoutEventArgs> LogoutEvent;

        public static AppStoreNative Instance
        {
            get { return _lazy.Value; }
        }

        public void Init(AppInfo info)
        {
        }

        public void Login(nint hwnd)
        {
        }

        public void Logout()
        {
            LogoutEvent?.Invoke(this, new LogoutEventArgs { Code = 0 });
        }

        public bool GetLoginStatus()
        {
            return false;
        }
    }
}
