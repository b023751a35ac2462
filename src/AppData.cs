/*
 * Lazily builds one shared instance that works out the roaming application-data folder
 * WallDreamer\Data and makes sure it exists.
 */
using System;
using System.IO;

namespace WallDreamer
{
    /// <summary>
    /// 应用设置
    /// </summary>
    public class AppData
    {
        private static readonly Lazy<AppData> _lazy = new(() => new AppData());
        private readonly string _path;
        private AppData()
        {
            var path = System.IO.Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "WallDreamer", @"Data");
            // Creates any missing parent folders and leaves an existing folder as it is, so later
            // runs reuse it.
            Directory.CreateDirectory(path);
            _path = path;
        }

        public string Path
        {
            get { return this._path; }
        }
        public static AppData Instance
        {
            get { return _lazy.Value; }
        }
    }
}
