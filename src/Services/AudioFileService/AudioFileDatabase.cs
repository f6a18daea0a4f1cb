/*
 * Keeps the library's song records in audiofiles.db3 under the same ObnoLin folder as
 * Program.DataFolder. Every public method runs its query on a thread-pool task, so callers await
 * it without blocking the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ObnoLin.DependencyInterfaces;
using SQLite.Net;
using Xamarin.Forms;

namespace ObnoLin.Services.AudioFileService
{
    /// <summary>
    /// The library's songs in a SQLite table in the app's data folder. Each call opens its own
    /// connection with the platform's SQLite.
    /// </summary>
    public static class AudioFileDatabase
    {
        static SQLiteConnection Open()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ObnoLin");
            Directory.CreateDirectory(folder);
            var connection = new SQLiteConnection(DependencyService.Get<ISQLiteService>().GetSQLitePlatform(), Path.Combine(folder, "audiofiles.db3"));
            // CreateTable creates the table on first use and otherwise leaves the existing one in
            // place, so no separate setup call is needed.
            connection.CreateTable<AudioFileInfo>();
            return connection;
        }

        public static Task<List<AudioFileInfo>> GetAll()
        {
            return Task.Run(() =>
            {
                using (var connection = Open())
                {
                    return connection.Query<AudioFileInfo>("SELECT * FROM AudioFileInfo");
                }
            });
        }

        public static Task Add(AudioFileInfo info)
        {
            return Task.Run(() =>
            {
                using (var connection = Open())
                {
                    // Each call adds a new row; nothing here checks for an existing entry with the
                    // same file or bonus.
                    connection.Insert(info);
                }
            });
        }
    }
}
