/*
 * Implements the app's dependency interfaces for this machine. The assembly attributes register
 * each type with Xamarin.Forms so that shared code gets it through DependencyService.Get. Songs
 * and pictures are stored under Program.DataFolder, all web requests share one HttpClient, and
 * permission checks, background saves and bitmap conversion are answered at once.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using ObnoLin.DependencyInterfaces;
using ObnoLin.Headless;
using Phone;
using SQLite.Net.Interop;

[assembly: Xamarin.Forms.Dependency(typeof(PathService))]
[assembly: Xamarin.Forms.Dependency(typeof(FileStreamService))]
[assembly: Xamarin.Forms.Dependency(typeof(DownloadStreamService))]
[assembly: Xamarin.Forms.Dependency(typeof(NetworkState))]
[assembly: Xamarin.Forms.Dependency(typeof(PermissionCheck))]
[assembly: Xamarin.Forms.Dependency(typeof(BackgroundService))]
[assembly: Xamarin.Forms.Dependency(typeof(NativeBitmapToByteArray))]
[assembly: Xamarin.Forms.Dependency(typeof(SQLiteService))]

namespace ObnoLin.Headless
{
    /// <summary>The songs live in the folder Songs of the data folder.</summary>
    public class PathService : IPathService
    {
        /// <summary>
        /// The folder is created on every call so a caller can write to the returned path right
        /// away; CreateDirectory does nothing when the folder exists, and the file itself need not
        /// exist.
        /// </summary>
        public string GetAudioFilePath(string filename)
        {
            var folder = Path.Combine(Program.DataFolder, "Songs");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, filename);
        }
    }

    /// <summary>Pictures are saved into the folder Pictures of the data folder.</summary>
    public class FileStreamService : IFileStreamService
    {
        public Stream GetWriteStream(string path, int buffersize)
        {
            // FileMode.Create overwrites an existing file, and FileShare.None keeps other openers
            // out until the caller disposes the stream it now owns.
            return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, buffersize);
        }

        public Stream GetWriteStream(string path)
        {
            return new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        /// <summary>
        /// The old file is overwritten, and any I/O failure, such as a full disk or a name the
        /// system rejects, gives false instead of an exception.
        /// </summary>
        public bool SavePicture(string filename, byte[] data)
        {
            try
            {
                var folder = Path.Combine(Program.DataFolder, "Pictures");
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, filename), data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class DownloadStreamService : IDownloadStream
    {
        /// <summary>
        /// One static client serves every instance, so connections are reused across downloads and
        /// head requests.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        public async Task<DownloadStream> GetDownloadStream(string url)
        {
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed to the
            // caller rather than buffered in memory here.
            var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
            // A status outside 2xx throws HttpRequestException, so an error page never reaches the
            // caller as a download.
            response.EnsureSuccessStatusCode();
            // Length is 0 when the server sends no Content-Length, so 0 means an unknown size, not
            // an empty body.
            return new DownloadStream
            {
                Stream = await response.Content.ReadAsStreamAsync(),
                Length = response.Content.Headers.ContentLength ?? 0
            };
        }

        /// <summary>
        /// The result is false both for a non-success status and for any exception, such as an
        /// unreachable host or a malformed URL.
        /// </summary>
        public async Task<bool> HeadRequest(string url)
        {
            try
            {
                using (var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, url)))
                    return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class NetworkState : INetworkState
    {
        public bool IsConnected()
        {
            // Both the phone's Online flag and the system's report of an available network
            // interface must be true.
            return PhoneDevice.Current.Online && NetworkInterface.GetIsNetworkAvailable();
        }
    }

    /// <summary>There is no permission system here: the camera is granted.</summary>
    public class PermissionCheck : IPermissionCheck
    {
        /// <summary>
        /// Every permission type is reported as accepted.
        /// </summary>
        public Permission HasPermission(PermissionType type)
        {
            return Permission.Accepted;
        }

        public Task<bool> RequestPermission(PermissionType type)
        {
            return Task.FromResult(true);
        }
    }

    /// <summary>A process here keeps running in the background, so the task is only awaited.</summary>
    public class BackgroundService : IBackgroundService
    {
        /// <summary>
        /// Exceptions from the task surface to the caller here, and the call completes only when
        /// the task does.
        /// </summary>
        public async Task RunBackgroundSave(Task task)
        {
            await task;
        }
    }

    /// <summary>The media player hands over the album art as its bytes already.</summary>
    public class NativeBitmapToByteArray : INativeBitmapToByteArray
    {
        public Task<byte[]> Convert(object bitmap)
        {
            // Any argument that is not a byte array gives null rather than an exception.
            return Task.FromResult(bitmap as byte[]);
        }
    }

    public class SQLiteService : ISQLiteService
    {
        public ISQLitePlatform GetSQLitePlatform()
        {
            return new SQLitePlatform();
        }

        class SQLitePlatform : ISQLitePlatform
        {
        }
    }
}
